/*
 * Serves the preparation API's licence lists and table definitions. getLicences checks the
 * caller's session and rights, and picks a mode from the configured media URL and the caller's
 * email. It then walks from the target account to its parent and grandparent, checks the schedule
 * level chain, and turns the level's licence items into TvtLicence entries, naming types from the
 * product list of chercheLicenses and optionally rendering a PDF. The order and licence helpers
 * post form values to a remote licence service and deserialize its XML replies.
 * loadDefinitionsTable turns a table definition XML under mediasDir into a TvtAngTable, and
 * saveDefinitionsTableMasterDBKeywords rebuilds a database's keyword rows from an encoded
 * parameter block.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Security;
using System.DirectoryServices;
using System.ComponentModel.DataAnnotations;

using QuaviZo.sources;
using DorvoMex.Models;

using System.Text;
using System.Security.Policy;
using System.IO;
using System.Xml.Serialization;
using System.Globalization;
using System.Web.UI;
using System.DirectoryServices.AccountManagement;
using System.Threading.Tasks;
using System.Web.Http.Results;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        //liste des licences que l'on peut ajouter dans un séquencement,
        // Il faut tester l'utilisateur connecté pour retourner juste la liste des left de même niveau
        // ou des noeuds parenet ou des enfants
        [Authorize]
        [HttpPost]
        public async Task<IEnumerable<TvtLicence>> getLicences(int userID, bool generatePdf = false, bool returnFilename = false)
        {
            // Any exception thrown anywhere in the method is logged and falls through to the final
            // return null, so the client gets the same null for a failure as for a refused
            // request.
            try
            {
                // Each of the three checks below ends the call with null and no error: a null view
                // bag, an empty caller email, or a zero at index 41 of the caller's rights array.
                myViewBag v = getViewBag(true);
                if (v == null)
                {
                    return (null);
                }
                if (v.userEmail == "")
                {
                    return (null);
                }
                if (v.tvtUser.R.rights[41] == 0)
                {
                    return (null);
                }

                AjouteDebug("getLicences1 level=" + userID);
                // The mode chosen here decides which ancestry check runs after the accounts are
                // loaded. It is 1, 2 or 0 and comes from the lowercased media URL in application
                // configuration combined with the caller's email. A media URL that matches none of
                // the three hosts ends the call with null.
                int mode = 0;
                // The configuration object comes from Application state. If it is absent, the cast
                // yields null and the next line throws, which the outer catch turns into a null
                // result.
                configuration myConfiguration = HttpContext.Current.Application["Configuration"] as configuration;
                string cloud = myConfiguration.mediasURL.ToLower();
                // On the first host (mode 1), only four fixed caller emails may continue. These
                // are compared exactly and case-sensitively, although the URL was lowercased.
                // Every other caller gets null here.
                if (cloud.Contains("cloud1.partner.example"))
                {
                    mode = 1;
                    //only for admin or gd user
                    if (v.tvtUser.email == "admin1@portal.example" ||
                        v.tvtUser.email == "contact@partner.example" ||
                        v.tvtUser.email == "support1@vendor.example" ||
                        v.tvtUser.email == "admin@vendor.example")
                    {

                    }
                    else
                    {
                        AjouteDebug("getZenbetecCustomerDatas only admin or gd user");
                        return (null);
                    }

                }
                else
                {
                    // On the second host, only one exact email gets mode 2. On this host every
                    // other caller falls through to the third-host test and, failing that, is
                    // refused.
                    if (cloud.Contains("prod8.portal.example") && v.tvtUser.email == "AD@portal.example")
                    {
                        mode = 2;
                    }
                    else
                    {
                        // On the third host, one fixed email gets mode 0. Any other caller there
                        // is refused.
                        if (cloud.Contains("n6.vendor.example"))
                        {
                            if (v.tvtUser.email == "admin1@portal.example")
                            {
                                mode = 0;
                            }
                            else
                            {
                                return (null);
                            }
                        }
                        else
                        {
                            return (null);
                        }
                    }
                }

                // userID identifies the target account, not the caller. The next lookups build a
                // three-step chain: the target, the account in its Admin field (the parent), and
                // the parent's own Admin account (the grandparent).
                AjouteDebug("getLicences level=" + userID);
                //on va chercher les infos utilisateur à delete
                TVTUser userToDelete = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(userID);
                // The target must exist and carry a nonzero Admin id, because that id is used
                // directly to load the parent.
                if (userToDelete == null)
                {
                    AjouteDebug("getLicences no User");
                    return (null);
                }
                if (userToDelete.Admin == 0)
                {
                    AjouteDebug("getLicences no admin");
                    return (null);
                }
                //on va chercher les infos du master de l'utilisateur
                TVTUser masterUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(userToDelete.Admin);
                // A missing parent ends the call. The grandparent loaded next may be null; modes 0
                // and 2 reject that, and mode 1 never looks at it.
                if (masterUser == null)
                {
                    AjouteDebug("getLicences cannot admin user");
                    return (null);
                }
                //on cherche l'utilisateur du master
                TVTUser headMasterUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(masterUser.Admin);

                // Ancestry rule per mode. Mode 1 needs the parent's Admin to be 1216. Mode 2 needs
                // the grandparent itself to have Compteur 2572. Mode 0 needs the grandparent's own
                // Admin to be 989. Example: a target with Admin 40, where account 40 has Admin
                // 1216, passes mode 1.
                switch (mode)
                {
                    // Mode 1 checks only the parent's Admin field, so a null grandparent does not
                    // matter here.
                    case 1:
                        //Vérifie que le compte cible est sous GD ou MenuBoard mode
                        if (masterUser.Admin == 1216)
                        {
                            AjouteDebug("getZenbetecCustomerDatas masterUser is a child of GD");
                        }
                        else
                        {
                            AjouteDebug("getZenbetecCustomerDatas masterUser is NOT a child of GD or Menu Board");
                            return (null);
                        }
                        break;

                    case 2:
                        //Vérifie que le compte cible est sous distributeurs
                        if (headMasterUser != null)
                        {
                            // Mode 2 compares the grandparent's own id (Compteur), whereas mode 0
                            // below compares the grandparent's parent id (Admin).
                            if (headMasterUser.Compteur == 2572)
                            {
                                AjouteDebug("getZenbetecCustomerDatas prod8 headMasterUser is Distributeurs");
                            }
                            else
                            {
                                AjouteDebug("getZenbetecCustomerDatas prod8 headMasterUser is NOT Distributeurs");
                                return (null);
                            }
                        }
                        else
                        {
                            AjouteDebug("getZenbetecCustomerDatas prod8 headMasterUser=null!");
                            return (null);
                        }
                        break;

                    case 0:
                        //Vérifie que le compte cible est sous distributeurs dans la liste des maquettes du distributeur
                        if (headMasterUser != null)
                        {
                            // A grandparent whose Admin is 989 passes. Any other value returns
                            // null.
                            if (headMasterUser.Admin == 989)
                            {
                                AjouteDebug("getZenbetecCustomerDatas n6 headMasterUser is a child of Distributeurs");
                            }
                            else
                            {
                                AjouteDebug("getZenbetecCustomerDatas n6 headMasterUser is NOT a child of Distributeurs");
                                return (null);
                            }
                        }
                        else
                        {
                            AjouteDebug("getZenbetecCustomerDatas n6 headMasterUser=null!");
                            return (null);
                        }
                        break;

                    default:
                        return (null);


                }

                //on recupère les parametres du user
                userToDelete.putArgument();
                //on cherce le level de l'utilisateur à supprimer
                int scheduleLevel = userToDelete.startingLevel;
                //on cherce le level de l'utilisateur master
                int masterScheduleLevel = masterUser.startingLevel;
                //on recupère ses infos
                string scheduleLevelName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, scheduleLevel);
                // Both level paths are resolved relative to the caller (v.tvtUser). The parent's
                // path plus a backslash plus the target's Name should equal the target's own level
                // path. For example, parent path A\B with target name C gives A\B\C.
                string masterScheduleLevelName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, masterScheduleLevel);
                // A mismatch between the two paths is only logged in the next lines; the method
                // carries on using the target's own level.
                masterScheduleLevelName = masterScheduleLevelName + "\\" + userToDelete.Name;

                AjouteDebug("getLicences schedule level" + scheduleLevelName);
                AjouteDebug("getLicences schedule level from parent:" + masterScheduleLevelName);
                //on verifie que c'est le meme
                if (masterScheduleLevelName != scheduleLevelName)
                {
                    AjouteDebug("getLicences not same schedule level: " + scheduleLevelName + " and " + masterScheduleLevelName);

                }
                //on recherche les infos sur le level et on vérifi qu'il n'existe pas des enfant
                int scheduleLevelID = scheduleLevel;

                AjouteDebug("getLicences scheduleLevelID=" + scheduleLevelID);
                // Looks up the target's schedule level for this company, as seen by the caller.
                // Anything other than exactly one row ends the call with null.
                List<ScheduleLevels> mysll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelID, 0);//ok
                if (mysll == null || mysll.Count != 1)
                {

                    AjouteDebug("getLicences error3");
                    return (null);
                }
                // putArgument is called on the level before its level field is read. That field
                // holds the parent level id used for the next lookup.
                ScheduleLevels sl = mysll[0];
                sl.putArgument();
                //on recherche les parent
                mysll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, sl.level, 0);//ok
                // The parent schedule level must also resolve to exactly one row.
                if (mysll == null || mysll.Count != 1)
                {

                    AjouteDebug("getLicences error4");
                    return (null);
                }
                //on teste si c'est juste avant le niveau GD/Services
                switch (mode)
                {
                    // Only mode 1 also constrains the parent level: its id must be 1803, 220 or
                    // 10698. Modes 0 and 2 skip this test.
                    case 1:
                        //on teste si c'est en GD
                        ScheduleLevels slp = mysll[0];

                        if (slp.level == 1803 || slp.level == 220 || slp.level == 10698)
                        {

                        }
                        else
                        {
                            AjouteDebug("getLicences error5");
                            return (null);
                        }
                        break;
                }

                AjouteDebug("getLicences OK");
                //Ok, mainteanat je peux lire les licences de se niveau/client et les envoyé
                //unsernameMaster contient la licence
                //STEP 1 LicenceItem
                List<TvtLicence> resA = new List<TvtLicence>();
                // Licence items are read for the target's own level id. A null or empty result is
                // only logged; the method then returns an empty list rather than null.
                List<TVTLicenceItem> res = v.myTVTHelper.TVT.tvtEVW.getTVTLicenceItemList(scheduleLevelID);//ok
                if (res == null || res.Count == 0)
                {

                    AjouteDebug("getLicences cannot get licence for " + scheduleLevelName);
                }
                //STEP2 produits
                List<Produit1> lp = null;
                // A failure while loading the product list is swallowed. In that case lp stays
                // null, it is only logged, and it is passed on as null to getTypeSFromType and to
                // the PDF generator.
                try
                {
                    // A Flag of true asks chercheLicenses for every product with no name filter,
                    // so any numeric type can be named.
                    lp = chercheLicenses(true, 0).ToList();
                }
                catch
                {

                }
                if (lp == null)
                {
                    AjouteDebug("getLicences lp is null!!!!");
                }
                else
                {
                    AjouteDebug("getLicences lp Not null count=" + lp.Count);
                }
                //SETEP3 on les groupe pour testé si il y a des commande
                if (res != null && res.Count > 0)
                {
                    // Each item is converted in order, so resA keeps the same order and count as
                    // res. putArgument runs on each item before its fields are copied.
                    AjouteDebug("getLicences count=" + res.Count);
                    for (int i = 0; i < res.Count; i++)
                    {
                        res[i].putArgument();
                        TvtLicence l = new TvtLicence();
                        l.compteur = res[i].compteur;
                        l.level = res[i].level;
                        //on transforme les ANamme en Licence format -
                        l.name = convertToLicenceWithMinus(res[i].name);
                        l.dtStart = res[i].dtStart;
                        l.dtEnd = res[i].dtEnd;
                        l.nbreDiffs = res[i].nbreDiffs;
                        l.ltype = res[i].types;
                        // A type of 0 forces the fixed type label and discards whatever the types
                        // string held.
                        if (res[i].type == 0)
                        {
                            l.ltype = "TVTLA1Vs";
                        }
                        else
                        {
                            // For a nonzero type, the stored types string wins. Only when that
                            // string is empty is the label looked up from the product list by the
                            // numeric type.
                            if (l.ltype == "")
                            {
                                l.ltype = getTypeSFromType(lp, res[i].type);
                            }
                        }
                        resA.Add(l);
                    }
                    // The PDF is built from the raw items rather than the converted entries. Its
                    // filename is stored in the message of the first entry only. Indexing resA[0]
                    // is safe here because this branch runs only when res, and therefore resA, is
                    // non-empty.
                    if (generatePdf)
                    {
                        //on genere un pdf avec les licences si on le souhaite
                        string filename = await generePDFForLicence(v, userToDelete, res, scheduleLevelName, sl, lp, returnFilename);
                        resA[0].message = filename;
                    }
                }
                // An empty list here means the request was allowed but the level has no licences.
                // A null return means the request was refused or failed.
                return resA;
            }
            catch (Exception e)
            {
                AjouteDebug("getBookingRoom Exception error:" + e.Message.ToString());
            }
            return null;
        }


        /// <summary>
        /// Je n'utilise plus cette MEthode obselete
        /// </summary>
        /// <param name="v"></param>
        /// <param name="tvtParams"></param>
        /// <returns></returns>
        private TVTAwesomiumParams getLicenceTypes(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                // command2 gets a fixed comma-separated list of licence type names and command1
                // gets "OK". Nothing is read from the service or the database.
                tvtParams.command2 = "TVTLA1V,TVTLA1SN,TVTLIPERS1,TVTLA1BU1,TVTLA1BU2,TVTLA1BU3,TVTLA1-EPLV,TVTLA1PRIX,TVTLAGFA,TVTLA1W,TVTLA1V/3,TVTLA1-SN/3,TVTLIPERS1/3,TVTLA1BU1/3,TVTLA1BU2/3,TVTLA1BU3/3,TVTLA1PRIX/3,TVTLAGFA/3,TVTLA1W/3,TVTLA1W-SN,TVTLA DEMO/TEST NFR";
                tvtParams.command1 = "OK";
                return tvtParams;

            }
            catch (Exception e)
            {
                AjouteDebug("getLicenceTypese Exception error:" + e.Message);
            }
            // This line is reached only through the catch path; command1 is then set to "error"
            // and the same object is returned.
            tvtParams.command1 = "error";
            return (tvtParams);
        }


        /// <summary>
        /// Retourne la licence d'id donné si elle appartient au client donné
        /// </summary>
        private Licence1 getLLicence1(
           int licId,
           int ClientBraraLinId)
        {
            AjouteDebug("getLLicence1 id=" + licId);

            try
            {
                // Posts idlicence to the licence service and deserializes the reply as an XML list
                // of Licence1. Only the first entry is considered. It is returned, with its Code
                // trimmed, only when its ClientBraraLinId equals the requested client. Example:
                // licId 12 for client 7 with a first entry owned by client 9 gives null and a log
                // line.
                using (WebClient client = new WebClient())
                {
                    NameValueCollection parameters = new NameValueCollection();
                    parameters.Add("idlicence", licId.ToString());
                    byte[] responseData = client.UploadValues("http://ns1.vendor.example/basetvt/ClientFinals/LitLicence", parameters);
                    string responseString = Encoding.UTF8.GetString(responseData);
                    MemoryStream stream = new MemoryStream(responseData);
                    XmlSerializer serializer = new XmlSerializer(typeof(List<Licence1>));
                    List<Licence1> r = (List<Licence1>)serializer.Deserialize(stream);
                    // The cast of ClientBraraLinId to int is a no-op, since the parameter is
                    // already an int. An empty reply and an ownership mismatch both lead to null.
                    if (r != null && r.Count > 0
                        && (int)ClientBraraLinId == r[0].ClientBraraLinId
                        )
                    {
                        r[0].Code = r[0].Code.Trim();
                        return (r[0]);
                    }
                    else
                    {
                        // The log distinguishes two null cases: a licence that exists but belongs
                        // to another client, and a reply with no licence.
                        if (r != null && r.Count > 0) AjouteDebug("getLLicence1 licence found but bad ClientBraraLinId=" + r[0].ClientBraraLinId + " search=" + ClientBraraLinId);
                        else AjouteDebug("getLLicence1 licence not found for " + licId);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getLLicence1 Exception error: " + e.Message.ToString());
            }
            return (null);
        }


        /// <summary>
        /// Performs a two-step read. The first post, LitCommande, lists the orders for commandId.
        /// Then, for each order, LitLicences is posted with that order's CommandeId. There is no
        /// try/catch, so network errors and XML errors propagate to the caller.
        /// </summary>
        private List<Models.LCommande> retourneLicencesDeCommande(myViewBag v, List<Produit1> lp, int commandId)
        {
            using (WebClient client = new WebClient())
            {
                NameValueCollection parameters = new NameValueCollection();
                string s = commandId.ToString();
                parameters.Add("idcommande", s);
                byte[] responseData = client.UploadValues("http://ns1.vendor.example/basetvt/Commandes/LitCommande", parameters);
                MemoryStream stream = new MemoryStream(responseData);
                XmlSerializer serializer = new XmlSerializer(typeof(List<Commande1>));
                List<Commande1> r = (List<Commande1>)serializer.Deserialize(stream);
                if (r != null && r.Count > 0)
                {
                    List<Models.LCommande> res = new List<Models.LCommande>();
                    // The fr-FR culture is fixed so the purchase date string does not depend on
                    // the server culture. With the dd/MM/yyyy pattern, day and month are two
                    // digits each, separated by slashes.
                    CultureInfo ci = new CultureInfo("fr-FR");
                    for (int j = 0; j < r.Count; j++)
                    {
                        string d1 = "";
                        // d1 stays an empty string when the order has no purchase date. Licences
                        // that lack their own date then get an empty string.
                        if (r[j].Date_Achat_Licences != null)
                        {
                            d1 = r[j].Date_Achat_Licences.Value.ToString("dd/MM/yyyy", ci);
                        }
                        // Every order is added to the result, even when its licence request comes
                        // back empty. In that case lics keeps whatever the LCommande constructor
                        // set.
                        Models.LCommande c = new Models.LCommande(r[j]);

                        using (WebClient client1 = new WebClient())
                        {
                            parameters = new NameValueCollection();
                            parameters.Add("idcommande", r[j].CommandeId.ToString());
                            responseData = client1.UploadValues("http://ns1.vendor.example/basetvt/Commandes/LitLicences", parameters);
                            string responseString = Encoding.UTF8.GetString(responseData);
                            stream = new MemoryStream(responseData);
                            serializer = new XmlSerializer(typeof(List<Licence1>));
                            List<Licence1> r1 = (List<Licence1>)serializer.Deserialize(stream);
                            // A non-empty licence reply replaces lics with a fresh list, built
                            // from the licences in reply order.
                            if (r1 != null && r1.Count > 0)
                            {
                                c.lics = new List<Models.LLicence1>();
                                for (int i = 0; i < r1.Count; i++)
                                {
                                    Models.LLicence1 l = new Models.LLicence1(r1[i]);
                                    l.Code = l.Code.Trim();
                                    // A licence's own purchase date takes precedence over the
                                    // order's date. The order-level date d1 is only a fallback for
                                    // a null or empty value.
                                    if (l.Date_Achat == "" || l.Date_Achat == null)
                                    {
                                        l.Date_Achat = d1;
                                    }
                                    //on veut le lib du type
                                    if (lp != null && lp.Count > 0)
                                    {
                                        // The type label comes from the first product whose
                                        // ProduitId equals the licence's Type. If lp is null,
                                        // empty or has no match, sType keeps its constructor
                                        // value.
                                        for (int k = 0; k < lp.Count; k++)
                                        {
                                            if (lp[k].ProduitId == l.Type)
                                            {
                                                l.sType = lp[k].Nom.Trim();
                                                break;
                                            }
                                        }
                                    }
                                    c.lics.Add(l);
                                }
                            }
                        }
                        res.Add(c);
                    }
                    return (res);
                }
                else
                {
                    // An empty or missing order list logs the raw reply text and returns null
                    // instead of an empty list.
                    AjouteDebug("retourneLicencesDeCommende r=null");
                    string responseString = Encoding.UTF8.GetString(responseData);
                    AjouteDebug("retourneLicencesDeCommende responseString=" + responseString);
                }
            }
            return (null);
        }
        /// <summary>
        /// Like retourneLicencesDeCommande, but only the first order (r[0]) is followed. Its
        /// licences are returned exactly as deserialized, with no code trimming, no date fallback
        /// and no type names. A reply with no orders gives null, and exceptions propagate.
        /// </summary>
        private List<Licence1> retourneLicencesDeCommandeL(myViewBag v, List<Produit1> lp, int commandId)
        {
            using (WebClient client = new WebClient())
            {
                NameValueCollection parameters = new NameValueCollection();
                string s = commandId.ToString();
                parameters.Add("idcommande", s);
                byte[] responseData = client.UploadValues("http://ns1.vendor.example/basetvt/Commandes/LitCommande", parameters);
                MemoryStream stream = new MemoryStream(responseData);
                XmlSerializer serializer = new XmlSerializer(typeof(List<Commande1>));
                List<Commande1> r = (List<Commande1>)serializer.Deserialize(stream);
                if (r != null && r.Count > 0)
                {
                    List<Models.LCommande> res = new List<Models.LCommande>();
                    CultureInfo ci = new CultureInfo("fr-FR");
                    string d1 = "";
                    if (r[0].Date_Achat_Licences != null)
                    {
                        d1 = r[0].Date_Achat_Licences.Value.ToString("dd/MM/yyyy", ci);
                    }

                    using (WebClient client1 = new WebClient())
                    {
                        parameters = new NameValueCollection();
                        parameters.Add("idcommande", r[0].CommandeId.ToString());
                        responseData = client1.UploadValues("http://ns1.vendor.example/basetvt/Commandes/LitLicences", parameters);
                        string responseString = Encoding.UTF8.GetString(responseData);
                        stream = new MemoryStream(responseData);
                        serializer = new XmlSerializer(typeof(List<Licence1>));
                        List<Licence1> r1 = (List<Licence1>)serializer.Deserialize(stream);
                        return (r1);
                    }
                }
            }
            return (null);
        }

        /// <summary>
        /// Retourne la liste des produits (types de licences) du service de licences
        /// </summary>
        [Authorize]
        [HttpPost]
        public IEnumerable<Produit1> chercheLicenses(bool Flag = false,
            int brand = 0
            )
        {


            try
            {
                AjouteDebug("chercheLicenses Flag=" + Flag + " brand=" + brand);
                List<Produit1> lp = null;
                // The product service is called with an empty form, so every request gets the
                // whole product catalogue; Flag and brand only filter the reply locally.
                string responseString = "";
                using (WebClient client = new WebClient())
                {
                    NameValueCollection parameters = new NameValueCollection();
                    byte[] responseData = client.UploadValues("http://ns1.vendor.example/basetvt/produits/litproduits", parameters);
                    responseString = Encoding.UTF8.GetString(responseData);
                    RetourLProduits1 r1 = new RetourLProduits1();
                    // loadFromString parses the reply text into a status, a message and
                    // liste_produits. A null result means the text could not be parsed.
                    r1 = r1.loadFromString(responseString);
                    if (r1 == null)
                    {
                        AjouteDebug("chercheLicenses r is null!");
                        return (null);
                    }
                    else
                    {
                        // Status handling: "echec" (exact match) gives null; "statut ok", compared
                        // case-insensitively, is success; any other status also gives null. A null
                        // statut makes ToLower throw, which the catch turns into null.
                        if (r1.statut == "echec")
                        {
                            AjouteDebug("chercheLicenses error:" + r1.message);
                            return (null);
                        }
                        else
                        {
                            if (r1.statut.ToLower() == "statut ok")
                            {
                                AjouteDebug("chercheLicenses count=" + r1.liste_produits.Count.ToString());
                                // Each product's Nom is trimmed in place before matching, so
                                // trailing spaces in the service data do not stop a switch case
                                // from matching.
                                for (int j = 0; j < r1.liste_produits.Count; j++)
                                {

                                    r1.liste_produits[j].Nom = r1.liste_produits[j].Nom.Trim();
                                    // Filter rules: a Flag of true keeps every product. A Flag of
                                    // false with brand 0 keeps only the names listed in the first
                                    // switch. A Flag of false with any nonzero brand keeps only
                                    // "TVTLA 2".
                                    if (Flag == false)
                                    {
                                        if (brand == 0)
                                        {
                                            AjouteDebug("chercheLicenses:" + r1.liste_produits[j].Nom);
                                            switch (r1.liste_produits[j].Nom)
                                            {
                                                case "TVTLA1V":
                                                case "TVTLA1-EPLV":
                                                case "TVTLA1-SN":
                                                case "TVTLA3-SN":
                                                case "TVTLA1W-SN":
                                                case "TVTLIPERS1":
                                                case "TVTLA1BU1":
                                                case "TVTLA1BU2":
                                                case "TVTLA1BU3":
                                                case "TVTLA1PRIX":
                                                case "TVTLAGFA":
                                                case "TVTLA1W":
                                                case "TVTLA1V/3":
                                                case "TVTLA1-SN/3":
                                                case "TVTLIPERS1/3":
                                                case "TVTLA1BU1/3":
                                                case "TVTLA1BU2/3":
                                                case "TVTLA1BU3/3":
                                                case "TVTLA1PRIX/3":
                                                case "TVTLAGFA/3":
                                                case "TVTLA1W/3":
                                                case "TVTLA DEMO/TEST NFR":
                                                    // lp is created only when the first product passes
                                                    // the filter. If nothing passes, the method returns
                                                    // null, not an empty list. Example: products "X" and
                                                    // "TVTLA1V " with brand 0 give a one-item list.
                                                    if (lp == null) lp = new List<Produit1>();
                                                    lp.Add(r1.liste_produits[j]);
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            switch (r1.liste_produits[j].Nom)
                                            {
                                                case "TVTLA 2":
                                                    if (lp == null) lp = new List<Produit1>();
                                                    lp.Add(r1.liste_produits[j]);
                                                    break;
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // With Flag set, no name is checked, so the result holds
                                        // every product that was returned, in service order.
                                        if (lp == null) lp = new List<Produit1>();
                                        lp.Add(r1.liste_produits[j]);

                                    }
                                }
                                return (lp);
                            }
                            else
                            {
                                AjouteDebug("chercheLicenses error1:" + r1.message);
                                return (null);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheLicenses error:" + e.Message.ToString());
            }
            AjouteDebug("chercheLicenses return null");
            return (null);
        }

        /// <summary>
        /// retourne la définition d'une table
        /// </summary>
        private TvtAngTable loadDefinitionsTable(myViewBag v, string name1)
        {
            // The definition is read from misc\Databases\ under mediasDir, using name1 plus the
            // .xml extension. The same name1 is also used to find the design file and the
            // rubriques.
            string name = mediasDir + "\\misc\\Databases\\" + name1 + ".xml";
            // f is created before the try block. An exception part-way through returns this partly
            // filled table, not null. Only a definition that is missing or has fewer than two
            // fields returns null.
            TvtAngTable f = new TvtAngTable();
            try
            {


                myXML n1 = new myXML();
                n1 = n1.loadMyXML(name);
                // A definition with fewer than two fields is treated as not found, the same as a
                // missing file.
                if (n1 == null || n1.fields == null || n1.fields.Count < 2)
                {
                    AjouteDebug("loadDefinitionsTable cannot find name=" + name);
                    return (null);
                }
                else
                {

                    // The record count is taken from the first field's records only, on the rule
                    // that every field has one value per record.
                    if (n1.fields[0].records == null)
                        f.recordsCount = 0;
                    else
                        f.recordsCount = n1.fields[0].records.Count;
                    f.typeVue = n1.typeVue;
                    f.title = n1.title;
                    f.previewDesignID = n1.previewDesignID;
                    f.param = n1.param2;
                    string pathName = "";

                    // When previewDesignID is 0, a design named after the table is looked for
                    // under designs. If it exists, preview is switched on by setting the id to 1,
                    // and design points to a same-named .xml under a fixed root. When the id is
                    // nonzero, previewDesign is a path relative to mediasDir, and its .emi
                    // extension is swapped to .xml for design.
                    if (n1.previewDesignID == 0)
                    {
                        pathName = mediasDir + "\\designs\\" + name1 + ".emi";
                        //on check si ca existe
                        if (System.IO.File.Exists(pathName))
                        {
                            f.previewDesignID = 1;
                            f.design = "c:\\braralin\\designs\\" + name1 + ".xml";
                        }
                    }
                    else
                    {
                        // With a nonzero id and an empty previewDesign, pathName stays empty. Both
                        // design and duration are then left at their defaults.
                        if (n1.previewDesign != "")
                        {
                            pathName = mediasDir + "\\" + n1.previewDesign;
                            f.design = "c:\\braralin\\" + n1.previewDesign;
                            f.design = f.design.Replace(".emi", ".xml");
                        }
                    }
                    // The duration is read from the design file. A parse failure is caught here,
                    // so it never discards the rest of the table definition.
                    int duration = 0;
                    try
                    {
                        //on rajoute la durée dans la cmpagne trouvé dans le design si il existe  en 1er position
                        if (pathName != "" && System.IO.File.Exists(pathName))
                        {


                            // The file is read whole, in the system default encoding, before the
                            // duration markers are searched.
                            System.IO.StreamReader file = new System.IO.StreamReader(pathName, Encoding.Default);
                            string value = file.ReadToEnd();
                            file.Close();
                            file.Dispose();
                            if (value != null && value != "")
                            {
                                // The duration is the text between the first "$PTE2," marker and
                                // the next carriage return. If that yields 0, the search repeats
                                // in the text after that line. Example: "$PTE2,0\r\n$PTE2,15\r"
                                // gives 0 first and then 15.
                                int index = value.IndexOf("$PTE2,");

                                // Check if the substring was found
                                if (index != -1)
                                {
                                    string durationS;
                                    // Use IndexOf to find the index
                                    string value1 = value.Substring(index + 6);
                                    // When no carriage return follows the marker, value is left
                                    // unchanged and duration stays 0. The second search then finds
                                    // the same marker and fails the same way.
                                    index = value1.IndexOf("\r");
                                    if (index != -1)
                                    {
                                        durationS = value1.Substring(0, index);
                                        value = value1.Substring(index + 1);
                                        duration = Int32.Parse(durationS);
                                    }
                                }
                                //sinon on cherche le 2eme
                                if (duration == 0)
                                {
                                    // This second search only reaches a new marker if the first
                                    // one was parsed; otherwise it repeats the first lookup.
                                    // Non-numeric text makes Int32.Parse throw into the catch
                                    // below.
                                    index = value.IndexOf("$PTE2,");

                                    // Check if the substring was found
                                    if (index != -1)
                                    {
                                        string durationS;
                                        // Use IndexOf to find the index
                                        string value1 = value.Substring(index + 6);
                                        index = value1.IndexOf("\r");
                                        if (index != -1)
                                        {
                                            durationS = value1.Substring(0, index);
                                            duration = Int32.Parse(durationS);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("loadDefinitionsTable Exception error:" + e.Message.ToString());

                    }
                    // When no marker is found, no positive value is parsed, or parsing fails, the
                    // duration defaults to 10.
                    if (duration == 0)
                        duration = 10;
                    f.Flags = n1.flag1;
                    f.rowHeight = n1.rowHeight;
                    f.maxWidth = n1.maxWidth;
                    f.duration = duration;
                    // Bits 1 to 65536 of flag2 map onto 17 booleans. They are only ever set to
                    // true and never cleared, so any unset bit keeps the TvtAngTable default.
                    // Example: a flag2 of 6 sets multicast and keepRatio.
                    if ((n1.flag2 & 1) != 0)
                        f.randomP = true;
                    if ((n1.flag2 & 2) != 0)
                        f.multicast = true;
                    if ((n1.flag2 & 4) != 0)
                        f.keepRatio = true;
                    if ((n1.flag2 & 8) != 0)
                        f.autoSave = true;
                    if ((n1.flag2 & 16) != 0)
                        f.bigThumbnails = true;
                    if ((n1.flag2 & 32) != 0)
                        f.stats = true;
                    if ((n1.flag2 & 64) != 0)
                        f.checkout = true;
                    // publicAccess is the only boolean taken from flag1 (bit 16) rather than
                    // flag2. flag1 is also copied whole into Flags above.
                    if ((n1.flag1 & 16) != 0)
                        f.publicAccess = true;
                    if ((n1.flag2 & 128) != 0)
                        f.thumbnail = true;
                    if ((n1.flag2 & 256) != 0)
                        f.lockedMode = true;
                    if ((n1.flag2 & 512) != 0)
                        f.fastModel = true;
                    if ((n1.flag2 & 1024) != 0)
                        f.setSoundLevel = true;
                    if ((n1.flag2 & 2048) != 0)
                        f.highResThumbnail = true;
                    if ((n1.flag2 & 4096) != 0)
                        f.plv = true;
                    if ((n1.flag2 & 8192) != 0)
                        f.setSynchro = true;
                    if ((n1.flag2 & 16384) != 0)
                        f.doNotShowDefaultModel = true;
                    if ((n1.flag2 & 32768) != 0)
                        f.downloadNonDisplayedElement = true;
                    if ((n1.flag2 & 65536) != 0)
                        f.multipleCells = true;
                    // Tables whose name starts with "veldania" (in any case) always hide the
                    // default model, whatever flag2 says. This runs after the bit checks, so it
                    // overrides them.
                    if (name1.ToLower().StartsWith("veldania"))
                    {
                        f.doNotShowDefaultModel = true;
                    }
                    f.soundLevel = n1.soundLevel;
                    f.synchroParams = n1.synchroParams;
                    f.screenType = n1.screenType;
                    f.screenWidth = n1.screenWidth;
                    f.screenHeight = n1.screenHeight;
                    f.canvaType = n1.canvaType;
                    f.backgroundColor = n1.backgroundColor;
                    f.weightList = n1.weightList;
                    f.tvtcond = n1.tvtcond;
                    f.theme = n1.theme;
                    f.themeId = n1.themeId;
                    f.specialType = n1.specialType;
                    f.specialTypeParameter = n1.specialTypeParameter;
                    //ajoute la derniere MAJ
                    if (System.IO.File.Exists(name))
                    {
                        // lastModified is the definition file's local last write time, formatted
                        // as day/month/year with 24-hour hours, minutes and seconds in fr-FR.
                        System.IO.FileInfo fii = new System.IO.FileInfo(name);
                        CultureInfo ci = new CultureInfo("fr-FR");
                        f.lastModified = fii.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", ci);
                    }

                    // Every field is copied in file order, including the first one. The stored
                    // obligatoire value becomes mandatory.
                    for (int j = 0; j < n1.fields.Count; j++)
                    {
                        TvtAngField f1 = new TvtAngField();
                        f1.name = n1.fields[j].name;
                        f1.type = n1.fields[j].type;
                        f1.notVisibleWEB = n1.fields[j].notVisibleWEB;
                        f1.notEditWEB = n1.fields[j].notEditWEB;
                        f1.hideColumnWEB = n1.fields[j].hideColumnWEB;
                        f1.heritage = n1.fields[j].heritage;
                        f1.mandatory = n1.fields[j].obligatoire;
                        f1.columnTitle = n1.fields[j].columnTitle;
                        f1.columnWidth = n1.fields[j].columnWidth;
                        f1.columnMinWidth = n1.fields[j].columnMinWidth;
                        f1.defaultValue = n1.fields[j].defaultValue;
                        //on definit si c'est un champ avec liste défilante
                        f1.numList = n1.fields[j].numList;
                        // A linked list table is normalised to a forward-slash path with every
                        // ".xml" removed. Example: Lists\Colors.xml becomes Lists/Colors.
                        // tableField is copied only when a table name is present.
                        if (n1.fields[j].tableName != "")
                        {

                            f1.tableName = n1.fields[j].tableName;
                            f1.tableName = f1.tableName.Replace('\\', '/');

                            f1.tableName = f1.tableName.Replace(".xml", "");
                            f1.tableField = n1.fields[j].tableField;
                        }
                        else
                        {
                            f1.tableName = "";
                        }
                        f.fields.Add(f1);
                    }
                    // Rubriques are loaded only when getCloud returns 1. getRubriques may set myBD
                    // through the ref parameter, and its canvaId then becomes selectedRubriques.
                    if (getCloud() == 1)
                    {

                        MediaItems myBD = null;
                        f.rubriqueLevels = getRubriques(v, name1 + ".xml", ref myBD);
                        if (myBD != null)
                        {
                            f.selectedRubriques = myBD.canvaId;
                        }
                        AjouteDebug("loadDefinitionsTable rubriques=" + f.rubriqueLevels + " selectedRubriques=" + f.selectedRubriques);
                    }
                }
            }

            catch (Exception e)
            {
                AjouteDebug("loadDefinitionsTable Exception error:" + e.Message.ToString());
            }
            return (f);
        }

        private void saveDefinitionsTableMasterDBKeywords(myViewBag v, string name, myXML res)
        {
            // name must start with mediasDir followed by \misc\. That prefix is removed by length
            // alone and never checked, so a shorter name throws and, with no try/catch here, the
            // exception reaches the caller.
            string vr = mediasDir + "\\misc\\";
            string nameR = name.Substring(vr.Length);
            // A databaseID of 0 means no database matched the relative name, and nothing is
            // changed.
            int databaseID = getIDFromName(v, nameR);

            AjouteDebug("!!!!! saveDefinitionsTableMasterDBKeywords nameForDB=" + nameR + " databaseID=" + databaseID);
            //masterDBKeywordsDeleteSQL
            if (databaseID != 0)
            {

                // The existing keywords are deleted before the new ones are parsed. If param2 is
                // empty or cannot be parsed into parameters, the database is left with no
                // keywords.
                v.myTVTHelper.TVT.tvtEVW.masterDBKeywordsDeleteSQL(databaseID);


                //on teste si on a des commandes
                if (res.param2 != null && res.param2 != "")
                {
                    AjouteDebug("saveDefinitionsTableMasterDBKeywords res.param2!=null");
                    // param2 is decoded from Base64 into UTF-8 text and parsed as
                    // TVTAwesomiumParams. Text that is not valid Base64 throws out of the method.
                    byte[] data1 = System.Convert.FromBase64String(res.param2);
                    string decodedString = System.Text.Encoding.UTF8.GetString(data1);
                    TVTAwesomiumParams tp = new TVTAwesomiumParams();
                    TVTAwesomiumParams gpa2 = tp.loadFromString(decodedString);
                    if (gpa2 == null)
                    {
                        AjouteDebug("saveDefinitionsTableMasterDBKeywords TVTAwesomiumParams error= " + tp.error);
                    }
                    else
                    {
                        AjouteDebug("saveDefinitionsTableMasterDBKeywords gpa2=" + SerializeObject(gpa2));
                        if (gpa2.command1 != "")
                        {
                            //on separe le tout
                            List<string> l = gpa2.command1.Split(',').ToList();
                            // command1 is split on commas. Each piece is inserted as-is, without
                            // trimming and including empty pieces. Example: "a,,b" inserts three
                            // rows, one of them empty.
                            if (l != null && l.Count > 0)
                            {
                                for (int i = 0; i < l.Count; i++)
                                {
                                    AjouteDebug("saveDefinitionsTableMasterDBKeywords keyword=" + l[i]);
                                    // Each keyword row carries the same databaseID, and the rows
                                    // are inserted one SQL call at a time in the order they appear
                                    // in command1.
                                    masterDBKeywords m = new masterDBKeywords();
                                    m.databaseID = databaseID;
                                    m.dbKeyword = l[i];
                                    //on ajoute
                                    v.myTVTHelper.TVT.tvtEVW.masterDBKeywordsInsertSQL(m);
                                }
                            }
                        }
                    }
                }

            }
        }
    }
}
