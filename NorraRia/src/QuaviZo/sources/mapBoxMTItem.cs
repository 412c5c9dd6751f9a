namespace QuaviZo.sources
{
    /// <summary>
    /// A row of MapBoxMT: a mapBoxItem with its call limits (authorized, refreshEvery, maxCallsPerDay)
    /// and integer parameters.
    /// </summary>
    public class mapBoxMTItem : everyWhereDatabase.mapBoxItem
    {
        public int authorized;
        public int refreshEvery;
        public int maxCallsPerDay;
        public int iparam1;
        public int iparam2;
        public int iparam3;
        public int iparam4;
    }
}
