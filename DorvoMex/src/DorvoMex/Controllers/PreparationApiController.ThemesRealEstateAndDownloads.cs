/*
 * Serves a client's media and real-estate data by mapping the file names it sends to local paths,
 * and reads back or stores the files and thumbnails at those paths. The endpoints register a
 * weather town, load theme XML, list real-estate agencies and ads, count PDF pages, serve files or
 * thumbnails with caching headers and accept uploaded thumbnails. Most endpoints first call
 * getViewBag(false) and give up with null, an error string or a 404 when it returns null. Incoming
 * names are matched by prefix (TVTCloud:, c:\tvtools\, TVTSlide:, tvtslideURL) to local
 * directories, then passed through sanitizeFilename before any file access. connectToOtherCloud
 * must run before downloadFileMethod so the latter gets a bearer token, which is the order
 * testDownload uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using System.Data;
using System.Transactions;
using System.Xml.Serialization;
using System.ServiceProcess;
using System.Web;
using Google.Apis.Drive.v2;
using System.Data.SqlServerCe;
using QuaviZo.sources;
using System.Collections.Concurrent;
using QuaviZo.Helper;
using DorvoMex.Models;
using DorvoMex.Helper;
using System.ComponentModel.DataAnnotations;
using Microsoft.Identity.Client;
using System.Net.Http.Formatting;
using System.Drawing;
using System.Drawing.Imaging;
using static Google.Apis.Drive.v2.ChildrenResource.ListRequest;
using Google.Authenticator;
using DevExpress.Pdf;
using System.Web.UI;
using System.IO;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Hands the town to addNewTownInWantedMeteo and answers "OK" once that call returns, or
        /// "not OK" when there is no view bag.
        /// </summary>
        [Authorize]
        [System.Web.Http.HttpPost]
        public string verifyMeteoTown(string town)
        {

            myViewBag v = getViewBag(false);
            if (v == null)
            {
                AjouteDebug("verifyMeteoTown viewbag is null");
                return "not OK";
            }

            addNewTownInWantedMeteo(v, town);

            return "OK";
        }

        /// <summary>
        /// Loads a theme file from mediasDir\misc\webaccessThemes by name and returns whatever the
        /// theme's load method produces, or null when the view bag, the name or the file is missing
        /// or invalid.
        /// </summary>
        [Authorize]
        [System.Web.Http.HttpPost]
        public headTVTTheme getTheme(string theme)
        {
            myViewBag v = getViewBag(false);
            if (v == null)
            {
                AjouteDebug("getRealEstateAgencies viewbag is null");
                return null;
            }
            string fileName = mediasDir + "misc/webaccessThemes/" + theme;
            // A name that climbs out of the themes folder is refused: "../x" resolves to
            // mediasDir\misc\x, which does not start with the themes root, so null is returned.
            if (!isPathUnderDirectory(mediasDir + "misc/webaccessThemes/", fileName))
            {
                AjouteDebug("getTheme bad theme name " + theme);
                return null;
            }
            if (System.IO.File.Exists(fileName) )
            {
                headTVTTheme res = new headTVTTheme();
               // The caller receives load's return value rather than the fresh instance, so a
               // failed load yields null.
               return res.load(fileName);
            }
           
            return null;
        }

        /// <summary>
        /// Reads immoList.xml from the folder held in webAccessS5 and returns its elts list, or
        /// null on any missing setting, file or load failure.
        /// </summary>
        [Authorize]
        [System.Web.Http.HttpGet]
        public IEnumerable<immoListElt> getRealEstateAgencies()
        {
            myViewBag v = getViewBag(false);
            if (v == null)
            {
                AjouteDebug("getRealEstateAgencies viewbag is null");
                return null;
            }

            // Both settings must be present: an empty folder or a webAccessval2 of 0 disables the
            // real-estate endpoints.
            if (v.tvtUser.webAccessS5 == "" || v.tvtUser.webAccessval2 == 0)
            {
                AjouteDebug("getRealEstateAgencies bad config");
                return null;
            }

            string fileName = v.tvtUser.webAccessS5 + "\\immoList.xml";
            if (!System.IO.File.Exists(fileName))
            {
                AjouteDebug("getRealEstateAgencies cannot find " + fileName);
                return null;
            }

            immoList immos = new immoList();
            immos = immos.load(fileName);
            if (immos == null)
            {
                AjouteDebug("getRealEstateAgencies cannot load " + fileName);
                return null;
            }
            return immos.elts;
        }

        /// <summary>
        /// Returns the ad items from agency\immospiAndroid.xml under the configured folder, or null
        /// at the first failing step.
        /// </summary>
        [Authorize]
        [System.Web.Http.HttpGet]
        public IEnumerable<tvtoolsSeLogerItem> getRealEstateAds(string agency)
        {
            myViewBag v = getViewBag(false);
            if (v == null)
            {
                AjouteDebug("getRealEstateAds viewbag is null");
                return null;
            }

            if (v.tvtUser.webAccessS5 == "" || v.tvtUser.webAccessval2 == 0)
            {
                AjouteDebug("getRealEstateAds bad config");
                return null;
            }

            string fileName = v.tvtUser.webAccessS5 + "\\" + agency + "\\immospiAndroid.xml";
            // The agency string comes from the client, so a value such as "..\other" would leave
            // webAccessS5 and is rejected here before the file is touched.
            if (!isPathUnderDirectory(v.tvtUser.webAccessS5, fileName))
            {
                AjouteDebug("getRealEstateAds bad agency " + agency);
                return null;
            }
            if (!System.IO.File.Exists(fileName))
            {
                AjouteDebug("getRealEstateAds find " + fileName);
                return null;
            }
            AjouteDebug("getRealEstateAds load " + fileName);

            tvtoolsSeLoger im = new tvtoolsSeLoger();
            im = im.load(fileName);
            if (im == null)
            {
                AjouteDebug("getRealEstateAds cannot load " + fileName);
                return null;
            }
            // im.error is logged even on success so the loader's own diagnostics show up next to
            // the file name.
            AjouteDebug("getRealEstateAds load error= "+ im.error);

            return im.Items;
        }

        /// <summary>
        /// Counts the pages of a PDF named by the client and returns -1 when the file cannot be
        /// found or any step throws. The first matching prefix decides the mapping. If no prefix
        /// matches, fileNameLocal stays empty, sanitizeFilename returns "", File.Exists fails and
        /// -1 comes back.
        /// </summary>
        [Authorize]
        [System.Web.Http.HttpGet]
        public int getPdfCount(string fileName)
        {
            try
            {
                string local = "";
                string fileNameLocal = "";
                bool found = false;
                fileName = fileName.Replace("TELREVEXCloud:", "TVTCloud:"); // the listing's spelling of the same cloud
                
                if (fileName.StartsWith("TVTCloud:/Medias/", StringComparison.InvariantCultureIgnoreCase))
                {
                    fileNameLocal = getLocalPath(mediasDir, fileName);
                    found = true;
                }
                if (!found && fileName.StartsWith("c:\\tvtools\\", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only "c:\tvtools" is cut off, so the leading backslash survives:
                    // "c:\tvtools\medias\a.pdf" becomes mediasDir + "\medias\a.pdf".
                    fileNameLocal = mediasDir + fileName.Substring("c:\\tvtools".Length);
                    found = true;
                }
                if (!found && fileName.StartsWith("TVTSlide:", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Example: "TVTSlide:deck/a%20b.pdf" becomes tvtslideDir + "deck\a b.pdf" once
                    // slashes and %20 are converted.
                    local = fileName.Replace("TVTSlide:", tvtslideDir);
                    local = local.Replace("/", "\\");
                    fileNameLocal = local.Replace("%20", " ");
                    found = true;
                }
                // The found flag makes the branches mutually exclusive, so a name that also starts
                // with tvtslideURL is handled only by the first branch that matched.
                if (!found && fileName.StartsWith(tvtslideURL, StringComparison.InvariantCultureIgnoreCase))
                {
                    local = fileName.Replace(tvtslideURL, tvtslideDir);
                    local = local.Replace("/", "\\");
                    fileNameLocal = local.Replace("%20", " ");
                    found = true;
                }
                
                // Mapped paths still go through sanitizeFilename, so invalid characters and ".."
                // are removed from every segment before the file is opened.
                fileNameLocal = sanitizeFilename(fileNameLocal);

                 if (!System.IO.File.Exists(fileNameLocal))
                {
                    AjouteDebug("getPdfCount: local file not found " + fileNameLocal);
                    return -1;
                }
                AjouteDebug("getPdfCount: local file " + fileNameLocal);
                using (DevExpress.Pdf.PdfDocumentProcessor processor = new DevExpress.Pdf.PdfDocumentProcessor())
                {
                    processor.LoadDocument(fileNameLocal, true);
                    int count = processor.Document.Pages.Count;
                    AjouteDebug("getPdfCount: count= " + count);
                    return count;
                }
            } catch (Exception e)
            {
                AjouteDebug("getPdfCount error: " + e.Message);
            }
            
            return -1;
        }
        /// <summary>
        /// Tells whether path resolves to a location strictly inside baseDir, comparing without
        /// regard to case. Both arguments are resolved with GetFullPath, so ".." segments are
        /// applied before the comparison. Exactly one separator is appended to the root, so "C:\m"
        /// does not accept "C:\mx\f" and does not accept "C:\m" itself. Any exception, for example
        /// from invalid path characters, counts as outside.
        /// </summary>
        private static bool isPathUnderDirectory(string baseDir, string path)
        {
            try
            {
                // TrimEnd removes both kinds of separator so that a base given with or without a
                // trailing slash yields the same root.
                string root = Path.GetFullPath(baseDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rewrites a path to backslash form, with %20 turned into spaces, empty segments dropped,
        /// invalid characters replaced by '_' and every ".." removed from each segment. Example:
        /// "C:/a//b/c%20d.pdf" becomes "C:\a\b\c d.pdf". Without a drive letter the leading
        /// backslash is dropped, except on platforms whose separator is '/'. Null or empty input
        /// gives "", and so does any exception.
        /// </summary>
        public string sanitizeFilename(string source)
        {
            try
            {
                // Tout mettre au meme format et supprimer les doublons de \
                if (string.IsNullOrEmpty(source))
                    return string.Empty;
                string fileName = source.Replace("/", "\\").Replace("%20", " ");

                // Vérifie si le chemin commence par un lecteur (par ex. "C:")
                bool hasDriveLetter = fileName.Length > 1 && char.IsLetter(fileName[0]) && fileName[1] == ':';
                string driveLetter = "";
                string remainingPath = fileName;

                // The drive prefix is split off before the per-segment pass because on Windows ':'
                // is an invalid file-name character and would otherwise become "C_".
                if (hasDriveLetter)
                {
                    driveLetter = fileName.Substring(0, 2);
                    remainingPath = fileName.Substring(2);
                }

                // Séparer les répertoires et les fichiers
                string[] parts = remainingPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length; i++)
                {
                    // on saute si c'est un repertoire vide
                    if (string.IsNullOrEmpty(parts[i])) { continue; }


                    // Remplacer tous les caractères non valides par un caractère inoffensif comme "_"
                    char[] invalidChars = Path.GetInvalidFileNameChars();
                    // On Windows this set includes ':', '*', '?', '"', '<', '>', '|' and control
                    // characters, so "a:b?.jpg" becomes "a_b_.jpg".
                    parts[i] = new string(parts[i].Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());

                    // Supprimer les ".." non autorisés
                    parts[i] = parts[i].Replace("..", "");
                }

                // Reconstruire le chemin
                string sanitizedPath = string.Join("\\", parts);
                // sous Mono (séparateur /) un chemin absolu commence par \ : il le garde comme un lecteur
                if (hasDriveLetter || (Path.DirectorySeparatorChar == '/' && remainingPath.StartsWith("\\")))
                {
                    // With no drive letter this adds only a leading backslash: on Mono "/var/m/x"
                    // comes back as "\var\m\x".
                    sanitizedPath = driveLetter + "\\" + sanitizedPath;
                }
                return sanitizedPath;
            } catch (Exception )
            {
                return "";
            }
        }

        /// <summary>
        /// Logs in to another cloud listed in TVToolsDir\coffres.xml and returns that cloud's
        /// credential with its token filled in, or null. A missing file, an empty list or an
        /// unknown cloud name returns null without setting error. A null deserialized reply or an
        /// exception sets error before returning null.
        /// </summary>
        public coffreCredential connectToOtherCloud(myViewBag v, string cloud, ref string error)
        {
            try
            {
                // lire le fichier des coffres
                string fileName = TVToolsDir + "\\coffres.xml";
                if (!System.IO.File.Exists(fileName))
                {
                    AjouteDebug("connectToOtherCloud Error1");
                    return null;
                }
                coffreCredentialsHead coffres = new coffreCredentialsHead();
                coffres = coffres.load(fileName);
                if (coffres == null || coffres.coffres == null || coffres.coffres.Count == 0)
                {
                    AjouteDebug("connectToOtherCloud Error2");
                    return null;
                }

                // chercher le cloud voulu
                coffreCredential coffre = null;
                // The name comparison is exact and case-sensitive, and the first entry with the
                // requested name wins when names are duplicated.
                for (int i = 0; i < coffres.coffres.Count; i++)
                {
                    if (coffres.coffres[i].name == cloud)
                    {
                        coffre = coffres.coffres[i];
                        break;
                    }

                }

                if (coffre == null)
                {
                    AjouteDebug("connectToOtherCloud Error3");
                    return null;
                }

                // connecter le veveloppeur
                System.Net.WebRequest request = System.Net.WebRequest.Create(coffre.url + "/LoginS");

                // preparer la requete
                request.ContentType = "application/json";
                request.Headers[HttpRequestHeader.AcceptEncoding] = "UTF-8";
                request.Headers[HttpRequestHeader.ContentEncoding] = "UTF-8";

                // specifier le retour des donnees en json
                request.Headers["x-li-format"] = "json";

                // specifier le type de requete post
                request.Method = "POST";

                // preparer les donnees a fournire pour le login
                string command;
                // The login body carries the stored user and password in the command1 and command2
                // fields posted to url + "/LoginS".
                command = "{command1: '" + coffre.user + "', command2: '" + coffre.password + "'}";

                // attendre le basculement des donnees
                using (StreamWriter swJSONPayload = new StreamWriter(request.GetRequestStream()))
                {
                    swJSONPayload.Write(command.ToString());
                    swJSONPayload.Flush();
                    swJSONPayload.Close();
                    swJSONPayload.Dispose();
                }
                // attendre la reponse...
                System.Net.WebResponse response = request.GetResponse();
                System.IO.Stream responseStream = response.GetResponseStream();
                System.IO.StreamReader Reader = new System.IO.StreamReader(responseStream, System.Text.Encoding.UTF8);

                string sReturning = Reader.ReadToEnd();
                Reader.Close();
                webApiToken wa = new webApiToken();

                // interpreter le resultat en JSON
                wa = Newtonsoft.Json.JsonConvert.DeserializeObject<webApiToken>(sReturning);
                if (wa != null)
                {
                    string token = wa.Token;
                    // The credential is returned with whatever Token the reply held, and the
                    // caller later passes it to downloadFileMethod as the bearer token.
                    coffre.token = token;
                    return coffre;
                } else
                {
                    error = "cannot get token";
                }

            }
            catch (Exception e)
            {
                AjouteDebug("sendCommandToWebaccess catch error: " + e.Message);
                error = e.Message;
            }
            return null;
        }
        /// <summary>
        /// Sends a request with the given HTTP method, adds a bearer header when a token is given,
        /// and streams the response body into FilePath. FileMode.Create overwrites any existing
        /// file. Returns the number of bytes written, or 0 on any failure. A file created before an
        /// exception is left on disk while 0 is reported.
        /// </summary>
        public long downloadFileMethod(string Method, string URL, string FilePath, string token)
        {
            long bytesWritten = 0;
            System.Net.WebResponse objResponse = null;
            System.IO.BinaryReader readStream = null;
            System.IO.FileStream fileToWrite = null;

            try
            {
                AjouteDebug("downloadFileWithGetMethod URL=" + URL + " FilePath=" + FilePath);
                System.Net.WebRequest request = System.Net.WebRequest.Create(URL);
                request.Method = Method;
                if (token != null && token != "" )
                    request.Headers["Authorization"] = "Bearer " + token;
                
                request.ContentType = "application/octet-stream";

            
                objResponse = request.GetResponse();
                if (objResponse == null)
                {
                    AjouteDebug("downloadFileWithGetMethod objResponse is null");
                    return 0;
                }
                System.IO.Stream responseStream = 
                    objResponse.GetResponseStream();
                if (responseStream == null)
                {
                    AjouteDebug("downloadFileWithGetMethod ResponseStream is null");
                    return 0;
                }

                AjouteDebug("downloadFileWithGetMethod length=" + objResponse.ContentLength);

                // The buffer matches the announced length when the server gives one: a
                // ContentLength of 5,000,000 gives a single 5 MB buffer, while -1 (unknown) falls
                // back to 81920 bytes.
                byte[] buffer= new byte[objResponse.ContentLength > 0 ? objResponse.ContentLength : 81920];
                AjouteDebug("downloadFileWithGetMethod P1");

                readStream =
                new System.IO.BinaryReader(responseStream);
                AjouteDebug("downloadFileWithGetMethod P2");

                if (readStream == null)
                {
                    AjouteDebug("downloadFileWithGetMethod readStream  is null");
                    return 0;
                }

                AjouteDebug("downloadFileWithGetMethod P3");
                fileToWrite =
                new System.IO.FileStream(FilePath, System.IO.FileMode.Create,
                System.IO.FileAccess.Write);
                if (fileToWrite == null)
                {
                    AjouteDebug("downloadFileWithGetMethod fileToWrite is null");
                    return 0;
                }

                // read the data for length of the stream and write 
                // it into the file until it reaches the end of the stream
                int bytesReaded=0;
                int _bytesWritten = 0;
                bool res = false;                

                while (!res)
                {
                    // Read can return fewer bytes than requested, so the loop keeps accumulating
                    // until the stream ends or the announced length is reached.
                    bytesReaded = readStream.Read(buffer, 0, buffer.Length);
                    if (bytesReaded <= 0)
                        break;
                   
                    fileToWrite.Write(buffer, 0, bytesReaded);
                    _bytesWritten += bytesReaded;
                    // With an unknown ContentLength of -1 this test never matches, and only a
                    // zero-byte read ends the loop.
                    if (_bytesWritten == objResponse.ContentLength)
                    {
                        res = true;
                    }
                }

                fileToWrite.Close();
                bytesWritten = _bytesWritten;
            }

            catch (Exception e)
            {
                bytesWritten = 0;
                AjouteDebug("downloadFileWithGetMethod Exception error:" + e.Message);
            }
            finally
            {
                // The finally block closes again for paths that return early or throw; closing an
                // already closed stream has no further effect.
                if (fileToWrite != null) fileToWrite.Close();
                if (readStream != null) readStream.Close();
                if (objResponse != null) objResponse.Close();
                AjouteDebug("downloadFileWithGetMethod bytesWritten=" + bytesWritten);
            }

            return bytesWritten;
        }

        /// <summary>
        /// Logs in to the "prod7" cloud and downloads one fixed file through that cloud's getFile2
        /// route into c:\temp\1.png. The byte count returned by downloadFileMethod is not checked.
        /// The endpoint answers "" unless an exception escapes, in which case it answers "error:"
        /// plus the message.
        /// </summary>
        [Authorize]
        [System.Web.Http.HttpPost]
        public string testDownload(myViewBag v)
        {
            try
            {
                AjouteDebug("testDownload ");
                string error = "";
                string cloud = "prod7";
                coffreCredential cc =connectToOtherCloud(v, cloud, ref error);
                AjouteDebug("testDownload cc=" + cc);
                if (cc != null)
                {
                    // downloader un media dans ce cloud
                    string token = cc.token;
                    string URL = cc.url + "/getFile2?fileName=TVTCloud:/medias/videos/demo/1.png&thumb=false&nocache=false";

                    string filePath = "c:\\temp\\1.png";
                    downloadFileMethod ("GET",URL, filePath, token);
             
                } else
                {
                    AjouteDebug("cannot get token from " + cloud);
                }
            } catch (Exception e)
            {
                AjouteDebug("testDownload catch error: " + e.Message);
                return "error:" + e.Message;
            }

            return "";
        }

        /// <summary>
        /// Serves a file, or its thumbnail, named by a prefixed client path. Unrecognized prefixes
        /// get a 404 with "not Authorized". With modeBis the file is copied under mediasDir\bis and
        /// a text locator is returned instead of the bytes. Files other than .json, .xml and .txt
        /// get ETag, Last-Modified and a one-day public cache unless nocache is set. Any exception
        /// becomes a plain 404.
        /// </summary>
        [Authorize]
        [System.Web.Http.HttpGet]
        public HttpResponseMessage getFile2(string fileName, bool thumb, bool nocache = false, bool modeBis =false)
        {
            try
            {
                string filePath = "";
                string filePathtest = "";

                bool logFound = false;
                fileName = fileName.Replace("TELREVEXCloud:", "TVTCloud:"); // the listing's spelling of the same cloud

                // A name such as "TVTCloud:(x)rest" is rewritten to "TVTCloud:/rest" and marked as
                // recognized, so the later prefix branches are skipped.
                if (fileName.StartsWith("TVTCloud:(", StringComparison.InvariantCultureIgnoreCase))
                {
                    int index = fileName.IndexOf(')');
                    if (index != -1 )
                    {
                        fileName = "TVTCloud:/" + fileName.Substring(index + 1);
                        logFound = true;
                    }
                }

                if (!logFound && fileName.StartsWith("TVTCloud:Medias/", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Example: "TVTCloud:Medias/videos/a%20b.mp4" gives filePathtest = mediasDir +
                    // "\videos\a b.mp4". Only filePathtest, with %20 decoded, is used from here
                    // on.
                    filePath = mediasDir + "\\" + fileName.Substring("TVTCloud:Medias/".Length);

                    filePath = filePath.Replace("/", "\\");
                    filePathtest = filePath.Replace("%20", " ");
                    logFound = true;
                }
                if (!logFound && fileName.StartsWith("TVTCloud:/Medias/", StringComparison.InvariantCultureIgnoreCase))
                {
                    filePath = mediasDir + "\\" + fileName.Substring("TVTCloud:/Medias/".Length);

                    filePath = filePath.Replace("/", "\\");
                    filePathtest = filePath.Replace("%20", " ");
                    logFound = true;
                }

                if (!logFound && fileName.StartsWith("c:\\tvtools\\", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Unlike the other branches this sets only filePathtest, keeping the backslash
                    // that follows "c:\tvtools".
                    filePathtest = mediasDir + fileName.Substring("c:\\tvtools".Length);
                    logFound = true;
                }

                if (!logFound && fileName.StartsWith("TVTSlide:", StringComparison.InvariantCultureIgnoreCase))
                {
                    filePath = fileName.Replace("TVTSlide:", tvtslideDir);
                    filePath = filePath.Replace("/", "\\");
                    filePathtest = filePath.Replace("%20", " ");
                    logFound = true;
                }
                if (!logFound && fileName.StartsWith(tvtslideURL, StringComparison.InvariantCultureIgnoreCase))
                {
                    filePath = fileName.Replace(tvtslideURL, tvtslideDir);
                    filePath = filePath.Replace("/", "\\");
                    filePathtest = filePath.Replace("%20", " ");
                    logFound = true;
                }


                if (!logFound)
                {
                    AjouteDebug("getFile2 not authorized for " + fileName);
                    return Request.CreateResponse(HttpStatusCode.NotFound, "not Authorized");
                }

                filePathtest = sanitizeFilename(filePathtest);

                // Thumbnail lookup tries three candidates in turn: the video thumbnail name, the
                // directory thumbnail name, then, for .xml entries, a jpg in a temp folder next to
                // the file. It answers 404 when none exists.
                if (thumb)
                {
                    AjouteDebug("getFile2: ask thumbnail1=" + filePathtest);

                    string thumbnail = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteVideoTempName(filePathtest);
                    AjouteDebug("getFile2: ask thumbnail=" + filePathtest);

                    // regarder si le thumbnail existe
                    if (!System.IO.File.Exists(thumbnail))
                    {
                        AjouteDebug("getFile2: ask thumbnail2 " + thumbnail);

                        // si non, verifier que le directory existe
                        thumbnail = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteVideoDirTempName(filePathtest);
                        if (!System.IO.File.Exists(thumbnail))
                        {
                            AjouteDebug("getFile2: ask thumbnail3" + thumbnail);

                            // si non, regarder si c'est un directory
                            if (System.IO.Path.GetExtension(filePathtest) == ".xml")
                            {
                                // regarder si c'est un directory avec .xml;
                                string filePath1 = filePathtest.Replace(".xml", "");
                                AjouteDebug("getFile2: ask thumbnail4 filePath =" + filePath1);

                                // create dirName\temp\filename.jpg


                                string thumbDir = "";
                                int iRep = filePath1.LastIndexOf('\\');
                                // Example: "D:\m\videos\show.xml" gives sousRepertoire
                                // "D:\m\videos\temp" and thumbDir "D:\m\videos\temp\show.jpg".
                                // This is the same temp folder where sendThumbnailForMedia places
                                // directory thumbnails. A path with no backslash makes Substring
                                // throw, which ends in the 404 after the outer catch.
                                string sousRepertoire = filePath1.Substring(0, iRep);
                                sousRepertoire += "\\temp";
                                thumbDir = sousRepertoire + "\\" + filePath1.Substring(iRep+1);
                                thumbDir += ".jpg";
                                AjouteDebug("getFile2: ask thumbnail4 filePath =" + thumbDir);

                                if (System.IO.File.Exists(thumbDir))
                                {
                                    thumbnail = thumbDir;
                                } else
                                {
                                    return Request.CreateResponse(HttpStatusCode.NotFound, "File not found.");
                                }
                            } else
                            {
                                return Request.CreateResponse(HttpStatusCode.NotFound, "File not found.");
                            }
                        }
                    }
                    // From here on the thumbnail path replaces the requested file, so the copy,
                    // read and cache headers all apply to the thumbnail.
                    filePathtest = thumbnail;
                    AjouteDebug("getFile2: ask thumbnail=" + filePathtest);

                } else
                {
                    // regarder si le fichier existe

                    if (!System.IO.File.Exists(filePathtest))
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "File not found.");
                    }
                }

                var stream = new HttpResponseMessage(HttpStatusCode.OK);

                if (modeBis)
                {
                    // create a temporary copy
                    Guid g = Guid.NewGuid();
                    string guidString = g.ToString();
                    // Only the last group of the GUID is kept as the copy's name: "…-3f2a9c1b7d4e"
                    // gives "3f2a9c1b7d4e", and the source extension is appended.
                    int iRep = guidString.LastIndexOf('-');
                    if (iRep != -1)
                    {
                        guidString = guidString.Substring(iRep + 1);
                    }

                    // A view bag is required only in this branch; without one the request gets a
                    // 404 even though the file exists.
                    myViewBag v = getViewBag(false);
                    if (v != null)
                    {
                        string s = mediasDir + "bis\\" + guidString + Path.GetExtension(filePathtest);
                        creeTousDirectory(s);
                        System.IO.File.Copy(filePathtest, s, true);

                        // The reply is a text/plain locator built from mediasURL + "bis/" and the
                        // generated name, not the file content.
                        s = mediasURL + "bis/" + guidString + Path.GetExtension(filePathtest);
                        s=s.Replace("/", "\\");
                        s = s.Replace("%20", " ");
                        stream.Content = new StringContent(s);
                        stream.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                    } else
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "not found");
                    }
                } else
                {
                    // The whole file is loaded into memory and sent as application/octet-stream.
                    byte[] dirInfo = System.IO.File.ReadAllBytes(filePathtest);
                    if (dirInfo == null)
                        throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);

                    stream.Content = new ByteArrayContent(dirInfo);
                    stream.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                }
                // On ajoute Etag pour eviter de fournir une image en boucle
                string ext = System.IO.Path.GetExtension(filePathtest);
                // Text-like extensions and nocache requests get no validators or cache lifetime,
                // so clients fetch them again each time. The comparison is case-sensitive, so
                // ".JSON" is cached.
                if (ext == ".json" || ext == ".xml" || ext == ".txt" || nocache)
                {

                } else
                {
                    System.IO.FileInfo fBuf = new FileInfo(filePathtest);
                    // ETag and Last-Modified both come from the served file's last write time, and
                    // MaxAge is one day.
                    stream.Headers.ETag = new EntityTagHeaderValue("\"" + fBuf.LastWriteTime.ToLongTimeString() + "\"");
                    try
                    {
                        // A failure to set Last-Modified is logged and ignored so the file is
                        // still served.
                        stream.Content.Headers.LastModified = fBuf.LastWriteTime;
                    }
                    catch (Exception)
                    {
                        AjouteDebug("getFile2 !!!!!!!!!!!");
                    }
                    stream.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
                    {
                        Public = true,
                        MaxAge = new TimeSpan(1, 0, 0, 0)
                    };
                }

                // CORS headers are added only to this success response; the early 404 replies are
                // returned without them.
                AddCorsHeaders(stream);
                return stream;
            }
            catch (Exception e)
            {
                AjouteDebug("getFile2 for " + fileName + " error: " + e.Message);
            }
            // Any exception in the body is logged with the requested name and surfaces as a 404.
            throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Asks the QuaviZo thumbnail provider for a thumbnail of the saved image with a 256 by 256
        /// limit and writes it over the same file, as PNG when the extension is ".png" and as JPEG
        /// otherwise. Errors are logged and swallowed, so a failure leaves the uploaded bytes as
        /// they were.
        /// </summary>
        private void verifieTailleThumbnail(string thumbname) 
        {
            try
            {
                // verifier la taille de l'image avant de l'enregistrer
                int iTailleMax = 256;
                
                Bitmap b;
                
                b = QuaviZo.Helper.WindowsThumbnailProvider.GetThumbnail(
                        thumbname, iTailleMax, iTailleMax,
                        QuaviZo.Helper.ThumbnailOptions.None);
                string ext = Path.GetExtension(thumbname);
                if (ext == ".png")
                {
                    b.Save(thumbname, ImageFormat.Png);
                } else
                {
                    b.Save(thumbname, ImageFormat.Jpeg);
                }
                b.Dispose();
            } catch (Exception e)
            {
                AjouteDebug("createMediaItemAndBuildThumbnail Exception error:" + e.Message.ToString());

            }
            return;
        }


        /// <summary>
        /// Stores or removes the thumbnail of the media item thumb.id after checking that the user
        /// may access it. It first works out the png and jpg thumbnail names and updates the item's
        /// flags and modified dates. It then deletes both old files. Unless this is a delete
        /// request, it decodes the data URL and writes the new file. Returns "" on success or an
        /// "error:" string.
        /// </summary>
        [Authorize]
        [System.Web.Http.HttpPost]
        public string sendThumbnailForMedia(TVTThumbnail thumb)
        {

            try
            {
                if (thumb == null)
                {
                    AjouteDebug("sendThumbnailForMedia thumb is null");
                    return "error:thumb is null";
                }

                if (thumb.id <= 0)
                {
                    AjouteDebug("sendThumbnailForMedia id is null");
                    return "error:databaseName is null or empty";
                }


                if (thumb.base64 == null || thumb.base64 == "")
                {
                    AjouteDebug("sendThumbnailForMedia base64 is null or empty!");
                    return "error:base64 is null or empty!";

                }

                myViewBag v = getViewBag(false);
                if (v == null)
                    return "error: viewbag not found";
                // recuperer le nom du media
                string origName = getFullMediaItemName1(v, thumb.id, "");

                origName = origName.TrimEnd('\\');

                AjouteDebug("sendThumbnailForMedia origName=" + origName);
                //Vérifier que l'utilisateur a les autorisations sur le media
                if (verifyIfUserCanAccessMedia(v, origName, 0, true, null, true) == null)
                {
                    // not authorized
                    AjouteDebug("sendThumbnailForMedia not authorized for ID=" + thumb.id + " name=" + origName);

                    return "error: not authorized";
                }

                // le mettre dans le directory videos
                string sousRepImage = origName;
                string fileTmp = mediasDir + "\\" + "videos\\" + sousRepImage;

                // Sanitizing collapses doubled separators and strips ".." from the stored name
                // before thumbnail paths are derived from it.
                fileTmp = sanitizeFilename(fileTmp);

                string thumbname="";
                string thumbnailJPG = "";

                // recuperer le media
                MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, thumb.id);
                
                // Directories are named after themselves: "clients\shop" gives
                // "...\videos\clients\temp\shop.png". Files keep their extension in the name, so
                // "clients\a.mp4" gives "...\videos\clients\temp\a_mp4.png" and does not collide
                // with a.mov.
                if (thumb.dirType == 1)
                {
                    thumbname = Path.GetDirectoryName(fileTmp) + "\\temp\\" + Path.GetFileNameWithoutExtension(sousRepImage) + ".png";
                    thumbnailJPG = thumbname.Replace(".png", ".jpg");


                    if (mi != null)
                    {
                        // putArgument is called before var5 is read, and faitArgument before the
                        // item is saved with updateModifsMediaItems.
                        mi.putArgument();
                        if (thumb.delete == 1)
                        {
                            // Bit value 2 of var5 is cleared on delete and set otherwise. The
                            // tests stop it from being subtracted or added twice: var5 3 becomes 1
                            // on delete, var5 1 becomes 3 on upload, and var5 3 stays 3 on a
                            // repeated upload.
                            if ((mi.var5  & 2) == 2)
                            {
                                // remove token
                                mi.var5 -= 2;
                                mi.faitArgument();
                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(mi, 0);

                            }
                        }
                        else
                        {
                            if (!((mi.var5 & 2) == 2))
                            {
                                // add token
                                mi.var5 += 2;
                                mi.faitArgument();
                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(mi, 0);
                            }
                        }

                        AjouteDebug("sendThumbnailForMedia directory detected mi.var5=" + mi.var5+" thumbname="+thumbname);
                        // Directories pass mi.compteur to updateLastModifiedDateForDirectory,
                        // while files pass mi.level.
                        updateLastModifiedDateForDirectory(v, mi.compteur, DateTime.Now, true);
                   }

                } else
                {
                    // propager la date de mise a jour aux sous repertoires

                    if (mi != null)
                    {
                        updateLastModifiedDateForDirectory(v, mi.level, DateTime.Now, true);
                    }


                    string ext = Path.GetExtension(sousRepImage);
                    if ( ext.StartsWith("."))
                    {
                        ext = ext.Substring(1);
                    }
                    thumbname = Path.GetDirectoryName(fileTmp) + "\\temp\\" + Path.GetFileNameWithoutExtension(sousRepImage)+ "_"+ ext + ".png";
                    thumbnailJPG = thumbname.Replace(".png", ".jpg");
                }
                try
                {
                    // Both old variants are removed so that a png upload replaces an older jpg and
                    // the reverse. File.Delete does not throw for a missing file, and other
                    // failures are ignored here.
                    System.IO.File.Delete(thumbname);
                }
                catch
                {
                }
                try
                {
                    System.IO.File.Delete(thumbnailJPG);
                }
                catch
                {
                }


                // A delete request stops after removing the files, once the flag and dates are
                // updated.
                if (thumb.delete == 1)
                    return "";

                AjouteDebug("sendThumbnailForMedia thumb=" + thumbname + " thumbjpg="+ thumbnailJPG);
                creeTousDirectory(thumbname);

                byte[] res = null;
                try
                {
                    // "data:image/png;base64," is 22 characters, so Substring(22) leaves only the
                    // base64 payload. Invalid base64 throws FormatException, which the inner catch
                    // turns into "error:" plus the message.
                    if (thumb.base64.StartsWith("data:image/png;base64,"))
                    {
                        thumb.base64 = thumb.base64.Substring(22);
                        res = Convert.FromBase64String(thumb.base64);
                        if (res != null)
                        {
                            System.IO.File.WriteAllBytes(thumbname, res);
                            AjouteDebug("sendThumbnail2 OK to save file "+ thumbname + " for " + res.Length);
                            
                            verifieTailleThumbnail(thumbname);
                            return "";
                        }
                        else
                        {
                            AjouteDebug("sendThumbnailForMedia cannot convert base64 string!");
                            return "error: cannot convert base64 string!";
                        }
                    }
                    else if (thumb.base64.StartsWith("data:image/jpg;base64,") ||
                             thumb.base64.StartsWith("data:image/jpeg;base64,")
                        ) {
                        // The "jpeg" prefix is one character longer (23) than "jpg" (22). Either
                        // form is written to the .jpg name and then passed through
                        // verifieTailleThumbnail.
                        if (thumb.base64.StartsWith("data:image/jpeg;base64,"))
                        {
                            thumb.base64 = thumb.base64.Substring(23);
                        }
                        else
                        {
                            thumb.base64 = thumb.base64.Substring(22);
                        }
                        res = Convert.FromBase64String(thumb.base64);
                        if (res != null)
                        {
                           
                            System.IO.File.WriteAllBytes(thumbnailJPG, res);
                            verifieTailleThumbnail(thumbnailJPG);

                            AjouteDebug("sendThumbnailForMedia OK2 to save file");
                            return "";
                        }
                        else
                        {
                            AjouteDebug("sendThumbnailForMedia cannot convert base64 string!");
                            return "error: cannot convert base64 string!";
                        }
                    }
                    // reponse ne sait pas generer de vignette
                    else if (thumb.base64.StartsWith("error"))
                    {
                        // A client that reports "error" instead of an image gets
                        // mediasDir\defaultThumb.jpg copied over the .png thumbnail name.
                        string defaultThumbnail = mediasDir+ "\\defaultThumb.jpg";
                        // copier l'image par defaut
                        System.IO.File.Copy(defaultThumbnail, thumbname, true);
                        return "";
                      
                    } 
                    else
                    {
                        // Any other payload is logged in full and rejected, with no file written.
                        AjouteDebug("sendThumbnailForMedia string not start with base64 command");
                        AjouteDebug (thumb.base64);
                        return "error:string not start with base64 command";
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("sendThumbnailForMedia  filename=" + thumbname + " exception= " + e.Message);
                    return "error:" + e.Message;
                }

            }
            catch (Exception e)
            {
                AjouteDebug("sendThumbnailForMedia error: " + e.Message);
                return "error:" + e.Message;
            }
        }
    }
}
