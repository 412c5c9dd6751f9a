namespace TVTAppAPIServices.Models.Resources
{
    /// <summary>
    /// The resources (ressourcesTVT rows) of a building, a floor or a room.
    /// </summary>
    public class Ressource
    {
        public int BuildingId { get; set; }
        public int FloorId { get; set; }
        public int RoomId { get; set; }
        public List<RessourceItem> Items { get; set; } = new List<RessourceItem>();
    }

    public class RessourceItem
    {
        public int Id { get; set; }
        public int OwnerId { get; set; }
        public int OwnerType { get; set; }
        public int Type { get; set; }
        public string Name { get; set; }
    }
}
