/*
 * Web API actions for the preparation screens: they list "TVTools" demands and technicians, and
 * they take media uploads into the video library. Each action first gets the caller's context from
 * getViewBag(true), then returns null (or -1) when that context is missing or the e-mail is empty.
 * The folder-based actions also resolve each folder ID to a path and require
 * verifyIfUserCanAccessMedia to return non-null before any work is done. Uploaded files get their
 * names sanitised and their extensions checked. They are then stored through
 * createMediaItemAndBuildThumbnail, or written directly under a "bis" subfolder of the media
 * directory. Errors are caught and written to the debug log with AjouteDebug.
 */
using System.Web.Http;
using System;
using System.Web;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Drawing.Imaging;
using System.Web.Http.Controllers;
using QuaviZo.sources;
using DorvoMex.Models;
using System.Globalization;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Linq;
using Chilkat;
using System.Drawing.Drawing2D;
using System.Runtime.Caching;
using Microsoft.Exchange.WebServices.Data;
using System.Web.Http.Results;
using Newtonsoft.Json;
using System.Collections;
using System.Data.SqlServerCe;
using System.Configuration;
using System.Web.UI;
using System.Net.NetworkInformation;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        


        /// <summary>
        /// Returns demands in one of three modes chosen by tvtParams.com. Mode 1 is a paged list,
        /// mode 2 is a lookup by ID in var1, and mode 3 returns the details of one demand. Any
        /// other com value leaves the switch and returns null.
        /// </summary>
        [System.Web.Http.Authorize]
        [HttpPost]
        public IEnumerable<QuaviZo.sources.TVToolsDemande> getTVToolsDemands(TVTAwesomiumParams tvtParams)
        {
            if (tvtParams == null) return null;


            myViewBag tmp = getViewBag(true);
            if (tmp == null)
            {
                return null;
            }

            string userEmail = tmp.userEmail;

            if (userEmail == "")
            {
                return null;
            }
            // Bit 7 of webAccessRights2, as read by getBitFromValue, decides whether mode 1 lists
            // every demand or only those tied to the current user.
            bool bGetAll = tmp.myTVTHelper.getBitFromValue(tmp.tvtUser.webAccessRights2, 7);
            AjouteDebug("getTVToolsDemands");

            // command3 is parsed here only to log how it looks. Nothing in this block changes the
            // query, and the raw command3 string is passed unchanged to the SQL call below as
            // filterCriteria.
            if (!string.IsNullOrEmpty(tvtParams.command3))
            {
                AjouteDebug($"TEST FILTRAGE - Paramètre command3 reçu: {tvtParams.command3}");
                try {
                    string jsonStr = tvtParams.command3;
                    object filterData = Newtonsoft.Json.JsonConvert.DeserializeObject<object>(jsonStr);
                    
                    // A three-element JSON array is read as [field, operator, value], for example
                    // ["Title","contains","test"]. Any other shape is parsed but not logged in
                    // detail.
                    if (filterData is Newtonsoft.Json.Linq.JArray && ((Newtonsoft.Json.Linq.JArray)filterData).Count == 3) {
                        // Cas d'un filtre simple
                        string fieldName = ((Newtonsoft.Json.Linq.JArray)filterData)[0].ToString();
                        string operatorStr = ((Newtonsoft.Json.Linq.JArray)filterData)[1].ToString();
                        string filterValue = ((Newtonsoft.Json.Linq.JArray)filterData)[2].ToString();
                        
                        AjouteDebug($"TEST FILTRAGE - Filtre simple détecté: champ={fieldName}, op={operatorStr}, valeur={filterValue}");
                        
                        // Vérification spécifique pour filtre Title contains
                        if (fieldName == "Title" && operatorStr.ToLowerInvariant() == "contains" && filterValue.ToLowerInvariant().Contains("test"))
                        {
                            AjouteDebug("TEST FILTRAGE - C'est un filtre 'Title contains test'");
                        }
                    }
                } catch (Exception ex) {
                    AjouteDebug($"TEST FILTRAGE - Erreur: {ex.Message}");
                }
            }
            try
            {
                // var1 == 1 turns bAll off for every mode. In modes 2 and 3, var1 is also the ID
                // being looked up, so a lookup of ID 1 always runs with bAll false.
                bool bAll = true;
                if (tvtParams.var1 == 1) bAll = false;

                // Non-positive paging values fall back to defaults. For example, var3 = 0 and var4
                // = -2 give 10 rows on page 1.
                int filterMaxRows = (tvtParams.var3 <= 0) ? 10 : tvtParams.var3;
                int filterPageNumber = (tvtParams.var4 <= 0) ? 1 : tvtParams.var4;
                string filterSortDirection = tvtParams.command1 ?? "";
                string filterSortFieldName = tvtParams.command2 ?? "";
                string filterCriteria = tvtParams.command3 ?? "";
                
                int totalCount = 0;
                    switch (tvtParams.com)
                {
                    case 1:
                        List<QuaviZo.sources.TVToolsDemande> ldemand = null;
                        // With the "all" right, the query uses ID 0 and mode 0. Otherwise it uses
                        // the user's Compteur and mode 2, which limits results to that user.
                        if (bGetAll)
                        {
                            ldemand = tmp.myTVTHelper.TVT.tvtEVW.getTVToolsDemandeSQL(0, out totalCount, "", 0, bAll, filterMaxRows, filterPageNumber, true, filterSortDirection, filterSortFieldName, filterCriteria);
                        }
                        else
                        {
                            ldemand = tmp.myTVTHelper.TVT.tvtEVW.getTVToolsDemandeSQL(tmp.tvtUser.Compteur, out totalCount, "", 2, bAll, filterMaxRows, filterPageNumber, true, filterSortDirection, filterSortFieldName, filterCriteria);
                        }
                        // The total row count for paging is carried on the first returned item
                        // only. An empty list therefore carries no count.
                        if (ldemand != null && ldemand.Count > 0) {
                            ldemand[0].totalCount = totalCount;
                        }
                        return ldemand;
                    case 2:
                        // Modes 2 and 3 call the same SQL helper with paging disabled (0 rows,
                        // page 0, false) and with empty sort and filter strings.
                        return tmp.myTVTHelper.TVT.tvtEVW.getTVToolsDemandeSQL(tvtParams.var1, out totalCount, "", 1, bAll, 0, 0, false, "", "", "");
                    case 3:
                        return tmp.myTVTHelper.TVT.tvtEVW.getTVToolsDemandeSQL(tvtParams.var1, out totalCount, "", 3, bAll, 0, 0, false, "", "", ""); // on ramene les informations sur une demande
                   
                }
            }
            catch (Exception x)
            {
                AjouteDebug("getTVToolsDemannds exception:" + x.Message);
            }
            return null;
        }


        /// <summary>
        /// Returns the technician list to users who pass the rights check below. The list is logged
        /// in full before it is returned.
        /// </summary>
        [System.Web.Http.Authorize]
        [HttpPost]
        public IEnumerable<QuaviZo.sources.EveryWhereTechnicien> getTVToolsTechnicien(TVTAwesomiumParams tvtParams)
        {
            if (tvtParams == null) return null;


            myViewBag tmp = getViewBag(true);
            if (tmp == null)
            {
                return null;
            }

            string userEmail = tmp.userEmail;

            if (userEmail == "")
            {
                return null;
            }
            // Access is refused when right 41 is 0 or when the user is an admin, except for one
            // hard-coded pair of user Compteur and media URL. For that pair the request is let
            // through.
            if(tmp.tvtUser.R.rights[41] == 0 || tmp.tvtUser.Admin != 0)
            {
                // on ne passe pas en mode admin .. mais je fais une exception pour un client en attendant la V2
                configuration config = (System.Web.HttpContext.Current.Application["Configuration"] as QuaviZo.sources.configuration);
                string mediasURL = config.mediasURL.ToLower();
                if (tmp.tvtUser.Compteur != 5378 || !mediasURL.Contains("media.customer.example"))
                {
                    AjouteDebug("getTVToolsTechnicien Error: not authorized");
                    return null;
                }

            }
            AjouteDebug("getTVToolsTechnicien");
            try
            {

                // Arguments 0 and "" ask the helper for the technician list without narrowing it
                // to one technician.
                List<QuaviZo.sources.EveryWhereTechnicien> etl = tmp.myTVTHelper.TVT.tvtEVW.getEveryWhereTechnicienSQL(0, "", 0);
                
                if(etl == null)
                {
                    AjouteDebug("getTVToolsTechnicien Error: etl=null");
                    return null;
                }
                AjouteDebug("getTVToolsTechnicien res=" + SerializeObject(etl));
                return etl;
            }

            catch (Exception x)
            {
                AjouteDebug("getTVToolsTechnicien exception:" + x.Message);
            }

            return null;
        }
        /// <summary>
        /// Body-based variant of UploadTVTAwesomiumParams. var1 is the target folder, var2 the
        /// optional existing item, and command1 the parameters string.
        /// </summary>
        [System.Web.Http.Authorize]
        [HttpPost]
        public IEnumerable<TvtAngMediaItem> UploadTVTAwesomiumParams2(TVTAwesomiumParams tvtParams)
        {
            if (tvtParams == null) return null;

            int dirID       =  tvtParams.var1;
            int databaseID  = tvtParams.var2;
            // command1 and command2 are trimmed in place on the request object before they are
            // copied into locals, so the logs and the media call see the trimmed values.
            if (tvtParams.command1 != null && tvtParams.command1!="") tvtParams.command1=tvtParams.command1.Trim();
            if (tvtParams.command2 != null && tvtParams.command2!="") tvtParams.command2=tvtParams.command2.Trim();
            string aweParams = tvtParams.command1;
            string base64Thumbnail = tvtParams.command2;
            AjouteDebug("UploadTVTAwesomiumParams2 dirID=" + dirID + " databaseID=" + databaseID +  " aweParams="+aweParams);

            try
            {
                if (!canAccessMediaFolders(dirID, databaseID, "UploadTVTAwesomiumParams2"))
                {
                    return null;
                }
                // The media item is built from the parameters string alone. A non-null result is
                // wrapped in a one-element list, and null means nothing was created.
                TvtAngMediaItem fileSaved = createMediaItemAndBuildThumbnailAWE(dirID, databaseID, aweParams);
                if (fileSaved != null)
                {
                    List<TvtAngMediaItem> lupf = new List<TvtAngMediaItem>();
                    lupf.Add(fileSaved);
                    return lupf;
                }
                return null;
            }

            catch (Exception e1)
            {
                AjouteDebug("UploadTVTAwesomiumParams2 exception:" + e1.Message);
            }
            return null;
        }
        /// <summary>
        /// Query-string variant of the same operation. It runs the same access check and the same
        /// media creation as UploadTVTAwesomiumParams2.
        /// </summary>
        [System.Web.Http.Authorize]
        [HttpPost]
        public IEnumerable<TvtAngMediaItem> UploadTVTAwesomiumParams(int dirID, int databaseID = 0, string aweParams = "", string base64Thumbnail = "")
        {
            AjouteDebug("UploadTVTAwesomiumParams dirID=" + dirID + " databaseID=" + databaseID + " aweParams=" + aweParams);
            try
            {
                if (!canAccessMediaFolders(dirID, databaseID, "UploadTVTAwesomiumParams"))
                {
                    return null;
                }
                TvtAngMediaItem fileSaved = createMediaItemAndBuildThumbnailAWE(dirID, databaseID, aweParams);
                if (fileSaved != null)
                {
                    List<TvtAngMediaItem> lupf = new List<TvtAngMediaItem>();
                    lupf.Add(fileSaved);
                    return lupf;
                }
                return null;
            }

            catch (Exception e1)
            {
                AjouteDebug("UploadTVTAwesomiumParams:" + e1.Message);
            }
            return null;
        }

        /// <summary>
        /// Shared access gate for the parameter-based uploads. It fails when there is no logged-in
        /// context, when dirID's folder is not accessible, or, if databaseID is not 0, when that
        /// item's path is not accessible. The caller name only labels the log lines.
        /// </summary>
        private bool canAccessMediaFolders(int dirID, int databaseID, string caller)
        {
            myViewBag tmp = getViewBag(true);
            if (tmp == null || tmp.userEmail == "")
            {
                return false;
            }
            string origName = getFullMediaItemName1(tmp, dirID, "");
            // The trailing backslash is stripped so that the folder path has the form
            // verifyIfUserCanAccessMedia is given everywhere in this class.
            origName = origName.TrimEnd('\\');
            if (verifyIfUserCanAccessMedia(tmp, origName, 0) == null)
            {
                AjouteDebug(caller + " not authorized for ID=" + dirID + " name=" + origName);
                return false;
            }
            // databaseID 0 means no existing item is involved, so only the target folder is
            // checked.
            if (databaseID != 0)
            {
                origName = getFullMediaItemName1(tmp, databaseID, "");
                origName = origName.TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(tmp, origName, 0) == null)
                {
                    AjouteDebug(caller + " not authorized for databaseID=" + databaseID + " name=" + origName);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Stores the first posted file under a generated name in the "bis" subfolder of the media
        /// directory. It returns the file's public URL as JSON, or "Error:" plus the message if an
        /// exception occurs.
        /// </summary>
        [System.Web.Http.Authorize]
        [HttpPost]
        public IHttpActionResult UploadFileMediasBis()
        {
            string fnErr = string.Empty;
            try
            {
                System.Web.HttpRequest httpRequest = HttpContext.Current.Request;
                AjouteDebug(" UploadFileMediasBis P1");
                
                myViewBag tmp = getViewBag(true);
                if (tmp == null)
                {
                    return null;
                }

                string userEmail = tmp.userEmail;

                if (userEmail == "")
                {
                    return null;
                }
                AjouteDebug(" UploadFileMediasBis count=" + httpRequest.Files.Count);
                
                HttpPostedFile postedFile = httpRequest.Files[0];
                
                
                string temp = postedFile.FileName;
                // Path separators and wildcard or shell characters are replaced with '_' before
                // the extension check. For example, "a/b?.mp4" becomes "a_b_.mp4".
                temp = temp.Replace('\\', '_');//% - %
                temp = temp.Replace('/', '_');//% - %
                temp = temp.Replace(';', '_');//% - %
                temp = temp.Replace('*', '_');//% - %
                temp = temp.Replace('?', '_');//% - %
                temp = temp.Replace('<', '_');//% - %
                temp = temp.Replace('>', '_');//% - %
                temp = temp.Replace('|', '_');//% - %

                if (!CheckFileExtensionValid(temp))
                {
                    AjouteDebug("UploadFileMediasBis not authorized (ext problem) for " + temp);
                    return null;
                }
                AjouteDebug(" UploadFileMediasBis postedFile.Filename=" + temp);

                // Rename file
                CultureInfo us;
                // The timestamp in the generated name is formatted with the fr-FR culture. The
                // pattern yyMMddHHmmss is all digits, so it gives a fixed 12-digit stamp.
                us= new CultureInfo("fr-FR");
               
                    Guid newId = new Guid();
                    newId = Guid.NewGuid();
                    string guid = newId.ToString();
                    // Only the last dash-separated group of the GUID, 12 hex characters, is kept
                    // to shorten the name. The -1 guard keeps the whole string if no dash is
                    // found.
                    int i = guid.LastIndexOf('-');
                    if (!(i == -1))
                    {
                        guid = guid.Substring(i + 1);
                    }

                    string emailWithOutArabase = tmp.userEmail.Replace('@', '_');
                    emailWithOutArabase = emailWithOutArabase.Replace('.', '_');
                    string livetempfilename = emailWithOutArabase + "_" + DateTime.Now.ToString("yyMMddHHmmss", us) + "_" + guid + Path.GetExtension(postedFile.FileName);

                    string destFilename = mediasDir + "bis\\" + livetempfilename;
                    AjouteDebug(" UploadFileMediasBis destFilename=" + destFilename);
                    // Every missing directory on the destination path is created before SaveAs,
                    // which would otherwise fail on a fresh "bis" folder.
                    creeTousDirectory(destFilename);
                    postedFile.SaveAs(destFilename);

                // The same generated name is reused with mediasURL and a forward slash to build
                // the URL returned to the client.
                destFilename = mediasURL + "bis/" + livetempfilename;
                
                AjouteDebug(" UploadFileMediasBis url=" + destFilename);
                return Json(destFilename);

            }
            catch (Exception e1)
            {
                AjouteDebug("UploadFile1 Exception error:" + e1.Message);
                fnErr = "Error:" + e1.Message;

            }
            return Json(fnErr);
        }

        /// <summary>
        /// ajout d'un media dans la videotheque
        /// </summary>
        [System.Web.Http.Authorize]
        [HttpPost]
        public async Task<IHttpActionResult> UploadFile1(int dirID, int databaseID=0, string canvaId="")
        {
            AjouteDebug("UploadFile1 dirID=" + dirID + " databaseId="+ databaseID + " canvaId="+canvaId);
            if (validateString(canvaId, true) == -1) return null;

            myViewBag tmp = getViewBag(true);
            if (tmp == null)
            {
                return null;
            }

            string userEmail = tmp.userEmail;

            if (userEmail == "")
            {
                return null;
            }
            // le dirID doit etre un dossier auquel on a acces
            string origName = getFullMediaItemName1(tmp, dirID, "");//% -aucunAcces) 
            origName = origName.TrimEnd('\\');
            if (verifyIfUserCanAccessMedia(tmp, origName, 0) == null)
            {
                AjouteDebug("UploadFile1 not authorized for ID=" + dirID + " name=" + origName);
                return null;
            }
            // le databaseID doit etre un dossier auquel on a acces (si renseigne)..
            if (databaseID != 0)
            {
                origName = getFullMediaItemName1(tmp, databaseID, "");//% -aucunAcces) 
                origName = origName.TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(tmp, origName, 0) == null)
                {
                    AjouteDebug("UploadFile1 not authorized for databaseID=" + databaseID + " name=" + origName);
                    return null;
                }
            }
            var lupf = new List<TvtAngMediaItem>();
            AjouteDebug("UploadFile1 dirID=" + dirID);
            string result = string.Empty;
            try
            {
                int i = 0;
                System.Web.HttpRequest httpRequest = HttpContext.Current.Request;
                AjouteDebug("UploadFile1 P1");
                if (httpRequest.Files.Count > 0)
                {
                    // An existing item (databaseID not 0) can only be replaced by a single file.
                    // More than one file returns an empty JSON list with CORS headers added.
                    if(databaseID != 0 && httpRequest.Files.Count> 1)
                    {
                        AjouteDebug("UploadFile1 error: cannot upload multiple existing files");
                        result = "Error:cannot upload multiple existing files";
                        AddCorsHeadersToHttpContext();
                       
                        return Json(lupf);
                    }

                    AjouteDebug("UploadFile1 count=" + httpRequest.Files.Count);
                    // The loop uses the file keys only to count iterations. Each file is fetched
                    // by the index i, which is advanced at the end of each pass.
                    foreach (string file in httpRequest.Files) // une boucle normalement au lancement on monte jamais plus d'un fichier
                    {
                        HttpPostedFile postedFile = httpRequest.Files[i];
                        
                        string temp = postedFile.FileName; temp = temp.Replace('\\', '_');//% - %
                        temp = temp.Replace('/', '_');//% - %
                        temp = temp.Replace(';', '_');//% - %
                        temp = temp.Replace('*', '_');//% - %
                        temp = temp.Replace('?', '_');//% - %
                        temp = temp.Replace('<', '_');//% - %
                        temp = temp.Replace('>', '_');//% - %
                        temp = temp.Replace('|', '_');//% - %
                        // A rejected extension returns null for the whole request, even when files
                        // earlier in the loop have already been stored.
                        if (!CheckFileExtensionValid(temp))
                        {
                            AjouteDebug("UploadFile1 not authorized (ext problem) for " + temp);
                            return null;
                        }
                        AjouteDebug("UploadFile1 postedFile.Filename=" + temp);
                        // Each file is stored and its thumbnail built against the target folder,
                        // the optional existing item and canvaId. The resulting item is added to
                        // the list even if it is null.
                        TvtAngMediaItem fileSaved = await createMediaItemAndBuildThumbnail(tmp, postedFile, dirID, temp, null, databaseID, canvaId);
                        lupf.Add(fileSaved);
                        i++;
                    }
                    
                }
                AjouteDebug("UploadFile1 return success");
                result = "Success";

            }
            catch (Exception e1)
            {
                AjouteDebug("UploadFile1 Exception error:" + e1.Message);
                result = "Error:" + e1.Message;

            }
            AjouteDebug("UploadFile1:"+SerializeObject(lupf));
            AddCorsHeadersToHttpContext();
            // The response is always the JSON list of stored items, with CORS headers added. After
            // an exception it holds only the files stored before the failure, and the error text
            // stays in the log.
            return Json(lupf);
        }


        /// <summary>
        /// on retourne , si c'est un media video, l'etat d'encodage du media  : -1 error
        /// </summary>
        [System.Web.Http.Authorize]
        [HttpPost]
        public int getEncodedStatus(int databaseID)
        {
            try
            {
                myViewBag tmp = getViewBag(true);
               
                if (tmp == null)
                {
                    return -1;
                }
                if (databaseID == 0)
                {
                    return -1;
                }
              
                string origName = getFullMediaItemName1(tmp, databaseID, "");//% -aucunAcces) 
                origName = origName.TrimEnd('\\');
                AjouteDebug("getEncodedStatus databaseID="+ databaseID + " name=" + origName);
                if (verifyIfUserCanAccessMedia(tmp, origName, 0) == null)
                {
                    AjouteDebug("getEncodedStatus not authorized for databaseID=" + databaseID + " name=" + origName);
                    return -1;
                }
                // The item is looked up within the current company ID, so an ID from another
                // company yields null and -1.
                MediaItems mi = tmp.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(tmp.myTVTHelper.TVT.myCompanyID, databaseID);
                if(mi == null)
                {
                    return -1;
                }
                return mi.encoded;

            }
            catch (Exception e1)
            {
                AjouteDebug("getEncodedStatus Exception error:" + e1.Message);
                

            }
            return -1;
        }
    }
}
