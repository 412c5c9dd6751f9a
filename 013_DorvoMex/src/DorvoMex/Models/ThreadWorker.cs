using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using QuaviZo.booking;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// What the booking pages share across requests: the booking engine in web mode (one per
    /// local folder), the booking data it has written, and the mail sent with the stored token.
    /// </summary>
    public class ThreadWorker
    {
        private static readonly object _syncLock = new object();
        private static ThreadWorker instance;
        private Dictionary<string, object> engines = new Dictionary<string, object>();

        public static ThreadWorker Instance
        {
            get
            {
                lock (_syncLock)
                {
                    if (instance == null) instance = new ThreadWorker();
                    return instance;
                }
            }
        }

        /// <summary>
        /// The TVTools folder of the application (configuration BraraLinDir).
        /// </summary>
        private static string getTVToolsDir()
        {
            configuration c = HttpContext.Current?.Application["Configuration"] as configuration;
            return c == null ? "" : c.BraraLinDir;
        }

        /// <summary>
        /// The booking engine in web mode (mode 1) over localDir, made once per folder (a
        /// bookingSystem, an internal type of the core, hence object here).
        /// </summary>
        internal object getBookingSystem(string localDir)
        {
            lock (_syncLock)
            {
                object bs;
                if (!engines.TryGetValue(localDir, out bs) || bs == null)
                {
                    bs = new bookingSystem(getTVToolsDir(), localDir, 1);
                    engines[localDir] = bs;
                }
                return bs;
            }
        }

        /// <summary>
        /// The booking element whose file name (without extension) is reservationName, or whose
        /// id is n for "ID:n".
        /// </summary>
        internal TVTBookingElt findBookingElt(object engine, string reservationName)
        {
            bookingSystem bs = (bookingSystem)engine;
            if (bs == null || bs.p == null || bs.p.TVTBookingElts == null) return null;
            int id = 0;
            if (reservationName.StartsWith("ID:")) int.TryParse(reservationName.Substring(3), out id);
            foreach (TVTBookingElt t in bs.p.TVTBookingElts)
            {
                if (id != 0 && t.idBElt == id) return t;
                if (id == 0 && string.Equals(Path.GetFileNameWithoutExtension(t.filename.Replace('\\', '/')), reservationName, StringComparison.OrdinalIgnoreCase)) return t;
            }
            return null;
        }

        /// <summary>
        /// "ID:n" → the file name (without extension) of booking element n; the name itself when
        /// no element has that id.
        /// </summary>
        public string getBookingFilenameFromID(string reservationName)
        {
            foreach (object bs in new List<object>(engines.Values))
            {
                TVTBookingElt t = findBookingElt(bs, reservationName);
                if (t != null) return Path.GetFileNameWithoutExtension(t.filename.Replace('\\', '/'));
            }
            return reservationName;
        }

        /// <summary>
        /// The booking data of building batimentId of the booking element reservationName: the
        /// room files written by the booking engine under TVToolsDir\misc\booking. Null when the
        /// element or the building is unknown.
        /// </summary>
        public RDV loadDatas(string reservationName, int batimentId, string localDir)
        {
            bookingSystem bs = (bookingSystem)getBookingSystem(localDir);
            TVTBookingElt be = findBookingElt(bs, reservationName);
            if (be == null) return null;
            Batiment bat = null;
            foreach (Batiment b in be.Batiments)
            {
                if (b.id == batimentId || (batimentId == 0 && bat == null)) bat = b;
            }
            if (bat == null) return null;
            RDV rdv = new RDV();
            rdv.Be = be;
            rdv.bat = bat;
            DateTime now = DateTime.Now;
            rdv.startDate = new DateTime(now.Year, now.Month, now.Day);
            rdv.endDate = rdv.startDate.AddDays(be.nbreJours > 0 ? be.nbreJours : 1);
            string dir = bs.myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\";
            foreach (Room r in bat.Rooms)
            {
                string f = dir + r.id.ToString() + ".xml";
                if (!File.Exists(f)) continue;
                TVTBooking tb = new TVTBooking().load(f);
                if (tb == null) continue;
                rdv.roomBookings[r.id] = tb;
                if (tb.lastModified > rdv.lastModified) rdv.lastModified = tb.lastModified;
                if (tb.startDate != DateTime.MinValue && tb.startDate < rdv.startDate) rdv.startDate = tb.startDate;
                if (tb.endDate > rdv.endDate) rdv.endDate = tb.endDate;
            }
            return rdv;
        }

        /// <summary>
        /// Sends a mail through the Exchange web service of the mailbox whose access token is in
        /// tokenFilename (EWS CreateItem, SendOnly; URL from the TVT_EWS_URL setting). Returns "OK"
        /// or "error: ...".
        /// </summary>
        public async Task<string> mySendMail(string tokenFilename, string braralinDir, string emails, string subject, string body, string attachement, string titleAttachment = "", bool html = false, int typeMessageHTML = 0)
        {
            try
            {
                string token = File.ReadAllText(tokenFilename).Trim();
                string url = Environment.GetEnvironmentVariable("TVT_EWS_URL");
                if (string.IsNullOrEmpty(url)) url = "https://outlook.office365.com/EWS/Exchange.asmx";
                StringBuilder to = new StringBuilder();
                foreach (string m in emails.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    to.Append("<t:Mailbox><t:EmailAddress>" + SecurityElement(m.Trim()) + "</t:EmailAddress></t:Mailbox>");
                }
                string att = "";
                if (!string.IsNullOrEmpty(attachement) && File.Exists(attachement))
                {
                    string name = titleAttachment != "" ? titleAttachment : Path.GetFileName(attachement);
                    att = "<t:Attachments><t:FileAttachment><t:Name>" + SecurityElement(name) + "</t:Name><t:Content>" +
                        Convert.ToBase64String(File.ReadAllBytes(attachement)) + "</t:Content></t:FileAttachment></t:Attachments>";
                }
                string soap = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                    "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\" xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\">" +
                    "<soap:Header><t:RequestServerVersion Version=\"Exchange2013\"/></soap:Header><soap:Body>" +
                    "<m:CreateItem MessageDisposition=\"SendOnly\"><m:Items><t:Message>" +
                    "<t:Subject>" + SecurityElement(subject) + "</t:Subject>" +
                    "<t:Body BodyType=\"" + (html ? "HTML" : "Text") + "\">" + SecurityElement(body) + "</t:Body>" + att +
                    "<t:ToRecipients>" + to.ToString() + "</t:ToRecipients>" +
                    "</t:Message></m:Items></m:CreateItem></soap:Body></soap:Envelope>";
                using (HttpClient client = new HttpClient())
                {
                    HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, url);
                    req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    req.Content = new StringContent(soap, Encoding.UTF8, "text/xml");
                    HttpResponseMessage resp = await client.SendAsync(req);
                    string answer = await resp.Content.ReadAsStringAsync();
                    if (!resp.IsSuccessStatusCode || !answer.Contains("ResponseClass=\"Success\""))
                    {
                        myViewBag.AjouteDebug("ThreadWorker mySendMail error: " + (int)resp.StatusCode + " " + answer);
                        return "error: " + (int)resp.StatusCode;
                    }
                }
                return "OK";
            }
            catch (Exception e)
            {
                myViewBag.AjouteDebug("ThreadWorker mySendMail Exception: " + e.Message);
                return "error: " + e.Message;
            }
        }

        private static string SecurityElement(string s)
        {
            return System.Security.SecurityElement.Escape(s ?? "");
        }
    }
}
