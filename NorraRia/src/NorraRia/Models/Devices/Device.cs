namespace NorraRia.Models.Devices
{
    /// <summary>
    /// A player as the Computers table holds it.
    /// </summary>
    public class Device
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public string CustomField6 { get; set; }
        public string ScheduleLevel { get; set; }
    }
}
