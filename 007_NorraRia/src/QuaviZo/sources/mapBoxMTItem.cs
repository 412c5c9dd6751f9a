namespace QuaviZo.sources
{
    /// <summary>
    /// A row of MapBoxMT: a mapBoxItem with its call limits (authorized, refreshEvery, maxCallsPerDay)
    /// and integer parameters.
    /// </summary>
    public class mapBoxMTItem
    {
        public int counter;
        public int type;
        public string param1 = "";
        public string param2 = "";
        public string param3 = "";
        public string param4 = "";
        public DateTime asked;
        public DateTime last;
        public int authorized;
        public int refreshEvery;
        public int maxCallsPerDay;
        public int iparam1;
        public int iparam2;
        public int iparam3;
        public int iparam4;
    }
}
