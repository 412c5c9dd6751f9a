/*
 * Serves the media library to the controllers. It turns item ids into folder paths relative to a
 * storage root, and keeps each folder's path in the MediaPaths cache keyed by its id. Path access
 * decisions go to the library service, and stored rows become client list items with a root, a
 * file URL, flags and sometimes an embedded thumbnail. Listing, searching and the properties view
 * each find a starting folder from the user's starting levels or fixed widget folders, check
 * access on its path, then pass each row through addMediaItem. An upload goes from UploadFileEnd
 * into createMediaItemAndBuildThumbnail, which places the file and then runs, in order,
 * updateThumbnail, the optional encode job, the parent-date walk, the journal, the spreadsheet
 * export and the database notification. The static AppConfig.Configuration supplies mediasDir and
 * mediasURL for every physical path and URL built here.
 */
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using QuaviZo.sources;
using NorraRia.Datas.Common.Middleware.Caching;
using NorraRia.Datas.Common.Medias.Interfaces;
using NorraRia.Datas.Common.Middleware.Medias.Interfaces;
using NorraRia.Datas.Common.Utilities;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Medias.Interfaces;
using NorraRia.Datas.Databases.JournalModif.Interfaces;
using NorraRia.Datas.Databases.Users.Interfaces;
using NorraRia.Datas.Databases.Schedules.Interfaces;
using NorraRia.Models.Common;
using NorraRia.Models.Medias;
using NorraRia.Models.Users;
using DevExpress.Pdf;

namespace NorraRia.Datas.Common.Middleware.Medias.Implementations
{
    /// <summary>
    /// Most methods here catch their own exceptions, log them through AjouteDebug and return null,
    /// 0, false or an empty list. Callers must therefore test results rather than expect
    /// exceptions. Several methods change the MediaItems or TVTUser objects they are given, for
    /// example by resetting level to 0 or by filling R.rights slots. Those changes stay on the
    /// caller's objects for the rest of the request.
    /// </summary>
    public class MediaService : Interfaces.IMediaService
    {
        /// <summary>
        /// Main store for media rows. It serves lookups by id, by parent level and by name, text
        /// search, root ids per type, and the update calls that save sizes, names and encode state.
        /// </summary>
        private readonly IMediaItemRepository _mediaItemRepository;
        /// <summary>
        /// Journal that records finished changes on media items and queues the encode jobs for
        /// uploaded videos.
        /// </summary>
        private readonly IJournalModifRepository _journalModifRepository;
        /// <summary>
        /// Links between media and databases. It is used only to find which databases reference a
        /// media before they are notified of a change.
        /// </summary>
        private readonly IMediaItemDatabaseRepository _mediaItemDatabaseRepository;
        /// <summary>
        /// Supplies the company id for the hierarchy query and the option buffers bufSX and bufVX.
        /// Their slots choose the URL scheme for playable media and the file-name rule for uploads.
        /// </summary>
        private readonly IBraraLinConfiguration _configuration;
        /// <summary>
        /// Used only to turn the user ids of rights entries into display names for the properties
        /// view.
        /// </summary>
        private readonly ITVTUserRepository _userRepo;
        private readonly ILogger<MediaService> _logger;
        /// <summary>
        /// Shared cache that holds folder paths under CacheName, keyed by folder id.
        /// </summary>
        private readonly ICacheService _cacheService;
        /// <summary>
        /// Generates thumbnails. In updateThumbnail it also acts as the resizer that writes a
        /// smaller copy of an oversized image.
        /// </summary>
        private readonly IThumbnailService _thumbnailService;
        /// <summary>
        /// Re-reads width and height from a file after it has been rewritten, so the stored sizes
        /// match the file on disk.
        /// </summary>
        private readonly IMediaInfoService _mediaInfoService;
        /// <summary>
        /// Holds the actual access rules. This class only reads its null result as a refusal.
        /// </summary>
        private readonly IMediaLibraryService _mediaLibraryService;
        /// <summary>
        /// Region name under which getFullMediaItemName stores folder paths. Entries are keyed by
        /// folder id, so two folders never share an entry.
        /// </summary>
        private const string CacheName = "MediaPaths";

        /// <summary>
        /// Every caller in this class only tests the result for null, which means refused, and
        /// never reads the returned items. Callers pass 0 for paths under videos and 5 for paths
        /// under databases. mis and admin are passed through untouched.
        /// </summary>
        public async Task<List<MediaItems>> verifyIfUserCanAccessMedia(TVTUser myTVTUser, string name, int type, bool modeWrite, MediaItems mis, bool admin = false)
        {
            var res = await _mediaLibraryService.VerifyIfUserCanAccessMediaAsync(myTVTUser, name, type, modeWrite, mis, admin);
            return res;
        }

        /// <summary>
        /// All dependencies arrive by injection and are stored unchanged. The instance has no other
        /// fields, so results depend only on these services, the arguments and the static
        /// configuration.
        /// </summary>
        public MediaService(
            IMediaItemRepository mediaItemRepository,
            IJournalModifRepository JournalModifRepository,
            IMediaItemDatabaseRepository MediaItemDatabaseRepository,
            IBraraLinConfiguration configuration,
            ITVTUserRepository userRepo,
            IThumbnailService thumbnailService,
            IMediaInfoService mediaInfoService,
            ICacheService cacheService,
            IMediaLibraryService mediaLibraryService,
            ILogger<MediaService> logger)
        {
            _mediaItemRepository = mediaItemRepository;
            _journalModifRepository = JournalModifRepository;
            _mediaItemDatabaseRepository = MediaItemDatabaseRepository;
            _configuration = configuration;
            _userRepo = userRepo;
            _thumbnailService = thumbnailService;
            _mediaInfoService = mediaInfoService;
            _cacheService = cacheService;
            _mediaLibraryService = mediaLibraryService;
            _logger = logger;
        }

        /// <summary>
        /// Applique le filtre d'archivage sur une liste de MediaItems
        /// </summary>
        private List<MediaItems> ApplyArchivedFilter(List<MediaItems> items, Domain.Media.ArchivedFilter filter)
        {
            // null passes through, and an unknown filter value excludes archived items, like the
            // default.
            if (items == null) return null;

            switch (filter)
            {
                case Domain.Media.ArchivedFilter.ExcludeArchived:
                    // Par défaut: exclure les fichiers archivés
                    return items.Where(m => !m.archived).ToList();

                case Domain.Media.ArchivedFilter.OnlyArchived:
                    // Explorateur d'archives: afficher UNIQUEMENT les archivés
                    return items.Where(m => m.archived).ToList();

                case Domain.Media.ArchivedFilter.IncludeAll:
                    // Uploads/recherches: tout afficher
                    return items;

                default:
                    return items.Where(m => !m.archived).ToList();
            }
        }

        /// <summary>
        /// Applique le filtre d'archivage sur une liste de TvtAngMediaItem
        /// </summary>
        private List<TvtAngMediaItem> ApplyArchivedFilter(List<TvtAngMediaItem> items, Domain.Media.ArchivedFilter filter)
        {
            // Same rules as the overload above, applied to client items. IncludeAll hands back the
            // list it was given, while the other cases build a new list. Only with IncludeAll do
            // later edits reach the caller's list.
            if (items == null) return null;

            switch (filter)
            {
                case Domain.Media.ArchivedFilter.ExcludeArchived:
                    // Par défaut: exclure les fichiers archivés
                    return items.Where(m => !m.archived).ToList();

                case Domain.Media.ArchivedFilter.OnlyArchived:
                    // Explorateur d'archives: afficher UNIQUEMENT les archivés
                    return items.Where(m => m.archived).ToList();

                case Domain.Media.ArchivedFilter.IncludeAll:
                    // Uploads/recherches: tout afficher
                    return items;

                default:
                    return items.Where(m => !m.archived).ToList();
            }
        }

        /// <summary>
        /// Returns the repository's stored path as it is: no cache, no double-backslash cleanup and
        /// no prefix stripping. getFullMediaItemName1 is the form that yields paths relative to a
        /// storage root.
        /// </summary>
        public async Task<string> GetMediaFullPathAsync(int mediaId)
        {
            var res = await _mediaItemRepository.GetMediaFullPathSQLAsync(mediaId);
            return res;
        }

