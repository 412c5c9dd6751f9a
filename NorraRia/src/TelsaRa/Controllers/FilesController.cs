using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.DatabasesDevices.Interfaces;
using NorraRia.Datas.Common.Utilities;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Primitives;

namespace TelsaRa.Controllers
{
    [ApiController]
    public class FilesController : ControllerBase
    {
        private readonly ILogger<DeviceRegistrationController> _logger;
        private readonly IDeviceRegistrationCodeService _registrationService;
        private readonly IDeviceRepository _deviceRepository;
        private readonly IDeviceAuthenticationService _authService;
        private readonly ITVToolsConfiguration _tvtoolsConfiguration;
        private readonly ICryptoService _cryptoService;

        public FilesController(
            ILogger<DeviceRegistrationController> logger,
            IDeviceRegistrationCodeService registrationService,
            IDeviceRepository deviceRepository,
            IDeviceAuthenticationService authService,
            ITVToolsConfiguration tvtoolsConfiguration,
            ICryptoService cryptoService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _registrationService = registrationService ?? throw new ArgumentNullException(nameof(registrationService));
            _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _tvtoolsConfiguration = tvtoolsConfiguration ?? throw new ArgumentNullException(nameof(tvtoolsConfiguration));
            _cryptoService = cryptoService ?? throw new ArgumentNullException(nameof(cryptoService));
        }


        [HttpGet]
        [Route("download")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public IActionResult Download(string fileName, bool nocache = false)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return BadRequest("Nom de fichier non spécifié");
            }

            try
            {
                // Corriger les chemins de fichiers (remplacer les slashes par des backslashes)
                var cleanFilePath = fileName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar).Replace("%20", " ");

                // Appliquer la validation et nettoyage avancés du chemin
                cleanFilePath = FileUtils.SanitizeFilename(cleanFilePath);

                _logger.LogInformation("GetFile filePath=" + cleanFilePath);

                // Vérification d'extension préalable
                bool isValidExtension = FileUtils.CheckFileExtensionValid(cleanFilePath);
                if (!isValidExtension)
                {
                    _logger.LogInformation("GetFile extension de fichier non autorisée: " + cleanFilePath);
                    return BadRequest("Extension de fichier non autorisée");
                }

                // NOUVELLE RESTRICTION : Bloquer l'accès aux fichiers JSON en dehors de misc/webaccessFontFiles
                if (cleanFilePath.ToLowerInvariant().EndsWith(".json"))
                {
                    if (!FileUtils.IsJsonFileInAllowedDirectory(cleanFilePath))
                    {
                        _logger.LogWarning("GetFile tentative d'accès à un fichier JSON en dehors des répertoires autorisés: " + cleanFilePath);
                        return BadRequest("Accès aux fichiers JSON non autorisé en dehors de misc/webaccessFontFiles");
                    }
                    _logger.LogInformation("GetFile accès JSON autorisé pour: " + cleanFilePath);
                }

                // Utilisation de la configuration ITVToolsConfiguration pour obtenir le chemin du dossier medias
                string mediasDir = _tvtoolsConfiguration.MediasDir;

                // Combiner pour obtenir le chemin complet
                string fullPath = Path.Combine(mediasDir, cleanFilePath);

                _logger.LogInformation("baseMediaPath=" + mediasDir + " fullPath=" + fullPath);

                // Vérifier que le fichier existe
                if (!System.IO.File.Exists(fullPath))
                {
                    return NotFound("Fichier non trouvé");
                }

                // Obtenir le type MIME en utilisant la nouvelle méthode qui détecte le vrai type du contenu
                string mimeType;
                try
                {
                    // Utiliser la détection du type réel du fichier en priorité
                    mimeType = FileUtils.GetMimeFromFile(fullPath);
                    _logger.LogInformation("GetFile mimeType détecté=" + mimeType + " pour " + cleanFilePath);
                }
                catch (Exception mimeEx)
                {
                    _logger.LogInformation("GetFile erreur détection MIME: " + mimeEx.Message);
                    // Repli sur la méthode basée sur l'extension si la détection échoue
                    mimeType = FileUtils.GetMimeType(fullPath);
                }

