using NorraRia.Datas.Databases.Buildings.Interfaces;
using NorraRia.Datas.Databases.Resources.Interfaces;
using TelsaRa;
using TVTAppAPIServices.Models.Building;
using TVTAppAPIServices.Models.Resources;
using Core = QuaviZo.sources;

namespace TVTAppAPIServices
{
    /// <summary>
    /// TelsaRa's buildings: the Site rows of a booking element with their floors, rooms and sensors
    /// (BatimentRepository), answered as TelsaRa's models.
    /// </summary>
    public class BuildingService : IBuildingService
    {
        private readonly IBatimentRepository _batimentRepository;

        public BuildingService(IBatimentRepository batimentRepository)
        {
            _batimentRepository = batimentRepository;
        }

        public async Task<Result<Notifications, AppErrors>> GetAllByBookingId(string disctinctionName, string[] roles, int bookingElt, string version)
        {
            // Mode 0 takes the booking element id, unlike mode 1 in GetSiteAsync, which takes a
            // building id.
            List<Core.Batiment> sites = await _batimentRepository.GetBatimentsAsync(bookingElt, 0);
            return new Notifications { BookingElt = bookingElt, Sites = sites.Select(ToModel).ToList() };
        }

        public async Task<Result<Batiment, AppErrors>> GetById(string disctinctionName, string[] roles, int buildingId, string version)
        {
            Core.Batiment site = await GetSiteAsync(buildingId);
            if (site == null) return AppErrors.NotFound("Unknown building " + buildingId);
            return ToModel(site);
        }

        public async Task<Result<BatimentStatus, AppErrors>> GetBatimentStatus(string disctinctionName, string[] roles, int buildingId, string version)
        {
            Core.Batiment site = await GetSiteAsync(buildingId);
            if (site == null) return AppErrors.NotFound("Unknown building " + buildingId);
            BatimentStatus status = new BatimentStatus { Id = site.id, Name = site.name };
            // A room with no sensors reads as unoccupied, since Any over no matches is false.
            foreach (Core.Room room in site.Rooms)
            {
                // a room is occupied when one of its sensors says so
                bool occupied = site.capteurs.Any(c => c.roomID == room.id && c.occupancy != 0);
                status.Rooms.Add(new RoomStatus { Id = room.id, Name = room.name, Occupied = occupied });
            }
            return status;
        }

        public async Task<Result<Floor, AppErrors>> GetFloorById(string disctinctionName, string[] roles, int buildingId, int floorId, string version)
        {
            Core.Batiment site = await GetSiteAsync(buildingId);
            // Builds the whole building model to pick one floor. An unknown building and an
            // unknown floor both answer NotFound.
            Floor floor = site == null ? null : ToModel(site).Floors.FirstOrDefault(f => f.Id == floorId);
            if (floor == null) return AppErrors.NotFound("Unknown floor " + floorId);
            return floor;
        }

        public async Task<Result<Room, AppErrors>> GetRoomById(string disctinctionName, string[] roles, int buildingId, int roomId, string version)
        {
            Core.Batiment site = await GetSiteAsync(buildingId);
            Room room = site == null ? null : ToModel(site).Rooms.FirstOrDefault(r => r.Id == roomId);
            if (room == null) return AppErrors.NotFound("Unknown room " + roomId);
            return room;
        }

        private async Task<Core.Batiment> GetSiteAsync(int buildingId)
        {
            // mode 1: the site of that id
            List<Core.Batiment> sites = await _batimentRepository.GetBatimentsAsync(buildingId, 1);
            // An empty result gives null, which callers turn into NotFound; extra rows are
            // ignored.
            return sites.FirstOrDefault();
        }

        internal static Batiment ToModel(Core.Batiment site)
        {
            Batiment b = new Batiment { Id = site.id, Name = site.name, Description = site.description };
            // Rooms must be filled before floors, because each floor's Rooms is filtered from
            // b.Rooms. Swapping the loops leaves every floor empty.
            foreach (Core.Room r in site.Rooms)
            {
                b.Rooms.Add(new Room { Id = r.id, BuildingId = site.id, FloorId = r.floorID, Name = r.name, Description = r.description, Capacity = r.capacity });
            }
            foreach (Core.Floor f in site.Floors)
            {
                // Floors share the same Room instances as b.Rooms. A room whose floorID matches no
                // floor appears only in b.Rooms.
                b.Floors.Add(new Floor { Id = f.id, BuildingId = site.id, Name = f.name, Description = f.description, Rooms = b.Rooms.Where(r => r.FloorId == f.id).ToList() });
            }
            return b;
        }
    }

    /// <summary>
    /// Resources of the ressourcesTVT table: owner type 2 a building, 1 a room; a floor's are its rooms'.
    /// </summary>
    public class ResourceService : IResourceService
    {
        private readonly IBatimentRepository _batimentRepository;
        private readonly IRessourceRepository _ressourceRepository;

        public ResourceService(IBatimentRepository batimentRepository, IRessourceRepository ressourceRepository)
        {
            _batimentRepository = batimentRepository;
            _ressourceRepository = ressourceRepository;
        }

        public async Task<Result<Ressource, AppErrors>> GetAllBuildingResource(string disctinctionName, string[] roles, int buildingId, string version)
        {
            Ressource res = new Ressource { BuildingId = buildingId };
            // Owner type 2 is a building. The id is not checked, so an unknown building answers an
            // empty list rather than NotFound.
            await AddAsync(res, buildingId, 2);
            return res;
        }

        public async Task<Result<Ressource, AppErrors>> GetAllFloorResource(string disctinctionName, string[] roles, int buildingId, int floorId, string version)
        {
            Core.Batiment site = (await _batimentRepository.GetBatimentsAsync(buildingId, 1)).FirstOrDefault();
            if (site == null) return AppErrors.NotFound("Unknown building " + buildingId);
            Ressource res = new Ressource { BuildingId = buildingId, FloorId = floorId };
            // One repository call per room, run one after another. A floor with no rooms answers
            // an empty list.
            foreach (Core.Room room in site.Rooms.Where(r => r.floorID == floorId))
            {
                await AddAsync(res, room.id, 1);
            }
            return res;
        }

        public async Task<Result<Ressource, AppErrors>> GetAllRoomResource(string disctinctionName, string[] roles, int buildingId, int roomId, string version)
        {
            Ressource res = new Ressource { BuildingId = buildingId, RoomId = roomId };
            // Owner type 1 is a room. As for buildings, an unknown room id answers an empty list.
            await AddAsync(res, roomId, 1);
            return res;
        }

        private async Task AddAsync(Ressource res, int ownerId, int ownerType)
        {
            foreach (Core.ressource r in await _ressourceRepository.GetRessourcesAsync(ownerId, ownerType, 0))
            {
                res.Items.Add(new RessourceItem { Id = r.id, OwnerId = r.ownerId, OwnerType = r.ownerType, Type = r.Type, Name = r.Name });
            }
        }
    }
}