        /// <summary>
        /// Maps a backslash path to an item id. The first segment picks the repository type, and
        /// the repository matches the whole path, first segment included. The result is 0 for empty
        /// input, a one-segment name, a miss or any error, so 0 is the only failure value callers
        /// see.
        /// </summary>
        public async Task<int> getIDFromName(string name)
        {
            AjouteDebug("getIDFromName name=" + name);
            // Null and empty names stop here, before any lower-casing or repository call.
            if (name == null || name == "")
            {
                return 0;
            }

            // Lookup is case-insensitive by lower-casing. A single-segment name with no backslash
            // returns 0.
            name = name.ToLower();
            var nameO = name;                
            try
            {
                // The split is on backslash only. A path written with forward slashes stays one
                // segment and ends at 0 without a lookup.
                var nameparts = name.Split('\\').ToList();
                if (nameparts.Count > 1)
                {                    
                    // A first segment not listed below, such as medias or a plain folder name,
                    // keeps type 1. For designs\_default\widgets\meteo the lookup uses type 0 and
                    // that full lower-cased string.
                    int type = 1;                    
                    if (string.Compare(nameparts[0], "designs", true) == 0)
                    {
                        type = 0;
                    }
                    if (string.Compare(nameparts[0], "databases", true) == 0)
                    {
                        type = 5;
                    }
                    if (string.Compare(nameparts[0], "commands", true) == 0)
                    {
                        type = 3;
                    }
                    if (string.Compare(nameparts[0], "videos", true) == 0)
                    {                        
                        // The first six characters are replaced with the medias prefix, and the
                        // item is searched as type 1.
                        name = name.Substring(6);
                        name = "medias\\" + name;
                        type = 1;
                    }
                    if (type != -1)
                    {
                        // name is lower-case here, so the repository always receives a lower-cased
                        // path. For commands\x the call is made with type 3 and the string
                        // commands\x.
                        var res = await _mediaItemRepository.GetIDFromNameSQLAsync(name, type);
                        var nameR = res;
                        // The repository's -1 for not found is turned into 0, so callers only test
                        // for 0.
                        if (nameR == -1)
                        {
                            nameR = 0;
                        }
                        AjouteDebug("getIDFFromName return id=" + nameR.ToString() + " for " + name + " nameO=" + nameO);
                        return nameR;
                    }
                    else
                    {
                        AjouteDebug("getIDFFromName type=-1!");
                    }

                }
                else
                {
                    AjouteDebug("getIDFFromName ls<2!");
                }


            }
            catch (Exception ex)
            {
                // An exception, for example from the repository, is logged and treated as not
                // found. It falls to the final return 0.
                AjouteDebug("getIDFFromName error: " + ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// Resolves the stored path of folder dirID, appends file1 and strips the storage prefix.
        /// For example, a folder stored as Medias\Videos\a\b with file1 c.jpg gives
        /// Medias\Videos\a\b\c.jpg, then a\b\c.jpg. Callers use this relative form to build both
        /// physical paths and URLs.
        /// </summary>
        private async Task<string> getFullMediaItemName1(int dirID, string file1)
        {
            string res = "";

            try
            {
                // dirID 0 means there is no folder. The file name alone is the path, and with
                // file1 empty the result is an empty string.
                if (dirID == 0)
                {
                    return file1;
                }

                var a = await _mediaItemRepository.GetMediaFullPathSQLAsync(dirID);
                var b = a;

                // Remplacer les doubles backslashes par des simples
                b = b.Replace("\\\\", "\\");

                // Vérification de sécurité
                if (string.IsNullOrEmpty(b))
                {
                    AjouteDebug($"getFullMediaItemName1: Impossible d'obtenir le chemin pour dirID={dirID}, file={file1}");
                    return file1;
                }

                if (b != "")
                {
                    // Folder and file are joined with one backslash. With file1 empty this leaves
                    // a trailing separator, as in a\b\, which callers trim when they need the
                    // item's own name.
                    res = b + "\\" + file1;
                }
                else
                {
                    res = file1;
                }


                // Retirer le préfixe "Medias\Databases" ou "Databases" ou "Medias" pour créer un chemin relatif
                if (res.StartsWith("Medias\\Databases\\", StringComparison.OrdinalIgnoreCase))
                {
                    // The chain tests the longer prefixes first, so Medias\Databases\x loses all
                    // 17 characters rather than only the 7 of Medias\. A path that matches none,
                    // such as Designs\x, keeps its first segment.
                    res = res.Substring(17); // Enlève "Medias\Databases\" (17 caractères)
                }
                else if (res.StartsWith("Databases\\", StringComparison.OrdinalIgnoreCase))
                {
                    res = res.Substring(10); // Enlève "Databases\" (10 caractères)
                }
                else if (res.StartsWith("Medias\\Videos\\", StringComparison.OrdinalIgnoreCase))
                {
                    res = res.Substring(14); // Enlève "Medias\Videos\" (14 caractères)
                }
                else if (res.StartsWith("Medias\\", StringComparison.OrdinalIgnoreCase))
                {
                    res = res.Substring(7); // Enlève "Medias\" (7 caractères)
                }
            }
            catch (Exception ex)
            {
                AjouteDebug($"getFullMediaItemName1 error: {ex.Message} for dirID={dirID}, file={file1}");
                // Any failure returns file1 alone. A caller then gets a bare name, or an empty
                // string for folder lookups, instead of an exception.
                return file1;
            }

            return res;
        }

        /// <summary>
        /// Fetches by id with no access check. myTVTUser is not used, and a missing id returns
        /// null.
        /// </summary>
        public async Task<MediaItems> GetMediaItemFromId(TVTUser myTVTUser, int Id)
        {
            var mi = await _mediaItemRepository.GetByIdAsync(Id);
            return mi;
        }

        /// <summary>
        /// Récupère le chemin complet d'un media avec vérification des droits d'accès
        /// </summary>
        /// <param name="myTVTUser">L'utilisateur connecté effectuant la demande</param>
        /// <param name="Id">L'ID du media à récupérer</param>
        /// <param name="writeAccess">true pour vérifier l'accès en écriture, false pour l'accès en lecture seule</param>
        /// <returns>MediaPathResult contenant le chemin et les informations du media</returns>
        public async Task<MediaPathResult> GetPathWithSecurityCheck(TVTUser myTVTUser, int Id, bool writeAccess = false)
        {
            try
            {
                var mi = await _mediaItemRepository.GetByIdAsync(Id);
                // A missing row gives a NotFound result rather than an exception. Every outcome of
                // this method is a MediaPathResult, so callers test its status rather than null.
                if (mi == null)
                {
                    return MediaPathResult.NotFound(Id);
                }

                // putArgument runs before level, name and type are read, as elsewhere in this
                // class before an item's packed fields are used.
                mi.putArgument();
                var root = "";
                // A root item (level 0) resolves its own path. Others resolve from the parent plus
                // their name with a trailing backslash.
                if (mi.level == 0)
                {
                    // A root item resolves its own id with an empty file name, which goes through
                    // the folder cache.
                    root = await getFullMediaItemName(Id, "");
                }
                else
                {
                    // A child joins its parent's path with its own name. Item c in folder a\b
                    // yields a\b\c\, which is the item's own path, not its parent's.
                    root = await getFullMediaItemName(mi.level, mi.name + "\\");
                }

                // Vérification des droits d'accès pour les types videos (1) et databases (5)
                switch (mi.type)
                {
                    case 1: // videos
                        // The check is made on the item's own path. Only types 1 and 5 are
                        // checked; any other type goes straight to building the path, with no
                        // access test in this method.
                        var list1 = await verifyIfUserCanAccessMedia(myTVTUser, root, 0, writeAccess, null);
                        if (list1 == null)
                        {
                            // The denial records which access was asked for, so a caller can tell
                            // a failed write check from a failed read check.
                            return writeAccess ? MediaPathResult.AccessDeniedWrite(Id) : MediaPathResult.AccessDeniedRead(Id);
                        }
                        break;
                    case 5: // databases
                        var list2 = await verifyIfUserCanAccessMedia(myTVTUser, root, 5, writeAccess, null);
                        if (list2 == null)
                        {
                            return writeAccess ? MediaPathResult.AccessDeniedWrite(Id) : MediaPathResult.AccessDeniedRead(Id);
                        }
                        break;
                }

                // The trailing separator is trimmed before the type prefix is added, for example
                // "a\b\" becomes "videos/a/b".
                root = root.TrimEnd('\\');
                root = root.Replace("\\", "/");

                // Ajouter le prefix approprié selon le type
                switch (mi.type)
                {
                    case 1: // videos
                        root = "videos/" + root;
                        break;
                    case 5: // databases
                        root = "misc/databases/" + root;
                        break;
                    // Pour d'autres types, pas de prefix spécifique
                }

                // Example: a type 5 item whose path is x\y.xml\ returns misc/databases/x/y.xml. A
                // type 3 item keeps its bare relative path with slashes and no prefix.
                return MediaPathResult.Ok(Id, mi, root);
            }
            catch (Exception ex)
            {
                AjouteDebug($"GetPathWithSecurityCheck error: {ex.Message} for Id={Id}");
                // Exceptions become a Fail result carrying the message, so this method does not
                // throw to its caller.
                return MediaPathResult.Fail(Id, "Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Convertit un chemin physique absolu en URL TVTCloud
        /// </summary>
        /// <param name="physicalPath">Chemin physique absolu (ex: C:\Program Files\TVTSchedulerMedias\videos\dossier\image.jpg)</param>
        /// <returns>URL TVTCloud (ex: TVTCloud:/Medias/dossier/image.jpg) ou null si le chemin n'est pas dans mediasDir</returns>
        public string ConvertPhysicalPathToTVTCloud(string physicalPath)
        {
            // Null or empty input returns null before the configuration is read.
            if (string.IsNullOrEmpty(physicalPath))
            {
                return null;
            }

            // This method has no try block, so a null AppConfig.Configuration throws to the caller
            // instead of returning null.
            string mediasDir = AppConfig.Configuration.mediasDir;
            if (string.IsNullOrEmpty(mediasDir))
            {
                return null;
            }

            // Normaliser les chemins pour la comparaison
            string normalizedPath = physicalPath.Replace("/", "\\");
            // Both sides are put in backslash form first, so a path written with either separator
            // compares equal to the configured folder.
            string normalizedMediasDir = mediasDir.Replace("/", "\\");
            // A trailing separator is forced, so "C:\Media" cannot match "C:\MediaX\...".
            if (!normalizedMediasDir.EndsWith("\\"))
            {
                normalizedMediasDir += "\\";
            }

            // Si le chemin est dans mediasDir, convertir en URL TVTCloud
            if (normalizedPath.StartsWith(normalizedMediasDir, StringComparison.OrdinalIgnoreCase))
            {
                // The remainder after mediasDir is kept as it is, including its storage segment
                // such as videos, so the URL mirrors the folder layout below mediasDir.
                string relativePath = normalizedPath.Substring(normalizedMediasDir.Length);
                // Only spaces are encoded. "C:\M\videos\a b.jpg" with mediasDir "C:\M" gives
                // "TVTCloud:/Medias/videos/a%20b.jpg".
                return "TVTCloud:/Medias/" + relativePath.Replace("\\", "/").Replace(" ", "%20");
            }

            // A path outside mediasDir returns null rather than a partial URL. So does one equal
            // to mediasDir itself, because the forced separator is then missing from the path.
            return null;
        }

        /// <summary>
        /// Convertit un chemin relatif (fichier_path en DB) en chemin physique absolu.
        /// </summary>
        /// <param name="relativePath">Chemin relatif depuis MediasDir (ex: "videos\..." ou "misc/databases/...")</param>
        /// <param name="type">Type de media: 0 ou 1=videos, 5=databases</param>
        /// <returns>Chemin physique absolu (ex: C:\...\Medias\videos\...) ou null si non supporté</returns>
        public string GetPhysicalPath(string relativePath, int type)
        {
            // Empty input returns null without a log entry.
            if (string.IsNullOrEmpty(relativePath))
            {
                return null;
            }

            try
            {
                // The configuration is read inside the try, so a missing configuration ends in the
                // catch and returns null.
                string mediasDir = AppConfig.Configuration.mediasDir;
                if (string.IsNullOrEmpty(mediasDir))
                {
                    AjouteDebug("GetPhysicalPath: mediasDir is not configured");
                    return null;
                }

                // Normaliser le chemin relatif: remplacer / par \, enlever le / final
                string normalized = relativePath.Replace("/", "\\").TrimEnd('\\');

                // Si le chemin relatif commence déjà par le root (videos\ ou misc\databases\),
                // le résoudre directement depuis mediasDir sans ajouter de préfixe.
                if (normalized.StartsWith("videos\\", StringComparison.OrdinalIgnoreCase))
                {
                    // A path already rooted at videos\ ignores type. videos\a\b.jpg with type 5
                    // still resolves to mediasDir\videos\a\b.jpg.
                    return System.IO.Path.Combine(mediasDir, normalized);
                }
                if (normalized.StartsWith("misc\\databases\\", StringComparison.OrdinalIgnoreCase))
                {
                    // Likewise misc/databases/x.xml becomes mediasDir\misc\databases\x.xml,
                    // whatever type is passed.
                    return System.IO.Path.Combine(mediasDir, normalized);
                }

                // Sinon, ajouter le préfixe selon le type media
                switch (type)
                {
                    // Types 0 and 1 share the videos folder, so a\b.jpg becomes
                    // mediasDir\videos\a\b.jpg for either.
                    case 0:
                    case 1: // videos
                        return System.IO.Path.Combine(mediasDir, "videos", normalized);

                    case 5: // databases
                        // Type 5 maps to the databases folder, so x.xml becomes
                        // mediasDir\misc\databases\x.xml.
                        return System.IO.Path.Combine(mediasDir, "misc", "databases", normalized);

                    default:
                        // Other types, such as 3 or 4, have no mapping here and return null after
                        // logging.
                        AjouteDebug($"GetPhysicalPath: unsupported type {type} for path {relativePath}");
                        return null;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug($"GetPhysicalPath error: {ex.Message} for path={relativePath}, type={type}");
                return null;
            }
        }

        /// <summary>
        /// Turns a client path such as videos/a/b.jpg or misc/databases/x/y.xml into an item id,
        /// after a read-access check on the part below the storage root. Only those two roots are
        /// accepted; anything else returns 0.
        /// </summary>
        public async Task<int> GetIdFromPath(TVTUser myTVTUser, string path)
        {
            try
            {
                // name is the working copy in backslash form. The root segment is cut off it
                // before both the access check and the id lookup.
                string name = path.Replace("/", "\\");

                // Only the copy used for logs is decoded. name keeps any "%20".
                path = path.Replace("%20", " ");
                string firstDir = "";
                int index = name.IndexOf('\\');
                // A path with no separator has no root segment and is refused before any access
                // check.
                if (index == -1)
                {
                    AjouteDebug("GetIdFromPath not authorized2 for " + path);
                    return 0;
                }
                // The root segment is lower-cased, so Videos/... and VIDEOS/... are accepted like
                // videos/....
                firstDir = name.Substring(0, index).ToLower();

                bool authorized = false;
                if (firstDir == "videos")
                {
                    // After the cut, videos\a\b.jpg becomes a\b.jpg, which is the string both
                    // checked and looked up.
                    name = name.Substring(firstDir.Length + 1);
                    AjouteDebug("GetIdFromPath:media " + name);
                    // This is a read check with type 0. A null result ends the method with 0.
                    var mediaAuth = await verifyIfUserCanAccessMedia(myTVTUser, name, 0, false, null);
                    if (mediaAuth == null)
                    {
                        AjouteDebug("GetIdFromPath verifyIfUserCanAccessMedia not authorize! for " + path);
                        return 0;
                    }
                    authorized = true;
                }
                if (!authorized)
                {
                    if (firstDir == "misc")
                    {
                        // "misc\" is five characters. "databases\" is ten and is removed after the
                        // subfolder check.
                        string subdir = name.Substring(5).ToLower();
                        AjouteDebug("GetIdFromPath:firstSDir " + subdir);
                        // A further separator is required after misc\, so misc\x with no subfolder
                        // is refused and returns 0.
                        index = subdir.IndexOf('\\');
                        if (index != -1)
                        {
                            // subdir is already lower-cased, so this test is case-insensitive on
                            // the original path.
                            if (subdir.StartsWith("databases"))
                            {
                                name = subdir.Substring(10);
                                AjouteDebug("GetIdFromPath:database " + name);
                                // misc\databases\x\y.xml reaches this point as x\y.xml and is
                                // checked with type 5.
                                var databaseAuth = await verifyIfUserCanAccessMedia(myTVTUser, name, 5, false, null);
                                if (databaseAuth == null)
                                {
                                    AjouteDebug("GetIdFromPath verifyIfUserCanAccessMedia not authorize! for " + path);
                                    return 0;
                                }
                                authorized = true;
                            }
                        }
                    }
                }
                // Any other root, such as designs, leaves authorized false and falls through to 0.
                if (authorized)
                {
                    // The remaining name keeps only the part below the root, so its first segment
                    // is an ordinary folder name. Unless that folder is named designs, databases,
                    // commands or videos, getIDFromName looks it up with type 1. A name with no
                    // backslash left, such as a.jpg from videos/a.jpg, returns 0 there.
                    var res = await getIDFromName(name);
                    return res;
                }
            }
            catch (Exception ex)
            {
                // A null path throws at the first Replace and ends here, returning 0.
                AjouteDebug("GetIdFromPath error: " + ex.Message + " for path=" + path);
            }
            return 0;
        }

        /// <summary>
        /// Returns the relative path of folder dirID, or of file1 inside it. Only the folder form
        /// is stored in the cache. A folder path ends in a backslash, which many callers remove
        /// with TrimEnd. For example, folder 12 stored as Medias\Videos\a gives a\, and later calls
        /// with 12 read that from the cache.
        /// </summary>
        public async Task<string> getFullMediaItemName(int dirID, string file1)
        {
            if (file1 != "")
            {
                string r1 = await getFullMediaItemName1(dirID, file1);
                return r1;
            }
            var res = "";
            try
            {
                // Nothing in this class removes or refreshes entries. A folder path stays as first
                // stored for as long as the cache keeps it.
                if (_cacheService.TryGetValue(CacheName, dirID, out string cachedValue))
                {
                    return cachedValue;
                }

                res = await getFullMediaItemName1(dirID, file1);
                if (res != "")
                {
                    // Only non-empty paths are cached per dirID. A failed lookup is retried next
                    // time. Calls with a file name bypass the cache.
                    _cacheService.Set(CacheName, dirID, res);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug($"getFullMediaItemName error: {ex.Message} for dirID={dirID}, res={res}");
                // file1 is empty on this path, so an error yields an empty string, the same value
                // as an unresolved folder.
                return file1;
            }
            return res;
        }

        /// <summary>
        /// Most diagnostics here go out at Information level with a MediaService: prefix.
        /// getMediasHierarchyAsync also logs directly through the logger with structured values.
        /// </summary>
        private void AjouteDebug(string msg)
        {
            _logger.LogInformation("MediaService:"+msg);
        }

        /// <summary>
        /// Lists one folder level for the client. The switch turns the request type into a storage
        /// type and a starting folder after its rights-bit checks. An id of zero or less lists the
        /// user's root folders. A positive id lists that folder's children plus the children of
        /// folders linked in its excelS1. Returns null when a rights or access check fails or no
        /// starting folder is set, and otherwise a list that may be empty.
        /// </summary>
        public async Task<List<TvtAngMediaItem>> getMediasFromUserId(TVTUser myTVTUser, int id, int type, int notBase64, int specialParameter = 0, Domain.Media.ArchivedFilter archivedFilter = Domain.Media.ArchivedFilter.ExcludeArchived)
        {
            // res stays null until a branch creates it. Several branches test it, and the final
            // fallback turns null into an empty list.
            List<TvtAngMediaItem> res = null;
            MediaItems mi = null;
            // ids first holds the compteur of the main root, which is used to drop nested extra
            // roots. Later it is reused as a loop index.
            var ids = 0;
            try
            {
                // mediaType is the storage type used for the root lookup and the access check.
                // addMediaItem receives the request type itself, which picks its URL root and
                // thumbnail naming.
                int mediaType = 0;
                int startingLevel = 0;
                // startRight is a base index into R.rights. The excelS1 loop below also reuses it
                // to hold each linked folder id.
                int startRight = 0;

                if (myTVTUser != null)
                {
                    var authorize = false;
                    switch (type)
                    {
                        case 2: // designs admin
                            // Bit 20 of webAccessRights gates the design, command, template,
                            // widget, forms and video branches. The database branches test bit 1
                            // instead, and types 6 and 7 test no bit.
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            mediaType = 0;
                            startingLevel = myTVTUser.startingLevelDesigns;
                            // Design listing has no fallback. A user without startingLevelDesigns
                            // gets null.
                            if (startingLevel == 0)
                            {                                
                                return null;
                            }
                            break;
                        case 3: // commands
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            mediaType = 3;
                            startingLevel = myTVTUser.startingLevelCommands;
                            if (startingLevel == 0)
                            {
                                // Commands fall back to the root folder of type 3 when the user
                                // has no starting level. Only if that root is missing too is null
                                // returned.
                                startingLevel = await _mediaItemRepository.GetRootIdByTypeAsync(3);
                                if (startingLevel == 0)
                                {                                    
                                    return null;
                                }
                            }
                            break;
                        case 4: // templates
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            mediaType = 4;
                            // A zero startingLevelTemplates is not refused here. A root listing
                            // then adds nothing and returns an empty list.
                            startingLevel = myTVTUser.startingLevelTemplates;                            
                            break;
                        case 5: // databasesVisios
                        case 16: // databasesDemandesDiffusions
                        case 28: // databases for sharepoint
                            // Types 5, 16 and 28 share startingLevelDatabase and storage type 5.
                            // addMediaItem still receives the original request type.
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 1);
                            if (!authorize) // webAccess1
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot access databases for user " + myTVTUser.email);
                                return null;
                            }
                            // The low four bits of webAccessval1 equal to 5 block every
                            // database-type listing, even when access bit 1 is set.
                            if ((myTVTUser.webAccessval1 & 15) == 5)
                            {
                                AjouteDebug("getMediasFromUserId1 cannot access playlist from user=" + myTVTUser.email);
                                return null;
                            }
                            mediaType = 5;
                            startingLevel = myTVTUser.startingLevelDatabase;
                            if (startingLevel == 0)
                            {
                                AjouteDebug("getMediasFromUserId no startingLevelDatabase");
                                return null;
                            }
                            break;

                        case 15: // databasesVisios
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 1);
                            if (!authorize) // webAccess1
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot access databases for user " + myTVTUser.email);
                                return null;
                            }
                            if ((myTVTUser.webAccessval1 & 15) == 5)
                            {
                                AjouteDebug("getMediasFromUserId1 cannot access playlist from user=" + myTVTUser.email);
                                return null;
                            }
                            mediaType = 5;
                            // startingLevelMD may be zero. The root listing then takes its single
                            // root from rights slots 525, 527 and 529 instead.
                            startingLevel = myTVTUser.startingLevelMD;                            
                            break;

                        case 17: // databasesMulti                            
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 1);
                            if (!authorize) // webAccess1
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot access databases for user " + myTVTUser.email);
                                return null;
                            }
                            if ((myTVTUser.webAccessval1 & 15) == 5)
                            {
                                AjouteDebug("getMediasFromUserId1 cannot access playlist from user=" + myTVTUser.email);
                                return null;
                            }
                            // Storage type 5, with the starting folder taken from the rights slots
                            // below rather than from a starting-level field.
                            mediaType = 5;
                            
                            startRight = 525;
                            // Only the even slots 525, 527 and 529 of R.rights are read. The first
                            // non-zero one becomes the starting level. If all three are zero, the
                            // branch below returns null.
                            for (int i7 = 0; i7 < 5; i7 += 2)
                            {
                                var level7 = myTVTUser.R.rights[startRight + i7];
                                if (level7 != 0)
                                {
                                    startingLevel = level7;
                                    break;
                                }
                            }
                            if (startingLevel == 0)
                            {                                
                                return null;
                            }                            
                            break;

                        case 6: // templates1b
                            // Type 6 tests no rights bit and accepts a zero starting level, which
                            // yields an empty root listing.
                            mediaType = 6;
                            startingLevel = myTVTUser.startingLevelTemplates1b;
                            break;
                        case 7:
                            mediaType = 7;
                            // Type 7 only requires startingLevelGroups. Both later branches for
                            // type 7 return without reading any folder, so the result is an empty
                            // list.
                            startingLevel = myTVTUser.startingLevelGroups;
                            if (startingLevel == 0)
                            {
                                AjouteDebug("getMediasFromUserId no startingLevelGroups");
                                return null;
                            }
                            break;
                        case 11: //meteo        
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            // startingLevelmz picks between variant widget folders by exact
                            // lower-case match. A null value throws here, and the outer catch
                            // returns an empty list. getIDFromName returns 0 for a missing folder,
                            // and the root listing then adds nothing.
                            if (myTVTUser.startingLevelmz.ToLower() == "veldania")
                            {
                                startingLevel = await getIDFromName("designs\\veldania\\_default\\widgets\\meteo");
                            }
                            else
                            if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                startingLevel = await getIDFromName("designs\\obnotec\\ad\\_default\\widgets\\meteo");
                            }
                            else
                            {
                                startingLevel = await getIDFromName("designs\\_default\\widgets\\meteo");
                            }
                            mediaType = 11;
                            break;
                        case 12: //social  
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            // Social widgets have one variant folder besides the default one.
                            if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                startingLevel = await getIDFromName("designs\\obnotec\\ad\\_default\\widgets\\social");
                            }
                            else
                            {
                                startingLevel = await getIDFromName("designs\\_default\\widgets\\social");
                            }
                            mediaType = 12;
                            break;

                        case 14: //horlogers
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            // Clock widgets use a single fixed folder for every user.
                            startingLevel = await getIDFromName("designs\\_default\\widgets\\horloges");
                            mediaType = 14;
                            break;

                        case 18: //messages
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            if (myTVTUser.startingLevelmz.ToLower() == "veldania")
                            {
                                startingLevel = await getIDFromName("designs\\veldania\\_default\\widgets\\messages");
                            }
                            else
                            {
                                startingLevel = await getIDFromName("designs\\_default\\widgets\\messages");
                            }
                            mediaType = 18;
                            break;
                        case 19: //horoscopes
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            startingLevel = await getIDFromName("designs\\_default\\widgets\\horoscopes");
                            mediaType = 19;
                            break;

                        case 21: //citations
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            startingLevel = await getIDFromName("designs\\_default\\widgets\\citations");
                            mediaType = 21;
                            break;

                        case 22: //forms
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            // Forms live under the videos root. The folder id is therefore looked
                            // up with type 1, not with type 0 like the design widget folders.
                            startingLevel = await getIDFromName("videos\\_default\\forms");
                            mediaType = 22;
                            break;

                        case 23: //divers
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                startingLevel = await getIDFromName("designs\\obnotec\\ad\\_default\\widgets\\divers");
                            }
                            else
                            {
                                startingLevel = await getIDFromName("designs\\_default\\widgets\\divers");
                            }
                            mediaType = 23;
                            break;

                        case 24: //meteo 3
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            if (myTVTUser.startingLevelmz.ToLower() == "veldania")
                            {
                                startingLevel = await getIDFromName("designs\\veldania\\_default\\widgets\\meteo");
                            }
                            else
                            if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                startingLevel = await getIDFromName("designs\\obnotec\\ad\\_default\\widgets\\meteo");
                            }
                            else
                            {
                                startingLevel = await getIDFromName("designs\\_default\\widgets\\meteo");
                            }
                            mediaType = 24;                            
                            break;

                        case 25: //widgets
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            // The widgets type lists the parent of the individual widget folders
                            // that the other widget types use.
                            startingLevel = await getIDFromName("designs\\_default\\widgets");
                            
                            mediaType = 25;
                            break;

                        case 26: //widgets PF
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            startingLevel = await getIDFromName("designs\\veldania\\_default\\widgets\\intramuros");
                            mediaType = 26;
                            break;

                        case 27: // subwidgets
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!authorize)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            startingLevel = await getIDFromName("designs\\_default\\widgets\\subwidgets");
                            mediaType = 27;
                            break;

                        default: // videos
                            authorize = BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            // Any type not matched above lists videos. That includes 0, 1 and
                            // numbers with no case.
                            if (!authorize) // webAccess20
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }
                            mediaType = 1;                               
                            // Video listing needs startingLevelVideos. A user without it gets
                            // null.
                            startingLevel = myTVTUser.startingLevelVideos;
                            if (startingLevel == 0)
                            {
                                AjouteDebug("getMediasFromUserId no startingLevelVideos");                                
                                return null;
                            }
                            break;
                    }
                    List<MediaItems> mil = null;
                    // A zero or negative id asks for the user's root folders rather than the
                    // children of a folder.
                    if (id <= 0) // level à zero
                    {
                        var root = "";
                        
                        ids = 0;
                        if (type != 7)
                        {
                            // id is replaced by the starting folder, so the lookups below act on
                            // it.
                            id = startingLevel;
                            if (id != 0)
                            {
                                root = await getFullMediaItemName(id, "");
                                // An empty path means the folder did not resolve. Only commands
                                // are still fetched in that case.
                                if (root != "" || type == 3)
                                {
                                    mi = await _mediaItemRepository.GetByIdAsync(id);

                                    if (mi != null)
                                    {

                                        ids = mi.compteur;
                                        // Setting level to 0 on this in-memory row makes
                                        // addMediaItem set parent to 0. The client then shows the
                                        // root at top level whatever its real parent is. The
                                        // change is not saved here.
                                        mi.level = 0;
                                        res = new List<TvtAngMediaItem>();
                                        var mk = await addMediaItem(myTVTUser, mi, root, type, notBase64, false, specialParameter);
                                        if (mk != null)
                                        {
                                            res.Add(mk);
                                        }

                                    }
                                }
                            }
                            // Type 15 adds one more root: the first non-zero slot among 525, 527
                            // and 529. The loop stops at that slot whether or not its row loads,
                            // so a later slot is never tried.
                            if (type == 15)
                            {

                                startRight = 525;
                                for (int i7 = 0; i7 < 5; i7 += 2)
                                {
                                    var level7 = myTVTUser.R.rights[startRight + i7];
                                    if (level7 != 0)
                                    {
                                        root = await getFullMediaItemName(level7, "");
                                        mi = await _mediaItemRepository.GetByIdAsync(level7);
                                        if (mi == null)
                                        {                                            
                                            break;
                                        }
                                        ids = mi.compteur;
                                        mi.level = 0;
                                        if (res == null)
                                        {
                                            res = new List<TvtAngMediaItem>();
                                        }
                                        var mk = await addMediaItem(myTVTUser, mi, root, type, notBase64, false, specialParameter);
                                        if (mk == null)
                                        {                                            
                                            break;
                                        }
                                        res.Add(mk);
                                        
                                        break;
                                    }
                                }

                            }
                        }


                        try
                        {
                            // Extra video roots are only considered for storage type 1.
                            if (mediaType == 1)
                            {
                                // From here startRight is 480, the base of the five even slots
                                // read below.
                                startRight = 480;
                                // verifier si norvanix en rajoute une  si on est pas sur les bonnes approches                            

                                if (AppConfig.Configuration.mediasURL.ToLower().Contains("norvanix.braralin.eu"))
                                {
                                    // On a mediasURL containing this host, the two starting levels
                                    // tested here are exempt. For every other user, one of two
                                    // fixed ids is written into the first free even slot of
                                    // R.rights. This changes the in-memory user object for the
                                    // rest of the request.
                                    if (startingLevel != 55459 && startingLevel != 422989)
                                    {
                                        // len is the lower-cased path of the user's video root.
                                        // The tests below look for a folder segment inside it.
                                        var len = await getFullMediaItemName(myTVTUser.startingLevelVideos, "");
                                        if (len != null)
                                        {
                                            len = len.ToLower();
                                        }

                                        // addedik stays true only if neither fixed id is already
                                        // present in slots 480..488. This keeps the same id from
                                        // being inserted twice.
                                        var addedik = true;
                                        for (int ip = 0; ip < 10; ip += 2)
                                        {
                                            // Either of the two fixed ids in any of slots 480 to
                                            // 488 cancels the first insertion.
                                            if (myTVTUser.R.rights[startRight + ip] == 71731 || myTVTUser.R.rights[startRight + ip] == 428737)
                                            {
                                                addedik = false;
                                                break;
                                            }
                                        }
                                        // A user without a video root gets no insertion.
                                        if (addedik && myTVTUser.startingLevelVideos != 0)
                                        {
                                            var num = 71731;
                                            // len is lower-cased above. The test is therefore
                                            // case-insensitive on the folder path of
                                            // startingLevelVideos. If that path lookup returned
                                            // null, Contains throws and the outer catch ends this
                                            // block.
                                            if (len.Contains("norvanix-danemark"))
                                            {
                                                num = 428737;
                                            }
                                            // The chosen id goes into the first zero slot among
                                            // 480, 482, 484, 486 and 488. With all five taken,
                                            // nothing is added.
                                            for (int ip = 0; ip < 10; ip += 2)
                                            {

                                                if (myTVTUser.R.rights[startRight + ip] == 0)
                                                {
                                                    myTVTUser.R.rights[startRight + ip] = num;
                                                    break;
                                                }
                                            }
                                        }

                                        // verifier si norvanix en rajoute une  si on est pas sur les bonnes approches                                
                                        addedik = true;
                                        AjouteDebug("NORVANIX1");
                                        // The second insertion only runs when rights[41] is
                                        // non-zero and the path does not contain the given
                                        // segment. Three specific accounts get the alternative id.
                                        if (!len.Contains("norvanix-danemark") && myTVTUser.R.rights[41] != 0) // si super admin pas d'ajout database avec level 448943
                                        {                                            
                                            var num = 448943;
                                            if (myTVTUser.email.ToLower() == "norvanix@braralin.eu" || myTVTUser.email.ToLower() == "ikeaj@braralin.eu" || myTVTUser.email.ToLower() == "ikead@braralin.eu")
                                            {                                                
                                                num = 448946;
                                            }
                                            // This dedup scan looks only for the id chosen just
                                            // above, not for the ids of the first insertion.
                                            for (int ip = 0; ip < 10; ip += 2)
                                            {
                                                if (myTVTUser.R.rights[startRight + ip] == num)
                                                {                                                    
                                                    addedik = false;
                                                    break;
                                                }
                                            }
                                            if (addedik && myTVTUser.startingLevelVideos != 0)
                                            {
                                                // Same first-free-slot rule as the first insertion.
                                                // That insertion may already have taken the first
                                                // zero slot, which pushes this id to the next one.
                                                // For example, with only 480 set, the first id lands
                                                // in 482 and this one in 484.
                                                for (int ip = 0; ip < 10; ip += 2)
                                                {

                                                    if (myTVTUser.R.rights[startRight + ip] == 0)
                                                    {
                                                        myTVTUser.R.rights[startRight + ip] = num;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }

                                // Up to five extra roots come from the even slots 480, 482, 484,
                                // 486 and 488 of R.rights. A slot is skipped when it is zero, when
                                // it equals startingLevel (already added above), or when an
                                // earlier slot holds the same id. This avoids listing the same
                                // root twice.
                                for (int i = 0; i < 10; i += 2)
                                {
                                    if (myTVTUser.R.rights[startRight + i] != 0)
                                    {
                                        var doit = true;
                                        if (myTVTUser.R.rights[startRight + i] == startingLevel)
                                        {
                                            doit = false;
                                        }
                                        if (i > 0)
                                        {
                                            // Only earlier slots are compared, so the first
                                            // occurrence of a repeated id is the one kept.
                                            for (int j = 0; j < i; j += 2)
                                            {
                                                if (myTVTUser.R.rights[startRight + j] == myTVTUser.R.rights[startRight + i])
                                                {
                                                    doit = false;
                                                }
                                            }
                                        }
                                        if (doit)
                                        {
                                            // id now holds the extra root. After the first extra
                                            // root it no longer equals the starting folder.
                                            id = myTVTUser.R.rights[startRight + i];
                                            root = await getFullMediaItemName(id, "");
                                            mi = await _mediaItemRepository.GetByIdAsync(id);
                                            if (mi != null)
                                            {
                                                bool doit1 = true;
                                                // ids holds the compteur of the root added first. An
                                                // extra root is dropped when that root appears among
                                                // its ancestors, so a folder nested inside the main
                                                // root is not shown a second time at top level.
                                                if (ids != 0)
                                                {
                                                    // vérifier que cette vidéo n'appartient pas au même Directory
                                                    int headID = await _mediaItemRepository.GetRootIdByTypeAsync(mediaType);
                                                    // GetMediaItemDirectories1 returns ancestor ids
                                                    // joined by ';', for example "77;12;3". An entry
                                                    // that fails int.Parse counts as 0, so it never
                                                    // matches a non-zero ids.
                                                    string list = await GetMediaItemDirectories1(mi.compteur, "", headID);
                                                    var lsl = list.Split(';').ToList();
                                                    if (lsl != null && lsl.Count > 0)
                                                    {
                                                        for (int k = 0; k < lsl.Count; k++)
                                                        {
                                                            var idk = 0;
                                                            try
                                                            {
                                                                idk = int.Parse(lsl[k]);
                                                            }
                                                            catch { }
                                                            if (idk == ids)
                                                            {
                                                                doit1 = false;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (doit1)
                                                {
                                                    // res is null when the main root did not load. No
                                                    // extra root is added in that case either, so the
                                                    // result stays empty.
                                                    if (res != null)
                                                    {
                                                        var ml1 = await addMediaItem(myTVTUser, mi, root, type, notBase64, false, specialParameter);
                                                        if (ml1 != null)
                                                        {
                                                            res.Add(ml1);
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }

                            }
                        }
                        catch (Exception dd)
                        {
                            // A failure while adding extra roots keeps the roots already in res.
                            AjouteDebug("getMediasFromUserId Exception1 error:" + dd.Message);
                        }
                        // Root-level listings (id <= 0) always end here. The result is never null,
                        // though it may be empty.
                        return res ?? new List<TvtAngMediaItem>();
                    }
                    if (type == 7) // groups
                    {
                        return res ?? new List<TvtAngMediaItem>();
                    }
                    // From here the request is for the children of folder id.
                    mi = await _mediaItemRepository.GetByIdAsync(id);
                    if (mi == null)
                    {                        
                        // A missing folder gives an empty list. A refused access check below gives
                        // null instead.
                        return res ?? new List<TvtAngMediaItem>();
                    }
                    // vérifier si droit d'accès associé

                    mi.putArgument();                    
                    string root1 = "";
                    // A top-level folder resolves its own path. A nested one joins its parent's
                    // path with its name. Both end as the folder's own path with a trailing
                    // backslash, such as a\b\c\, which its children then use as their root.
                    if (mi.level == 0)
                    {
                        root1 = await getFullMediaItemName(id, "");
                    }
                    else
                    {
                        root1 = await getFullMediaItemName(mi.level, mi.name + "\\");
                    }

                    switch (mediaType)
                    {
                        case 1:
                            // The folder's own path gets a read check. Other storage types list
                            // without a path check.
                            var list = await verifyIfUserCanAccessMedia(myTVTUser, root1, 0, false, null);
                            if (list == null)
                            {
                                return null;
                            }
                            break;
                        case 5:
                            var list5 = await verifyIfUserCanAccessMedia(myTVTUser, root1, 5, false, null);
                            if (list5 == null)
                            {
                                return null;
                            }
                            break;
                    }

                    // Direct children of the folder. The children of any linked folders are
                    // appended below.
                    mil = await _mediaItemRepository.GetByLevelAsync(id);
                    // excelS1 holds ';'-separated directory ids whose children are merged into
                    // mil. Entries that fail to parse or to load are skipped silently. ids is
                    // reused here as a loop index, so it no longer holds the root compteur.
                    if (mi.excelS1 != "")
                    {
                        AjouteDebug("getMediasFromUserId1 trouvé ExcelS1:" + mi.excelS1);
                        var ls1 = mi.excelS1.Split(';').ToList();
                        if (ls1 != null && ls1.Count > 0)
                        {
                            ids = 0;
                            while (ids < ls1.Count)
                            {
                                try
                                {
                                    // A non-numeric entry throws inside the try and is skipped.
                                    // For example, "12;x;34" merges the children of 12 and 34.
                                    startRight = int.Parse(ls1[ids]);
                                    var root1Excel = await getFullMediaItemName(startRight, "");
                                    mil = await _mediaItemRepository.GetByLevelAsync(startRight, mil, root1Excel, true);
                                }
                                catch { }
                                ids++;
                            }
                        }
                    }

                    // Appliquer le filtre d'archivage
                    mil = ApplyArchivedFilter(mil, archivedFilter);

                    // Filtering runs after the merge, so the children of linked folders go through
                    // the same archive filter.
                    if (mil != null && mil.Count > 0)
                    {
                        if (res == null)
                        {
                            res = new List<TvtAngMediaItem>();
                        }
                        ids = 0;
                        while (ids < mil.Count)
                        {
                            bool ok1 = true;
                            if (mil[ids].dirType == 1)
                            {
                                // putArgument runs before var1 is read, as it does for the other
                                // rows in this class.
                                mil[ids].putArgument();

                                // Bit 8192 of var1 hides a directory from listings. It stays
                                // visible only when the low four bits of webAccessval1 equal 1.
                                // Any other value drops the entry and logs it.
                                int value1 = mil[ids].var1 & 8192;
                                if (value1 != 0)
                                {
                                    ok1 = false;
                                    int value2 = myTVTUser.webAccessval1 & 15;
                                    if (value2 == 1)
                                    {
                                        ok1 = true;
                                    }
                                    else
                                    {
                                        AjouteDebug("getMediasFromUserId do not show id=" + mil[ids].compteur.ToString() + " name=" + mil[ids].name);
                                    }
                                }
                            }
                            if (ok1)
                            {
                                {
                                    // notBase64 == 2 forces addMediaItem to receive 1, which
                                    // suppresses the thumbnail base64 for non-design types. It is
                                    // not passed through as 2.
                                    if (notBase64 == 2)
                                    {
                                        if (res != null)
                                        {
                                            // Every child uses root1, the path of the listed
                                            // folder. That includes children merged from linked
                                            // folders.
                                            var m2 = await addMediaItem(myTVTUser, mil[ids], root1, type, 1, false, specialParameter);

                                            if (m2 != null)
                                            {
                                                res.Add(m2);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (res != null)
                                        {

                                            var m2 = await addMediaItem(myTVTUser, mil[ids], root1, type, notBase64, false, specialParameter);
                                            if (m2 != null)
                                            {
                                                res.Add(m2);
                                            }
                                        }

                                    }
                                }
                            }
                            ids++;
                        }
                        // Sort relies on TvtAngMediaItem's own comparison. It runs only on the
                        // non-empty child branch.
                        res.Sort();
                        return res;
                    }
                    else
                    {
                        // An id that points at a file (dirType 0) with no children returns that
                        // single file as a one-item list.
                        if (mi.dirType == 0)
                        {
                            if (res == null)
                                res = new List<TvtAngMediaItem>();
                            TvtAngMediaItem m2;
                            {
                                // notBase64 2 is mapped to 1 here as well, the same as for
                                // children.
                                if (notBase64 == 2)
                                {
                                    if (res == null)
                                    {
                                        return new List<TvtAngMediaItem>();
                                    }
                                    m2 = await addMediaItem(myTVTUser, mi, root1, type, 1, false, specialParameter);
                                    if (m2 == null)
                                    {
                                        return res;
                                    }
                                    res.Add(m2);
                                    return res;
                                }
                                else
                                {
                                    if (res == null)
                                    {
                                        return new List<TvtAngMediaItem>();
                                    }
                                    m2 = await addMediaItem(myTVTUser, mi, root1, type, notBase64, false, specialParameter);
                                    if (m2 == null)
                                    {
                                        return res;
                                    }
                                    res.Add(m2);
                                    return res;
                                }
                            }
                        }
                        if (mi == null)
                        {
                            AjouteDebug("getMediasFromUserId mi=null");
                        }
                        else
                        {
                            AjouteDebug("getMediasFromUserId mi=null");
                        }
                    }
                }
                else
                {
                    // A null user is only logged. The fallback below returns an empty list for it.
                    AjouteDebug("getMediasFromUserId user is null!!");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getMediasFromUserId Exception error:" + ex.Message);
            }
            // Exceptions and every branch that falls through end with an empty list, never null.
            if (res == null)
                res = new List<TvtAngMediaItem>();

            return res;

        }

        /// <summary>
        /// Builds a ';' list of ancestor ids, nearest first. For item 90 in folder 77, inside 12,
        /// inside root 3: 77 is added, then 12, then 3. The walk stops there because 3 has level 0.
        /// With headID 12 it stops after adding 12 and gives "77;12". A missing row ends the walk
        /// with the ids gathered so far.
        /// </summary>
        private async Task<string> GetMediaItemDirectories1(int dirID, string res, int headID)
        {
            var mi2 = await _mediaItemRepository.GetByIdAsync(dirID);
            if (mi2 == null)
            {
                AjouteDebug("mi=null!");
            }
            else if (mi2.level != 0)
            {
                if (res == "")
                {
                    res = mi2.level.ToString();
                }
                else
                {
                    res = res + ";" + mi2.level.ToString();
                }
                var todo1 = true;
                // The recursion walks parents up to the root (level 0). It stops early once the
                // parent equals headID, so the head itself is the last id included.
                if (headID != 0 && mi2.level == headID)
                {
                    todo1 = false;
                }
                if (todo1)
                {
                    res = await GetMediaItemDirectories1(mi2.level, res, headID);
                }
            }
            return res;
        }

        public async Task<string> GetMediaItemDirectories(TVTUser myTVTUser, int id)
        {
            string res = "";
            try
            {
                // startingLevelVideos bounds the walk. A user with 0 gets the full chain up to the
                // root with no check.
                int headID = myTVTUser.startingLevelVideos;

                // id itself is never in the list; only its ancestors are.
                res = await GetMediaItemDirectories1(id, "", headID);

                if (headID != 0)
                {
                    // The head check is a substring test on the ';' list. The whole result is
                    // cleared when headID's digits do not occur in it.
                    if (!res.Contains(headID.ToString()))
                    {
                        AjouteDebug("getMediaItemDirectories " + headID.ToString() + " not in result: " + res);
                        res = "";
                    }
                }
            }
            catch (Exception ex)
            {
                // res is assigned only after the walk completes, so an exception leaves it empty.
                AjouteDebug("getMediaItemDirectories Exception error:" + ex.Message);
            }

            AjouteDebug("getMediaItemDirectories res=" + res);
            return res;
        }

        /// <summary>
        /// Récupère la hiérarchie complète des médias jusqu'à la profondeur spécifiée
        /// </summary>
        /// <param name="myTVTUser">Utilisateur connecté</param>
        /// <param name="parentId">ID du dossier parent (0 pour la racine)</param>
        /// <param name="type">Type de média</param>
        /// <param name="maxDepth">Profondeur maximale (défaut: 100)</param>
        /// <param name="archivedFilter">Filtre d'archivage</param>
        /// <returns>Liste aplatie de tous les éléments de la hiérarchie</returns>
        public async Task<List<TvtAngMediaItem>> getMediasHierarchyAsync(TVTUser myTVTUser, int parentId, int type, int maxDepth = 100, Domain.Media.ArchivedFilter archivedFilter = Domain.Media.ArchivedFilter.ExcludeArchived)
        {
            // Returns a flat list. It holds the first level from getMediasFromUserId, then, for
            // each first-level folder, all descendants from the repository's hierarchy query, each
            // converted by addMediaItem. Errors are logged, and whatever was collected is still
            // returned.
            var result = new List<TvtAngMediaItem>();

            _logger.LogInformation("getMediasHierarchyAsync START: parentId={ParentId}, type={Type}, maxDepth={MaxDepth}, archivedFilter={ArchivedFilter}", parentId, type, maxDepth, archivedFilter);

            try
            {
                // Première étape : obtenir les éléments de premier niveau
                // Appliquer le filtre uniquement si ce n'est pas OnlyArchived, car on veut les répertoires non-archivés
                var traversalFilter = archivedFilter == Domain.Media.ArchivedFilter.OnlyArchived
                    ? Domain.Media.ArchivedFilter.IncludeAll
                    : archivedFilter;

                _logger.LogInformation("getMediasHierarchyAsync: Using traversalFilter={TraversalFilter} for first level query", traversalFilter);

                // notBase64 0 and specialParameter 0 here, so first-level files may carry an
                // embedded thumbnail.
                var firstLevelItems = await getMediasFromUserId(myTVTUser, parentId, type, 0, 0, traversalFilter);

                _logger.LogInformation("getMediasHierarchyAsync: First level returned {Count} items", firstLevelItems?.Count ?? 0);

                // A refused first level (null) and an empty one both give an empty list. A caller
                // cannot tell denial from an empty folder here.
                if (firstLevelItems == null || firstLevelItems.Count == 0)
                {
                    return result;
                }

                // Ajouter les fichiers du premier niveau (pas les répertoires pour l'instant)
                int firstLevelAdded = 0;
                int firstLevelSkipped = 0;
                foreach (var item in firstLevelItems)
                {
                    // Quand on veut UNIQUEMENT les archivés (archivedFilter == OnlyArchived), filtrer les non-archivés
                    if (archivedFilter == Domain.Media.ArchivedFilter.OnlyArchived && !item.archived)
                    {
                        firstLevelSkipped++;
                        continue; // Skip les non-archivés pour l'explorateur d'archives
                    }

                    // Dans TOUS les autres cas (uploads, recherches, etc.), ajouter tout
                    // Le filtre ne s'applique QUE pour l'explorateur d'archives
                    result.Add(item);
                    firstLevelAdded++;
                }

                // maxDepth 1 returns only the first level. Deeper levels are requested with
                // maxDepth - 1, which is 99 for the default.
                _logger.LogInformation("getMediasHierarchyAsync: First level - added {Added}, skipped {Skipped} (archivedFilter={Filter})", firstLevelAdded, firstLevelSkipped, archivedFilter);

                // Deuxième étape : parcourir récursivement les répertoires
                if (maxDepth > 1)
                {
                    // Directories are taken from firstLevelItems, not from result. Under
                    // OnlyArchived, a non-archived folder is still descended even though it was
                    // not output.
                    var directories = firstLevelItems.Where(x => x.dirType == 1).ToList();
                    _logger.LogInformation("getMediasHierarchyAsync: Processing {DirCount} directories for depth > 1", directories.Count);

                    // Each folder's descendants come from one repository query for the company id,
                    // not from one listing call per level.
                    foreach (var dir in directories)
                    {
                        // Utiliser directement GetMediaItemsHierarchyAsync pour récupérer tous les descendants récursivement
                        var hierarchyItems = await _mediaItemRepository.GetMediaItemsHierarchyAsync(
                            _configuration.CompanyId,
                            dir.id,
                            maxDepth - 1
                        );

                        _logger.LogInformation("getMediasHierarchyAsync: Dir {DirId} ({DirName}) returned {Count} child items from repository", dir.id, dir.text, hierarchyItems?.Count ?? 0);

                        if (hierarchyItems != null && hierarchyItems.Count > 0)
                        {
                            int addedFromDir = 0;
                            int skippedFromDir = 0;

                            // Compter le nombre d'archivés AVANT filtre
                            var archivedCount = hierarchyItems.Count(x => x.archived);
                            _logger.LogInformation("getMediasHierarchyAsync: Dir {DirId} has {ArchivedCount} archived items out of {Total}", dir.id, archivedCount, hierarchyItems.Count);

                            foreach (var item in hierarchyItems)
                            {
                                // Ne pas inclure le dossier parent (dir) qui est retourné par GetMediaItemsHierarchyAsync comme premier élément
                                if (item.compteur == dir.id)
                                    continue;

                                // Appliquer le filtre pour les descendants aussi
                                bool isArchived = item.archived;

                                // IncludeAll has no case here and falls through to be added.
                                // ExcludeArchived and OnlyArchived count skipped items for the
                                // log.
                                switch (archivedFilter)
                                {
                                    case Domain.Media.ArchivedFilter.ExcludeArchived:
                                        if (isArchived) { skippedFromDir++; continue; }
                                        break;
                                    case Domain.Media.ArchivedFilter.OnlyArchived:
                                        if (!isArchived) { skippedFromDir++; continue; }
                                        break;
                                    // Case IncludeAll n'a pas de break → passe juste au code en bas
                                }

                                // Construire le chemin relatif à partir du chemin du parent
                                var dirPath = dir.root ?? "";

                                // Convertir en TvtAngMediaItem avec les droits d'accès
                                // type est le type original (1 = videos), pas dir.type
                                var item2 = await addMediaItem(myTVTUser, item, dirPath, type, 0, false, 0);
                                // addMediaItem can still drop an item, such as an invisible
                                // widget. Dropped items are not counted as added.
                                if (item2 != null)
                                {
                                    result.Add(item2);
                                    addedFromDir++;
                                }
                            }

                            _logger.LogInformation("getMediasHierarchyAsync: Dir {DirId} - added {Added}, skipped {Skipped}", dir.id, addedFromDir, skippedFromDir);
                        }
                    }
                }

                _logger.LogInformation("getMediasHierarchyAsync END: Returning {TotalCount} items", result.Count);
            }
            catch (Exception ex)
            {
                // The list built so far is returned even after an error.
                _logger.LogError(ex, "Error in getMediasHierarchyAsync");
            }

            return result;
        }

        /// <summary>
        /// Builds the properties view of one item. It checks access on the item's own path with
        /// type 0, gets the list item from addMediaItem, and decodes flags from var1 and var5. It
        /// also copies the export settings, adds an optional playable URL and builds the named
        /// rights list. Returns null on refusal, a missing row or any error.
        /// </summary>
        public async Task<TvtMediaProperties?> getMediaPropertiesFromIdAsync(TVTUser myTVTUser, int id, bool access = false)
        {
            try
            {
                // Récupérer le nom complet une seule fois (sans extension) pour éviter les problèmes de parsing
                var origName = await getFullMediaItemName(id, "");
                // The trailing separator is trimmed so the path names the item itself, such as
                // a\b\c.mp4.
                origName = origName.TrimEnd('\\');
                // vérifier si droit d'accès associé

                var list = await verifyIfUserCanAccessMedia(myTVTUser, origName, 0, false, null);
                if (list == null)
                {
                    AjouteDebug("getMediaPropertiesFromId1 not authorized for ID=" + id.ToString() + " name=" + origName);
                    return null;
                }

                var mi = await _mediaItemRepository.GetByIdAsync(id);
                if (mi != null)
                {
                    var root1 = await getFullMediaItemName(mi.level, "");
                    var reslist = new List<TvtAngMediaItem>();
                    // Type 0 with notBase64 1: the fileUrl uses the videos root and no thumbnail
                    // is embedded.
                    var ml = await addMediaItem(myTVTUser, mi, root1, 0, 1);
                    if (ml != null)
                    {
                        reslist.Add(ml);
                    }

                    // reslist is empty only when addMediaItem drops the item, and this method then
                    // returns null.
                    if (reslist != null && reslist.Count > 0)
                    {
                        mi.putArgument();

                        var ml1 = new TvtMediaProperties
                        {
                            ang = reslist[0],
                            id = mi.compteur,
                            description = mi.description,
                            tvtcond = mi.condSEI,
                            thumbnailType = mi.thumbnailType
                        };

                        if (mi.defaultColor1 != 0)
                        {
                            ml1.color1 = ColorUtils.convertiValToColor(mi.defaultColor1);
                        }
                        if (mi.defaultColor2 != 0)
                        {
                            ml1.color2 = ColorUtils.convertiValToColor(mi.defaultColor2);
                        }

                        // var1 bits decode to flags. 2048 is copyWebAccess, 4096
                        // allowAttachedWebAccess, 8192 visibleWebAccess, 16384 visibleWebAccess2,
                        // 32768 legalDoc and 65536 licence. 131072 up to 8388608 map to val1
                        // through val7. For example, var1 = 133120 (2048 + 131072) sets
                        // copyWebAccess and val1.
                        if ((mi.var1 & 2048) == 2048)
                        {
                            ml1.copyWebAccess = true;
                        }

                        if ((mi.var1 & 8192) == 8192)
                        {
                            ml1.visibleWebAccess = true;
                        }

                        if ((mi.var1 & 16384) == 16384)
                        {
                            ml1.visibleWebAccess2 = true;
                        }
                        if ((mi.var1 & 32768) == 32768)
                        {
                            ml1.legalDoc = true;
                        }
                        if ((mi.var1 & 65536) == 65536)
                        {
                            ml1.licence = true;
                        }

                        if ((mi.var1 & 4096) == 4096)
                        {
                            ml1.allowAttachedWebAccess = true;
                        }

                        if ((mi.var1 & 131072) == 131072)
                        {
                            ml1.val1 = true;
                        }

                        if ((mi.var1 & 262144) == 262144)
                        {
                            ml1.val2 = true;
                        }

                        if ((mi.var1 & 524288) == 524288)
                        {
                            ml1.val3 = true;
                        }

                        if ((mi.var1 & 1048576) == 1048576)
                        {
                            ml1.val4 = true;
                        }

                        if ((mi.var1 & 2097152) == 2097152)
                        {
                            ml1.val5 = true;
                        }

                        if ((mi.var1 & 4194304) == 4194304)
                        {
                            ml1.val6 = true;
                        }

                        if ((mi.var1 & 8388608) == 8388608)
                        {
                            ml1.val7 = true;
                        }

                        // var5 bits 1, 4, 8 and 16 map to val8 through val11. Bit 2 is read only
                        // by addMediaItem, as hasVign.
                        if ((mi.var5 & 1) == 1)
                        {
                            ml1.val8 = true;
                        }

                        if ((mi.var5 & 4) == 4)
                        {
                            ml1.val9 = true;
                        }

                        if ((mi.var5 & 8) == 8)
                        {
                            ml1.val10 = true;
                        }

                        if ((mi.var5 & 16) == 16)
                        {
                            ml1.val11 = true;
                        }

                        if (mi.type == 1) // videos
                        {
                            // val12 is set when any ancestor folder of the video carries bit
                            // 131072, found by walking parents up to level 0.
                            var per = await chercherPropertyParent(1, mi.level);
                            if (per)
                            {
                                ml1.val12 = true; // cantBeCopiedOnParentIfCopiedLocally = $$$parentCantCopyOnChildren$$$
                            }
                        }

                        // Export settings are copied as stored, so the client can show and edit
                        // them.
                        ml1.excelExport = mi.excelExport;
                        ml1.excelSheet = mi.excelSheet;
                        ml1.excelName = mi.excelName;
                        ml1.excelS1 = mi.excelS1;
                        ml1.excelS2 = mi.excelS2;
                        ml1.background = mi.background;
                        ml1.Param6 = mi.Param6;


                        var ext = Path.GetExtension(mi.name);
                        // mediaAccess is filled only when access is requested; otherwise it stays
                        // empty.
                        if (access)
                        {
                            // The extension match is case-sensitive, so ".MP4" gets an empty
                            // mediaAccess.
                            if (ext == ".mp4" || ext == ".mov" || ext == ".mpg")
                            {
                                // Option slot 10 of bufSX chooses the scheme. http serves the file
                                // in place, https serves a copy, and anything else yields "error".
                                var uri = _configuration.MainOptions.bufSX[10];
                                if (uri.StartsWith("http://"))
                                {
                                    // For example, mediasURL M and origName a\b c.mp4 give
                                    // M/videos/a/b%20c.mp4.
                                    var uri1 = AppConfig.Configuration.mediasURL + "/videos/" + origName;
                                    uri1 = uri1.Replace("\\", "/");
                                    uri1 = uri1.Replace(" ", "%20");

                                    ml1.mediaAccess = uri1;
                                }
                                else
                                if (uri.StartsWith("https://"))
                                {

                                    try
                                    {
                                        // The source is the file under the videos root, the same
                                        // path that updateThumbnailFromId uses.
                                        var fname = AppConfig.Configuration.mediasDir + "\\videos\\" + origName;
                                        // A missing file gives "error", as does any exception
                                        // while measuring or copying.
                                        if (File.Exists(fname))
                                        {
                                            var fi = new FileInfo(fname);
                                            // The size is converted to whole MiB, truncated:
                                            // 838,860,800 bytes gives 800 and passes, one more MiB
                                            // fails. Files over 800 MiB get "error" instead of a
                                            // URL.
                                            var length = (int)(fi.Length / 1024L / 1024L);
                                            if (length > 800)
                                            {
                                                ml1.mediaAccess = "error";
                                            }
                                            else
                                            {
                                                // "bis" is appended straight onto mediasDir with no
                                                // separator. The copy therefore lands in a sibling
                                                // folder named mediasDir + "bis". The copy is made
                                                // once and reused while it exists.
                                                var fname1 = AppConfig.Configuration.mediasDir + "bis\\videos\\" + origName;
                                                // An existing copy is reused as it is, even if the
                                                // original has changed since it was made.
                                                if (!File.Exists(fname1))
                                                {
                                                    customIO.creeTousDirectory(fname1);
                                                    File.Copy(fname, fname1);
                                                }
                                                // No separator is added after mediasURL, so M gives
                                                // Mbis/videos/a/b%20c.mp4. This matches the
                                                // mediasDir + bis folder used for the copy.
                                                var uri1 = AppConfig.Configuration.mediasURL + "bis/videos/" + origName;
                                                uri1 = uri1.Replace("\\", "/");
                                                uri1 = uri1.Replace(" ", "%20");
                                                ml1.mediaAccess = uri1;
                                            }
                                        }
                                        else
                                        {
                                            ml1.mediaAccess = "error";
                                        }
                                    }
                                    catch
                                    {
                                        // Any failure in the size check or the copy gives "error"
                                        // rather than a URL.
                                        ml1.mediaAccess = "error";
                                    }
                                }
                                else
                                {
                                    ml1.mediaAccess = "error";
                                }

                            }
                            else
                            {
                                ml1.mediaAccess = "";
                            }

                        }
                        else
                        {
                            ml1.mediaAccess = "";
                        }

                        // Only entries with a non-zero user id are listed, each with the user's
                        // current name.
                        if (mi._slRightL != null && mi._slRightL.Count > 0)
                        {
                            ml1.slRightL = new List<TvtSElementRights>();
                            for (int i = 0; i < mi._slRightL.Count; i++)
                            {
                                if (mi._slRightL[i]._userID != 0)
                                {
                                    var elr = new TvtSElementRights();
                                    elr.userID = mi._slRightL[i]._userID;
                                    elr.right = mi._slRightL[i]._right;

                                    // A right whose user no longer exists is kept with a
                                    // placeholder name, not removed. Entries with userID 0 are
                                    // skipped.
                                    var user = await _userRepo.GetUserByIdAsync(elr.userID);
                                    if (user == null)
                                    {
                                        elr.userName = "Unknown user (has been deleted)";
                                    }
                                    else
                                    {
                                        elr.userName = user.Name;
                                    }

                                    ml1.slRightL.Add(elr);
                                }
                            }
                        }

                        return ml1;
                    }
                }
                else
                {
                    AjouteDebug("getMediaPropertiesFromId mi=null");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getMediaPropertiesFromId Exception error:" + ex.Message);
            }
            return null;
        }
        private async Task<bool> chercherPropertyParent(int propertyType, int dirID)
        {
            // The walk starts at dirID itself, so the starting folder's own bit counts. A missing
            // row ends the walk with false.
            var mi = await _mediaItemRepository.GetByIdAsync(dirID);
            if (mi == null)
            {
                return false;
            }
            mi.putArgument();

            // propertyType 1 tests bit 131072 and 2 tests bit 262144. Any other value finds
            // nothing and only walks up to return false. The first ancestor with the bit wins.
            switch (propertyType)
            {
                case 1:
                    if ((mi.var1 & 131072) == 131072)
                    {
                        return true;
                    }
                    break;
                case 2:
                    if ((mi.var1 & 262144) == 262144)
                    {
                        return true;
                    }
                    break;
            }

            // Level 0 marks the root, and its parent is not read.
            if (mi.level != 0)
            {
                var res1 = await chercherPropertyParent(propertyType, mi.level);
                return res1;
            }
            return false;

        }

        /// <summary>
        /// Converts one row into a client item, or returns null to drop it. root1 is the item's
        /// container path relative to its storage root. The request type picks that storage root
        /// for fileUrl and for the thumbnail naming. Folders get flags and colors, while files may
        /// get an embedded thumbnail. putArgument may change mi, but this method never saves it.
        /// </summary>
        private async Task<TvtAngMediaItem?> addMediaItem(TVTUser myTVTUser, MediaItems mi, string root1, int type = 0, int notBase64 = 0, bool negative = false, int specialParameter = 0)
        {
            // Null rows are dropped, so callers can pass repository results without testing them.
            if (mi == null)
            {
                return null;
            }

            // cacher les fichiers _demandes sauf si on recherche spécifiquement les demandes diffusions
            if (mi.dirType == 1 && (type == 5 || type == 15 || type == 16 || type == 17) && mi.name == "_demandes")
            {
                return null;
            }

            var root = root1;
            // A non-empty mi.root overrides the caller's root1 for both the returned root and the
            // fileUrl.
            if (mi.root != "") // c'est un db pour accès par apis
            {
                root = mi.root;
            }
            // archivedDate stays null when the row has none. Otherwise it uses the same day-first
            // format as lastModified.
            var pusItem = new TvtAngMediaItem
            {
                text = mi.name,
                sizex = mi.sizex,
                sizey = mi.sizey,
                parent = mi.level,
                id = mi.compteur,
                duration = mi.duration,
                encoded = mi.encoded,
                attached = mi.attached,
                Param6 = mi.Param6,
                archived = mi.archived,
                archivedDate = mi.archivedDate?.ToString("dd/MM/yyyy HH:mm:ss"),
                archiveType = mi.archiveType,
                archivedBy = mi.archivedBy,
                archivedByEmail = mi.archivedByEmail
            };

            try
            {
                // A failed format leaves lastModified at its default instead of dropping the item.
                pusItem.lastModified = mi.lastModified.ToString("dd/MM/yyyy HH:mm:ss");                
            }
            catch
            {
            }            
            pusItem.title = mi.title;

            if (negative)
            {
                // A negative request maps the id to (-id) - 2, so 5 becomes -7 and 0 becomes -2.
                // The result is never -1 or 0, which keeps it apart from real ids and from those
                // two values.
                pusItem.id = (-pusItem.id) - 2;
            }

            pusItem.type = mi.type;
            pusItem.subtype = mi.subtype;
            pusItem.dirType = mi.dirType;
            if (mi.dirType == 1) // directory
            {

                // putArgument runs before var1, rights and colors are read for folders. Files only
                // get it when specialParameter is 2.
                mi.putArgument();

                // Folder bits: 2048 is doNotCopy, 4096 allowAll, 16384 doNotRename, 32768 legal
                // and 65536 licence, and var5 bit 2 is hasVign. The per-user rights below can
                // override allowAll either way.
                if ((mi.var1 & 2048) == 2048)
                {
                    pusItem.doNotCopy = true;
                }

                if ((mi.var1 & 4096) == 4096)
                {
                    pusItem.allowAll = true;
                }

                if (mi._slRightL != null && mi._slRightL.Count > 0)
                {
                    // Rights are matched against familyCounter when it is non-zero, otherwise
                    // against Compteur. A later matching entry overwrites an earlier one: right 0
                    // grants allowAll, anything else clears it.
                    var uid = myTVTUser.Compteur;
                    if (myTVTUser.familyCounter != 0)
                    {
                        uid = myTVTUser.familyCounter;
                    }
                    for (int i = 0; i < mi._slRightL.Count; i++)
                    {
                        if (mi._slRightL[i]._userID == uid)
                        {
                            if (mi._slRightL[i]._right == 0)
                            {
                                pusItem.allowAll = true;
                            }
                            else
                            {
                                pusItem.allowAll = false;
                            }
                        }
                    }

                }
                // Any non-zero googleSync value counts.
                if (mi.googleSync!=0)
                {
                    pusItem.googleSync = true;
                }

                if ((mi.var1 & 16384) == 16384)
                {
                    pusItem.doNotRename = true;
                }

                if ((mi.var1 & 32768) == 32768)
                {
                    pusItem.legal = true;
                }

                if ((mi.var1 & 65536) == 65536)
                {
                    pusItem.licence = true;
                }

                if ((mi.var5 & 2) == 2)
                {
                    pusItem.hasVign = true;
                }

                // A non-empty realName on a folder sets warn.
                if (mi.realName != "")
                {
                    pusItem.warn = true;
                }

                // With specialParameter 1, sp is set when at least two of the subfolders
                // "Paysage", "Portrait" and "Bandeau" exist. This costs one extra query per
                // directory.
                if (specialParameter == 1)
                {
                    var count = 0;
                    List<MediaItems> mil1 = await _mediaItemRepository.GetByLevelAsync(mi.compteur);

                    if (mil1 != null && mil1.Count > 0)
                    {
                        for (int i = 0; i < mil1.Count; i++)
                        {
                            if (mil1[i].dirType == 1) // directory
                            {
                                if (mil1[i].Name == "Paysage")
                                {
                                    count++;
                                }
                                if (mil1[i].Name == "Portrait")
                                {
                                    count++;
                                }
                                if (mil1[i].Name == "Bandeau")
                                {
                                    count++;
                                }
                            }
                        }
                    }
                    AjouteDebug("addMediaItem specialParameter=" + specialParameter.ToString() + " count=" + count.ToString());
                    // At least two of the three names are needed. A folder with Paysage and
                    // Portrait gets sp 1; one with only Bandeau does not.
                    if (count > 1)
                    {
                        pusItem.sp = 1;
                    }
                }
                // A non-empty canvaId on a folder sets warnM. Files get the id itself instead.
                if (mi.canvaId != "")
                {
                    pusItem.warnM = true;
                }

                pusItem.thumbnailType = mi.thumbnailType;
                if (mi.defaultColor1 != 0)
                {
                    pusItem.color1 = ColorUtils.convertiValToColor(mi.defaultColor1);
                }
                if (mi.defaultColor2 != 0)
                {
                    pusItem.color2 = ColorUtils.convertiValToColor(mi.defaultColor2);
                }
            }
            else
            {
                // Files pass canvaId through. Their colors and thumbnailType are added only when
                // specialParameter is 2.
                pusItem.canvaId = mi.canvaId;
                if (specialParameter == 2) // renvoyer le thumbnail pour canva
                {
                    mi.putArgument();
                    pusItem.thumbnailType = mi.thumbnailType;
                    if (mi.defaultColor1 != 0)
                    {
                        pusItem.color1 = ColorUtils.convertiValToColor(mi.defaultColor1);
                    }
                    if (mi.defaultColor2 != 0)
                    {
                        pusItem.color2 = ColorUtils.convertiValToColor(mi.defaultColor2);
                    }
                }

            }

            // Every folder reports hasItems, whether or not it has children.
            if (pusItem.dirType == 1)
            {
                pusItem.hasItems = true;
            }

            // The client root is trimmed, switched to forward slashes and has its spaces encoded,
            // so a\b c\ becomes a/b%20c.
            pusItem.root = root;
            pusItem.root = pusItem.root.TrimEnd('\\');
            pusItem.root = pusItem.root.Replace("\\", "/");
            pusItem.root = pusItem.root.Replace(" ", "%20");

            var rootS = "";
            // Types 1 and 2 share the designs root with the widget types. Anything not listed,
            // including 0, falls to videos.
            switch (type)
            {

                case 1: // designs
                case 2: // designs
                case 11: //meteo
                case 12: //social
                case 14: //horlogers
                case 18: //messages
                case 19: //horoscopes
                case 21: //citations
                case 23: //divers
                case 24: //meteo 3
                case 25: // widgets
                case 26: //widgets PF
                case 27: // subwidgets
                    // rootS is the physical subfolder under mediasDir used below for thumbnail
                    // paths. fileUrl uses the backslash root, so for a\b and photo.jpg it starts
                    // as .../designs/a\b/photo.jpg before the cleanup below.
                    rootS = "\\designs\\";
                    pusItem.fileUrl = "TVTCloud:/medias/designs/" + root + "/" + mi.name;

                    break;
                case 3: // commands
                    rootS = "\\commands\\";
                    pusItem.fileUrl = "TVTCloud:/medias/commands/" + root + "/" + mi.name;
                    break;
                case 4: // templates
                    rootS = "\\templates\\";
                    pusItem.fileUrl = "TVTCloud:/medias/templates/" + root + "/" + mi.name;
                    break;
                case 5: // databases
                case 15: // databasesVisio
                case 16: // databasesDemandesDiffusions
                case 17: // databasesMulti
                case 28: //databases for sharepoint
                    rootS = "\\misc\\databases\\";
                    pusItem.fileUrl = "TVTCloud:/medias/misc/databases/" + root + "/" + mi.name;

                    break;
                case 6: // templates1b
                    rootS = "\\TVTSTemplate\\";
                    pusItem.fileUrl = "TVTCloud:/medias/TVTSTemplate/" + root + "/" + mi.name;
                    break;


                default: // videos
                    // Unlisted types use the videos root, for example 0, 7 and 22; forms (22) live
                    // under videos.
                    rootS = "\\videos\\";
                    pusItem.fileUrl = "TVTCloud:/medias/videos/" + root + "/" + mi.name;
                    break;
            }
            // remplacer les "\/" en "/"
            if (pusItem.fileUrl != "")
            {
                pusItem.fileUrl = pusItem.fileUrl.Replace("\\", "/");
                // Backslashes become '/', then "//" is collapsed only after the first ":/". This
                // keeps the scheme separator intact. For example
                // "TVTCloud:/medias/videos//a//b.jpg" becomes "TVTCloud:/medias/videos/a/b.jpg".
                // Root is already %20-encoded, so only spaces in mi.name are encoded here.
                int n = pusItem.fileUrl.IndexOf(":/");
                if (n >= 0)
                {
                    string part1 = pusItem.fileUrl.Substring(0, n + 2);
                    string part2 = pusItem.fileUrl.Substring(n + 2).Replace("//", "/");
                    pusItem.fileUrl = part1 + part2;
                }
                
                pusItem.fileUrl = pusItem.fileUrl.Replace(" ", "%20");
                
            }

            if (mi.dirType == 1)
            {
                if (mi.type == 1 || mi.type == 2)
                {
                    // The directory date is stored in base64 as text in the fr-FR culture. It is
                    // not image data for folders.
                    System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                    pusItem.base64 = mi.lastModified.ToString("dd/MM/yyyy HH:mm:ss", provider);

                    // An empty description is replaced by "thumbnail exist" when a .png, or
                    // failing that a .jpg, directory thumbnail is found.
                    if (mi.description == "")
                    {
                        try
                        {
                            // This is the folder's physical path: mediasDir, rootS, root and name,
                            // with doubled separators collapsed. C:\M\videos\a\b\\Dir becomes
                            // C:\M\videos\a\b\Dir.
                            var tmpname1 = AppConfig.Configuration.mediasDir + rootS + root + "\\" + mi.name;
                            tmpname1 = tmpname1.Replace("\\\\", "\\");
                            var tmp = ThumbnailTempNames.getVignetteVideoDirTempName(tmpname1);
                            if (File.Exists(tmp)) // image vignette temporaire
                            {
                                pusItem.description = "thumbnail exist";
                            }
                            else
                            {

                                // The .jpg name is tried only when the .png thumbnail is missing.
                                tmp = tmp.Replace(".png", ".jpg");
                                if (File.Exists(tmp)) // image vignette temporaire
                                {
                                    pusItem.description = "thumbnail exist";
                                }
                                else
                                {
                                    AjouteDebug("addMediaItem doesn't exist for " + tmp);
                                }
                            }
                        }
                        catch (Exception ex1)
                        {
                            AjouteDebug("addMediaItem ImageToBase641 error: " + ex1.Message);
                        }
                    }
                    else
                    {
                        pusItem.description = mi.description;
                    }
                }
            }

            if (mi.name != "" && mi.dirType == 0) // media
            {                                
                // Design types 1 and 2 always embed a thumbnail. Other types only do so when
                // notBase64 is 0.
                if (notBase64 == 0 || type == 1 || type == 2)
                {
                    try
                    {
                        // Same path rule as for folders. With mediasDir C:\M, type 0 and root
                        // a\b\, the file x.jpg resolves to C:\M\videos\a\b\x.jpg.
                        var fullname = AppConfig.Configuration.mediasDir + rootS + root + "\\" + mi.name;
                        fullname = fullname.Replace("\\\\", "\\");
                        string tmp;
                        switch (type)
                        {
                            case 1: // designs admin
                            case 2: // designs normal
                                // Each type family has its own thumbnail naming. The videos case
                                // below passes true as the second argument, while updateThumbnail
                                // passes false.
                                tmp = ThumbnailTempNames.getVignetteDesignTempName(fullname);
                                break;

                            case 11: //meteo
                            case 12: //social
                            case 14: //horlogers
                            case 18: //messages
                            case 19: //horoscopes
                            case 21: //citations
                            case 23: //divers
                            case 24: //meteo 3
                            case 25: // widgets
                            case 26: //widgets PF
                            case 27: // subwidgets
                                tmp = ThumbnailTempNames.getVignetteWidgetTempName(fullname);

                                var widgetXMLName = ThumbnailTempNames.getVignetteWidgetXMLName(fullname);
                                try
                                {
                                    var widgetParams= new QuaviZo.sources.TVTWIDGETPARAMS();
                                    // The widget's XML name is derived from the same file path. A
                                    // missing or unreadable file is caught, and the widget is
                                    // kept.
                                    widgetParams = widgetParams.load(widgetXMLName);
                                    if (widgetParams != null)
                                    {
                                        // A widget whose XML marks it invisible is dropped from
                                        // the listing by returning null. An unreadable XML file is
                                        // ignored and the widget is kept.
                                        if (!widgetParams.visible)
                                        {
                                            return null;
                                        }                                        
                                    }
                                    else
                                    {
                                        AjouteDebug("getVignetteWidgetTempName t = null");
                                    }
                                }
                                catch
                                {

                                }

                                break;

                            case 4: // templates
                            case 6: // templatesb
                                tmp = ThumbnailTempNames.getVignetteEDesignTempName(fullname);
                                break;

                            default: // videos
                                tmp = ThumbnailTempNames.getVignetteVideoTempName(fullname, true);
                                break;
                        } 

                        // Type 0 never embeds a thumbnail, even when the file exists. A .png next
                        // to the .jpg is preferred. The data URI always says image/png, whatever
                        // the bytes are.
                        if (File.Exists(tmp) && type != 0) // image vignette temporaire
                        {
                            try
                            {
                                var tmp1 = tmp.Replace(".jpg", ".png");
                                if (File.Exists(tmp1))
                                {
                                    tmp = tmp1;
                                }

                                byte[] imageArray = System.IO.File.ReadAllBytes(tmp);
                                pusItem.base64 = "data:image/png;base64," + Convert.ToBase64String(imageArray);
                                AjouteDebug("addMediaItem: TODO!!");
                            }
                            catch (Exception ex3)
                            {
                                AjouteDebug("addMediaItem ImageToBase64 error: " + ex3.Message);
                            }                            
                        }
                    }
                    catch (Exception ex1)
                    {
                        AjouteDebug("addMediaItem ImageToBase64 error: " + ex1.Message);
                    }
                }
            }

            // Items dropped earlier have already returned null. Everything else is returned, even
            // if its thumbnail could not be read.
            return pusItem;
        }

        /// <summary>
        /// Searches by name and appends the accessible matches to tvtParams as two parallel ';'
        /// lists: paths in command2 and ids in command3, in the same order. Existing contents of
        /// both lists are kept and extended.
        /// </summary>
        public async Task searchLevelPlaylist(TVTUser myTVTUser, TVTAwesomiumParams tvtParams, string name, int mode)
        {
            try
            {
                

                // Same call shape as searchMediasByNameAsync: no starting level, search mode 2 and
                // no subfolder list.
                var mil = await _mediaItemRepository.SearchByTextAsync(name, mode, 0, 2, "", null, 0, null);
                AjouteDebug("searchLevelPlaylist mode=" + mode.ToString() + " mil=" + SerializationUtils.SerializeObject(mil));
                var mode1 = mode;
                // Mode 1 is checked for access as type 0, so both use the videos rights path. The
                // results are appended to command2 and command3 as ';'-separated names and ids.
                if (mode == 1)
                {
                    mode1 = 0;
                }

                if (mil != null && mil.Count > 0)
                {
                    int i = 0;
                    while (i < mil.Count)
                    {
                        // The path checked is the match's own path. searchMediasByNameAsync checks
                        // the parent folder instead.
                        var name1 = await getFullMediaItemName(mil[i].compteur, "");
                        name1 = name1.TrimEnd('\\');
                        // vérifier si droit d'accès associé
                        var list = await verifyIfUserCanAccessMedia(myTVTUser, name1, mode1, false, null);
                        if (list != null)
                        {
                            // A separator is added only when the list already holds something. An
                            // empty command2 gains a\b, then a\b;c\d.
                            if (tvtParams.command2 != "")
                            {
                                tvtParams.command2 += ";";
                            }
                            tvtParams.command2 += name1;
                            if (tvtParams.command3 != "")
                            {
                                tvtParams.command3 += ";";
                            }
                            tvtParams.command3 += mil[i].compteur.ToString();
                        }
                        i++;
                    }
                }



            }
            catch (Exception ex)
            {
                AjouteDebug("searchLevelPlaylist Exception error:" + ex.Message);
            }
        }

        /// <summary>
        /// Searches the whole library by name, filters by archive state, then keeps the items whose
        /// parent folder passes the access check. On errors it returns an empty list, never null.
        /// </summary>
        public async Task<List<TvtAngMediaItem>> searchMediasByNameAsync(TVTUser myTVTUser, string searchTerm, int mediaType = 0, Domain.Media.ArchivedFilter archivedFilter = Domain.Media.ArchivedFilter.ExcludeArchived)
        {
            try
            {
                // Search medias by name regardless of level
                var mediaItems = await _mediaItemRepository.SearchByTextAsync(searchTerm, mediaType, 0, 2, "", null, 0, null);
                AjouteDebug($"searchMediasByNameAsync term={searchTerm} type={mediaType} archivedFilter={archivedFilter} results={SerializationUtils.SerializeObject(mediaItems)}");

                var results = new List<TvtAngMediaItem>();

                if (mediaItems != null && mediaItems.Count > 0)
                {
                    foreach (var item in mediaItems)
                    {
                        // Filtrer selon l'enum
                        bool isArchived = item.archived;

                        if (archivedFilter == Domain.Media.ArchivedFilter.ExcludeArchived && isArchived) continue;
                        if (archivedFilter == Domain.Media.ArchivedFilter.OnlyArchived && !isArchived) continue;
                        // IncludeAll: pas de filtre, tout afficher

                        var fullPath = await getFullMediaItemName(item.level, "");
                        // The parent's path is both the checked path and the item's root.
                        fullPath = fullPath.TrimEnd('\\');

                        // Search type 1 is checked for access as 0, matching the videos rights
                        // path used elsewhere.
                        int verifyType = mediaType == 1 ? 0 : mediaType;
                        var list = await verifyIfUserCanAccessMedia(myTVTUser, fullPath, verifyType, false, null);
                        if (list != null)
                        {
                            // The item keeps mediaType as its request type and the default
                            // notBase64 0, so files may carry thumbnails.
                            var itemWithRights = await addMediaItem(myTVTUser, item, fullPath, mediaType);
                            if (itemWithRights != null)
                            {
                                results.Add(itemWithRights);
                            }
                        }
                    }
                }

                AjouteDebug($"searchMediasByNameAsync res={SerializationUtils.SerializeObject(mediaItems)}");
                return results;
            }
            catch (Exception ex)
            {
                AjouteDebug("searchMediasByNameAsync Exception: " + ex.Message);
                return new List<TvtAngMediaItem>();
            }
        }

        /// <summary>
        /// Searches one folder, or its whole subtree when includeSubdir is set, then filters and
        /// converts the matches. The type switch mirrors the mapping in getMediasFromUserId but
        /// tests no rights bits, and only storage types 1 and 5 get a path access check. Returns
        /// null when no starting folder is known, access is refused or nothing matches.
        /// </summary>
        public async Task<List<TvtAngMediaItem>> searchMedias(TVTUser myTVTUser, int type, int level, string search, bool includeSubdir = false, int notBase64 = 0, int createDateMode = 0, Domain.Media.ArchivedFilter archivedFilter = Domain.Media.ArchivedFilter.ExcludeArchived)
        {
            AjouteDebug("searchMedias2 type=" + type.ToString() + "level=" + level.ToString() + " search=" + search + " includeSubDir=" + includeSubdir.ToString() + " createDateMode=" + createDateMode.ToString() + " archivedFilter=" + archivedFilter.ToString());
            int mediaType = 0;
            int startingLevel = 0;


            // This switch runs before the try below. A null startingLevelmz or rights array
            // therefore throws to the caller instead of being logged.
            switch (type)
            {
                case 4: // templates
                    mediaType = 4;
                    startingLevel = myTVTUser.startingLevelTemplates;
                    break;
                case 5: // databasesVisios
                case 16: // databasesDemandesDiffusions
                case 28: // databases for sharepoint
                    mediaType = 5;
                    startingLevel = myTVTUser.startingLevelDatabase;
                    break;

                case 15: // databasesVisios
                    mediaType = 5;
                    startingLevel = myTVTUser.startingLevelMD;
                    break;
                case 17: // databasesMulti
                    mediaType = 5;

                    var startRight1 = 525;
                    for (int i7 = 0; i7 < 5; i7 += 2)
                    {
                        var level7 = myTVTUser.R.rights[startRight1 + i7];
                        if (level7 != 0)
                        {
                            startingLevel = level7;
                            break;
                        }
                    }
                    if (startingLevel == 0)
                    {
                        // Type 17 needs one of rights slots 525, 527 or 529. With all three zero,
                        // the search returns null at once.
                        return null;
                    }
                    break;
                case 6: // templates1b
                    mediaType = 6;
                    startingLevel = myTVTUser.startingLevelTemplates1b;
                    break;
                case 7:
                    // Type 7 is searched like any other type here. A zero startingLevelGroups is
                    // caught by the level test below.
                    mediaType = 7;
                    startingLevel = myTVTUser.startingLevelGroups;
                    break;

                case 11: //meteo                    
                    if (myTVTUser.startingLevelmz.ToLower() == "veldania")
                    {
                        var id11 = await getIDFromName("designs\\veldania\\_default\\widgets\\meteo");
                        startingLevel = id11;
                    }
                    else
                    if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                    {
                        var id11 = await getIDFromName("designs\\obnotec\\ad\\_default\\widgets\\meteo");
                        startingLevel = id11;
                    }
                    else
                    {
                        var id11 = await getIDFromName("designs\\_default\\widgets\\meteo");

                        startingLevel = id11;
                    }
                    mediaType = 11;
                    break;
                case 12: //social
                    if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                    {
                        var id12 = await getIDFromName("designs\\obnotec\\ad\\_default\\widgets\\social");
                        startingLevel = id12;
                    }
                    else
                    {
                        var id12 = await getIDFromName("designs\\_default\\widgets\\social");

                        startingLevel = id12;
                    }
                    mediaType = 12;
                    break;

                case 14: //horlogers
                    var id14 = await getIDFromName("designs\\_default\\widgets\\horloges");
                    startingLevel = id14;
                    mediaType = 14;
                    break;

                case 18: //messages
                    if (myTVTUser.startingLevelmz.ToLower() == "veldania")
                    {
                        var id18 = await getIDFromName("designs\\veldania\\_default\\widgets\\messages");

                        startingLevel = id18;
                    }
                    else
                    {
                        var id18 = await getIDFromName("designs\\_default\\widgets\\messages");

                        startingLevel = id18;

                    }
                    mediaType = 18;
                    break;
                case 19: //horoscopes
                    var id19 = await getIDFromName("designs\\_default\\widgets\\horoscopes");
                    startingLevel = id19;
                    mediaType = 19;
                    break;

                case 21: //citations
                    var id21 = await getIDFromName("designs\\_default\\widgets\\citations");
                    startingLevel = id21;
                    mediaType = 21;
                    break;

                case 23: //divers
                    if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                    {
                        var id23 = await getIDFromName("designs\\obnotec\\ad\\_default\\widgets\\divers");
                        startingLevel = id23;
                    }
                    else
                    {
                        var id23 = await getIDFromName("designs\\_default\\widgets\\divers");
                        startingLevel = id23;
                    }
                    mediaType = 23;
                    break;

                case 24: //meteo 3                    
                    if (myTVTUser.startingLevelmz.ToLower() == "veldania")
                    {
                        var id24 = await getIDFromName("designs\\veldania\\_default\\widgets\\meteo");
                        startingLevel = id24;
                    }
                    else
                    if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                    {
                        var id24 = await getIDFromName("designs\\obnotec\\ad\\_default\\widgets\\meteo");
                        startingLevel = id24;
                    }
                    else
                    {
                        var id24 = await getIDFromName("designs\\_default\\widgets\\meteo");
                        startingLevel = id24;
                    }
                    mediaType = 24;

                    break;

                case 25: //widgets
                    var id25 = await getIDFromName("designs\\_default\\widgets");
                    startingLevel = id25;
                    mediaType = 25;
                    break;

                case 26: //widgets PF                    
                    var id26 = await getIDFromName("designs\\veldania\\_default\\widgets\\intramuros");
                    startingLevel = id26;


                    mediaType = 26;
                    break;

                case 27: // subwidgets
                    var id27 = await getIDFromName("designs\\_default\\widgets\\subwidgets");
                    startingLevel = id27;
                    mediaType = 27;
                    break;

                default: // videos
                    mediaType = 1;
                    startingLevel = myTVTUser.startingLevelVideos;
                    break;
            }

            AjouteDebug("searchMedias2 pahse2");

            List<TvtAngMediaItem> res = null;
            try
            {
                // level 0 means the search starts from the type's starting folder.
                if (level == 0)
                {
                    level = startingLevel;
                }

                if (level == 0)
                {
                    // A level of zero after the fallback means no starting point, and the method
                    // returns null rather than an empty list.
                    return null;
                }

                // The folder path, with a trailing separator, used for the access check.
                var root = await getFullMediaItemName(level, "");

                AjouteDebug("searchMedias2  rootname=" + root + " level=" + level.ToString());

                // vérifier si droit d'accès associé
                switch (mediaType)
                {
                    case 1:
                        // A read check on the searched folder. A null result ends the search with
                        // null.
                        var list = await verifyIfUserCanAccessMedia(myTVTUser, root, 0, false, null);
                        if (list == null)
                        {
                            return null;
                        }
                        break;
                    case 5:
                        var list5 = await verifyIfUserCanAccessMedia(myTVTUser, root, 5, false, null);
                        if (list5 == null)
                        {
                            return null;
                        }
                        break;
                }


                forSubdir fs = null;



                int modeSubdir = 0;
                if (includeSubdir)
                {
                    modeSubdir = 1;
                    // The collected list starts with level itself, then every nested folder,
                    // depth-first.
                    fs = await getSubDirMediaItems(level, "");
                    if (fs.ids != null)
                    {
                        AjouteDebug("searchMedias2 listSubDirs count=" + fs.ids.Count);
                    }
                }

                // With includeSubdir, the level and every nested directory id are sent both as a
                // quoted list and as the ids collection.
                var mil = await _mediaItemRepository.SearchByTextAsync(search, mediaType, level, modeSubdir, fs?.listSubDirs ?? "", fs?.ids, createDateMode);

                // Appliquer le filtre d'archivage
                if (mil != null)
                {
                    // The search call takes no archive argument, so archive filtering is done here
                    // in memory.
                    mil = mil.Where(item =>
                    {
                        bool isArchived = item.archived;

                        if (archivedFilter == Domain.Media.ArchivedFilter.ExcludeArchived && isArchived) return false;
                        if (archivedFilter == Domain.Media.ArchivedFilter.OnlyArchived && !isArchived) return false;
                        // IncludeAll: pas de filtre, tout afficher

                        return true;
                    }).ToList();
                }

                if (mil != null && mil.Count > 0)
                {
                    AjouteDebug("searchMedias2 count=" + mil.Count);
                    if (res == null)
                    {
                        res = new List<TvtAngMediaItem>();
                    }
                    root = "";

                    int i1;

                    // Subdirectory results come from many folders, so each item's root is resolved
                    // from its own parent. The flat case reuses the single level root.
                    if (includeSubdir)
                    {
                        // Each match's root is its own parent folder's path, resolved per item
                        // through the folder cache.
                        i1 = 0;

                        while (i1 < mil.Count)
                        {
                            root = await getFullMediaItemName(mil[i1].level, "");
                            if (mil[i1].dirType == 1)
                            {
                                // Directories always pass notBase64 = 1, so only files may carry
                                // an embedded thumbnail.
                                var m2 = await addMediaItem(myTVTUser, mil[i1], root, type, 1);

                                if (m2 != null)
                                {
                                    res.Add(m2);
                                }
                            }
                            else
                            {
                                var m2 = await addMediaItem(myTVTUser, mil[i1], root, type, notBase64);
                                if (m2 != null)
                                {
                                    res.Add(m2);
                                }
                            }
                            i1++;

                        }
                    }
                    else
                    {
                        // In a flat search every match shares the searched folder's path as its
                        // root.
                        root = await getFullMediaItemName(level, "");
                        i1 = 0;
                        while (i1 < mil.Count)
                        {
                            if (mil[i1].dirType == 1)
                            {
                                var m2 = await addMediaItem(myTVTUser, mil[i1], root, type, 1);

                                if (m2 != null)
                                {
                                    res.Add(m2);
                                }
                            }
                            else
                            {
                                var m2 = await addMediaItem(myTVTUser, mil[i1], root, type, notBase64);
                                if (m2 != null)
                                {
                                    res.Add(m2);
                                }
                            }
                            i1++;
                        }
                    }
                    // Sorting uses TvtAngMediaItem's own comparison, as in getMediasFromUserId.
                    res.Sort();
                }
                else
                {
                    AjouteDebug("searchMedias2 no result");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("searchMedias2 Exception error:" + ex.Message);
            }


            // res is still null when nothing matched, so callers see null both for no results and
            // for refusal.
            return res;
        }

        private async Task<forSubdir> getSubDirMediaItems1(int level, forSubdir fs)
        {
            if (fs.listSubDirs != "")
            {
                fs.listSubDirs += ",";
            }
            // Each id is quoted and joined by commas, for example "'12','34','56'". The list grows
            // depth-first through every nested directory.
            fs.listSubDirs += "'" + level.ToString() + "'";
            if (fs.ids != null)
            {
                fs.ids.Add(level);
            }
            // Only directories are fetched, so files never enter the list. Each child's whole
            // subtree is listed before the next sibling: 12 with children 34 (holding 56) and 78
            // gives '12','34','56','78'.
            var mild = await _mediaItemRepository.GetDirectoriesByLevelAsync(level);
            if (mild != null && mild.Count > 0)
            {
                for (int i = 0; i < mild.Count; i++)
                {
                    fs = await getSubDirMediaItems1(mild[i].compteur, fs);
                }
            }
            return fs;

        }
        private async Task<forSubdir> getSubDirMediaItems(int level, string source)
        {
            var fs = new forSubdir();
            // source seeds the quoted list. The caller in this class passes an empty string.
            fs.listSubDirs = source;

            try
            {


                fs = await getSubDirMediaItems1(level, fs);

            }
            catch (Exception ex)
            {
                // The same forSubdir object is changed throughout the recursion. After an
                // exception it still holds the ids gathered so far.
                AjouteDebug("getSubDirMediaItems Exception error:" + ex.Message);
            }
            return fs;
        }
        /// <summary>
        /// Rebuilds the thumbnail and sizes of an existing item, taking its file from the videos
        /// root.
        /// </summary>
        public async Task<bool> updateThumbnailFromId(int fileId, int idUser)
        {
            try
            {
                AjouteDebug("updateThumbnailFromId fileId=" + fileId.ToString());

                var mi = await _mediaItemRepository.GetByIdAsync(fileId);
                if (mi != null)
                {
                    mi.putArgument();

                    var origName = await getFullMediaItemName(fileId, "");
                    origName = origName.TrimEnd('\\');

                    // For example, item path a\b.jpg gives mediasDir\videos\a\b.jpg.
                    var filename = AppConfig.Configuration.mediasDir + "\\videos\\" + origName;
                    AjouteDebug("updateThumbnailFromId filename=" + filename);


                    var res = await updateThumbnail(mi, filename, idUser);
                    // The result is the one from updateThumbnail. A missing row or an exception
                    // gives false.
                    return res;
                }
                else
                {
                    AjouteDebug("updateThumbnailFromId cannot find mi");
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("updateThumbnailFromId Exception error:" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Builds the thumbnail for the file at res, records duration and original size on mi, and
        /// then saves mi. An oversized .png or .jpg is first shrunk to the limit of its nearest
        /// sized ancestor folder. Returns false only when the thumbnail service returns nothing.
        /// The file moves in the resize steps are not wrapped in a try in this method, so their
        /// errors reach the caller.
        /// </summary>
        public async Task<bool> updateThumbnail(MediaItems mi, string res, int idUser)
        {
            AjouteDebug("updateThumbnail P1 res=" + res);
            // res1 is the file the thumbnail is built from, and the PDF case below may replace it.
            // The extension test there is case-sensitive, so a .PDF file goes to the thumbnail
            // service as it is.
            var res1 = res;
            // For a PDF, page 1 is rendered to a high-resolution JPEG first. The thumbnail is then
            // built from that image, and the PDF is kept if rendering fails.
            if (Path.GetExtension(res) == ".pdf")
            {
                var highdef = ThumbnailTempNames.getVignetteVideoTempNameOriginalSize(res);
                if (gerePDF(res, highdef))
                {
                    res1 = highdef;
                }
            }

            AjouteDebug("updateThumbnail P2 res=" + res);
            // The thumbnail is named after res, not res1. A PDF's thumbnail therefore carries the
            // PDF's name even when it is built from the rendered page.
            var temp = ThumbnailTempNames.getVignetteVideoTempName(res, false);
            AjouteDebug("updateThumbnail P3 temp=" + temp);
            // Folders for the thumbnail path are created before the service writes there.
            customIO.creeTousDirectory(temp);
            AjouteDebug("updateThumbnail P4");

            // Utiliser le service de thumbnail
            const int THUMB_SIZE = 256;
            // Thumbnails are bounded to 256 x 256. The original width and height come back
            // separately in tr.
            var tr = await _thumbnailService.GenerateThumbnailAsync(res1, temp, THUMB_SIZE, THUMB_SIZE);

            if (tr == null)
            {
                AjouteDebug("updateThumbnail cannot get ThumbnailResult");
                return false;
            }

            AjouteDebug("updateThumbnail P5 tr.DurationInSeconds=" + tr.DurationInSeconds.ToString());
            int duration = 0;
            if (tr.DurationInSeconds.HasValue)
            {
                // Seconds are truncated before scaling: 12.7 s gives 12 * 1000 = 12000 ms. A
                // missing duration gives 0 and skips the sidecar file.
                duration = (int)(tr.DurationInSeconds.Value) * 1000;
            }
            else
            {
                duration = 0;
            }

            var ext = Path.GetExtension(res);
            AjouteDebug("updateThumbnail duration=" + duration.ToString() + " ext=" + ext + " tr=" + SerializationUtils.SerializeObject(tr));

            // Only a non-zero duration writes the sidecar file.
            if (duration != 0)
            {
                // ecrire DUREE/temp/video1.mp4_mp4
                try
                {
                    var filename = Path.GetFileName(res);
                    int lindex = filename.LastIndexOf('.');
                    // The sidecar name replaces the last dot with '_' and adds .txt under a temp
                    // folder. For example "video1.mp4" becomes "...\temp\video1_mp4.txt". A name
                    // without a dot throws here, and the empty catch swallows it.
                    var name = Path.GetDirectoryName(res) + "\\temp\\" + filename.Substring(0, lindex) + "_" + filename.Substring(lindex + 1) + ".txt";

                    // CreateText replaces an existing sidecar, so a second run stores the new
                    // duration.
                    StreamWriter FileWrite = File.CreateText(name);
                    FileWrite.Write(duration.ToString()); // timecode
                    FileWrite.Close();

                    FileInfo fi = new FileInfo(res);
                    FileInfo fi1 = new FileInfo(name);
                    // The sidecar takes the media's timestamp, so the two can be compared to tell
                    // whether it is current.
                    fi1.LastWriteTime = fi.LastWriteTime;
                }
                catch
                {

                }

            }

            // Sizes come from the thumbnail pass. For a rendered PDF they are the page image's
            // sizes, not the PDF's.
            mi.duration = duration;
            mi.sizex = tr.OriginalWidth;
            mi.sizey = tr.OriginalHeight;

            // verifier si image trop grandes

            if (ext.ToLower() == ".png" || ext.ToLower() == ".jpg")
            {
                // Max dimensions come from the nearest ancestor folder with a non-zero size. (0,
                // 0) means no limit and skips both resize paths.
                var maxSizes = await FindMaxWidthAndHeightAsync(mi.level);

                // Only .png and .jpg reach this block, and the lower-cased test accepts .JPG too.
                // A limit applies only when both values are non-zero.
                int maxWidth = maxSizes.maxWidth;
                int maxHeight = maxSizes.maxHeight;
                AjouteDebug("findMaxWithAndHeight:" + maxWidth.ToString() + "x" + maxHeight.ToString());

                // The untouched upload is parked as "<name>_original<ext>" in the temp folder
                // while a resized copy replaces it.
                var final = Path.GetDirectoryName(res) + "\\temp\\" + Path.GetFileNameWithoutExtension(res) + "_original" + Path.GetExtension(res);

                // The detected type is compared below with the extension.
                var mimeType = MimeTypeHelper.GetMimeFromFile(res);
                AjouteDebug("ext=" + ext + " mimeType=" + mimeType);
                // vérifier qu'il n'y a pas de progressif dans le jpeg
                if (ext.ToLower() == ".jpg" && mimeType == "image/x-png") // impossible à encoder par le CE
                {
                    AjouteDebug("Progressive JPEG détecté!");

                    var sizechanged = false; // dans le cas où on détecte des progressif jpeg et que l'image est trop grande, cela veut dire qu'il faut déterminer la nouvelle taille.
                    // The redraw runs only when both limits are set. With limits it runs even for
                    // an image that already fits, which is then re-encoded at its own size.
                    if (maxWidth != 0 && maxHeight != 0)
                    {
                        if (mi.sizex > maxWidth || mi.sizey > maxHeight)
                        {
                            sizechanged = true;
                            if (mi.sizex > maxWidth)
                            {
                                // Scaling keeps the aspect ratio and fits both bounds. For 4000 x
                                // 3000 in 1920 x 1080: the ratio is 0.75, so width 1920 gives
                                // height 1440. That is over 1080, so height becomes 1080 and width
                                // 1440.
                                var ratio = (float)mi.sizey / (float)mi.sizex;
                                mi.sizex = maxWidth;
                                mi.sizey = (int)(ratio * mi.sizex);
                                if (mi.sizey > maxHeight)
                                {
                                    mi.sizey = maxHeight;
                                    mi.sizex = (int)(mi.sizey / ratio);
                                }
                            }
                            else
                            {
                                var ratio = (float)mi.sizex / (float)mi.sizey;
                                mi.sizey = maxHeight;
                                mi.sizex = (int)(ratio * mi.sizey);
                                if (mi.sizex > maxWidth)
                                {
                                    mi.sizex = maxWidth;
                                    mi.sizey = (int)(mi.sizex / ratio);
                                }
                            }

                            // Rounding in the int casts can leave 1920 x 1079. Values within ±2 of
                            // 1080, or ±4 of 2160, are snapped to the standard height or width.
                            if (mi.sizex == 1920) // 1080 HD
                            {
                                if (mi.sizey >= 1078 && mi.sizey <= 1082)
                                {
                                    mi.sizey = 1080;
                                }
                            }
                            if (mi.sizey == 1920) // 1080 HD
                            {
                                if (mi.sizex >= 1078 && mi.sizex <= 1082)
                                {
                                    mi.sizex = 1080;
                                }
                            }

                            if (mi.sizex == 3840) // 2160 UHD
                            {
                                if (mi.sizey >= 2156 && mi.sizey <= 2164)
                                {
                                    mi.sizey = 2160;
                                }
                            }
                            if (mi.sizey == 3840) // 2160 UHD
                            {
                                if (mi.sizex >= 2156 && mi.sizex <= 2164)
                                {
                                    mi.sizex = 2160;
                                }
                            }
                        }
                        AjouteDebug("Progressive JPEG transcode!");

                        var fip = new FileInfo(res);

                        // A parked copy left over from an earlier run is removed first, because
                        // File.Move fails when its target exists.
                        if (File.Exists(final))
                        {
                            try
                            {
                                File.Delete(final);
                            }
                            catch
                            {
                            }
                        }

                        // The original is moved aside before drawing, so the new JPEG can be
                        // written under the same name without reading and writing one file.
                        File.Move(res, final);
                        // The parked file is the source. The new image is written back to res at
                        // the computed size.
                        using (Image image = Image.FromFile(final))
                        {
                            // Size of output image
                            using (Bitmap reArangedImage = new Bitmap(mi.sizex, mi.sizey, PixelFormat.Format24bppRgb))
                            {
                                using (Graphics g = Graphics.FromImage(reArangedImage))
                                {
                                    g.DrawImage(image, new System.Drawing.Rectangle(0, 0, mi.sizex, mi.sizey));
                                }
                                // The image is drawn onto a 24-bit RGB bitmap and saved as JPEG
                                // under the upload's own name.
                                reArangedImage.Save(res, ImageFormat.Jpeg);
                            }
                        }

                        // On failure the original is moved back under its name with its timestamp,
                        // so the stored media is never lost.
                        if (File.Exists(res))
                        {
                            if (sizechanged) // si on a changé la taille de l'image il est préférable de recalculer la taille du fichier
                            {
                                // Sizes are re-read only when they were recomputed. Otherwise the
                                // values from the thumbnail pass stay.
                                var mi1 = _mediaInfoService.GetMediaInfo(res);
                                mi.sizex = mi1.Width;
                                mi.sizey = mi1.Height;
                            }

                            AjouteDebug("Progressive JPEG transcode succeeded!");
                            var fip1 = new FileInfo(res);
                            // The rewritten file keeps the upload's last-write time, so it does
                            // not look newly modified.
                            fip1.LastWriteTime = fip.LastWriteTime;
                            try
                            {
                                // The parked copy is removed once the new file exists. A failed
                                // delete leaves it in the temp folder.
                                File.Delete(final);
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            AjouteDebug("Progressive JPEG transcode no success!");
                            // remettre le fichier normalement
                            File.Move(final, res);
                            FileInfo fi1 = new FileInfo(res);
                            fi1.LastWriteTime = fip.LastWriteTime;
                        }
                    }
                }

                // si jpg et png upper res



                if (maxWidth != 0 && maxHeight != 0)
                {
                    AjouteDebug("updateThumbnail findMaxWithAndHeight:" + maxWidth.ToString() + "x" + maxHeight.ToString());

                    // Exceeding either dimension triggers the reduction, which uses the same fit
                    // and snapping rules as the progressive path.
                    if (mi.sizex > maxWidth || mi.sizey > maxHeight)
                    {
                        AjouteDebug("updateThumbnail too big size: " + mi.sizex.ToString() + "x" + mi.sizey.ToString() + " for " + res);
                        if (mi.sizex > maxWidth)
                        {
                            var ratio = (float)mi.sizey / (float)mi.sizex;
                            mi.sizex = maxWidth;
                            mi.sizey = (int)(ratio * mi.sizex);
                            if (mi.sizey > maxHeight)
                            {
                                mi.sizey = maxHeight;
                                mi.sizex = (int)(mi.sizey / ratio);
                            }
                        }
                        else
                        {
                            var ratio = (float)mi.sizex / (float)mi.sizey;
                            mi.sizey = maxHeight;
                            mi.sizex = (int)(ratio * mi.sizey);
                            if (mi.sizex > maxWidth)
                            {
                                mi.sizex = maxWidth;
                                mi.sizey = (int)(mi.sizex / ratio);
                            }
                        }

                        if (mi.sizex == 1920) // 1080 HD
                        {
                            if (mi.sizey >= 1078 && mi.sizey <= 1082)
                            {
                                mi.sizey = 1080;
                            }
                        }
                        if (mi.sizey == 1920) // 1080 HD
                        {
                            if (mi.sizex >= 1078 && mi.sizex <= 1082)
                            {
                                mi.sizex = 1080;
                            }
                        }

                        if (mi.sizex == 3840) // 2160 UHD
                        {
                            if (mi.sizey >= 2156 && mi.sizey <= 2164)
                            {
                                mi.sizey = 2160;
                            }
                        }
                        if (mi.sizey == 3840) // 2160 UHD
                        {
                            if (mi.sizex >= 2156 && mi.sizex <= 2164)
                            {
                                mi.sizex = 2160;
                            }
                        }
                        AjouteDebug("must reduce to " + mi.sizex.ToString() + "x" + mi.sizey.ToString());
                        // fi captures the upload's timestamp before the move, so both outcomes can
                        // restore it.
                        var fi = new FileInfo(res);
                        if (File.Exists(final))
                        {
                            try
                            {
                                File.Delete(final);
                            }
                            catch
                            {
                            }
                        }
                        // Same park-and-restore order as the progressive path. If the thumbnail
                        // service returns null, the original is moved back under res and keeps its
                        // timestamp.
                        File.Move(res, final);
                        // The thumbnail service doubles as the resizer here. It reads the parked
                        // copy and writes a mi.sizex by mi.sizey image at res.
                        var tr1 = await _thumbnailService.GenerateThumbnailAsync(final, res, mi.sizex, mi.sizey);
                        if (tr1 == null)
                        {
                            AjouteDebug("updateThumbnail cannot reduce " + res1);

                            File.Move(final, res);
                            FileInfo fi1 = new FileInfo(res);
                            fi1.LastWriteTime = fi.LastWriteTime;
                        }
                        else
                        {
                            AjouteDebug("updateThumbnailsuccedd to reduce " + res1);
                            if (File.Exists(res))
                            {
                                // After a successful reduction, sizes are re-read from the file
                                // instead of trusting the computed values.
                                var mi1 = _mediaInfoService.GetMediaInfo(res);
                                mi.sizex = mi1.Width;
                                mi.sizey = mi1.Height;
                                AjouteDebug("succeeded to reduce to " + mi.sizex.ToString() + "x" + mi.sizey.ToString());
                                FileInfo fi1 = new FileInfo(res);
                                fi1.LastWriteTime = fi.LastWriteTime;
                                try
                                {
                                    File.Delete(final);
                                }
                                catch
                                {

                                }
                            }
                            else
                            {
                                // If the service reported success but no file exists at res, the
                                // parked original is moved back.
                                File.Move(final, res);
                                FileInfo fi1 = new FileInfo(res);
                                fi1.LastWriteTime = fi.LastWriteTime;
                            }
                        }
                    }
                }
            }


            AjouteDebug("updateThumbnail avant size=" + mi.sizex.ToString() + "x" + mi.sizey.ToString());
            // The media row is saved even when no resize happened, so the duration and size from
            // the thumbnail pass are always stored.
            await _mediaItemRepository.UpdateAsync(mi, idUser);
            return true;
        }

        /// <summary>
        /// Renders page 1 of the PDF to highdef as a JPEG. Returns false on any failure, and
        /// updateThumbnail then uses the PDF path itself.
        /// </summary>
        private bool gerePDF(string namePDF, string highdef)
        {
            try
            {
                // Page 1 is rendered at 1920 px, with the height following the page aspect. The
                // output takes the PDF's timestamp.
                int w = 1920;
                using (PdfDocumentProcessor PdfDocumentProcessor = new PdfDocumentProcessor())
                {
                    PdfDocumentProcessor.LoadDocument(namePDF, true);

                    var fi = new FileInfo(namePDF);

                    using (System.Drawing.Image image = PdfDocumentProcessor.CreateBitmap(1, w))
                    {
                        image.Save(highdef, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    
                    var fi1 = new FileInfo(highdef);
                    fi1.LastWriteTime = fi.LastWriteTime;

                }
                return true;
            }
            catch (Exception ex)
            {
                AjouteDebug("cannot create page 1 for " + namePDF + " error:" + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Walks up from dirID to the first folder whose sizex or sizey is set, and returns that
        /// pair. A folder with only one dimension set returns the other as 0, which updateThumbnail
        /// treats as no limit. For example, folder 12 at 0 x 0 inside folder 5 at 1920 x 1080
        /// returns (1920, 1080).
        /// </summary>
        public async Task<(int maxWidth, int maxHeight)> FindMaxWidthAndHeightAsync(int dirID, int depth = 0)
        {
            AjouteDebug($"FindMaxWidthAndHeightAsync START dirID={dirID} depth={depth}");

            // Protection contre la récursion infinie
            if (depth > 50)
            {
                AjouteDebug($"FindMaxWidthAndHeightAsync ABORT: max depth reached dirID={dirID}");
                // Depth is counted from 0, so at most 51 folders are read before giving up.
                return (0, 0);
            }

            // Condition d'arrêt
            if (dirID == 0)
            {
                AjouteDebug($"FindMaxWidthAndHeightAsync dirID=0, returning (0,0)");
                return (0, 0);
            }

            // Obtenir l'élément actuel
            AjouteDebug($"FindMaxWidthAndHeightAsync calling GetByIdAsync dirID={dirID}");
            var mi = await _mediaItemRepository.GetByIdAsync(dirID);
            AjouteDebug($"FindMaxWidthAndHeightAsync GetByIdAsync returned mi={mi?.Compteur} name={mi?.name}");

            // Si c'est un dossier
            if (mi != null && mi.dirType == 1)
            {
                // Vérifier si les dimensions sont non nulles
                if (mi.sizex != 0 || mi.sizey != 0)
                {
                    AjouteDebug($"FindMaxWidthAndHeightAsync FOUND size={mi.sizex}x{mi.sizey} at dirID={dirID}");
                    return (mi.sizex, mi.sizey);
                }

                // Sinon, passer au parent (Level)
                if (mi.Level != 0)
                {
                    AjouteDebug($"FindMaxWidthAndHeightAsync recursing to parent Level={mi.Level}");
                    return await FindMaxWidthAndHeightAsync(mi.Level, depth + 1);
                }
            }

            // Si ce n'est pas un dossier ou si plus de parent disponible
            AjouteDebug($"FindMaxWidthAndHeightAsync END dirID={dirID} returning (0,0)");
            // A row that is not a folder, such as a file id, ends here with no limit and its
            // parents are not read. So does a top folder without sizes.
            return (0, 0);
        }

        /// <summary>
        /// Writes newDate into folder dirID and into each parent up the chain, with one save per
        /// folder.
        /// </summary>
        private async Task updateLastModifiedDateForDirectory(int dirID, DateTime newDate, bool legal)
        {
            try
            {
                AjouteDebug("updateLastModifiedDateForDirectory dirID=" + dirID.ToString());
                var mi = await _mediaItemRepository.GetByIdAsync(dirID);
                // The date is spread only through video folders (dirType 1, type 1). The walk
                // stops at the first ancestor that is not one, or at the root.
                if (mi == null || (mi.dirType != 1 || mi.type != 1))
                {
                    AjouteDebug("updateLastModifiedDateForDirectory mi=null or dirtype!=1 !");
                    return;
                }
                mi.lastModified = newDate;

                // Each folder is saved as it is reached. An exception stops the walk there,
                // leaving lower folders updated and higher ones not.
                await _mediaItemRepository.UpdateAsync(mi, dirID);

                if (mi.level != 0)
                {
                    await updateLastModifiedDateForDirectory(mi.level, newDate, legal);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("updateLastModifiedDateForDirectory Exception error:" + ex.Message);
            }
        }

        /// <summary>
        /// Reads the item's own file as a parameter XML and points command10 at a cache folder
        /// beside it. It then runs the external scanner with argument 2 and registers every file
        /// the scanner reports through chercheMediasPourCacheServeurSharePointOne.
        /// </summary>
        private async Task chercheMediasPourCacheServeurSharePoint(MediaItems mi)
        {
            try
            {
                var origName = await getFullMediaItemName(mi.Compteur, "");
                origName = origName.TrimEnd('\\');

                AjouteDebug("chercheMediasPourCacheServeurSharePoint origName=" + origName);

                // root1 is the item's parent folder, such as a\b for a\b\list.xml. The cache
                // folder goes under it.
                var root1 = System.IO.Path.GetDirectoryName(origName);
                TVTAwesomiumParams tp = new TVTAwesomiumParams();
                TVTAwesomiumParams res = null;

                var filename1 = AppConfig.Configuration.mediasDir + "\\videos\\" + origName;

                AjouteDebug("chercheMediasPourCacheServeurSharePoint filename=" + filename1 + " root1=" + root1);

                // A file that does not load as parameters ends the method without a log entry.
                res = tp.load(filename1);
                if (res != null)
                {
                    AjouteDebug("succeed");
                    // A fixed XML request file passes the target folder to the external scanner.
                    // Its result is read back from a second fixed XML file. Concurrent calls share
                    // both files.
                    string path1 = AppConfig.Configuration.BraraLinDir + "\\prive\\dotnet\\TVTSchedulerScanner\\TVTCore\\sharepointWeb.xml";

                    AjouteDebug("save to " + path1);
                    var path1a = AppConfig.Configuration.mediasDir + "\\videos\\" + root1;
                    path1a = path1a + "\\SharepointFiles";
                    res.command10 = path1a; // destDir

                    res.write(path1);
                    // The scanner runs synchronously. The result file is read only after the
                    // scanner exits or is killed.
                    startTVTCore(2);

                    path1 = AppConfig.Configuration.BraraLinDir + "\\prive\\dotnet\\TVTSchedulerScanner\\TVTCore\\sharepointresWeb.xml";

                    if (File.Exists(path1))
                    {
                        res = tp.load(path1);
                        if (res != null)
                        {
                            // A result other than "OK" is only logged, and any listed files are
                            // still processed.
                            if (res.command1 != "OK")
                            {
                                AjouteDebug("chercheMediasPourCacheServeurSharePoint problem=" + res.command1);
                            }

                            if (res.command2 != "")
                            {
                                AjouteDebug("chercheMediasPourCacheServeurSharePoint files=" + res.command2);

                                // The reported names are split on ';' and handled one by one, in
                                // order.
                                var files = res.command2.Split(';').ToList();
                                if (files != null && files.Count > 0)
                                {
                                    for (int i = 0; i < files.Count; i++)
                                    {
                                        await chercheMediasPourCacheServeurSharePointOne(mi, files[i], root1);
                                    }
                                }
                            }
                            else
                            {
                                AjouteDebug("chercheMediasPourCacheServeurSharePoint nothing in command2!");
                            }

                        }
                        else
                        {
                            // fichier de résultat pas bon
                            AjouteDebug("chercheMediasPourCacheServeurSharePoint res file problem");
                        }
                    }
                    else
                    {
                        AjouteDebug("chercheMediasPourCacheServeurSharePoint cannot load res file");
                    }

                }
            }
            catch (Exception ex)
            {
                AjouteDebug("chercheMediasPourCacheServeurSharePoint catch error: " + ex.Message);
            }
        }

        /// <summary>
        /// Registers one scanned file. It finds or creates the SharepointFiles folder beside mi,
        /// finds or creates the file's row in it, then rebuilds its thumbnail and journals it.
        /// </summary>
        private async Task chercheMediasPourCacheServeurSharePointOne(MediaItems mi, string filename, string root1)
        {
            try
            {
                // Cached files go in a "SharepointFiles" folder beside the media. The folder is
                // created on first use and journaled.
                var nomDir = "SharepointFiles";
                var root = AppConfig.Configuration.mediasDir + "\\videos\\" + root1;

                root = root + "\\" + nomDir;

                AjouteDebug("chercheMediasPourCacheServeurSharePointOne filename=" + filename + " root=" + root1 + " root=" + root);
                MediaItems rootMi = null;
                MediaItems fileMi = null;
                // The siblings of mi are searched for the cache folder by exact name.
                var mil = await _mediaItemRepository.GetByLevelAsync(mi.level);

                if (mil != null && mil.Count > 0)
                {
                    for (int j = 0; j < mil.Count; j++)
                    {
                        if (mil[j].dirType == 1 && mil[j].name == nomDir)
                        {
                            rootMi = mil[j];
                            break;
                        }
                    }
                }
                // rootMi stays null when no sibling folder has that name.
                if (rootMi == null)
                {

                    AjouteDebug("chercheMediasPourCacheServeurSharePointOne doit créer " + root);
                    // Because CreateMediaItems swaps its arguments, nomDir becomes the folder's
                    // name and the title stays empty.
                    rootMi = await CreateMediaItems(mi.level, 1, 1, "", nomDir, 0, 0);
                    if (rootMi == null)
                    {
                        return;
                    }
                    // A newly created folder has no children. The file search in the else branch
                    // is therefore skipped, and a file row is created below.
                    await _journalModifRepository.FinChangementPourMediaItemAsync(0, 2, 0, rootMi.Compteur, 4, "");
                }
                else
                {
                    mil = await _mediaItemRepository.GetByLevelAsync(rootMi.compteur);
                    if (mil != null && mil.Count > 0)
                    {
                        for (int j = 0; j < mil.Count; j++)
                        {
                            // An existing entry is matched by name or by title, so a renamed
                            // upload is found again instead of duplicated.
                            if (mil[j].name == filename || mil[j].title == filename)
                            {
                                fileMi = mil[j];
                                break;
                            }
                        }
                    }
                }
                if (fileMi == null)
                {

                    AjouteDebug("chercheMediasPourCacheServeurSharePointOne create MediaItems: " + filename);
                    // New file rows take filename as their name, with type 1 and an empty title.
                    fileMi = await CreateMediaItems(rootMi.compteur, 1, 0, "", filename, 0, 0);
                }

                if (fileMi != null)
                {
                    if (fileMi != null)
                    {

                        var mediaFilename = root + "\\" + filename;
                        AjouteDebug("chercheMediasPourCacheServeurSharePointOne update thumbnail for: " + mediaFilename);

                        // updateThumbnail runs with user 0. It also saves the row with the sizes
                        // and duration it finds.
                        await updateThumbnail(fileMi, mediaFilename, 0);
                        await _journalModifRepository.FinChangementPourMediaItemAsync(0, 2, 0, fileMi.compteur, 4, "");
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("chercheMediasPourCacheServeurSharePointOne catch error: " + ex.Message);
            }
        }

        public async Task<MediaItems> CreateMediaItems(int level, int type, int dirType, string name, string filename, int duration, int encoded, string user = "")
        {
            try
            {
                // title takes the name argument and name takes filename. The two parameters are
                // swapped relative to their field names.
                MediaItems mei = new MediaItems
                {
                    level = level,
                    type = type,
                    dirType = dirType,
                    name = filename,
                    title = name,
                    duration = duration,
                    encoded = encoded,
                    sizex = 0,
                    sizey = 0,
                    subtype = ""
                };

                // Callers use the row returned by the repository, for example its compteur for
                // generated names. Any exception gives null.
                var mei1 = await _mediaItemRepository.CreateAsync(mei, user);
                return mei1;
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                AjouteDebug("createMediaItemsCE error=" + msg);
            }
            return null;
        }

        /// <summary>
        /// Runs the scanner executable with the command number as its only argument, and waits for
        /// it on the calling thread.
        /// </summary>
        private void startTVTCore(int com)
        {
            try
            {
                AjouteDebug("startTVTCore com=" + com.ToString());

                ProcessStartInfo start = new ProcessStartInfo();
                start.FileName = "TVTSchedulerScannerCore.exe";
                start.Arguments = com.ToString();
                string path1 = AppConfig.Configuration.BraraLinDir + "\\prive\\dotNET\\TVTSchedulerScanner\\TVTCore";


                // The working directory is the scanner folder, where
                // chercheMediasPourCacheServeurSharePoint writes the request XML and reads the
                // result XML.
                start.WorkingDirectory = path1;


                Process process = null;
                process = Process.Start(start);
                // The call blocks the thread: 1 s, then up to 1000 polls of 100 ms, which is about
                // 101 s in total. It then kills a scanner still running.
                Thread.Sleep(1000);
                if (process != null)
                {
                    for (int i = 0; i < 1000; i++)
                    {
                        if (process.HasExited)
                        {
                            AjouteDebug("startTVTCore end detected");

                            break;
                        }
                        Thread.Sleep(100);
                    }
                }
                if (process != null)
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                    // The process handle is closed whether the process exited or was killed.
                    process.Close();
                    process.Dispose();
                    process = null;
                }


                AjouteDebug("startTVTCore end");
            }
            catch (Exception ex)
            {
                AjouteDebug("startTVTCore catch error: " + ex.Message);
            }
        }


        /// <summary>
        /// Finishes a chunked upload. It validates both names, the extension and the detected type
        /// of the temp file, and checks write access on the target folder. When databaseID is set
        /// it also checks that item's path. It then hands over to createMediaItemAndBuildThumbnail
        /// with mustTranscode true. Any refusal or error returns null.
        /// </summary>
        public async Task<TvtAngMediaItem> UploadFileEnd(TVTUser myTVTUser,
            int dirID, int databaseID, string canvaId, string tempFilename, string destFilename)
        {
            if (MimeTypeHelper.validateString(tempFilename, false) == -1)
            {
                return null;
            }

            // A "complexFile:" name skips the string check here. It is validated after the prefix
            // is stripped.
            if (!destFilename.StartsWith("complexFile:") && MimeTypeHelper.validateString(destFilename, false) == -1)
            {
                return null;
            }

            // The extension test runs on the full destination name, prefix included.
            if (!MimeTypeHelper.CheckFileExtensionValid(destFilename))
            {
                AjouteDebug("UploadFileEnd not authorized (ext problem) for ID=" + dirID.ToString() + " name=" + destFilename + " temp=" + tempFilename);
                return null;
            }

            AjouteDebug("UploadFileEnd A4");
            try
            {
                AjouteDebug("UploadFileEnd A5");
                tempFilename = AppConfig.Configuration.mediasDir + "\\uploads\\" + tempFilename;

                var mimeType = MimeTypeHelper.GetMimeFromFile(tempFilename);
                AjouteDebug("UploadFileEnd mimeType=" + mimeType + " for temp=" + tempFilename);
                // The type detected from the temp file must fit what the destination name allows.
                if (!MimeTypeHelper.CheckMimeTypeValid(mimeType, destFilename))
                {
                    AjouteDebug("UploadFileEnd not authorized (mime Type problem) for ID=" + dirID.ToString() + " name=" + destFilename + " temp=" + tempFilename);
                    return null;
                }

                var origName = await getFullMediaItemName(dirID, "");
                origName = origName.TrimEnd('\\');
                // vérifier si droit d'accès associé

                var list = await verifyIfUserCanAccessMedia(myTVTUser, origName, 0, true, null);

                // Write access on the target folder is required. A refusal ends the upload with
                // the temp file left in place.
                if (list == null)
                {
                    AjouteDebug("UploadFileEnd not authorized for ID=" + dirID.ToString() + " name=" + origName);
                    return null;
                }
                if (databaseID != 0)
                {
                    // When an item is being replaced, its own path is checked for write access as
                    // well.
                    origName = await getFullMediaItemName(databaseID, "");
                    origName = origName.TrimEnd('\\');
                    // vérifier si droit d'accès associé

                    var list1 = await verifyIfUserCanAccessMedia(myTVTUser, origName, 0, true, null);

                    if (list1 == null)
                    {
                        AjouteDebug("UploadFileEnd not authorized for databaseID=" + databaseID.ToString() + " name=" + origName);
                        return null;
                    }
                }

                AjouteDebug("UploadFileEnd dirID=" + dirID.ToString() + " databaseID=" + databaseID.ToString() + " canvaId=" + canvaId + " tempFilename=" + tempFilename + " destFilename=" + destFilename);
                // postedFile is null here. The data comes from the temp file, passed as ChunkCopy.
                var res = await createMediaItemAndBuildThumbnail(myTVTUser, null, dirID, destFilename, tempFilename, databaseID, canvaId, true);
                AjouteDebug("UploadFileEnd SerializeObject=" + SerializationUtils.SerializeObject(res));
                return res;
            }
            catch (Exception ex)
            {
                AjouteDebug("UploadFileEnd Exception error:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Creates or reuses the media row and places the file. It then runs post-processing in a
        /// fixed order: thumbnail and size, optional encode job, parent dates, journal, spreadsheet
        /// export, client item and database notification. The data comes either from a finished
        /// temp file (ChunkCopy) or from postedFile.
        /// </summary>
        private async Task<TvtAngMediaItem> createMediaItemAndBuildThumbnail(TVTUser myTVTUser, IFormFile postedFile, int dirID, string file, string ChunkCopy, int databaseID, string canvaId, bool mustTranscode)
        {
            var res = "";
            AjouteDebug("createMediaItemAndBuildThumbnail dirID=" + dirID.ToString() + " file=" + file + " databaseID=" + databaseID.ToString() + "  canvaId=" + canvaId);

            try
            {
                // A dirID of 0 falls back to the user's video root. Users without one cannot
                // upload there.
                if (dirID == 0)
                {
                    if (myTVTUser.startingLevelVideos != 0)
                    {
                        dirID = myTVTUser.startingLevelVideos;
                        AjouteDebug("createMediaItemAndBuildThumbnail dirID from startingLevel=" + dirID.ToString());
                    }
                    else
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnail dirID=0 --> failed!");
                        return null;
                    }
                }

                var mtt = new List<TvtAngMediaItem>();

                // root is the folder path with a trailing separator. It is also the root given to
                // the returned client item.
                var root = await getFullMediaItemName(dirID, "");
                AjouteDebug("createMediaItemAndBuildThumbnail root=" + root);
                // vérifier si droit d'accès associé

                var list = await verifyIfUserCanAccessMedia(myTVTUser, root, 0, true, null);
                // Write access on the target folder is checked here with type 0. A refusal returns
                // null before any row is created.
                if (list == null)
                {
                    return null;
                }

                TvtAngMediaItem mt;
                var mustUpdate = false;
                var psdMode = false;
                MediaItems mi;
                if (databaseID != 0)
                {
                    // A replacement keeps the existing row, and its name decides where the file
                    // goes.
                    mi = await _mediaItemRepository.GetByIdAsync(databaseID);
                    if (mi == null)
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnail cannot get mi from DatabaseID=" + databaseID.ToString());
                        return null;
                    }
                    mi.putArgument();
                    // With a databaseID, the upload replaces that item's existing file under its
                    // current name.
                    file = mi.name;
                    // get full name for management
                    var name = await getFullMediaItemName(databaseID, mi.name);
                    name = name.TrimEnd('\\');
                    // vérifier si droit d'accès associé

                    var list1 = await verifyIfUserCanAccessMedia(myTVTUser, name, 0, true, mi);
                    // The replaced item's own path gets a write check, and the row itself is
                    // passed to the library service.
                    if (list1 == null)
                    {
                        return null;
                    }
                }
                else
                {
                    bool authorize = true;
                    if (file.StartsWith("complexFile:"))
                    {
                        // "complexFile:" is 12 characters. A name that fails validateString1, or
                        // valideNomDirectory when option bit 2 of bufVX[9] is clear, is stored
                        // under a generated ID name. The original name is kept in realName and
                        // title.
                        file = file.Substring(12);
                        // validateString1 returning 0 accepts the name. Any other value forces a
                        // generated name.
                        if (MimeTypeHelper.validateString1(file) == 0)
                        {
                            authorize = true;
                        }
                        else
                        {
                            authorize = false;
                        }
                    }
                    else
                    if (BitUtils.getBitFromValue(_configuration.MainOptions.bufVX[9], 2))
                    {
                        authorize = true;
                    }
                    else
                    {
                        authorize = MimeTypeHelper.valideNomDirectory(file);
                    }
                    if (!authorize)
                    {
                        // The row is created first, titled Nouveau Media with an empty name,
                        // because its compteur is needed to build the generated name.
                        mi = await CreateMediaItems(dirID, 1, 0, "Nouveau Media", "", 0, 0, myTVTUser.email);
                        if (mi == null)
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnail mei is null (1)!");
                            return null;
                        }
                        if (file.ToLower().Contains("_psd.png"))
                        {
                            psdMode = true;
                        }
                        // The uploaded name is kept as realName and title, so the client can still
                        // show it.
                        mi.realName = file;
                        mi.title = file;
                        var ext = file.LastIndexOf('.');
                        if (ext != -1)
                        {
                            if (psdMode)
                            {
                                // The generated name is "ID" + compteur + extension, so id 42 and
                                // "photo.JPG" give "ID42.JPG". PSD uploads always become
                                // "ID42_psd.png".
                                file = "ID" + mi.compteur.ToString() + "_psd.png";
                            }
                            else
                            {
                                file = "ID" + mi.compteur.ToString() + "." + file.Substring(ext + 1);
                            }
                        }
                        mi.name = file;
                        // mustUpdate makes sure the new name and realName are saved below.
                        mustUpdate = true;
                        AjouteDebug("createMediaItemAndBuildThumbnail cas1 title=" + mi.title + " name=" + mi.name);

                    }
                    else
                    {

                        if (file.ToLower().Contains("_psd.png"))
                        {
                            psdMode = true;
                        }
                        AjouteDebug($"createMediaItemAndBuildThumbnail calling FindByNameAsync('{file}', {dirID}, 1, includeArchived=false)");
                        // An existing non-archived file with the same name is returned as is.
                        // Nothing is written and the upload's temp file stays in place.
                        mi = await _mediaItemRepository.FindByNameAsync(file, dirID, 1, false);
                        AjouteDebug("createMediaItemAndBuildThumbnail FindByNameAsync result: " + (mi == null ? "NULL" : $"id={mi.compteur} name='{mi.name}' archived={mi.archived}"));
                        if (mi != null)
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnail MediaItems allready here!");
                            var m1 = await addMediaItem(myTVTUser, mi, root, 0, 0);

                            if (m1 != null)
                            {
                                mtt.Add(m1);
                            }
                            AjouteDebug("createMediaItemAndBuildThumbnail serialize:" + SerializationUtils.SerializeObject(mtt[0]));
                            return mtt[0];
                        }
                        AjouteDebug($"createMediaItemAndBuildThumbnail checking for archived file: name='{file}' dirID={dirID}");
                        var archivedMi = await _mediaItemRepository.FindByNameAsync(file, dirID, 1, true);
                        AjouteDebug("createMediaItemAndBuildThumbnail FindByNameAsync(includeArchived=true) result: " + (archivedMi == null ? "NULL" : $"id={archivedMi.compteur} name='{archivedMi.name}' archived={archivedMi.archived}"));
                        // An archived item with the same name forces ID naming, so the new file
                        // never overwrites the archived one on disk.
                        if (archivedMi != null && archivedMi.archived)
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnail archived file with same name exists, forcing ID mode");
                            mi = await CreateMediaItems(dirID, 1, 0, "Nouveau Media", "", 0, 0, myTVTUser.email);
                            if (mi == null)
                            {
                                AjouteDebug("createMediaItemAndBuildThumbnail mei is null (archived conflict)!");
                                return null;
                            }
                            mi.realName = file;
                            mi.title = file;
                            var ext = file.LastIndexOf('.');
                            if (ext != -1)
                            {
                                file = "ID" + mi.compteur.ToString() + "." + file.Substring(ext + 1);
                            }
                            mi.name = file;
                            mustUpdate = true;
                            AjouteDebug("createMediaItemAndBuildThumbnail cas archived conflict title=" + mi.title + " name=" + mi.name);
                        }
                        else
                        {
                            // A name that is new in the folder gets a row named after the file
                            // itself, with mustUpdate left false.
                            mi = await CreateMediaItems(dirID, 1, 0, "", file, 0, 0, myTVTUser.email);
                            if (mi == null)
                            {
                                AjouteDebug("createMediaItemAndBuildThumbnail mei is null!");
                                return null;
                            }
                            AjouteDebug("createMediaItemAndBuildThumbnail cas2 title=" + mi.title + " name=" + mi.name);
                        }
                    }
                }

                // A new, different canvaId is stored on the row. An empty one leaves the row as it
                // is.
                if (canvaId != "" && canvaId != mi.canvaId)
                {
                    mi.canvaId = canvaId;
                    mustUpdate = true;
                }

                if (mustUpdate)
                {
                    mi.author = myTVTUser.email;
                    mi.faitArgument();
                    AjouteDebug("createMediaItemAndBuildThumbnail mi.title=" + mi.title);

                    // The row is saved only when a generated name or a new canvaId changed it. It
                    // is read back only for the log line.
                    await _mediaItemRepository.UpdateAsync(mi, myTVTUser.Compteur, true);

                    var mi1 = await _mediaItemRepository.GetByIdAsync(mi.compteur);
                    if (mi1 != null)
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnail mi1.title=" + mi1.title);
                    }
                }



                // The physical path is always built under the videos root, whatever the folder
                // type.
                res = await getFullMediaItemName(dirID, file);
                if (res != "")
                {
                    // For example, folder a\b and file ID42.jpg give
                    // mediasDir\videos\a\b\ID42.jpg.
                    res = AppConfig.Configuration.mediasDir + "\\videos\\" + res;
                }
                else
                {
                    AjouteDebug("createMediaItemAndBuildThumbnail cannot get fullMediaItemName for dirId=" + dirID.ToString() + " file=" + file);
                    return null;
                }
                // Missing folders on the target path are created before the file is written.
                customIO.creeTousDirectory(res);
                AjouteDebug("createMediaItemAndBuildThumbnail path=" + res);

                // Any file already at the target is deleted first, because File.Move fails when
                // the destination exists.
                if (File.Exists(res))
                {
                    try
                    {
                        File.Delete(res);
                    }
                    catch
                    {

                    }
                }

                // écriture du fichier
                if (!string.IsNullOrEmpty(ChunkCopy))
                {
                    // A temp file from ChunkCopy is moved, not copied, so it no longer exists in
                    // the uploads folder afterwards.
                    if (psdMode)
                    {
                        // We save the PSD only
                        var psd = res.Replace("_psd.png", ".psd");
                        // The PSD is stored as the source file in a temp folder:
                        // "...\ID42_psd.png" becomes "...\temp\ID42.psd". A placeholder image
                        // takes the .png name until processing ends.
                        psd = Path.GetDirectoryName(psd) + "\\temp\\" + Path.GetFileName(psd);
                        AjouteDebug("createMediaItemAndBuildThumbnail PSD Move from " + ChunkCopy + " to " + psd);

                        if (File.Exists(psd))
                        {
                            try
                            {
                                File.Delete(psd);
                            }
                            catch
                            {

                            }
                        }
                        customIO.creeTousDirectory(psd);
                        // The PSD source replaces any earlier one of the same name in the temp
                        // folder.
                        File.Move(ChunkCopy, psd);

                        // thumb par défaut
                        var app1 = AppConfig.Configuration.applicationDir;
                        var defaultpsd = app1 + "\\psd_en_cours.png";
                        try
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnail copy default psd from " + defaultpsd + " to " + res);
                            // If the placeholder copy fails, the error is ignored and no file is
                            // left at res.
                            File.Copy(defaultpsd, res);
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnail Move from " + ChunkCopy + " to " + res);
                        File.Move(ChunkCopy, res);
                        AjouteDebug("createMediaItemAndBuildThumbnail file moved");
                    }
                }
                else
                {
                    if (psdMode)
                    {
                        // We save the PSD only
                        var psd = res.Replace("_psd.png", ".psd");
                        psd = Path.GetDirectoryName(psd) + "\\temp\\" + Path.GetFileName(psd);
                        AjouteDebug("createMediaItemAndBuildThumbnail PSD SaveAs " + psd);
                        if (File.Exists(psd))
                        {
                            try
                            {
                                File.Delete(psd);
                            }
                            catch
                            {
                            }
                        }
                        customIO.creeTousDirectory(psd);
                        using var stream = new FileStream(psd, FileMode.Create);
                        await postedFile.CopyToAsync(stream);
                        // thumb par défaut on marque "psd en cours de téléversement"
                        var app1 = AppConfig.Configuration.applicationDir;
                        var defaultpsd = app1 + "\\psd_en_cours.png";
                        try
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnail copy default psd from " + defaultpsd + " to " + res);
                            File.Copy(defaultpsd, res);
                        }
                        catch
                        {

                        }


                    }
                    else
                    {                        
                        // The using declaration closes the stream at the end of this block, so the
                        // file is complete before updateThumbnail reads it.
                        using var stream = new FileStream(res, FileMode.Create);
                        await postedFile.CopyToAsync(stream);
                    }
                }

                // calcul vignette et push video
                int idUser = myTVTUser.Compteur;

                AjouteDebug("createMediaItemAndBuildThumbnail user not null id=" + idUser.ToString());

                // PSD uploads are always queued for the background job. Other uploads are queued
                // only for .mp4 or .mov when an ancestor carries bit 262144.
                if (psdMode)
                {
                    mustTranscode = true;
                }
                else
                if (mustTranscode)
                {
                    // The extension test is exact, so .MP4 or .MOV is not queued.
                    var ext = Path.GetExtension(res);
                    AjouteDebug("!!!!! must transcode1=" + mustTranscode.ToString());
                    // encodage
                    if (ext == ".mp4" || ext == ".mov")
                    {
                        // The folder chain now decides mustTranscode: bit 262144 on the parent
                        // folder or on any ancestor.
                        mustTranscode = await chercherPropertyParent(2, mi.level);
                        if (mustTranscode)
                        {
                            if (ext == ".mov")
                            {
                                // .mov is renamed to .mp4 in both the row and on disk before the
                                // thumbnail pass, so later steps see .mp4.
                                mi.name = mi.name.Replace(".mov", ".mp4");
                                var final = res.Replace(".mov", ".mp4");
                                // The file on disk is renamed before the row is saved, so the two
                                // names match.
                                File.Move(res, final);
                                await _mediaItemRepository.UpdateAsync(mi, myTVTUser.Compteur, true);
                                res = final;
                                AjouteDebug("!!!!! mov detected res=" + res);
                            }
                            else // zenbetec s'il est super admin dans son directory pas d'encodage
                            {
                                // For these admins the stale "_original.mp4" is deleted so that it
                                // is recreated. If deletion throws, transcoding is cancelled.
                                var visios = testIfUserIsZenbeTecAdmin(myTVTUser);
                                if (visios)
                                {
                                    var mp4 = Path.GetDirectoryName(res) + "\\temp\\" + Path.GetFileNameWithoutExtension(res) + "_original.mp4";
                                    AjouteDebug("!!!!! createMediaItemAndBuildThumbnail for zenbetec admin, do not encode " + res);
                                    // on supprime le .mp4 elle sera bien recrée
                                    try
                                    {
                                        File.Delete(mp4);
                                    }
                                    catch
                                    {
                                        AjouteDebug("!!!!! must transcode ici2");
                                        mustTranscode = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            AjouteDebug("!!!!! must transcode ici3");
                        }
                    }
                    else
                    {
                        AjouteDebug("!!!!! must transcode ici1");
                        mustTranscode = false;
                    }
                }
                
                // The thumbnail and size are computed before the file is moved to the temp folder
                // for encoding, while it is still at res.
                await updateThumbnail(mi, res, idUser);
                AjouteDebug("!!!!! must transcode=" + mustTranscode.ToString());
                if (mustTranscode)
                {
                    AjouteDebug("createMediaItemAndBuildThumbnail inside mustTranscode == true");

                    // For example, res C:\M\videos\a\clip.mp4 gives
                    // C:\M\videos\a\temp\clip_original.mp4.
                    var final = Path.GetDirectoryName(res) + "\\temp\\" + Path.GetFileNameWithoutExtension(res) + "_original.mp4";

                    // A PSD is not moved. Its source already sits in the temp folder, and the
                    // placeholder stays at res.
                    if (!psdMode)
                    {
                        AjouteDebug("!!!!! createMediaItemAndBuildThumbnail mi.encoded = 2 res=" + res);
                        AjouteDebug("!!!!! createMediaItemAndBuildThumbnail final=" + final);
                        try
                        {
                            File.Delete(final);
                        }
                        catch
                        {
                        }

                        customIO.creeTousDirectory(final);
                        // The file is parked as "<name>_original.mp4". The job is created with
                        // res, the final name the encoder will produce.
                        File.Move(res, final);

                        AjouteDebug("createMediaItemAndBuildThumbnail file moved");
                    }
                    // demander au journalisationservice de repasser pour cette vidéo
                    int typeJob = 0;
                    // encoded = 2 marks the item as waiting for the encoding job.
                    mi.encoded = 2;
                    // The encode state is saved on its own before the job is queued with the final
                    // path.
                    await _mediaItemRepository.UpdateEncodedStatusAsync(mi.compteur, mi.encoded);
                    await _journalModifRepository.CreateNewJobAsync(mi.compteur, res, 4, "", 0, typeJob);
                }

                // rajouter la date de modification aux répertoires parents
                AjouteDebug("createMediaItemAndBuildThumbnail here");
                // The parent chain gets the current time as its modification date.
                await updateLastModifiedDateForDirectory(dirID, DateTime.Now, true);

                AjouteDebug("createMediaItemAndBuildThumbnail mei created id=" + mi.compteur.ToString());
                // terminer le journal
                await _journalModifRepository.FinChangementPourMediaItemAsync(0, 2, 0, mi.compteur, 4, myTVTUser.email);

                // A non-zero excelExport re-exports the spreadsheet on every upload to this item.
                if (mi.excelExport != 0)
                {
                    AjouteDebug("createMediaItemAndBuildThumbnail mi.excelExport=" + mi.excelExport.ToString());
                    await gereExcel(myTVTUser, mi);
                }


                mtt = new List<TvtAngMediaItem>();
                AjouteDebug("createMediaItemAndBuildThumbnail root=" + root);
                // Type 0 with notBase64 0: the fileUrl uses the videos root and no thumbnail is
                // embedded.
                var m2 = await addMediaItem(myTVTUser, mi, root, 0, 0);

                if (m2 != null)
                {
                    mtt.Add(m2);
                }



                // Only database replacements notify playlists. New uploads do not.
                if (databaseID != 0)
                {
                    // vérifier si la database est utilisée par une playlist
                    await cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs(databaseID);
                }


                mt = mtt[0];

                if (mt != null)
                {
                    return mt;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("createMediaItemAndBuildThumbnail Exception error:" + ex.Message);
            }
            return null;
        }


        /// <summary>
        /// Re-exports the item's spreadsheet according to excelExport. Mode 1 renders the range
        /// excelS1:excelS2 to a JPEG media. Mode 2 writes a list of single cells into a database
        /// XML, and mode 3 writes a whole range as columns into one. Targets come from excelName,
        /// and a missing target row is created when its folder is registered.
        /// </summary>
        private async Task gereExcel(TVTUser myTVTUser, MediaItems mi)
        {
            try
            {
                var origName = await getFullMediaItemName(mi.compteur, "");
                origName = origName.TrimEnd('\\');

                // The workbook is read from the item's file under the videos root.
                var name1 = AppConfig.Configuration.mediasDir + "\\videos\\" + origName;
                AjouteDebug("gereExcel name1=" + name1);
                if (!File.Exists(name1))
                {
                    AjouteDebug("gereExcel " + name1 + " doesn't exist!!");
                    return;
                }

                switch (mi.excelExport)
                {
                    case 1:// image jpg
                        var dest = mi.excelName;
                        AjouteDebug("gereExcel dest=" + dest);

                        // excelName is a TVTCloud URL, and both casings of "medias" are stripped.
                        // For example "TVTCloud:/medias/videos/a/b%20c.png" becomes "videos\a\b
                        // c.jpg" relative to mediasDir.
                        var dest1 = dest.Replace("TVTCloud:/medias/", "");
                        dest1 = dest1.Replace("TVTCloud:/Medias/", "");
                        dest1 = dest1.Replace('/', '\\');
                        dest1 = dest1.Replace("%20", " ");
                        AjouteDebug("gereExcel dest1 avant=" + dest1);
                        // Only the last dot counts, so a.b.png becomes a.b.jpg and a name without
                        // a dot gains .jpg.
                        int lindex = dest1.LastIndexOf('.');
                        if (lindex != -1)
                        {
                            var ext = dest1.Substring(lindex + 1);
                            AjouteDebug("gereExcel dest1 ext=" + ext);
                            if (ext != "jpg")
                            {
                                dest1 = dest1.Substring(0, lindex) + ".jpg";
                            }
                        }
                        else
                        {
                            dest1 = dest1 + ".jpg";
                        }
                        AjouteDebug("gereExcel dest1=" + dest1);



                        // dest1 keeps its storage segment, as in videos\a\b c.jpg, so dest2 is
                        // mediasDir\videos\a\b c.jpg.
                        var dest2 = AppConfig.Configuration.mediasDir + "\\" + dest1;
                        AjouteDebug("gereExcel dest2=" + dest2);

                        // On va transformer le xlsx en jpg.
                        if (mi.excelS1 == "" || mi.excelS2 == "")
                        {
                            // Both corners of the range are required. With either one missing,
                            // nothing is exported.
                            AjouteDebug("gereExcel start=" + mi.excelS1 + " end=" + mi.excelS2 + " : one is empty!!");
                            return;
                        }

                        AjouteDebug("MSEXcelToImage P1");
                        using (DevExpress.Spreadsheet.Workbook wk = new DevExpress.Spreadsheet.Workbook())
                        {
                            AjouteDebug("MSEXcelToImage P2");
                            // The source must load as xlsx. A failure ends in the outer catch with
                            // nothing written.
                            wk.LoadDocument(name1, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                            DevExpress.Spreadsheet.Worksheet worksheet = null;
                            if (mi.excelSheet != "")
                            {
                                if (wk.Worksheets.Count > 0)
                                {
                                    // The last sheet with the given name wins. An unknown or empty
                                    // name falls back to the active sheet.
                                    for (int k = 0; k < wk.Worksheets.Count; k++)
                                    {
                                        if (wk.Worksheets[k].Name == mi.excelSheet)
                                        {
                                            worksheet = wk.Worksheets[k];
                                        }
                                    }
                                }
                                if (worksheet == null)
                                {
                                    worksheet = wk.Worksheets.ActiveWorksheet;
                                }
                            }
                            else
                            {
                                worksheet = wk.Worksheets.ActiveWorksheet;
                            }

                            // A previous export is deleted first, so the new image replaces it.
                            if (File.Exists(dest2))
                            {
                                try
                                {
                                    File.Delete(dest2);
                                }
                                catch
                                {
                                }
                            }
                            customIO.creeTousDirectory(dest2);

                            // The range between the two stored cells, such as A1:D10, is written
                            // as a JPEG image.
                            worksheet.Range[mi.excelS1 + ":" + mi.excelS2].ExportToImage(dest2, DevExpress.Spreadsheet.ImageFileFormat.Jpg);

                            AjouteDebug("MSEXcelToImage P3");
                        }

                        MediaItems tmi = null;
                        // An existing media item is refreshed in place. Otherwise one is created
                        // under the parent folder, but only if that folder is registered.
                        var idn = await getIDFromName(dest1);
                        AjouteDebug("gereExcel dest1=" + dest1 + " idn=" + idn.ToString());
                        if (idn == 0)
                        {
                            var root = Path.GetDirectoryName(dest1);
                            var name = Path.GetFileName(dest1);
                            // The parent path keeps its storage segment, as in videos\a, which is
                            // the form getIDFromName expects.
                            idn = await getIDFromName(root);

                            AjouteDebug("gereExcel root=" + root + " idn=" + idn.ToString());
                            if (idn != 0)
                            {
                                // duration 30 sec
                                int duration = 30;
                                // New image rows get a duration of 30 * 1000 = 30000.
                                tmi = await CreateMediaItems(idn, 1, 0, "", name, duration * 1000, 0, myTVTUser.email);
                            }
                        }
                        else
                        {
                            tmi = await _mediaItemRepository.GetByIdAsync(idn);
                        }

                        if (tmi != null)
                        {
                            // The thumbnail pass also saves the new sizes on the row.
                            await updateThumbnail(tmi, dest2, myTVTUser.Compteur);

                            await _journalModifRepository.FinChangementPourMediaItemAsync(0, 2, 0, tmi.compteur, 4, myTVTUser.email);

                            await cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs(idn);
                        }
                        break;
                    case 2: // database xml
                        var dest1ter = mi.excelName;
                        AjouteDebug("gereExcel1 dest=" + dest1ter);
                        var dest1b = dest1ter.Replace("TVTCloud:/medias/", "");
                        dest1b = dest1b.Replace("TVTCloud:/Medias/", "");
                        dest1b = dest1b.Replace('/', '\\');
                        dest1b = dest1b.Replace("%20", " ");

                        // Same rule for XML: any extension other than xml is replaced, and a name
                        // without a dot gains .xml.
                        int lindexb = dest1b.LastIndexOf('.');
                        if (lindexb != -1)
                        {
                            var ext = dest1b.Substring(lindexb + 1);
                            if (ext != "xml")
                            {
                                dest1b = dest1b.Substring(0, lindexb) + ".xml";
                            }
                        }
                        else
                        {
                            dest1b = dest1b + ".xml";
                        }

                        AjouteDebug("gereExcel1 dest1=" + dest1b);

                        var dest2b = AppConfig.Configuration.mediasDir + "\\" + dest1b;
                        AjouteDebug("gereExcel1 dest2=" + dest2b);

                        // A missing target starts as a copy of databaseForExcelExport.xml from the
                        // application folder. Without that template, nothing is written.
                        if (!File.Exists(dest2b))
                        {
                            var defdb = AppConfig.Configuration.applicationDir + "\\databaseForExcelExport.xml";
                            AjouteDebug("gereExcel1 dest2 doesn't exist. defaultDatabase=" + defdb);
                            if (File.Exists(defdb))
                            {
                                customIO.creeTousDirectory(dest2b);
                                File.Copy(defdb, dest2b);
                            }
                            else
                            {
                                AjouteDebug("gereExcel1 defaultDatabas doesn't exist");
                            }
                        }

                        if (File.Exists(dest2b))
                        {
                            AjouteDebug("gereExcel1 P3");
                            // Opening its own Excel file then
                            var ls2 = new myXML();
                            // The result of loadMyXML replaces the empty instance. A null result
                            // skips the XML update.
                            ls2 = ls2.loadMyXML(dest2b);
                            // The template must hold at least two fields, but four fields are
                            // written below. A template with only two or three fields throws, and
                            // the catch at the end swallows it.
                            if (ls2 != null && ls2.fields != null && ls2.fields.Count >= 2)
                            {
                                // Old rows are cleared from every field before refilling, but the
                                // fields themselves are kept.
                                AjouteDebug("gereExcel1 P4");
                                // Opening its own Excel file then

                                if (ls2.fields[0].records.Count > 0)
                                {
                                    for (int i1 = 0; i1 < ls2.fields.Count; i1++)
                                    {
                                        ls2.fields[i1].records = new List<myRecord>();
                                    }
                                }
                                // An empty excelS1 saves the template with no rows.
                                if (mi.excelS1 != "")
                                {
                                    using (DevExpress.Spreadsheet.Workbook wk = new DevExpress.Spreadsheet.Workbook())
                                    {
                                        AjouteDebug("gereExcel1 P5");
                                        wk.LoadDocument(name1, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                                        DevExpress.Spreadsheet.Worksheet worksheet = null;
                                        if (mi.excelSheet != "")
                                        {
                                            if (wk.Worksheets.Count > 0)
                                            {
                                                for (int k = 0; k < wk.Worksheets.Count; k++)
                                                {
                                                    if (wk.Worksheets[k].Name == mi.excelSheet)
                                                    {
                                                        worksheet = wk.Worksheets[k];
                                                    }
                                                }
                                            }
                                            if (worksheet == null)
                                            {
                                                worksheet = wk.Worksheets.ActiveWorksheet;
                                            }
                                        }
                                        else
                                        {
                                            worksheet = wk.Worksheets.ActiveWorksheet;
                                        }


                                        // In this mode excelS1 is a ';' list of single cells. Each
                                        // non-empty cell adds one row: ID and number (1-based
                                        // position), the cell reference, and the displayed text.
                                        var cells = mi.excelS1.Split(';').ToList();
                                        if (cells != null && cells.Count > 0)
                                        {
                                            AjouteDebug("MSEXcelToValues cells.Count=" + cells.Count.ToString());
                                            for (int j1 = 0; j1 < cells.Count; j1++)
                                            {
                                                AjouteDebug("MSEXcelToValues cells[" + j1.ToString() + "]=" + cells[j1]);

                                                // Each entry is a cell reference, such as B2, read
                                                // from the chosen sheet.
                                                var c1 = worksheet.Cells[cells[j1]];

                                                if (!c1.Value.IsEmpty)
                                                {
                                                    var fie1 = new myRecord();
                                                    // The number is the 1-based position in the list, so
                                                    // empty cells leave gaps. For B2;C5;D7 with C5
                                                    // empty, the rows are numbered 1 and 3.
                                                    fie1.val = (j1 + 1).ToString();
                                                    ls2.fields[0].records.Add(fie1);
                                                    var fie2 = new myRecord();
                                                    fie2.val = (j1 + 1).ToString();
                                                    ls2.fields[1].records.Add(fie2);
                                                    var fie3 = new myRecord();
                                                    fie3.val = cells[j1];
                                                    ls2.fields[2].records.Add(fie3);
                                                    var fie4 = new myRecord();
                                                    fie4.val = c1.DisplayText;
                                                    ls2.fields[3].records.Add(fie4);
                                                }

                                            }
                                        }

                                    }
                                }
                                // The XML is saved whether or not the workbook was read.
                                ls2.saveMyXML(dest2b, false, false);

                            }
                            var fn1 = AppConfig.Configuration.mediasDir + "\\misc\\";
                            // dest2b is assumed to lie under mediasDir\misc. Stripping that prefix
                            // gives "databases\..." for getIDFromName.
                            dest2 = dest2b.Substring(fn1.Length);
                            // The path below misc, such as databases\x\y.xml, keeps the databases
                            // segment and is looked up as a type 5 item.
                            idn = await getIDFromName(dest2);
                            if (idn == 0)
                            {
                                dest1 = Path.GetDirectoryName(dest2);
                                var name = Path.GetFileName(dest2);
                                idn = await getIDFromName(dest1);
                                AjouteDebug("gereExcel1 root=" + dest1 + " idn=" + idn.ToString() + " name=" + name);

                                if (idn != 0)
                                {
                                    // A missing row is created as type 5 with the file name. No
                                    // thumbnail or notification follows.
                                    await CreateMediaItems(idn, 5, 0, "", name, 0, 0, myTVTUser.email);
                                }

                            }
                        }
                        break;
                    case 3:// database xml vertical

                        var dest1bis = mi.excelName;
                        var dest1bbis = dest1bis.Replace("TVTCloud:/medias/", "");
                        dest1bbis = dest1bbis.Replace("TVTCloud:/Medias/", "");
                        dest1bbis = dest1bbis.Replace('/', '\\');
                        dest1bbis = dest1bbis.Replace("%20", " ");

                        int lindexbis = dest1bbis.LastIndexOf('.');
                        if (lindexbis != -1)
                        {
                            var ext = dest1bbis.Substring(lindexbis + 1);
                            if (ext != "xml")
                            {
                                dest1bbis = dest1bbis.Substring(0, lindexbis) + ".xml";
                            }
                        }
                        else
                        {
                            dest1bbis = dest1bbis + ".xml";
                        }

                        AjouteDebug("gereExcel2 dest1=" + dest1bbis);

                        var dest2bbis = AppConfig.Configuration.mediasDir + "\\" + dest1bbis;
                        AjouteDebug("gereExcel2 dest2=" + dest2bbis);

                        if (!File.Exists(dest2bbis))
                        {
                            var defdb = AppConfig.Configuration.applicationDir + "\\databaseForExcelExport.xml";
                            AjouteDebug("gereExcel2 dest2 doesn't exist. defaultDatabase=" + defdb);
                            if (File.Exists(defdb))
                            {
                                customIO.creeTousDirectory(dest2bbis);
                                File.Copy(defdb, dest2bbis);
                            }
                            else
                            {
                                AjouteDebug("gereExcel2 defaultDatabas doesn't exist");
                            }
                        }

                        if (File.Exists(dest2bbis))
                        {
                            AjouteDebug("gereExcel2 P3");
                            // Opening its own Excel file then
                            var ls2 = new myXML();
                            ls2 = ls2.loadMyXML(dest2bbis);
                            // A template with fewer than two fields is only logged and not saved.
                            // The id lookup below still runs.
                            if (ls2 == null || ls2.fields == null || ls2.fields.Count < 2)
                            {
                                if (ls2 == null)
                                {
                                    AjouteDebug("gereExcel2 P3 erreur null");
                                }
                                else
                                {
                                    AjouteDebug("gereExcel P3 erreur " + SerializationUtils.SerializeObject(ls2));
                                }
                            }
                            else
                            if (ls2 != null && ls2.fields != null && ls2.fields.Count >= 2)
                            {
                                AjouteDebug("gereExcel2 P4");
                                // remove all field had and records (keep first field = N°+1 ID)
                                if (ls2.fields[0].records.Count > 0)
                                {
                                    for (int i1 = 0; i1 < ls2.fields.Count; i1++)
                                    {
                                        ls2.fields[i1].records = new List<myRecord>();
                                    }
                                }
                                // remove all the pending fields, but keep the first two ones
                                for (int i1 = ls2.fields.Count - 1; i1 >= 2; i1--)
                                {
                                    // Only the first two fields, ID and number, are kept. One
                                    // field per range column is added back below.
                                    ls2.fields.RemoveAt(i1);
                                }
                                // get the excel file and browse it to manage the page again
                                if (mi.excelS1 != "" && mi.excelS2 != "")
                                {
                                    AjouteDebug("gereExcel2 mi.excelS1=" + mi.excelS1 + " mi.excelS2=" + mi.excelS2);
                                    using (DevExpress.Spreadsheet.Workbook wk = new DevExpress.Spreadsheet.Workbook())
                                    {
                                        AjouteDebug("gereExcel2 P5");
                                        wk.LoadDocument(name1, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                                        DevExpress.Spreadsheet.Worksheet worksheet = null;
                                        if (mi.excelSheet != "")
                                        {
                                            if (wk.Worksheets.Count > 0)
                                            {
                                                for (int k = 0; k < wk.Worksheets.Count; k++)
                                                {
                                                    if (wk.Worksheets[k].Name == mi.excelSheet)
                                                    {
                                                        worksheet = wk.Worksheets[k];
                                                    }
                                                }
                                            }
                                            if (worksheet == null)
                                            {
                                                worksheet = wk.Worksheets.ActiveWorksheet;
                                            }
                                        }
                                        else
                                        {
                                            worksheet = wk.Worksheets.ActiveWorksheet;
                                        }

                                        // The range is taken from the chosen sheet. Its row and
                                        // column counts drive the loops below.
                                        var c1 = worksheet[mi.excelS1 + ":" + mi.excelS2];

                                        AjouteDebug("gereExcel2 P6");
                                        // prendre la cellule range et l'analyser est plus simple
                                        var nbreCols = c1.ColumnCount;
                                        int nbreRows = c1.RowCount;
                                        AjouteDebug("gereExcel2 nbreCols=" + nbreCols.ToString() + " nbreRows=" + nbreRows.ToString());
                                        for (int j1 = 0; j1 < nbreCols; j1++)
                                        {
                                            var field = new myField();
                                            // Columns are named C1, C2 and so on by position, not
                                            // by the sheet's headers.
                                            field.Name = "C" + (j1 + 1).ToString();
                                            ls2.fields.Add(field);
                                        }
                                        // Each range row becomes one record. For example A1:C2
                                        // gives two rows of ID and number plus three text columns.
                                        for (int j1 = 0; j1 < nbreRows; j1++)
                                        {
                                            {
                                                var fie1 = new myRecord();
                                                fie1.val = (j1 + 1).ToString();
                                                ls2.fields[0].records.Add(fie1); // ID
                                                var fie2 = new myRecord();
                                                fie2.val = (j1 + 1).ToString();
                                                ls2.fields[1].records.Add(fie2); // N°

                                                for (int j2 = 0; j2 < nbreCols; j2++)
                                                {
                                                    var fie3 = new myRecord();
                                                    // DisplayText stores the cell's text as shown, not
                                                    // its raw value.
                                                    fie3.val = c1[j1, j2].DisplayText;// valeur
                                                    ls2.fields[2 + j2].records.Add(fie3);
                                                }
                                            }

                                        }

                                    }
                                }
                                // The XML is saved even when excelS1 or excelS2 is empty, leaving
                                // the two base fields with no rows.
                                ls2.saveMyXML(dest2bbis, false, false);

                            }
                            var fn1 = AppConfig.Configuration.mediasDir + "\\misc\\";
                            dest2 = dest2bbis.Substring(fn1.Length);
                            idn = await getIDFromName(dest2);
                            if (idn == 0)
                            {
                                dest1 = Path.GetDirectoryName(dest2);
                                var name = Path.GetFileName(dest2);
                                idn = await getIDFromName(dest1);
                                AjouteDebug("gereExcel1 root=" + dest1 + " idn=" + idn.ToString() + " name=" + name);

                                if (idn != 0)
                                {
                                    await CreateMediaItems(idn, 5, 0, "", name, 0, 0, myTVTUser.email);
                                }

                            }
                            else
                            {
                                AjouteDebug("gereExcel idn=" + idn.ToString());
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("gereExcel Exception error:" + ex.Message);
            }
        }

        private bool testIfUserIsZenbeTecAdmin(TVTUser myTVTUser)
        {
            try
            {
                AjouteDebug("testIfUserIsZenbeTecAdmin right:" + myTVTUser.R.rights[41] + " email=" + myTVTUser.email);
                // This is true for rights[41] admins whose email domain matches. On one configured
                // media host it is true for every user.
                if (myTVTUser.R.rights[41] != 0)
                {
                    if (myTVTUser.email.Contains("@zenbetec.fr"))
                    {
                        AjouteDebug("testIfUserIsZenbeTecAdmin return true");
                        return true;
                    }
                }
                var mediaURL = AppConfig.Configuration.mediasURL.ToLower();
                if (mediaURL.Contains("norraro.zenbetec.fr"))
                {
                    AjouteDebug("testIfUserIsZenbeTecAdmin return true même pour un utilisateur normal");
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a null email or configuration, gives false.
                if (ex.Message != null)
                {
                    AjouteDebug("testIfUserIsZenbeTecAdmin error:" + ex.Message);
                }
            }
            return false;
        }

        // Ajoute un ID à une liste s'il n'existe pas déjà
        private List<int> ajouteAListeMDB(int id, List<int> devices)
        {
            // This keeps ids unique in insertion order, so each database is notified once.
            if (devices.Count == 0)
            {
                devices.Add(id);
            }
            else
            {

                // Membership is a linear scan, so the list keeps first-seen order. It is changed
                // in place and also returned.
                var device = devices.Any(cus => cus == id);
                if (!device)
                {
                    devices.Add(id);
                }

            }
            return devices;
        }

        private async Task cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs(int mediaId)
        {
            try
            {
                // Every database entry that uses the media is collected.
                var tmds = await _mediaItemDatabaseRepository.GetTVTMediasDatabasesAsync(mediaId, 0, 1);

                // Each returned entry links the media to one database. A media used three times in
                // database 9 and once in 14 yields the list 9, 14.
                if (tmds != null && tmds.Count > 0)
                {
                    AjouteDebug("cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs must update playlists");

                    var lsm = new List<int>();
                    for (int i = 0; i < tmds.Count; i++)
                    {
                        lsm = ajouteAListeMDB(tmds[i].dataBaseId, lsm);
                    }

                    // Notification runs once per distinct database.
                    await avertiDiffuseurDeChangementDansPlaylists(lsm);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs error:" + ex.Message);
            }
        }

        private async Task avertiDiffuseurDeChangementDansPlaylists(List<int> playlistIds)
        {
            try
            {
                if (playlistIds == null || playlistIds.Count == 0)
                {
                    return;
                }
                AjouteDebug("avertiDiffuseurDeChangementDansPlaylists count=" + playlistIds.Count.ToString());
                for (int j = 0; j < playlistIds.Count; j++)
                {
                    var databaseID = playlistIds[j];
                    // Each database XML is saved again, which bumps its counter, and the new var5
                    // value is sent. An unparsable var5 sends 0.
                    if (databaseID != 0)
                    {
                        // on lit le Excel de la database, on change son edit pour qu'il sache qu'il y a de la mise à jour
                        var name = await getFullMediaItemName(databaseID, "");
                        name = name.TrimEnd('\\');
                        AjouteDebug("avertiDiffuseurDeChangementDansPlaylists name=" + name);
                        // The database file is read from mediasDir\misc\Databases plus the item's
                        // relative path.
                        var name1 = AppConfig.Configuration.mediasDir + "\\misc\\Databases\\" + name;
                        // A database whose file is missing is skipped without a log entry.
                        if (File.Exists(name1))
                        {
                            myXML ls1 = new myXML();
                            ls1 = ls1.loadMyXML(name1);
                            if (ls1 != null)
                            {                                
                                ls1.saveMyXML(name1, false, false);  // incrémente le counter


                                int count = 0;
                                try
                                {
                                    count = int.Parse(ls1.var5);
                                }
                                catch
                                {

                                }
                                AjouteDebug("avertiDiffuseurDeChangementDansPlaylists count=" + count.ToString());
                                await sendCommandEveryWhereMasterDbUpdateCounters(databaseID, count, 0);

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("avertiDiffuseurDeChangementDansPlaylists error:" + ex.Message);
            }
        }

        private async Task sendCommandEveryWhereMasterDbUpdateCounters(int id, int count, int firstId)
        {
        }
    }

}
