using Microsoft.Extensions.DependencyInjection;
using NorraRia.Datas.Common.Services.Archive;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Databases.Medias.Interfaces;
using NorraRia.Datas.Databases.Scheduling.Interfaces;
using QuaviZo.sources;

namespace NorraRia.Tests
{
    public class MediaLibraryTests : IClassFixture<NorraRiaApp>
    {
        private readonly NorraRiaApp _app;

        public MediaLibraryTests(NorraRiaApp app)
        {
            _app = app;
        }

        [Fact]
        public async Task MediaItemSavedInADirectoryIsListedAndArchived()
        {
            using IServiceScope scope = _app.Services.CreateScope();
            IMediaItemRepository repository = scope.ServiceProvider.GetRequiredService<IMediaItemRepository>();
            // The name is unique because every test of this class shares one fixture database, and
            // the directory is later picked out by this name.
            string dirName = "dir" + Guid.NewGuid().ToString("N").Substring(0, 8);

            MediaItems dir = await repository.CreateAsync(new MediaItems { type = 1, dirType = 1, level = 0, name = dirName }, "tester");
            // level holds the parent directory's compteur, which places the clip inside it.
            // dirType 1 rows come back from GetDirectoriesByLevelAsync, dirType 0 rows from
            // GetFilesByLevelAsync.
            MediaItems clip = await repository.CreateAsync(new MediaItems { type = 1, dirType = 0, level = dir.compteur, name = "clip.mp4", title = "Clip", duration = 12, sizex = 1920, sizey = 1080 }, "tester");

            List<MediaItems> files = await repository.GetFilesByLevelAsync(dir.compteur);
            MediaItems listed = Assert.Single(files);
            Assert.Equal(clip.compteur, listed.compteur);
            Assert.Equal("Clip", listed.title);
            Assert.Equal(12, listed.duration);
            Assert.Equal(1080, listed.sizey);
            // createdBy takes the second argument of CreateAsync.
            Assert.Equal("tester", listed.createdBy);
            Assert.Equal(dir.compteur, (await repository.GetDirectoriesByLevelAsync(0)).Single(d => d.name == dirName).compteur);

            Assert.True(await repository.ArchiveAsync(clip.compteur, true, 7, "a@b"));
            // The name lookup ignores case ("CLIP.mp4" finds "clip.mp4") and skips archived items
            // unless includeArchived is set.
            Assert.Null(await repository.FindByNameAsync("CLIP.mp4", dir.compteur, 1));
            Assert.True((await repository.FindByNameAsync("CLIP.mp4", dir.compteur, 1, includeArchived: true)).archived);
        }

        [Fact]
        public async Task DirectorySearchListsOnlyTheDirectoriesOfItsCompany()
        {
            using IServiceScope scope = _app.Services.CreateScope();
            IMediaItemRepository repository = scope.ServiceProvider.GetRequiredService<IMediaItemRepository>();
            string suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            MediaItems own = await repository.CreateAsync(new MediaItems { type = 1, dirType = 1, level = 0, name = "own" + suffix }, "tester");
            // The row is written with plain SQL so it can carry a company_ID other than the one
            // the repository gives; the search must leave it out.
            _app.Scalar("INSERT INTO MediaItems (type, dirType, level, name, company_ID) VALUES (1, 1, 0, @name, 2)", ("@name", "other" + suffix));

            List<MediaItems> found = await repository.SearchByTextAsync("", 1, 0, 2, "", null, 0);
            Assert.Contains(found, d => d.compteur == own.compteur);
            Assert.DoesNotContain(found, d => d.name == "other" + suffix);
        }

