/*
 * Turns a base64-encoded parameter block into a stored media item, such as a URL page, stream,
 * map, Power BI page or a SharePoint, FTP or HTTP sync source. For each item it writes an XML
 * descriptor and a thumbnail, then registers the change in the database.
 * createMediaItemAndBuildThumbnailAWE drives this work. It calls downloadFile for stream previews.
 * It calls downloadMap for map images, and downloadMap hands the rendering to an external
 * offscreen browser through genereImagefromURL while keeping an encrypted per-day call counter.
 * The remaining helpers check administrator status and forward commands, such as a transcoding
 * request, to another cloud over HTTP with a bearer token.
 */
using everyWhereDatabase;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRCoder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using QuaviZo.Helper;
using QuaviZo.sources;
using DorvoMex.Models;


namespace DorvoMex.Controllers
{
    /// <summary>
    /// WebAPI for preparing medias.
    /// </summary>
    public partial class PreparationApiController : ApiController
    {

        //=========================================================================================
        private TelrevexAngMediaItem createMediaItemAndBuildThumbnailAWE(int dirID, int databaseID = 0, string aweParams = "")
        {
            // path and thumb are reused. They first hold the thumbnail paths for an existing map
            // item, and later the descriptor path and its thumbnail.
            string path;
            string thumb;

            // The view bag carries the session user, the helper and the database access used
            // below; like every failure in this method, a null result ends the call with null.
            myViewBag v = getViewBag(true);

            AjouteDebug("createMediaItemAndBuildThumbnailAWE Before null");

            if (v == null)
            {
                AjouteDebug("createMediaItemAndBuildThumbnailAWE get null so function not execute -createMediaItemAndBuildThumbnail ");
                return null;
            }


            // An empty email is treated as no logged-in user.
            if (v.userEmail == "")
            {
                AjouteDebug("createMediaItemAndBuildThumbnailAWE email blank so function not execute -createMediaItemAndBuildThumbnail ");
                return null;
            }

            // controle si le répertoire correspondant est permis pour l'utilisateur
            string localDir = getFullMediaItemName1(v, dirID, "");
            // enleve la dernière path delimiter
            localDir = localDir.TrimEnd(new Char[] { '\\' });

            // The folder is checked with its trailing backslash removed; a null result from
            // verifyIfUserCanAccessMedia means access is refused. This check runs on the dirID as
            // passed, before a zero dirID is replaced by the user's starting folder.
            var foundItems = verifyIfUserCanAccessMedia(v, localDir, 0, true, null, false);
            if (foundItems == null)
            {
                AjouteDebug("createMediaItemAndBuildThumbnailAWE not authorized for ID=" + dirID + " name=" + localDir);
                return null;
            }

            // When an existing item is targeted through databaseID, that item's own path must also
            // pass the access check.
            if (databaseID != 0)
            {
                localDir = getFullMediaItemName1(v, databaseID, "");
                // enleve la dernière path delimiter
                localDir = localDir.TrimEnd(new Char[] { '\\' });

                foundItems = verifyIfUserCanAccessMedia(v, localDir, 0, true, null, false);
                if (foundItems == null)
                {
                    AjouteDebug("createMediaItemAndBuildThumbnailAWE not authorized for databaseID=" + dirID + " name=" + localDir);
                    return null;
                }
            }




            AjouteDebug("createMediaItemAndBuildThumbnailAWE dirID=" + dirID + " databaseID=" + databaseID);

            // Without a TELREVEX user, all remaining work is skipped and the final return null is
            // reached.
            if (v.telrevexUser != null)
            {
                // A dirID of 0 means the user's starting video folder is used; for example,
                // startingLevelVideos 42 makes dirID 42, and 0 there fails the call.
                if (dirID == 0)
                {
                    if (v.telrevexUser.startingLevelVideos != 0)
                    {
                        dirID = v.telrevexUser.startingLevelVideos;
                        AjouteDebug("createMediaItemAndBuildThumbnailAWE  dirID from startingLevel=" + dirID);
                    }
                    else
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnailAWE  dirID=0 --> failed!");
                        return null;
                    }

                }


                    byte[] data;

                    // The parameters are required. They are base64 of UTF-8 text, which
                    // loadFromString parses into a TELREVEXAwesomiumParams.
                    if (aweParams == "" || aweParams == null)
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnailAWE  aweParams null or empty!");
                        return null;
                    }

                    // Convert.FromBase64String throws FormatException on text that is not valid
                    // base64; it is not caught in this method.
                    data = Convert.FromBase64String(aweParams);
                    string doRedirectString = System.Text.Encoding.UTF8.GetString(data);
                    TELREVEXAwesomiumParams gpFOC = new TELREVEXAwesomiumParams();
                    // loadFromString returns a new parameter object, or null with the reason left
                    // in gpFOC.error.
                    TELREVEXAwesomiumParams gpNEW = gpFOC.loadFromString(doRedirectString);
                    if (gpNEW == null)
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnailAWE cannot serialize aweParams error=" + gpFOC.error);
                        return null;
                    }
                    AjouteDebug("createMediaItemAndBuildThumbnailAWE aweParams=" + doRedirectString);

                    AjouteDebug("createMediaItemAndBuildThumbnailAWE serialize error=" + gpFOC.error);
                    AjouteDebug("createMediaItemAndBuildThumbnailAWE serialize=" + SerializeObject(gpNEW));

