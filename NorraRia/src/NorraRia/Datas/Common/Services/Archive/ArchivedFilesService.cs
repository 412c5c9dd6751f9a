/*
 * Finds unused media files for the current cloud and archives them, or in dry-run mode only counts
 * them. DetectCandidatesAsync walks each configured target folder recursively. It drops a file if
 * an ancestor folder has bit 1 of var5 set, if its id is in the caller's referenced set, or if it
 * is newer than the month threshold. Each remaining file becomes a candidate carrying its on-disk
 * size. ArchiveUnusedFilesAsync then archives candidates through the repository, up to a per-run
 * cap, and writes a semicolon-separated report under MediasDir. The JSON config is read from disk
 * on each call, and each method catches and logs its own errors instead of throwing.
 */
using Microsoft.Extensions.Logging;
using System.Text;
using System.Text.Json;
using NorraRia.Datas.Databases.Medias.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.Archive;
using QuaviZo.sources;

namespace NorraRia.Datas.Common.Services.Archive;

/// <summary>
/// R√©sultat de l'archivage pour une run
/// </summary>
public class ArchiveResult
{
	/// <summary>Succ√®s global</summary>
	public bool Success { get; set; }
	
	/// <summary>Nombre total de fichiers scann√©s</summary>
	public int TotalScanned { get; set; }
	
	/// <summary>Fichiers prot√©g√©s par flag</summary>
	public int ProtectedByFlag { get; set; }
	
	/// <summary>Fichiers r√©f√©renc√©s dans des playlists</summary>
	public int ReferencedInPlaylists { get; set; }
	
	/// <summary>Fichiers r√©cents</summary>
	public int RecentFiles { get; set; }
	
	/// <summary>Fichiers candidats √† l'archivage</summary>
	public int CandidatesFound { get; set; }
	
	/// <summary>Fichiers r√©ellement archiv√©s</summary>
	public int FilesArchived { get; set; }
	
	/// <summary>Total taille fichiers archiv√©s en octets</summary>
	public long TotalSizeFreed { get; set; }
	
	/// <summary>Dur√©e de l'ex√©cution</summary>
	public TimeSpan Duration { get; set; }
	
	/// <summary>Message d'erreur √©ventuel</summary>
	public string? ErrorMessage { get; set; }
	
	/// <summary>Cloud analys√©</summary>
	public string? CloudName { get; set; }
	
	/// <summary>Mode dry run</summary>
	public bool WasDryRun { get; set; }
}

/// <summary>
/// Service d'archivage automatique des fichiers medias non utilis√©s
/// </summary>
public class ArchivedFilesService : IArchivedFilesService
{
	/// <summary>
	/// Injected dependencies, null-checked once in the constructor and then used read-only.
	/// </summary>
	private readonly ILogger<ArchivedFilesService> _logger;
	private readonly IMediaItemRepository _mediaItemRepository;
	private readonly IBraraLinConfiguration _configuration;

	public ArchivedFilesService(
		ILogger<ArchivedFilesService> logger,
		IMediaItemRepository mediaItemRepository,
		IBraraLinConfiguration configuration)
	{
		// Throwing here makes a missing dependency fail at construction rather than deep inside an
		// archive run.
		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		_mediaItemRepository = mediaItemRepository ?? throw new ArgumentNullException(nameof(mediaItemRepository));
		_configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
	}

