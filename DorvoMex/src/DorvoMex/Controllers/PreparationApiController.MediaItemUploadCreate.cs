/*
 * Produces three things for the media library: a PDF import certificate for a stored media item, a
 * media record with its file on disk for an uploaded file, and a name-clash check run before a
 * batch upload. The certificate path fills placeholders in a Word template with DevExpress
 * RichEdit, swaps in a logo and a thumbnail, and exports the result as a PDF. Each path first
 * turns a folder or item ID into a path with getFullMediaItemName1 and passes it to
 * verifyIfUserCanAccessMedia; a null result stops the work. Failures are logged with AjouteDebug
 * and end in a null return or an error string on the first item, not a thrown exception. On
 * upload, the record's name must be settled and saved before the disk path is built, because that
 * path comes from the name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;
using DorvoMex.Helper;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using PdfExportOptions = DevExpress.XtraPrinting.PdfExportOptions;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    { 
        /// <summary>
        /// Builds the certificate for the media item whose ID is in tvtParams.var1. It returns new
        /// parameters whose command1 points to the PDF it wrote. It returns null when the ID is 0,
        /// when access is denied, when the item or its template cannot be loaded, or when any
        /// exception is caught.
        /// </summary>
        private TVTAwesomiumParams getImportCertificate(myViewBag v, TVTAwesomiumParams tvtParams)
        {

            try
            {
                // The fr-FR culture reads and writes dates as day/month/year, in both ParseExact
                // and ToString below.
                System.Globalization.CultureInfo cultureinfo = new System.Globalization.CultureInfo("fr-FR");

                AjouteDebug("getImportCertificate tvtParams.var1=" + tvtParams.var1);
                var id = tvtParams.var1;
                // An ID of 0 means no item was given, so no certificate is made.
                if (id == 0) return null;
                var origName = getFullMediaItemName1(v, id, "");
                // Trailing backslashes are trimmed from the name before the access check; the
                // trimmed value is later printed as the #DOSSIER text.
                origName = origName.TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(v, origName, 0, false, null) == null)
                {
                    AjouteDebug("getImportCertificate not authorized for ID=" + id + " name=" + origName);
                    return null;
                }
                // The media file lives under the videos folder of mediasDir at its library path.
                var path = mediasDir + "\\videos\\" + origName;
                AjouteDebug("getImportCertificate pdf=" + path);
                string path2 = "";
                // The thumbnail lookup tries the per-video temp name first, then the directory
                // variant. If neither exists, or the media file itself is absent, path2 stays
                // empty and the second template image is left as it is.
                if (File.Exists(path))
                {
                    path2 = WindowsThumbnailProvider.getVignetteVideoTempName(path);
                    AjouteDebug("getImportCertificate: ask thumbnail=" + path2);
                    if (!File.Exists(path2))
                    {
                        path2 = WindowsThumbnailProvider.getVignetteVideoDirTempName(path);
                        AjouteDebug("getImportCertificate: ask thumbnail2=" + path2);
                        if (!File.Exists(path2))
                        {
                            AjouteDebug("getImportCertificate: pas trouvé");
                            path2 = "";
                        }
                    }
                }
                // The record is reloaded from SQL, and putArgument is called on it before its
                // condSEI is read further down.
                var mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                if (mi != null)
                {
                    mi.putArgument();
                    AjouteDebug("getImportCertificate mi.condSEI=" + mi.condSEI + " origName1=" + origName);

                    TVTAwesomiumParams tvtParams2 = new TVTAwesomiumParams();

                    // applicationDir comes from the Configuration object in application state. It
                    // holds the default logo and the certificate templates.
                    configuration myConfiguration = HttpContext.Current.Application["Configuration"] as configuration;
                    string localDir = myConfiguration.applicationDir;

                    // The PDF file name is the last group of a new GUID. For example, a GUID
                    // ending in "-9c1d4e5f6a7b" gives "9c1d4e5f6a7b", which is 12 hex digits, so
                    // concurrent exports do not collide.
                    Guid guid = Guid.NewGuid();
                    string word = guid.ToString();
                    int index = word.LastIndexOf('-');
                    if (index != -1)
                    {
                        word = word.Substring(index + 1);
                    }

                    var path1 = localDir + "\\tvtLegalDefaultLogo.png";
                    var path1Source = localDir + "\\certificatSource.docx";
                    // A second template is chosen when the lowercased folder path contains that
                    // specific folder segment; every other path uses the default template.
                    if (origName.ToLower().Contains("veldania\\" ))
                    {
                        path1Source = localDir + "\\certificatSourceVeldania.docx";
                    }
                 

                    // The output goes to exportPDFs under mediasDir. command1 at the end points to
                    // this same file name.
                    var path2Out = mediasDir + "\\exportPDFs\\" + word + ".pdf";

                    string v3 = "";
                    string v3sub = "";

                    // The server is disposed at the end of the using block, so the export has to
                    // happen inside it.
                    using (RichEditDocumentServer server = new RichEditDocumentServer())
                    {
                        // LoadDocument returns false for a template it cannot read. That case is
                        // logged and yields null, and no PDF is written.
                        bool result = server.LoadDocument(path1Source, DocumentFormat.OpenXml);
                        if (result)
                        {
                            Document document = server.Document;

                            // Each placeholder is handled the same way: FindAll collects every
                            // occurrence in the whole document range, then each one is replaced
                            // with the value.
                            v3 = "#FICHIER";
                            v3sub = mi.name;

                            DocumentRange[] ranges = document.FindAll(v3, SearchOptions.None, document.Range);
                            if (ranges != null)
                            {
                                for (int i = 0; i < ranges.Length; i++)
                                {
                                    document.Replace(ranges[i], v3sub);
                                }
                            }

                            v3 = "#TITLE";
                            v3sub = mi.title;
                            // A title of 60 characters or more gets one CRLF after character 60.
                            // For example, a 75-character title becomes 60 characters, a break,
                            // then 15 characters. A 150-character title still gets only that one
                            // break.
                            if (v3sub.Length >= 60)
                            {
                                string v67 = v3sub.Substring(0, 60) + "\r\n" + v3sub.Substring(60);
                                v3sub = v67;
                            }
                            // An empty title falls back to the file name. This check runs after
                            // the split, so it only applies when the title was empty.
                            if (v3sub == "") v3sub = mi.name;

                            ranges = document.FindAll(v3, SearchOptions.None, document.Range);
                            if (ranges != null)
                            {
                                for (int i = 0; i < ranges.Length; i++)
                                {
                                    document.Replace(ranges[i], v3sub);
                                }
                            }

                            v3 = "#DOSSIER";
                            // The folder path gets the same single break after character 60 as the
                            // title.
                            v3sub = origName;
                            if (v3sub.Length >= 60)
                            {
                                string v67 = v3sub.Substring(0, 60) + "\r\n" + v3sub.Substring(60);
                                v3sub = v67;
                            }

                            ranges = document.FindAll(v3, SearchOptions.None, document.Range);
                            if (ranges != null)
                            {
                                for (int i = 0; i < ranges.Length; i++)
                                {
                                    document.Replace(ranges[i], v3sub);
                                }
                            }

                            v3 = "#MAIL";
                            // The author field is printed when set. Otherwise the current user's
                            // email is used.
                            v3sub = mi.author;
                            if (v3sub == "")
                            {
                                v3sub = v.tvtUser.email;
                            }

                            ranges = document.FindAll(v3, SearchOptions.None, document.Range);
                            if (ranges != null)
                            {
                                for (int i = 0; i < ranges.Length; i++)
                                {
                                    document.Replace(ranges[i], v3sub);
                                }
                            }

                            string PV = "";
                            string PV2 = "";
                            string PV3 = "";

                            // date20 stays at the current time unless a start date parses below.
                            // It later feeds #DATECREATION.
                            DateTime date20 = DateTime.Now;

                            // Values are pulled from condSEI under the keys "sd:" and "ed:". The
                            // first feeds #DATEPUBLICATION; the second feeds #DATEARCHIVAGE and,
                            // through PV3, #DATESUPPRESSION.
                            if (mi.condSEI != "")
                            {
                                PV = v.myTVTHelper.findArgument(mi.condSEI, "sd:");
                                PV2 = v.myTVTHelper.findArgument(mi.condSEI, "ed:");

                                if (PV2 != "")
                                {
                                    try
                                    {
                                        AjouteDebug("genereCertificatPourLegal C2=" + PV2);
                                        // The end date is rewritten with zero padding, so a day of
                                        // 5 and month of 3 come out as 05 and 03. If parsing
                                        // throws, the raw text is kept because the catch does
                                        // nothing.
                                        PV2 = System.DateTime.ParseExact(PV2, "d/M/yyyy", cultureinfo).ToString("dd/MM/yyyy", cultureinfo);
                                        AjouteDebug("genereCertificatPourLegal C2suite=" + PV2);
                                    }
                                    catch
                                    {

                                    }
                                }
                                // PV3 is copied after the reformatting, so the deletion date
                                // always matches the end date when one is present.
                                PV3 = PV2;

                                if (PV != "")
                                {
                                    try
                                    {
                                        AjouteDebug("genereCertificatPourLegal C3=" + PV);
                                        // date20 changes only when the start date parses. An
                                        // unparsable start keeps its raw text in PV and leaves
                                        // date20 at now.
                                        date20 = System.DateTime.ParseExact(PV, "d/M/yyyy", cultureinfo);
                                        PV = date20.ToString("dd/MM/yyyy", cultureinfo);
                                        AjouteDebug("genereCertificatPourLegal C3suite=" + PV);
                                    }
                                    catch
                                    {

                                    }
                                }

                            }
                            // "Document permanent" appears only when both dates are empty. If only
                            // the start is empty but an end date exists, the publication
                            // placeholder becomes empty text.
                            if (PV == "")
                            {
                                if (PV2 == "")
                                {
                                    PV = "Document permanent";
                                }
                            }
                            // Missing end dates get fixed wording for archiving and a fixed
                            // default date string for deletion.
                            if (PV2 == "") PV2 = "Pas de date de suppression";
                            if (PV3 == "") PV3 = "01/01/2042";
                            v3 = "#DATEPUBLICATION";
                            v3sub = PV;
                            ranges = document.FindAll(v3, SearchOptions.None, document.Range);
                            if (ranges != null)
                            {
                                for (int i = 0; i < ranges.Length; i++)
                                {
                                    document.Replace(ranges[i], v3sub);
                                }
                            }

                            v3 = "#DATEARCHIVAGE";
                            v3sub = PV2;
                            ranges = document.FindAll(v3, SearchOptions.None, document.Range);
                            if (ranges != null)
                            {
                                for (int i = 0; i < ranges.Length; i++)
                                {
                                    document.Replace(ranges[i], v3sub);
                                }
                            }
                            v3 = "#DATESUPPRESSION";
                            v3sub = PV3;
                            ranges = document.FindAll(v3, SearchOptions.None, document.Range);
                            if (ranges != null)
                            {
                                for (int i = 0; i < ranges.Length; i++)
                                {
                                    document.Replace(ranges[i], v3sub);
                                }
                            }



                            // The creation date shown is the earlier of mi.created and date20,
                            // except for permanent documents. For example, a record created on the
                            // 10th with a start date on the 2nd shows the 2nd, formatted
                            // "dd/MM/yyyy HH:mm".
                            v3 = "#DATECREATION";
                            var dateJ = mi.created;
                            if (PV != "Document permanent")
                            {
                                if (date20 < dateJ)
                                {
                                    dateJ = date20;
                                }
                            }
                            v3sub = dateJ.ToString("dd/MM/yyyy HH:mm", cultureinfo);
                            ranges = document.FindAll(v3, SearchOptions.None, document.Range);
                            if (ranges != null)
                            {
                                for (int i = 0; i < ranges.Length; i++)
                                {
                                    document.Replace(ranges[i], v3sub);
                                }
                            }
                            // A legal logo found for the item's level replaces the default logo in
                            // applicationDir. Its path is taken under the videos folder.
                            var logoLegal = chercheLogoForLegal(v, mi.level);
                            if (logoLegal != "")
                            {
                                path1 = mediasDir + "\\videos\\" + logoLegal;
                            }
                            AjouteDebug("getImportCertificate logo=" + path1);

                            // The images are collected before BeginUpdate, and step tracks them in
                            // order: the first image becomes the logo, the second becomes the
                            // thumbnail, and any later image matches neither branch and stays as
                            // it is.
                            ReadOnlyDocumentImageCollection images = document.Images.Get(document.Range);
                            document.BeginUpdate();
                            int step = 0;
                            foreach (DocumentImage image in images)
                            {
                                if (step == 0)
                                {
                                    step = 1;

                                    // The replacement keeps the box of the old image. The old
                                    // range is deleted, the new image is inserted at its start,
                                    // and it is scaled to keep its own aspect ratio. For example,
                                    // a 200x100 slot and a 400x100 logo give height 100*200/400 =
                                    // 50, so 200x50. A 100x400 logo gives width 100*100/400 = 25,
                                    // so 25x100.
                                    SizeF newSize = image.Size;
                                    AjouteDebug(image.Uri.ToString());
                                    DocumentRange range = image.Range;
                                    document.Delete(range);
                                    DocumentImage ri = document.Images.Insert(range.Start, DocumentImageSource.FromUri(path1, server));
                                    if (ri != null)
                                    {
                                        float idx = ri.Size.Width;
                                        float idy = ri.Size.Height;
                                        try
                                        {
                                            if (idx > idy)
                                            {
                                                newSize.Height = ((idy * newSize.Width) / idx);
                                            }
                                            else
                                            {
                                                newSize.Width = ((idx * newSize.Height) / idy);
                                            }
                                        }
                                        catch
                                        {

                                        }
                                        ri.Size = newSize;
                                    }

                                }
                                else if (step == 1)
                                {
                                    // The second image is replaced only when a thumbnail file was
                                    // found. step still moves to 2 either way, so no later image
                                    // is ever replaced.
                                    if (path2 != "")
                                    {
                                        SizeF newSize = image.Size;
                                        AjouteDebug(image.Uri.ToString());
                                        DocumentRange range = image.Range;
                                        document.Delete(range);
                                        DocumentImage ri = document.Images.Insert(range.Start, DocumentImageSource.FromUri(path2, server));
                                        if (ri != null)
                                        {
                                            float idx = ri.Size.Width;
                                            float idy = ri.Size.Height;
                                            try
                                            {
                                                if (idx > idy)
                                                {
                                                    newSize.Height = ((idy * newSize.Width) / idx);
                                                }
                                                else
                                                {
                                                    newSize.Width = ((idx * newSize.Height) / idy);
                                                }
                                            }
                                            catch
                                            {

                                            }
                                            ri.Size = newSize;
                                        }
                                    }

                                    step = 2;
                                }
                            }
                            // EndUpdate closes the batch opened before the loop, after all
                            // replacements are done.
                            document.EndUpdate();

                            // The PDF is written uncompressed with the highest JPEG quality, and
                            // carries author and title metadata.
                            PdfExportOptions opt = new PdfExportOptions();
                            opt.DocumentOptions.Author = "TVTools - Dorrera 2023";
                            opt.DocumentOptions.Title = "Certificat d'import";
                            opt.Compressed = false;
                            opt.ImageQuality = DevExpress.XtraPrinting.PdfJpegImageQuality.Highest;
                            // creeTousDirectory makes sure the export folder exists.
                            // FileMode.Create overwrites a file with the same name.
                            creeTousDirectory(path2Out);
                            using (FileStream fileStream = new FileStream(path2Out, FileMode.Create))
                            {
                                server.ExportToPdf(fileStream, opt);
                            }


                        }
                        else
                        {
                            AjouteDebug("getImportCertificate cannot load template=" + path1Source);
                            return null;
                        }
                    }

                    // command1 carries a TVTCloud path to the same file under Medias/exportPDFs,
                    // which the caller uses to reach the PDF.
                    tvtParams2.command1 = "TVTCloud:/Medias/exportPDFs/" + word + ".pdf";
                    return tvtParams2;
                }

            }
            catch (Exception e)
            {
                // Any exception, including from file access or the export, is logged and leads to
                // the null return below.
                AjouteDebug("getImportCertificate Exception error:" + e.Message);
            }
            return null;
        }


        /// <summary>
        /// Registers one uploaded file in folder dirID. If databaseID is non-zero, it replaces the
        /// content of that existing record; otherwise it reuses or creates a record by file name.
        /// The bytes come from the temp file ChunkCopy (moved into place) or from postedFile
        /// (saved). It then builds the thumbnail, may queue a transcode job, and returns the item
        /// as sent to the client, or null on refusal or error.
        /// </summary>
        private async Task<TvtAngMediaItem> createMediaItemAndBuildThumbnail(myViewBag v, System.Web.HttpPostedFile postedFile, int dirID, String file, String ChunkCopy, int databaseID, string canvaId, bool mustTranscode = false)
        {
            string res = "";

            AjouteDebug("createMediaItemAndBuildThumbnail dirID=" + dirID + " file=" + file + " databaseID=" + databaseID + "  canvaId=" + canvaId);

            try
            {
                // Without a user, nothing is done and null is returned at the end.
                if (v.tvtUser != null)
                {
                  
                    // A folder ID of 0 falls back to the user's starting video level. If that is
                    // also 0, the upload is refused.
                    if (dirID == 0)
                    {
                        if (v.tvtUser.startingLevelVideos != 0)
                        {
                            dirID = v.tvtUser.startingLevelVideos;
                            AjouteDebug("createMediaItemAndBuildThumbnail dirID from startingLevel=" + dirID);
                        }
                        else
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnail dirID=0 --> failed!");
                            return null;
                        }
                    }

                    List<TvtAngMediaItem> tl = new List<TvtAngMediaItem>();
                    var root = getFullMediaItemName1(v, dirID, "");
                    AjouteDebug("createMediaItemAndBuildThumbnail root=" + root);
                    // Write access to the folder is checked. A denial is overridden only for the
                    // two listed job titles when the lowercased folder path contains the one
                    // specific store folder path.
                    if (verifyIfUserCanAccessMedia(v, root, 0, true, null) == null) 
                    {
                        var origName2 = getFullMediaItemName1(v, dirID, "");
                        origName2 = origName2.TrimEnd('\\');
                        if ((v.tvtUser.jobTitle == "Graphic Communication Co-worker" || v.tvtUser.jobTitle== "Graphic Communication Leader") && origName2.ToLower().Contains ("NORVANIX\\000 - National\\00_Communication\\Shopping_Experience\\Payement_\\Store_600_1080\\".ToLower())) {

                            AjouteDebug("createMediaItemAndBuildThumbnail specific authorization for user with jobTitle=Graphic Communication Co-worker or Graphic Communication Leader in Store_600_1080 folder");

                        }
                        else { 
                            return null;
                        }
                    }
                    QuaviZo.sources.MediaItems mi;
                    bool mustUpdate = false;
                    bool psdMode = false;
                    // When replacing, file takes the record's stored name, so the new bytes land
                    // on the record's existing disk path. Access is checked again on the item
                    // path, this time passing the record.
                    if (databaseID != 0)
                    {
                        mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, databaseID);
                        if (mi == null)
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnail cannot get mi from DatabaseID=" + databaseID);
                            return null;
                        }
                        mi.putArgument();

                        file = mi.name;

                        var origName3 = getFullMediaItemName1(v, databaseID, mi.name);
                        origName3 = origName3.TrimEnd('\\');
                        if (verifyIfUserCanAccessMedia(v, origName3, 0, true, mi) == null) return null;
                    }
                    else
                    {
                        bool goodMode = true;
                        // The 12-character "complexFile:" prefix is stripped. Such names are
                        // treated as valid only when validateString1 returns 0; all other names go
                        // through valideNomDirectory.
                        if (file.StartsWith("complexFile:"))
                        {
                            file = file.Substring(12);
                            goodMode = false;
                            if (validateString1(file) == 0)
                            {
                                goodMode = true;
                            }
                        }
                        else
                        {
                            goodMode = v.myTVTHelper.valideNomDirectory(file);
                        }


                        // For a name that fails validation, a record is created with a placeholder
                        // title. realName and title keep the uploaded name, and name becomes "ID"
                        // plus compteur plus the extension. For example, record 842 for "été
                        // 2.JPG" becomes "ID842.JPG", and a "_psd.png" upload becomes
                        // "ID842_psd.png". A name with no dot is kept as it is.
                        if (!goodMode)
                        {
                            mi = v.myTVTHelper.TVT.tvtEVW.createMediaItems(dirID, 1, 0, v.myTVTHelper.TVT.myCompanyID, "Nouveau Media", "", 0, 0, v.tvtUser.email);
                            if (mi == null)

                            {
                                AjouteDebug("createMediaItemAndBuildThumbnail mei is null (1)!");
                                return null;
                            }

                            if(file.ToLower().Contains( "_psd.png"))
                            {
                                psdMode = true; 
                            }

                                   mi.realName = file;
                         mi.title = file;
                         var id3 = file.LastIndexOf('.');
                         if (id3 != -1)
                         {
                                    if(psdMode)
                                    {
                                        file = "ID" + mi.compteur + "_psd.png";
                                    }
                                    else
                                    {
                                        file = "ID" + mi.compteur + "." + file.Substring(id3 + 1);
                                    }
                         }
                        mi.name = file;
                        // The name changed after the record was created, so the record has to be
                        // saved below.
                        mustUpdate = true;

                            AjouteDebug("createMediaItemAndBuildThumbnail cas1 title=" + mi.title + " name=" + mi.name);

                        }
                        else
                        {
                            if (file.ToLower().Contains("_psd.png"))
                            {
                                psdMode = true;
                            }

                            // For a valid name, a record with the same name already in the folder
                            // is returned as found. None of the file-writing, thumbnail or job
                            // steps below run in that case.
                            mi = v.myTVTHelper.TVT.tvtEVW.findIfMediasIsAllreadyHereSQL(v.myTVTHelper.TVT.myCompanyID, dirID, file, 1,false);
                            if (mi != null)
                            {
                                AjouteDebug("createMediaItemAndBuildThumbnail MediaItems allready here!");
                                addMediaItem(v, mi, tl, root, 0, 0, false, 0);
                                AjouteDebug("createMediaItemAndBuildThumbnail serialize:" + SerializeObject(tl[0]));
                                return tl[0];
                            }
                            // Otherwise a record is created with the file name as its name and no
                            // title.
                            mi = v.myTVTHelper.TVT.tvtEVW.createMediaItems(dirID, 1, 0, v.myTVTHelper.TVT.myCompanyID, "", file, 0, 0, v.tvtUser.email);
                            if (mi == null)
                            {
                                AjouteDebug("createMediaItemAndBuildThumbnail mei is null!");
                                return null;
                            }

                            AjouteDebug("createMediaItemAndBuildThumbnail cas2 title=" + mi.title + " name=" + mi.name);

                        }
                    }
                    // A non-empty canvaId that differs from the stored one is recorded and forces
                    // a save. An empty canvaId never clears the stored one.
                    if (canvaId != "")
                    {
                        if (canvaId != mi.canvaId)
                        {
                            mi.canvaId = canvaId;
                            mustUpdate = true;
                        }
                    }

                    // Before saving, the current user is set as author and faitArgument is called.
                    // The record is then re-read, and that re-read is used only for logging the
                    // title.
                    if (mustUpdate)
                    {
                        mi.author = v.tvtUser.email;
                        mi.faitArgument();
                        AjouteDebug("createMediaItemAndBuildThumbnail mi.title=" + mi.title);
                        v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItemsSQL(mi, v.tvtUser.Compteur, 1);
                        var mi1 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, mi.compteur);
                        if (mi1 != null)
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnail mi1.title=" + mi1.title);
                        }
                    }


                    // The disk path is built from the folder path and the final file name under
                    // videos. If getFullMediaItemName1 gives an empty result, a fixed fallback
                    // path is used. Any file already there is deleted first, and a failed delete
                    // is ignored.
                    res = getFullMediaItemName1(v, dirID, file);
                    if (res != "")
                    {
                        res = mediasDir + "\\videos\\" + res;
                    }
                    else
                    {
                        res = "c:\\Medias\\videos\\" + file;
                    }
                    v.myTVTHelper.creeTousDirectory(res);
                    AjouteDebug("createMediaItemAndBuildThumbnail path=" + res);
                    if (File.Exists(res))
                    {
                        try
                        {
                            File.Delete(res);
                        }
                        catch
                        {

                        }
                    }
                    // A non-empty ChunkCopy means the bytes are already in a temp file, which is
                    // moved into place. Otherwise the posted file is saved directly.
                    if (!string.IsNullOrEmpty(ChunkCopy))
                    {
                        if (psdMode)
                        {
                            // In PSD mode the real content is the .psd, stored in a temp subfolder
                            // under the .psd name. For example, ...\ID842_psd.png becomes
                            // ...\temp\ID842.psd. The stock psd_en_cours.png image is copied to
                            // res so that the _psd.png path holds an image.
                            var pathOrg = res.Replace("_psd.png", ".psd");
                            pathOrg = Path.GetDirectoryName(pathOrg) + "\\temp\\" + Path.GetFileName(pathOrg);
                            AjouteDebug("createMediaItemAndBuildThumbnail PSD Move from " + ChunkCopy + " to " + pathOrg);
                            if (File.Exists(pathOrg))
                            {
                                try
                                {
                                    File.Delete(pathOrg);
                                }
                                catch
                                {

                                }
                            }
                            creeTousDirectory(pathOrg);
                            File.Move(ChunkCopy, pathOrg);


                            configuration myConfiguration = HttpContext.Current.Application["Configuration"] as configuration;
                            string localDir = myConfiguration.applicationDir;
                            string defaultFile = localDir + "\\psd_en_cours.png";

                            try
                            {
                                AjouteDebug("createMediaItemAndBuildThumbnail copy default psd from " + defaultFile + " to " + res);

                                File.Copy(defaultFile, res);
                            }
                            catch
                            {

                            }

                        }
                        else
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnail Move from " + ChunkCopy + " to " + res);
                            File.Move(ChunkCopy, res);
                            AjouteDebug("createMediaItemAndBuildThumbnail file moved");
                        }

                    }
                    else
                    {
                        if (psdMode)
                        {
                            // This is the same PSD placement as above, but with the posted file
                            // saved instead of a chunk file being moved.
                            var pathOrg = res.Replace("_psd.png", ".psd");
                            pathOrg = Path.GetDirectoryName(pathOrg) + "\\temp\\" + Path.GetFileName(pathOrg);
                            AjouteDebug("createMediaItemAndBuildThumbnail PSD SaveAs " + pathOrg);
                            if (File.Exists(pathOrg))
                            {
                                try
                                {
                                    File.Delete(pathOrg);
                                }
                                catch
                                {

                                }
                            }
                            creeTousDirectory(pathOrg);
                            postedFile.SaveAs(pathOrg);

                            configuration myConfiguration = HttpContext.Current.Application["Configuration"] as configuration;
                            string localDir = myConfiguration.applicationDir;
                            string defaultFile = localDir + "\\psd_en_cours.png";

                            try
                            {
                                AjouteDebug("createMediaItemAndBuildThumbnail copy default psd from " + defaultFile + " to " + res);

                                File.Copy(defaultFile, res);
                            }
                            catch
                            {

                            }

                        }
                        else { 
                            postedFile.SaveAs(res); }
                    }

                    // wUserID is passed to updateThumbnail and stays 0 without a user.
                    int wUserID = 0;
                    if (v.tvtUser != null)
                    {
                        wUserID = v.tvtUser.Compteur;
                        AjouteDebug("createMediaItemAndBuildThumbnail user not null id=" + wUserID);
                    }

                    // PSD uploads are always transcoded. Otherwise a requested transcode is kept
                    // only for .mp4 and .mov extensions (compared as written, case-sensitive), and
                    // only when chercherPropertyParent(v, 2, level) returns true.
                    if (psdMode)
                    {
                        mustTranscode = true;
                    }
                    else
                    {
                        if (mustTranscode)
                        {
                            var extension2 = Path.GetExtension(res);
                            AjouteDebug("!!!!! must transcode1=" + mustTranscode.ToString());
                            if (extension2 == ".mp4" || extension2 == ".mov")
                            {
                                mustTranscode = chercherPropertyParent(v, 2, mi.level);
                                if (mustTranscode)
                                {
                                    // A .mov file is renamed to .mp4 on disk, and the record is
                                    // saved with the new name. res then points at the renamed
                                    // file.
                                    if (extension2 == ".mov")
                                    {
                                        mi.name = mi.name.Replace(".mov", ".mp4");
                                        var b2 = res.Replace(".mov", ".mp4");
                                        File.Move(res, b2);
                                        v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItemsSQL(mi, v.tvtUser.Compteur, 1);

                                        res = b2;
                                        AjouteDebug("!!!!! mov detected res=" + res);
                                    }
                                    else
                                    {

                                        // For that admin check, any earlier "_original.mp4" copy
                                        // is deleted. The transcode is cancelled only if that
                                        // delete throws.
                                        var doIt = testIfUserIsZenbeTecAdmin(v);
                                        if (doIt)
                                        {
                                            var conv = Path.GetDirectoryName(res) + "\\temp\\" + Path.GetFileNameWithoutExtension(res) + "_original.mp4";
                                            AjouteDebug("!!!!! createMediaItemAndBuildThumbnail for zenbetec admin, do not encode " + res);
                                            try
                                            {
                                                System.IO.File.Delete(conv);
                                            }
                                            catch
                                            {
                                                AjouteDebug("!!!!! must transcode ici2");
                                                mustTranscode = false;
                                            }
                                        }


                                    }
                                }
                                else
                                {
                                    AjouteDebug("!!!!! must transcode ici3");

                                }
                            }
                            else
                            {
                                AjouteDebug("!!!!! must transcode ici1");

                                // Any other extension cancels the requested transcode.
                                mustTranscode = false;
                            }
                        }
                    }


                    // The thumbnail is built from res before the file is moved aside for
                    // transcoding.
                    v.myTVTHelper.updateThumbnail(mi, res, wUserID);

                    AjouteDebug("!!!!! must transcode=" + mustTranscode.ToString());

                    if (mustTranscode)
                    {
                       // The source copy goes to a temp subfolder under the base name plus
                       // "_original.mp4". For example, ...\ID842.mp4 becomes
                       // ...\temp\ID842_original.mp4.
                       var conv = Path.GetDirectoryName(res) + "\\temp\\" + Path.GetFileNameWithoutExtension(res) + "_original.mp4";
                        if (psdMode)
                        {

                        }
                        else
                        {
                            AjouteDebug("!!!!! createMediaItemAndBuildThumbnail mi.encoded = 2 res=" + res);
                            AjouteDebug("!!!!! createMediaItemAndBuildThumbnail final=" + conv);
                            try
                            {
                                System.IO.File.Delete(conv);
                            }
                            catch
                            {


                            }
                            creeTousDirectory(conv);
                            // For non-PSD files the upload is moved to that copy, replacing any
                            // earlier one, and res is then the path handed to the job.
                            File.Move(res, conv);
                            AjouteDebug("createMediaItemAndBuildThumbnail file moved");
                        }

                        var ijobType = 0;
                        TVTAwesomiumParams gpFOC = null;

                        if (!psdMode)
                        {
                            // A non-null result from regardeSiDoitEncoderSurAutreCloud switches
                            // the job type from 0 to 2. PSD uploads always keep type 0.
                            gpFOC = await regardeSiDoitEncoderSurAutreCloud(v, mi, res, conv);
                            if (gpFOC != null)
                            {
                                ijobType = 2;
                            }
                        }
                        // encoded is set to 2 and saved, then a job with code 4 is created for
                        // res.
                        mi.encoded = 2;
                        v.myTVTHelper.TVT.tvtEVW.updateMediaItemsEncodedSQL(mi.compteur, mi.encoded);
                             v.myTVTHelper.TVT.tvtEVW.createNewJob(mi.compteur, res, 4, "", 0,ijobType);
                    }

                    // After the file work, the folder's last-modified date is updated and
                    // finChangementPourMediaItem is called for the item.
                    updateLastModifiedDateForDirectory(v, dirID, System.DateTime.Now, true);

                    AjouteDebug("createMediaItemAndBuildThumbnail mei created id=" + mi.compteur);

                    v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, mi.compteur, 4, v.tvtUser.email);

                    // Items flagged for Excel export are passed to gereExcel.
                    if (mi.excelExport != 0)
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnail mi.excelExport=" + mi.excelExport);
                        gereExcel(v, mi);

                    }
                    // The list is rebuilt and filled by addMediaItem. tl[0] is the item returned
                    // to the client.
                    tl = new List<TvtAngMediaItem>();
                    AjouteDebug("createMediaItemAndBuildThumbnail1 root=" + root);
                    addMediaItem(v, mi, tl, root, 0, 0, false, 0);
                    // Only replacements of existing records notify the playlists that use the
                    // item. The legal-document check for the folder runs in both cases.
                    if (databaseID != 0)
                    {
                        cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs(v, databaseID, res);
                    }
                    legalDocVerifeSiDoitMettreAJourFichier(v, dirID);
                    return tl[0];
                }
            }
            catch (Exception e)
            {
                AjouteDebug("createMediaItemAndBuildThumbnail Exception error:" + e.Message.ToString());
            }
            return null;
        }



        /// <summary>
        /// A POST that needs authorization. It checks a batch of file names bound for dirID: access
        /// is checked once for the folder, then each item is marked if its name clashes and is
        /// given a free name. The same object is returned with errors written to items[0].error.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public verifyUpload verifyBeforeUpload( verifyUpload source)
        {



            // A null source, or one with no items, is returned unchanged with no error set.
            if (source == null) return source;
            if (source.items == null || source.items.Count == 0) return source;
            try
            {

                myViewBag v = getViewBag(true);
                if (v == null)
                {
                    
                        source.items[0].error = "no viewbag";
                        return source;

                }

                if (source.dirID == 0)
                {
                    source.items[0].error = "no directoryID";
                    return source;
                }


                var origName = getFullMediaItemName1(v, source.dirID, "");
                origName = origName.TrimEnd('\\');
                // source.type is passed as the access type, and write access is requested.
                if (verifyIfUserCanAccessMedia(v, origName, source.type, true, null) == null)
                {
                    AjouteDebug("verifyBeforeUpload not authorized for ID=" + source.dirID + " name=" + origName);
                    source.items[0].error = "not authorized";
                    return source;
                }


             

                // Each item is checked on its own against the database.
                for (int i = 0; i < source.items.Count; i++)
                {
                    verifyBeforeUpload1(v, source, i);
                }
                return source;

            }
            catch (Exception e)
            {
                // An exception is logged, and its message is written to the first item.
                AjouteDebug("verifyBeforeUpload Exception error:" + e.Message.ToString());
                source.items[0].error = e.Message.ToString();
            }
            return source;

        }




        /// <summary>
        /// Increments newNameCount and builds "base_(n).ext". For example, "clip.mp4" with a count
        /// of 1 becomes "clip_(1).mp4". It recurses while a record in the folder has that name or
        /// title, so it ends at the first free number. The count stays on the item between calls.
        /// </summary>
        private void verifyBeforeUpload2(myViewBag v, verifyUpload source, int cur)
        {
            // Type 5 requests search type-5 objects; every other type searches type 1.
            var objectType = 1;
            if (source.type == 5)
            {
                objectType = 5;
            }
            source.items[cur].newNameCount++;
            var newName = System.IO.Path.GetFileNameWithoutExtension(source.items[cur].filename)
                                      + "_("
                                      + source.items[cur].newNameCount
                                      + ")" + System.IO.Path.GetExtension(source.items[cur].filename);
            source.items[cur].newName = newName;

            var mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL(source.items[cur].newName, source.dirID, objectType, false);
            if (mi != null)
            {


                verifyBeforeUpload2(v, source, cur);
            }
            else
            {
                mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromTitleSQL(source.items[cur].newName, source.dirID, objectType,false);
                if (mi != null)
                {

                    verifyBeforeUpload2(v, source, cur);
                }
            }
        }
        /// <summary>
        /// A match on name sets res to 1, and a match on title sets res to 2. In both cases the
        /// matched record's id and canvaId are copied and a free name is proposed. With no match,
        /// the item's fields are left untouched.
        /// </summary>
        private void verifyBeforeUpload1(myViewBag v, verifyUpload source, int cur)
        {
            var objectType = 1;
            if (source.type == 5)
            {
                objectType = 5;
            }


            var mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL(source.items[cur].filename, source.dirID, objectType, false);
            if (mi != null)
            {
                AjouteDebug("verifyBeforeUpload1[" + cur + "] filename=" + source.items[cur].filename + " already exists in database!");
                source.items[cur].res = 1;
                source.items[cur].id = mi.compteur;
                source.items[cur].canvaId = mi.canvaId;
                verifyBeforeUpload2(v, source, cur);
            }

            else
            {
                // Titles are searched only when no name matched, so an item that clashes on both
                // is reported with res 1.
                mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromTitleSQL(source.items[cur].filename, source.dirID, objectType,false);
                if (mi != null)
                {
                    AjouteDebug("verifyBeforeUpload1[" + cur + "] filename=" + source.items[cur].filename + " already exists in database (for title)!");
                    source.items[cur].res = 2;
                    source.items[cur].id = mi.compteur;
                    source.items[cur].canvaId = mi.canvaId;
                    verifyBeforeUpload2(v, source, cur);
                }
            }
            return;

        }
    }
}
