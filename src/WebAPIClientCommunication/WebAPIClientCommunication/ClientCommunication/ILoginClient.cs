using System;
using System.Threading.Tasks;
using VisuPress.Authentication;

namespace WebAPIClientCommunication
{
    public interface ILoginClient
    {
        /// <summary>
        /// For use login server HTTP-JWT
        ///     Login server returns JWT for user with correct login data
        /// </summary>
        /// <param name="user">Valid user's login data if valid JWT is returned otherwise login fails and string.Empty is returned</param>
        Task<string> Http_PostLoginForJwtAsync(VisuPress.Authentication.UserModel user);


        /// <summary>
        /// Check's for connection state to current WebAPI server instance
        /// if no connection is given Check reachability is requested and 
        /// if an server is reachable current server WebAPIPrefix is updated
        /// </summary>
        /// <returns>True if server connection is given otherwise false</returns>
        Task<bool> CheckWebAPIServerConnection();

        /// <summary>
        /// WebAPIPrefix URI that is used to communicate with WebAPI server instance.
        /// 
        /// This property could be modified using Task<bool> CheckWebAPIServerConnection() API function
        /// </summary>
        string            WebAPIPrefix          { get; set; }

        /// <summary>
        /// This function client verion that works together with WebAPI version  == this.APIVersion
        /// </summary>
        Version           APIVersion            { get; }

    }
}
