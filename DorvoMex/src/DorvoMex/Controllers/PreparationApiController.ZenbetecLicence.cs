/*
 * Handles one licence-management request for the preparation API. After the caller, right and
 * media-host checks pass, the integer tvtParams.var2 picks the operation. The same tvtParams
 * object carries the inputs in and the result back out, with the status text in command1. Codes 1,
 * 2, 3 and 5 work on one schedule level, reached through the user id in var1 and that user's
 * parent, and change the stored licence items or the level's client fields, calling the remote
 * licence server where needed. The other listed codes work on orders held by that server: finding
 * the month's order, editing, deleting or moving licences between orders, and deleting an order.
 * Successful writes are logged through AjouteDebugLicence, and most also send a notification mail.
 */
using System;
using System.IO;
using System.Net;
using System.Web.Http;
using System.Threading.Tasks;
using System.Xml;
using QuaviZo.sources;
using DorvoMex.Models;
using System.Collections.Generic;
using System.Net.Http;
using System.Collections.Specialized;
using System.Text;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using System.Linq;
using System.Security.Permissions;
using System.Web.Http.Results;
using Newtonsoft.Json;


namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns null without touching tvtParams when the caller has no user, has an empty email
        /// or lacks right 41. Every other outcome returns tvtParams with command1 set to "OK", an
        /// error code or a message from the server. Inputs are read from var1 to var5 and command1
        /// to command3, and several of those fields are overwritten for the reply. Callers must
        /// therefore read the result from command1 and must not reuse the object as input for
        /// another call.
        /// </summary>
        private async Task<TVTAwesomiumParams> handleZenbetecLicence(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            // An exception thrown anywhere below ends in the outer catch and turns into the plain
            // "error" reply. This covers network failures from WebClient, XML deserialization
            // failures and date parses that have no catch of their own.
            try
            {
                // The guard failures in this block return null rather than an error code, so the
                // caller cannot tell them apart from one another.
                if (v == null || v.tvtUser == null)
                {
                    return null;
                }
                if (v.userEmail == "")
                {
                    return null;
                }

                // Index 41 of the caller's rights array gates the whole feature. A value of zero
                // means no access, and the call returns null like the other guards.
                if (v.tvtUser.R.rights[41] == 0)
                {
                    return null;
                }
                // Every date parse and format below uses the French culture. Its date separator is
                // '/', so the formats produce and expect day/month/year written with slashes.
                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                // The configuration object comes from application state. If it is missing, the
                // as-cast gives null, the next line throws, and the outer catch replies "error".
                configuration myConfiguration = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                // The media host is lower-cased so the host test is not case-sensitive. Only the
                // two hosts checked below may run licence operations, and any other host replies
                // "error2a".
                string cloud = myConfiguration.mediasURL.ToLower();
                // controle du cloud
                if (cloud.Contains("cloud6.vendor.example") || cloud.Contains("cloud.partner.example"))
                {

                }
                else
                {
                    // cloud pas n6 ou norraro
                    tvtParams.command1 = "error2a";
                    AjouteDebug(tvtParams.command1);
                    return tvtParams;
                }
                // The P markers written to the debug log show how far a request got before it
                // stopped.
                AjouteDebug("P4");

                // Codes 14, 16, 17, 19 and 20 accept only a list of three caller emails, while
                // every other code also accepts a fourth address. The comparison is exact, so an
                // email that differs only in letter case is refused with "error2b".
                if (tvtParams.var2 == 14 || tvtParams.var2 == 16 || tvtParams.var2 == 17 || tvtParams.var2 == 19 || tvtParams.var2 == 20)
                {
                    if (v.tvtUser.email == "manager@vendor.example" || v.tvtUser.email == "licences@vendor.example" || v.tvtUser.email == "operator@vendor.example")
                    {
                    }
                    else
                    {
                        tvtParams.command1 = "error2b";
                        AjouteDebug(tvtParams.command1);
                        return tvtParams;
                    }
                }
                else
                {
                    if (v.tvtUser.email == "manager@vendor.example" || v.tvtUser.email == "reseller@partner.example" || v.tvtUser.email == "licences@vendor.example" || v.tvtUser.email == "operator@vendor.example")
                    {
                    }
                    else
                    {
                        tvtParams.command1 = "error2b";
                        AjouteDebug(tvtParams.command1);
                        return tvtParams;
                    }
                }
                AjouteDebug("P5");
                // Codes outside this set take the schedule-level branch. That branch handles only
                // 1, 2, 3 and 5, and any other code there breaks out to the shared OK tail. Codes
                // in the set go to the order branch further down.
                if (tvtParams.var2 != 4 && tvtParams.var2 != 6 && tvtParams.var2 != 7 && tvtParams.var2 != 14 && tvtParams.var2 != 16 && tvtParams.var2 != 17 && tvtParams.var2 != 18 && tvtParams.var2 != 19 && tvtParams.var2 != 20 && tvtParams.var2 != 21 && tvtParams.var2 != 22)
                {
                    // In this branch var1 is passed to getTVTUserFromIdSQL, so it holds a user id.
                    // The schedule level is only found later, through that user.
                    int userLevel = tvtParams.var1;
                    AjouteDebug("handleZenbetecLicence level=" + userLevel);
                    // Récupération du TVTUser userToDelete
                    TVTUser userToDelete = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(userLevel);
                    // A missing user is reported as "error1a", not as a failure of the whole call.
                    if (userToDelete == null)
                    {
                        //  pas étonnant si pas connecté. Pas d'erreur donc
                        tvtParams.command1 = "error1a";
                        AjouteDebug(tvtParams.command1);
                        return tvtParams;
                    }
                    // check si cette ressource n'a pas de licence ou est la racine
                    if (userToDelete.Admin == 0)
                    {
                        tvtParams.command1 = "error1b";
                        AjouteDebug(tvtParams.command1);
                        return tvtParams;
                    }

                    // Get TVTUser masterUser
                    TVTUser masterUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(userToDelete.Admin);
                    if (masterUser == null)
                    {
                        tvtParams.command1 = "error1c";
                        AjouteDebug(tvtParams.command1);
                        return tvtParams;
                    }

                    // The parent must itself have one of three fixed Admin ids, so the target must
                    // sit exactly two steps below those accounts. Any other parent replies
                    // "error1d".
                    if (masterUser.Admin == 1216 || masterUser.Admin == 18 || masterUser.Admin == 5253)
                    {
                        AjouteDebug("handleZenbetecLicence masterUser is a child of GD or Menu Board");
                    }
                    else
                    {
                        tvtParams.command1 = "error1d";
                        AjouteDebug(tvtParams.command1);
                        return tvtParams;
                    }
                    // putArgument is called on the target only, and only after the parent checks.
                    // It runs before the accessibility check and before the startingLevel fields
                    // are read below.
                    AjouteDebug("P2");
                    // Fait un putArgument à ce user 
                    userToDelete.putArgument();

                    // check si deletable or not
                    if (!verifieSiUserEstAccessible(v, userToDelete))
                    {
                        // verifieSiUserEstAccessible decides whether the caller may act on this
                        // user, and a refusal replies "error2".
                        tvtParams.command1 = "error2";
                        AjouteDebug(tvtParams.command1);
                        return tvtParams;
                    }
                    AjouteDebug("P3");
                    // The target's startingLevel becomes scheduleLevelID, the level used by every
                    // later lookup and by every licence item written in cases 1 and 3. The
                    // parent's value is used only to build the name compared below.
                    int scheduleLevel = userToDelete.startingLevel;
                    int masterScheduleLevel = masterUser.startingLevel;

                    // Get the playlist Levels
                    int playlistLevel = userToDelete.startingLevelDatabase;
                    int masterPlaylistLevel = masterUser.startingLevelDatabase;

                    // Get the Media Level
                    int mediaLevel = userToDelete.startingLevelVideos;
                    int masterMediaLevel = masterUser.startingLevelVideos;

                    // Get the design Level
                    int designLevel = userToDelete.startingLevelDesigns;
                    int masterDesignLevel = masterUser.startingLevelDesigns;

                    // Get the groups Level
                    int groupsLevel = userToDelete.startingLevelGroups;
                    int masterGroupsLevel = masterUser.startingLevelGroups;

                    // Get the schedule level name and master level
                    string scheduleLevelName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, scheduleLevel);
                    // Both full names are built from the caller's point of view through
                    // getFullScheduleLevelName, so the same caller always sees the same path for a
                    // level.
                    string masterScheduleLevelName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, masterScheduleLevel);

                  
                    // The target's level must be the direct child of its parent's level and must
                    // carry the target user's name. For example, a parent path A\B and a user
                    // named C give A\B\C, which must equal the target's full level name exactly,
                    // or the call replies "error2c".
                    masterScheduleLevelName = masterScheduleLevelName + "\\" + userToDelete.Name;
                    AjouteDebug("handleZenbetecLicence ScheduleLevel " + scheduleLevelName);
                    AjouteDebug("handleZenbetecLicence ScheduleLevel parent:" + masterScheduleLevelName);
                    if (masterScheduleLevelName != scheduleLevelName)
                    {
                        tvtParams.command1 = "error2c";
                        AjouteDebug(tvtParams.command1);
                        return tvtParams;
                    }

                    int scheduleLevelID = scheduleLevel;

                    AjouteDebug("handleZenbetecLicence scheduleLevelID=" + scheduleLevelID);
                    // The level is reloaded through SQL for the company and the caller. Exactly
                    // one row must come back, and zero or several rows reply "error3".
                    List<ScheduleLevels> mysll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelID, 0, "");

                    if (mysll == null || mysll.Count != 1)
                    {
                        tvtParams.command1 = "error3";
                        AjouteDebug(tvtParams.command1);
                        return tvtParams;
                    }
                    ScheduleLevels sl = mysll[0];
                    // putArgument is called on sl before its level, name and client fields are
                    // read below.
                    sl.putArgument();
                    // sl.level is then used as a level id for a second lookup. Its single result
                    // must be one of three fixed ids, otherwise the call replies "error5". Only
                    // sl, not this second result, is used later, for the name in case 1 and for
                    // the client fields in case 5.
                    mysll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, sl.level, 0, "");
                    if (mysll == null || mysll.Count != 1)
                    {
                        tvtParams.command1 = "error4";
                        AjouteDebug(tvtParams.command1);
                        return tvtParams;
                    }
                    ScheduleLevels slp = mysll[0];
                    if (slp.level == 1803 || slp.level == 220 || slp.level == 10698)
                    {
                    }
                    else
                    {
                        tvtParams.command1 = "error5";
                        AjouteDebug(tvtParams.command1);
                        return tvtParams;
                    }


                    // The caller's full level dictionary must load as non-null. Case 1 uses it to
                    // build the full level name sent to the licence server.
                    Dictionary<int, ScheduleLevels> sll = v.myTVTHelper.getScheduleLevels(v.tvtUser, false);
                    if (sll == null)
                    {
                        tvtParams.command1 = "error6";
                        AjouteDebug(tvtParams.command1);
                        return tvtParams;
                    }

                 


                    AjouteDebug("handleZenbetecLicence OK");

                    List<TvtLicence> resA = new List<TvtLicence>();
                    // res holds the licence items already stored for the target level. Cases 1 and
                    // 2 read it for the duplicate check and for the delete lookup.
                    List<TVTLicenceItem> res = v.myTVTHelper.TVT.tvtEVW.getTVTLicenceItemList(scheduleLevelID);

                    switch (tvtParams.var2)
                    {
                        // Registers an existing licence code on the target level. command1 carries
                        // the code as typed, and the licence server must accept it before a local
                        // item is written.
                        case 1:
                            {
                                string licence = tvtParams.command1;
                                licence = licence.Trim();
                                // Dashes are removed to get the form the server uses. The length
                                // is checked on that form, so the check passes whenever exactly
                                // twelve characters remain, however many dashes were typed.
                                string licenceJJ = licence.Replace("-", "");

                                if(licenceJJ.Length != 12)
                                {
                                    tvtParams.command1 = "licence should have 14 characters";
                                    AjouteDebug(tvtParams.command1);
                                    return tvtParams;
                                }

                                // Both the typed form and the dash-free form are compared, because
                                // stored names may be in either. An equal code on another level
                                // does not count as a duplicate, only one on this level.
                                if (res != null && res.Count > 0)
                                {
                                    for (int i = 0; i < res.Count; i++)
                                    {
                                        res[i].putArgument();
                                        if ((res[i].name == licence || res[i].name == licenceJJ) && scheduleLevelID == res[i].level)
                                        {
                                            tvtParams.command1 = "licence already present";
                                            AjouteDebug(tvtParams.command1);
                                            return tvtParams;
                                        }
                                    }
                                }
                                // The cloud name and the full level name are sent with the code,
                                // so the server records where the licence is used.
                                string nomCloud = getNomCloud(v);
                                string responseString = "";

                                using (var client = new WebClient())
                                {
                                    var vals = new NameValueCollection();
                                    vals.Add("code", licenceJJ);
                                    // getFullScheduleLevelName1 builds the path from the
                                    // dictionary loaded above, the level id and sl.name.
                                    string nomLevel = v.myTVTHelper.getFullScheduleLevelName1(sll, scheduleLevelID, sl.name);
                                    vals.Add("schlvl", nomLevel);
                                    vals.Add("nomtvtcloud", nomCloud);
                                    // UploadValues posts the values as a form and blocks until the
                                    // answer arrives. A transport error throws and ends in the
                                    // outer catch.
                                    var bret = client.UploadValues("http://licences.vendor.example/basetvt/Licences/Enreg1", vals);
                                    
                                    responseString = Encoding.UTF8.GetString(bret);
                                    resultatJJ2 r = new resultatJJ2();
                                    // loadFromString returns a filled object, or null when the
                                    // answer cannot be read, and null is reported as no answer.
                                    r = r.loadFromString(responseString);
                                    if (r == null)
                                    {
                                        tvtParams.command1 = "no answer from licence server";
                                        AjouteDebug(tvtParams.command1);
                                        return tvtParams;
                                    }
                                    // The "echec" test is exact, while the success test
                                    // lower-cases the status first, so "OK" and "ok" both succeed.
                                    // Any other status returns the server's own message in
                                    // command1 and writes nothing locally.
                                    if (r.statut == "echec")
                                    {
                                        tvtParams.command1 = "échec!";
                                        AjouteDebug(tvtParams.command1);
                                        return tvtParams;
                                    }
                                    if (r.statut.ToLower() == "ok")
                                    {
                                        if (r.clientRetour != null)
                                        {
                                        }

                                        // The new local item is filled in steps. Type, type name
                                        // and start date come from the server's licence and order
                                        // records, and the expiry date and count come from the
                                        // registration answer.
                                        TVTLicenceItem res1 = new TVTLicenceItem();
                                        using (var cliente = new WebClient())
                                        {
                                            var vals1 = new NameValueCollection();
                                            vals1.Add("codelicence", licenceJJ);
                                            // LitLicence2 looks the licence up by its dash-free
                                            // code and answers with an XML list of Licence1. Only
                                            // the first entry is used.
                                            var bret1 = cliente.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/LitLicence2", vals1);
                                            string sret = Encoding.UTF8.GetString(bret1);
                                            AjouteDebug("licence for " + licenceJJ + " res=" + sret);
                                            MemoryStream memStream = new MemoryStream(bret1);
                                            XmlSerializer serializer = new XmlSerializer(typeof(List<Licence1>));
                                            List<Licence1> rl = (List<Licence1>)serializer.Deserialize(memStream);
                                            if (rl != null && rl.Count > 0)
                                            {
                                                // A failure anywhere in this block is swallowed, for
                                                // example an order without a purchase date whose
                                                // .Value throws. The item is then still saved with
                                                // the fields set so far.
                                                try
                                                {
                                                    res1.type = (int)rl[0].Type;
                                                    AjouteDebug("handleZenbetecLicence res1.type=" + res1.type);
                                                    // The product catalogue from chercheLicenses maps
                                                    // the numeric Type to a product name through
                                                    // ProduitId, and the first match wins.
                                                    List<Produit1> lp = chercheLicenses(true).ToList();
                                                    for (int i = 0; i < lp.Count; i++)
                                                    {
                                                        if (lp[i].ProduitId == res1.type)
                                                        {
                                                            res1.types = lp[i].Nom;
                                                            AjouteDebug("handleZenbetecLicence res1.types=" + res1.types);
                                                            break;
                                                        }
                                                    }
                                                    // If no product gave a name and types is still
                                                    // empty, a fixed type name is stored instead.
                                                    if(res1.types=="")
                                                    {
                                                        // option utilisée par Zenbetec
                                                        res1.types = "TVTLA1Vs";
                                                    }
                               

                                                    List<Commande1> r2;
                                                    using (var cliente1 = new WebClient())
                                                    {
                                                        AjouteDebug("getLCommandes com=3 id=" + tvtParams.var1);
                                                        vals1 = new NameValueCollection();
                                                        // The licence's own CommandeId is read back from the
                                                        // server. When exactly one order is found, its
                                                        // purchase date becomes the item's start date.
                                                        vals1.Add("idcommande", rl[0].CommandeId.ToString());
                                                        bret1 = cliente1.UploadValues("http://licences.vendor.example/basetvt/Commandes/LitCommande", vals1);
                                                        memStream = new MemoryStream(bret1);
                                                        serializer = new XmlSerializer(typeof(List<Commande1>));
                                                        r2 = (List<Commande1>)serializer.Deserialize(memStream);
                                                    }
                                                    if (r2 != null && r2.Count == 1)
                                                    {
                                                        AjouteDebug("command trouvée pour licence");
                                                        res1.dtStart = r2[0].Date_Achat_Licences.Value;
                                                        AjouteDebug("handleZenbetecLicence res1.dtStart=" + res1.dtStart.ToShortDateString());
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                        // The stored name keeps the code as typed, trimmed but
                                        // with any dashes. This is why lookups elsewhere in this
                                        // method compare both forms.
                                        res1.name = licence;
                                        try
                                        {
                                            // The expiry text must be day/month/year followed by a
                                            // 24-hour time, and the escaped slashes are matched
                                            // literally. On a parse failure dtEnd keeps whatever
                                            // value the new item started with.
                                            res1.dtEnd = DateTime.ParseExact(r.expiration, "dd\\/MM\\/yyyy HH:mm:ss", provider);
                                        }
                                        catch
                                        {
                                        }
                                        res1.nbreDiffs = r.nb_licences;
                                        res1.level = scheduleLevelID;
                                        // faitArgument runs after every field is set and before
                                        // the item is written, which is the same order used
                                        // wherever an item or level is saved in this method.
                                        res1.faitArgument();

                                        // The single item is wrapped in a TVTLicence for the
                                        // target level and handed to TVTLicenceItemsUpdateAll in
                                        // one call.
                                        TVTLicence licences = new TVTLicence();
                                        licences.level = scheduleLevelID;
                                        licences.ldi = new List<TVTLicenceItem>();
                                        licences.ldi.Add(res1);
                                        v.myTVTHelper.TVT.tvtEVW.TVTLicenceItemsUpdateAll(licences);
                                    }
                                    else
                                    {
                                        tvtParams.command1 = r.message;
                                        AjouteDebug(tvtParams.command1);
                                        return tvtParams;
                                    }
                                }
                            }
                            // Success leaves the switch and reaches the shared tail, which replies
                            // "OK".
                            break;
                        // Removes a licence from the target level. Only the stored item is
                        // deleted, by its compteur key, and no request is sent to the licence
                        // server in this case.
                        case 2:
                            {
                                string licence = tvtParams.command1;
                                licence = licence.Trim();
                                string licenceJJ = licence.Replace("-", "");
                                if (licenceJJ.Length != 12)
                                {
                                    // The length rule is the same as in case 1, with a different
                                    // message text so the two cases can be told apart.
                                    tvtParams.command1 = "licence should have 14 characters (1)";
                                    AjouteDebug(tvtParams.command1);
                                    return tvtParams;
                                }

                                // cur stays -1 until a match is found, and the loop stops at the
                                // first item whose name matches either form of the code on this
                                // level.
                                int cur = -1;

                                if (res != null && res.Count > 0)
                                {
                                    AjouteDebug("handleZenbetecLicence res not null");
                                    for (int i = 0; i < res.Count; i++)
                                    {
                                        res[i].putArgument();
                                        AjouteDebug("handleZenbetecLicence compare licence=" + res[i].name + " avec command1=" + tvtParams.command1);
                                        if ((res[i].name == licence || res[i].name==licenceJJ) && scheduleLevelID == res[i].level)
                                        {
                                            cur = i;
                                            break;
                                        }
                                    }
                                }
                                if (cur != -1)
                                {
                                    AjouteDebug("handleZenbetecLicence delete licence " + cur + " name=" + res[cur].name);
                                    // Only the first matching item is deleted, so a second copy of
                                    // the same code on the level would remain.
                                    v.myTVTHelper.TVT.tvtEVW.TVTLicenceItemDeleteSQL(res[cur].compteur);

                                    tvtParams.command1 = "OK";
                                    return tvtParams;
                                }
                                // The log reads command1 before it is overwritten, so it records
                                // the code that was not found.
                                AjouteDebug("handleZenbetecLicence not found for " + tvtParams.command1);
                                tvtParams.command1 = "error not found";
                                return tvtParams;
                            }

                        // Orders a new licence on the target level from the licence server. var3
                        // gives the count, command1 the product name, command2 an optional comment
                        // and command3 the purchase date as day/month/year.
                        case 3:
                            {
                                // on veut ajouter
                                int count = tvtParams.var3;
                                string types = tvtParams.command1;
                                string commentaires = tvtParams.command2;
                                // If command3 cannot be parsed, today's date is used and the parse
                                // error is only logged.
                                DateTime dta = DateTime.Now;
                                try
                                {
                                    dta = DateTime.ParseExact(tvtParams.command3, "dd/MM/yyyy", provider);
                                }
                                catch (Exception e)
                                {
                                    AjouteDebug("handleZenbetecLicence Exception error in date parse:" + e.Message.ToString());
                                }
                                // Only month and year are kept, so any day typed in command3 gives
                                // the same start, which is the first of the month.
                                dta = new DateTime(dta.Year, dta.Month, 1);
                                List<Produit1> lics = chercheLicenses(true).ToList();


                                // An empty product catalogue replies "error3-1" before any name is
                                // compared.
                                if (lics == null || lics.Count == 0)
                                {
                                    // problem with liceneces
                                    tvtParams.command1 = "error3-1";
                                    AjouteDebug(tvtParams.command1);
                                    return tvtParams;
                                }
                                // licId stays 0 when no product has the exact name given in
                                // command1, and that case replies "error3-2". A product whose id
                                // is 0 can therefore not be chosen.
                                int licId = 0;
                                for (int i = 0; i < lics.Count; i++)
                                {
                                    if (lics[i].Nom == types)
                                    {
                                        licId = lics[i].ProduitId;
                                        break;
                                    }
                                }
                                AjouteDebug("licId=" + licId);
                                if (licId == 0)
                                {
                                    // type licence pas trouvé
                                    tvtParams.command1 = "error3-2";
                                    AjouteDebug(tvtParams.command1);
                                    return tvtParams;
                                }
                                // on a decide de tjs mettre cette commande à l'installateur Zenbetec
                                // sauf dans le load des licences pour le client ou le détaillant!
                                commandeDuMois cm = verifieCommandeDuMois(v, false);
                                if (cm == null)
                                {
                                    tvtParams.command1 = "error3-3";
                                    AjouteDebug(tvtParams.command1);
                                    return tvtParams;
                                }
                                int id = cm.commandId;

                                if (id != 0)
                                {
                                    List<Commande1> r;
                                    byte[] bret;
                                    // recherce commande existante
                                    using (var cliente = new WebClient())
                                    {
                                        AjouteDebug("getLCommandes com=3 id=" + tvtParams.var1);
                                        var vals = new NameValueCollection();
                                        vals.Add("idcommande", id.ToString());
                                        // The order must be read back as exactly one record. Its
                                        // CommandeId and Ref_Client are later written into the
                                        // notification mail.
                                        bret = cliente.UploadValues("http://licences.vendor.example/basetvt/Commandes/LitCommande", vals);
                                        MemoryStream memStream = new MemoryStream(bret);
                                        XmlSerializer serializer = new XmlSerializer(typeof(List<Commande1>));
                                        r = (List<Commande1>)serializer.Deserialize(memStream);
                                    }
                                    if (r != null && r.Count == 1)
                                    {
                                        // The expiry date is the last day of the month one year
                                        // after the purchase month. For example, a purchase in
                                        // March of year Y starts on the first of March, moves to
                                        // the first of March of Y+1, then to the first of April,
                                        // and ends on the last day of March of Y+1.
                                        DateTime expire = dta;
                                        int nmonth = expire.Month;
                                        int nyear = expire.Year;
                                        expire = new DateTime(nyear, nmonth, 1);
                                        expire = expire.AddYears(1);
                                        expire = expire.AddMonths(1);
                                        expire = expire.AddDays(-1.0);
                                        using (var cliente = new WebClient())
                                        {
                                            // A new licence is sent with LicenceId 0 and an empty
                                            // Code, and the answer below carries the code and id
                                            // to store. The purchase date goes as text in param2.
                                            Licence1 c = new Licence1();
                                            c.LicenceId = 0;
                                            c.Code = "";
                                            c.CommandeId = id;
                                            c.ScheduleLevel = scheduleLevelName;
                                            c.ScheduleLevelId = scheduleLevel;
                                            c.Nom_Cloud = "cloud.partner.example";
                                            c.Type = licId;
                                            c.param2 = dta.ToString("dd/MM/yyyy", provider);
                                            c.Date_Expiration = expire;
                                            c.Nb_Licences = count;

                                            // The comment is only set when command2 is not empty,
                                            // so an empty comment leaves param1 at its default.
                                            if (commentaires != "")
                                                c.param1 = commentaires;
                                            // Every licence ordered here is attached to the same
                                            // three fixed client, distributor and installer ids,
                                            // whatever the target level is.
                                            c.ClientTVToolsId = 2399;
                                            c.DistributeurId = 9;
                                            c.InstallateurId = 1083;

                                            // The licence is sent as its own XML text, encoded as
                                            // UTF-8 and then Base64, in the single form field
                                            // objlicence. Every EnregLicence call in this method
                                            // uses the same encoding.
                                            string truc_licence = c.saveMyXMLToString();
                                            byte[] plainTextBytes_licence = System.Text.Encoding.UTF8.GetBytes(truc_licence);
                                            string coucou_licence = System.Convert.ToBase64String(plainTextBytes_licence);
                                            var vals = new NameValueCollection();
                                            vals.Add("objlicence", coucou_licence);
                                            bret = cliente.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/EnregLicence", vals);
                                            string sret = Encoding.UTF8.GetString(bret);

                                            ResultatJJ3 r3 = new ResultatJJ3();
                                            r3 = r3.loadFromString(sret);
                                            if (r3 == null)
                                            {
                                                tvtParams.command1 = "no answer from licence server";
                                                AjouteDebug(tvtParams.command1);
                                                return tvtParams;
                                            }
                                            // The status rules match case 1. A status that is
                                            // neither "echec" nor "ok" in any letter case falls
                                            // out of this block and replies "error".
                                            if (r3.statut == "echec")
                                            {
                                                tvtParams.command1 = "échec!";
                                                AjouteDebug(tvtParams.command1);
                                                return tvtParams;
                                            }
                                            if (r3.statut.ToLower() == "ok")
                                            {
                                                TVTLicenceItem res1 = new TVTLicenceItem();
                                                // The returned code is stored through
                                                // convertToLicenceWithMinus, so local names of
                                                // ordered licences carry dashes.
                                                res1.name = convertToLicenceWithMinus(r3.licence.Code);
                                                res1.dtStart = dta;
                                                // The expiry date and the count are taken from the
                                                // server's answer only when it returns them.
                                                // Otherwise the new item keeps its starting values.
                                                try
                                                {
                                                    if (r3.licence.Date_Expiration.HasValue)
                                                        res1.dtEnd = r3.licence.Date_Expiration.Value;
                                                }
                                                catch
                                                {
                                                }
                                                if (r3.licence.Nb_Licences.HasValue)
                                                    res1.nbreDiffs = r3.licence.Nb_Licences.Value;
                                                res1.type = licId;
                                                res1.types = types;
                                                // licId keeps the server's licence id next to the
                                                // local item.
                                                res1.licId = r3.licence.LicenceId;
                                                res1.level = scheduleLevelID;
                                                res1.faitArgument();

                                                TVTLicence licences = new TVTLicence();
                                                licences.level = scheduleLevelID;
                                                licences.ldi = new List<TVTLicenceItem>();
                                                licences.ldi.Add(res1);
                                                v.myTVTHelper.TVT.tvtEVW.TVTLicenceItemsUpdateAll(licences);

                                                // The mail body is HTML. Free text such as the level
                                                // name, order reference, type and code goes through
                                                // HtmlEncode before it is inserted.
                                                string subject = "Commande de Licence Zenbetec";
                                                string body = "Hello,<br/>";
                                                body = body + "pour " + WebUtility.HtmlEncode(scheduleLevelName) + "<br/>";
                                                body = body + "Né Commande=" + r[0].CommandeId + " Ref_Client:" + WebUtility.HtmlEncode(r[0].Ref_Client) + "<br/>";
                                                body = body + "Type:" + WebUtility.HtmlEncode(types) + "<br/>";
                                                body = body + "Nbre:" + res1.nbreDiffs + "<br/>";
                                                body = body + "Code:" + WebUtility.HtmlEncode(res1.name) + "<br/>";
                                                body = body + "Date Achat:" + c.param2 + "<br/>";
                                                body = body + "Expiration:" + res1.dtEnd.ToString("dd/MM/yyyy", provider) + "<br/>";
                                                body = body + "Réservation faite par " + v.tvtUser.email + "<br/>";


                                                // The item is already saved when the mail is sent.
                                                // If sending throws, the outer catch replies "error"
                                                // even though the licence exists locally and on the
                                                // server.
                                                await mySendMail(v.myTVTHelper.TVToolsOptionsDir, "licences@vendor.example", subject, body, "", "", false);
                                                // The log line holds the action, type, count, code,
                                                // purchase date, expiry, level and comment,
                                                // separated by semicolons. Cases 6/16 and 7/17 write
                                                // the same layout.
                                                string reason = "Commande;" + types + ";" + res1.nbreDiffs + ";" + res1.name + ";" + c.param2 + ";" + expire.ToString("dd/MM/yyyy", provider) + ";" + scheduleLevelName + ";" + commentaires;
                                                AjouteDebugLicence(reason);
                                                tvtParams.command2 = "";
                                                tvtParams.command3 = "";
                                                tvtParams.command1 = "OK";
                                                return tvtParams;

                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When the order is not found as a single record, the raw
                                        // answer is logged to help diagnose the failure.
                                        AjouteDebug("handleZenbetecLicence r=null");
                                        if (bret != null)
                                        {
                                            string responseString = Encoding.UTF8.GetString(bret);
                                            AjouteDebug("handleZenbetecLicence responseString=" + responseString);
                                        }
                                        tvtParams.command1 = "error3-5";
                                        AjouteDebug(tvtParams.command1);
                                        return tvtParams;
                                    }



                                }
                                // Reached when the order id is 0 or the server's status was
                                // neither failure nor success.
                                tvtParams.command1 = "error";
                                return tvtParams;
                            }

                        // Unlinks the client from the target level. The remote client record may
                        // be deleted first, and the level's client and admin fields are always
                        // cleared.
                        case 5:
                            // Juste supprimer client dans les slL+
                            // remettre a 0 shortname, PremiereCommande et mail
                            //                            
                            // avant cependant, supprimer !!
                            if (sl.jjID != 0 && sl.jjID != 2399) // ATTENTION 2399 FAUT NE PAS L'EFFACER!
                            {
                                // The remote client is only considered when sl.jjID is set and is
                                // not the fixed id excluded on the line above. It is read first
                                // and must come back as a non-empty list.
                                using (var cliente = new WebClient())
                                {
                                    // suppression du client pour essayer de supprimer le dorrera id
                                    NameValueCollection vals;
                                    string coucou_client = sl.jjID.ToString();
                                    vals = new NameValueCollection();
                                    vals.Add("idclient", coucou_client);
                                    var bret = cliente.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/LitClient", vals);
                                    System.IO.MemoryStream memStream = new System.IO.MemoryStream(bret);
                                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<ClientFinal1>));
                                    List<ClientFinal1> r = (List<ClientFinal1>)serializer.Deserialize(memStream);
                                    if (r != null && r.Count > 0)
                                    {
                                        bool found = false;
                                        // Every schedule level of the company is scanned. If any
                                        // other level, one with a different compteur, carries the
                                        // same jjID, the remote client is kept because it is still
                                        // in use.
                                        List<ScheduleLevels> sllAll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsList(v.myTVTHelper.TVT.myCompanyID, v.tvtUser);
                                        if (sllAll != null && sllAll.Count != 0)
                                        {
                                            for (int k = 0; k < sllAll.Count; k++)
                                            {
                                                sllAll[k].putArgument();
                                                if (sllAll[k].compteur != sl.compteur && sllAll[k].jjID == sl.jjID)
                                                {
                                                    AjouteDebug("handleZenbetecLicence delete user: cannot because used in another level: id=" + sllAll[k].compteur + " name=" + sllAll[k].name);
                                                    found = true;
                                                }
                                            }
                                        }
                                        AjouteDebug("handleZenbetecLicence delete user P1");
                                        if (!found)
                                        {
                                            AjouteDebug("handleZenbetecLicence must delete user id=" + sl.jjID + " name=" + r[0].Societe);

                                            using (var cliente1 = new WebClient())
                                            {
                                                vals = new NameValueCollection();
                                                vals.Add("noCF", sl.jjID.ToString());
                                                // SuppClient receives the client id in the noCF
                                                // field. Its answer is only logged and does not
                                                // change the outcome.
                                                bret = cliente1.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/SuppClient", vals);
                                                string sret = Encoding.UTF8.GetString(bret);
                                                AjouteDebug("handleZenbetecLicence result=" + sret);
                                            }
                                        }

                                    }
                                }
                            }

                            // The local fields are cleared whether or not the remote client
                            // existed or was deleted, so the level always ends with jjID zero.
                            AjouteDebug("handleZenbetecLicence delete user P2");
                            sl.jjID = 0;
                            sl.Societe = "";
                            sl.adresse = "";
                            sl.codePostal = "";
                            sl.ville = "";
                            sl.pays = "";
                            // mettre à jour les slL+
                            // remettre a 0 shortname, PremiereCommande et mail
                            sl.clientName = "";
                            sl.clientMail = "";
                            sl.clientTel = "";
                            sl.clientPortable = "";
                            sl.adminName = "";
                            sl.adminMail = "";
                            sl.adminTel = "";
                            sl.adminPortable = "";
                            sl.commentaires = "";
                            sl.DistributeurId = 0;
                            sl.InstallateurId = 0;



                            // faitArgument is called after the fields are cleared and before
                            // ScheduleLevelsUpdate, which also receives the caller's Compteur.
                            sl.faitArgument();
                            AjouteDebug("handleZenbetecLicence delete user P3");
                            v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(sl, v.tvtUser.Compteur);
                            tvtParams.command1 = "OK";
                            AjouteDebug("handleZenbetecLicence delete user P4");
                            return tvtParams;
                        // Any other code in this branch reaches the shared OK tail without doing
                        // anything.
                        default:
                            break;
                    }
                }
                else
                {


                    // This branch does not load a target user. Codes 4, 6 and 7 use the current
                    // month's order, and their counterparts 14, 16 and 17 pass true to
                    // verifieCommandeDuMois for the previous month's order.
                    switch (tvtParams.var2)
                    {
                        case 4:
                        case 14:
                            {
                                bool previous = false;
                                if (tvtParams.var2 == 14)
                                    previous = true;
                                // verifieCommandeDuMois returns the month's order or null, and
                                // case 4/14 only reports it.
                                commandeDuMois cm = verifieCommandeDuMois(v, previous);
                                if (cm != null)
                                {
                                    tvtParams.command1 = "OK";
                                    // The order id is returned in var1, next to "OK" in command1.
                                    tvtParams.var1 = cm.commandId;
                                    return tvtParams;
                                }
                                tvtParams.command1 = "Error: No current command1";
                                AjouteDebug(tvtParams.command1);
                                return tvtParams;
                            }

                        // Changes a licence inside an order. var1 is the licence id, var3 the type
                        // id, var4 the count, command1 the comment, command2 the type name,
                        // command3 the purchase date and var5 an optional order id.
                        case 6:
                        case 16:
                            {
                                bool d = false;
                                int id = 0;
                                // A non-zero var5 names the order directly and skips the month
                                // lookup.
                                if (tvtParams.var5 != 0)
                                    id = tvtParams.var5;
                                else
                                {
                                    if (tvtParams.var2 == 16)
                                        d = true;

                                    commandeDuMois cm = verifieCommandeDuMois(v, d);
                                    if (cm == null)
                                    {
                                        tvtParams.command1 = "Error: No current command2";
                                        AjouteDebug(tvtParams.command1);
                                        return tvtParams;
                                    }
                                    id = cm.commandId;
                                }
                                // retourneLicencesDeCommande returns the order with its licences.
                                // Only the licences of the first entry are searched.
                                List<LCommande> lcl = retourneLicencesDeCommande(v, null, id);
                                if (lcl != null && lcl.Count > 0)
                                {
                                    List<LCommande> ldc = lcl;
                                    if (ldc != null && ldc.Count > 0)
                                    {
                                        if (ldc[0].lics != null && ldc[0].lics.Count > 0)
                                        {
                                            for (int i = 0; i < lcl[0].lics.Count; i++)
                                            {
                                                if (lcl[0].lics[i].LicenceId == tvtParams.var1)
                                                {
                                                    LLicence1 lic = lcl[0].lics[i];
                                                    // The purchase date is parsed without a local catch,
                                                    // so a bad command3 ends in the outer catch with
                                                    // "error". The expiry date is computed as in case 3:
                                                    // the last day of the purchase month one year later.
                                                    DateTime dateAchat = DateTime.ParseExact(tvtParams.command3, "dd/MM/yyyy", provider);
                                                    int nmonth = dateAchat.Month;
                                                    int nyear = dateAchat.Year;
                                                    dateAchat = new DateTime(nyear, nmonth, 1);
                                                    DateTime expire = dateAchat.AddYears(1);
                                                    expire = expire.AddMonths(1);
                                                    expire = expire.AddDays(-1.0);

                                                    using (var cliente = new WebClient())
                                                    {
                                                        Licence1 licence = new Licence1();
                                                        licence.LicenceId = lic.LicenceId;
                                                        licence.Code = lic.Code.Trim();
                                                        licence.CommandeId = lic.CommandeId;
                                                        licence.ScheduleLevel = lic.ScheduleLevel;
                                                        // When the server's record has no level id, the
                                                        // stored licence items are searched by the dashed
                                                        // code, and the level of the first hit is used for
                                                        // the rest of this case.
                                                        if (lic.ScheduleLevelId == 0)
                                                        {
                                                            string code = lcl[0].lics[i].Code;
                                                            string codem = convertToLicenceWithMinus(code);
                                                            AjouteDebug("pas de ScheduleLevelId1! cherche licence " + codem);
                                                            List<TvtLicence> resA = new List<TvtLicence>();
                                                            List<TVTLicenceItem> res = v.myTVTHelper.TVT.tvtEVW.getTVTLicenceItemListSQL(lic.ScheduleLevelId, 1, codem);
                                                            if (res != null && res.Count > 0)
                                                            {
                                                                AjouteDebug("pas de ScheduleLevelId1! trouvé licence!! level=" + res[0].level);
                                                                lic.ScheduleLevelId = res[0].level;
                                                            }
                                                        }

                                                        licence.ScheduleLevelId = lic.ScheduleLevelId;
                                                        licence.Nom_Cloud = "cloud.partner.example";
                                                        // Type, count and comment come from the request,
                                                        // while the licence's identity, code, order and
                                                        // client ids are copied from the server's record.
                                                        licence.Type = tvtParams.var3;
                                                        licence.Date_Expiration = expire;
                                                        licence.Nb_Licences = tvtParams.var4;
                                                        licence.ClientTVToolsId = lic.ClientTVToolsId;
                                                        licence.DistributeurId = lic.DistributeurId;
                                                        licence.InstallateurId = lic.InstallateurId;
                                                        licence.param1 = tvtParams.command1; // commentaires
                                                        licence.param2 = dateAchat.ToString("dd/MM/yyyy", provider);


                                                        string truc_licence = licence.saveMyXMLToString();
                                                        // The full XML sent to the server is logged before
                                                        // encoding.
                                                        AjouteDebug("handleZenbetecLicence case6-16 envoie " + truc_licence);

                                                        byte[] plainTextBytes_licence = System.Text.Encoding.UTF8.GetBytes(truc_licence);
                                                        string coucou_licence = System.Convert.ToBase64String(plainTextBytes_licence);
                                                        var vals = new NameValueCollection();
                                                        vals.Add("objlicence", coucou_licence);
                                                        var bret = cliente.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/EnregLicence", vals);
                                                        string sret = Encoding.UTF8.GetString(bret);


                                                        ResultatJJ3 r3 = new ResultatJJ3();
                                                        r3 = r3.loadFromString(sret);
                                                        if (r3 == null)
                                                        {
                                                            tvtParams.command1 = "no answer from licence server";
                                                            AjouteDebug(tvtParams.command1);
                                                            return tvtParams;
                                                        }
                                                        // The whole answer is serialized into the log before
                                                        // its status is tested.
                                                        AjouteDebug("handleZenbetecLicence resultatJJ3=" + SerializeObject(r3));
                                                        if (r3.statut == "echec")
                                                        {
                                                            tvtParams.command1 = "échec!";
                                                            AjouteDebug(tvtParams.command1);
                                                            return tvtParams;
                                                        }
                                                        if (r3.statut.ToLower() == "ok")
                                                        {

                                                            // The local item is updated only when a level is
                                                            // known. It is found by the code in either form, and
                                                            // the first match gets the new type, type name,
                                                            // count and expiry date, with the comment in Param2.
                                                            // Its start date is not changed.
                                                            if (lic.ScheduleLevelId != 0)
                                                            {
                                                                List<TvtLicence> resA = new List<TvtLicence>();
                                                                List<TVTLicenceItem> res = v.myTVTHelper.TVT.tvtEVW.getTVTLicenceItemList(lic.ScheduleLevelId);
                                                                if (res != null && res.Count > 0)
                                                                {
                                                                    string code = lcl[0].lics[i].Code;
                                                                    string codem = convertToLicenceWithMinus(code);
                                                                    for (int ii = 0; ii < res.Count; ii++)
                                                                    {
                                                                        if (res[ii].name == code || res[ii].name == codem)
                                                                        {
                                                                            res[ii].putArgument();
                                                                            res[ii].type = tvtParams.var3;
                                                                            res[ii].types = tvtParams.command2;
                                                                            res[ii].nbreDiffs = tvtParams.var4;
                                                                            res[ii].dtEnd = expire;
                                                                            res[ii].Param2 = tvtParams.command1; // Zenbetec utilise Param2
                                                                            res[ii].faitArgument();
                                                                            v.myTVTHelper.TVT.tvtEVW.TVTLicenceItemsUpdateSQL(res[ii]);
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            // This mail goes to two addresses joined by a
                                                            // semicolon, while most other mails in this method
                                                            // go to one.
                                                            string subject = "Modification de commande de Licence Zenbetec";
                                                            string body = "Hello,<br/>";
                                                            body = body + "pour " + WebUtility.HtmlEncode(lic.ScheduleLevel) + "<br/>";
                                                            body = body + "Type:" + WebUtility.HtmlEncode(tvtParams.command2) + "<br/>";
                                                            body = body + "Nbre:" + tvtParams.var4 + "<br/>";
                                                            body = body + "Code:" + WebUtility.HtmlEncode(lic.Code) + "<br/>";
                                                            body = body + "Expiration:" + expire.ToString("dd/MM/yyyy", provider) + "<br/>";
                                                            body = body + "Réservation faite par " + v.tvtUser.email + "<br/>";
                                                            await mySendMail(v.myTVTHelper.TVToolsOptionsDir, "manager@vendor.example;licences@vendor.example", subject, body, "", "", false);

                                                            string reason = "Modification;" + tvtParams.command2 + ";" + tvtParams.var4 + ";" + lic.Code + ";" + licence.param2 + ";" + expire.ToString("dd/MM/yyyy", provider) + ";" + lic.ScheduleLevel + ";" + licence.param1;
                                                            AjouteDebugLicence(reason);
                                                            tvtParams.command2 = "";
                                                            tvtParams.command3 = "";
                                                            tvtParams.command1 = "OK";
                                                            return tvtParams;

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                }
                                // Reached when the order is empty, no licence has the id in var1,
                                // or the server's status was neither failure nor success.
                                tvtParams.command1 = "error";
                                return tvtParams;
                            }

                        // Removes a licence from an order. var1 is the licence id and var5 an
                        // optional order id, and without var5 the month's order must exist, the
                        // previous month's for 17.
                        case 7:  // current month
                        case 17:
                            {
                                // enlevé de TVTools
                                int id = 0;
                                if (tvtParams.var5 != 0)
                                    id = tvtParams.var5;
                                else
                                {
                                    bool d = false;
                                    if (tvtParams.var2 == 17) d = true;
                                    commandeDuMois cm = verifieCommandeDuMois(v, d);
                                    if (cm == null)
                                    {
                                        tvtParams.command1 = "Error: No current command3";
                                        AjouteDebug(tvtParams.command1);
                                        return tvtParams;
                                    }
                                }

                                // Il faut trouver le lcl et la chercher dedans
                                List<LCommande> lcl = retourneLicencesDeCommande(v, null, id);
                                if (lcl != null && lcl.Count > 0)
                                {
                                    List<LCommande> ldc = lcl;
                                    if (ldc != null && ldc.Count > 0)
                                    {
                                        if (ldc[0].lics != null && ldc[0].lics.Count > 0)
                                        {
                                            AjouteDebug("suppression licence lcl[0].lics.Count=" + lcl[0].lics.Count + " tvtParams.var2=" + tvtParams.var2);
                                            for (int i = 0; i < lcl[0].lics.Count; i++)
                                            {
                                                if (lcl[0].lics[i].LicenceId == tvtParams.var1)
                                                {
                                                    AjouteDebug("licence à supprimer trouvée");
                                                    using (var cliente = new WebClient())
                                                    {
                                                        var vals = new NameValueCollection();
                                                        string coucou_licence = tvtParams.var1.ToString();

                                                        vals.Add("idlicence", coucou_licence);
                                                        // SuppLicence deletes by licence id. Its answer is
                                                        // only logged, and the local delete below runs
                                                        // whatever the server answered.
                                                        var bret = cliente.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/SuppLicence", vals);
                                                        string sret = Encoding.UTF8.GetString(bret);
                                                        AjouteDebug("retour:" + sret);

                                                        // The stored item is deleted only when the server's
                                                        // record carries a level id. It is matched by the
                                                        // code in either form, and only the first match is
                                                        // deleted.
                                                        if (lcl[0].lics[i].ScheduleLevelId != 0)
                                                        {
                                                            List<TvtLicence> resA = new List<TvtLicence>();
                                                            List<TVTLicenceItem> res = v.myTVTHelper.TVT.tvtEVW.getTVTLicenceItemList(lcl[0].lics[i].ScheduleLevelId);
                                                            if (res != null && res.Count > 0)
                                                            {
                                                                string licn = convertToLicenceWithMinus(lcl[0].lics[i].Code);
                                                                for (int ii = 0; ii < res.Count; ii++)
                                                                {
                                                                    AjouteDebug("compare " + res[ii].name + " avec " + lcl[0].lics[i].Code + " licn=" + licn);
                                                                    if (res[ii].name == lcl[0].lics[i].Code || res[ii].name == licn)
                                                                    {
                                                                        AjouteDebug("trouvé à supprimer licence");
                                                                        v.myTVTHelper.TVT.tvtEVW.TVTLicenceItemDeleteSQL(res[ii].compteur);
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }


                                                        // A mail is sent only when the order was named
                                                        // explicitly in var5. Its subject says current order
                                                        // for 7 and previous order for 17.
                                                        if (tvtParams.var5 != 0)
                                                        {
                                                            string subject = "";
                                                            if (tvtParams.var2 == 7)
                                                            {
                                                                subject = "Suppression de Licence Zenbetec dans commande courante";
                                                            }
                                                            else
                                                            {
                                                                subject = "Suppression de Licence Zenbetec dans commande précédente";
                                                            }
                                                            string body = "Hello,<br/>";
                                                            body = body + "pour " + WebUtility.HtmlEncode(lcl[0].lics[i].ScheduleLevel) + "<br/>";
                                                            // The type name is shown when present, and the
                                                            // numeric type otherwise.
                                                            if (lcl[0].lics[i].sType != "")
                                                            {
                                                                body = body + "Type:" + WebUtility.HtmlEncode(lcl[0].lics[i].sType) + "<br/>";
                                                            }
                                                            else
                                                            {
                                                                body = body + "Type:" + lcl[0].lics[i].Type + "<br/>";
                                                            }
                                                            body = body + "Nbre:" + lcl[0].lics[i].Nb_Licences + "<br/>";
                                                            body = body + "Code:" + WebUtility.HtmlEncode(lcl[0].lics[i].Code) + "<br/>";
                                                            if (lcl[0].lics[i].Commentaires != "")
                                                                body = body + "Commentaire:" + WebUtility.HtmlEncode(lcl[0].lics[i].Commentaires) + "<br/>";
                                                            body = body + "Expiration:" + lcl[0].lics[i].Date_Expiration + "<br/>";
                                                            body = body + "Suppression effectuée par " + v.tvtUser.email + "<br/>";

                                                            await mySendMail(v.myTVTHelper.TVToolsOptionsDir, "licences@vendor.example", subject, body, "", "", false);
                                                        }
                                                        // The log line is written even when no mail is sent,
                                                        // so the licence log records every deletion handled
                                                        // here.
                                                        string reason = "Suppression;" + lcl[0].lics[i].sType + ";" + lcl[0].lics[i].Nb_Licences + ";" + lcl[0].lics[i].Code + ";" + lcl[0].lics[i].Date_Achat + ";" + lcl[0].lics[i].Date_Expiration + ";" + lcl[0].lics[i].ScheduleLevel + ";" + lcl[0].lics[i].Commentaires;
                                                        AjouteDebugLicence(reason);
                                                        tvtParams.command1 = "OK";
                                                        // var1 is cleared so the caller does not keep the
                                                        // deleted licence id.
                                                        tvtParams.var1 = 0;
                                                        return tvtParams;

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Reached when the order, its licences or the licence id could not
                                // be found.
                                tvtParams.command1 = "error";
                                return tvtParams;
                            }

                        // Moves one licence, found by its code in command1, to the current month's
                        // order.
                        case 18:
                            // move the licence to another commande  
                            AjouteDebug("handleZenbetecLicence case 18");
                            {
                                string licence = tvtParams.command1;
                                licence = licence.Trim();
                                string licenceJJ = licence.Replace("-", "");

                                TVTLicenceItem res1 = new TVTLicenceItem();
                                using (var cliente = new WebClient())
                                {
                                    var vals1 = new NameValueCollection();
                                    vals1.Add("codelicence", licenceJJ);
                                    // The licence is looked up by its dash-free code, and only the
                                    // first record returned is moved.
                                    var bret1 = cliente.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/LitLicence2", vals1);
                                    string sret = Encoding.UTF8.GetString(bret1);
                                    AjouteDebug("licence for " + licenceJJ + " res=" + sret);
                                    MemoryStream memStream = new MemoryStream(bret1);
                                    XmlSerializer serializer = new XmlSerializer(typeof(List<Licence1>));
                                    List<Licence1> rl = (List<Licence1>)serializer.Deserialize(memStream);
                                    if (rl != null && rl.Count > 0)
                                    {
                                        // found a licence
                                        AjouteDebug("handleZenbetecLicence licence rerceived current=" + rl[0].CommandeId);

                                        // Without a current month's order nothing is sent, and the
                                        // case still reaches the OK tail.
                                        commandeDuMois cm = verifieCommandeDuMois(v, false);
                                        if (cm != null)
                                        {
                                            // Only CommandeId is changed, and the rest of the
                                            // server's record is sent back to EnregLicence as it
                                            // was read.
                                            rl[0].CommandeId = cm.commandId;
                                            AjouteDebug("handleZenbetecLicence set to new=" + rl[0].CommandeId);
                                            using (var cliente1 = new WebClient())
                                            {
                                                string truc_licence = rl[0].saveMyXMLToString();
                                                byte[] plainTextBytes_licence = System.Text.Encoding.UTF8.GetBytes(truc_licence);
                                                string coucou_licence = System.Convert.ToBase64String(plainTextBytes_licence);
                                                var vals = new NameValueCollection();
                                                vals.Add("objlicence", coucou_licence);
                                                var bret2 = cliente1.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/EnregLicence", vals);
                                                string sret1 = Encoding.UTF8.GetString(bret2);
                                                AjouteDebug("handleZenbetecLicence answer=" + sret1);
                                                string reason = "move licence " + licence + " to other command id=" + cm.commandId;
                                                AjouteDebugLicence(reason);
                                                string subject = "Move licence Zenbetec";
                                                string body = "Hello,<br/>";
                                                body = body + WebUtility.HtmlEncode(reason) + "<br/>";
                                            

                                                await mySendMail(v.myTVTHelper.TVToolsOptionsDir, "licences@vendor.example", subject, body, "", "", false);

                                            }
                                        }
                                    }
                                }
                            }
                            // This case always ends at the shared OK tail, whether or not a
                            // licence was found and moved. The server's answer is only logged.
                            break;

                        // Deletes the order whose id is in var1, but only when the order holds no
                        // licences and can be read back as exactly one record.
                        case 19:
                            {
                                // Suppression complete de la commande
                                // Il faut verifier que aucune licence dans la commande car il faudrait aussi ajouter la suppression de toutes les licences de la commande
                                string ref_client = "";
                                bool doit = false;
                                int commandId = tvtParams.var1;
                                AjouteDebug("handleZenbetecLicence delete command id=" + commandId);
                                // on commence par verifier s'il y a des licences dans la commande

                                using (var cliente = new WebClient())
                                {
                                    var vals = new NameValueCollection();
                                    vals.Add("idcommande", commandId.ToString());
                                    // LitLicences lists the order's licences, and any licence at
                                    // all blocks the deletion.
                                    var bret = cliente.UploadValues("http://licences.vendor.example/basetvt/Commandes/LitLicences", vals);

                                    MemoryStream memStream = new MemoryStream(bret);
                                    XmlSerializer serializer = new XmlSerializer(typeof(List<Licence1>));
                                    List<Licence1> rl = (List<Licence1>)serializer.Deserialize(memStream);
                                    if (rl != null && rl.Count > 0)
                                    {
                                        AjouteDebug("handleZenbetecLicence cannot delete command because " + rl.Count + " existing licences");

                                    }
                                    else
                                    {
                                        doit = true;
                                    }
                                }
                                if (doit)
                                {
                                    // doit is reset so that it only stays true when the order
                                    // lookup below succeeds.
                                    doit = false;
                                    // on poursuit la suppression de la commande. On en profite pour avoir le ref_client
                                    List<Commande1> r2;
                                    using (var cliente = new WebClient())
                                    {
                                        AjouteDebug("getLCommandes com=3 id=" + tvtParams.var1);
                                        var vals = new NameValueCollection();
                                        vals.Add("idcommande", commandId.ToString());
                                        var bret = cliente.UploadValues("http://licences.vendor.example/basetvt/Commandes/LitCommande", vals);

                                        MemoryStream memStream = new MemoryStream(bret);
                                        XmlSerializer serializer = new XmlSerializer(typeof(List<Commande1>));
                                        r2 = (List<Commande1>)serializer.Deserialize(memStream);
                                    }
                                    if (r2 != null && r2.Count == 1)
                                    {
                                        AjouteDebug("command trouvée pour licence");
                                        doit = true;
                                        // The order's Ref_Client is kept for the log line and the
                                        // mail.
                                        ref_client = r2[0].Ref_Client;
                                    }
                                    else
                                    {
                                        AjouteDebug("handleZenbetecLicence cannot delete command because not found");
                                    }
                                }
                                if (doit)
                                {
                                    using (var cliente = new WebClient())
                                    {
                                        var vals = new NameValueCollection();
                                        string coucou_commande = commandId.ToString();

                                        vals.Add("idcommande", coucou_commande);
                                        // SuppCommande deletes the order by id, and its answer is
                                        // only logged.
                                        var bret = cliente.UploadValues("http://licences.vendor.example/basetvt/Commandes/SuppCommande", vals);
                                        string sret = Encoding.UTF8.GetString(bret);
                                        AjouteDebug("supprime commande str=" + sret);
                                        string reason = "delete Commande id="+commandId+" Ref_Client="+ref_client;
                                        AjouteDebugLicence(reason);
                                        string subject = "Suppression de commande Zenbetec";
                                        string body = "Hello,<br/>";
                                        body = body + WebUtility.HtmlEncode(reason) + "<br/>";


                                        await mySendMail(v.myTVTHelper.TVToolsOptionsDir, "licences@vendor.example", subject, body, "", "", false);
                                    }
                                }
                            }
                            // Blocked or not, this case ends at the shared OK tail, and the
                            // reasons only reach the debug log.
                            break;


                        // Moves the licence whose id is in var1 to the current month's order.
                        // Unlike case 18, it looks the licence up by id rather than by code.
                        case 20:
                            // move the licence to another commande 
                            AjouteDebug("handleZenbetecLicence case 20");
                            {
                                string licence = tvtParams.command1;
                                licence = licence.Trim();
                                string licenceJJ = licence.Replace("-", "");

                                TVTLicenceItem res1 = new TVTLicenceItem();
                                using (var cliente = new WebClient())
                                {
                                    var vals1 = new NameValueCollection();
                                    vals1.Add("idlicence", tvtParams.var1.ToString());
                                    // LitLicence returns the record by its id, and only the first
                                    // entry is used.
                                    var bret1 = cliente.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/LitLicence", vals1);
                                    string sret = Encoding.UTF8.GetString(bret1);
                                    AjouteDebug("licence for " + tvtParams.var1 + " res=" + sret);
                                    MemoryStream memStream = new MemoryStream(bret1);
                                    XmlSerializer serializer = new XmlSerializer(typeof(List<Licence1>));
                                    List<Licence1> rl = (List<Licence1>)serializer.Deserialize(memStream);
                                    if (rl != null && rl.Count > 0)
                                    {
                                        // found a licence
                                        AjouteDebug("handleZenbetecLicence licence rerceived current=" + rl[0].CommandeId);

                                        commandeDuMois cm = verifieCommandeDuMois(v, false);
                                        if (cm != null)
                                        {
                                            // As in case 18, only CommandeId is changed before the
                                            // record is saved back. The case then reaches the OK
                                            // tail whatever the outcome.
                                            rl[0].CommandeId = cm.commandId;
                                            AjouteDebug("handleZenbetecLicence set to new=" + rl[0].CommandeId);
                                            using (var cliente1 = new WebClient())
                                            {
                                                string truc_licence = rl[0].saveMyXMLToString();
                                                byte[] plainTextBytes_licence = System.Text.Encoding.UTF8.GetBytes(truc_licence);
                                                string coucou_licence = System.Convert.ToBase64String(plainTextBytes_licence);
                                                var vals = new NameValueCollection();
                                                vals.Add("objlicence", coucou_licence);
                                                var bret2 = cliente1.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/EnregLicence", vals);
                                                string sret1 = Encoding.UTF8.GetString(bret2);
                                                AjouteDebug("handleZenbetecLicence answer=" + sret1);
                                                string reason = "move licence " + rl[0].Code+" from last command to current command";
                                                AjouteDebugLicence(reason);
                                                string subject = "Move licence Zenbetec";
                                                string body = "Hello,<br/>";
                                                body = body + WebUtility.HtmlEncode(reason) + "<br/>";
                                                await mySendMail(v.myTVTHelper.TVToolsOptionsDir, "licences@vendor.example", subject, body, "", "", false); 


                                            }
                                        }
                                    }
                                }
                            }
                            break;

                        // Moves every licence of the order in var3 to the order in var1, one
                        // request per licence.
                        case 21:
                            AjouteDebug("21 début sourceCommandId=" + tvtParams.var3);
                            int sourceCommandId = tvtParams.var3;
                            {
                                int destinationCommandId = tvtParams.var1;
                                // move the licences to another commande  
                                List<Licence1> lics = retourneLicencesDeCommandeL(v, null, sourceCommandId);
                                if (lics != null && lics.Count > 0)
                                {
                                    for (int i = 0; i < lics.Count; i++)
                                    {
                                        Licence1 lic = lics[i];
                                        string licence = lic.Code;
                                        licence = licence.Trim();
                                        string licenceJJ = licence.Replace("-", "");
                                        AjouteDebug("handleZenbetecLicence case 21 code=" + licenceJJ);

                                        TVTLicenceItem res1 = new TVTLicenceItem();
                                        // masterReason stays empty if a licence cannot be read
                                        // back. The mail below is still sent for that licence,
                                        // with an empty reason.
                                        string masterReason="";
                                        using (var cliente = new WebClient())
                                        {
                                            var vals1 = new NameValueCollection();
                                            vals1.Add("idlicence", lic.LicenceId.ToString());
                                            // Each licence is read again by id so the record sent
                                            // back is the server's current one, not the listed
                                            // copy.
                                            var bret1 = cliente.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/LitLicence", vals1);

                                            string sret = Encoding.UTF8.GetString(bret1);
                                            AjouteDebug("licence for " + lic.LicenceId + " res=" + sret);
                                            MemoryStream memStream = new MemoryStream(bret1);
                                            XmlSerializer serializer = new XmlSerializer(typeof(List<Licence1>));
                                            List<Licence1> rl = (List<Licence1>)serializer.Deserialize(memStream);
                                            if (rl != null && rl.Count > 0)
                                            {
                                                // found a licence
                                                AjouteDebug("handleZenbetecLicence licence rerceived current=" + rl[0].CommandeId);

                                                rl[0].CommandeId = destinationCommandId;
                                                AjouteDebug("handleZenbetecLicence set to new=" + rl[0].CommandeId);
                                                using (var cliente1 = new WebClient())
                                                {
                                                    string truc_licence = rl[0].saveMyXMLToString();
                                                    byte[] plainTextBytes_licence = System.Text.Encoding.UTF8.GetBytes(truc_licence);
                                                    string coucou_licence = System.Convert.ToBase64String(plainTextBytes_licence);
                                                    var vals = new NameValueCollection();
                                                    vals.Add("objlicence", coucou_licence);
                                                    var bret2 = cliente1.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/EnregLicence", vals);
                                                    string sret1 = Encoding.UTF8.GetString(bret2);
                                                    AjouteDebug("handleZenbetecLicence answer=" + sret1);
                                                    string reason = "move licence " + rl[0].Code + " to command" + destinationCommandId;
                                                    AjouteDebugLicence(reason);
                                                    masterReason = reason;
                                                }
                                            }
                                        }
                                        string subject = "Move licence Zenbetec";
                                        string body = "Hello,<br/>";
                                        body = body + WebUtility.HtmlEncode(masterReason) + "<br/>";
                                        // One mail is sent per moved licence, to two addresses.
                                        await mySendMail(v.myTVTHelper.TVToolsOptionsDir, "licences@vendor.example;manager@vendor.example", subject, body, "", "", false); 
                                    }
                                }
                                else
                                {
                                }

                            }
                            tvtParams.command1 = "error";
                            break;

                        // Moves the single licence whose id is in var5 from the order in var3 to
                        // the order in var1. The licence must be listed in the source order.
                        case 22:
                            AjouteDebug("22 début sourceCommandId=" + tvtParams.var3);
                            int sourceCommandId1 = tvtParams.var3;
                            {
                                int destinationCommandId = tvtParams.var1;
                                int licenceToMoveId= tvtParams.var5;
                                // move the licences to another commande  
                                List<Licence1> lics = retourneLicencesDeCommandeL(v, null, sourceCommandId1);
                                if (lics != null && lics.Count > 0)
                                {
                                    for (int i = 0; i < lics.Count; i++)
                                    {
                                        // Only the listed licence with the matching id is moved.
                                        // If no entry matches, no request is sent.
                                        if (lics[i].LicenceId == licenceToMoveId)
                                        {
                                            Licence1 lic = lics[i];
                                            string licence = lic.Code;
                                            licence = licence.Trim();
                                            string licenceJJ = licence.Replace("-", "");
                                            AjouteDebug("handleZenbetecLicence case 22 code=" + licenceJJ);

                                            TVTLicenceItem res1 = new TVTLicenceItem();
                                            using (var cliente = new WebClient())
                                            {
                                                var vals1 = new NameValueCollection();
                                                vals1.Add("idlicence", licenceToMoveId.ToString());
                                                var bret1 = cliente.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/LitLicence", vals1);

                                                string sret = Encoding.UTF8.GetString(bret1);
                                                AjouteDebug("licence for " + licenceToMoveId + " res=" + sret);
                                                MemoryStream memStream = new MemoryStream(bret1);
                                                XmlSerializer serializer = new XmlSerializer(typeof(List<Licence1>));
                                                List<Licence1> rl = (List<Licence1>)serializer.Deserialize(memStream);
                                                if (rl != null && rl.Count > 0)
                                                {
                                                    // found a licence
                                                    AjouteDebug("handleZenbetecLicence licence rerceived current=" + rl[0].CommandeId);

                                                    rl[0].CommandeId = destinationCommandId;
                                                    AjouteDebug("handleZenbetecLicence set to new=" + rl[0].CommandeId);
                                                    using (var cliente1 = new WebClient())
                                                    {
                                                        string truc_licence = rl[0].saveMyXMLToString();
                                                        byte[] plainTextBytes_licence = System.Text.Encoding.UTF8.GetBytes(truc_licence);
                                                        string coucou_licence = System.Convert.ToBase64String(plainTextBytes_licence);
                                                        var vals = new NameValueCollection();
                                                        vals.Add("objlicence", coucou_licence);
                                                        var bret2 = cliente1.UploadValues("http://licences.vendor.example/basetvt/ClientFinals/EnregLicence", vals);
                                                        string sret1 = Encoding.UTF8.GetString(bret2);
                                                        AjouteDebug("handleZenbetecLicence answer=" + sret1);
                                                        string reason = "move licence " + rl[0].Code + " to command" + destinationCommandId;
                                                        AjouteDebugLicence(reason);


                                                        string subject = "Move licence Zenbetec";
                                                        string body = "Hello,<br/>";
                                                        body = body + WebUtility.HtmlEncode(reason) + "<br/>";
                                                        await mySendMail(v.myTVTHelper.TVToolsOptionsDir, "licences@vendor.example", subject, body, "", "", false);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                }

                            }
                            tvtParams.command1 = "error";
                            break;
                    }

                }
                // Every case that breaks out of either switch reaches this shared tail. It clears
                // command2 and command3 and sets command1 to "OK".
                tvtParams.command2 = "";
                tvtParams.command3 = "";
                tvtParams.command1 = "OK";
                return tvtParams;

            }
            catch (Exception e)
            {
                // Only the exception message is logged. The reply gives no detail beyond "error".
                AjouteDebug("handleZenbetecLicence Exception error:" + e.Message);
            }
            tvtParams.command1 = "error";
            return tvtParams;
        }


    }

}