                    // addMediaItem fills this list with the client-side view of the item; only its
                    // first entry is returned.
                    List<TelrevexAngMediaItem> list = new List<TelrevexAngMediaItem>();

                    // dirName is built from the final dirID (after any starting-folder
                    // substitution) and is passed to addMediaItem as the root.
                    string dirName = getFullMediaItemName1(v, dirID, "");

                    MediaItems mi = null;
                    string file = "";
                    string subtype = "";
                    int duration = 0;

                    AjouteDebug("createMediaItemAndBuildThumbnailAWE gp1.com=" + gpNEW.com + " gp1.var1=" + gpNEW.var1);

                    // com 1 is a plain URL page. The file name is command3 plus ".xml", and
                    // command4 gives the duration in seconds. For example, "45" gives 45000 ms,
                    // while an unparsable value or "0" gives 30000 ms.
                    if (gpNEW.com == 1)
                    {
                        file = gpNEW.command3 + ".xml";
                        subtype = "url";
                        try { duration = Int32.Parse(gpNEW.command4); } catch { }
                        if (duration == 0) duration = 30 * 1000;
                        else duration = duration * 1000;
                    }
                    else
                    {
                        // Otherwise var1 picks the source kind. An unlisted var1 leaves file
                        // empty, and the check below then rejects the request.
                        switch (gpNEW.var1)
                        {
                            case 0: // URL
                                file = gpNEW.command3 + ".xml";
                                subtype = "stream";
                                try { duration = Int32.Parse(gpNEW.command4); } catch { }
                                if (duration == 0) duration = 30 * 1000;
                                else duration = duration * 1000;
                                break;
                            // Map kinds take their descriptor name from command4 and their
                            // duration from var3 in seconds, with 0 meaning 30 s.
                            case 9:
                                file = gpNEW.command4;
                                subtype = "mapbox";
                                if (gpNEW.var3 == 0) duration = 30 * 1000;
                                else duration = gpNEW.var3 * 1000;
                                break;
                            // Sync sources take their name from command7 and get duration 0; FTP
                            // and HTTP2 fall back to fixed names, but an empty SharePoint name is
                            // rejected below.
                            case 10:
                                file = gpNEW.command7;
                                subtype = "sharepoint";
                                AjouteDebug("createMediaItemAndBuildThumbnailAWE case 10 file=" + file);
                                duration = 0;
                                break;
                            case 11:
                                file = gpNEW.command7;
                                if (file == "") file = "syncFTPFile.xml";
                                subtype = "ftp";
                                AjouteDebug("createMediaItemAndBuildThumbnailAWE case 11 (FTP) file=" + file);
                                duration = 0;
                                break;
                            case 12:
                                file = gpNEW.command7;
                                if (file == "") file = "syncHTTPFile.xml";
                                subtype = "http2";
                                AjouteDebug("createMediaItemAndBuildThumbnailAWE case 12 (HTTP2) file=" + file);
                                duration = 0;
                                break;
                            case 20:
                                file = gpNEW.command4;
                                subtype = "googleMaps";
                                if (gpNEW.var3 == 0) duration = 30 * 1000;
                                else duration = gpNEW.var3 * 1000;
                                break;
                        // Power BI is handled like the URL case: name from command3, seconds from
                        // command4, and 30 s by default.
                        case 21:
                            file = gpNEW.command3 + ".xml";
                            subtype = "powerbi";
                            try { duration = Int32.Parse(gpNEW.command4); } catch { }
                            if (duration == 0) duration = 30 * 1000;
                            else duration = duration * 1000;
                            break;
                    }
                    }


