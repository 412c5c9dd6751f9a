using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Scheduling.Interfaces;
using QuaviZo.sources;
using TVTUser = NorraRia.Models.Users.TVTUser;

namespace NorraRia.Datas.Databases.Scheduling.Implementations
{
    /// <summary>
    /// Schedule levels read as the core's getScheduleLevelsListSQL reads them (SELECT * by position; a
    /// user with a headLevel sees the roots and the levels whose masterLevel is that head). Full names
    /// are the names from the root down, joined with "\" as the level folders under schedules\.
    /// </summary>
    public class ScheduleLevelRepository : IScheduleLevelRepository
    {
        private readonly string _connectionString;
        private readonly ILogger<ScheduleLevelRepository> _logger;

        public ScheduleLevelRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<ScheduleLevelRepository> logger)
        {
            // A missing connection string fails when the repository is built, not at the first
            // query.
            _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
            _logger = logger;
        }

        /// <summary>
        /// id 0: all levels of the company; else mode 1 and 2 the children of level id, mode 0 the level id.
        /// </summary>
        public async Task<List<ScheduleLevels>> GetScheduleLevelsListAsync(int companyId, TVTUser? user, int id = 0, int mode = 0, string textToSearch = "")
        {
            // ReadAsync always adds @id, so with id 0 the parameter is present but unused. Modes 1
            // and 2 match level, the parent; the other modes match compteur.
            string sql = id == 0
                ? "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=@company_ID)) ORDER BY ScheduleLevels.compteur;"
                : mode == 1 || mode == 2
                    ? "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=@company_ID) AND ((ScheduleLevels.level)=@id));"
                    : "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=@company_ID) AND ((ScheduleLevels.compteur)=@id));";
            // With no user, or a headLevel of 0, ReadAsync applies no masterLevel filter.
            return await ReadAsync(sql, companyId, id, user?.headLevel ?? 0);
        }

        /// <summary>
        /// The starting level and all the levels under it, parents before their children.
        /// </summary>
        public async Task<List<ScheduleLevels>> GetScheduleLevelsHierarchyAsync(int companyId, int startingLevelId, int? headLevel = null)
        {
            // Loads every level of the company once, then walks the tree in memory.
            List<ScheduleLevels> all = await ReadAsync("SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=@company_ID)) ORDER BY ScheduleLevels.compteur;", companyId, 0, headLevel ?? 0);
            List<ScheduleLevels> result = new List<ScheduleLevels>();
            ScheduleLevels? start = all.FirstOrDefault(sl => sl.compteur == startingLevelId);
            if (start == null) return result;
            result.Add(start);
            // result grows while it is walked, so i reaches the newly added children in
            // breadth-first order. For example, start 5 with children 7 and 9, and 12 under 7,
            // gives 5, 7, 9, 12. The Count bound stops a cycle in the links from growing the list
            // forever, and a level that is its own parent is skipped.
            for (int i = 0; i < result.Count && result.Count <= all.Count; i++)
            {
                result.AddRange(all.Where(sl => sl.level == result[i].compteur && sl.compteur != result[i].compteur));
            }
            return result;
        }

        /// <summary>
        /// The level whose full name is fullPath ("\" or "/" between the names, case ignored), -1 when none.
        /// </summary>
        public async Task<int> GetScheduleLevelIdFromPathAsync(string fullPath, int companyId, TVTUser? user = null)
        {
            // The list is filtered by the user's headLevel, so a level hidden from that user gives
            // -1. Roots have level 0, which is why the walk starts at parent 0.
            List<ScheduleLevels> all = await GetScheduleLevelsListAsync(companyId, user);
            int parent = 0;
            int found = -1;
            // Empty segments are dropped, so "\a\\b/" resolves like "a\b". An empty path returns
            // -1.
            foreach (string name in fullPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // When two siblings share a name, the one with the lowest compteur wins, because
                // the list is ordered by compteur.
                ScheduleLevels? sl = all.FirstOrDefault(l => l.level == parent && string.Equals(l.name, name, StringComparison.OrdinalIgnoreCase));
                if (sl == null) return -1;
                found = sl.compteur;
                parent = sl.compteur;
            }
            return found;
        }

        public async Task<string?> GetFullScheduleLevelNameAsync(int levelId, TVTUser? user = null)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            List<string> names = new List<string>();
            // guard limits the climb to 100 steps, so a cycle in the parent links cannot loop
            // forever.
            int guard = 0;
            while (levelId != 0 && guard++ < 100)
            {
                using SqlCommand command = new SqlCommand("SELECT name, level FROM ScheduleLevels WHERE compteur=@id;", connection);
                command.Parameters.Add("@id", SqlDbType.Int).Value = levelId;
                using SqlDataReader reader = await command.ExecuteReaderAsync();
                // A missing level ends the climb and keeps the names gathered so far.
                if (!await reader.ReadAsync()) break;
                // Names are put in front, so 12 "c" under 7 "b" under 5 "a" gives "a\b\c".
                names.Insert(0, reader.IsDBNull(0) ? "" : reader.GetString(0));
                levelId = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
            }
            // null when levelId is 0 or the first lookup finds nothing.
            return names.Count == 0 ? null : string.Join("\\", names);
        }

        private async Task<List<ScheduleLevels>> ReadAsync(string sql, int companyId, int id, int headLevel)
        {
            List<ScheduleLevels> list = new List<ScheduleLevels>();
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand(sql, connection);
            command.Parameters.Add("@company_ID", SqlDbType.Int).Value = companyId;
            command.Parameters.Add("@id", SqlDbType.Int).Value = id;
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                ScheduleLevels p = new ScheduleLevels();
                // SELECT * is read by position: compteur, level, name, description, company_ID,
                // paramSL, paramSL1, masterLevel, FlagsWA. Moving or inserting a table column
                // shifts these indexes.
                if (!reader.IsDBNull(0)) p.compteur = reader.GetInt32(0);
                if (!reader.IsDBNull(1)) p.level = reader.GetInt32(1);
                if (!reader.IsDBNull(2)) p.name = reader.GetString(2);
                if (!reader.IsDBNull(3)) p.description = reader.GetString(3);
                if (!reader.IsDBNull(4)) p.company_ID = reader.GetInt32(4);
                if (!reader.IsDBNull(5)) p.paramSL = reader.GetString(5);
                if (!reader.IsDBNull(6)) p.paramSL1 = reader.GetString(6);
                if (!reader.IsDBNull(7)) p.masterLevel = reader.GetInt32(7);
                if (!reader.IsDBNull(8)) p.FlagsWA = reader.GetInt32(8);
                // Roots (level 0) are always kept. Other levels are kept only when masterLevel
                // equals headLevel, or when headLevel is 0.
                if (p.level != 0 && headLevel != 0 && p.masterLevel != headLevel) continue;
                list.Add(p);
            }
            return list;
        }
    }
}
