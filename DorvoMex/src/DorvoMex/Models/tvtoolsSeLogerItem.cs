namespace DorvoMex.Models
{
    /// <summary>
    /// An ad of an agency's file, handed to the web page as read. The controller reads none of
    /// its values, so none are named here (README, DorvoMex left-out section).
    /// </summary>
    public class tvtoolsSeLogerItem
    {
    }
}
