/*
 * Produces preview images for widgets, database records and design files by writing a
 * GeneralParams request file into the jobsPlayerBK folder under TVToolsDir and then polling for
 * about 45 seconds for the matching answer file. The first file name listed in that answer becomes
 * a ".Publish/IFD/" URL. The three getPlayerBKImageFor methods share this exchange. Each derives a
 * per-request suffix from the view bag's user email, a timestamp and part of a new GUID, so every
 * request gets its own file name. The widget and database variants also save a 256-pixel JPEG
 * thumbnail of the result under misc\Databases, while the remaining methods find a database logo
 * by walking up folders, serialize objects to XML and combine up to four per-record thumbnails
 * into one image for a master database. Database and town paths built from caller input are
 * checked with isInsideFolder, and most failures are logged through AjouteDebug and end in an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;
using System.Xml;

using Google.Apis.Calendar.v3;

using QuaviZo.Helper;

using System.Runtime.Caching;

using DorvoMex.Helper;
using DorvoMex.Models;
using QuaviZo.sources;
using System.Web.Script.Serialization;

using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.Data.SqlServerCe;
using System.Data;
using System.Net.Mail;
using System.Web.SessionState;
using System.Xml.Serialization;

using Google.Apis.Drive.v2;
using static Google.Apis.Drive.v2.DriveService;

using static Google.Apis.Drive.v2.ChangesResource;
using static Google.Apis.Drive.v2.FilesResource;
using static Google.Apis.Drive.v2.PermissionsResource;
using DevExpress.Spreadsheet;
using DevExpress.XtraPrinting;
using DevExpress.XtraRichEdit;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : System.Web.Http.ApiController
    {
        /// <summary>
        /// name is Base64 text whose UTF-8 decoding is loaded into TVTAwesomiumParams; its var1
        /// picks the widget kind and its command2 carries the town or feed URL. type is copied into
        /// gp.var1 for most kinds, and databaseName with record, when both are set, decide where a
        /// thumbnail of the result is saved. Returns the image URL, "Error: retry in 2mn" while an
        /// RSS cache file is missing, or an empty string on any failure or timeout.
        /// </summary>
        private string getPlayerBKImageForWidget1(string name, int type,int record,string databaseName)
        {
            try
            {
                // getViewBag supplies the user email and the helper used for all file loads and
                // saves; without it nothing can be built, so the method returns early.
                myViewBag v = getViewBag(true);
                if (v == null)
                    return "";

                // An empty databaseName skips the conversion here and also skips the thumbnail
                // step once the answer has arrived.
                if (databaseName != "")
                {
                    databaseName = transString(databaseName, false);
                    
                }
                AjouteDebug("getPlayerBKImageForWidget name=" + name+" type="+type+" databaseName="+ databaseName);
                // FromBase64String throws on malformed or null input; the outer catch logs it and
                // the method returns an empty string.
                var base64EncodedBytes = System.Convert.FromBase64String(name);
                var contentString = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
                TVTAwesomiumParams tap = new TVTAwesomiumParams();
                tap = tap.loadFromString(contentString);
                // When the parameters cannot be loaded the method only logs and falls through to
                // the final empty-string return, so no request file is written.
                if (tap == null)
                {
                    AjouteDebug("getPlayerBKImageForWidget cannot deserialize TVTAwesomiumParams");
                }
                else
                {
                    // Logs the decoded parameters with the static SerializeObject defined further
                    // down.
                    AjouteDebug("getPlayerBKImageForWidget Serialize=" + SerializeObject(tap));
                    AjouteDebug("getPlayerBKImageForWidget meteo town or url=" + tap.command2+" gpa.var1="+ tap.var1);
                    GeneralParams gp = new GeneralParams();
                    // The original Base64 text, not the decoded parameters, is passed on as
                    // command1 of the request.
                    gp.command1 = name;
                    
                    // With a non-empty command2 the meteo and RSS kinds prepare their data before
                    // the request is written; every other kind sets the same var1/var2 pair as in
                    // the branch below.
                    if (tap.command2 != "" && tap.command2 != null)
                    {
                        switch(tap.var1)
                        {
                            case 5://meteo
                                gp.var1 = type;
                                gp.var2 = 3;
                                // Town names become file names by replacing commas and spaces with
                                // underscores, e.g. "Lyon, FR" gives "Lyon__FR" and the cache file
                                // misc\meteo\towns\Lyon__FR.xml.
                                string file2 = "misc\\meteo\\towns\\";
                                string townName = tap.command2;
                                townName = townName.Replace(",", "_");
                                townName = townName.Replace(" ", "_");
                                townName = townName.TrimEnd();
                                file2 = file2 + townName + ".xml";
                                // A town string that would lead the cache path outside
                                // misc\meteo\towns makes the method return an empty string.
                                if (!isInsideFolder(mediasDir + "\\misc\\meteo\\towns", mediasDir + "\\" + file2))
                                    return "";
                                // loadFile reads the cached town; an empty result skips
                                // deserialization and leaves tt as the new Town created next.
                                string town = v.myTVTHelper.loadFile(file2);
                                Town tt = new Town();
                                if (town != "")
                                { 
                                  tt = (Town)v.myTVTHelper.TVT.DeserializeObjectString(town, tt);
                                    if (tt != null)
                                    {
                                        AjouteDebug("getPlayerBKImageForWidget town found " + tt.FeelsLikeC);
                                    }
                                    else
                                    {
                                        AjouteDebug("getPlayerBKImageForWidget cannot deserialize town");
                                    }
                                }
                                // A null result or a town with an empty name makes the method call
                                // chercheTown with the raw command2; a usable result is written
                                // back to the cache file so a later request can read it from disk.
                                if (tt == null || tt.name == "")
                                {
                                    AjouteDebug("getPlayerBKImageForWidget must get town");
                                    tt = chercheTown(tap.command2);
                                    if (tt != null && tt.name != "")
                                    {
                                        AjouteDebug("getPlayerBKImageForWidget town loaded " + tt.FeelsLikeC);
                                        // The fetched town is serialized and saved at file2, the
                                        // same relative path that was checked and loaded above.
                                        string xml = v.myTVTHelper.TVT.SerializeObject(tt);
                                        v.myTVTHelper.saveFile(file2, 0, xml);
                                    }
                                    else
                                    {
                                        AjouteDebug("getPlayerBKImageForWidget town NOT loaded!!!!");
                                    }
                                }
                                break;
                            case 7://rss
                                gp.var1 = type;
                                gp.var2 = 4;
                                // rssDefinitionFile.xml holds the list of registered feeds; a
                                // failed deserialization is replaced by a new TVTRSS.
                                string file = v.myTVTHelper.loadFile("misc\\rssDefinitionFile.xml");
                                try
                                {
                                    TVTRSS tvtRss = new TVTRSS();
                                    tvtRss = (TVTRSS)v.myTVTHelper.TVT.DeserializeObjectString(file, tvtRss);
                                    if (tvtRss == null)
                                    {
                                        tvtRss = new TVTRSS();
                                    }
                                    if (tvtRss != null && tvtRss.elts != null)
                                    {
                                        // elt and pos track the matching entry; pos stays -1 when
                                        // no entry matched.
                                        TVTRSSElt elt = null;
                                        int pos = -1;
                                        // The first lookup matches by URL among entries whose
                                        // typeFlux is below 4; case 8 runs the same search limited
                                        // to typeFlux 4, so one URL can have an entry for each of
                                        // the two kinds.
                                        for (int i = 0; i < tvtRss.elts.Count; i++)
                                        {
                                            if (tvtRss.elts[i].url == tap.command2 && tvtRss.elts[i].typeFlux < 4)
                                            {
                                                pos = i;
                                                elt = tvtRss.elts[i];
                                                break;
                                            }
                                        }
                                        if (pos == -1)
                                        {
                                            AjouteDebug("getPlayerBKImageForWidget cannot find rss:" + tap.command2);
                                            //--------------------- perhaps it is already registered with another name?
                                            pos = -1;
                                            // Second chance: an entry whose name equals command4
                                            // ignoring case, again limited to typeFlux below 4.
                                            for (int i = 0; i < tvtRss.elts.Count; i++)
                                            {
                                                if (string.Compare(tvtRss.elts[i].name,tap.command4,StringComparison.OrdinalIgnoreCase)==0
                                                    && tvtRss.elts[i].typeFlux < 4)
                                                {
                                                    pos = i;
                                                    elt = tvtRss.elts[i];
                                                    break;
                                                }
                                            }
                                            // With no match at all, a new entry is registered
                                            // under command4 with a "webaccess_" prefix added only
                                            // when missing, so "news" becomes "webaccess_news" and
                                            // "webaccess_news" stays as it is.
                                            if (pos == -1)
                                            {
                                                AjouteDebug("getPlayerBKImageForWidget create new entry with " + tap.command4+" and "+tap.command2);
                                                elt = new TVTRSSElt();
                                                elt.type = 0;
                                                if(!tap.command4.StartsWith("webaccess_"))
                                                    tap.command4 = "webaccess_" + tap.command4;
                                                elt.name = tap.command4;
                                                elt.url = tap.command2;
                                                // A recurring scheduled job of type 7, named after
                                                // the entry, is added; its compteur is read after
                                                // ScheduledJobsdAdd and stored as the entry's jobID,
                                                // so the add must come before that assignment.
                                                ScheduledJobs tsj = new ScheduledJobs();
                                                tsj.type = 7;
                                                tsj.name = tap.command4;
                                                tsj.heure1 = 5;
                                                tsj.heure2 = 240;
                                                tsj.heure3 = 1320;
                                                tsj.recurType = 1;
                                                tsj.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduledJobsdAdd(tsj, v.myTVTHelper.TVT.selectedCompaniesLevel);
                                                elt.jobID = tsj.compteur;
                                                tvtRss.elts.Add(elt);
                                                // The whole feed list, including the new entry, is
                                                // serialized and saved back over
                                                // rssDefinitionFile.xml.
                                                string strFileContent = v.myTVTHelper.TVT.SerializeObject(tvtRss);
                                                AjouteDebug("getPlayerBKImageForWidget save file=" + file+" content="+strFileContent);
                                                v.myTVTHelper.saveFile("misc\\rssDefinitionFile.xml", 0, strFileContent);
                                            }
                                            else
                                            {
                                                AjouteDebug("getPlayerBKImageForWidget second chance found same name="+tap.command4+" for rss="+elt.url);
                                            }
                                        }
                                        // The feed's cache is expected at misc\cache\rss\<entry
                                        // name without .xml>\recordset.xml under mediasDir; until
                                        // that file exists the caller receives the retry message
                                        // instead of an empty string.
                                        file = mediasDir + "\\misc\\cache\\rss\\" + elt.name.Replace(".xml", "") + "\\recordset.xml";
                                        if (!System.IO.File.Exists(file))
                                        {
                                            AjouteDebug("getPlayerBKImageForWidget cannot find " + file);
                                            // This returns from the whole method before any
                                            // request file is written.
                                            return "Error: retry in 2mn";
                                        }
                                        // Once the cache exists, gp.var1 is set to 1 in place of
                                        // type, and command3 points to the same recordset through
                                        // its TVTCloud:/Medias/ form.
                                        gp.var1 = 1;
                                        file = "TVTCloud:/Medias/misc/cache/rss/" + elt.name.Replace(".xml", "") + "/recordset.xml";
                                        gp.command3=file;
                                        AjouteDebug("getPlayerBKImageForWidget gp.command3=" + file);
                                    }
                                    else
                                    {
                                        // With a null elts list the feeds cannot be searched, and
                                        // the method returns an empty string.
                                        AjouteDebug("getPlayerBKImageForWidget tvtRss = null!");
                                        return "";
                                    }
                                }
                                catch (Exception e1)
                                {
                                    if(e1.Message!=null)
                                        AjouteDebug("getPlayerBKImageForWidget error1:" + e1.Message);
                                    return "";
                                }
                                break;
                            // Same flow as case 7, but it matches only entries with typeFlux 4 and
                            // creates new entries with typeFlux 4.
                            case 8://rss with elements
                                gp.var1 = type;
                                gp.var2 = 4;
                                // file is the variable declared in case 7; all sections of a
                                // switch share one scope, so it is assigned here rather than
                                // declared again.
                                file = v.myTVTHelper.loadFile("misc\\rssDefinitionFile.xml");
                                try
                                {
                                    TVTRSS tvtRss = new TVTRSS();
                                    tvtRss = (TVTRSS)v.myTVTHelper.TVT.DeserializeObjectString(file, tvtRss);
                                    if (tvtRss == null)
                                    {
                                        tvtRss = new TVTRSS();
                                    }
                                    if (tvtRss != null && tvtRss.elts != null)
                                    {
                                        TVTRSSElt elt = null;
                                        int pos = -1;
                                        for (int i = 0; i < tvtRss.elts.Count; i++)
                                        {
                                            if (tvtRss.elts[i].url == tap.command2 && tvtRss.elts[i].typeFlux == 4)
                                            {
                                                pos = i;
                                                elt = tvtRss.elts[i];
                                                break;
                                            }
                                        }
                                        if (pos == -1)
                                        {
                                            AjouteDebug("getPlayerBKImageForWidget cannot find rss:" + tap.command2);
                                            //--------------------- perhaps it is already registered with another name?
                                            pos = -1;
                                            for (int i = 0; i < tvtRss.elts.Count; i++)
                                            {
                                                if (string.Compare(tvtRss.elts[i].name, tap.command4, StringComparison.OrdinalIgnoreCase) == 0
                                                    && tvtRss.elts[i].typeFlux == 4)
                                                {
                                                    pos = i;
                                                    elt = tvtRss.elts[i];
                                                    break;
                                                }
                                            }
                                            if (pos == -1)
                                            {
                                                AjouteDebug("getPlayerBKImageForWidget create new entry with " + tap.command4 + " and " + tap.command2);
                                                elt = new TVTRSSElt();
                                                elt.type = 0;
                                                if (!tap.command4.StartsWith("webaccess_"))
                                                    tap.command4 = "webaccess_" + tap.command4;
                                                elt.name = tap.command4;
                                                elt.url = tap.command2;
                                                elt.typeFlux = 4;
                                                ScheduledJobs tsj = new ScheduledJobs();
                                                tsj.type = 7;
                                                tsj.name = tap.command4;
                                                tsj.heure1 = 5;
                                                tsj.heure2 = 240;
                                                tsj.heure3 = 1320;
                                                tsj.recurType = 1;
                                                tsj.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduledJobsdAdd(tsj, v.myTVTHelper.TVT.selectedCompaniesLevel);
                                                elt.jobID = tsj.compteur;
                                                tvtRss.elts.Add(elt);
                                                string strFileContent = v.myTVTHelper.TVT.SerializeObject(tvtRss);
                                                AjouteDebug("getPlayerBKImageForWidget save file=" + file + " content=" + strFileContent);
                                                v.myTVTHelper.saveFile("misc\\rssDefinitionFile.xml", 0, strFileContent);
                                            }
                                            else
                                            {
                                                AjouteDebug("getPlayerBKImageForWidget second chance found same name=" + tap.command4 + " for rss=" + elt.url);
                                            }
                                        }
                                        file = mediasDir + "\\misc\\cache\\rss\\" + elt.name.Replace(".xml", "") + "\\recordset.xml";
                                        if (!System.IO.File.Exists(file))
                                        {
                                            AjouteDebug("getPlayerBKImageForWidget cannot find " + file);
                                            return "Error: retry in 2mn";
                                        }
                                        gp.var1 = 1;
                                        file = "TVTCloud:/Medias/misc/cache/rss/" + elt.name.Replace(".xml", "") + "/recordset.xml";
                                        gp.command3 = file;
                                        AjouteDebug("getPlayerBKImageForWidget gp.command3=" + file);
                                    }
                                    else
                                    {
                                        AjouteDebug("getPlayerBKImageForWidget tvtRss = null!");
                                        return "";
                                    }
                                }
                                catch (Exception e1)
                                {
                                    if (e1.Message != null)
                                        AjouteDebug("getPlayerBKImageForWidget error1:" + e1.Message);
                                    return "";
                                }
                                break;
                            // The social, drive, web access and calendar kinds need no
                            // preparation; each sets only var2 to its own code, with type in var1.
                            case 14://social
                                gp.var1 = type;
                                gp.var2 = 5;
                                break;
                            case 19://LocalAfficheDrive
                                gp.var1 = type;
                                gp.var2 = 19;
                                break;
                            // Kinds 20, 6 and 22 set neither var1 nor var2, so the request goes
                            // out with whatever a new GeneralParams holds for them.
                            case 20://OutlookWidget
                                    //we need an outlook address
                                break;
                            case 21://webaccessWidget
                                gp.var1 = type;
                                gp.var2 = 21;
                                break;
                            case 23://GoogleCalendar
                                gp.var1 = type;
                                gp.var2 = 23;
                                break;
                            case 6:
                                break;
                            case 22://Twitter
                                break;
                        }
                    }
                    else
                    {
                        // Without command2 no town or feed is prepared; only the var1/var2 pair is
                        // set, with the same values as in the branch above.
                        switch (tap.var1)
                        {
                            case 5://meteo
                                gp.var1 = type;
                                gp.var2 = 3;
                                break;
                            case 7://rss
                                gp.var1 = type;
                                gp.var2 = 4;
                                break;
                            case 8://rss with elements
                                gp.var1 = type;
                                gp.var2 = 4;
                                break;
                            case 14://social
                                gp.var1 = type;
                                gp.var2 = 5;
                                break;
                            case 19://LocalAfficheDrive
                                gp.var1 = type;
                                gp.var2 = 19;
                                break;
                            case 20://OutlookWidget
                                //we need an outlook address
                                break;
                            case 21://webaccessWidget
                                gp.var1 = type;
                                gp.var2 = 21;
                                break;
                            case 23://GoogleCalendar
                                gp.var1 = type;
                                gp.var2 = 23;
                                break;
                            case 6:
                                break;
                            case 22://Twitter
                                break;
                        }
                    }


                    AjouteDebug("getPlayerBKImageForWidget suite");

                    string p1 = v.userEmail.Replace('@', '_');
                    p1 = p1.Replace('.', '_');
                    CultureInfo culture = new CultureInfo("fr-FR");
                    // Only the last GUID group is kept: the 12 hex digits after the final '-'
                    // serve as the per-request token.
                    Guid id = Guid.NewGuid();
                    string token = id.ToString();
                    int pos1 = token.LastIndexOf('-');
                    if (pos1 != -1)
                    {
                        token = token.Substring(pos1 + 1);
                    }
                    // command2 takes the form _<user>_<yyMMddHHmmss>_<token>_, with a 12-digit
                    // timestamp.
                    string p2 = "_" + p1 + "_" + System.DateTime.Now.ToString("yyMMddHHmmss", culture) + "_" + token + "_";
                    gp.command2 = p2;
                    // The request file name reuses the user part and the token, so the answer file
                    // name can be derived from it.
                    string configFile = TVToolsDir + "\\prive\\dotNET\\TVTSchedulerScanner\\jobsPlayerBK\\config_" + p1 + "_" + token + ".xml";
                    AjouteDebug("getPlayerBKImageForWidget command2=" + gp.command2);

                    v.myTVTHelper.creeTousDirectory(configFile);
                    // gp.write stores the request; from here on the method only waits for the
                    // answer file.
                    gp.write(configFile);
                    AjouteDebug("P1");
                    // The answer is looked for at the same path with "config" replaced by
                    // "answer".
                    configFile = configFile.Replace("config", "answer");
                    AjouteDebug("P2 " + configFile);
                    // Polls every 100 ms for up to 450 tries, about 45 seconds in all; the request
                    // thread stays blocked throughout, and a timeout falls through to the
                    // empty-string return.
                    for (int i = 0; i < 450; i++)
                    {
                        System.Threading.Thread.Sleep(100);
                        if (System.IO.File.Exists(configFile))
                        {
                            AjouteDebug("P3a");
                            // If the answer file exists but load returns null, polling continues
                            // on the next tick.
                            gp = new GeneralParams().load(configFile);
                            if (gp != null)
                            {
                                AjouteDebug("P3");
                                AjouteDebug("getPlayerBKImageForWidget result is HERE!!! "+ configFile);
                                AjouteDebug(gp.command2);
                                AjouteDebug(gp.command3);
                                AjouteDebug("P4");
                                // command3 lists results separated by ';', each with
                                // comma-separated fields, and only the first field of the first
                                // result is used, e.g. "a.jpg,x;b.jpg" yields a.jpg. Split always
                                // returns at least one element, so these checks pass whenever
                                // command3 is not null; a null command3 throws and ends in the
                                // outer catch.
                                List<string> files = gp.command3.Split(';').ToList();
                                if (files != null && files.Count > 0)
                                {
                                    AjouteDebug("P5");
                                    List<string> parms = files[0].Split(',').ToList();
                                    if (parms != null && parms.Count > 0)
                                    {
                                        AjouteDebug("P6");
                                        // The local image lies in the directory part of the
                                        // answer's command2, while the returned URL is built from
                                        // the bare file name under .Publish/IFD/.
                                        string fileName = Path.GetDirectoryName(gp.command2) + "\\" + parms[0];
                                        AjouteDebug("P7");
                                        string fileUrl = ".Publish/IFD/" + parms[0];
                                        AjouteDebug("P8");
                                        AjouteDebug("final file:" + fileName + " url=" + fileUrl);
                                        // A thumbnail is made only when a database and a non-zero
                                        // record were both given; errors here are logged and do
                                        // not stop fileUrl from being returned.
                                        if (databaseName != "" && record != 0)
                                        {
                                            try
                                            {
                                                string fileName2 = "";
                                                // A plain database name keeps its thumbnail in
                                                // misc\Databases\temp\<name>\id_<record>.jpg, while
                                                // a name with a folder puts temp inside that folder.
                                                // For example, shops\north with record 12 gives
                                                // misc\Databases\shops\temp\north\id_12.jpg, the
                                                // same layout that makeThumbnailsForMasterDb
                                                // searches.
                                                if (!databaseName.Contains("\\"))
                                                {
                                                    fileName2 = mediasDir + "\\misc\\Databases\\temp\\" + databaseName + "\\id_" + record + ".jpg";
                                                }
                                                else
                                                {
                                                    fileName2 = mediasDir + "\\misc\\Databases\\" + Path.GetDirectoryName(databaseName) + "\\temp\\" + Path.GetFileName(databaseName) + "\\id_" + record + ".jpg";
                                                }
                                                // A path that would leave misc\Databases throws, and
                                                // the catch below only logs it.
                                                if (!isInsideFolder(mediasDir + "\\misc\\Databases", fileName2))
                                                {
                                                    throw new ArgumentException("invalid database name: " + databaseName);
                                                }
                                                v.myTVTHelper.creeTousDirectory(fileName2);
                                                AjouteDebug("thumb=" + fileName2);
                                                int taille = 256;
                                                // GetThumbnail gets 256 by 256 bounds for the image
                                                // named in the answer; the result is saved as JPEG
                                                // and the bitmap is then disposed.
                                                System.Drawing.Bitmap img1 = QuaviZo.Helper.WindowsThumbnailProvider.GetThumbnail(fileName, taille, taille, ThumbnailOptions.None);
                                                AjouteDebug("createMediaItemAndBuildThumbnail P3 width=" + img1.Width + " height=" + img1.Height);
                                                AjouteDebug("createMediaItemAndBuildThumbnail P41");
                                                img1.Save(fileName2, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                fileName2 = fileName2.Replace(".jpg", ".png");
                                                AjouteDebug("createMediaItemAndBuildThumbnail P5");
                                                img1.Dispose();
                                                AjouteDebug("createMediaItemAndBuildThumbnail P6");
                                                // For meteo widgets the town is passed to
                                                // addNewTownInWantedMeteo after the thumbnail has
                                                // been written.
                                                switch (tap.var1)
                                                {
                                                    case 5://meteo
                                                        if (tap.command2 != "") addNewTownInWantedMeteo(v, tap.command2);
                                                        break;
                                                }
                                                AjouteDebug("createMediaItemAndBuildThumbnail P7");
                                            }
                                            catch (Exception e)
                                            {
                                                AjouteDebug("getPlayerBKImageForWidget Exception error:" + e.Message.ToString());
                                            }
                                        }
                                        return fileUrl;
                                    }
                                }
                                // Stops polling once an answer has been loaded without giving a
                                // URL, so the method ends with an empty string.
                                break;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                AjouteDebug("getPlayerBKImageForWidget error:" + e.Message.ToString());
            }
            return "";
        }
        /// <summary>
        /// Renders a database's preview design for one record. name is a database path using '$' in
        /// place of '/', possibly with trailing slashes: "shops$north/" becomes "shops/north.xml".
        /// That form is first passed to testEveryWhere, and any non-empty text it gives is returned
        /// unchanged.
        /// </summary>
        private string getPlayerBKImageForDatabase1(string name, int record)
        {
            try
            {
                myViewBag v = getViewBag(true);
                if (v == null)
                    return "";
                name = name.TrimEnd(new char[] { '/' });
                string base64DecodedStr = name.Replace('$', '/') + ".xml";
                string everyWhereResult = testEveryWhere(base64DecodedStr, record);
                if (everyWhereResult != "")
                {
                    return everyWhereResult;
                }
                string nameForPlayerBk= base64DecodedStr;
                // From here name goes through transString and builds the on-disk path;
                // nameForPlayerBk keeps the slash form for the request's command4.
                name = transString(name, false);
                AjouteDebug("getPlayerBKImageForDatabase name=" + name + " record=" + record+" nameForPlayerBk="+ nameForPlayerBk);
               
                // The database definition file is mediasDir\misc\Databases\<name>.xml, and a name
                // that would leave that folder is rejected.
                string file = mediasDir + "\\misc\\Databases\\" + name + ".xml";
                if (!isInsideFolder(mediasDir + "\\misc\\Databases", file))
                {
                    AjouteDebug("getPlayerBKImageForDatabase invalid database name: " + name);
                    return "";
                }
                myXML res = new myXML();
                res = res.loadMyXML(file);
                // A database file that does not load or has fewer than two fields yields an empty
                // string.
                if(res == null || res.fields == null || res.fields.Count < 2)
                {
                    return "";
                }
                // Without a stored previewDesign, designs\<name>.emi is assumed, but only when
                // that file exists under mediasDir.
                if (res.previewDesign == "")
                {
                    res.previewDesign = "designs\\" + name + ".emi";
                    string file2 = mediasDir + "\\" + res.previewDesign;
                    AjouteDebug("getPlayerBKImageForDatabase previewDesign is empty test if " + file2 + " exists");
                    if (!System.IO.File.Exists(file2))
                    {
                        AjouteDebug("getPlayerBKImageForDatabase " + res.previewDesign + "doesn't exists");
                        return "";
                    }
                    else
                    {
                        AjouteDebug("getPlayerBKImageForDatabase " + res.previewDesign + "exists!!!!");
                    }
                }
                // previewDesign, stored or defaulted, is a path relative to mediasDir.
                file = mediasDir + "\\" + res.previewDesign;
                AjouteDebug("getPlayerBKImageForDatabase design=" + file);
                // The request carries the design path in command1, the database name in command4
                // and the record number in var4; command2 gets the same per-request suffix as in
                // the widget method.
                GeneralParams gp = new GeneralParams();
                gp.command1 = file;
                gp.command4 = nameForPlayerBk;
                gp.var4 = record;

                string p1 = v.userEmail.Replace('@', '_');
                p1 = p1.Replace('.', '_');
                CultureInfo culture = new CultureInfo("fr-FR");
                Guid id = Guid.NewGuid();
                string token = id.ToString();
                int pos1 = token.LastIndexOf('-');
                if (pos1 != -1)
                {
                    token = token.Substring(pos1 + 1);
                }
                string p2 = "_" + p1 + "_" + System.DateTime.Now.ToString("yyMMddHHmmss", culture) + "_" + token + "_";
                gp.command2 = p2;
                string configFile = TVToolsDir + "\\prive\\dotNET\\TVTSchedulerScanner\\jobsPlayerBK\\config_" + p1 + "_" + token + ".xml";
                AjouteDebug("getPlayerBKImageForDatabase command1=" + gp.command1);
                AjouteDebug("getPlayerBKImageForDatabase command2=" + gp.command2);
                AjouteDebug("getPlayerBKImageForDatabase command3=" + gp.command4);
                AjouteDebug("getPlayerBKImageForDatabase configFile=" + configFile);

                v.myTVTHelper.creeTousDirectory(configFile);
                gp.write(configFile);
                AjouteDebug("P1");
                configFile = configFile.Replace("config", "answer");
                AjouteDebug("P2");
                // Same 45-second polling and answer parsing as in getPlayerBKImageForWidget1.
                for (int i = 0; i < 450; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    if (System.IO.File.Exists(configFile))
                    {
                        gp = new GeneralParams().load(configFile);
                        if (gp != null)
                        {
                            AjouteDebug("P3");
                            AjouteDebug("getPlayerBKImageForDatabase result is HERE!!!");
                            AjouteDebug(gp.command2);
                            AjouteDebug(gp.command3);
                            AjouteDebug("P4");
                            List<string> files = gp.command3.Split(';').ToList();
                            if (files != null && files.Count > 0)
                            {
                                AjouteDebug("P5");
                                List<string> parms = files[0].Split(',').ToList();
                                if (parms != null && parms.Count > 0)
                                {
                                    AjouteDebug("P6");
                                    string fileName =Path.GetDirectoryName( gp.command2) + "\\" + parms[0];
                                    AjouteDebug("P7");
                                    string fileUrl = ".Publish/IFD/" + parms[0];
                                    AjouteDebug("P8");
                                    AjouteDebug("final file:" + fileName + " url=" + fileUrl);
                                    // A database-level thumbnail is written only when
                                    // previewThumbnailID is 0, to
                                    // misc\Databases\temp\<name>_xml.jpg or to the temp folder
                                    // beside a nested database; failures are logged and the URL is
                                    // still returned.
                                    if (res.previewThumbnailID == 0)
                                    {
                                        try
                                        {
                                            string fileName2 = "";
                                            if (!name.Contains("\\"))
                                            {
                                                fileName2 = mediasDir + "\\misc\\Databases\\temp\\" + name + "_xml.jpg";
                                            }
                                            else
                                            {
                                                fileName2 = mediasDir + "\\misc\\Databases\\" + Path.GetDirectoryName(name) + "\\temp\\" + Path.GetFileName(name) + "_xml.jpg";
                                            }
                                            if (!isInsideFolder(mediasDir + "\\misc\\Databases", fileName2))
                                            {
                                                throw new ArgumentException("invalid database name: " + name);
                                            }
                                            v.myTVTHelper.creeTousDirectory(fileName2);
                                            AjouteDebug("thumb=" + fileName2);
                                            int taille = 256;
                                            System.Drawing.Bitmap img1 = QuaviZo.Helper.WindowsThumbnailProvider.GetThumbnail(fileName, taille, taille, ThumbnailOptions.None);
                                            AjouteDebug("createMediaItemAndBuildThumbnail P3 width=" + img1.Width + " height=" + img1.Height);
                                            AjouteDebug("createMediaItemAndBuildThumbnail P42");
                                            img1.Save(fileName2, System.Drawing.Imaging.ImageFormat.Jpeg);
                                            fileName2 = fileName2.Replace(".jpg", ".png");
                                            AjouteDebug("createMediaItemAndBuildThumbnail P5");
                                            img1.Dispose();
                                            AjouteDebug("createMediaItemAndBuildThumbnail P6");
                                        }
                                        catch (Exception e)
                                        {
                                            AjouteDebug("createMediaItemAndBuildThumbnail Exception error:" + e.Message.ToString());
                                        }
                                    }
                                    return fileUrl;
                                }
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getPlayerBKImageForDatabase error:" + e.Message.ToString());
            }
            return "";
        }
        /// <summary>
        /// Renders a design given by a TVTCloud:/Medias/ path, matched ignoring case. Other paths
        /// return an error message string, not an empty one, so callers must tell the two apart.
        /// The path is mapped through getLocalPath before the request is written.
        /// </summary>
        private string getPlayerBKImageForDesign1(string fileName)
        {
            try
            {
                AjouteDebug("getPlayerBKImageForDesign name=" + fileName);
                myViewBag v = getViewBag(true);
                if (v == null)
                    return "";
                if (fileName.StartsWith("TVTCloud:/Medias/", StringComparison.InvariantCultureIgnoreCase))
                {
                    fileName = getLocalPath(mediasDir, fileName);
                }
                else
                {
                    return "getPlayerBKImageForDesign error:cannot find TVTCloud";
                }
                AjouteDebug("getPlayerBKImageForDesign after name=" + fileName+" mediasDir="+ mediasDir);
                string file = fileName;
                GeneralParams gp = new GeneralParams();
                gp.command1 = file;
                string p1 = v.userEmail.Replace('@', '_');
                p1 = p1.Replace('.', '_');
                CultureInfo culture = new CultureInfo("fr-FR");
                Guid id = Guid.NewGuid();
                string token = id.ToString();
                int pos1 = token.LastIndexOf('-');
                if (pos1 != -1)
                {
                    token = token.Substring(pos1 + 1);
                }
                string p2 = "_" + p1 + "_" + System.DateTime.Now.ToString("yyMMddHHmmss", culture) + "_" + token + "_";
                gp.command2 = p2;
                string configFile = TVToolsDir + "\\prive\\dotNET\\TVTSchedulerScanner\\jobsPlayerBK\\config_" + p1 + "_" + token + ".xml";
                AjouteDebug("getPlayerBKImageForDesign command1=" + gp.command1);
                AjouteDebug("getPlayerBKImageForDesign command2=" + gp.command2);
                AjouteDebug("getPlayerBKImageForDesign configFile=" + configFile);

                v.myTVTHelper.creeTousDirectory(configFile);
                gp.write(configFile);
                AjouteDebug("P1");
                configFile = configFile.Replace("config", "answer");
                AjouteDebug("P2");
                // Same 45-second poll, but no thumbnail is made: the URL is returned as soon as
                // the answer gives a file name.
                for (int i = 0; i < 450; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    if (System.IO.File.Exists(configFile))
                    {
                        gp = new GeneralParams().load(configFile);
                        if (gp != null)
                        {
                            AjouteDebug("P3");
                            AjouteDebug("getPlayerBKImageForDesign result is HERE!!!");
                            AjouteDebug(gp.command2);
                            AjouteDebug(gp.command3);
                            AjouteDebug("P4");
                            List<string> files = gp.command3.Split(';').ToList();
                            if (files != null && files.Count > 0)
                            {
                                AjouteDebug("P5");
                                List<string> parms = files[0].Split(',').ToList();
                                if (parms != null && parms.Count > 0)
                                {
                                    AjouteDebug("P6");
                                    string fileName2 = Path.GetDirectoryName(gp.command2) + "\\" + parms[0];
                                    AjouteDebug("P7");
                                    string fileUrl = ".Publish/IFD/" + parms[0];
                                    AjouteDebug("P8");
                                    AjouteDebug("final file:" + fileName2 + " url=" + fileUrl);
                                    return fileUrl;
                                }
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getPlayerBKImageForDesign error:" + e.Message.ToString());
            }
            return "";
        }
        /// <summary>
        /// Looks for mon_logo.xml, starting beside the database file and moving one folder up per
        /// miss, and returns the first record's val of its "media" field. Unlike the other methods
        /// it has no try block, so any exception raised while loading reaches the caller.
        /// </summary>
        private string getLogoForDesignTVT(string databaseName,string designName)
        {
            myViewBag v = getViewBag(false);
            if (v == null)
                return "";
            string name = transString(databaseName, false);
            name = mediasDir + "\\misc\\Databases\\" + name + ".xml";
            if (!isInsideFolder(mediasDir + "\\misc\\Databases", name))
            {
                AjouteDebug("getLogoForDesignTVT invalid database name: " + databaseName);
                return "";
            }
            // The search starts in the folder that holds the database file.
            string file = Path.GetDirectoryName(name) + "\\mon_logo.xml";
            while (true)
            {
                if (System.IO.File.Exists(file))
                {
                    myXML res = new myXML();
                    res = res.loadMyXML(file);
                    // The logo file must load with at least two fields and a first field holding
                    // at least one record; otherwise the search stops with an empty string instead
                    // of trying parent folders.
                    if (res == null || res.fields == null || res.fields.Count < 2 || res.fields[0].records == null || res.fields[0].records.Count==0)
                    {
                        AjouteDebug("getLogoForDesignTVT invalid database: " + file);
                        return "";
                    }
                    for (int i = 0; i < res.fields.Count; i++)
                    {
                        if (res.fields[i].name == "media")
                        {
                            // The value is returned as stored, without any path conversion.
                            return res.fields[i].records[0].val;
                        }
                    }
                    // A valid file without a field named exactly "media" also stops the search.
                    return "";
                }
                else
                {
                    name = file;
                    // nbChar counts the backslashes in the path just checked, and climbing
                    // continues only while there are more than four. C:\a\b\c\d\mon_logo.xml
                    // (five) moves on to C:\a\b\c\mon_logo.xml (four), which is the last file
                    // tried.
                    int pos = nbChar(name, '\\');
                    if (pos > 4)
                    {
                        file = Path.GetDirectoryName(file);
                        file = Path.GetDirectoryName(file) + "\\mon_logo.xml";
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Counts occurrences of lettre in chaine by plain character comparison; an empty string
        /// gives 0, and a null string throws.
        /// </summary>
        private int nbChar(string chaine, char lettre)
        {
            int r = 0;
            string myN = chaine;
            for (int i = 0; i < myN.Length; i++)
            {
                char gc = myN[i];
                if (gc == lettre) r++;
            }
            return r;
        }
        /// <summary>
        /// Decodes the whole byte array as UTF-8; SerializeObject uses it on the stream contents.
        /// </summary>
        private static string UTF8ByteArrayToString(byte[] characters)
        {

            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetString(characters, 0, characters.Length);
        }
        /// <summary>
        /// Serializes the object's runtime type with XmlSerializer through an indented UTF-8
        /// XmlTextWriter over a MemoryStream, then decodes the stream bytes. Errors, including a
        /// null pObject, are written to the console and give an empty string.
        /// </summary>
        private static string SerializeObject(Object pObject)
        {
            string XmlizedString = "";
            try
            {
                System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(pObject.GetType());
                System.Xml.XmlTextWriter xmlTextWriter = new
                System.Xml.XmlTextWriter(memoryStream, System.Text.Encoding.UTF8);
                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                xs.Serialize(xmlTextWriter, pObject);
                memoryStream = (System.IO.MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch (Exception e)
            {
                System.Console.WriteLine("error:" + e.Message.ToString());
            }
            return XmlizedString;
        }

        /// <summary>
        /// Builds one combined image for a master database from the thumbnails of its first
        /// records, and does nothing unless bit 128 of res.flag2 is set. Records are read
        /// column-wise: fields[0] holds ids, fields[2] and fields[10] choose how a thumbnail is
        /// found, and fields[9] holds the media path.
        /// </summary>
        private void makeThumbnailsForMasterDb(myViewBag v,myXML res,string name)
        {
            try
            {
                if ((res.flag2 & 128) == 0)
                {
                    return;
                }
                List<string> files = new List<string>();
                // Stops after four existing thumbnails have been collected; records whose
                // thumbnail is missing do not count toward the four.
                for (int i = 0; i < res.fields[0].records.Count && files.Count<4; i++)
                {
                    string thumb = "";
                    bool found = false;
                    // Widget and design entries are recognised by the prefix of their fields[10]
                    // value, which is read only when there are more than ten fields.
                    if (res.fields.Count > 10 && res.fields[10].records[i].val.StartsWith("TVTWidgetMeteo"))
                    {
                        found = true;
                    }
                    if (res.fields.Count > 10 && res.fields[10].records[i].val.StartsWith("TVTWidgetSocial"))
                    {
                        found = true;
                    }
                    if (res.fields.Count > 10 && res.fields[10].records[i].val.StartsWith("TVTWidgetClock"))
                    {
                        found = true;
                    }
                    if (res.fields.Count > 10 && res.fields[10].records[i].val.StartsWith("TVTWidgetEplv"))
                    {
                        found = true;
                    }
                    if (res.fields.Count > 10 && res.fields[10].records[i].val.StartsWith("TVTDesign"))
                    {
                        found = true;
                    }
                    // Entries with a non-empty fields[2] or a recognised prefix use the per-record
                    // file temp\<db name>\id_<id>.jpg beside the database. For example,
                    // ...\Databases\shop.xml with id 12 gives ...\Databases\temp\shop\id_12.jpg.
                    // If that file is missing, the widget vignette name for the media path is
                    // used.
                    if (res.fields[2].records[i].val != "" | found)
                    {
                        thumb = Path.GetDirectoryName(name) +
                            "\\temp\\" + Path.GetFileNameWithoutExtension(name) + "\\id_" + res.fields[0].records[i].val + ".jpg";
                        if (!System.IO.File.Exists(thumb))
                        {
                            // fields[9] is mapped through getLocalPath before the vignette name is
                            // derived from it.
                            string r = getLocalPath(mediasDir, res.fields[9].records[i].val);
                            thumb = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteWidgetTempName(r);
                        }
                    }
                    else
                    {
                        // Other entries derive the vignette from the media path: paths containing
                        // /designs/ use the design vignette, and all others use the video
                        // vignette, falling back to the widget one when that file does not exist.
                        string r = res.fields[9].records[i].val;
                        try
                        {
                            string r2 = getLocalPath(mediasDir, r);
                            if (r.Contains("/designs/"))
                            {
                                thumb = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteDesignTempName(r2);
                            }
                            else
                            { 
                            
                                thumb = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteVideoTempName(r2);
                                if (!File.Exists(thumb))
                                {
                                    thumb = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteWidgetTempName(r2);
                                }
                            }
                        }
                        catch (Exception e1)
                        {
                            // A failure for one record is logged and only leaves that record
                            // without a thumbnail; the loop continues with the next.
                            AjouteDebug("makeThumbnailsForMasterDb exception1: " + e1.Message);
                        }
                    }
                    // Only files that exist on disk enter the list.
                    if (System.IO.File.Exists(thumb))
                    {
                        files.Add(thumb);
                    }
                    else
                        thumb = "";
                }
                // CombineImagesPlaylist combines the collected images into temp\<db name>.jpg
                // beside the database; with no images it is not called.
                if (files.Count > 0)
                {
                    string outFile = Path.GetDirectoryName(name) +
                                    "\\temp\\" + Path.GetFileNameWithoutExtension(name) + ".jpg";
                    CombineImagesPlaylist(v, outFile, files);
                }
            }
            catch (Exception e)
            {
                // Any other exception is logged and ends the method without a combined image.
                AjouteDebug("makeThumbnailsForMasterDb exception: " + e.Message);
            }
        }
    }
}
