/*
 * Exercises the Building and Resource HTTP endpoints and the resource repository of the shared app
 * and database. AddBuilding inserts a Site, a Floor and a Room with plain SQL and returns their
 * identity keys. Each test then adds sensors or resources the same way, calls the API through a
 * client signed in as a freshly added user, and reads fields from the JSON answers. The last test
 * calls the repository directly: first with a connection that is already closed, so the update
 * cannot run, then with an open one.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using NorraRia.Datas.Databases.Resources.Interfaces;
using QuaviZo.sources;

namespace NorraRia.Tests
{
    public class BuildingTests : IClassFixture<NorraRiaApp>
    {
        private readonly NorraRiaApp _app;

        public BuildingTests(NorraRiaApp app)
        {
            _app = app;
        }

        /// <summary>
        /// The Floor points to the Site through idBat. The Room points to the Site through site,
        /// and to the floor only through Param1, which holds "1," followed by the floor key, for
        /// example "1,37" for floor 37. The Sites answer lists the room under Floors[0], so that
        /// link is read.
        /// </summary>
        private (int site, int floor, int room) AddBuilding(int bookingElt)
        {
            int site = Convert.ToInt32(_app.Scalar("INSERT INTO Site (bookingElt, name, Description) VALUES (@b, 'HQ', 'main'); SELECT SCOPE_IDENTITY();", ("@b", bookingElt)));
            int floor = Convert.ToInt32(_app.Scalar("INSERT INTO Floors (idBat, name) VALUES (@s, 'Ground'); SELECT SCOPE_IDENTITY();", ("@s", site)));
            int room = Convert.ToInt32(_app.Scalar("INSERT INTO Room (site, name, capacity, Param1) VALUES (@s, 'Blue room', 8, @p1); SELECT SCOPE_IDENTITY();", ("@s", site), ("@p1", "1," + floor)));
            return (site, floor, room);
        }

        [Fact]
        public async Task BuildingsOfABookingElementWithFloorsRoomsAndOccupancy()
        {
            // Random.Next's upper bound is exclusive, so the id is in 100000–899999. The Sites
            // query for this id then sees only this test's site, unless another test drew the same
            // value.
            int bookingElt = Random.Shared.Next(100000, 900000);
            (int site, int floor, int room) = AddBuilding(bookingElt);
            // A sensor in this room with occupancy 1; the Status check below expects that room to
            // be reported as Occupied.
            _app.Scalar("INSERT INTO capteurs (name, batID, roomID, occupancy, Flags, ctype) VALUES ('pir', @s, @r, 1, 2, 0)", ("@s", site), ("@r", room));
            HttpClient client = await _app.SignedInClientAsync();

            // Sites nests each site's floors and, inside them, their rooms; the test reads the
            // first of each.
            JsonElement sites = await client.GetFromJsonAsync<JsonElement>($"/api/v1/Building/Sites?bookingElt={bookingElt}");
            JsonElement hq = sites.GetProperty("Sites")[0];
            Assert.Equal("HQ", hq.GetProperty("Name").GetString());
            Assert.Equal("Blue room", hq.GetProperty("Floors")[0].GetProperty("Rooms")[0].GetProperty("Name").GetString());

            JsonElement status = await client.GetFromJsonAsync<JsonElement>($"/api/v1/Building/Status?buildingId={site}");
            Assert.True(status.GetProperty("Rooms")[0].GetProperty("Occupied").GetBoolean());

            // A room id that no row has gives 404 rather than an empty body.
            HttpResponseMessage unknown = await client.GetAsync($"/api/v1/Building/Room?buildingId={site}&roomId=999999999");
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        }

        [Fact]
        public async Task ResourcesOfAFloorAreThoseOfItsRooms()
        {
            (int site, int floor, int room) = AddBuilding(Random.Shared.Next(100000, 900000));
            // This row's ownerId is the room and the next row's is the site. The floor query must
            // return the room's projector, and the building query the site's parking.
            _app.Scalar("INSERT INTO ressourcesTVT (ownerId, ownerType, [Type], Name) VALUES (@r, 1, 3, 'projector')", ("@r", room));
            _app.Scalar("INSERT INTO ressourcesTVT (ownerId, ownerType, [Type], Name) VALUES (@s, 2, 4, 'parking')", ("@s", site));
            HttpClient client = await _app.SignedInClientAsync();

            JsonElement floorRes = await client.GetFromJsonAsync<JsonElement>($"/api/v1/Resource/Floor?buildingId={site}&floorId={floor}");
            Assert.Equal("projector", floorRes.GetProperty("Items")[0].GetProperty("Name").GetString());
            JsonElement buildingRes = await client.GetFromJsonAsync<JsonElement>($"/api/v1/Resource/Building?buildingId={site}");
            Assert.Equal("parking", buildingRes.GetProperty("Items")[0].GetProperty("Name").GetString());
        }

        [Fact]
        public async Task ResourceWhoseUpdateFailedStaysModifiedAndIsSavedNextTime()
        {
            (int site, int floor, int room) = AddBuilding(Random.Shared.Next(100000, 900000));
            // The stored row still has Name 'parking'. Its key is reused for the in-memory
            // resource below.
            int id = Convert.ToInt32(_app.Scalar("INSERT INTO ressourcesTVT (ownerId, ownerType, [Type], Name) VALUES (@s, 2, 4, 'parking'); SELECT SCOPE_IDENTITY();", ("@s", site)));
            using IServiceScope scope = _app.Services.CreateScope();
            IRessourceRepository repository = scope.ServiceProvider.GetRequiredService<IRessourceRepository>();
            // The in-memory copy carries the new name, and modifs = true marks it for writing.
            ressource parking = new ressource { id = id, ownerId = site, ownerType = 2, Type = 4, Name = "garage", modifs = true };
            Batiment bat = new Batiment { id = site, ressources = new List<ressource> { parking } };

            // the connection is lost when the update runs
            using (SqlConnection lost = new SqlConnection(_app.ConnectionString))
            {
                // The connection is opened and closed again before the call, so the repository
                // gets a closed connection. The call returns without throwing, so the failure
                // shows only through modifs and the unchanged row.
                await lost.OpenAsync();
                await lost.CloseAsync();
                await repository.UpdateAllForBatimentAsync(lost, bat);
            }
            Assert.True(parking.modifs);
            Assert.Equal("parking", _app.Scalar("SELECT Name FROM ressourcesTVT WHERE compteur = @id", ("@id", id)));

            using (SqlConnection connection = new SqlConnection(_app.ConnectionString))
            {
                await connection.OpenAsync();
                // The same Batiment object is passed again on an open connection; now the row
                // takes "garage" and modifs is cleared.
                await repository.UpdateAllForBatimentAsync(connection, bat);
            }
            Assert.False(parking.modifs);
            Assert.Equal("garage", _app.Scalar("SELECT Name FROM ressourcesTVT WHERE compteur = @id", ("@id", id)));
        }
    }
}
