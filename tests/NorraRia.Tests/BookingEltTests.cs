/*
 * Tests the booking element repository through the shared app's service container, and reads the
 * results back with raw SQL through the fixture's Scalar helper. The first test saves one object
 * graph three times: first with a building only, then with the building's Site key set and a room
 * and a sensor added, then with that room listed as deleted. The second test builds a repository
 * whose sensor repository points at a closed port, so a save throws partway through. It then
 * checks that the sensor's modifs flag survives, so that a later save through the normal
 * repository still writes the change.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using NorraRia.Datas.Configuration.Implementations;
using NorraRia.Datas.Databases.Booking.Implementations;
using NorraRia.Datas.Databases.Booking.Interfaces;
using NorraRia.Datas.Databases.Sensors.Implementations;
using QuaviZo.sources;

namespace NorraRia.Tests
{
    public class BookingEltTests : IClassFixture<NorraRiaApp>
    {
        private readonly NorraRiaApp _app;

        public BookingEltTests(NorraRiaApp app)
        {
            _app = app;
        }

        [Fact]
        public async Task BookingElementSavedWithItsBuildingThenItsRoomsAndSensors()
        {
            using IServiceScope scope = _app.Services.CreateScope();
            ITVTBookingEltRepository repository = scope.ServiceProvider.GetRequiredService<ITVTBookingEltRepository>();
            // A unique file name keeps this test's element apart from rows other tests leave in
            // the same database.
            string file = "booking" + Guid.NewGuid().ToString("N");
            TVTBookingElt elt = new TVTBookingElt { filename = file, Description = "calendars", TVTKeyID = "key-1" };
            elt.Batiments = new List<Batiment> { new Batiment { name = "HQ" } };

            // The save fills elt.idBElt, which the read below and the Site query use. The same
            // second argument, 4, goes to every save and read in this file.
            await repository.UpdateCompleteAsync(elt, 4);

            TVTBookingElt stored = Assert.Single(await repository.GetTVTRoomBookingEltsAsync(4, elt.idBElt));
            Assert.Equal(file, stored.filename);
            Assert.Equal("key-1", stored.TVTKeyID);
            // The building's Site row is found through the element id. Its compteur is the key
            // that the rooms and sensors saved next are attached to.
            int site = Convert.ToInt32(_app.Scalar("SELECT compteur FROM Site WHERE bookingElt = @b", ("@b", elt.idBElt)));

            Batiment bat = elt.Batiments[0];
            // With the Site key on the building, the second save puts the room under that site and
            // the sensor under batID equal to it, as the queries below expect.
            bat.id = site;
            bat.Rooms = new List<Room> { new Room { name = "Blue room", capacity = 8 } };
            bat.capteurs = new List<capteur> { new capteur { name = "pir", IEEE = "00:11" } };
            await repository.UpdateCompleteAsync(elt, 4);

            int room = Convert.ToInt32(_app.Scalar("SELECT compteur FROM Room WHERE site = @s AND name = 'Blue room'", ("@s", site)));
            Assert.Equal(8L, Convert.ToInt64(_app.Scalar("SELECT capacity FROM Room WHERE compteur = @r", ("@r", room))));
            // The save writes the sensor's key back into the capteur object, and it must equal the
            // compteur of the row found by batID and IEEE.
            Assert.Equal(bat.capteurs[0].id, Convert.ToInt32(_app.Scalar("SELECT compteur FROM capteurs WHERE batID = @s AND IEEE = '00:11'", ("@s", site))));

            // Putting the room's key in deletedRooms is what removes the row on the third save, so
            // the site's room count drops to 0.
            bat.deletedRooms = new List<int> { room };
            await repository.UpdateCompleteAsync(elt, 4);
            Assert.Equal(0L, Convert.ToInt64(_app.Scalar("SELECT COUNT(*) FROM Room WHERE site = @s", ("@s", site))));
        }

        [Fact]
        public async Task SaveWhoseSensorUpdateFailsReportsItAndKeepsTheSensorModified()
        {
            using IServiceScope scope = _app.Services.CreateScope();
            ITVTBookingEltRepository repository = scope.ServiceProvider.GetRequiredService<ITVTBookingEltRepository>();
            TVTBookingElt elt = new TVTBookingElt { filename = "booking" + Guid.NewGuid().ToString("N"), Description = "calendars" };
            elt.Batiments = new List<Batiment> { new Batiment { name = "HQ" } };
            await repository.UpdateCompleteAsync(elt, 4);
            Batiment bat = elt.Batiments[0];
            // As in the first test, the building gets its Site key before the sensor is added, so
            // the sensor is stored under that site.
            bat.id = Convert.ToInt32(_app.Scalar("SELECT compteur FROM Site WHERE bookingElt = @b", ("@b", elt.idBElt)));
            capteur pir = new capteur { name = "pir", IEEE = "00:22" };
            bat.capteurs = new List<capteur> { pir };
            await repository.UpdateCompleteAsync(elt, 4);

            // the sensors' database cannot be reached while the renamed sensor is saved
            TVToolsConfiguration unreachable = new TVToolsConfiguration { ConnectionString = $"Server=127.0.0.1,{LocalServer.FreePort()};Database=NorraRia;User ID=sa;Password=x;Encrypt=False;Connect Timeout=2" };
            // ActivatorUtilities resolves every other constructor argument from the scope and
            // takes only this CapteurRepository as given, so only sensor writes go to the closed
            // port.
            ITVTBookingEltRepository cut = ActivatorUtilities.CreateInstance<TVTBookingEltRepository>(scope.ServiceProvider, new CapteurRepository(unreachable, NullLogger<CapteurRepository>.Instance));
            pir.name = "pir hall";
            pir.modifs = true;
            // Any exception type is accepted; the test only needs the save to stop.
            await Assert.ThrowsAnyAsync<Exception>(() => cut.UpdateCompleteAsync(elt, 4));
            // The failed save must leave modifs set, or the renamed sensor would be treated as
            // already saved.
            Assert.True(pir.modifs);

            // The same graph, saved again through the working repository, writes the new name and
            // clears modifs.
            await repository.UpdateCompleteAsync(elt, 4);
            Assert.False(pir.modifs);
            Assert.Equal("pir hall", _app.Scalar("SELECT name FROM capteurs WHERE compteur = @c", ("@c", pir.id)));
        }
    }
}
