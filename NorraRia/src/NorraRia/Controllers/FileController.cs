/*
 * Exposes POST endpoints under api/File that check query or body input, pass the file work (log
 * files, images, text files, MD5 hashes, sizes, directory listings, important-mail marking, Base64
 * files) to the injected file service, and turn its result into a 200, 400, 404 or 500 response.
 * When a filename from the client is joined under the media directory, IsInsideDirectory checks
 * the result before anything is written. Image requests can also target a second directory, named
 * after the media directory with "bis" appended, when that directory exists. The controller keeps
 * no state between requests other than its injected dependencies.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading.Tasks;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;

namespace NorraRia.Controllers
{
    [ApiController]
    [Route("api/[controller]")]

    public class FileController : ControllerBase
    {
        private readonly ILogger<FileController> _logger;
        private readonly IFileService _fileService;
        private readonly ITVToolsConfiguration _configuration;
        private readonly ITVTStateManager _stateManager;

        /// <summary>
        /// Each dependency is checked for null here and throws ArgumentNullException if missing, so
        /// the methods below use the fields without further null checks.
        /// </summary>
        public FileController(
            ILogger<FileController> logger,
            IFileService fileService,
            ITVToolsConfiguration configuration,
            ITVTStateManager stateManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _stateManager = stateManager ?? throw new ArgumentNullException(nameof(stateManager));
        }

        [HttpPost("saveLogFile")]
        public async Task<IActionResult> SaveLogFileAsync(
            [FromQuery] int deviceId,
            [FromQuery] int fileNumber)
        {
            _logger.LogInformation("Enregistrement du fichier de logs pour l'appareil {DeviceId}, fichier {FileNumber}", deviceId, fileNumber);

            // Both identifiers must be at least 1; zero or negative values return 400 before the
            // service is called.
            if (deviceId <= 0 || fileNumber <= 0)
            {
                return BadRequest("Les paramètres deviceId et fileNumber doivent être supérieurs à zéro");
            }

            var success = await _fileService.SaveLogFileAsync(deviceId, fileNumber);

            // The service reports only a boolean, so every kind of failure gets the same generic
            // 500 body.
            if (success)
            {
                return Ok(new { success = true, message = "Fichier de logs enregistré avec succès" });
            }
            else
            {
                return StatusCode(500, new { success = false, message = "Échec de l'enregistrement du fichier de logs" });
            }
        }

        /// <summary>
        /// Base64Data holds either encoded image content or, when it starts with c:\tvtools\videos,
        /// a local video path whose existing thumbnail is copied instead; in both cases the result
        /// goes to MediasDir\Screens under the adjusted filename.
        /// </summary>
        [HttpPost("saveImage")]
        public async Task<IActionResult> SaveImageAsync([FromBody] SaveImageRequest request)
        {

            string mediaDir = "";

            _logger.LogInformation("Enregistrement d'une image sous le nom {Filename}", request.Filename);

            if (string.IsNullOrEmpty(request.Base64Data) || string.IsNullOrEmpty(request.Filename))
            {
                return BadRequest("Les paramètres base64Data et filename sont requis");
            }

            // Remplacer les deux-points dans le nom du fichier
            var filename = request.Filename.Replace(":", "_");

            // Chemin de destination principal
            var screensDir = Path.Combine(_configuration.MediasDir, "Screens");
            // The filename used here has already had colons replaced, so "12:30.jpg" becomes
            // "12_30.jpg", and the containment check below sees this final name.
            var destinationPath = Path.Combine(screensDir, filename);

            // A name with parent segments such as "..\x.jpg" resolves outside Screens and gets a
            // 400 before either branch writes anything.
            if (!IsInsideDirectory(screensDir, destinationPath))
            {
                return BadRequest("Le paramètre filename est invalide");
            }


      // *** Gestion de la copie c:\tvtools\videos\... ***
      if (request.Base64Data.StartsWith(@"c:\tvtools\videos", StringComparison.OrdinalIgnoreCase))
      {
        _logger.LogInformation("Traitement d'une vignette vidéo");
        string basePath = @"c:\tvtools\videos\";
        // Cuts the prefix and its trailing backslash (18 characters), leaving a path relative to
        // the videos folder; for example c:\tvtools\videos\clips\a.mp4 gives clips\a.mp4.
        string relativePath = request.Base64Data.Substring(basePath.Length);

        // Only paths with at least one subfolder are handled; a file directly under videos has no
        // backslash left and ends at the 404 below.
        var lastSlashIndex = relativePath.LastIndexOf('\\');
        if (lastSlashIndex != -1)
        {
          string directory = relativePath.Substring(0, lastSlashIndex);      // Répertoire
          string fileName = relativePath.Substring(lastSlashIndex + 1);      // Nom du fichier
          int dotIndex = fileName.LastIndexOf('.');
          if (dotIndex != -1)
          {
            string fileBaseName = fileName.Substring(0, dotIndex);
            string fileExtension = fileName.Substring(dotIndex + 1);
                        // Continuing the example, directory clips, base a and extension mp4 give
                        // MediasDir\videos\clips\temp\a_mp4.jpg; keeping the extension in the name
                        // means a.mp4 and a.avi map to different thumbnails.
                        string thumbnailPath = Path.Combine(_configuration.MediasDir, "videos", directory, "temp", $"{fileBaseName}_{fileExtension}.jpg");

            // The thumbnail must resolve inside MediasDir\videos and already exist; if not,
            // execution falls through to the 404.
            if (IsInsideDirectory(Path.Combine(_configuration.MediasDir, "videos"), thumbnailPath) && System.IO.File.Exists(thumbnailPath))
            {
              // Assurer que le dossier de destination existe
              await _fileService.EnsureDirectoryExistsAsync(Path.GetDirectoryName(destinationPath));
              // Copier la vignette
              System.IO.File.Copy(thumbnailPath, destinationPath, true);
                            // The suffix is appended to the directory name itself, so D:\Medias
                            // becomes D:\Mediasbis, and the second copy is made only if that
                            // directory already exists.
                            mediaDir = _configuration.MediasDir + "bis";
              if (Directory.Exists(mediaDir))
                            {
                                string destinationPathBis = Path.Combine(mediaDir, "Screens", filename);
                await _fileService.EnsureDirectoryExistsAsync(Path.GetDirectoryName(destinationPathBis));
                // Overwrites any earlier screen of the same name, just as the primary copy does.
                System.IO.File.Copy(thumbnailPath, destinationPathBis, true);
              }
                            return Ok(new { success = true, message = "Vignette vidéo copiée avec succès" });
            }
          }
        }
                // Reached whenever the video path form was recognised but no thumbnail was found,
                // so such input is never decoded as Base64.
                return NotFound(new { success = false, message = "Vignette vidéo introuvable" });
      }
            // Gestion du fichier Bis si disponible
            string destinationPathBis2 = null;
            // Unlike the thumbnail branch, the second path is only computed here and passed to the
            // service; it stays null when the bis directory is absent.
            mediaDir = _configuration.MediasDir + "bis";
            if (Directory.Exists(mediaDir))
            {
                destinationPathBis2 = Path.Combine(mediaDir, "Screens", filename);
            }

            // Enregistrer l'image
            var success = await _fileService.SaveImageAsync(request.Base64Data, destinationPath, destinationPathBis2);

            if (success)
            {
                return Ok(new { success = true, message = "Image enregistrée avec succès" });
            }
            else
            {
                return StatusCode(500, new { success = false, message = "Échec de l'enregistrement de l'image" });
            }
        }


        [HttpPost("loadFile")]
        public async Task<IActionResult> LoadFileAsync([FromQuery] string path)
        {
            _logger.LogInformation("Chargement du fichier {Path}", path);

            if (string.IsNullOrEmpty(path))
            {
                return BadRequest("Le paramètre path est requis");
            }

            // Passes session 0 and null, whereas computeMD5 and getFileSize forward the caller's
            // sessionId.
            var normalizedPath = await _fileService.NormalizePathAsync(path, 0, null);
            var content = await _fileService.LoadFileAsync(normalizedPath);

            // An existing but empty file also gets 404, since empty content cannot be told apart
            // from a missing file at this point.
            if (string.IsNullOrEmpty(content))
            {
                return NotFound(new { success = false, message = "Fichier introuvable ou vide" });
            }

            return Ok(new { success = true, content });
        }

        [HttpPost("saveFile")]
        public async Task<IActionResult> SaveFileAsync([FromBody] SaveFileRequest request)
        {
            _logger.LogInformation("Enregistrement du contenu dans le fichier {Path}", request.Path);

            // Only a null Content is rejected; an empty string passes, so an empty file can be
            // written.
            if (string.IsNullOrEmpty(request.Path) || request.Content == null)
            {
                return BadRequest("Les paramètres path et content sont requis");
            }

            var normalizedPath = await _fileService.NormalizePathAsync(request.Path, 0, null);
            var success = await _fileService.SaveFileAsync(normalizedPath, request.Content);

            if (success)
            {
                return Ok(new { success = true, message = "Fichier enregistré avec succès" });
            }
            else
            {
                return StatusCode(500, new { success = false, message = "Échec de l'enregistrement du fichier" });
            }
        }

        [HttpPost("computeMD5")]
        public async Task<IActionResult> ComputeMD5Async([FromQuery] string filename, [FromQuery] int sessionId = 0)
        {
            _logger.LogInformation("Calcul du hash MD5 pour le fichier {Filename}", filename);

            if (string.IsNullOrEmpty(filename))
            {
                return BadRequest("Le paramètre filename est requis");
            }

            var normalizedPath = await _fileService.NormalizePathAsync(filename, sessionId, null);
            var md5 = await _fileService.ComputeMD5Async(normalizedPath);

            // A null or empty hash string is the service's failure signal and maps to 404.
            if (string.IsNullOrEmpty(md5))
            {
                return NotFound(new { success = false, message = "Fichier introuvable ou erreur lors du calcul du hash" });
            }

            return Ok(new { success = true, md5 });
        }

        [HttpPost("getFileSize")]
        public async Task<IActionResult> GetFileSizeAsync([FromQuery] string filename, [FromQuery] int sessionId = 0)
        {
            _logger.LogInformation("Récupération de la taille du fichier {Filename}", filename);

            if (string.IsNullOrEmpty(filename))
            {
                return BadRequest("Le paramètre filename est requis");
            }

            var normalizedPath = await _fileService.NormalizePathAsync(filename, sessionId, null);
            var size = await _fileService.GetFileSizeAsync(normalizedPath);

            // A negative size is the failure signal; a zero-length file counts as success and
            // returns size 0.
            if (size < 0)
            {
                return NotFound(new { success = false, message = "Fichier introuvable ou erreur lors de la récupération de la taille" });
            }

            return Ok(new { success = true, size });
        }

        [HttpPost("getXmlDirectory")]
        public async Task<IActionResult> GetXmlDirectoryAsync([FromQuery] string path, [FromQuery] int type = 1)
        {
            _logger.LogInformation("Récupération de la structure du répertoire {Path} (type {Type})", path, type);

            if (string.IsNullOrEmpty(path))
            {
                return BadRequest("Le paramètre path est requis");
            }

            string mediaPath;
            string accessUrl;

            // Type 0 uses the Ehpad location only when both its path and URL are configured; any
            // other type, or type 0 without both settings, lists from MediasDir.
            if (type == 0 && !string.IsNullOrEmpty(_configuration.EhpadPath) && !string.IsNullOrEmpty(_configuration.EhpadURL))
            {
                mediaPath = _configuration.EhpadPath;
                accessUrl = _configuration.EhpadURL;
            }
            else
            {
                mediaPath = _configuration.MediasDir;
                accessUrl = "";
            }

            var xmlContent = await _fileService.GetXmlDirectoryAsync(path, mediaPath);

            if (string.IsNullOrEmpty(xmlContent))
            {
                return NotFound(new { success = false, message = "Répertoire introuvable ou vide" });
            }

            return Ok(new { success = true, xml = xmlContent });
        }

        [HttpPost("importantMail")]
        public async Task<IActionResult> ImportantMailAsync([FromQuery] string filename)
        {
            _logger.LogInformation("Marquage du fichier {Filename} comme important", filename);

            // The prefix test ignores case, so "tvtcloud:x" is accepted as well.
            if (string.IsNullOrEmpty(filename) || !filename.StartsWith("TVTCloud:", StringComparison.OrdinalIgnoreCase))
            {
                return BadRequest("Le paramètre filename est requis et doit commencer par 'TVTCloud:'");
            }

            var success = await _fileService.ImportantMailAsync(filename);

            if (success)
            {
                return Ok(new { success = true, message = "Fichier marqué comme important avec succès" });
            }
            else
            {
                return StatusCode(500, new { success = false, message = "Échec lors du marquage du fichier comme important" });
            }
        }

        [HttpPost("saveBase64File")]
        public async Task<IActionResult> SaveBase64FileAsync([FromBody] SaveBase64FileRequest request)
        {
            _logger.LogInformation("Enregistrement du fichier Base64 {Filename}", request.Filename);

            if (string.IsNullOrEmpty(request.Base64Data) || string.IsNullOrEmpty(request.Filename))
            {
                return BadRequest("Les paramètres base64Data et filename sont requis");
            }

            // Chemin de destination
            var videosDir = Path.Combine(_configuration.MediasDir, "videos");
            // Unlike saveImage, the filename is used as given, without colon replacement, before
            // the containment check.
            var destinationPath = Path.Combine(videosDir, request.Filename);

            if (!IsInsideDirectory(videosDir, destinationPath))
            {
                return BadRequest("Le paramètre filename est invalide");
            }

            var success = await _fileService.SaveBase64FileAsync(request.Base64Data, destinationPath);

            if (success)
            {
                return Ok(new { success = true, message = "Fichier Base64 enregistré avec succès" });
            }
            else
            {
                return StatusCode(500, new { success = false, message = "Échec de l'enregistrement du fichier Base64" });
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form, with relative ones based on the current directory,
        /// then does a case-insensitive prefix test. The separator appended to the base keeps a
        /// sibling such as MediasDir\Screens2\a.jpg from matching MediasDir\Screens.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            var fullBase = Path.GetFullPath(baseDir);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
    }

    // Classes de requête
    public class SaveImageRequest
    {
        /// <summary>
        /// Either Base64-encoded image data or a local c:\tvtools\videos path; see SaveImageAsync.
        /// </summary>
        public string Base64Data { get; set; }
        public string Filename { get; set; }
    }

    public class SaveFileRequest
    {
        /// <summary>
        /// Passed through NormalizePathAsync with session 0 before the file is written.
        /// </summary>
        public string Path { get; set; }
        public string Content { get; set; }
    }

    public class SaveBase64FileRequest
    {
        /// <summary>
        /// Joined under MediasDir\videos and must resolve inside that folder.
        /// </summary>
        public string Base64Data { get; set; }
        public string Filename { get; set; }
    }

}
