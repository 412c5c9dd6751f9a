/*
 * Resolves media-tree items between numeric ids and backslash paths, decides whether a user may
 * read or write a path, and turns MediaItems rows into TvtAngMediaItem entries for listings,
 * searches and property panels. Most public methods first call getFullMediaItemName to turn an id
 * into a relative path, then verifyIfUserCanAccessMedia to gate it, and build every returned entry
 * through addMediaItem. Uploads go through createMediaItemAndBuildThumbnail in a fixed order:
 * place the file, call updateThumbnail, queue any transcode job, stamp parent directories, journal
 * the change, run any Excel export, then notify playlists. Directory paths are shared through a
 * cache, and getMediasFromUserId can write into the caller's rights array.
 */
using System.Globalization;
using DevExpress.Spreadsheet;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Info;
using NorraRia.Datas.Common.Medias.Interfaces;
using NorraRia.Datas.Common.Middleware.Caching;
using NorraRia.Datas.Common.Middleware.Medias.Interfaces;
using NorraRia.Datas.Common.Utilities;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.JournalModif.Interfaces;
using NorraRia.Datas.Databases.Medias.Interfaces;
using NorraRia.Datas.Databases.Users.Interfaces;
using NorraRia.Models.Medias;
using NorraRia.Models.Users;
using QuaviZo.sources;

namespace NorraRia.Datas.Common.Middleware.Medias.Implementations
{
    /// <summary>
    /// Implements IMediaService over the repositories, configuration and helper services injected
    /// in the constructor. Every field is readonly. State that outlives a call sits only in the
    /// cache service, which holds directory paths, and in objects the caller passes in, such as the
    /// user whose rights array getMediasFromUserId may extend.
    /// </summary>
    public class MediaService : IMediaService
    {
        private readonly IMediaItemRepository _mediaItemRepository;
        private readonly IJournalModifRepository _journalModifRepository;
        private readonly IMediaItemDatabaseRepository _mediaItemDatabaseRepository;
        private readonly IBraraLinConfiguration _configuration;
        private readonly ITVTUserRepository _userRepo;
        private readonly ILogger<MediaService> _logger;
        private readonly ICacheService _cacheService;
        private readonly IThumbnailService _thumbnailService;
        private readonly IMediaInfoService _mediaInfoService;
        /// <summary>
        /// Name of the cache bucket where getFullMediaItemName keeps directory paths keyed by
        /// directory id. Only calls with an empty file name read or fill it. This class never
        /// removes or refreshes an entry, so a directory renamed or moved after caching keeps its
        /// old path here.
        /// </summary>
        private const string CacheName = "MediaPaths";

        /// <summary>
        /// Returns null to refuse and a list to allow; callers only test for null. type 0 checks
        /// the video tree, and types 5, 15, 16, 17 and 28 check the database tree. Any other type
        /// builds no directory list and is refused when it reaches the done test. An allowed list
        /// is empty when a prefix rule allowed the path, holds mis when that row matched directly,
        /// or holds the rows walked from the root down to, but not including, the first authorized
        /// directory. admin adds an extra test on the database branch only.
        /// </summary>
        public async Task<List<MediaItems?>?> verifyIfUserCanAccessMedia(TVTUser myTVTUser, string name, int type, bool modeWrite, MediaItems? mis, bool admin = false)
        {
            // Trailing separators are removed so the split below yields no empty last segment;
            // "Shop\Promo\" and "Shop\Promo" then resolve the same way.
            name = name.TrimEnd('\\');

            AjouteDebug("verifyIfUserCanAccessMedia searching name=" + name + " type=" + type.ToString() + " modeWrite=" + modeWrite.ToString() + " user:" + myTVTUser.Name + " " + myTVTUser.email);
            // res is what an allowed call returns. UserDirs collects the directories the user may
            // enter, each flagged for write access. startRight is the offset of the current block
            // of slots in R.rights.
            List<MediaItems?>? res = new List<MediaItems?>();
            List<UserDir> UserDirs = new List<UserDir>();
            int startRight = 0;

            try
            {
                bool b = false;
                int mediaType = 0;
                int startingLevel = 0;
                bool done = false;
                int temp = 0;
                string temps;
                switch (type)
                {
                    case 0:
                        // Bit 20 of webAccessRights, as read by BitUtils.getBitFromValue, is
                        // needed for any access to the video tree. Without it both reads and
                        // writes are refused before the path is looked at.
                        b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                        if (!b)
                        {
                            AjouteDebug("verifyIfUserCanAccessMedia user cannot use media " + name + " for user " + myTVTUser.email);
                            return null;
                        }

                        // With bit 21 set, the video tree is read-only for this user. A read goes
                        // on to the path tests, while any write is refused here whatever the path.
                        b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 21);
                        if (b)
                        {
                            if (modeWrite)
                            {
                                AjouteDebug("verifyIfUserCanAccessMedia user cannot modify media " + name + " for user " + myTVTUser.email);
                                return null;
                            }
                        }

                        b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 1);
                        AjouteDebug("verifyIfUserCanAccessMedia P1");
                        AjouteDebug("verifyIfUserCanAccessMedia P2");
                        // Shared defaults are readable by anyone who passed the bit tests. A write
                        // needs the user's video starting level to equal the id that getIDFromName
                        // returns for the defaults folder, so only a user rooted exactly at that
                        // folder may change its contents.
                        if (name.StartsWith("_default\\", StringComparison.OrdinalIgnoreCase))
                        {
                            if (modeWrite)
                            {
                                int id = await getIDFromName("videos\\_default");
                                temp = id;
                                AjouteDebug("v.tvtUser.startingLevelVideos=" + myTVTUser.startingLevelVideos.ToString() + "   videos\\_default level=" + temp.ToString());
                                if (myTVTUser.startingLevelVideos != temp)
                                {
                                    return null;
                                }
                            }

                            // An empty list means the path was allowed by a prefix rule, with no
                            // chain of rows to report.
                            return res;
                        }

                        // Anything under _users is readable. Writing needs the user's own folder
                        // or a starting video level equal to the _users id.
                        if (name.StartsWith("_users\\", StringComparison.OrdinalIgnoreCase))
                        {
                            // Appending a separator to name makes the own-folder test match whole
                            // segments only. With Compteur 42, both "_users\42" and
                            // "_users\42\a.jpg" start with "_users\42\". "_users\420\a.jpg" does
                            // not, and falls back to the starting-level test.
                            if (modeWrite && !(name + "\\").StartsWith("_users\\" + myTVTUser.Compteur + "\\", StringComparison.OrdinalIgnoreCase))
                            {
                                int id = await getIDFromName("videos\\_users");
                                if (myTVTUser.startingLevelVideos != id)
                                {
                                    return null;
                                }
                            }

                            return res;
                        }

                        AjouteDebug("verifyIfUserCanAccessMedia P3");

                        // Same rule as the defaults folder: everyone reads, but only a user whose
                        // video starting level equals the id of the evaluation folder under videos
                        // may write.
                        if (name.StartsWith("EVAL\\", StringComparison.OrdinalIgnoreCase))
                        {
                            AjouteDebug("trouvé EVAL\\");
                            if (modeWrite)
                            {
                                int id = await getIDFromName("videos\\Eval");
                                temp = id;
                                AjouteDebug("v.tvtUser.startingLevelVideos=" + myTVTUser.startingLevelVideos.ToString() + "   videos\\Eval=" + temp.ToString());
                                if (myTVTUser.startingLevelVideos != temp)
                                {
                                    return null;
                                }
                            }

                            return res;
                        }

                        AjouteDebug("verifyIfUserCanAccessMedia P4");

                        // The demo folder follows the same read-all, write-at-root rule, checked
                        // against the id of the demo folder under videos.
                        if (name.StartsWith("DEMO\\", StringComparison.OrdinalIgnoreCase))
                        {
                            if (modeWrite)
                            {
                                int id = await getIDFromName("videos\\DEMO");
                                temp = id;
                                AjouteDebug("v.tvtUser.startingLevelVideos=" + myTVTUser.startingLevelVideos.ToString() + "   videos\\DEMO=" + temp.ToString());
                                if (myTVTUser.startingLevelVideos != temp)
                                {
                                    return null;
                                }
                            }

                            return res;
                        }

                        AjouteDebug("verifyIfUserCanAccessMedia P5");

                        // The GD and Dalletor trees are readable by everyone. A write falls
                        // through to the normal folder check.
                        if (name.StartsWith("GD\\", StringComparison.OrdinalIgnoreCase))
                        {
                            // Only reads return here. A write goes on through the remaining prefix
                            // tests and the directory walk, so it succeeds only when an authorized
                            // directory lies on the path.
                            if (!modeWrite)
                            {
                                return res;
                            }
                        }

                        AjouteDebug("verifyIfUserCanAccessMedia P6");

                        if (name.StartsWith("Dalletor\\", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!modeWrite)
                            {
                                return res;
                            }
                        }

                        // From here on, the path must fall inside a directory granted to the user.
                        // A user with no video starting level has no such directory and is refused
                        // before any lookup.
                        mediaType = 1;
                        startingLevel = myTVTUser.startingLevelVideos;
                        if (startingLevel == 0)
                        {
                            return null;
                        }

                        // Extra read-only areas apply only when the configured media URL names one
                        // particular host and the user's starting level is neither of two fixed
                        // folder ids. Users rooted at either of those ids skip these rules and go
                        // straight to the directory walk.
                        temps = AppConfig.Configuration.mediasURL.ToLower();
                        if (temps.Contains("norvanix.braralin.example"))
                        {
                            if (startingLevel != 55459 && startingLevel != 422989)
                            {
                                AjouteDebug("verifyIfUserCanAccessMedia A1 name=" + name);
                                // A shared national folder these users may read but not write.
                                // Writes fall through to the directory walk.
                                if (name.StartsWith("NORVANIX\\000 - NORVANIX_National", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (!modeWrite)
                                    {
                                        return res;
                                    }
                                }

                                // Every path under the admin documents folder is settled in this
                                // block and never reaches the directory walk. Three fixed accounts
                                // may read all of it. Other users with a nonzero rights[41] may
                                // read only its _docs subfolder. Every write, and every other
                                // read, ends at the null return at the end of this block.
                                if (name.StartsWith("NORVANIX\\_docs_admin", StringComparison.OrdinalIgnoreCase))
                                {
                                    AjouteDebug("verifyIfUserCanAccessMedia A2");
                                    // The email is lower-cased before each comparison, so the
                                    // account match ignores case.
                                    if (myTVTUser.email.ToLower() == "norvanix@braralin.example" || myTVTUser.email.ToLower() == "ikeaj@braralin.example" || myTVTUser.email.ToLower() == "ikead@braralin.example")
                                    {
                                        AjouteDebug("verifyIfUserCanAccessMedia A3");
                                        if (!modeWrite)
                                        {
                                            AjouteDebug("verifyIfUserCanAccessMedia A4");
                                            return res;
                                        }
                                    }
                                    else
                                    {
                                        AjouteDebug("verifyIfUserCanAccessMedia A5");
                                        if (myTVTUser.R.rights[41] != 0)
                                        {
                                            AjouteDebug("verifyIfUserCanAccessMedia A6");
                                            if (name.StartsWith("NORVANIX\\_docs_admin\\_docs", StringComparison.OrdinalIgnoreCase))
                                            {
                                                AjouteDebug("verifyIfUserCanAccessMedia A7");
                                                if (!modeWrite)
                                                {
                                                    AjouteDebug("verifyIfUserCanAccessMedia A8");
                                                    return res;
                                                }
                                            }
                                        }

                                        AjouteDebug("verifyIfUserCanAccessMedia A9");
                                    }

                                    return null;
                                }

                                // A second national folder, again opened for reading only through
                                // this shortcut.
                                if (name.StartsWith("NORVANIX-DANEMARK\\IKEADM__National", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (!modeWrite)
                                    {
                                        return res;
                                    }
                                }
                            }
                        }

                        // The video starting level is always the first authorized directory and
                        // always grants write access. Anything at or below the user's root is
                        // therefore writable unless bit 21 already stopped writes.
                        UserDir? ud = new UserDir();
                        ud.Id = startingLevel;
                        ud.WriteAccess = true;
                        UserDirs.Add(ud);

                        // Reads five slots of R.rights at 480, 482, 484, 486 and 488, since n
                        // steps by 2. Each nonzero slot is a directory id granted to the user,
                        // read-only unless the row below says otherwise.
                        startRight = 480;
                        for (int n = 0; n < 10; n += 2)
                        {
                            int wl = myTVTUser.R.rights[startRight + n];
                            if (wl != 0)
                            {
                                ud = new UserDir();
                                ud.Id = wl;
                                ud.WriteAccess = false;
                                // The directory row decides write access. var1 bit 4096 grants it
                                // to everyone; then an entry in _slRightL for this user overrides
                                // it, where _right 0 means write and any other value means
                                // read-only. The loop does not stop at the first match, so the
                                // last entry for the user wins. A missing row still adds the slot,
                                // read-only.
                                MediaItems? mi = await _mediaItemRepository.GetByIdAsync(wl);
                                if (mi != null)
                                {
                                    // putArgument is always called before var1 or _slRightL is
                                    // read, as in every method of this class that uses those
                                    // fields.
                                    mi.putArgument();
                                    if ((mi.var1 & 4096) == 4096)
                                    {
                                        ud.WriteAccess = true;
                                    }

                                    if (mi._slRightL != null && mi._slRightL.Count > 0)
                                    {
                                        // Rights entries are matched against the family account
                                        // when familyCounter is set, otherwise against the user's
                                        // own id. addMediaItem uses the same rule for allowAll.
                                        int focus = myTVTUser.Compteur;
                                        if (myTVTUser.familyCounter != 0)
                                        {
                                            focus = myTVTUser.familyCounter;
                                        }

                                        for (int i = 0; i < mi._slRightL.Count; i++)
                                        {
                                            if (mi._slRightL[i]._userID == focus)
                                            {
                                                if (mi._slRightL[i]._right == 0)
                                                {
                                                    ud.WriteAccess = true;
                                                }
                                                else
                                                {
                                                    ud.WriteAccess = false;
                                                }
                                            }

                                        }
                                    }

                                }

                                UserDirs.Add(ud);
                            }
                        }

                        // Up to three inherited directory ids are added, each read-only. Zero
                        // marks an unused inheritance slot.
                        if (myTVTUser.authorizeMediasDirectoryId1Herited != 0)
                        {
                            ud = new UserDir();
                            ud.Id = myTVTUser.authorizeMediasDirectoryId1Herited;
                            ud.WriteAccess = false;
                            UserDirs.Add(ud);
                        }

                        if (myTVTUser.authorizeMediasDirectoryId2Herited != 0)
                        {
                            ud = new UserDir();
                            ud.Id = myTVTUser.authorizeMediasDirectoryId2Herited;
                            ud.WriteAccess = false;
                            UserDirs.Add(ud);
                        }

                        if (myTVTUser.authorizeMediasDirectoryId3Herited != 0)
                        {
                            ud = new UserDir();
                            ud.Id = myTVTUser.authorizeMediasDirectoryId3Herited;
                            ud.WriteAccess = false;
                            UserDirs.Add(ud);
                        }

                        // done tells the code after the switch that a supported type filled
                        // UserDirs. Any other type leaves it false and is refused there.
                        done = true;
                        break;
                    case 5:
                    case 15:
                    case 16:
                    case 17:
                    case 28:
                        // For an admin request, the low four bits of webAccessval1 must be 0 or 1.
                        // For example, webAccessval1 0x25 gives 5 and is refused, while 0x21 gives
                        // 1 and passes.
                        if (admin == true)
                        {
                            if ((myTVTUser.webAccessval1 & 15) != 1 && (myTVTUser.webAccessval1 & 15) != 0)
                            {
                                AjouteDebug("verifyIfUserCanAccessMedia user cannot get admin access to database for user " + myTVTUser.email);
                                return null;
                            }
                        }

                        // Bit 1 of webAccessRights gates every database access, read or write.
                        b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 1);
                        if (!b)
                        {
                            AjouteDebug("verifyIfUserCanAccessMedia user cannot access database for user " + myTVTUser.email);
                            return null;
                        }

                        // Database defaults follow the same pattern as the video ones. The test
                        // compares startingLevelDatabase against the id getIDFromName returns for
                        // the databases defaults folder, which it looks up as type 5.
                        if (name.StartsWith("_default\\", StringComparison.OrdinalIgnoreCase))
                        {
                            if (modeWrite)
                            {
                                int id = await getIDFromName("databases\\_default");
                                temp = id;
                                AjouteDebug("verifyIfUserCanAccessMedia  v.tvtUser.startingLevelDatabase=" + myTVTUser.startingLevelDatabase.ToString() + "   databases\\_default=" + temp.ToString());
                                if (myTVTUser.startingLevelDatabase != temp)
                                {
                                    return null;
                                }
                            }

                            return res;
                        }

                        // These read shortcuts test the lower-cased path with Contains, so the
                        // marker may sit at any depth: "Region\_rubriques\x.xml" matches as well
                        // as "_rubriques\x.xml". Writes always fall through to the later tests.
                        if (name.ToLower().Contains("_rubriques") && !modeWrite)
                        {
                            return res;
                        }

                        if (name.ToLower().Contains("DIFFUSIONS_BURALISTES".ToLower()) && !modeWrite)
                        {
                            return res;
                        }

                        if (name.ToLower().Contains("Diffusions_Automatiques".ToLower()) && !modeWrite)
                        {
                            return res;
                        }

                        if (name.ToLower().Contains("_misc\\offdays\\") && !modeWrite)
                        {
                            return res;
                        }

                        // Template folders are readable wherever they appear in the path; writes
                        // go on to the profile tests and the directory walk.
                        if (name.ToLower().Contains("_modeles\\"))
                        {
                            if (!modeWrite)
                            {
                                return res;
                            }
                        }

                        // The low four bits of webAccessval1 select a profile. Profile 5 needs bit
                        // 19 for any database access, profile 4 needs it only to write, and every
                        // other profile skips this test.
                        if ((myTVTUser.webAccessval1 & 15) == 5)
                        {
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 19);
                            if (!b)
                            {
                                AjouteDebug("verifyIfUserCanAccessMedia user cannot access database1 for user " + myTVTUser.email);
                                return null;
                            }
                        }

                        if ((myTVTUser.webAccessval1 & 15) == 4)
                        {
                            if (modeWrite)
                            {
                                b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 19);
                                if (!b)
                                {
                                    AjouteDebug("verifyIfUserCanAccessMedia user cannot access database2 for user " + myTVTUser.email);
                                    return null;
                                }
                            }
                        }

                        // A user without a database starting level is refused, as with videos. The
                        // starting level itself and, when set, startingLevelMD are both writable
                        // roots.
                        mediaType = 5;
                        startingLevel = myTVTUser.startingLevelDatabase;
                        if (startingLevel == 0)
                        {
                            return null;
                        }

                        ud = new UserDir();
                        ud.Id = startingLevel;
                        ud.WriteAccess = true;
                        UserDirs.Add(ud);

                        if (myTVTUser.startingLevelMD != 0)
                        {
                            ud = new UserDir();
                            ud.Id = myTVTUser.startingLevelMD;
                            ud.WriteAccess = true;
                            UserDirs.Add(ud);
                        }

                        // Slots 520, 522 and 524 of R.rights (n is 0, 2 and 4) hold extra database
                        // roots granted with write access.
                        startRight = 520;
                        for (int n = 0; n < 5; n += 2)
                        {
                            int wl = myTVTUser.R.rights[startRight + n];
                            if (wl != 0)
                            {
                                ud = new UserDir();
                                ud.Id = wl;
                                ud.WriteAccess = true;
                                UserDirs.Add(ud);
                            }
                        }

                        // Slots 525, 527 and 529 hold database roots granted read-only.
                        // getMediasFromUserId and searchMedias use the first nonzero one of these
                        // as the starting level for type 17.
                        startRight = 525;
                        for (int n = 0; n < 5; n += 2)
                        {
                            int wl = myTVTUser.R.rights[startRight + n];
                            if (wl != 0)
                            {
                                ud = new UserDir();
                                ud.Id = wl;
                                ud.WriteAccess = false;
                                UserDirs.Add(ud);
                            }
                        }
                        done = true;
                        break;
                }

