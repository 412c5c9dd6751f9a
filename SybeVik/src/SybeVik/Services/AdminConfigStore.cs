using System.Text.Json;
using NorraRia.Datas.Configuration.Interfaces;

namespace SybeVik.Services
{
    /// <summary>
    /// The admin pages' own settings (OAuth clients, federated servers, daily
    /// maintenance), one JSON file each in TVToolsDir/admin.
    /// </summary>
    public class AdminConfigStore
    {
        /// <summary>
        /// Static, so a single lock serialises every load and save of every file for all instances
        /// in the process.
        /// </summary>
        private static readonly SemaphoreSlim FileLock = new SemaphoreSlim(1, 1);
        private readonly string _directory;

        public AdminConfigStore(ITVToolsConfiguration configuration)
        {
            // A null TVToolsDir falls back to the relative path "data".
            _directory = Path.Combine(configuration.TVToolsDir ?? "data", "admin");
        }

        public string Directory => _directory;

        public async Task<T> LoadAsync<T>(string name) where T : new()
        {
            var path = Path.Combine(_directory, name + ".json");
            await FileLock.WaitAsync();
            try
            {
                // A missing file or a JSON "null" gives a new T(), so callers get an empty list
                // rather than null; malformed JSON throws JsonException.
                return File.Exists(path) ? JsonSerializer.Deserialize<T>(await File.ReadAllTextAsync(path)) ?? new T() : new T();
            }
            finally
            {
                FileLock.Release();
            }
        }

        public async Task SaveAsync<T>(string name, T value)
        {
            // Creates the folder before the first write; this does nothing if it already exists.
            System.IO.Directory.CreateDirectory(_directory);
            await FileLock.WaitAsync();
            try
            {
                await File.WriteAllTextAsync(Path.Combine(_directory, name + ".json"), JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true }));
            }
            finally
            {
                FileLock.Release();
            }
        }
    }
}
