/*
 * Handles several maintenance and server-to-server commands for a media and playlist system inside
 * an ASP.NET Web API controller. commandFromOtherCloud checks that the caller is one fixed service
 * account, then sends the request by var1 to one of three handlers: map box registration, saving a
 * base64 XML file under misc, or listing child medias. Each handler reports its status in command1
 * of the same TELREVEXAwesomiumParams object it returns. Other methods copy a playlist database
 * XML into a new media item, find or create a client record on a remote HTTP service, copy rights
 * slots from a master user to its child users, summarise pending publication tasks and logs, and
 * serve per-media legal parameter XML. Most of them share the mediasDir and BraraLinDir paths and
 * the mapBoxLock object, and most failures are logged through AjouteDebug and turned into a
 * sentinel value rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using DorvoMex.Models;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Controllers;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.IdentityModel.Tokens;
using System.IO;
using System.Data;
using System.Globalization;

using ExchangeService = Microsoft.Exchange.WebServices.Data.ExchangeService;
using System.Web;
using Newtonsoft.Json;

using Microsoft.SharePoint.Client;

using System.Security.Policy;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Resources;
using System.Net.Http;
using System.Web.Http.Results;
using System.Net.Mail;
using HttpGetAttribute = System.Web.Http.HttpGetAttribute;
using HttpPostAttribute = System.Web.Http.HttpPostAttribute;
using System.Collections;
using System.Linq.Expressions;
using File = System.IO.File;
using Directory = System.IO.Directory;
using Formatting = Newtonsoft.Json.Formatting;
using Task = System.Threading.Tasks.Task;


namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {

        /// <summary>
        /// Copies a playlist's database XML into a new playlist at level. It finds the source
        /// through getFullMediaItemName1 and loads it from under mediasDir\misc\Databases. It then
        /// creates a type-5 directory item and a MediaItems row named masterDb.xml, and saves the
        /// loaded XML at the new item's path. It returns the new item's compteur, or 0 when the
        /// source path is empty, the XML is unusable, creation returns null, or anything throws.
        /// </summary>
        int createPlaylistFromOtherPlaylist(myViewBag v, int fromId, int level, string name)
        {
            try
            {
                // A null path and an empty path are both treated as an unknown source id.
                string from = getFullMediaItemName1(v, fromId, "");
                if (from == null || from=="")
                {
                    AjouteDebug("createPlaylistFromOtherPlaylist rootname emty for id=" + fromId);
                    return 0;
                }
                string fromName = mediasDir + "\\misc\\Databases\\" + from;
                // Trailing backslashes are trimmed so the path names a file rather than a folder;
                // for example a root name "a\b\" gives "...\Databases\a\b".
                fromName = fromName.TrimEnd(new Char[] { '\\' });
                AjouteDebug("createPlaylistFromOtherPlaylist origName=" + fromName+" rootName="+from);

                myXML po = new myXML();
                po = po.loadMyXML(fromName);
                // A database with fewer than two fields is treated as unusable, and nothing is
                // created.
                if (po == null || po.fields == null || po.fields.Count < 2)
                {
                    AjouteDebug("createPlaylistFromOtherPlaylist cannot load masterdb.xml");
                    return 0;
                }
                // The id returned for the new directory is passed to createMediaItems together
                // with the company id and the current user's email. The returned row's compteur is
                // the id this method reports.
                int newplayListId = v.myTELREVEXHelper.createMediaItemsDirectory(level, 5, name, true);
                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(newplayListId, 5, 0, v.myTELREVEXHelper.TELREVEX.myCompanyID, name, "masterDb.xml", 0, 0, v.telrevexUser.email);
                if (mi != null)
                {
                    string toName;
                    // from is reused here to hold the new item's relative path, which is built the
                    // same way as the source path.
                    from = getFullMediaItemName1(v, mi.compteur, "");
                    toName = mediasDir + "\\misc\\Databases\\" + from;
                    toName = toName.TrimEnd(new Char[] { '\\' });
                    AjouteDebug("createPlaylistFromOtherPlaylist emergency databaseName=" + toName + " rootName=" + from);
                    // Every folder on the target path is created before the save, because the new
                    // item's folder does not exist yet.
                    creeTousDirectory(toName);
                    po.saveMyXML(toName, false, false);
                    // A save error is only logged. The new id is still returned even though the
                    // file may not have been written.
                    if (po.error != "")
                    {
                        AjouteDebug("createPlaylistFromOtherPlaylist !!!! saveMyXMLP2 for " + toName + " Error=" + po.error);
                    }
                    return mi.compteur;

                }

            }
            catch (Exception e)
            {
                AjouteDebug("createPlaylistFromOtherPlaylist Exception error1:" + e.Message);
            }
            return 0;

        }
        /// <summary>
        /// Replaces every occurrence of strFind in the rich edit document with strReplace. All
        /// matching ranges over the whole document are collected first with SearchOptions.None,
        /// meaning no case-sensitive or whole-word flags, and each range is then replaced in turn.
        /// </summary>
        void richEditDocumentServerReplace(DevExpress.XtraRichEdit.RichEditDocumentServer srv, String strFind, String strReplace)
        {
            DevExpress.XtraRichEdit.API.Native.Document doc = srv.Document;
            DevExpress.XtraRichEdit.API.Native.DocumentRange[] dr = doc.FindAll(strFind, DevExpress.XtraRichEdit.API.Native.SearchOptions.None, doc.Range);
            // A null result means there is nothing to replace, and the document is left unchanged.
            if (dr != null)
            {
                for (int i = 0; i < dr.Length; i++)
                {
                    doc.Replace(dr[i], strReplace);
                }
            }
        }
        /// <summary>
        /// Fills the contact fields of myslh according to mode, then downloads the remote client
        /// list. If a client has the same company name (ignoring case) and the same InstallateurId,
        /// its data is copied into myslh. Otherwise a new client is built from myslh and posted,
        /// and the record the service returns is copied back. Every failure is only logged; the
        /// caller sees the result only through changes to myslh.
        /// </summary>
        void creeJJClient(myViewBag v, ScheduleLevels myslh, int InstallateurId, String storeName, String cp, String town, String address, int mode)
        {
            if (true)
            {
                try
                {
                    // Mode 0 puts placeholder contact data next to the store name. Mode 1 also
                    // takes the given address, town, postal code and installer id. Any other mode
                    // leaves the fields of myslh as they were.
                    switch (mode)
                    {
                        case 0:
                            myslh.Societe = storeName;
                            myslh.clientMail = "manager@mediaco.example";
                            myslh.clientTel = "0600000000";
                            myslh.clientName = "DURAND";
                            myslh.clientPrenom = "Paul";
                            myslh.adresse = "A renseigner";
                            myslh.ville = "A renseigner";
                            myslh.codePostal = "57000";
                            myslh.pays = "France";
                            break;
                        case 1:
                            myslh.Societe = storeName;
                            myslh.clientMail = "todo@mediaco.example";
                            myslh.clientTel = "0000000000";
                            myslh.clientName = "todo";
                            myslh.clientPrenom = "todo";
                            myslh.adresse = address;
                            myslh.ville = town;
                            myslh.codePostal = cp;
                            myslh.pays = "France";
                            myslh.Integrateur = "Obnotec";
                            myslh.InstallateurId = InstallateurId;
                            break;
                    }
                    int foundId = 0;
                    using (var webClient = new System.Net.WebClient())
                    {
                        var values = new System.Collections.Specialized.NameValueCollection();
                        // An empty form is posted, and the response body is expected to be an XML
                        // list of ClientFinal1 records.
                        var response = webClient.UploadValues("http://ns1.crmpartner.example/basetvt/ClientFinals/LitClients", values);
                        MemoryStream mem = new MemoryStream(response);
                        
                        XmlSerializer serializer = new XmlSerializer(typeof(List<ClientFinal1>));
                        // If the body is not such XML, Deserialize throws and the outer catch ends
                        // the method, so no new client is created in that case.
                        List<ClientFinal1> cfs = (List<ClientFinal1>)serializer.Deserialize(mem);
                        if(cfs!=null && cfs.Count>0)
                        {
                            for(int i=0;i< cfs.Count;i++)
                            {
                                // Both the company name (compared ignoring case) and the installer
                                // id must match. The first matching entry wins.
                                if ((String.Compare(cfs[i].Societe, myslh.Societe, StringComparison.OrdinalIgnoreCase)==0) && InstallateurId== cfs[i].InstallateurId)
                                {
                                    foundId = cfs[i].ClientFinalId;
                                    ClientFinal1ToSL(v, cfs[i], myslh);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // An empty or null list only logs the raw body. foundId stays 0, so
                            // creation follows.
                            string str1 = Encoding.UTF8.GetString(response);
                            AjouteDebug("creeJJClient  ERROR! str1=" + str1);
                        }

                    }
                    // 0 is the "not found" marker, so a remote client whose id really is 0 would
                    // also lead to creation.
                    if (foundId == 0)
                    {
                        AjouteDebug("creeJJClient il faut créer un nouveau client");
                        ClientFinal1 cf = new ClientFinal1();
                        SLToClientFinal1(v, myslh, cf);
                        using (var webClient = new System.Net.WebClient())
                        {
                            cf.DistributeurId = 9;
                            cf.InstallateurId = InstallateurId;
                            // The new client is serialized to XML, encoded as UTF-8 and then
                            // base64, so the whole record travels as the single objclient form
                            // field.
                            String str = cf.saveMyXMLToString();
                            var bytes = Encoding.UTF8.GetBytes(str);
                            var base64str = Convert.ToBase64String(bytes);

                            var values = new System.Collections.Specialized.NameValueCollection();
                            values.Add("objclient", base64str);
                            var response = webClient.UploadValues("http://ns1.crmpartner.example/basetvt/ClientFinals/EnregClient", values);
                            var responseStr = Encoding.UTF8.GetString(response);
                            ResultatJJ3 res = new ResultatJJ3();
                            // loadFromString replaces res with the parsed reply. A null result
                            // skips the copy back into myslh.
                            res=res.loadFromString(responseStr);
                            if(res!=null)
                            {
                                // "echec" is rejected with an exact comparison. Any other status
                                // is accepted only if it equals "ok" ignoring case.
                                if(res.statut!= "echec")
                                {
                                    if (res.statut.ToLower() == "ok")
                                    {
                                        AjouteDebug("creeJJClient nouveau client succes!!");
                                        // When the service returns id 0, the id is read from the
                                        // message text instead. Substring(i+3) skips "n°" and the
                                        // character after it, and the digits up to the next space
                                        // are parsed. For example "client n° 1234 créé" gives
                                        // 1234. If no space follows, or parsing fails, the id
                                        // stays 0 without error.
                                        if (res.client.ClientFinalId == 0)
                                        {
                                            AjouteDebug("creeJJClient id=0 message=" + res.message);
                                            int i = res.message.IndexOf("n°");
                                            if (i != -1)
                                            {
                                                String nbr = res.message.Substring(i+3);
                                                i = nbr.IndexOf(" ");
                                                if (i != -1)
                                                {
                                                    try
                                                    {
                                                        res.client.ClientFinalId = Int32.Parse(nbr.Substring(0,i));
                                                    }
                                                    catch
                                                    {

                                                    }
                                                    
                                                }
                                                AjouteDebug("creeJJClient trouvé "+res.client.ClientFinalId);
                                            }
                                        }
                                        // The returned client is copied into myslh whether or not
                                        // its id was recovered.
                                        ClientFinal1ToSL(v, res.client, myslh);
                                    }

                                }

                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("creeJJClient Exception error:" + e.Message);

                }
            }

        }
        /// <summary>
        /// Saves an XML file sent as a data URL. command3 holds the base64 payload and command2 the
        /// file name under mediasDir\misc. command1 starts as "Unknown error", so input without the
        /// expected prefix returns that text and writes nothing. The result is wrapped in an
        /// already-completed task.
        /// </summary>
        private Task<TELREVEXAwesomiumParams> cFOCloud_SauveFichierDansMisc(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                telrevexParams.command1 = "Unknown error";
                if (telrevexParams.command3.StartsWith("data:application/xml;base64,") == true)
                {
                    // 28 is the length of the prefix "data:application/xml;base64,", so only the
                    // base64 part is decoded.
                    String enc64 = telrevexParams.command3.Substring(28);
                    var data = Convert.FromBase64String(enc64);
                    // The decoded bytes are read as UTF-8 text. File.CreateText writes them back
                    // as UTF-8 and replaces any existing file of that name.
                    enc64 = System.Text.Encoding.UTF8.GetString(data);
                    String dest = mediasDir + "\\misc\\" + telrevexParams.command2;
                    // sanitizeFilename is given the full path built from mediasDir and the
                    // caller's name, not just the name.
                    dest = sanitizeFilename(dest);
                    StreamWriter sw = File.CreateText(dest);
                    sw.Write(enc64);
                    sw.Close();
                    telrevexParams.command1 = "OK";
                }


            }
            catch (Exception e)
            {
                AjouteDebug("cFOCloud_SauveFichierDansMisc Exception error:" + e.Message);
                // The exception message goes back to the caller in command1 as well as into the
                // log.
                telrevexParams.command1 = "Exception error:" + e.Message;
            }
            return Task.FromResult(telrevexParams);

        }
      
        /// <summary>
        /// Wraps one grMapBox as the only entry of a towns list, serializes it as indented JSON and
        /// posts it through sendJsonToAPIDEV. It returns "OK" on success; otherwise it returns the
        /// error text followed by the JSON that was sent.
        /// </summary>
        string sendJsonToAPIDEVHead(grMapBox mb)
        {
            grMapBoxForJsonHead gch = new grMapBoxForJsonHead();
            grMapBoxForJson grmb = new grMapBoxForJson();
            grmb.desc = "Paris";
            // The coordinate string is rewritten with a comma decimal separator before
            // double.Parse, which uses the current culture. For example "48.85" becomes "48,85";
            // the same applies to longitude on the next line.
            grmb.lat = double.Parse(mb.latitude.Replace(".", ","));
            grmb.lon = double.Parse(mb.longitude.Replace(".", ","));
            // zoom is kept as an integer in hundredths, and dividing by 100d gives the real value;
            // for example 1250 becomes 12.5.
            double zoom = mb.zoom/100d;
            grmb.z = zoom;
            grmb.resx = mb.resx;
            grmb.resy = mb.resy;
            grmb.guid = mb.guid;
            gch.towns.Add(grmb);
            string str = JsonConvert.SerializeObject(gch, Formatting.Indented);
            String res = sendJsonToAPIDEV(str);
            if (res != "OK")
            {
                res = res + " for json=" + str;
            }
            return res;
        }

        /// <summary>
        /// POSTs jsonDatas as JSON with fixed scraper and format headers, then reads the whole
        /// response as UTF-8. It returns "OK" only when the body contains the success marker. Any
        /// other body, and any exception (GetResponse throws WebException on an HTTP error status),
        /// is logged and returned as an "Error:" string that includes the JSON sent. It never
        /// throws.
        /// </summary>
        string sendJsonToAPIDEV(String jsonDatas)
        {
            String ret = "";
            try
            {

                AjouteDebug("sendJsonToAPIDEV for " + jsonDatas);
                var request = WebRequest.Create("https://api.dev.mediaco.example/scrap/items");
                request.ContentType = "application/json";
                request.Headers["scraper"] = "googlemaps";
                request.Headers[HttpRequestHeader.AcceptEncoding] = "UTF-8";
                request.Headers[HttpRequestHeader.ContentEncoding] = "UTF-8";
                request.Headers["x-li-format"] = "json";
                request.Method = "POST";
                // The body must be fully written and the request stream released before
                // GetResponse sends the request and waits for the reply.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(jsonDatas);
                    streamWriter.Flush();
                    streamWriter.Close();
                    streamWriter.Dispose();
                }
                
                    AjouteDebug("sendJsonToAPIDEV P1");
                    var response = request.GetResponse();
                    AjouteDebug("sendJsonToAPIDEV P2");
                    var responseStream = response.GetResponseStream();
                    StreamReader sr1 = new StreamReader(responseStream, Encoding.UTF8);
                    AjouteDebug("sendJsonToAPIDEV P3");
                    var content = sr1.ReadToEnd();
                    AjouteDebug("sendJsonToAPIDEV P4 content=" + content);
                    sr1.Close();

                    // The searched literal includes backslashes, so it matches the marker only as
                    // it appears inside a JSON-escaped string. Text like \"success\": true
                    // matches, while a plain {"success": true} body does not and is reported as an
                    // error.
                    if (content.Contains("\\\"success\\\": true"))
                    {
                    AjouteDebug("sendJsonToAPIDEV success");
                    }
                    else
                    {
                        ret = "Error: sendJsonToApiDev: receive error message:" + content + " for " + jsonDatas;
                        AjouteDebug(ret);
                        return ret;

                    }
            }
            catch (Exception e)
            {
                ret = "Error: sendJsonToApiDev:" + e.Message + " for " + jsonDatas;
                AjouteDebug(ret);
                return ret;

            }
            AjouteDebug("sendJsonToAPIDEV return OK");
            return "OK";

        }

        /// <summary>
        /// Returns, base64-encoded, all child medias of the media whose id is in var2. The access
        /// check only changes the log text, and processing goes on either way. If the item exists,
        /// the helper's child list is wrapped in serviceExchange and serialized; the result is put
        /// in command2 and command1 is set to "OK". A missing item or an exception is reported in
        /// command1.
        /// </summary>
        private Task<TELREVEXAwesomiumParams> cFOCloud_getAllChildMedias(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                int id = telrevexParams.var2;
                String name = getFullMediaItemName1(v, id, "");
                name = name.TrimEnd(new Char[] { '\\' });
                String org_name = name;

                // A null result from verifyIfUserCanAccessMedia means no access. Here it is logged
                // and processing continues.
                if (verifyIfUserCanAccessMedia(v, name, 5, false) == null)
                {
                    AjouteDebug("cFOCloud_getAllChildMedias: " + id + " name=" + name + "  not authorized but continue");

                }
                else
                {
                    AjouteDebug("cFOCloud_getAllChildMedias: " + id + " name=" + name + " authorized");
                }
                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                if (mi != null)
                {
                    serviceExchange se = new serviceExchange();
                    se.items = v.myTELREVEXHelper.getAllChildMedias(mi, null);
                    String return_Values1 = SerializeObject<serviceExchange>(se);
                    var bytes = Encoding.UTF8.GetBytes(return_Values1);
                    // The serialized text is UTF-8 encoded and then base64 encoded so it can
                    // travel in a plain string field.
                    telrevexParams.command2 = Convert.ToBase64String(bytes);
                    telrevexParams.command1 = "OK";
                }
                else
                {
                    telrevexParams.command1 = "Error: mi=null";
                }
            }
            catch (Exception e)
            {
                AjouteDebug("cFOCloud_getAllChildMedias Exception error:" + e.Message);
                telrevexParams.command1 = "Error:" + e.Message;

            }
            return Task.FromResult(telrevexParams);
        }
        /// <summary>
        /// Registers a map view request in the shared mapBoxEnregs.xml file. command2 and command3
        /// are latitude and longitude, var2 is zoom, var3 and var4 are resolution, and command4 and
        /// command5 are the cloud name and image guid. chercheMaxBox finds or creates the matching
        /// box, whose guid is returned in command2. Errors are collected and mailed once the lock
        /// is released. The method returns null when the file is missing or cannot be loaded.
        /// </summary>
        private async Task<TELREVEXAwesomiumParams> cFOCloud_EnregMapBox(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            String errorMsg = "";
            // The lock makes the load, change and write of the shared file one step across
            // concurrent requests. C# does not allow await inside a lock, so the mail is sent
            // after it.
            lock (mapBoxLock)
            {
                try
                {
                    telrevexParams.command1 = "EnregMapBox unknown error";
                    String EnregMapBoxFilename = BraraLinDir + "\\prive\\dotNET\\TELREVEXSchedulerScanner\\mapBoxEnregs.xml";
                    if (!File.Exists(EnregMapBoxFilename))
                    {
                        AjouteDebug("cFOCloud_EnregMapBox error1");
                        telrevexParams.command1 = "Serveur Not configurer for MapBoxEnregs";
                        // Returning null here means the dispatcher passes null to its caller.
                        // errorMsg is still empty, so no mail is sent for this case.
                        return null;
                    }
                    grMapBoxHead mb = new grMapBoxHead();
                    mb = mb.load(EnregMapBoxFilename);
                    if (mb == null)
                    {
                        AjouteDebug("cFOCloud_EnregMapBox error2");
                        telrevexParams.command1 = "Serveur Not configurer for MapBoxEnregs (1)";
                        return null;
                    }
                    grMapBox gr = new grMapBox();
                    gr.latitude = telrevexParams.command2;
                    gr.longitude = telrevexParams.command3;
                    gr.resx = telrevexParams.var3;
                    gr.resy = telrevexParams.var4;
                    gr.zoom = telrevexParams.var2;
                    grMapBoxClouds cl = new grMapBoxClouds();
                    cl.name = telrevexParams.command4;
                    cl.lastAsked = DateTime.Now;
                    cl.imageGuid = telrevexParams.command5;
                    gr.clouds.Add(cl);
                        // Passing true lets chercheMaxBox add a box if needed. A null result is
                        // treated as failure; otherwise resb.guid is the id given back.
                        grMapBox resb = mb.chercheMaxBox(gr, true);
                        if (resb == null)
                        {
                            AjouteDebug("cFOCloud_EnregMapBox: cannot create MapBoxEnreg" + SerializeObject<grMapBox>(gr));
                            telrevexParams.command1 = "cannot create MapBoxEnreg";
                            errorMsg += "cloud demand:" + SerializeObject<grMapBox>(gr) + "<br/>\n";
                            errorMsg += "cannot create MapBoxEnreg<br/>\n";
                        }
                        else
                        {
                            AjouteDebug("cFOCloud_EnregMapBox: guid=" + resb.guid + " " + SerializeObject<grMapBox>(gr));
                            telrevexParams.command1 = "OK";
                            telrevexParams.command2 = resb.guid;
                            // When the file contents changed, the file is written and the box is
                            // also pushed to the remote API. A push failure only adds text to the
                            // mail, and command1 stays "OK".
                            if (mb.modified == true)
                            {
                                AjouteDebug("cFOCloud_EnregMapBox save " + EnregMapBoxFilename);
                                mb.write(EnregMapBoxFilename);

                                String res = sendJsonToAPIDEVHead(resb);
                                AjouteDebug("cFOCloud_EnregMapBox res=" + res);
                                if (res != "OK")
                                {
                                    errorMsg += "cloud demand:" + SerializeObject<grMapBox>(gr) + "<br/>\n";
                                    errorMsg += "for guid=" + resb.guid + " " + resb.latitude + " " + resb.longitude + ": " + res + "<br/>\n";
                                }
                            }
                            else
                            {
                                AjouteDebug("cFOCloud_EnregMapBox: g.modified = false");
                                // The file is rewritten even when nothing is marked as modified.
                                mb.write(EnregMapBoxFilename);
                            }
                        }




                }
                catch (Exception e)
                {
                    AjouteDebug("cFOCloud_EnregMapBox Exception error:" + e.Message);
                    telrevexParams.command1 = "EnregMapBox Exception error:" + e.Message;
                    errorMsg += "EnregMapBox Exception error:" + e.Message;
                }
            }
            // A mail is sent only when some error text was collected, so a successful registration
            // sends none.
            if (errorMsg != "")
            {
                await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, "alerts@mediaco.example", "MapBoxGro webapi", errorMsg, "", "", false, 0);
            }
            return telrevexParams;
            

        }
        /// <summary>
        /// Builds a French text report in command1. It first lists the task files under
        /// mustExecuteTasks whose var1 is 4 (publication tasks), giving each file's last write time
        /// and its command1. It then adds the contents of adPublish.txt, or a note that the log is
        /// empty or missing. Task files that cannot be loaded are skipped silently. Any other
        /// exception replaces the whole report with "Error".
        /// </summary>
        TELREVEXAwesomiumParams AdPublishLogs(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("AdPublishLogs");
                telrevexParams.command1 = "";
                String filename = BraraLinDir + "\\prive\\dotnet\\TELREVEXSchedulerScanner\\mustExecuteTasks";

                // GetFiles throws if the folder does not exist, and that ends in the outer catch
                // with "Error".
                string[] queryFiles = Directory.GetFiles(filename);
                foreach (String s in queryFiles)
                {
                    AjouteDebug("gereJobs must excute  from file" + s);
                    try
                    {
                        GeneralParams gp = new GeneralParams();
                        gp = gp.load(s);
                        if (gp != null)
                        {
                            if (gp.var1 == 4 /*type publication*/)
                            {
                                FileInfo fi = new FileInfo(s);
                                // The header is added only before the first publication entry,
                                // because command1 stays empty until then.
                                if (telrevexParams.command1 == "")
                                {
                                    telrevexParams.command1 += "Liste des publications demandées (en cours ou à faire):\r\n";
                                }
                                telrevexParams.command1 += fi.LastWriteTime.ToString() + ":" + gp.command1 + "\r\n";
                            }
                        }
                    }
                    catch
                    {

                    }

                }
                // command1 still empty at this point means no publication task was found.
                if (telrevexParams.command1 == "")
                {
                    telrevexParams.command1 += "Aucune demande de publication trouvée sur le serveur\r\n";
                }
                telrevexParams.command1 += "\r\n";
                String lastLogFilename = BraraLinDir + "\\prive\\dotnet\\TELREVEXSchedulerScanner\\adPublish.txt";
                if (File.Exists(lastLogFilename))
                {
                    StreamReader str = new StreamReader(lastLogFilename, Encoding.UTF8);
                    String log = str.ReadToEnd();
                    str.Close();
                    str.Dispose();
                    if (log != "")
                    {
                        telrevexParams.command1 += "Dernier Log de publication:\r\n";
                        telrevexParams.command1 += log;
                        telrevexParams.command1 += "\r\n";
                    }
                    else
                    {
                        telrevexParams.command1 += "Le log de publication sur le serveur est vide\r\n";
                    }

                }
                else
                {
                    telrevexParams.command1 += "Aucun log de publication sur le serveur\r\n";
                }
            }
            catch (Exception e)
            {
                telrevexParams.command1 = "Error";
                AjouteDebug("createZenbetecVitrineRegletteTransforme( Exception error:" + e.Message);

            }
            AjouteDebug("AdPublishLogs telrevexParams.command1=" + telrevexParams.command1);
            return telrevexParams;
        }

        /// <summary>
        /// Entry point for commands sent by another server. It returns null for null params or for
        /// any caller other than the single accepted service email. var1 equal to 1, 2 or 3 selects
        /// a handler, whose result, including null, is returned as is. Any other var1, or an
        /// exception, returns the params with command1 set to "error".
        /// </summary>
        private async Task<TELREVEXAwesomiumParams> commandFromOtherCloud( myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                if (telrevexParams == null) return null;
                AjouteDebug("commandFromOtherCloud var1=" + telrevexParams.var1);
                if(v.telrevexUser.email!= "service@mediaco.example")
                {
                    AjouteDebug("commandFromOtherCloud received from " + v.telrevexUser.email + " should be service@mediaco.example");
                    return null;

                }
                switch (telrevexParams.var1)
                {
                    case 1: return await cFOCloud_EnregMapBox(v, telrevexParams);
                    case 2: return await cFOCloud_SauveFichierDansMisc(v, telrevexParams);
                    case 3: return await cFOCloud_getAllChildMedias(v, telrevexParams);
                }

            }
            catch (Exception e)
            {
                AjouteDebug("commandFromOtherCloud Exception error:" + e.Message);

            }
            // Reached for a var1 outside 1 to 3 and after an exception, since each handled case
            // returns directly.
            telrevexParams.command1 = "error";
            return telrevexParams;
        }
        /// <summary>
        /// Copies rights slots from master to user. The slots are the entries at even offsets from
        /// startRight, below count, so count 10 at 460 reads indexes 460, 462, 464, 466 and 468.
        /// When modeAdd is 0, each nonzero master id the user lacks goes into the user's first zero
        /// slot, and ids that find no free slot are dropped. Any other modeAdd overwrites every
        /// slot with the master's value, zeros included. The user is saved only if a slot changed.
        /// </summary>
        void copyAttachedDirectoriesOneUserMedia(myViewBag v, TELREVEXUser master, TELREVEXUser user, int startRight, int count, int modeAdd)
        {
            //startRight=460 count=10
            try
            {
                bool modif = false;
                AjouteDebug("copyAttachedDirectoriesOneUser for user "+ user.Name + " startRight=" + startRight+" count="+count+" modeAdd="+ modeAdd);
                if (modeAdd == 0)
                {
                    // Only even offsets are visited, so the odd entries in the range are never
                    // read or changed.
                    for (int i = 0; i < count; i += 2)
                    {
                        int id = master.R.rights[startRight + i];
                        if (id != 0)
                        {
                            AjouteDebug("copyAttachedDirectoriesOneUser master id=" + id);
                            bool canStore = false;
                            // This first checks whether the id is already among the user's slots,
                            // so an id is never stored twice.
                            for (int j = 0; j < count; j += 2)
                            {
                                int id1 = user.R.rights[startRight + j];// is id defined
                                if (id1 == id)
                                {
                                    canStore = true;
                                    AjouteDebug("copyAttachedDirectoriesOneUser user already have it");
                                    break;
                                }

                            }
                            if (canStore == false)
                            {
                                AjouteDebug("copyAttachedDirectoriesOneUser must store it");
                                // The id goes into the first free slot, meaning one holding 0. If
                                // there is none, it is silently dropped.
                                for (int j = 0; j < count; j += 2)
                                {
                                    int id1 = user.R.rights[startRight + j];// is emplacement free
                                    if (id1 == 0)
                                    {
                                        //copy
                                        user.R.rights[startRight + j] = id;
                                        modif = true;
                                        AjouteDebug("copyAttachedDirectoriesOneUser found place to store id=" + id);
                                        break;
                                    }

                                }

                            }

                        }

                    }

                }
                else //remove modify user stuff with master params
                {
                    // Replace mode makes each slot equal to the master's, which also clears slots
                    // the master has at 0.
                    for (int i = 0; i < count; i += 2)
                    {
                        int id = master.R.rights[startRight + i];
                        int id1 = user.R.rights[startRight + i];
                        if (id1!=id)
                        {
                            user.R.rights[startRight + i] = id;
                            modif = true;
                        }
                    }
                }

                if (modif)
                {
                    AjouteDebug("copyAttachedDirectoriesOneUser save for user " + user.Name);
                    // The edited array is turned back into rightString before the user record is
                    // updated, so the update saves the new rights.
                    user.rightString = user.R.saveRights();
                    user.lastModified = DateTime.Now;
                    user.faitArgument();
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserUpdate(user);
                }



            }
            catch (Exception e)
            {
                AjouteDebug("copyAttachedDirectoriesOneUserMedia Exception error:" + e.Message);

            }
        }
        /// <summary>
        /// Loads the user's stored arguments and rights, then applies one mode. Modes 1 to 4 select
        /// a slot range (460 and 480 with count 10, giving 5 slots; 520 and 525 with count 5,
        /// giving offsets 0, 2 and 4, so 3 slots). Mode 5 instead copies startingLevelMD and saves
        /// only if it differs. Any other mode changes nothing.
        /// </summary>
        void copyAttachedDirectoriesOneUser(myViewBag v, TELREVEXUser master, TELREVEXUser user, int mode, int modeAdd)
        {
            try
            {
                // This must run first so that the rights array reflects the user's stored
                // rightString before any slot is compared or changed.
                user.putArgument();
                user.R.chargeRights(user.rightString);
                if (mode == 1) copyAttachedDirectoriesOneUserMedia(v, master, user, 460, 10, modeAdd);//comopany lists custom=460 10",
                if (mode == 2) copyAttachedDirectoriesOneUserMedia(v, master, user, 480, 10, modeAdd);//comopany lists=480 10",
                if (mode == 3) copyAttachedDirectoriesOneUserMedia(v, master, user, 520, 5, modeAdd);//personnal lists=520 5",
                if (mode == 4) copyAttachedDirectoriesOneUserMedia(v, master, user, 525, 5, modeAdd);//personnal lists="525 5",

                if (mode == 5)
                {
                    if (user.startingLevelMD != master.startingLevelMD)
                    {
                        user.startingLevelMD = master.startingLevelMD;
                        user.lastModified = DateTime.Now;
                        user.faitArgument();
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserUpdate(user);

                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("copyAttachedDirectoriesOneUser Exception error:" + e.Message);

            }

        }
        /// <summary>
        /// Applies one copy mode from a master user to that user's children. var1 is the master's
        /// id, var2 is the mode from 1 to 5, and a nonzero var3 selects replace instead of merge.
        /// The master must exist and pass verifieSiUserEstAccessible. Errors are reported in
        /// command1, and "OK" means every child was processed, even if a single child failed inside
        /// its own catch.
        /// </summary>
        TELREVEXAwesomiumParams copyAttachedDirectories(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            //var1=numero user
            //var2=mode
            try
            {
                TELREVEXUser master = null;
                int id = telrevexParams.var1;
                if (id <= 0)
                {
                    telrevexParams.command1 = "error: no user level";
                    return telrevexParams;
                }
                int mode = telrevexParams.var2;
                if (mode <= 0 || mode > 5)
                {
                    telrevexParams.command1 = "error: no mode";
                    return telrevexParams;
                }
                int modeAdd = 0;
                // Any nonzero var3, not only 1, selects replace mode.
                if (telrevexParams.var3 != 0) modeAdd = 1;
                master = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(id);
                if(master==null)
                {
                    telrevexParams.command1 = "error: no user";
                    return telrevexParams;
                }
                master.putArgument();
                if (!verifieSiUserEstAccessible(v, master))
                {
                    telrevexParams.command1 = "error: user not authorized";
                    return telrevexParams;
                }

                AjouteDebug("copyAttachedDirectories from user:" + master.Name + " mode=" + mode + " modeAdd=" + modeAdd);
                CultureInfo ci = new CultureInfo("fr-FR");
                DateTime dt = DateTime.Now;
                String userGuid = id.ToString();
                List<TELREVEXUser> children = null;
                List<TELREVEXUser> UsersSQLL2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, false, 0, 0, "");
                if (UsersSQLL2 != null && UsersSQLL2.Count > 0)
                {
                    children = getAllChildUsers(master, null, UsersSQLL2);
                }
                // Fewer than two entries is reported as "no sub users", matching the loop below,
                // which starts at index 1.
                if (children == null || children.Count < 2)
                {
                    AjouteDebug("copyAttachedDirectories no sub user");
                    telrevexParams.command1 = "error: no sub users";
                    return telrevexParams;
                }
                // The master's rights are loaded once, and every child is compared with the same
                // array.
                master.R.chargeRights(master.rightString);
                AjouteDebug("copyAttachedDirectories number of child:" + children.Count);
                // The loop starts at 1, so the first entry of children is never changed.
                for (int i = 1; i < children.Count; i++)
                {
                    AjouteDebug("copyAttachedDirectories user " + children[i].Name);
                    copyAttachedDirectoriesOneUser(v, master, children[i], mode, modeAdd);
                }
                telrevexParams.command1 = "OK";
                return telrevexParams;
            }
            catch (Exception e)
            {
                AjouteDebug("copyAttachedDirectories Exception error:" + e.Message);

            }
            telrevexParams.command1 = "error";
            return telrevexParams;
        }
        
        /// <summary>
        /// Checks access to the media in var1 and returns null if access is refused. It then loads
        /// that media and the items at its level and logs the id of each one named masterdb,
        /// ignoring case. Whatever is found, the params come back with command1 set to "error".
        /// </summary>
        TELREVEXAwesomiumParams playlistUsedBy(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            
            try
            {
                //check right
                int id = telrevexParams.var1;
                String name = getFullMediaItemName1(v, id, "");
                name = name.TrimEnd(new Char[] { '\\' });
                String org_name = name;
                if (verifyIfUserCanAccessMedia(v, name, 5, false) == null)
                {
                    AjouteDebug("playlistUsedBy: " + id + "  not authorized");
                    return null;
                }
                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                if (mi != null)
                {
                    AjouteDebug("playlistUsedBy trouve head playlist");
                    List<MediaItems> lmdl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id, null, "", false, "", false);
                    if(lmdl!= null && lmdl.Count>0)
                    {
                        for(int i=0;i<lmdl.Count;i++)
                        {
                            // Matching ids are only written to the debug log; nothing is collected
                            // from them.
                            if (string.Compare(lmdl[i].name, "masterdb", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                AjouteDebug("playlistUsedBy trouve masterdb id="+ lmdl[i].compteur);

                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                AjouteDebug("playlistUsedBy Exception error:" + e.Message);

            }
            telrevexParams.command1 = "error";
            return telrevexParams;
            
        }

        /// <summary>
        /// Returns the legal parameters for media id as a one-element list, or null on any failure.
        /// The caller needs a view bag with a user and a non-empty email, the id must not be
        /// negative, the id must resolve to a media name, and the caller needs level 0 access to
        /// it. When the config file does not exist yet, a new empty object with message "new
        /// config" is returned instead of null.
        /// </summary>
        [Authorize]
        [HttpPost]
        public IEnumerable<legalParameters> getLegalParameters(int id)
        {
            myViewBag v = getViewBag(true);
            if (v == null || v.telrevexUser == null) return null;
            if (v.userEmail == "") return null;
            if (id < 0)
            {
                AjouteDebug("getLegalParameters id=0!!");
                return null;
            }
            try
            {
                AjouteDebug("getLegalParameters id=" + id);
                String name = getFullMediaItemName1(v, id, "");
                name = name.TrimEnd(new Char[] { '\\' });
                // After the trim, an empty name means the id does not resolve to any media.
                if (name == "")
                {
                    AjouteDebug("getLegalParameters no name1");
                    return null;
                }
                if (verifyIfUserCanAccessMedia(v, name, 0, false) == null)
                {
                    AjouteDebug("getLegalParameters cannot access media");
                    return null;
                }
                legalParameters lp = new legalParameters();
                // The file is keyed by id alone; for example id 42 reads
                // misc\LegalParameters\config_42.xml under mediasDir.
                String filename = mediasDir + "\\misc\\LegalParameters\\config_" + id + ".xml";
                AjouteDebug("getLegalParameters name=" + filename);
                if (!File.Exists(filename))
                {
                    lp.message = "new config";
                }
                else
                {
                    // load returns the parsed object or null. The fresh lp is replaced, and null
                    // is treated as an unreadable file.
                    lp = lp.load(filename);
                    if (lp == null)
                    {
                        AjouteDebug("getLegalParameters cannot load " + filename);
                        return null;
                    }
                    lp.message = "OK";
                }
                List<legalParameters> result = new List<legalParameters>();
                result.Add(lp);
                return result;
            }
            catch (Exception e)
            {
                AjouteDebug("saveLegalParameters Exception error:" + e.Message.ToString());
            }
            return null;
        }
    }
}
