namespace QuaviZo.Helper
{
    // bits of myXML.flag1 as the controller names them (0x10 public read)
    public enum Flags
    {
        DATABASE_ONLY_SIMPLE_UPDATE = 0x100   // a table not used in edition mode: its masterDb.xml rows get the simple update (updateDatasFromTable3 tests 0x100 for it)
    }
}
