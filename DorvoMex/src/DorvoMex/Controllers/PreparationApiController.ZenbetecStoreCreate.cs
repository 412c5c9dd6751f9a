/*
 * Provisions a new store under a master account. After checking the caller, the master and the
 * name, it creates the store's schedule level and links or registers a client record on a remote
 * registry over HTTP. It then creates media folders and a user account modelled on the master. For
 * each section it builds a database folder, a default masterdb.xml and, after the first section, a
 * schedule level, and finally it publishes. One TELREVEXAwesomiumParams carries input and output:
 * command1 holds the name in and the status out, command2 the sections, var1 the master id. Steps
 * run in this order because each one reads ids created by earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Data;


using QuaviZo.sources;
using DorvoMex.Models;

using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO;

using System.Security.Cryptography;


using Microsoft.Exchange.WebServices.Data;
using System.Collections.Specialized;


namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Runs the whole provisioning sequence and reports through command1. Null means the top
        /// guards rejected the call. An error code (error1 to error9, or the duplicate-name
        /// message) means a check failed and processing stopped there. "OK" means success, and
        /// "error" means an exception escaped and was logged. Records created before a later
        /// failure are not removed by this method.
        /// </summary>
        TELREVEXAwesomiumParams createZenbetecStore(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            // Any exception not caught by one of the inner try blocks lands in the final catch,
            // which logs the message and returns the params with command1 set to "error".
            try
            {
                // These guards return null rather than an error code, so callers must handle a
                // null result separately from a failed creation.
                if (v == null || v.telrevexUser == null) { return null; }
                if (v.userEmail == "") { return null; }
                // The caller must hold a nonzero value in right slot 41; rights is indexed
                // directly, so the loaded rights array has to cover that slot.
                if (v.telrevexUser.R.rights[41] == 0) { return null; }
                if (telrevexParams == null) return null;
                // Trimming happens before the name and sections are read, so surrounding spaces
                // never reach the store name, the derived address or the section names. A null
                // command1 stays null, and the address then becomes just the domain suffix.
                if (telrevexParams.command1 != null && telrevexParams.command1 != "") telrevexParams.command1 = telrevexParams.command1.Trim();
                if (telrevexParams.command2 != null && telrevexParams.command2 != "") telrevexParams.command2 = telrevexParams.command2.Trim();

                // i is shared by the duplicate scan, the parent search and the section loop; the
                // section loop reads it to tell the first section from the rest.
                int i;
                // var1 carries the id of the master user under whom the store is created, and
                // command1 carries the store name.
                int masterUser = telrevexParams.var1;
                string name = telrevexParams.command1;
                // This derived address is used only for the uniqueness check below; the new
                // account's email is rebuilt later from the untruncated name.
                string email = name + "@stores.example";

                // Long addresses are cut at an underscore. The loop walks back from the last
                // character and len reaches 51 after 49 characters, so pos1 ends at the leftmost
                // underscore within the final 49 characters. Example: a 70-character address with
                // underscores at indexes 10 and 40 scans indexes 69 down to 21, finds 40, and
                // keeps the 29 characters after it.
                if (email.Length > 50)
                {
                    AjouteDebug("createZenbetecStore email.Length > 50: " + email);
                    int len=1;
                    int pos1 = 0;
                    for (int i1 = email.Length - 1; i1 >= 0; i1--)
                    {
                        len++;
                        if (len > 50) break;
                        if (email[i1] == '_') pos1 = i1;
                    }
                    // pos1 still at 0 is read as no underscore in the scanned tail, and the
                    // address then keeps its full length above 50.
                    if (pos1 != 0)
                    {
                        email = email.Substring(pos1 + 1);
                        AjouteDebug("createZenbetecStore pos1!=0 email=" + email);
                    }
                    else
                    {
                        AjouteDebug("createZenbetecStore pos1=0");
                    }
                }

                // 20220706 bug ignorait le Multidiffusa de base
                string rayons = telrevexParams.command2;
                // The default broadcast section always comes first, so index 0 of the split list
                // below is always "_Multidiffusion". Example: command2 "Boucherie,Fromagerie"
                // gives "_Multidiffusion,Boucherie,Fromagerie" and three passes through the
                // section loop.
                if (string.IsNullOrEmpty(rayons))
                {
                    rayons = "_Multidiffusion";
                }
                else
                {
                    rayons = "_Multidiffusion" + "," + rayons;
                }
                AjouteDebug("createZenbetecStore rayons=" + rayons);


                // A nonzero result means the name or derived address is already taken for this
                // master. The params then come back with a readable French message in command1
                // instead of an error code.
                if (validateUserNewName(name, email, masterUser) != 0)
                {
                    telrevexParams.command1 = "Nom de magasin existe déjà";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                // The P-numbered debug lines mark each validation stage passed, so the last one
                // logged shows where a rejected call stopped.
                AjouteDebug("P1");

                // The master is reloaded from the database by id; a missing record stops with
                // error1 before anything is written.
                TELREVEXUser masterAdmin = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(masterUser);
                if (masterAdmin == null)
                {
                    telrevexParams.command1 = "error1";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }

                // 20220702 on test si ce n'est pas un utilisateur GD (parent ou enfant)
                if (masterAdmin.Admin == 1216 || masterAdmin.Admin == 18 || masterAdmin.Admin == 5253)
                {
                    // Only masters whose Admin field matches one of three fixed parent ids
                    // continue; every other master returns error1a.
                    AjouteDebug("createZenbetecStore masterUser is a child of GD or Menu Board");
                }
                else
                {
                    telrevexParams.command1 = "error1a";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }

                AjouteDebug("P2");
                // putArgument is called on the master before its startingLevel fields are read
                // below. The same pairing, putArgument before reading fields and faitArgument
                // before saving, recurs for schedule levels, media items and the new user.
                masterAdmin.putArgument();

                // on recupere le schedule Level en mode SQL
                if (verifieSiUserEstAccessible(v, masterAdmin) == false)
                {
                    // The caller must be able to reach the master according to
                    // verifieSiUserEstAccessible; otherwise the call stops with error2 before
                    // anything is created.
                    telrevexParams.command1 = "error2";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                AjouteDebug("P3");
                // verifions si le serveur est autorise

                configuration conf = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                // Creation is allowed only when the configured media URL, lowercased, contains one
                // of two fixed host names. A missing configuration entry throws here and ends in
                // the outer catch with "error".
                string mlower1= conf.mediasURL.ToLower();
                if (mlower1.Contains("n6.partner.example") || mlower1.Contains("media.stores.example"))
                {
                    // serveur OK
                } else
                {
                    telrevexParams.command1 = "error2a";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                AjouteDebug("P4");

                // verifions si c'est le bon utilisateur
                if (v.telrevexUser.email == "admin1@provider.example" || v.telrevexUser.email == "contact@stores.example" || v.telrevexUser.email == "admin2@partner.example" || v.telrevexUser.email== "admin3@partner.example")
                {
                } else
                {
                    // Only four fixed caller addresses may create stores. The comparison is exact
                    // and case-sensitive, so any other caller gets error2b.
                    telrevexParams.command1 = "error2b";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                AjouteDebug("P5");

                // The list covers the schedule levels visible to the caller in the current
                // company. It is used twice: to reject duplicates and to find the parent level.
                List<ScheduleLevels> slList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsList(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser);

                // With a null or empty list there is no level to attach to, so the call stops with
                // error3.
                if (slList == null || slList.Count==0)
                {
                    telrevexParams.command1 = "error3";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                AjouteDebug("P6");

                // on teste si le rayon existe déjà (ayant le meme startingLevel
                int startingLevel = masterAdmin.startingLevel;

                for (i = 0; i < slList.Count; i++)
                {
                    // A duplicate is a level with the same name, ignoring case, that already sits
                    // at the master's startingLevel; in that case error4 is returned before
                    // anything is created.
                    if (string.Compare(slList[i].name, name, StringComparison.OrdinalIgnoreCase) == 0 && slList[i].level == startingLevel)
                    {
                        telrevexParams.command1 = "error4";
                        AjouteDebug(telrevexParams.command1);
                        return telrevexParams;
                    }
                }

                AjouteDebug("P71");
                // on cherche a integrer sachant ce nouveau startingLevel!

                
                ScheduleLevels slParent = null;
                // on recupere l'index du schedulelevel parent
                for (i = 0; i < slList.Count; i++)
                {
                    // The parent is the level whose own id (compteur) equals the master's
                    // startingLevel. Its paramSL and masterLevel are reused for every level
                    // created below, including the section sub-levels.
                    if (slList[i].compteur == startingLevel)
                    {
                        slParent = slList[i];
                        break;
                    }
                }
                // Without a parent level there is no paramSL or masterLevel to pass on, so the
                // call stops with error5.
                if (slParent == null)
                {
                    telrevexParams.command1 = "error5";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                // putArgument runs on the parent before its paramSL and masterLevel are read for
                // ScheduleLevelsAddSubLevel.
                slParent.putArgument();

                // These master roots decide which per-store folders exist: a zero root means that
                // kind of folder is neither looked up nor created for the store.
                int startingLevelDesigns = masterAdmin.startingLevelDesigns;
                int startingLevelVideos = masterAdmin.startingLevelVideos;
                int startingLevelTemplates = masterAdmin.startingLevelTemplates;
                int startingLevelDatabase = masterAdmin.startingLevelDatabase;
                int startingLevelGroups = masterAdmin.startingLevelGroups;


                // The new account is filled in stages. Name and parent are set now, folder roots
                // after lookup or creation, and the remaining settings are copied from the master
                // just before TELREVEXUserAdd.
                TELREVEXUser user = new TELREVEXUser();
                user.Name = name;
                // Admin on the new user holds the master's id, which places the store under that
                // master.
                user.Admin = masterAdmin.Compteur;

                // Zero here means no folder found yet. The lookups below set these ids, and the
                // creation steps further down run only for roots still at zero.
                user.startingLevelDesigns = 0;
                user.startingLevelVideos = 0;
                user.startingLevelDatabase = 0;

                List<MediaItems> mieListe;
                // Looks for an existing item under the master's videos root whose name matches the
                // store, ignoring case. The loop does not stop at a match, so the last matching
                // item wins. The same search repeats for the designs and database roots.
                mieListe = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, startingLevelVideos, null, "", false, "", false);

                if (mieListe != null && mieListe.Count > 0)
                {
                    for (int j = 0; j < mieListe.Count; j++)
                    {
                        MediaItems mie = mieListe[j];

                        if (string.Compare(mie.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            user.startingLevelVideos = mie.compteur;
                        }
                    }
                }

                // Same lookup under the designs root; when a match exists, the creation step
                // further down is skipped and the existing folder is reused.
                mieListe = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, startingLevelDesigns, null, "", false, "", false);

                if (mieListe != null && mieListe.Count > 0)
                {
                    for (int j = 0; j < mieListe.Count; j++)
                    {
                        MediaItems mie = mieListe[j];

                        if (string.Compare(mie.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            user.startingLevelDesigns = mie.compteur;
                        }
                    }
                }

                // Same lookup under the database root. A match here also becomes the parent of
                // every section folder created in the loop below.
                mieListe = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, startingLevelDatabase, null, "", false, "", false);

                // on cherche dans les databases
                if (mieListe != null && mieListe.Count > 0)
                {
                    for (int j = 0; j < mieListe.Count; j++)
                    {
                        MediaItems mie = mieListe[j];

                        if (string.Compare(mie.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            user.startingLevelDatabase = mie.compteur;
                        }
                    }
                }

                //
                // on creee le schedule level dans la base
                //
                user.startingLevel = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, startingLevel, name, slParent.paramSL, slParent.masterLevel);

                // The store's level is created under the master's startingLevel with the store
                // name; a returned id of 0 means creation failed and stops with error8. From this
                // point, early returns leave the created level in place.
                if (user.startingLevel == 0)
                {
                    telrevexParams.command1 = "error8";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                // Reloads the level just created by its id; anything other than exactly one result
                // stops with error9.
                List<ScheduleLevels> slList1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, user.startingLevel, 0, "");
                if (slList1 == null || slList1.Count != 1)
                {
                    telrevexParams.command1 = "error9";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                ScheduleLevels sl1 = slList1[0];
                sl1.putArgument();
                // tvtcond gets a default only while it is still zero: 127 when masterMode is 1, 62
                // otherwise. A nonzero value is kept, and the same rule is applied to each section
                // level.
                if (sl1.masterMode == 1)
                {
                    if (sl1.tvtcond == 0) sl1.tvtcond = 127;
                }
                else
                {
                    if (sl1.tvtcond == 0) sl1.tvtcond = 62;
                }
                // Societe is set to the store name because it is the key used to match the remote
                // client list. The remaining contact fields are fixed placeholders that a matched
                // or newly registered client can overwrite through ClientFinal1ToSL.
                sl1.Societe = name;
                sl1.clientMail = "contact@provider.example";
                sl1.clientTel="0600000000";
                sl1.clientName = "MARTIN PAUL";
                sl1.adresse = "A renseigner";
                sl1.ville = "A renseigner";
                sl1.codePostal = "57000";
                sl1.pays = "France";

                // The remote registry step is best-effort: any exception inside it is logged here,
                // and the store is still saved, scheduled and published.
                try
                {
                    // Stays 0 unless an existing client with the same Societe is found; a 0 then
                    // triggers registration of a new client.
                    int clientFinalId = 0;
                    using (WebClient client = new WebClient())
                    {
                        NameValueCollection nc1 = new NameValueCollection();
                        // Posts an empty form and expects an XML-serialized List<ClientFinal1> in
                        // the response body. A body that does not deserialize throws and ends the
                        // step through the catch below.
                        byte[] result1 = client.UploadValues("http://ns1.partner.example/base/ClientFinals/LitClients", nc1);

                        MemoryStream stream1 = new MemoryStream(result1);

                        XmlSerializer cfSer1 = new XmlSerializer(typeof(List<ClientFinal1>));
                        List<ClientFinal1> cfList = (List<ClientFinal1>)cfSer1.Deserialize(stream1);
                        if (cfList != null && cfList.Count > 0)
                        {
                            for (int i1 = 0; i1 < cfList.Count; i1++)
                            {
                                // Matching is by company name, ignoring case, and the first match
                                // wins; its data is copied into sl1 before the level is saved.
                                if (string.Compare(cfList[i1].Societe, sl1.Societe, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    clientFinalId = cfList[i1].ClientFinalId;
                                    ClientFinal1ToSL(v, cfList[i1], sl1);
                                    break;
                                }
                            }
                        } else
                        {
                            // A null or empty list is logged with the raw response text to show
                            // what the server returned; clientFinalId stays 0, so a new client is
                            // registered next.
                            string str1 = Encoding.UTF8.GetString(result1);
                            AjouteDebug("getZenbetecCustomerDatas ERROR! str1=" + str1);
                        }

                    }

                    if (clientFinalId == 0)
                    {
                        // alors on creee le client final directement
                        ClientFinal1 cf = new ClientFinal1();
                        // The new client is built from sl1, so it carries the store name and the
                        // placeholder contact fields set above.
                        SLToClientFinal1(v, sl1, cf);
                        using (WebClient client = new WebClient())
                        {
                            // The distributor and installer ids are fixed values sent with every
                            // newly registered client.
                            cf.DistributeurId = 9;
                            cf.InstallateurId = 1083;
                            // The client is serialized to XML, encoded as UTF-8, then as Base64,
                            // and sent as the single form field objclient.
                            string s1 = cf.saveMyXMLToString();
                            var plainTextBytes1 = Encoding.UTF8.GetBytes(s1);

                            String cs1 = Convert.ToBase64String(plainTextBytes1);

                            NameValueCollection nc1 = new NameValueCollection();
                            nc1.Add("objclient", cs1);
                            byte[] result1 = client.UploadValues("http://ns1.partner.example/base/ClientFinals/EnregClient", nc1);

                            string str1 = Encoding.UTF8.GetString(result1);

                            // The raw response is logged before parsing, so a failed registration
                            // can be traced from the debug output.
                            AjouteDebug("createZenbetecStore nouveau client=" + str1);

                            ResultatJJ3 rj = new ResultatJJ3();
                            // The response is parsed as ResultatJJ3. A failed parse or a statut of
                            // "echec" skips the copy; only a statut equal to "ok" in any case
                            // copies rj.client into sl1.
                            rj = rj.loadFromString(str1);
                            if (rj != null && rj.statut != "echec")
                            {
                                if (rj.statut.ToLower() == "ok")
                                {
                                    AjouteDebug("createZenbetecStore nouveau client succes!!");
                                    // When the server reports success without an id, the id is
                                    // read from the message text: after the marker "n°" the code
                                    // skips three characters and reads up to the next space.
                                    // Example: "Client n° 4521 créé" gives "4521 créé", then 4521.
                                    // If no space follows the number, or parsing fails, the id
                                    // stays 0 and the client is copied anyway.
                                    if (rj.client.ClientFinalId == 0)
                                    {
                                        AjouteDebug("createZenbetecStore id=0 message=" + rj.message);
                                        int pos2= rj.message.IndexOf("n°");
                                        if (pos2 != -1)
                                        {
                                            string str21 = rj.message.Substring(pos2 + 3);
                                            pos2=str21.IndexOf(" ");
                                            if (pos2!= -1)
                                            {
                                                try
                                                {
                                                    rj.client.ClientFinalId = int.Parse(str21.Substring(0,pos2));
                                                } catch
                                                {}
                                            }
                                           
                                            AjouteDebug("createZenbetecStore trouvé " + rj.client.ClientFinalId);
                                        }
                                    }
                                    ClientFinal1ToSL(v, rj.client, sl1);
                                }
                            }
                        }
                    }


                }
                catch (Exception e)
                {
                    AjouteDebug("createZenbetecStore Exception error1:" + e.Message);
                }
                

                // sl1 is packed and saved only after the registry step, so client data copied into
                // it reaches the database. creeSchedule2 then builds the store's base schedule
                // with asset type 0, no master database and no extra parameters.
                sl1.faitArgument();

                v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(sl1, v.telrevexUser.Compteur);

                creeSchedule2(v, sl1, false, 0, 0, null);

                // Designs, videos and database folders are created under the master's roots only
                // when the root exists and no same-name folder was found earlier. A null result
                // leaves the id at 0, and a zero database root later skips all per-section work.
                if (startingLevelDesigns != 0 && user.startingLevelDesigns == 0)
                {
                    // on cree un designs de nouveau
                    MediaItems mie = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(startingLevelDesigns, (int)CSTmedias.design, (int)CSTfolders.directory, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", name, 0, 0, v.telrevexUser.email);
                    if (mie != null)
                    {
                        user.startingLevelDesigns = mie.compteur;
                    }
                }
                if (startingLevelVideos != 0 && user.startingLevelVideos == 0)
                {
                    // on cree un designs de nouveau
                    MediaItems mie = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(startingLevelVideos, (int)CSTmedias.videos, (int)CSTfolders.directory, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", name, 0, 0, v.telrevexUser.email);
                    if (mie != null)
                    {
                        user.startingLevelVideos = mie.compteur;
                    }
                }

                // Templates and groups folders are created whenever the master has a root, without
                // a prior lookup. Any failure is swallowed, so the store is then created without
                // that folder.
                if (startingLevelTemplates != 0)
                {
                    // on cree un designs de nouveau
                    try
                    {
                        MediaItems mie = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(startingLevelTemplates, (int)CSTmedias.templates, (int)CSTfolders.directory, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", name, 0, 0, v.telrevexUser.email);
                        if (mie != null)
                        {
                            user.startingLevelTemplates = mie.compteur;
                        }
                    }
                    catch
                    { }
                }
                if (startingLevelGroups != 0)
                {
                    try
                    {
                        // Groups are added under selectedCompaniesLevel rather than myCompanyID,
                        // unlike the other creations in this method.
                        ScheduleGroups sg = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleGroupsAddSubLevel(v.myTELREVEXHelper.TELREVEX.selectedCompaniesLevel, startingLevelGroups, 1, name);
                        user.startingLevelGroups = sg.compteur;
                    }
                    catch
                    { }
                }

                if (startingLevelDatabase != 0 && user.startingLevelDatabase == 0)
                {
                    // on cree un designs de nouveau
                    MediaItems mie = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(startingLevelDatabase, (int)CSTmedias.database, (int)CSTfolders.directory, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", name, 0, 0, v.telrevexUser.email);
                    if (mie != null)
                    {
                        user.startingLevelDatabase = mie.compteur;
                    }
                }


                // The settings below are copied from the master, so the store user gets the same
                // commands, template roots, group, head levels and params as its parent.
                user.startingLevelMD = masterAdmin.startingLevelMD;

                // Create string with random Alpha-numerics...
                string pass = v.myTELREVEXHelper.generatePassword();
                // The same generated password feeds both the info string and the hashed Password
                // field.
                user.info = ",webaccess_info:password=" + pass;
                // The stored email uses the full trimmed name, not the shortened address checked
                // for uniqueness.
                user.email = name + "@stores.example";
                user.Password = v.myTELREVEXHelper.passwordHash(pass);

                user.startingLevelCommands = masterAdmin.startingLevelCommands;
                user.startingLevelTemplates1 = masterAdmin.startingLevelTemplates1;
                user.startingLevelTemplates1b = masterAdmin.startingLevelTemplates1b;
                // Rights start as the master's; the configurationupdate slot is then cleared and
                // the array is written back to rightString. chargeRights must run before the edit
                // and saveRights after it, or the change does not reach rightString.
                user.rightString = masterAdmin.rightString;
                user.R.chargeRights(user.rightString);
                user.R.rights[((int)CSTRights.configurationupdate)] = 0;
                user.rightString = user.R.saveRights();

                user.Groupe = masterAdmin.Groupe;
                user.flag = masterAdmin.flag;
                // Clears bit 0 of flag when it is set. Subtracting 1 only when the bit is on turns
                // 5 into 4, while 4 stays 4.
                if ((user.flag & 1) != 0) user.flag = user.flag - 1;

                user.referencedUser = masterAdmin.referencedUser;
                if (masterAdmin.bookingConfigurationNum != 0)
                    user.bookingConfigurationNum = masterAdmin.bookingConfigurationNum;
                else
                    user.bookingConfigurationNum = masterAdmin.bookingConfigurationNum;

                user.param1 = masterAdmin.param1;
                user.param2 = masterAdmin.param2;
                user.param3 = masterAdmin.param3;
                user.param4 = masterAdmin.param4;
                user.param5 = masterAdmin.param5;

                user.headLevel = masterAdmin.headLevel;
                user.headLevelDesigns = masterAdmin.headLevelDesigns;
                user.headLevelVideos = masterAdmin.headLevelVideos;
                user.headLevelTemplates = masterAdmin.headLevelTemplates;
                user.headLevelDatabase = masterAdmin.headLevelDatabase;
                user.headLevelTemplates1b = masterAdmin.headLevelTemplates1b;

                user.webAccessRights = masterAdmin.webAccessRights;
                // Starting from the master's web access bits, bits 2, 19 and 4 are cleared and
                // bits 23 and 15 are set. Each call returns the updated value, which must be
                // assigned back for the next call to build on it.
                user.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user.webAccessRights, 2, false);
                user.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user.webAccessRights, 19, false);
                user.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user.webAccessRights, 23, true);
                user.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user.webAccessRights, 15, true);
                user.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user.webAccessRights, 4, false);
                user.everywhereUserType = 1;

                user.faitArgument();

                // The account is inserted before the section loop because that loop updates the
                // same user record through TELREVEXUserUpdate when it adds root ids to its rights.
                // user.Compteur is returned at the end as var2.
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserAdd(user, v.myTELREVEXHelper.TELREVEX.myCompanyID);

                // Split keeps empty entries, so an empty section between two commas still produces
                // a database folder and, after index 0, a sub-level with an empty name.
                List<string> rayonsList = rayons.Split(',').ToList();
                if (rayonsList != null && rayonsList.Count > 0)
                {
                    // on cree le nouveau schedule

                    for (i = 0; i < rayonsList.Count; i++)
                    {

                        // childAId and masterDbId are reset for each section; the path checks
                        // below fill them from that section's file path.
                        int childDbId = 0;
                        int childAId = 0;
                        // All per-section work depends on the store having a database root.
                        // Without one, no section folders, default databases or sub-levels are
                        // created, and only the final publish runs.
                        if (user.startingLevelDatabase != 0)
                        {
                            // Each section gets a directory named after it under the store's
                            // database root, then a masterDb.xml file item inside it. The file
                            // item's title carries the section name, and its id is later passed to
                            // creeSchedule2 as var1.
                            MediaItems mie = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(user.startingLevelDatabase, (int)CSTmedias.database, (int)CSTfolders.directory, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", rayonsList[i], 0, 0, v.telrevexUser.email);

                            if (mie != null)
                            {
                                childDbId = mie.compteur;
                                mie = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(childDbId, (int)CSTmedias.database, (int)CSTfolders.file, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", "masterDb.xml", 0, 0, v.telrevexUser.email);
                                if (mie != null)
                                {
                                    int childDbVerId = mie.compteur;
                                    mie.title = rayonsList[i];

                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mie, v.telrevexUser.Compteur);

                                    bool bikeadirectory = false;

                                    bool bikeaTactile = false;

                                    int screenType = 0;
                                    int masterDbId = 0;
                                    int childAVerId = 0;

                                    // 20231230 - a appliquer aussi dans le process d'ajout client bien sur!
                                    bool bportrait = false;

                                    int assetType = 1;
                                   
                                        // The full stored name of the new masterDb.xml item drives
                                        // two flags, both checked ignoring case: a "_portrait"
                                        // part marks a portrait screen, and a "totemtactile"
                                        // prefix sets asset type 3.
                                        string filename = getFullMediaItemName1(v, childDbVerId, "");
                                        if (filename.ToLower().Contains("_portrait")) {
                                            bportrait = true;
                                        }
                                        if (filename.ToLower().StartsWith("totemtactile")) {
                                            assetType = 3;
                                        }


                                    // Paths containing "totemtactile_portrait" get asset type 5
                                    // and a "TOTEM_" folder. The checks below run in order and
                                    // each requires masterDbId to still be 0, so the first
                                    // matching folder pattern picks both masterDbId and childAId.
                                    // Narrower patterns sit before the broader one sharing their
                                    // prefix, so they take precedence.
                                    if (filename.ToLower().Contains("totemtactile_portrait") || bikeadirectory)
                                    {
                                        assetType = 5;
                                        string rd = filename.ToLower();

                                        string legalDirName10 = "TOTEM_" + user.Name;
                                        // legalDoc0Id0 is the id of the source item whose folder
                                        // content and libraries are copied into the new TOTEM_
                                        // folder.
                                        int legalDoc0Id0 = 552102;
                                        AjouteDebug("createZenbetecStore  legalDirName10=" + legalDirName10);

                                        if (masterDbId == 0 && rd.Contains("\\bricomarche\\"))
                                        {
                                            masterDbId = 892324;
                                            childAId = 522274;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\buraliste\\"))
                                        {
                                            masterDbId = 523680;
                                            childAId = 523664;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\carrefour hyper"))
                                        {
                                            masterDbId = 730963;
                                            childAId = 84979;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\carrefour market"))
                                        {
                                            masterDbId = 613139;
                                            childAId = 84979;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\carrefour contact"))
                                        {
                                            masterDbId = 703182;
                                            childAId = 84979;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\carrefour"))
                                        {
                                            masterDbId = 613139;
                                            childAId = 84979;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\intermarche"))
                                        {
                                            masterDbId = 575127;
                                            childAId = 84981;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\leclerc\\"))
                                        {
                                            masterDbId = 687777;
                                            childAId = 484468;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\netto\\"))
                                        {
                                            masterDbId = 687778;
                                            childAId = 476802;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\retail\\"))
                                        {
                                            masterDbId = 530052;
                                            childAId = 530729;
                                        }

                                        if (masterDbId == 0 && rd.Contains("\\u hyper\\"))
                                        {
                                            masterDbId = 687266;
                                            childAId = 84980;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\u super\\"))
                                        {
                                            masterDbId = 612813;
                                            childAId = 84980;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\u_demo\\"))
                                        {
                                            masterDbId = 612813;
                                            childAId = 84980;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\u express\\"))
                                        {
                                            masterDbId = 653265;
                                            childAId = 84980;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\monoprix"))
                                        {
                                            masterDbId = 798888;
                                            childAId = 798865;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\atacadao"))
                                        {
                                            masterDbId = 807054;
                                            childAId = 807448;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\salons\\"))
                                        {
                                            masterDbId = 888059;
                                            childAId = 888062;
                                        }
                                        if((masterDbId == 0 && rd.ToLower().Contains("\\first stop\\")) || rd.ToLower().Contains("\\first_stop\\"))
                                        {
                                            masterDbId = 977361;
                                            childAId = 985092;
                                        }
                                        // childAId is the parent under which the store's own
                                        // videos folder is created. If no pattern matched, it
                                        // stays 0 and nothing is created.
                                        if (childAId != 0)
                                        {
                                            MediaItems mie1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(childAId, (int)CSTmedias.videos, (int)CSTfolders.directory, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", legalDirName10, 0, 0, v.telrevexUser.email);

                                            if (mie1 != null)
                                            {
                                                childAVerId = mie1.compteur;
                                                mie1.putArgument();
                                                // Sets bits 15 and 12 of var1 only when they are
                                                // clear, so the additions act as a bitwise OR. A
                                                // var1 of 0 becomes 36864, and a var1 already
                                                // holding 4096 also becomes 36864.
                                                if ((mie1.var1 & (1 << 15)) == 0) mie1.var1 += (1 << 15); // 32768
                                                if ((mie1.var1 & (1 << 12)) == 0) mie1.var1 += (1 << 12); // 4096
                                                mie1.faitArgument();
                                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mie1, v.telrevexUser.Compteur);

                                                // The user's rights are reloaded, and the new folder
                                                // id goes into the first empty slot among rootid0,
                                                // rootid0+2, rootid0+4, rootid0+6 and rootid0+8.
                                                // When all five are filled, the rights are saved
                                                // back unchanged.
                                                user.putArgument();
                                                user.R.chargeRights(user.rightString);
                                                int index1 = (int)CSTRights.rootid0;

                                                for (int rt1 = 0; rt1 < 10; rt1 += 2)
                                                {
                                                    int r1 = user.R.rights[index1 + rt1];
                                                    if (r1 == 0)
                                                    {
                                                        user.R.rights[index1 + rt1] = mie1.compteur;
                                                        break;
                                                    }
                                                }
                                                user.rightString = user.R.saveRights();
                                                // lastModified is stamped and the user repacked
                                                // before TELREVEXUserUpdate, so the new root slot is
                                                // stored on the account inserted earlier.
                                                user.lastModified = System.DateTime.Now;
                                                user.faitArgument();
                                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserUpdate(user);

                                                // When the source item exists, its folder on disk
                                                // under videos is copied recursively into the new
                                                // folder. Its libraries are then pasted onto the new
                                                // item, and legalDocVerifeSiDoitMettreAJourFichier
                                                // runs on the new folder's id. If the source is
                                                // missing, the new folder gets no copied content.
                                                MediaItems mie2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, legalDoc0Id0);
                                                if (mie2 != null)
                                                {
                                                    // on verifie si le dossier existe => si oui on le copie dans le dossier
                                                    string sourceDir = mediasDir + @"\videos\" + getFullMediaItemName1(v,mie2.level, mie2.name);
                                                    string targetDir = mediasDir + @"\videos\" + getFullMediaItemName1(v,mie1.level, mie1.name);
                                                    v.myTELREVEXHelper.TELREVEX.DirectoryCopy(sourceDir, targetDir, true);
                                                    v.myTELREVEXHelper.pasteMediaItemLibraries(mie2, mie1, v.telrevexUser);
                                                    legalDocVerifeSiDoitMettreAJourFichier(v, mie1.compteur);
                                                }
                                            }

                                        }
                                    }
                                    AjouteDebug("createZenbetecStore A1 f=" + filename);

                                    // Paths containing "cominterne" go through the same sequence
                                    // with asset type 2, a "Tactile_" folder name and a different
                                    // source item; several patterns map to other masterDbId values
                                    // than in the chain above. If the previous block already set
                                    // masterDbId, this chain changes nothing, but childAId is
                                    // still set, so a Tactile_ folder is created as well.
                                    if (filename.ToLower().Contains("cominterne") || bikeaTactile)
                                    {
                                        AjouteDebug("createZenbetecStore A2 f=" + filename);
                                        assetType = 2;
                                        string rd = filename.ToLower();

                                        string legalDirName1 = "Tactile_" + user.Name;
                                        int legalDoc0Id = 552112;
                                        AjouteDebug("createZenbetecStore  legalDirName1=" + legalDirName1);

                                        if (masterDbId == 0 && rd.Contains("\\bricomarche\\"))
                                        {
                                            masterDbId = 892324;
                                            childAId = 522274;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\buraliste\\"))
                                        {
                                            masterDbId = 523680;
                                            childAId = 523664;
                                        }

                                        if (masterDbId == 0 && rd.Contains("\\carrefour hyper"))
                                        {
                                            masterDbId = 730963;
                                            childAId = 84979;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\carrefour market"))
                                        {
                                            masterDbId = 613139;
                                            childAId = 84979;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\carrefour contact"))
                                        {
                                            masterDbId = 703182;
                                            childAId = 84979;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\carrefour"))
                                        {
                                            masterDbId = 630642;
                                            childAId = 84979;
                                        }

                                        if (masterDbId == 0 && rd.Contains("\\intermarche"))
                                        {
                                            masterDbId = 630654;
                                            childAId = 84981;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\leclerc\\"))
                                        {
                                            masterDbId = 630657;
                                            childAId = 484468;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\netto\\"))
                                        {
                                            masterDbId = 687778;
                                            childAId = 476802;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\retail\\"))
                                        {
                                            masterDbId = 530052;
                                            childAId = 530729;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\u hyper\\"))
                                        {
                                            masterDbId = 630656;
                                            childAId = 84980;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\u super\\"))
                                        {
                                            masterDbId = 630656;
                                            childAId = 84980;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\u_demo\\"))
                                        {
                                            masterDbId = 630656;
                                            childAId = 84980;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\u express\\"))
                                        {
                                            masterDbId = 630656;
                                            childAId = 84980;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\monoprix"))
                                        {
                                            masterDbId = 798888;
                                            childAId = 798865;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\atacadao"))
                                        {
                                            masterDbId = 807053;
                                            childAId = 807448;
                                        }
                                        if (masterDbId == 0 && rd.Contains("\\salons\\"))
                                        {
                                            masterDbId = 484217;
                                            childAId = 888062;
                                        }
                                        if ((masterDbId == 0 && rd.ToLower().Contains("\\first stop\\")) || rd.ToLower().Contains("\\first_stop\\"))
                                        {
                                            masterDbId = 977362;
                                            childAId = 985092;
                                        }
                                        if (childAId != 0)
                                        {
                                            // Mirrors the folder creation, bit setting, root slot
                                            // assignment and content copy done for the TOTEM_
                                            // folder, using this block's folder name and source
                                            // item.
                                            MediaItems mie1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(childAId, (int)CSTmedias.videos, (int)CSTfolders.directory, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", legalDirName1, 0, 0, v.telrevexUser.email);

                                            if (mie1 != null)
                                            {
                                                childAVerId = mie1.compteur;
                                                mie1.putArgument();
                                                if ((mie1.var1 & (1 << 15)) == 0) mie1.var1 += (1 << 15); // 32768
                                                if ((mie1.var1 & (1 << 12)) == 0) mie1.var1 += (1 << 12); // 4096
                                                mie1.faitArgument();
                                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mie1, v.telrevexUser.Compteur);

                                                user.putArgument();
                                                user.R.chargeRights(user.rightString);
                                                int index1 = (int)CSTRights.rootid0;

                                                for (int rt1 = 0; rt1 < 10; rt1 += 2)
                                                {
                                                    int r1 = user.R.rights[index1 + rt1];
                                                    if (r1 == 0)
                                                    {
                                                        user.R.rights[index1 + rt1] = mie1.compteur;
                                                        break;
                                                    }
                                                }
                                                user.rightString = user.R.saveRights();
                                                user.lastModified = System.DateTime.Now;
                                                user.faitArgument();
                                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserUpdate(user);

                                                MediaItems mie2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, legalDoc0Id);
                                                if (mie2 != null)
                                                {
                                                    // on verifie si le dossier existe => si oui on le copie dans le dossier
                                                    string sourceDir = mediasDir + @"\videos\" + getFullMediaItemName1(v, mie2.level, mie2.name);
                                                    string targetDir = mediasDir + @"\videos\" + getFullMediaItemName1(v, mie1.level, mie1.name);
                                                    v.myTELREVEXHelper.TELREVEX.DirectoryCopy(sourceDir, targetDir, true);
                                                    v.myTELREVEXHelper.pasteMediaItemLibraries(mie2, mie1, v.telrevexUser);
                                                    legalDocVerifeSiDoitMettreAJourFichier(v, mie1.compteur);
                                                }
                                            }
                                            
                                        }
                                    }
                                    // The stored name becomes a path under the media database
                                    // area: trailing backslashes are removed and misc\Databases\
                                    // is prefixed.
                                    filename = filename.TrimEnd('\\');
                                    filename = @"misc\Databases\" + filename;
                                    AjouteDebug("createZenbetecStore f1=" + filename + " val=" + assetType + " val1=" + masterDbId +" val2=" + childAId);

                                    
                                    
                                    // la c'est la copie du _default
                                    string sourcedbname1 = @"misc\Databases\_default\masterdb.xml";
                                    {
                                        string copyFileName = sourcedbname1;
                                        // The shared default masterdb.xml is the template for
                                        // every section; if it loads empty or null, the write for
                                        // this section is skipped.
                                        string str3 = v.myTELREVEXHelper.loadFile(copyFileName, (int)CSTfolders.file, true, 0);

                                        if (str3 != null && str3 != "")
                                        {
                                            AjouteDebug("createZenbetecStore C1");

                                            myXML mx = new myXML();
                                            mx=mx.loadMyXMLFromString(str3);
                                            if (mx != null)
                                            {
                                                // The first section, always _Multidiffusion, gets
                                                // flag2 18 (16 plus 2). Every later section gets 16,
                                                // and portrait sections also get screenType 1. If
                                                // the template fails to parse, its raw text is saved
                                                // unmodified.
                                                if (i == 0)
                                                {
                                                    mx.flag2 = 16+2;
                                                } else
                                                {
                                                    mx.flag2 = 16;
                                                    if (bportrait == true) mx.screenType = 1;
                                                }

                                                str3 = mx.saveMyXMLToString(false, false, false,false);
                                            }
                                            // le schedule est lu en mode MD!!
                                            v.myTELREVEXHelper.saveFile(filename, (int)CSTfolders.file, str3, 1);
                                        }

                                    }

                                    // Sub-levels are created only for sections after the first, so
                                    // _Multidiffusion gets a database folder but no level of its
                                    // own. Each other section gets a level under the store's
                                    // level, reusing the parent's paramSL and masterLevel.
                                    if (i > 0)
                                    {
                                        int level = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, user.startingLevel, rayonsList[i], slParent.paramSL, slParent.masterLevel);

                                        if (level != 0)
                                        {
                                            slList1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, level, 0, "");
                                            // A failed creation (id 0) or an empty reload skips
                                            // scheduling for this section without stopping the
                                            // loop.
                                            if (slList1 != null && slList1.Count != 0)
                                            {
                                                ScheduleLevels slChild = slList1[0];

                                                slChild.putArgument();
                                                if (slChild.masterMode == 1)
                                                {
                                                    if (slChild.tvtcond == 0) slChild.tvtcond = 127;
                                                }
                                                else
                                                {
                                                    if (slChild.tvtcond == 0) slChild.tvtcond = 62;
                                                }
                                                // publishMode is set to 2 on every section level,
                                                // after the same tvtcond defaulting used for the
                                                // store level.
                                                slChild.publishMode = 2;
                                                slChild.faitArgument();
                                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(slChild, v.telrevexUser.Compteur);

                                                // The params tell creeSchedule2 which section
                                                // database file to use (var1), whether the screen is
                                                // portrait (var2), which TOTEM_ or Tactile_ folder
                                                // was created (var3, 0 if none) and the screen type
                                                // (var4).
                                                TELREVEXAwesomiumParams telrevex1 = new TELREVEXAwesomiumParams();
                                                telrevex1.var1 = mie.compteur;
                                                if (bportrait == true) telrevex1.var2 = 1;
                                                telrevex1.var3 = childAVerId;
                                                telrevex1.var4 = screenType;
                                                AjouteDebug("createZenbetecStore val=" + assetType + " val1=" + masterDbId);

                                                // assetType and masterDbId come from the path checks
                                                // above. assetType starts at 1, becomes 3 for a
                                                // totemtactile prefix, and is then overridden by 5
                                                // or 2 in the two special folder cases; masterDbId
                                                // stays 0 when no pattern matched.
                                                creeSchedule2(v, slChild, false, assetType, masterDbId, telrevex1);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                // 20220221 on publie tout!
                publishSchedule(v, 0, user.startingLevel, 0, sl1, 0, 1, "", "", "","");

                // The store's level has just been published with sl1, after all sections were
                // added. The returned ids are: var2 the new user, var3 the store's database root,
                // var4 the store's schedule level, var5 its videos folder; var1 still holds the
                // master id sent in.
                telrevexParams.var2 = user.Compteur;
                telrevexParams.var3 = user.startingLevelDatabase;
                telrevexParams.var4 = user.startingLevel;
                telrevexParams.var5 = user.startingLevelVideos;

                telrevexParams.command1 = "OK";
                return telrevexParams;

            }
            catch (Exception e)
            {
                // An uncaught exception is logged here and execution falls through to the generic
                // "error" result; records already created are kept.
                AjouteDebug("createZenbetecStore Exception error:" + e.Message);
            }
            telrevexParams.command1 = "error";
            return telrevexParams;
        }
    }
}
