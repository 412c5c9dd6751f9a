using System.IO;

namespace DorvoMex.Helper
{
    /// <summary>
    /// The controller names the core's thumbnail helper as DorvoMex.Helper.WindowsThumbnailProvider:
    /// the same static members (GetThumbnail, getVignette*TempName), plus the name of a widget's
    /// parameters file.
    /// </summary>
    public class WindowsThumbnailProvider : QuaviZo.Helper.WindowsThumbnailProvider
    {
        // the widget's parameters (TVTWIDGETPARAMS) beside it: x.emi -> x_widget.xml, as the
        // designs' widget parameters are named (getMeteoParamsFromDesignName)
        public static string getVignetteWidgetXMLName(string fileName)
        {
            string dir = Path.GetDirectoryName(fileName);
            string name = Path.GetFileNameWithoutExtension(fileName) + "_widget.xml";
            return string.IsNullOrEmpty(dir) ? name : dir + "\\" + name;
        }
    }
}
