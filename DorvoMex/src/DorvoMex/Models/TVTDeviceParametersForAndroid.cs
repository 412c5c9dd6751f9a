namespace QuaviZo.sources
{
    /// <summary>
    /// The Android part of a level's device parameters.
    /// </summary>
    public class TVTDeviceParametersForAndroid
    {
        public int screenOrientation { get; set; }
    }
}