	/// <summary>
	/// Lance l'archivage complet pour le cloud courant
	/// </summary>
	public async Task<ArchiveResult> ArchiveUnusedFilesAsync(
		HashSet<int> referencedMediaIds, 
		CancellationToken cancellationToken = default)
	{
		// The same result object is returned on every path; an exception in the try block flips
		// Success to false but keeps any counts already set.
		var result = new ArchiveResult();
		var stopwatch = System.Diagnostics.Stopwatch.StartNew();
		var candidates = new List<MediaCleanupCandidate>();

		try
		{
			_logger.LogInformation("[ARCHIVE_FILES] Starting archive process");

			// 1. Charger la config
			var config = await LoadConfigAsync();
			// A missing or disabled config is reported as a successful dry run, so nothing is
			// archived and no report is written.
			if (config == null || !config.Enabled)
			{
				_logger.LogInformation("[ARCHIVE_FILES] Config is null or disabled");
				result.Success = true;
				result.WasDryRun = true;
				return result;
			}

			// A missing GlobalSettings or DryRunMode falls back to true, so live archiving happens
			// only when the config explicitly sets DryRunMode to false.
			result.WasDryRun = config.GlobalSettings?.DryRunMode ?? true;

			// 2. D√©tecter les candidats
			candidates = await DetectCandidatesAsync(referencedMediaIds, cancellationToken);
			result.CandidatesFound = candidates.Count;

			// Calculer taille totale des candidats
			long totalCandidatesSize = 0;
			// FileSize is 0 for files that were missing or unreadable at detection, so this sum
			// can be lower than the real disk usage.
			foreach (var candidate in candidates)
			{
				totalCandidatesSize += candidate.FileSize;
			}

			if (!result.WasDryRun)
			{
				// 3. Archiver si pas en dry run
				var maxArchives = config.GlobalSettings?.MaxArchivesPerRun ?? 100;
				var archived = 0;

				foreach (var candidate in candidates)
				{
					if (archived >= maxArchives)
					{
						_logger.LogInformation("[ARCHIVE_FILES] Reached max archives limit ({Max})", maxArchives);
						break;
					}

					// Cancelling keeps what was archived so far; FilesArchived and the report
					// reflect the partial progress.
					if (cancellationToken.IsCancellationRequested)
						break;

					try
					{
						var archiveUser = "auto-cleanup@archive.example";
						var force = true;

						var archiveResult = await _mediaItemRepository.ArchiveAsync(candidate.Compteur, force, 0, archiveUser, 2);
						
						// Only a true return counts as archived and adds the candidate's size to
						// TotalSizeFreed.
						if (archiveResult)
						{
							archived++;
							result.TotalSizeFreed += candidate.FileSize;
							_logger.LogDebug("[ARCHIVE_FILES] Archived: {Name} (id={Id})", candidate.Name, candidate.Compteur);
						}
					}
					catch (Exception ex)
					{
						// A failure on one candidate is logged and skipped so the rest of the run
						// continues.
						_logger.LogWarning(ex, "[ARCHIVE_FILES] Failed to archive {Name}: {Message}", candidate.Name, ex.Message);
					}
				}

				result.FilesArchived = archived;
			}
			else
			{
				// The megabyte figure uses integer division and truncates: 1,572,864 bytes logs as
				// 1 MB.
				_logger.LogInformation("[ARCHIVE_FILES] DryRun mode - would archive {Count} files ({Size} MB)", 
					candidates.Count, 
					totalCandidatesSize / (1024 * 1024));
				// In dry run, TotalSizeFreed holds the size that would be freed, while
				// FilesArchived stays 0.
				result.TotalSizeFreed = totalCandidatesSize;
			}

			result.Success = true;

			// 4. G√©n√©rer rapport
			await WriteReportAsync(result, candidates);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "[ARCHIVE_FILES] Error during archive: {Message}", ex.Message);
			result.Success = false;
			result.ErrorMessage = ex.Message;
		}

		// The measured duration includes detection, archiving and report writing.
		stopwatch.Stop();
		result.Duration = stopwatch.Elapsed;

		_logger.LogInformation("[ARCHIVE_FILES] Completed in {Duration}s. Scanned: {Scanned}, Protected: {Protected}, Referenced: {Referenced}, Recent: {Recent}, Candidates: {Candidates}, Archived: {Archived}", 
			(int)result.Duration.TotalSeconds, 
			result.TotalScanned, 
			result.ProtectedByFlag, 
			result.ReferencedInPlaylists, 
			result.RecentFiles, 
			result.CandidatesFound, 
			result.FilesArchived);

