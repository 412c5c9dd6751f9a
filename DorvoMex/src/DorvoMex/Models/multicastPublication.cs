namespace DorvoMex.Models
{
    /// <summary>
    /// A request to publish one record of a database to the players (emergency when not 0).
    /// </summary>
    public class multicastPublication
    {
        public int id { get; set; }
        public int idr { get; set; }
        public int emergency { get; set; }
    }
}
