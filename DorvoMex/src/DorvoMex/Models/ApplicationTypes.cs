namespace DorvoMex.Models
{
    /// <summary>
    /// Kind of client application (Providers.Client.ApplicationType).
    /// </summary>
    public enum ApplicationTypes
    {
        JavaScript = 0
    }
}
