namespace DorvoMex.Models
{
    /// <summary>
    /// An agency of immoList.xml, handed to the web page as read. The controller reads none of
    /// its values, so none are named here (README, DorvoMex left-out section).
    /// </summary>
    public class immoListElt
    {
    }
}