		return result;
	}

	/// <summary>
	/// D√©tecte les fichiers candidats √† l'archivage pour le cloud courant
	/// </summary>
	public async Task<List<MediaCleanupCandidate>> DetectCandidatesAsync(
		HashSet<int> referencedMediaIds, 
		CancellationToken cancellationToken = default)
	{
		// Returned as-is on every early exit and on exceptions, so callers may receive a partial
		// list.
		var candidates = new List<MediaCleanupCandidate>();

		try
		{
			// 1. Charger la config
			var config = await LoadConfigAsync();
			if (config == null || !config.Enabled)
			{
				_logger.LogDebug("[ARCHIVE_FILES] Detection skipped - config null or disabled");
				return candidates;
			}

			// 2. D√©terminer le cloud actuel bas√© sur l'URL HTTP
			var nomCloud = GetNomCloud();
			_logger.LogInformation("[ARCHIVE_FILES] Detecting candidates for cloud: {Cloud}", nomCloud);

			// 3. Trouver la config du cloud actuel
			MediaCleanupCloudConfig? cloudConfig = null;
			if (config.Clouds != null)
			{
				foreach (var c in config.Clouds)
				{
					// The first case-insensitive match wins; later entries with the same name are
					// ignored.
					if (string.Equals(c.CloudName, nomCloud, StringComparison.OrdinalIgnoreCase))
					{
						cloudConfig = c;
						break;
					}
				}
			}

			if (cloudConfig == null || !cloudConfig.Enabled)
			{
				_logger.LogDebug("[ARCHIVE_FILES] No config for cloud {Cloud} or disabled", nomCloud);
				return candidates;
			}

			// 4. V√©rifier qu'il y a des dossiers cibles
			if (cloudConfig.TargetFolders == null || cloudConfig.TargetFolders.Count == 0)
			{
				_logger.LogDebug("[ARCHIVE_FILES] No target folders configured for {Cloud}", nomCloud);
				return candidates;
			}

			// 5. Calculer la date seuil
			var monthsThreshold = config.GlobalSettings?.MonthsThreshold ?? 6;
			// Uses local time. AddMonths clamps the day to the end of the target month, so day 31
			// minus one month becomes day 30 when that month has 30 days.
			var thresholdDate = DateTime.Now.AddMonths(-monthsThreshold);
			_logger.LogInformation("[ARCHIVE_FILES] Threshold date: {Date}", thresholdDate.ToString("yyyy-MM-dd"));

			// Stats de scan
			var totalScanned = 0;
			var totalProtectedByFlag = 0;
			var totalReferenced = 0;
			var totalRecent = 0;

			// 6. Pour chaque dossier cible, r√©cup√©rer les fichiers descendants
			foreach (var targetFolder in cloudConfig.TargetFolders!)
			{
				if (cancellationToken.IsCancellationRequested)
					break;

				_logger.LogInformation("[ARCHIVE_FILES] Processing folder: {Path} (id={Id})", targetFolder.FolderPath, targetFolder.FolderId);

				// R√©cup√©rer tous les fichiers descendants via la hi√©rarchie level
				var descendants = await GetDescendantsAsync(targetFolder.FolderId, cancellationToken);
				_logger.LogInformation("[ARCHIVE_FILES] Folder {Path} has {Count} media files", targetFolder.FolderPath, descendants.Count);
				
				foreach (var media in descendants)
				{
					// This break leaves only the inner loop; the outer loop checks the token again
					// before the next folder.
					if (cancellationToken.IsCancellationRequested)
						break;

					// Uniquement les fichiers medias (type=1), pas les dossiers (dirType=1)
					if (media.type == 1 && media.dirType == 0)
					{
						totalScanned++;
						// 6.1 V√©rifier si prot√©g√© par flag bit 1
						var isProtected = await IsProtectedByFlagAsync(media.compteur);
						if (isProtected)
						{
							totalProtectedByFlag++;
							continue;
						}

						// 6.2 V√©rifier si r√©f√©renc√© dans les playlists
						if (referencedMediaIds.Contains(media.compteur))
						{
							totalReferenced++;
							continue;
						}

						// 6.3 V√©rifier si le fichier est r√©cent
						if (media.lastModified > thresholdDate)
						{
							totalRecent++;
							continue;
						}

						// 6.4 C'est un candidat !
						var fullPath = GetFullPath(media);
						long fileSize = 0;

						// The size stays 0 when the path is empty, the file is absent or reading
						// it throws; the candidate is kept either way.
						try
						{
							if (System.IO.File.Exists(fullPath))
							{
								var fileInfo = new System.IO.FileInfo(fullPath);
								fileSize = fileInfo.Length;
							}
						}
						catch { }

						// ParentFolderId and ParentFolderPath record the configured target folder,
						// not the file's immediate parent folder.
						var candidate = new MediaCleanupCandidate
						{
							Compteur = media.compteur,
							Name = media.name,
							FullPath = fullPath,
							LastModified = media.lastModified,
							ParentFolderId = targetFolder.FolderId,
							ParentFolderPath = targetFolder.FolderPath,
							FileSize = fileSize
						};

						candidates.Add(candidate);
					}
				}
			}

			// These scan counters are only logged here and are not passed back to the caller.
			_logger.LogInformation("[ARCHIVE_FILES] Detection results: Scanned={Scanned}, Protected={Protected}, Referenced={Referenced}, Recent={Recent}, Candidates={Candidates}",
				totalScanned, totalProtectedByFlag, totalReferenced, totalRecent, candidates.Count);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "[ARCHIVE_FILES] Error during detection: {Message}", ex.Message);
		}

		return candidates;
	}

	/// <summary>
	/// Charge la configuration depuis le fichier JSON
	/// </summary>
	public async Task<MediaCleanupConfig?> LoadConfigAsync()
	{
		try
		{
			// A null MediasDir makes Path.Combine throw; the catch turns that into a null config,
			// which callers treat as disabled.
			var configPath = System.IO.Path.Combine(_configuration.MediasDir!, "misc", "config", "media_cleanup_config.json");
			
			if (!System.IO.File.Exists(configPath))
			{
				_logger.LogDebug("[ARCHIVE_FILES] Config file not found: {Path}", configPath);
				return null;
			}

			var json = await System.IO.File.ReadAllTextAsync(configPath);
			// Property names match case-insensitively. Malformed JSON throws and yields null
			// through the catch, and a JSON literal null also deserializes to null.
			return JsonSerializer.Deserialize<MediaCleanupConfig>(json, new JsonSerializerOptions
			{
				PropertyNameCaseInsensitive = true
			});
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "[ARCHIVE_FILES] Error loading config: {Message}", ex.Message);
			return null;
		}
	}

	/// <summary>
	/// √âcrit le rapport dans un fichier texte
	/// </summary>
	public async Task WriteReportAsync(ArchiveResult result, List<MediaCleanupCandidate> candidates)
	{
		try
		{
			// CreateDirectory also creates any missing intermediate directories.
			var logsDir = System.IO.Path.Combine(_configuration.MediasDir!, "misc", "logs", "media_cleanup");
			if (!System.IO.Directory.Exists(logsDir))
			{
				System.IO.Directory.CreateDirectory(logsDir);
			}

			// Dots in the cloud name become underscores and a null name becomes "unknown". The
			// timestamp is to the second, so two reports in the same second share a path and the
			// later one overwrites the earlier.
			var reportPath = System.IO.Path.Combine(logsDir, $"cleanup_report_{result.CloudName?.Replace(".", "_") ?? "unknown"}_{DateTime.Now:yyyy-MM-dd_HHmmss}.log");

			var sb = new StringBuilder();
			sb.AppendLine("# Media Cleanup Report");
			sb.AppendLine($"# Cloud: {result.CloudName}");
			sb.AppendLine($"# Date: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
			sb.AppendLine($"# Mode: {(result.WasDryRun ? "DRY RUN (no changes)" : "LIVE")}");
			sb.AppendLine($"# Duration: {(int)result.Duration.TotalSeconds}s");
			sb.AppendLine($"#");
			sb.AppendLine($"# Total scanned: {result.TotalScanned}");
			sb.AppendLine($"# Protected by flag: {result.ProtectedByFlag}");
			sb.AppendLine($"# Referenced in playlists: {result.ReferencedInPlaylists}");
			sb.AppendLine($"# Recent files: {result.RecentFiles}");
			sb.AppendLine($"# Candidates: {result.CandidatesFound}");
			sb.AppendLine($"# Files archived: {result.FilesArchived}");
			sb.AppendLine($"# Total size (bytes): {result.TotalSizeFreed}");
			sb.AppendLine($"# Total size (MB): {result.TotalSizeFreed / (1024 * 1024)}");
			sb.AppendLine($"#");

			if (candidates != null && candidates.Count > 0)
			{
				sb.AppendLine("# CANDIDATES:");
				// Header row for the per-candidate lines below, one semicolon-separated line per
				// candidate in detection order.
				sb.AppendLine("compteur;name;fullPath;lastModified;parentFolderPath;fileSize");
				
				foreach (var candidate in candidates)
				{
					sb.AppendLine($"{candidate.Compteur};{candidate.Name};{candidate.FullPath};{candidate.LastModified:yyyy-MM-dd HH:mm:ss};{candidate.ParentFolderPath};{candidate.FileSize}");
				}
			}

			// Encoding.UTF8 makes the file start with a UTF-8 byte order mark.
			await System.IO.File.WriteAllTextAsync(reportPath, sb.ToString(), Encoding.UTF8);
			_logger.LogInformation("[ARCHIVE_FILES] Report written to: {Path}", reportPath);
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "[ARCHIVE_FILES] Error writing report: {Message}", ex.Message);
		}
	}

	/// <summary>
	/// R√©cup√®re le nom court du cloud √† partir de l'URL HTTP
	/// </summary>
	public string GetNomCloud()
	{
		try
		{
			// Scheme prefixes are stripped and everything from the first slash is cut, so
			// "Host.Name:8080/a/b" gives "host.name:8080"; the port is kept and a null URL yields
			// an empty name.
			var url = _configuration.MediasUrl ?? "";
			url = url.ToLower();
			url = url.Replace("http://", "");
			url = url.Replace("https://", "");
			
			var slashPos = url.IndexOf('/');
			if (slashPos != -1)
			{
				url = url.Substring(0, slashPos);
			}
			
			return url;
		}
		catch
		{
			return "";
		}
	}

	/// <summary>
	/// Recherche r√©cursive des fichiers descendants via level
	/// </summary>
	private async Task<List<MediaItems>> GetDescendantsAsync(int parentId, CancellationToken cancellationToken)
	{
		var result = new List<MediaItems>();

		try
		{
			// Asks the repository for the direct children of parentId; the result is null-checked
			// before use.
			var children = await _mediaItemRepository.GetByLevelAsync(parentId, null, "", false);

			if (children != null && children.Count > 0)
			{
				foreach (var child in children)
				{
					if (cancellationToken.IsCancellationRequested)
						break;

					// Folders are descended depth-first, so files appear in traversal order. An
					// error in one subtree returns that subtree's partial list, and its siblings
					// are still processed.
					if (child.dirType == 1)
					{
						// C'est un dossier, recherche r√©cursive
						var subChildren = await GetDescendantsAsync(child.compteur, cancellationToken);
						result.AddRange(subChildren);
					}
					else if (child.type == 1 && child.dirType == 0)
					{
						// C'est un fichier media
						result.Add(child);
					}
				}
			}
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "[ARCHIVE_FILES] Error getting descendants for {Id}: {Message}", parentId, ex.Message);
		}

		return result;
	}

	/// <summary>
	/// V√©rifie si un fichier est prot√©g√© par le flag bit 1
	/// Remonte sur les parents via level
	/// </summary>
	private async Task<bool> IsProtectedByFlagAsync(int mediaId)
	{
		try
		{
			// Charger le media
			var media = await _mediaItemRepository.GetByIdAsync(mediaId);
			if (media == null)
				return false;

			// level holds the parent's id, and the walk climbs until it reaches 0. For example, a
			// file at level 12 checks folder 12, then that folder's parent 5, then stops when 5
			// has level 0; the media's own var5 is never checked.
			var currentLevel = media.level;

			// Remonter jusqu'√† level = 0
			while (currentLevel != 0)
			{
				var parent = await _mediaItemRepository.GetByIdAsync(currentLevel);
				if (parent == null)
					break;

				parent.putArgument();

				// V√©rifier bit 1 : (var5 & 1) == 1
				if ((parent.var5 & 1) == 1)
				{
					return true;
				}

				currentLevel = parent.level;
			}
		}
		catch (Exception ex)
		{
			// Any error counts as not protected, so a file whose ancestors could not be read can
			// still become a candidate.
			_logger.LogWarning(ex, "[ARCHIVE_FILES] Error checking flag for {Id}: {Message}", mediaId, ex.Message);
		}

		return false;
	}

	/// <summary>
	/// Construit le chemin complet d'un fichier media
	/// </summary>
	private string GetFullPath(MediaItems media)
	{
		try
		{
			// A non-empty root is a subfolder under MediasDir; if root is an absolute path,
			// Path.Combine ignores MediasDir.
			if (!string.IsNullOrEmpty(media.root))
			{
				return System.IO.Path.Combine(_configuration.MediasDir!, media.root!, media.name!);
			}
			return System.IO.Path.Combine(_configuration.MediasDir!, media.name!);
		}
		catch
		{
			// An empty path makes File.Exists return false, so the candidate gets a size of 0.
			return "";
		}
	}
}
