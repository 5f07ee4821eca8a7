using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VisuPress.Authentication;

namespace WebAPIClientCommunication
{
    public interface IUserDataClient
    {
        /// <summary>
        /// For use along user administration page
        ///     Get's a list view scha's view model built over the user management server
        /// </summary>
        /// <returns>It returns the list view scha's view model</returns>
        Task<List<UserModel>> Http_GetUserDataListAsync();

        /// <summary>
        /// For use along user administration page
        ///     Create new application's user using admin or new user
        /// </summary>
        /// <param name="newUserData">The new user's data to be created</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_PostUserDataAsync(UserModel newUserData);


        /// <summary>
        /// For use along user administration page
        ///     Modify existing application's user using admin's rights or modify own user data by matching served user's data
        /// </summary>
        /// <param name="userDataToUpdate">The user's data to modify</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_PutUserDataAsync(UserModel userDataToUpdate);

        /// <summary>
        /// For use along user administration page
        ///     Get a certain user account
        /// </summary>
        /// <param name="accountId">The user's account id</param>
        /// <returns>It returns the requested user if successfull otherwise null</returns>
        Task<UserModel> Http_GetUserDataAsync(string accountId);


        /// <summary>
        /// For use along user administration page
        ///     Delete existing application's user using admin's rights or delete own user data by matching served user's data
        /// </summary>
        /// <param name="accountId">The user's account id to be deleted</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_DeleteUserDataAsync(string accountId);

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
    }
}
