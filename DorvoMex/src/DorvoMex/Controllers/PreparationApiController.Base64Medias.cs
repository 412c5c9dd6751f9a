/*
 * Serves media thumbnails to the client as base64 data URIs and looks up single media items for
 * export. getBase64 takes a ';'-separated list of "dirType,name" entries and returns one item per
 * entry. For video-type requests it builds each path under the videos folder and checks that the
 * path stays inside it. It then picks the thumbnail file and reads it into a data URI.
 * getMediasFromUserId wraps getMediasFromUserId1 with session checks and an empty-list fallback.
 * getMediasFromUserOneId maps a media type to the user's starting level, checks access for video
 * and database types, and returns the first item that addMediaItem builds.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Helper;
using DorvoMex.Models;
using FileIO = System.IO.File;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns one TelrevexAngMediaItem per entry of command1, in input order, each with the
        /// entry name, its dirType and, when a thumbnail file exists, a base64 data URI. It returns
        /// null instead of a list when params are missing, there is no session or email, command1
        /// is empty, access is denied, or an exception occurs.
        /// </summary>
        [Authorize]
        [HttpPost()]
        public IEnumerable<TelrevexAngMediaItem> getBase64(TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("getBase64 P1");
                // A missing body yields null, not an empty list, so callers must check for both.
                if (telrevexParams == null)
                {
                    return null;
                }

                // Trimming happens before the emptiness test below, so a command1 made only of
                // spaces becomes "" and the request is rejected.
                if (telrevexParams.command1 != null && telrevexParams.command1 != "")
                { telrevexParams.command1 = telrevexParams.command1.Trim(); }
                if (telrevexParams.command2 != null && telrevexParams.command2 != "")
                { telrevexParams.command2 = telrevexParams.command2.Trim(); }

                //C'est le dirType de getBase64!
                var type = telrevexParams.var1;
                // var2 is the folder id that getFullMediaItemName1 turns into rootname; every
                // entry name is resolved relative to that folder.
                var id = telrevexParams.var2;

                // Every early exit below returns null and logs a step marker, which tells the
                // rejection reasons apart in the debug log.
                myViewBag v = getViewBag(true);
                if (v == null)
                {
                    AjouteDebug("getBase64 P3");
                    return null;
                }

                if (v.userEmail == "")
                {
                    AjouteDebug("getBase64 P4");
                    return null;
                }

                if (telrevexParams.command1 == null || telrevexParams.command1 == "")
                {
                    AjouteDebug("getBase64 P5");
                    return null;
                }

                //Dossier de base
                String rootname = getFullMediaItemName1(v, id, "");

                //Contrôle d'accès
                switch (telrevexParams.var1)
                {
                    // Only var1 values 0 and 5 are checked against verifyIfUserCanAccessMedia; any
                    // other value goes on to the entries without an access check.
                    case 0:
                        if (verifyIfUserCanAccessMedia(v, rootname, 0, false, null, false) == null)
                            return null;
                        break;
                    case 5:
                        if (verifyIfUserCanAccessMedia(v, rootname, 5, false, null, false) == null)
                            return null;
                        break;
                }

                // For example, "0,clip.mp4;1,sub" gives the two entries "0,clip.mp4" and "1,sub".
                List<string> tabString = telrevexParams.command1.Split(';').ToList();
                if (tabString != null && tabString.Count > 0)
                {
                    List<TelrevexAngMediaItem> returnResults = new List<TelrevexAngMediaItem>();

                    for (int zl = 0; zl < tabString.Count; zl++)
                    {
                        // An entry must split into exactly two parts. "clip.mp4", "0,a,b" and the
                        // empty entry left by a trailing ';' each produce an error item with
                        // dirType -1, so the output still has one item per entry.
                        List<string> idl1s = tabString[zl].Split(',').ToList();
                        if (idl1s != null && idl1s.Count == 2)
                        {
                            int id1 = 0;
                            // A non-numeric first part is swallowed and leaves id1 at 0, so the
                            // entry is handled as a file, not rejected.
                            try
                            {
                                id1 = Int32.Parse(idl1s[0]);
                            }
                            catch
                            {
                            }

                            String videoPath1 = "";
                            String tempPath1 = "";

                            // Only var1 0 builds paths; for any other value both paths stay "",
                            // File.Exists("") is false, and items come back without base64.
                            switch (telrevexParams.var1)
                            {
                                case 0:
                                    //medias/videos
                                    AjouteDebug("getBase64 idl1s[1]=" + idl1s[1]);
                                    // The name is appended to rootname with no separator added.
                                    // With mediasDir "C:\m", rootname "a\" and name "x.mp4", the
                                    // path is "C:\m\videos\a\x.mp4".
                                    videoPath1 = mediasDir + "\\videos\\" + rootname + idl1s[1];

                                    // isPathInsideFolder resolves ".." segments, so a name like
                                    // "..\..\other.mp4" lands outside the folder. That entry gets
                                    // an error item, and the loop goes on with the remaining
                                    // entries.
                                    if (!isPathInsideFolder(mediasDir + "\\videos\\" + rootname, videoPath1))
                                    {
                                        AjouteDebug("getBase64 path outside of media folder");
                                        returnResults.Add(new TelrevexAngMediaItem
                                        {
                                            text = "error",
                                            dirType = -1
                                        });
                                        continue;
                                    }

                                    // dirType 0 asks for a file thumbnail via
                                    // getVignetteVideoTempName; any nonzero dirType asks for a
                                    // folder thumbnail via getVignetteVideoDirTempName.
                                    if (id1 == 0)
                                    {
                                        tempPath1 = WindowsThumbnailProvider.getVignetteVideoTempName(videoPath1);
                                        // If an ".xml" entry has no thumbnail, the code falls back
                                        // to a jpg of the same name in a "temp" subfolder:
                                        // "...\a\show.xml" becomes "...\a\temp\show.jpg".
                                        if (Path.GetExtension(videoPath1) == ".xml")
                                        {
                                            if (!File.Exists(tempPath1))
                                            {
                                                //on recherche dans jpg
                                                videoPath1 = videoPath1.Replace(".xml", "");

                                                // The last backslash splits the path into folder and
                                                // file name so that "temp" can be inserted between
                                                // them.
                                                var vLast4 = videoPath1.LastIndexOf('\\');
                                                tempPath1 = videoPath1.Substring(0, vLast4);
                                                tempPath1 += "\\temp";
                                                tempPath1 += "\\" + videoPath1.Substring(vLast4 + 1);
                                                tempPath1 += ".jpg";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        tempPath1 = WindowsThumbnailProvider.getVignetteVideoDirTempName(videoPath1);
                                    }
                                    break;
                            }

                            // The item is built and added whether or not a thumbnail exists; when
                            // none is found, base64 stays unset and the client must handle the
                            // missing image.
                            TelrevexAngMediaItem item1 = new TelrevexAngMediaItem
                            {
                                text = idl1s[1],
                                dirType = id1
                            };

                            AjouteDebug("getBase64 file=" + videoPath1 + " temp="+ tempPath1);

                            // The prefix depends only on ".svg" appearing anywhere in the path;
                            // every other file, including the .jpg fallback, is sent with the
                            // image/png prefix.
                            if (File.Exists(tempPath1))
                            {
                                var bytes = File.ReadAllBytes(tempPath1);

                                if (tempPath1.Contains(".svg"))
                                {
                                    item1.base64 = "data:image/svg+xml;base64," + Convert.ToBase64String(bytes);
                                }
                                else
                                {
                                    item1.base64 = "data:image/png;base64," + Convert.ToBase64String(bytes);
                                }
                            }
                            else
                            {
                                AjouteDebug("getBase64 temp DOES NOT exist!");
                            }

                            returnResults.Add(item1);
                        }
                        else
                        {
                            TelrevexAngMediaItem item1 = new TelrevexAngMediaItem
                            {
                                text = "error",
                                dirType = -1
                            };
                            returnResults.Add(item1);
                        }
                    }
                    // The list has the same count and order as the entries in command1, with error
                    // items in place of rejected entries.
                    return returnResults;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is logged and the method returns null, dropping items already
                // built.
                AjouteDebug("getBase64 Exception error:" + ex.Message.ToString());
            }
            return null;
        }

        //C'est le type de la media (design, video, etc..), pas le type des user groups!
        List<TelrevexAngMediaItem> getMediasFromUserId(int id, int type, int notBase64, int specialParameter = 0,
                                                    ArchivedFilter archivedFilter = ArchivedFilter.ExcludeArchived)
        {
            // Returns null when there is no session or email. When getMediasFromUserId1 throws, it
            // returns an empty list instead, so null means "no user" and empty means "failed or
            // nothing found".
            myViewBag v = getViewBag(true);
            if (v == null)
                return null;
            if (v.userEmail == "")
                return null;
            List<TelrevexAngMediaItem> retour = null;

            try
            {
                return getMediasFromUserId1(v, id, type, notBase64, specialParameter, archivedFilter);
            }
            catch (System.Exception ex)
            {
                AjouteDebug("getMediasFromUserId Exception error:" + ex.Message.ToString());
            }
            // retour is not assigned before this point, so an exception always ends in a new empty
            // list.
            if (retour == null)
            {
                retour = new List<TelrevexAngMediaItem>();
            }

            return retour;
        }

        /// <summary>
        /// Turns a fixed folder path into its id through the helper; the widget cases below use the
        /// result as the starting level, and a 0 result leads to the null return after the switch.
        /// </summary>
        private int getIDFromName(myViewBag v, String name)
        {
            return v.myTELREVEXHelper.getIDFromName(name);
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath and the base gets a trailing separator, so
        /// "C:\m\videos\a" does not accept "C:\m\videos\ab\x". The comparison ignores case. Paths
        /// that GetFullPath rejects throw and count as outside.
        /// </summary>
        private static bool isPathInsideFolder(String baseFolder, String path)
        {
            try
            {
                String fullBase = Path.GetFullPath(baseFolder);
                if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    fullBase += Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        //Récupère un media en particulier (hors section media management), utilisé pour l'export
        private TelrevexAngMediaItem getMediasFromUserOneId(myViewBag v, int id, int type, int notBase64)
        {
            // Returns the single item for id, or null when the user is missing, the type maps to
            // starting level 0, the item is not found, access is denied, the export filter rejects
            // it, or an exception occurs.
            List<TelrevexAngMediaItem> retour = null;

            try
            {
                if (v.telrevexUser != null)
                {
                    var startingLevel = 0;
                    var typeInStartingLevel = 0;
                    // startingLevel works as a gate: zero means the user has no root for that
                    // media type. typeInStartingLevel is used only to choose the access check
                    // after the lookup.
                    switch (type)
                    {
                        case 2:
                            typeInStartingLevel = 0;
                            startingLevel = v.telrevexUser.startingLevelDesigns;
                            if (startingLevel == 0)
                                return null;
                            break;

                        case 3:
                            typeInStartingLevel = 3;
                            startingLevel = v.telrevexUser.startingLevelCommands;
                            break;

                        case 4:
                            typeInStartingLevel = 4;
                            startingLevel = v.telrevexUser.startingLevelTemplates;
                            break;

                        // Types 5, 16 and 28 share the database starting level; type 15 uses
                        // startingLevelMD. All four get the type-5 access check.
                        case 5:
                        case 16:
                        case 28:
                            typeInStartingLevel = 5;
                            startingLevel = v.telrevexUser.startingLevelDatabase;
                            break;

                        case 15:
                            typeInStartingLevel = 5;
                            startingLevel = v.telrevexUser.startingLevelMD;
                            break;

                        case 17:
                            typeInStartingLevel = 5;
                            int SrightPlayAS = 525;
                            // Reads rights at 525, 527 and 529 (ri = 0, 2, 4) and keeps the first
                            // nonzero value. For example, rights[525] = 0 and rights[527] = 42
                            // give startingLevel 42; if all three are 0, the method returns null.
                            for (int ri = 0; ri < 5; ri += 2)
                            {
                                int loc_value = v.telrevexUser.R.rights[SrightPlayAS + ri];
                                if (loc_value != 0)
                                {
                                    startingLevel = loc_value;
                                    break;
                                }
                            }
                            if (startingLevel == 0)
                                return null;
                            break;

                        case 6:
                            typeInStartingLevel = 6;
                            startingLevel = v.telrevexUser.startingLevelTemplates1b;
                            break;

                        case 7:
                            typeInStartingLevel = 7;
                            startingLevel = v.telrevexUser.startingLevelGroups;
                            break;

                        case 11:
                            // Widget types pick a fixed designs folder by startingLevelmz,
                            // compared in lower case, and otherwise fall back to the default
                            // widgets path. typeInStartingLevel equals the type itself, so the
                            // access check further down does not apply to them.
                            if (v.telrevexUser.startingLevelmz.ToLower() == "veldania")
                            {
                                startingLevel = getIDFromName(v, "designs\\veldania\\_default\\widgets\\meteo");
                            }
                            else if (v.telrevexUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                //designs/Obnotec/AD/_default/Widgets/Meteo
                                startingLevel = getIDFromName(v, "designs\\obnotec\\ad\\_default\\widgets\\meteo");
                            }
                            else
                            {
                                startingLevel = getIDFromName(v, "designs\\_default\\widgets\\meteo");
                            }
                            typeInStartingLevel = 11;
                            break;

                        case 12:
                            if (v.telrevexUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                startingLevel = getIDFromName(v, "designs\\obnotec\\ad\\_default\\widgets\\social");
                            }
                            else
                            {
                                startingLevel = getIDFromName(v, "designs\\_default\\widgets\\social");
                            }
                            typeInStartingLevel = 12;
                            break;

                        case 14:
                            startingLevel = getIDFromName(v, "designs\\_default\\widgets\\horloges");
                            typeInStartingLevel = 14;
                            break;

                        case 18:
                            if (v.telrevexUser.startingLevelmz.ToLower() == "veldania")
                            {
                                startingLevel = getIDFromName(v, "designs\\veldania\\_default\\widgets\\messages");
                            }
                            else
                            {
                                startingLevel = getIDFromName(v, "designs\\_default\\widgets\\messages");
                            }
                            typeInStartingLevel = 18;
                            break;

                        case 19:
                            startingLevel = getIDFromName(v, "designs\\_default\\widgets\\horoscopes");
                            typeInStartingLevel = 19;
                            break;

                        case 21:
                            startingLevel = getIDFromName(v, "designs\\_default\\widgets\\citations");
                            typeInStartingLevel = 21;
                            break;

                        case 23:
                            if (v.telrevexUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                startingLevel = getIDFromName(v, "designs\\obnotec\\ad\\_default\\widgets\\divers");
                            }
                            else
                            {
                                startingLevel = getIDFromName(v, "designs\\_default\\widgets\\divers");
                            }
                            typeInStartingLevel = 23;
                            break;

                        case 24:
                            if (v.telrevexUser.startingLevelmz.ToLower() == "veldania")
                            {
                                startingLevel = getIDFromName(v, "designs\\veldania\\_default\\widgets\\meteo");
                            }
                            else if (v.telrevexUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                //designs/Obnotec/AD/_default/Widgets/Meteo
                                startingLevel = getIDFromName(v, "designs\\obnotec\\ad\\_default\\widgets\\meteo");
                            }
                            else
                            {
                                startingLevel = getIDFromName(v, "designs\\_default\\widgets\\meteo");
                            }
                            typeInStartingLevel = 24;
                            break;

                        case 25:
                            startingLevel = getIDFromName(v, "designs\\_default\\widgets");
                            typeInStartingLevel = 25;
                            break;

                        case 26:
                            startingLevel = getIDFromName(v, "designs\\veldania\\_default\\widgets\\intramuros");
                            typeInStartingLevel = 26;
                            break;

                        case 27:
                            startingLevel = getIDFromName(v, "designs\\_default\\widgets\\subwidgets");
                            typeInStartingLevel = 27;
                            break;

                        // Any unlisted type, including 0 and 1, uses the video starting level and
                        // the type-0 access check.
                        default:
                            typeInStartingLevel = 1;
                            startingLevel = v.telrevexUser.startingLevelVideos;
                            break;
                    }

                    // A zero level is logged with its arguments before returning null, which helps
                    // tell it apart from a missing item or a failed access check.
                    if (startingLevel == 0)
                    {
                        AjouteDebug("getMediasFromUserOneId return null for id=" + id + " type=" + type + " notBase64=" + notBase64);
                        return null;
                    }

                    AjouteDebug("getMediasFromUserOneId id=" + id + " type=" + type + " notBase64=" + notBase64);

                    //Dossier de base, ex : Designs\_default\Widgets\
                    MediaItems mi1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                    // The item is fetched by company id and id; if there is no such row, the
                    // method ends with null.
                    if (mi1 != null)
                    {
                        // rootname is built from mi1.level, the item's parent, so access is
                        // checked on the folder that contains the item.
                        String rootname = getFullMediaItemName1(v, mi1.level, "");

                        AjouteDebug("getMediasFromUserOneId rootname=" + rootname + " id=" + id + " startingLevel=" + startingLevel);

                        // Only the video (1) and database (5) groups call
                        // verifyIfUserCanAccessMedia, passing the fetched item; design, command,
                        // template, group and widget types skip it.
                        switch (typeInStartingLevel)
                        {
                            case 1:
                                if (verifyIfUserCanAccessMedia(v, rootname, 0, false, mi1, false) == null)
                                    return null;
                                break;
                            case 5:
                                if (verifyIfUserCanAccessMedia(v, rootname, 5, false, mi1, false) == null)
                                    return null;
                                break;
                        }

                        retour = new List<TelrevexAngMediaItem>();

                        //Seul les Folder sont autorisé comme parent lors de l'export
                        if (notBase64 == 2)
                        {
                            if (mi1.dirType == 1)
                            {
                                addMediaItem(v, mi1, retour, rootname, type, 1, false, 0);
                            }
                        }
                        else
                        {
                            addMediaItem(v, mi1, retour, rootname, type, notBase64, false, 0);
                        }

                        // Only the first item that addMediaItem appended is returned; any others
                        // are dropped.
                        if (retour.Count > 0)
                        {
                            return retour[0];
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and end in null, the same as any other rejection.
                AjouteDebug("getMediasFromUserOneId Exception error:" + ex.Message.ToString());
            }

            return null;
        }
    }
}
