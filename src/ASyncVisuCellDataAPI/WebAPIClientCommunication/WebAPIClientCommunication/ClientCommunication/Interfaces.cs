using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VisuPress.CoreTypes ;
using VisuPress.Authentication;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Imaging;
using MeasuringComponents.Pressure.MatrixSensor ;

namespace WebAPIClientCommunication
{
    public interface IMasterDataClient
    {
        /// <summary>
        /// Http api function to request customers record's data json object.
        /// </summary>
        /// <returns>Customer json array object</returns>
        Task<JArray> Http_GetCustomerJsonArrayAsync() ;

        /// <summary>
        /// Http api function to request customers complete master data.
        /// </summary>
        /// <returns>Customer master data array</returns>
        Task<List<CustomerShortInfo>> Http_GetCustomerListAsync() ;

        /// <summary>
        /// Http api function to request a certain customer's master data by it's id.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <returns>Customer master data</returns>
        Task<CustomerShortInfo> Http_GetCustomerShortInfoAsync(string id) ;

        /// <summary>
        /// Http api function to request a certain customer's core measuring data by it's id.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <returns>Customer core measuring data</returns>
        Task<HumanPatientDataCore> Http_GetCustomerAsync(string id) ;

        /// <summary>
        /// Http api function update or create   a certain customers core measuring data by it's id.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <param name="customer">New state of customer's master data</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool>           Http_PostCustomerAsync(string id, HumanPatientDataCore customer) ;

        /// <summary>
        /// Http api function to delete a certain customer's master data from server file system by it's id.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool>           Http_DeleteCustomerAsync(string id) ;

        /// <summary>
        /// Http api function to obtain a certain customer's image data by it's id.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <returns>The BitmapImage of the client that was transfered by Http, null if action fails</returns>
        Task<BitmapImage>    Http_GetCustomerImageAsync(string id);

        /// <summary>
        /// Http api function to put a certain client's image data by it's id.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <param name="strFileName">Assumed file name the <paramref name="image"/> BitmapImage will be saved into</param>
        /// <param name="image">BitmapImage to be moved to client's profile parameters</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool>           Http_PutCustomerImageAsync(string id, BitmapImage image, string strFileName = null );


        /// <summary>
        /// Http api function to delete a certain customer's image data from server file system by it's id.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_DeleteCustomerImageAsync(string id);

        /// <summary>
        /// Check's for connection state to current WebAPI server instance
        /// if no connection is given Check reachability is requested and 
        /// if an server is reachable current server WebAPIPrefix is updated
        /// </summary>
        /// <returns>True if server connection is given otherwise false</returns>
        Task<bool>  CheckWebAPIServerConnection();

        /// <summary>
        /// WebAPIPrefix URI that is used to communicate with WebAPI server instance.
        /// 
        /// This property could be modified using Task<bool> CheckWebAPIServerConnection() API function
        /// </summary>
        string      WebAPIPrefix                                        { get; set; }

        /// <summary>
        /// This function client verion that works together with WebAPI version  == this.APIVersion
        /// </summary>
        Version     APIVersion                                          { get; }

        /// <summary>
        /// Http api function to clean up existing memory data cache.
        ///     if the GUID empty != Guid.Empty only data in this UID folder will be cleared up
        ///     else memory data will be cleared up entirely
        /// </summary>
        /// <returns>True if success otherwise false</returns>
        Task<bool>  Http_CleanUpDatabaseAsync();

        /// <summary>
        /// Http api function to obtain database time stamp indicating when for the last time the memory data cache was cleared up automatically
        ///     if the GUID empty != Guid.Empty only data in this UID folder will be cleared up
        ///     else memory data will be cleared up entirely
        /// </summary>
        /// <returns>time stamp time for last automatic clean up by ticks (Environment.TickCount) value -1 if no automatic clean up was initiated within current up time</returns>
        Task<long>  Http_GetDatabaseCleanUpSettingAsync();
    }
}
