namespace QuaviZo.sources
{
    // the indexes of myRights.rights DorvoMex's controller names
    public partial class myRights
    {
        public enum TELREVEXRight
        {
            ADMINISTRATION_OF_ZENBETEC = 41     // the zenbetec administrators (rights[41] elsewhere)
        }
    }
}
