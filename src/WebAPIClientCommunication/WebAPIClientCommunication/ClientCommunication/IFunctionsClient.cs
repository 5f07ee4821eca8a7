using System;
using System.Threading.Tasks;
using VisuPress.CoreTypes;


namespace WebAPIClientCommunication
{
    public delegate Task NotifyNewFunctionCall(object sender, FunctionCallInfo functionCall);

    public interface IFunctionsClient
    {
        #region EventHandling ( and new style event notifying server functions

        /// <summary>
        /// Event call from server sided to tel that process termination is requested
        /// </summary>
        event NotifyNewFunctionCall OnNewFunctionCall;

        /// <summary>
        /// This property contains an information that the application which consumes the functions client is listening on an 
        /// event wheather another instance of this application sande a function call to notify for instance about process termination.
        /// This information will be requested from WebAPI Server instance in the case that an waiting for incomming event was initiated before.
        /// </summary>
        bool IsNotifyListeningOnNewFunctionCallSubscribed { get; }

        Task<bool> SubscribeFunctionsAPI(Guid applicationInstanceID);
        Task<bool> UnsubscribeFunctionsAPI(Guid applicationInstanceID);

        #endregion

        Task<bool> CheckWebAPIServerConnection();

        /// <summary>
        /// URI prefix for this API client
        /// exclusive HTTP/HTTPS and Host/ReachAbilityInfo for server by ':' deliminated port number, which optionally could be set to discover other running Web API servers
        /// </summary>
        string WebAPIPrefix                                          { get; set; }

        /// <summary>
        /// This function client verion that works together with WebAPI version  == this.APIVersion
        /// </summary>
        Version APIVersion                                           { get; }

        /// <summary>
        /// Http api function to clean up existing memory data cache.
        ///     if the GUID empty != Guid.Empty only data in this UID folder will be cleared up
        ///     else memory data will be cleared up entirely
        /// </summary>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_CleanUpDatabaseAsync();

        /// <summary>
        /// Http api function to obtain database time stamp indicating when for the last time the memory data cache was cleared up automatically
        ///     if the GUID empty != Guid.Empty only data in this UID folder will be cleared up
        ///     else memory data will be cleared up entirely
        /// </summary>
        /// <returns>time stamp time for last automatic clean up by ticks (Environment.TickCount) value -1 if no automatic clean up was initiated within current up time</returns>
        Task<long> Http_GetDatabaseCleanUpSettingAsync();

        /// <summary>
        /// Http api function to shut down the WebAPI server to stop it from work
        /// </summary>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_GetShutDownWebAPIServerAsync();

        /// <summary>
        /// Http api function to delete measuring database from disk
        /// </summary>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_DeleteDatabaseAsync();

    }
}
