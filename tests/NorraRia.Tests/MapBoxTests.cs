using Microsoft.Extensions.DependencyInjection;
using NorraRia.Datas.Common.Services.Interfaces;
using QuaviZo.sources;
using mapBoxItem = everyWhereDatabase.mapBoxItem;

namespace NorraRia.Tests
{
    public class MapBoxTests : IClassFixture<NorraRiaApp>
    {
        private readonly NorraRiaApp _app;

        public MapBoxTests(NorraRiaApp app)
        {
            _app = app;
        }

        [Fact]
        public async Task MapBoxItemsAreSavedFoundByTheirFirstParameterUpdatedAndDeleted()
        {
            using IServiceScope scope = _app.Services.CreateScope();
            IMapBoxService mapBox = scope.ServiceProvider.GetRequiredService<IMapBoxService>();
            // The key is unique per run so the lookups by first parameter find only the rows this
            // test made, even when other tests share the database.
            string key = "addr-" + Guid.NewGuid().ToString("N");

            // type and param2 are stored as given; only param1 is the lookup key.
            int id = await mapBox.CreateMapBoxItemAsync(new mapBoxItem { type = 2, param1 = key, param2 = "48.85,2.35" });
            mapBoxItem found = Assert.Single(await mapBox.GetMapBoxItemsAsync(key));
            Assert.Equal(id, found.counter);
            Assert.Equal("48.85,2.35", found.param2);
            found.param2 = "45.76,4.83";
            Assert.True(await mapBox.UpdateMapBoxItemAsync(found));
            Assert.Equal("45.76,4.83", (await mapBox.GetMapBoxItemByIdAsync(id)).param2);
            Assert.True(await mapBox.DeleteMapBoxItemAsync(id));
            Assert.Empty(await mapBox.GetMapBoxItemsAsync(key));

            // The MT item reuses the same key and is deleted at the end so reruns leave no rows
            // behind.
            int mt = await mapBox.CreateMapBoxMTItemAsync(new mapBoxMTItem { param1 = key, maxCallsPerDay = 500, refreshEvery = 60 });
            mapBoxMTItem limits = Assert.Single(await mapBox.GetMapBoxMTItemsAsync(key));
            Assert.Equal(500, limits.maxCallsPerDay);
            Assert.Equal(60, limits.refreshEvery);
            Assert.True(await mapBox.DeleteMapBoxMTItemAsync(mt));
        }
    }
}