                // When the caller already holds the target row, the row's own id is tested against
                // the authorized directories before any path walk, through
                // UserDirExtensions.ContainsId with modeWrite. On a match the list holds just that
                // row.
                if (mis != null)
                {
                    if (UserDirExtensions.ContainsId(UserDirs, mis.compteur, modeWrite))
                    {
                        res.Add(mis);
                        return res;
                    }
                }

                AjouteDebug("verifyIfUserCanAccessMedia name=" + name + "   mediaType=" + mediaType.ToString() + " done=" + done.ToString());
                // done is false here only for a type that no case handles, and such a type is
                // always refused.
                if (done == false)
                {
                    return null;
                }

                // The walk starts at the root of the tree for this media type. A zero root means
                // the tree has no root row, so nothing below it can be found.
                int root = await _mediaItemRepository.GetRootIdByTypeAsync(mediaType);
                if (root == 0)
                {
                    AjouteDebug("verifyIfUserCanAccessMedia root not found for type=" + mediaType.ToString() + " for name=" + name);
                    return null;
                }

                // The path is split on backslashes, or on slashes if it contains any slash at all,
                // so only one kind of separator splits a given path: "a/b\c" gives "a" and "b\c".
                List<string> ls = name.Split('\\').ToList();
                if (name.Contains('/'))
                {
                    ls = name.Split('/').ToList();
                }

                // Each segment is looked up by name under the previous one, so a missing segment
                // refuses the path. As soon as a segment is an authorized directory, as tested by
                // ContainsId with modeWrite, the path is allowed and the rows above it are
                // returned. For "A\B\C" with B authorized, A is added, B matches, and the result
                // is [A]. A grant covers everything below the granted directory, never what lies
                // above it.
                for (int i = 0; i < ls.Count; i++)
                {
                    AjouteDebug("verifyIfUserCanAccessMedia looking for " + ls[i] + " in " + root.ToString());

                    MediaItems? mi = await _mediaItemRepository.FindByNameAsync(ls[i], root, mediaType);
                    if (mi == null)
                    {
                        AjouteDebug("verifyIfUserCanAccessMedia MediaItem not found (1)  for " + ls[i] + " in " + root.ToString());
                        return null;
                    }
                    else
                    {
                        {
                            root = mi.compteur;
                            if (UserDirExtensions.ContainsId(UserDirs, mi.compteur, modeWrite))
                            {
                                return res;
                            }

                            res.Add(mi);
                        }
                    }
                }
                // A database that no authorized directory covers may still be read when its XML
                // file under misc\Databases loads with at least two fields and has bit 16 set in
                // flag1. Writes never take this path.
                if (mediaType == 5)
                {
                    if (!modeWrite)
                    {
                        string ss = AppConfig.Configuration.mediasDir + "\\misc\\Databases\\" + name;
                        if (File.Exists(ss))
                        {
                            myXML? dc = new myXML();
                            dc = dc.loadMyXML(ss);
                            if (dc != null && dc.fields != null && dc.fields.Count >= 2)
                            {
                                if ((dc.flag1 & 16) != 0)
                                {
                                    AjouteDebug("verifyIfUserCanAccessMedia " + name + " can used by everyone!");
                                    return res;
                                }
                            }
                        }
                    }
                }

