namespace TelsaRa
{
    /// <summary>
    /// Faults reported on a booking element's rooms (control room actions).
    /// </summary>
    public interface INotificationService
    {
        Task<Result<Notifications, AppErrors>> GetAllNotifications(string disctinctionName, string[] roles, int bookingElt, string version);
        Task<Result<bool, AppErrors>> PageFaultForm(PageFault pageFault, string version);
        Task<Result<bool, AppErrors>> PageFaultValidation(PageFault pageFault, string version);
        Task<Result<bool, AppErrors>> PageFaultClose(int id, string disctinctionName, string version);
        Task<Result<bool, AppErrors>> PageFaultFix(int id, string disctinctionName, string version, bool closed);
    }

    /// <summary>
    /// A fault reported on a room (PageFaults row). Status: 0 reported, 1 validated, 2 fixed, 3 closed.
    /// </summary>
    public class PageFault
    {
        public int Id { get; set; }
        public int BookingElt { get; set; }
        public int RoomId { get; set; }
        public string Description { get; set; }
        public string ReportedBy { get; set; }
        public int Status { get; set; }
        public string HandledBy { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
    }
}
