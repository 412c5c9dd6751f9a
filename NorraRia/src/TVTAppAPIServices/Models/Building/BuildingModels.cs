namespace TVTAppAPIServices.Models.Building
{
    /// <summary>
    /// A building (Site row) as TelsaRa answers it, with its floors and rooms.
    /// </summary>
    public class Batiment
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Both lists start empty. ToModel fills Rooms first; each floor's Rooms then holds the
        /// same instances.
        /// </summary>
        public List<Floor> Floors { get; set; } = new List<Floor>();
        public List<Room> Rooms { get; set; } = new List<Room>();
    }

    public class Floor
    {
        public int Id { get; set; }
        public int BuildingId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<Room> Rooms { get; set; } = new List<Room>();
    }

    public class Room
    {
        public int Id { get; set; }
        public int BuildingId { get; set; }
        /// <summary>
        /// Matches Floor.Id; ToModel groups rooms into floors by this value.
        /// </summary>
        public int FloorId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Capacity { get; set; }
    }

    /// <summary>
    /// Occupancy of a building's rooms, from its sensors.
    /// </summary>
    public class BatimentStatus
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<RoomStatus> Rooms { get; set; } = new List<RoomStatus>();
    }

    public class RoomStatus
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// True when any sensor of the room reports a non-zero occupancy.
        /// </summary>
        public bool Occupied { get; set; }
    }
}
