using System.Collections.Generic;
using System.Web.Mvc;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.ComponentModel.DataAnnotations;
using DevExpress.Web.Mvc;

using DevExpress.Web;
using TVTUploader.Models;
using System.Net.Http;
using System.Text;
using System.Web.Routing;
using System.IO;

namespace TVTUploader.Controllers {
    public class HomeController : Controller {
        /// <summary>
        /// One instance for the whole application; FileManagerPartial sets its folders from the
        /// session's TVTClass before each render.
        /// </summary>
        public static HomeControllerFileManagerSettings fms = new HomeControllerFileManagerSettings();
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Answers a push notification in the Exchange Web Services message format with
        /// SubscriptionStatus OK, which keeps the subscription going. The body is only logged.
        /// </summary>
        public ActionResult exchange(string parameters) {
            AjouteDebug("exchange=" + parameters);
            try {
                string eventXml = new StreamReader(Request.InputStream).ReadToEnd();
                AjouteDebug("exchange1=" + eventXml);
                string decoded = HttpUtility.UrlDecode(eventXml);

                AjouteDebug("exchange2=" + decoded);
                string subscriptionStatus = "OK";
                string xmlResponse = string.Empty;
                xmlResponse += "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope\"><soap:Body><SendNotificationResult xmlns=\"http://schemas.microsoft.com/exchange/services/2006/messages\"><SubscriptionStatus>" + subscriptionStatus + "</SubscriptionStatus></SendNotificationResult></soap:Body></soap:Envelope>";
                var response = new HttpResponseMessage
                {
                    Content = new StringContent(xmlResponse, System.Text.Encoding.UTF8, "text/xml")
                };

                return Content(xmlResponse, "text/xml", System.Text.Encoding.UTF8);
            }
            catch (Exception e) {
                AjouteDebug("exchange exception=" + e.Message);
            }
            // MVC runs a null ActionResult as an empty response, so any failure gives the caller
            // an empty body.
            return (null);
        }


        /// <summary>
        /// URL-safe Base64: '+' and '/' become '-' and '_', and the '=' padding becomes a trailing
        /// count digit. "ab" gives "YWI=" in Base64 and "YWI1" here.
        /// </summary>
        public static string Base64ForUrlEncode(string str)
{
    Byte[] encbuff = System.Text.Encoding.UTF8.GetBytes(str);
    return HttpServerUtility.UrlTokenEncode(encbuff);
}
public static string Base64ForUrlDecode(string str)
{
    Byte[] decbuff = HttpServerUtility.UrlTokenDecode(str);
    return System.Text.Encoding.UTF8.GetString(decbuff);
}

        /// <summary>
        /// The file is opened and closed for each message. Any failure, such as a missing folder,
        /// is swallowed so logging never breaks a request.
        /// </summary>
        void AjouteDebug(string mes) {
            try {
                string fileName = @"C:\tvtools\TVTUploader\log.txt";
                StreamWriter sw;

                if (System.IO.File.Exists(fileName)) {
                    sw = System.IO.File.AppendText(fileName);
                }
                else {
                    sw = System.IO.File.CreateText(fileName);
                }
                // Write the message
                sw.WriteLine(System.DateTime.Now.ToString() + ":" + mes);

                // Close the file
                sw.Flush();
                sw.Close();
            }
            catch {

            }
        }
        /// <summary>
        /// A missing token gives an empty response.
        /// </summary>
        public ActionResult Uploader(string parameters) {
            if (parameters == null || parameters == "")
                return (null);

            try {
                string mes = "";

                // A token that fails to decode or decrypt leaves mes empty. It then matches
                // neither prefix and ends on the session view.
                try {
                    mes = CryptorEngine.Decrypt(Base64ForUrlDecode(parameters), true);
                }
                catch { }
                AjouteDebug("decryptedText=" + mes);
                // The decrypted token is comma-separated. This form needs exactly four parts, the
                // third being what authenticateSuite checks.
                if (mes.StartsWith("TVTools")) {
                    List<string> myParam = mes.Split(',').ToList();
                    if (myParam.Count == 4 && myParam[2] != "" && myParam[2] != null) {
                        TVTClass m = new TVTClass();

                        AjouteDebug("Uploader P1 " + myParam[2]);
                        if (m != null) {
                            Session["TVTClassObject"] = m;
                            if (m.authenticateSuite(myParam[2])) {
                                return View();
                            }
                        }
                        else {
                            AjouteDebug("m is null!");
                        }
                    }
                }
                else if (mes.StartsWith("VTVools")) {
                    List<string> myParam = mes.Split(',').ToList();
                    // This form needs exactly five parts. The fifth must be an integer level, or
                    // int.Parse throws and the catch below returns an empty response instead of
                    // the session view.
                    if (myParam.Count == 5 && myParam[4] != "" && myParam[4] != null) {
                        AjouteDebug("Uploader connexion tiers pour " + myParam[2] + " email=" + myParam[3] + " level=" + myParam[4]);

                        TVTClass m = new TVTClass();
                        int level = int.Parse(myParam[4]);
                        AjouteDebug("Uploader P1 " + myParam[2]);
                        if (m != null) {
                            Session["TVTClassObject"] = m;
                            if (m.authenticateSuite1(myParam[2], myParam[3], level)) {
                                return View();
                            }
                        }
                        else {
                            AjouteDebug("m is null!");
                        }
                    }
                }
                // Unknown prefixes, wrong part counts and failed authentication all end here.
                return View("session");
            }
            catch (Exception e) {
                AjouteDebug("Uploader exception=" + e.Message);
                }
            return (null);
        }

        [ValidateInput(false)]
        public ActionResult FileManagerPartial() {
            // Needs the TVTClass that Uploader or SchedulerController stored under
            // "TVTClassObject"; without it the session view is shown.
            TVTClass m = Session["TVTClassObject"] as TVTClass;

            if (m != null) {
                HomeController.fms.RootFolder = m.RootFolder;
                HomeController.fms.httpFolder = m.httpFolder;
                AjouteDebug("m.RootFolder=" + m.RootFolder + " m.httpFolder=" + m.httpFolder);
                return PartialView("_FileManagerPartial", HomeController.fms);
            }
            return View("session");
        }

        public ActionResult ContinueSession() {
            AjouteDebug("!!!! ContinueSession !!!!");
            return new EmptyResult();
        }
        public ActionResult session() {
            return View("session");
        }

        public FileStreamResult FileManagerPartialDownload() {
            TVTClass m = Session["TVTClassObject"] as TVTClass;

            if (m != null) {
                string rootFolder = m.RootFolder;
                AjouteDebug("FileManagerPartialDownload " + m.RootFolder);

                // Downloads are resolved against the session's own RootFolder.
                return FileManagerExtension.DownloadFiles(HomeControllerFileManagerSettings.CreateFileManagerDownloadSettings(), m.RootFolder);
            }
            return (null);
        }

        [HttpPost]
        public ActionResult sendCreateThumbnails(string fileNames, string directory) {
            AjouteDebug("sendCreateThumbnails filenames=" + fileNames + " directory=" + directory);
            TVTClass m = Session["TVTClassObject"] as TVTClass;
            if (m != null) {
                m.sendCreateThumbnails(fileNames, directory);
            }

            return (null);
        }
    }
}