                    // Every accepted kind must have produced a descriptor name by this point.
                    if (file == "")
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnailAWE no filename!");
                        return null;
                    }

                    // For an existing item, the stored name replaces the computed one, so the
                    // descriptor below is rewritten in place for that item.
                    if (databaseID != 0)
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnailAWE databaseID=" + databaseID);
                        mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseID);
                        if (mi == null)
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnailAWE cannot get mi from DatabaseID=" + databaseID);
                            return null;
                        }
                        file = mi.name;

                    }
                    else
                    {
                        // The descriptor name is forced to end in .xml; "weather" becomes
                        // "weather.xml" and "a.txt" becomes "a.txt.xml".
                        if (Path.GetExtension(file) != ".xml") file = file + ".xml";

                        // The name is accepted as given only if it has no directory or volume
                        // separator and valideNomDirectory allows it. Otherwise an item is created
                        // with placeholder values and renamed below.
                        bool retour = file.IndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar }) < 0
                            && v.myTELREVEXHelper.valideNomDirectory(file);
                        if (retour == false)
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnailAWE E1");
                            mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(dirID,
                                    1,    // c'est un media puisqu'il n'a pas de mediaItems descendant
                                    0,
                                    v.myTELREVEXHelper.TELREVEX.myCompanyID,    // companyID
                                    "Nouveau Media",
                                    "",
                                    0,  // unix date code
                                    0,     // viewers
                                    v.telrevexUser.email);
                            if (mi == null)
                            {
                                AjouteDebug("createMediaItemAndBuildThumbnailAWE mei is null (1)!");
                                return null;
                            }
                            mi.realName = file;
                            mi.title = file;
                            // The extension step above guarantees a dot. For example, counter 1234
                            // turns "bad/name.xml" into "ID1234.xml", while realName and title
                            // keep the text as sent.
                            int lastPoint = file.LastIndexOf('.');
                            if (lastPoint != -1)
                            {
                                file = "ID" + mi.compteur + "." + file.Substring(lastPoint + 1);
                            }
                            mi.name = file;
                            AjouteDebug("createMediaItemAndBuildThumbnailAWE set Title to " + mi.title + " name=" + mi.name);
                        }
                        else
                        // vérifie qu'il n'y est pas déjà
                        {
                            AjouteDebug("createMediaItemAndBuildThumbnailAWE E2 file=" + file);
                            // For a valid name, an item with the same name already in dirID is
                            // reused rather than duplicated.
                            mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.findIfMediasIsAllreadyHereSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dirID, file, 1, false);
                            if (mi != null)
                            {
                                AjouteDebug("createMediaItemAndBuildThumbnailAWE file here???");

                                // For an existing map item, only the thumbnail is refreshed; the
                                // descriptor is not rewritten and the item is returned as it is.
                                if (subtype == "mapbox" || subtype == "googleMaps")
                                {
                                    // Width outside 1..1280 becomes 1280, and height outside
                                    // 1..1280 becomes 720; for example, var4 1920 with var5 0
                                    // gives 1280x720.
                                    int sizex = gpNEW.var4;
                                    int sizey = gpNEW.var5;
                                    if (sizex <= 0 || sizex > 1280) sizex = 1280;
                                    if (sizey <= 0 || sizey > 1280) sizey = 720;
                                    mi.sizex = sizex;
                                    mi.sizey = sizey;

                                    // var2 stores the zoom times 100. For example, 1250 gives
                                    // "12.50", and 1205 gives "12.05" because a one-digit
                                    // remainder is zero-padded; downloadMap parses this text back
                                    // into the same integer.
                                    int firstPart = gpNEW.var2 / 100;
                                    int reste = gpNEW.var2 % 100;
                                    string densityString = reste.ToString();
                                    if (densityString.Length == 1) densityString = "0" + densityString;

                                    // The map spec has the form "command3,command2,zoom/WxH";
                                    // downloadMap reads the first field as longitude and the
                                    // second as latitude, for example "5.1,45.2,12.50/1280x720".
                                    string map = gpNEW.command3 + "," + gpNEW.command2 + "," + firstPart + "." + densityString + "/" + sizex + "x" + sizey;

                                    path = getFullMediaItemName1(v, dirID, file);
                                    // The map is downloaded as a PNG next to the thumbnail name,
                                    // then reduced and saved as the JPEG thumbnail.
                                    thumb = WindowsThumbnailProvider.getVignetteVideoTempName(path);
                                    string tempFile = thumb.Replace(".jpg", ".png");
                                    AjouteDebug("createMediaItemAndBuildThumbnailAWE tempFile1=" + tempFile);
                                    if (downloadMap(v, map, tempFile))
                                    {
                                        try
                                        {
                                            // The old thumbnail is removed first, and any error is
                                            // ignored, so the Save below writes a fresh file.
                                            File.Delete(thumb);
                                        }
                                        catch
                                        {
                                        }

                                        try
                                        {
                                            int TAILLEIMAGE = 256;
                                            // The downloaded PNG is reduced to a 256 by 256
                                            // thumbnail; any failure here leaves the previous
                                            // state and is swallowed.
                                            System.Drawing.Bitmap newImage = WindowsThumbnailProvider.GetThumbnail(tempFile, TAILLEIMAGE, TAILLEIMAGE, ThumbnailOptions.None);
                                            AjouteDebug("createMediaItemAndBuildThumbnailAWE P3a=" + newImage + " width=" + newImage.Width + " height=" + newImage.Height);
                                            try
                                            {
                                                AjouteDebug("createMediaItemAndBuildThumbnailAWE P4a");
                                                newImage.Save(thumb, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                AjouteDebug("createMediaItemAndBuildThumbnailAWE P5a");
                                                newImage.Dispose();
                                                AjouteDebug("createMediaItemAndBuildThumbnailAWE P6a");
                                            }
                                            catch(System.Exception ee6)
                                            {
                                                AjouteDebug("createMediaItemAndBuildThumbnailAWE Exception error:" + ee6.Message.ToString());
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }


                                AjouteDebug("createMediaItemAndBuildThumbnailAWE MediaItems allready here!");
                                // The reused item is returned through addMediaItem; on this path
                                // the directory date, the change notification and the sync-cache
                                // steps are not run.
                                addMediaItem(v, mi, list, dirName, 0, 0, false, 0);
                                return list[0];
                            }
                            else
                            {
                                AjouteDebug("createMediaItemAndBuildThumbnailAWE create with file=" + file);
                                // A new item is created under the validated name itself, with no
                                // renaming.
                                mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(dirID,
                                    1,    // c'est un media puisqu'il n'a pas de mediaItems descendant
                                    0,
                                    v.myTELREVEXHelper.TELREVEX.myCompanyID,    // companyID
                                    "",
                                    file,
                                    0,  // unix date code
                                    0,     // viewers
                                    v.telrevexUser.email);
                                if (mi == null)
                                {
                                    AjouteDebug("createMediaItemAndBuildThumbnailAWE mei is null!");
                                    return null;
                                }
                            }
                        }
                    }

                    // The descriptor lives under mediasDir\videos plus the item's relative path;
                    // if that path is empty, a fixed default root is used instead.
                    path = getFullMediaItemName1(v, dirID, file);
                    if (path != "")
                    {
                        path = mediasDir + "\\videos\\" + path;
                    }
                    else path = "c:\\Medias\\videos\\" + file;

                    // Missing parent directories are created before the descriptor is written.
                    v.myTELREVEXHelper.creeTousDirectory(path);

                    AjouteDebug("createMediaItemAndBuildThumbnailAWEpath=" + path);

                    // Any previous descriptor is deleted, and a failed delete is ignored;
                    // File.CreateText would overwrite it anyway.
                    if (File.Exists(path))
                    {
                        try
                        {
                            File.Delete(path);
                        }
                        catch
                        {

                        }
                    }


                    // The descriptor holds the decoded parameters re-serialized as XML.
                    string xmlString = gpNEW.saveMyXMLToString();
                    StreamWriter sw = File.CreateText(path);
                    sw.Write(xmlString);
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();

                    // The user's counter is recorded as the author of the database update; the
                    // user is non-null on this path because of the earlier check.
                    int myCompteurForModif = 0;
                    if (v.telrevexUser != null)
                    {
                        myCompteurForModif = v.telrevexUser.Compteur;
                        AjouteDebug("createMediaItemAndBuildThumbnailAWE user not null id=" + myCompteurForModif);
                    }

                    // Items default to 1920x1080, and the map kinds overwrite this with their
                    // clamped size below.
                    mi.subtype = subtype;
                    mi.duration = duration;
                    mi.sizex = 1920;
                    mi.sizey = 1080;

                    AjouteDebug("createMediaItemAndBuildThumbnailAWE P1");

                    AjouteDebug("createMediaItemAndBuildThumbnailAWE command4=" + gpNEW.command5);

                    // copie stays true unless a real thumbnail was produced (a downloaded stream
                    // preview or a rendered map), in which case no default image is copied.
                    bool copie = true;

                    thumb = WindowsThumbnailProvider.getVignetteVideoTempName(path);

                    creeTousDirectory(thumb);

                    // Each kind has its own default thumbnail. Kinds not named below, such as the
                    // "url" file fallback, keep defaultThumb.jpg.
                    string pathSource = mediasDir + "\\images\\_default\\defaultThumb.jpg";
                    if (subtype == "url") pathSource = mediasDir + "\\images\\_default\\url.jpg";
                    if (subtype == "sharepoint") pathSource = mediasDir + "\\images\\_default\\sharepoint.jpg";
                    if (subtype == "ftp") pathSource = mediasDir + "\\images\\_default\\ftp-icon.jpg";
                    if (subtype == "http2") pathSource = mediasDir + "\\images\\_default\\http-icon.jpg";
                    if (subtype == "stream")
                    {
                        pathSource = mediasDir + "\\images\\_default\\stream.jpg";
                        // For streams, command5 may hold a preview image URL; a successful
                        // download keeps that image as the thumbnail.
                        if (gpNEW.command5.StartsWith("http"))
                        {
                            if (downloadFile(v, gpNEW.command5, thumb))
                            {
                                copie = false;
                            }
                        }
                    }
                    if (subtype == "powerbi")
                    {
                        pathSource = mediasDir + "\\images\\_default\\stream.jpg";
                    }
                    // This follows the same map spec as the existing-item path. A failed download,
                    // or a failed JPEG save, falls back to the traffic image; if GetThumbnail
                    // itself throws, the default thumbnail is kept.
                    if (subtype == "mapbox" || subtype == "googleMaps")
                    {
                        int sizex = gpNEW.var4;
                        int sizey = gpNEW.var5;
                        if (sizex <= 0 || sizex > 1280) sizex = 1280;
                        if (sizey <= 0 || sizey > 1280) sizey = 720;
                        mi.sizex = sizex;
                        mi.sizey = sizey;

                        int firstPart = gpNEW.var2 / 100;
                        int reste = gpNEW.var2 % 100;
                        string densityString = reste.ToString();
                        if (densityString.Length == 1) densityString = "0" + densityString;

                        string map = gpNEW.command3 + "," + gpNEW.command2 + "," + firstPart + "." + densityString + "/" + sizex + "x" + sizey;
                        string tempFile = thumb.Replace(".jpg", ".png");
                        if (downloadMap(v, map, tempFile))
                        {
                            try
                            {
                                File.Delete(thumb);
                            }
                            catch
                            {
                            }

                            try
                            {
                                int TAILLEIMAGE = 256;
                                System.Drawing.Bitmap newImage = WindowsThumbnailProvider.GetThumbnail(tempFile, TAILLEIMAGE, TAILLEIMAGE, ThumbnailOptions.None);
                                AjouteDebug("createMediaItemAndBuildThumbnailAWE P3=" + newImage + " width=" + newImage.Width + " height=" + newImage.Height);
                                try
                                {
                                    AjouteDebug("createMediaItemAndBuildThumbnailAWE P4");
                                    newImage.Save(thumb, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    AjouteDebug("createMediaItemAndBuildThumbnailAWE P5");
                                    newImage.Dispose();
                                    AjouteDebug("createMediaItemAndBuildThumbnailAWE P6");
                                    copie = false;
                                }
                                catch(System.Exception ee6)
                                {
                                    AjouteDebug("createMediaItemAndBuildThumbnailAWE Exception error:" + ee6.Message.ToString());
                                    pathSource = mediasDir + "\\images\\_default\\traffic_02.jpg";
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            pathSource = mediasDir + "\\images\\_default\\traffic_02.jpg";
                        }
                    }
                    // The default image overwrites the thumbnail; exceptions from File.Copy are
                    // not caught in this method.
                    if (copie)
                    {
                        AjouteDebug("createMediaItemAndBuildThumbnailAWE temp=" + thumb + " defaultSource=" + pathSource);
                        System.IO.File.Copy(pathSource, thumb, true);
                    }


                    // This persists subtype, duration and size on the item, attributed to the
                    // current user.
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mi, myCompteurForModif);

                    // The folder's last-modified date is moved to now, after the item itself has
                    // been saved.
                    updateLastModifiedDateForDirectory(v, dirID, DateTime.Now, false);

                    AjouteDebug("createMediaItemAndBuildThumbnailAWE mei created id=" + mi.compteur);
                    // This registers the item change with the machine id, the item counter and the
                    // user's email; the numeric arguments are passed as they stand.
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, mi.compteur, 4, v.telrevexUser.email);

                    // The list is rebuilt after saving, so the returned view reflects the updated
                    // fields.
                    list = new List<TelrevexAngMediaItem>();
                    AjouteDebug("createMediaItemAndBuildThumbnailAWE root=" + dirName);
                    addMediaItem(v, mi, list, dirName, 0, 0, false, 0);

                    AjouteDebug("createMediaItemAndBuildThumbnailAWE subtype=" + subtype + " serialize:" + SerializeObject(list[0]));

                    // Sync sources immediately fill the server cache through the routine matching
                    // their subtype.
                    if (subtype == "sharepoint")
                    {
                        chercheMediasPourCacheServeurSharePoint(v, mi);
                    }

                    if (subtype == "http2")
                    {
                        chercheMediasPourCacheServeurHTTP(v, mi);
                    }

                    if (subtype == "ftp")
                    {
                        chercheMediasPourCacheServeurFTP(v, mi);
                    }

                    // Runs the legal-document check for the folder the item was added to.
                    legalDocVerifeSiDoitMettreAJourFichier(v, dirID);

                    return list[0];
                }

            // Reached only when the session has no TELREVEX user.
            return null;
        }

        /// <summary>
        ///  download a file and put it in tempfile. It create the directory if needed
        /// </summary>
        /// <param name="v"></param>
        /// <param name="url"></param>
        /// <param name="tempFile"></param>
        /// <returns></returns>
        private bool downloadFile(myViewBag v, string url, string tempFile)
        {
            // The directory is created before the download. Success is judged only by whether
            // tempFile exists at the end, and any exception is just logged.
            creeTousDirectory(tempFile);
            try
            {
                if (File.Exists(tempFile))
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch
                    {
                    }
                }

                Uri uri = new Uri(url);
                using (WebClient client = new WebClient())
                {
                    // If proxy.xml exists, its proxy is used and credentials are attached only
                    // when both user and password are non-empty. If loading returns null, no proxy
                    // is assigned, and without the file the system proxy is used.
                    string proxyFile = BraraLinDir + "\\prive\\proxy.xml";

                    if (File.Exists(proxyFile))
                    {
                        AjouteDebug("proxy file exist");
                        proxyBraraLin ptt = new proxyBraraLin();
                        ptt = ptt.load(proxyFile);
                        if (ptt != null)
                        {
                            AjouteDebug("utilise proxy: " + ptt.proxyURL);                           
                            WebProxy proxyObject = new WebProxy(ptt.proxyURL, ptt.proxyPort);
                            if (ptt.user != "" && ptt.password != "")
                            {
                                ICredentials credentials = new NetworkCredential(ptt.user, ptt.password);
                                proxyObject.UseDefaultCredentials = false;
                                proxyObject.Credentials = credentials;
                            }
                            client.Proxy = proxyObject;
                        }
                        else
                        {
                            AjouteDebug("ptt is null!");
                        }

                    }
                    else
                    {
                        client.Proxy = System.Net.WebRequest.GetSystemWebProxy();
                    }

                    client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
                    // DownloadFile writes directly to tempFile, and any error is logged by the
                    // catch below.
                    client.DownloadFile(url, tempFile);
                }
            }
            catch (Exception ee)
            {
                AjouteDebug("downloadFile error=" + ee.Message.ToString());
            }

            if (!File.Exists(tempFile))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///  gets the map from mapbox an put it in tempFile
        /// </summary>
        /// <param name="v"></param>
        /// <param name="s1"></param>
        /// <param name="tempFile"></param>
        /// <returns></returns>
        private bool downloadMap(myViewBag v, string s1, string tempFile)
        {
            // Returns true only if tempFile exists at the end; the file is not deleted first, so
            // the result depends solely on its presence.
            AjouteDebug("downloadMap: s1="+s1 +" tempFile=" + tempFile);
            creeTousDirectory(tempFile);
            try
            {
                // vérifie si on a le droit de télécharger sur l'API mapbox
                string file = BraraLinDir + "\\prive\\dotNET\\TELREVEXSchedulerScanner\\doitMapbox.txt";
                // The presence of this file is the switch that enables map downloads at all.
                if (!File.Exists(file))
                {
                    // le mapbox n'est pas activé
                    return false;
                }

                string maxboxKey = "";
                file = BraraLinDir + "\\prive\\dotNET\\TELREVEXSchedulerScanner\\mapbox.txt";
                mapboxKey mbi = new mapboxKey();
                // The key file holds encrypted text, which is decrypted and parsed into the key
                // and its call counters; an empty file or an empty key refuses the download.
                string std = mbi.charge(file);
                if (std != "")
                {
                    string problem = CryptorEngine.Decrypt(std, true);
                    mbi.chargeFromString(problem);
                    if (mbi._maxboxKey != "")
                    {
                        maxboxKey = mbi._maxboxKey;
                        AjouteDebug("downloadMap token loaded refreshEvery="+mbi.refreshEvery);
                        // The quota check is strict. With maxCallsPerDay 100, a count of 100 still
                        // passes and becomes 101, and the next call is then refused.
                        if (mbi.nbreCalls > mbi.maxCallsPerDay)
                        {
                            AjouteDebug("downloadMap too much call! (" + mbi.nbreCalls + "/" + mbi.maxCallsPerDay + ")");
                            return false;
                        }
                    }
                    else
                    {
                        AjouteDebug("downloadMap cannot get token1!");
                        return false;
                    }
                }
                else
                {
                    AjouteDebug("downloadMap cannot get token!");
                    return false;
                }

                // The spec "longi,lati,zoom/WxH" is parsed field by field. If a separator is
                // missing, nothing is rendered, and the call ends with the final existence check.
                int first = s1.IndexOf(',');
                if (first != -1)
                {
                    string longi = s1.Substring(0, first);
                    s1 = s1.Substring(first + 1);
                    first = s1.IndexOf(',');
                    AjouteDebug("longi=" + longi + " " + s1);
                    if (first != -1)
                    {
                        string lati = s1.Substring(0, first);
                        s1 = s1.Substring(first + 1);
                        first = s1.IndexOf('/');
                        AjouteDebug("lat=" + lati + " s1=" + s1);
                        if (first != -1)
                        {
                            int zoom = 0;
                            string zooms = s1.Substring(0, first);
                            // The zoom text is rebuilt as zoom times 100. For example, "12.50"
                            // gives 1250 and "12" gives 1200, but "12.5" would give 1205, which is
                            // why callers zero-pad the decimals. Parse errors reach the outer
                            // catch.
                            int floatPos = zooms.IndexOf('.');
                            if (floatPos != -1)
                            {                            
                                string p1= zooms.Substring(0, floatPos);
                                zooms = zooms.Substring(floatPos + 1);
                                zoom = Int32.Parse(p1);
                                zoom = zoom * 100 + Int32.Parse(zooms);
                            }
                            else
                            {
                                zoom = Int32.Parse(zooms);
                                zoom = zoom * 100;
                            }
                            AjouteDebug("zooms=" + zooms+ " zoom="+ zoom);
                            s1 = s1.Substring(first + 1);
                            first = s1.IndexOf('x');
                            if (first != -1)
                            {
                                string width = s1.Substring(0, first);
                                string height = s1.Substring(first + 1);
                                AjouteDebug("width=" + width + " height=" + height);
                                // The map render is described as a var1 9 page with the key in
                                // command8, latitude in command2 and longitude in command3; var6 2
                                // is passed as it stands.
                                TELREVEXAwesomiumParams tap = new TELREVEXAwesomiumParams();
                                tap.com = 0;
                                tap.var1 = 9;

                                tap.command2 = lati;
                                tap.command3 = longi;
                                tap.command8 = maxboxKey;
                                tap.var2 = zoom;
                                tap.var4 = Int32.Parse(width);
                                tap.var5 = Int32.Parse(height);
                                tap.var6 = 2;

                                // The temporary descriptor is named after the last
                                // hyphen-separated group of a new GUID. The default GUID format
                                // always contains a hyphen, so this branch is always taken.
                                Guid guid = Guid.NewGuid();
                                string tempFile2 = guid.ToString();
                                first = tempFile2.LastIndexOf('-');
                                if (first != -1)
                                {
                                    tempFile2 = BraraLinDir + "\\prive\\dotNET\\DotNetBrowser\\" + tempFile2.Substring(first+1)+ ".xml";
                                    AjouteDebug("temp file=" + tempFile2 + " destfile=" + tempFile);
                                    tap.write(tempFile2);

                                    // The external renderer writes the image to tempFile, and the
                                    // descriptor is removed afterwards whether or not rendering
                                    // worked.
                                    genereImagefromURL(v, tempFile2, tempFile);
                                    try
                                    {
                                        File.Delete(tempFile2);
                                    }
                                    catch { }

                                    // rajoute +1 au nombre total d'accès aux cartes mapbox pour l'ensemble du logiciel
                                    std = mbi.charge(file);
                                    if (std != "")
                                    {
                                        string problem = CryptorEngine.Decrypt(std, true);
                                        mbi.chargeFromString(problem);
                                        mbi.nbreCalls++;

                                        std = CryptorEngine.Encrypt(mbi.sauveToString(), true);
                                        mbi.sauve(std);
                                        AjouteDebug("downloadMap rajoute 1 call (current for the day:"+ mbi.nbreCalls+")");
                                    }
                                }                            
                            }
                        }
                    }
                }
            }
            catch(Exception ee)
            {
                AjouteDebug("mapbox downloading error=" + ee.Message.ToString());
            }

            if (!File.Exists(tempFile))
            {
                return false;
            }

            return true;
        }
        

        //=========================================================================================
        private void genereImagefromURL(myViewBag v, string media, string image)
        {
            try
            {
                AjouteDebug("genereImageFromUrl configfile=" + media);
                System.Diagnostics.ProcessStartInfo myInfo = new System.Diagnostics.ProcessStartInfo();
                // The renderer gets three arguments: the quoted descriptor path, 0, and the quoted
                // output image path.
                myInfo.Arguments = "\"" + media + "\" 0 \"" + image + "\"";
                myInfo.FileName = "DotNetBrowserOffscreen.exe";
                myInfo.WorkingDirectory = BraraLinDir + "\\prive\\dotNET\\DotNetBrowser";
                AjouteDebug("genereImageFromUrl path =" + myInfo.WorkingDirectory + "  myInfo.FileName=" + myInfo.FileName + " argument=" + myInfo.Arguments);
                System.Diagnostics.Process process0 = null;

                process0 = System.Diagnostics.Process.Start(myInfo);
                if (process0 != null)
                {
                    // The process is polled every 100 ms up to 600 times, about 60 s; if it is
                    // still running after that, it is killed below.
                    int compteur = 0;
                    int timeMAX = 600;  // 60 secondes
                    while (compteur < timeMAX)
                    {
                        if (process0.HasExited)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                        compteur++;
                    }


                    if (!(compteur < timeMAX)) AjouteDebug("OffScreenViewer.exe: too many delays!");
                }


                // The process handle is released whether it exited or was killed; any exception,
                // such as a failed start, is only logged.
                if (process0 != null)
                {
                    if (!process0.HasExited)
                    {
                        AjouteDebug("must kill OffScreenViewer.exe!");
                        process0.Kill();
                    }
                    else
                    {
                    }
                    process0.Close();
                    process0.Dispose();
                    process0 = null;
                }
            }
            catch (Exception ee)
            {
                if (ee.Message != null) AjouteDebug("genereCache error:" + ee.Message);
            }
        }

        /// <summary>
        /// Vérifie si l'utilisateur est administrateur ZenbeTec
        /// </summary>
        private bool testIfUserIsZenbeTecAdmin(myViewBag v)
        {
            try
            {
                // True when the administration right is non-zero and the user's email contains the
                // specific domain checked below; any exception, such as a missing user or
                // configuration, yields false.
                AjouteDebug("testIfUserIsZenbeTecAdmin right:" + v.telrevexUser.R.rights[(int)TELREVEXScheduler.sources.myRights.TELREVEXRight.ADMINISTRATION_OF_ZENBETEC] + " email=" + v.telrevexUser.email);
                if (v.telrevexUser.R.rights[(int)TELREVEXScheduler.sources.myRights.TELREVEXRight.ADMINISTRATION_OF_ZENBETEC] != 0 && v.telrevexUser.email.Contains("@zenbetec.fr"))
                {
                    AjouteDebug("testIfUserIsZenbeTecAdmin return true");
                    return true;
                }
                // Otherwise, every user counts as administrator when the configured media URL
                // contains the specific host checked here.
                configuration conf = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                string mediasUrl = conf.mediasURL.ToLower();
                if (mediasUrl.Contains("norraro.zenbetec.fr"))
                {
                    AjouteDebug("testIfUserIsZenbeTecAdmin return true même pour un utilisateur normal");
                    return true;
                }
            }
            catch (Exception ee)
            {
                if (ee.Message != null) AjouteDebug("testIfUserIsZenbeTecAdmin error:" + ee.Message);
            }
            return false;
        }

        /// <summary>
        /// Envoie une commande à un autre cloud et retourne sa réponse
        /// </summary>
        private TELREVEXAwesomiumParams envoieCommandeSurAutreCloud(myViewBag v, string cloud, TELREVEXAwesomiumParams telrevexParams)
        {
            string info = "";
            try
            {
                AjouteDebug("envoieCommandeSurAutreCloud cloud=:" + cloud + ":");

                // connectToOtherCloud supplies the target base URL and a bearer token; null means
                // authorization failed and the method returns null.
                coffreCredential credential = connectToOtherCloud(v, cloud, ref info);
                AjouteDebug("envoieCommandeSurAutreCloud token=" + credential);
                if (credential != null)
                {
                    string token = credential.token;
                    // The parameters are posted as JSON to the target's genericCommand endpoint,
                    // with the token sent in the Authorization header.
                    string url1 = credential.url + "/genericCommand";
                    AjouteDebug("envoieCommandeSurAutreCloud url1=" + url1);
                    WebRequest request = System.Net.WebRequest.Create(url1);
                    request.ContentType = "application/json";
                    request.Headers[HttpRequestHeader.AcceptEncoding] = "UTF-8";
                    request.Headers[HttpRequestHeader.ContentEncoding] = "UTF-8";
                    request.Headers["x-li-format"] = "json";
                    request.Headers["Authorization"] = "Bearer " + token;
                    request.Method = "POST";
                    var myJSON = Newtonsoft.Json.JsonConvert.SerializeObject(telrevexParams);
                    using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        streamWriter.Write(myJSON.ToString());
                        streamWriter.Flush();
                        streamWriter.Close();
                        streamWriter.Dispose();
                    }
                    var httpResponse = request.GetResponse();
                    Stream dataStream = httpResponse.GetResponseStream();
                    StreamReader reader = new StreamReader(dataStream, System.Text.Encoding.UTF8);
                    string res = reader.ReadToEnd();
                    AjouteDebug("envoieCommandeSurAutreCloud res1=" + res);
                    // Surrounding double quotes are stripped from the response before it is
                    // deserialized back into parameters.
                    res = res.Trim(new Char[] { '"' });
                    AjouteDebug("envoieCommandeSurAutreCloud res=" + res);
                    reader.Close();

                    telrevexParams = Newtonsoft.Json.JsonConvert.DeserializeObject<TELREVEXAwesomiumParams>(res);
                    return telrevexParams;
                }
                info = "cannot authorize to webaccess";
            }
            catch (Exception ee)
            {
                AjouteDebug("envoieCommandeSurAutreCloud Exception error:" + ee.Message.ToString());
            }
            // Any failure, including network errors or a deserialization error, gives null.
            return null;

        }
        private async Task<TELREVEXAwesomiumParams> regardeSiDoitEncoderSurAutreCloud(myViewBag v,
            TELREVEXScheduler.sources.MediaItems mi, string localName, string final)
        {
            try
            {
                // The presence of this file turns cloud transcoding on. Its comma-separated
                // content gives a name used in command3 and the mail subject, then the target
                // cloud name; fewer than two entries throws and ends in null.
                string filename = BraraLinDir + "\\prive\\dotnet\\TELREVEXSchedulerScanner\\mustTransCodeOnOtherCloud.txt";
            

                AjouteDebug("regardeSiDoitEncoderSurAutreCloud filename =" + filename);
                if (File.Exists(filename))
                {
                    if (File.Exists(final))
                    {
                        StreamReader sw = new StreamReader(filename);
                        string content = sw.ReadToEnd();
                        // TrimEnd with an empty character array removes trailing white space, such
                        // as a final newline.
                        content = content.TrimEnd(new Char[] { });
                        sw.Close();
                        sw.Dispose();

                        AjouteDebug("regardeSiDoitEncoderSurAutreCloud content=" + content);
                        List<string> newCompanys = content.Split(new char[] { ',' }).ToList<string>();
                        TELREVEXAwesomiumParams telrevexParams = new TELREVEXAwesomiumParams();
                        // Sends a com 91 request with var1 1 and the item counter in var2.
                        // command4 is the item's folder path plus "temp\\" and the file name, and
                        // command5 is the size in bytes. For example, a 1048576-byte clip.mp4
                        // gives command5 "1048576".
                        telrevexParams.com = 91;
                        telrevexParams.command4 = getFullMediaItemName1(v, mi.level, "temp\\"+Path.GetFileName(final));
                        telrevexParams.command3 = newCompanys[0];
                        telrevexParams.var1 = 1;
                        telrevexParams.var2 = mi.Compteur;
                        FileInfo fi = new FileInfo(final);
                        telrevexParams.command5 = fi.Length.ToString();
                        telrevexParams.command7 = newCompanys[1];

                        TELREVEXAwesomiumParams res = envoieCommandeSurAutreCloud(v, newCompanys[1], telrevexParams);

                        if (res != null)
                        {
                            AjouteDebug("regardeSiDoitEncoderSurAutreCloud success pour telrevexParams!!! " + telrevexParams.command1);

                            string subject = newCompanys[0] + ": ask to transcode file";
                            string body = telrevexParams.command4 + "<br/>";
                            // A notification mail is sent on success and on failure; only the
                            // success path returns the remote response.
                            await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, "transcoding@mail.example",
                                subject, body,
                                "", "", false);
                            return res;

                        }
                        else
                        {
                            AjouteDebug("regardeSiDoitEncoderSurAutreCloud ERROR");
                            string subject = newCompanys[0] + ": FAILED to ask to transcode file!!";
                            string body = telrevexParams.command4 + "<br/>";
                            await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, "transcoding@mail.example",
                                subject, body,
                                "", "", false);
                        }


                    }
                    else
                    {
                        // Nothing is sent when the file named by final does not exist.
                        AjouteDebug("regardeSiDoitEncoderSurAutreCloud doesn't exist " + localName);
                    }
                }
            }
            catch (Exception ee)
            {
                AjouteDebug("regardeSiDoitEncoderSurAutreCloud Exception error:" + ee.Message.ToString());
            }
            // Returns null when the switch file is absent, the file is missing, the request fails,
            // or an exception occurs.
            return null;
        }

        private void envoiEncodeMessageSurAutreCloud(GeneralParams gpFOC)
        {
            try { 

                }
            catch (Exception ee)
            {
                AjouteDebug("envoiEncodeMessageSurAutreCloud Exception error:" + ee.Message.ToString());
            }
        }
    }
}
