/*
 * Builds playlist preview images and serves schedule content to the Angular front end through the
 * shared tvtEVW data calls on v.myTVTHelper.TVT. CombineImagesPlaylist measures each media file
 * and either draws a landscape grid itself or hands off to CombineImagesPlaylistPortrait; both
 * save a JPEG plus a PNG copy. getScheduleContent resolves a schedule level to the first time
 * block of its schedule; loadScheduleForAngular and deleteDatasInSchedule both use it for positive
 * ids, while negative ids name a time block directly. The group methods read a group's items with
 * readAllSEItemOfScheduleGroupSQL, then delete or insert one item and update the group's
 * last-modified record. Failures are passed to AjouteDebug and answered with null, an empty
 * string, false or an early return instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;

using DorvoMex.Models;
using QuaviZo.sources;
using System.Drawing;
using System.Globalization;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {

        /// <summary>
        /// Composes a 512x288 preview for a playlist from up to four media files. It saves the
        /// result as a JPEG at finalImage and as a PNG beside it. If every file is taller than
        /// wide, the work goes to CombineImagesPlaylistPortrait with the portrait background.
        /// Otherwise the landscape background receives a 2x2 grid of 192x108 cells. An exception at
        /// any step is passed to AjouteDebug; when it comes before the Save calls, no file is
        /// written.
        /// </summary>
        private void CombineImagesPlaylist(myViewBag v, string finalImage, List<string> imagesf)
        {
            try
            {
                string fond = "";
                // The configuration object comes from Application state under "Configuration". Its
                // applicationDir is the folder holding both background PNGs.
                QuaviZo.sources.configuration configuration = System.Web.HttpContext.Current.Application["Configuration"] as QuaviZo.sources.configuration;
                //regarde si orientation des fichiers est paysage sinon on fait un traitement particulier
                if (imagesf.Count > 0)
                {
                    // p counts portrait files, meaning width strictly less than height, so a
                    // square file counts as landscape. Example: two files of 1080x1920 and one of
                    // 1920x1080 give p=2 of 3, so the landscape layout is used.
                    int p = 0;
                    for (int i=0; i < imagesf.Count; i++)
                    {
                        QuaviZo.Helper.tvtMediaInfos mi = new QuaviZo.Helper.tvtMediaInfos();
                        mi.fillInfos(imagesf[i]); 
                        int width = (int)mi.width;
                        int height = (int)mi.height;
                        AjouteDebug($"CombineImages imagesf[i]={imagesf[i]} size={width}x{height}");
                        if (width < height)
                            p++;
                    }
                    AjouteDebug($"CombineImages imagesf.Count={imagesf.Count} p={p}");
                    // Only a fully portrait set switches layout; any mixed set stays landscape. An
                    // empty list skips this block, and the landscape background is saved with no
                    // cells drawn on it.
                    if (p == imagesf.Count)
                    {
                        fond = configuration.applicationDir + "\\" + "dossier_playlist_portrait.png";
                        CombineImagesPlaylistPortrait(v, fond, finalImage, imagesf);
                        return;
                    }
                }
                // Canvas and cells share a 16:9 ratio: 512/288 and 192/108 both equal 1.777…
                int finalSizex = 512;
                int finalSizey = 288;

                int barwidth = 192;
                int barheight = 108;

                Bitmap bitmap = new Bitmap(finalSizex, finalSizey);
                Graphics g = Graphics.FromImage(bitmap);
                g.Clear(Color.White);
                // The background is stretched to the full canvas whatever its own pixel size.
                fond = configuration.applicationDir + "\\" + "dossier_playlist_paysage.png";
                Image fimage = Image.FromFile(fond);
                g.DrawImage(fimage, 0, 0, finalSizex, finalSizey);
                fimage.Dispose();

               

                // A single file is opened with Image.FromFile, so it must be a format GDI+ can
                // read; it is scaled into the top-left cell. With two or more files, each one goes
                // through WindowsThumbnailProvider.GetThumbnail instead.
                if (imagesf.Count == 1)
                {
                    string image = imagesf[0];

                    Image fg = Image.FromFile(image);
                    g.DrawImage(fg, 57, 51, 192, 108);
                    fg.Dispose();
                }
                else
                {
                    // Cells: file 0 at (57,51), file 1 at (260,51), file 2 at (57,170), file 3 at
                    // (260,170). That leaves an 11 px gap both ways, since 57+192=249 and
                    // 51+108=159. Files past the fourth are ignored. A null thumbnail leaves its
                    // cell showing the background.
                    if (imagesf.Count>0)
                    {
                        string image = imagesf[0];
                        //attention, si le type est video on peut avoi rle problème de la resolution
                        Bitmap fg = QuaviZo.Helper.WindowsThumbnailProvider.GetThumbnail(image, barwidth, barheight, QuaviZo.Helper.ThumbnailOptions.None);
                        if (fg != null)
                        {
                            // CombineImages1 receives the target graphics, the thumbnail and the
                            // cell rectangle. The thumbnail is disposed right after the call.
                            CombineImages1(g, fg, 57, 51, barwidth, barheight);
                            fg.Dispose();
                        }
                    }
                    if (imagesf.Count > 1)
                    {
                        string image = imagesf[1];
                        //attention, si le type est video on peut avoi rle problème de la resolution
                        Bitmap fg = QuaviZo.Helper.WindowsThumbnailProvider.GetThumbnail(image, barwidth, barheight, QuaviZo.Helper.ThumbnailOptions.None);
                        if (fg != null)
                        {
                            CombineImages1(g, fg, 260, 51, barwidth, barheight);
                            fg.Dispose();
                        }

                    }
                    if (imagesf.Count > 2)
                    {
                        string image = imagesf[2];

                        //attention, si le type est video on peut av oir le problème de la resolution
                        Bitmap fg = QuaviZo.Helper.WindowsThumbnailProvider.GetThumbnail(image, barwidth, barheight, QuaviZo.Helper.ThumbnailOptions.None);
                        if (fg != null)
                        {
                            CombineImages1(g, fg, 57, 170, barwidth, barheight);
                            fg.Dispose();
                        }
                    }
                    if (imagesf.Count > 3)
                    {
                        //attention, si le type est video on peut avoi rle problème de la resolution
                        string image = imagesf[3];
                        Bitmap fg = QuaviZo.Helper.WindowsThumbnailProvider.GetThumbnail(image, barwidth, barheight, QuaviZo.Helper.ThumbnailOptions.None);
                        if (fg != null)
                        {
                            CombineImages1(g, fg, 260, 170, barwidth, barheight);
                            fg.Dispose();
                        }
                    }
                }

                
                // The Graphics is disposed before saving. creeTousDirectory is given the target
                // path before the first Save, because Bitmap.Save fails when the folder does not
                // exist.
                g.Dispose();
                v.myTVTHelper.creeTousDirectory(finalImage);
                bitmap.Save(finalImage, System.Drawing.Imaging.ImageFormat.Jpeg);
                // The PNG path replaces every ".jpg" in the path, e.g. prev\list.jpg becomes
                // prev\list.png. The same bitmap is written twice, once per format.
                string finalImagePng = finalImage.Replace(".jpg", ".png"); 
                bitmap.Save(finalImagePng, System.Drawing.Imaging.ImageFormat.Png);
                try { bitmap.Dispose(); } catch { }

            }
            catch (Exception ex) { AjouteDebug("CombineImages " + ex.Message); }
        }
        /// <summary>
        /// Portrait layout on the same 512x288 canvas, using the background path passed in as fond.
        /// Three 9:16 cells of 126x224 sit side by side at x=57, 193 and 329 with y=51. Files past
        /// the third are ignored. Unlike the landscape path, a single file also goes through
        /// GetThumbnail into the first cell. The output files and error handling match
        /// CombineImagesPlaylist.
        /// </summary>
        private void CombineImagesPlaylistPortrait(myViewBag v, string fond, string finalImage, List<string> imagesf)
        {

            try
            {
                int finalSizex = 512;
                int finalSizey = 288;

                // 126/224 = 0.5625 = 9/16. Cells end at 183, 319 and 455 horizontally with 10 px
                // gaps, and at 275 vertically, inside the 288 px height.
                int barwidth = 126;
                int barheight = 224;

                Bitmap bitmap = new Bitmap(finalSizex, finalSizey);
                Graphics g = Graphics.FromImage(bitmap);
                g.Clear(Color.White);
                Image fimage = Image.FromFile(fond);
                g.DrawImage(fimage, 0, 0, finalSizex, finalSizey);
                fimage.Dispose();


                if (imagesf.Count == 1)
                {
                    string image = imagesf[0];
                    //attention, si le type est video on peut avoi rle problème de la resolution
                    Bitmap fg = QuaviZo.Helper.WindowsThumbnailProvider.GetThumbnail(image, barwidth, barheight, QuaviZo.Helper.ThumbnailOptions.None);
                    // A null thumbnail is skipped, leaving the background visible in that cell.
                    if (fg != null)
                    {
                        CombineImages1(g, fg, 57, 51, barwidth, barheight);
                        fg.Dispose();
                    }

                }
                else
                {

                    if (imagesf.Count > 0)
                    {
                        string image = imagesf[0];
                        //attention, si le type est video on peut avoi rle problème de la resolution
                        Bitmap fg = QuaviZo.Helper.WindowsThumbnailProvider.GetThumbnail(image, barwidth, barheight, QuaviZo.Helper.ThumbnailOptions.None);
                        if (fg != null)
                        {
                            CombineImages1(g, fg, 57, 51, barwidth, barheight);
                            fg.Dispose();
                        }
                    }
                    if (imagesf.Count > 1)
                    {
                        string image = imagesf[1];
                        //attention, si le type est video on peut avoi rle problème de la resolution
                        Bitmap fg = QuaviZo.Helper.WindowsThumbnailProvider.GetThumbnail(image, barwidth, barheight, QuaviZo.Helper.ThumbnailOptions.None);
                        if (fg != null)
                        {
                            CombineImages1(g, fg, 193, 51, barwidth, barheight);
                            fg.Dispose();
                        }
                    }

                    if (imagesf.Count > 2)
                    {
                        string image = imagesf[2];

                        //attention, si le type est video on peut fvoir le problème de la resolution
                        Bitmap fg = QuaviZo.Helper.WindowsThumbnailProvider.GetThumbnail(image, barwidth, barheight, QuaviZo.Helper.ThumbnailOptions.None);
                        if (fg != null)
                        {
                            CombineImages1(g, fg, 329, 51, barwidth, barheight);
                            fg.Dispose();
                        }
                    }
                    
                }
                





                // Same save sequence as the landscape path: dispose the Graphics, pass the path to
                // creeTousDirectory, write the JPEG, then write the PNG copy.
                g.Dispose();
                v.myTVTHelper.creeTousDirectory(finalImage);
                bitmap.Save(finalImage, System.Drawing.Imaging.ImageFormat.Jpeg);
                string finalImagePng = finalImage.Replace(".jpg", ".png");
                bitmap.Save(finalImagePng, System.Drawing.Imaging.ImageFormat.Png);
                try { bitmap.Dispose(); } catch { }

            }
            catch (Exception ex) { AjouteDebug("CombineImages " + ex.Message); }
        }
        /// <summary>
        /// Resolves a schedule level id, for the company and user held on v, to the first time
        /// block (SElement) of its schedule. It stamps scheduleLevel on the result with the
        /// requested id. It returns null, after an AjouteDebug message, when: the level is missing,
        /// masterMode is 0, no schedule is found, the schedule has no time blocks, the first block
        /// is null, or anything throws.
        /// </summary>
        private QuaviZo.sources.SElement getScheduleContent(myViewBag v, int scheduleLevelId)
        {
            try { 
                List<QuaviZo.sources.ScheduleLevels> sll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelId, 0, "");
                if (sll == null || sll.Count == 0)
                {
                    AjouteDebug($"getScheduleContent cannot find scheduleLevel {scheduleLevelId}");
                    return null;
                }
                QuaviZo.sources.ScheduleLevels sl = sll[0];
                // putArgument runs before masterMode is read, the same order used in
                // deleteDatasInSchedule.
                sl.putArgument();
                if (sl.masterMode == 0)  
                {
                    AjouteDebug($"getScheduleContent for {sl.fullName}  Cannot handle daily schedule in webaccess");
                    return null;
                }
                QuaviZo.sources.Schedule sd = null;
                // masterMode 1 looks up one schedule keyed on 1900-01-01. Any other non-zero mode
                // probes the seven fixed dates 1900-02-01 to 1900-02-07 and stops at the first
                // schedule whose SType is 1. If none qualifies, sd holds whatever the 1900-02-07
                // probe returned, null or not.
                if (sl.masterMode == 1)
                {
                    sd = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(new DateTime(1900, 1, 1), -2, scheduleLevelId);
                }
                else
                {
                    for (int i = 0; i < 7; i++)
                    {
                        DateTime d = new DateTime(1900, 2, i + 1);
                        sd = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(d, -2, scheduleLevelId);
                        if (sd!=null && sd.SType ==1)
                        {
                            break;
                        }
                    }
                }
                if (sd == null)
                {
                    AjouteDebug($"getScheduleContent no schedule for {sl.fullName} type={sl.masterMode}");
                    return null;
                }

                if (sd.sel == null || sd.sel.Count == 0)
                {
                    AjouteDebug($"getScheduleContent there is no timeblock in level {sl.fullName}");
                    return null;
                }
                // Only the first entry of sd.sel is used.
                QuaviZo.sources.SElement se = sd.sel[0];
                if (se == null)
                {
                    AjouteDebug($"getScheduleContent there is no timeblock1 in level {sl.fullName}");
                    return null;
                }
                // Setting scheduleLevel lets callers run verifieSiScheduleLevelEstAccessible on
                // the level rather than on the block.
                se.scheduleLevel = scheduleLevelId;
                return se;
            }
            catch (Exception ex)
            {
                AjouteDebug($"getScheduleContent for id={scheduleLevelId} Exception={ex.Message}");
            }
            return null;
        }
 
        /// <summary>
        /// Turns the items of one time block into Employee rows for the Angular grid. A positive id
        /// is a schedule level resolved through getScheduleContent. A negative id is a time block
        /// read directly by -id, with its level taken from its schedule. The method returns null
        /// for id 0 or when the user fails the access check. It returns an empty list when no block
        /// or no items exist. mustBase64 forces thumbnail embedding for media whose vignette type
        /// is 0.
        /// </summary>
        private List<Employee> loadScheduleForAngular(myViewBag v, int id, bool mustBase64)
        {
            if (id == 0) return null;

            List<Employee> emp = new List<Employee>();
            try
            {
                int n = 0;
                QuaviZo.sources.SElement se = null;
                if (id < 0) {
                    se = v.myTVTHelper.TVT.tvtEVW.getSElementSQL(-id);
                    if (se != null)
                    {
                        QuaviZo.sources.Schedule sd = v.myTVTHelper.TVT.tvtEVW.getScheduleSQL(se.ScheduleID, 1);
                        if (sd != null)
                        {
                            se.scheduleLevel = sd.SLevel;
                        }
                    }
                }
                else
                {
                    se = getScheduleContent(v, id);
                }
                // An empty list means nothing to show. The null returns, for id 0 and for refused
                // access, are kept distinct from it. The access check below runs with flag 0 on
                // se.scheduleLevel.
                if (se == null) return emp;

                //verifier ici si nous avons les droits sur l'élement emplacement
                if (!verifieSiScheduleLevelEstAccessible(v, se.scheduleLevel, 0))
                {
                    AjouteDebug($"loadScheduleForAngular id={se.scheduleLevel} not accessible for user {v.userEmail}");
                    return null;
                }


                if (se._seil == null || se._seil.Count == 0)
                {
                    return emp;
                }
                
                List<SEItem> sei = se._seil;
                    //trie en fonction de l'ordre
                sei.Sort();
                // ncount renumbers items to consecutive positions in sorted sequence. Example:
                // stored orders 0, 2, 5 become 0, 1, 2, both on the SEItem objects and in field 3.
                // This method makes no write-back call for the new values.
                int ncount = 0;
                if (sei != null && sei.Count > 0)
                {

                    n = sei.Count;
                    for (int i = 0; i < n; i++)
                    {
                        // Each row gets 14 TVTField entries in fixed positions: 3 order, 4
                        // _condSEI, 8 media URL with id, size and base64 thumbnail, 9 label, 10
                        // duration in seconds. Positions 0-2, 5-7 and 11-13 are placeholders.
                        // Inserting or removing a field shifts every later index.
                        Employee et = new Employee();

                        // EmpId carries CompteurSEI as text. deleteDatasInSchedule compares the
                        // ids it receives against this same CompteurSEI.
                        et.EmpId = sei[i].CompteurSEI.ToString();

                        TVTField tf = new TVTField();
                        tf.val = "";
                        et.fields.Add(tf);
                        tf = new TVTField();
                        tf.val = "";
                        et.fields.Add(tf);
                        tf = new TVTField();
                        tf.val = "";
                        et.fields.Add(tf);


                        tf = new TVTField();// _order
                        //corrige problème 
                        if (sei[i].order != ncount)
                        {
                            sei[i].order = ncount;
                        }
                        ncount++;
                        tf.val = sei[i].order.ToString();
                        et.fields.Add(tf);


                        tf = new TVTField();
                        tf.val = sei[i]._condSEI;
                        et.fields.Add(tf);

                        tf = new TVTField();
                        tf.val = "";
                        et.fields.Add(tf);
                        tf = new TVTField();
                        tf.val = "";
                        et.fields.Add(tf);
                        tf = new TVTField();
                        tf.val = "";
                        et.fields.Add(tf);


                        //champ image
                        string mi_full = "";

                        string imageFile = "";
                        string mediaTitle = "";
                        tf = new TVTField();

                        // When the media item cannot be read, field 8 holds an error text with no
                        // id and no thumbnail. The label then becomes "Media : " followed by that
                        // text.
                        QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, sei[i].MediaItemID);
                        if (mi == null )
                        {
                            AjouteDebug("loadGroupForAngular mi=null!");
                            mediaTitle = "cannot load MediaItem for id=" + sei[i].MediaItemID;
                            tf.val = mediaTitle;
                        }
                        else
                        {
                            mi_full = getFullMediaItemName1(v, sei[i].MediaItemID, "");

                            // Trailing backslashes are trimmed so that the path appended below
                            // does not end in a separator.
                            mi_full = mi_full.TrimEnd(new char[] { '\\' });
                            imageFile =mediasDir+"\\";
                            
                            int vignetteType = 0;
                            

                            

                            // URL example: type 1 with mi_full "clips\intro a.mp4" gives
                            // "TVTCloud:/Medias/videos/clips/intro%20a.mp4". imageFile becomes
                            // mediasDir + "\videos\clips\intro a.mp4".
                            tf.val = "TVTCloud:" +"/Medias/";
                            // Type decides subfolder and vignetteType: 0 goes to designs (1), 1 to
                            // videos (0), 3 to commands (3), 5 to misc/databases (5). Types 2 and
                            // 4 add no subfolder and keep vignetteType 0.
                            switch (mi.type)
                            {
                                case 0:
                                    tf.val += "designs/";
                                    imageFile += "designs\\";
                                    vignetteType = 1;
                                    break;
                                case 1:
                                    tf.val += "videos/";
                                    imageFile += "videos\\";

                                    break;
                                case 2:
                                    
                                    break;
                                case 3://command
                                    vignetteType = 3;
                                    tf.val += "commands/";
                                    imageFile += "commands\\";
                                    break;
                                case 4:
                                    break;
                                case 5://masterdb.xml
                                    vignetteType = 5;
                                    // The case-insensitive match on the name masterdb.xml upgrades
                                    // vignetteType to 55. That value matches no case in the
                                    // thumbnail switch below, so no thumbnail is embedded for it.
                                    if (0 == string.Compare("masterdb.xml", mi.name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        vignetteType = 55;
                                    }
                                    tf.val += "misc/databases/";
                                    imageFile += "misc\\databases\\";
                                    break;
                            }
                            tf.val += mi_full;
                            imageFile += mi_full;
                            // Separators are normalised and spaces encoded only in the URL field;
                            // imageFile keeps backslashes and spaces for file-system use.
                            tf.val = tf.val.Replace("\\", "/");
                            tf.val = tf.val.Replace(" ", "%20");
                            tf.id = sei[i].MediaItemID.ToString();
                            // The label falls back to the item name when the title is empty.
                            if (mi.title != "") mediaTitle = mi.title;
                            else
                            {
                                mediaTitle = mi.name;
                            }
                            //alimentation de l'image du media.
                            
                            if (tf.val != null && tf.val != "" && tf.val.Contains("."))
                            {
                                // A thumbnail is looked for only when the URL contains a dot and
                                // either mustBase64 is set or vignetteType is non-zero. Type 3
                                // (commands) passes this test but has no case below, so file stays
                                // "".
                                if (mustBase64 || vignetteType !=0 )
                                {
                                    string file = "";
                                    try { 
                                        // Design items map to getVignetteDesignTempName. Types 0
                                        // and 5 use the file itself when its path contains ".svg",
                                        // and otherwise getVignetteVideoTempName. An exception
                                        // here leaves file empty and only skips the thumbnail.
                                        switch (vignetteType)
                                        {
                                            case 1:
                                                file = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteDesignTempName(imageFile);
                                                break;
                                            case 0:
                                            case 5:
                                                if (imageFile.Contains(".svg"))
                                                {
                                                    file = imageFile;
                                                }
                                                else
                                                {
                                                    file = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteVideoTempName(imageFile);
                                                } 
                                                break;
                                        }
                                    }
                                    catch (Exception ex) { AjouteDebug($"loadScheduleForAngular error: " + ex.Message); }
                                    // The thumbnail is embedded only if the file exists. Its pixel
                                    // size from tvtMediaInfos goes into sizex and sizey.
                                    if (file != "" && System.IO.File.Exists(file))
                                    {
                                        QuaviZo.Helper.tvtMediaInfos m = new QuaviZo.Helper.tvtMediaInfos();
                                        m.fillInfos(file);
                                        tf.sizex = (int)m.width;
                                        tf.sizey = (int)m.height;
                                        try
                                        {
                                            byte[] bytes = System.IO.File.ReadAllBytes(file);
                                            // The MIME type is picked by ".svg" in the path. Any
                                            // other file is labelled image/png.
                                            if (file.Contains(".svg"))
                                            {
                                                tf.base64 = "data:image/svg+xml;base64," + (Convert.ToBase64String(bytes));
                                            }
                                            else
                                            {
                                                tf.base64 = "data:image/png;base64," + (Convert.ToBase64String(bytes));
                                            }
                                        }
                                        catch (Exception ex) { AjouteDebug("ImageToBase64 error: " + ex.Message); }
                                    }

                                }
                            }
                        }
                        et.fields.Add(tf);

                        tf = new TVTField();
                        
                        // The label prefix depends on the item. For masterdb.xml it is "Playlist :
                        // " plus the folder holding the file. Other type-5 items get "Widget : ".
                        // Every other case, including a missing media item, gets "Media : ".
                        if (mi != null && mi.type == 5)
                        {
                            if (0 == string.Compare("masterdb.xml", mi.name, StringComparison.OrdinalIgnoreCase))
                            {
                                tf.val = "Playlist : "+mediaTitle;
                                // Folder example: "shows\morning\masterdb.xml" is cut at its last
                                // backslash to "shows\morning". That is cut again to "morning",
                                // giving "Playlist : morning". A path with no backslash gives
                                // "Playlist : masterdb.xml".
                                int p = mi_full.LastIndexOf('\\');
                                if (p != -1)
                                {
                                    tf.val = mi_full.Substring(0, p);
                                    p = tf.val.LastIndexOf('\\');
                                    if (p != -1)
                                    {
                                        tf.val = "Playlist : " + tf.val.Substring(p + 1);
                                    }
                                }
                                else
                                {
                                    tf.val = "Playlist : masterdb.xml";
                                }
                            }
                            else
                            {
                                tf.val = "Widget : " + mediaTitle;
                            }
                        }
                        else
                        {
                            tf.val = "Media : " + mediaTitle;
                        }
                        et.fields.Add(tf);
                        tf = new TVTField();
                        tf.val = "";
                        // _duration is divided by 1000 with integer division, so 15500 becomes
                        // "15". Zero leaves the field empty.
                        if (sei[i]._duration != 0)
                        {
                            int d = sei[i]._duration;
                            d = d / 1000;
                            tf.val = d.ToString();
                        }
                        et.fields.Add(tf);

                        tf = new TVTField();
                        et.fields.Add(tf);
                        tf = new TVTField();
                        tf.val = "";
                        et.fields.Add(tf);
                        tf = new TVTField();
                        tf.val = "";
                        et.fields.Add(tf);

                        




                        // Rows are added in sorted order, so list position matches the renumbered
                        // order in field 3.
                        emp.Add(et);
                    }
                }
                else { AjouteDebug("seil null or count=0"); }

            }
            catch { }
            // The bare catch swallows any exception, so a failure part way returns the rows built
            // so far.
            return emp;
        }

        

        /// <summary>
        /// Deletes the listed items from the first time block of a schedule level and republishes
        /// the level. It returns the change time as a fr-FR string, or "" when nothing was deleted
        /// or any check fails. As in loadScheduleForAngular, a negative id names a time block by
        /// -id; it is mapped back to its level before publishing. Access is checked with flag 1 in
        /// both branches.
        /// </summary>
        private string deleteDatasInSchedule(myViewBag v, int scheduleLevelId, EmployeeDeleteList edl)
        {

            AjouteDebug($"deleteDatasInSchedule scheduleLevelId={scheduleLevelId}");

            // This precondition needs a non-zero id and a non-empty id list; anything else returns
            // "" before any lookup.
            if (scheduleLevelId == 0 || edl == null || edl.employeeIDs == null || edl.employeeIDs.Count == 0) return "";

            try
            {
                int n = 0;
                QuaviZo.sources.SElement se = null;
                List<QuaviZo.sources.SEItem> sei = null;
                QuaviZo.sources.ScheduleLevels sl = null;
                if (scheduleLevelId < 0)
                {
                    se = v.myTVTHelper.TVT.tvtEVW.getSElementSQL(-scheduleLevelId);
                    if (se == null)
                    {
                        AjouteDebug($"deleteDatasInSchedule  cannot find se for id=" + scheduleLevelId);
                        return "";
                    }

                    // The access check runs when the block's schedule is found. If it is not
                    // found, the identical lookup just after also returns null and the method
                    // returns "".
                    QuaviZo.sources.Schedule sd1 = v.myTVTHelper.TVT.tvtEVW.getScheduleSQL(se.ScheduleID, 1);
                    if (sd1 != null)
                    {
                        se.scheduleLevel = sd1.SLevel;
                        //verifier ici si nous avons les droits sur l'élement emplacement
                        if (!verifieSiScheduleLevelEstAccessible(v, se.scheduleLevel, 1))
                        {
                            AjouteDebug($"deleteDatasInSchedule id={se.scheduleLevel} not accessible for user {v.userEmail}");
                            return "";
                        }
                    }
                    
                    QuaviZo.sources.Schedule sd = v.myTVTHelper.TVT.tvtEVW.getScheduleSQL(se.ScheduleID, 1);
                    if (sd == null)
                    {
                        AjouteDebug($"deleteDatasInSchedule  cannot find Schedule for timeblock id=" + scheduleLevelId);
                        return "";
                    }
                    List<QuaviZo.sources.ScheduleLevels> sll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, sd.SLevel, 0, "");
                    if (sll == null || sll.Count == 0)
                    {
                        AjouteDebug($"deleteDatasInSchedule  cannot find scheduleLevel id={sd.SLevel} for timeblock id={scheduleLevelId}");
                        return "";
                    }
                    sl = sll[0]; 
                    sl.putArgument();
                    // masterMode 0 is rejected here as well, matching getScheduleContent.
                    if (sl.masterMode == 0)
                    {
                        AjouteDebug($"deleteDatasInSchedule  cannot handler masterMode=0 for scheduleLevel {scheduleLevelId}");
                        return "";
                    }
                    AjouteDebug($"deleteDatasInSchedule  for time block id={scheduleLevelId} schedule level id= {sd.SLevel}");
                    // From here on, scheduleLevelId holds the level id, so publishSchedule
                    // receives a level in both branches.
                    scheduleLevelId = sd.SLevel;
                }
                else
                {
                    //verifier ici si nous avons les droits sur l'élement emplacement
                    if (!verifieSiScheduleLevelEstAccessible(v, scheduleLevelId, 1))
                    {
                        AjouteDebug($"deleteDatasInSchedule1 id={scheduleLevelId} not accessible for user {v.userEmail}");
                        return "";
                    }

                    List<QuaviZo.sources.ScheduleLevels> sll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelId, 0, "");
                    if (sll == null || sll.Count == 0)
                    {
                        AjouteDebug($"deleteDatasInSchedule cannot find scheduleLevel {scheduleLevelId}");
                        return "";
                    }
                    sl = sll[0];
                    sl.putArgument();
                    if (sl.masterMode == 0)
                    {
                        AjouteDebug($"deleteDatasInSchedule cannot handle masterMode=0 for scheduleLevel {scheduleLevelId}");
                        return "";
                    }
                    // getScheduleContent re-reads the same level and returns the first time block
                    // of its schedule.
                    se = getScheduleContent(v, scheduleLevelId);
                }
                if (se == null)
                {
                    AjouteDebug($"deleteDatasInSchedule cannot find SElement for scheduleLevel {scheduleLevelId}");
                    return "";
                }
                if (se._seil == null || se._seil.Count == 0)
                {
                    AjouteDebug($"deleteDatasInSchedule cannot find SEIL for scheduleLevel {scheduleLevelId}");
                    return "";
                }


                    
                n = se._seil.Count;
                sei = se._seil;

                bool bSomeDelete = false;
                // Each requested id is matched against CompteurSEI, as sent in EmpId by
                // loadScheduleForAngular. Ids not present in this block are ignored. A match is
                // passed to detruitSEItemSQL with the user's Compteur, and the inner scan then
                // stops.
                for (int i= 0; i<edl.employeeIDs.Count; i++)
                {
                    int id = edl.employeeIDs[i];

                    AjouteDebug($"deleteDatasInSchedule  edl.employeeIDs[{i}]={edl.employeeIDs[i]}");
                    for (int j = 0; j < n; j++)
                    {
                        AjouteDebug($"deleteDatasInSchedule seil[{j}].CompteurSEI={sei[j].CompteurSEI}");
                        if (sei[j].CompteurSEI == id)
                        {
                            AjouteDebug($"deleteDatasInSchedule trouve élément à détruire ");
                            v.myTVTHelper.TVT.tvtEVW.detruitSEItemSQL(id, v.tvtUser.Compteur);
                            bSomeDelete = true;
                            break;

                        }
                    }
                }
                // The same DateTime is stored as the schedule's last-modified value and returned
                // to the caller, so both show the same instant. Publishing happens only when at
                // least one item was deleted.
                if (bSomeDelete)
                {
                    DateTime dt = DateTime.Now;
                    v.myTVTHelper.TVT.tvtEVW.updateScheduleLastModifiedSQL(se.ScheduleID, dt);
                    //re publish du masterdd
                    publishSchedule(v, 0, scheduleLevelId, 0, sl,0, 1, "", "", "", "");
                    // The format is day/month/year with a 24-hour clock.
                    CultureInfo culterInfo = new CultureInfo("fr-FR");
                    return dt.ToString("dd/MM/yyyy HH:mm:ss", culterInfo);
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("deleteDatasInSchedule Exception=" + ex.Message);
            }
            return "";
        }
        /// <summary>
        /// Deletes one item from a schedule group, but only after confirming that the item's
        /// CompteurSEI is among the group's items. An id belonging to another group is therefore
        /// left alone. It returns early on a zero argument and passes exceptions to AjouteDebug.
        /// </summary>
        private void deleteDatasFromGroup(myViewBag v, int idGroup, int id)
        {
            AjouteDebug($"deleteDatasFromGroup idGroup={idGroup} id={id}");
            if (idGroup == 0 || id == 0) return;

            try
            {
                List<QuaviZo.sources.SEItem> sei = v.myTVTHelper.TVT.tvtEVW.readAllSEItemOfScheduleGroupSQL(idGroup);
                int n = 0;
                bool bFind = false;
                if (sei != null && sei.Count > 0)
                {
                    n = sei.Count;
                    for (int i = 0; i < n; i++)
                    {
                        if (sei[i].CompteurSEI == id)
                        {
                            AjouteDebug($"deleteDatasFromGroup id={id} is in the group");
                            bFind = true;
                            break;
                        }
                    }
                }
                if (bFind)
                {                    
                    // With no tvtUser, a found item is not deleted and nothing is reported.
                    if (v.tvtUser != null)
                    {
                        v.myTVTHelper.TVT.tvtEVW.detruitSEItemSQL(id, v.tvtUser.Compteur);
                        // The group's last-modified record is updated after the delete, with the
                        // same user Compteur.
                        v.myTVTHelper.TVT.tvtEVW.updateLastModifScheduleGroupsSQL(idGroup, v.tvtUser.Compteur);
                    }

                }
            }
            catch (Exception ex)
            {
                AjouteDebug("deleteDatasFromGroup Exception=" + ex.Message);
            }
        }

        private void updateDatasFromGroup(myViewBag v, int groupId, int id, Employee e)
        {

        }
        
        /// <summary>
        /// Inserts one item into a schedule group at a requested position. It returns true on
        /// success and false on any failed check, parse error or exception. The Employee must carry
        /// exactly 5 fields: 0 is the order, 1 the MediaItemID, 2 the typeSEI; fields 3 and 4 are
        /// not read.
        /// </summary>
        private bool insertDatasFromGroup(myViewBag v, int groupId, Employee e)
        {
            AjouteDebug($"insertDatasFromGroup id={groupId}");
            if (groupId == 0) return false;
            if (e == null || e.fields == null) return false;

            if (e.fields.Count != 5)
            {
                AjouteDebug($"insertDatasFromGroup fields.Count={e.fields.Count} !=5  !!");
                return false;
            }
            if (v.tvtUser == null)
            {
                AjouteDebug($"insertDatasFromGroup tvtUSer is null!!");
                return false;
            }
            try
            {
                QuaviZo.sources.ScheduleGroups sg = v.myTVTHelper.TVT.tvtEVW.getScheduleGroupsSQL(groupId);
                if (sg == null)
                {
                    AjouteDebug($"insertDatasFromGroup cannot found group id={groupId}");
                    return false;
                }
                List<QuaviZo.sources.SEItem> sei = v.myTVTHelper.TVT.tvtEVW.readAllSEItemOfScheduleGroupSQL(groupId);
                // The group's items are sorted so that sei[n-1] is the last one when an append
                // position is computed below.
                sei?.Sort();
                int n = 0;
                
                // int.Parse throws on non-numeric text. The catch below then returns false before
                // anything is created.
                int ord = int.Parse(e.fields[0].val);
                if (sei != null && sei.Count > 0)
                {
                    //reconstruit l'ordre
                    n = sei.Count;
                    //corrige l'ordre du clic droit pour suppression
                    //c'est désastreux car l'id interne change tout est remis dans l'ordre
                    if (ord > 0 && ord < n)
                    {
                        // Insertion inside the list: every item with order >= ord is moved up by
                        // one and saved. Example with orders 0, 1, 2, 3 and ord=2: items 2 and 3
                        // become 3 and 4, and the new item takes 2.
                        for (int i = 0; i < sei.Count; i++)
                        {
                            if (sei[i].order >= ord)
                            {
                                sei[i].order++;
                                QuaviZo.sources.SEItem sei_ = sei[i];
                                v.myTVTHelper.TVT.tvtEVW.updateSEItemSQL(ref sei_, v.tvtUser.Compteur);

                            }
                        }
                    }
                    else
                    {
                        // Otherwise the item is appended: ord <= 0 or ord >= n gives last order +
                        // 1. For example, ord=0 on orders 0-3 gives 4. In an empty group the
                        // parsed ord is used as it stands.
                        ord = sei[n - 1].order;
                        ord++;
                    }
                }

                

                // The new item's SEID is the negated group id; typeSEI and MediaItemID come from
                // fields 2 and 1.
                QuaviZo.sources.SEItem sei1 = new QuaviZo.sources.SEItem();
                sei1.SEID = -groupId;
                sei1.typeSEI = int.Parse(e.fields[2].val);
                sei1.order = ord;
                sei1.MediaItemID = int.Parse(e.fields[1].val);
                // creeSEItemSQL takes the item by ref, and CompteurSEI is read back from it
                // afterwards.
                v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref sei1, v.tvtUser.Compteur);
                AjouteDebug($"insertDatasFromGroup sei.compteurSEI={sei1.CompteurSEI}");
                v.myTVTHelper.TVT.tvtEVW.updateLastModifScheduleGroupsSQL(groupId, v.tvtUser.Compteur);
            }
            catch (Exception ex)
            {
                AjouteDebug("insertDatasFromGroup Exception=" + ex.Message);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Same insertion and ordering rules as insertDatasFromGroup, including the 5-field layout
        /// and the shifting of later items. Instead of a flag, it returns the same Employee with
        /// EmpId set to the new CompteurSEI, so the grid row can be used in later deletes. It
        /// returns null on any failed check or exception.
        /// </summary>
        private Employee insertDatasFromGroup1(myViewBag v, int groupId, Employee e)
        {
            AjouteDebug($"insertDatasFromGroup1 id={groupId}");
            if (groupId == 0) return null;

            if (e == null || e.fields == null) return null;

            if (e.fields.Count != 5)
            {
                AjouteDebug($"insertDatasFromGroup1 fields.Count={e.fields.Count} !=5  !!");
                return null;
            }
            if (v.tvtUser == null)
            {
                AjouteDebug($"insertDatasFromGroup1 tvtUSer is null!!");
                return null;
            }
            try
            {
                QuaviZo.sources.ScheduleGroups sg = v.myTVTHelper.TVT.tvtEVW.getScheduleGroupsSQL(groupId);
                if (sg == null)
                {
                    AjouteDebug($"insertDatasFromGroup1 cannot found group id={groupId}");
                    return null;
                }
                List<QuaviZo.sources.SEItem> sei = v.myTVTHelper.TVT.tvtEVW.readAllSEItemOfScheduleGroupSQL(groupId);
                sei?.Sort();
                int n = 0;

                // The order comes from field 0. A parse failure lands in the catch and returns
                // null.
                int ord = int.Parse(e.fields[0].val);
                if (sei != null && sei.Count > 0)
                {
                    //reconstruit l'ordre
                    n = sei.Count;
                    //corrige l'ordre du clic droit pour suppression
                    //c'est désastreux car l'id interne change tout est remis dans l'ordre
                    if (ord > 0 && ord < n)
                    {
                        // Items at or after ord are moved up by one and each is saved before the
                        // new item is created.
                        for (int i = 0; i < sei.Count; i++)
                        {
                            if (sei[i].order >= ord)
                            {
                                sei[i].order++;
                                QuaviZo.sources.SEItem sei_ = sei[i];
                                v.myTVTHelper.TVT.tvtEVW.updateSEItemSQL(ref sei_, v.tvtUser.Compteur);

                            }
                        }
                    }
                    else
                    {
                        // Out-of-range or non-positive ord appends after the last sorted item.
                        ord = sei[n - 1].order;
                        ord++;
                    }
                }



                QuaviZo.sources.SEItem sei1 = new QuaviZo.sources.SEItem();
                sei1.SEID = -groupId;
                sei1.typeSEI = int.Parse(e.fields[2].val);
                sei1.order = ord;
                sei1.MediaItemID = int.Parse(e.fields[1].val);
                v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref sei1, v.tvtUser.Compteur);
                AjouteDebug($"insertDatasFromGroup sei.compteurSEI={sei1.CompteurSEI}");
                v.myTVTHelper.TVT.tvtEVW.updateLastModifScheduleGroupsSQL(groupId, v.tvtUser.Compteur);
                // EmpId takes the CompteurSEI produced by creeSEItemSQL, the same id form that
                // deleteDatasFromGroup compares against.
                e.EmpId = sei1.CompteurSEI.ToString();
                return e;
            }
            catch (Exception ex)
            {
                AjouteDebug("insertDatasFromGroup1 Exception=" + ex.Message);

                return null;
            }
        }


    }
}
