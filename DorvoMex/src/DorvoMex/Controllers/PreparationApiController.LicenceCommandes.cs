/*
 * Handles one authenticated POST action that picks an order or licence operation by the numeric
 * code tvtParams.com and carries it out against a remote licence server, mirroring licence
 * assignments into the local TVT licence item store. A request must first pass a right check and a
 * host and email allow-list; codes 0 to 19 and codes 20 to 39 have different rules for that list.
 * After that, the product catalogue is fetched once through chercheLicenses and shared with every
 * branch that turns type names into ids or ids into names. Read codes return LCommande lists built
 * from the server's XML, some with a generated PDF message on the first element. Write codes post
 * Base64-encoded XML of Commande1 or Licence1 objects, then update or delete matching local items,
 * and return null. Refusals, unmatched codes and caught exceptions all end in the same null
 * return, with the details left only in the AjouteDebug log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.Caching;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
    {
    public partial class PreparationApiController : ApiController
        {
        /// <summary>
        /// Only authenticated requests reach the body, and the method answers POST only, with the
        /// request body bound to TVTAwesomiumParams. A caller cannot tell a refusal, an unknown
        /// code, a finished write or a caught exception apart, because each of them comes back as
        /// null.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public IEnumerable<LCommande> getLCommandes(QuaviZo.sources.TVTAwesomiumParams tvtParams)
            {
            // Everything below runs inside this try. WebClient raises WebException on transport or
            // HTTP errors, and XmlSerializer throws on XML it cannot read. Either one jumps to the
            // catch at the bottom, which logs it and returns null. In a multi-step write, any
            // remote or local steps that already ran before the exception stay done.
            try
                {
                AjouteDebug("getLCommandes");
                if (tvtParams == null)
                    return null;
                // getViewBag(true) supplies the session context. mvb carries the signed-in user,
                // the logas email and myTVTHelper, which all later local-store calls go through,
                // so it must be non-null before any branch can run.
                myViewBag mvb = getViewBag(true);
                if (mvb == null)
                    return null;
                if (mvb.userEmail == "")
                    return null;
                // Index 41 of the signed-in user's rights array must be non-zero. A zero there
                // refuses every code, before the host and email checks are even looked at.
                if (mvb.tvtUser.R.rights[41] == 0)
                    return null;
                // Codes 0 to 19 need two things. The configured media URL must contain one of two
                // host names, and the signed-in user's email must equal one of four fixed
                // addresses, compared case-sensitively. An empty brace block means the request is
                // allowed to continue.
                if (tvtParams.com < 20)
                    {
                    // The configuration object is read from application state. Lower-casing
                    // mediasURL makes the host match case-insensitive. A missing configuration or
                    // a null mediasURL throws here, and the outer catch turns that into null.
                    var config = System.Web.HttpContext.Current.Application["Configuration"] as QuaviZo.sources.configuration;
                    string sURL = config.mediasURL.ToLower();

                    if (sURL.Contains("n6.hosting.example") || sURL.Contains("media.partner.example"))
                        {
                        }
                    else
                        return null;
                    if (mvb.tvtUser.email == "user1@cloud.example" || mvb.tvtUser.email == "contact@partner.example" ||
                        mvb.tvtUser.email == "user2@hosting.example" || mvb.tvtUser.email == "admin@hosting.example")
                        {
                        }
                    else
                        return null;
                    }
                else if (tvtParams.com < 40)
                    {
                    // Codes 20 to 39 accept only two host and user pairings. One host goes with
                    // one direct user. The other host goes with one account that must also be
                    // acting as one of four listed users through logasEmail. Any other pairing
                    // returns null, and so does every code of 40 or above.
                    var config = System.Web.HttpContext.Current.Application["Configuration"] as QuaviZo.sources.configuration;
                    string sURL = config.mediasURL.ToLower();
                    if (sURL.Contains("n6.hosting.example") && mvb.tvtUser.email == "user1@cloud.example")
                        {
                        }
                    else if (sURL.Contains("prod8.cloud.example") && mvb.tvtUser.email == "AD@cloud.example")
                        {
                        // The first comparison uses logasEmail exactly as stored. The other three
                        // lower-case it first, so only those three match regardless of letter
                        // case.
                        if (mvb.logasEmail == "user1@cloud.example" || mvb.logasEmail.ToLower() == "user3@cloud.example" ||
                            mvb.logasEmail.ToLower() == "user2@hosting.example" || mvb.logasEmail.ToLower() == "admin@hosting.example")
                            {
                            }
                        else
                            return null;
                        }
                    else
                        {
                        return null;
                        }

                    }
                else
                    return null;
                // This line is logged only after all gating has passed, so a request log without
                // it means the request was refused earlier.
                AjouteDebug("getLCommandes OK, com=" + tvtParams.com.ToString());



                // The catalogue holds products with a Nom and a ProduitId. Codes 26 and 28 use it
                // to turn a type name into an id, code 30 uses it to check an id, and
                // getTypeSFromType turns an id back into a name. If chercheLicenses fails, the
                // error is swallowed and the list stays null. Codes 26, 28 and 30 check for null
                // or empty before searching it, while the other branches pass it along as it is.
                List<QuaviZo.sources.Produit1> ListTypeLicenceFromJJServeur = null;
                try { ListTypeLicenceFromJJServeur = chercheLicenses(true).ToList(); }
                catch { }
                // Codes 0 to 6, 16, 21, 23 and 25 return data. Codes 26 to 33 perform writes and
                // then break. Code 24, and any value with no case, falls through to the final
                // null.
                switch (tvtParams.com)
                    {
                    // Codes 0, 1, 2 and 4 are passed straight to getLCommandes1, with the code
                    // itself as its third argument and the fixed number 1083. Code 21 and the
                    // lookup in code 29 call the same helper with 1051 instead.
                    case 0:
                    case 1:
                    case 2:
                    case 4:
                        {
                        return getLCommandes1(mvb, ListTypeLicenceFromJJServeur, tvtParams.com, 1083);
                        }
                    // Code 6 asks verifieCommandeDuMois for the current order, with false as its
                    // flag, and copies that order's id into tvtParams.var1 and its date into
                    // dateToString. It then loads the order's licences. The string returned by
                    // generePDFCommandes1 goes into the message of the first element. A null from
                    // either lookup returns null.
                    case 6:
                        {
                        string dateToString = "";
                        commandeDuMois clm = verifieCommandeDuMois(mvb, false);
                        if (clm == null)
                            return null;
                        tvtParams.var1 = clm.commandId;
                        dateToString = clm.datec;
                        List<LCommande> commandes = retourneLicencesDeCommande(mvb, ListTypeLicenceFromJJServeur, tvtParams.var1);
                        if (commandes == null)
                            return null;
                        commandes[0].message = generePDFCommandes1(mvb, commandes, ListTypeLicenceFromJJServeur, dateToString);
                        return commandes;
                        }
                    // Code 16 passes true to both verifieCommandeDuMois and generePDFCommandes1,
                    // and it does not return null when data is missing. If there is no current
                    // order, or the order has no licences, it still builds the PDF over one blank
                    // LCommande, with dateToString left empty.
                    case 16:
                        {
                        List<LCommande> commandes = null;
                        string dateToString = "";
                        AjouteDebug("16-1");
                        commandeDuMois clm = verifieCommandeDuMois(mvb, true);
                        if (clm != null)
                            {
                            AjouteDebug("16-2");
                            tvtParams.var1 = clm.commandId;
                            dateToString = clm.datec;
                            commandes = retourneLicencesDeCommande(mvb, ListTypeLicenceFromJJServeur, tvtParams.var1);
                            if (commandes != null)
                                {
                                AjouteDebug("16-3");
                                commandes[0].message = generePDFCommandes1(mvb, commandes, ListTypeLicenceFromJJServeur, dateToString, true);
                                return commandes;
                                }
                            }

                        // Every path that reaches this point has commandes equal to null, because
                        // a non-null list returned at the step above. So the placeholder list with
                        // one blank element is built every time this line is reached.
                        if (commandes == null)
                            {
                            AjouteDebug("16-4");
                            commandes = new List<LCommande>();
                            LCommande lc = new LCommande();
                            commandes.Add(lc);
                            }
                        AjouteDebug("16-5");
                        commandes[0].message = generePDFCommandes1(mvb, commandes, ListTypeLicenceFromJJServeur, dateToString, true);
                        return commandes;
                        }
                    // Code 3 returns the licences of the order whose id is in var1. An id of zero
                    // is refused before any remote call is made.
                    case 3:
                        {
                        if (tvtParams.var1 == 0)
                            return null;
                        List<LCommande> listcommandes2 = retourneLicencesDeCommande(mvb, ListTypeLicenceFromJJServeur, tvtParams.var1);
                        return listcommandes2;
                        }
                    // Code 5 reads every order listed under the fixed number 1083. It then reads
                    // each order's licences and flattens all of them into a single LCommande.
                    case 5:
                        {
                        using (WebClient wc = new WebClient())
                            {
                            NameValueCollection postData = new NameValueCollection();
                            string idinstallateur =   "1083";
                            postData.Add("idinstallateur", idinstallateur);
                            // UploadValues sends postData as a form-encoded POST and returns the
                            // raw response bytes, which are decoded here as UTF-8 text.
                            byte[] buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/Commandes/LitCommandes", postData);
                            string myRet = System.Text.Encoding.UTF8.GetString(buffer);
                            // The reply text is deserialized as RetourLCommandes2, so every
                            // occurrence of RetourLCommandes1 in it is renamed first so that it
                            // matches the type being read. The replace works on the whole text,
                            // not just the root tag.
                            myRet = myRet.Replace("RetourLCommandes1", "RetourLCommandes2");


                            // The renamed text is turned back into bytes through
                            // StringToUTF8ByteArray before it is deserialized. The licence replies
                            // further down are read straight from the response bytes, with no
                            // rewrite.
                            MemoryStream stream = new MemoryStream(StringToUTF8ByteArray(myRet));
                            XmlSerializer ser = new XmlSerializer(typeof(RetourLCommandes2));
                            RetourLCommandes2 rc = (RetourLCommandes2)ser.Deserialize(stream);

                            // If liste_commandes is null or empty, the debug line in the else
                            // branch is logged and the case breaks, so the caller gets null.
                            List<QuaviZo.sources.Commande1> commandes = rc.liste_commandes;

                            if (commandes != null && commandes.Count > 0)
                                {
                                List<LCommande> lcommandes = new List<LCommande>();
                                // Only one LCommande is built. Its header comes from the first
                                // order, and its lics list collects the licences of all orders.
                                // For example, orders with 2, 0 and 4 licences give one element
                                // with 6 licences, headed by the data of the first order.
                                LCommande lcommande = new LCommande(commandes[0]);
                                lcommande.lics = new List<LLicence1>();
                                for (int i = 0; i < commandes.Count; i++)
                                    {
                                    // Each order costs one more POST to the licence-reading
                                    // endpoint, so N orders mean N+1 remote calls in total.
                                    using (WebClient wc1 = new WebClient())
                                        {
                                        postData = new NameValueCollection();
                                        postData.Add("idcommande", commandes[i].CommandeId.ToString());
                                        buffer = wc1.UploadValues("http://ns1.hosting.example/basetvt/Commandes/LitLicences", postData);

                                        stream = new MemoryStream(buffer);
                                        ser = new XmlSerializer(typeof(List<QuaviZo.sources.Licence1>));
                                        List<QuaviZo.sources.Licence1> licences = (List<QuaviZo.sources.Licence1>)ser.Deserialize(stream);

                                        if (licences != null && licences.Count > 0)
                                            {
                                            for (int j = 0; j < licences.Count; j++)
                                                {
                                                LLicence1 licence1 = new LLicence1(licences[j]);
                                                // The order's comment fills ScheduleLevel only when
                                                // the licence arrives with an empty level, so any
                                                // level already set on the server is kept.
                                                if (licence1.ScheduleLevel == "")
                                                    licence1.ScheduleLevel = commandes[i].Commentaires;
                                                licence1.Ref_Client = commandes[i].Ref_Client.Trim();
                                                // A licence with no numeric type gets the fixed name
                                                // TVTLA1Vs. Otherwise the catalogue is asked for the
                                                // name, and if it gives an empty name the number
                                                // itself is used. For example, type 7 with no
                                                // catalogue entry becomes the string 7.
                                                if (licences[j].Type == null)
                                                    licence1.sType = "TVTLA1Vs";
                                                else
                                                    {
                                                    licence1.sType = getTypeSFromType(ListTypeLicenceFromJJServeur, licences[j].Type.Value);
                                                    if (licence1.sType == "")
                                                        licence1.sType = licences[j].Type.ToString();
                                                    }
                                                // Every licence returned by this branch is marked
                                                // with status P, whatever its state on the server.
                                                licence1.sStatus = "P";
                                                // A missing purchase date is copied from the order's
                                                // Date_Achat_Licences and formatted as two-digit
                                                // day, month and four-digit year. If the order has
                                                // no date either, the field is left as it was.
                                                if (licence1.Date_Achat == "" || licence1.Date_Achat == null)
                                                    {
                                                    if (commandes[i].Date_Achat_Licences != null)
                                                        licence1.Date_Achat = commandes[i].Date_Achat_Licences.Value.ToString("dd/MM/yyyy");
                                                    }
                                                // Commentaires is overwritten from the order every
                                                // time, unlike ScheduleLevel, which is filled only
                                                // when it is empty.
                                                licence1.Commentaires = commandes[i].Commentaires;
                                                lcommande.lics.Add(licence1);
                                                }
                                            }
                                        }
                                    }

                                lcommandes.Add(lcommande);
                                return lcommandes;
                                }
                            else
                                AjouteDebug("getLCommandes r=null");
                            }
                        }
                        // This break is reached only when the server listed no orders, so the
                        // caller receives the final null.
                        break;
                    // Code 21 passes var1, not the code itself, as the third argument of
                    // getLCommandes1, together with 1051. The caller therefore picks the mode
                    // through var1.
                    case 21:
                        {
                        return getLCommandes1(mvb, ListTypeLicenceFromJJServeur, tvtParams.var1, 1051);
                        }
                    // Code 23 returns the licences of order var1 in the same way as code 3, but it
                    // has no zero check on var1.
                    case 23:
                        {
                        List<LCommande> commandes = retourneLicencesDeCommande(mvb, ListTypeLicenceFromJJServeur, tvtParams.var1);
                        return commandes;
                        }
                    // Code 24 does nothing. It breaks straight to the final null.
                    case 24:
                        {
                        }
                        break;
                    // Code 25 repeats the code 5 read with the fixed number 1051 instead of 1083.
                    // Unlike code 5, it writes no debug line when no orders come back.
                    case 25:
                        {
                        using (WebClient wc = new WebClient())
                            {
                            NameValueCollection postData = new NameValueCollection();
                            string idinstallateur = "1051";
                            postData.Add("idinstallateur", idinstallateur);
                            byte[] buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/Commandes/LitCommandes", postData);
                            string myRet = System.Text.Encoding.UTF8.GetString(buffer);
                            myRet = myRet.Replace("RetourLCommandes1", "RetourLCommandes2");


                            MemoryStream stream = new MemoryStream(StringToUTF8ByteArray(myRet));
                            XmlSerializer ser = new XmlSerializer(typeof(RetourLCommandes2));
                            RetourLCommandes2 rc = (RetourLCommandes2)ser.Deserialize(stream);

                            List<QuaviZo.sources.Commande1> commandes = rc.liste_commandes;

                            if (commandes != null && commandes.Count > 0)
                                {
                                List<LCommande> lcommandes = new List<LCommande>();
                                LCommande lcommande = new LCommande(commandes[0]);
                                lcommande.lics = new List<LLicence1>();
                                for (int i = 0; i < commandes.Count; i++)
                                    {
                                    using (WebClient wc1 = new WebClient())
                                        {
                                        postData = new NameValueCollection();
                                        postData.Add("idcommande", commandes[i].CommandeId.ToString());
                                        buffer = wc1.UploadValues("http://ns1.hosting.example/basetvt/Commandes/LitLicences", postData);

                                        stream = new MemoryStream(buffer);
                                        ser = new XmlSerializer(typeof(List<QuaviZo.sources.Licence1>));
                                        List<QuaviZo.sources.Licence1> licences = (List<QuaviZo.sources.Licence1>)ser.Deserialize(stream);

                                        if (licences != null && licences.Count > 0)
                                            {
                                            for (int j = 0; j < licences.Count; j++)
                                                {
                                                LLicence1 licence1 = new LLicence1(licences[j]);
                                                if (licence1.ScheduleLevel == "")
                                                    licence1.ScheduleLevel = commandes[i].Commentaires;
                                                licence1.Ref_Client = commandes[i].Ref_Client.Trim();
                                                if (licences[j].Type == null)
                                                    licence1.sType = "TVTLA1Vs";
                                                else
                                                    {
                                                    licence1.sType = getTypeSFromType(ListTypeLicenceFromJJServeur, licences[j].Type.Value);
                                                    if (licence1.sType == "")
                                                        licence1.sType = licences[j].Type.ToString();
                                                    }
                                                licence1.sStatus = "P";
                                                if (licence1.Date_Achat == "" || licence1.Date_Achat == null)
                                                    {
                                                    if (commandes[i].Date_Achat_Licences != null)
                                                        licence1.Date_Achat = commandes[i].Date_Achat_Licences.Value.ToString("dd/MM/yyyy");
                                                    }
                                                licence1.Commentaires = commandes[i].Commentaires;
                                                lcommande.lics.Add(licence1);
                                                }
                                            }
                                        }
                                    }

                                lcommandes.Add(lcommande);
                                return lcommandes;
                                }
                            }
                        }
                        break;
                    // Code 26 adds var4 new licences to the existing order var1. The type is
                    // looked up by the name in command2, the start date comes from command3, the
                    // expiry from command4, and param1 from command1.
                    case 26:        // création de licences dans une commande existante
                        {
                        string licType = tvtParams.command2;
                        // The value logged as nbre is var1, which here is the order id. The number
                        // of licences actually created is read from var4 further down.
                        AjouteDebug("getLCommandes create a licence for AD: type=" + licType + " ref_client=" +  tvtParams.command1 + " nbre=" + tvtParams.var1);
                        int id = 0;

                        // Only a positive order id continues. Zero or a negative value just logs
                        // that it cannot create, and nothing is sent.
                        if ( tvtParams.var1 > 0)
                        {
                            // The type name must equal a catalogue Nom exactly, letter case
                            // included, and the first match wins. If the catalogue is missing or
                            // empty, or no name matches, id stays 0 and the cannot-find-licence
                            // message is logged.
                            if (ListTypeLicenceFromJJServeur == null || ListTypeLicenceFromJJServeur.Count == 0)
                            {
                                AjouteDebug("getLCommandes cannot get licences from JJServer");
                            }
                            else
                                for (int i = 0; i < ListTypeLicenceFromJJServeur.Count; i++)
                                {
                                    if(ListTypeLicenceFromJJServeur[i].Nom == licType)
                                    {
                                        id = ListTypeLicenceFromJJServeur[i].ProduitId;
                                        break;
                                    }
                                }
                            if (id != 0)
                            {
                                AjouteDebug("getLCommandes PP1");
                                List<QuaviZo.sources.Commande1> lCommande = null;
                                byte[] buffer = null;
                                using (WebClient wc = new WebClient())
                                {
                                    AjouteDebug("getLCommandes com=3 id=" + tvtParams.var1);
                                    NameValueCollection postData = new NameValueCollection();
                                    postData.Add("idcommande", tvtParams.var1.ToString());
                                    // The order is read back first to confirm it exists. Only a
                                    // reply holding exactly one order goes on. An empty reply or
                                    // several orders create nothing.
                                    buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/Commandes/LitCommande", postData);

                                    MemoryStream stream = new MemoryStream(buffer);
                                    XmlSerializer ser = new XmlSerializer(typeof(List<QuaviZo.sources.Commande1>));
                                    lCommande = (List<QuaviZo.sources.Commande1>)ser.Deserialize(stream);
                                }

                                if (lCommande != null && lCommande.Count == 1)
                                {
                                    AjouteDebug("getLCommandes PP2");
                                    // Dates are parsed with the exact pattern dd/MM/yyyy under
                                    // fr-FR. The day and month therefore need two digits each, so
                                    // a day written without a leading zero fails to parse.
                                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                    // dtd already holds the current time, including the time of
                                    // day, before the parse runs. An unparsable or null command3
                                    // is only logged and this fallback is kept. The same applies
                                    // to dtf and command4 below.
                                    DateTime dtd = DateTime.Now;
                                    try
                                    {
                                        dtd = DateTime.ParseExact(tvtParams.command3, "dd/MM/yyyy", culture);

                                    }
                                    catch (Exception ex)
                                    {
                                        AjouteDebug("getLCommandes Exception error in date parse:" + ex.Message.ToString());
                                    }
                                    DateTime dtf = DateTime.Now;
                                    try
                                    {
                                        dtf = DateTime.ParseExact(tvtParams.command4, "dd/MM/yyyy", culture);

                                    }
                                    catch (Exception ex)
                                    {
                                        AjouteDebug("getLCommandes Exception error in date parse:" + ex.Message.ToString());
                                    }

                                    // Licences are posted one at a time, var4 in total. Zero or a
                                    // negative count creates none. A failure reply is only logged
                                    // and the loop carries on. An exception stops the loop, and
                                    // licences already created stay on the server.
                                    int nbre = tvtParams.var4;
                                    for (int k = 0; k < nbre; k++)
                                    {
                                        using (WebClient wc = new WebClient())
                                        {
                                            // Each new licence goes out with LicenceId 0 and an
                                            // empty Code. The order id comes from var1, and the
                                            // type from the catalogue id found above. The cloud
                                            // name and the fixed client, distributor and installer
                                            // numbers are the same values that code 30 writes.
                                            Licence1 lc = new Licence1();
                                            lc.LicenceId = 0;
                                            lc.Code = "";
                                            lc.CommandeId = tvtParams.var1;
                                            lc.ScheduleLevel = "";
                                            lc.ScheduleLevelId = 0;
                                            lc.Nom_Cloud = "prod8.cloud.example";
                                            lc.Type = id;
                                            lc.param2 = dtd.ToString("dd/MM/yyyy", culture);
                                            lc.Date_Expiration = dtf;
                                            lc.Nb_Licences = 1;
                                            lc.ClientBraraLinId = 4558;
                                            lc.DistributeurId = 9;
                                            lc.InstallateurId = 1051;
                                            lc.param1 = tvtParams.command1;
                                            // The licence is serialized by saveMyXMLToString,
                                            // encoded as UTF-8 and then Base64, and sent in the
                                            // objlicence field. Every licence write in this method
                                            // uses this encoding, and order writes use the
                                            // objcommande field.
                                            string ldoc = lc.saveMyXMLToString();
                                            byte[] val = System.Text.Encoding.UTF8.GetBytes(ldoc);
                                            string xml2 = Convert.ToBase64String(val);
                                            NameValueCollection postData = new NameValueCollection();
                                            postData.Add("objlicence", xml2);
                                            buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/ClientFinals/EnregLicence", postData);
                                            string ret = System.Text.Encoding.UTF8.GetString(buffer);
                                            ResultatJJ3 r = new ResultatJJ3();
                                            // loadFromString returns the parsed reply, or null
                                            // when there is no usable answer. The status echec is
                                            // compared case-sensitively, while ok is compared
                                            // after lower-casing. Any other status is ignored
                                            // without a log.
                                            r = r.loadFromString(ret);
                                            if (r == null)
                                            {
                                                AjouteDebug("no answer from licence server");
                                            }
                                            else
                                            {
                                                if (r.statut == "echec")
                                                {
                                                    AjouteDebug("échec!");
                                                }
                                                else if (r.statut.ToLower() == "ok")
                                                {
                                                    AjouteDebug("getLCommandes OK for creation license resultatJJ3=" + SerializeObject(r.licence));

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                AjouteDebug("getLCommandes cannot find licence " + tvtParams.command2);
                            }
                        }
                        else
                        {
                            AjouteDebug("getLCommandes cannot create " + tvtParams.var1 + " licences...");
                        }
                    }
                    break;
                // Code 27 deletes the licence whose id is in var1 from the server. It then removes
                // the matching local item from the schedule level the licence was assigned to.
                case 27:            // suppression d'une licence spécifiée
                    {
                        AjouteDebug("getLCommandes case 27: delete licence " + tvtParams.var1 );
                        using (WebClient wc = new WebClient())
                        {
                            NameValueCollection postData = new NameValueCollection();
                            postData.Add("idlicence", tvtParams.var1.ToString());
                            // The licence is read first, so that its owner can be checked before
                            // anything is deleted.
                            byte[] buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/ClientFinals/LitLicence", postData);
                            string myRet = System.Text.Encoding.UTF8.GetString(buffer);


                            MemoryStream stream = new MemoryStream(buffer);
                            XmlSerializer ser = new XmlSerializer(typeof(List<QuaviZo.sources.Licence1>));
                            List<QuaviZo.sources.Licence1> rc = (List<QuaviZo.sources.Licence1>)ser.Deserialize(stream);

                            if ( rc != null && rc.Count > 0)
                            {
                                AjouteDebug("getLCommandes licence found ClientBraraLinId=" + rc[0].ClientBraraLinId);
                                // Only a licence whose ClientBraraLinId is 4558 is deleted. That
                                // is the value codes 26 and 30 write on the licences they create.
                                // Any other owner just logs that the licence cannot be found.
                                if ( rc[0].ClientBraraLinId == 4558)
                                {
                                    AjouteDebug("licence à supprimer trouvée");

                                    using (WebClient wc2 = new WebClient())
                                    {
                                        NameValueCollection postData2 = new NameValueCollection();
                                        string idlicence = (tvtParams.var1).ToString();
                                        postData2.Add("idlicence", idlicence);
                                        // The server deletion runs first, and its reply is only
                                        // logged. The local cleanup below runs whatever that reply
                                        // says.
                                        byte[] buffer2 = wc2.UploadValues("http://ns1.hosting.example/basetvt/ClientFinals/SuppLicence", postData2);
                                        myRet = System.Text.Encoding.UTF8.GetString(buffer2);
                                        AjouteDebug("retour:" + myRet);
                                        // Local cleanup needs a non-null, non-zero schedule level
                                        // on the licence. The level's items are compared with the
                                        // licence code and with its dashed form, and only the
                                        // first match is deleted, by its compteur.
                                        if( rc[0].ScheduleLevelId != null)
                                        {
                                            int scheduleLevelId = rc[0].ScheduleLevelId.Value;
                                            AjouteDebug("ScheduleLevelId=" + scheduleLevelId);
                                            if (scheduleLevelId != 0)
                                            {
                                                List<TvtLicence> tvtlics = new List<TvtLicence>();
                                                var ldi = mvb.myTVTHelper.TVT.tvtEVW.getTVTLicenceItemList(scheduleLevelId);
                                                if (ldi !=  null && ldi.Count > 0 )
                                                {
                                                    AjouteDebug("TVTLicenceItem not null code="+rc[0].Code);
                                                    // convertToLicenceWithMinus gives the dashed
                                                    // spelling of the code. A local item may be stored
                                                    // under either spelling, so both are tried.
                                                    string refLicMinus = convertToLicenceWithMinus(rc[0].Code);
                                                    for (int i = 0; i < ldi.Count; i++)
                                                    {
                                                        AjouteDebug("compare " + ldi[i].name +" avec "+ rc[0].Code + " licn="+refLicMinus);
                                                        if (ldi[i].name == rc[0].Code ||  ldi[i].name == refLicMinus)
                                                        {
                                                            AjouteDebug("trouvé à supprimer licence");
                                                            mvb.myTVTHelper.TVT.tvtEVW.TVTLicenceItemDeleteSQL(ldi[i].compteur);
                                                            break;
                                                        }

                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    AjouteDebug("getLCommandes cannot find licence");
                                }
                            }

                        }
                    }
                    break;
                // Code 28 reassigns licence var1. It can change the type, move it to level var5,
                // set new start and expiry dates, and set param1 from command1. The server copy is
                // saved, and the local items are rebuilt to match.
                case 28: // Modifier une licence pour changer son type
                    {
                        // D'abord chercher la licence
                        // Modifier les valeurs
                        // Ré-enregistrer la licence

                        int id = 0;
                        string licType = "";
                        // If command2 is empty or matches no catalogue Nom, id stays 0 and licType
                        // stays empty. That 0 is still written into the licence Type further down.
                        if ( tvtParams.command2 != "")
                        {
                            if (ListTypeLicenceFromJJServeur == null || ListTypeLicenceFromJJServeur.Count == 0)
                            {
                                AjouteDebug("getLCommandes29 cannot get licences from JJServer");
                            }
                            else
                                for (int i = 0; i < ListTypeLicenceFromJJServeur.Count; i++)
                                {
                                    if (ListTypeLicenceFromJJServeur[i].Nom == tvtParams.command2)
                                    {
                                        id = ListTypeLicenceFromJJServeur[i].ProduitId;
                                        licType = tvtParams.command2;
                                        break;
                                    }
                                }
                        }
                        int lic = tvtParams.var1;
                        // A licence id of zero stops the branch before any lookup is made.
                        if (lic == 0)
                            return null;

                        int scheduleLevelId = tvtParams.var5;
                        // getFullScheduleLevelName builds the full level name as seen by the
                        // signed-in user. That name is written into the licence ScheduleLevel
                        // together with the numeric id.
                        string fullScheduleLevelName = mvb.myTVTHelper.getFullScheduleLevelName(mvb.tvtUser, scheduleLevelId);
                        AjouteDebug("getLCommandes28 scheduleLevelId=" + scheduleLevelId + " scheduleLevelName=" + fullScheduleLevelName);

                        // getLLicence1 with var1 and 4558 acts as a pre-check. If it returns null,
                        // the branch ends before any remote write or local deletion.
                        Licence1 lc = getLLicence1(tvtParams.var1, 4558);
                        if (lc ==  null)
                        {
                            AjouteDebug("getLCommandes28 lic=" + lic + " not found");
                            return null;
                        }
                        AjouteDebug("getLCommandes28 P1");
                        int newType = tvtParams.var5;
                        System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                        DateTime dtd = DateTime.Now;
                        try
                        {
                            dtd = DateTime.ParseExact(tvtParams.command3, "dd/MM/yyyy", culture);

                        }
                        catch (Exception ex)
                        {
                            AjouteDebug("getLCommandes28 Exception error in date parse:" + ex.Message.ToString());
                        }
                        DateTime dtf = DateTime.Now;
                        try
                        {
                            dtf = DateTime.ParseExact(tvtParams.command4, "dd/MM/yyyy", culture);

                        }
                        catch (Exception ex)
                        {
                            AjouteDebug("getLCommandes28 Exception error in date parse:" + ex.Message.ToString());
                        }

                        using (WebClient wc = new WebClient())
                        {
                            NameValueCollection postData = new NameValueCollection();
                            postData.Add("idlicence", lic.ToString());
                            // The licence is read again from the server. This copy is the one
                            // changed and saved below, so every field not set below keeps its
                            // server value.
                            byte[] buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/ClientFinals/LitLicence", postData);
                            string ret = System.Text.Encoding.UTF8.GetString(buffer);
                            AjouteDebug("licence for " + lic + " res=" + ret);

                            MemoryStream stream = new MemoryStream(buffer);
                            XmlSerializer ser = new XmlSerializer(typeof(List<QuaviZo.sources.Licence1>));
                            List<QuaviZo.sources.Licence1> licences = (List<QuaviZo.sources.Licence1>)ser.Deserialize(stream);
                            if (licences != null && licences.Count > 0)
                                {
                                // The code is trimmed before the local lookups. Every local item
                                // found under the trimmed code is deleted, and so is every item
                                // found under its dashed form below. Code 27, by contrast, removes
                                // only the first match.
                                string code1 = licences[0].Code.Trim();
                                AjouteDebug("getLCommandes28 licence rerceived current=" + licences[0].CommandeId + " code=" + code1);

                                // on supprime les anciennes et les nouvelles licences des BraraLin
                                var ldi = mvb.myTVTHelper.TVT.tvtEVW.getTVTLicenceItemListSQL(0, 1, code1);
                                if (ldi != null && ldi.Count > 0)
                                {
                                    for (int i = 0; i < ldi.Count; i++)
                                    {
                                        AjouteDebug("getLCommandes28 delete BraraLin licence licence " + ldi[i].compteur);
                                        mvb.myTVTHelper.TVT.tvtEVW.TVTLicenceItemDeleteSQL(ldi[i].compteur);
                                    }
                                }
                                string refLicMinus = convertToLicenceWithMinus(code1);
                                ldi = mvb.myTVTHelper.TVT.tvtEVW.getTVTLicenceItemListSQL(0, 1, refLicMinus);
                                if (ldi != null && ldi.Count > 0)
                                {
                                    for (int i = 0; i < ldi.Count; i++)
                                    {
                                        AjouteDebug("getLCommandes28 delete BraraLin licence licence " + ldi[i].compteur);
                                        mvb.myTVTHelper.TVT.tvtEVW.TVTLicenceItemDeleteSQL(ldi[i].compteur);
                                    }
                                }

                                // on modifie les champs ciblés
                                licences[0].Type = id;
                                // Only these fields change. DistributeurId and InstallateurId are
                                // filled with 9 and 1051 only when the server copy has them null.
                                licences[0].ScheduleLevel = fullScheduleLevelName;
                                licences[0].ScheduleLevelId = scheduleLevelId;
                                licences[0].param2 = dtd.ToString("dd/MM/yyyy", culture);
                                licences[0].Date_Expiration = dtf;
                                licences[0].param1 = tvtParams.command1;
                                if (licences[0].DistributeurId == null)
                                    licences[0].DistributeurId = 9;
                                if (licences[0].InstallateurId == null)
                                    licences[0].InstallateurId = 1051;


                                // on la renvoie au serveur de licences
                                using (WebClient wc2 = new WebClient())
                                {
                                    // The changed licence is posted back in the same Base64 XML
                                    // form. The reply is logged but not checked before the local
                                    // item is recreated.
                                    string xml = licences[0].saveMyXMLToString();
                                    byte[] val = System.Text.Encoding.UTF8.GetBytes(xml);
                                    string xml2 = Convert.ToBase64String(val);
                                    NameValueCollection postData2 = new NameValueCollection();
                                    postData2.Add("objlicence", xml2);
                                    buffer = wc2.UploadValues("http://ns1.hosting.example/basetvt/ClientFinals/EnregLicence", postData2);
                                    ret = System.Text.Encoding.UTF8.GetString(buffer);
                                    AjouteDebug("getLCommandes answer=" + ret);

                                    // The new local item takes the dashed form of the untrimmed
                                    // code and the parsed dates. It takes the licence count when
                                    // present, the type id and its catalogue name, the licence id
                                    // and the target level. faitArgument is called on it before it
                                    // is wrapped in a TVTLicence with the same level and passed to
                                    // TVTLicenceItemsUpdateAll.
                                    TVTLicenceItem newldi = new TVTLicenceItem();
                                    newldi.name = convertToLicenceWithMinus(licences[0].Code);
                                    newldi.dtStart = dtd;
                                    newldi.dtEnd = dtf;
                                    if (licences[0].Nb_Licences != null)
                                        newldi.nbreDiffs =  licences[0].Nb_Licences.Value;
                                    if (licences[0].Type != null)
                                    {
                                        newldi.type = licences[0].Type.Value;
                                        newldi.types = getTypeSFromType(ListTypeLicenceFromJJServeur, newldi.type);
                                    }
                                    newldi.licId = licences[0].LicenceId;
                                    newldi.level = scheduleLevelId;
                                    newldi.faitArgument();
                                    TVTLicence newlic = new TVTLicence();
                                    newlic.level = scheduleLevelId;
                                    newlic.ldi = new List<TVTLicenceItem>();
                                    newlic.ldi.Add(newldi);
                                    mvb.myTVTHelper.TVT.tvtEVW.TVTLicenceItemsUpdateAll(newlic);


                                }
                            }
                        }
                    }
                    break;
                // Code 29 gives the user whose id is in var1 a free licence. The licence is taken
                // from orders stamped by code 30, assigned to the user's starting level, and given
                // two years of validity from now.
                case 29:            // le user laisse un identifiant dans var1, on veut lui attribuer une licence
                    {

                        // d'abord on récupère le user 
                        AjouteDebug("getLCommandes29 user=" + tvtParams.var1);
                        // The target user is loaded from the local store by id. A missing user
                        // ends the branch with null.
                        var userS = mvb.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(tvtParams.var1);
                        if ( userS == null)
                        {
                            AjouteDebug("getLCommandes no User");
                            return null;
                        }
                        // An Admin value of zero means the user has no admin, so the distributor
                        // chain checked below cannot exist and the branch returns null.
                        if ( userS.Admin == 0)
                        {
                            AjouteDebug("getLCommandes no admin");
                            return null;
                        }
                        userS.putArgument();
                        // putArgument is called on the user before verifieSiUserEstAccessible
                        // checks that the signed-in session may act on that user.
                        if (!verifieSiUserEstAccessible(mvb, userS))
                        {
                            AjouteDebug("getLCommandes user no accessible");
                            return null;
                        }
                        // The check climbs two levels: from the user to its admin, then from that
                        // admin to its own admin. The top account's Name must equal Distributeurs,
                        // ignoring letter case.
                        var adminUser = mvb.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL((int)userS.Admin);
                        if (adminUser == null)
                        {
                            AjouteDebug("getLCommandes cannot admin user");
                            return null;
                        }
                        var headMasterUser = mvb.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL((int)adminUser.Admin);
                        if (headMasterUser == null)
                        {
                            AjouteDebug("getLCommandes cannot headMasterUser");
                            return null;
                        }
                        if (headMasterUser.Name.ToLower() != "Distributeurs".ToLower())
                        {
                            AjouteDebug("getLCommandes headMasterUser hasn't the good name "+ headMasterUser.Name);
                            return null;
                        }
                        // The level to assign is the target user's starting level. Its full name
                        // is resolved from the signed-in user's point of view, in the same way as
                        // in code 28.
                        int scheduleLevelId = userS.startingLevel;
                        string fullScheduleLevelName = mvb.myTVTHelper.getFullScheduleLevelName(mvb.tvtUser, scheduleLevelId);
                        AjouteDebug("getLCommandes scheduleLevelId=" + scheduleLevelId + " scheduleLevelName=" + fullScheduleLevelName);

                        // après on récupère la licence du distributeur admin
                        int lastLicenceId = 0;
                        // The pool of candidate licences comes from getLCommandes1, called with 2
                        // and 1051, the same arguments code 0 to 4 style reads use apart from the
                        // number.
                        List<LCommande> commandes = getLCommandes1(mvb, ListTypeLicenceFromJJServeur, 2, 1051);
                        if ( commandes != null && commandes.Count > 0)
                        {
                            for ( int i = 0; i < commandes.Count && lastLicenceId == 0; i++)
                            {
                                AjouteDebug("getLCommandes commandes[i].Commentaires=" + commandes[i].Commentaires);
                                // Only orders whose comment starts with the exact text that code
                                // 30 writes on the orders it creates are searched. Orders are
                                // taken in list order, and both loops stop as soon as an id is
                                // found.
                                if (commandes[i].Commentaires != null && commandes[i].Commentaires.StartsWith("Générée par webaccess"))
                                {
                                    AjouteDebug("getLCommandes trouvé1");
                                    if ( commandes[i].lics != null && commandes[i].lics.Count > 0)
                                    {
                                        AjouteDebug("getLCommandes trouvé2");
                                        // Inside a matching order, licences are scanned from last
                                        // to first. The first one with level id 0 and an empty
                                        // level name wins. For example, if indexes 1 and 3 of four
                                        // licences are free, index 3 is chosen.
                                        for(int j=commandes[i].lics.Count-1; j >= 0 && lastLicenceId == 0; j--)
                                        {
                                            if(commandes[i].lics[j].ScheduleLevelId == 0 && commandes[i].lics[j].ScheduleLevel == "")
                                            {
                                                AjouteDebug("getLCommandes trouvé3 " + commandes[i].lics[j].Code);
                                                lastLicenceId = commandes[i].lics[j].LicenceId;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        AjouteDebug("getLCommandes lastLicenceId=" + lastLicenceId);
                        // If no free licence is found, nothing is written and the branch ends with
                        // null.
                        if (lastLicenceId != 0)
                        {
                            using (WebClient wc = new WebClient())
                            {
                                NameValueCollection postData = new NameValueCollection();
                                postData.Add("idlicence", lastLicenceId.ToString());
                                byte[] buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/ClientFinals/LitLicence", postData);
                                string ret = System.Text.Encoding.UTF8.GetString(buffer);
                                AjouteDebug("licence for " + lastLicenceId + " res=" + ret);

                                MemoryStream stream = new MemoryStream(buffer);
                                XmlSerializer ser = new XmlSerializer(typeof(List<QuaviZo.sources.Licence1>));
                                List<QuaviZo.sources.Licence1> licences = (List<QuaviZo.sources.Licence1>)ser.Deserialize(stream);
                                if (licences != null && licences.Count > 0)
                                {
                                    AjouteDebug("getLCommandes licence rerceived current=" + licences[0].CommandeId);
                                    licences[0].ScheduleLevel = fullScheduleLevelName;
                                    licences[0].ScheduleLevelId = scheduleLevelId;
                                    DateTime dtd = DateTime.Now;
                                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                    licences[0].param2 = dtd.ToString("dd/MM/yyyy", culture);
                                    // The start date is now and the expiry is now plus two years.
                                    // AddYears moves a 29 February start to 28 February in the
                                    // expiry year.
                                    DateTime dtf = dtd.AddYears(2);
                                    licences[0].Date_Expiration = dtf ;

                                    using (WebClient wc2 = new WebClient())
                                    {
                                        string xml = licences[0].saveMyXMLToString();
                                        byte[] val = System.Text.Encoding.UTF8.GetBytes(xml);
                                        string xml2 = Convert.ToBase64String(val);
                                        NameValueCollection postData2 = new NameValueCollection();
                                        postData2.Add("objlicence", xml2);
                                        buffer = wc2.UploadValues("http://ns1.hosting.example/basetvt/ClientFinals/EnregLicence", postData2);
                                        ret = System.Text.Encoding.UTF8.GetString(buffer);
                                        AjouteDebug("getLCommandes answer=" + ret);

                                        TVTLicenceItem ldi = new TVTLicenceItem();
                                        ldi.name = convertToLicenceWithMinus(licences[0].Code);
                                        // tvtParams.command2 is overwritten with the dashed name
                                        // of the assigned licence, on the same request object the
                                        // caller passed in.
                                        tvtParams.command2 = ldi.name;
                                        ldi.dtStart =  dtd;
                                        ldi.dtEnd =  dtf ;
                                        if ( licences[0].Nb_Licences != null)
                                            ldi.nbreDiffs = licences[0].Nb_Licences.Value;
                                        if (licences[0].Type != null)
                                        {
                                            ldi.type = licences[0].Type.Value;
                                            ldi.types = getTypeSFromType(ListTypeLicenceFromJJServeur, ldi.type);
                                        }
                                        ldi.licId = licences[0].LicenceId;
                                        ldi.level = scheduleLevelId;
                                        ldi.faitArgument();
                                        TVTLicence lic = new TVTLicence();
                                        lic.level = scheduleLevelId;
                                        lic.ldi = new List<TVTLicenceItem>();
                                        lic.ldi.Add(ldi);
                                        mvb.myTVTHelper.TVT.tvtEVW.TVTLicenceItemsUpdateAll(lic);
                                    }

                                }
                            }
                        }


                    }
                    break;
                // Code 30 creates a new order on the server, then creates var1 licences of the
                // product given by the id in command2, all starting on the date in command3.
                case 30:        // Création d'une commande avec 1 ou x licences
                    {
                        string licType = tvtParams.command2;
                        int productId=0 ;
                        // command2 must be a numeric product id. A non-numeric value leaves
                        // productId at 0, which matches nothing and ends in the
                        // cannot-find-licence log. licType is only used in log text.
                        try { productId = Int32.Parse(tvtParams.command2); }
                        catch { }
                        AjouteDebug("getLCommandes create a command for AD: type=" + licType + " ref_client=" + tvtParams.command1 + " nbre=" + tvtParams.var1);
                        int id = 0;
 
                        if (tvtParams.var1 > 0)
                        {
                            if (ListTypeLicenceFromJJServeur == null || ListTypeLicenceFromJJServeur.Count == 0)
                            {
                                AjouteDebug("getLCommandes cannot get licences from JJServer");
                            }
                            else
                                for (int i = 0; i < ListTypeLicenceFromJJServeur.Count; i++)
                                {
                                    // The catalogue is searched by ProduitId. id therefore ends up
                                    // equal to productId only when the catalogue lists that
                                    // product, and stays 0 otherwise.
                                    if (ListTypeLicenceFromJJServeur[i].ProduitId == productId)
                                    {
                                        id = ListTypeLicenceFromJJServeur[i].ProduitId;
                                        break;
                                    }
                                }
                            if (id != 0)
                            {
                                AjouteDebug("getLCommandes P1");
                                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                DateTime dtd = DateTime.Now;
                                try
                                {
                                    dtd = DateTime.ParseExact(tvtParams.command3, "dd/MM/yyyy", culture);

                                }
                                catch (Exception ex)
                                {
                                    AjouteDebug("getLCommandes Exception error in date parse:" + ex.Message.ToString());
                                }
                                // The billing date is one month after the start and the payment
                                // date two months after it. AddMonths clamps to the end of a
                                // month, so a 31 January start gives 28 or 29 February, and then
                                // 28 or 29 March rather than 31 March.
                                DateTime dtd1 = dtd.AddMonths(1);
                                DateTime dtd2 = dtd1.AddMonths(1);
                                
                                
                                // paie le mois suivant, contrôle dans 2 mois

                                int commandId = 0;
                                // The order is built from fixed values plus the client reference
                                // from command1 and the start date. Its Commentaires text is
                                // exactly the prefix code 29 looks for when it hunts for free
                                // licences.
                                using (WebClient wc = new WebClient())
                                {
                                    Commande1 cm = new Commande1();
                                    cm.CommandeId = 0;
                                    cm.Ref_Client = tvtParams.command1;
                                    cm.DistributeurId = 9;
                                    cm.InstallateurId = 1051;
                                    cm.ClientFinalId = 4558;
                                    cm.ProduitId = 1006;
                                    cm.Licence = "malicence en texte=inutile";
                                    cm.Date_Achat_Licences = dtd;
                                    cm.Nb_Licences = 1;
                                    cm.Type_Materiel = "JJ me demande de mettre qq chose";
                                    cm.Nb_diffuseurs = 1;
                                    cm.Commentaires = "Générée par webaccess";
                                    cm.Fin_Abonnement_Flag = 10;
                                    cm.Fin_Maintenance_Flag = 15;
                                    cm.Fin_Garantie_Flag = 20;
                                    cm.Date_Facturation = dtd1;
                                    cm.Date_Payement = dtd2;
                                    cm.statut = 42;
                                    cm.var1 = 0;
                                    cm.var2 = 0;
                                    cm.var3 = 0;
                                    cm.param1 = "gre1";
                                    cm.param2 = "gre2";
                                    cm.param3 = "gre3";
                                    string ldoc = cm.saveMyXMLToString();
                                    byte[] val = System.Text.Encoding.UTF8.GetBytes(ldoc);
                                    string xml2 = Convert.ToBase64String(val);
                                    NameValueCollection postData = new NameValueCollection();
                                    postData.Add("objcommande", xml2);
                                    byte[] buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/Commandes/EnregCommande", postData);
                                    string ret = System.Text.Encoding.UTF8.GetString(buffer);
                                    AjouteDebug("ADCreateCommand str=" + ret);
                                    ResultatJJ3 r = new ResultatJJ3();
                                    r = r.loadFromString(ret);
                                    // Only an ok reply gives a non-zero commandId. Any other
                                    // reply, or no reply at all, skips the licence creation below.
                                    if (r != null && r.statut.ToLower() == "ok")
                                    {
                                        commandId = r.commande.CommandeId;
                                        AjouteDebug("ADCreateCommand commandId=" + commandId);
                                    }
                                }
                                if ( commandId != 0)
                                {
                                    AjouteDebug("getLCommandes P2");
                                    // maintenant correspond à l'expiration d'une licence.
                                    // 1 an plus 1 mois après le dtd
                                    DateTime dtf = dtd;
                                    int month = dtf.Month;
                                    int year = dtf.Year;
                                    // The expiry is the last day of the start month, one year
                                    // later. For example, a start on 15 March of year Y goes to 1
                                    // March, then 1 March of Y+1, then 1 April of Y+1, and finally
                                    // 31 March of Y+1.
                                    dtf = new DateTime(year, month, 1);
                                    dtf = dtf.AddYears(1);
                                    dtf = dtf.AddMonths(1);
                                    dtf = dtf.AddDays(-1);

                                    // var1 licences are created one by one, using the same pattern
                                    // and error handling as code 26. They are attached to the new
                                    // order's id, and param1 is not set.
                                    int nbre = tvtParams.var1;
                                    for (int k = 0; k < nbre; k++)
                                    {
                                        using (WebClient wc = new WebClient())
                                        {
                                            Licence1 lc = new Licence1();
                                            lc.LicenceId = 0;
                                            lc.Code = "";
                                            lc.CommandeId = commandId;
                                            lc.ScheduleLevel = "";
                                            lc.ScheduleLevelId = 0;
                                            lc.Nom_Cloud = "prod8.cloud.example";
                                            lc.Type = id;
                                            lc.param2 = dtd.ToString("dd/MM/yyyy", culture);
                                            lc.Date_Expiration = dtf;
                                            lc.Nb_Licences = 1;
                                            lc.ClientBraraLinId = 4558;
                                            lc.DistributeurId = 9;
                                            lc.InstallateurId = 1051;
                                            string ldoc = lc.saveMyXMLToString();
                                            byte[] val = System.Text.Encoding.UTF8.GetBytes(ldoc);
                                            string xml2 = Convert.ToBase64String(val);
                                            NameValueCollection postData = new NameValueCollection();
                                            postData.Add("objlicence", xml2);
                                            byte[] buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/ClientFinals/EnregLicence", postData);
                                            string ret = System.Text.Encoding.UTF8.GetString(buffer);
                                            ResultatJJ3 r = new ResultatJJ3();
                                            r = r.loadFromString(ret);
                                            if (r == null)
                                            {
                                                AjouteDebug("no answer from licence server");
                                            }
                                            else
                                            {
                                                if (r.statut == "echec")
                                                {
                                                    AjouteDebug("échec!");
                                                }
                                                else if (r.statut.ToLower() == "ok")
                                                {
                                                    AjouteDebug("getLCommandes OK for creation license resultatJJ3=" + SerializeObject(r.licence));

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                AjouteDebug("getLCommandes cannot find licence " + tvtParams.command2);
                            }
                        }
                        else
                        {
                            AjouteDebug("getLCommandes cannot create " + tvtParams.var1 + " licences...");
                        }

                    }
                    break;
                // Code 31 asks the server to delete order var1 and logs the reply. No local
                // licence items are touched, and licType is not used.
                case 31:
                    {

                        string licType = tvtParams.command2;
                        AjouteDebug("getLCommandes delete command id=" + tvtParams.var1);

                        using (WebClient wc = new WebClient())
                        {
                            NameValueCollection postData = new NameValueCollection();
                            string idlcommande = (tvtParams.var1).ToString();
                            postData.Add("idcommande", idlcommande);
                            byte[] buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/Commandes/SuppCommande", postData);
                            string myRet = System.Text.Encoding.UTF8.GetString(buffer);
                            AjouteDebug("supprime commande str=" + myRet);
                        }
                    }
                    break;
                case 32:
                    {
                        // The code in command1 is trimmed and all dashes are removed before the
                        // lookup. For example, ABCD-1234 becomes ABCD1234.
                        string code = tvtParams.command1;
                        code = code.Trim();
                        string newCode = code.Replace("-", "");
                        QuaviZo.sources.TVTLicenceItem newldi = new QuaviZo.sources.TVTLicenceItem();
                        AjouteDebug("getLCommandes32 " + newCode);
                        using (WebClient wc = new WebClient())
                        {
                            NameValueCollection postData = new NameValueCollection();
                            postData.Add("codelicence", newCode);
                            // This lookup finds the licence by its code, not by id. It uses a
                            // different reading endpoint from the one the id-based reads use.
                            byte[] buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/ClientFinals/LitLicence2", postData);
                            string ret = System.Text.Encoding.UTF8.GetString(buffer);
                            AjouteDebug("getLCommandes32 for " + newCode + " res=" + ret);

                            MemoryStream stream = new MemoryStream(buffer);
                            XmlSerializer ser = new XmlSerializer(typeof(List<QuaviZo.sources.Licence1>));
                            List<QuaviZo.sources.Licence1> licences = (List<QuaviZo.sources.Licence1>)ser.Deserialize(stream);
                            if (licences != null && licences.Count > 0)
                            {
                                AjouteDebug("getLCommandes32 licence found");
                                Licence1 l = licences[0];
                                // Clearing both the level name and the level id unassigns the
                                // licence on the server, so the search in code 29 can hand it out
                                // again.
                                l.ScheduleLevel = "";
                                l.ScheduleLevelId = 0;
                                using (WebClient wc2 = new WebClient())
                                {
                                    string xml = l.saveMyXMLToString();
                                    byte[] val = System.Text.Encoding.UTF8.GetBytes(xml);
                                    string xml2 = Convert.ToBase64String(val);
                                    NameValueCollection postData2 = new NameValueCollection();
                                    postData2.Add("objlicence", xml2);
                                    buffer = wc2.UploadValues("http://ns1.hosting.example/basetvt/ClientFinals/EnregLicence", postData2);
                                    ret = System.Text.Encoding.UTF8.GetString(buffer);
                                    AjouteDebug("getLCommandes32 sret final=" + ret);
                                    // The local item is deleted by the counter in var1, which in
                                    // this code is a local item counter rather than a licence id.
                                    // This runs only after the server copy was found and re-saved.
                                    mvb.myTVTHelper.TVT.tvtEVW.TVTLicenceItemDeleteSQL(tvtParams.var1);
                                }

                            }
                        }
                    }
                    break;
                // Code 33 changes the client reference and the purchase date of order var1. Both
                // command1 and command2 must be non-empty, and the order must come back as exactly
                // one.
                case 33:
                    {
                        if (tvtParams.command1 != "" && tvtParams.command2 != "" )
                        {
                            AjouteDebug("getLCommandes33");
                            List<QuaviZo.sources.Commande1> commandes = null;
                            byte[] buffer = null;
                            using (WebClient wc = new WebClient())
                            {
                                AjouteDebug("getLCommandes com=3 id=" + tvtParams.var1);
                                NameValueCollection postData = new NameValueCollection();
                                postData.Add("idcommande", tvtParams.var1.ToString());
                                buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/Commandes/LitCommande", postData);

                                MemoryStream stream = new MemoryStream(buffer);
                                XmlSerializer ser = new XmlSerializer(typeof(List<QuaviZo.sources.Commande1>));
                                commandes = (List<QuaviZo.sources.Commande1>)ser.Deserialize(stream);
                            }

                            if (commandes != null && commandes.Count == 1)
                            {
                                Commande1 c = commandes[0];
                                c.Ref_Client = tvtParams.command1;
                                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                DateTime dtd = DateTime.Now;
                                try
                                {
                                    // Date_Achat_Licences is set only when command2 parses as
                                    // dd/MM/yyyy. With a bad date, the stored purchase date is
                                    // kept, but the new client reference is still saved.
                                    dtd = DateTime.ParseExact(tvtParams.command2, "dd/MM/yyyy", culture);
                                    c.Date_Achat_Licences = dtd;

                                }
                                catch (Exception ex)
                                {
                                    AjouteDebug("getLCommandes Exception error in date parse:" + ex.Message.ToString());
                                }
                                using (WebClient wc = new WebClient())
                                {
                                    string xml = c.saveMyXMLToString();
                                    AjouteDebug("getLCommandes33 commande=" + xml);
                                    byte[] val = System.Text.Encoding.UTF8.GetBytes(xml);
                                    string xml2 = Convert.ToBase64String(val);
                                    NameValueCollection postData2 = new NameValueCollection();
                                    postData2.Add("objcommande", xml2);
                                    // The updated order is posted in the same Base64 XML form used
                                    // when orders are created. The server's reply is not read.
                                    buffer = wc.UploadValues("http://ns1.hosting.example/basetvt/Commandes/EnregCommande", postData2);
                                }
                            }


                        }
                    }
                    break;

                }
                }
            catch (Exception ex)
                {
                // Any exception thrown in the branches ends here. Only its message is logged, and
                // control falls through to the shared null return.
                AjouteDebug("getLCommandes Exception error:" + ex.Message.ToString());
                }
            // This return is reached by every write branch, every refused or unknown code and
            // every caught exception, so null carries no detail about which of these happened.
            return null;
            }

    }
}
