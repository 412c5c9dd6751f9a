/*
 * Serves several request kinds from the preparation client through one shared
 * TELREVEXAwesomiumParams object. Inputs arrive in var1, var2, command2 and command3; command1
 * receives "OK" or an "Error..." text, and command2 often carries a base64-encoded UTF-8 payload.
 * The handlers resolve media items by ID through getFullMediaItemName1 and the company-scoped SQL
 * helpers, and check access with verifyIfUserCanAccessMedia. They then load XML databases stored
 * under mediasDir and count, list or publish their entries. The Excel import returns a
 * semicolon-separated "id,name" salon list, and fentavanPublishPlaylist in mode 1 can read that
 * same layout back from the database's argument 37. Most methods catch exceptions, log them with
 * AjouteDebug and report the failure in command1 instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net.Http;

using System.Threading.Tasks;
using DorvoMex.Models;
using QuaviZo.sources;
using System.Web.Http;
using System.IO;
using Microsoft.Exchange.WebServices.Data;
using System.DirectoryServices.AccountManagement;
using Chilkat;
using System.Web.Services.Description;
using Google.Apis.Admin.Directory.directory_v1;
using System.Globalization;

namespace DorvoMex.Controllers
{
    //
    // this controler is used to manage all the webrequest coming from TELREVEXPreparation
    //
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Routes a technician request on var1: 1, 2 and 3 go to the New, Delete and Update
        /// handlers, which return the params object themselves. Any other value leaves every field
        /// except command1 untouched and sets command1 to "Error". An exception from a handler is
        /// logged and turned into "Error: exception" on the same object, so the caller always gets
        /// a non-null result back.
        /// </summary>
        private TELREVEXAwesomiumParams zenbetecTechniciens(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                switch (telrevexParams.var1)
                {
                    case 1: return zenbetecTechniciensNew(v, telrevexParams);
                    case 2: return zenbetecTechniciensDelete(v, telrevexParams);
                    case 3: return zenbetecTechniciensUpdate(v, telrevexParams);
                    default:
                        telrevexParams.command1 = "Error";
                        break;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("zenbetecDemand Exception error:" + ex.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;
        }

        /// <summary>
        /// Async counterpart of the technician dispatcher, with five cases on var1. Case 2 calls a
        /// synchronous handler, while the others are awaited. Because each await sits inside the
        /// try, an exception thrown by an awaited handler is caught here, logged, and reported as
        /// "Error: exception" instead of faulting the returned task.
        /// </summary>
        private async Task<TELREVEXAwesomiumParams> zenbetecDemand(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                switch (telrevexParams.var1)
                {
                    case 1: return await zenbetecDemandNew(v, telrevexParams);
                    case 2: return zenbetecDemandDelete(v, telrevexParams);
                    case 3: return await zenbetecDemandAddAnswer(v, telrevexParams);
                    case 4: return await zenbetecDemandUpdate(v, telrevexParams);
                    case 5: return await zenbetecDemandAnswerUpdate(v, telrevexParams);
                    default:
                        telrevexParams.command1 = "Error";
                        break;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("zenbetecDemand Exception error:" + ex.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;
        }

        /// <summary>
        /// Finds, or creates if absent, the media directory item for the user ID in var2, and
        /// returns its ID in var1 with command1 "OK". A missing parent "_users" folder is created
        /// on the way. A distinct command1 error text tells which step failed.
        /// </summary>
        private TELREVEXAwesomiumParams getUserMediaDirectoryID(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                int userid = telrevexParams.var2;
                // A zero user ID is treated as absent, and the method stops before touching disk
                // or the database.
                if (userid == 0)
                {
                    telrevexParams.command1 = "Error: missing parameters";
                    return telrevexParams;
                }

                // The relative path is built from the numeric ID, so user 42 gives
                // "videos\_users\42". The same string is later used as the lookup key in
                // getIDFromName.
                string userdirpath = "videos\\_users\\" + userid;
                // The path ends in a file name, so the user's folder is the directory part of what
                // creeTousDirectory receives.
                string path = mediasDir + "\\" + userdirpath + "\\toto.xml";
                creeTousDirectory(path);
                AjouteDebug("getUserMediaDirectoryID should have created " + path);

                // A result of 0 means no media item is registered under that relative path yet,
                // which triggers the creation branch.
                int userDirID = getIDFromName(v, userdirpath);

                if (userDirID == 0)
                {
                    AjouteDebug("getUserMediaDirectoryID must create user directory");
                    string headdirpath = "videos\\_users";
                    // The parent folder is looked up the same way. When it is missing, it is
                    // created as a Folder directly under the company's root media item.
                    int headDirId = getIDFromName(v, headdirpath);
                    if (headDirId == 0)
                    {
                        AjouteDebug("getUserMediaDirectoryID must create head user Directory");
                        int rootId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getRootMediaItemIDSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, 1);
                        headDirId = v.myTELREVEXHelper.createMediaItemsDirectory(rootId, MediaItemType.Folder, "_users", false);
                    }

                    // This check also covers the case where creating the parent folder returned 0.
                    if (headDirId == 0)
                    {
                        telrevexParams.command1 = "Error: missing parameters1";
                        return telrevexParams;
                    }

                    // The user folder is named by the user ID's digits, so that a later
                    // getIDFromName on "videos\_users\<id>" can find it.
                    userDirID = v.myTELREVEXHelper.createMediaItemsDirectory(headDirId, MediaItemType.Folder, userid.ToString(), false);
                }

                if (userDirID == 0)
                {
                    telrevexParams.command1 = "Error: missing parameters2";
                    return telrevexParams;
                }

                AjouteDebug("getUserMediaDirectoryID user directoryId=" + userDirID);
                // On success var1 is overwritten with the directory ID, so the caller's original
                // var1 value is not preserved.
                telrevexParams.command1 = "OK";
                telrevexParams.var1 = userDirID;
            }
            catch (Exception ex)
            {
                AjouteDebug("getUserMediaDirectoryID Exception error:" + ex.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;
        }

        /// <summary>
        /// Returns 1 when the current local time falls outside the window described by the
        /// condition string cond, and 0 otherwise. It also returns 0 when prendConditions yields
        /// null or anything throws, so an unparsable condition counts as satisfied.
        /// </summary>
        private int verifieConditions(myViewBag v, string cond)
        {
            try
            {
                timeConditions timec = prendConditions(v, cond);
                if (timec != null)
                {
                    DateTime dt = DateTime.Now;
                    // The current time is converted to minutes since midnight, so 14:35 becomes
                    // 14*60+35 = 875. This lets it be compared directly with st and et.
                    int c = dt.Hour * 60 + dt.Minute;
                    // A zero st or et means that bound is not set. For example, with st = 480 a
                    // request at 07:59 gives c = 479 < 480, which returns 1. The comparisons are
                    // strict, so c equal to st or et still passes.
                    if (timec.st != 0)
                    {
                        if (c < timec.st)
                        {
                            return 1;
                        }
                    }
                    if (timec.et != 0)
                    {
                        if (c > timec.et)
                        {
                            return 1;
                        }
                    }

                    // 1 January 2000 is used as the "no date" marker for sd and ed. Any other
                    // value bounds the full DateTime.Now, including its time of day.
                    DateTime zeroDate = new DateTime(2000, 1, 1);
                    if (timec.sd != zeroDate)
                    {
                        if (dt < timec.sd)
                        {
                            return 1;
                        }
                    }
                    if (timec.ed != zeroDate)
                    {
                        if (dt > timec.ed)
                        {
                            return 1;
                        }
                    }
                    // A non-zero jj turns on weekday filtering. days is indexed by DayOfWeek,
                    // where Sunday is 0 and Saturday is 6, so it must hold at least seven entries.
                    if (timec.jj != 0)
                    {
                        int dw = (int)dt.DayOfWeek;
                        if (timec.days[dw] == false)
                        {
                            return 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and execution falls through to return 0.
                AjouteDebug("verifieConditions for " + cond + "  Exception error:" + ex.Message.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Counts the active rows of the XML database at filename. A row counts when column 8 reads
        /// "true" in any letter case, and either its column-5 condition is empty or
        /// verifieConditions accepts it right now. A missing, unloadable or empty file gives 0.
        /// </summary>
        private int getCountForValidRecod(myViewBag v, string filename)
        {
            int count = 0;
            try
            {
                if (System.IO.File.Exists(filename) == false)
                {
                    AjouteDebug(" getCountForValidRecod cannot find it");
                    return 0;
                }
                myXML aXML = new myXML();
                aXML = aXML.loadMyXML(filename);
                if (aXML == null)
                {
                    AjouteDebug(" getCountForValidRecod cannot load " + filename);
                    return 0;
                }

                // The row count comes from column 0, while the loop reads columns 5 and 8 by
                // position. Any exception while reading is logged, and the count reached up to
                // that row is still returned.
                if (aXML.fields == null || aXML.fields.Count < 2 || aXML.fields[0].records == null || aXML.fields[0].records.Count == 0)
                {
                    AjouteDebug(" getCountForValidRecod nothing in " + filename);
                    return 0;
                }
                AjouteDebug(" getCountForValidRecod loading " + filename + " count=" + aXML.fields[0].records.Count);

                for (int i = 0; i < aXML.fields[0].records.Count; i++)
                {
                    if (aXML.fields[8].records[i].val.ToLower() == "true")
                    {
                        if (aXML.fields[5].records[i].val != "")
                        {
                            // Trailing commas are stripped before the condition is checked, so
                            // "a,b,," is passed as "a,b".
                            if (verifieConditions(v, aXML.fields[5].records[i].val.TrimEnd(new char[] { ',' })) == 0)
                            {
                                count++;
                            }
                        }
                        else
                        {
                            count++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug(" getCountForValidRecod Exception error:" + ex.Message.ToString());
            }

            AjouteDebug(" getCountForValidRecod count=" + count);
            return count;
        }

        /// <summary>
        /// Builds a single pie chart of active content for the database whose media item ID is in
        /// var1. On success command2 holds base64 JSON of a visioPieChartHead. When the access
        /// check fails, or the database file is missing, unloadable or empty, it returns null
        /// instead of the params object, so callers must handle a null result.
        /// </summary>
        private TELREVEXAwesomiumParams zenbetecPlaylistPieChart(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                int userid = telrevexParams.var1;
                // The media item's full name is used both as the access-check path and as the
                // database's relative file path under misc\databases.
                string marque_path = getFullMediaItemName1(v, userid, "");
                marque_path = marque_path.TrimEnd(new char[] { '\\' });
                if (verifyIfUserCanAccessMedia(v, marque_path, 5, true, null, true) == null)
                {
                    AjouteDebug("zenbetecPlaylistPieChart error0 " + marque_path);
                    return null;
                }

                string filename = mediasDir + "\\misc\\databases\\" + marque_path;

                AjouteDebug("handleCommandSpecialType16 filename=" + filename);
                if (System.IO.File.Exists(filename) == false)
                {
                    AjouteDebug("zenbetecPlaylistPieChart cannot find it");
                    return null;
                }

                myXML aXML = new myXML();
                aXML = aXML.loadMyXML(filename);
                if (aXML == null)
                {
                    AjouteDebug("zenbetecPlaylistPieChart cannot load " + filename);
                    return null;
                }

                if (aXML.fields == null || aXML.fields.Count < 2 || aXML.fields[0].records == null || aXML.fields[0].records.Count == 0)
                {
                    AjouteDebug("zenbetecPlaylistPieChart nothing in " + filename);
                    return null;
                }

                int cptActu = 0;        // 1
                int cptPromo = 0;       // 2
                int cptCom = 0;         // 3

                // Each database row whose column 10 starts with "Playlist : " refers to a
                // playlist. Column 9 holds that playlist's path, which is resolved to a local file
                // for counting and also normalised to lowercase with forward slashes for category
                // matching.
                for (int i = 0; i < aXML.fields[0].records.Count; i++)
                {
                    AjouteDebug("zenbetecPlaylistPieChart val=" + aXML.fields[10].records[i].val);
                    if (aXML.fields[10].records[i].val.StartsWith("Playlist : "))
                    {
                        string path = getLocalPath(mediasDir, aXML.fields[9].records[i].val);
                        string name = aXML.fields[9].records[i].val.ToLower().Replace('\\', '/');

                        AjouteDebug("zenbetecPlaylistPieChart name=" + name + " Playlist : found " + path);
                        // Only playlists whose path contains "automatiques" or "_rubriques" are
                        // counted. Other playlist rows add nothing to any slice.
                        if (name.Contains("automatiques") || name.Contains("_rubriques"))
                        {
                            bool doit = false;
                            // Categories are chosen by folder segment. The checks are independent
                            // ifs, so a path that matches several segments adds its count to each
                            // of those categories.
                            if (name.Contains("/actualites/") || name.Contains("/actualites_de_la_semaine/"))
                            {
                                AjouteDebug("zenbetecPlaylistPieChart semaine");
                                // Each matching playlist adds its own active-record count from
                                // getCountForValidRecod, so the slices weigh playlists by how many
                                // of their entries are currently valid.
                                cptActu += getCountForValidRecod(v, path);
                                doit = true;
                            }
                            if (name.Contains("/promotions/"))
                            {
                                AjouteDebug("zenbetecPlaylistPieChar promotion");
                                cptPromo += getCountForValidRecod(v, path);
                                doit = true;
                            }
                            if (name.Contains("/generiques/") || name.Contains("/publications_generiques/"))
                            {
                                AjouteDebug("zenbetecPlaylistPieChart generique");
                                cptCom += getCountForValidRecod(v, path);
                                doit = true;
                            }
                            if (doit == false)
                            {
                                AjouteDebug("zenbetecPlaylistPieChart automatiques  is found but no category found!!!!");
                            }
                        }
                    }
                }

                AjouteDebug("zenbetecPlaylistPieChart actualites=" + cptActu + " promotions=" + cptPromo + " generiques=" + cptCom);
                // The total is used only to choose between the empty pie and percentages, and as
                // the divisor, which the else branch guards against being zero.
                int cptTotal = cptActu + cptPromo + cptCom;

                var cultureInfo = new System.Globalization.CultureInfo("fr-FR");
                // The pie's name is the current weekday name, day number and month name, formatted
                // in French.
                String date = DateTime.Now.ToString("dddd d MMMM", cultureInfo);

                visioPieChartHead visiohead = new visioPieChartHead();
                visioPieChart visiopiechart = null;
                visioPieChartElt visiopieelt = null;

                // var2 is copied through to the chart head as databaseId, and nothing else in this
                // method uses it.
                visiohead.databaseId = telrevexParams.var2;

                // With nothing counted, the pie still carries the same four named slices, all at
                // 0, so the client always receives the same shape.
                if (cptTotal == 0) // produce an empty pie
                {
                    visiopiechart = new visioPieChart();
                    visiopiechart.name = date;
                    visiopieelt = new visioPieChartElt();
                    visiopieelt.name = "Actualités";
                    visiopieelt.pc = 0;
                    visiopiechart.elts.Add(visiopieelt);
                    visiopieelt = new visioPieChartElt();
                    visiopieelt.name = "Promotions";
                    visiopieelt.pc = 0;
                    visiopiechart.elts.Add(visiopieelt);
                    visiopieelt = new visioPieChartElt();
                    visiopieelt.name = "Com Génériques";
                    visiopieelt.pc = 0;
                    visiopiechart.elts.Add(visiopieelt);
                    visiopieelt = new visioPieChartElt();
                    visiopieelt.name = "Annonceurs";
                    visiopieelt.pc = 0;
                    visiopiechart.elts.Add(visiopieelt);
                    visiohead.pies.Add(visiopiechart);
                }
                else
                {
                    // Each share is computed as a float percentage and then truncated to int, so
                    // the slices can sum to less than 100. For example, counts 1, 1 and 1 give 33,
                    // 33 and 33, a total of 99.
                    float fpctActu = ((float)cptActu / (float)cptTotal) * 100;
                    float fpctPromo = ((float)cptPromo / (float)cptTotal) * 100;
                    float fpctCom = ((float)cptCom / (float)cptTotal) * 100;

                    cptActu = (int)fpctActu;
                    cptPromo = (int)fpctPromo;
                    cptCom = (int)fpctCom;
                    visiopiechart = new visioPieChart();
                    visiopiechart.name = date;
                    visiopieelt = new visioPieChartElt();
                    visiopieelt.name = "Actualités";
                    visiopieelt.pc = cptActu;
                    visiopiechart.elts.Add(visiopieelt);
                    visiopieelt = new visioPieChartElt();
                    visiopieelt.name = "Promotions";
                    visiopieelt.pc = cptPromo;
                    visiopiechart.elts.Add(visiopieelt);

                    visiopieelt = new visioPieChartElt();
                    visiopieelt.name = "Com Génériques";
                    visiopieelt.pc = cptCom;
                    visiopiechart.elts.Add(visiopieelt);

                    // The advertisers slice is always 0 here, because no count feeds it.
                    visiopieelt = new visioPieChartElt();
                    visiopieelt.name = "Annonceurs";
                    visiopieelt.pc = 0;
                    visiopiechart.elts.Add(visiopieelt);

                    visiohead.pies.Add(visiopiechart);
                }

                telrevexParams.command1 = "OK";

                string json = Newtonsoft.Json.JsonConvert.SerializeObject(visiohead, Newtonsoft.Json.Formatting.Indented);
                AjouteDebug("zenbetecPlaylistPieChart json" + json);

                var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(json);
                // The JSON is sent as base64 of its UTF-8 bytes, like the other payloads returned
                // in command2.
                telrevexParams.command2 = System.Convert.ToBase64String(plainTextBytes);
                AjouteDebug("zenbetecPlaylistPieChart command2" + telrevexParams.command2);
            }
            catch (Exception ex)
            {
                AjouteDebug("zenbetecPlaylistPieChart Exception error:" + ex.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;
        }

        /// <summary>
        /// Returns one "directory;playlistName" line, ending in CRLF, for each descendant of item
        /// id whose dirType is 1. It returns "" when the item is not found or getAllChildMedias
        /// gives null. If an exception occurs, the lines already built are still returned.
        /// </summary>
        private string zenbetecGetList1(myViewBag v, int id)
        {
            string res = "";
            int count = 0;
            try
            {
                string marque_path = getFullMediaItemName1(v, id, "");
                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                if (mi == null)
                {
                    AjouteDebug("zenbetecGetList user cannot mi=null for  id=" + id + " for user " + v.telrevexUser.email);
                    return "";
                }
                // putArgument is called on the item before it is passed to getAllChildMedias.
                mi.putArgument();

                List<MediaItems> mis = v.myTELREVEXHelper.getAllChildMedias(mi, null);
                if (mis == null)
                {
                    AjouteDebug("zenbetecGetList no child");
                    return "";
                }

                List<getAllMediasFromLevelItem> metValides = new List<getAllMediasFromLevelItem>();

                AjouteDebug("zenbetecGetList marque=" + marque_path + " id=" + id + " total Count=" + mis.Count);

                for (int i = 0; i < mis.Count; i++)
                {
                    MediaItems m = mis[i];

                    string name = m.name.ToLower();

                    AjouteDebug("zenbetecGetList name=" + name);

                    if (m.dirType == 1)
                    {
                        // The descendant's full path is split at its last separator. For example,
                        // "a\b\list\" is trimmed to "a\b\list" and becomes the line "a\b;list".
                        string path = getFullMediaItemName1(v, m.compteur, "");
                        path = path.TrimEnd(new char[] { '\\' });
                        string playlistName = System.IO.Path.GetFileName(path);
                        path = System.IO.Path.GetDirectoryName(path);
                        res += path + ";" + playlistName + "\r\n";
                        count++;
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("zenbetecGetListException error:" + ex.Message.ToString());
            }

            return res;

        }

        /// <summary>
        /// Concatenates the playlist lines found under four fixed media item IDs and returns them
        /// base64-encoded in command2. An ID that yields nothing adds an empty string without
        /// stopping the others, so command1 is "OK" even if every root contributed nothing.
        /// </summary>
        private TELREVEXAwesomiumParams zenbetecGetList(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("zenbetecGetList\r\n P1");

                string res = "";

                res += zenbetecGetList1(v, 13296);
                AjouteDebug("zenbetecGetList1\r\n" + res);
                res += zenbetecGetList1(v, 432382);
                AjouteDebug("zenbetecGetList2\r\n" + res);
                res += zenbetecGetList1(v, 442915);
                AjouteDebug("zenbetecGetList3\r\n" + res);
                res += zenbetecGetList1(v, 497273);
                AjouteDebug("zenbetecGetList4\r\n" + res);

                telrevexParams.command1 = "OK";
                var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(res);
                telrevexParams.command2 = System.Convert.ToBase64String(plainTextBytes);
            }
            catch (Exception ex)
            {
                AjouteDebug("zenbetecGetLi Exception error:" + ex.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;
        }

        /// <summary>
        /// Applies a publish or delete action to every salon of a brand, using the XML database
        /// whose media item ID is in var2. mode selects the action: 0 publishes each salon, 1
        /// publishes only the salons listed in the database's argument 37, 2 deletes each salon,
        /// and 3 runs the OP delete on each salon. Any other mode does nothing but still reports
        /// "OK".
        /// </summary>
        private TELREVEXAwesomiumParams fentavanPublishPlaylist(myViewBag v, TELREVEXAwesomiumParams telrevexParams, int mode)
        {
            AjouteDebug("fentavanPublishPlaylist");
            try
            {
                int dirnedId = telrevexParams.var2;
                string root = getFullMediaItemName1(v, dirnedId, "");
                root = root.TrimEnd(new char[] { '\\' });
                AjouteDebug("fentavanPublishPlaylist root=" + root);

                // The caller needs upload-website access to the database's path before anything is
                // read.
                if (verifyIfUserCanAccessMedia(v, root, (int)srcTypes.SRC_UPLOAD_WEBSITE, false, null, false) == null)
                {
                    AjouteDebug("fentavanPublishPlaylist UnAuthorized");
                    telrevexParams.command1 = "Error: UnAuthorized";
                    return telrevexParams;
                }

                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dirnedId);
                if (mi == null)
                {
                    AjouteDebug("fentavanPublishPlaylist mi=null");
                    telrevexParams.command1 = "Error: mi=null";
                    return telrevexParams;
                }
                // The item's level field is used as the media item ID of the brand, which is read
                // next.
                int marqueId = mi.level;

                MediaItems marqueMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, marqueId);
                if (marqueMi == null)
                {
                    AjouteDebug("fentavanPublishPlaylist marqueMi=null");
                    telrevexParams.command1 = "Error: marqueMi=null";
                    return telrevexParams;
                }

                fentavanInfo prv = new fentavanInfo();

                string marqueNameLower = marqueMi.name.ToLower();
                // The brand name is matched case-insensitively, both as written and with spaces
                // turned into underscores. For example, "Mon Salon" matches a folder named "mon
                // salon" or "mon_salon". The first folder that matches wins.
                string marqueNameLower1 = marqueNameLower.Replace(' ', '_');

                int salonsRootId = 0;
                // The candidate brand folders are the children of the fixed salon-playlist root
                // that fentavanInfo supplies.
                List<MediaItems> mis = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, prv.playlistSalonId, null, "", false, "", false);
                if (mis == null || mis.Count == 0)
                {
                    AjouteDebug("fentavanPublishPlaylist error1");
                    telrevexParams.command1 = "Error: error1";
                    return telrevexParams;
                }
                int i = 0;
                for (; i < mis.Count; i++)
                {
                    string m = mis[i].name.ToLower();
                    AjouteDebug("compare " + m + " avec " + marqueNameLower + " ou " + marqueNameLower1);
                    if (m == marqueNameLower || m == marqueNameLower1)
                    {
                        salonsRootId = mis[i].compteur;
                        break;
                    }
                }

                if (salonsRootId == 0)
                {
                    AjouteDebug("fentavanPublishPlaylist error2");
                    telrevexParams.command1 = "Error: error2";
                    return telrevexParams;
                }

                // The children of the matched brand folder are the salons. Their compteur IDs are
                // what every mode acts on.
                mis = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, salonsRootId, null, "", false, "", false);
                if (mis == null || mis.Count == 0)
                {
                    AjouteDebug("fentavanPublishPlaylist error3");
                    telrevexParams.command1 = "Error: error3";
                    return telrevexParams;
                }

                // The database file sits under misc\Databases at the item's full relative path,
                // and it must exist and have at least two fields before any mode runs.
                string name = mediasDir + "\\misc\\Databases\\" + root;
                AjouteDebug("cleanMasterDBHistory name=" + name);

                if (System.IO.File.Exists(name) == false)
                {
                    AjouteDebug("fentavanPublishPlaylist database doesn't exist " + name);
                    telrevexParams.command1 = "Error: database doesn't exist " + name;
                    return telrevexParams;
                }

                myXML slaveXML = new myXML();
                slaveXML = slaveXML.loadMyXML(name);
                if (slaveXML == null || slaveXML.fields == null || slaveXML.fields.Count < 2)
                {
                    AjouteDebug("fentavanPublishPlaylist cannot load " + name);
                    telrevexParams.command1 = "Error: database cannot load " + name;
                    return telrevexParams;
                }

                // metArgument runs once after loading, before any mode reads specialTypeParameter
                // or calls the per-salon helpers.
                slaveXML.metArgument();

                switch (mode)
                {
                    case 0:
                        i = 0;
                        for (; i < mis.Count; i++)
                        {
                            fentavanPublishPlaylistOne(v, slaveXML, mis[i].compteur);
                        }
                        break;
                    case 1:
                        AjouteDebug("fentavanPublishPlaylist OP="+slaveXML.specialTypeParameter);
                        List<string> salonsName = new List<string>();
                        // Argument 37 is base64 of UTF-8 text in the form "id,name;id,name". Only
                        // the name part of each entry is kept, and entries without exactly one
                        // comma are dropped. For example, "12,alpha;13,beta" gives the names alpha
                        // and beta. Invalid base64 throws, and the outer catch reports it as
                        // "Error: exception".
                        if (slaveXML.specialTypeParameter != "")
                        {
                            // arg 37 , 
                            String arg = getArgument(slaveXML.specialTypeParameter, 37);
                            AjouteDebug("fentavanPublishPlaylist 37=" + arg);
                            if (arg != "")
                            {
                                byte[] data = System.Convert.FromBase64String(arg);
                                arg = System.Text.Encoding.UTF8.GetString(data);
                                AjouteDebug("fentavanPublishPlaylist salons=" + arg);
                                List<string> names = arg.Split(new char[] { ';' }).ToList();
                                if (names != null && names.Count > 0)
                                {
                                    for (i = 0; i < names.Count; i++)
                                    {
                                        List<string> elts = names[i].Split(new char[] { ',' }).ToList();
                                        if ( elts != null && elts.Count==2)
                                        {
                                            salonsName.Add(elts[1]);
                                        }
                                    }
                                }
                            }
                        }

                        if (salonsName.Count > 0)
                        {
                            AjouteDebug("fentavanPublihPlaylist salonl=" + SerializeObject(salonsName));
                            i = 0;
                            // A salon is published when its name equals a listed name, ignoring
                            // case. The inner break makes each salon publish at most once, even
                            // when a name is listed twice.
                            for (i = 0; i < mis.Count; i++)
                            {
                                AjouteDebug("fentavanPublihPlaylist regarde si doit publier " + mis[i].name);
                                for (int j = 0; j < salonsName.Count; j++)
                                {
                                    if (mis[i].name.ToLower() == salonsName[j].ToLower())
                                    {
                                        AjouteDebug("fentavanPublihPlaylist doit publier " + mis[i].name);
                                        fentavanPublishPlaylistOP(v, name, slaveXML, mis[i].compteur);
                                        break;
                                    }
                                }
                            }

                            CultureInfo cultureInfo = new CultureInfo("fr-FR");
                            // The published date is stamped in "dd/MM/yyyy HH:mm" form before
                            // faitArgument and the save. Only this mode rewrites the database
                            // file, and only when at least one name was listed.
                            slaveXML.publishedDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm", cultureInfo);
                            slaveXML.faitArgument();

                            slaveXML.saveMyXML(name, false, false);
                        }
                        break;
                    case 2:
                        i = 0;
                        for (; i < mis.Count; i++)
                        {
                            fentavanPublishPlaylistDeleteOne(v, mis[i].compteur);
                        }
                        break;
                    case 3:
                        i = 0;
                        for (; i < mis.Count; i++)
                        {
                            fentavanPublishPlaylistDeleteOPOne(v, slaveXML, mis[i].compteur);
                        }
                        break;
                }
                telrevexParams.command1 = "OK";
            }
            catch (Exception ex)
            {
                AjouteDebug("fentavanPublihPlaylist Exception error:" + ex.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;
        }

        // ce n'est pas robuste...
        private string fentavanRetourneSalonId(myViewBag v, string name)
        {
            // Returns the lowercased text before the first dash of a salon name, or "" when there
            // is no dash. For example, "AB12-North" gives "ab12". A name that starts with a dash
            // also gives "", and this key is what the Excel import compares with column A.
            string res = "";
            int dashidx = name.IndexOf('-');
            if (dashidx == -1)
            {
                return res;
            }
            return name.Substring(0, dashidx).ToLower();

        }

        /// <summary>
        /// Reads an uploaded spreadsheet and returns, base64-encoded in command2, the brand's
        /// salons whose ID prefix appears in column A of the first sheet. Inputs are the uploaded
        /// temporary name in command2, the original file name in command3, which supplies the
        /// extension, and the brand item ID in var2. It fails early if any of these inputs is empty
        /// or zero.
        /// </summary>
        private TELREVEXAwesomiumParams fentavanImportExcelFile(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("fentavanImportExcelFile temp file=" + telrevexParams.command2 + " filename=" + telrevexParams.command3);

                if (telrevexParams.command2 == "" || telrevexParams.command3 == "" || telrevexParams.var2 == 0)
                {
                    telrevexParams.command1 = "Error: missing parameters";
                    return telrevexParams;
                }

                int dirnedId = telrevexParams.var2;
                string root = getFullMediaItemName1(v, dirnedId, "");
                root = root.TrimEnd(new char[] { '\\' });
                AjouteDebug("fentavanImportExcelFile root=" + root);

                if (verifyIfUserCanAccessMedia(v, root, (int)srcTypes.SRC_UPLOAD_WEBSITE, false, null, false) == null)
                {
                    AjouteDebug("fentavanImportExcelFile UnAuthorized");
                    telrevexParams.command1 = "Error: UnAuthorized";
                    return telrevexParams;
                }

                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dirnedId);
                if (mi == null)
                {
                    AjouteDebug("fentavanImportExcelFile mi=null");
                    telrevexParams.command1 = "Error: mi=null";
                    return telrevexParams;
                }

                // Unlike fentavanPublishPlaylist, the brand is the item given in var2 itself, not
                // its parent level.
                int marqueId = mi.compteur;
                string marqueName = mi.name;
                AjouteDebug("fentavanImportExcelFile marqueId=" + marqueId +" marqueName=" + marqueName);

                fentavanInfo prv = new fentavanInfo();

                string marqueNameLower = marqueName.ToLower();
                string marqueNameLower1 = marqueNameLower.Replace(' ', '_');

                int salonsRootId = 0;
                // Finding the brand's salon folder works as in fentavanPublishPlaylist: a
                // case-insensitive match of the brand name, with or without underscores, among the
                // children of the fixed salon root.
                List<MediaItems> mis = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, prv.playlistSalonId, null, "", false, "", false);
                if (mis == null || mis.Count == 0)
                {
                    AjouteDebug("fentavanImportExcelFile error1");
                    telrevexParams.command1 = "Error: error1";
                    return telrevexParams;
                }
                int i = 0;
                for (; i < mis.Count; i++)
                {
                    string m = mis[i].name.ToLower();
                    AjouteDebug("compare " + m + " avec " + marqueNameLower + " ou " + marqueNameLower1);
                    if (m == marqueNameLower || m == marqueNameLower1)
                    {
                        salonsRootId = mis[i].compteur;
                        break;
                    }
                }

                if (salonsRootId == 0)
                {
                    AjouteDebug("fentavanImportExcelFile error2");
                    telrevexParams.command1 = "Error: error2";
                    return telrevexParams;
                }

                AjouteDebug("fentavanImportExcelFile playlistId=" + salonsRootId);

                mis = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, salonsRootId, null, "", false, "", false);
                if (mis == null || mis.Count == 0)
                {
                    AjouteDebug("fentavanImportExcelFile aucun salon existant");
                    telrevexParams.command1 = "Error: aucun salon existant";
                    return telrevexParams;
                }

                List<fentavanImportExcelFileClass> salonIdLst = new List<fentavanImportExcelFileClass>();

                // fill salonLst
                fentavanImportExcelFileClass importClass = null;
                // Each existing salon is recorded with its dash-prefix key, its media item ID and
                // its name. Salons without a dash get an empty key, which no spreadsheet cell can
                // match, because an empty cell ends the scan.
                i = 0;
                for ( i=0;i<mis.Count;i++)
                {
                    AjouteDebug("fentavanImportExcelFile trouvé salon " + mis[i].name);
                    importClass = new fentavanImportExcelFileClass();
                    importClass.salonId = fentavanRetourneSalonId(v, mis[i].name);
                    importClass.id = mis[i].compteur;
                    importClass.name = mis[i].name;
                    salonIdLst.Add(importClass);
                }


                // construire une liste avec id,name;id,name...
                string salons = "";

                // on va relire le fichier pour trouver les bons id
                string filename = mediasDir + "\\Uploads\\" + telrevexParams.command2;
                // The upload path is combined from mediasDir and the client-supplied command2
                // before it is sanitised and checked.
                AjouteDebug("fentavanImportExcelFile filename=" + filename);

                filename = sanitizeFilename(filename);

                // After sanitizeFilename, both paths are made absolute with GetFullPath so that
                // ".." segments are resolved. The result must then lie inside the Uploads folder,
                // ignoring case, and must not be the folder itself, or the request is rejected.
                string uploadsDir = System.IO.Path.GetFullPath(mediasDir + "\\Uploads\\");
                string fullFilename = System.IO.Path.GetFullPath(filename);
                if (fullFilename.StartsWith(uploadsDir, StringComparison.OrdinalIgnoreCase) == false || fullFilename.Length == uploadsDir.Length)
                {
                    AjouteDebug("fentavanImportExcelFile invalid filename " + filename);
                    telrevexParams.command1 = "Error: invalid filename";
                    return telrevexParams;
                }
                filename = fullFilename;

                // When the upload file does not exist, no rows are read, salons stays empty, and
                // the method still ends with command1 "OK" and an empty command2.
                if (File.Exists(filename) == true)
                {
                    // The file keeps its uploaded base name but takes the extension of the
                    // original file name. For example, "abc.tmp" with command3 "list.xlsx" becomes
                    // "abc.xlsx" in the same folder.
                    string newExcelFilename = System.IO.Path.GetDirectoryName(filename) + "\\" + System.IO.Path.GetFileNameWithoutExtension(filename) + System.IO.Path.GetExtension(telrevexParams.command3);
                    AjouteDebug("fentavanImportExcelFile realfilename=" + newExcelFilename);
                    try
                    {
                        // A file left over at the target name is removed first, because File.Move
                        // throws when the destination already exists. A failed delete is ignored,
                        // so that Move reports any real problem.
                        System.IO.File.Delete(newExcelFilename);
                    }
                    catch
                    {
                    }
                    System.IO.File.Move(filename, newExcelFilename);
                    DevExpress.Spreadsheet.Workbook wb = new DevExpress.Spreadsheet.Workbook();
                    wb.LoadDocument(newExcelFilename);

                    DevExpress.Spreadsheet.Worksheet sheet = wb.Worksheets[0];
                    wb.Worksheets.ActiveWorksheet = wb.Worksheets[0];

                    // on commence a 2
                    i = 2;
                    string currentCell = "";
                    // Column A is scanned from row 2 up to row 999, so row 1 is skipped. The scan
                    // stops at the first cell whose text is empty.
                    for (; i < 1000; i++)
                    {
                        currentCell = "A"+i;

                        Object o = sheet.Cells[currentCell].Value;
                        string col3 = o.ToString();
                        if (col3 == "" || col3 == null)
                            break;

                        col3 = col3.ToLower();
                        AjouteDebug("fentavanImportExcelFile doit traiter salon id=" + col3);

                        for ( int j = 0;j<salonIdLst.Count;j++)
                        {
                            // The lowercased cell text is compared with every salon key. Several
                            // salons sharing the same prefix are all added for a single row.
                            if ( col3 == salonIdLst[j].salonId)
                            {
                                AjouteDebug("fentavanImportExcelFile trouvé dans la liste");
                                string fulltxt = salonIdLst[j].id + "," + salonIdLst[j].name;

                                if (salons != "")
                                {
                                    // The list is extended only when the "id,name" text is not
                                    // already a substring of it, so an ID repeated on several rows
                                    // appears once.
                                    if ( salons.Contains(fulltxt) == false)
                                    {
                                        salons += ";";
                                        salons += fulltxt;
                                    }
                                }
                                else
                                {
                                    salons += fulltxt;
                                }
                            }
                        }
                    }
                }

                // An empty match list is reported as an empty command2, while command1 is still
                // "OK".
                if (salons == "")
                {
                    AjouteDebug("fentavanImportExcelFile aucun salon trouvé");
                    telrevexParams.command2 = "";
                }
                else
                {
                    // The list is returned base64-encoded as UTF-8 in the layout
                    // "id,name;id,name". This is the same layout that fentavanPublishPlaylist mode
                    // 1 decodes from argument 37.
                    AjouteDebug("fentavanImportExcelFile Liste des salons trouvés:" + salons);

                    var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(salons);
                    telrevexParams.command2 = System.Convert.ToBase64String(plainTextBytes);
                }

                telrevexParams.command1 = "OK";

            }
            catch (Exception ex)
            {
                AjouteDebug("fentavanImportExcelFile Exception error:" + ex.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;
        }
    }
}
