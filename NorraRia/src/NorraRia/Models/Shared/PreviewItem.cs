namespace NorraRia.Models.Shared
{
    /// <summary>
    /// An item of a preview: the plug-ins' item (fields by name).
    /// </summary>
    public class PreviewItem : TVTools.Plugins.Interfaces.Models.PreviewItem
    {
    }
}
