namespace QuaviZo.sources
{
    // the typeSEI values DorvoMex's controller names
    public partial class SEItem
    {
        public enum TypesItemsList
        {
            SetLegalParameters = 3,             // a command item
            Playlist = 5
        }
    }
}