        [Fact]
        public async Task TimeBlockReadAndSavedAgainKeepsItsLevel()
        {
            using IServiceScope scope = _app.Services.CreateScope();
            IScheduleRepository schedules = scope.ServiceProvider.GetRequiredService<IScheduleRepository>();
            IScheduleElementRepository elements = scope.ServiceProvider.GetRequiredService<IScheduleElementRepository>();
            // A random level keeps this schedule apart from the schedules of other tests in the
            // shared database.
            int level = Random.Shared.Next(100000, 900000);
            DateTime day = new DateTime(2026, 3, 3);
            Schedule schedule = await schedules.CreateAsync(new Schedule { SName = "tuesday", SDay = day, SDValid = day, SType = 0, SLevel = level }, 1);
            SElement block = await elements.CreateAsync(new SElement { SEName = "morning", _StartTime = day.AddHours(8), _EndTime = day.AddHours(12), ScheduleID = schedule.CompteurS, scheduleLevel = level }, 1);

            SElement read = await elements.GetByIdAsync(block.CompteurSE);
            read.SEName = "afternoon";
            // Saving an element that was read back must not reset its level. The check reads the
            // SLevel column with SQL rather than through the repository.
            await elements.UpdateAsync(read, 1);

            Assert.Equal(level, Convert.ToInt32(_app.Scalar("SELECT SLevel FROM ScheduleElements WHERE CompteurSE = @id", ("@id", block.CompteurSE))));
        }

