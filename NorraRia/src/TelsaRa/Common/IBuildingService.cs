using TVTAppAPIServices.Models.Building;
using TVTAppAPIServices.Models.Resources;

namespace TelsaRa
{
    /// <summary>
    /// Every call takes disctinctionName, roles and version. Outcomes come back inside a Result
    /// carrying either the value or an AppErrors.
    /// </summary>
    public interface IBuildingService
    {
        Task<Result<Notifications, AppErrors>> GetAllByBookingId(string disctinctionName, string[] roles, int bookingElt, string version);
        Task<Result<Batiment, AppErrors>> GetById(string disctinctionName, string[] roles, int buildingId, string version);
        Task<Result<BatimentStatus, AppErrors>> GetBatimentStatus(string disctinctionName, string[] roles, int buildingId, string version);
        Task<Result<Floor, AppErrors>> GetFloorById(string disctinctionName, string[] roles, int buildingId, int floorId, string version);
        Task<Result<Room, AppErrors>> GetRoomById(string disctinctionName, string[] roles, int buildingId, int roomId, string version);
    }

    /// <summary>
    /// Same calling shape as IBuildingService, scoped to a building, a floor or a room.
    /// </summary>
    public interface IResourceService
    {
        Task<Result<Ressource, AppErrors>> GetAllBuildingResource(string disctinctionName, string[] roles, int buildingId, string version);
        Task<Result<Ressource, AppErrors>> GetAllFloorResource(string disctinctionName, string[] roles, int buildingId, int floorId, string version);
        Task<Result<Ressource, AppErrors>> GetAllRoomResource(string disctinctionName, string[] roles, int buildingId, int roomId, string version);
    }

    /// <summary>
    /// What TelsaRa answers for a booking element: its buildings (sites) or its reported faults.
    /// </summary>
    public class Notifications
    {
        public int BookingElt { get; set; }
        /// <summary>
        /// Both lists start empty rather than null, so callers can add or enumerate without a null
        /// check.
        /// </summary>
        public List<Batiment> Sites { get; set; } = new List<Batiment>();
        public List<PageFault> PageFaults { get; set; } = new List<PageFault>();
    }
}
