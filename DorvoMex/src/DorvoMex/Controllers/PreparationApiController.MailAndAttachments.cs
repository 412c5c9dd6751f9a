/*
 * Handles what follows media and booking changes. When a media item changes, it finds the
 * playlists (databases) that reference it, updates each one, rewrites their XML config files and
 * pushes the new counters out. It also resolves or creates a "_social" subfolder under a user's
 * video root and fills in a user's booking configuration from their admin chain. Attachment
 * descriptors are turned into "displayName;path" strings, and French booking e-mails are either
 * handed to ThreadWorker or written as scheduler job files. Everything works through the myViewBag
 * `v` and the controller's mediasDir/BraraLinDir roots; prepareMailForConsent does nothing unless
 * telrevexBookingElt was set beforehand, which setUserTELREVEXBookingElt does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {

        /// <summary>
        /// Loads the media item, then takes every playlist database linked to it, updates each with
        /// the media's new duration and collects the database ids. The broadcaster notification
        /// runs once, after the whole loop. A missing media item ends the method quietly. Any
        /// exception is logged and swallowed, so callers never see a failure and some playlists may
        /// already be updated when one fails.
        /// </summary>
        private void cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs(myViewBag v, int mediaId, string filename = "")
        {

            try
            {
                // The lookup is scoped to the helper's company id, so an id belonging to another
                // company yields null and takes the early return below.
                var media = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mediaId);
                if (media == null)
                {
                    AjouteDebug("cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs cannot find " + mediaId);
                    return;
                }
                // putArgument is called on the loaded record before it is passed to
                // updatePlaylistWithNewVideoDuration.
                media.putArgument();

                // The arguments 0 and 1 are passed as they stand; a null or empty result means no
                // playlist uses this media, and then nothing is updated or notified.
                var mdbs = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXMediasDatabasesSQL(mediaId, 0, 1);
                if (mdbs != null && mdbs.Count > 0)
                {
                    AjouteDebug("cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs must update playlists count=" + mdbs.Count);
                    List<int> lmdbsId = new List<int>();
                    for (int i = 0; i < mdbs.Count; i++)
                    {
                        updatePlaylistWithNewVideoDuration(v, mdbs[i].dataBaseId, media, filename);
                        // The id is added to lmdbsId through ajouteAListeMDB by reference, so that
                        // list, not mdbs, is what goes to the notification step.
                        ajouteAListeMDB(mdbs[i].dataBaseId, ref lmdbsId);
                    }
                    // Runs after every playlist has been rewritten, so the counters the
                    // broadcasters receive reflect all updates in this batch.
                    avertiDiffuseurDeChangementDansPlaylists(v, lmdbsId);

                }

            }
            catch (Exception e)
            {
                AjouteDebug("cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs error:" + e.Message.ToString());
            }

        }
        /// <summary>
        /// For each playlist id, builds the path of its config file under mediasDir\misc\Databases,
        /// reloads and re-saves that XML, reads its var5 value as a counter and sends that counter
        /// through sendCommandEveryWhereMasterDbUpdateCounters. Ids whose file is missing or fails
        /// to load are skipped without a message. A null or empty list returns at once.
        /// </summary>
        private void avertiDiffuseurDeChangementDansPlaylists(myViewBag v, List<int> playlistIds)
        {
            try
            {
                if (playlistIds == null || playlistIds.Count == 0) return;
                AjouteDebug("avertiDiffuseurDeChangementDansPlaylists count=" + playlistIds.Count);
                for (int i = 0; i < playlistIds.Count; i++)
                {
                    var id = playlistIds[i];
                    // Id 0 is skipped rather than resolved, so it never produces a file lookup or
                    // a command.
                    if (id == 0) continue;
                    var name = getFullMediaItemName1(v, id);
                    // Trailing backslashes are removed because the name is appended to a folder
                    // path, e.g. "Lobby\\" gives mediasDir\misc\Databases\Lobby.
                    name = name.TrimEnd('\\');

                    AjouteDebug("avertiDiffuseurDeChangementDansPlaylists name=" + name);

                    string configFile = mediasDir + "\\misc\\Databases\\" + name;
                    if (System.IO.File.Exists(configFile))
                    {
                        myXML mxml = new myXML();
                        mxml = mxml.loadMyXML(configFile);
                        if (mxml != null)
                        {
                            // The file is saved before var5 is read, so the command is sent only
                            // after the file on disk has been rewritten.
                            mxml.saveMyXML(configFile, false); // update time counter
                            int newc = 0;
                            // If var5 is null, empty or not a number, the parse throws, newc stays
                            // 0 and the command is still sent with 0.
                            try
                            {
                                newc = int.Parse(mxml.var5);
                            }
                            catch
                            { }
                            AjouteDebug("avertiDiffuseurDeChangementDansPlaylists count=" + newc);
                            sendCommandEveryWhereMasterDbUpdateCounters(v, id, newc);
                        }
                    }

                }

            }
            catch (Exception e)
            {
                AjouteDebug("avertiDiffuseurDeChangementDansPlaylists error:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Returns the id of the "_social" directory under the caller's video root
        /// (startingLevelVideos) and creates that directory when it is absent. It returns 0 when
        /// there is no view bag, the e-mail is empty, telrevexUser is null, the user has no video
        /// root, creation returns 0 or any exception occurs.
        /// </summary>
        [Authorize]
        [HttpPost]
        public int getFacebookDirectoryId()
        {
            int idVideoDirectory = 0;
            myViewBag v = getViewBag(true);
            if (v == null) return 0;
            if (v.userEmail == "") return 0;
            try
            {
                if (v.telrevexUser != null)
                {
                    if (v.telrevexUser.startingLevelVideos == 0) return 0; // le user n'a pas acces au videos
                    idVideoDirectory = v.telrevexUser.startingLevelVideos;
                    // rootDirStr is only written to the debug log; the lookup below works from the
                    // numeric idVideoDirectory.
                    string rootDirStr = getFullMediaItemName1(v, idVideoDirectory);
                    AjouteDebug("getFacebookDirectoryId root=" + rootDirStr);
                    // Looks for a DIRECTORY named "_social" directly under the video root within
                    // the current company; the found record's compteur is its id.
                    var mdSocial = v.myTELREVEXHelper.TELREVEX.telrevexEVW.findIfMediasIsAllreadyHereSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, idVideoDirectory, "_social", (int)TYPE_BDD.DIRECTORY, false);

                    if (mdSocial != null)
                    {
                        AjouteDebug("getFacebookDirectoryId find id=" + mdSocial.compteur);
                        return mdSocial.compteur;
                    }

                    // pas trouve il faut le creer
                    AjouteDebug("getFacebookDirectoryId cannot find _social dir");
                    // Asks the helper to create the "_social" directory under the same parent; 0
                    // signals that creation failed and leads to the final return 0.
                    var id = v.myTELREVEXHelper.createMediaItemsDirectory(idVideoDirectory, (int)TYPE_BDD.DIRECTORY, "_social", true);
                    if (id != 0)
                    {
                        AjouteDebug("getFacebookDirectoryId create id=" + id);
                        return id;
                    }

                    AjouteDebug("getFacebookDirectoryId cannot create id!!!!");

                }


            }
            catch (Exception e)
            {
                AjouteDebug("getFacebookDirectoryId Exception error:" + e.Message.ToString());
            }

            return 0;



        }

    

        /// <summary>
        /// Gives v.telrevexBookingElt a value for the current user. When the user's own
        /// bookingConfigurationNum is 0, it walks up the Admin chain and copies the first
        /// qualifying admin's number into v.telrevexUser (in memory only). It then loads the
        /// booking elements for that number and keeps the first, with its buildings. If no number
        /// is found or the query returns nothing, telrevexBookingElt is not assigned.
        /// </summary>
        private void setUserTELREVEXBookingElt(myViewBag v)
        {
            // The flag is set before any lookup, so it is true even when no booking element is
            // found.
            v.setTELREVEXBookingElt = true;

            if(v.telrevexUser.bookingConfigurationNum == 0)
            {
                // on l'hérite
                int idMaster = v.telrevexUser.Admin;
                int cpt = 0;
                // The walk stops at Admin 0, at a missing user or after 20 hops, so a cyclic Admin
                // chain cannot loop forever. Example: user → A (config 0) → B (config 7,
                // rights[41]=1) gives the user config 7 after two hops.
                while (idMaster != 0 && cpt < 20)
                {
                    cpt++;
                    var admin = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(idMaster);
                    if (admin != null)
                    {
                        admin.putArgument();
                        // chargeRights must fill R.rights from rightString before index 41 is
                        // read; an admin needs both a nonzero configuration and rights[41] to be
                        // used.
                        admin.R.chargeRights(admin.rightString);
                        if (admin.bookingConfigurationNum != 0 && admin.R.rights[41] != 0)
                        {
                            v.telrevexUser.bookingConfigurationNum = admin.bookingConfigurationNum;
                            break;
                        }
                        else
                            idMaster = admin.Admin;
                    }
                    else
                    {
                        AjouteDebug("setUserTELREVEXBookingElt admin is null!");
                        idMaster = 0;
                    }
                }
            }



            if (v.telrevexUser.bookingConfigurationNum != 0)
            {
                // Elements are fetched by company id and configuration number; the "res=null" log
                // covers both a null and an empty result.
                var btms = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomBookingElts(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.bookingConfigurationNum);
                if (btms == null || btms.Count == 0)
                {
                    AjouteDebug("setUserTELREVEXBookingElt res=null! for " + v.telrevexUser.bookingConfigurationNum + " for user " + v.telrevexUser.Name);
                    return;
                }
                // Only the first returned element is kept when several match the configuration.
                v.telrevexBookingElt = btms[0];
                v.telrevexBookingElt.metArgument();
                // Batiments is loaded after metArgument, keyed on the element's idBElt.
                v.telrevexBookingElt.Batiments = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getBatimentSQL(v.telrevexBookingElt.idBElt);
                return;
            }

        }

        private string prepareAttachment(myViewBag v, string file, string old = "")
           {
            string retour;
            if (file == "") retour = "";
            else
            {
                try
                {
                    string f = "";
                    string p = "";


                    string a = file;
                    AjouteDebug("prepareAttachment file=" + file);
                    if (a.Contains(";"))
                    {

                        AjouteDebug("prepareAttachment attPath1=" + file);
                        var words = file.Split(';').ToList();
                        if (words != null && words.Count == 2)
                        {
                            f = words[0];
                            p = mediasDir + "\\uploads\\" + words[1];
                            if (System.IO.File.Exists(p) == false)
                            {
                                AjouteDebug("prepareAttachment " + p + " doesn't exist!!");
                                retour = "";

                            }
                            else
                            {
                                AjouteDebug("prepareAttachment return1= " + f + ";" + p);
                                if (old != "")
                                    retour = old + ";" + f + ";" + p;
                                else
                                    retour = f + ";" + p;
                            }
                            // Returns directly from the upload branch, so the shared tail below
                            // runs only for the cloud-URL form.
                            return retour;
                        }
                    }
                    else
                    {
                        // directory files c'est plus très pratique de donner leur URL public que de les copier dans la base
                        a = a.Replace("TELREVEXCloud:/medias/", "");
                        a = a.Replace("TELREVEXCloud:/Medias/", "");
                        a = a.Replace('/', '\\');
                        a = a.Replace("%20", " ");

                        // This local path is used only to take the default display name and for
                        // logging; p is replaced by the original URL below.
                        p = v.myTELREVEXHelper.TELREVEX.BraraLinDir + "\\" + a;
                        f = Path.GetFileName(p);
                        AjouteDebug("prepareAttachment attPath=" + p);
                        // The media id is looked up from the relative path; 0 means no media
                        // record, and the file-name default is kept.
                        int id = getIDFromName(v, a);
                        if (id != 0)
                        {
                            var media = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                            if (media != null)
                            {
                                
                                // The media title replaces the file name only when it contains a
                                // dot, so the attachment name keeps something that looks like an
                                // extension.
                                if (media.title != "" && media.title.Contains('.'))
                                {
                                    AjouteDebug("prepareAttachment found title:" + media.title);
                                    f = media.title;
                                }

                            }
                            else
                                AjouteDebug("prepareAttachment MediaItems null for " + a);

                        }
                        else
                            AjouteDebug("prepareAttachment cannot find id for " + a);

                        // The returned path is the original cloud URL, not the local file path
                        // built above.
                        p = file;
                    }
                    AjouteDebug("prepareAttachment return=" + f + ";" + p);
                    if (old != "")
                        retour = old + ";" + f + ";" + p;
                    else
                        retour = f + ";" + p;

                }
                catch (Exception e)
                {
                    AjouteDebug("prepareAttachment error =" + e.Message.ToString());
                    retour = "";
                }
            }

            return retour;

        }
        /// <summary>
        /// Works like prepareAttachment for cloud URLs. For the "name;tempFile" form it copies the
        /// upload into mediasDir\misc\booking\files, renaming ".tmp" to the display name's
        /// extension, and caps the copy at 1920×1920. It then returns "name;copiedFileName" with a
        /// file name only, not a full path. The old argument is not used in building the result.
        /// </summary>
        private string prepareBraraLinAttachment(myViewBag v, string file, string old = "")
        {
    
            string retour;
            if (file == "") retour = "";
            else
            {
                try
                {
                    string f = "";
                    string p = "";


                    string a = file;

                    if (a.Contains(";"))
                    {

                        AjouteDebug("prepareBraraLinAttachment attPath1=" + file);
                        var words = file.Split(';').ToList();
                        if (words != null && words.Count == 2)
                        {
                            f = words[0];
                            p = mediasDir + "\\uploads\\" + words[1];
                            if (System.IO.File.Exists(p) == false)
                            {
                                AjouteDebug("prepareAttachment " + p + " doesn't exist!!");
                                retour = "";
                            }
                            else
                            {
                                // on doit copier le doc attaché dans mediasDir\misc\booking\files
                                // et changer son extension si ce n'est pas la meme que f

                                string np = mediasDir + "\\misc\\booking\\files\\" + words[1];
                                // Example: "photo.jpg;abc.tmp" produces the target
                                // mediasDir\misc\booking\files\abc.jpg.
                                np = np.Replace(".tmp", Path.GetExtension(words[0]));
                                // The folder chain is created before the copy so File.Copy does
                                // not fail on a missing directory; overwrite=true replaces an
                                // earlier copy with the same name.
                                creeTousDirectory(np);
                                System.IO.File.Copy(p, np, true);

                                // on limite la taille pour l'imprimante
                                v.myTELREVEXHelper.limitImageSize(np, 1920, 1920);

                                AjouteDebug("prepareAttachment return1= " + f + ";" + p);
                                // The same ".tmp" → extension rename is applied to the bare file
                                // name, so the returned value matches the copied file's name, e.g.
                                // "photo.jpg;abc.jpg".
                                p = words[1].Replace(".tmp", Path.GetExtension(words[0]));
                                retour = f + ";" + p;
                            }
                            return retour;
                        }
                    }
                    else
                    {
                        // directory files c'est plus très pratique de donner leur URL public que de les copier dans la base
                        a = a.Replace("TELREVEXCloud:/medias/", "");
                        a = a.Replace("TELREVEXCloud:/Medias/", "");
                        a = a.Replace('/', '\\');
                        a = a.Replace("%20", " ");

                        p = v.myTELREVEXHelper.TELREVEX.BraraLinDir + "\\" + a;
                        f = Path.GetFileName(p);
                        AjouteDebug("prepareAttachment attPath=" + p);
                        int id = getIDFromName(v, a);
                        if (id != 0)
                        {
                            var media = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                            if (media != null)
                            {

                                if (media.title != "" && media.title.Contains('.'))
                                {
                                    AjouteDebug("prepareAttachment found title:" + media.title);
                                    f = media.title;
                                }

                            }
                            else
                                AjouteDebug("prepareAttachment MediaItems null for " + a);

                        }
                        else
                            AjouteDebug("prepareAttachment cannot find id for " + a);

                        p = file;
                    }
                    AjouteDebug("prepareAttachment return=" + f + ";" + p);
                    retour = f + ";" + p;


                }
              
                catch (Exception e)
                {
                    AjouteDebug("prepareAttachment error =" + e.Message.ToString());
                    retour = "";
                }
            }

            return retour;


        }
        /// <summary>
        /// Returns the first config_{ID}_{n}.xml path, counting n from 1, that does not yet exist
        /// under BraraLinDir\prive\dotNET\TELREVEXBooking\jobsV2. Example: if config_5_1.xml and
        /// config_5_2.xml exist, it returns config_5_3.xml. The file is not created here, and the
        /// loop ends only when a free name is found.
        /// </summary>
        public string getJobFilenameV2(myViewBag v,int ID)
        {
            string configFile;
            int i = 1;
            string ts = "";
            while(true)
            {
                ts = i.ToString();
                configFile = BraraLinDir + "\\prive\\dotNET\\TELREVEXBooking\\jobsV2\\config_" + ID + "_" +ts + ".xml";
                if(File.Exists(configFile)==false)
                {
                    return configFile;
                }
                i++;
            }
         
        }
        /// <summary>
        /// Sends mail one of two ways. If ewsTokenMail.txt exists under
        /// braralinDir\prive\dotNET\TELREVEXSchedulerScanner, it awaits
        /// ThreadWorker.Instance.mySendMail with all arguments and that token file. Otherwise it
        /// writes a GeneralParams job file into that folder's jobs subfolder, containing only the
        /// recipients, subject and body; the attachment, title and HTML arguments are used only by
        /// the token route.
        /// </summary>
        private async System.Threading.Tasks.Task mySendMail(string braralinDir,string emails, string subject, string body, string attachement,string titleAttachment="",bool html=false,int typeMessageHTML=0)
        {
       
            string tokenFilename = braralinDir + "\\prive\\dotNET\\TELREVEXSchedulerScanner\\ewsTokenMail.txt";
            if (File.Exists(tokenFilename))
            {
                AjouteDebug("mySendMail by token");

                var threadworker = DorvoMex.Models.ThreadWorker.Instance;
                var s = await threadworker.mySendMail(tokenFilename, braralinDir, emails, subject, body, attachement, titleAttachment, html, typeMessageHTML);
                AjouteDebug("mySendMail by token fin");

            }
            else
            {
                // The job file name uses the last hyphen-separated group of a new GUID, e.g.
                // "…-1a2b3c4d5e6f" gives mail_1a2b3c4d5e6f.xml. A GUID's default string form
                // always contains hyphens, so the -1 return does not happen in practice.
                Guid gid = Guid.NewGuid();
                string tsTest = gid.ToString();
                int lastIndex = tsTest.LastIndexOf('-');
                if (lastIndex == -1) return;
                tsTest = tsTest.Substring(lastIndex + 1);

                string configFile = braralinDir + "\\prive\\dotNET\\TELREVEXSchedulerScanner\\jobs\\mail_" + tsTest + ".xml";
           
                // In the job file, command1 holds the subject, command2 the body and command3 the
                // recipient list.
                GeneralParams gp = new GeneralParams();
                gp.command3 = emails;
                gp.command1 = subject;
                gp.command2 = body;
                gp.write(configFile);
                AjouteDebug("mySendMail=" + configFile + " braralinDir=" + braralinDir);
                AjouteDebug("emails:"+gp.command3+" subject="+gp.command1+" body="+gp.command2);
            }
        }
     
        /// <summary>
        /// Maps a cloud reference to a path under MediasDir. It first unifies the TVTCloud:
        /// spelling, then replaces four prefix variants, turns slashes into backslashes and decodes
        /// %20 only. Example: "TVTCloud:/Medias/docs/plan%20A.pdf" becomes MediasDir\docs\plan
        /// A.pdf. Other escapes are left as they are.
        /// </summary>
        private string getLocalPath(string MediasDir, string name)
        {
            name = name.Replace("TVTCloud:", "TELREVEXCloud:"); // one cloud, two spellings
            string filePath = name.Replace("TELREVEXCloud:/Medias/", MediasDir + "\\");
            filePath = filePath.Replace("TELREVEXCloud:Medias", MediasDir + "\\");
            filePath = filePath.Replace("TELREVEXCloud:/medias/", MediasDir + "\\");
            filePath = filePath.Replace("TELREVEXCloud:medias", MediasDir + "\\");
            filePath = filePath.Replace("/", "\\");
            filePath = filePath.Replace("%20", " ");


            return filePath;
        }

        /// <summary>
        /// Builds and sends the booking e-mails for one event. Mode 0 sends the author an
        /// acceptance, 1 sends a request to the user's admin plus a copy to the requester, 2 sends
        /// the author a cancellation and 3 sends the current user a confirmation. Other modes send
        /// nothing. Nothing is sent unless the user, rev and telrevexBookingElt are present and bit
        /// 22 of the element's Flags1 is set. For each address, bookingEMail is preferred over
        /// email, and an empty string is used when both are empty.
        /// </summary>
        private async System.Threading.Tasks.Task prepareMailForConsent(myViewBag v,Room r,TELREVEXRoomEventBDD rev, int mode,bool modifEvent = false)
        {
            // fr-FR is passed with the explicit "dd/MM/yyyy HH:mm" pattern, so dates read like
            // 05/03/2024 14:30 whatever the server culture is.
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
            if (v.telrevexUser == null) return;
            if (rev == null) return;
            if(v.telrevexBookingElt==null)
            {
                return;
            }
            // Bit 22 of Flags1 on the booking element decides whether any consent mail may be sent
            // for this configuration.
            bool fl = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 22);

            if (!fl)
            {
                AjouteDebug("prepareMailForConsent pas autorisé");
                return;
            }


            string cloudName = "BraraLin";
            // The footer names the scheduler when TELREVEXSchedulerName is set and falls back to
            // "BraraLin".
            if (TELREVEXScheduler.Helper.helper.TELREVEXSchedulerName != "") cloudName = TELREVEXScheduler.Helper.helper.TELREVEXSchedulerName;
            try
            {
                
                switch(mode)
                {
                    case 0: // envoi consentement 
                        // In mode 0 the recipient is the event's author; v.telrevexUser is the
                        // person accepting and appears in the body.
                        var user = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(rev.authorId);
                        if (user == null)
                        {
                            AjouteDebug("prepareMailForConsent cannot find userid=" + rev.authorId);
                            return;
                        }
                        user.putArgument();
                        { // on regarde les droits de l'user si il a le droit de spamer quand une resa lui arrive
                            // A recipient with bit 29 of webAccessRights set gets no mail, and the
                            // whole method returns at this point.
                            bool fl1 = v.myTELREVEXHelper.getBitFromValue(user.webAccessRights, 29);
                            if (fl1)
                            {
                                AjouteDebug("prepareMailForConsent do not send mail to " + user.Name);
                                return;
                            }
                        }
                        // The accepting user's address appears only in the body text, next to
                        // their name.
                        string adminEmail = "";
                        if (v.telrevexUser.bookingEMail != "")
                        {

                            adminEmail = v.telrevexUser.bookingEMail;
                        }
                        else if (v.telrevexUser.email != "")
                        {
                       
                            adminEmail = v.telrevexUser.email;

                        }
                        string userEmail = "";
                        if (user.bookingEMail != "")
                        {

                            userEmail = user.bookingEMail;
                        }
                        else if (user.email != "")
                        {

                            userEmail = user.email;

                        }
                        {
                            string attachement = "";
                            // Param6 holds Base64-encoded UTF-8 JSON for RoomDatas. Each
                            // document's picture is mapped to a local path, and only files that
                            // exist are attached, joined with ';'. For example, two documents
                            // where only the second exists give just that path. A decoding error
                            // is logged and the mail still goes out without attachments.
                            if (r!=null && r.Param6 != "")
                            {
                                try
                                {

                                    byte[] data1 = Convert.FromBase64String(r.Param6);
                                    string jstring = Encoding.UTF8.GetString(data1); ;
                                    var rd = new RoomDatas();
                                    rd = (RoomDatas)v.myTELREVEXHelper.TELREVEX.DeserializeObjectString(jstring, rd);
                                    if (rd == null)
                                    {
                                        AjouteDebug("prepareMailForConsent br.roomDatas == null");
                                        // ça peut etre !!!!
                                    }
                                    else
                                    {
                                        if (rd.documents != null && rd.documents.Count > 0)
                                        {
                                            for (int i = 0; i < rd.documents.Count; i++)
                                            {
                                                string filePath = getLocalPath(mediasDir, rd.documents[i].picture);
                                                AjouteDebug("filePath=" + filePath);

                                                if (System.IO.File.Exists(filePath))
                                                {
                                                    AjouteDebug("exists");
                                                    if (attachement != "")
                                                        attachement += ";";// il faut un ; pour ajouter d'autres filenames à la suite.
                                                    attachement += filePath;

                                                }



                                            }
                                        }

                                    }

                                }
                                catch (Exception e)
                                {
                                    AjouteDebug("getBookingRoom Exception1 error:" + e.Message.ToString());
                                }
                            }
                            string name = "";
                            if (r != null)
                            {
                                name = r.name;
                            }
                            {
                                string subject = "Accord pour Réservation pour salle " + name;
                                {
                                    string body = "Bonjour,<br/>";

                                    body += "Votre" + " réservation pour la salle " + name + "<br/>";
                                    body += "du " + rev.StartDate.ToString("dd/MM/yyyy HH:mm", provider);
                                    body += " au " + rev.EndDate.ToString("dd/MM/yyyy HH:mm", provider) + "<br/>";
                                    body += "Titre: " + rev.title + "<br/>";
                                    body += "a été acceptée par " + v.telrevexUser.Name + " (" + adminEmail + ")<br/>";
                                    body += "<br/>";

                                    body += "Message généré par cloud " + cloudName + "<br/>";
                                    // Mail goes through BraraLinOptionsDir, so the token file or
                                    // job folder is looked up under that folder rather than under
                                    // BraraLinDir.
                                    await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, userEmail, subject, body, attachement);
                                }
                            }
                        }
                        break;

                    case 1: // mail user pour demander à l'admin
                        // Same admin-chain walk as setUserTELREVEXBookingElt (at most 20 hops,
                        // rights[41] and a nonzero configuration), but it keeps the admin record.
                        // admin is reset to null on every non-qualifying step, so null after the
                        // loop means no admin was found.
                        TELREVEXUser admin = null;
                        int idMaster = v.telrevexUser.Admin;
                        int cpt = 0;
                        while (idMaster != 0 && cpt < 20)
                        {
                            cpt++;
                            admin = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(idMaster);
                            if (admin != null)
                            {
                                admin.putArgument();
                                admin.R.chargeRights(admin.rightString);
                                if (admin.bookingConfigurationNum != 0 && admin.R.rights[41] != 0)
                                    break;
                                idMaster = admin.Admin;
                                admin = null;
                            }
                            else
                            {
                                AjouteDebug("setUserTELREVEXBookingElt admin is null!");
                                idMaster = 0;
                            }
                        }
                        // With no qualifying admin, neither the request nor the requester's copy
                        // is sent.
                        if (admin == null)
                        {
                            AjouteDebug("prepareMailForConsent cannot find admin for user " + v.telrevexUser.email);
                            return;
                        }
                        admin.putArgument();
                        { // on regarde les droits de l'user si il a le droit de spamer quand une resa lui arrive
                            // When the admin has bit 29 set, the method returns here, so the
                            // requester's copy is skipped as well.
                            bool fl1 = v.myTELREVEXHelper.getBitFromValue(admin.webAccessRights, 29);
                            if (fl1)
                            {
                                AjouteDebug("prepareMailForConsent do not send mail to " + admin.Name);
                                return;
                            }
                        }
                        string adminEmail1 = "";
                       
                        if (admin.bookingEMail != "")
                        {

                         
                            adminEmail1 = admin.bookingEMail;
                         
                        }
                        else if (admin.email != "")
                        {

                            adminEmail1 = admin.email;
                        
                        }
                        string userEmail1 = "";
                        if (v.telrevexUser.bookingEMail != "")
                        {
                            userEmail1 = v.telrevexUser.bookingEMail;
                     
                        }
                        else if (v.telrevexUser.email != "")
                        {

                            userEmail1 = v.telrevexUser.email;
                          
                        }
                         string subject1 = "";
                        // modifEvent only switches the subject between a new request and an update
                        // of a request.
                        if (!modifEvent)
                        {
                            subject1 = (r != null ? r.name : "") + ": Demande de Réservation";
                        }
                        else
                        {
                            subject1 = (r != null ? r.name : "") + "Mise à jour de demande de Réservation";
                        }
                        string body1 = "Bonjour,<br/>";
                        string name1 = "";
                        if (r != null)
                        {
                            name1 = r.name;
                        }

                        // The admin's mail includes the requester's name, company, address and
                        // phone; company and phone lines are left out when empty.
                        body1 += v.telrevexUser.Name + " souhaiterait réserver la salle " + name1 + "<br/>";
                        if (rev.siteName != "")
                            body1 += "du site/batiment " + rev.siteName + "<br/>";
                        body1 += "du " + rev.StartDate.ToString("dd/MM/yyyy HH:mm", provider);
                        body1 += " au " + rev.EndDate.ToString("dd/MM/yyyy HH:mm", provider) + "<br/>";
                        body1 += "Titre: " + rev.title + "<br/>";
                        body1 += "<br/>";
                        body1 += "Coordonnées du demandeur<br/>";
                        body1 += v.telrevexUser.Name + "<br/>";
                        if (v.telrevexUser.company != "") body1 += "Société:" + v.telrevexUser.company + "<br/>";
                        body1 += "email:" + userEmail1 + "<br/>";
                        if (v.telrevexUser.phone != "") body1 += "Tél:" + v.telrevexUser.phone + "<br/>";
                        


                        body1 += "<br/>";
                        body1 += "Message généré par cloud " + cloudName + "<br/>";

                        // The admin's mail has no attachments; the room documents go only with the
                        // requester's copy below.
                        await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, adminEmail1, subject1, body1, "");
                        // ici j'envoie un mail de copie à l'utilisateur lui meme pour lui dire qu'il a fait la demande 
                        string attachement1 = "";
                        // The same Param6 decoding as mode 0, this time filling attachement1 for
                        // the requester's copy.
                        if (r != null && r.Param6 != "")
                        {
                            AjouteDebug("prepareMailForConsent A1");
                            try
                            {

                                byte[] data = Convert.FromBase64String(r.Param6);
                                string jstring = Encoding.UTF8.GetString(data); ;
                                var rd = new RoomDatas();
                                rd = (RoomDatas)v.myTELREVEXHelper.TELREVEX.DeserializeObjectString(jstring, rd);
                                if (rd == null)
                                {
                                    AjouteDebug("prepareMailForConsent br.roomDatas == null");
                                    // ça peut etre !!!!
                                }
                                else
                                {
                                    AjouteDebug("prepareMailForConsent A3 ");
                                    if (rd.documents != null && rd.documents.Count > 0)
                                    {
                                        AjouteDebug("prepareMailForConsent A4 count=" + rd.documents.Count);
                                        for (int i = 0; i < rd.documents.Count; i++)
                                        {
                                            string filePath = getLocalPath(mediasDir, rd.documents[i].picture);
                                            AjouteDebug("filePath=" + filePath);

                                            if (System.IO.File.Exists(filePath))
                                            {
                                                AjouteDebug("exists");
                                                if (attachement1 != "")
                                                    attachement1 += ";";// il faut un ; pour ajouter d'autres filenames à la suite.
                                                attachement1 += filePath;

                                            }
                                        }
                                    }

                                }

                            }
                            catch (Exception e)
                            {
                                AjouteDebug("getBookingRoom Exception1 error:" + e.Message.ToString());
                            }
                        }
                        // The subject is rebuilt with the same rule as the admin's mail, so both
                        // messages carry the same subject.
                        subject1 = "";
                        if (!modifEvent)
                        {
                            subject1 = (r != null ? r.name : "") + ": Demande de Réservation";
                        }
                        else
                        {
                            subject1 = (r != null ? r.name : "") + "Mise à jour de demande de Réservation";
                        }
                        string name2 = "";
                        if (r != null)
                        {
                            name2 = r.name;
                        }
                        body1 = "Bonjour,<br/>";
                        body1 += "Votre" + " demande de réservation de la salle " + name2 + "<br/>";
                        if (rev.siteName != "")
                            body1 += "du site/batiment " + rev.siteName + "<br/>";
                        body1 += "du " + rev.StartDate.ToString("dd/MM/yyyy HH:mm", provider);
                        body1 += " au " + rev.EndDate.ToString("dd/MM/yyyy HH:mm", provider) + "<br/>";
                        body1 += "Titre: " + rev.title + "<br/>";
                        body1 += "A été envoyé au gestionnaire de la salle. Il vous enverra une confirmation ou une annulation de réservation.<br/>";
                        body1 += "<br/>";
                        body1 += "Message généré par cloud " + cloudName + "<br/>";

                        // The copy goes to the requester's own address and says the request was
                        // forwarded to the room manager.
                        await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, userEmail1, subject1, body1, attachement1);


                        break ;

                    case 2: // envoi annulation
                        // Mode 2 mirrors mode 0 (author as recipient, bit 29 check, address
                        // fallback) but says the booking was cancelled and attaches nothing.
                        var user2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(rev.authorId);
                        if (user2 == null)
                        {
                            AjouteDebug("prepareMailForConsent cannot find userid=" + rev.authorId);
                            return;
                        }
                        user2.putArgument();
                        { // on regarde les droits de l'user si il a le droit de spamer quand une resa lui arrive
                            bool fl1 = v.myTELREVEXHelper.getBitFromValue(user2.webAccessRights, 29);
                            if (fl1)
                            {
                                AjouteDebug("prepareMailForConsent do not send mail to " + user2.Name);
                                return;
                            }
                        }
                        string adminEmail2 = "";
                    
                        if (v.telrevexUser.bookingEMail != "")
                        {
               
                            adminEmail2 = v.telrevexUser.bookingEMail;
                        
                        }
                        else if (v.telrevexUser.email != "")
                        {
        
                            adminEmail2 = v.telrevexUser.email;
                         
                        }
                 
                        string userEmail2 = "";
                        if (user2.bookingEMail != "")
                        {
                  
                            userEmail2 = user2.bookingEMail;
                          
                        }
                        else if (user2.email != "")
                        {

                            userEmail2 = user2.email;
                          
                        }
                        string name3 = "";
                        if (r != null)
                        {
                            name3 = r.name;
                        }
                        {
                            string subject = "Annulation de la Réservation pour salle " + name3;
                            {
                                string body = "Bonjour,<br/>";

                                body += "Votre" + " réservation pour la salle " + name3 + "<br/>";
                                body += "du " + rev.StartDate.ToString("dd/MM/yyyy HH:mm", provider);
                                body += " au " + rev.EndDate.ToString("dd/MM/yyyy HH:mm", provider) + "<br/>";
                                body += "Titre: " + rev.title + "<br/>";
                                // The cancelling user's name and address appear in the body so the
                                // author knows who cancelled.
                                body += "a été annulée par " + v.telrevexUser.Name + " (" + adminEmail2 + ")<br/>";
                                body += "<br/>";


                                body += "Message généré par cloud " + cloudName + "<br/>";
                                await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, userEmail2, subject, body,"");
                            }
                        }
                        break;

                    case 3: // envoi mail info reservation à user ( si le gestionnaire a autorisé)
                        // Mode 3 mails the current user with no bit-29 check; the room documents
                        // are attached the same way as in mode 0.
                        var user3 = v.telrevexUser;
                        {
                            string userEmail3 = "";
                            if (user3.bookingEMail != "")
                            {
               
                                userEmail3 = user3.bookingEMail;
                              
                            }
                            else if (user3.email != "")
                            {

                                userEmail3 = user3.email;
                               
                            }
                            string attachement = "";
                            if (r != null && r.Param6 != "")
                            {
                                try
                                {

                                    byte[] data = Convert.FromBase64String(r.Param6);
                                    string jstring = Encoding.UTF8.GetString(data); ;
                                    var rd = new RoomDatas();
                                    rd = (RoomDatas)v.myTELREVEXHelper.TELREVEX.DeserializeObjectString(jstring, rd);
                                    if (rd == null)
                                    {
                                        AjouteDebug("prepareMailForConsent br.roomDatas == null");
                                        // ça peut etre !!!!
                                    }
                                    else
                                    {
                                        if (rd.documents != null && rd.documents.Count > 0)
                                        {
                                            for (int i = 0; i < rd.documents.Count; i++)
                                            {
                                                string filePath = getLocalPath(mediasDir, rd.documents[i].picture);
                                                AjouteDebug("filePath=" + filePath);

                                                if (System.IO.File.Exists(filePath))
                                                {
                                                    AjouteDebug("exists");
                                                    if (attachement != "")
                                                        attachement += ";";// il faut un ; pour ajouter d'autres filenames à la suite.
                                                    attachement += filePath;

                                                }
                                            }
                                        }

                                    }

                                }
                                catch (Exception e)
                                {
                                    AjouteDebug("getBookingRoom Exception1 error:" + e.Message.ToString());
                                }
                            }
                            string name4 = "";
                            if (r != null)
                            {
                                name4 = r.name;
                            }
                            {
                                string subject = "Réservation pour salle " + name4;
                                {
                                    string body = "Bonjour,<br/>";

                                    body += "Votre" + " réservation pour la salle " + name4 + "<br/>";
                                    body += "du " + rev.StartDate.ToString("dd/MM/yyyy HH:mm", provider);
                                    body += " au " + rev.EndDate.ToString("dd/MM/yyyy HH:mm", provider) + "<br/>";
                                    body += "Titre: " + rev.title + "<br/>";
                                    body += "a été effectuée<br/>";
                                    // The confirmation code line is added only when rev.confCode
                                    // is non-empty.
                                    if (rev.confCode != "")
                                    {
                                        body += "<br/>Votre" + " code de confirmation:<br/>" + rev.confCode + "<br/><br/>";
                                    }
                                    body += "<br/>";

                                    body += "Message généré par cloud " + cloudName + "<br/>";
                                    // Only this mode includes the confirmation code, and it goes
                                    // to the same user who made the booking.
                                    await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir,userEmail3, subject, body,attachement);

                                }
                            }
                        }
                        break;
                }

            }
            catch (Exception e)
            {
                // An exception ends the method after logging; mails already passed to mySendMail,
                // such as the admin mail in mode 1, are not withdrawn.
                AjouteDebug("prepareMailForConsent :error =" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Encrypts a string with Chilkat Crypt2 using AES in CBC mode with a 256-bit key, with IV
        /// and key set as hex, and returns hex-encoded ciphertext. An empty input returns ""
        /// without encrypting; any exception is logged and also gives "".
        /// </summary>
        private string encryptStringAndroid(string source)
        {
            string res = "";
            if (source == "") return res;
            try
            {
                Chilkat.Crypt2 crypt = new Chilkat.Crypt2();
                crypt.CryptAlgorithm = "aes";
                crypt.CipherMode = "cbc";
                crypt.KeyLength = 256;
                crypt.PaddingScheme = 0;
                // EncodingMode "hex" makes EncryptStringENC return the ciphertext as a hexadecimal
                // string rather than raw bytes.
                crypt.EncodingMode = "hex";
                string ivHex = "000102030405060708090A0B0C0D0E0F";
                crypt.SetEncodedIV(ivHex, "hex");
                string keyHex = "YOUR_AES256_KEY_HEX";
                crypt.SetEncodedKey(keyHex, "hex");
                res = crypt.EncryptStringENC(source);
            }
            catch (Exception e)
            {
                AjouteDebug("encryptStringAndroid Exception: " + e.Message);
            }

            return res;
        }
    }
}
