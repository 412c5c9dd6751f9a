using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Collections.Generic;
using DorvoMex.Models;
using System.Net.Mail;
using System.Runtime.Caching;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : System.Web.Http.ApiController
    {
        private List<TvtAngMediaItem> getUsersFromId(int id, bool force)
        {
            DorvoMex.Models.myViewBag v = getViewBag(true);
            if (v == null)
                return null;
            if (v.userEmail == "")
                return null;
            if (v.tvtUser == null)
                return null;

            List<TvtAngMediaItem> aa = new List<TvtAngMediaItem>();
            try
            {
                if (id == 0)
                {
                    QuaviZo.sources.configuration configuration = System.Web.HttpContext.Current.Application["Configuration"] as QuaviZo.sources.configuration;

                    string mDir = configuration.mediasURL.ToLower();
                    // For this one user on this one media host, id 0 returns user 1216 in place of
                    // the current user, and returns null if that user cannot be loaded.
                    if (v.tvtUser.Compteur == 5378 && mDir.Contains("norraro.zenbetec.fr"))
                    {
                        int realID = 1216;
                        var replacementUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(realID);
                        if (replacementUser != null)
                        {
                            addUserItem(v, replacementUser, aa, false);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        addUserItem(v, v.tvtUser, aa, true);
                    }
                }
                else
                {
                    QuaviZo.sources.configuration configuration = System.Web.HttpContext.Current.Application["Configuration"] as QuaviZo.sources.configuration;

                    string mDir = configuration.mediasURL.ToLower();
                    if (v.tvtUser.Compteur == 5378 && mDir.Contains("norraro.zenbetec.fr"))
                    {
                        // For the same user and host, the visibility check below is skipped for
                        // every id, as if force had been passed.
                        force = true;
                    }
                    if (id == -1)
                    {
                        // go back to the first user
                        // first verify that the current user can see the complete user list
                        bool bb = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 16);
                        if (!bb)
                        {
                            return aa;
                        }

                        id = v.tvtUser.Admin;
                    }
                    else
                    {
                        if (!force)
                        {
                            QuaviZo.sources.TVTUser need = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(id);
                            if (need == null)
                            {
                                AjouteDebug("getUsersFromId cannot get TVTools user id=" + id);
                                return aa;
                            }
                            // The user is unpacked before verifieSiUserEstAccessible reads it, and
                            // the check is done against the requested id.
                            need.putArgument();
                            if (!verifieSiUserEstAccessible(v, need))
                            {
                                AjouteDebug("getUsersFromId cannot see this user id=" + id);
                                return aa;
                            }
                        }
                    }

                    List<QuaviZo.sources.TVTUser> TVTUserL = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, id, 1, "");
                    if (TVTUserL != null && TVTUserL.Count > 0)
                    {
                        for (int i = 0; i < TVTUserL.Count; i++)
                        {
                            bool accept = true;
                            // Names starting with "_ADFS", "_GSuite" or "_Microsoft" are left out
                            // of the list, with case ignored.
                            if (TVTUserL[i].Name.StartsWith("_ADFS", StringComparison.InvariantCultureIgnoreCase))
                            {
                                accept = false;
                            }
                            if (TVTUserL[i].Name.StartsWith("_GSuite", StringComparison.InvariantCultureIgnoreCase))
                            {
                                accept = false;
                            }
                            if (TVTUserL[i].Name.StartsWith("_Microsoft", StringComparison.InvariantCultureIgnoreCase))
                            {
                                accept = false;
                            }
                            if (accept)
                            {
                                if (aa == null) aa = new List<TvtAngMediaItem>();
                                addUserItem(v, TVTUserL[i], aa, false);
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // An exception is only logged, and whatever users were added before it are still
                // returned.
                AjouteDebug("getUsersFromId  Exception error:" + e.Message.ToString());
            }
            return aa;
        }
        // GET api/PreparationApi/searchMedias1...
        [System.Web.Http.HttpGet]
        public IEnumerable<TvtAngMediaItem> searchMedias1(int type, int level, string search, bool includeSubdir = false, int notBase64 = 0, int createDateMode = 0,
                        QuaviZo.sources.ArchivedFilter archivedFilter = QuaviZo.sources.ArchivedFilter.ExcludeArchived)
        {
            // Types 1, 8 and 20 never reach the search and return null. Every other type,
            // including 5 and 24, goes on to searchMedias2.
            switch (type)
            {
                case 1:
                    return null;
                case 8:
                    return null;
                case 20:
                    return null;
                case 5:
                case 24:
                    break;
            }

            return searchMedias2(type, level, search, includeSubdir, notBase64, createDateMode, archivedFilter);
        }
        private string getSubDirMediaItems1(DorvoMex.Models.myViewBag v, int level, string source, ref List<int> l)
        {
            if (source != "") source += ",";
            // Each folder id is added as a quoted item, e.g. levels 10 then 12 give "'10','12'".
            // The walk is depth-first, and the starting level comes first.
            source += "'" + level + "'";
            if (l != null) l.Add(level);
            List<QuaviZo.sources.MediaItems> mediaItemL = v.myTVTHelper.TVT.tvtEVW.getMediaItemDirectoryFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, level, false);
            if (mediaItemL != null && mediaItemL.Count > 0)
            {
                for (int i = 0; i < mediaItemL.Count; i++)
                {
                    // Recurses once per subfolder with no visited set, so a folder that lists
                    // itself among its descendants would recurse without end.
                    source = getSubDirMediaItems1(v, mediaItemL[i].compteur, source, ref l);
                }
            }
            return source;
        }
        private string getSubDirMediaItems(DorvoMex.Models.myViewBag v, int level, string source, ref List<int> l)
        {
            try
            {
                // The cache is one file per starting level, holding the comma-separated quoted id
                // list built by getSubDirMediaItems1.
                string ficDir = TVToolsDir + @"\prive\temp\idsForSearch\" + level + ".txt";
                if (System.IO.File.Exists(ficDir))
                {
                    DateTime dt1 = DateTime.Now;
                    FileInfo fi1 = new FileInfo(ficDir);
                    TimeSpan diff = dt1.Subtract(fi1.LastWriteTime);
                    // A cached list is reused for up to 12 hours after it was written. On a cache
                    // hit the list l is not filled, so the caller only gets the string form of the
                    // ids.
                    if (diff.TotalHours <= 12)
                    {
                        AjouteDebug("getSubDirMediaItems get from cache for level=" + level);
                        System.IO.StreamReader file = new System.IO.StreamReader(ficDir, System.Text.Encoding.UTF8);
                        source = file.ReadToEnd();
                        file.Close();
                        file.Dispose();
                        return source;
                    }
                }
                source = getSubDirMediaItems1(v, level, source, ref l);
                // The cache is written only for trees of 50 or more folders, so small trees are
                // walked again on every search.
                if (l != null && l.Count >= 50)
                {
                    // save cache
                    v.myTVTHelper.creeTousDirectory(ficDir);
                    try
                    {
                        // The old file is deleted before it is rewritten, and a failed delete is
                        // ignored. A failure in CreateText is caught by the outer handler, and the
                        // freshly built list is still returned.
                        System.IO.File.Delete(ficDir);
                    }
                    catch { }
                    AjouteDebug("getSubDirMediaItems save cache for level=" + level);
                    System.IO.StreamWriter file = System.IO.File.CreateText(ficDir);
                    file.Write(source);
                    file.Close();
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getSubDirMediaItems Exception error:" + e.Message.ToString());
            }
            return source;
        }
        private int getTickCount()
        {
            // Masking with Int32.MaxValue clears the sign bit, so the value is never negative and
            // the check below never fires. After about 24.8 days of uptime the count wraps back to
            // 0, so a measured duration can come out negative.
            int ticks = Environment.TickCount & Int32.MaxValue;

            if (ticks < 0)
            {
                AjouteDebug("getTickCount negative value");
            }

            return ticks;
        }
        private IEnumerable<TvtAngMediaItem> searchMedias2(int type, int level, string search, bool includeSubdir = false, int notBase64 = 0, int createDateMode = 0,
                        QuaviZo.sources.ArchivedFilter archivedFilter = QuaviZo.sources.ArchivedFilter.ExcludeArchived)
        {
            AjouteDebug("searchMedias2 type=" + type + "level=" + level + " search=" + search + " includeSubDir=" + includeSubdir.ToString() + " createDateMode=" + createDateMode + " archivedFilter="+ archivedFilter);
            int iTC = getTickCount();
            DorvoMex.Models.myViewBag v = getViewBag(true);
            if (v == null)
                return null;
            if (v.userEmail == "")
                return null;
            if (v.tvtUser == null)
                return null;

            int ctype = 0;
            int ilevel = 0;
            switch (type)
            {
                case 4:
                    ctype = 4;
                    ilevel = v.tvtUser.startingLevelTemplates;
                    break;
                case 5:
                case 16:
                case 28:
                    ctype = 5;
                    ilevel = v.tvtUser.startingLevelDatabase;
                    break;
                case 15:
                    ctype = 5;
                    ilevel = v.tvtUser.startingLevelMD;
                    break;
                case 17:
                    ctype = 5;
                    // Looks at rights[525], rights[527] and rights[529] (i is 0, 2, 4) and uses
                    // the first one that is not zero as the starting folder.
                    for (int i = 0, j = 525; i < 5; i += 2)
                    {
                        int l = v.tvtUser.R.rights[j + i];
                        if (l != 0)
                        {
                            ilevel = l;
                            break;
                        }
                    }
                    // If none of the three rights entries holds a folder, type 17 returns no
                    // results at all.
                    if (ilevel == 0)
                        return null;
                    break;
                case 6:
                    ctype = 6;
                    ilevel = v.tvtUser.startingLevelTemplates1b;
                    break;
                case 7:
                    ctype = 7;
                    ilevel = v.tvtUser.startingLevelGroups;
                    break;
                case 11:
                    if (v.tvtUser.startingLevelmz.ToLower() == "veldania")
                        ilevel = getIDFromName(v, "designs\\veldania\\_default\\widgets\\meteo");
                    else if (v.tvtUser.startingLevelmz.ToLower() == "obnotec\\ad")
                        ilevel = getIDFromName(v, "designs\\obnotec\\ad\\_default\\widgets\\meteo");
                    else
                        ilevel = getIDFromName(v, "designs\\_default\\widgets\\meteo");
                    ctype = 11;
                    break;
                case 12:
                    if (v.tvtUser.startingLevelmz.ToLower() == "obnotec\\ad")
                        ilevel = getIDFromName(v, "designs\\obnotec\\ad\\_default\\widgets\\social");
                    else
                        ilevel = getIDFromName(v, "designs\\_default\\widgets\\social");
                    ctype = 12;
                    break;
                case 14:
                    ilevel = getIDFromName(v, "designs\\_default\\widgets\\horloges");
                    ctype = 14;
                    break;
                case 18:
                    if (v.tvtUser.startingLevelmz.ToLower() == "veldania")
                        ilevel = getIDFromName(v, "designs\\veldania\\_default\\widgets\\messages");
                    else
                        ilevel = getIDFromName(v, "designs\\_default\\widgets\\messages");
                    ctype = 18;
                    break;
                case 19:
                    ilevel = getIDFromName(v, "designs\\_default\\widgets\\horoscopes");
                    ctype = 19;
                    break;
                case 21:
                    ilevel = getIDFromName(v, "designs\\_default\\widgets\\citations");
                    ctype = 21;
                    break;
                case 23:
                    if (v.tvtUser.startingLevelmz.ToLower() == "obnotec\\ad")
                        ilevel = getIDFromName(v, "designs\\obnotec\\ad\\_default\\widgets\\divers");
                    else
                        ilevel = getIDFromName(v, "designs\\_default\\widgets\\divers");
                    ctype = 23;
                    break;
                case 24:
                    if (v.tvtUser.startingLevelmz.ToLower() == "veldania")
                        ilevel = getIDFromName(v, "designs\\veldania\\_default\\widgets\\meteo");
                    else if (v.tvtUser.startingLevelmz.ToLower() == "obnotec\\ad")
                        ilevel = getIDFromName(v, "designs\\obnotec\\ad\\_default\\widgets\\meteo");
                    else
                        ilevel = getIDFromName(v, "designs\\_default\\widgets\\meteo");
                    ctype = 24;
                    break;
                case 25:
                    ilevel = getIDFromName(v, "designs\\_default\\widgets");
                    ctype = 25;
                    break;
                case 26:
                    ilevel = getIDFromName(v, "designs\\veldania\\_default\\widgets\\intramuros");
                    ctype = 26;
                    break;
                case 27:
                    ilevel = getIDFromName(v, "designs\\_default\\widgets\\subwidgets");
                    ctype = 27;
                    break;
                default:
                    ctype = 1;
                    ilevel = v.tvtUser.startingLevelVideos;
                    break;
            }

            AjouteDebug("searchMedias2 pahse2");
            List<TvtAngMediaItem> aa = null;
            try
            {
                string temp = "";

                // A level of 0 from the client means the user's own starting folder for this type.
                // If that is also 0, there is nothing to search.
                if (level == 0) level = ilevel;
                if (level == 0)
                    return null;

                // Pour vérifier qu'un niveau est autorisée, il faut connaitre le nom complet de ce niveau
                string rootName = getFullMediaItemName1(v, level, "");
                AjouteDebug("searchMedias2  rootname=" + rootName + " level=" + level);
                // Folder rights are checked here only for videos (ctype 1) and playlists (ctype
                // 5). The widget and template types search the level they are given without this
                // check.
                if (ctype == 1)
                {
                    // Video
                    if (verifyIfUserCanAccessMedia(v, rootName, 0) == null)
                        return null;
                }
                else
                {
                    // Si on cherche une playlist
                    if (ctype == 5)
                    {
                        // Dans les playlist il faut gérer les droits de dossier
                        if (verifyIfUserCanAccessMedia(v, rootName, 5) == null)
                            return null;
                    }
                }


                // la liste des level est la liste de tous les sous dossiers, mais relatif au dossier 'level' indiqué
                List<int> listSubDirs = new List<int>();

                int siTC = getTickCount();
                int d1 = siTC - iTC;
                AjouteDebug("searchMedias2 duration1:" + d1.ToString()+ "ms");

                int searchInSubdirs = 0;
                if (includeSubdir)
                {
                    searchInSubdirs = 1;
                    // When subfolders are included, the id list is passed both as a string and as
                    // a list. After a cache hit the list stays empty.
                    temp = getSubDirMediaItems(v, level, "", ref listSubDirs);
                    if (listSubDirs != null)
                    {
                        AjouteDebug("searchMedias2 listSubDirs count="+listSubDirs.Count);
                    }
                }

                int t2 = getTickCount();
                d1 = t2 - iTC;
                AjouteDebug("searchMedias2 duration2:" + d1.ToString() + "ms");

                List<QuaviZo.sources.MediaItems> mediaItemByNameL = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromTextSQL(search, ctype, level,
                            searchInSubdirs, temp, listSubDirs, createDateMode);

                d1 = getTickCount() - iTC;
                AjouteDebug("searchMedias2 duration3:" + d1.ToString() + "ms");

                // IncludeAll and a null result skip filtering. Any other filter value builds a new
                // list that holds only the matching archived state.
                if (mediaItemByNameL != null && archivedFilter!= QuaviZo.sources.ArchivedFilter.IncludeAll)
                {

                    if (archivedFilter == QuaviZo.sources.ArchivedFilter.ExcludeArchived)   mediaItemByNameL = mediaItemByNameL.Where(m => !m.archived).ToList();
                    else if (archivedFilter == QuaviZo.sources.ArchivedFilter.OnlyArchived)  mediaItemByNameL = mediaItemByNameL.Where(m =>  m.archived).ToList();
                }


                if (mediaItemByNameL != null && mediaItemByNameL.Count > 0)
                {
                    AjouteDebug("searchMedias2 count=" + mediaItemByNameL.Count);
                    if (aa == null) aa = new List<TvtAngMediaItem>();
                    rootName = "";
                    if (includeSubdir)
                    {
                        for (int i = 0; i < mediaItemByNameL.Count; i++)
                        {
                            // With subfolders, each item's path is resolved from its own folder.
                            // Without them, one path is resolved once for the searched folder.
                            rootName = getFullMediaItemName1(v, mediaItemByNameL[i].level, "");
                            // Items with dirType 1 are always added with notBase64 = 1, whatever
                            // the caller asked for.
                            if (mediaItemByNameL[i].dirType == 1)
                            {
                                addMediaItem(v, mediaItemByNameL[i], aa, rootName, type, 1);
                            }
                            else
                            {
                                addMediaItem(v, mediaItemByNameL[i], aa, rootName, type, notBase64);
                            }
                        }
                    }
                    else
                    {
                        rootName = getFullMediaItemName1(v, level, "");
                        for (int i = 0; i < mediaItemByNameL.Count; i++)
                        {
                            if (mediaItemByNameL[i].dirType == 1)
                            {
                                addMediaItem(v, mediaItemByNameL[i], aa, rootName, type, 1);
                            }
                            else
                            {
                                addMediaItem(v, mediaItemByNameL[i], aa, rootName, type, notBase64);
                            }
                        }

                    }
                    // The result order is the one defined by TvtAngMediaItem's own comparison.
                    aa.Sort();


                    d1 = getTickCount() - iTC;
                    AjouteDebug("searchMedias3 duration4:" + d1.ToString() + "ms");

                }
                else
                {
                    AjouteDebug("searchMedias2 no result");
                }
            }
            catch (Exception e)
            {
                AjouteDebug("searchMedias2 Exception error:" + e.Message.ToString());
            }
            // Returns null, not an empty list, when nothing matches or when an exception is
            // caught.
            return aa;
        }
        private List<TvtMediaProperties> getMediaPropertiesFromId1(int id, bool access = false)
        {
            DorvoMex.Models.myViewBag v = getViewBag(true);
            if (v == null)
                return null;
            if (v.userEmail == "")
                return null;

            List<TvtMediaProperties> aa = null;
            try
            {
                QuaviZo.sources.MediaItems mediaItemByName = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                if (mediaItemByName != null)
                {
                    string rootName = getFullMediaItemName1(v, id, "");
                    rootName = rootName.TrimEnd(new char[] { '\\' });

                    int mtype = 0;
                    // Type 1 media are checked for access as type 0. Every other type is checked
                    // under its own value.
                    if (mediaItemByName.type == 1)
                        mtype = 0;
                    else
                        mtype = mediaItemByName.type;
                    if (verifyIfUserCanAccessMedia(v, rootName, mtype) == null)
                    {
                        AjouteDebug("getMediaPropertiesFromId1 not authorized for ID=" + id + " name=" + rootName);
                        return null;
                    }

                    string mediaItemNameOnly = getFullMediaItemName1(v, mediaItemByName.level, "");
                    List<TvtAngMediaItem> bb = new List<TvtAngMediaItem>();
                    // addMediaItem may add nothing. In that case no properties are returned, even
                    // though access was granted.
                    addMediaItem(v, mediaItemByName, bb, mediaItemNameOnly, 0, 1);

                    if (bb != null && bb.Count > 0)
                    {
                        mediaItemByName.putArgument();
                        TvtMediaProperties val = new TvtMediaProperties();
                        val.ang = bb[0];
                        val.id = mediaItemByName.compteur;
                        val.description = mediaItemByName.description;
                        val.tvtcond = mediaItemByName.condSEI;

                        val.thumbnailType = mediaItemByName.thumbnailType;

                        if (mediaItemByName.defaultColor1 != 0)
                        {
                            int color = mediaItemByName.defaultColor1;
                            // A stored colour of 1 is shown as black, the same as 0. A colour of 0
                            // leaves color1 and color2 unset on this path.
                            if (color == 1) color = 0;
                            val.color1 = convertiValToColor(color);
                        }
                        if (mediaItemByName.defaultColor2 != 0)
                        {
                            int color = mediaItemByName.defaultColor2;
                            if (color == 1) color = 0;
                            val.color2 = convertiValToColor(color);
                        }
                        if ((mediaItemByName.var1 & 2048) == 2048) val.copyWebAccess = true;
                        if ((mediaItemByName.var1 & 8192) == 8192) val.visibleWebAccess = true;
                        if ((mediaItemByName.var1 & 16384) == 16384) val.visibleWebAccess2 = true;
                        if ((mediaItemByName.var1 & 32768) == 32768) val.legalDoc = true;
                        if ((mediaItemByName.var1 & 65536) == 65536) val.licence = true;
                        if ((mediaItemByName.var1 & 4096) == 4096) val.allowAttachedWebAccess = true;
                        if ((mediaItemByName.var1 & 131072) == 131072) val.val1 = true;
                        if ((mediaItemByName.var1 & 262144) == 262144) val.val2 = true;
                        if ((mediaItemByName.var1 & 524288) == 524288) val.val3 = true;
                        if ((mediaItemByName.var1 & 1048576) == 1048576) val.val4 = true;
                        if ((mediaItemByName.var1 & 2097152) == 2097152) val.val5 = true;
                        if ((mediaItemByName.var1 & 4194304) == 4194304) val.val6 = true;
                        if ((mediaItemByName.var1 & 8388608) == 8388608) val.val7 = true;
                        if ((mediaItemByName.var5 & 1) == 1) val.val8 = true;
                        if ((mediaItemByName.var5 & 4) == 4) val.val9 = true;
                        if ((mediaItemByName.var5 & 8) == 8) val.val10 = true;
                        // Bit 16 of var5 sets both val11 and val12, and bit 32 sets both val14 and
                        // val15.
                        if ((mediaItemByName.var5 & 16) == 16)
                        {
                            val.val11 = true;
                            val.val12 = true;
                        }
                        if ((mediaItemByName.var5 & 32) == 32)
                        {
                            val.val14 = true;
                            val.val15 = true;
                        }
                        // For type 1 items, val12 and val15 can also come from a parent folder
                        // through chercherPropertyParent (property 1 and property 3), even when
                        // the item's own bits are clear.
                        if (mediaItemByName.type == 1)
                        {
                            bool aai = chercherPropertyParent(v, 1, mediaItemByName.level);
                            if (aai) val.val12 = true;
                        }
                        if (mediaItemByName.type == 1)
                        {
                            bool aai = chercherPropertyParent(v, 3, mediaItemByName.level);
                            if (aai) val.val15 = true;
                        }
                        val.excelExport = mediaItemByName.excelExport;
                        val.excelSheet = mediaItemByName.excelSheet;
                        val.excelName = mediaItemByName.excelName;

                        val.excelS1 = mediaItemByName.excelS1;
                        val.excelS2 = mediaItemByName.excelS2;
                        val.background = mediaItemByName.background;
                        val.Param6 = mediaItemByName.Param6;
                        val.soundLevel = mediaItemByName.soundLevel;
                        val.valn1 = mediaItemByName.var6;


                        string extension = System.IO.Path.GetExtension(mediaItemByName.name);
                        // A media link is built only when access is true and the extension is
                        // .mp4, .mov or .mpg, matched case-sensitively. In every other case
                        // mediaAccess stays empty.
                        if (access && (extension == ".mp4" || extension == ".mov" || extension == ".mpg"))
                        {
                            if (v.myTVTHelper.TVT.tvt.tvto.bufSX[10].StartsWith("http://"))
                            {
                                string mediaPath = mediasURL + "/videos/" + rootName;

                                mediaPath = mediaPath.Replace("\\", "/");
                                // Only backslashes and spaces are rewritten for the URL. No other
                                // character is escaped.
                                mediaPath = mediaPath.Replace(" ", "%20");

                                val.mediaAccess = mediaPath;
                            }
                            else
                            {
                                if (v.myTVTHelper.TVT.tvt.tvto.bufSX[10].StartsWith("https://"))
                                {
                                    // Le site est en https
                                    // On copie le fichier dans le dossier https
                                    try
                                    {
                                        string srcPath = mediasDir + "\\videos\\" + rootName;
                                        if (System.IO.File.Exists(srcPath))
                                        {
                                            FileInfo fi1 = new FileInfo(srcPath);
                                            int tailleEnMo = (int)(fi1.Length / 1024 / 1024);
                                            // interdit de copier pour les gros fichiers, pour ne pas plomber le serveur
                                            if (tailleEnMo > 800)
                                            {
                                                val.mediaAccess = "error";
                                            }
                                            else
                                            {
                                                // ça c'est le chemin pour windows, on le tranforme pour http https
                                                string temp = mediasDir + "bis\\videos\\" + rootName;
                                                // A copy is made only if none exists yet, so a newer
                                                // source file does not replace a copy that is
                                                // already there.
                                                if (!System.IO.File.Exists(temp))
                                                {
                                                    v.myTVTHelper.creeTousDirectory(temp);
                                                    System.IO.File.Copy(srcPath, temp);
                                                }
                                                string mediaPath = mediasURL + "bis/videos/" + rootName;

                                                mediaPath = mediaPath.Replace("\\", "/");
                                                mediaPath = mediaPath.Replace(" ", "%20");

                                                val.mediaAccess = mediaPath;
                                            }
                                        }
                                        else
                                        {
                                            val.mediaAccess = "error";
                                        }
                                    }
                                    catch
                                    {
                                        val.mediaAccess = "error";
                                    }
                                }
                                else
                                {
                                    val.mediaAccess = "error";
                                }
                            }
                        }
                        else
                        {
                            val.mediaAccess = "";
                        }


                        if (mediaItemByName._slRightL != null && mediaItemByName._slRightL.Count > 0)
                        {
                            val.slRightL = new List<TvtSElementRights>();
                            for (int i = 0; i < mediaItemByName._slRightL.Count; i++)
                            {
                                // Rights entries with user id 0 are skipped. A user who can no
                                // longer be loaded is still listed, under a placeholder name.
                                if (mediaItemByName._slRightL[i]._userID != 0)
                                {
                                    TvtSElementRights sr = new TvtSElementRights();
                                    sr.userID = mediaItemByName._slRightL[i]._userID;
                                    sr.right = mediaItemByName._slRightL[i]._right;
                                    QuaviZo.sources.TVTUser u = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(sr.userID);
                                    if (u == null)
                                    {
                                        sr.userName = "Unknown user (has been deleted)";
                                    }
                                    else
                                    {
                                        sr.userName = u.Name;
                                    }
                                    val.slRightL.Add(sr);
                                }
                            }
                        }

                        aa = new List<TvtMediaProperties>();
                        aa.Add(val);
                        return aa;
                    }

                }
                else
                {
                    AjouteDebug("getMediaPropertiesFromId1 mi=null");
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getMediaPropertiesFromId1 Exception error:" + e.Message.ToString());
            }
            return null;
        }
        private List<TvtMediaProperties> getPlayListDirectoryPropertiesFromId1(int id, bool access = false)
        {
            DorvoMex.Models.myViewBag v = getViewBag(true);
            if (v == null)
                return null;
            if (v.userEmail == "")
                return null;

            List<TvtMediaProperties> aa = null;
            try
            {
                string rootName = getFullMediaItemName1(v, id, "");
                rootName = rootName.TrimEnd(new char[] { '\\' });
                // Access is checked before the item is loaded, using the path resolved from the
                // id.
                if (verifyIfUserCanAccessMedia(v, rootName, 5) == null)
                {
                    AjouteDebug("getPlayListDirectoryPropertiesFromId1 not authorized for ID=" + id + " name=" + rootName);
                    return null;
                }


                QuaviZo.sources.MediaItems mediaItemByName = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                if (mediaItemByName != null)
                {
                    mediaItemByName.putArgument();
                    TvtMediaProperties val = new TvtMediaProperties();
                    val.id = mediaItemByName.compteur;

                    val.tvtcond = mediaItemByName.condSEI;
                    val.title = mediaItemByName.title;
                    // All three colours are always set here, unlike media properties, and a stored
                    // 0 or 1 is shown as "rgb(0,0,0)".
                    int color = mediaItemByName.defaultColor1;
                    if (color == 1) color = 0;
                    val.color1 = convertiValToColor(color);
                    color = mediaItemByName.defaultColor2;
                    if (color == 1) color = 0;
                    val.color2 = convertiValToColor(color);
                    color = mediaItemByName.defaultColor3;
                    if (color == 1) color = 0;
                    val.color3 = convertiValToColor(color);

                    val.val1 = mediaItemByName.playlistAnnonceur;
                    val.val2 = mediaItemByName.playlistStats;
                    val.Param6 = mediaItemByName.Param6;

                    if ((mediaItemByName.var1 & 32768) == 32768) val.legalDoc = true;

                    aa = new List<TvtMediaProperties>();
                    aa.Add(val);
                    return aa;
                }
                else
                {
                    AjouteDebug("getPlayListDirectoryPropertiesFromId1 mi=null");
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getPlayListDirectoryPropertiesFromId1 Exception error:" + e.Message.ToString());
            }
            return null;
        }
        private string getMediaNameFromId1(int id)
        {
            DorvoMex.Models.myViewBag v = getViewBag(true);
            if (v == null)
                return "error: no viewbag";
            if (v.tvtUser == null)
                return "error: no user";
            if (id == 0)
                return "error: no Id";
            try
            {
                string rootName = getFullMediaItemName1(v, id, "");
                rootName = rootName.TrimEnd(new char[] { '\\' });

                // au cas ou qui permet aussi de vérifier que l'id==name courant
                if (verifyIfUserCanAccessMedia(v, rootName, 0) == null)
                {
                    AjouteDebug("getMediaNameFromId1 not authorized for ID=" + id + " name=" + rootName);
                    return "error: not authorized";
                }

                QuaviZo.sources.MediaItems mediaItemByName = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                if (mediaItemByName != null)
                {
                    string temp1 = getFullMediaItemName1(v, mediaItemByName.level, mediaItemByName.name);
                    // A second check runs on the full path that includes the item's name, with the
                    // loaded item passed in.
                    if (verifyIfUserCanAccessMedia(v, temp1, 0, false, mediaItemByName, false) == null)
                        return "error: cannot access this id (1)";
                    return temp1;
                }
                else
                {
                    return "error: unknown Id";
                }

            }
            catch (Exception e)
            {
                AjouteDebug("getMediaNameFromId1 Exception error:" + e.Message.ToString());
            }

            // Reached only when an exception is caught.
            return "error: unknown error";
        }
        private int convertiColorToVal(string color)
        {
            int pos = 0;
            try
            {
                if (color.StartsWith("rgb("))
                {
                    int pos1 = color.IndexOf(',');
                    if (pos1 != -1)
                    {
                        string temp1 = color.Substring(4, pos1 - 4);
                        color = color.Substring(pos1 + 1);
                        int r = 0;
                        try
                        {
                            r = int.Parse(temp1);
                        }
                        catch
                        {

                        }
                        AjouteDebug("convertiColorToVal r=" + r + " color=" + color + "temp=" + temp1);
                        pos1 = color.IndexOf(',');
                        if (pos1 != -1)
                        {
                            temp1 = color.Substring(0, pos1);
                            color = color.Substring(pos1 + 1);
                            int g = 0;
                            try
                            {
                                g = int.Parse(temp1);
                            }
                            catch
                            {

                            }
                            AjouteDebug("convertiColorToVal g=" + g + " color=" + color + "temp=" + temp1);
                            pos1 = color.IndexOf(')');
                            if (pos1 != -1)
                            {
                                temp1 = color.Substring(0, pos1);
                                int b = 0;
                                try
                                {
                                    b = int.Parse(temp1);
                                }
                                catch
                                {
                                }
                                AjouteDebug("convertiColorToVal b=" + r + "  temp=" + temp1);

                                // Packs the channels as r*65536 + g*256 + b, e.g. "rgb(18,52,86)"
                                // gives 18*65536 + 52*256 + 86 = 1193046. A channel that fails to
                                // parse counts as 0, and the channels are not clamped, so a value
                                // above 255 spills into the next channel.
                                pos = r * (256 * 256) + g * (256) + b;
                                return pos;
                            }

                        }
                    }
                }


            }
            catch (Exception e)
            {
                AjouteDebug("convertiColorToVal Exception error:" + e.Message.ToString());
            }


            // A string that is not "rgb(r,g,b)" (missing prefix, comma or closing bracket) returns
            // 0, and a null string throws inside the try, is logged and also returns 0.
            return pos;
        }
        private string convertiValToColor(int color)
        {
            int rr = 0;
            int gg = 0;
            int bb = 0;

            // A stored 0 always gives black. The callers first turn a stored 1 into 0, so 1 and 0
            // both come out as "rgb(0,0,0)".
            if (color == 0) return "rgb(0,0,0)";
            // Reverses the packing above, e.g. 1193046 gives rr=18, gg=(1193046 & 0xFF00)/256=52,
            // bb=86. Red is not masked, so a value above 0xFFFFFF gives a red component above 255.
            rr = color / (256 * 256);
            bb = color & 0xFF;
            gg = (color & 0xFF00) / 256;

            return "rgb(" + rr + "," + gg + "," + bb + ")";
        }
        private string savePlaylistDirectoryPropertiesFromId1(TvtMediaPropertiesSave prop)
        {
            AjouteDebug("savePlaylistDirectoryPropertiesFromId1 P1 " + SerializeObject(prop));

            DorvoMex.Models.myViewBag v = getViewBag(true);
            if (v == null)
                return "error: no viewbag";
            if (v.tvtUser == null)
                return "error: no user";
            if (prop == null)
                return "error: no TvtMediaPropertiesSave";

            try
            {
                AjouteDebug("savePlaylistDirectoryPropertiesFromId1 P2");
                string rootName = getFullMediaItemName1(v, prop.id, "");
                rootName = rootName.TrimEnd(new char[] { '\\' });
                // The fourth argument true is passed only on this save path. The read path for the
                // same folder (getPlayListDirectoryPropertiesFromId1) checks with type 5 alone.
                if (verifyIfUserCanAccessMedia(v, rootName, 5, true) == null)
                {
                    AjouteDebug("savePlaylistDirectoryPropertiesFromId1 not authorized for ID=" + prop.id + " name=" + rootName);
                    return "error: not authorized";
                }


                QuaviZo.sources.MediaItems mediaItemByName = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, prop.id);
                if (mediaItemByName != null)
                {
                    AjouteDebug("savePlaylistDirectoryPropertiesFromId1 P3");
                    // The stored item is loaded and unpacked first, so fields this call does not
                    // touch keep their values when faitArgument repacks the item below.
                    mediaItemByName.putArgument();
                    mediaItemByName.condSEI = prop.tvtcond;
                    mediaItemByName.title = prop.title;

                    mediaItemByName.defaultColor1 = convertiColorToVal(prop.color1);
                    mediaItemByName.defaultColor2 = convertiColorToVal(prop.color2);
                    mediaItemByName.defaultColor3 = convertiColorToVal(prop.color3);

                    if (prop.val1)
                    {
                        mediaItemByName.playlistAnnonceur = true;
                    }
                    else mediaItemByName.playlistAnnonceur = false;
                    if (prop.val2)
                    {
                        mediaItemByName.playlistStats = true;
                    }
                    else mediaItemByName.playlistStats = false;
                    // Clears the 32768 bit only when it is set, so subtracting can never borrow
                    // from the other flags. It is then set again only if legalDoc is requested,
                    // which leaves every other bit of var1 as it was.
                    if ((mediaItemByName.var1 & 32768) == 32768) mediaItemByName.var1 -= 32768;
                    if (prop.legalDoc) mediaItemByName.var1 += 32768;

                    mediaItemByName.Param6 = prop.Param6;


                    // Repacks the edited fields before the SQL update, so the changes above are
                    // written only after this call.
                    mediaItemByName.faitArgument();

                    v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItemsSQL(mediaItemByName, v.tvtUser.Compteur, 1);

                    // The change is announced only after the update has succeeded. If the update
                    // throws, control jumps to the catch and no change is announced.
                    v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, mediaItemByName.compteur, 4, v.tvtUser.email);
                    AjouteDebug("savePlaylistDirectoryPropertiesFromId1 P5");
                    return "OK";
                }
                else
                {
                    return "error: unknown Id";
                }
            }
            catch (Exception e)
            {
                AjouteDebug("savePlaylistDirectoryPropertiesFromId1 Exception error:" + e.Message.ToString());
            }
            return "error: unknown error";
        }
    }
}
