namespace DorvoMex.Models
{
    /// <summary>
    /// The Yammer messages answer. The controller only logs it (the items are read from the
    /// answer parsed as instagramHead), so no member is named here.
    /// </summary>
    public class YammerHead
    {
    }
}
