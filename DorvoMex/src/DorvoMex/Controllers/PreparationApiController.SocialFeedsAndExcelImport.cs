/*
 * Pulls posts from Instagram or a Facebook page with a stored access token, caches each post's
 * picture on disk, and writes them as an RSS-like XML file (TVTRSS/Items/Item). That file is saved
 * only when its content differs from the saved copy. Both feed builders share a per-page picture
 * index, picturesList.xml, whose max counter names the cached files dcfileN. They also record
 * errors and attempt times on the FacebookElt and FacebookParams passed in. ImportDatabaseToExcel
 * decodes an uploaded spreadsheet, checks its header row against the fields of a database stored
 * as XML, and then appends or replaces that database's records. InsertOrderR routes row inserts by
 * type, then calls updateLastModifiedDate to walk up the database's parent media items and refresh
 * their modification dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

using System.Web.Http;
using DorvoMex.Models;

using System.Web;
using System.Web.UI;

using QuaviZo.sources;
using System.IO;
using DorvoMex;

using System.Web.UI.WebControls;
using System.Globalization;
using DevExpress.Spreadsheet;
using Excel = DevExpress.Spreadsheet;
using Newtonsoft.Json;

using System.Data.SqlServerCe;
using System.Web.Http.Description;

using Google;
using Google.Apis.Auth;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Builds the Instagram feed in four steps: check the token's age, call the Graph media
        /// endpoint once, turn each returned media item into an Item node with a cached picture,
        /// then save recordset.xml unless it matches the saved copy. Returns "OK" or a string
        /// starting with "error"; most failures also set fe.error.
        /// </summary>
        private string getInstagram(myViewBag v, FacebookParams fp, FacebookElt fe)
        {
            string pageId = fe.pageId;
            string token = fe.token;

            try
            {
                CultureInfo culture;
                culture = new CultureInfo("fr-FR");

                DateTime dt = DateTime.Now;
                DateTime dt2 = fe.tokenDate;
                // A token counts as valid for 59 days after fe.tokenDate. For example, a token
                // dated 60 days ago gives a dt2 earlier than now, so the method stops before any
                // network call.
                dt2 = dt2.AddDays(59);

                // Both lastDone stamps are set before the validity check, so an element refused
                // for an old token still records an attempt time.
                fe.lastDone = DateTime.Now;
                fp.lastDone = DateTime.Now;
                if (dt2 < dt)
                {
                    // The date in the message is formatted with the fr-FR culture, as
                    // day/month/year.
                    fe.error = "le token n'est plus valide depuis le " + dt2.ToString("dd/MM/yyyy HH:mm", culture);
                    return "error: token not valid";
                }

                seLogerPictures sl = null;
                // root is the local disk folder for this page's cache. root1 is the same folder
                // written as a TELREVEXCloud path, and that path is what goes into the XML, so
                // readers of the feed are pointed at the cached copy rather than the source URL.
                string root = mediasDir + "\\misc\\cache\\rss\\" + pageId;
                string root1 = "TELREVEXCloud:/Medias/misc/cache/rss/" + pageId;

                AjouteDebug("getInstagram pageID=" + pageId + " root=" + root);

                WebClient client = new WebClient();

                string res = "";

                string url = "";
                url = "https://graph.instagram.com/me/media?fields=id,caption,media_type,media_url,timestamp&access_token=" + fe.token;
                // The logged URL leaves out the access_token query part, so the token does not
                // reach the debug log.
                AjouteDebug("instagram1 url=https://graph.instagram.com/me/media?fields=id,caption,media_type,media_url,timestamp");

                WebRequest request = WebRequest.Create(url);
                request.Method = "GET";
                request.ContentType = "application/json";
                // putProxySettings applies the proxy configuration held in the view bag before the
                // request is sent.
                putProxySettings(v, request);

                try
                {
                    WebResponse response = request.GetResponse();
                    res = new StreamReader(response.GetResponseStream()).ReadToEnd();
                }
                catch (WebException ex)
                {
                    if (ex.Message != null) AjouteDebug("getFacebook catch error2: " + ex.Message);
                    // When the server sent an error body, it is parsed as a Graph error object.
                    // Code 190 is treated as an expired token and sets doNotUse on the element;
                    // any other code just returns its message.
                    if (ex.Response != null)
                    {
                        AjouteDebug("getFacebook catch error3: " + ex.Response);

                        res = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();

                        FacebookErrorHead cit = JsonConvert.DeserializeObject<FacebookErrorHead>(res);
                        if (cit != null)
                        {
                            fe.errorCode = cit.error.code;
                            fe.error = cit.error.message;
                            if (cit.error.code == 190)
                            {
                                fe.doNotUse = true;
                                return "error: token expired";
                            }
                            else
                            {
                                return "error: " + fe.error;
                            }
                                
                            
                        }
                        else fe.error = "error: cannot read Facebook error";
                    }
                    // Reached when there was no response body or when the error body deserialized
                    // to null; both cases give this same generic result.
                    return "error: unknow error 2";
                }
                AjouteDebug("instagram1 res=" + res);

                XmlDocument xmlDoc = new XmlDocument();

                XmlNode targetRootElement = xmlDoc.CreateElement("TVTRSS");
                XmlNode Items = xmlDoc.CreateElement("Items");

                // The data array drives the loop. If it is missing, Items stays empty and an empty
                // feed is still compared and possibly written below.
                instagramHead cit1 = JsonConvert.DeserializeObject<instagramHead>(res);
                if (cit1 != null && cit1.data != null)
                {
                    AjouteDebug("instagram1 cit.data.count=" + cit1.data.Count());
                    sl = new seLogerPictures();
                    // load returns the saved picture index or null. A missing or empty index wipes
                    // the pictures folder, so no dcfile files stay on disk without a matching
                    // entry.
                    sl = sl.load(root + "\\picturesList.xml");
                    if (sl == null || sl.slFieldps.Count == 0)
                    {
                        seLogerFaitMenage(root + "\\pictures");
                        sl = new seLogerPictures();
                    }
                    // Once the counter passes 100, the cache is wiped and numbering restarts,
                    // which bounds the number of files kept. The next new picture then becomes
                    // dcfile1.
                    if (sl.max > 100)
                    {
                        seLogerFaitMenage(root + "\\pictures");
                        sl = new seLogerPictures();
                    }

                    foreach (instagramItem f in cit1.data)
                    {
                        XmlNode item = xmlDoc.CreateElement("Item");

                        // The "r" format gives the RFC1123 date form, as RSS pubDate expects,
                        // using the invariant culture.
                        string dte = f.timestamp.ToString("r");

                        string textMessage = "";
                        string imageLink = "";

                        AjouteDebug("");
                        if (f.caption != null)
                        {
                            AjouteDebug("texte: " + f.caption);
                            textMessage = f.caption;
                        }

                        // A media id that is already in the index reuses its stored cloud URL, so
                        // an unchanged post triggers no download.
                        slFieldP sp = retourneSlFieldFromFbId(sl, f.id);
                        if (sp != null)
                        {
                            imageLink = sp.url;
                        }
                        else
                        {
                            // on calule l'extension

                            string ext = "";
                            // Worked example: a media_url ending in "abc.jpg?x=1". The 5
                            // characters before '?' are "c.jpg", cutting at '.' gives ".jpg", and
                            // no '?' is left to trim. A URL with no '?' gets an empty extension.
                            int i1 = f.media_url.IndexOf('?');
                            if (i1 != -1)
                            {
                                ext = f.media_url.Substring(i1 - 5, 5);
                                AjouteDebug("ext1" + ext);
                                i1 = ext.IndexOf('.');
                                if (i1 != -1)
                                {
                                    ext = ext.Substring(i1);
                                    AjouteDebug("ext2" + ext);
                                    i1 = ext.IndexOf('?');
                                    if (i1 != -1)
                                    {
                                        ext = ext.Substring(0, i1);
                                        AjouteDebug("ext3" + ext);
                                    }
                                }
                                
                            }

                            // pas besoin de regarder la meilleure image !!

                            int correct1 = retourneNumeroImage(sl, f.media_url, root);
                            // retourneNumeroImage looks the picture up by its source URL. A
                            // non-zero number means a file already exists under that number, so
                            // only the link is rebuilt, using this run's extension.
                            if (correct1 != 0)
                            {
                                imageLink = root1 + "/pictures/dcfile" + correct1 + ext;
                            }
                            else
                            {
                                // A new picture takes the next counter value. The counter moves
                                // forward even if the download fails, which leaves a gap in the
                                // numbering and no index entry for that number.
                                sl.max++;
                                imageLink = root1 + "/pictures/dcfile" + sl.max + ext;
                                string imagePath1 = root + "\\pictures\\dcfile" + sl.max + ext;
                                creeTousDirectory(imagePath1);
                                downloadFile(v, f.media_url, imagePath1, false);
                                // Only a file that was actually written is added to the index.
                                // Width and height are fixed at 1920x1080 here, because the media
                                // query does not ask for dimensions.
                                if (File.Exists(imagePath1))
                                {
                                    slFieldP sf1 = new slFieldP();
                                    sf1.num = sl.max;
                                    sf1.original = f.media_url;
                                    sf1.fbId = f.id;
                                    sf1.width = 1920;
                                    sf1.height = 1080;
                                    sf1.url = imageLink;
                                    sl.slFieldps.Add(sf1);
                                }
                            }

                        }


                        // Every Item gets the same seven child elements in a fixed order, and
                        // empty ones are kept. This keeps the output shape stable from run to run,
                        // which the whole-document comparison before saving relies on.
                        XmlNode node = xmlDoc.CreateElement("title");
                        if (textMessage != "") node.InnerText = textMessage;
                        item.AppendChild(node);

                        node = xmlDoc.CreateElement("Description");
                        item.AppendChild(node);

                        node = xmlDoc.CreateElement("Category");
                        item.AppendChild(node);

                        // link doit rester per item !!!

                        node = xmlDoc.CreateElement("Link");
                        item.AppendChild(node);

                        node = xmlDoc.CreateElement("Enclosure");
                        if (imageLink != "") node.InnerText = imageLink;
                        item.AppendChild(node);

                        node = xmlDoc.CreateElement("pubDate");
                        node.InnerText = dte;
                        item.AppendChild(node);

                        node = xmlDoc.CreateElement("Rights");
                        node.InnerText = "";
                        item.AppendChild(node);


                        Items.AppendChild(item);
                        AjouteDebug("instagram1 serialize:" + SerializeObject(Items));
                    }
                }
                else AjouteDebug("instagram1 cit null or no datas");



                // The root is attached only after all items are built, so the document has its
                // final content when it is compared.
                targetRootElement.AppendChild(Items);
                xmlDoc.AppendChild(targetRootElement);

                // on va le charger
                string destFile = root + "\\recordset.xml";
                // The new document is compared with the saved one through OuterXml. An exact match
                // returns "OK" without touching the disk, and picturesList.xml is then not saved
                // either. The reader prohibits DTDs and has no resolver, so the saved file is
                // parsed without fetching anything external.
                if (File.Exists(destFile))
                {
                    // Any read or parse error is swallowed, and an unreadable saved file is simply
                    // overwritten below.
                    try
                    {
                        XmlDocument xmlDoc2 = new XmlDocument();
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.DtdProcessing = DtdProcessing.Prohibit;
                        settings.XmlResolver = null;

                        using (XmlReader reader = XmlReader.Create(destFile, settings))
                        {
                            xmlDoc2.Load(reader);
                        }

                        if (xmlDoc.OuterXml == xmlDoc2.OuterXml)
                        {
                            AjouteDebug("facebook same file");
                            return "OK";
                        }
                    }
                    catch
                    {
                    }
                }

                // The folder chain is created first, so the very first fetch for a page can save.
                // The picture index is saved after the feed, and only when a data array was read,
                // because sl stays null otherwise.
                creeTousDirectory(destFile);
                xmlDoc.Save(destFile);
                if (sl != null) sl.save(root + "\\picturesList.xml");
                return "OK";
            }
            catch (Exception ex)
            {
                // Any other exception ends as "error2:" followed by its message, which is also
                // stored in fe.error.
                if (ex.Message != null)
                {
                    fe.error = ex.Message;
                    AjouteDebug("getFacebook catch error: " + ex.Message);

                    return "error2:" + ex.Message;
                }
            }
            // Reached only when the caught exception carries a null message.
            return "error: unknown error";
        }

        /// <summary>
        /// Entry point for every social element. The instagram and yammer flags route to their own
        /// builders; otherwise this reads the page's posts from Graph v2.9. For each post not yet
        /// in the picture index, it makes a second request to that post's attachments to find an
        /// image. The cache, the output format and the error handling match getInstagram.
        /// </summary>
        private string getFacebook(myViewBag v, FacebookParams fp, FacebookElt fe)
        {
            if (fe.instagram) return getInstagram(v, fp, fe);
            if (fe.yammer) return getYammer(v, fp, fe);
            string pageId = fe.pageId;
            string token = fe.token;

            try
            {
                CultureInfo culture;
                culture = new CultureInfo("fr-FR");

                DateTime dt = DateTime.Now;
                DateTime dt2 = fe.tokenDate;
                dt2 = dt2.AddDays(59);

                fe.lastDone = DateTime.Now;
                fp.lastDone = DateTime.Now;
                if (dt2 < dt)
                {
                    fe.error = "le token n'est plus valide depuis le " + dt2.ToString("dd/MM/yyyy HH:mm", culture);
                    return "error: token not valid";
                }

                seLogerPictures sl = null;
                string root = mediasDir + "\\misc\\cache\\rss\\" + pageId;
                string root1 = "TELREVEXCloud:/Medias/misc/cache/rss/" + pageId;

                AjouteDebug("getFacebook pageID=" + pageId + " root=" + root);

                WebClient client = new WebClient();

                string res = "";

                string url = "";
                url = "https://graph.facebook.com/v2.9/" + pageId + "/posts?access_token=" + token;

                WebRequest request = WebRequest.Create(url);
                request.Method = "GET";
                putProxySettings(v, request);

                try
                {
                    WebResponse response = request.GetResponse();

                    // Response headers are scanned for x-app-usage. Its JSON value is copied into
                    // fp.limits (call count, CPU time and total time), and every header is also
                    // logged. A failure while reading headers is caught here, so the body is still
                    // read.
                    if (response.Headers.Count > 0)
                    {
                        try
                        {

                            for (int i = 0; i < response.Headers.Count; i++)
                            {

                                string name = response.Headers.GetKey(i);
                                if (name == "x-app-usage")
                                {
                                    string[] values = response.Headers.GetValues(i);
                                    foreach (string value in values)
                                    {
                                        FacebookRateLimit frl = JsonConvert.DeserializeObject<FacebookRateLimit>(value);
                                        if (frl != null)
                                        {
                                            fp.limits.call_count = frl.call_count;
                                            fp.limits.total_cputime = frl.total_cputime;
                                            fp.limits.total_time = frl.total_time;
                                        }
                                    }
                                }

                                // Get the values if they are expected to be distinctive
                                string[] values1 = response.Headers.GetValues(i);
                                foreach (string value in values1)
                                {
                                    AjouteDebug("facebook header=" + name + " value=" + value);
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message != null)
                            {
                                AjouteDebug("getFacebook catch error1: " + ex.Message);

                            }
                        }
                    }
                    res = new StreamReader(response.GetResponseStream()).ReadToEnd();
                }
                catch (WebException ex)
                {
                    if (ex.Message != null) AjouteDebug("getFacebook catch error2: " + ex.Message);
                    if (ex.Response != null)
                    {
                        AjouteDebug("getFacebook catch error3: " + ex.Response);

                        res = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();

                        FacebookErrorHead cit = JsonConvert.DeserializeObject<FacebookErrorHead>(res);
                        if (cit != null)
                        {
                            fe.errorCode = cit.error.code;
                            fe.error = cit.error.message;
                            if (cit.error.code == 190)
                            {
                                fe.doNotUse = true;
                                return "error: token expired";
                            }
                            else
                            {
                                return "error: " + fe.error;
                            }
                        }
                        else fe.error = "error: cannot read Facebook error";
                    }
                    // Reached when there was no error body or when it deserialized to null.
                    return "error: unknow error 2";
                }

                XmlDocument xmlDoc = new XmlDocument();

                XmlNode targetRootElement = xmlDoc.CreateElement("TVTRSS");
                XmlNode Items = xmlDoc.CreateElement("Items");

                // Unlike getInstagram, nothing is logged here when the data array is missing; an
                // empty feed is still produced.
                FacebookRoot cit1 = JsonConvert.DeserializeObject<FacebookRoot>(res);
                if (cit1 != null && cit1.data != null)
                {
                    sl = new seLogerPictures();
                    sl = sl.load(root + "\\picturesList.xml");
                    if (sl == null || sl.slFieldps.Count == 0)
                    {
                        seLogerFaitMenage(root + "\\pictures");
                        sl = new seLogerPictures();
                    }
                    // Same cache limit as for Instagram: once the counter passes 100, the pictures
                    // folder is wiped and numbering restarts.
                    if (sl.max > 100)
                    {
                        seLogerFaitMenage(root + "\\pictures");
                        sl = new seLogerPictures();
                    }

                    foreach (FacebookRootItems f in cit1.data)
                    {
                        XmlNode item = xmlDoc.CreateElement("Item");

                        string dte = f.created_time.ToString("r");

                        string textMessage = "";
                        string imageLink = "";

                        AjouteDebug("");
                        if (f.message != null)
                        {
                            AjouteDebug("texte: " + f.message);
                            textMessage = f.message;
                        }

                        // A post whose id is already cached skips the attachments request
                        // entirely.
                        slFieldP sp = retourneSlFieldFromFbId(sl, f.id);
                        if (sp != null)
                        {
                            imageLink = sp.url;
                        }
                        else
                        {
                            // One extra request is made for each uncached post. This request has
                            // no local catch, so a failure here falls to the outer catch and ends
                            // the whole feed with "error2:".
                            url = "https://graph.facebook.com/" + f.id + "/attachments?&access_token=" + token;
                            request = WebRequest.Create(url);
                            request.Method = "GET";
                            putProxySettings(v, request);

                            using (WebResponse attachmentsResponse = request.GetResponse())
                            {
                                if (attachmentsResponse.Headers.Count > 0)
                                {
                                    for (int i = 0; i < attachmentsResponse.Headers.Count; i++)
                                    {

                                        string name = attachmentsResponse.Headers.GetKey(i);
                                        // Get the values if they are expected to be distinctive
                                        string[] values1 = attachmentsResponse.Headers.GetValues(i);
                                        foreach (string value in values1)
                                        {
                                            AjouteDebug("facebook header=" + name + " value=" + value);
                                        }

                                    }
                                }
                                res = new StreamReader(attachmentsResponse.GetResponseStream()).ReadToEnd();
                            }

                            AjouteDebug("Facebook datas=" + SerializeObject(res));

                            FacebookAttachments tempF = JsonConvert.DeserializeObject<FacebookAttachments>(res);
                            if (tempF != null && tempF.data != null)
                            {
                                // Every attachment with a media image sets imageLink and may be
                                // downloaded and indexed under the same post id. The last image in
                                // the list is the one that ends up in this item's Enclosure.
                                foreach (FacebookAttachmentsItem tempFf in tempF.data)
                                {
                                    if (tempFf.media != null)
                                    {
                                        FaceBookMedia fm = tempFf.media;
                                        if (fm.image != null)
                                        {
                                            // on va chercher l'image (Ã©ventuellement dans le cache)
                                            FaceBookImage fi = fm.image;
                                            AjouteDebug("size:" + fi.width + "x" + fi.height + " url=" + fi.src);
                                            // The remote src is assigned first, but both branches
                                            // below replace it with a TELREVEXCloud path.
                                            imageLink = fi.src;

                                            int correct1 = retourneNumeroImage(sl, fi.src, root);
                                            if (correct1 != 0)
                                            {
                                                // Facebook pictures are always stored under a .jpg
                                                // name, whatever their source format.
                                                imageLink = root1 + "/pictures/dcfile" + correct1 + ".jpg";
                                            }
                                            else
                                            {
                                                sl.max++;
                                                imageLink = root1 + "/pictures/dcfile" + sl.max + ".jpg";
                                                string imagePath1 = root + "\\pictures\\dcfile" + sl.max + ".jpg";
                                                creeTousDirectory(imagePath1);
                                                downloadFile(v, fi.src, imagePath1, false);
                                                if (File.Exists(imagePath1))
                                                {
                                                    slFieldP sf1 = new slFieldP();
                                                    sf1.num = sl.max;
                                                    sf1.original = fi.src;
                                                    sf1.fbId = f.id;
                                                    // Unlike the Instagram path, the real dimensions
                                                    // reported for the attachment image are stored here.
                                                    sf1.width = fi.width;
                                                    sf1.height = fi.height;
                                                    sf1.url = imageLink;
                                                    sl.slFieldps.Add(sf1);
                                                }

                                            }

                                        }
                                    }

                                }
                            }
                        }


                        XmlNode node = xmlDoc.CreateElement("title");
                        if (textMessage != "") node.InnerText = textMessage;
                        item.AppendChild(node);

                        node = xmlDoc.CreateElement("Description");
                        item.AppendChild(node);

                        node = xmlDoc.CreateElement("Category");
                        item.AppendChild(node);

                        node = xmlDoc.CreateElement("Link");
                        item.AppendChild(node);

                        node = xmlDoc.CreateElement("Enclosure");
                        if (imageLink != "") node.InnerText = imageLink;
                        item.AppendChild(node);

                        node = xmlDoc.CreateElement("pubDate");
                        node.InnerText = dte;
                        item.AppendChild(node);

                        node = xmlDoc.CreateElement("Rights");
                        node.InnerText = "";
                        item.AppendChild(node);


                        Items.AppendChild(item);
                    }
                }

                targetRootElement.AppendChild(Items);
                xmlDoc.AppendChild(targetRootElement);

                // on va le charger
                string destFile = root + "\\recordset.xml";
                AjouteDebug("getFacebook destFile=" + destFile);
                // Logging is wrapped in its own try, so a serialization failure cannot stop the
                // save.
                try
                {
                    AjouteDebug("getFacebook xmlDoc=" + SerializeObject(xmlDoc));
                }
                catch
                {
                }

                // Same change check as for Instagram: an identical saved file returns "OK" without
                // writing either the feed or the picture index.
                if (File.Exists(destFile))
                {
                    try
                    {
                        XmlDocument xmlDoc2 = new XmlDocument();
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.DtdProcessing = DtdProcessing.Prohibit;
                        settings.XmlResolver = null;

                        using (XmlReader reader = XmlReader.Create(destFile, settings))
                        {
                            xmlDoc2.Load(reader);
                        }

                        if (xmlDoc.OuterXml == xmlDoc2.OuterXml)
                        {
                            AjouteDebug("facebook same file");
                            return "OK";
                        }
                    }
                    catch
                    {
                    }
                }

                // Creates the folder chain before saving, then writes the feed, then the picture
                // index when one was loaded.
                creeTousDirectory(destFile);
                xmlDoc.Save(destFile);
                if (sl != null) sl.save(root + "\\picturesList.xml");
                return "OK";
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    fe.error = ex.Message;
                    AjouteDebug("getFacebook catch error: " + ex.Message);
                    return "error2:" + ex.Message;
                }
            }
            return "error: unknown error";
        }

        /// <summary>
        /// Manual driver. It reads a fixed local .xlsx file, encodes it as base64 and runs the
        /// import in append mode for database 32622. The returned task is neither awaited nor read,
        /// so the outcome shows only in the debug log.
        /// </summary>
        public void testImportDatabaseToExcel()
        {
            try
            {
                AjouteDebug("testImportDatabaseToExcel");
                importExcelClass iec = new importExcelClass();
                iec.databaseID = 32622;
                iec.addEnreg = true;
                string excelPath = @"C:\tvtools\webaccessApi\Sample_FirstTry.xlsx";
                byte[] bytes = File.ReadAllBytes(excelPath);
                iec.base64 = Convert.ToBase64String(bytes);

                iec.ext = ".xlsx";

                ImportDatabaseToExcel(iec);
            }
            catch (Exception ex)
            {
                AjouteDebug("testImportDatabaseToExcel exception= " + ex.Message);
            }
        }

        /// <summary>
        /// Imports rows from an uploaded spreadsheet into a database stored as XML. With type 1, it
        /// instead passes the decoded text to ADGetDistributors. Returns "OK" on success and null
        /// on every failure, logging the reason.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public async Task<string> ImportDatabaseToExcel(importExcelClass importClass)
        {
            try
            {

                int databaseID = importClass.databaseID;
                bool addEnreg = importClass.addEnreg;

                AjouteDebug("ImportDatabaseToExcel id=" + databaseID);
                // An empty base64 payload returns null before any file is written.
                if (importClass == null || importClass.base64 == null || importClass.base64 == "")
                {
                    AjouteDebug("ImportDatabaseToExcel no import class or base64 null");
                    return null;
                }
                // getViewBag(true) returning null ends the call with null, before any file is
                // written.
                myViewBag v = getViewBag(true);
                if (v == null) return null;

                // Si c'est une importation des coordonnÃ©es GPS
                if (importClass.type == 1)
                {
                    // Type 1 carries UTF-8 text, not a spreadsheet. The text goes in command2,
                    // with var1 = 6 and var2 set to the database id. Only a returned command1 of
                    // "OK" counts as success.
                    TELREVEXAwesomiumParams telrevexParams = new TELREVEXAwesomiumParams();

                    if (importClass.base64 != "")
                    {
                        byte[] data = Convert.FromBase64String(importClass.base64);
                        telrevexParams.command2 = Encoding.UTF8.GetString(data);

                        telrevexParams.var1 = 6;
                        telrevexParams.var2 = importClass.databaseID;

                        telrevexParams = await ADGetDistributors(v, telrevexParams);
                        if (telrevexParams != null && telrevexParams.command1 == "OK")
                        {
                            return "OK";
                        }
                    }
                    return null;
                }

                // on va faire un filename en GUID
                Guid gid = Guid.NewGuid();
                // Only the last GUID segment is kept as the temporary file name; for example
                // "…-1a2b3c4d5e6f" gives "1a2b3c4d5e6f", which is 12 hex characters.
                string guid = gid.ToString();
                int i = guid.LastIndexOf('-');
                if (i != -1)
                {
                    guid = guid.Substring(i + 1);
                }

                TELREVEXScheduler.sources.configuration myConfiguration = System.Web.HttpContext.Current.Application["Configuration"] as TELREVEXScheduler.sources.configuration;
                string localDir = myConfiguration.applicationDir;
                string excelName = localDir + "\\Files\\" + guid;
                // Any extension other than ".xlsx" or ".xls", null included, becomes ".xlsx"; for
                // example ".csv" gives "<guid>.xlsx".
                if (importClass.ext != ".xlsx" && importClass.ext != ".xls") excelName += ".xlsx"; else excelName += importClass.ext;
                creeTousDirectory(excelName);

                AjouteDebug("ImportDatabaseToExcel excelName=" + excelName);
                try
                {
                    // Only this xlsx data-URL prefix is removed. Any other prefix makes
                    // FromBase64String throw, which the catch below turns into a null return.
                    string header = "data:application/vnd.openxmlformats-officedocument.spreadsheetml.sheet;base64,";
                    if (importClass.base64.StartsWith(header))
                    {
                        AjouteDebug("ImportDatabaseToExcel OK1");
                        importClass.base64 = importClass.base64.Substring(header.Length);
                    }

                    byte[] imageBytes = Convert.FromBase64String(importClass.base64);
                    if (imageBytes != null)
                    {
                        File.WriteAllBytes(excelName, imageBytes);
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebug("ImportDatabaseToExcel for filename=" + excelName + " base64 error=" + ex.Message);
                    return null;
                }

                // on va chercher le fichier xml source
                string origName = getFullMediaItemName1(v, databaseID, "");
                // getFullMediaItemName1 resolves the database id to a relative name. Trailing
                // backslashes are trimmed, so appending the name to the databases folder yields a
                // file path.
                origName = origName.TrimEnd(new char[] { '\\' });

                // on verifie qu'on a le droit d'accÃ©der au mÃ©dia
                if (verifyIfUserCanAccessMedia(v, origName, 5, true, null, true) == null)
                {
                    // verifyIfUserCanAccessMedia is called with the relative name and the argument
                    // 5. A null result ends the import before the target file is read.
                    return null;
                }

                string filename = mediasDir + "\\misc\\databases\\" + origName;
                // sanitizeFilename is applied to the full path before the existence check and
                // before the load and save.
                filename = sanitizeFilename(filename);

                AjouteDebug("ImportDatabaseToExcel filename=" + filename);
                if (!File.Exists(filename))
                {
                    AjouteDebug("ImportDatabaseToExcelcannot find it");
                    return null;
                }


                myXML myxml = new myXML();
                myxml = myxml.loadMyXML(filename);
                if (myxml == null)
                {
                    AjouteDebug("ImportDatabaseToExcel cannot load " + filename);
                    return null;
                }
                // Fields 0 and 1 hold id and order, and data fields start at index 2, so fewer
                // than two fields cannot be imported. Each field keeps its own column of records,
                // and row n is records[n] taken across all fields.
                if (myxml.fields == null || myxml.fields.Count < 2)
                {
                    AjouteDebug("ImportDatabaseToExcel nothing in " + filename);
                    return null;
                }
                int maxId = 1;
                int maxOrder = 1;

                // In append mode, the existing rows are scanned and the new id and order start one
                // above their highest values. For example, ids "3" and "7" with orders "1" and "2"
                // give maxId 8 and maxOrder 3. Unparseable values count as 0, so they never raise
                // the starting values of 1.
                if (addEnreg)
                {

                    if (myxml.fields[0].records.Count > 0)
                    {
                        for (int k = 0; k < myxml.fields[0].records.Count; k++)
                        {
                            int id = 0;
                            try
                            {
                                id = Int32.Parse(myxml.fields[0].records[k].val);
                            }
                            catch
                            {
                            }
                            if (id >= maxId) maxId = id + 1;
                            int order = 0;
                            try
                            {
                                order = Int32.Parse(myxml.fields[1].records[k].val);
                            }
                            catch
                            {
                            }
                            if (order >= maxOrder) maxOrder = order + 1;
                        }
                    }
                }
                else
                {
                    // In replace mode, every field's record list is emptied, so imported ids and
                    // orders restart at 1. A database that already has no rows is left as it is.
                    if (myxml.fields[0].records.Count > 0)
                    {

                        for (int k = 0; k < myxml.fields.Count; k++)
                        {
                            myxml.fields[k].records = new List<myRecord>();
                        }
                    }
                }

                // on va lire le fichier excel
                Workbook workbook = new Workbook();
                // LoadDocument picks the format from the saved file's extension, and only the
                // first worksheet is read.
                workbook.LoadDocument(excelName);

                Worksheet worksheet = workbook.Worksheets[0];
                workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[0];

                // on va vÃ©rifier que les noms de la premiÃ¨re
                string celln = "";
                // ch and celln only build A1-style names for log messages; cells are addressed by
                // zero-based indexes. Field k maps to column k-2, so fields id, order, Name, City
                // put Name in column A and City in column B.
                char ch = 'A';
                // on saute les deux premiÃ¨res colonnes, id et order.
                for (int k = 2; k < myxml.fields.Count; k++)
                {
                    celln = ch.ToString() + "1";

                    var cell = worksheet.Cells[0, k - 2];
                    // The header row must match the field names exactly and in the same order. A
                    // single mismatch aborts before any record changes, and columns beyond the
                    // last field are ignored.
                    if (cell.Value.ToString() != myxml.fields[k].name)
                    {
                        AjouteDebug("importDatabase not same field in " + celln + " excel=" + cell.Value + " in database:" + myxml.fields[k].name);
                        return null;
                    }
                    ch++;
                }

                // on va faire les lignes en sautant la premiÃ¨re
                for (int p = 2; ; p++)
                {
                    // on va prendre la premiÃ¨re cellule 
                    ch = 'A';
                    // on vÃ©rifie les autresq valeurs pour savoir s'il y a qqchse.
                    bool something = false;
                    // p is the 1-based sheet row, starting at 2 (row index p-1). The loop has no
                    // upper bound and stops at the first row whose mapped cells are all empty, so
                    // a blank row ends the import even if filled rows follow it.
                    for (int k = 2; k < myxml.fields.Count; k++)
                    {
                        celln = ch.ToString() + p.ToString();
                        var cell1 = worksheet.Cells[p - 1, k - 2];
                        string val1 = cell1.Value.ToString();
                        if (val1 != null && val1 != "")
                        {
                            something = true;
                            break;
                        }

                        ch++;
                    }

                    if (!something) break;

                    ch = 'A';

                    // on saute les deux premiÃ¨res colonnes, id et order.
                    for (int k = 2; k < myxml.fields.Count; k++)
                    {
                        celln = ch.ToString() + p.ToString();

                        var cell = worksheet.Cells[p - 1, k - 2];
                        string val = cell.Value.ToString();

                        // The id and order records are added once per row, at the first data
                        // column, which keeps every field's record list the same length. For
                        // example, when appending after ids up to 7, the first imported row gets
                        // id 8.
                        if (k == 2)
                        {
                            myRecord rr1 = new myRecord();
                            rr1.val = maxId.ToString();
                            myxml.fields[0].records.Add(rr1);
                            rr1 = new myRecord();
                            rr1.val = maxOrder.ToString();
                            myxml.fields[1].records.Add(rr1);

                            maxId++;
                            maxOrder++;
                        }
                        int id = 0;
                        // A cell such as "id=12;Paris" stores rr.id 12 and the value "Paris".
                        // Without a ';', the value keeps the text after "id=" and the id stays 0.
                        // A non-numeric id also stays 0, and rr.id is then left unset.
                        if (val.StartsWith("id="))
                        {
                            // on cherche le ';'
                            val = val.Substring(3);
                            int ii = val.IndexOf(';');
                            if (ii != -1)
                            {
                                string temp = val.Substring(0, ii);
                                val = val.Substring(ii + 1);
                                try
                                {
                                    id = Int32.Parse(temp);
                                }
                                catch
                                {
                                }

                            }

                        }

                        myRecord rr = new myRecord();
                        if (id != 0)
                        {
                            rr.id = id;
                        }
                        rr.val = val;
                        myxml.fields[k].records.Add(rr);

                        ch++;

                    }

                }


                // The file is saved only when at least one row exists. A replace that imported no
                // rows therefore leaves the file on disk untouched, yet still returns "OK".
                if (myxml.fields[0].records.Count > 0)
                {
                    myxml.saveMyXML(filename, false, false);
                }
                return "OK";

            }
            catch (Exception ex)
            {
                // Any exception is logged, and the method falls through to return null.
                AjouteDebug("ImportDatabaseToExcel Exception error:" + ex.Message.ToString());
            }
            return null;
        }


        /// <summary>
        /// Inserts rows, routed by el.type. Type 1 inserts into the group whose id is el.name, type
        /// 2 into a time block schedule, and any other type into the database XML file named by
        /// el.name. Returns an EmployeeList holding the inserted data, or null on failure.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public EmployeeList InsertOrderR(int databaseID, EmployeeList el)
        {
            try
            {
                AjouteDebug("InsertOrderR name=" + el.name);
                myViewBag v = getViewBag(true);
                if (v == null) return null;

                if (el.type == 1)
                {
                    // Types 1 and 2 use only the first employee in the list. A non-numeric name
                    // makes Int32.Parse throw, which the outer catch turns into a null return.
                    EmployeeList el1 = new EmployeeList();

                    el1.name = el.name;
                    el1.type = el.type;
                    el1.employees.Add(el.employees[0]);
                    int groupID = Int32.Parse(el.name);

                    el = new EmployeeList();
                    el.employees.Add(insertDatasFromGroup1(v, groupID, el1.employees[0]));

                    return el;
                }

                if (el.type == 2)
                {
                    // on va ajouter la ligne
                    int timeBlockId = 0;
                    // "timeblockId:42" becomes 42 and is then negated to -42, while a plain "42"
                    // stays 42. The prefixed form is therefore passed to insertDatasInSchedule as
                    // a negative number.
                    if (el.name.StartsWith("timeblockId:"))
                    {
                        el.name = el.name.Substring(12);
                        timeBlockId = Int32.Parse(el.name);
                        timeBlockId = -timeBlockId;
                    }
                    else
                    {
                        timeBlockId = Int32.Parse(el.name);
                    }

                    Employee temp = insertDatasInSchedule(v, timeBlockId, el.employees[0]);
                    el = new EmployeeList();
                    el.employees.Add(temp);

                    return el;
                }

                // Trailing slashes are trimmed and transString is applied before the access check
                // and before the path is built.
                string name = el.name.TrimEnd(new char[] { '/' });
                name = transString(name, false);

                // on verifie si c'est pas un offDays 
                if (name.StartsWith("_misc\\offDays"))
                {
                    // On rajoute un ligne d'un coup faut pas de timeblockid;
                }
                else
                {
                    // on verifie qu'on a le droit d'accÃ©der au mÃ©dia
                    if (verifyIfUserCanAccessMedia(v, name + ".xml", 5, true, null, false) == null)
                    {
                        return null;
                    }
                }
                // Names under _misc\offDays skip the access check. All other names must pass
                // verifyIfUserCanAccessMedia on name + ".xml" before this path is reached.
                string fnameComplete = mediasDir + "\\misc\\Databases\\" + name + ".xml";
                fnameComplete = sanitizeFilename(fnameComplete);

                // replaceMode and ePLVMode are set on the incoming list before it is handed to
                // insertDatasFromTable3, which returns the list passed back to the caller.
                el.replaceMode = true;
                el.ePLVMode = false;
                el = insertDatasFromTable3(fnameComplete, el, name, databaseID);
                // Parent modification dates are refreshed after the insert; updateLastModifiedDate
                // does nothing when databaseID is 0 or negative.
                updateLastModifiedDate(v, databaseID);


                AjouteDebug("End InsertOrderR name=" + name);
                return el;

            }
            catch (Exception ex)
            {
                AjouteDebug("InsertOrderR Exception error:" + ex.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Walks up the parent chain through each item's level field and refreshes the modification
        /// dates of the ancestors only, not of the database item itself. For example, database 50
        /// at level 10, item 10 at level 3 and item 3 at level 0 gives the list [10, 3].
        /// </summary>
        private void updateLastModifiedDate(myViewBag v, int databaseId)
        {
            try
            {
                if (databaseId > 0)
                {
                    MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseId);
                    if (mi == null)
                    {
                        AjouteDebug("updateLastModifiedDate mi=null for databaseId=" + databaseId);
                        return;
                    }
                    int level = mi.level;
                    List<MediaItems> localList = new List<MediaItems>();
                    while (level != 0)
                    {
                        mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level);
                        if (mi == null) break;
                        // The walk stops at level 0, at a missing item, or at an item whose level
                        // points to itself; a self-pointing item is not added to the list.
                        if (mi.level == level) break;
                        level = mi.level;
                        localList.Add(mi);
                    }
                    // A database that sits directly at the top level yields an empty list, and no
                    // update call is made.
                    if (localList.Count > 0)
                    {
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateLastModifiedDate(localList);
                    }
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("updateLastModifiedDate Exception error:" + ex.Message.ToString());
            }
        }
    }
}