                // Pour les fichiers PNG, il est très important que le type MIME soit correctement défini
                string extension = Path.GetExtension(fullPath).ToLowerInvariant();
                if (extension == ".png" && !mimeType.Contains("png"))
                {
                    _logger.LogWarning("Type MIME incohérent pour PNG: " + mimeType + ", forçage à image/png");
                    mimeType = "image/png";
                }

                // Vérifier que le type MIME est autorisé
                bool isValidMimeType = FileUtils.CheckMimeTypeValid(mimeType, fullPath);
                if (!isValidMimeType)
                {
                    _logger.LogInformation("GetFile type MIME non autorisé: " + mimeType + " pour " + cleanFilePath);
                    return BadRequest("Type de fichier non autorisé");
                }

                var fileName2 = Path.GetFileName(fullPath);

                // Déterminer si on peut mettre le fichier en cache
                bool allowCache = extension != ".json" && extension != ".xml" && extension != ".txt" && extension != ".emi" && !nocache;

                // Éléments communs pour tous les types de fichiers
                if (allowCache)
                {
                    // Configuration de l'ETag pour tous les fichiers
                    var fileInfo = new FileInfo(fullPath);
                    Response.Headers.ETag = $"\"{fileInfo.LastWriteTime.Ticks}-{fileInfo.Length}\"";

                    // Configuration du cache pour tous les fichiers
                    Response.Headers.CacheControl = "public, max-age=86400"; // 24 heures

                    // Date de dernière modification (pour If-Modified-Since)
                    Response.Headers["Last-Modified"] = fileInfo.LastWriteTime.ToString("R");
                }
                else
                {
                    // Sans cache pour les fichiers sensibles
                    Response.Headers.CacheControl = "no-cache";
                }