        [Fact]
        public async Task ScheduleWithATimeBlockAndItsMediaIsReadBack()
        {
            using IServiceScope scope = _app.Services.CreateScope();
            IScheduleRepository schedules = scope.ServiceProvider.GetRequiredService<IScheduleRepository>();
            IScheduleElementRepository elements = scope.ServiceProvider.GetRequiredService<IScheduleElementRepository>();
            int level = Random.Shared.Next(100000, 900000);
            DateTime day = new DateTime(2026, 3, 2);

            Schedule schedule = await schedules.CreateAsync(new Schedule { SName = "monday", SDay = day, SDValid = day, SType = 0, SLevel = level }, 1);
            SElement block = await elements.CreateAsync(new SElement { SEName = "morning", _StartTime = day.AddHours(8), _EndTime = day.AddHours(12), ScheduleID = schedule.CompteurS, scheduleLevel = level }, 1);
            // MediaItemID 42 is only stored and read back; no media item with that id is needed.
            await elements.CreateItemAsync(new SEItem { SEID = block.CompteurSE, MediaItemID = 42, order = 0, _duration = 30 }, 1);

            // CheckIfExistsAsync gives the schedule's id for a day and level, and 0 once it is
            // deleted.
            Assert.Equal(schedule.CompteurS, await schedules.CheckIfExistsAsync(day, level));
            Schedule read = await schedules.GetWithElementsAsync(schedule.CompteurS);
            Assert.Equal("morning", Assert.Single(read.sel).SEName);
            SEItem item = Assert.Single(await elements.GetAllItemsByElementIdAsync(block.CompteurSE));
            Assert.Equal(42, item.MediaItemID);
            Assert.Equal(30, item._duration);

            // Deleting the schedule also removes its time blocks.
            await schedules.DeleteAsync(schedule.CompteurS, 1);
            Assert.Equal(0, await schedules.CheckIfExistsAsync(day, level));
            Assert.Null(await elements.GetByIdAsync(block.CompteurSE));
        }
        [Fact]
        public async Task OldMediaNoPlaylistUsesIsArchivedByTheCleanup()
        {
            using IServiceScope scope = _app.Services.CreateScope();
            IMediaItemRepository repository = scope.ServiceProvider.GetRequiredService<IMediaItemRepository>();
            MediaItems folder = await repository.CreateAsync(new MediaItems { type = 1, dirType = 1, level = 0, name = "cleanup" + Random.Shared.Next(100000, 900000) }, "tester");
            MediaItems unused = await repository.CreateAsync(new MediaItems { type = 1, dirType = 0, level = folder.compteur, name = "old.mp4" }, "tester");
            MediaItems inPlaylist = await repository.CreateAsync(new MediaItems { type = 1, dirType = 0, level = folder.compteur, name = "used.mp4" }, "tester");
            MediaItems recent = await repository.CreateAsync(new MediaItems { type = 1, dirType = 0, level = folder.compteur, name = "new.mp4" }, "tester");
            // Two of the three files get a date two years back. With monthsThreshold 6 both are
            // old enough, but the one still in a playlist must be kept, so exactly one is
            // archived.
            _app.Scalar("UPDATE MediaItems SET lastModified = @old WHERE compteur IN (@a, @b)", ("@old", DateTime.Now.AddYears(-2)), ("@a", unused.compteur), ("@b", inPlaylist.compteur));
            string configDir = Path.Combine(_app.DataDir, "medias", "misc", "config");
            Directory.CreateDirectory(configDir);
            // dryRunMode is false so files really get archived, and folderId points at the folder
            // made above.
            File.WriteAllText(Path.Combine(configDir, "media_cleanup_config.json"), "{\"enabled\":true,\"globalSettings\":{\"dryRunMode\":false,\"monthsThreshold\":6},"
                + "\"clouds\":[{\"cloudName\":\"127.0.0.1:5080\",\"enabled\":true,\"targetFolders\":[{\"folderId\":" + folder.compteur + ",\"folderPath\":\"cleanup\"}]}]}");

            // The set holds the ids still used by playlists; those are never archived.
            ArchiveResult result = await scope.ServiceProvider.GetRequiredService<IArchivedFilesService>().ArchiveUnusedFilesAsync(new HashSet<int> { inPlaylist.compteur });

            Assert.True(result.Success);
            Assert.Equal(1, result.FilesArchived);
            Assert.True((await repository.GetByIdAsync(unused.compteur)).archived);
            Assert.False((await repository.GetByIdAsync(inPlaylist.compteur)).archived);
            Assert.False((await repository.GetByIdAsync(recent.compteur)).archived);
            // Exactly one log file is expected, so this data directory must see only one cleanup
            // run.
            Assert.Single(Directory.GetFiles(Path.Combine(_app.DataDir, "medias", "misc", "logs", "media_cleanup")));
        }
        [Fact]
        public async Task ScheduleLevelsAreFoundByTheirPathAndNamedFromTheRoot()
        {
            using IServiceScope scope = _app.Services.CreateScope();
            IScheduleLevelsService levels = scope.ServiceProvider.GetRequiredService<IScheduleLevelsService>();
            // A random company id keeps the hierarchy query to the three levels made here.
            int company = Random.Shared.Next(100000, 900000);
            // level holds the parent's id and masterLevel the root's id. SCOPE_IDENTITY returns
            // the id of the inserted row.
            int root = Convert.ToInt32(_app.Scalar("INSERT INTO ScheduleLevels (level, name, company_ID, masterLevel) VALUES (0, 'Company', @c, 0); SELECT SCOPE_IDENTITY();", ("@c", company)));
            int city = Convert.ToInt32(_app.Scalar("INSERT INTO ScheduleLevels (level, name, company_ID, masterLevel) VALUES (@p, 'Paris', @c, @p); SELECT SCOPE_IDENTITY();", ("@p", root), ("@c", company)));
            int hall = Convert.ToInt32(_app.Scalar("INSERT INTO ScheduleLevels (level, name, company_ID, masterLevel) VALUES (@p, 'Hall', @c, @r); SELECT SCOPE_IDENTITY();", ("@p", city), ("@c", company), ("@r", root)));

            // Path segments match names regardless of case. A path with an unknown segment gives
            // -1.
            Assert.Equal(hall, await levels.GetScheduleLevelIdFromPathAsync("Company\\paris\\Hall", company));
            Assert.Equal(-1, await levels.GetScheduleLevelIdFromPathAsync("Company\\Lyon", company));
            // The full name uses the stored casing, from the root down, separated by backslashes.
            Assert.Equal("Company\\Paris\\Hall", await levels.GetFullScheduleLevelNameAsync(hall));
            // Starting from 0 lists the whole tree from the root. Starting from a level lists that
            // level and the levels below it.
            Assert.Equal(new[] { root, city, hall }, (await levels.GetScheduleLevelsHierarchyAsync(company, 0)).Select(l => l.compteur));
            Assert.Equal(new[] { city, hall }, (await levels.GetScheduleLevelsHierarchyAsync(company, city)).Select(l => l.compteur));
        }
    }
}
