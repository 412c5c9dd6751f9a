namespace everyWhereDatabase
{
    // members of a player of the registry that DorvoMex's controller reads
    public partial class TVToolsResponseComputersEVW
    {
        // id of the player's smart plug (shelly/kasa), switched by the controller; metArgument does
        // not fill it (its slot among S1..S6 is not known), so it stays "" until set
        [System.Xml.Serialization.XmlIgnore] public string Kasa1 = "";
    }
}
