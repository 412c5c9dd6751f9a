namespace TVTAppAPIServices.Models.Request
{
    public class Credentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// The refresh request carries both tokens together in one body.
    /// </summary>
    public class RefreshRequest
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
