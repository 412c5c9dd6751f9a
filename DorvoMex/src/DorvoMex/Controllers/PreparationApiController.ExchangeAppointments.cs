/*
 * Reads a room's upcoming appointments from either Microsoft Graph or an Exchange Web Services
 * mailbox, and returns a text trace of each step taken. getAppointmentsForRoom picks the transport
 * from bits of BElt.Flags1 and builds credentials from the room's or the booking element's
 * settings. It then resolves the calendar folders named in r.calendarName and calls
 * getAppointments once for each resolved folder. getAppointments reads appointments from today's
 * local midnight for r.nbreJour days, and FindPublicFolder turns a display name into a folder id
 * by paging through the direct children of a base folder. State travels only as parameters and
 * returned trace strings, except ServicePointManager.SecurityProtocol, which is process-wide, so
 * the TLS choices made here reach every other HTTPS request in the process.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Data.SqlServerCe;
using System.IO.Compression;
using System.Web;
using QuaviZo.sources;
using DorvoMex.Models;
using Microsoft.Identity.Client.Internal;
using System.Net.Http.Headers;
using Microsoft.Identity.Client.Platforms.Features.DesktopOs.Kerberos;
using Microsoft.Identity.Client.Extensibility;
using FolderId = Microsoft.Exchange.WebServices.Data.FolderId;
using Appointment = Microsoft.Exchange.WebServices.Data.Appointment;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Builds its result by appending every step and error to command. A failure anywhere in
        /// the try block still returns the text gathered so far, followed by the exception message
        /// and the closing marker. There are three paths: Graph when bit 15 is set; otherwise EWS
        /// with an app-only token, a delegated OAuth token or a plain network credential.
        /// </summary>
        private async Task<string> getAppointmentsForRoom(myViewBag v, QuaviZo.sources.TVTBookingElt BElt, QuaviZo.sources.Room r)
        {
            string command = "";
            try
            {
                // Bit 15 of Flags1, as returned by getBitFromValue, selects Microsoft Graph. When
                // it is set the method returns from inside this branch, and none of the EWS setup
                // below runs.
                bool use_microsoft_graph = v.myTVTHelper.getBitFromValue(BElt.Flags1, 15);
                command += "getAppointmentsForRoom " + r.name;
                command += "\r\n";
                if (use_microsoft_graph)
                {
                    command += "use_microsoft_graph\r\n";
                    // On this path calendarName names a single mailbox, and a comma-separated list
                    // is not split.
                    string mail = r.calendarName;
                    // Replace removes every "mail:" occurrence, so "mail:room1" becomes "room1". A
                    // value without the prefix is used unchanged.
                    if (mail.StartsWith("mail:"))
                        mail = mail.Replace("mail:", "");
                    string tenant = BElt.office365TenantId;

                    string clientId = BElt.user;
                    // BElt.user serves as the application client id and the decrypted
                    // BElt.password as its secret, whereas the last EWS branch uses the same two
                    // fields as a login name and password.
                    string clientSecret = v.myTVTHelper.Decrypt(BElt.password);

                    // The .default scope asks for the Graph application permissions already
                    // granted to the app registration, as the client-credentials flow requires.
                    string scope = "https://graph.microsoft.com/.default";
                    string token = await GetAccessToken(tenant, clientId, clientSecret, scope);
                    // The trace gathered so far is kept in C and the Graph method's own trace E is
                    // appended after it, so the returned text reads in call order.
                    string C = command;
                    string E = await GetAppointments_Microsoft_Graph(v, token, mail, r, r.nbreJour, true);

                    command = C + E;
                    // This return ends the Graph path early, which is why the closing marker is
                    // appended here as well as at the end of the method.
                    command += "fin de getAppointmentsForRoom";
                    command += "\r\n";
                    return command;
                }
            // Bit 8 requests impersonation, and bit 3 allows TLS 1.0 and 1.1 alongside TLS 1.2.
            // doNotSaveID is passed on to getAppointments and is switched on below for "mail:" and
            // public-folder calendars.
            bool useImpersonation = v.myTVTHelper.getBitFromValue(BElt.Flags1, 8);
            bool tls10 = v.myTVTHelper.getBitFromValue(BElt.Flags1, 3);
            bool doNotSaveID = false;
            // PublicFolder holds the raw calendarName, which may mix plain folder names, "ID:"
            // folder ids and "mail:" mailbox entries separated by commas.
            string PublicFolder = r.calendarName;
                TimeZoneInfo zone = null;
                // An empty btimezoneStd leaves zone null, so the service uses the machine's local
                // zone. An unknown id makes FindSystemTimeZoneById throw, which lands in the outer
                // catch and ends the whole call.
                if (BElt.btimezoneStd != "")
                {
                    zone = TimeZoneInfo.FindSystemTimeZoneById(BElt.btimezoneStd);
                }
                ExchangeService myService;
                if (zone != null)
                {
                    // exchange2007Mode requests the Exchange 2007 SP1 schema, and every other room
                    // gets Exchange 2010 SP2. The zone, when present, is the time zone EWS uses
                    // for the times it sends and returns.
                    if (r.exchange2007Mode)
                        myService = new ExchangeService(ExchangeVersion.Exchange2007_SP1, zone);
                    else
                        myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2, zone);
                }
                else
                {
                    if (r.exchange2007Mode)
                        myService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                    else
                        myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
                }
            // SecurityProtocol is a static, process-wide setting. This choice applies to all
            // outgoing HTTPS connections until it is changed again, including those made at the
            // same time for other rooms.
            if(tls10)
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                else
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
                bool mustI = false;
                string url = "";
                // A room-level URL overrides the booking element's URL. An empty or malformed
                // result makes the Uri constructor throw into the outer catch.
                if (r.url != "")
                {
                    url = r.url;
                }
                else
                {
                    url = BElt.url;
                }
                myService.Url = new Uri(url);
                // This reads the same bit 8 as useImpersonation. When it is off and the endpoint
                // is Exchange Online, the app signs in as itself with the client-credentials flow,
                // so the target mailbox must later be chosen through impersonation, which mustI
                // records.
                bool impersonate = v.myTVTHelper.getBitFromValue(BElt.Flags1, 8);
                if (!impersonate && url.ToLower().Contains("outlook.office365.com")) 
                { 
                        string secret = v.myTVTHelper.Decrypt(BElt.password);

                        AjouteDebug("Mode Application without impersonate right");

                        // The confidential client takes BElt.user as application id, the decrypted
                        // password as secret and office365TenantId as tenant. The .default scope
                        // on outlook.office365.com requests the EWS application permissions
                        // granted to that app.
                        var cca = ConfidentialClientApplicationBuilder.Create(BElt.user)
                        .WithClientSecret(secret)
                        .WithTenantId(BElt.office365TenantId)
                        .Build();
                        var ewsScopes = new string[] { "https://outlook.office365.com/.default" };
                        var authResult = await cca.AcquireTokenForClient(ewsScopes).ExecuteAsync();
                        if (authResult == null)
                        {
                            AjouteDebug("cannot get token");
                        }
                        else
                        {
                        // The bearer token becomes the service credential, and mustI turns on the
                        // impersonation and X-AnchorMailbox steps below for a single "mail:"
                        // calendar.
                        myService.Credentials = new OAuthCredentials(authResult.AccessToken);
                        mustI = true;
                    }
                } 
                else 
                {
                    // With both a tenant id and a Param6 value present, delegated OAuth is used;
                    // otherwise the method falls back to a user name and password.
                    if (BElt.office365TenantId != "" && BElt.Param6 != "")
                    {
                        // useImpersonation is forced on, so a single "mail:" calendar below is
                        // reached through impersonation even when bit 8 is off.
                        useImpersonation = true;
                        // The service is rebuilt on Exchange 2010 SP2 with TLS 1.2 only, replacing
                        // the instance made above. Because of this, exchange2007Mode and the TLS
                        // 1.0 bit have no effect on this path, and the URL must be set again on
                        // the new instance.
                        if (zone != null)
                        {
                            myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2, zone);
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        }
                        else
                        {
                            myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        }
                        myService.Url = new Uri(url);

                        // A Param6 starting with "webToken," carries the value after that
                        // nine-character prefix. That value goes to Refresh_token_Elrivel with the
                        // tenant, client id and decrypted secret, and its result is used directly
                        // as the bearer token.
                        if (BElt.Param6.StartsWith("webToken,"))
                        {
                            string refresh_token = Refresh_token_Elrivel(BElt.office365TenantId, BElt.user, v.myTVTHelper.Decrypt(BElt.password), BElt.Param6.Substring(9));
                            myService.Credentials = new OAuthCredentials(refresh_token);
                        }
                        else
                        {
                            // Otherwise Param6 holds a serialized MSAL token cache.
                            // TokenCacheHelper is loaded with it and attached to the public
                            // client's user cache before the silent call, so AcquireTokenSilent
                            // can find an account and refresh token without user interaction.
                            TokenCacheHelper tch = new TokenCacheHelper();
                            if (BElt.Param6 != "")
                            {
                                tch.token = BElt.Param6;
                            }
                            var pca = PublicClientApplicationBuilder.Create(BElt.user)
                                .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                                .WithAuthority(AzureCloudInstance.AzurePublic, BElt.office365TenantId, true)
                                .Build();
                            tch.EnableSerialization(pca.UserTokenCache);
                            var ewsScopes = new string[] { "https://outlook.office.com/EWS.AccessAsUser.All" };
                            // BElt.tokenIssuer is passed as the login hint that selects the cached
                            // account. MSAL throws MsalUiRequiredException when no matching
                            // account or usable refresh token is in the cache, and that exception
                            // ends the call through the outer catch.
                            var result = await pca.AcquireTokenSilent(ewsScopes, BElt.tokenIssuer).ExecuteAsync();
                            if (result != null)
                            {
                                myService.Credentials = new OAuthCredentials(result.AccessToken);
                            }
                        }
                    }
                    else
                    {
                        // The room-level user and password each override the booking element's
                        // values on their own, so a room may supply only one of the two.
                        string user = "";
                        string pass = "";
                        if (r.password != "")
                        {
                            pass = v.myTVTHelper.Decrypt(r.password);
                        }
                        else
                        {
                            pass = v.myTVTHelper.Decrypt(BElt.password);
                        }
                        if (r.user != "")
                        {
                            user = r.user;
                        }
                        else
                        {
                            user = BElt.user;
                        }
                        var domain = String.Empty;
                        var indexOfWackInUsername = user.IndexOf('\\');
                        if (indexOfWackInUsername != -1)
                        {
                            domain = user.Substring(0, indexOfWackInUsername);
                            user = user.Substring(indexOfWackInUsername + 1);
                        }
                        myService.Credentials = new NetworkCredential(user, pass, domain);
                    }
                }
                // Impersonation applies only when calendarName is a single "mail:" entry, and a
                // comma-separated list skips it. Substring(5) drops the five-character prefix to
                // leave the SMTP address.
                if (!r.calendarName.Contains(',') && r.calendarName.StartsWith("mail:"))
                {
                    string name = r.calendarName.Substring(5);
                    if(useImpersonation || mustI)
                    {
                        if (BElt.office365TenantId != "" | mustI)
                        {
                            // X-AnchorMailbox lets Exchange Online route the request to the server
                            // holding the impersonated mailbox.
                            myService.HttpHeaders.Add("X-AnchorMailbox", name);
                        }
                        myService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, name);
                    }
                }

                // Find the folder in the directory
                FolderId fId = null;
                Microsoft.Exchange.WebServices.Data.Folder myPublicFoldersRoot = null;

                // A stored calendarId wins over every name lookup. The string converts implicitly
                // to a FolderId and is passed with doNotSaveID set to true.
                if (r.calendarId != "")
                {
                    fId = r.calendarId;
                    command += getAppointments(v, myService, fId, r, r.nbreJour, true);
                }
                else
                {
                    // With neither an id nor a name, getAppointments receives a null folder id and
                    // binds to the default calendar of the mailbox the service acts for. That is
                    // the impersonated mailbox when impersonation was set above.
                    if (PublicFolder == "")
                    {
                        try
                        {
                            AjouteDebug("take default calendar");
                            command += getAppointments(v, myService, null, r, r.nbreJour, true);
                        }
                        catch (Exception ex)
                        {
                            AjouteDebug("Exception2B:" + ex.Message);
                        }
                    }
                    else
                    {
                        // Each comma-separated entry is resolved and read on its own, so
                        // "Team,ID:x,mail:y" produces three lookups and up to three
                        // getAppointments traces. An error in one entry is caught inside the loop,
                        // and the loop goes on to the next entry.
                        List<string> folderPaths = PublicFolder.Split(',').ToList();
                        command += "folderPaths count=" + folderPaths.Count;
                        command += "\r\n";

                        if (folderPaths.Count > 0)
                        {
                            for (int fp = 0; fp < folderPaths.Count; fp++)
                            {
                                command += "Calendar[" + fp + "]=" + folderPaths[fp];
                                command += "\r\n";
                                try
                                {
                                    fId = null;

                                    // An "ID:" entry is taken as a folder unique id once its
                                    // three-character prefix is removed. No server lookup checks
                                    // it before getAppointments binds to it.
                                    if (folderPaths[fp].StartsWith("ID:"))
                                    {
                                        command += "dot not find calendar, take from uniqueID:" + folderPaths[fp].Substring(3);
                                        command += "\r\n";
                                        fId = folderPaths[fp].Substring(3);
                                        if (fId == null)
                                        {
                                            command += "cannot find uniqueID!";
                                            command += "\r\n";
                                        }
                                    }
                                    else
                                    {
                                        // A "mail:" entry targets the Calendar well-known folder
                                        // of that mailbox, which needs delegate or impersonation
                                        // rights on it, and doNotSaveID is switched on for it.
                                        if (folderPaths[fp].StartsWith("mail:"))
                                        {
                                            command += "take from mail address:" + folderPaths[fp].Substring(5);
                                            command += "\r\n";
                                            doNotSaveID = true;
                                            try
                                            {
                                                fId = new FolderId(WellKnownFolderName.Calendar, folderPaths[fp].Substring(5));
                                                if (fId == null)
                                                {
                                                    command += "cannot find Id for mail address";
                                                    command += "\r\n";
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                command += "Exception11:" + ex.Message;
                                                command += "\r\n";
                                            }
                                        }
                                        else
                                        {
                                            // A plain name is searched in three places in order,
                                            // stopping at the first hit: the direct children of
                                            // the user's Calendar, then of the public folders
                                            // root, then of the mailbox's top-level folder root.
                                            // Each search has its own try, so a failed bind, for
                                            // example where public folders are not available,
                                            // falls through to the next place.
                                            if (fId == null)
                                            {
                                                try
                                                {
                                                    myPublicFoldersRoot = Microsoft.Exchange.WebServices.Data.Folder.Bind(myService, WellKnownFolderName.Calendar);

                                                    if (myPublicFoldersRoot != null)
                                                    {
                                                        fId = FindPublicFolder(v, myService, myPublicFoldersRoot.Id, folderPaths[fp]);
                                                        if (fId != null)
                                                        {
                                                            command += "find Calendar in user Calendars";
                                                            command += "\r\n";
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    command += "Exception12:" + ex.Message;
                                                    command += "\r\n";
                                                }
                                            }
                                            if (fId == null)
                                            {
                                                try
                                                {
                                                    myPublicFoldersRoot = Microsoft.Exchange.WebServices.Data.Folder.Bind(myService, WellKnownFolderName.PublicFoldersRoot);

                                                    if (myPublicFoldersRoot != null)
                                                    {
                                                        fId = FindPublicFolder(v, myService, myPublicFoldersRoot.Id, folderPaths[fp]);
                                                        if (fId != null)
                                                        {
                                                            // A public-folder match sets doNotSaveID; a match
                                                            // under the user's calendar or the message folder
                                                            // root does not change it.
                                                            doNotSaveID = true;
                                                            command += "find Calendar in Public Calendars (2)";
                                                            command += "\r\n";
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    command += "Exception13:" + ex.Message;
                                                    command += "\r\n";
                                                }
                                            }
                                            if (fId == null)
                                            {
                                                try
                                                {
                                                    myPublicFoldersRoot = Microsoft.Exchange.WebServices.Data.Folder.Bind(myService, WellKnownFolderName.MsgFolderRoot);

                                                    if (myPublicFoldersRoot != null)
                                                    {
                                                        fId = FindPublicFolder(v, myService, myPublicFoldersRoot.Id, folderPaths[fp]);
                                                        if (fId != null)
                                                        {
                                                            command += "find Calendar in MsgFolderRoot";
                                                            command += "\r\n";
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    command += "Exception14:" + ex.Message;
                                                    command += "\r\n";
                                                }
                                            }
                                        }
                                    }
                                    // An unresolved entry only adds an error line. fId is cleared
                                    // after each entry so a value from one entry never carries
                                    // into the next.
                                    if (fId == null)
                                    {
                                        command += string.Format("ERROR: Can't find calendar folder {0}", PublicFolder);
                                        command += "\r\n";
                                    }

                                    if (fId != null)
                                    {
                                        command += "OK, found Calendar " + folderPaths[fp] + " ID:" + fId;
                                        command += "\r\n";
                                        command += getAppointments(v, myService, fId, r, r.nbreJour, doNotSaveID);
                                    }
                                    fId = null;
                                } catch (Exception ex)
                                {
                                    command += "Exception2:" + ex.Message;
                                    command += "\r\n";
                                }
                            }
                        }
                    }
                }
                // TLS 1.2 only is restored at the end of the EWS path, so the relaxed protocol set
                // chosen through bit 3 does not remain in effect for later requests.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
                command += "getAppointmentsForRoom Exception: " + ex.Message;
                command += "\r\n";
            }
            command += "fin de getAppointmentsForRoom";
            command += "\r\n";
            return command;
        }
        /// <summary>
        /// Reads the appointments of one calendar over a window of whole days starting at today's
        /// local midnight. It returns a trace with one line per appointment, its description and
        /// the names of up to three attachments. A null fId means the default calendar of the
        /// service's mailbox. Exceptions from Bind, FindAppointments or LoadPropertiesForItems are
        /// not caught here and reach the caller's try blocks.
        /// </summary>
        private string getAppointments(myViewBag v, ExchangeService myService, FolderId fId, QuaviZo.sources.Room r, int nbreJours, bool doNotSaveID)
        {
            bool ok = true;
            string command = "";
            if (ok)
            {
                DateTime dtN = DateTime.Now;
                // deb is today at 00:00 local time and fin is deb plus nbreJours days. So
                // nbreJours 3 covers today and the next two days, and 0 gives an empty window.
                DateTime deb = new DateTime(dtN.Year, dtN.Month, dtN.Day, 0, 0, 0);
                DateTime fin = deb.AddDays(nbreJours);

                command += "getAppointments from " + deb.ToLongDateString() + " to " + fin.ToLongDateString();
                command += "\r\n";
                // A calendar view expands recurring meetings into single occurrences within the
                // window and returns at most 50 of them; appointments past the fiftieth are not
                // read.
                CalendarView cView = new CalendarView(deb, fin, 50);
                if (cView == null)
                {
                    command += "view is null!";
                    command += "\r\n";
                }
                else
                {
                    // The first query asks only for ids, because a calendar search does not return
                    // bodies or attendee lists. Those are fetched in one batch by
                    // LoadPropertiesForItems below.
                    cView.PropertySet = new PropertySet(BasePropertySet.IdOnly);
                    Microsoft.Exchange.WebServices.Data.CalendarFolder AK_Calendar;
                    if (fId != null)
                        AK_Calendar = Microsoft.Exchange.WebServices.Data.CalendarFolder.Bind(myService, fId);
                    else
                        AK_Calendar = Microsoft.Exchange.WebServices.Data.CalendarFolder.Bind(myService, WellKnownFolderName.Calendar, new PropertySet());
                    if (AK_Calendar == null)
                    {
                        command += "AK_Calendar is null!";
                        command += "\r\n";
                    }
                    else
                    {
                        FindItemsResults<Appointment> AK_appointments = AK_Calendar.FindAppointments(cView);
                        if (AK_appointments == null)
                        {
                            command += "AK_appointments is null(1)!";
                            command += "\r\n";
                        }
                        else
                        {
                            if (AK_appointments.Items.Count == 0)
                            {
                                command += "no appointment";
                                command += "\r\n";
                            }
                            else
                            {
                                // First-class properties, the body as plain text, attachments and
                                // attendee lists are loaded for all found items in a single
                                // request. The loop below then reads them without further calls to
                                // the server for each item.
                                PropertySet myProp = new PropertySet(BasePropertySet.FirstClassProperties); 
                                myProp.Add(ItemSchema.Body);
                                myProp.RequestedBodyType = BodyType.Text;
                                myProp.Add(ItemSchema.Subject);
                                myProp.Add(ItemSchema.Id);
                                myProp.Add(AppointmentSchema.Start);
                                myProp.Add(AppointmentSchema.End);
                                myProp.Add(AppointmentSchema.Location);
                                myProp.Add(ItemSchema.Attachments);
                                myProp.Add(ItemSchema.Categories);
                                myProp.Add(AppointmentSchema.Organizer);
                                myProp.Add(AppointmentSchema.Resources);
                                myProp.Add(AppointmentSchema.RequiredAttendees);
                                myProp.Add(AppointmentSchema.OptionalAttendees);
                                myService.LoadPropertiesForItems(AK_appointments, myProp);
                                command += "Count: " + AK_appointments.Items.Count.ToString();
                                command += "\r\n";
                                foreach (Appointment AK_Appointment in AK_appointments)
                                {
                                    // Each appointment is mapped onto a TVTRoomEvent that carries
                                    // the room's name and id, with the appointment's item id as
                                    // idEvent.
                                    TVTRoomEvent item = new TVTRoomEvent();
                                    item.room_name = r.name;
                                    item.idEvent = AK_Appointment.Id.ToString();
                                    item.id = r.id;
                                    if (AK_Appointment.Subject != null) item.name = AK_Appointment.Subject; else item.name = "";
                                    if (AK_Appointment.Start != null)
                                    {
                                        // Start and End are converted with ToLocalTime and
                                        // formatted as yyyy-MM-dd HH:mm:ss, so a meeting starting
                                        // at 9:05 local time yields a start_time ending in
                                        // 09:05:00. The text 2000-01-01 00:00:00 is the fallback.
                                        DateTime dt = Convert.ToDateTime(AK_Appointment.Start);
                                        DateTime dtS = dt.ToLocalTime();
                                        item.start_time = dtS.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    else
                                    {
                                        item.start_time = "2000-01-01 00:00:00";
                                    }
                                    if (AK_Appointment.End != null)
                                    {
                                        DateTime dt = Convert.ToDateTime(AK_Appointment.End);
                                        DateTime dtS = dt.ToLocalTime();
                                        item.end_time = dtS.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    else
                                    {
                                        item.end_time = "2000-01-01 00:00:00";
                                    }
                                    string author = "";
                                    // author is the organizer's display name, or empty when no
                                    // organizer is set.
                                    EmailAddress o = AK_Appointment.Organizer;
                                    if (o != null)
                                    {
                                        author = o.Name;
                                    }
                                    item.author = author;
                                    string atts = "";
                                    if (AK_Appointment.Resources != null && AK_Appointment.Resources.Count > 0)
                                    {
                                        foreach (Attendee a in AK_Appointment.Resources)
                                        {
                                            if (atts == "")
                                                atts = a.Name;
                                            else
                                                atts = atts + "," + a.Name;
                                        }
                                    }
                                    atts = "";
                                    // participants lists required attendees first, then optional
                                    // ones, joined by commas. Required A and B with optional C
                                    // gives "A,B,C", and no required attendees with optional C
                                    // gives "C".
                                    if (AK_Appointment.RequiredAttendees != null && AK_Appointment.RequiredAttendees.Count > 0)
                                    {
                                        foreach (Attendee a in AK_Appointment.RequiredAttendees)
                                        {
                                            if (atts == "")
                                                atts = a.Name;
                                            else
                                                atts = atts + "," + a.Name;
                                        }
                                    }
                                    item.participants = atts;
                                    atts = "";
                                    if (AK_Appointment.OptionalAttendees != null && AK_Appointment.OptionalAttendees.Count > 0)
                                    {
                                        foreach (Attendee a in AK_Appointment.OptionalAttendees)
                                        {
                                            if (atts == "")
                                                atts = a.Name;
                                            else
                                                atts = atts + "," + a.Name;
                                        }
                                    }
                                    if (atts != "")
                                    {
                                        if (item.participants != "")
                                            item.participants = item.participants + "," + atts;
                                        else
                                            item.participants = atts;
                                    }
                                    // The trace line for each appointment comes before its
                                    // description and attachment lines, so each appointment's
                                    // block starts with its name and times.
                                    command += "Appointment: " + item.name + " start_time: " + item.start_time + " end_time: " + item.end_time;
                                    command += "\r\n";
                                    string desc = "";
                                    // Reading the body has its own try, so a failure on one
                                    // appointment leaves its description empty without stopping
                                    // the loop.
                                    try
                                    {
                                        MessageBody body = AK_Appointment.Body;
                                        if (body != null)
                                        {
                                            desc = body.Text.Trim();
                                            command += "Appointment description: " + desc;
                                            command += "\r\n";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    item.description = desc;
                                    try
                                    {
                                        // Only the names of the first three attachments go into
                                        // the trace. The surrounding try keeps an attachment error
                                        // on one appointment from ending the loop.
                                        if (AK_Appointment.HasAttachments)
                                        {
                                            AjouteDebug("Appointment has attachments");
                                            command += "Appointment has attachments";
                                            command += "\r\n";
                                            AttachmentCollection attachments = AK_Appointment.Attachments;
                                            if (attachments != null)
                                            {
                                                command += "Attachment count=" + attachments.Count;
                                                command += "\r\n";
                                                for (int ai = 0; ai < attachments.Count && ai < 3; ai++)
                                                {
                                                    FileAttachment fa = attachments[ai] as FileAttachment;
                                                    command += "attachment[" + ai + "] name=" + fa.Name;
                                                    command += "\r\n";
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return command;
        }
        /// <summary>
        /// Looks for a folder whose display name equals folderName, ignoring case, among the direct
        /// children of baseFolderId, and returns its id. It returns null when none matches or when
        /// a server call throws, after reporting the error through AjouteDebug. Deeper subfolders
        /// are not searched, since FindFolders uses a shallow traversal by default.
        /// </summary>
        private FolderId FindPublicFolder(myViewBag v, ExchangeService myService, FolderId baseFolderId, String folderName)
        {
            try
            {
                // Pages of ten folders are read starting at offset 0, requesting only DisplayName
                // and Id. With 23 children the loop reads offsets 0, 10 and 20 and stops when
                // MoreAvailable turns false.
                FolderView folderView = new FolderView(10, 0);
                folderView.OffsetBasePoint = OffsetBasePoint.Beginning;
                folderView.PropertySet = new PropertySet(FolderSchema.DisplayName, FolderSchema.Id);

                FindFoldersResults results;
                do
                {
                    results = myService.FindFolders(baseFolderId, folderView);

                    if (results == null)
                    {
                        AjouteDebug("cannot find folder " + folderName);
                        return (null);
                    }

                    foreach (Microsoft.Exchange.WebServices.Data.Folder folder in results)
                    {
                        AjouteDebug("Found folderName: "+folder.DisplayName+"  ID:"+folder.Id+" compare with name "+folderName);
                        // The first case-insensitive exact match wins, so with two folders named
                        // Room and ROOM, the one the server lists first is returned.
                        if (String.Compare(folder.DisplayName, folderName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return (folder.Id);
                        }
                    }

                    // The next request continues from the server's NextPageOffset, so each page is
                    // read once.
                    if (results.NextPageOffset.HasValue)
                    {
                        folderView.Offset = results.NextPageOffset.Value; ;
                    }

                } while (results.MoreAvailable);
            }
            catch(Exception ex)
            {
                AjouteDebug("FindPublicFolder for "+folderName+" error:"+ex.Message);
            }

            return null;
        }
    }
}
