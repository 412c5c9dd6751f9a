namespace DorvoMex.Models
{
    /// <summary>
    /// The "error" object of a Graph API error answer (code 190: the token has expired).
    /// </summary>
    public class FacebookError
    {
        public int code { get; set; }
        public string message { get; set; }
    }
}
