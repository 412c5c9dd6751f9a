namespace QuaviZo.Helper
{
    // bits of myXML.flag1 as the controller names them (0x10 public read, 0x100 not used in edition mode)
    public enum Flags
    {
        DATABASE_ONLY_SIMPLE_UPDATE = 0x200   // a new record updates the sibling masterDb.xml the simple way
    }
}
