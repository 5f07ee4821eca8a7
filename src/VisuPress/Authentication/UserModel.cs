namespace VisuPress.Authentication
{
    /// <summary>
    /// An application user's account and login data
    /// </summary>
    public class UserModel
    {
        public string AccountId { get; set; }
        public string Password { get; set; }
    }
}
