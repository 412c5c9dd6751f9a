/*
 * Handles thumbnail uploads and upkeep of media and database folders for the preparation API. The
 * two upload endpoints check the posted object and the caller's access to the target database.
 * They then build a path under that database's temp folder and write the decoded base64 bytes
 * there. Most directory endpoints hand off to the TELREVEX helpers. updateMediasInDirectory
 * refreshes one media folder, rebuilds composite folder thumbnails through createThumbnails,
 * createThumbnails1 and getImagePourThumbnail, then walks the subtree with updateImageSize.
 * Failures come back as "error…" strings or -1 rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using QuaviZo.Helper;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// SendThumbnail2 new variable : 
        /// </summary>
        /// <param name="duplicate">if == 1 then put also a version in the bis directory which is hidden from direct access</param>
        /// <param name="thumb">
        /// thumb.databaseName : the database including the directory and the extension
        /// thumb.id : id of the media
        /// thumb.ePLVId : if not 0 = the playing table Id
        /// thumb.base64 : the base64 of the thumbnail
        /// </param>
        /// <returns>"" if OK else "error ..."</returns>
        [Authorize]
        [HttpPost]
        public string sendThumbnail2(int duplicate, TELREVEXThumbnail thumb)
        {
            // Anything thrown while checking input or building paths is caught below and returned
            // as "error:" plus the message. Success is "" or, when duplicate is 1, the duplicate's
            // path, so callers must treat only strings starting with "error" as failure.
            try
            {

                // The checks run in order and each one returns at once. A null object, an empty
                // databaseName and an empty payload each give their own error text.
                if (thumb == null)
                {
                    AjouteDebug("sendThumbnail thumb is null");
                    return "error:thumb is null";
                }
                if (thumb.databaseName == null || thumb.databaseName == "")
                {
                    AjouteDebug("sendThumbnail databaseName is null or empty");
                    return "error:databaseName is null or empty";
                }
                if (thumb.base64 == null || thumb.base64 == "")
                {
                    AjouteDebug("sendThumbnail base64 is null or empty!");
                    return "error:base64 is null or empty!";
                }
                AjouteDebug("sendThumbnail2 databaseName=" + thumb.databaseName
                    + " id=" + thumb.id + " duplicate=" + duplicate + " object=" + SerializeObject(thumb));
                myViewBag hvm = getViewBag(false);
                if (hvm == null) return "error: viewbag not found";

                // Trailing slashes are removed so "menu/" and "menu" name the same database file.
                string databaseName1 = thumb.databaseName.TrimEnd(new char[] { '/' });
                databaseName1 = transString(databaseName1, false);

                // Rights are checked on the database's .xml name with type 5, the same type
                // verifyIfMediaIsInUse uses for databases. A null result means refused.
                var mim = verifyIfUserCanAccessMedia(hvm, databaseName1 + ".xml", 5, true);
                if (mim == null)
                {
                    AjouteDebug("sendThumbnail2 not authorized");
                    return "error:not authorized";
                }

                // Only the folder part of this .xml path is used below. For databaseName1 "menu",
                // the folder is mediasDir\misc\Databases and a media id of 42 gives
                // ...\Databases\temp\menu\id_42.jpg.
                var filename = mediasDir + "\\misc\\Databases\\" + databaseName1 + ".xml";
                filename = sanitizeFilename(filename);

                String filename1;

                // When a playing-table id is given, it replaces the media id in the file name. The
                // id and extension together must hold no character that GetInvalidFileNameChars
                // rejects, so they cannot add path separators.
                if (thumb.ePLVId !="")
                {
                    if ((thumb.ePLVId + thumb.ext).IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                    {
                        AjouteDebug(string.Concat("sendThumbnail2 not authorized (name problem) for ", thumb.ePLVId, thumb.ext));
                        return "error:not authorized (name problem)";
                    }
                    // A supplied extension must pass CheckFileExtensionValid. With no extension
                    // the file is named ".jpg".
                    if (thumb.ext != "" && thumb.ext != null)
                    {
                        if (!CheckFileExtensionValid(thumb.ext))
                        {
                            AjouteDebug(string.Concat("sendThumbnail not authorized (ext problem) for ", thumb.ext));
                            return "error:not authorized (ext problem)";
                        }
                        filename1 = System.IO.Path.GetDirectoryName(filename) + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(databaseName1) + "\\id_" + thumb.ePLVId + thumb.ext; 
                    }
                    else
                    {
                        filename1 = System.IO.Path.GetDirectoryName(filename) + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(databaseName1) + "\\id_" + thumb.ePLVId + ".jpg";
                    }

                }
                else {
                // Without a playing-table id, a nonzero media id gives temp\<db>\id_<id>.jpg. An
                // id of 0 gives temp\<db>_xml.jpg, the thumbnail of the database itself.
                if (thumb.id != 0) filename1 = System.IO.Path.GetDirectoryName(filename) + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(databaseName1) + "\\id_" + thumb.id + ".jpg";
                else filename1 = System.IO.Path.GetDirectoryName(filename) + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(databaseName1) + "_xml.jpg";
                }
               

                AjouteDebug("sendThumbnail2 thumb=" + filename1);
                // The path is sanitized again because the id and extension were added after the
                // first sanitizeFilename call. creeTousDirectory gets the full target path before
                // any write.
                filename1 = sanitizeFilename(filename1);
                creeTousDirectory(filename1);

                byte[] data = null;
                try
                {
                    // Special mode expects a "base64," prefix of 7 characters and writes the bytes
                    // as they are, ignoring duplicate. A special payload without that prefix
                    // returns nothing here and ends at the final "error" return.
                    if (thumb.special)
                    {

                        AjouteDebug("sendThumbnail2 thumb.special == true!");

                        if (thumb.base64.StartsWith("base64,"))
                        {
                            thumb.base64 = thumb.base64.Substring(7);
                            // Convert.FromBase64String throws FormatException on bad input rather
                            // than returning null, so a bad payload reaches the inner catch.
                            data = Convert.FromBase64String(thumb.base64);
                            if (data != null)
                            {

                                System.IO.File.WriteAllBytes(filename1, data);
                                AjouteDebug("sendThumbnail2 OK to save file1 " + filename1 + " for " + data.Length);

                                return "";
                            }
                            AjouteDebug("sendThumbnailForMedia cannot convert base64 string1!");
                            return "error: cannot convert base64 string!";
                        }
                    }
                    else
                    {
                        // "data:image/png;base64," is 22 characters, so Substring(22) leaves only
                        // the payload. The PNG bytes are written unchanged under whatever
                        // extension the path was given.
                        if (thumb.base64.StartsWith("data:image/png;base64,"))
                        {
                            thumb.base64 = thumb.base64.Substring(22);
                            data = Convert.FromBase64String(thumb.base64);
                            if (data != null)
                            {

                                
                                System.IO.File.WriteAllBytes(filename1, data);

                                AjouteDebug("sendThumbnail2 OK to save file");
                                // With duplicate == 1, the same file name is also copied under
                                // mediasDir's bis\thumbnails folder, replacing any earlier copy.
                                if (duplicate == 1)
                                {
                                    var filename2 = mediasDir + "bis\\thumbnails\\" + Path.GetFileName(filename1);
                                    creeTousDirectory(filename2);
                                    AjouteDebug("sendThumbnail2 duplicate to " + filename2);
                                    System.IO.File.Copy(filename1, filename2, true);

                                    // The returned value is built from mediasURL, with slashes
                                    // turned into backslashes and "%20" turned back into spaces.
                                    filename2 = mediasURL + "bis/thumbnails/" + Path.GetFileName(filename1);
                                    filename2 = filename2.Replace("/", "\\");
                                    filename2 = filename2.Replace("%20", " ");
                                    AjouteDebug("sendThumbnail2 return: " + filename2);
                                    return filename2;
                                }
                                return "";
                            }
                            AjouteDebug("sendThumbnail cannot convert base64 string!");
                            return "error: cannot convert base64 string!";
                        }
                        else
                        {
                            // A payload starting with "error" means the client had no image to
                            // send. The default thumbnail is copied over the target and the call
                            // reports success.
                            if (thumb.base64.StartsWith("error"))
                            {

                                var filename2 = mediasDir + "\\defaultThumb.jpg";
                                System.IO.File.Copy(filename2, filename1, true);
                                return "";
                            }
                            AjouteDebug("string not start with base64 command");
                            // The whole rejected payload is logged so the unexpected prefix can be
                            // seen.
                            AjouteDebug(thumb.base64);
                            return "error:string not start with base64 command";
                        }
                    }
                }
                catch (Exception e)
                {
                    // This inner handler adds the target path to the log, which the outer handler
                    // cannot do.
                    AjouteDebug("sendThumbnail2  filename=" + filename1 + " exception= " + e.Message);
                    return "error:" + e.Message;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("sendThumbnail2 error: " + e.Message);
                return "error:" + e.Message;
            }
            return "error";
        }

        /// <summary>
        /// save thumbnail of an object in the good Databases directory
        /// </summary>
        /// <param name="thumb"></param>
        /// <returns></returns>
        [Authorize]
        [HttpPost]
        public string sendThumbnail(TELREVEXThumbnail thumb)
        {
            // Checks input and access the same way as sendThumbnail2, with no playing-table id,
            // extension or duplicate options. The upload is turned into a JPEG through
            // WindowsThumbnailProvider.
            try
            {

                if (thumb == null)
                {
                    AjouteDebug("sendThumbnail thumb is null");
                    return "error:thumb is null";
                }
                if (thumb.databaseName == null || thumb.databaseName == "")
                {
                    AjouteDebug("sendThumbnail databaseName is null or empty");
                    return "error:databaseName is null or empty";
                }
                if (thumb.base64 == null || thumb.base64 == "")
                {
                    AjouteDebug("sendThumbnail base64 is null or empty!");
                    return "error:base64 is null or empty!";
                }
                AjouteDebug("sendThumbnail databaseName=" + thumb.databaseName + " id=" + thumb.id);
                myViewBag hvm = getViewBag(false);
                if (hvm == null) return "error: viewbag not found";

                string databaseName1 = thumb.databaseName.TrimEnd(new char[] { '/' });
                databaseName1 = transString(databaseName1, false);

                var mim = verifyIfUserCanAccessMedia(hvm, databaseName1 + ".xml", 5, true);
                if (mim == null)
                {
                    AjouteDebug("sendThumbnail not authorized");
                    return "error:not authorized";
                }

                var filename = mediasDir + "\\misc\\Databases\\" + databaseName1 + ".xml";
                filename = sanitizeFilename(filename);
                // The high-resolution file sits beside the thumbnail: idhigh_<id>.jpg in the
                // database's temp folder, or <db>high_xml.jpg when id is 0.
                string highResName;
                string filename1 = "";

                if (thumb.id != 0) filename1 = System.IO.Path.GetDirectoryName(filename) + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(databaseName1) + "\\id_" + thumb.id + ".jpg";
                else filename1 = System.IO.Path.GetDirectoryName(filename) + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(databaseName1) + "_xml.jpg";

                if (thumb.id != 0) highResName = System.IO.Path.GetDirectoryName(filename) + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(databaseName1) + "\\idhigh_" + thumb.id + ".jpg";
                else highResName = System.IO.Path.GetDirectoryName(filename) + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(databaseName1) + "high_xml.jpg";

                AjouteDebug("sendThumbnail thumb=" + filename1 + " highResName=" + highResName);
                creeTousDirectory(filename1);

                byte[] data = null;
                try
                {
                    if (thumb.base64.StartsWith("data:image/png;base64,"))
                    {
                        thumb.base64 = thumb.base64.Substring(22);
                        data = Convert.FromBase64String(thumb.base64);
                        if (data != null)
                        {
                            // In high-res mode the upload is kept as the high-res file. A 512×512
                            // thumbnail of it is then written as JPEG to filename1. If that step
                            // fails, the high-res file stays on disk and an error is returned.
                            if (thumb.highRes)
                            {
                                System.IO.File.WriteAllBytes(highResName, data);
                                try
                                {
                                    Size size = new Size(512, 512);
                                    Bitmap image = WindowsThumbnailProvider.GetThumbnail(
                                          highResName, size.Width, size.Height, ThumbnailOptions.None);
                                    
                                    image.Save(filename1, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    image.Dispose();

                                } catch (Exception ez) {
                                    AjouteDebug("sendThumbnail  filename=" + filename1 + " exception= " + ez.Message);
                                    return "error:" + ez.Message;
                                }
                                
                            }
                            else
                            {
                                // Otherwise the PNG bytes are first written to filename1. The
                                // thumbnail provider then reads that same file and its JPEG output
                                // replaces it.
                                System.IO.File.WriteAllBytes(filename1, data);
                                try
                                {
                                    Size size = new Size(512, 512);
                                    Bitmap image = WindowsThumbnailProvider.GetThumbnail(
                                          filename1, size.Width, size.Height, ThumbnailOptions.None);

                                    image.Save(filename1, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    image.Dispose();

                                    // Replace acts on every ".jpg" in the path, giving the .png
                                    // sibling of the thumbnail. That file is deleted if present,
                                    // and any failure to delete is ignored.
                                    filename1 = filename1.Replace(".jpg", ".png");
                                    try
                                    {
                                        File.Delete(filename1);
                                    }
                                    catch { }
                                }
                                catch (Exception ez) {
                                    AjouteDebug("sendThumbnail  filename=" + filename1 + " exception= " + ez.Message);
                                    return "error:" + ez.Message;
                                }
                            }
                            
                            return "";
                        }
                        AjouteDebug("sendThumbnail cannot convert base64 string!");
                        return "error: cannot convert base64 string!";
                    }
                    else
                    {
                        // As in sendThumbnail2, a payload starting with "error" gets an empty,
                        // successful reply.
                        if (thumb.base64.StartsWith("error"))
                        {
                            
                            var filename2 = mediasDir + "\\defaultThumb.jpg";
                            System.IO.File.Copy(filename2, filename1, true);
                            try
                            {
                                File.Delete(filename1);
                            }
                            catch { }
                            return "";
                        }
                        AjouteDebug("string not start with base64 command");
                        AjouteDebug(thumb.base64);
                        return "error:string not start with base64 command";
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("sendThumbnail  filename=" + filename1 + " exception= " + e.Message);
                    return "error:" + e.Message;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("sendThumbnail error: " + e.Message);
                return "error:" + e.Message;
            }
            
        }

        /// <summary>
        /// Thin GET wrapper. All checks and the deletion itself happen in deleteMediaTELREVEX.
        /// </summary>
        [Authorize]
        [HttpGet]
        public string deleteMedia(string name, int type, bool deleteFromPlaylist=false)
        {
            return deleteMediaTELREVEX(name, type, deleteFromPlaylist);
        }

        /// <summary>
        /// Returns 1 as soon as any listed item, or any file under a listed folder, is used by a
        /// database. Returns 0 when none is. Returns -1 for empty input, no view bag, an unknown
        /// id, a type other than 1 or 5, missing rights, or an exception. Items are handled in list
        /// order, so an earlier item in use returns 1 before a later item's rights are checked.
        /// </summary>
        [Authorize]
        [HttpPost]
        public int verifyIfMediaIsInUse(EmployeeDeleteList edl)
        {
            if (edl == null || edl.employeeIDs == null || edl.employeeIDs.Count == 0)
            {
                AjouteDebug("verifyIfMediaIsInUse error: edl=null");
                return -1;
            }
            myViewBag hvm = getViewBag(true);
            if (hvm == null)
            {
                AjouteDebug("verifyIfMediaIsInUse error: no viewbag");
                return -1;
            }

            bool wa = false;
            try
            {
                for (int ma = 0; ma < edl.employeeIDs.Count; ma++)
                {
                    int id = edl.employeeIDs[ma];
                    // Items are looked up by id within the user's company. putArgument is called
                    // before the item's fields are read, as in updateMediasInDirectory.
                    TELREVEXScheduler.sources.MediaItems mi0 = hvm.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(hvm.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                    if (mi0 == null)
                    {
                        AjouteDebug("verifyIfMediaIsInUse user cannot mi=null for  id=" + id + " for user " + hvm.telrevexUser.email);
                        return -1;
                    }
                    mi0.putArgument();

                    string mi = "";
                    // A top-level item (level 0) is named from its own id. Otherwise the item name
                    // and a backslash are added to its parent's full name, and the result is the
                    // path used for the access check.
                    if (mi0.level == 0)
                    {
                        mi = getFullMediaItemName1(hvm, id, "");
                    }
                    else
                    {
                        mi = getFullMediaItemName1(hvm, mi0.level, mi0.name+"\\");
                    }
                    switch (mi0.type)
                    {
                        // For media, bit 20 of webAccessRights must be set and bit 21 (logged as
                        // read only) must be clear. The folder access check is then made with type
                        // 0.
                        case 1:

                            wa = hvm.myTELREVEXHelper.getBitFromValue(hvm.telrevexUser.webAccessRights, 20);
                            if (wa == false)
                            {
                                AjouteDebug("verifyIfMediaIsInUse user cannot use medias  id=" + id + " for user " + hvm.telrevexUser.email);
                                return -1;
                            }
                            wa = hvm.myTELREVEXHelper.getBitFromValue(hvm.telrevexUser.webAccessRights, 21);
                            if (wa == true)
                            {
                                AjouteDebug("verifyIfMediaIsInUse read only  id=" + id + " for user " + hvm.telrevexUser.email);
                                return -1;
                            }

                            // verify if he can make changes on the current directory (not read only)
                            if (verifyIfUserCanAccessMedia(hvm, mi, 0,false) == null)
                            {
                                AjouteDebug("verifyIfMediaIsInUse cannot access media directory id=" + id + " for user " + hvm.telrevexUser.email);
                                return -1;
                            }

                            // Unless the low four bits of webAccessval1 equal 1, items with bit
                            // 16384 of var1 are refused. For example, webAccessval1 17 gives 17 &
                            // 15 = 1 and skips this test, while 18 gives 2 and applies it.
                            if (!((hvm.telrevexUser.webAccessval1 & 15) == 1))
                            {
                                if ((mi0.var1 & 16384) == 16384)
                                {
                                    AjouteDebug("verifyIfMediaIsInUse cannot delete this directory (2)!");
                                    return -1;
                                }
                            }
                            break;
                        // For databases only bit 1 of webAccessRights is needed, followed by the
                        // access check with type 5.
                        case 5:
                            wa = hvm.myTELREVEXHelper.getBitFromValue(hvm.telrevexUser.webAccessRights, 1);
                            if (wa == false)
                            {
                                AjouteDebug("verifyIfMediaIsInUse user cannot access databases  id=" + id + " for user " + hvm.telrevexUser.email);
                                return -1;
                            }
                            // verify if he can make changes on the current directory (not read only)
                            if (verifyIfUserCanAccessMedia(hvm, mi, 5, false) == null)
                            {
                                AjouteDebug("verifyIfMediaIsInUse user cannot access databases(1)  id=" + id + " for user " + hvm.telrevexUser.email);
                                return -1;
                            }
                            break;
                        default:
                            AjouteDebug("verifyIfMediaIsInUse user only for Medias & Databases  id=" + id + " for user " + hvm.telrevexUser.email);
                            return -1;
                    }

                    // For a folder, every descendant from getAllChildMedias is examined, but only
                    // file entries (dirType 0) are looked up in the database table. Child folders
                    // are not queried themselves.
                    if (mi0.dirType == 1)
                    {
                        var lstmi = hvm.myTELREVEXHelper.getAllChildMedias(mi0,null);
                        if (lstmi != null)
                        {
                            AjouteDebug("verifyIfMediaIsInUse count=" + lstmi.Count);
                            for (int i = 0; i < lstmi.Count; i++)
                            {
                                if (lstmi[i].dirType == 0)
                                {
                                    var dbl = hvm.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXMediasDatabasesSQL(lstmi[i].compteur, 0, 1);
                                    if (dbl != null && dbl.Count > 0)
                                    {
                                        AjouteDebug("verifyIfMediaIsInUse name=" + lstmi[i].name + " id=" + lstmi[i].compteur + " is in use");
                                        return 1;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A single file is looked up directly by its id. A non-empty result means
                        // some database refers to it.
                        var dbl = hvm.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXMediasDatabasesSQL(id, 0, 1);
                        if (dbl != null && dbl.Count > 0)
                        {
                            AjouteDebug("verifyIfMediaIsInUse name=" + mi0.name + " id=" + id + " is in use");
                            return 1;
                        }
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                // The exception is only logged, and control falls through to the -1 return.
                AjouteDebug("verifyIfMediaIsInUse error: " + ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// Thin GET wrapper around deleteDirectoryTELREVEX.
        /// </summary>
        [Authorize]
        [HttpGet]
        public string deleteDirectory(int id, int type)
        {
            return deleteDirectoryTELREVEX(id, type);
        }

        /// <summary>
        /// Returns -1 when there is no view bag. Otherwise it returns whatever
        /// deleteDirectoryPreviewTELREVEX computes for this id and type.
        /// </summary>
        [Authorize]
        [HttpGet]
        public int deleteDirectoryPreview(int id, int type)
        {
            myViewBag hvm = getViewBag(true);
            if (hvm == null)
            {
                return -1;
            }
            else
                return deleteDirectoryPreviewTELREVEX(hvm, id, type);
        }

        /// <summary>
        /// Thin wrapper. The optional title is passed through to renameDirectoryTELREVEX as is.
        /// </summary>
        [Authorize]
        [HttpGet]
        public string renameDirectory(string name, int id, int type,string title="")
        {
            return renameDirectoryTELREVEX(name, id, type, title);
        }

        /// <summary>
        /// Thin POST wrapper around renameMediaItemTELREVEX.
        /// </summary>
        [Authorize]
        [HttpPost]
        public string renameMediaItem(string name, int id, int type)
        {
            return renameMediaItemTELREVEX(name, id, type);
        }


        /// <summary>
        /// The optional new name is checked with validateString first. A result of -1 returns null
        /// without pasting anything.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IEnumerable<TelrevexAngMediaItem> pasteDirectory(int level, int copyId, int type, string newName = "", bool force = false, bool eraseAll = false, bool pasteContentMode = false)
        {
            if (validateString(newName, true) == -1) return null;

            return pasteDirectoryTELREVEX(level, copyId, type, newName,force,eraseAll,pasteContentMode);
        }


        /// <summary>
        /// Thin wrapper that passes the move request and pasteContentMode to
        /// changeLevelDirectoryTELREVEX.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IEnumerable<TelrevexAngMediaItem> changeLevelDirectory(int newLevel, int Id, int type, bool pasteContentMode = false)
        {

            return changeLevelDirectoryTELREVEX(newLevel, Id, type, pasteContentMode);
        }


        /// <summary>
        /// Pastes several items, given as a comma-separated id list, into one level. Entries that
        /// do not parse, or that parse as 0, are skipped. For example, "12,x,0,7" pastes only 12
        /// and 7. Each paste uses an empty new name and default eraseAll and pasteContentMode. Only
        /// the first returned item of each paste is kept. Null is returned after an exception.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IEnumerable<TelrevexAngMediaItem> pasteDirectory2(int level, string copyIds, int type, bool force = false)
        {
            try
            {
                List<TelrevexAngMediaItem> lmdl = new List<TelrevexAngMediaItem>();
                var ids = copyIds.Split(new char[] { ',' }).ToList();
                if (ids != null && ids.Count > 0)
                {
                    for (int j = 0; j < ids.Count; j++)
                    {
                        int copyId = 0;
                        try
                        {
                            // A parse failure is swallowed, leaving copyId at 0 so the entry is
                            // skipped.
                            copyId = int.Parse(ids[j]);
                        }
                        catch
                        {
                        }
                        if (copyId != 0)
                        {
                            var md1 = pasteDirectoryTELREVEX(level, copyId, type, "", force).ToList();
                            if (md1 != null && md1.Count > 0)
                            {
                                lmdl.Add(md1[0]);
                            }
                        }
                    }
                    return lmdl;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("pasteDirectory2  Exception error:" + ex.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Refreshes one media folder from disk. Returns "Changes" when updateMediaItemLibraries
        /// reports true and "OK" otherwise; errors and refusals come back as strings.
        /// </summary>
        [Authorize]
        [HttpPost]
        public string updateMediasInDirectory(int level)
        {
            string res = "";
            // Level 0 and negative levels are rejected before any lookup.
            if (level <= 0)
            {
                res = "error: bad level";
                AjouteDebug("updateMediasInDirectory " + res);
                return res;
            }
            myViewBag hvm = getViewBag(true);
            if (hvm == null)
            {
                res = "error: no viewbag";
                AjouteDebug("updateMediasInDirectory " + res);
                return res;
            }
            // Users with webAccessval3 equal to 19 may never run this update.
            if (hvm.telrevexUser.webAccessval3 == 19)
            {
                AjouteDebug("updateMediasInDirectory not authorized for user with specialUserType=19");
                return "error: not authorized";
            }
            var name = getFullMediaItemName1(hvm, level, "");
            // The trailing backslash is removed before the access check, which also gets extra
            // arguments beyond the ones used elsewhere in this file.
            name = name.TrimEnd(new char[] { '\\' });
            if (verifyIfUserCanAccessMedia(hvm, name, 0, true, null, true) == null)
            {
                AjouteDebug("updateMediasInDirectory not authorized for ID=" + level + " name=" + name);
                res = "error: not authorized";
                return res;
            }
            try
            {
                TELREVEXScheduler.sources.MediaItems mimd = hvm.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(hvm.myTELREVEXHelper.TELREVEX.myCompanyID, level);
                if (mimd == null)
                {
                    res = "error: MediaItem not found";
                    AjouteDebug("updateMediasInDirectory " + res);
                    return res;
                }
                // Only media folders (type 1) can be refreshed.
                if (mimd.type != 1)
                {
                    res = "error: not a media level!";
                    AjouteDebug("updateMediasInDirectory " + res);
                    return res;
                }
                mimd.putArgument();
                // Same bit 16384 rule on var1 as in verifyIfMediaIsInUse, bypassed when the low
                // four bits of webAccessval1 equal 1.
                if (!((hvm.telrevexUser.webAccessval1 & 15) == 1))
                {
                    if ((mimd.var1 & 16384) == 16384)
                    {
                        res = "rights error";
                        AjouteDebug("updateMediasInDirectory " + res);
                        return res;
                    }
                }
                var res1 = hvm.myTELREVEXHelper.updateMediaItemLibraries(8,false,hvm.telrevexUser, level,false);
                legalDocVerifeSiDoitMettreAJourFichier(hvm,level);

                AjouteDebug("updateMediasInDirectory res=" + res1.ToString());
                // The parent level and this item are passed together, so the composite thumbnail
                // of this folder alone is rebuilt in the parent's temp folder. Composites for its
                // subfolders then follow through createThumbnails' recursion. updateImageSize
                // afterwards walks the whole subtree.
                createThumbnails(hvm, mimd.level, mimd);
                AjouteDebug("updateMediasInDirectory après final");
                updateImageSize(hvm, level);

                // The URL is lowercased so the host test below ignores case. Only for one fixed
                // host and one fixed level, the modified time of four design files is set to now
                // when they exist. Every schedule level named "checkoutsv3", in any case, is then
                // published.
                string mediasURL1 = mediasURL.ToLower();

                AjouteDebug("updateMediasInDirectory level=" + level);
                if (mediasURL1.Contains("norvanix.braralin.eu") && level == 405507)
                {
                    AjouteDebug("updateMediasInDirectory Updating CheckoutV3");
                    var f1v1 = mediasDir + "\\designs\\NORVANIX\\MODELES\\Signboard Caisses\\Express_checkout_NewForV3.emi";
                    if (File.Exists(f1v1))
                    {
                        AjouteDebug("updateMediasInDirectory design trouve");

                        FileInfo fi1v1 = new FileInfo(f1v1);
                        fi1v1.LastWriteTime = DateTime.Now; // date New du Media
                    }
                    var f1x1 = mediasDir + "\\designs\\NORVANIX\\MODELES\\Signboard Caisses\\Express_checkout_NewForV3.xml";
                    if (File.Exists(f1x1))
                    {
                        AjouteDebug("updateMediasInDirectory design trouve1");
                        FileInfo fi1x1 = new FileInfo(f1x1);
                        fi1x1.LastWriteTime = DateTime.Now; // date New du Media
                    }
                    var f2x1 = mediasDir + "\\designs\\NORVANIX\\MODELES\\Signboard Caisses\\Standard_checkout_NewForV3.emi";
                    if (File.Exists(f2x1))
                    {
                        AjouteDebug("updateMediasInDirectory design trouve2");
                        FileInfo fi2x1 = new FileInfo(f2x1);
                        fi2x1.LastWriteTime = DateTime.Now; // date New du Media
                    }
                    var f2v1 = mediasDir + "\\designs\\NORVANIX\\MODELES\\Signboard Caisses\\Standard_checkout_NewForV3.xml";
                    if (File.Exists(f2v1))
                    {
                        AjouteDebug("updateMediasInDirectory design trouve3");
                        FileInfo fi2v1 = new FileInfo(f2v1);
                        fi2v1.LastWriteTime = DateTime.Now; // date New du Media
                    }
                    Dictionary<int, ScheduleLevels> scl = hvm.myTELREVEXHelper.getScheduleLevels(hvm.telrevexUser, true);
                    if (scl != null && scl.Count > 0)
                    {
                        foreach (int k in scl.Keys)
                        {
                            ScheduleLevels sl = scl[k];
                            if (sl.name.ToLower() == "checkoutsv3")
                            {
                                sl.putArgument();
                                sl.fullName = hvm.myTELREVEXHelper.getFullScheduleLevelName(hvm.telrevexUser, sl.compteur);
                                AjouteDebug("updateMediasInDirectory trouvé sl" + sl.fullName + " name=" + sl.name);
                                publishSchedule(hvm, 1, sl.compteur, 0, sl);
                            }
                        }
                    }
                }

                // Every step above runs whether or not res1 is true. res1 only chooses the reply
                // text.
                if (!res1) return "OK";
                return "Changes";
   
            }
            catch (Exception ex)
            {
                res = "error: exception: " + ex.Message;
                AjouteDebug("updateMediasInDirectory " + res);
                return res;
            }
        }




        /// <summary>
        /// Finds one image path to stand for a folder. It takes the first file at this level whose
        /// extension is in the list. Failing that, it takes the first subfolder with a non-empty
        /// description, returned as it stands. Failing that, it searches subfolders depth first. It
        /// returns "" when nothing is found or on an exception.
        /// </summary>
        string getImagePourThumbnail(myViewBag hvm, int level)
        {
            try
            {
                var lmi = hvm.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(hvm.myTELREVEXHelper.TELREVEX.myCompanyID, level, null, "", false, "", false);
                if (lmi != null && lmi.Count > 0)
                {
                    for (int i = 0; i < lmi.Count; i++)
                    {
                        if (lmi[i].dirType == 0)
                        {
                            string extension = System.IO.Path.GetExtension(lmi[i].name);
                            // The comparison is case-sensitive, so a file ending in ".JPG" is not
                            // picked.
                            if (extension == ".jpg" || extension == ".png" || extension == ".jpeg" || extension == ".mp4" || extension == ".pdf"
                             || extension == ".psd" || extension == ".webp" || extension == ".webm")
                            {
                                string name = getFullMediaItemName1(hvm, lmi[i].compteur, "");
                                name = name.TrimEnd(new char[] { '\\' });
                                return name;
                            }
                        }
                    }

                    // cherche sub directory
                    for (int i = 0; i < lmi.Count; i++)
                    {
                        if (lmi[i].dirType == 1)
                        {
                            if (lmi[i].description != "")
                            {
                                return lmi[i].description;
                            }
                        }
                    }
                    for (int i = 0; i < lmi.Count; i++)
                    {
                        if (lmi[i].dirType == 1)
                        {
                            var res = getImagePourThumbnail(hvm, lmi[i].compteur);
                            if (res != "") return res;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                AjouteDebug("getImagePourThumbnail level=" + level + " exception=" + ex.Message);
            }
            return "";
        }
        /// <summary>
        /// Collects at most four image entries for one folder, in listing order. A subfolder adds
        /// its description or else getImagePourThumbnail's result, and a file adds its full name
        /// when its extension is listed. For a listing [A (no description), b.txt, c.jpg, D
        /// (description d.png), e.png, f.mp4], it returns A's found image, c.jpg, d.png and e.png,
        /// and f.mp4 is never reached.
        /// </summary>
        List<string> createThumbnails1(myViewBag hvm, int level)
        {
            int i = 0;
            List<string> lstImages = new List<string>();

            try
            {

                var lmi = hvm.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(hvm.myTELREVEXHelper.TELREVEX.myCompanyID, level, null, "", false, "", false);
                if (lmi != null && lmi.Count > 0)
                {
                    // The count test sits in the loop condition, so scanning stops once four
                    // entries are held.
                    for (i = 0; i < lmi.Count && lstImages.Count < 4; i++)
                    {
                        
                        if (lmi[i].dirType == 1)
                        {
                            if (lmi[i].description != "")
                            {
                                 lstImages.Add(lmi[i].description);
                            } else
                            {
                                var  res = getImagePourThumbnail(hvm, lmi[i].compteur);
                                if (res != "") lstImages.Add(res);
                                else AjouteDebug("createThumbnails1 img empty for level " + level + " for name=" + lmi[i].name);
                            }

                        } else
                        {
                            string extension = System.IO.Path.GetExtension(lmi[i].name);
                            if (extension == ".jpg" || extension == ".png" || extension == ".jpeg" || extension == ".mp4" || extension == ".pdf"
                             || extension == ".psd" || extension == ".webp" || extension == ".webm")
                            {
                                string name = getFullMediaItemName1(hvm, lmi[i].compteur, "");
                                name = name.TrimEnd(new char[] { '\\' });
                                lstImages.Add(name);
                            }
                        }
                    }
                }
                else
                {
                    AjouteDebug("createThumbnails1 no item for level " + level);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("createThumbnails1 " + ex.Message);
            }
            return lstImages;
        }


        /// <summary>
        /// Walks the folder tree under mediasDir\videos. updateThumbnail is called for each file
        /// with its full path and the user's Compteur, and then each subfolder is visited. Each
        /// call catches its own exceptions, so a failing subfolder does not stop its siblings.
        /// </summary>
        void updateImageSize(myViewBag hvm, int level)
        {
            try
            {
                string name = getFullMediaItemName1(hvm, level, "");
                name = name.TrimEnd(new char[] { '\\' });
                name = mediasDir + "\\videos\\" + name;
                AjouteDebug("updateImageSize level=" + level + " root=" + name);
                var lmi = hvm.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(hvm.myTELREVEXHelper.TELREVEX.myCompanyID, level, null, "", false, "", false);
                if (lmi != null && lmi.Count > 0)
                {
                    for (int i=0;i<lmi.Count;i++)
                    {
                        if (lmi[i].dirType == 0)
                        {
                            string fichier = name + "\\" + lmi[i].name;
                            hvm.myTELREVEXHelper.updateThumbnail(lmi[i], fichier, hvm.telrevexUser.Compteur);
                        }
                    }
                    for (int i = 0; i < lmi.Count; i++)
                    {
                        if (lmi[i].dirType == 1)
                        {
                            updateImageSize(hvm, lmi[i].compteur);
                        }
                    }
                }
            } catch (Exception e)
            {
                AjouteDebug("updateImageSize error=" + e.Message);
            }

        }

        /// <summary>
        /// Builds a composite JPEG for each folder and stores it in the temp folder of that
        /// folder's parent, then recurses. With selectedMi, only that item is handled and level
        /// must be its parent. Without it, every subfolder of level is handled.
        /// </summary>
        void createThumbnails(myViewBag hvm, int level,TELREVEXScheduler.sources.MediaItems selectedMi)
        {
            int i = 0;

            var mi = new List<TELREVEXScheduler.sources.MediaItems>();
            var lstImages = new List<string>();
            // HttpContext.Current must be available, since the configuration is read from
            // application state. The shared fields fond and fondp are filled once from the
            // application folder when empty, and are then reused by every call.
            TELREVEXScheduler.sources.configuration configuration = (System.Web.HttpContext.Current.Application["Configuration"] as TELREVEXScheduler.sources.configuration);
            if (fond == "") {
                fond = configuration.applicationDir + "\\dossier.png";
            }
            if (fondp == "")
            {
                fondp = configuration.applicationDir + "\\dossier_portrait.png";
            }
            try
            {
                if (selectedMi != null) // if selectedMi != null then level is the level of mediaItem where to work
                {
                    mi.Add(selectedMi);
                }
                else
                {
                    var lmi = hvm.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(hvm.myTELREVEXHelper.TELREVEX.myCompanyID, level, null, "", false, "", false);
                    if (lmi != null && lmi.Count > 0)
                    {
                        for (i = 0; i < lmi.Count; i++)
                        {
                            if (lmi[i].dirType == 1)
                            {
                                mi.Add(lmi[i]);
                            }
                        }
                    }
                }
                if (mi.Count > 0)
                {
                    // The output path is mediasDir\videos\<level name>\temp\<folder name>.jpg. For
                    // example, level "Shop\Promo" and folder "Summer" give
                    // ...\videos\Shop\Promo\temp\Summer.jpg.
                    string name = getFullMediaItemName1(hvm, level, "");
                    name = name.TrimEnd(new char[] { '\\' });
                    AjouteDebug("createThumbnails origName=" + name);
                    for (i=0; i < mi.Count; i++)
                    {
                        var filename1 = mediasDir + "\\videos\\" + name + "\\temp\\" + mi[i].name + ".jpg";
                        lstImages= createThumbnails1(hvm, mi[i].compteur);
                        if (lstImages.Count > 0)
                        {
                            List<string> lstImages1 = new List<string>();
                            for (int n=0;n< lstImages.Count;n++)
                            {
                                AjouteDebug("createThumbnails images[" + n + "]=" + lstImages[n]);
                                // Entries are resolved under mediasDir\videos and dropped when no
                                // such file exists. A description that is not an existing relative
                                // path is dropped here.
                                var name1 = mediasDir + "\\videos\\" + lstImages[n];
                                if (File.Exists(name1))
                                {
                                    lstImages1.Add(name1);
                                }
                            }
                            // CombineImages runs only when at least one of the up to four images
                            // exists.
                            if (lstImages1.Count>0) {
                                AjouteDebug("createThumbnails final filename1=" + filename1 + " for level=" + level);
                                CombineImages(hvm, fond, fondp,filename1, lstImages1);
                            }
                            var im = mi[i];
                            im.putArgument();
                            // Bit 2 of var5 is set and saved once for each folder whose list was
                            // non-empty, even if none of its files existed. The check stops a
                            // second +2 from carrying into bit 4.
                            if (!((im.var5 & 2) == 2))
                            {
                                im.var5 += 2;
                                im.faitArgument();
                                hvm.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(im, 0);
                            }
                        } else
                        {
                            AjouteDebug("createThumbnails no thumbnail!! for level " + filename1);
                        }
                    }
                    // Recursion comes after all composites at this level are written. It passes
                    // null, so each folder's own subfolders get composites, down the whole tree.
                    for (i = 0; i < mi.Count; i++)
                    {
                        createThumbnails(hvm, mi[i].compteur, null);
                    }
                }

            }
            catch(Exception e)
            {
                AjouteDebug("createThumbnails " + e.Message);
            }
        }


    }
}
