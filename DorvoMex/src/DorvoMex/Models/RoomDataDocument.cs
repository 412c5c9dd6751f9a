namespace DorvoMex.Models
{
    /// <summary>
    /// A document of a room (sent with the consent mail), in the shape of the room's other
    /// lists (dispositions, ressources, services) so that its texts survive the round trip.
    /// </summary>
    public class RoomDataDocument
    {
        public int id { get; set; }
        public string enText { get; set; }
        public string frText { get; set; }
        public string picture { get; set; }
    }
}
