using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NorraRia.Datas.Common.Services.Interfaces;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Service pour lire les logs des t√¢ches planifi√©es
    /// </summary>
    public class TaskLogService : ITaskLogService
    {
        private readonly ILogger<TaskLogService> _logger;
        private readonly string[] _logPaths;
        private readonly Regex _logPattern = new Regex(
            @"(?<timestamp>\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}) \+\d{2}:\d{2} \[(?<level>\w+)\] (?<message>.*)",
            RegexOptions.Compiled);

        public TaskLogService(ILogger<TaskLogService> logger)
        {
            _logger = logger;
            // Chemins des logs - utiliser AppConfig comme ailleurs dans le projet
            string baseDir;
            // The base directory is resolved here only to be logged; GetExistingLogFile resolves
            // it again on every call.
            try
            {
                baseDir = AppConfig.Configuration.applicationDir;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[TASK_LOG_SERVICE] AppConfig not available, using fallback path");
                baseDir = @"C:\tvtools\webaccessapi"; // Fallback bas√© sur la config
            }
            
            // Note: _logPaths sera ignor√© - on utilise GetExistingLogFile() qui recherche dynamiquement
            _logPaths = null;
            
            _logger.LogDebug($"[TASK_LOG_SERVICE] Initialized with baseDir: {baseDir}");
        }
        /// <summary>
        /// R√©cup√®re les logs r√©cents (2 heures pour voir les derniers updates)
        /// </summary>
        public async Task<List<TaskLogEntry>> GetRecentRecordSetUpdateLogsAsync(int maxEntries = 50)
        {
            // The window is two hours before the current local time, e.g. a call at 14:30 returns
            // entries from 12:30 onwards.
            return await GetRecordSetUpdateLogsSinceAsync(DateTime.Now.AddHours(-2), maxEntries);
        }

        /// <summary>
        /// R√©cup√®re les logs de mise √† jour des RecordSets depuis une date donn√©e
        /// </summary>
        public async Task<List<TaskLogEntry>> GetRecordSetUpdateLogsSinceAsync(DateTime since, int maxEntries = 100)
        {
            var logs = new List<TaskLogEntry>();
            
            try
            {
                var logFile = GetExistingLogFile();
                if (logFile == null)
                {
                    _logger.LogWarning("[TASK_LOG_SERVICE] Aucun fichier de log trouvé");
                    // A missing log file yields an empty list, not an error entry.
                    return logs;
                }
                
                string[] logLines;
                // Utiliser FileShare.ReadWrite pour permettre la lecture pendant l'√©criture
                using (var fileStream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(fileStream))
                {
                    var content = await reader.ReadToEndAsync();
                    // All three line-ending forms are split on so the file parses the same
                    // whatever wrote it; empty pieces are kept but later dropped by ParseLogLine.
                    logLines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                }
                    
                // Lire les lignes depuis la fin (plus r√©cent)
                for (int i = logLines.Length - 1; i >= 0 && logs.Count < maxEntries; i--)
                {
                    var line = logLines[i];
                    var logEntry = ParseLogLine(line);
                    
                    // The time cutoff is checked per line rather than ending the scan, so lines
                    // out of time order are still judged individually.
                    if (logEntry != null && 
                        logEntry.Timestamp >= since &&
                        IsRecordSetUpdateRelated(logEntry))
                    {
                        logs.Add(logEntry);
                    }
                }

                // Inverser pour remettre les logs dans l'ordre chronologique
                logs.Reverse();
                
                _logger.LogDebug($"[TASK_LOG_SERVICE] Found {logs.Count} RecordSet update logs since {since:HH:mm:ss}");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[TASK_LOG_SERVICE] Error reading logs");
                // On any read failure the caller still gets a list, holding one synthetic ERROR
                // entry stamped now instead of log data.
                logs.Add(new TaskLogEntry
                {
                    Timestamp = DateTime.Now,
                    Level = "ERROR",
                    Message = $"Erreur lecture logs: {ex.Message}",
                    Category = "TASK_LOG_SERVICE"
                });
            }

            return logs;
        }
        /// <summary>
        /// Trouve le fichier de log existant pour la date actuelle
        /// </summary>
        private string? GetExistingLogFile()
        {
            // Utiliser le m√™me chemin de base que le fichier de log
            string baseDir;
            try
            {
                baseDir = AppConfig.Configuration.applicationDir;
            }
            catch
            {
                baseDir = @"C:\tvtools\webaccessapi"; // Fallback bas√© sur la config
            }
            
            // Liste des chemins possibles pour les fichiers de log
            string[] possiblePaths = {
                // Nouveaux fichiers de log dans le dossier logs
                Path.Combine(baseDir, "SybeVik", "logs", $"tvtools-{DateTime.Now:yyyyMMdd}.log"),
                Path.Combine(baseDir, "SybeVik", "logs", $"tvtools{DateTime.Now:yyyyMMdd}.log"),
                // Fichiers de log r√©cents (hier)
                Path.Combine(baseDir, "SybeVik", "logs", $"tvtools-{DateTime.Now.AddDays(-1):yyyyMMdd}.log"),
                // Anciens fichiers de log
                Path.Combine(baseDir, "SybeVik", "logs", "app.log"),
                Path.Combine(baseDir, "SybeVik", "logs", "tvtools.log"),
                // Chemins absolus de fallback
                @"C:\tvtools\webaccessapi\SybeVik\logs\app.log",
                $@"C:\tvtools\webaccessapi\SybeVik\logs\tvtools-{DateTime.Now:yyyyMMdd}.log"
            };
            
            // Order matters: the first existing path wins, so today's dated file beats
            // yesterday's, and the undated files are used only when neither dated file exists.
            foreach (var path in possiblePaths)
            {
                if (File.Exists(path))
                {
                    _logger.LogDebug($"[TASK_LOG_SERVICE] Found log file: {path}");
                    return path;
                }
            }
            
            _logger.LogWarning($"[TASK_LOG_SERVICE] No log file found for date {DateTime.Now:yyyyMMdd}");
            return null;
        }

        /// <summary>
        /// Parse une ligne de log pour extraire les informations
        /// </summary>
        private TaskLogEntry? ParseLogLine(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return null;

            var match = _logPattern.Match(line);
            if (!match.Success)
                return null;

            try
            {
                return new TaskLogEntry
                {
                    Timestamp = DateTime.Parse(match.Groups["timestamp"].Value),
                    Level = match.Groups["level"].Value,
                    Message = match.Groups["message"].Value,
                    Category = ExtractCategory(match.Groups["message"].Value)
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Extrait la cat√©gorie du message de log
        /// </summary>
        private static string? ExtractCategory(string message)
        {
            // The first bracketed token in the message becomes the category, e.g.
            // "[TASK_SCHEDULER] RecordSet update started" yields "TASK_SCHEDULER"; a message with
            // no brackets gives null.
            var match = Regex.Match(message, @"\[([^\]]+)\]");
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// D√©termine si un log est li√© aux mises √† jour de RecordSets
        /// </summary>
        private static bool IsRecordSetUpdateRelated(TaskLogEntry entry)
        {
            var message = entry.Message.ToUpper();
            var category = entry.Category?.ToUpper();
            
            // A null category matches none of the named cases, so such entries are kept only
            // through the keyword test on the message.
            return category switch
            {
                "RECORDSET_UPDATE" => true,
                "TASK_SCHEDULER" => message.Contains("RECORDSET UPDATE") || message.Contains("RECORDSET_UPDATE"),
                "TASK_CHECK_LOOP" => true, // Toujours inclure les logs de v√©rification
                "TASK_REPOSITORY" => true, // Inclure aussi les logs de repository
                _ when message.Contains("RECORDSET") && 
                       (message.Contains("UPDATE") || message.Contains("FETCH") || message.Contains("REFRESH") || message.Contains("PROCESSING")) => true,
                _ => false
            };
        }

    }
}