                // Servir le fichier avec le type MIME correct
                return PhysicalFile(fullPath, mimeType, fileName2, true);
            }
            catch (Exception ex)
            {
                _logger.LogInformation("GetFile for " + fileName + " error: " + ex.Message);
                return StatusCode(500, "Erreur serveur lors du traitement du fichier");
            }
        }

        [HttpGet]
        [Route("info")]
        [ProducesResponseType(typeof(FileInfoResponse), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public IActionResult GetFileInfo(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return BadRequest("Nom de fichier non spécifié");
            }

            try
            {
                // Corriger les chemins de fichiers (remplacer les slashes par des backslashes)
                var cleanFilePath = fileName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar).Replace("%20", " ");

                // Appliquer la validation et nettoyage avancés du chemin
                cleanFilePath = FileUtils.SanitizeFilename(cleanFilePath);

                _logger.LogInformation("GetFileInfo filePath=" + cleanFilePath);

                // Vérification d'extension
                bool isValidExtension = FileUtils.CheckFileExtensionValid(cleanFilePath);

                // Utilisation de la configuration ITVToolsConfiguration pour obtenir le chemin du dossier medias
                string mediasDir = _tvtoolsConfiguration.MediasDir;

                // Combiner pour obtenir le chemin complet
                string fullPath = Path.Combine(mediasDir, cleanFilePath);

                // Vérifier si le fichier existe
                bool exists = System.IO.File.Exists(fullPath);

                // Informations de base sur le fichier (même s'il n'existe pas)
                var fileInfoResponse = new FileInfoResponse
                {
                    FileName = Path.GetFileName(cleanFilePath),
                    FullPath = fileName,
                    Exists = exists,
                    Extension = Path.GetExtension(cleanFilePath).ToLowerInvariant(),
                    IsValidExtension = isValidExtension
                };

                // Si le fichier n'existe pas, retourner les informations partielles
                if (!exists)
                {
                    return Ok(fileInfoResponse);
                }

                // Obtenir les informations du fichier
                var fileInfo = new FileInfo(fullPath);

                // Obtenir le type MIME en utilisant la nouvelle méthode qui détecte le vrai type du contenu
                string mimeType = "";
                try
                {
                    // Utiliser la détection du type réel du fichier en priorité
                    mimeType = FileUtils.GetMimeFromFile(fullPath);
                }
                catch (Exception)
                {
                    // Repli sur la méthode basée sur l'extension si la détection échoue
                    mimeType = FileUtils.GetMimeType(fullPath);
                }

                bool isValidMimeType = FileUtils.CheckMimeTypeValid(mimeType, fullPath);

                // Calculer la taille formatée
                string sizeFormatted = FormatFileSize(fileInfo.Length);

                // Mettre à jour les informations
                fileInfoResponse.Size = fileInfo.Length;
                fileInfoResponse.SizeFormatted = sizeFormatted;
                fileInfoResponse.LastModified = fileInfo.LastWriteTimeUtc;
                fileInfoResponse.MimeType = mimeType;
                fileInfoResponse.ETag = $"\"{fileInfo.LastWriteTimeUtc.Ticks}-{fileInfo.Length}\"";
                fileInfoResponse.IsValidMimeType = isValidMimeType;

                return Ok(fileInfoResponse);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetFileInfo for " + fileName + " error: " + ex.Message);
                return StatusCode(500, "Erreur serveur lors de la récupération des informations du fichier");
            }
        }

        [HttpPost]
        [Route("upload")]
        [Authorize]
        [RequestFormLimits(MultipartBodyLengthLimit = 100 * 1024 * 1024)] // 100 Mo max
        [RequestSizeLimit(100 * 1024 * 1024)]
        [ProducesResponseType(typeof(UploadResult), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(409)] // Conflit si le fichier existe déjà
        [ProducesResponseType(500)]
        public async Task<IActionResult> UploadFile(string targetPath, bool overwrite = false)
        {
            if (string.IsNullOrEmpty(targetPath))
            {
                return BadRequest("Le chemin de destination est requis");
            }

            // Vérifier si des fichiers ont été téléversés
            if (Request.Form.Files.Count == 0)
            {
                return BadRequest("Aucun fichier n'a été téléversé");
            }

            try
            {
                // Préparer le chemin de destination
                targetPath = targetPath.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar).Replace("%20", " ");
                // Appliquer le nettoyage de chemin avancé
                targetPath = FileUtils.SanitizeFilename(targetPath);

                // Utilisation de la configuration ITVToolsConfiguration pour obtenir le chemin du dossier medias
                string mediasDir = _tvtoolsConfiguration.MediasDir;

                // Combiner pour obtenir le chemin complet du répertoire cible
                string fullTargetDir = Path.Combine(mediasDir, targetPath);

                // Créer le répertoire cible s'il n'existe pas
                if (!System.IO.Directory.Exists(fullTargetDir))
                {
                    customIO.creeTousDirectory(fullTargetDir);
                }

                var result = new UploadResult
                {
                    Success = true,
                    UploadedFiles = new List<UploadedFileInfo>()
                };

                // Traiter chaque fichier téléversé
                foreach (var file in Request.Form.Files)
                {
                    // Extraire uniquement le nom de fichier (sans chemin)
                    string fileName = Path.GetFileName(file.FileName);

                    // Vérifier l'extension du fichier
                    fileName = FileUtils.SanitizeFilename(fileName);
                    if (!FileUtils.CheckFileExtensionValid(fileName))
                    {
                        return BadRequest($"Le type de fichier '{Path.GetExtension(fileName)}' n'est pas autorisé");
                    }

                    // Chemin complet du fichier cible pour le stockage local
                    string fullFilePath = Path.Combine(fullTargetDir, fileName);

                    // Vérifier si le fichier existe déjà
                    if (System.IO.File.Exists(fullFilePath) && !overwrite)
                    {
                        return Conflict($"Le fichier '{fileName}' existe déjà et le paramètre overwrite est false");
                    }

                    // Sauvegarder le fichier localement
                    using (var stream = new FileStream(fullFilePath, FileMode.Create))
                    {
                        await file.CopyToAsync(stream);
                    }

                    // Obtenir le type MIME en utilisant la nouvelle méthode qui détecte le vrai type du contenu
                    string mimeType;
                    try
                    {
                        // Utiliser la détection du type réel du fichier en priorité
                        mimeType = FileUtils.GetMimeFromFile(fullFilePath);
                        _logger.LogInformation("UploadFile mimeType détecté=" + mimeType + " pour " + fileName);
                    }
                    catch (Exception mimeEx)
                    {
                        _logger.LogInformation("UploadFile erreur détection MIME: " + mimeEx.Message);
                        // Repli sur la méthode basée sur l'extension si la détection échoue
                        mimeType = FileUtils.GetMimeType(fullFilePath);
                    }

                    // Vérification additionnelle du type MIME
                    if (!FileUtils.CheckMimeTypeValid(mimeType, fileName))
                    {
                        // Supprimer le fichier si le type MIME n'est pas valide
                        if (System.IO.File.Exists(fullFilePath))
                        {
                            System.IO.File.Delete(fullFilePath);
                        }

                        return BadRequest($"Le type MIME '{mimeType}' n'est pas autorisé pour le fichier '{fileName}'");
                    }

                    result.UploadedFiles.Add(new UploadedFileInfo
                    {
                        OriginalFileName = file.FileName,
                        SavedFileName = fileName,
                        FullPath = Path.Combine(targetPath, fileName).Replace("\\", "/"),
                        SizeBytes = file.Length,
                        MimeType = mimeType
                    });
                }

                result.Message = $"{result.UploadedFiles.Count} fichier(s) téléversé(s) avec succès";

                _logger.LogInformation($"Upload: {result.Message} dans {targetPath}");
                return Ok(result);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Erreur lors de l'upload: {ex.Message}");
                return StatusCode(500, $"Erreur lors du téléversement des fichiers: {ex.Message}");
            }
        }

        // Endpoint pour téléverser un fichier en plusieurs morceaux
        [HttpPost]
        [Route("upload-chunked")]
        [Authorize]
        [RequestFormLimits(MultipartBodyLengthLimit = 50 * 1024 * 1024)] // 50 Mo max par chunk
        [RequestSizeLimit(50 * 1024 * 1024)]
        [ProducesResponseType(typeof(ChunkUploadResult), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(409)] // Conflit si le fichier existe déjà
        [ProducesResponseType(500)]
        public async Task<IActionResult> UploadChunked(
            string fileName,
            string identifier,
            int chunkIndex,
            int totalChunks,
            long totalSize,
            string targetPath,
            bool overwrite = false)
        {
            
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(targetPath))
            {
                return BadRequest("Les paramètres fileName, identifier et targetPath sont requis");
            }

            try
            {
                
                fileName = FileUtils.SanitizeFilename(Path.GetFileName(fileName));
                targetPath = targetPath.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
                // Appliquer le nettoyage de chemin pour le targetPath
                targetPath = FileUtils.SanitizeFilename(targetPath);
                // Vérifier l'extension du fichier avant de continuer
                if (!FileUtils.CheckFileExtensionValid(fileName))
                {
                    return BadRequest($"Le type de fichier '{Path.GetExtension(fileName)}' n'est pas autorisé");
                }

                // Créer un répertoire temporaire pour les morceaux en utilisant le chemin configuré
                string tempDir = Path.Combine(_tvtoolsConfiguration.UploadPath, identifier);

                // Le répertoire temporaire doit rester à l'intérieur du dossier d'upload
                if (!IsInsideDirectory(_tvtoolsConfiguration.UploadPath, tempDir))
                {
                    return BadRequest("Identifiant de téléversement invalide");
                }

                // S'assurer que le répertoire temporaire existe
                if (!System.IO.Directory.Exists(tempDir))
                {
                    customIO.creeTousDirectory(tempDir);
                }

                // Utilisation de la configuration ITVToolsConfiguration pour obtenir le chemin du dossier medias
                string mediasDir = _tvtoolsConfiguration.MediasDir;

                // Combiner pour obtenir le chemin complet du répertoire cible
                string fullTargetDir = Path.Combine(mediasDir, targetPath);

                // Chemin complet du fichier cible
                string fullTargetPath = Path.Combine(fullTargetDir, fileName);

                _logger.LogInformation($"Upload chunked: fileName={fileName}, identifier={identifier}, " +
                                     $"chunkIndex={chunkIndex}, totalChunks={totalChunks}, totalSize={totalSize}, targetPath={targetPath}");
                _logger.LogInformation("fullTargetPath=" + fullTargetPath + " tempDir=" + tempDir);

                // Pour le premier chunk, créer le fichier temporaire et les métadonnées
                if (chunkIndex == 0)
                {
                    if (System.IO.File.Exists(fullTargetPath) && !overwrite)
                    {
                        return Conflict($"Le fichier '{fileName}' existe déjà et le paramètre overwrite est false");
                    }

                    // S'assurer que le répertoire cible existe
                    if (!System.IO.Directory.Exists(fullTargetDir))
                    {
                        customIO.creeTousDirectory(fullTargetDir);
                    }

                    // Sauvegarder les métadonnées pour suivre le téléversement
                    var uploadMetadata = new ChunkUploadMetadata
                    {
                        FileName = fileName,
                        TargetPath = targetPath,
                        TotalChunks = totalChunks,
                        TotalSize = totalSize,
                        StartTime = DateTime.UtcNow
                    };

                    string metadataPath = Path.Combine(tempDir, "metadata.json");
                    await System.IO.File.WriteAllTextAsync(metadataPath, System.Text.Json.JsonSerializer.Serialize(uploadMetadata));

                    return Ok(new ChunkUploadResult
                    {
                        Success = true,
                        UploadId = identifier,
                        Message = "Téléversement initialisé. Prêt à recevoir les chunks.",
                        Progress = 0
                    });
                }

                // Pour les chunks suivants, vérifier que le téléversement a été initialisé
                string metadataFile = Path.Combine(tempDir, "metadata.json");
                if (!System.IO.File.Exists(metadataFile))
                {
                    return BadRequest("Le téléversement n'a pas été initialisé correctement. Veuillez d'abord appeler avec chunkIndex=0");
                }

                // Lire les métadonnées
                string metadataJson = await System.IO.File.ReadAllTextAsync(metadataFile);
                var metadata = System.Text.Json.JsonSerializer.Deserialize<ChunkUploadMetadata>(metadataJson);

                // Sauvegarder le chunk actuel
                if (chunkIndex > 0 && chunkIndex <= metadata.TotalChunks)
                {
                    // Récupérer le fichier du formulaire
                    if (Request.Form.Files.Count == 0)
                    {
                        return BadRequest("Aucun fichier n'a été envoyé dans ce chunk");
                    }

                    var chunkFile = Request.Form.Files[0];
                    string chunkPath = Path.Combine(tempDir, $"chunk_{chunkIndex}");

                    // Sauvegarder le chunk dans un fichier temporaire
                    using (var stream = new FileStream(chunkPath, FileMode.Create))
                    {
                        await chunkFile.CopyToAsync(stream);
                    }

                    // Calculer la progression
                    long bytesReceived = 0;
                    for (int i = 1; i <= chunkIndex; i++)
                    {
                        string checkChunkPath = Path.Combine(tempDir, $"chunk_{i}");
                        if (System.IO.File.Exists(checkChunkPath))
                        {
                            bytesReceived += new FileInfo(checkChunkPath).Length;
                        }
                    }

                    double progress = ((double)bytesReceived / metadata.TotalSize) * 100;

                    return Ok(new ChunkUploadResult
                    {
                        Success = true,
                        UploadId = identifier,
                        Message = $"Chunk {chunkIndex}/{metadata.TotalChunks} reçu avec succès " +
                                 $"({FormatFileSize(bytesReceived)} / {FormatFileSize(metadata.TotalSize)})",
                        Progress = progress
                    });
                }
                // Si chunkIndex est -1, c'est un signal pour combiner les chunks et finaliser le téléchargement
                else if (chunkIndex == -1)
                {
                    // Vérifier que tous les chunks ont été reçus
                    bool allChunksReceived = true;
                    long totalBytesReceived = 0;

                    for (int i = 1; i <= metadata.TotalChunks; i++)
                    {
                        string checkChunkPath = Path.Combine(tempDir, $"chunk_{i}");
                        if (!System.IO.File.Exists(checkChunkPath))
                        {
                            allChunksReceived = false;
                            break;
                        }
                        totalBytesReceived += new FileInfo(checkChunkPath).Length;
                    }

                    if (!allChunksReceived)
                    {
                        return BadRequest("Tous les chunks n'ont pas été reçus. Impossible de finaliser le téléversement");
                    }

                    // Combiner tous les chunks dans le fichier final
                    if (!System.IO.Directory.Exists(fullTargetDir))
                    {
                        customIO.creeTousDirectory(fullTargetDir);
                    }

                    using (var outputStream = new FileStream(fullTargetPath, FileMode.Create))
                    {
                        for (int i = 1; i <= metadata.TotalChunks; i++)
                        {
                            string chunkPath = Path.Combine(tempDir, $"chunk_{i}");
                            using (var inputStream = new FileStream(chunkPath, FileMode.Open))
                            {
                                await inputStream.CopyToAsync(outputStream);
                            }
                        }
                    }

                    // Obtenir le type MIME
                    string mimeType;
                    try
                    {
                        mimeType = FileUtils.GetMimeFromFile(fullTargetPath);
                    }
                    catch
                    {
                        mimeType = FileUtils.GetMimeType(fullTargetPath);
                    }

                    // Vérification additionnelle du type MIME
                    if (!FileUtils.CheckMimeTypeValid(mimeType, fileName))
                    {
                        // Supprimer le fichier si le type MIME n'est pas valide
                        if (System.IO.File.Exists(fullTargetPath))
                        {
                            System.IO.File.Delete(fullTargetPath);
                        }

                        // Nettoyer le répertoire temporaire
                        CleanupTempDirectory(tempDir);

                        return BadRequest($"Le type MIME '{mimeType}' n'est pas autorisé pour le fichier '{fileName}'");
                    }

                    // Nettoyer le répertoire temporaire
                    CleanupTempDirectory(tempDir);

                    // Créer les informations du fichier téléversé
                    var uploadedFileInfo = new UploadedFileInfo
                    {
                        OriginalFileName = metadata.FileName,
                        SavedFileName = fileName,
                        FullPath = Path.Combine(targetPath, fileName).Replace("\\", "/"),
                        SizeBytes = totalBytesReceived,
                        MimeType = mimeType
                    };

                    _logger.LogInformation($"Upload chunked: Fichier {fileName} reconstitué avec succès dans {targetPath}");

                    return Ok(new ChunkUploadResult
                    {
                        Success = true,
                        UploadId = identifier,
                        Message = $"Fichier reconstitué avec succès ({FormatFileSize(totalBytesReceived)})",
                        Progress = 100,
                        UploadedFile = uploadedFileInfo
                    });
                }

                return BadRequest("Valeur de chunkIndex invalide");
            }
            catch (Exception ex)
            {
                _logger.LogError($"Erreur lors de l'upload chunked: {ex.Message}");
                return StatusCode(500, $"Erreur lors du téléversement en mode chunked: {ex.Message}");
            }
        }

        // Méthode privée pour vérifier qu'un chemin se trouve sous un répertoire de base
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.Length > fullBase.Length
                && fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        // Méthode privée pour nettoyer le répertoire temporaire
        private void CleanupTempDirectory(string tempDir)
        {
            try
            {
                if (System.IO.Directory.Exists(tempDir))
                {
                    System.IO.Directory.Delete(tempDir, true);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"Impossible de nettoyer le répertoire temporaire {tempDir}: {ex.Message}");
            }
        }

        // Méthode privée pour formater la taille du fichier
        private string FormatFileSize(long bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            int order = 0;
            decimal size = bytes;

            while (Math.Round(size / 1024) >= 1)
            {
                size = size / 1024;
                order++;
            }

            return $"{size:n1} {sizes[order]}";
        }

        // Classes pour la réponse
        public class FileInfoResponse
        {
            public string FileName { get; set; }
            public string FullPath { get; set; }
            public bool Exists { get; set; }
            public long Size { get; set; }
            public string SizeFormatted { get; set; }
            public DateTime LastModified { get; set; }
            public string MimeType { get; set; }
            public string Extension { get; set; }
            public string ETag { get; set; }
            public bool IsValidExtension { get; set; }
            public bool IsValidMimeType { get; set; }
        }

        public class UploadResult
        {
            public bool Success { get; set; }
            public List<UploadedFileInfo> UploadedFiles { get; set; }
            public string Message { get; set; }
        }

        public class UploadedFileInfo
        {
            public string OriginalFileName { get; set; }
            public string SavedFileName { get; set; }
            public string FullPath { get; set; }
            public long SizeBytes { get; set; }
            public DateTime UploadDate { get; set; } = DateTime.UtcNow;
            public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();
            public string MimeType { get; set; }
            public string Url { get; set; }
            public bool HasThumbnail { get; set; }
        }

        // Classes pour l'upload en plusieurs morceaux
        public class ChunkUploadMetadata
        {
            public string FileName { get; set; }
            public string TargetPath { get; set; }
            public int TotalChunks { get; set; }
            public long TotalSize { get; set; }
            public DateTime StartTime { get; set; }
        }

        public class ChunkUploadResult
        {
            public bool Success { get; set; }
            public string UploadId { get; set; }
            public string Message { get; set; }
            public double Progress { get; set; }
            public UploadedFileInfo UploadedFile { get; set; }
        }

    }
}
