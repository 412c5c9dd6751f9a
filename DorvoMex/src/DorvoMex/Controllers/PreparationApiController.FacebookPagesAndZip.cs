/*
 * Builds an Excel export of a stored XML database, and keeps Facebook page entries in a shared
 * FacebookParams.xml file. For each page it produces a cached recordset, either locally or through
 * a remote server. The export reads the database with myXML, writes it into a DevExpress workbook,
 * saves it under a per-user folder and returns the public URL. For a page, AddOrUpdateFacebookPage
 * saves the entry and then calls getFacebookDatas, which checks the entry's yammer flag and a
 * marker file to pick the path. The local path runs getFaceBookDataFromProd6; the remote path logs
 * in over HTTP and asks the remote server for a zip, then downloads and unpacks it. createZip and
 * extractZip run 7za.exe as a child process with a polling timeout; the proxy helpers and the
 * field lookup are independent utilities.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;
using System.Globalization;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;

using System.Security.Principal;
using System.Diagnostics;
using System.Threading;
using DevExpress.Spreadsheet;

namespace DorvoMex.Controllers
    {
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Exports one database file to .xlsx for the authorized user. Returns the public URL of
        /// the saved workbook, or null when the view bag, access check, file, load or content check
        /// fails, or when an exception is thrown.
        /// </summary>
        [Authorize]
        [HttpPost]
        public string ExportDatabaseToExcel(int databaseID, int special = 0)
        {
            myViewBag v;
            string filename;
            myXML ml;
            Workbook workbook;
            Worksheet worksheet;
            int y;
            string ch, fld;
            Cell cell;
            char car;
            CultureInfo ci;
            Guid g;
            string cid;
            int cur;

            try
            {
                AjouteDebug("ExportDatabaseToExcel id=" + databaseID + " special=" + special);

                v = getViewBag(true);
                if (v == null)
                {
                    return null;
                }

                filename = "";

                special = 0;

                if (special != 0)
                {
                    //special = 1 => Planning Time Sheet/Excel/offDays_id.xml
                    filename = mediasDir + "\\misc\\Databases\\_misc\\offDays\\offDays_" + databaseID + ".xml";
                }

                else
                {
                    // databaseID contient le nom de la database, dont il faut retrouver le nom

                    string arg;
                    // The numeric databaseID is resolved to the media item's full relative name.
                    // The trailing backslash is trimmed so the name can be appended to the
                    // databases folder path.
                    arg = getFullMediaItemName1(v, databaseID, "");
                    arg = arg.TrimEnd('\\');
                    // Write permission on the item is required even though the method only reads
                    // it; a null answer from the access check ends the export with null.
                    if (verifyIfUserCanAccessMedia(v, arg, (int)myViewBag.SchedulerExtensions.ITEM_PERMISSION_TYPE.ITEM_WRITE, true, null, true) == null)
                    {
                        return null;
                    }
                    else
                    {
                        filename = mediasDir + "\\misc\\databases\\" + arg;

                    }
                }

                // Every path built here passes through sanitizeFilename before it is tested or
                // used.
                filename = sanitizeFilename(filename);
                AjouteDebug("ExportDatabaseToExcel filename=" + filename);

                if (!File.Exists(filename))
                {
                    AjouteDebug("ExportDatabaseToExcel cannot find it");
                    return null;

                }

                ml = new myXML();
                ml = ml.loadMyXML(filename);
                if (ml == null)
                {
                    AjouteDebug("exportDatabase cannot load " + filename);
                    return null;
                }
                // Fields 0 and 1 are never written to the sheet, so at least two fields are
                // required. The row count is taken from field 0's records, so an empty or missing
                // record list there means there is nothing to export.
                if (ml.fields == null || ml.fields!=null && ml.fields.Count<2 || ml.fields[0].records==null || ml.fields[0].records.Count==0)
                {
                    AjouteDebug("exportDatabase nothing in " + filename);
                    return null;
                }

                // Excel must have file with ,xlsx extension
                workbook = new Workbook();
                // Obtain worksheet 0
                worksheet = workbook.Worksheets[0];
                
                // Make worksheet 0 active
                workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[0];
                //  Unit is point
                workbook.Unit = DevExpress.Office.DocumentUnit.Point;
                // Cell writes are wrapped in BeginUpdate/EndUpdate so the workbook is updated in
                // one batch; EndUpdate must run before SaveDocument.
                workbook.BeginUpdate();

                ch = "";

                car = 'A';

                // on commence par sortir les noms des champs

                for (y = 2; y < ml.fields.Count; y++)
                {
                    // Header row is sheet row 0. Field index y lands in column y-2, so with five
                    // fields, fields 2, 3 and 4 become columns A, B and C.
                    ch = car + "1";
                    cell = worksheet.Cells[0, y - 2];
                    cell.Value = ml.fields[y].name;
                    car = (char)((int)car + 1);
                }

                y = 2;
                // Record x of every field forms one sheet row. y starts at 2 and the cell row is
                // y-1, so record 0 goes to row index 1 directly under the headers. Each field is
                // assumed to have at least as many records as field 0.
                for (int x = 0; x < ml.fields[0].records.Count; x++)
                {
                    car = 'A';
                    for (int z = 2; z < ml.fields.Count; z++)
                    {
                        ch = car + y.ToString();
                        cell = worksheet.Cells[y - 1, z - 2];
                        string v1 = ml.fields[z].records[x].val;
                        // Only the exact strings "True" and "False" are lowercased; any other
                        // casing is written as stored.
                        if (v1 == "False") v1 = "false";
                        if (v1 == "True") v1 = "true";
                        // A nonzero record id is kept by prefixing it to the text. For example, id
                        // 7 with value "abc" is written as "id=7;abc"; id 0 writes the value
                        // alone.
                        if (ml.fields[z].records[x].id!=0)
                        {
                            v1 = "id="+ml.fields[z].records[x].id + ";" + v1;
                        }
                        cell.Value = v1;
                        car = (char)((int)car + 1);
                    }
                    y++;
                }


                workbook.EndUpdate();

                ci = new CultureInfo("fr-FR");
                g = Guid.NewGuid();
                cid = g.ToString();
                cur = cid.LastIndexOf('-');
                if (cur != -1)
                {
                    cid = cid.Substring(cur + 1);
                }

                    string fld1;
                    string fld2;

                    fld1 = v.userEmail.Replace('@', '_');
                    fld1 = fld1.Replace('.', '_');
                    fld = fld1;
                    fld2 = fld + "\\" + Path.GetFileNameWithoutExtension(filename) + ".xlsx";

                    string destFile = mediasDir + "bis\\" + fld2;
                    destFile = sanitizeFilename(destFile);

                    AjouteDebug("ExportDatabaseToExcel destFilename=" + destFile);

                    // Parent folders of the destination are created before the save, because
                    // SaveDocument needs the folder to exist.
                    creeTousDirectory(destFile);
                    workbook.SaveDocument(destFile, DevExpress.Spreadsheet.DocumentFormat.OpenXml);

                    // The relative path is turned into a URL fragment: backslashes become slashes
                    // and spaces become %20. No other characters are escaped.
                    fld2 = fld2.Replace("\\", "/");
                    fld2 = fld2.Replace(" ", "%20");

                    fld2 = mediasURL + "bis/" + fld2;
                    AjouteDebug("exportDatabase finalName=" + fld2);

                    return fld2;

            }

            catch (Exception e)
            {
                AjouteDebug("ExportDatabaseToExcel Exception error:" + e.Message.ToString());

            }

            return null;
        }

        /// <summary>
        /// Calls AddOrUpdateFacebookPage with a fixed page entry and logs the returned string;
        /// exceptions are only logged.
        /// </summary>
        private void testeFacebook()
        {
            try
            {
                AjouteDebug("testeFacebook");
                myViewBag v = getViewBag(true);
                if (v == null) return;



                FacebookParamsAng f = new FacebookParamsAng();
                f.pageId = "<facebook-page-id>";
                f.pageTitle = "truc";
                f.token = "<facebook-page-token>";
                f.userEMail = "user@sample.example";

                AjouteDebug("res=" + AddOrUpdateFacebookPage(f));

            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebug("testeFacebook catch error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds or updates one page entry in FacebookParams.xml and saves the file. It then fetches
        /// the page data through getFacebookDatas without saving the params again. Returns that
        /// call's result: a "TELREVEXCloud:/Medias/..." path on success, otherwise a string
        /// starting with "error".
        /// </summary>
        [Authorize]
        [HttpPost]
        public string AddOrUpdateFacebookPage(FacebookParamsAng fbparams)
        {
            myViewBag v;
            string mediadirname;
            FacebookParams fp;
            FacebookElt fe;
            string rep;

            try
            {
                v = getViewBag(true);
                if (v == null) return "error: unknown";

                AjouteDebug("AddOrUpdateFacebookPage pageId=" + fbparams?.pageId);

                // The page id is later concatenated into file paths, so anything isPlainPageId
                // rejects stops here.
                if (fbparams != null && !isPlainPageId(fbparams.pageId))
                {
                    AjouteDebug("AddOrUpdateFacebookPage invalid pageId");
                    return "error: invalid pageId";
                }

                mediadirname = mediasDir + "\\misc\\FacebookParams.xml";
                if (!File.Exists(mediadirname))
                {
                    AjouteDebug("AddOrUpdateFacebookPage Facebook not configured on this server");
                    return "error: Facebook not configured on this server";
                }

                fp = new FacebookParams();
                fp = fp.load(mediadirname);
                if (fp == null)
                {
                    AjouteDebug("AddOrUpdateFacebookPage Facebook not configured on this server2");
                    return "error: Facebook not configured on this server (1)";
                }

                fe = null;

                // l'idee c'est que le champ token est sur prod5 un token user, alors que sur le cloud c'est un token page

                if (fp.Elts != null && fp.Elts.Count > 0)
                {
                    // Only the first entry with a matching pageId is updated, because the loop
                    // breaks on it. The error state and the doNotUse flag are cleared, and
                    // tokenDate is stamped with the local time.
                    for (int x = 0; x < fp.Elts.Count; x++)
                    {
                        if (fp.Elts[x].pageId == fbparams.pageId)
                        {
                            fp.Elts[x].pageTitle = fbparams.pageTitle;
                            // An empty userEMail keeps the stored address, while an empty
                            // pageAccessToken makes the plain token field the one that is stored.
                            if (fbparams.userEMail != "") fp.Elts[x].userEMail = fbparams.userEMail;

                            if (fbparams.pageAccessToken != "")
                            {
                                fp.Elts[x].token = fbparams.pageAccessToken;
                            }
                            else
                            {
                                fp.Elts[x].token = fbparams.token;
                            }

                            fp.Elts[x].tokenDate = DateTime.Now;
                            fp.Elts[x].error = "";
                            fp.Elts[x].errorCode = 0;
                            fp.Elts[x].doNotUse = false;

                            fe = fp.Elts[x];
                            break;
                        }
                    }
                }

                // A new entry gets the instagram and yammer settings from the request. An existing
                // entry keeps its stored instagram and yammer values, because the update branch
                // above does not copy them.
                if (fe == null)
                {
                    fe = new FacebookElt();
                    fe.pageId = fbparams.pageId;
                    fe.pageTitle = fbparams.pageTitle;
                    fe.userEMail = fbparams.userEMail;

                    if (fbparams.pageAccessToken != "")
                    {
                        fe.token = fbparams.pageAccessToken;
                    }
                    else
                    {
                        fe.token = fbparams.token;
                    }

                    fe.tokenDate = DateTime.Now;
                    fe.error = "";
                    fe.errorCode = 0;
                    fe.doNotUse = false;
                    fe.instagram = fbparams.instagram;
                    fe.yammer = fbparams.yammer;
                    fe.yammerClientId = fbparams.yammerClientId;
                    fe.yammerCommunity = fbparams.yamerCommunity;
                    // The file is written before fetching, so the entry is saved even if the fetch
                    // that follows fails.
                    fp.Elts.Add(fe);
                }

                // je rajoute dans mediasdir+"\misc\FacebookParams.xml
                fp.write(mediadirname);

                AjouteDebug("AddOrUpdateFacebookPage pages=" + fp.Elts.Count);

                // on sauvegarde aussi dans misc\cache\rss\pageId.xml pour eviter de faire un appel getFacebook
                // et pour tester si tout fonctionne

                rep = getFacebookDatas(fbparams.pageId, fbparams, true);
                AjouteDebug("AddOrUpdateFacebookPage res=" + rep);
                // The success prefix is only logged here; the caller receives the same string
                // either way and must test the prefix itself.
                if (rep.StartsWith("TELREVEXCloud:/Medias/"))
                {
                    AjouteDebug("AddOrUpdateFacebookPage OK");
                }
                // sinon on rend l'erreur, qui débute évidemment par error:
                return rep;
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebug("AddOrUpdateFacebookPage catch error: " + ex.Message);
                    // When an exception has no message, this return is skipped and the generic
                    // error after the catch is returned instead.
                    return "error: exception";
                }
            }

            return "error: unknown error";
        }

        /// <summary>
        /// Produces the recordset.xml for a configured page and returns its
        /// "TELREVEXCloud:/Medias/misc/cache/rss/&lt;pageId&gt;/recordset.xml" path. Errors are
        /// returned as strings beginning with "error". The page must already exist in
        /// FacebookParams.xml; this method does not add it.
        /// </summary>
        [Authorize]
        [HttpPost]
        public string getFacebookDatas(string pageId, FacebookParamsAng fbparams = null, bool doNotSave = false)
        {
            myViewBag v;
            string mediadirname;
            FacebookParams fp;

            try
            {
                AjouteDebug("getFacebookDatas pageId=" + pageId);
                // pour initialiser

                v = getViewBag(true);
                if (v == null)
                {
                    return "error:unknown";
                }

                if (!isPlainPageId(pageId))
                {
                    AjouteDebug("getFacebookDatas invalid pageId");
                    return "error: invalid pageId";
                }

                // ibp6 selects the local path, which calls getFaceBookDataFromProd6 in-process.
                // When it stays false, the data is requested from the remote server over HTTP.
                bool ibp6;
                ibp6 = false;

                mediadirname = mediasDir + "\\misc\\FacebookParams.xml";

                if (!File.Exists(mediadirname))
                {
                    AjouteDebug("error: Facebook not configured on this server");
                    return "error:P1";
                }



                fp = new FacebookParams();
                fp = fp.load(mediadirname);
                if (fp == null)
                {
                    AjouteDebug("error: Facebook not configured on this server (1)");
                    return "error:P2";
                }

                AjouteDebug("getFacebookDatas P6");

                int cur;

                cur = -1;

                if (fp.Elts != null && fp.Elts.Count > 0)
                {
                    // The loop does not stop at a match, so if several entries share the pageId
                    // the last one is used.
                    for (int x = 0; x < fp.Elts.Count; x++)
                    {
                        if (fp.Elts[x].pageId == pageId)
                        {
                            cur = x;
                        }
                    }
                    if (cur == -1)
                    {
                        AjouteDebug("error: cannot find " + pageId + " in FacebookParams");

                        return "error:P3";
                    }
                }
                else
                {
                    AjouteDebug("error: Facebook not configured on this server (2)");
                    return "error:P4";
                }

                // The local path is chosen when the entry has yammer set or when the marker file
                // exists under BraraLinDir; otherwise the remote path runs.
                if (fp.Elts[cur].yammer)
                {
                    ibp6 = true;
                }

                if (File.Exists(BraraLinDir + "\\prive\\dotnet\\TELREVEXSchedulerScanner\\facebookBraraLinServer.txt"))
                {
                    ibp6 = true;
                }

                String send, result;
                WebRequest req;
                String quoted;
                WebResponse resp;
                Stream stream;
                StreamReader sr;
                string token;
                webApiToken r;

                if (ibp6==false)
                {
                    AjouteDebug("getFacebookDatas P1");
                    // First request: POST the service login and read back a JSON object whose
                    // Token field becomes the bearer token for the second request.
                    send =
    "https://server.sample.example/webaccessapi/api/PreparationApi/LoginS";


                    req = WebRequest.Create(send);
                    req.ContentType = "application/json";
                    req.Headers[HttpRequestHeader.AcceptEncoding] = "UTF-8";
                    req.Headers[HttpRequestHeader.ContentEncoding] = "UTF-8";
                    req.Headers["x-li-format"] = "json";
                    req.Method = "POST";
                    quoted = "{command1: 'service@sample.example', command2: '<password>'}";

                    using (var sw = new StreamWriter(req.GetRequestStream()))
                    {
                        sw.Write(quoted.ToString());
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();
                    }
                    AjouteDebug("getFacebookDatas P1b");
                    resp = req.GetResponse();
                    AjouteDebug("getFacebookDatas P2");
                    stream = resp.GetResponseStream();

                    sr = new StreamReader(stream, System.Text.Encoding.UTF8);
                    AjouteDebug("getFacebookDatas P3");
                    result = sr.ReadToEnd();
                    AjouteDebug("getFacebookDatas P4");

                    sr.Close();

                    r = new webApiToken();

                    // Deserialization yields null when the body is the JSON literal null, which is
                    // reported as a connection error below; a body that is not valid JSON throws
                    // instead and is caught at the end.
                    r = Newtonsoft.Json.JsonConvert.DeserializeObject<webApiToken>(result);

                    if (r != null)
                    {
                        AjouteDebug("getFacebookDatas P5");
                        token = r.Token;


                        AjouteDebug("getFacebookDatas cur=" + cur + " title=" + fp.Elts[cur].pageTitle);

                        send = "https://server.sample.example/webaccessapi/api/PreparationApi/getFaceBookDataFromProd6";

                        req = WebRequest.Create(send);
                        req.ContentType = "application/json";
                        req.Headers[HttpRequestHeader.AcceptEncoding] = "UTF-8";
                        req.Headers[HttpRequestHeader.ContentEncoding] = "UTF-8";
                        req.Headers["x-li-format"] = "json";
                        req.Headers["Authorization"] = "Bearer " + token;
                        req.Method = "POST";
                        // The whole page entry, including its token, is sent as the JSON body, so
                        // the remote server fetches with this server's stored settings.
                        quoted = Newtonsoft.Json.JsonConvert.SerializeObject(fp.Elts[cur]);

                        using (var sw = new StreamWriter(req.GetRequestStream()))
                        {
                            sw.Write(quoted.ToString());
                            sw.Flush();
                            sw.Close();
                            sw.Dispose();
                        }
                        resp = req.GetResponse();
                        stream = resp.GetResponseStream();

                        sr = new StreamReader(stream, System.Text.Encoding.UTF8);
                        result = sr.ReadToEnd();
                        // The remote action returns a JSON string, so the surrounding quotes are
                        // trimmed to get the plain URL or error text.
                        result = result.Trim('"');
                        AjouteDebug("getFacebookDatas res=" + result);
                        sr.Close();

                        if (result.StartsWith("error"))
                        {
                            AjouteDebug("getFacebookDatas error=" + result);
                            return result;
                        }

                        string destFile;

                        // The zip is saved next to the page folder, as cache\rss\<pageId>.zip, and
                        // unpacked into cache\rss itself. This relies on the remote zip holding
                        // the <pageId> folder at its root, as createZip's dirMode produces.
                        destFile = mediasDir + "\\misc\\cache\\rss\\" + fp.Elts[cur].pageId + ".zip";

                        AjouteDebug("getFacebookDatas destFile=" + destFile);

                        creeTousDirectory(destFile);


                        downloadFile(v, result, destFile, false);

                        if (File.Exists(destFile))
                        {

                            // The outcome of extraction is not checked. Success here only means
                            // the zip file was downloaded, and the returned path assumes
                            // recordset.xml was unpacked.
                            extractZip(v, destFile, mediasDir + "\\misc\\cache\\rss");

                            destFile = "TELREVEXCloud:/Medias/misc/cache/rss/" + fp.Elts[cur].pageId + "/recordset.xml";

                            {
                                AjouteDebug("getFacebookDatas ok url=" + destFile);
                                return destFile;
                            }

                        }
                        else
                        {
                            return "error: cannot download " + result;
                        }

                    }


                    else
                    {
                        AjouteDebug("getFacebookDatas objr=null");
                        return "error: cannot connect to server";
                    }
                }
                else
                {
                    AjouteDebug("getFacebookDatas on est sur prod6");

                    AjouteDebug("getFacebookDatas cur=" + cur + " title=" + fp.Elts[cur].pageTitle);

                    // The local call receives doNotSave as given to this method. When
                    // AddOrUpdateFacebookPage calls in with true, the params file is not written a
                    // second time.
                    result = getFaceBookDataFromProd6(fp.Elts[cur], doNotSave);

                    AjouteDebug("getFacebookDatas res=" + result);
                    if (result.StartsWith("error"))
                    {
                        AjouteDebug("getFacebookDatas error=" + result);
                        return result;
                    }

                    string destFile;
                

                // On the local path success is judged by recordset.xml itself being present in the
                // page's cache folder.
                destFile = mediasDir + "\\misc\\cache\\rss\\" + fp.Elts[cur].pageId + "\\recordset.xml";

                if (File.Exists(destFile))
                {
                       

                        {
                            destFile = "TELREVEXCloud:/Medias/misc/cache/rss/" + fp.Elts[cur].pageId + "/recordset.xml";
                            AjouteDebug("getFacebookDatas ok url=" + destFile);
                            return destFile;
                        }

                    }
                    else
                    {
                        return "error: cannot download " + result;
                    }




                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getFacebookDatas catch error: " + ex.Message);
                return "error:" + ex.Message;
            }
        }

        // pour les pages
        //FacebookElt de TELREVEXScheduler, et FacebokParams
        [Authorize]
        [HttpPost]
        public string getFaceBookDataFromProd6(FacebookElt fe, bool doNotSave = false)
        {
            // Refreshes one page's cached data on this server and publishes it as a zip under the
            // bis media folder. Returns the public URL of that zip or an "error..." string. The
            // incoming entry is merged into FacebookParams.xml first, so a page not yet listed is
            // added.
            myViewBag v;
            FacebookParams fp;
            string mediadirname;
            int cur;
            string srcFile;
            string destFile;

            try
            {
                AjouteDebug("getFaceBookDataFromProd6 pageId=" + fe?.pageId);

                v = getViewBag(true);
                if (v == null) return "error: unknown";
                if (fe == null)
                {
                    AjouteDebug("getFaceBookDataFromProd6 fe=null");
                    return "error=fe is null";
                }

                if (!isPlainPageId(fe.pageId))
                {
                    AjouteDebug("getFaceBookDataFromProd6 invalid pageId");
                    return "error: invalid pageId";
                }

                AjouteDebug("getFaceBookDataFromProd6 P1");

                {

                    mediadirname = mediasDir + "\\misc\\FacebookParams.xml";
                    if (!File.Exists(mediadirname)) return "error: Facebook not configured on this server";

                    fp = new FacebookParams();
                    fp = fp.load(mediadirname);
                    if (fp == null || fp.Elts==null)
                    {
                        return "error: Facebook not configured on this server (1)";
                    }


                    cur = -1;

                    // on cherche pageId

                    if (fp.Elts.Count > 0)
                    {
                        AjouteDebug("getFaceBookDataFromProd6 P2");
                        // On a match, only the token, token date, item limit, flags, email and
                        // yammer settings are copied from the caller. The stored entry then
                        // replaces fe, so its stored title and error fields are kept.
                        for (int x = 0; x < fp.Elts.Count && cur==-1; x++)
                        {
                            if (fp.Elts[x].pageId == fe.pageId)
                            {
                               

                                fp.Elts[x].token = fe.token;
                                fp.Elts[x].tokenDate = fe.tokenDate;
                                fp.Elts[x].maxItems = fe.maxItems;
                                fp.Elts[x].doNotUse = fe.doNotUse;
                                fp.Elts[x].userEMail = fe.userEMail;
                                fp.Elts[x].instagram = fe.instagram;
                                fp.Elts[x].yammer = fe.yammer;
                                fp.Elts[x].yammerClientId = fe.yammerClientId;
                                fp.Elts[x].yammerCommunity = fe.yammerCommunity;

                                cur = x;
                                break;
                            }
                        }
                        if (cur != -1)
                        {
                            fe = fp.Elts[cur];

                            AjouteDebug("getFaceBookDataFromProd6 P3");


                        }
                        else
                        {
                            fp.Elts.Add(fe);

                            AjouteDebug("getFaceBookDataFromProd6 P5");

                        }
                    }
                    else
                    {
                        fp.Elts.Add(fe);
                        AjouteDebug("getFaceBookDataFromProd6 P4");

                    }

                    // getFacebook runs before fp.write, so when saving is allowed the file
                    // reflects the entry as it stands after that call.
                    getFacebook(v, fp, fe);
                    if (!doNotSave) fp.write(mediadirname);

                    AjouteDebug("getFaceBookDataFromProd6 P4a");

                    // Publishing needs the page's folder under cache\rss; without it no zip is
                    // made and an error is returned.
                    if (Directory.Exists(mediasDir + "\\misc\\cache\\rss\\" + fe.pageId))
                    {
                        AjouteDebug("getFaceBookDataFromProd6 P5");


                        // maintenant on zippe le directory mediasDir + "\\misc\\cache\\rss"
                        // nommé pageId.zip (et on doit aussi copier 7za.exe
                        createZip(v, mediasDir + "\\misc\\cache\\rss", fe.pageId, fe.pageId + ".zip", true);
                        // createZip runs with root cache\rss, so the archive is written there as
                        // <pageId>.zip and contains the <pageId> folder.
                        srcFile = mediasDir + "\\misc\\cache\\rss\\" + fe.pageId + ".zip";
                        if (File.Exists(srcFile))
                        {


                            // copier le fichier depuis mediasdir dans bis
                            destFile = mediasDir + "bis\\" + fe.pageId + ".zip";
                            creeTousDirectory(destFile);

                            try
                            {
                                // The old published copy is deleted and the copy overwrites;
                                // failures of both steps are swallowed. The existence test below
                                // decides the result, so a stale copy left by a failed delete is
                                // still returned as success.
                                File.Delete(destFile);
                            }
                            catch { }

                            try
                            {
                                AjouteDebug("getFaceBookDataFromProd6 copy " + srcFile + " to " + destFile);
                                File.Copy(srcFile, destFile, true);
                            }
                            catch { }
                        }
                        else
                        {
                            AjouteDebug("getFaceBookDataFromProd6 cannot find " + srcFile);
                        }

                        // et faire l'URl en prod6
                        destFile = mediasDir + "bis\\" + fe.pageId + ".zip";
                        if (File.Exists(destFile))
                        {
                            AjouteDebug("getFaceBookDataFromProd6 P6");
                            return "https://server.sample.example/Mediasbis/" + fe.pageId + ".zip";

                        }
                        else
                        {
                            AjouteDebug("getFaceBookDataFromProd6 cannot find " + destFile);
                            return "error:cannot find files";
                        }
                    }
                    else
                    {
                        return "error:cannot find files (1)";
                    }
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("getFaceBookDataFromProd6 catch error: " + ex.Message);
                return "error:"+ex.Message;
            }
        }

        /// <summary>
        /// Accepts an id only if it can serve as a single file or folder name. It must not be
        /// empty, must contain no invalid file-name characters and must not be made only of dots
        /// and spaces. It also must have no directory part. For example, "12345" passes, while
        /// "..", " " and "a\b" fail.
        /// </summary>
        private static bool isPlainPageId(string pageId)
        {
            return !string.IsNullOrEmpty(pageId)
                && pageId.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && pageId.Trim('.', ' ').Length > 0
                && Path.GetFileName(pageId) == pageId;
        }

        /// <summary>
        /// Unpacks the archive at source into dest by running 7za.exe with dest as the working
        /// directory. It waits at most about 300 seconds and kills the process if it is still
        /// running. Failures are only logged, so callers must check the extracted files themselves.
        /// </summary>
        public void extractZip(myViewBag v, string source, string dest)
        {
            try
            {
                AjouteDebug("extractZip from" + source + " to " + dest);

                if (!Directory.Exists(dest))
                {
                    AjouteDebug("extractZip create directory " + dest);
                    // The directory helper is given a file path inside dest, as elsewhere in this
                    // file, so dest itself is created.
                    creeTousDirectory(dest + "\\toto");
                }

                // A copy of 7za.exe is placed in dest, the working directory the process starts
                // in, because the program is named without a path below.
                string dest3 = dest + "\\7za.exe";
                if (!File.Exists(dest3))
                {
                    string src3 = BraraLinDir + "\\prive\\7za.exe";
                    AjouteDebug("extractZip must copy from " + src3 + " to " + dest3);
                    File.Copy(src3, dest3);

                }

                var processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = "7za.exe";
                // "x" extracts with full paths and -y answers yes to prompts, so existing files
                // are overwritten without waiting for input.
                processStartInfo.Arguments =  "x \""+ source + "\" -y";
                processStartInfo.WorkingDirectory = dest;


                Process processTemp = null;
                // Start your process
                processTemp = System.Diagnostics.Process.Start(processStartInfo);

                // Start watch dog
                System.Threading.Thread.Sleep(200);

                if (processTemp != null)
                {
                    // The process gets 200 ms to start, then is polled once a second up to 300
                    // times, giving roughly five minutes before it is killed.
                    for (Int32 processCurrentThreshold = 0; processCurrentThreshold < 300; processCurrentThreshold++)
                    {
                        if (processTemp.HasExited)
                            break;

                        // Make watchdog period
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                if (processTemp != null)
                {
                    // Concurrency fix: check whether process has indeed been closed and if not, close it.
                    if (!processTemp.HasExited)
                    {
                        processTemp.Kill();
                    }

                    processTemp.Close();
                    processTemp.Dispose();
                    processTemp = null;
                }
                AjouteDebug("extractZip quit");

            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebug("extractZip error " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Creates root\dest as a zip of root\source with 7za.exe, run from root. In dirMode source
        /// must be a directory, otherwise it must be a file; a missing source only logs and
        /// returns. Any older archive is deleted first so 7za does not add to it. The process is
        /// killed after about 600 seconds.
        /// </summary>
        public void createZip(myViewBag v, string root, string source, string dest, bool dirMode)
        {
            try
            {
                string srcpath;

                srcpath = root+"\\"+source;

                AjouteDebug("createZip root=" + root + " dest=" + dest);

                if (dirMode)
                {
                    if (!Directory.Exists(srcpath))
                    {
                        AjouteDebug("createZip cannot find directory "+srcpath);
                        return;
                    }

                    AjouteDebug("createZip from " + srcpath + " to " + dest + " root="+root);
                }
                else
                if (!File.Exists(srcpath))
                {
                    AjouteDebug("createZip cannot find source file "+srcpath);
                    return;
                }

                // effacer le fichier dest s'il existe
                try
                {
                    string pf3;
                    pf3 = root + "\\" + dest;
                    AjouteDebug("createZip test if must delete " + pf3);
                    if (File.Exists(pf3))
                    {
                        AjouteDebug("createZip must delete "+pf3);
                        File.Delete(pf3);
                    }
                }
                catch { }

                

                string dest3;
                dest3 = root + "\\7za.exe";
                if (!File.Exists(dest3))
                {
                    string src3 = BraraLinDir + "\\prive\\7za.exe";
                    AjouteDebug("createZip must copy from "+src3+" to "+dest3);
                    File.Copy(src3, dest3);
                    
                }

                var processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = "7za.exe";
                if (dirMode)
                {
                    // Quotes are removed from both names so they cannot end their quoted arguments
                    // early. In dirMode the source is followed by two backslashes before the
                    // closing quote, because under Windows argument parsing a single backslash
                    // would escape that quote. For example, source "123" and dest "123.zip" give:
                    // a -tzip "123.zip" "123\\".
                    processStartInfo.Arguments = "a -tzip \"" + (dest ?? "").Replace("\"", "") + "\" \"" + (source ?? "").Replace("\"", "") + "\\\\\"";
                }
                else
                {
                    processStartInfo.Arguments = "a -tzip \"" + (dest ?? "").Replace("\"", "") + "\" \"" + (source ?? "").Replace("\"", "") + "\"";
                }
                AjouteDebug("createZip commandLine " + processStartInfo.Arguments);
                processStartInfo.WorkingDirectory = root;


                

                Process processTemp = null;
                // Start your process
                processTemp = System.Diagnostics.Process.Start(processStartInfo);

                // Start watch dog
                System.Threading.Thread.Sleep(200);

                if (processTemp != null)
                {
                    for (Int32 processCurrentThreshold = 0; processCurrentThreshold < 600; processCurrentThreshold++)
                    {
                        if (processTemp.HasExited)
                            break;

                        // Make watchdog period
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                if (processTemp != null)
                {
                    // Concurrency fix: check whether process has indeed been closed and if not, close it.
                    if (!processTemp.HasExited)
                    {
                        processTemp.Kill();
                    }

                    processTemp.Close();
                    processTemp.Dispose();
                    processTemp = null;
                }
                AjouteDebug("createZip quit");

            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebug("createZip error " + ex.Message);
                }
            }
        }


    /// <summary>
    /// Sets the proxy for one request. If proxy.xml exists under BraraLinDir, the request uses its
    /// URL and port, with credentials only when both user and password are non-empty. Without the
    /// file the system proxy is used. If the file exists but fails to load, the request's proxy is
    /// left unchanged.
    /// </summary>
    private void putProxySettings(myViewBag v, WebRequest request)
    {
        string parampath;

        parampath = BraraLinDir + "\\prive\\proxy.xml";
        if (File.Exists(parampath))
        {
            // proxy à utiliser

            AjouteDebug("proxy file exist");
            proxyBraraLin ptt = new proxyBraraLin();
            ptt = ptt.load(parampath);
            if (ptt != null)
            {
                AjouteDebug("utilise proxy: " + ptt.proxyURL);
                System.Net.WebProxy proxy = new WebProxy(ptt.proxyURL, ptt.proxyPort);
                if (ptt.user != "" && ptt.password != "")
                {
                    System.Net.ICredentials credentials = new System.Net.NetworkCredential(ptt.user, ptt.password);
                    proxy.UseDefaultCredentials = false;
                    proxy.Credentials = credentials;
                }

                request.Proxy = proxy;
            }
            else
            {
                AjouteDebug("ptt is null!");
            }
        }

        else
        {
            request.Proxy = System.Net.WebRequest.GetSystemWebProxy();
        }

    }

    /// <summary>
    /// Reads the same proxy.xml as putProxySettings but returns the proxy instead of applying it.
    /// Returns null when the file is absent or fails to load, so callers must handle the no-proxy
    /// case.
    /// </summary>
    private System.Net.WebProxy getProxy(myViewBag v)
    {
        string parampath;
        System.Net.WebProxy proxy = null;
        // put the proxy settings

        parampath = BraraLinDir+"\\prive\\proxy.xml";
        if (File.Exists(parampath))
        {
            // proxy à utiliser

            AjouteDebug("proxy file exist");
            proxyBraraLin ptt = new proxyBraraLin();
            ptt = ptt.load(parampath);
            if (ptt != null)
            {
                AjouteDebug("utilise proxy: " + ptt.proxyURL);
                proxy = new System.Net.WebProxy(ptt.proxyURL, ptt.proxyPort);
                if (ptt.user != "" && ptt.password != "")
                {
                    System.Net.ICredentials credentials = new System.Net.NetworkCredential(ptt.user, ptt.password);
                    proxy.UseDefaultCredentials = false;
                    proxy.Credentials = credentials;
                }
            }
            else
            {
                AjouteDebug("ptt is null!");
            }
        }

        else
        {
            AjouteDebug("pas de proxy "+parampath);
        }

        return proxy;
    }

    /// <summary>
    /// Linear search returning the first slFieldP whose fbId equals the given id, or null when the
    /// list is null or empty or nothing matches.
    /// </summary>
    slFieldP retourneSlFieldFromFbId(seLogerPictures slp, string fbId)
    {
        if (slp!=null && slp.slFieldps!=null && slp.slFieldps.Count>0)
        {
            for (int j = 0; j < slp.slFieldps.Count; j++)
            {
                if (slp.slFieldps[j].fbId == fbId)
                {
                    return slp.slFieldps[j];
                }
            }

        }
        return null;
    }

        /// <summary>
        /// Serializes the page entry, compresses it with zipString and sends it as command
        /// TVTC_getFacebookFromProd6 with v1 set to 1. The reply is only logged. "OK" is returned
        /// in every case, including after an exception, so the result says nothing about success.
        /// </summary>
        private string getFacebookFromProd6(myViewBag v, FacebookElt fe)
        {
            try
            {
                AjouteDebug("getFacebookFromProd6");

                DorvoMex.LorsadexService.BraraLinResponseByte ttr = new DorvoMex.LorsadexService.BraraLinResponseByte();

                // The response object is initialized through the helper before v1 and res are set,
                // so the fields this method does not set still have values when it is sent.
                initBraraLinResponseByte(ref ttr);
                ttr.v1 = 1;
                string serAT = v.myTELREVEXHelper.TELREVEX.SerializeObject(fe);
               
                ttr.res = v.myTELREVEXHelper.TELREVEX.zipString(serAT);

                string reponse = getAnswerFromProd6(v, (int)DorvoMex.LorsadexService.TVTcommandes_enum.TVTC_getFacebookFromProd6, ttr);

                AjouteDebug("getFacebookFromProd6 après");
                AjouteDebug("getFacebookFromProd6 res=" + reponse);
            }
            catch (Exception er)
            {
                AjouteDebug("getFacebookFromProd6 Exception error:" + er.Message.ToString());
            }

            AjouteDebug("getFacebookFromProd6 fin");

            return "OK";
        }
    }
    }
