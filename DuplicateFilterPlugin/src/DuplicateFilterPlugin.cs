/*
 * Removes repeated feed items from a list of PreviewItem objects. Each item is reduced to a
 * SHA-256 key chosen by a detection mode, and an item is kept only if its key has not been seen
 * earlier in the same batch or in earlier calls. The seen-key set lives on the instance. When
 * persistHistory is on, InitializeAsync loads that set from a JSON file and each ProcessAsync
 * writes it back. Kept items are mutated in place with fields such as item_hash, which the
 * optional metadata merge uses to find the first occurrence of each key. Progress and errors go
 * both to the host logger and to a side log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using TVTools.Plugins.Interfaces;
using TVTools.Plugins.Interfaces.Models;

namespace DuplicateFilterPlugin;

public class DuplicateFilterPlugin : IRssUniversalPlugin
{
    /// <summary>
    /// Replaced wholesale by InitializeAsync when a dictionary is given. persistHistory,
    /// mergeDuplicateMetadata and similarityThreshold are read from it through GetConfigValue on
    /// every use, so they are never cached in fields.
    /// </summary>
    private Dictionary<string, object> _configuration;
    /// <summary>
    /// Holds base64 SHA-256 keys of accepted items and is shared across ProcessAsync calls, so an
    /// item accepted in one batch is dropped from every later batch. LoadHistoryAsync and
    /// TrimHistory replace the whole set.
    /// </summary>
    private HashSet<string> _seenItemHashes;
    /// <summary>
    /// Stays empty until LoadHistoryAsync or SaveHistoryAsync sets it. Once set, SaveHistoryAsync
    /// changes it only when the record-set cache folder exists.
    /// </summary>
    private string _historyFilePath;

    private DuplicateDetectionMode _detectionMode;
    private int _maxHistorySize;

    /// <summary>
    /// Resolved once per instance. Falls back to the temp folder when the host entry is missing or
    /// is not a string.
    /// </summary>
    private string _logPath = System.IO.Path.Combine(AppContext.GetData("TVTools.PluginLogsDir") as string ?? System.IO.Path.GetTempPath(), "DuplicateFilterPlugin.log"); // the host's setting Plugins:LogsDir

    public bool IsEnabled { get; set; } = true;

    public DuplicateFilterPlugin()
    {
        _configuration = new Dictionary<string, object>();
        _seenItemHashes = new HashSet<string>();
        _detectionMode = DuplicateDetectionMode.TitleAndLink;
        _maxHistorySize = 1000;

        // Simple log pour vérifier si les altérations sont appliquées
        WriteLog($"[CONSTRUCTOR] DuplicateFilterPlugin créé - Version compilée le {System.IO.File.GetLastWriteTime(GetType().Assembly.Location):yyyy-MM-dd HH:mm:ss}");
    }

    // Méthode simple pour écrire les logs
    private void WriteLog(string message)
    {
        try
        {
            var logDir = System.IO.Path.GetDirectoryName(_logPath);
            if (!System.IO.Directory.Exists(logDir))
            {
                System.IO.Directory.CreateDirectory(logDir);
            }

            // Uses local time with milliseconds. Each call reopens and appends to the file, and
            // the directory is created on demand.
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var logEntry = $"{timestamp} {message}{Environment.NewLine}";
            System.IO.File.AppendAllText(_logPath, logEntry);
        }
        catch
        {
            // Ignorer les erreurs de log
        }
    }

    // IPlugin implementation
    public string PluginId => "duplicate-filter";
    public string Name => "Duplicate Filter";
    public string Description => "Removes duplicate items from RSS feeds based on configurable criteria";
    public string Version => "1.0.0";
    public string Author => "TVTools Team";
    public int Priority => 800;

    // IRssUniversalPlugin implementation
    public ProcessingStage SupportedStages => ProcessingStage.FilterProcessing;
    public string[] Tags => new[] { "filter", "duplicate", "cleanup" };

    /// <summary>
    /// Lists the keys that LoadConfiguration and GetConfigValue read. detectionMode values are
    /// matched to enum names case-insensitively, so "titleAndLink" parses to TitleAndLink.
    /// </summary>
    public string ConfigurationSchema => @"{
            ""type"": ""object"",
            ""properties"": {
                ""detectionMode"": { 
                    ""type"": ""string"", 
                    ""enum"": [""title"", ""link"", ""titleAndLink"", ""content"", ""smart""],
                    ""default"": ""titleAndLink""
                },
                ""persistHistory"": { ""type"": ""boolean"", ""default"": true },
                ""maxHistorySize"": { ""type"": ""number"", ""default"": 1000 },
                ""similarityThreshold"": { ""type"": ""number"", ""default"": 0.9 }
            }
        }";

    public async Task InitializeAsync(Dictionary<string, object> configuration = null)
    {
        // With a null argument the previous dictionary and the constructor defaults stay in force.
        if (configuration != null)
        {
            _configuration = configuration;
            LoadConfiguration(configuration);
        }

        // Load history file path and existing history if persisting
        if (GetConfigValue("persistHistory", true))
        {
            // Runs after the configuration is applied, so the new persistHistory value decides
            // whether to load. The loaded set replaces any keys already held.
            await LoadHistoryAsync();
        }
    }

    public bool CanProcess(object input, UniversalPluginContext context)
    {
        // Arrays and other enumerables of PreviewItem are rejected; only a List<PreviewItem> (or a
        // subclass) qualifies.
        return input is List<PreviewItem>;
    }

    public async Task<PluginResult> ProcessAsync(object input, UniversalPluginContext context)
    {
        WriteLog($"[ProcessAsync] Début");
        WriteLog($"[ProcessAsync] Input type: {input?.GetType()?.Name ?? "null"}");
        WriteLog($"[ProcessAsync] Context: {context != null}, Services: {context?.Services != null}");

        try
        {

            context?.Services?.LogInformation($"[{Name}] Processing {input?.GetType()?.Name ?? "null"} for duplicates");

            WriteLog($"[ProcessAsync] Logger utilisé avec succès");

            // ProcessAsync repeats the type check itself and returns a failed result with the
            // input untouched.
            if (input is not List<PreviewItem> items)
            {
                return new PluginResult
                {
                    Success = false,
                    Output = input,
                    ErrorMessage = "Input is not a list of PreviewItems"
                };
            }

            context?.Services?.LogInformation($"[{Name}] Processing {items.Count} items for duplicates");
            WriteLog($"[ProcessAsync] Processing {items.Count} items for duplicates");

            var originalCount = items.Count;
            var uniqueItems = new List<PreviewItem>();
            var duplicatesRemoved = 0;
            var mergedMetadata = new Dictionary<string, List<Dictionary<string, object>>>();

            // Input order decides which copy survives. For example, with items A, B, A2 in
            // TitleAndLink mode, where A2 has A's title and link, the output is [A, B] and
            // duplicatesRemoved is 1.
            foreach (var item in items)
            {
                // Generate hash for the item
                var itemHash = ComputeItemHash(item);

                // The set also holds keys from earlier batches. An item matching a previous run is
                // therefore dropped even when it is first in this batch, and no kept item here
                // carries its hash for the merge to find.
                if (!_seenItemHashes.Contains(itemHash))
                {
                    _seenItemHashes.Add(itemHash);
                    uniqueItems.Add(item);

                    // Mark as unique
                    item.Fields["is_unique"] = true;
                    // Stored so MergeDuplicateMetadata and ApplyMergedMetadata can tie duplicates
                    // back to this kept item. These writes change the caller's objects as well.
                    item.Fields["item_hash"] = itemHash;
                }
                else
                {
                    duplicatesRemoved++;
                    context?.Services?.Log($"[{Name}] Duplicate found: {item.Title}", LogLevel.Debug);
                    WriteLog($"[ProcessAsync] Duplicate found: {item.Title}");

                    // Option: Merge metadata from duplicate
                    if (GetConfigValue("mergeDuplicateMetadata", false))
                    {
                        MergeDuplicateMetadata(uniqueItems, item, itemHash, mergedMetadata);
                    }
                }
            }

            // Apply merged metadata
            if (mergedMetadata.Any())
            {
                // Runs only after the whole batch, so every duplicate of a key has been collected
                // before the fields are written.
                ApplyMergedMetadata(uniqueItems, mergedMetadata);
            }

            // Trim history if too large
            if (_seenItemHashes.Count > _maxHistorySize)
            {
                // Checked once per batch, so the set can grow past the limit while items are being
                // processed.
                TrimHistory();
            }

            // Save history if persisting
            if (GetConfigValue("persistHistory", true))
            {
                await SaveHistoryAsync(context);
            }

            context?.Services?.LogInformation($"[{Name}] Filtered {duplicatesRemoved} duplicates. {uniqueItems.Count} unique items remain");
            WriteLog($"[ProcessAsync] Filtered {duplicatesRemoved} duplicates. {uniqueItems.Count} unique items remain");

            // Add summary metadata to remaining items
            foreach (var item in uniqueItems)
            {
                // Added after filtering, so only the returned items carry these fields.
                item.Fields["duplicate_check_performed"] = true;
                item.Fields["duplicate_filter_version"] = Version;
            }

            // HistorySize is measured after any trim.
            return new PluginResult
            {
                Success = true,
                Output = uniqueItems,
                Metadata = new Dictionary<string, object>
                {
                    ["OriginalCount"] = originalCount,
                    ["FilteredCount"] = uniqueItems.Count,
                    ["DuplicatesRemoved"] = duplicatesRemoved,
                    ["DetectionMode"] = _detectionMode.ToString(),
                    ["HistorySize"] = _seenItemHashes.Count
                }
            };
        }
        catch (Exception ex)
        {
            context?.Services?.LogError($"[{Name}] Error filtering duplicates: {ex.Message}");
            WriteLog($"[ProcessAsync] Error filtering duplicates: {ex.Message}");
            // By this point, items processed before the exception may already carry is_unique and
            // item_hash, and their keys are already in the history set.
            return new PluginResult
            {
                Success = false,
                Output = input,
                ErrorMessage = $"Error in {Name}: {ex.Message}"
            };
        }
    }

    private string ComputeItemHash(PreviewItem item)
    {
        string hashSource;

        // A null Title concatenates as empty, so in TitleAndLink mode the key source becomes "|"
        // plus the link. In Link mode every item without a link shares the key of "", so only the
        // first such item survives.
        switch (_detectionMode)
        {
            case DuplicateDetectionMode.Title:
                hashSource = item.Title ?? "";
                break;

            case DuplicateDetectionMode.Link:
                hashSource = GetItemLink(item);
                break;

            case DuplicateDetectionMode.TitleAndLink:
                hashSource = item.Title + "|" + GetItemLink(item);
                break;

            case DuplicateDetectionMode.Content:
                hashSource = GetFullContent(item);
                break;

            case DuplicateDetectionMode.Smart:
                hashSource = GetSmartHash(item);
                break;

            default:
                hashSource = item.Title + "|" + GetItemLink(item);
                break;
        }

        // Hashing gives every key the same 44-character base64 length, however long the source
        // text is.
        using var sha256 = SHA256.Create();
        var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(hashSource));
        return Convert.ToBase64String(hashBytes);
    }

    private string GetItemLink(PreviewItem item)
    {
        // A missing key and a null value both give "".
        if (item.Fields.TryGetValue("link", out var link))
            return link?.ToString() ?? "";

        return "";
    }

    private string GetFullContent(PreviewItem item)
    {
        var content = new List<string>
        {
            item.Title ?? "",
            item.Description ?? "",
            GetItemLink(item)
        };

        // The date is formatted to the minute, so items differing only in seconds match. An item
        // with a date never matches an otherwise equal item without one.
        if (item.PublishDate.HasValue)
            content.Add(item.PublishDate.Value.ToString("yyyy-MM-dd HH:mm"));

        return string.Join("|", content);
    }

    private string GetSmartHash(PreviewItem item)
    {
        // Smart hash: normalize content and compare similarity
        var normalizedTitle = NormalizeText(item.Title ?? "");
        var normalizedDescription = NormalizeText(item.Description ?? "");
        var link = GetItemLink(item);

        // Extract domain from link for better matching
        var domain = "";
        if (!string.IsNullOrEmpty(link) && Uri.TryCreate(link, UriKind.Absolute, out var uri))
        {
            domain = uri.Host;
        }

        // Read from configuration once per item.
        var similarityThreshold = GetConfigValue("similarityThreshold", 0.9);

        // For smart mode, we create a composite key that groups similar items
        if (CalculateSimilarity(normalizedTitle, normalizedDescription) > similarityThreshold)
        {
            return $"{domain}|{normalizedTitle}";
        }

        // Math.Min keeps Substring in range when the normalized description is shorter than 100
        // characters.
        return $"{domain}|{normalizedTitle}|{normalizedDescription.Substring(0, Math.Min(100, normalizedDescription.Length))}";
    }

    private string NormalizeText(string text)
    {
        // Only spaces, newlines, carriage returns and tabs are removed. Punctuation and other
        // whitespace characters stay.
        return text
            .ToLowerInvariant()
            .Replace(" ", "")
            .Replace("\n", "")
            .Replace("\r", "")
            .Replace("\t", "");
    }

    /// <summary>
    /// Returns (longer length minus edit distance) divided by longer length. For example, "abcd" vs
    /// "abce" has distance 1, giving (4-1)/4 = 0.75.
    /// </summary>
    private double CalculateSimilarity(string s1, string s2)
    {
        if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2))
            return 0;

        if (s1 == s2)
            return 1;

        var longer = s1.Length > s2.Length ? s1 : s2;
        var shorter = s1.Length > s2.Length ? s2 : s1;

        if (longer.Length == 0)
            return 1.0;

        var distance = ComputeLevenshteinDistance(longer, shorter);
        return (double)(longer.Length - distance) / longer.Length;
    }

    private int ComputeLevenshteinDistance(string s1, string s2)
    {
        // The table has (length+1) by (length+1) ints, so a long title and description cost memory
        // in proportion to their product.
        var matrix = new int[s1.Length + 1, s2.Length + 1];

        for (int i = 0; i <= s1.Length; i++)
            matrix[i, 0] = i;

        for (int j = 0; j <= s2.Length; j++)
            matrix[0, j] = j;

        for (int i = 1; i <= s1.Length; i++)
        {
            for (int j = 1; j <= s2.Length; j++)
            {
                var cost = (s2[j - 1] == s1[i - 1]) ? 0 : 1;
                // Each cell takes the cheapest of deletion, insertion, or substitution (or a free
                // match) from its three neighbours.
                matrix[i, j] = Math.Min(
                    Math.Min(matrix[i - 1, j] + 1, matrix[i, j - 1] + 1),
                    matrix[i - 1, j - 1] + cost);
            }
        }

        return matrix[s1.Length, s2.Length];
    }

    private void MergeDuplicateMetadata(List<PreviewItem> items, PreviewItem duplicate, string hash,
        Dictionary<string, List<Dictionary<string, object>>> mergedMetadata)
    {
        // Find the original item
        var original = items.FirstOrDefault(i =>
            i.Fields.GetValueOrDefault("item_hash")?.ToString() == hash);

        if (original != null)
        {
            if (!mergedMetadata.ContainsKey(hash))
                mergedMetadata[hash] = new List<Dictionary<string, object>>();

            // Collect unique metadata from duplicate
            var duplicateMeta = new Dictionary<string, object>();
            // Copies only fields the original lacks, so the original's values are never
            // overwritten.
            foreach (var field in duplicate.Fields)
            {
                if (!original.Fields.ContainsKey(field.Key))
                {
                    duplicateMeta[field.Key] = field.Value;
                }
            }

            // Duplicates that add no new field are not recorded. duplicate_count therefore counts
            // contributing duplicates plus one: two duplicates where only one adds a field give 2.
            if (duplicateMeta.Any())
            {
                mergedMetadata[hash].Add(duplicateMeta);
            }
        }
    }

    private void ApplyMergedMetadata(List<PreviewItem> items,
        Dictionary<string, List<Dictionary<string, object>>> mergedMetadata)
    {
        foreach (var item in items)
        {
            if (item.Fields.TryGetValue("item_hash", out var hash) &&
                mergedMetadata.TryGetValue(hash.ToString(), out var duplicates))
            {
                // Add merged metadata as a special field
                item.Fields["merged_from_duplicates"] = duplicates;
                item.Fields["duplicate_count"] = duplicates.Count + 1;
            }
        }
    }

    private void TrimHistory()
    {
        // HashSet enumeration order is not defined as insertion order, so which keys survive is
        // not guaranteed to be the newest. For example, 1200 keys with a limit of 1000 skip 200
        // and keep 1000.
        var trimmed = _seenItemHashes.Skip(_seenItemHashes.Count - _maxHistorySize).ToHashSet();
        _seenItemHashes = trimmed;
    }

    private async Task LoadHistoryAsync()
    {
        // Fallback si SetRecordContext n'a pas été appelé
        if (string.IsNullOrEmpty(_historyFilePath))
        {
            // Builds a fixed name under the temp folder from PluginId.
            _historyFilePath = Path.Combine(Path.GetTempPath(), $"duplicate_filter_{PluginId}.json");
        }

        if (File.Exists(_historyFilePath))
        {
            try
            {
                var json = await File.ReadAllTextAsync(_historyFilePath);
                // Unreadable or invalid JSON is swallowed, and a JSON null is ignored; in both
                // cases the current set stays.
                var history = System.Text.Json.JsonSerializer.Deserialize<HashSet<string>>(json);
                if (history != null)
                {
                    _seenItemHashes = history;
                }
            }
            catch
            {
                // Ignore load errors
            }
        }
    }

    private async Task SaveHistoryAsync(UniversalPluginContext context)
    {
        try
        {
            // Utilise le cache de RecordSet
            if (!string.IsNullOrEmpty(context.MediasDir) && context.RecordSetId > 0)
            {
                var cachePath = Path.Combine(context.MediasDir, "misc", "cache", "rss", context.RecordSetId.ToString());

                // Vérifier que le dossier existe
                if (Directory.Exists(cachePath))
                {
                    _historyFilePath = Path.Combine(cachePath, "duplicate_history.json");
                }
            }

            // Fallback si pas de cache RecordSet
            if (string.IsNullOrEmpty(_historyFilePath))
            {
                _historyFilePath = Path.Combine(Path.GetTempPath(), $"duplicate_filter_{PluginId}.json");
            }

            // The whole set is rewritten as an indented JSON array of strings on every save.
            var json = System.Text.Json.JsonSerializer.Serialize(_seenItemHashes, new System.Text.Json.JsonSerializerOptions
            {
                WriteIndented = true
            });
            await File.WriteAllTextAsync(_historyFilePath, json);
        }
        catch (Exception ex)
        {
            context?.Services?.LogWarning($"[{Name}] Could not save history: {ex.Message}");
            WriteLog($"[SaveHistoryAsync] Could not save history: {ex.Message}");
        }
    }

    private void LoadConfiguration(Dictionary<string, object> configuration)
    {
        // An unparsable mode leaves the current one in place.
        if (configuration.TryGetValue("detectionMode", out var mode) &&
            Enum.TryParse<DuplicateDetectionMode>(mode.ToString(), true, out var parsedMode))
        {
            _detectionMode = parsedMode;
        }

        if (configuration.TryGetValue("maxHistorySize", out var maxSize))
            _maxHistorySize = Convert.ToInt32(maxSize);
    }

    private T GetConfigValue<T>(string key, T defaultValue)
    {
        if (_configuration.TryGetValue(key, out var value))
        {
            try
            {
                // Converts stored values such as the string "false" to bool. Any conversion
                // failure silently yields the default.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }
        return defaultValue;
    }

    /// <summary>
    /// Releases nothing. History is written during ProcessAsync, not here.
    /// </summary>
    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// Selected by the case-insensitive parse of the detectionMode setting in LoadConfiguration.
    /// </summary>
    private enum DuplicateDetectionMode
    {
        Title,
        Link,
        TitleAndLink,
        Content,
        Smart
    }

}
