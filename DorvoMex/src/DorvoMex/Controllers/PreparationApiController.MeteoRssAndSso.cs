    /*
     * Serves the authorized Web API endpoints for weather town search, RSS feed lists, weather
     * town groups, widget parameters and a JSON settings file, and holds the private helpers that
     * other parts of the controller call: a condition log, chunked upload appending, temp-file
     * cleanup, symmetric string encryption, and several single sign-on checks. Most endpoints
     * resolve a viewbag first and return null when it is missing. They report failures only
     * through AjouteDebug, so callers see null or 0 rather than an exception. Each sign-on path
     * first confirms the person against an outside source (a Microsoft Graph group, a Google
     * directory group, ADFS claims, or a name prefix for AD). It then returns the stored user with
     * that email if one exists, or builds one with createUserFromOtherUser from a template user
     * found by its name prefix. Files are located relative to the shared mediasDir and TVToolsDir
     * folders.
     */
    using System;
    using System.Net.Http;
    using System.Web.Http;
    using QuaviZo.Helper;
    using System.Collections.Generic;
    using DorvoMex.Models;
    using System.Linq;
    using System.IO;
    using System.Net;
    using System.Net.Mail;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using QuaviZo.sources;
    using System.ServiceProcess;
    using Microsoft.Graph.Auth;
    using Microsoft.Identity.Client;
    using Google.Apis.Auth.OAuth2;
    using System.Security.Cryptography;
    using System.Net.Http.Headers;
    using System.Web;
    using Newtonsoft.Json;
    using QuaviZo.booking;

    namespace DorvoMex.Controllers
    {

        public partial class PreparationApiController : ApiController
        {

            /// <summary>
            /// Appends one line to misc\logdbs\logCond.txt under mediasDir, creating the file on
            /// first use; any I/O failure goes only to AjouteDebug, so the caller never sees it.
            /// </summary>
            private void saveLogForCondition(myViewBag v, String before, String after)
            {
                try
                {
                    String fileName = mediasDir + "\\" + "misc\\logdbs\\logCond.txt";
                    System.IO.StreamWriter file;
                    if (File.Exists(fileName))
                    {
                        file = File.AppendText(fileName);
                    }
                    else
                    {
                        file = File.CreateText(fileName);
                    }
                    // The timestamp uses server local time in the current culture's format, so the
                    // date part can itself contain colons (for example "12:30:05"); split a line
                    // on the last two colons, not the first.
                    file.WriteLine(DateTime.Now.ToString() + ":" + before + ":" + after);
                    file.Flush();
                    file.Close();

                }
                catch (Exception ex)
                {
                    AjouteDebug("saveLogForCondition: exception:" + ex.Message);
                }
            }


            private void saveLogForMDB(myViewBag v, myXML res, String filename, String name, String reason, TVTUser u, String cond = "")
            {
            }

            /// <summary>
            /// Reads App_Data/facebook.json and deserializes it into FacebookData; there is no
            /// catch here, so a missing file or malformed JSON reaches the caller as an error
            /// response.
            /// </summary>
            [System.Web.Http.Authorize]
            [HttpGet]
            public FacebookData getFacebookData()
            {
                String filePath = HttpContext.Current.Server.MapPath("~/App_Data/facebook.json");
                String json = System.IO.File.ReadAllText(filePath);
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                return serializer.Deserialize<FacebookData>(json);
            }

            /// <summary>
            /// Writes the whole FacebookData object back to the same file getFacebookData reads and
            /// returns 1 on success or 0 on any exception.
            /// </summary>
            [System.Web.Http.Authorize]
            [HttpPost]
            public int setFacebookData(FacebookData data)
            {

                try
                {

                    String filePath = HttpContext.Current.Server.MapPath("~/App_Data/facebook.json");
                    String json = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(data);
                    // CreateText truncates an existing file, so the stored settings are replaced
                    // in full, not merged with what was there.
                    using (var tw = System.IO.File.CreateText(filePath)) tw.Write(json);
                    return 1;
                }
                catch (Exception)
                {
                     return 0;
                }
            }

            /// <summary>
            /// Looks up places matching the typed town through the weather provider's location
            /// search and maps each hit to a meteoSearchResult with name, region, country and
            /// weather link. It returns null when there is no viewbag, no answer or an early
            /// failure.
            /// </summary>
            [System.Web.Http.Authorize]
            [HttpGet]
            public IEnumerable<meteoSearchResult> getMeteoTown(String town)
            {
                AjouteDebug("getMeteoTown town=" + town);
                List<meteoSearchResult> res = null;

                try
                {
                    myViewBag v = this.getViewBag(false);
                    if (v == null)
                    {
                        AjouteDebug("getMeteoTown no viewbag");
                        return null;
                    }
                    // The proxy from the viewbag, which may be null, is handed to SearchLocation
                    // so outbound calls follow the site's proxy settings.
                    WebProxy myProxy = getProxy(v);
                    if (myProxy != null)
                    {
                        AjouteDebug("getMeteoTown WebProxy non null");
                    }

                    PremiumAPI db = new PremiumAPI();
                    String urlLink = "http://api2.worldweatheronline.com/premium/v1/";
                    String key = "YOUR_WORLDWEATHERONLINE_API_KEY";

                    premium.locationsearch.LocationSearchInput lSI = new premium.locationsearch.LocationSearchInput();
                    lSI.query = town;
                    // Asks for at most five matches in JSON form, so the returned list has no more
                    // than five entries.
                    lSI.num_of_results = "5";
                    lSI.format = "JSON";

                    premium.locationsearch.LocationSearch lS = db.SearchLocation(urlLink, key, lSI, myProxy);
                    // Every level of the answer is null-checked; if any level is missing or the
                    // result list is empty, res stays null, so callers get null rather than an
                    // empty list.
                    if (lS != null && lS.search_API != null && lS.search_API.result != null && lS.search_API.result.Count > 0)
                    {
                        AjouteDebug("getMeteoTown count=" + lS.search_API.result.Count);
                        res = new List<meteoSearchResult>();
                        for (int i = 0; i < lS.search_API.result.Count; i++)
                        {
                            meteoSearchResult a = new meteoSearchResult();
                            premium.locationsearch.Result r = lS.search_API.result[i];                            
                            // Each field takes only the first value of its list; when a list is
                            // missing or empty the property keeps its default, and the entry is
                            // still added.
                            if (r.areaName != null && r.areaName.Count > 0)
                            {
                                a.Name = r.areaName[0].value;
                            }
                            if (r.region != null && r.region.Count > 0)
                            {
                                a.Region = r.region[0].value;
                            }
                            if (r.country != null && r.country.Count > 0)
                            {
                                a.Country = r.country[0].value;
                            }
                            if (r.weatherUrl != null && r.weatherUrl.Count > 0)
                            {
                                a.Link = r.weatherUrl[0].value;
                            }
                            res.Add(a);
                        }

                    }
                    else
                    {
                        AjouteDebug("getMeteoTown no answer");
                    }
                }
                catch (Exception ex)
                {
                    // An exception is only logged, and whatever res holds is returned: null if the
                    // failure came before the loop, or a partly filled list if it came during it.
                    if (ex.Message != null) AjouteDebug("getMeteoTown error:" + ex.Message);
                }
                return res;
            }

            /// <summary>
            /// Runs the same viewbag and proxy checks as getMeteoTown and logs them; every path
            /// through the shown body returns null.
            /// </summary>
            [System.Web.Http.Authorize]
            [HttpGet]
            public IEnumerable<meteoSearchResult> getTrainTown(String town)
            {
                AjouteDebug("getTrainTown town=" + town);
                List<meteoSearchResult> res = null;

                try
                {
                    myViewBag v = this.getViewBag(false);
                    if (v == null)
                    {
                        AjouteDebug("getTrainTown no viewbag");
                        return null;
                    }
                    WebProxy myProxy = getProxy(v);
                    if (myProxy != null)
                    {
                        AjouteDebug("getTrainTown WebProxy non null");
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message != null) AjouteDebug("getTrainTown error:" + ex.Message);
                }
                return res;
            }

            /// <summary>
            /// Finds the widget parameter file that sits next to a design file and returns its
            /// parsed content as a one-element list, or null when the name is empty, the viewbag is
            /// missing, the path falls outside mediasDir, or loading fails.
            /// </summary>
            [System.Web.Http.Authorize]
            [HttpGet]
            public IEnumerable<TVTWIDGETPARAMS> getMeteoParamsFromDesignName(String designName)
            {
                if (designName == null || designName == "")
                {
                    AjouteDebug("getMeteoParamsFromDesignName no designName!");
                    return null;
                }
                myViewBag v = this.getViewBag(false);
                if (v == null)
                {
                    AjouteDebug("getMeteoParamsFromDesignName no viewbag");
                    return null;
                }
                try
                {
                    // Maps the design path into the medias folder and swaps the extension, for
                    // example "c:\tvtools\designs\a.emi" becomes mediasDir +
                    // "\designs\a_widget.xml"; Replace is case-sensitive and acts on every
                    // occurrence.
                    String fileName = designName.Replace("c:\\tvtools", mediasDir);
                    fileName = fileName.Replace(".emi", "_widget.xml");
                    AjouteDebug("getMeteoParamsFromDesignName name=" + fileName + " designName=" + designName);
                    // The mapped path must pass isPathInsideFolder against mediasDir before
                    // anything is read; a design name without the c:\tvtools prefix is not
                    // rewritten and is checked as given.
                    if (!isPathInsideFolder(mediasDir, fileName))
                    {
                        AjouteDebug("getMeteoParamsFromDesignName name outside medias folder");
                        return null;
                    }
                    TVTWIDGETPARAMS res = new TVTWIDGETPARAMS();
                    // load returns the parsed object or null, and its result replaces the empty
                    // instance created just above.
                    res = res.load(fileName);
                    if (res != null)
                    {
                        AjouteDebug("getMeteoParamsFromDesignName loaded " + SerializeObject(res));
                        // Wrapped in a list only to match the IEnumerable return type; there is
                        // never more than one element.
                        List<TVTWIDGETPARAMS> res2 = new List<TVTWIDGETPARAMS>();
                        res2.Add(res);
                        return res2;
                    }
                    else
                    {
                        AjouteDebug("getMeteoParamsFromDesignName cannot load");
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message != null) AjouteDebug("getMeteoParamsFromDesignNam error:" + ex.Message);
                }
                return null;
            }

            /// <summary>
            /// Reads misc\rssDefinitionFile.xml through the helper and keeps the feeds whose zip2
            /// flag is set. It then keeps those matching the requested type and returns their name
            /// and URL, sorted.
            /// </summary>
            [System.Web.Http.Authorize]
            [HttpGet]
            public IEnumerable<meteoSearchResult> getRSSList(int type = 7)
            {
                /* type=8 -> fibres else Actualites */
                myViewBag v = this.getViewBag(true);
                if (v == null) return null;

                try
                {
                    String answer = v.myTVTHelper.loadFile("misc\\rssDefinitionFile.xml", 0, false, 1);
                    // An empty answer from loadFile means no definition file content, and the
                    // method falls through to return null.
                    if (answer != "")
                    {
                        TVTRSS rssFile = null;
                        try
                        {
                            rssFile = new TVTRSS();
                            rssFile = (TVTRSS)v.myTVTHelper.TVT.DeserializeObjectString(answer, rssFile);
                            if (rssFile == null)
                            {
                                return null;
                            }
                            AjouteDebug("getRSSList whole count=" + rssFile.elts.Count);
                            TVTRSS rssFile2 = new TVTRSS();
                            // Only entries with zip2 set are offered; if none remain, the method
                            // returns null instead of an empty list.
                            rssFile2.elts = rssFile.elts.Where(a => a.zip2).ToList();

                            if (rssFile2.elts == null || rssFile2.elts.Count == 0)
                            {
                                return null;
                            }

                            AjouteDebug("getRSSList count=" + rssFile2.elts.Count);
                            List<meteoSearchResult> res = new List<meteoSearchResult>();
                            for (int i = 0; i < rssFile2.elts.Count; i++)
                            {
                                Boolean ok = false;
                                // type 7 keeps feeds whose typeFlux is below 4 and type 8 keeps
                                // those equal to 4; any other type matches nothing and yields an
                                // empty list, not null.
                                if (type == 7 && rssFile2.elts[i].typeFlux < 4) ok = true;
                                if (type == 8 && rssFile2.elts[i].typeFlux == 4) ok = true;
                                if (ok)
                                {
                                    meteoSearchResult o = new meteoSearchResult();
                                    o.Link = rssFile2.elts[i].url;
                                    o.Name = rssFile2.elts[i].name;
                                    res.Add(o);
                                }

                            }
                            // Sort uses the default comparer of meteoSearchResult; an exception
                            // here is caught by the inner handler, after which the method returns
                            // null.
                            res.Sort();
                            return res;
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message != null) AjouteDebug("getRSSList error1:" + ex.Message);
                        }

                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message != null) AjouteDebug("getRSSList error:" + ex.Message);

                }
                return null;
            }

            /// <summary>
            /// Loads the wanted-weather XML, sorts its groups and returns them without their town
            /// lists, so the client receives only the group entries.
            /// </summary>
            [System.Web.Http.Authorize]
            [HttpGet]
            public IEnumerable<wantedGroup> getMeteoTownsGroups()
            {
                myViewBag v = this.getViewBag(true);
                if (v == null) { AjouteDebug("getMeteoTownsGroups no viewbag"); return null; }
                try
                {

                    // The copy under mediasDir\prive takes precedence; the scheduler folder under
                    // TVToolsDir is used only when that file does not exist.
                    String fileNameMeteoWanted = mediasDir + "\\prive\\wantedMeteo.xml";
                    if (!File.Exists(fileNameMeteoWanted))
                    {
                        fileNameMeteoWanted = TVToolsDir + "\\" + "prive\\dotnet\\TVTSchedulerScanner\\wantedMeteo.xml";
                    }
                    if (File.Exists(fileNameMeteoWanted))
                    {
                        // The file is read as UTF-8 in one piece before it is deserialized through
                        // the helper.
                        var fic = new StreamReader(fileNameMeteoWanted, System.Text.Encoding.UTF8);
                        String reading = fic.ReadToEnd();
                        fic.Close();
                        fic.Dispose();

                        wantedMeteo wM = new wantedMeteo();
                        wM = (wantedMeteo)v.myTVTHelper.TVT.DeserializeObjectString(reading, wM);
                        if (wM != null)
                        {
                            if (wM.groupList != null && wM.groupList.Count > 0)
                            {
                                // Sorting relies on the group type's own comparison, and clearing
                                // townList changes only this in-memory copy, never the file on
                                // disk.
                                wM.groupList.Sort();
                                for (int i = 0; i < wM.groupList.Count; i++)
                                {
                                    wM.groupList[i].townList = null;
                                }
                            }
                            // May return null or an empty list when the file defines no groups.
                            return wM.groupList;
                        }
                        else
                        {
                            AjouteDebug("getMeteoTownsGroups wM null!");
                        }
                    }
                    else
                    {
                        AjouteDebug("getMeteoTownsGroups cannot load " + fileNameMeteoWanted);
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message != null) AjouteDebug("getMeteoTownsGroups error:" + ex.Message);
                }
                return null;
            }


            /// <summary>
            /// Appends one uploaded chunk to the file at path and then enforces the size limit on
            /// the result.
            /// </summary>
            private void AppendContentToFile(string path, HttpPostedFile content)
            {
                using (var stream = new FileStream(path, FileMode.Append, FileAccess.Write))
                {
                    content.InputStream.CopyTo(stream);
                    // The check runs after the copy, so when it throws, the oversized data has
                    // already been appended; the caller must handle the exception and the partial
                    // file.
                    CheckMaxFileSize(stream);
                }
            }

            private void CheckMaxFileSize(FileStream stream)
            {
                // The limit applies to the whole file, earlier chunks included, at 1,000,000,000
                // bytes; for example, 600,000,000 bytes already on disk plus a 500,000,000-byte
                // chunk gives 1,100,000,000 and throws.
                if (stream.Length > 1000L * 1000L * 1000L) throw new Exception("File is too large");
            }

            /// <summary>
            /// Deletes *.tmp files in the folder whose last write is older than delay; a missing
            /// folder is a no-op.
            /// </summary>
            private void RemoveTempFilesAfterDelay(string path, TimeSpan delay)
            {
                var directory = new DirectoryInfo(path);
                if (directory.Exists)
                {
                    // With a one-hour delay, a file last written at 10:00 UTC is kept by calls
                    // before 11:00 UTC and deleted by the first call after.
                    foreach (var tempFile in directory.GetFiles("*.tmp").Where(f => f.LastWriteTimeUtc.Add(delay) < DateTime.UtcNow)) tempFile.Delete();
                }
            }




            /// <summary>
            /// Reverses EncryptStringToBytes. Every argument must be non-null and non-empty,
            /// otherwise ArgumentNullException is thrown, empty arrays included. A failure while
            /// decrypting does not throw; it returns the literal string "keyError", so callers must
            /// compare against that value. A key or IV of a size the algorithm rejects still throws
            /// when assigned, because that happens before the try.
            /// </summary>
            private static string DecryptStringFromBytes(byte[] cipherText, byte[] key, byte[] iv)
            {
                // Check arguments. 
                if (cipherText == null || cipherText.Length == 0)
                {
                    throw new ArgumentNullException("cipherText");
                }
                if (key == null || key.Length == 0)
                {
                    throw new ArgumentNullException("key");
                }
                if (iv == null || iv.Length == 0)
                {
                    throw new ArgumentNullException("iv");
                }

                // Declare the string used to hold 
                // the decrypted text. 
                string plaintext = null;

                // Create an RijndaelManaged object 
                // with the specified key and IV. 
                using (RijndaelManaged rijAlg = new RijndaelManaged())
                {
                    // Mode and padding must match those in EncryptStringToBytes, or valid
                    // ciphertext will not decrypt.
                    rijAlg.Mode = CipherMode.CBC;
                    rijAlg.Padding = PaddingMode.PKCS7;
                    rijAlg.FeedbackSize = 128;

                    rijAlg.Key = key;
                    rijAlg.IV = iv;

                    // Create a decryptor to perform the stream transform.
                    ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                    try
                    {
                        // Create the streams used for decryption. 
                        using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                        {
                            using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                            {
                                // Read the decrypted bytes from the decrypting stream 
                                // and place them in a string.
                                using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                                {
                                    // StreamReader decodes as UTF-8 by default, matching the UTF-8
                                    // written by the default StreamWriter in EncryptStringToBytes.
                                    plaintext = srDecrypt.ReadToEnd();
                                }
                            }
                        }
                    }
                    catch
                    {
                        // A wrong key or IV usually fails the PKCS7 padding check and lands here,
                        // as does corrupted ciphertext.
                        plaintext = "keyError";
                    }

                }

                return plaintext;
            }

            /// <summary>
            /// Encrypts the UTF-8 bytes of plainText with CBC and PKCS7 under the given key and IV
            /// and returns the ciphertext, or null if the stream work fails. The argument checks
            /// throw ArgumentNullException for null or empty input, and an unusable key size throws
            /// before the try.
            /// </summary>
            private static byte[] EncryptStringToBytes(string plainText, byte[] key, byte[] iv)
            {
                // Check arguments. 
                if (plainText == null || plainText.Length <= 0)
                {
                    throw new ArgumentNullException("plainText");
                }
                if (key == null || key.Length == 0)
                {
                    throw new ArgumentNullException("key");
                }
                if (iv == null || iv.Length == 0)
                {
                    throw new ArgumentNullException("iv");
                }

                // Create an RijndaelManaged object 
                // with the specified key and IV. 
                byte[] encrypted;
                using (RijndaelManaged rijAlg = new RijndaelManaged())
                {
                    rijAlg.Mode = CipherMode.CBC;
                    rijAlg.Padding = PaddingMode.PKCS7;
                    rijAlg.FeedbackSize = 128;

                    rijAlg.Key = key;
                    rijAlg.IV = iv;
                    
                    // Create an encryptor to perform the stream transform.
                    ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                    try
                    {
                        // Create the streams used for encryption.
                        using (MemoryStream msEncrypt = new MemoryStream())
                        {
                            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                            {
                                // Disposing the writer flushes it and closes csEncrypt, which
                                // writes the final padded block into msEncrypt.
                                using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                                {
                                    //Write all data to the stream.
                                    swEncrypt.Write(plainText);
                                }
                                // ToArray is read only after the writer's using block has ended;
                                // reading it earlier would miss the final block. MemoryStream
                                // still allows ToArray after it has been closed.
                                encrypted = msEncrypt.ToArray();
                            }
                        }
                    }
                    catch
                    {
                        // Returning null instead of throwing means callers must check the result
                        // before using it.
                        encrypted = null;
                    }

                }

                // Return the encrypted bytes from the memory stream. 
                return encrypted;
            }


            /// <summary>
            /// Uses a Microsoft template user: getUsersAsync checks whether the email belongs to
            /// the group stored on that template. On success it returns the stored user with that
            /// email, or a new one cloned from the template. Any failure or non-membership returns
            /// null.
            /// </summary>
            private async Task<TVTUser> validateUserOffice365SSO1(helper myTVTHelper, String EmailToValidate, String userName, TVTUser user, List<TVTUser> userl)
            {
                AjouteDebug("validateUserOffice365SSO1 name=" + user.Name);
                try
                {
                    AjouteDebug("validateUserOffice365SSO1 Pa");

                    try
                    {
                        // The template supplies tenant, application id and secret, and its
                        // MicrosoftAuthority field is passed as the group id to check.
                        var result = await getUsersAsync(user.MicrosoftTenant, user.MicrosoftAppId, user.MicrosoftAppSecret, user.MicrosoftAuthority, EmailToValidate);
                        if (!result.ok)
                        {
                            AjouteDebug("operation failed. Reason: " + result.message);
                            return null;
                        }
                        // Only one group id is asked about, so a one-element answer means the
                        // email is a member; an empty list means it is not.
                        if (result.usersList != null && result.usersList.Count==1)
                        {
                            AjouteDebug("Success: " + EmailToValidate + " is member of group with id=" + user.MicrosoftAuthority);
                        }
                        else
                        {
                            AjouteDebug("No Success: " + EmailToValidate + " is NOT member of group with id="+ user.MicrosoftAuthority);
                            return null;
                        }
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("operation failed. Exception: " + e.Message);
                        return null;
                    }

                    AjouteDebug("validateUserOffice365SSO1 " + EmailToValidate + " is member of Microsoft group id= " + user.MicrosoftAuthority);
                    // Look if the user who wants to connect already exists in the TVTools Database
                    TVTUser tvtUser = myTVTHelper.TVT.tvtEVW.getTVTUserSQL(EmailToValidate, 0, 0);
                    if (tvtUser != null)
                    {
                        AjouteDebug("validateUserOffice365SSO1 user is existing in TVTools Database");
                        return tvtUser;
                    }
                    // The zero argument is passed the same way in every sign-on path shown here.
                    TVTUser newTVTUser = this.createUserFromOtherUser(myTVTHelper, user, EmailToValidate, userName, userl, 0);
                    if (newTVTUser == null)
                    {
                        AjouteDebug("validateUserOffice365SSO1 cannot create user");
                    }
                    else
                    {
                        AjouteDebug("validateUserOffice365SSO1 new user created");
                    }
                    return newTVTUser;
                }
                catch (Exception e)
                {
                    AjouteDebug("validateUserOffice365SSO1 Exception error:" + e.Message.ToString());
                }
                return null;
            }



            /// <summary>
            /// Uses a Google template user: it authorizes against the Google directory with a
            /// stored token, asks whether the email is a member of the group named by the
            /// template's email, and then returns the stored user with that email or a clone of the
            /// template. Any failure returns null.
            /// </summary>
            private TVTUser validateUserGSuiteSSO1(helper myTVTHelper, String EmailToValidate, String userName, TVTUser user, List<TVTUser> userl)
            {
                AjouteDebug("validateUserGSuiteSSO1 name=" + user.Name);
                try
                {
                    AjouteDebug("validateUserGSuiteSSO1 Pa");

                    // The template's webAccessS3 value is passed to StoredResponse, which backs
                    // the data store used to save and reuse the OAuth token.
                    string s3StorameFileName = user.webAccessS3;

                    var s3Storage = new StoredResponse(s3StorameFileName);
                    // .Result blocks until authorization completes. The "user" key selects the
                    // token inside the data store, and the scopes cover email and read-only group
                    // membership.
                    var cred1 = GoogleWebAuthorizationBroker.AuthorizeAsync(
         new ClientSecrets { ClientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com", ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET" },
         new[] { "email", Google.Apis.Admin.Directory.directory_v1.DirectoryService.Scope.AdminDirectoryGroupMemberReadonly },
         "user",
         CancellationToken.None,
         new SavedDataStore(s3Storage)).Result;

                    var service = new Google.Apis.Admin.Directory.directory_v1.DirectoryService(new Google.Apis.Services.BaseClientService.Initializer()
                    {
                        HttpClientInitializer = cred1,
                        ApplicationName = "TVTools",
                    });

                    // HasMember takes the group key first and the member second, so the template's
                    // email identifies the group and EmailToValidate is the person tested; Execute
                    // runs synchronously.
                    var result4 = service.Members.HasMember(user.email, EmailToValidate).Execute();
                    

                    if (result4 == null)
                    {
                        AjouteDebug("validateUserGSuiteSSO1 cannot get membership of user");
                        return null;

                    }
                    else
                    {
                        // A null response is rejected above, and an IsMember of false rejects the
                        // login here; otherwise the flow continues to the user lookup.
                        if (result4.IsMember != null && result4.IsMember==false)
                        {
                            AjouteDebug("validateUserGSuiteSSO1 " + EmailToValidate + " is NOT member of GSuite group " + user.email);
                            return null;
                        }
                    }

                    AjouteDebug("validateUserGSuiteSSO1 " + EmailToValidate + " is member of GSuite group " + user.email);
                    // Look if the user who wants to connect already exists in the TVTools Database
                    TVTUser tvtUser = myTVTHelper.TVT.tvtEVW.getTVTUserSQL(EmailToValidate, 0, 0);
                    if (tvtUser != null)
                    {
                        AjouteDebug("validateUserGSuiteSSO1 user is existing in TVTools Database");
                        return tvtUser;
                    }
                    TVTUser newTVTUser = this.createUserFromOtherUser(myTVTHelper, user, EmailToValidate, userName, userl, 0);
                    if (newTVTUser == null)
                    {
                        AjouteDebug("validateUserGSuiteSSO1 cannot create user");
                    }
                    else
                    {
                        AjouteDebug("validateUserGSuiteSSO1 new user created");
                    }
                    return newTVTUser; 
                }
                catch (Exception e)
                {
                    AjouteDebug("validateUserGSuiteSSO1 Exception error:" + e.Message.ToString());
                }
                return null;
            }


            /// <summary>
            /// Collects, depth-first, the counter of every folder entry (dirType 1) below level id,
            /// adding each parent before its children. For example, if level 10 holds folder 12 and
            /// folder 12 holds folder 15, res gains 12 then 15, but not 10 itself.
            /// </summary>
            private void getDatabaseLevelsAccessibleByModerator(myViewBag v, int id, ref List<int> res)
            {
                List<MediaItems> lstMI = null;
                lstMI = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID,id);

                if (lstMI != null && lstMI.Count > 0)
                {
                    for (int i = 0; i < lstMI.Count; i++)
                    {
                        if (lstMI[i].dirType == 1)
                        {
                            res.Add(lstMI[i].compteur);
                            getDatabaseLevelsAccessibleByModerator(v, lstMI[i].compteur, ref res);
                        }
                    }
                }
            }

            /// <summary>
            /// Entry point for Google sign-on: it checks the user name and email format, then tries
            /// each template whose name starts with "_GSuite_", in the order the database returns
            /// them. The first template that validates the email wins.
            /// </summary>
            private TVTUser validateUserGSuiteSSO(string EmailToValidate, string userName)
            {
                // validateString returning -1 rejects the user name before any network or database
                // work.
                if (validateString(userName, false) == -1) return null;

                // Validate the email format 
                try
                {
                    // MailAddress is built only to validate the format. A FormatException returns
                    // null, while a null or empty email raises a different exception that is not
                    // caught here.
                    MailAddress m = new MailAddress(EmailToValidate);
                    
                }
                catch (FormatException)
                {
                    return null;
                }
                try
                {
                    helper myTVTHelper = this.getDatabaseHelper();

                    List<TVTUser> userl = myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(myTVTHelper.TVT.myCompanyID, false);

                    if (userl != null && userl.Count > 0)
                    {
                        for (int i = 0; i < userl.Count; i++)
                        {
                            if (userl[i].Name.StartsWith("_GSuite_"))
                            {
                                // putArgument is called before webAccessS3 is read, and templates
                                // whose value is still empty afterwards are skipped.
                                userl[i].putArgument();

                                if (userl[i].webAccessS3 != "")
                                {
                                    TVTUser res1 = this.validateUserGSuiteSSO1(myTVTHelper, EmailToValidate, userName, userl[i], userl);
                                    if (res1 != null)
                                    {
                                        return res1;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("validateUserGSuiteSSO Exception error:" + e.Message.ToString());
                }
                return null;
            }
            /// <summary>
            /// Resolves an ADFS sign-in from the claims in userAccess. A known email returns its
            /// stored user at once. Otherwise it looks for a template whose name starts with root
            /// and whose embedded domain matches root2, checks any securityGroup requirement
            /// against the claimed groups, and clones the first template that passes.
            /// </summary>
            private TVTUser validateUserADFS(helper myTVTHelper, userAccess u, String root)
            {
                String emailRoot = u.root2;
                String email = u.email;
                String userName = u.username;
                List<String> groups = u.groups;
                AjouteDebug("validateUserADFS root=" + root + " userAccess="+SerializeObject(u));
                try
                {
                    // Look first to see it user is in db

                    TVTUser res2 = myTVTHelper.TVT.tvtEVW.getTVTUserSQL(email, 0, 0);
                    if (res2 != null)
                    {
                        AjouteDebug("validateUserADFS user is existing in TVTools Database2");
                        return res2;
                    }

                    List<TVTUser> userl;
                    if (groups != null)
                    {
                        AjouteDebug("validateUserADFS groups.Count=" + groups.Count);
                        for (int i = 0; i < groups.Count; i++)
                        {
                            AjouteDebug(groups[i]);
                        }
                    }
                        userl = myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(myTVTHelper.TVT.myCompanyID, false);

                    if (userl != null && userl.Count > 0)
                    {
                        int iFound = -1;
                        for (int i = 0; i < userl.Count; i++)
                        {
                            // The first character of the name is dropped whatever the length of
                            // root. A template named "_ADFS_example_staff" becomes
                            // "ADFS_example_staff", then "example_staff", and is split into name
                            // "example" and groupName "staff"; "_ADFS_example" gives name
                            // "example" and an empty groupName.
                            if (userl[i].Name.StartsWith(root))
                            {
                                String name = userl[i].Name.Substring(1);
                                AjouteDebug("userl[" + i + "] id=" + userl[i].Compteur + " name=" + name + " mail=" + userl[i].email + " level=" + userl[i].startingLevelVideos + " master=" + userl[i].Admin);
                                int iDot = name.IndexOf("_");
                                if (iDot != -1)
                                {
                                    name = name.Substring(iDot + 1);
                                }
                                iDot = name.IndexOf("_");
                                String groupName = "";
                                if (iDot != -1)
                                {
                                    groupName = name.Substring(iDot + 1);
                                    name = name.Substring(0, iDot);
                                }

                                AjouteDebug("name=" + name + " emailRoot=" + emailRoot + " groupName=" + groupName);

                                // The domain part is compared with emailRoot ignoring case, so
                                // "Example" and "example" match.
                                if (String.Compare(name, emailRoot, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    if (groupName == "") iFound = i;

                                    Boolean go = true;
                                    // The group check applies only when the claims carry at least
                                    // one group and the template's info contains "securityGroup:";
                                    // otherwise go stays true and the template is used.
                                    if (groups != null && groups.Count > 0 && userl[i].info!=null && (userl[i].info.Contains("securityGroup:")))
                                    {
                                        go = false;
                                        iDot = userl[i].info.IndexOf("securityGroup:");

                                        if (iDot != -1)
                                        {
                                            // 14 is the length of "securityGroup:". With info
                                            // "x;securityGroup:Staff;y" the remainder is
                                            // "Staff;y", which is cut at the first ';' to give
                                            // "Staff".
                                            String groupName1 = userl[i].info.Substring(iDot + 14);
                                            if (groupName1.Contains(';'))
                                            {
                                                iDot = groupName1.IndexOf(';');
                                                if (iDot != -1)
                                                {
                                                    groupName1 = groupName1.Substring(0, iDot);
                                                }
                                            }
                                            AjouteDebug("securityGroup1:" + groupName1);
                                            for (int n = 0; n < groups.Count; n++)
                                            {
                                                AjouteDebug("compare avec " + groups[n]);

                                                // The claimed group must equal the required name
                                                // exactly, with case counted.
                                                if (groups[n] == groupName1)
                                                {
                                                    AjouteDebug("trouve!");
                                                    go = true;
                                                }
                                            }
                                        }
                                    }
                                    if (!go && iFound == i) iFound = -1;
                                    if (go)
                                    {
                                        // The new account name is the lower-cased user name plus
                                        // the domain, for example "JDoe" and "example" give
                                        // "jdoe_example".
                                        String tvtUserName = userName.ToLower() + "_" + emailRoot;
                                        TVTUser res1 = this.createUserFromOtherUser(myTVTHelper, userl[i], email, tvtUserName, userl, 0);
                                        if (res1 == null)
                                        {
                                            AjouteDebug("validateUserADFS cannot create user");
                                        }
                                        else
                                        {
                                            AjouteDebug("validateUserADFS new user created");
                                        }
                                        return res1;
                                    }

                                }
                            }
                        }
                        // A template without a group suffix is used here only if it passed its
                        // securityGroup check.
                        if (iFound != -1)
                        {
                            AjouteDebug("validateUserADFS found != -1");
                            String tvtUserName = userName.ToLower() + "_" + emailRoot;
                            TVTUser res1 = this.createUserFromOtherUser(myTVTHelper, userl[iFound], email, tvtUserName, userl, 0);
                            if (res1 == null)
                            {
                                AjouteDebug("validateUserADFS cannot create user");
                            }
                            else
                            {
                                AjouteDebug("validateUserADFS new user created");
                            }
                            return res1;
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("validateUserADFS Exception error:" + e.Message.ToString());
                }
                return null;
            }

            /// <summary>
            /// Picks the first template whose name starts with root, returns the stored user with
            /// this email if there is one, and otherwise clones that template. With no matching
            /// template, even a known email yields null.
            /// </summary>
            private TVTUser validateUserAD(string userName, string email, String root)
            {

                try
                {
                    helper myTVTHelper = this.getDatabaseHelper();

                    List<TVTUser> userl = myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(myTVTHelper.TVT.myCompanyID, false);

                    if (userl != null && userl.Count > 0)
                    {
                        for (int i = 0; i < userl.Count; i++)
                        {
                            AjouteDebug("userl[" + i + "] id=" + userl[i].Compteur + " name=" + userl[i].Name + " mail=" + userl[i].email+ " level="+ userl[i].startingLevelVideos + " master=" + userl[i].Admin);

                            // Templates are tried in database order, and only the first match is
                            // used; later matches are never reached.
                            if (userl[i].Name.StartsWith(root))
                            {
                                TVTUser res2 = myTVTHelper.TVT.tvtEVW.getTVTUserSQL(email, 0, 0);
                                if (res2 != null)
                                {
                                    AjouteDebug("validateUserADFS user is existing in TVTools Database1");
                                    return res2;

                                }
                                TVTUser res1 = this.createUserFromOtherUser(myTVTHelper, userl[i], email, userName, userl, 0);
                                if (res1 == null)
                                {
                                    AjouteDebug("validateUserADFS cannot create user");
                                }
                                else
                                {
                                    AjouteDebug("validateUserADFS new user created");
                                }
                                return res1;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("validateUserADFS Exception error:" + e.Message.ToString());
                }
                return null;


            }

            /// <summary>
            /// Builds an app-only Microsoft Graph client from the tenant, client id and secret, and
            /// asks whether the user named by userEmailToTest belongs to groupId. It returns ok
            /// with the list Graph sends back, or not ok with the exception text.
            /// </summary>
            public async Task<(bool ok, string message, List<string> usersList)> getUsersAsync(string tenantId, string clientId, string clientSecret, string groupId, String userEmailToTest)
            {
                var confidentialClientApplication = ConfidentialClientApplicationBuilder
                  .Create(clientId)
                  .WithTenantId(tenantId)
                  .WithClientSecret(clientSecret)
                 .Build();

                ClientCredentialProvider authProvider = new ClientCredentialProvider(confidentialClientApplication);
                Microsoft.Graph.GraphServiceClient graphClient = new Microsoft.Graph.GraphServiceClient(authProvider);

                List<string> groupIds = new List<String>();
                groupIds.Add(groupId);
                try
                {
                    // checkMemberGroups returns the subset of the supplied group ids that the user
                    // is a member of, so the list is either empty or contains groupId.
                    var result =await graphClient.Users[userEmailToTest].CheckMemberGroups(groupIds).Request().PostAsync();

                    return (true, null, result.ToList());
                }
                catch (Exception e)
                {
                    // The whole exception text, stack trace included, is returned as the message,
                    // and the list is null.
                    return (false, e.ToString(), null);
                }
            }
        }
    }
