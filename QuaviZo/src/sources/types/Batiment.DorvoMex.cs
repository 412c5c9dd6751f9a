namespace QuaviZo.sources
{
    // members of a building DorvoMex's controller uses
    public partial class Batiment
    {
        public string nomListeSalles = "";      // the Exchange room list of the building's rooms
    }
}
