using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using NorraRia.Datas.Common.Services.Solum;
using NorraRia.Datas.Databases.Solum.Interfaces;

namespace NorraRia.Tests
{
    public class SolumSyncTests
    {
        /// <summary>
        /// The ESL cloud's label list, answered on 127.0.0.1 by a listener of the test.
        /// </summary>
        private static (HttpListener, string) CloudAnswering(Func<string> labels)
        {
            // The cloud answers 200 with the labels only for bearer token "tok" on /labels, and
            // 401 with "{}" otherwise. labels is called on every request, so changes to the code
            // list show up in the next sync.
            return LocalServer.Start(async context =>
            {
                bool authorized = context.Request.Headers["Authorization"] == "Bearer tok" && context.Request.Url.AbsolutePath == "/labels";
                context.Response.StatusCode = authorized ? 200 : 401;
                byte[] body = Encoding.UTF8.GetBytes(authorized ? labels() : "{}");
                await context.Response.OutputStream.WriteAsync(body);
            });
        }

        /// <summary>
        /// The gateway name is "GW-" plus the first three characters of the label code, so labels
        /// sharing a prefix share a gateway.
        /// </summary>
        private static string Label(string code) =>
            $"{{\"labelCode\":\"{code}\",\"type\":\"NEWTON_9_7_6C\",\"networkStatus\":true,\"battery\":\"GOOD\",\"lastResponseTime\":\"2026-12-01 10:20:30.123456\",\"gateway\":{{\"name\":\"GW-{code.Substring(0, 3)}\"}},\"articleList\":[{{\"articleId\":\"A1\",\"articleName\":\"Milk\"}}]}}";

        [Fact]
        public async Task LabelsOfTheCloudAreStoredAndThoseNoLongerListedRemoved()
        {
            // The random uppercase prefix keeps the labels, the store and the gateway of each run
            // apart; the store code is its first four characters.
            string prefix = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
            string store = prefix.Substring(0, 4);
            List<string> codes = new List<string> { prefix + "01", prefix + "02" };
            (HttpListener cloud, string url) = CloudAnswering(() => "{\"labelList\":[" + string.Join(",", codes.Select(Label)) + "]}");
            using NorraRiaApp app = new NorraRiaApp();
            using WebApplicationFactory<Program> solumApp = app.WithWebHostBuilder(b => b.UseSetting("Solum:BaseUrl", url).UseSetting("Solum:AccessToken", "tok"));
            using IServiceScope scope = solumApp.Services.CreateScope();
            ISolumSyncService sync = scope.ServiceProvider.GetRequiredService<ISolumSyncService>();
            ISolumLabelRepository labels = scope.ServiceProvider.GetRequiredService<ISolumLabelRepository>();

            Assert.Equal(2, await sync.SyncLabelsAsync("TVT", store));
            var stored = await labels.GetByLabelCodeAsync(prefix + "01");
            // Width and colour depth come from the label type; ColorDepth is the last segment of
            // that type.
            Assert.Equal(672, stored.ImageWidth);
            Assert.Equal("6C", stored.ColorDepth);
            Assert.Equal("Milk", stored.ArticleName);
            // The fraction of a second in lastResponseTime is dropped from the comparison.
            Assert.Equal("2026-12-01 10:20:30", stored.LastResponseTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            var company = await scope.ServiceProvider.GetRequiredService<ISolumCompanyRepository>().GetByCodesAsync("TVT", store);
            Assert.Equal(company.Compteur, stored.CompanyCompteur);
            Assert.NotNull(company.LastSyncAt);
            Assert.Equal(stored.GatewayCompteur, (await scope.ServiceProvider.GetRequiredService<ISolumGatewayRepository>().GetByGatewayCodeAsync("GW-" + prefix.Substring(0, 3))).Compteur);

            // Dropping a code changes the cloud's next answer. The forced sync must delete the
            // label that is no longer listed and keep the remaining label's row.
            codes.RemoveAt(1);
            Assert.Equal(1, await sync.ForceSyncAsync("TVT", store));
            Assert.Null(await labels.GetByLabelCodeAsync(prefix + "02"));
            Assert.Equal(stored.Compteur, (await labels.GetByLabelCodeAsync(prefix + "01")).Compteur);
            cloud.Stop();
        }

        [Fact]
        public async Task RefusedByTheCloudNothingIsSynchronised()
        {
            (HttpListener cloud, string url) = CloudAnswering(() => "{}");
            using NorraRiaApp app = new NorraRiaApp();
            using WebApplicationFactory<Program> solumApp = app.WithWebHostBuilder(b => b.UseSetting("Solum:BaseUrl", url).UseSetting("Solum:AccessToken", "wrong"));
            using IServiceScope scope = solumApp.Services.CreateScope();
            ISolumSyncService sync = scope.ServiceProvider.GetRequiredService<ISolumSyncService>();

            Assert.Equal(0, await sync.SyncLabelsAsync("TVT", "R" + Random.Shared.Next(1000, 9999)));
            // A refused sync does not count as done, so a sync is still due.
            Assert.True(sync.ShouldSync());
            cloud.Stop();
        }
    }
}
