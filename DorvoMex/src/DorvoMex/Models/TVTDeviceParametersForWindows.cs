namespace QuaviZo.sources
{
    /// <summary>
    /// The Windows part of a level's device parameters: modePortrait bits (2 portrait, 4 vertical
    /// flip, 8 horizontal flip) and the screen size.
    /// </summary>
    public class TVTDeviceParametersForWindows
    {
        public int modePortrait { get; set; }
        public int scrx { get; set; }
        public int scry { get; set; }
    }
}
