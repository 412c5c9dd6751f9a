namespace QuaviZo.sources
{
    // the database layer comes in with the 004 database files
    public partial class TVToolsLocalDatabase
    {
    }
}
