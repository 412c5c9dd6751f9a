/*
 * Validates, receives and registers uploaded media files, and handles the date-schedule,
 * table-definition and diagnostic requests that share this controller. There are two upload
 * routes. UploadFile appends one chunk per request to a temp file and creates the media item when
 * the last chunk arrives. UploadFileEnd registers a file already sitting in the uploads folder
 * after checking its name, its detected mime type and the caller's folder access. Both routes gate
 * on CheckFileExtensionValid, check access to the target and optional database folders, and finish
 * in createMediaItemAndBuildThumbnail. The schedule methods first get the viewbag, then check that
 * the schedule level is accessible, and only then read or write through the tvtEVW SQL layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Globalization;
using Microsoft.Exchange.WebServices.Data;
using System.IO;

// Attention : Web API 2 utilise par défaut le format JSON pour les réponses.
// Web API 1 utilisait par défaut le format XML .
// Configure la sortie XML dans le singleton (useXml = true)

using DorvoMex;
using DorvoMex.Models;
using Newtonsoft.Json;
using System.Collections;
using Microsoft.Identity.Client;
using Microsoft.Exchange.WebServices.Data;
using QuaviZo.sources;
using System.Threading.Tasks;
using QuaviZo.Helper;
using ICSharpCode.SharpZipLib.Zip;
using everyWhereDatabase;
using System.Web.Http.Results;
using Google.Apis.Util;
using System.Net.Http.Headers;
using System.Runtime.Caching;

namespace DorvoMex.Controllers
{
    //https://docs.microsoft.com/en-us/aspnet/web-api/overview/advanced/calling-a-web-api-from-a-net-client
    //https://docs.microsoft.com/en-us/aspnet/web-api/overview/advanced/sending-html-form-data-part-2

    // See https://cmsdk.com/csharp/posting-data-to-asp-net-web-api.html
    //https://social.technet.microsoft.com/wiki/contents/articles/51232.asp-net-web-api-controllers-vs-webpage-controllers-an-architecture-view.aspx

    //  https://cmsdk.com/csharp/posting-data-to-asp-net-web-api.html

    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Accepts a mime type only if it appears in the broad list and pairs with the file's
        /// extension in the extValid table, apart from a generic octet-stream fallback at the end.
        /// </summary>
        private bool CheckMimeTypeValid(string mimeType, String fileName)
        {
            AjouteDebug("CheckMimeTypeValid mimeType1=" + mimeType+ " fileName="+ fileName);

            // Lower-casing here and on the extension makes every later comparison
            // case-insensitive, since both tables hold lower-case entries only.
            mimeType = mimeType.ToLower();
            string[] validMimeTypes = {"application/zip", "application/x-zip-compressed", "image/jpeg", "image/pjpeg", "image/jpeg", "image/pjpeg", "image/gif", "image/png", "image/x-png", "audio/mpeg", "video/mpeg", "video/quicktime"
            ,"application/excel", "application/vnd.ms-excel", "application/x-excel", "application/x-msexcel", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "text/plain", "application/xml", "text/xml","application/msword"
            ,"application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/pdf", "audio/mpeg3" , "audio/x-mpeg3", "video/mpeg", "video/x-mpeg",
            "application/octet-stream","application/mp4","audio/mp4","audio/wav" ,"video/mp4" ,"video/webm"    
            ,"image/webp","video/x-msvideo","video/x-ms-asf", "image/x-png","application/octet-stream"};

            // This is a substring test rather than an exact match: a type such as "image/png;
            // charset=x" passes because it contains "image/png". The exact pairing is enforced
            // further down.
            bool found = validMimeTypes.Any(ext => mimeType.LastIndexOf(ext) > -1);
            if (!found) return false;
            //specifique IE 11 qu'on ne peut pas gérer
            string[] extValid = { ".zip;application/zip", ".zip;application/x-zip-compressed", ".jpg;application/octet-stream", ".jpg;image/x-png", ".jpeg;image/jpeg", ".jpeg;image/pjpeg", ".jpg;image/jpeg", ".jpg;image/pjpeg", ".gif;image/gif", ".png;application/octet-stream",".png;image/png" , ".png;image/x-png"
                ,".mpg;audio/mpeg", ".mpg;video/mpeg", ".mov;application/octet-stream", ".mov;video/quicktime"
                ,".xls;application/x-zip-compressed", ".xlsx;application/x-zip-compressed" , ".xlsm;application/x-zip-compressed", ".xls;application/excel", ".xls;application/vnd.ms-excel", ".xls;application/x-excel", ".xls;application/x-msexcel", ".xlsx;application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", ".txt;text/plain", ".xml;application/xml", ".svg;text/xml", ".xml;text/xml"
                ,".doc;application/x-zip-compressed", ".doc;application/msword", ".docx;application/x-zip-compressed", ".docx;application/vnd.openxmlformats-officedocument.wordprocessingml.document", ".pdf;application/pdf", ".mp3;application/octet-stream", ".mp3;audio/mpeg3" ,".mp3;audio/x-mpeg3", ".mp3;video/mpeg", ".mp3;video/x-mpeg", ".psd;application/octet-stream"
                 ,".mp4;application/octet-stream",".mp4;application/mp4",".mp4;audio/mp4",".mp4;video/mp4", ".webm;application/octet-stream",".webm;video/webm"
                      ,".webp;application/octet-stream",".webp;image/webp"
                    ,".avi;video/x-msvideo" ,".wav;audio/wav" ,".wmv;video/x-ms-asf"
                };

            // An empty extension gives "", which StartsWith matches on every entry; the exact
            // compare on extAndMime[0] then rejects them all.
            string ext2 = Path.GetExtension(fileName);
            ext2 = ext2.ToLower();

            AjouteDebug("CheckMimeTypeValid mimeType=" + mimeType + " ext="+ ext2);

            for (int i = 0; i < extValid.Count(); i++)
            {
                // StartsWith only preselects candidates. For example, ".mp" is a prefix of ".mp3"
                // and ".mp4" entries, but the exact compare below still rejects it.
                if (extValid[i].StartsWith(ext2))
                {
                    // Every table entry contains exactly one ';', so the split gives two parts:
                    // [0] is the extension and [1] is the mime type.
                    List<string> extAndMime = extValid[i].Split(';').ToList();
                    if (extAndMime != null && extAndMime.Count > 0)
                    {
                        AjouteDebug("CheckMimeTypeValid compare " + ext2 + " avec " + extAndMime[0] + " mimeType =" + extAndMime[1]);

                        if (extAndMime[0] == ext2)
                        {
                            if (extAndMime[1] == mimeType)
                            {
                                AjouteDebug("CheckMimeTypeValid trouve");
                                // This pair is listed in the table but deliberately refused here.
                                // A ".jpg" whose detected type is octet-stream returns false
                                // before the fallback below can accept it.
                                if (extAndMime[0] == ".jpg" && extAndMime[1] == "application/octet-stream")
                                {
                                    AjouteDebug("Progressive jpeg détecté: ne le gère pas (sans doute .webp)");
                                    return false;
                                }
                                return true;
                            }
                            else
                                AjouteDebug("CheckMimeTypeValid non valide");
                        }
                    }
                }
            }
            // This is reached when no exact extension/mime pair matched. For example, "report.zip"
            // detected as application/octet-stream finds the ".zip" entries, matches neither mime
            // type, and is then accepted here.
            if (mimeType == "application/octet-stream") return true;
            AjouteDebug("CheckMimeTypeValid pas trouvé");
            return false;
        }
        /// <summary>
        /// Checks only the end of the lower-cased name against the list. "photo.JPG" passes, while
        /// "photo.jpg.exe" and a name with no extension fail.
        /// </summary>
        private bool CheckFileExtensionValid(string fileName)
        {
            fileName = fileName.ToLower();
            string[] validExtTypes = { ".zip",".jpg", ".jpeg", ".gif", ".png",".mp4", ".mpg", ".mov",".webp",".avi",".wav",".wmv",".webm" ,".xls", ".xlsx", ".xlsm", ".txt", ".xml", ".doc", ".docx", ".pdf", ".mp3",".psd",".svg" };

            // EndsWith with no separator check means any name ending in one of these strings
            // passes.
            bool found = validExtTypes.Any(ext => fileName.EndsWith(ext));
            if (!found) return false;
            return true;
        }

        [Authorize]
        [HttpPost]
        public async System.Threading.Tasks.Task<TvtAngMediaItem?> UploadFileEnd(int dirID, int databaseID, string canvaId, string tempFilename, string destFilename)
        {
            // A result of -1 from validateString rejects the name. The temp name is always
            // validated because it is later joined into a server path.
            if (validateString(tempFilename, false) == -1) return null;
            // Names with the "complexFile:" prefix skip the string validation but still have to
            // pass the extension check below.
            if (!destFilename.StartsWith("complexFile:")) { 
                if (validateString(destFilename, false) == -1) return null;
            }

            if (!CheckFileExtensionValid(destFilename)) {
                AjouteDebug("UploadFileEnd not authorized (ext problem) for ID=" + dirID + " name=" + destFilename+ " temp="+ tempFilename);
                return null;
            }

            AjouteDebug("UploadFileEnd A4");

            try
            {
                myViewBag v = getViewBag(true);
                if (v == null) return null;

                AjouteDebug("UploadFileEnd A5");

                // The caller supplies only a bare name, and it is resolved inside the uploads
                // folder under mediasDir.
                tempFilename = mediasDir + @"\uploads\" + tempFilename;

                // The mime type comes from the stored temp file, not from the client, and is then
                // cross-checked against the extension of the destination name.
                string mimeType = v.myTVTHelper.getMimeFromFile(tempFilename);
                AjouteDebug("UploadFileEnd mimeType=" + mimeType + " for temp=" + tempFilename);
                if (!CheckMimeTypeValid(mimeType,destFilename))
                {
                    AjouteDebug("UploadFileEnd not authorized (mime Type problem) for ID=" + dirID + " name=" + destFilename + " temp=" + tempFilename);
                    return null;
                }
                // The folder id is turned into its full media path, and the trailing backslash is
                // trimmed because the access check is given the path without it.
                string origName = getFullMediaItemName1(v, dirID, "");
                origName = origName.TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(v, origName, 0, true, null, false) == null)
                {
                    // If the general access check fails, callers with either of two specific job
                    // titles are still let through, but only when the folder path contains this
                    // one subtree. The comparison is case-insensitive because both sides are
                    // lower-cased.
                    if((v.tvtUser.jobTitle == "Graphic Communication Co-worker" || v.tvtUser.jobTitle == "Graphic Communication Leader") && origName.ToLower().Contains(@"NORVANIX\000 - National\00_Communication\Shopping_Experience\Payement_\Store_600_1080\".ToLower()))
                    {
                        AjouteDebug("UploadFileEnd specific authorization for user with jobTitle=Graphic Communication Co-worker or Graphic Communication Leader in Store_600_1080 folder");
                    }
                    else
                    {
                        AjouteDebug("UploadFileEnd not authorized for ID=" + dirID + " name=" + origName);
                        return null;
                    }
                }
                // A nonzero databaseID names a second target that must also pass the access check.
                // Zero means there is no such target.
                if (databaseID != 0)
                {
                    origName = getFullMediaItemName1(v, databaseID, "");
                    origName = origName.TrimEnd('\\');
                    if (verifyIfUserCanAccessMedia(v, origName, 0, true, null, false) == null)
                    {
                        AjouteDebug("UploadFileEnd not authorized for databaseID=" + dirID + " name=" + origName);
                        return null;
                    }
                }

                AjouteDebug($"UploadFileEnd dirID={dirID} databaseID={databaseID} canvaId={canvaId} tempFilename={tempFilename} destFilename={destFilename}");

                // The final true argument is where this route differs from UploadFile, which
                // passes false for the same parameter along with the posted file object.
                TvtAngMediaItem? tami = await createMediaItemAndBuildThumbnail(v, null, dirID, destFilename, tempFilename, databaseID, canvaId, true);

                AjouteDebug("UploadFileEnd SerializeObject=" + SerializeObject(tami));
                return tami;

            }
            catch (System.Exception ex)
            {
                AjouteDebug($"UploadFileEnd Exception error:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Receives chunked uploads. Each request carries one chunk plus a "chunkMetadata" form
        /// field, and chunks with the same FileGuid are appended to one temp file. Every path
        /// returns the list as JSON, and the list is empty unless a final chunk completed a file.
        /// </summary>
        [Authorize]
        [HttpPost]
        public async Task<IHttpActionResult> UploadFile(int dirID, int databaseID = 0) // one file for now
        {
            List<TvtAngMediaItem> lupf = new List<TvtAngMediaItem>();
            AjouteDebug("UploadFile dirID=" + dirID);

            string result = string.Empty;

            myViewBag v = getViewBag(true);
            if (v == null) {
                result = "Error: no viewbag";
                return Json(lupf);
            }
            // An empty email is treated like a missing viewbag, and the caller gets an empty list.
            if (v.userEmail == "") {
                result = "Error: no viewbag1";
                return Json(lupf);
            }
            // Access to the target folder, and to the database folder when one is given, is
            // checked once before any chunk is written.
            string origName = getFullMediaItemName1(v, dirID, "");
            origName=origName.TrimEnd('\\');
            if (verifyIfUserCanAccessMedia(v, origName, 0, true, null, false) == null)
            {
                AjouteDebug("UploadFile not authorized for ID=" + dirID + " name=" + origName);
                return Json(lupf);
            }
            if(databaseID!=0)
            {
                origName = getFullMediaItemName1(v, databaseID, "");
                origName = origName.TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(v, origName, 0, true, null, false) == null)
                {
                    AjouteDebug("UploadFile not authorized for databaseID=" + dirID + " name=" + origName);
                    return Json(lupf);
                }
            }

            try
            {
                // i indexes httpRequest.Files and advances only after a file is completed. So
                // while chunks are still arriving, each iteration reads Files[0].
                int i = 0;
                HttpRequest httpRequest = HttpContext.Current.Request;

                AjouteDebug("UploadFile P1");
                // Check the file count.

                if (httpRequest.Files.Count > 0)
                {
                    // Replacing an existing database item allows one file only, so a multi-file
                    // request with a databaseID is refused outright.
                    if (databaseID != 0 && httpRequest.Files.Count>1)
                    {
                        AjouteDebug("UploadFile1 error: cannot upload multiple existing files");
                        result = "Error:cannot upload multiple existing files";
                        return Json(lupf);
                    }
                    // All files in a request share the one metadata value read here.
                    string chunkMetadata = HttpContext.Current.Request.Form["chunkMetadata"];
                    AjouteDebug("UploadFile count=" + httpRequest.Files.Count);


                    foreach (string file in httpRequest.Files)
                    {
                        HttpPostedFile postedFile = httpRequest.Files[i];

                        string tempPath = mediasDir + @"\videos\ChunkData\";
                        // Called on every file with a 15-minute span over the chunk folder, before
                        // the current chunk is written.
                        RemoveTempFilesAfterDelay(tempPath, new TimeSpan(0, 15, 0));

                        AjouteDebug("UploadFile P1");

                        // Check for Chunk meta data
                        if (!string.IsNullOrEmpty(chunkMetadata))
                        {
                            AjouteDebug("UploadFile P2");
                            // FileName, FileGuid, Index and TotalCount all come from the
                            // client-supplied JSON.
                            ChunkMetadata metaDataObject = JsonConvert.DeserializeObject<ChunkMetadata>(chunkMetadata);

                            if (!CheckFileExtensionValid(metaDataObject.FileName))
                            {
                                AjouteDebug("UploadFile not authorized (ext problem) for " + metaDataObject.FileName);
                                result = "Error";
                                return Json(lupf);
                            }

                                // The temp file is named after the client's FileGuid, so every
                                // chunk of the same upload lands in the same ".tmp" file.
                                string tempFilePath = Path.Combine(tempPath, metaDataObject.FileGuid + ".tmp");
                            // A FileGuid containing path segments could resolve outside the chunk
                            // folder, so the full paths are compared and any such request is
                            // refused.
                            if (!Path.GetFullPath(tempFilePath).StartsWith(Path.GetFullPath(tempPath), StringComparison.OrdinalIgnoreCase))
                            {
                                AjouteDebug("UploadFile not authorized (chunk name problem) for " + metaDataObject.FileName);
                                result = "Error";
                                return Json(lupf);
                            }
                            // The folder is created only when missing, and this happens before the
                            // first append.
                            if (!System.IO.Directory.Exists(tempPath))
                            {
                                Directory.CreateDirectory(tempPath);
                            }

                            AjouteDebug("UploadFile P3");


                            // Chunks are appended in the order the requests arrive. The code does
                            // not reorder chunks by Index.
                            AppendContentToFile(tempFilePath, postedFile);

                            // Index is zero-based. With TotalCount 4, chunks 0, 1 and 2 are only
                            // appended, and chunk 3 triggers creation of the media item.
                            if (metaDataObject.Index == metaDataObject.TotalCount - 1)
                            {
                                AjouteDebug("UploadFile postedFile.Filename=" +  metaDataObject.FileName);

                                // Path separators and other characters Windows forbids in names
                                // become '_'. For example, "a/b?c.png" becomes "a_b_c.png".
                                string temp=metaDataObject.FileName;
                                temp=temp.Replace('\\', '_');
                                temp = temp.Replace('/', '_');
                                temp = temp.Replace(';', '_');
                                temp = temp.Replace('*', '_');
                                temp = temp.Replace('?', '_');
                                temp = temp.Replace('<', '_');
                                temp = temp.Replace('>', '_');
                                temp = temp.Replace('|', '_');

                                // The assembled temp file is passed as the source path, and the
                                // sanitized client name is used as the item name.
                                TvtAngMediaItem? tami = await createMediaItemAndBuildThumbnail(v, postedFile, dirID, temp, tempFilePath, databaseID,"",false);
                                lupf.Add(tami);
                                i++;
                            }
                        }
                        else
                        {
                            AjouteDebug("UploadFile chunkMetadata is null or empty!!!!");
                        }
                    }
                }

                // The request is reported as a success even when a chunk was appended but no file
                // was completed yet.
                result = "Success";

            }
            catch (System.Exception ex)
            {
                AjouteDebug($"UploadFile Exception error:" + ex.Message);
                result = "Error:" + ex.Message;
            }

            return Json(lupf);

        }

        /// <summary>
        /// Returns the server's local time, month first. The format string fixes the field order,
        /// and the fr-FR culture only supplies the time separator.
        /// </summary>
        [HttpGet]
        public string getServerDate()
        {
            CultureInfo uiCulture = new CultureInfo("fr-FR");
            DateTime dt = DateTime.Now;
            return dt.ToString("MM-dd-yyyy HH:mm", uiCulture);
        }

        /// <summary>
        /// Builds a one-line memory report for diagnostics. It forces a full garbage collection, so
        /// each call pauses the process and changes the figures it reports.
        /// </summary>
        [HttpGet]
        public string getMemoryDiag()
        {
            try
            {
                AjouteDebug("getMemoryDiag: start");

                System.Diagnostics.Process proc = System.Diagnostics.Process.GetCurrentProcess();
                // Integer division truncates toward zero, so 1,572,864 bytes shows as 1 MB.
                long workingSetMB = proc.WorkingSet64 / 1024 / 1024;
                long privateMB = proc.PrivateMemorySize64 / 1024 / 1024;

                AjouteDebug("getMemoryDiag: process OK WS=" + workingSetMB + "MB");

                // The managed heap size is read before any collection, so the later difference
                // measures what the forced collections freed.
                long totalMemoryBefore = GC.GetTotalMemory(false);
                // Collecting, waiting for finalizers and collecting again lets objects released by
                // finalizers be reclaimed in the second pass as well.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                // Passing true asks the runtime to finish collection before it reports the heap
                // size.
                long totalMemoryAfter = GC.GetTotalMemory(true);
                long freedMB = (totalMemoryBefore - totalMemoryAfter) / 1024 / 1024;

                AjouteDebug("getMemoryDiag: GC OK freed=" + freedMB + "MB");

                // GC generation collection counts
                int gen0 = GC.CollectionCount(0);
                // These counts are read after the forced collections, so they include them.
                int gen1 = GC.CollectionCount(1);
                int gen2 = GC.CollectionCount(2);

                // Device states cache info (static class - access directly for diagnostics)
                bool cacheInit = false;
                int cacheCount = 0;
                string cacheAge = "N/A";
                // The cache is read inside its own try block, so a failure here leaves the
                // defaults (false, 0, "N/A") in the report instead of aborting it.
                try
                {
                    cacheInit = singletonForTVT.IsDeviceStatesCacheInitialized;
                    if (singletonForTVT._states != null)
                    {
                        cacheCount = singletonForTVT._states.Count;
                    }
                    // The last update time is converted to local time and shown as time of day
                    // only.
                    cacheAge = singletonForTVT._lastUpdate.ToLocalTime().ToString("HH:mm:ss");
                }
                catch (System.Exception ex2)
                {
                    AjouteDebug("getMemoryDiag: singleton err " + ex2.Message);
                }

                // Instance counts of main objects
                int vbInstances = 0;
                int helperInstances = 0;
                int evwInstances = 0;
                // Any failure reading the instance counters is ignored silently, and the report
                // then shows 0 for the counters not yet read.
                try
                {
                    vbInstances = myViewBag.InstanceCount;
                    helperInstances = helper.InstanceCount;
                    evwInstances = TVToolsEveryWhereDatabase.InstanceCount;
                }
                catch { }

                // The report is a single pipe-separated line in a fixed field order. Its MB
                // figures are truncated by integer division.
                string result = DateTime.Now.ToString("HH:mm:ss")
                    + " | WS=" + workingSetMB + "MB"
                    + " | Private=" + privateMB + "MB"
                    + " | GC_before=" + totalMemoryBefore / 1024 / 1024 + "MB"
                    + " | GC_after=" + totalMemoryAfter / 1024 / 1024 + "MB"
                    + " | Freed=" + freedMB + "MB"
                    + " | Gen0=" + gen0 + " Gen1=" + gen1 + " Gen2=" + gen2
                    + " | ViewBags=" + vbInstances
                    + " Helpers=" + helperInstances
                    + " EVWDb=" + evwInstances
                    + " | Cache=" + cacheInit
                    + " States=" + cacheCount
                    + " LastUpd=" + cacheAge;

                AjouteDebug("getMemoryDiag: " + result);
                return result;
            }
            catch (System.Exception ex)
            {
                // Any error is returned to the caller as text starting with "ERROR: " instead of
                // as an HTTP error status.
                AjouteDebug("getMemoryDiag: ERROR " + ex.Message);
                return "ERROR: " + ex.Message;
            }
        }

        /// <summary>
        /// The type argument picks the meaning of name: 1 treats it as a schedule id for a
        /// definitions group, 2 treats it as a schedule or time block id, and anything else treats
        /// it as a table name. Each path returns a one-element list, or null on failure.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IEnumerable<TvtAngTable>? getTvtAngTable(String name, int type = 0, int rootId = 0)
        {
            try
            {
          
                myViewBag v = getViewBag(true);
                if (v == null) return null;

                if (type == 1)
                {
                    // get definitions de programme
                    int scheduleId = int.Parse(name);

                    TvtAngTable t1 = loadDefinitionsGroup(v, scheduleId);
                    if (t1 == null) return null;
                 
                    List<TvtAngTable> lsta = new List<TvtAngTable>();
                    lsta.Add(t1);

                    return lsta;
                }


                if (type == 2)
                {
                    int scheduleId = 0;
                    // The 12-character prefix is stripped and the id is negated to mark a time
                    // block. For example, "timeblockId:42" becomes -42, while "42" stays 42.
                    if(name.StartsWith("timeblockId:"))
                    {
                        name = name.Substring(12);
                        scheduleId = int.Parse(name);

                        scheduleId = -scheduleId;
                    }
                    else
                    {
                        scheduleId = int.Parse(name);
                    }

                    TvtAngTable t1 = loadDefinitionsSchedule(v, scheduleId);
                    if (t1 == null) return null;

                    List<TvtAngTable> lsta = new List<TvtAngTable>();
                    lsta.Add(t1);

                    return lsta;
                }


                List<TvtAngTable> lta = new List<TvtAngTable>();

                // The name is passed through transString before use, and only the result is
                // access-checked as an ".xml" media file, with mode 5.
                name = transString(name, false);
                if (verifyIfUserCanAccessMedia(v, name + ".xml", 5, false, null, false) == null) return null;

                TvtAngTable? t = loadDefinitionsTable(v, name);
                if (t == null) return null;
          
                lta.Add(t);
                return lta;
            }

            catch (System.Exception ex)
            {
                AjouteDebug($"getTvtAngTable Exception error:" + ex.Message);
            }
            return null;

        }

        /// <summary>
        /// Creates or updates one date schedule under a schedule level. The new or existing record
        /// id is written back into the same object, which is returned.
        /// </summary>
        [Authorize]
        [HttpPost]
        public TvtDateSchedule? modifyTvtDateSchedule(TvtDateSchedule dateSchedule)
        {
            CultureInfo uiCulture = new CultureInfo("fr-FR");

            AjouteDebug("modifyTvtDateSchedule source=" + SerializeObject(dateSchedule));

            try
            {
               
                myViewBag v = getViewBag(true);
                if (v == null) return null;

                if (v.userEmail == "")
                {
                    return null; //utilisateur mal logge
                }
                // A scheduleLevel of 0 is refused before any access check runs.
                if (dateSchedule == null || dateSchedule.scheduleLevel==0)
                {
                    AjouteDebug("modifyTvtDateSchedule dateSchedule==null || dateSchedule.scheduleLevel==0");
                    return null;
                }
                // The level must pass the accessibility check with mode 1 before any schedule
                // under it is written.
                if (!verifieSiScheduleLevelEstAccessible(v, dateSchedule.scheduleLevel, 1))
                {
                    AjouteDebug("modifyTvtDateSchedule id=" + dateSchedule.scheduleLevel + " not accessible for user " + v.userEmail );
                    return null;
                }
                // The lookup is repeated in SQL for this company and user, and an empty result is
                // treated as a missing level.
                List<ScheduleLevels> lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, dateSchedule.scheduleLevel, 0, "");

                if (lsl == null || lsl.Count == 0)
                {
                    AjouteDebug("modifyTvtDateSchedule cannot find scheduleLevel " + dateSchedule.scheduleLevel);
                    return null;
                }
                ScheduleLevels sl = lsl[0];
                sl.putArgument();

                AjouteDebug("modifyTvtDateSchedule P1");
              
                // sDate must be exactly day/month/year with two-digit day and month and a
                // four-digit year. Any other shape throws, and the catch block then returns the
                // object unchanged.
                DateTime dt = DateTime.ParseExact(dateSchedule.sDate, "dd/MM/yyyy", uiCulture);

                Schedule s = new Schedule();
                s.SDay = dt;

                s.lastModified = DateTime.Now;

                s.SLevel = dateSchedule.scheduleLevel;
                // Every schedule saved here gets the same fixed SDValid value.
                s.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
            
                // The incoming id selects the record to update. The update-or-create call may
                // replace it, so it is passed by ref and read back afterwards.
                s.CompteurS = dateSchedule.id;
                // The stored name is "1," followed by the client's param text.
                s.SName = "1," + dateSchedule.param;

                v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref s, v.tvtUser.Compteur);

                // Copying the id back lets the client learn the id of a newly created record.
                dateSchedule.id = s.CompteurS;

            }
            catch (Exception ex)
            {
                AjouteDebug($"modifyTvtDateSchedule Exception error:" + ex.Message);
            }

            // The input object is returned even after an exception, with whatever id it held at
            // that point.
            AjouteDebug("modifyTvtDateSchedule res=" + SerializeObject(dateSchedule));
            return dateSchedule;
        }



        /// <summary>
        /// Deletes a schedule only if it belongs to the given level. It returns "OK" on deletion,
        /// null when the input or the caller is refused, and "error" when the schedule is not found
        /// or an exception occurs.
        /// </summary>
        public string? deleteDateSchedule(int scheduleLevelID, int scheduleID)
        {
            CultureInfo uiCulture = new CultureInfo("fr-FR");

            try
            {
                
             

                myViewBag v = getViewBag(true);
                if (v == null) return null;

                if (v.userEmail == "")
                {
                    return null; //utilisateur mal logge
                }
                // A zero for either id is refused before any lookup.
                if (scheduleLevelID == 0 || scheduleID==0)
                {
                    AjouteDebug("deleteDateSchedule scheduleLevelID==0 || scheduleID==0");
                    return null;
                }
                if (!verifieSiScheduleLevelEstAccessible(v, scheduleLevelID, 1))
                {
                    AjouteDebug("deleteDateSchedulee id=" + scheduleLevelID + " not accessible for user " + v.userEmail);
                    return null;
                }
                List<ScheduleLevels> lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelID, 0, "");

                if (lsl == null || lsl.Count == 0)
                {
                    AjouteDebug("deleteDateSchedulee cannot find scheduleLevel " + scheduleLevelID);
                    return null;
                }
                ScheduleLevels sl = lsl[0];
                sl.putArgument();

                // Loading the level's schedules and matching the id ties the deletion to a level
                // the caller passed the access check for. An id belonging to another level is not
                // found and leads to "error".
                List<Schedule> ls=v.myTVTHelper.TVT.tvtEVW.getAllSchedulesSQL(scheduleLevelID);

                if (ls != null && ls.Count>0) { 
                    for(int i = 0; i < ls.Count; i++)
                    {
                        if(ls[i].CompteurS== scheduleID)
                        {
                            // Deletion is recorded against the current user's Compteur, and the
                            // method returns right after the first match.
                            v.myTVTHelper.TVT.tvtEVW.detruitScheduleSQL(scheduleID,v.tvtUser.Compteur);
                            AjouteDebug("deleteDateSchedule schedule id=" + scheduleID+ " found and deleted");
                            return "OK";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                AjouteDebug($"deleteDateSchedule Exception error:" + ex.Message);
            }
            AjouteDebug("deleteDateSchedule schedule id=" + scheduleID + " not found");
            return "error";
        }


        /// <summary>
        /// Rewrites the device-parameters XML file of one schedule level so that its
        /// generalSwitchOff flag follows bit 16384 of the level's publishMode. Errors are logged
        /// and swallowed.
        /// </summary>
        private void modifieDeviceParameters(myViewBag v,ScheduleLevels mySl)
        {
           
            try
            {
                // The file path is relative and keyed by the level's compteur, for example
                // prive\devicesParameters\7.xml.
                string filenameToModify = "prive\\devicesParameters\\" + mySl.compteur + ".xml";

                TVTDevicesParameters dps = null;
                TVTDeviceParameters deviceP = null;

                // An empty or null result means the file could not be loaded, and a fresh
                // parameter object is used instead.
                string res1 = v.myTVTHelper.loadFile(filenameToModify, 0, true, 1);

                if (res1 != null && res1 != "")
                {
                    AjouteDebug("modifieDeviceParameters loaded " + filenameToModify);
                    dps = new TVTDevicesParameters();
                    dps = (TVTDevicesParameters)v.myTVTHelper.TVT.DeserializeObjectString(res1, dps);
                    if (dps != null)
                    {
                        // Only the first entry of the loaded list is kept. An empty list throws
                        // here and ends in the catch block, so nothing is saved.
                        deviceP = dps.parameters[0];
                    }
                }

                if(deviceP == null)  deviceP = new TVTDeviceParameters();

                // The flag is set from a single bit. A publishMode of 16385 sets it to true, and 1
                // sets it to false.
                if ((mySl.publishMode & 16384) != 0) deviceP.generalSwitchOff = true;
                else deviceP.generalSwitchOff = false;
                               
                // A new container holding only this one entry is serialized, so any further
                // entries in the old file are not written back.
                dps = new TVTDevicesParameters();
                dps.parameters.Add(deviceP);

                res1 = v.myTVTHelper.TVT.SerializeObject(dps);
                // Missing folders on the path are created before the save so that saveFile can
                // write the file.
                creeTousDirectory(filenameToModify);
                v.myTVTHelper.saveFile(filenameToModify, 0, res1, 1);

            }
            catch (Exception ex)
            {
                AjouteDebug($"modifieDeviceParameters Exception error:" + ex.Message);
            }
          
        }

      }
}