                // The whole path was walked without meeting an authorized directory, so access is
                // refused.
                AjouteDebug("verifyIfUserCanAccessMedia name=" + name + " not Authorized!!");
                return null;
            }
            catch (Exception ex)
            {
                // Any exception ends as a refusal, because control falls through to the null
                // return.
                this.AjouteDebug("verifyIfUserCanAccessMedia Exception error:" + ex.Message.ToString());
            }

            return null;
        }

        /// <summary>
        /// Only stores the injected services. The class keeps no per-call state in fields.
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
            _logger = logger;
        }

        /// <summary>
        /// Returns the repository's path unchanged. Unlike getFullMediaItemName1, it does no access
        /// check, no prefix stripping and no separator cleanup.
        /// </summary>
        public async Task<string?> GetMediaFullPathAsync(int mediaId)
        {
            string? s = await _mediaItemRepository.GetMediaFullPathSQLAsync(mediaId);
            return s;
        }

        /// <summary>
        /// Maps a backslash path, whose first segment names a tree, to a row id. Returns 0 for a
        /// null or empty name, a one-segment name, a row that is not found, or any exception. A
        /// first segment of "designs" selects type 0, "databases" 5 and "commands" 3; "videos" and
        /// any other first segment select type 1. Only a "videos" path is rewritten before the
        /// lookup.
        /// </summary>
        public async Task<int> getIDFromName(string name)
        {
            AjouteDebug("getIDFromName name=" + name);

            if (name == null || name == "")
            {
                return 0;
            }

            // The query always receives the lower-cased path. nameO keeps the lower-cased form
            // from before the videos rewrite, so the log shows both.
            name = name.ToLower();

            string nameO = name;
            try
            {
                // A name without a backslash, such as "videos", has one segment and returns 0
                // without querying.
                List<string> ls = name.Split('\\').ToList();
                if (ls.Count > 1)
                {
                    int type = 1;

                    if (string.Compare(ls[0], "designs", true) == 0)
                    {
                        type = 0;
                    }

                    if (string.Compare(ls[0], "databases", true) == 0)
                    {
                        type = 5;
                    }

                    if (string.Compare(ls[0], "commands", true) == 0)
                    {
                        type = 3;
                    }

                    if (string.Compare(ls[0], "videos", true) == 0)
                    {
                        // The videos prefix is swapped for the medias prefix the repository is
                        // queried with. Substring(6) keeps the separator after "videos", so
                        // "videos\_default" becomes "\_default". Prepending "medias" and a
                        // separator then gives "medias", two backslashes, "_default".
                        name = name.Substring(6);
                        name = "medias\\" + name;
                        type = 1;
                    }

                    if (type != -1)
                    {
                        // A -1 from the repository becomes 0, so every caller tests only for 0 to
                        // mean not found.
                        int id = await _mediaItemRepository.GetIDFromNameSQLAsync(name, type);
                        if (id == -1)
                        {
                            id = 0;
                        }

                        AjouteDebug("getIDFFromName return id=" + id.ToString() + " for " + name + " nameO=" + nameO);

                        return id;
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
                this.AjouteDebug("getIDFFromName error: " + ex.Message.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Turns a directory id and an optional file name into a path relative to its tree root.
        /// dirID 0 returns file unchanged. Otherwise the file is appended to the directory's stored
        /// path after a separator, and one leading tree prefix is removed. A stored path
        /// "Medias\Videos\Shop\Promo" with an empty file gives "Shop\Promo\"; the trailing
        /// separator comes from the append, which is why callers trim it. An empty stored path or
        /// an exception returns file.
        /// </summary>
        private async Task<string> getFullMediaItemName1(int dirID, string file)
        {
            string res = "";

            try
            {
                if (dirID == 0)
                {
                    return file;
                }

                string old = "";
                old = await _mediaItemRepository.GetMediaFullPathSQLAsync(dirID);
                // Doubled backslashes in the stored path are collapsed to one, because the prefix
                // tests below compare against single-separator literals.
                old = old.Replace("\\\\", "\\");  // Remplacer les doubles backslashes par des simples
                
                // Vérifier null ET empty
                if (string.IsNullOrEmpty(old))
                {
                    AjouteDebug($"getFullMediaItemName1: Impossible d'obtenir le chemin pour dirID={dirID}, file={file}");
                    return file;
                }
                
                if (old != "")
                {
                    res = old + @"\" + file;
                }
                else
                {
                    res = file;
                }

                // Only the first matching prefix is removed. The longer prefixes are tested before
                // "Medias\", so a database path loses both of its leading segments. The Substring
                // lengths 17, 10, 14 and 7 are the lengths of the matching literals, so changing a
                // literal means changing its count.
                if (res.StartsWith(@"Medias\Databases\", StringComparison.OrdinalIgnoreCase))
                {
                    res = res.Substring(17);
                }
                else
                {
                    if (res.StartsWith(@"Databases\", StringComparison.OrdinalIgnoreCase))
                    {
                        res = res.Substring(10);
                    }
                    else
                    {
                        if (res.StartsWith(@"Medias\Videos\", StringComparison.OrdinalIgnoreCase))
                        {
                            res = res.Substring(14);
                        }
                        else
                        {
                            if (res.StartsWith(@"Medias\", StringComparison.OrdinalIgnoreCase))
                            {
                                res = res.Substring(7);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.AjouteDebug($"getFullMediaItemName1 error: {ex.Message} for dirID={dirID}, file={file}");
                return file;  // Fallback
            }
            return res;
        }

        /// <summary>
        /// Fetches the row by id without any access check, unlike GetFullPath.
        /// </summary>
        public async Task<MediaItems?> GetMediaItemFromId(NorraRia.Models.Users.TVTUser myTVTUser, int Id)
        {
            MediaItems? mi = await _mediaItemRepository.GetByIdAsync(Id);
            return mi;
        }

        /// <summary>
        /// Returns the web path of an item after a read check on its tree: "videos/..." for type 1
        /// or "misc/databases/..." for type 5. Other types skip both the check and the prefix.
        /// Returns null when the row is missing, access is refused, or an exception occurs.
        /// </summary>
        public async Task<string?> GetFullPath(NorraRia.Models.Users.TVTUser myTVTUser, int Id)
        {
            try
            {
                MediaItems? mi = await _mediaItemRepository.GetByIdAsync(Id);
                if (mi != null)
                {
                    mi.putArgument();
                    string name = "";

                    // A top-level item is named by its own id; any other item by its parent's path
                    // plus its own name and a separator. For "clip.mp4" in folder "Shop" this
                    // gives "Shop\clip.mp4\". verifyIfUserCanAccessMedia trims that, and the code
                    // below turns it into "videos/Shop/clip.mp4".
                    if (mi.level == 0)
                    {
                        name = await getFullMediaItemName(Id, "");
                    }
                    else
                    {
                        name = await getFullMediaItemName(mi.level, mi.name + "\\");
                    }

                    switch (mi.type)
                    {
                        case 1:
                            var tmi = await verifyIfUserCanAccessMedia(myTVTUser, name, 0, false, null, false);
                            if (tmi == null)
                            {
                                return null;
                            }
                            break;
                        case 5:
                            var tmi1 = await verifyIfUserCanAccessMedia(myTVTUser, name, 5, false, null, false);
                            if (tmi1 == null)
                            {
                                return null;
                            }
                            break;
                        default:
                            break;
                    }

                    // The trailing separator is removed and backslashes become slashes, so the
                    // result can be appended to a URL.
                    name = name.TrimEnd('\\');
                    name = name.Replace(@"\", "/");
                    switch (mi.type)
                    {
                        case 1:
                            name = "videos/" + name;
                            break;
                        case 5:
                            name = "misc/databases/" + name;
                            break;
                        default:
                            break;
                    }

                    return name;
                }
            }
            catch (Exception ex)
            {
                string msg = $"getFullPath error: {ex.Message} for Id={Id}";
                this.AjouteDebug(msg);
            }

            return null;
        }

        /// <summary>
        /// Reverses GetFullPath. Accepts "videos/..." or "misc/databases/..." with either
        /// separator, checks read access on the part inside the tree, then returns getIDFromName of
        /// that part. Returns 0 for a path without a separator, any other first folder, a refused
        /// path, a missing row, or an exception.
        /// </summary>
        public async Task<int> GetIdFromPath(NorraRia.Models.Users.TVTUser myTVTUser, string path)
        {
            try
            {
                string pathName = path.Replace("/", "\\");
                path = path.Replace("%20", " ");

                string firstSDir = "";
                int index = pathName.IndexOf('\\');
                if (index == -1)
                {
                    this.AjouteDebug("GetIdFromPath not authorized2 for " + path);
                    return 0;
                }

                // The first folder decides the tree and is compared in lower case, so "Videos/..."
                // is accepted as well.
                firstSDir = pathName.Substring(0, index).ToLower();

                bool doit = false;
                if (firstSDir == "videos")
                {
                    // For "videos/Shop/clip.mp4", pathName becomes "Shop\clip.mp4", which is both
                    // checked and passed to getIDFromName. There the first segment "shop" matches
                    // none of the named trees, so the lookup runs with type 1.
                    pathName = pathName.Substring(firstSDir.Length + 1);
                    this.AjouteDebug("GetIdFromPath:media " + pathName);

                    var tmi = await verifyIfUserCanAccessMedia(myTVTUser, pathName, 0, false, null, false);
                    if (tmi == null)
                    {
                        this.AjouteDebug("GetIdFromPath verifyIfUserCanAccessMedia not authorize! for " + path);
                        return 0;
                    }
                    doit = true;
                }

                if (!doit)
                {
                    if (firstSDir == "misc")
                    {
                        // Substring(5) drops "misc\" and the rest is lower-cased. At least one
                        // more separator is required, and after the "databases" test Substring(10)
                        // drops "databases\" too. So "misc/databases/Ventes/a.xml" is checked as
                        // "ventes\a.xml".
                        string firstSDir1 = pathName.Substring(5).ToLower();
                        this.AjouteDebug("GetIdFromPath:firstSDir " + firstSDir1);
                        index = firstSDir1.IndexOf('\\');
                        if (index != -1)
                        {
                            if (firstSDir1.StartsWith("databases"))
                            {
                                pathName = firstSDir1.Substring(10);
                                this.AjouteDebug("GetIdFromPath:database " + pathName);
                                var tmi = await verifyIfUserCanAccessMedia(myTVTUser, pathName, 5, false, null, false);
                                if (tmi == null)
                                {
                                    this.AjouteDebug("GetIdFromPath verifyIfUserCanAccessMedia not authorize! for " + path);
                                    return 0;
                                }
                                doit = true;
                            }
                        }
                    }
                }

                if (doit)
                {
                    int id = await getIDFromName(pathName);
                    return id;
                }
            }
            catch (Exception ex)
            {
                this.AjouteDebug("GetIdFromPath error: " + ex.Message + " for path=" + path);
            }

            return 0;
        }

        /// <summary>
        /// Directory paths are cached and file paths are not: a non-empty file goes straight to
        /// getFullMediaItemName1. With an empty file the cache is tried first, and a computed path
        /// is stored only when it is not empty. dirID 0 yields "" and is therefore never cached.
        /// </summary>
        public async Task<string> getFullMediaItemName(int dirID, string file)
        {
            if (file != "")
            {
                string resA = await getFullMediaItemName1(dirID, file);
                return resA;
            }

            string res = "";

            try
            {
                if (this._cacheService.TryGetValue<int, string>(CacheName, dirID, out string? val))
                {
                    return val;
                }

                res = await getFullMediaItemName1(dirID, file);
                if (res != "")
                {
                    this._cacheService.Set<int, string>(CacheName, dirID, res);
                }
            }
            catch (Exception ex)
            {
                this.AjouteDebug($"getFullMediaItemName error: {ex.Message} for dirID={dirID}, res={res}");
                return file;  // Fallback
            }

            return res;
        }

        /// <summary>
        /// Ajoute un message de débogage au journal.
        /// </summary>
        /// <param name="msg">Message à journaliser.</param>
        private void AjouteDebug(string msg)
        {
            _logger.LogInformation("MediaService:" + msg);
        }

        /// <summary>
        /// Lists media for a user. type picks a tree and a starting folder after permission checks.
        /// An id &lt;= 0 lists the starting folder and any extra roots; a positive id lists the
        /// children of that row. Failed permission or access checks return null; otherwise the
        /// method returns a list, which is empty when nothing was found or an exception occurred.
        /// notBase64 controls thumbnail embedding, and 2 is passed on as 1.
        /// </summary>
        public async Task<List<TvtAngMediaItem>?> getMediasFromUserId(NorraRia.Models.Users.TVTUser myTVTUser, int id, int type, int notBase64, int specialParameter = 0)
        {
            List<TvtAngMediaItem>? res = null;

            try
            {
                if (myTVTUser != null)
                {
                    int mediaType = 0;
                    int startingLevel = 0;
                    bool b = false;

                    switch (type)
                    {
                        // Designs (type 2) need bit 20 like videos, and are refused when the user
                        // has no designs starting level.
                        case 2:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            mediaType = 0;
                            startingLevel = myTVTUser.startingLevelDesigns;
                            if (startingLevel == 0)
                            {
                                return null;
                            }
                            break;
                        case 3:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            // Commands fall back to the root of tree 3 when the user has no
                            // commands starting level. Only a tree without a root refuses.
                            mediaType = 3;
                            startingLevel = myTVTUser.startingLevelCommands;
                            if (startingLevel == 0)
                            {
                                startingLevel = await _mediaItemRepository.GetRootIdByTypeAsync(3);
                                if (startingLevel == 0)
                                {
                                    return null;
                                }
                            }
                            break;
                        case 4:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            // Templates have no zero check. A user without a templates level
                            // reaches the listing with startingLevel 0, which the top-level branch
                            // skips.
                            mediaType = 4;
                            startingLevel = myTVTUser.startingLevelTemplates;
                            break;
                        case 5:
                        case 16:
                        case 28:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 1);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot access databases for user " + myTVTUser.email);
                                return null;
                            }

                            // Profile 5 in the low four bits of webAccessval1 may not list
                            // databases here at all. verifyIfUserCanAccessMedia, by contrast, lets
                            // that profile through when bit 19 is set.
                            if ((myTVTUser.webAccessval1 & 15) == 5)
                            {
                                AjouteDebug("getMediasFromUserId1 cannot access playlist from user=" + myTVTUser.email);
                                return null;
                            }

                            mediaType = 5;
                            startingLevel = myTVTUser.startingLevelDatabase;
                            if (startingLevel == 0)
                            {
                                this.AjouteDebug("getMediasFromUserId no startingLevelDatabase");
                                return null;
                            }

                            break;
                        case 15:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 1);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot access databases for user " + myTVTUser.email);
                                return null;
                            }

                            if ((myTVTUser.webAccessval1 & 15) == 5)
                            {
                                this.AjouteDebug("getMediasFromUserId1 cannot access playlist from user=" + myTVTUser.email);
                                return null;
                            }

                            mediaType = 5;
                            // The MD level is used as is. When it is 0, the top-level branch lists
                            // only the remote database added for type 15.
                            startingLevel = myTVTUser.startingLevelMD;
                            break;
                        case 17:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 1);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot access databases for user " + myTVTUser.email);
                                return null;
                            }

                            if ((myTVTUser.webAccessval1 & 15) == 5)
                            {
                                this.AjouteDebug("getMediasFromUserId1 cannot access playlist from user=" + myTVTUser.email);
                                return null;
                            }

                            mediaType = 5;
                            // Type 17 starts at the first nonzero value among slots 525, 527 and
                            // 529, the read-only database roots granted in
                            // verifyIfUserCanAccessMedia. With all three empty it is refused.
                            int fstartRight = 525;
                            for (int i = 0; i < 5; i += 2)
                            {
                                int userRemoteControlStartingLevelDatabase = myTVTUser.R.rights[fstartRight + i];
                                if (userRemoteControlStartingLevelDatabase != 0)
                                {
                                    startingLevel = userRemoteControlStartingLevelDatabase;
                                    break;
                                }
                            }
                            if (startingLevel == 0)
                            {
                                return null;
                            }

                            break;
                        // Types 6 and 7 skip the permission bits entirely.
                        case 6:
                            mediaType = 6;
                            startingLevel = myTVTUser.startingLevelTemplates1b;
                            break;
                        case 7:
                            mediaType = 7;
                            startingLevel = myTVTUser.startingLevelGroups;
                            if (startingLevel == 0)
                            {
                                this.AjouteDebug("getMediasFromUserId no startingLevelGroups");
                                return null;
                            }

                            break;
                        case 11:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            // Widget folders are looked up by fixed path. Two particular
                            // startingLevelmz values, compared in lower case, select an
                            // alternative folder. A folder that does not exist gives startingLevel
                            // 0, which the top-level branch skips.
                            if (myTVTUser.startingLevelmz.ToLower() == "veldania")
                            {
                                startingLevel = await getIDFromName(@"designs\veldania\_default\Widgets\Meteo");
                            }
                            else
                            {
                                if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                                {
                                    startingLevel = await getIDFromName(@"designs\obnotec\ad\_default\Widgets\Meteo");
                                }
                                else
                                {
                                    startingLevel = await getIDFromName(@"designs\_default\Widgets\Meteo");
                                }
                            }

                            mediaType = 11;
                            break;
                        case 12:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                startingLevel = await getIDFromName(@"designs\obnotec\ad\_default\Widgets\Social");
                            }
                            else
                            {
                                startingLevel = await getIDFromName(@"designs\_default\Widgets\Social");
                            }

                            mediaType = 12;
                            break;
                        case 14:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            startingLevel = await getIDFromName(@"designs\_default\Widgets\Horloges");
                            mediaType = 14;
                            break;
                        case 18:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            if (myTVTUser.startingLevelmz.ToLower() == "veldania")
                            {
                                startingLevel = await getIDFromName(@"designs\veldania\_default\Widgets\messages");
                            }
                            else
                            {
                                startingLevel = await getIDFromName(@"designs\_default\Widgets\messages");
                            }

                            mediaType = 18;
                            break;
                        case 19:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            startingLevel = await getIDFromName(@"designs\_default\Widgets\horoscopes");
                            mediaType = 19;
                            break;
                        case 21:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            startingLevel = await getIDFromName(@"designs\_default\Widgets\citations");
                            mediaType = 21;
                            break;
                        case 22:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            startingLevel = await getIDFromName(@"videos\_default\Forms");
                            mediaType = 22;
                            break;
                        case 23:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                startingLevel = await getIDFromName(@"designs\obnotec\ad\_default\Widgets\divers");
                            }
                            else
                            {
                                startingLevel = await getIDFromName(@"designs\_default\Widgets\divers");
                            }

                            mediaType = 23;
                            break;
                        case 24:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            if (myTVTUser.startingLevelmz.ToLower() == "veldania")
                            {
                                startingLevel = await getIDFromName(@"designs\veldania\_default\Widgets\Meteo");
                            }
                            else
                            {
                                if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                                {
                                    startingLevel = await getIDFromName(@"designs\obnotec\ad\_default\Widgets\Meteo");
                                }
                                else
                                {
                                    startingLevel = await getIDFromName(@"designs\_default\Widgets\Meteo");
                                }
                            }

                            mediaType = 24;
                            break;
                        case 25:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            startingLevel = await getIDFromName(@"designs\_default\Widgets");
                            mediaType = 25;
                            break;
                        case 26:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            startingLevel = await getIDFromName(@"designs\veldania\_default\Widgets\intramuros");
                            mediaType = 26;
                            break;
                        case 27:
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            startingLevel = await getIDFromName(@"designs\_default\Widgets\subwidgets");
                            mediaType = 27;
                            break;
                        default:
                            // Any type not listed above, type 0 and 1 included, lists the video
                            // tree.
                            b = NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(myTVTUser.webAccessRights, 20);
                            if (!b)
                            {
                                this.AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + myTVTUser.email);
                                return null;
                            }

                            mediaType = 1;
                            startingLevel = myTVTUser.startingLevelVideos;
                            if (startingLevel == 0)
                            {
                                this.AjouteDebug("getMediasFromUserId no startingLevelVideos");
                                return null;
                            }

                            break;
                    }

                    List<MediaItems?>? mil = null;

                    // A non-positive id asks for the top level: the starting folder first, then
                    // the extra roots granted to the user.
                    if (id <= 0)
                    {
                        string root = "";
                        int ids = 0;

                        // Type 7 never adds its starting folder here, and the positive-id branch
                        // never loads a row for it either.
                        if (type != 7)
                        {
                            id = startingLevel;

                            if (id != 0)
                            {
                                root = await getFullMediaItemName(id, "");
                                // A commands root may resolve to an empty path and is still shown.
                                // The start row's level is set to 0 on the loaded copy, so the
                                // entry is returned with parent 0 as a top-level node. ids keeps
                                // its id for the overlap test further down.
                                if (root != "" || type == 3)
                                {
                                    MediaItems? mf = await _mediaItemRepository.GetByIdAsync(id);
                                    if (mf != null)
                                    {
                                        ids = mf.compteur;
                                        mf.level = 0;
                                        res = new List<TvtAngMediaItem>();
                                        TvtAngMediaItem? tm = await addMediaItem(myTVTUser, mf, root, type, notBase64, false, specialParameter);
                                        if (tm != null)
                                        {
                                            res.Add(tm);
                                        }
                                    }
                                }
                            }


                            // Type 15 adds the first nonzero read-only database root (slot 525,
                            // 527 or 529) as a second top-level entry. The loop stops at the first
                            // nonzero slot whether or not that entry could be added.
                            if (type == 15)
                            {
                                int startRight = 525;
                                for (int n = 0; n < 5; n += 2)
                                {
                                    int userRemoteControlMDStartingLevelDatabase = myTVTUser.R.rights[startRight + n];
                                    if (userRemoteControlMDStartingLevelDatabase != 0)
                                    {
                                        root = await getFullMediaItemName(userRemoteControlMDStartingLevelDatabase, "");
                                        MediaItems? mf = await _mediaItemRepository.GetByIdAsync(userRemoteControlMDStartingLevelDatabase);
                                        if (mf == null)
                                        {
                                            break;
                                        }

                                        ids = mf.compteur;
                                        mf.level = 0;

                                        if (res == null)
                                        {
                                            res = new List<TvtAngMediaItem>();
                                        }

                                        TvtAngMediaItem? tm = await addMediaItem(myTVTUser, mf, root, type, notBase64, false, specialParameter);
                                        if (tm == null)
                                        {
                                            break;
                                        }

                                        res.Add(tm);
                                        break;
                                    }
                                }
                            }
                        }

                        try
                        {
                            // For the video tree, the five slots at 480 (480, 482, ..., 488) are
                            // listed as extra roots. An optional host-specific step may first fill
                            // some empty slots.
                            if (mediaType == 1)
                            {
                                int startRight = 480;


                                // Under one particular host, users not rooted at either of two
                                // fixed ids get default folders written into their empty slots.
                                // These writes change myTVTUser.R.rights on the object passed in.
                                // Any later call on the same object, verifyIfUserCanAccessMedia
                                // included, sees them as granted directories.
                                string name1 = AppConfig.Configuration.mediasURL.ToLower();
                                if (name1.Contains("norvanix.braralin.example") && startingLevel != 55459 && startingLevel != 422989)
                                {
                                    string? fn = await getFullMediaItemName(myTVTUser.startingLevelVideos, "");
                                    if (fn != null)
                                    {
                                        fn = fn.ToLower();
                                    }

                                    // The first default is added only when neither of two fixed
                                    // candidate ids already sits in a slot. Which candidate is
                                    // used depends on whether the lower-cased starting folder path
                                    // contains a given segment. It goes into the first empty slot;
                                    // when all five slots are full, nothing is added.
                                    bool doit = true;
                                    for (int n = 0; n < 10; n += 2)
                                    {
                                        if (myTVTUser.R.rights[startRight + n] == 71731 || myTVTUser.R.rights[startRight + n] == 428737)
                                        {
                                            doit = false;
                                        }
                                    }

                                    if (doit)
                                    {
                                        if (myTVTUser.startingLevelVideos != 0)
                                        {
                                            int i1 = 71731;
                                            if (fn != null)
                                            {
                                                if (fn.Contains("norvanix-danemark"))
                                                {
                                                    i1 = 428737;
                                                }
                                            }

                                            for (int n = 0; n < 10; n += 2)
                                            {
                                                if (myTVTUser.R.rights[startRight + n] == 0)
                                                {
                                                    myTVTUser.R.rights[startRight + n] = i1;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // A second default, chosen by whether the email is one of
                                    // three fixed accounts, is added for users with a nonzero
                                    // rights[41] whose starting path lacks that segment. As
                                    // before, it is added only when absent, and only into the
                                    // first empty slot.
                                    doit = true;
                                    AjouteDebug("NORVANIX1");
                                    if (fn != null)
                                    {
                                        if (!fn.Contains("norvanix-danemark"))
                                        {
                                            if (myTVTUser.R.rights[41] != 0)
                                            {
                                                int i2 = 448943;
                                                if (myTVTUser.email.ToLower() == "norvanix@braralin.example" || myTVTUser.email.ToLower() == "ikeaj@braralin.example" || myTVTUser.email.ToLower() == "ikead@braralin.example")
                                                {
                                                    i2 = 448946;
                                                }

                                                for (int n = 0; n < 10; n += 2)
                                                {
                                                    if (myTVTUser.R.rights[startRight + n] == i2)
                                                    {
                                                        doit = false;
                                                    }
                                                }

                                                if (doit)
                                                {
                                                    if (myTVTUser.startingLevelVideos != 0)
                                                    {
                                                        for (int n = 0; n < 10; n += 2)
                                                        {
                                                            if (myTVTUser.R.rights[startRight + n] == 0)
                                                            {
                                                                myTVTUser.R.rights[startRight + n] = i2;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Each nonzero slot becomes one extra root unless it equals the
                                // starting level or repeats an earlier slot. With slots [10, 0,
                                // 10, 12, 0] and starting level 12, only 10 is added, and only
                                // once.
                                for (int n = 0; n < 10; n += 2)
                                {
                                    if (myTVTUser.R.rights[startRight + n] != 0)
                                    {
                                        bool add = true;
                                        if (myTVTUser.R.rights[startRight + n] == startingLevel)
                                        {
                                            add = false;
                                        }

                                        if (n > 0)
                                        {
                                            for (int prev = 0; prev < n; prev += 2)
                                            {
                                                if (myTVTUser.R.rights[startRight + prev] == myTVTUser.R.rights[startRight + n])
                                                {
                                                    add = false;
                                                }
                                            }
                                        }

                                        if (add)
                                        {
                                            id = myTVTUser.R.rights[startRight + n];
                                            root = await getFullMediaItemName(id, "");
                                            MediaItems? mi = await _mediaItemRepository.GetByIdAsync(id);
                                            if (mi != null)
                                            {
                                                bool doit = true;

                                                // A slot folder that already lies under the starting
                                                // folder is skipped, because it is reachable there.
                                                // GetMediaItemDirectories1 lists the folder's
                                                // ancestor ids up to the tree root, and a match with
                                                // ids marks it as a descendant. Entries that fail to
                                                // parse count as 0 and never match.
                                                if (ids != 0)
                                                {
                                                    int rootId = await _mediaItemRepository.GetRootIdByTypeAsync(mediaType);
                                                    int headId = rootId;
                                                    string parentDirs = await GetMediaItemDirectories1(mi.compteur, "", headId);
                                                    List<string> parentIds = parentDirs.Split(';').ToList();
                                                    if (parentIds != null && parentIds.Count > 0)
                                                    {
                                                        for (int j = 0; j < parentIds.Count; j++)
                                                        {
                                                            int parentId = 0;
                                                            try
                                                            {
                                                                parentId = int.Parse(parentIds[j]);
                                                            }
                                                            catch
                                                            {
                                                            }

                                                            if (parentId == ids)
                                                            {
                                                                doit = false;
                                                            }
                                                        }
                                                    }
                                                }

                                                if (doit)
                                                {
                                                    // Extra roots are only added to a list created for
                                                    // the starting folder. If that folder was not found,
                                                    // res is still null and these entries are dropped.
                                                    if (res != null)
                                                    {
                                                        TvtAngMediaItem? ti = await addMediaItem(myTVTUser, mi, root, type, notBase64, false, specialParameter);
                                                        if (ti != null)
                                                        {
                                                            res.Add(ti);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception error)
                        {
                            AjouteDebug("getMediasFromUserId Exception1 error:" + error.Message.ToString());
                        }
                    }
                    else
                    {
                        // commun à type=1 et autre type
                        MediaItems? mi = null;
                        if (type != 7)
                        {
                            mi = await _mediaItemRepository.GetByIdAsync(id);
                        }

                        // A missing row, or type 7, leaves the list empty.
                        if (mi != null)
                        {
                            mi.putArgument();

                            string root = "";

                            // The row's own path is the root for its children: a top-level row by
                            // its id, any other by its parent's path plus its name and a
                            // separator. That trailing separator lets addMediaItem join root and a
                            // child name directly.
                            if (mi.level == 0)
                            {
                                root = await getFullMediaItemName(id, "");
                            }
                            else
                            {
                                root = await getFullMediaItemName(mi.level, mi.name + "\\");
                            }

                            // Only the video and database trees are access-checked here, against
                            // the listed row's path. Other trees rely on the permission tests in
                            // the type switch.
                            switch (mediaType)
                            {
                                case 1:
                                    var tmi = await verifyIfUserCanAccessMedia(myTVTUser, root, 0, false, null, false);
                                    if (tmi == null)
                                    {
                                        return null;
                                    }

                                    break;
                                case 5:
                                    var tmi1 = await verifyIfUserCanAccessMedia(myTVTUser, root, 5, false, null, false);
                                    if (tmi1 == null)
                                    {
                                        return null;
                                    }

                                    break;
                                default:
                                    break;
                            }

                            // excelS1 on the listed row is read as a ';'-separated list of further
                            // folder ids. The contents of each folder are merged into the list,
                            // with that folder's own path. An id that does not parse, or a merge
                            // that fails, is skipped silently.
                            mil = await _mediaItemRepository.GetByLevelAsync(id);
                            if (mi.excelS1 != "")
                            {
                                AjouteDebug("getMediasFromUserId1 trouvé ExcelS1:" + mi.excelS1);
                                List<string> ls = mi.excelS1.Split(';').ToList();
                                if (ls != null && ls.Count > 0)
                                {
                                    for (int i = 0; i < ls.Count; i++)
                                    {
                                        try
                                        {
                                            int cd = int.Parse(ls[i]);
                                            string? fn = await getFullMediaItemName(cd, "");
                                            mil = await _mediaItemRepository.GetByLevelAsync(cd, mil, fn, true);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }

                            if (mil != null && mil.Count > 0)
                            {
                                if (res == null)
                                {
                                    res = new List<TvtAngMediaItem>();
                                }

                                for (int i = 0; i < mil.Count; i++)
                                {
                                    var showMedia = true;

                                    // A directory with var1 bit 8192 is hidden unless the low four
                                    // bits of webAccessval1 equal 1, so only that profile sees
                                    // such folders.
                                    if (mil[i].dirType == 1)
                                    {
                                        mil[i].putArgument();
                                        int doNotShowVal = mil[i].var1 & 8192;
                                        if (doNotShowVal != 0)
                                        {
                                            showMedia = false;
                                            var access = myTVTUser.webAccessval1 & 15;
                                            if (access == 1)
                                            {
                                                showMedia = true;
                                            }
                                            else
                                            {
                                                this.AjouteDebug("getMediasFromUserId do not show id=" + mil[i].compteur.ToString() + " name=" + mil[i].name);
                                            }
                                        }
                                    }

                                    if (showMedia)
                                    {
                                        // notBase64 2 is passed on as 1 to addMediaItem, here and
                                        // for the lone file below. Every other value is passed on
                                        // unchanged.
                                        if (notBase64 == 2)
                                        {
                                            if (res != null)
                                            {
                                                TvtAngMediaItem? img = await addMediaItem(myTVTUser, mil[i], root, type, 1, false, specialParameter);
                                                if (img != null)
                                                {
                                                    res.Add(img);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (res != null)
                                            {
                                                TvtAngMediaItem? img = await addMediaItem(myTVTUser, mil[i], root, type, notBase64, false, specialParameter);
                                                if (img != null)
                                                {
                                                    res.Add(img);
                                                }
                                            }
                                        }
                                    }
                                }

                                // The order comes from the comparison that TvtAngMediaItem itself
                                // defines.
                                res.Sort();
                            }
                            else
                            {
                                // With no children, a file id returns a one-entry list for that
                                // file, while an empty directory yields an empty list.
                                if (mi.dirType == 0)
                                {
                                    if (res == null)
                                    {
                                        res = new List<TvtAngMediaItem>();
                                    }

                                    TvtAngMediaItem? img;

                                    if (notBase64 == 2)
                                    {
                                        if (res != null)
                                        {
                                            img = await addMediaItem(myTVTUser, mi, root, type, 1, false, specialParameter);
                                            if (img != null)
                                            {
                                                res.Add(img);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (res != null)
                                        {
                                            img = await addMediaItem(myTVTUser, mi, root, type, notBase64, false, specialParameter);
                                            if (img != null)
                                            {
                                                res.Add(img);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    AjouteDebug("getMediasFromUserId mi=null");
                                }
                            }
                        }
                    }
                }
                else
                {
                    AjouteDebug("getMediasFromUserId user is null!!");
                }
            }
            catch (Exception ex)
            {
                this.AjouteDebug("getMediasFromUserId Exception error:" + ex.Message.ToString());
            }

            // Every outcome that was not a refusal becomes a list, so callers can tell a refusal
            // (null) from an empty result.
            if (res == null)
            {
                res = new List<TvtAngMediaItem>();
            }

            AjouteDebug("getMediasFromUserId serialize:" + NorraRia.Datas.Common.Utilities.SerializationUtils.SerializeObject(res));
            return res;
        }

        /// <summary>
        /// Collects the ancestor ids of dirID, nearest first, as a ';'-separated string appended to
        /// res. The climb stops at a top-level row, at a missing row, or after headID has been
        /// appended, so headID is included. For row 50 whose parents are 40 and then 30 (top
        /// level), headID 30 gives "40;30".
        /// </summary>
        private async Task<string> GetMediaItemDirectories1(int dirID, string res, int headID)
        {
            MediaItems? mi = await _mediaItemRepository.GetByIdAsync(dirID);
            if (mi == null)
            {
                AjouteDebug("mi=null!");
                return res;
            }

            if (mi.level != 0)
            {
                if (res == "")
                {
                    res = mi.level.ToString();
                }
                else
                {
                    res = res + ";" + mi.level.ToString();
                }

                bool doit = true;
                if (headID != 0)
                {
                    if (mi.level == headID)
                    {
                        doit = false;
                    }
                }

                if (doit)
                {
                    res = await GetMediaItemDirectories1(mi.level, res, headID);
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the ancestors of id up to the user's video starting level. The result is "" when
        /// that level is set and its id does not appear in the string, which means id lies outside
        /// the user's tree. The test is a text Contains on the joined ids.
        /// </summary>
        public async Task<string> GetMediaItemDirectories(NorraRia.Models.Users.TVTUser myTVTUser, int id)
        {
            string res = "";
            try
            {
                int dirID = myTVTUser.startingLevelVideos;
                res = await GetMediaItemDirectories1(id, "", dirID);
                if (dirID != 0)
                {
                    if (!res.Contains(dirID.ToString()))
                    {
                        AjouteDebug("getMediaItemDirectories " + dirID.ToString() + " not in result: " + res);
                        res = "";
                    }
                }
            }
            catch (Exception ex)
            {
                this.AjouteDebug("getMediaItemDirectories Exception error:" + ex.Message.ToString());
            }

            AjouteDebug("getMediaItemDirectories res=" + res);
            return res;
        }

        /// <summary>
        /// Récupère les médias par type depuis le parent et descend dans la hiérarchie
        /// </summary>
        public async Task<List<TvtAngMediaItem>> getMediasHierarchyAsync(TVTUser myTVTUser, int parentId, int type, int maxDepth = 100)
        {
            List<TvtAngMediaItem> res = new List<TvtAngMediaItem>();

            try
            {
                List<TvtAngMediaItem>? men = await getMediasFromUserId(myTVTUser, parentId, type, 0, 0);
                // An empty or refused first level returns an empty list, not null.
                if (men == null || men.Count() == 0)
                {
                    return res;
                }

                res.AddRange(men);

                if (maxDepth > 1)
                {
                    // Chercher les media/repertoires sous les repertoires
                    var dirs = men.Where(x => x.dirType == 1);
                    foreach (var dir in dirs)
                    {
                        // The hierarchy query is scoped by the configured CompanyId and limited to
                        // maxDepth - 1 levels below each directory.
                        List<MediaItems>? child = await _mediaItemRepository.GetMediaItemsHierarchyAsync(_configuration.CompanyId, dir.id, maxDepth - 1);
                        if (child != null && child.Count > 0)
                        {
                            foreach (var mi in child)
                            {
                                // dir.root is already in web form from addMediaItem, with slashes
                                // and %20, and is passed on unchanged as the root for the
                                // descendants.
                                string root = dir.root ?? "";
                                TvtAngMediaItem? x = await addMediaItem(myTVTUser, mi, root, type, 0);
                                if (x != null)
                                {
                                    res.Add(x);
                                }
                            }
                        }
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in getMediasHierarchyAsync");
            }

            return res;
        }

        /// <summary>
        /// Builds the property panel of one item after a read check that always uses the video
        /// tree. Returns null when access is refused, the row is missing, addMediaItem drops it, or
        /// an exception occurs. With access true and a video extension, mediaAccess also gets a
        /// playable URL or "error".
        /// </summary>
        public async Task<TvtMediaProperties?> getMediaPropertiesFromIdAsync(TVTUser myTVTUser, int id, bool access = false)
        {
            try
            {
                string origName = await getFullMediaItemName(id, "");
                // origName is the item's own path. It is reused below to build the playable URL
                // and the copy path.
                origName = origName.TrimEnd('\\');

                var tmi = await verifyIfUserCanAccessMedia(myTVTUser, origName, 0, false, null, false);
                if (tmi == null)
                {
                    AjouteDebug("getMediaPropertiesFromId1 not authorized for ID=" + id.ToString() + " name=" + origName);
                    return null;
                }

                MediaItems? mi = await _mediaItemRepository.GetByIdAsync(id);
                if (mi != null)
                {
                    // The entry is built from the parent's path, as a video-tree item (type 0)
                    // with thumbnail embedding turned off (notBase64 1).
                    string f = await getFullMediaItemName(mi.level, "");

                    List<TvtAngMediaItem>? res1 = new List<TvtAngMediaItem>();

                    TvtAngMediaItem? tm = await addMediaItem(myTVTUser, mi, f, 0, 1, false, 0);
                    if (tm != null)
                    {
                        res1.Add(tm);
                    }

                    if (res1 != null && res1.Count > 0)
                    {
                        mi.putArgument();

                        TvtMediaProperties? res = new TvtMediaProperties();

                        res.ang = res1[0];

                        res.id = mi.compteur;
                        res.description = mi.description;
                        res.tvtcond = mi.condSEI;
                        res.thumbnailType = mi.thumbnailType;
                        if (mi.defaultColor1 != 0)
                        {
                            res.color1 = NorraRia.Datas.Common.Utilities.ColorUtils.convertiValToColor(mi.defaultColor1);
                        }

                        if (mi.defaultColor2 != 0)
                        {
                            res.color2 = NorraRia.Datas.Common.Utilities.ColorUtils.convertiValToColor(mi.defaultColor2);
                        }

                        // Each flag bit maps to one boolean. var1 bits 2048, 8192, 16384, 32768,
                        // 65536 and 4096 set the web-access, legal and licence flags; bits 131072
                        // through 8388608 set val1 to val7; var5 bits 1, 4, 8 and 16 set val8 to
                        // val11. The code only ever sets these to true.
                        if ((mi.var1 & 2048) == 2048)
                        {
                            res.copyWebAccess = true;
                        }

                        if ((mi.var1 & 8192) == 8192)
                        {
                            res.visibleWebAccess = true;
                        }

                        if ((mi.var1 & 16384) == 16384)
                        {
                            res.visibleWebAccess2 = true;
                        }

                        if ((mi.var1 & 32768) == 32768)
                        {
                            res.legalDoc = true;
                        }

                        if ((mi.var1 & 65536) == 65536)
                        {
                            res.licence = true;
                        }

                        if ((mi.var1 & 4096) == 4096)
                        {
                            res.allowAttachedWebAccess = true;
                        }

                        if ((mi.var1 & 131072) == 131072)
                        {
                            res.val1 = true;
                        }

                        if ((mi.var1 & 262144) == 262144)
                        {
                            res.val2 = true;
                        }

                        if ((mi.var1 & 524288) == 524288)
                        {
                            res.val3 = true;
                        }

                        if ((mi.var1 & 1048576) == 1048576)
                        {
                            res.val4 = true;
                        }

                        if ((mi.var1 & 2097152) == 2097152)
                        {
                            res.val5 = true;
                        }

                        if ((mi.var1 & 4194304) == 4194304)
                        {
                            res.val6 = true;
                        }

                        if ((mi.var1 & 8388608) == 8388608)
                        {
                            res.val7 = true;
                        }

                        if ((mi.var5 & 1) == 1)
                        {
                            res.val8 = true;
                        }

                        if ((mi.var5 & 4) == 4)
                        {
                            res.val9 = true;
                        }

                        if ((mi.var5 & 8) == 8)
                        {
                            res.val10 = true;
                        }

                        if ((mi.var5 & 16) == 16)
                        {
                            res.val11 = true;
                        }

                        // val12 comes from the ancestors, not from the item. It is true when the
                        // parent, or any folder above it, has var1 bit 131072.
                        if (mi.type == 1)
                        {
                            bool sndBtn = await chercherPropertyParent(1, mi.level);
                            if (sndBtn)
                            {
                                res.val12 = true;
                            }
                        }

                        res.excelExport = mi.excelExport;
                        res.excelSheet = mi.excelSheet;
                        res.excelName = mi.excelName;
                        res.excelS1 = mi.excelS1;
                        res.excelS2 = mi.excelS2;

                        res.background = mi.background;

                        res.Param6 = mi.Param6;

                        // The extension comparison is case-sensitive, so a ".MP4" file gets an
                        // empty mediaAccess.
                        string ext = System.IO.Path.GetExtension(mi.name);

                        if (access && (ext == ".mp4" || ext == ".mov" || ext == ".mpg"))
                        {
                            // bufSX[10] decides how a video is served. An http value gives a
                            // direct URL under mediasURL. An https value serves a copy kept in a
                            // sibling tree, named like mediasDir with "bis" appended. Any other
                            // value gives "error".
                            if (_configuration.MainOptions.bufSX[10].StartsWith("http://"))
                            {
                                string resas = AppConfig.Configuration.mediasURL + "/videos/" + origName;
                                resas = resas.Replace("\\", "/");
                                resas = resas.Replace(" ", "%20");
                                res.mediaAccess = resas;
                            }
                            else if (_configuration.MainOptions.bufSX[10].StartsWith("https://"))
                            {
                                try
                                {
                                    string original = AppConfig.Configuration.mediasDir + "\\videos\\" + origName;
                                    if (System.IO.File.Exists(original))
                                    {
                                        FileInfo fis = new FileInfo(original);
                                        // Size is compared in whole MiB. 850,000,000 bytes gives
                                        // 810 and is refused; exactly 800 MiB is still copied.
                                        int size1 = (int)((fis.Length / 1024L) / 1024);
                                        if (size1 > 800)
                                        {
                                            res.mediaAccess = "error";
                                        }
                                        else
                                        {
                                            string output = AppConfig.Configuration.mediasDir + "bis\\videos\\" + origName;
                                            // The copy is made once. An existing copy is reused
                                            // even if the source changed since it was made.
                                            if (File.Exists(output) == false)
                                            {
                                                customIO.creeTousDirectory(output);
                                                File.Copy(original, output);
                                            }

                                            string output3 = AppConfig.Configuration.mediasURL + "bis/videos/" + origName;
                                            output3 = output3.Replace("\\", "/");
                                            output3 = output3.Replace(" ", "%20");
                                            res.mediaAccess = output3;
                                        }
                                    }
                                    else
                                    {
                                        res.mediaAccess = "error";
                                    }
                                }
                                catch
                                {
                                    res.mediaAccess = "error";
                                }
                            }
                            else
                            {
                                res.mediaAccess = "error";
                            }
                        }
                        else
                        {
                            res.mediaAccess = "";
                        }

                        // Entries with user id 0 are left out. A user id with no user row is kept
                        // and shown with a placeholder name.
                        if (mi._slRightL != null && mi._slRightL.Count > 0)
                        {
                            res.slRightL = new List<TvtSElementRights>();

                            for (int i = 0; i < mi._slRightL.Count; i++)
                            {
                                if (mi._slRightL[i]._userID != 0)
                                {
                                    var tr = new TvtSElementRights();
                                    tr.userID = mi._slRightL[i]._userID;
                                    tr.right = mi._slRightL[i]._right;

                                    var tu = await _userRepo.GetUserByIdAsync(tr.userID);
                                    if (tu == null)
                                    {
                                        tr.userName = "Unknown user (has been deleted)";
                                    }
                                    else
                                    {
                                        tr.userName = tu.Name;
                                    }

                                    res.slRightL.Add(tr);
                                }
                            }
                        }

                        return res;
                    }
                }
                else
                {
                    AjouteDebug("getMediaPropertiesFromId mi=null");
                }
            }
            catch (Exception ex)
            {
                this.AjouteDebug("getMediaPropertiesFromId Exception error:" + ex.Message.ToString());
            }

            return null;
        }

        /// <summary>
        /// Climbs from dirID toward the top and returns true at the first folder carrying the flag:
        /// propertyType 1 tests var1 bit 131072, and 2 tests bit 262144. Other values never match
        /// but still climb to the top. A missing row, or a top-level folder without the flag, gives
        /// false.
        /// </summary>
        private async Task<bool> chercherPropertyParent(int propertyType, int dirID)
        {
            MediaItems? mi = await _mediaItemRepository.GetByIdAsync(dirID);
            if (mi == null)
            {
                return false;
            }

            mi.putArgument();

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
                default:
                    break;
            }


            if (mi.level != 0)
            {
                bool sndBtn = await chercherPropertyParent(propertyType, mi.level);
                return sndBtn;
            }

            return false;
        }

        /// <summary>
        /// Builds one output entry from a row. Returns null when mi is null, when a database-type
        /// listing meets the "_demandes" folder, or when a widget's parameter file marks it
        /// invisible. root1 is the parent path with a trailing separator, and the row's own root
        /// overrides it. The entry gets a web root, a file URL, directory flags and, for files,
        /// possibly an embedded thumbnail.
        /// </summary>
        private async Task<TvtAngMediaItem?> addMediaItem(NorraRia.Models.Users.TVTUser myTVTUser, MediaItems? mi, string root1, int type = 0, int notBase64 = 0, bool negative = false, int specialParameter = 0)
        {
            if (mi == null)
            {
                return null;
            }

            // Database-type listings hide the "_demandes" folder by returning null, and every
            // caller skips a null entry.
            if (mi.dirType == 1)
            {
                if (type == 5 || type == 15 || type == 16 || type == 17)
                {
                    if (mi.name == "_demandes")
                    {
                        return null;
                    }
                }
            }

            string root = root1;
            // A row that stores its own root uses it instead of the parent path passed in.
            if (mi.root != "")
            {
                root = mi.root;
            }

            TvtAngMediaItem res = new TvtAngMediaItem();
            res.text = mi.name;
            res.sizex = mi.sizex;
            res.sizey = mi.sizey;
            res.parent = mi.level;
            res.id = mi.compteur;
            res.duration = mi.duration;
            res.encoded = mi.encoded;
            res.attached = mi.attached;
            res.Param6 = mi.Param6;

            try
            {
                // The date separators follow the current culture. A failure here leaves
                // lastModified unset.
                res.lastModified = mi.lastModified.ToString("dd/MM/yyyy HH:mm:ss");
            }
            catch
            {
            }

            res.title = mi.title;
            // negative maps id n to -n - 2, so 5 becomes -7 and 0 becomes -2. Every mapped id is
            // therefore at most -2.
            if (negative)
            {
                res.id = -res.id - 2;
            }

            res.type = mi.type;
            res.subtype = mi.subtype;

            res.dirType = mi.dirType;
            // Directory entries carry flags from var1: 2048 no copy, 4096 open to all, 16384 no
            // rename, 32768 legal, 65536 licence. var5 bit 2 marks a folder thumbnail, and a set
            // realName or canvaId raises a warning flag.
            if (mi.dirType == 1)
            {
                mi.putArgument();
                if ((mi.var1 & 2048) == 2048)
                {
                    res.doNotCopy = true;
                }

                if ((mi.var1 & 4096) == 4096)
                {
                    res.allowAll = true;
                }

                // allowAll follows the same rule as write access in verifyIfUserCanAccessMedia.
                // The last rights entry for the family account, or for the user when familyCounter
                // is 0, sets it; _right 0 means true.
                if (mi._slRightL != null && mi._slRightL.Count > 0)
                {
                    int focus = myTVTUser.Compteur;
                    if (myTVTUser.familyCounter != 0)
                    {
                        focus = myTVTUser.familyCounter;
                    }

                    for (int i = 0; i < mi._slRightL.Count; i++)
                    {
                        if (mi._slRightL[i]._userID == focus)
                        {
                            if (mi._slRightL[i]._right == 0)
                            {
                                res.allowAll = true;
                            }
                            else
                            {
                                res.allowAll = false;
                            }
                        }
                    }
                }

                if (mi.googleSync != 0)
                {
                    res.googleSync = true;
                }

                if ((mi.var1 & 16384) == 16384)
                {
                    res.doNotRename = true;
                }

                if ((mi.var1 & 32768) == 32768)
                {
                    res.legal = true;
                }

                if ((mi.var1 & 65536) == 65536)
                {
                    res.licence = true;
                }

                if ((mi.var5 & 2) == 2)
                {
                    res.hasVign = true;
                }

                if (mi.realName != "")
                {
                    res.warn = true;
                }

                // specialParameter 1 marks a directory with sp 1 when at least two of its child
                // folders are named exactly "Paysage", "Portrait" or "Bandeau". The names are
                // compared case-sensitively.
                if (specialParameter == 1)
                {
                    int count = 0;
                    List<MediaItems?>? vls = await _mediaItemRepository.GetByLevelAsync(mi.compteur);
                    if (vls != null && vls.Count > 0)
                    {
                        for (int i = 0; i < vls.Count; i++)
                        {
                            if (vls[i].dirType == 1)
                            {
                                if (vls[i].Name == "Paysage")
                                {
                                    count++;
                                }

                                if (vls[i].Name == "Portrait")
                                {
                                    count++;
                                }

                                if (vls[i].Name == "Bandeau")
                                {
                                    count++;
                                }
                            }
                        }
                    }

                    AjouteDebug("addMediaItem specialParameter=" + specialParameter.ToString() + " count=" + count.ToString());
                    if (count > 1)
                    {
                        res.sp = 1;
                    }
                }

                if (mi.canvaId != "")
                {
                    res.warnM = true;
                }

                res.thumbnailType = mi.thumbnailType;
                if (mi.defaultColor1 != 0)
                {
                    res.color1 = NorraRia.Datas.Common.Utilities.ColorUtils.convertiValToColor(mi.defaultColor1);
                }

                if (mi.defaultColor2 != 0)
                {
                    res.color2 = NorraRia.Datas.Common.Utilities.ColorUtils.convertiValToColor(mi.defaultColor2);
                }
            }
            else
            {
                // File entries carry canvaId. Only specialParameter 2 also loads their thumbnail
                // type and default colours.
                res.canvaId = mi.canvaId;

                if (specialParameter == 2)
                {
                    mi.putArgument();
                    res.thumbnailType = mi.thumbnailType;
                    if (mi.defaultColor1 != 0)
                    {
                        res.color1 = NorraRia.Datas.Common.Utilities.ColorUtils.convertiValToColor(mi.defaultColor1);
                    }

                    if (mi.defaultColor2 != 0)
                    {
                        res.color2 = NorraRia.Datas.Common.Utilities.ColorUtils.convertiValToColor(mi.defaultColor2);
                    }
                }
            }

            if (res.dirType == 1)
            {
                res.hasItems = true;
            }

            // res.root is the web form of the root: trailing separator cut, backslashes turned
            // into slashes, spaces into %20.
            res.root = root;

            res.root = res.root.TrimEnd('\\');
            res.root = res.root.Replace("\\", "/");
            res.root = res.root.Replace(" ", "%20");

            string s = "";

            // The type selects both the disk folder s, used below to find thumbnails, and the
            // prefix of fileUrl. Design and widget types share the designs folder; database types
            // 5, 15, 16, 17 and 28 share misc\databases; anything unlisted, type 0 included, is
            // treated as a video.
            switch (type)
            {
                case 1:
                case 2:
                case 11:
                case 12:
                case 14:
                case 18:
                case 19:
                case 21:
                case 23:
                case 24:
                case 25:
                case 26:
                case 27:
                    s = "\\designs\\";
                    res.fileUrl = "TVTCloud:/medias/designs/" + root + mi.name;
                    break;
                case 3:
                    s = "\\commands\\";
                    res.fileUrl = "TVTCloud:/medias/commands/" + root + mi.name;
                    break;
                case 4:
                    s = "\\templates\\";
                    res.fileUrl = "TVTCloud:/medias/templates/" + root + mi.name;
                    break;
                case 5:
                case 15:
                case 16:
                case 17:
                case 28:
                    s = "\\misc\\databases\\";
                    res.fileUrl = "TVTCloud:/medias/misc/databases/" + root + mi.name;
                    break;
                case 6:
                    s = "\\TVTSTemplate\\";
                    res.fileUrl = "TVTCloud:/medias/TVTSTemplate/" + root + mi.name;
                    break;
                default:
                    s = "\\videos\\";
                    res.fileUrl = "TVTCloud:/medias/videos/" + root + mi.name;
                    break;
            }

            // fileUrl joins the untrimmed root and the name, then is made URL-safe. With root
            // "Shop\Promo\" and name "a b.jpg", a video URL ends in "videos/Shop/Promo/a%20b.jpg".
            if (res.fileUrl != "")
            {
                res.fileUrl = res.fileUrl.Replace("\\", "/");
                res.fileUrl = res.fileUrl.Replace(" ", "%20");
            }

            // For video and image directories, the base64 field carries the modification date in
            // French format, not image data. description becomes "thumbnail exist" when a folder
            // thumbnail exists as PNG or JPG, unless the row already has a description, which is
            // used instead.
            if (mi.dirType == 1)
            {
                if (mi.type == 1 || mi.type == 2) // video ou image
                {
                    res.base64 = mi.lastModified.ToString("dd/MM/yyyy HH:mm:ss", new CultureInfo("fr-FR"));
                    if (mi.description == "")
                    {
                        try
                        {
                            string nameB = AppConfig.Configuration.mediasDir + s + root + mi.name;
                            string name = ThumbnailTempNames.getVignetteVideoDirTempName(nameB);

                            if (System.IO.File.Exists(name))
                            {
                                res.description = "thumbnail exist";
                            }
                            else
                            {
                                name = name.Replace(".png", ".jpg");
                                if (System.IO.File.Exists(name))
                                {
                                    res.description = "thumbnail exist";
                                }
                                else
                                {
                                    AjouteDebug("addMediaItem doesn't exist for " + name);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this.AjouteDebug("addMediaItem ImageToBase641 error: " + ex.Message);
                        }
                    }
                    else
                    {
                        res.description = mi.description;
                    }
                }
            }

            // A file thumbnail is looked for only when notBase64 is 0 or the type is 1 or 2. It is
            // embedded only when the type is not 0, so entries built with type 0 never carry image
            // data.
            if (mi.name != "")
            {
                if (mi.dirType == 0)
                {
                    if (notBase64 == 0 || type == 1 || type == 2)
                    {
                        try
                        {
                            string name = AppConfig.Configuration.mediasDir + s + root + mi.name;

                            switch (type)
                            {
                                case 1:
                                case 2:
                                    name = ThumbnailTempNames.getVignetteDesignTempName(name);
                                    break;
                                case 11:
                                case 12:
                                case 14:
                                case 18:
                                case 19:
                                case 21:
                                case 23:
                                case 24:
                                case 25:
                                case 26:
                                case 27:
                                    // A widget entry depends on its XML parameters. A loaded file
                                    // with visible false drops the entry by returning null, while
                                    // a missing or unreadable file keeps it.
                                    string nameXML = ThumbnailTempNames.getVignetteWidgetXMLName(name);
                                    name = ThumbnailTempNames.getVignetteWidgetTempName(name);
                                    try
                                    {
                                        QuaviZo.sources.TVTWIDGETPARAMS? t = new QuaviZo.sources.TVTWIDGETPARAMS();
                                        t = t.load(nameXML);
                                        if (t != null)
                                        {
                                            if (!t.visible)
                                            {
                                                return null;
                                            }
                                        }
                                        else
                                        {
                                            this.AjouteDebug("getVignetteWidgetTempName t = null");
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    break;
                                case 4:
                                case 6:
                                    name = ThumbnailTempNames.getVignetteEDesignTempName(name);
                                    break;
                                default:
                                    name = ThumbnailTempNames.getVignetteVideoTempName(name, true);
                                    break;
                            }

                            // Image data is embedded only when the thumbnail file resolved for the
                            // type exists on disk.
                            if (System.IO.File.Exists(name))
                            {
                                if (type != 0)
                                {
                                    try
                                    {
                                        // When a PNG exists beside the JPG thumbnail, the PNG is
                                        // the one read.
                                        string name1 = name.Replace(".jpg", ".png");
                                        if (System.IO.File.Exists(name1))
                                        {
                                            name = name1;
                                        }

                                        byte[] imageArray = System.IO.File.ReadAllBytes(name);
                                        res.base64 = "data:image/png;base64," + Convert.ToBase64String(imageArray);
                                        AjouteDebug("addMediaItem: TODO!!");
                                    }
                                    catch (Exception ex)
                                    {
                                        this.AjouteDebug("addMediaItem ImageToBase64 error: " + ex.Message);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this.AjouteDebug("addMediaItem ImageToBase64 error: " + ex.Message);
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Finds rows whose text matches name and appends each readable one to tvtParams: command2
        /// gets its path and command3 its id. Both lists are ';'-separated and appended in the same
        /// order, so they line up. Existing content is kept, so a second call extends both lists.
        /// mode is both the search type and the access-check type, except that mode 1 is checked as
        /// 0.
        /// </summary>
        public async Task searchLevelPlaylist(NorraRia.Models.Users.TVTUser myTVTUser, QuaviZo.sources.TVTAwesomiumParams tvtParams, string name, int mode)
        {
            try
            {
                List<MediaItems?>? mil = await _mediaItemRepository.SearchByTextAsync(name, mode, 0, 2);
                AjouteDebug("searchLevelPlaylist mode=" + mode.ToString() + " mil=" + NorraRia.Datas.Common.Utilities.SerializationUtils.SerializeObject(mil));
                int mode1 = mode;
                if (mode == 1)
                {
                    mode1 = 0;
                }

                if (mil != null && mil.Count > 0)
                {
                    for (int i = 0; i < mil.Count; i++)
                    {
                        // Each hit is checked on its own path. Only type 0 and the database types
                        // can pass verifyIfUserCanAccessMedia, so any other mode adds nothing.
                        string origName = await getFullMediaItemName(mil[i].compteur, "");
                        origName = origName.TrimEnd('\\');
                        var tmi = await verifyIfUserCanAccessMedia(myTVTUser, origName, mode1, false, null, false);
                        if (tmi != null)
                        {
                            if (tvtParams.command2 != "")
                            {
                                tvtParams.command2 += ";";
                            }

                            tvtParams.command2 += origName;

                            if (tvtParams.command3 != "")
                            {
                                tvtParams.command3 += ";";
                            }

                            tvtParams.command3 += mil[i].compteur.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.AjouteDebug("searchLevelPlaylist Exception error:" + ex.Message);
            }
        }
        
        /// <summary>
        /// Recherche des médias par nom dans la base de données
        /// </summary>
        /// <param name="myTVTUser">Utilisateur courant</param>
        /// <param name="searchTerm">Terme de recherche</param>
        /// <param name="mediaType">Filtre par type de média (0=tous)</param>
        /// <returns>Liste des médias trouvés</returns>
        public async Task<List<NorraRia.Models.Medias.TvtAngMediaItem>> searchMediasByNameAsync(
            TVTUser myTVTUser, 
            string searchTerm, 
            int mediaType = 0)
        {
            // Searches by text and returns the readable hits as entries, never null; an error
            // yields an empty list. Access is checked on each hit's parent folder.
            try
            {
                List<MediaItems?>? mil = await _mediaItemRepository.SearchByTextAsync(searchTerm, mediaType, 0, 2);
                AjouteDebug($"searchMediasByNameAsync term={searchTerm} type={mediaType} results={NorraRia.Datas.Common.Utilities.SerializationUtils.SerializeObject(mil)}");

                var results = new List<NorraRia.Models.Medias.TvtAngMediaItem>();
                
                if (mil != null && mil.Count > 0)
                {
                    foreach (var item in mil)
                    {
                        string origName = await getFullMediaItemName(item.level, "");
                        origName = origName.TrimEnd('\\');
                        
                        // mediaType 1 and 0 both mean the video tree, and
                        // verifyIfUserCanAccessMedia knows that tree only as type 0.
                        int tempType = mediaType == 1 ? 0 : mediaType;
                        
                        // Vérifier les permissions d'accès
                        var tmi = await verifyIfUserCanAccessMedia(myTVTUser, origName, tempType, false, null, false);
                        if (tmi != null)
                        {
                            TvtAngMediaItem? tm = await addMediaItem(myTVTUser, item, origName, mediaType, 0);
                            if (tm != null)
                            {
                                results.Add(tm);
                            }
                        }
                    }
                }
                
                AjouteDebug($"searchMediasByNameAsync res={NorraRia.Datas.Common.Utilities.SerializationUtils.SerializeObject(mil)}");
                return results;
            }
            catch (Exception ex)
            {
                AjouteDebug("searchMediasByNameAsync Exception: " + ex.Message);
                return new List<NorraRia.Models.Medias.TvtAngMediaItem>();
            }
        }

        /// <summary>
        /// Searches inside a folder, which is the user's starting folder when level is 0,
        /// optionally including all of its subfolders. Unlike getMediasFromUserId, no permission
        /// bits are tested; only video and database searches get a path check. Returns null when no
        /// folder can be resolved, access is refused, or nothing matches.
        /// </summary>
        public async Task<List<TvtAngMediaItem>?> searchMedias(TVTUser myTVTUser, int type, int level, string search, bool includeSubdir = false, int notBase64 = 0, int createDateMode = 0)
        {
            AjouteDebug("searchMedias2 type=" + type.ToString() + "level=" + level.ToString() + " search=" + search + " includeSubDir=" + includeSubdir.ToString() + " createDateMode=" + createDateMode.ToString());

            int mediaType = 0;
            int startingLevel = 0;

            switch (type)
            {
                case 4:
                    mediaType = 4;
                    startingLevel = myTVTUser.startingLevelTemplates;
                    break;
                case 5:
                case 16:
                case 28:
                    mediaType = 5;
                    startingLevel = myTVTUser.startingLevelDatabase;
                    break;
                case 15:
                    mediaType = 5;
                    startingLevel = myTVTUser.startingLevelMD;
                    break;
                case 17:
                    // Type 17 uses the first nonzero read-only database root, as in
                    // getMediasFromUserId.
                    mediaType = 5;

                    int fstartRight = 525;
                    for (int i = 0; i < 5; i += 2)
                    {
                        int userRemoteControlStartingLevelDatabase = myTVTUser.R.rights[fstartRight + i];
                        if (userRemoteControlStartingLevelDatabase != 0)
                        {
                            startingLevel = userRemoteControlStartingLevelDatabase;
                            break;
                        }
                    }
                    if (startingLevel == 0)
                    {
                        return null;
                    }

                    break;
                case 6:
                    mediaType = 6;
                    startingLevel = myTVTUser.startingLevelTemplates1b;
                    break;
                case 7:
                    mediaType = 7;
                    startingLevel = myTVTUser.startingLevelGroups;
                    break;
                case 11:
                    if (myTVTUser.startingLevelmz.ToLower() == "veldania")
                    {
                        startingLevel = await getIDFromName(@"designs\veldania\_default\Widgets\Meteo");
                    }
                    else
                    {
                        if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                        {
                            startingLevel = await getIDFromName(@"designs\obnotec\ad\_default\Widgets\Meteo");
                        }
                        else
                        {
                            startingLevel = await getIDFromName(@"designs\_default\Widgets\Meteo");
                        }
                    }

                    mediaType = 11;
                    break;
                case 12:
                    if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                    {
                        startingLevel = await getIDFromName(@"designs\obnotec\ad\_default\Widgets\Social");
                    }
                    else
                    {
                        startingLevel = await getIDFromName(@"designs\_default\Widgets\Social");
                    }

                    mediaType = 12;
                    break;
                case 14:
                    startingLevel = await getIDFromName(@"designs\_default\Widgets\Horloges");
                    mediaType = 14;
                    break;
                case 18:
                    if (myTVTUser.startingLevelmz.ToLower() == "veldania")
                    {
                        startingLevel = await getIDFromName(@"designs\veldania\_default\Widgets\messages");
                    }
                    else
                    {
                        startingLevel = await getIDFromName(@"designs\_default\Widgets\messages");
                    }

                    mediaType = 18;
                    break;
                case 19:
                    startingLevel = await getIDFromName(@"designs\_default\Widgets\horoscopes");
                    mediaType = 19;
                    break;
                case 21:
                    startingLevel = await getIDFromName(@"designs\_default\Widgets\citations");
                    mediaType = 21;
                    break;
                case 23:
                    if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                    {
                        startingLevel = await getIDFromName(@"designs\obnotec\ad\_default\Widgets\divers");
                    }
                    else
                    {
                        startingLevel = await getIDFromName(@"designs\_default\Widgets\divers");
                    }

                    mediaType = 23;
                    break;
                case 24:
                    if (myTVTUser.startingLevelmz.ToLower() == "veldania")
                    {
                        startingLevel = await getIDFromName(@"designs\veldania\_default\Widgets\Meteo");
                    }
                    else
                    {
                        if (myTVTUser.startingLevelmz.ToLower() == "obnotec\\ad")
                        {
                            startingLevel = await getIDFromName(@"designs\obnotec\ad\_default\Widgets\Meteo");
                        }
                        else
                        {
                            startingLevel = await getIDFromName(@"designs\_default\Widgets\Meteo");
                        }
                    }

                    mediaType = 24;
                    break;
                case 25:
                    startingLevel = await getIDFromName(@"designs\_default\Widgets");
                    mediaType = 25;
                    break;
                case 26:
                    startingLevel = await getIDFromName(@"designs\veldania\_default\Widgets\intramuros");
                    mediaType = 26;
                    break;
                case 27:
                    startingLevel = await getIDFromName(@"designs\_default\Widgets\subwidgets");
                    mediaType = 27;
                    break;
                default:
                    mediaType = 1;
                    startingLevel = myTVTUser.startingLevelVideos;
                    break;
            }

            AjouteDebug("searchMedias2 pahse2");
            List<TvtAngMediaItem>? res = null;

            try
            {
                string root = "";

                // level 0 means the starting folder. A user without one gets null.
                if (level == 0)
                {
                    level = startingLevel;
                }

                if (level == 0)
                {
                    return null;
                }

                // The folder's path is resolved here for the access check and resolved again when
                // the results are built.
                root = await getFullMediaItemName(level, "");
                AjouteDebug("searchMedias2  rootname=" + root + " level=" + level.ToString());

                switch (mediaType)
                {
                    case 1:
                        var tmi = await verifyIfUserCanAccessMedia(myTVTUser, root, 0, false, null, false);
                        if (tmi == null)
                        {
                            return null;
                        }

                        break;
                    case 5:
                        var tmi1 = await verifyIfUserCanAccessMedia(myTVTUser, root, 5, false, null, false);
                        if (tmi1 == null)
                        {
                            return null;
                        }

                        break;
                    default:
                        break;
                }

                forSubdir? ls = null;
                int modeSubdir = 0;
                // With includeSubdir, every folder below level, level included, is collected both
                // as a quoted, comma-separated string and as an id list. Both are passed to the
                // search.
                if (includeSubdir == true)
                {
                    modeSubdir = 1;
                    ls = await getSubDirMediaItems(level, "");

                    // ids is filled only when the new forSubdir comes with a list; listSubDirs is
                    // always built.
                    if (ls.ids != null)
                    {
                        AjouteDebug("searchMedias2 listSubDirs count=" + ls.ids.Count.ToString());
                    }
                }

                List<MediaItems?>? mil = await _mediaItemRepository.SearchByTextAsync(search, mediaType, level, modeSubdir, ls?.listSubDirs ?? "", ls?.ids, createDateMode);

                if (mil != null && mil.Count > 0)
                {
                    AjouteDebug("searchMedias2 count=" + mil.Count.ToString());

                    if (res == null)
                    {
                        res = new List<TvtAngMediaItem>();
                    }

                    root = "";
                    // With subfolders, each hit is built from its own parent's path; otherwise
                    // root is resolved once for level. Directories are always built with notBase64
                    // 1.
                    if (includeSubdir)
                    {
                        for (int i = 0; i < mil.Count; i++)
                        {
                            root = await getFullMediaItemName(mil[i].level, "");
                            if (mil[i].dirType == 1)
                            {
                                TvtAngMediaItem? img = await addMediaItem(myTVTUser, mil[i], root, type, 1);
                                if (img != null)
                                {
                                    res.Add(img);
                                }
                            }
                            else
                            {
                                TvtAngMediaItem? img = await addMediaItem(myTVTUser, mil[i], root, type, notBase64);
                                if (img != null)
                                {
                                    res.Add(img);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Tous est dans le même level
                        root = await getFullMediaItemName(level, "");
                        for (int i = 0; i < mil.Count; i++)
                        {
                            if (mil[i].dirType == 1)
                            {
                                TvtAngMediaItem? img = await addMediaItem(myTVTUser, mil[i], root, type, 1);
                                if (img != null)
                                {
                                    res.Add(img);
                                }
                            }
                            else
                            {
                                TvtAngMediaItem? img = await addMediaItem(myTVTUser, mil[i], root, type, notBase64);
                                if (img != null)
                                {
                                    res.Add(img);
                                }
                            }
                        }
                    }

                    res.Sort();
                }
                else
                {
                    AjouteDebug("searchMedias2 no result");
                }
            }
            catch (Exception ex)
            {
                this.AjouteDebug("searchMedias2 Exception error:" + ex.Message.ToString());
            }

            return res;
        }

        /// <summary>
        /// Depth-first walk that appends level, then every folder below it. For level 12 with child
        /// 15, whose child is 17, listSubDirs becomes "'12','15','17'", and ids gets 12, 15 and 17
        /// when the list exists.
        /// </summary>
        private async Task<forSubdir> getSubDirMediaItems1(int level, forSubdir fs)
        {
            if (fs.listSubDirs != "")
            {
                fs.listSubDirs += ",";
            }

            fs.listSubDirs += "'" + level.ToString() + "'";
            
            if (fs.ids!=null)
            {
                fs.ids.Add(level);
            }
                
            List<MediaItems?>? mild = await _mediaItemRepository.GetDirectoriesByLevelAsync(level);

            if (mild != null && mild.Count > 0)
            {
                for (int i = 0; i < mild.Count; i++)
                {
                    fs = await getSubDirMediaItems1(mild[i].compteur, fs);
                }
            }

            return fs;
        }

        /// <summary>
        /// source seeds the string, so a caller can put ids in front. On an exception, the ids
        /// collected so far are returned.
        /// </summary>
        private async Task<forSubdir> getSubDirMediaItems(int level, string source)
        {
            forSubdir fs = new forSubdir();
            fs.listSubDirs = source;
            try
            {
                fs = await getSubDirMediaItems1(level, fs);
            }
            catch (Exception ex)
            {
                this.AjouteDebug("getSubDirMediaItems Exception error:" + ex.Message.ToString());
            }

            return fs;
        }

        /// <summary>
        /// Rebuilds the thumbnail and metadata of one item from its file, which is assumed to sit
        /// in the video tree. Returns false when the row is missing, generation fails, or an
        /// exception occurs.
        /// </summary>
        public async Task<bool> updateThumbnailFromId(int fileId, int idUser)
        {
            try
            {
                this.AjouteDebug("updateThumbnailFromId fileId=" + fileId.ToString());
                MediaItems? mi = await _mediaItemRepository.GetByIdAsync(fileId);
                if (mi != null)
                {
                    mi.putArgument();
                    string origName = await getFullMediaItemName(fileId, "");
                    origName = origName.TrimEnd('\\');
                    string res = AppConfig.Configuration.mediasDir + @"\videos\" + origName;
                    this.AjouteDebug("updateThumbnailFromId filename=" + res);
                    bool b = await updateThumbnail(mi, res, idUser);
                    return b;
                }
                else
                {
                    AjouteDebug("updateThumbnailFromId cannot find mi");
                }
            }
            catch (Exception ex)
            {
                this.AjouteDebug("updateThumbnailFromId Exception error:" + ex.Message.ToString());
            }

            return false;
        }

        /// <summary>
        /// Generates a 256 by 256 thumbnail and stores duration and size on mi before saving it.
        /// PNG and JPG files may first be re-encoded, or shrunk to the largest size allowed by the
        /// nearest sized ancestor folder. Returns false only when no thumbnail result comes back.
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        public async Task<bool> updateThumbnail(MediaItems mi, string res, int idUser)
        {
            AjouteDebug("updateThumbnail P1 res=" + res);
            string res1 = res;
            // For a PDF, page one is rendered to a large JPEG that becomes the thumbnail source,
            // while res still names the PDF for everything else. If rendering fails, the PDF
            // itself is passed on. The extension test is case-sensitive.
            if (System.IO.Path.GetExtension(res) == ".pdf")
            {
                string highdef = ThumbnailTempNames.getVignetteVideoTempNameOriginalSize(res);
                if (gerePDF(res, highdef))
                {
                    res1 = highdef;
                }
            }

            AjouteDebug("updateThumbnail P2 res=" + res);
            string temp = ThumbnailTempNames.getVignetteVideoTempName(res, false);
            AjouteDebug("updateThumbnail P3 temp=" + temp);
            NorraRia.Datas.Common.Utilities.customIO.creeTousDirectory(temp);

            AjouteDebug("updateThumbnail P4");
            int THUMB_SIZE = 256;
            var tr = await _thumbnailService.GenerateThumbnailAsync(res1, temp, THUMB_SIZE, THUMB_SIZE);

            if (tr == null)
            {
                AjouteDebug("updateThumbnail cannot get ThumbnailResult");
                return false;
            }

            AjouteDebug("updateThumbnail P5 tr.DurationInSeconds=" + tr.DurationInSeconds.ToString());
            int duration = 0;
            if (tr.DurationInSeconds != null)
            {
                // The cast applies before the multiplication, so 12.7 seconds is stored as 12000
                // ms.
                duration = (int)tr.DurationInSeconds * 1000;
            }
            else
            {
                duration = 0;
            }

            string ext = System.IO.Path.GetExtension(res);
            AjouteDebug("updateThumbnail duration=" + duration.ToString() + " ext=" + ext + " tr=" + NorraRia.Datas.Common.Utilities.SerializationUtils.SerializeObject(tr));
            // A nonzero duration is also written, in ms, to a text file in a temp folder beside
            // the media. The file is named after the media with its dot turned into an underscore:
            // "a\clip.mp4" gives "a\temp\clip_mp4.txt". Its modification time is copied from the
            // media. A name without a dot, or any I/O error, skips the file silently.
            if (duration != 0)
            {
                try
                {
                    string name1 = System.IO.Path.GetFileName(res);

                    int dotIndex = name1.LastIndexOf('.');
                    string name = System.IO.Path.GetDirectoryName(res) + "\\temp\\" + name1.Substring(0, dotIndex) + "_" + name1.Substring(dotIndex + 1) + ".txt";

                    StreamWriter sw = System.IO.File.CreateText(name);
                    sw.Write(duration.ToString());
                    sw.Close();

                    FileInfo fi = new FileInfo(res);

                    FileInfo fisw = new FileInfo(name);
                    fisw.LastWriteTime = fi.LastWriteTime;
                }
                catch
                {
                }
            }

            mi.duration = duration;
            mi.sizex = tr.OriginalWidth;
            mi.sizey = tr.OriginalHeight;

            // Only PNG and JPG files, with the extension in any case, are resized or re-encoded.
            if (ext.ToLower() == ".png" || ext.ToLower() == ".jpg")
            {
                // The limits come from the nearest ancestor directory with a size set. (0, 0), or
                // a limit with either side 0, disables resizing.
                var m = await FindMaxWidthAndHeightAsync(mi.level);
                int fmw = m.Item1;
                int fmh = m.Item2;
                AjouteDebug("findMaxWithAndHeight:" + fmw.ToString() + "x" + fmh.ToString());

                string final = System.IO.Path.GetDirectoryName(res) + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(res) + "_original" + System.IO.Path.GetExtension(res);
                string mimeType = MimeTypeHelper.GetMimeFromFile(res);
                AjouteDebug("ext=" + ext + " mimeType=" + mimeType);

                // A .jpg whose content is reported as image/x-png is always redrawn through
                // System.Drawing and saved as JPEG. It is shrunk first when it exceeds the limits.
                if (ext.ToLower() == ".jpg" && mimeType == "image/x-png")
                {
                    AjouteDebug("Progressive JPEG détecté!");
                    bool hd = false;
                    if (fmw != 0 && fmh != 0)
                    {
                        // Scaling keeps the aspect ratio and fits both limits. For 4000x3000 in
                        // 1920x1080, the width is capped first, giving 1920x1440. The height is
                        // still too big, so it becomes 1080 and the width 1080 / 0.75 = 1440,
                        // ending at 1440x1080.
                        if (mi.sizex > fmw || mi.sizey > fmh)
                        {
                            hd = true;
                            if (mi.sizex > fmw)
                            {
                                float y = (float)mi.sizey / (float)mi.sizex;

                                mi.sizex = fmw;
                                mi.sizey = (int)(y * mi.sizex);
                                if (mi.sizey > fmh)
                                {
                                    mi.sizey = fmh;
                                    mi.sizex = (int)(mi.sizey / y);
                                }
                            }
                            else
                            {
                                float x = (float)mi.sizex / (float)mi.sizey;

                                mi.sizey = fmh;
                                mi.sizex = (int)(x * mi.sizey);
                                if (mi.sizex > fmw)
                                {
                                    mi.sizex = fmw;
                                    mi.sizey = (int)(mi.sizex / x);
                                }
                            }

                            // Truncation can leave a 16:9 result a pixel or two off. These snaps
                            // force 1920 by 1078 to 1082 to 1080, and the 3840 cases to 2160, in
                            // both orientations. For example, 4000x2249 scaled to 1920 wide gives
                            // 1079.5, truncated to 1079, then snapped to 1080.
                            if (mi.sizex == 1920 && mi.sizey >= 1078 && mi.sizey <= 1082)
                            {
                                mi.sizey = 1080;
                            }

                            if (mi.sizey == 1920 && mi.sizex >= 1078 && mi.sizex <= 1082)
                            {
                                mi.sizex = 1080;
                            }

                            if (mi.sizex == 3840 && mi.sizey >= 2156 && mi.sizey <= 2164)
                            {
                                mi.sizey = 2160;
                            }

                            if (mi.sizey == 3840 && mi.sizex >= 2156 && mi.sizex <= 2164)
                            {
                                mi.sizex = 2160;
                            }
                        }

                        AjouteDebug("Progressive JPEG transcode!");
                        FileInfo fi = new FileInfo(res);

                        // The original is parked as "<name>_original" in the temp folder so it can
                        // be restored if encoding fails. Any older copy there is deleted first,
                        // because File.Move refuses an existing destination.
                        if (System.IO.File.Exists(final))
                        {
                            try
                            {
                                System.IO.File.Delete(final);
                            }
                            catch
                            {
                            }
                        }

                        System.IO.File.Move(res, final);

                        using (System.Drawing.Image im = System.Drawing.Image.FromFile(final))
                        {
                            // The 24-bit RGB target has no alpha channel. Without a reduction, its
                            // size is the one read from the file.
                            using (System.Drawing.Bitmap bm = new System.Drawing.Bitmap(mi.sizex, mi.sizey, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                            {
                                using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bm))
                                {
                                    // The image is scaled to the size of the target bitmap.
                                    var rect = new System.Drawing.Rectangle(0, 0, bm.Width, bm.Height);
                                    gr.DrawImage(im, rect);
                                }

                                bm.Save(res, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                        }

                        // On success, the parked original is deleted. After a reduction, the real
                        // size is read back from the new file. The modification time is copied
                        // from the original in either case.
                        if (System.IO.File.Exists(res))
                        {
                            if (hd)
                            {
                                MediaInfo mediaInfo = _mediaInfoService.GetMediaInfo(res);
                                mi.sizex = mediaInfo.Width;
                                mi.sizey = mediaInfo.Height;
                            }

                            AjouteDebug("Progressive JPEG transcode succeeded!");

                            FileInfo fifinal = new FileInfo(res);
                            fifinal.LastWriteTime = fi.LastWriteTime;

                            try
                            {
                                System.IO.File.Delete(final);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // On failure, the parked original is moved back unchanged.
                            AjouteDebug("Progressive JPEG transcode no success!");
                            System.IO.File.Move(final, res);

                            FileInfo fifinal = new FileInfo(res);
                            fifinal.LastWriteTime = fi.LastWriteTime;
                        }
                    }
                }

                // This second pass shrinks any PNG or JPG still above the limits, using the
                // thumbnail service to write from the parked original back to res. After a
                // reduction in the first pass the size normally already fits, and this pass is
                // skipped.
                if (fmw != 0 && fmh != 0)
                {
                    AjouteDebug("updateThumbnail findMaxWithAndHeight:" + fmw.ToString() + "x" + fmh.ToString());
                    if (mi.sizex > fmw || mi.sizey > fmh)
                    {
                        AjouteDebug("updateThumbnail too big size: " + mi.sizex.ToString() + "x" + mi.sizey.ToString() + " for " + res);
                        if (mi.sizex > fmw)
                        {
                            float y = (float)mi.sizey / (float)mi.sizex;

                            mi.sizex = fmw;
                            mi.sizey = (int)(y * mi.sizex);
                            if (mi.sizey > fmh)
                            {
                                mi.sizey = fmh;
                                mi.sizex = (int)(mi.sizey / y);
                            }
                        }
                        else
                        {
                            float x = (float)mi.sizex / (float)mi.sizey;

                            mi.sizey = fmh;
                            mi.sizex = (int)(x * mi.sizey);
                            if (mi.sizex > fmw)
                            {
                                mi.sizex = fmw;
                                mi.sizey = (int)(mi.sizex / x);
                            }
                        }

                        if (mi.sizex == 1920 && mi.sizey >= 1078 && mi.sizey <= 1082)
                        {
                            mi.sizey = 1080;
                        }

                        if (mi.sizey == 1920 && mi.sizex >= 1078 && mi.sizex <= 1082)
                        {
                            mi.sizex = 1080;
                        }

                        if (mi.sizex == 3840 && mi.sizey >= 2156 && mi.sizey <= 2164)
                        {
                            mi.sizey = 2160;
                        }

                        if (mi.sizey == 3840 && mi.sizex >= 2156 && mi.sizex <= 2164)
                        {
                            mi.sizex = 2160;
                        }

                        AjouteDebug("must reduce to " + mi.sizex.ToString() + "x" + mi.sizey.ToString());

                        FileInfo fi = new FileInfo(res);
                        if (System.IO.File.Exists(final))
                        {
                            try
                            {
                                System.IO.File.Delete(final);
                            }
                            catch
                            {
                            }
                        }

                        System.IO.File.Move(res, final);

                        var trA = await _thumbnailService.GenerateThumbnailAsync(final, res, mi.sizex, mi.sizey);

                        // If the resize gives no result, the original is restored. If it reports
                        // success but no file exists, the original is restored as well. Only a
                        // file that exists replaces the original, and its real size is read back.
                        if (trA == null)
                        {
                            AjouteDebug("updateThumbnail cannot reduce " + res1);
                            System.IO.File.Move(final, res);

                            FileInfo finfo = new FileInfo(res);
                            finfo.LastWriteTime = fi.LastWriteTime;
                        }
                        else
                        {
                            AjouteDebug("updateThumbnailsuccedd to reduce " + res1);
                            
                            if (System.IO.File.Exists(res))
                            {
                                MediaInfo mediaInfo = _mediaInfoService.GetMediaInfo(res);
                                mi.sizex = mediaInfo.Width;
                                mi.sizey = mediaInfo.Height;
                                AjouteDebug("succeeded to reduce to " + mi.sizex.ToString() + "x" + mi.sizey.ToString());
                                FileInfo finfo = new FileInfo(res);
                                finfo.LastWriteTime = fi.LastWriteTime;

                                try
                                {
                                    System.IO.File.Delete(final);
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                System.IO.File.Move(final, res);

                                FileInfo finfo = new FileInfo(res);
                                finfo.LastWriteTime = fi.LastWriteTime;
                            }
                        }
                    }
                }
            }

            AjouteDebug("updateThumbnail avant size=" + mi.sizex.ToString() + "x" + mi.sizey.ToString());
            // Saves duration, width, height and anything else changed on mi, recording idUser as
            // the editor.
            await _mediaItemRepository.UpdateAsync(mi, idUser, false);
            return true;
        }

        /// <summary>
        /// Renders page one of a PDF to a JPEG at highdef with its longer side at 1920 pixels,
        /// through PdfDocumentProcessor.CreateBitmap. The PDF's modification time is copied onto
        /// the image. Any exception returns false.
        /// </summary>
        private bool gerePDF(string namePDF, string highdef)
        {
            try
            {
                int wpage = 1920;
                using (var pdfDocumentProcessor = new DevExpress.Pdf.PdfDocumentProcessor())
                {
                    pdfDocumentProcessor.LoadDocument(namePDF, true);

                    FileInfo fi = new FileInfo(namePDF);

                    System.Drawing.Bitmap bmp = pdfDocumentProcessor.CreateBitmap(1, wpage);
                    bmp.Save(highdef, System.Drawing.Imaging.ImageFormat.Jpeg);

                    FileInfo fisw = new FileInfo(highdef);
                    fisw.LastWriteTime = fi.LastWriteTime;
                }

                return true;
            }
            catch (Exception ex)
            {
                AjouteDebug("cannot create page 1 for " + namePDF + " error:" + ex.Message);
            }

            return false;
        }
        
        /// <summary>
        /// Climbs from dirID to the first directory with a width or height set and returns both
        /// values. Returns (0, 0) for dirID 0, and when it meets a file, a missing row, or a
        /// top-level directory without a size.
        /// </summary>
        public async Task<(int, int)> FindMaxWidthAndHeightAsync(int dirID)
        {
            if (dirID == 0)
            {
                return (0, 0);
            }

            MediaItems? mi = await _mediaItemRepository.GetByIdAsync(dirID);
            if (mi != null && mi.dirType == 1)
            {
                if (mi.sizex != 0 || mi.sizey != 0)
                {
                    return (mi.sizex, mi.sizey);
                }
                else
                {
                    if (mi.Level != 0)
                    {
                        var res = await FindMaxWidthAndHeightAsync(mi.Level);
                        return res;
                    }
                }
            }

            return (0, 0);
        }

        /// <summary>
        /// Sets newDate on dirID and then on each ancestor in turn. It stops at the first row that
        /// is missing, is not a directory, or is not of type 1. Errors are logged and end the
        /// climb.
        /// </summary>
        private async Task updateLastModifiedDateForDirectory(int dirID, DateTime newDate, bool legal)
        {
            try
            {
                AjouteDebug("updateLastModifiedDateForDirectory dirID=" + dirID.ToString());
                MediaItems? mi = await _mediaItemRepository.GetByIdAsync(dirID);
                if (mi == null || mi.dirType != 1 || mi.type != 1)
                {
                    AjouteDebug("updateLastModifiedDateForDirectory mi=null or dirtype!=1 !");
                    return;
                }

                mi.lastModified = newDate;
                await _mediaItemRepository.UpdateAsync(mi, dirID, false);

                if (mi.level != 0)
                {
                    await updateLastModifiedDateForDirectory(mi.level, newDate, legal);
                }
            }
            catch (Exception ex)
            {
                this.AjouteDebug("updateLastModifiedDateForDirectory Exception error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Reads mi's parameters file from the video tree and hands it to an external helper
        /// through fixed request and response files under BraraLinDir. The request names the target
        /// folder, a fixed subfolder beside mi, and the response lists the files to import.
        /// startTVTCore(2) runs the helper and waits, so the response is read only after the helper
        /// exits or is killed.
        /// </summary>
        private async Task chercheMediasPourCacheServeurSharePoint(MediaItems mi)
        {
            try
            {
                string origName = await getFullMediaItemName(mi.Compteur, "");
                origName = origName.TrimEnd('\\');
                this.AjouteDebug("chercheMediasPourCacheServeurSharePoint origName=" + origName);

                // root1 is the folder part of the item's path. It is used to build the target
                // folder and is passed to each import.
                string? root1 = Path.GetDirectoryName(origName);

                QuaviZo.sources.TVTAwesomiumParams? tvtParams = new QuaviZo.sources.TVTAwesomiumParams();

                string name = AppConfig.Configuration.mediasDir + @"\videos\" + origName;
                this.AjouteDebug("chercheMediasPourCacheServeurSharePoint filename=" + name + " root1=" + root1);
                QuaviZo.sources.TVTAwesomiumParams? reso = tvtParams.load(name);
                if (reso != null)
                {
                    AjouteDebug("succeed");

                    name = AppConfig.Configuration.BraraLinDir + @"\prive\dotnet\TVTSchedulerScanner\TVTCore\sharepointWeb.xml";

                    this.AjouteDebug("save to " + name);
                    string name2 = AppConfig.Configuration.mediasDir + @"\videos\" + root1;
                    name2 += @"\SharepointFiles";
                    reso.command10 = name2;
                    reso.write(name);

                    startTVTCore(2);

                    name = AppConfig.Configuration.BraraLinDir + @"\prive\dotnet\TVTSchedulerScanner\TVTCore\sharepointresWeb.xml";

                    if (File.Exists(name))
                    {
                        QuaviZo.sources.TVTAwesomiumParams? res = reso.load(name);
                        if (res != null)
                        {
                            // A status other than "OK" is only logged; the file list is still
                            // processed.
                            if (res.command1 != "OK")
                            {
                                this.AjouteDebug("chercheMediasPourCacheServeurSharePoint problem=" + res.command1);
                            }

                            if (res.command2 != "")
                            {
                                this.AjouteDebug("chercheMediasPourCacheServeurSharePoint files=" + res.command2);

                                // Each ';'-separated name is imported on its own, in list order.
                                List<string> files = res.command2.Split(';').ToList();
                                if (files != null && files.Count > 0)
                                {
                                    for (int i = 0; i < files.Count; i++)
                                    {
                                        await chercheMediasPourCacheServeurSharePointOne(mi, files[i], root1);
                                    }

                                    return;
                                }
                            }
                            else
                            {
                                this.AjouteDebug("chercheMediasPourCacheServeurSharePoint nothing in command2!");
                                return;
                            }
                        }
                        else
                        {
                            this.AjouteDebug("chercheMediasPourCacheServeurSharePoint res file problem");
                            return;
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
                this.AjouteDebug("chercheMediasPourCacheServeurSharePoint catch error: " + ex.Message);
            }
        }

        /// <summary>
        /// Finds or creates the fixed subfolder among mi's siblings, then finds the file in it by
        /// name or title, or creates a row for it. Finally it rebuilds the file's thumbnail from
        /// the copy on disk and journals the change. A freshly created folder is not searched, so
        /// its file row is always created.
        /// </summary>
        private async Task chercheMediasPourCacheServeurSharePointOne(MediaItems mi, string filename, string? root1)
        {
            try
            {
                string nomDir = "SharepointFiles";
                string root = AppConfig.Configuration.mediasDir + @"\videos\" + root1;
                root = root + @"\" + nomDir;
                this.AjouteDebug("chercheMediasPourCacheServeurSharePointOne filename=" + filename + " root=" + root1 + " root=" + root);

                MediaItems? rootMi = null;
                MediaItems? fileMi = null;

                List<MediaItems?>? tlasd = await _mediaItemRepository.GetByLevelAsync(mi.level);

                    
                if (tlasd != null && tlasd.Count > 0)
                {
                    for (int n = 0; n < tlasd.Count; n++)
                    {
                        if (tlasd[n].dirType == 1)
                        {
                            if (tlasd[n].name == nomDir)
                            {
                                rootMi = tlasd[n];
                                break;
                            }
                        }
                    }
                }

                if (rootMi == null)
                {
                    AjouteDebug("chercheMediasPourCacheServeurSharePointOne doit créer " + root);

                    // A missing subfolder is created as a type-1 directory under mi's parent; if
                    // the insert fails, nothing more is done.
                    rootMi = await CreateMediaItems(mi.level, 1, 1, "", nomDir, 0, 0, "");
                    if (rootMi == null)
                    {
                        return;
                    }

                    await _journalModifRepository.FinChangementPourMediaItemAsync(0, 2, 0, rootMi.Compteur, 4, "");
                }
                else
                {
                    List<MediaItems?>? tla = await _mediaItemRepository.GetByLevelAsync(rootMi.compteur);

                    if (tla != null && tla.Count > 0)
                    {
                        for (int i = 0; i < tla.Count; i++)
                        {
                            if (tla[i].name == filename || tla[i].title == filename)
                            {
                                fileMi = tla[i];
                                break;
                            }
                        }
                    }
                }

                if (fileMi == null)
                {
                    this.AjouteDebug("chercheMediasPourCacheServeurSharePointOne create MediaItems: " + filename);

                    fileMi = await CreateMediaItems(rootMi.compteur, 1, 0, "", filename, 0, 0, "");
                }

                if (fileMi != null)
                {
                    string name = root + @"\" + filename;

                    this.AjouteDebug("chercheMediasPourCacheServeurSharePointOne update thumbnail for: " + name);
                    // The thumbnail is rebuilt with user id 0 recorded as the editor.
                    await updateThumbnail(fileMi, name, 0);
                    await _journalModifRepository.FinChangementPourMediaItemAsync(0, 2, 0, fileMi.compteur, 4, "");
                }

            }
            catch (Exception ex)
            {
                this.AjouteDebug("chercheMediasPourCacheServeurSharePointOne catch error: " + ex.Message);
            }
        }

        /// <summary>
        /// Inserts a new row with zero size and an empty subtype. name becomes the title and
        /// filename the stored name, so callers pass the display text first. Returns null when the
        /// insert throws.
        /// </summary>
        public async Task<MediaItems?> CreateMediaItems(int level, int type, int dirType, string name, string filename, int duration, int encoded, string user = "")
        {
            try
            {
                MediaItems? res = new MediaItems()
                { level = level, type = type, dirType = dirType, name = filename, title = name, duration = duration, encoded = encoded, sizex = 0, sizey = 0, subtype = "" };

                var resA = await _mediaItemRepository.CreateAsync(res, user);
                return resA;
            }
            catch (Exception ex)
            {
                string error = ex.Message;
                AjouteDebug("createMediaItemsCE error=" + error);
            }

            return null;
        }

        /// <summary>
        /// Runs the helper executable from its folder with com as its only argument, and blocks the
        /// calling thread while it runs. It waits one second, then checks up to 1000 times every
        /// 100 ms, about 101 seconds in all, and kills the process if it is still running. Errors
        /// are logged and otherwise ignored.
        /// </summary>
        private void startTVTCore(int com)
        {
            try
            {
                this.AjouteDebug("startTVTCore com=" + com.ToString());
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = "TVTSchedulerScannerCore.exe";
                startInfo.Arguments = com.ToString();

                // The working folder is the same folder in which the request and response files
                // are placed.
                string wd = AppConfig.Configuration.BraraLinDir + @"\prive\dotNET\TVTSchedulerScanner\TVTCore";
                startInfo.WorkingDirectory = wd;
                System.Diagnostics.Process process = null!;
                process = System.Diagnostics.Process.Start(startInfo)!;
                System.Threading.Thread.Sleep(1000);
                if (process != null)
                {
                    for (int i = 0; i < 1000; i++)
                    {
                        if (process.HasExited == true)
                        {
                            AjouteDebug("startTVTCore end detected");
                            break;
                        }

                        System.Threading.Thread.Sleep(100);
                    }
                }

                if (process != null)
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }

                    process.Close();
                    process.Dispose();
                    process = null!;
                }

                this.AjouteDebug("startTVTCore end");
            }
            catch (Exception ex)
            {
                this.AjouteDebug("startTVTCore catch error: " + ex.Message);
            }
        }

        /// <summary>
        /// Completes an upload. It checks both names, the destination extension and the sniffed
        /// MIME type of the temporary file. Then it checks write access to the target folder and,
        /// when databaseID is set, to that item, before handing over to
        /// createMediaItemAndBuildThumbnail with transcoding allowed. Any failed check or exception
        /// returns null.
        /// </summary>
        public async Task<TvtAngMediaItem?> UploadFileEnd(TVTUser myTVTUser, int dirID, int databaseID, string canvaId, string tempFilename, string destFilename)
        {
            if (MimeTypeHelper.validateString(tempFilename, false) == -1)
            {
                return null;
            }

            // A destination prefixed "complexFile:" skips this name check.
            // createMediaItemAndBuildThumbnail strips the prefix and validates the rest with its
            // own rule.
            if (!destFilename.StartsWith("complexFile:") && MimeTypeHelper.validateString(destFilename, false) == -1)
            {
                return null;
            }

            if (!MimeTypeHelper.CheckFileExtensionValid(destFilename))
            {
                AjouteDebug("UploadFileEnd not authorized (ext problem) for ID=" + dirID.ToString() + " name=" + destFilename + " temp=" + tempFilename);
                return null;
            }

            AjouteDebug("UploadFileEnd A4");

            try
            {
                AjouteDebug("UploadFileEnd A5");
                // tempFilename arrives as a bare name; the uploaded file is expected in the
                // uploads folder of mediasDir.
                tempFilename = AppConfig.Configuration.mediasDir + @"\uploads\" + tempFilename;
                string mimeType = MimeTypeHelper.GetMimeFromFile(tempFilename);
                AjouteDebug("UploadFileEnd mimeType=" + mimeType + " for temp=" + tempFilename);
                if (!MimeTypeHelper.CheckMimeTypeValid(mimeType, destFilename))
                {
                    AjouteDebug("UploadFileEnd not authorized (mime Type problem) for ID=" + dirID.ToString() + " name=" + destFilename + " temp=" + tempFilename);
                    return null;
                }

                string origName = await getFullMediaItemName(dirID, "");
                origName = origName.TrimEnd('\\');
                var tmi = await verifyIfUserCanAccessMedia(myTVTUser, origName, 0, true, null, false);
                if (tmi == null)
                {
                    AjouteDebug("UploadFileEnd not authorized for ID=" + dirID.ToString() + " name=" + origName);
                    return null;
                }

                // Replacing a database item also needs write access to that item's own path. Both
                // paths are checked in the video tree.
                if (databaseID != 0)
                {
                    origName = await getFullMediaItemName(databaseID, "");
                    origName = origName.TrimEnd('\\');
                    var tmid = await verifyIfUserCanAccessMedia(myTVTUser, origName, 0, true, null, false);
                    if (tmid == null)
                    {
                        AjouteDebug("UploadFileEnd not authorized for databaseID=" + dirID.ToString() + " name=" + origName);
                        return null;
                    }
                }

                AjouteDebug("UploadFileEnd dirID=" + dirID.ToString() + " databaseID=" + databaseID.ToString() + " canvaId=" + canvaId + " tempFilename=" + tempFilename + " destFilename=" + destFilename);
                TvtAngMediaItem? tm = await createMediaItemAndBuildThumbnail(myTVTUser, null, dirID, destFilename, tempFilename, databaseID, canvaId, true);
                AjouteDebug("UploadFileEnd SerializeObject=" + NorraRia.Datas.Common.Utilities.SerializationUtils.SerializeObject(tm));

                return tm;
            }
            catch (Exception ex)
            {
                this.AjouteDebug("UploadFileEnd Exception error:" + ex.Message);
            }

            return null;
        }
        /// <summary>
        /// Creates or reuses the row for an uploaded file, places the file on disk, builds its
        /// thumbnail and, when needed, queues a transcode job. When set, ChunkCopy is a file
        /// already on disk that is moved into place; otherwise postedFile is streamed and must be
        /// non-null. A nonzero databaseID replaces that existing item's file under its current
        /// name.
        /// </summary>
        private async Task<TvtAngMediaItem?> createMediaItemAndBuildThumbnail(TVTUser myTVTUser, Microsoft.AspNetCore.Http.IFormFile? postedFile, int dirID, string file, string ChunkCopy, int databaseID, string canvaId, bool mustTranscode)
        {
            string res = "";
            AjouteDebug("createMediaItemAndBuildThumbnail dirID=" + dirID.ToString() + " file=" + file + " databaseID=" + databaseID.ToString() + "  canvaId=" + canvaId);
            try
            {
                // dirID 0 means the user's video starting folder. Without one, the upload is
                // refused.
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

                List<TvtAngMediaItem?> men = new List<TvtAngMediaItem?>();

                string root = await getFullMediaItemName(dirID, "");

                AjouteDebug("createMediaItemAndBuildThumbnail root=" + root);

                var tmi = await verifyIfUserCanAccessMedia(myTVTUser, root, 0, true, null, false);
                if (tmi == null)
                {
                    return null;
                }

                bool mustUpdate = false;
                bool psdMode = false;

                MediaItems? mi;

                // When an existing item is replaced, the file name comes from the row, and the
                // write check passes the row itself so its id can match an authorized directory
                // directly.
                if (databaseID != 0)
                {
                    mi = await _mediaItemRepository.GetByIdAsync(databaseID);
                    if (mi == null)
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnail cannot get mi from DatabaseID=" + databaseID.ToString());
                        return null;
                    }

                    mi.putArgument();

                    file = mi.name;

                    string origName = await getFullMediaItemName(databaseID, mi.name);
                    origName = origName.TrimEnd('\\');
                    var tmid = await verifyIfUserCanAccessMedia(myTVTUser, origName, 0, true, mi, false);
                    if (tmid == null)
                    {
                        return null;
                    }
                }
                else
                {
                    bool doit = true;
                    // The name decides how the row is named. A "complexFile:" name is stripped and
                    // kept only when validateString1 returns 0. Config bit 2 of bufVX[9] keeps
                    // every other name; otherwise valideNomDirectory decides. A name that is not
                    // kept is stored under a generated name.
                    if (file.StartsWith("complexFile:"))
                    {
                        file = file.Substring(12);
                        doit = false;

                        if (MimeTypeHelper.validateString1(file) == 0)
                        {
                            doit = true;
                        }
                    }
                    else if (NorraRia.Datas.Common.Utilities.BitUtils.getBitFromValue(_configuration.MainOptions.bufVX[9], 2))
                    {
                        doit = true;
                    }
                    else
                    {
                        doit = MimeTypeHelper.valideNomDirectory(file);
                    }

                    if (!doit)
                    {
                        // Generated names use the new row's id and the original extension.
                        // "Rapport final.pdf" with id 812 becomes "ID812.pdf", while realName and
                        // title keep the original. A PSD preview name becomes "ID812_psd.png". A
                        // name without a dot is kept as it is.
                        mi = await CreateMediaItems(dirID, 1, 0, "Nouveau Media", "", 0, 0, myTVTUser.email);

                        if (mi == null)
                        {
                            this.AjouteDebug("createMediaItemAndBuildThumbnail mei is null (1)!");
                            return null;
                        }

                        if (file.ToLower().Contains("_psd.png"))
                        {
                            psdMode = true;
                        }

                        mi.realName = file;
                        mi.title = file;
                        int index = file.LastIndexOf('.');
                        if (index != -1)
                        {
                            if (psdMode == true)
                            {
                                file = "ID" + mi.compteur.ToString() + "_psd.png";
                            }
                            else
                            {
                                file = "ID" + mi.compteur.ToString() + "." + file.Substring(index + 1);
                            }
                        }

                        mi.name = file;

                        mustUpdate = true;

                        this.AjouteDebug("createMediaItemAndBuildThumbnail cas1 title=" + mi.title + " name=" + mi.name);
                    }
                    else
                    {
                        if (file.ToLower().Contains("_psd.png"))
                        {
                            psdMode = true;
                        }

                        // When a kept name already exists in the folder, the existing entry is
                        // returned at once. The file is then neither moved nor re-thumbnailed, and
                        // no journal entry is written.
                        mi = await _mediaItemRepository.FindByNameAsync(file, dirID, 1);
                        if (mi != null)
                        {
                            this.AjouteDebug("createMediaItemAndBuildThumbnail MediaItems allready here!");
                            // le file dans le dirID Id existe déjà

                            TvtAngMediaItem? tm = await addMediaItem(myTVTUser, mi, root);
                            if (tm != null)
                            {
                                men.Add(tm);
                            }

                            AjouteDebug("createMediaItemAndBuildThumbnail serialize:" + NorraRia.Datas.Common.Utilities.SerializationUtils.SerializeObject(men[0]));
                            return men[0];
                        }

                        mi = await CreateMediaItems(dirID, 1, 0, "", file, 0, 0, myTVTUser.email);

                        if (mi == null)
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnail mei is null!");
                            return null;
                        }

                        AjouteDebug("createMediaItemAndBuildThumbnail cas2 title=" + mi.title + " name=" + mi.name);
                    }
                }

                // A non-empty canvaId that differs from the row's value marks the row for saving.
                // An empty canvaId keeps the stored value.
                if (canvaId != "" && canvaId != mi.canvaId)
                {
                    mi.canvaId = canvaId;
                    mustUpdate = true;
                }

                // A new or renamed row is written back with the uploader as author. faitArgument
                // runs before the update, mirroring putArgument on reads. The row is re-read only
                // for logging.
                if (mustUpdate)
                {
                    mi.author = myTVTUser.email;
                    mi.faitArgument();
                    AjouteDebug("createMediaItemAndBuildThumbnail mi.title=" + mi.title);
                    await _mediaItemRepository.UpdateAsync(mi, myTVTUser.Compteur, true);
                    MediaItems? mi1 = await _mediaItemRepository.GetByIdAsync(mi.compteur);
                    if (mi1 != null)
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnail mi1.title=" + mi1.title);
                    }
                }

                // The disk path lives in the video tree. The fallback path is used only when the
                // name resolves to "".
                res = await getFullMediaItemName(dirID, file);
                if (res != "")
                {
                    res = AppConfig.Configuration.mediasDir + @"\videos\" + res;
                }
                else
                {
                    res = @"c:\Medias\videos\" + file;
                }

                customIO.creeTousDirectory(res);

                AjouteDebug("createMediaItemAndBuildThumbnail path=" + res);

                // An old file at the target is deleted first, because File.Move does not
                // overwrite. A failed delete is ignored, and the move then throws.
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

                if (!string.IsNullOrEmpty(ChunkCopy))
                {
                    // For a PSD, the uploaded file is kept as "<dir>\temp\<name>.psd", so
                    // "ID812_psd.png" gives "temp\ID812.psd". A placeholder image from
                    // applicationDir is copied to the target path.
                    if (psdMode == true)
                    {
                        string name1 = res.Replace("_psd.png", ".psd");
                        name1 = Path.GetDirectoryName(name1) + @"\temp\" + Path.GetFileName(name1);
                        AjouteDebug("createMediaItemAndBuildThumbnail PSD Move from " + ChunkCopy + " to " + name1);
                        if (File.Exists(name1))
                        {
                            try
                            {
                                File.Delete(name1);
                            }
                            catch
                            {
                            }
                        }

                        customIO.creeTousDirectory(name1);
                        System.IO.File.Move(ChunkCopy, name1);

                        string name = AppConfig.Configuration.applicationDir;
                        string n1 = name + "\\psd_en_cours.png";
                        try
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnail copy default psd from " + n1 + " to " + res);
                            File.Copy(n1, res);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnail Move from " + ChunkCopy + " to " + res);
                        System.IO.File.Move(ChunkCopy, res);
                        this.AjouteDebug("createMediaItemAndBuildThumbnail file moved");
                    }
                }
                else
                {
                    if (psdMode == true)
                    {
                        string name1 = res.Replace("_psd.png", ".psd");
                        name1 = Path.GetDirectoryName(name1) + @"\temp\" + Path.GetFileName(name1);
                        AjouteDebug("createMediaItemAndBuildThumbnail PSD SaveAs " + name1);
                        if (File.Exists(name1))
                        {
                            try
                            {
                                File.Delete(name1);
                            }
                            catch
                            {
                            }
                        }

                        customIO.creeTousDirectory(name1);

                        using (System.IO.FileStream fs = new System.IO.FileStream(name1, System.IO.FileMode.Create))
                        {
                            await postedFile!.CopyToAsync(fs);
                        }

                        string name = AppConfig.Configuration.applicationDir;
                        string n1 = name + @"\psd_en_cours.png";
                        try
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnail copy default psd from " + n1 + " to " + res);
                            File.Copy(n1, res);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        using (System.IO.FileStream fs = new System.IO.FileStream(res, System.IO.FileMode.Create))
                        {
                            await postedFile!.CopyToAsync(fs);
                        }
                    }
                }

                int idUser = myTVTUser.Compteur;
                this.AjouteDebug("createMediaItemAndBuildThumbnail user not null id=" + idUser.ToString());
                // A PSD is always transcoded. Otherwise, with transcoding allowed, only .mp4 and
                // .mov files (case-sensitive) are candidates, and only when the folder or an
                // ancestor has var1 bit 262144. Every other extension turns transcoding off.
                if (psdMode == true)
                {
                    mustTranscode = true;
                }
                else
                {
                    if (mustTranscode == true)
                    {
                        string ext = System.IO.Path.GetExtension(res);
                        AjouteDebug("!!!!! must transcode1=" + mustTranscode.ToString());
                        if (ext == ".mp4" || ext == ".mov")
                        {
                            mustTranscode = await chercherPropertyParent(2, mi.level);
                            if (mustTranscode == true)
                            {
                                // la copie originale d un mov devient mp4
                                if (ext == ".mov")
                                {
                                    // The file on disk and the row's name both change, and the row
                                    // is saved at once, so the thumbnail step and the job already
                                    // see the .mp4 name.
                                    mi.name = mi.name.Replace(".mov", ".mp4");
                                    string final = res.Replace(".mov", ".mp4");
                                    System.IO.File.Move(res, final);
                                    await _mediaItemRepository.UpdateAsync(mi, myTVTUser.Compteur, true);
                                    res = final;
                                    this.AjouteDebug("!!!!! mov detected res=" + res);
                                }
                                else
                                {
                                    // When the admin test at the end of this class passes, an old
                                    // parked original is deleted. If that delete throws, no job is
                                    // queued. In every other case the .mp4 is transcoded.
                                    bool testVisioSreenAdmin = testIfUserIsZenbeTecAdmin(myTVTUser);
                                    if (testVisioSreenAdmin == true)
                                    {
                                        string name1 = System.IO.Path.GetDirectoryName(res) + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(res) + "_original.mp4";
                                        this.AjouteDebug("!!!!! createMediaItemAndBuildThumbnail for zenbetec admin, do not encode " + res);
                                        try
                                        {
                                            System.IO.File.Delete(name1);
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
                }

                // The thumbnail is built before the file is parked for transcoding, while the file
                // still sits at res.
                await updateThumbnail(mi, res, idUser);

                this.AjouteDebug("!!!!! must transcode=" + mustTranscode.ToString());
                if (mustTranscode)
                {
                    this.AjouteDebug("createMediaItemAndBuildThumbnail inside mustTranscode == true");
                    // Before the job is queued, the file to transcode is parked as
                    // "<name>_original.mp4" in the temp folder, while the job receives res as its
                    // path. A PSD is not moved, because its source already sits in temp.
                    string name = System.IO.Path.GetDirectoryName(res) + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(res) + "_original.mp4";
                    if (psdMode == false)
                    {
                        AjouteDebug("!!!!! createMediaItemAndBuildThumbnail mi.encoded = 2 res=" + res);
                        AjouteDebug("!!!!! createMediaItemAndBuildThumbnail final=" + name);
                        try
                        {
                            System.IO.File.Delete(name);
                        }
                        catch
                        {
                        }

                        customIO.creeTousDirectory(name);
                        System.IO.File.Move(res, name);
                        AjouteDebug("createMediaItemAndBuildThumbnail file moved");
                    }

                    // demande d 'encodage
                    int typeJob = 0;

                    // encoded 2 is saved with its own update call before the job is created.
                    mi.encoded = 2;

                    await _mediaItemRepository.UpdateEncodedStatusAsync(mi.compteur, mi.encoded);

                    await _journalModifRepository.CreateNewJobAsync(mi.compteur, res, 4, "", 0, typeJob);
                }

                this.AjouteDebug("createMediaItemAndBuildThumbnail here");
                // Directory dates are updated from dirID upward. Then the change is journaled, an
                // Excel export is produced when one is configured, and playlists using a replaced
                // item are notified last.
                await updateLastModifiedDateForDirectory(dirID, DateTime.Now, true);

                this.AjouteDebug("createMediaItemAndBuildThumbnail mei created id=" + mi.compteur.ToString());
                await _journalModifRepository.FinChangementPourMediaItemAsync(0, 2, 0, mi.compteur, 4, myTVTUser.email);

                if (mi.excelExport != 0)
                {
                    AjouteDebug("createMediaItemAndBuildThumbnail mi.excelExport=" + mi.excelExport.ToString());
                    await gereExcel(myTVTUser, mi);
                }

                men = new List<TvtAngMediaItem?>();

                AjouteDebug("createMediaItemAndBuildThumbnail root=" + root);
                TvtAngMediaItem? tm1 = await addMediaItem(myTVTUser, mi, root);
                if (tm1 != null)
                {
                    men.Add(tm1);
                }

                if (databaseID != 0)
                {
                    await cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs(databaseID);
                }

                return men[0];
            }
            catch (Exception ex)
            {
                this.AjouteDebug("createMediaItemAndBuildThumbnail Exception error:" + ex.Message.ToString());
            }

            return null;
        }

        /// <summary>
        /// Produces a derived media from an uploaded workbook, chosen by excelExport. 1 exports the
        /// range excelS1:excelS2 as a JPEG, 2 writes listed cells to a database XML, and 3 writes a
        /// range as a table to a database XML. The target path comes from excelName in URL form.
        /// The workbook must exist in the video tree; errors are logged and end the export.
        /// </summary>
        private async Task gereExcel(TVTUser myTVTUser, MediaItems mi)
        {
            try
            {
                string origName = await getFullMediaItemName(mi.compteur, "");
                origName = origName.TrimEnd('\\');
                string name1 = AppConfig.Configuration.mediasDir + @"\videos\" + origName;
                this.AjouteDebug("gereExcel name1=" + name1);
                if (!System.IO.File.Exists(name1))
                {
                    AjouteDebug("gereExcel " + name1 + " doesn't exist!!");
                    return;
                }

                string dest1, dest2, name;
                switch (mi.excelExport)
                {
                    case 1:
                        string dest = mi.excelName;
                        this.AjouteDebug("gereExcel dest=" + dest);
                        // excelName is turned from URL form into a path relative to mediasDir,
                        // with a .jpg extension forced. ".../medias/videos/Ventes/tab%20q1.png"
                        // gives "videos\Ventes\tab q1.jpg". The extension test is case-sensitive.
                        dest1 = dest.Replace("TVTCloud:/medias/", "");
                        dest1 = dest1.Replace("TVTCloud:/Medias/", "");
                        dest1 = dest1.Replace('/', '\\');
                        dest1 = dest1.Replace("%20", " ");
                        AjouteDebug("gereExcel dest1 avant=" + dest1);
                        int index = dest1.LastIndexOf('.');
                        if (index != -1)
                        {
                            string? ext = dest1.Substring(index + 1);
                            AjouteDebug("gereExcel dest1 ext=" + ext);
                            if (ext != "jpg")
                            {
                                dest1 = dest1.Substring(0, index) + ".jpg";
                            }

                        }
                        else
                        {
                            dest1 += ".jpg";
                        }

                        AjouteDebug("gereExcel dest1=" + dest1);
                        dest2 = AppConfig.Configuration.mediasDir + @"\" + dest1;
                        AjouteDebug("gereExcel dest2=" + dest2);
                        // Both corners of the range are required. A missing one ends the export
                        // before the workbook is opened, so no image is written.
                        if (mi.excelS1 == "" || mi.excelS2 == "")
                        {
                            AjouteDebug("gereExcel start=" + mi.excelS1 + " end=" + mi.excelS2 + " : one is empty!!");
                            return;
                        }

                        AjouteDebug("MSEXcelToImage P1");
                        using (Workbook workbook = new Workbook())
                        {
                            AjouteDebug("MSEXcelToImage P2");
                            workbook.LoadDocument(name1, DevExpress.Spreadsheet.DocumentFormat.Xlsx);

                            Worksheet? ws = null;
                            // The last sheet whose name equals excelSheet is used. The active
                            // sheet is used when no name is set or none matches. Exports 2 and 3
                            // repeat the same rule.
                            if (mi.excelSheet != "")
                            {
                                if (workbook.Worksheets.Count > 0)
                                {
                                    for (int i = 0; i < workbook.Worksheets.Count; i++)
                                    {
                                        if (workbook.Worksheets[i].Name == mi.excelSheet)
                                        {
                                            ws = workbook.Worksheets[i];
                                        }
                                    }
                                }

                                if (ws == null)
                                {
                                    ws = workbook.Worksheets.ActiveWorksheet;
                                }
                            }
                            else
                            {
                                ws = workbook.Worksheets.ActiveWorksheet;
                            }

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

                            NorraRia.Datas.Common.Utilities.customIO.creeTousDirectory(dest2);
                            ws.Range[mi.excelS1 + ":" + mi.excelS2].ExportToImage(dest2, ImageFileFormat.Jpeg);
                            AjouteDebug("MSEXcelToImage P3");
                        }

                        MediaItems? mei = null;
                        // The image is registered through its path. An existing row is refreshed;
                        // otherwise, when the parent folder resolves, a row with a 30000 ms
                        // duration is created there. If neither is found, there is no thumbnail
                        // and no notification.
                        int idn = await getIDFromName(dest1);
                        AjouteDebug("gereExcel dest1=" + dest1 + " idn=" + idn.ToString());

                        if (idn == 0)
                        {
                            string? root = Path.GetDirectoryName(dest1);
                            name = Path.GetFileName(dest1);
                            idn = await getIDFromName(root);
                            this.AjouteDebug("gereExcel root=" + root + " idn=" + idn.ToString());
                            if (idn != 0)
                            {
                                int duration = 30;
                                mei = await CreateMediaItems(idn, 1, 0, "", name, duration * 1000, 0, myTVTUser.email);
                            }
                        }
                        else
                        {
                            mei = await _mediaItemRepository.GetByIdAsync(idn);
                        }

                        if (mei != null)
                        {
                            await updateThumbnail(mei, dest2, myTVTUser.Compteur);
                            await _journalModifRepository.FinChangementPourMediaItemAsync(0, 2, 0, mei.compteur, 4, myTVTUser.email);
                            // Playlists that contain the image are re-saved and have their
                            // counters passed on through
                            // cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs.
                            await cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs(idn);
                        }

                        break;
                    case 2:
                        string dest210 = mi.excelName;
                        this.AjouteDebug("gereExcel1 dest=" + dest210);
                        string dest211 = dest210.Replace("TVTCloud:/medias/", "");
                        dest211 = dest211.Replace("TVTCloud:/Medias/", "");
                        dest211 = dest211.Replace('/', '\\');
                        dest211 = dest211.Replace("%20", " ");
                        int index1 = dest211.LastIndexOf('.');
                        string dest21;

                        if (index1 != -1)
                        {
                            string? ext = dest211.Substring(index1 + 1);
                            if (ext != "xml")
                            {
                                dest211 = dest211.Substring(0, index1) + ".xml";
                            }
                        }
                        else
                        {
                            dest211 += ".xml";
                        }

                        this.AjouteDebug("gereExcel1 dest1=" + dest211);
                        dest21 = AppConfig.Configuration.mediasDir + @"\" + dest211;
                        this.AjouteDebug("gereExcel1 dest2=" + dest21);
                        // A missing target database is seeded from databaseForExcelExport.xml in
                        // applicationDir, when that template exists.
                        if (File.Exists(dest21) == false)
                        {
                            string name12 = AppConfig.Configuration.applicationDir + "\\databaseForExcelExport.xml";
                            this.AjouteDebug("gereExcel1 dest2 doesn't exist. defaultDatabase=" + name12);
                            if (File.Exists(name12))
                            {
                                NorraRia.Datas.Common.Utilities.customIO.creeTousDirectory(dest21);
                                File.Copy(name12, dest21);
                            }
                            else
                            {
                                AjouteDebug("gereExcel1 defaultDatabas doesn't exist");
                            }
                        }

                        if (File.Exists(dest21))
                        {
                            AjouteDebug("gereExcel1 P3");
                            myXML? dc = new myXML();
                            dc = dc.loadMyXML(dest21);
                            if (dc != null && dc.fields != null && dc.fields.Count >= 2)
                            {
                                AjouteDebug("gereExcel1 P4");
                                // Existing records are cleared on every field, with field 0 used
                                // as the test, so the file holds only this export.
                                if (dc.fields[0].records.Count > 0)
                                {
                                    for (int i = 0; i < dc.fields.Count; i++)
                                    {
                                        dc.fields[i].records = new List<QuaviZo.sources.myRecord>();
                                    }
                                }

                                // With excelS1 empty, the cleared database is saved without rows.
                                if (mi.excelS1 != "")
                                {
                                    using (Workbook workbook = new Workbook())
                                    {
                                        AjouteDebug("gereExcel1 P5");
                                        workbook.LoadDocument(name1, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                                        Worksheet? ws = null;
                                        if (mi.excelSheet != "")
                                        {
                                            if (workbook.Worksheets.Count > 0)
                                            {
                                                for (int i = 0; i < workbook.Worksheets.Count; i++)
                                                {
                                                    if (workbook.Worksheets[i].Name == mi.excelSheet)
                                                    {
                                                        ws = workbook.Worksheets[i];
                                                    }
                                                }
                                            }

                                            if (ws == null)
                                            {
                                                ws = workbook.Worksheets.ActiveWorksheet;
                                            }
                                        }
                                        else
                                        {
                                            ws = workbook.Worksheets.ActiveWorksheet;
                                        }

                                        // excelS1 lists cell addresses separated by ';'. Each
                                        // non-empty cell adds one row in fields 0 to 3: its
                                        // position in the list twice, its address, and its
                                        // displayed text. Skipped cells leave gaps, so "A1;B2;C3"
                                        // with B2 empty gives rows numbered 1 and 3.
                                        List<string> cells = mi.excelS1.Split(';').ToList();

                                        if (cells != null && cells.Count > 0)
                                        {
                                            AjouteDebug("MSEXcelToValues cells.Count=" + cells.Count.ToString());
                                            for (int i = 0; i < cells.Count; i++)
                                            {
                                                AjouteDebug("MSEXcelToValues cells[" + i.ToString() + "]=" + cells[i]);
                                                var cell = ws.Cells[cells[i]];
                                                if (!cell.Value.IsEmpty)
                                                {
                                                    myRecord mr = new myRecord();
                                                    mr.val = (i + 1).ToString();
                                                    dc.fields[0].records.Add(mr);

                                                    mr = new myRecord();
                                                    mr.val = (i + 1).ToString();
                                                    dc.fields[1].records.Add(mr);

                                                    mr = new myRecord();
                                                    mr.val = cells[i];
                                                    dc.fields[2].records.Add(mr);

                                                    mr = new myRecord();
                                                    mr.val = cell.DisplayText;
                                                    dc.fields[3].records.Add(mr);
                                                }
                                            }
                                        }
                                    }
                                }

                                dc.saveMyXML(dest21, false, false);
                            }

                            // The database row is found through its path below misc,
                            // "databases\...", which getIDFromName reads as type 5. When missing,
                            // a type-5 row is created in the parent folder, if that folder
                            // resolves.
                            string dest20 = AppConfig.Configuration.mediasDir + @"\misc\";
                            dest2 = dest21.Substring(dest20.Length);
                            int idn1 = await getIDFromName(dest2);
                            if (idn1 == 0)
                            {
                                dest1 = Path.GetDirectoryName(dest2);
                                name = Path.GetFileName(dest2);
                                idn1 = await getIDFromName(dest1);
                                this.AjouteDebug("gereExcel1 root=" + dest1 + " idn=" + idn1.ToString() + " name=" + name);
                                if (idn1 != 0)
                                {
                                    await CreateMediaItems(idn1, 5, 0, "", name, 0, 0, myTVTUser.email);
                                }
                            }
                        }

                        break;
                    case 3:
                        string dest310 = mi.excelName;
                        string dest311 = dest310.Replace("TVTCloud:/medias/", "");
                        dest311 = dest311.Replace("TVTCloud:/Medias/", "");
                        dest311 = dest311.Replace('/', '\\');
                        dest311 = dest311.Replace("%20", " ");
                        int index2 = dest311.LastIndexOf('.');
                        string dest31;

                        if (index2 != -1)
                        {
                            string? ext = dest311.Substring(index2 + 1);
                            if (ext != "xml")
                            {
                                dest311 = dest311.Substring(0, index2) + ".xml";
                            }
                        }
                        else
                        {
                            dest311 += ".xml";
                        }

                        this.AjouteDebug("gereExcel2 dest1=" + dest311);
                        dest31 = AppConfig.Configuration.mediasDir + @"\" + dest311;
                        this.AjouteDebug("gereExcel2 dest2=" + dest31);
                        if (File.Exists(dest31) == false)
                        {
                            string name12 = AppConfig.Configuration.applicationDir + "\\databaseForExcelExport.xml";
                            this.AjouteDebug("gereExcel2 dest2 doesn't exist. defaultDatabase=" + name12);
                            if (File.Exists(name12))
                            {
                                NorraRia.Datas.Common.Utilities.customIO.creeTousDirectory(dest31);
                                File.Copy(name12, dest31);
                            }
                            else
                            {
                                AjouteDebug("gereExcel2 defaultDatabas doesn't exist");
                            }
                        }

                        if (File.Exists(dest31))
                        {
                            AjouteDebug("gereExcel2 P3");
                            myXML? dc = new myXML();
                            dc = dc.loadMyXML(dest31);
                            // A target with fewer than two fields is left untouched and only
                            // logged, but its row is still looked up or created below.
                            if (dc == null || dc.fields == null || dc.fields.Count < 2)
                            {
                                if (dc == null)
                                {
                                    AjouteDebug("gereExcel2 P3 erreur null");
                                }
                                else
                                {
                                    AjouteDebug("gereExcel P3 erreur " + NorraRia.Datas.Common.Utilities.SerializationUtils.SerializeObject(dc));
                                }
                            }
                            else
                            {
                                AjouteDebug("gereExcel2 P4");
                                if (dc.fields[0].records.Count > 0)
                                {
                                    for (int i = 0; i < dc.fields.Count; i++)
                                    {
                                        dc.fields[i].records = new List<QuaviZo.sources.myRecord>();
                                    }
                                }

                                // Fields after the first two are removed, then one column named
                                // "C1", "C2" and so on is added for each column of the range. Each
                                // row of the range adds its 1-based number twice, followed by the
                                // displayed text of each cell. B2:D4 gives columns C1 to C3 and
                                // rows 1 to 3.
                                for (int i = dc.fields.Count - 1; i >= 2; i--)
                                {
                                    dc.fields.RemoveAt(i);
                                }

                                // Without both corners, the trimmed and emptied database is still
                                // saved.
                                if (mi.excelS1 != "" && mi.excelS2 != "")
                                {
                                    AjouteDebug("gereExcel2 mi.excelS1=" + mi.excelS1 + " mi.excelS2=" + mi.excelS2);
                                    using (Workbook workbook = new Workbook())
                                    {
                                        AjouteDebug("gereExcel2 P5");
                                        workbook.LoadDocument(name1, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                                        Worksheet? ws = null;
                                        if (mi.excelSheet != "")
                                        {
                                            if (workbook.Worksheets.Count > 0)
                                            {
                                                for (int i = 0; i < workbook.Worksheets.Count; i++)
                                                {
                                                    if (workbook.Worksheets[i].Name == mi.excelSheet)
                                                    {
                                                        ws = workbook.Worksheets[i];
                                                    }
                                                }
                                            }

                                            if (ws == null)
                                            {
                                                ws = workbook.Worksheets.ActiveWorksheet;
                                            }
                                        }
                                        else
                                        {
                                            ws = workbook.Worksheets.ActiveWorksheet;
                                        }

                                        CellRange cr = ws[mi.excelS1 + ":" + mi.excelS2];

                                        AjouteDebug("gereExcel2 P6");
                                        int nbreCols = cr.ColumnCount;
                                        int nbreRows = cr.RowCount;
                                        AjouteDebug("gereExcel2 nbreCols=" + nbreCols.ToString() + " nbreRows=" + nbreRows.ToString());
                                        myField mf;
                                        for (int i = 0; i < nbreCols; i++)
                                        {
                                            mf = new myField();
                                            mf.Name = "C" + (i + 1).ToString();
                                            dc.fields.Add(mf);
                                        }

                                        myRecord mr;
                                        for (int i = 0; i < nbreRows; i++)
                                        {
                                            mr = new myRecord();
                                            mr.val = (i + 1).ToString();
                                            dc.fields[0].records.Add(mr);

                                            mr = new myRecord();
                                            mr.val = (i + 1).ToString();
                                            dc.fields[1].records.Add(mr);

                                            for (int j = 0; j < nbreCols; j++)
                                            {
                                                mr = new myRecord();
                                                mr.val = cr[i, j].DisplayText;
                                                dc.fields[2 + j].records.Add(mr);
                                            }
                                        }
                                    }
                                }

                                dc.saveMyXML(dest31, false, false);
                            }

                            string dest30 = AppConfig.Configuration.mediasDir + @"\misc\";
                            dest2 = dest31.Substring(dest30.Length);
                            int idn2 = await getIDFromName(dest2);
                            if (idn2 == 0)
                            {
                                name = Path.GetDirectoryName(dest2);
                                dest1 = Path.GetFileName(dest2);
                                idn2 = await getIDFromName(name);
                                this.AjouteDebug("gereExcel1 root=" + name + " idn=" + idn2.ToString() + " name=" + dest1);
                                if (idn2 != 0)
                                {
                                    await CreateMediaItems(idn2, 5, 0, "", dest1, 0, 0, myTVTUser.email);
                                }
                            }
                            else
                            {
                                AjouteDebug("gereExcel idn=" + idn2.ToString());
                            }
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                this.AjouteDebug("gereExcel Exception error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Returns true when the user has a nonzero rights[41] and an email in one fixed domain, or
        /// for every user when the media URL names one fixed host. An exception gives false.
        /// </summary>
        private bool testIfUserIsZenbeTecAdmin(TVTUser myTVTUser)
        {
            try
            {
                AjouteDebug("testIfUserIsZenbeTecAdmin right:" + myTVTUser.R.rights[41].ToString() + " email=" + myTVTUser.email);
                if (myTVTUser.R.rights[41] != 0 && myTVTUser.email.Contains("@zenbetec.example"))
                {
                    AjouteDebug("testIfUserIsZenbeTecAdmin return true");
                    return true;
                }

                string name = AppConfig.Configuration.mediasURL.ToLower();
                if (name.Contains("norraro.zenbetec.example"))
                {
                    AjouteDebug("testIfUserIsZenbeTecAdmin return true même pour un utilisateur normal");
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    this.AjouteDebug("testIfUserIsZenbeTecAdmin error:" + ex.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Appends id when it is not already present and returns the same list, so each id appears
        /// once, in the order of its first appearance.
        /// </summary>
        private List<int> ajouteAListeMDB(int id, List<int> devices)
        {
            if (devices.Count == 0)
            {
                devices.Add(id);
            }
            else
            {
                bool found;
                found = devices.Any(x => x == id);
                if (!found)
                {
                    devices.Add(id);
                }
            }

            return devices;
        }

        /// <summary>
        /// Collects the distinct ids of the playlists that contain mediaId and passes them to
        /// avertiDiffuseurDeChangementDansPlaylists.
        /// </summary>
        private async Task cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs(int mediaId)
        {
            try
            {
                // cherche playlists ayant le media dedans
                List<QuaviZo.sources.TVTMediasDatabase>? tmd = await _mediaItemDatabaseRepository.GetTVTMediasDatabasesAsync(mediaId, 0, 1);
                if (tmd != null && tmd.Count > 0)
                {
                    AjouteDebug("cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs must update playlists");
                    List<int> devices = new List<int>();
                    for (int i = 0; i < tmd.Count; i++)
                    {
                        devices = ajouteAListeMDB(tmd[i].dataBaseId, devices);
                    }

                    await avertiDiffuseurDeChangementDansPlaylists(devices);
                }
            }
            catch (Exception ex)
            {
                this.AjouteDebug("cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// For each nonzero playlist id with an XML file under misc\Databases, loads and re-saves
        /// that file. Then it reads var5 as a counter, 0 when it is not a number, and passes it on
        /// to sendCommandEveryWhereMasterDbUpdateCounters. An error stops the remaining ids.
        /// </summary>
        private async Task avertiDiffuseurDeChangementDansPlaylists(List<int> playlistIds)
        {
            try
            {
                if (playlistIds == null || playlistIds.Count == 0)
                {
                    return;
                }

                AjouteDebug("avertiDiffuseurDeChangementDansPlaylists count=" + playlistIds.Count.ToString());
                for (int i = 0; i < playlistIds.Count; i++)
                {
                    int databaseID = playlistIds[i];
                    if (databaseID != 0)
                    {
                        string origName = await getFullMediaItemName(databaseID, "");
                        origName = origName.TrimEnd('\\');
                        this.AjouteDebug("avertiDiffuseurDeChangementDansPlaylists name=" + origName);

                        string name = AppConfig.Configuration.mediasDir + @"\misc\Databases\" + origName;
                        if (File.Exists(name))
                        {
                            myXML? dc = new myXML();
                            dc = dc.loadMyXML(name);
                            if (dc != null)
                            {
                                dc.saveMyXML(name, false, false);
                                int count = 0;
                                try
                                {
                                    count = int.Parse(dc.var5);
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
                this.AjouteDebug("avertiDiffuseurDeChangementDansPlaylists error:" + ex.Message.ToString());
            }
        }

        private async Task sendCommandEveryWhereMasterDbUpdateCounters(int id, int count, int firstId)
        {
        }
    }
}
