/*
 * Serves the booking-setup screens: it copies a room into a site of the user's booking
 * configuration, reports that configuration's parameters, and lists the Exchange room lists and
 * rooms with the ones already in use marked. The entry points repeat the same gate. The booking id
 * must equal the user's own bookingConfigurationNum, and exactly one booking element must exist
 * for it. metArgument is called on that element before its fields are read. Flag words are turned
 * into lists of numbered states and back by helper methods. Two private helpers hand a
 * screen-model conversion to an external command process and update a playlist database after a
 * video's duration changes.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.IO;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using DorvoMex.Models;
using QuaviZo.sources;
using Microsoft.Identity.Client;


namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {

        /// <summary>
        /// Copies room copiedRoomId into site siteId under the name newRoom and saves it through
        /// TVTBookingUpdate. command1 reports the outcome: "not Authorized" or "not Authorized1"
        /// for a booking or site refusal, "room not found", "site not found" or "OK". An exception
        /// is only logged, so command1 keeps whatever it held when the exception was thrown.
        /// </summary>
        TVTAwesomiumParams pasteBookingRoom(myViewBag v, int bookingId, int siteId, int copiedRoomId, string newRoom)
        {
            TVTAwesomiumParams res = new TVTAwesomiumParams();
            try
            {

                // The caller may only change the booking configuration attached to the user.
                if (v.tvtUser.bookingConfigurationNum != bookingId)
                {
                    res.command1 = "not Authorized"; return (res);
                }
                if (verifyIfBatimentIsAccessible(v, siteId)==false)
                {
                    res.command1 = "not Authorized1"; return (res);
                }
                // Set before any lookup, so an exception thrown below returns this value.
                res.command1 = "not implemented";
                Room curRoom = v.myTVTHelper.TVT.tvtEVW.findRoom(v.myTVTHelper.TVT.myCompanyID, copiedRoomId);
                if (curRoom != null)
                {
                    AjouteDebug("pasteBookingRoom room found " + curRoom.name);
                    List<Batiment> bats = v.myTVTHelper.TVT.tvtEVW.getBatiments(siteId, 1);
                    if (bats == null)
                        AjouteDebug("pasteBookingRoom bats null for id=" + siteId);
                    else
                    {
                        AjouteDebug("pasteBookingRoom bats.count=" + bats.Count);
                    }
                    // The copy goes ahead only when getBatiments returns exactly one site for
                    // siteId; none or several both give "site not found".
                    if ((bats != null) && (bats.Count == 1))
                    {
                        // The update element carries only this site, and the site carries only the
                        // copied room. This is because Rooms is replaced by a new one-item list,
                        // so the rooms loaded with the site are not resent.
                        TVTBookingElt BEnew = new TVTBookingElt();
                        BEnew.idBElt = bookingId;
                        Batiment curSite = bats[0];
                        // The room object returned by findRoom is changed in place: its id is
                        // zeroed and it takes the new name before it is sent.
                        curRoom.id = 0;
                        curRoom.name = newRoom;
                        curSite.Rooms = new List<Room>();
                        curSite.Rooms.Add(curRoom);
                        BEnew.Batiments.Add(curSite);
                        v.myTVTHelper.TVT.tvtEVW.TVTBookingUpdate(BEnew, v.myTVTHelper.TVT.myCompanyID);
                        res.command1 = "OK";
                        // Writes a file under prive\dotNET\TVTBooking after a successful update;
                        // the other branches do not write it.
                        v.myTVTHelper.saveFile("prive\\dotNET\\TVTBooking\\reloadBooking.txt", 3, "coucou", 1);
                    }
                    else
                    {
                        res.command1 = "site not found";
                    }
                }
                else
                {
                    res.command1 = "room not found";
                }
                // Runs on every path that reaches this point, whether or not the paste succeeded,
                // so the user's booking element is refreshed and its metArgument is called again.
                setUserTVTBookingElt(v);
                if (v.tvtBookingElt != null)
                {
                    v.tvtBookingElt.metArgument();
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                    AjouteDebug("pasteBookingRoom error:" + ex.Message);
            }
            return (res);
        }
        /// <summary>
        /// Adds one state with id myByte + 1 when getBitFromValue reports position myByte set in
        /// val. For example, position 4 set gives a state with id 5. Nothing is added when the
        /// position is clear, and gpP is returned for chaining.
        /// </summary>
        gpParameters setStateGpP(myViewBag v, int val, int myByte, gpParameters gpP)
        {

            bool flag = v.myTVTHelper.getBitFromValue(val, myByte);
            if (flag)
            {
                gpStates curStates = new gpStates();
                curStates.id = myByte + 1;
                curStates.state = true;
                gpP.states.Add(curStates);
            }
            return (gpP);
        }
        /// <summary>
        /// Runs setStateGpP's test for positions 0 to 30 and adds a state with id position + 1 +
        /// offset for each set position. With offset 0, set positions 0 and 3 give ids 1 and 4.
        /// Only true states are added; clear positions produce no entry.
        /// </summary>
        gpParameters setAllStatesGpP(myViewBag v, int val, int offset, gpParameters gpP)
        {
            for (int myByte = 0; myByte < 31; myByte++)
            {
                bool flag = v.myTVTHelper.getBitFromValue(val, myByte);
                if (flag)
                {
                    gpStates curStates = new gpStates();
                    curStates.id = myByte + 1 + offset;
                    curStates.state = true;
                    gpP.states.Add(curStates);
                }
            }
            return (gpP);
        }
        /// <summary>
        /// Reverses setAllStatesGpP by writing each state back into val through setValueFromBit.
        /// The position is id - 1 - offset, so with offset 0 id 1 maps to 0 and id 31 to 30. Ids
        /// outside that range are skipped. A state whose flag is false can clear a position, and a
        /// null or empty state list returns val unchanged.
        /// </summary>
        int getAllStatesGpP(myViewBag v, int val, int offset, gpParameters gpP)
        {
            if ((gpP.states == null) || (gpP.states.Count == 0))
                return (val);

            for (int i = 0; i < gpP.states.Count; i++)
            {
                int myByte = gpP.states[i].id - 1 - offset;
                if ((myByte >= 0) && (myByte < 31))
                {
                    val = v.myTVTHelper.setValueFromBit(val, myByte, gpP.states[i].state);
                }
            }

            return (val);
        }
        /// <summary>
        /// Builds the parameter view of booking bookingId for the settings screen. command1 is
        /// "OK", "not Authorized", "not Implemented" or "error". var5 encodes the connection kind,
        /// command2 to command5 carry user, server or tenant, token status and report mail, and
        /// var3 to var9 carry flags, day counts and the time zone id.
        /// </summary>
        TVTAwesomiumParams getBookingParameters1(myViewBag v, int bookingId)
        {
            TVTAwesomiumParams res = new TVTAwesomiumParams();
            try
            {
                bool flag;
                // Users whose right 41 is zero also need webAccessRights bit 3 and a user type of
                // 1; other users skip both tests.
                if (v.tvtUser.R.rights[41]==0)
                { 
                    flag = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 3);
                    if (flag == false)
                    {
                        AjouteDebug("getBookingParameters1 not Authorized1");
                        res.command1 = "not Authorized"; return (res);
                    }
                    // The user type is the high nibble of webAccessval1's low byte. For example,
                    // 0x1A is masked with 0xF0 to 0x10, and 0x10 divided by 16 gives 1, which
                    // passes.
                    int UserType = (v.tvtUser.webAccessval1 & 0b11110000) / (16);
                    if (UserType != 1)
                    {
                        AjouteDebug("getBookingParameters1 not Authorized2");
                        res.command1 = "not Authorized"; return (res);
                    }
                }
                if (v.tvtUser.bookingConfigurationNum != bookingId)
                {
                    AjouteDebug("getBookingParameters1 not Authorized3");
                    res.command1 = "not Authorized"; return (res);
                }
                TVTBookingParam curTB = new TVTBookingParam();
                curTB.TVTBookingElts = v.myTVTHelper.TVT.tvtEVW.getTVTRoomBookingElts(v.myTVTHelper.TVT.myCompanyID, bookingId);
                // Anything other than exactly one booking element for this company and id is
                // refused with the same message as the rights failures; only the debug text tells
                // them apart.
                if ((curTB.TVTBookingElts == null) || (curTB.TVTBookingElts.Count != 1))
                {
                    AjouteDebug("getBookingParameters1 not Authorized4");
                    res.command1 = "not Authorized"; return (res);
                }

                TVTBookingElt Be = curTB.TVTBookingElts[0];
                // metArgument must run before the switch, which reads fields such as mode, url,
                // Flags1 and the token data from the element.
                Be.metArgument();
                switch (Be.mode)
                {
                    case 0:
                        res.var5 = 3; //nothing
                        res.command1 = "OK";
                        res.command4 = Be.url;
                        res.command5 = Be.mailForReport;
                        break;
                    case 1:// mail
                        // The Office 365 EWS endpoint is compared case-insensitively. Bit 4 of
                        // Flags1 then selects var5 = 1 (token authentication, with token status in
                        // command4) or var5 = 0 (tenant id only). Any other server gives var5 = 2.
                        if (String.Compare(Be.url, "https://outlook.office365.com/EWS/Exchange.asmx", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // new authent
                            flag = v.myTVTHelper.getBitFromValue(Be.Flags1, 4);
                            if (flag == false)
                            {
                                res.var5 = 0;
                                res.command3 = Be.office365TenantId;
                            }
                            else
                            {
                                res.var5 = 1;
                                res.command3 = Be.office365TenantId;
                                // Param6 non-empty is read as a stored token: command4 names
                                // tokenIssuer and, when tokenOriginalDate is set, the date 90 days
                                // after it.
                                if (Be.Param6 != "")
                                {
                                    res.command4 = "obtenu de " + Be.tokenIssuer;
                                    if (Be.tokenOriginalDate != "")
                                    {
                                        CultureInfo enUS = new CultureInfo("fr-FR");
                                        // The stored date must be exactly in dd/MM/yyyy form.
                                        // Otherwise ParseExact throws, and the catch turns the
                                        // whole reply into "error".
                                        DateTime result = DateTime.ParseExact(Be.tokenOriginalDate, "dd/MM/yyyy", enUS);
                                        result = result.AddDays(90);
                                        res.command4 += ". Expire le " + result.ToString("dd/MM/yyyy", enUS);
                                    }
                                }
                                else
                                {
                                    res.command4 = "absent";
                                }
                            }
                        }
                        else
                        {
                            res.var5 = 2;
                            if (Be.url == "")
                            {
                                // An empty server URL is shown as a placeholder address for the
                                // user to complete.
                                res.command3 = "https://XXXX/EWS/Exchange.asmx"; ;
                            }
                            else
                            {
                                res.command3 = Be.url;
                            }
                        }
                        if (Be.modeBatiment == true)
                            res.var3 = 1;
                        else res.var3 = 0;
                        // Only whether a password exists is reported, as var4 = 1; the password
                        // itself is not returned, and var4 keeps its default when the password is
                        // empty.
                        if (Be.password != "")
                        {
                            res.var4 = 1;
                        }
                        res.command2 = Be.user;
                        res.command5 = Be.mailForReport;
                        res.command1 = "OK";
                        break;

                    // Modes 2 to 5 and any other value fall through to "not Implemented" but still
                    // get the flag states and day counts filled in below.
                    case 2:
                        res.command1 = "not Implemented";
                        break;
                    case 3:
                        res.command1 = "not Implemented";
                        break;
                    case 4:
                        res.command1 = "not Implemented";
                        break;
                    case 5:
                        res.command1 = "not Implemented";
                        break;
                    default:
                        res.command1 = "not Implemented";
                        break;

                }
                // Each set position of Flags1 becomes a state with id position + 1. valr converts
                // those states back to a value and is only written to the debug log.
                res.gpP = new gpParameters();
                res.gpP = setAllStatesGpP(v, Be.Flags1, 0, res.gpP);
                int valr = getAllStatesGpP(v, Be.Flags1, 0, res.gpP);
                AjouteDebug("getBookingParameters1 Be.Flags1=" + Be.Flags1 + " valr=" + valr);
                res.var6 = Be.nbreJours;
                res.var7 = Be.nbreJours1;
                res.var8 = Be.nbreJours2;
                res.var9 = Be.btimezoneId;
                // A stored time zone id of 0 is reported as 48.
                if (res.var9 == 0) res.var9 = 48;
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebug("getBookingParameters1 error:" + ex.Message);
                    res.command1 = "error";
                }
            }
            return (res);
        }

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None, so any chain, name or
        /// availability error makes the TLS handshake fail.
        /// </summary>
        static bool RemoteCertificateValidationCallback(Object sender, X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// Returns the Exchange room lists of booking bookingId, each with its rooms, marking the
        /// list named by site siteId and the rooms already linked to that site. Any refusal,
        /// exception or empty room-list result returns null instead of an empty object.
        /// </summary>
        [System.Web.Http.AuthorizeAttribute]
        [System.Web.Http.HttpPostAttribute]
        public async Task<roomListExchangeClass> getRoomListExchange(int bookingId, int siteId)
        {
            AjouteDebug("getRoomListExchange bookingId=" + bookingId + " siteId=" + siteId);
            myViewBag v = getViewBag(true);

            if (v == null)
            {
                return null;
            }
            // An empty email in the view bag ends the request before any rights check.
            if (v.userEmail == "")
            {
                return null;
            }

            if (bookingId < 0)
            {
                return null;
            }
            // Same gate as getBookingParameters1: right 41, then webAccessRights bit 3 and
            // high-nibble user type 1, then the user's own booking and exactly one element.
            if (v.tvtUser.R.rights[41] == 0)
            { 
                bool flag = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 3);
                if (flag == false)
                {
                    AjouteDebug("getRoomListExchange not Authorized1");
                    return null;
                }
                int UserType = (v.tvtUser.webAccessval1 & 0b11110000) / (16);
                if (UserType != 1)
                {
                    AjouteDebug("getRoomListExchange not Authorized2");
                    return null;
                }
            }
            if (v.tvtUser.bookingConfigurationNum != bookingId)
            {
                AjouteDebug("getRoomListExchange not Authorized3");
                return null;
            }
            TVTBookingParam curTB = new TVTBookingParam();
            curTB.TVTBookingElts = v.myTVTHelper.TVT.tvtEVW.getTVTRoomBookingElts(v.myTVTHelper.TVT.myCompanyID, bookingId);
            if ((curTB.TVTBookingElts == null) || (curTB.TVTBookingElts.Count != 1))
            {
                AjouteDebug("getRoomListExchange not Authorized4");
                return null;
            }

            TVTBookingElt Be = curTB.TVTBookingElts[0];
            Be.metArgument();
            Batiment curSite = null;
            // A missing or ambiguous site is not an error here: curSite stays null, the lists are
            // still returned, and nothing is marked selected or checked.
            List<Batiment> bats = v.myTVTHelper.TVT.tvtEVW.getBatiments(siteId, 1);
            if (bats == null)
                AjouteDebug("getRoomListExchange bats null for id=" + siteId);
            else
            {
                AjouteDebug("getRoomListExchange bats.count=" + bats.Count);
            }
            if ((bats != null) && (bats.Count == 1))
            {
                curSite = bats[0];
            }
            roomListExchangeClass res = new roomListExchangeClass();
            AjouteDebug("getRoomListExchange P1");
            try
            {
                TimeZoneInfo zone = null;
                // btimezoneStd must be a system time zone id; an unknown id throws and the method
                // returns null.
                if (Be.btimezoneStd != "")
                {
                    zone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                }
                // ServicePointManager settings apply to the whole application domain, so this
                // callback and the later TLS 1.2 setting also govern other outgoing HTTPS calls.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
                // Bit 5 of Flags1 selects the older Exchange 2007 SP1 schema; otherwise Exchange
                // 2010 SP2 is used, with or without the configured time zone.
                bool flag = v.myTVTHelper.getBitFromValue(Be.Flags1, 5);
                ExchangeService myService;
                if (zone != null)
                {
                    if (flag)
                        myService = new ExchangeService(ExchangeVersion.Exchange2007_SP1, zone);
                    else
                        myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2, zone);
                }
                else
                {
                    if (flag)
                        myService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                    else
                        myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
                }
                bool doit = true;
                // For the Office 365 endpoint with Flags1 bit 4 set, basic credentials are
                // skipped. If tenant id or Param6 is empty, no credentials are set at all and the
                // Exchange calls go out without any.
                if (String.Compare(Be.url, "https://outlook.office365.com/EWS/Exchange.asmx", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // new authent
                    flag = v.myTVTHelper.getBitFromValue(Be.Flags1, 4);
                    if (flag == true)
                    {
                        doit = false;
                        if ((Be.office365TenantId != "") && (Be.Param6 != ""))
                        {
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                            // The stored token cache text in Param6 is loaded into a helper that
                            // is attached to the MSAL user token cache, so AcquireTokenSilent can
                            // find the account without prompting.
                            TokenCacheHelper tch = new TokenCacheHelper();
                            if (Be.Param6 != "")
                            {
                                tch.token = Be.Param6;
                            }
                            // The public client is built with Be.user as its client id and the
                            // stored tenant as authority.
                            IPublicClientApplication pca = PublicClientApplicationBuilder.Create(Be.user)
                                     .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                                     .WithAuthority(AzureCloudInstance.AzurePublic, Be.office365TenantId, true)
                                     .Build();
                            tch.EnableSerialization(pca.UserTokenCache);

                            string[] ewsScopes = new string[] { "https://outlook.office.com/EWS.AccessAsUser.All" };

                            // The silent request uses tokenIssuer as the login hint for the cached
                            // account and the EWS delegated scope. If no usable cached token
                            // exists, MSAL throws and the method returns null.
                            var authResult = await pca.AcquireTokenSilent(ewsScopes, Be.tokenIssuer).ExecuteAsync();
                            if (authResult != null)
                            {
                                myService.Credentials = new OAuthCredentials(authResult.AccessToken);
                            }
                        }
                    }
                }
                // Basic authentication uses Be.user and the stored password after Decrypt.
                if (doit)
                {
                    string user = Be.user;
                    string pass = v.myTVTHelper.Decrypt(Be.password);
                    myService.Credentials = new System.Net.NetworkCredential(user, pass);
                }
                myService.Url = new Uri(Be.url);

                // GetRoomLists and the GetRooms call for each list are sent to the EWS server at
                // Be.url; a failure in either ends in the catch.
                EmailAddressCollection myRoomLists = myService.GetRoomLists();
                AjouteDebug("getRoomListExchange P2 curSite.nomListeSalles=" + (curSite != null ? curSite.nomListeSalles : ""));
                if ((myRoomLists != null) && (myRoomLists.Count > 0))
                {
                    AjouteDebug("getRoomListExchange P3 count=" + myRoomLists.Count);
                    foreach (EmailAddress address in myRoomLists)
                    {
                        roomListExchange elt = new roomListExchange();
                        elt.name = address.Name;
                        elt.email = address.Address;
                        // A list is selected when its display name equals the site's
                        // nomListeSalles exactly (case-sensitive).
                        if ((curSite != null) && (curSite.nomListeSalles == address.Name))
                        {
                            elt.selected = true;
                        }
                        Collection<EmailAddress> myRoomAddresses = myService.GetRooms(address);
                        AjouteDebug("getRoomListExchange P4");

                        foreach (EmailAddress address1 in myRoomAddresses)
                        {
                            AjouteDebug("getRoomListExchange P5 name=" + address1.Name);
                            roomExchange r = new roomExchange();
                            r.name = address1.Name;
                            r.id = address1.Address;
                            if ((curSite != null) && (curSite.Rooms.Count > 0))
                            {
                                for (int i = 0; i < curSite.Rooms.Count; i++)
                                {
                                    // A room is checked when any room of the site has calendarName
                                    // "mail:" followed by the room's address, for example "mail:"
                                    // plus the room's SMTP address.
                                    if (curSite.Rooms[i].calendarName == "mail:" + r.id)
                                    {
                                        r.check = true;
                                    }
                                }
                            }
                            elt.rooms.Add(r);

                        }
                        res.elts.Add(elt);
                    }
                    // The full result is serialized into the debug log before being returned.
                    AjouteDebug("getRoomListExchange serialize:" + SerializeObject(res));
                    return res;
                }
            }
            catch (Exception e1)
            {
                AjouteDebug("gereRoomListExchange Exception: " + e1.Message);
            }
            return null;
        }
        /// <summary>
        /// Asks the external TVTSchedulerCommand program to run command 54 on grid dest. The
        /// parameters are written to an XML command file, and the method blocks until the program
        /// ends. Errors are only logged.
        /// </summary>
        private void transformeModelEmi(myViewBag v, string dest, int screenWidth, int screenHeight, bool logo, string color)
        {
            try
            {
                EcranCommandParams res = new EcranCommandParams();
                res.typeCommande = 54; //transformeModelEmi
                int logo1 = 0;
                if (logo == true)
                    logo1 = 1;
                // Parameters travel as one comma-separated string, for example 1920,1080,1,color
                // for a 1920x1080 screen with a logo.
                res.command = screenWidth + "," + screenHeight + "," + logo1 + "," + color;
                res.nomGrille = dest;
                AjouteDebug("transformeModelEmi nomGrille=" + res.nomGrille + " command=" + res.command);
                // The last group of a new GUID (12 hex digits) gives the command file a name that
                // differs for each call, so concurrent requests do not overwrite each other's
                // file.
                System.Guid guid = System.Guid.NewGuid();
                String val = guid.ToString();
                int pos = val.LastIndexOf('-');
                if (pos != -1)
                {
                    val = val.Substring(pos + 1);
                }
                string nomFichierCom = TVToolsDir+"\\prive\\temp\\ecranCommand" + val + ".xml";
                AjouteDebug("transformeModelEmi nomFichierCom=" + nomFichierCom);
                res.write(nomFichierCom);
                ProcessStartInfo psi = new ProcessStartInfo();
                // The program is started with the command file path as its only argument and prive
                // as its working directory, so the command file must be written first.
                psi.FileName = "TVTSchedulerCommand.exe"; // toute la station pour cette commande
                psi.Arguments = nomFichierCom;
                string wdir = TVToolsDir + "\\prive";
                psi.WorkingDirectory = wdir;
                Process myProcess = null;
                myProcess = Process.Start(psi);
                // After a 500 ms wait the loop polls every 10 ms and has no time limit, so this
                // thread stays busy until the process exits.
                System.Threading.Thread.Sleep(500);
                if (myProcess != null)
                {
                    while (true)
                    {
                        if (myProcess.HasExited == true)
                        {
                            AjouteDebug("transformeModelEmi end detected");
                            break;
                        }
                        System.Threading.Thread.Sleep(10);
                    }
                }
                if (myProcess != null)
                {
                    if (!myProcess.HasExited)
                    {
                        myProcess.Kill();
                    }
                    myProcess.Close();
                    myProcess.Dispose();
                    myProcess = null;
                }
                AjouteDebug("transformeModelEmi fin procedure");
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                    AjouteDebug("transformeModelEmi error:" + ex.Message);
            }
        }
        /// <summary>
        /// After a media item's duration changes, rewrites that item's rows in playlist database
        /// databaseId. The duration in seconds goes into field 11, the time condition in field 5,
        /// and a MediaLastModified stamp into field 3. The file is then saved, and other stations
        /// are told through the counters update and the last-modified date.
        /// </summary>
        private void updatePlaylistWithNewVideoDuration(myViewBag v, int databaseId, MediaItems mi, string filename)
        {
            try
            {

                // The database file path is the item name from getFullMediaItemName1 without
                // trailing backslashes, placed under mediasDir\misc\Databases.
                string chaine1 = getFullMediaItemName1(v, databaseId, "");
                chaine1 = chaine1.TrimEnd('\\');
                string fullname = mediasDir + "\\misc\\Databases\\" + chaine1;
                if (File.Exists(fullname))
                {
                    myXML X1 = new myXML();
                    X1 = X1.loadMyXML(fullname);
                    if ((X1 == null) || (X1.fields == null) || (X1.fields.Count < 2))
                    {
                        AjouteDebug("updatePlaylistWithNewVideoDuration cannot load " + fullname);
                        return;
                    }
                    // mustSave starts true, so the file is saved whenever it loads with at least
                    // two fields, whether or not a row matched.
                    bool mustSave = true; // semble pas y avoir besoin de tester
                    // Rows are counted from field 0; each row j is then read at the same index in
                    // fields 9, 11, 5 and 3.
                    for (int j = 0; j < X1.fields[0].records.Count; j++)
                    {
                        int Field9i = 9; // filename
                        string Val1 = X1.fields[Field9i].records[j].val;
                        // Only rows with a single filename (no ';') are matched, using the record
                        // id of field 9 against mi.compteur.
                        if ((Val1 != "") && (Val1.Contains(';') == false))
                        {
                            int Field0j = X1.fields[Field9i].records[j].id;
                            if (Field0j == mi.compteur)
                            {
                                mustSave = true;
                                if (mi.duration != 0)
                                {
                                    Field9i = 11; // duration
                                    // mi.duration is in milliseconds and is truncated to whole
                                    // seconds, for example 95400 becomes 95; a duration of 0
                                    // leaves the row's duration and conditions untouched.
                                    int seconde = mi.duration / 1000;

                                    AjouteDebug("mi.duration=" + seconde);
                                    X1.fields[Field9i].records[j].val = seconde.ToString();
                                    Field9i = 5; // time condition
                                    if (X1.fields[Field9i].records[j].val != "")
                                    {
                                        // The existing condition string is parsed without its
                                        // trailing commas, its dur is set to the new seconds, and
                                        // it is rebuilt by metConditions.
                                        timeConditions tC = prendConditions(v, X1.fields[Field9i].records[j].val.TrimEnd(','));
                                        tC.dur = seconde;
                                        string temp = metConditions(v, tC);
                                        X1.fields[Field9i].records[j].val = temp;
                                        AjouteDebug("temp==" + temp);
                                    }
                                }
                                AjouteDebug("updatePlaylistWithNewVideoDuration filename=" + filename + "val=" + X1.fields[3].records[j].val);
                                // The stamp is written only when field 3 is empty or already holds
                                // a MediaLastModified value, so any other content in that field is
                                // kept. It is written only when the given file exists.
                                if ((filename != "") && ((X1.fields[3].records[j].val == "") || (X1.fields[3].records[j].val.StartsWith("MediaLastModified:"))))
                                {
                                    try
                                    {
                                        AjouteDebug("updatePlaylistWithNewVideoDuration ici1");
                                        if (System.IO.File.Exists(filename))
                                        {
                                            AjouteDebug("updatePlaylistWithNewVideoDuration ici2");
                                            FileInfo fi1 = new FileInfo(filename);
                                            // The stamp uses the file's last write time in UTC,
                                            // formatted day first as dd/MM/yyyy HH:mm:ss.
                                            DateTime theDate = fi1.LastWriteTimeUtc;
                                            CultureInfo enUS = new CultureInfo("fr-FR");
                                            string val2 = "MediaLastModified:" + theDate.ToString("dd/MM/yyyy HH:mm:ss", enUS);
                                            X1.fields[3].records[j].val = val2;
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                    }
                    if (mustSave == true)
                    {
                        AjouteDebug("updatePlaylistWithNewVideoDuration must save " + fullname);
                        X1.saveMyXML(fullname, false, false);
                        // If X1.var5 is not an integer, psid stays 0 and the counter update is
                        // still sent.
                        int psid = 0;
                        try
                        {
                            psid = Int32.Parse(X1.var5);
                        }
                        catch
                        {

                        }
                        sendCommandEveryWhereMasterDbUpdateCounters(v, databaseId, psid, 0);
                        updateLastModifiedDate(v, databaseId);
                    }
                }
                else
                {
                    AjouteDebug("updatePlaylistWithNewVideoDuration cannot find " + fullname);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                    AjouteDebug("updatePlaylistWithNewVideoDuration error:" + ex.Message);
            }
        }

    }
}
