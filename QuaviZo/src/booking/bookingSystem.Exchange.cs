/*
 * Connects rooms to Exchange Web Services, reads their calendars and booking policy, and records
 * handled events in a local XML log. GetExchangeService builds a fresh ExchangeService in
 * r.myService with app-only, delegated OAuth or basic credentials, then applies mailbox
 * impersonation and expands the booking element's room lists. getAppointmentsForRoom reads a room
 * either through the Microsoft Graph path or through EWS. In the EWS path it prepares r.myService
 * through GetExchangeServiceHead and resolves each configured calendar entry to a folder id before
 * calling getAppointments. ShowCalendarConfig copies the mailbox's stored booking policy into
 * r.bp, and handleActionsLogElt adds or refreshes an event in actionsLog.xml.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Threading.Tasks;
namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Replaces r.myService on every call, so any earlier headers or impersonation are dropped.
        /// The credential mode follows this order. App-only applies when impersonation bit 8 of
        /// Flags1 is off and the URL contains the Office 365 host. Delegated OAuth applies when
        /// both office365TenantId and Param6 are non-empty. Otherwise user and password credentials
        /// are used. All exceptions are logged and swallowed, so a failed call can leave
        /// r.myService with no credentials and nothing is reported to the caller.
        /// </summary>
        public async System.Threading.Tasks.Task GetExchangeService(sources.TVTBookingElt Be, sources.Room r)
        {
            try
            {
                // These ServicePointManager settings are process-wide, so they affect every HTTP
                // connection in the process, not just this room's service.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);
                ServicePointManager.DefaultConnectionLimit = 200;
                // The schema version must be fixed when the service is created, because it cannot
                // be changed later on the same object.
                if (r.exchange2007Mode) r.myService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                else r.myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
                string url = "";
                // A non-empty room URL overrides the element URL. For example, r.url "" with a
                // Be.url set means Be.url is used.
                if (r.url == "") url = Be.url;
                else url = r.url;
                r.myService.Url = new Uri(url);
                // mustI marks app-only mode so that the mailbox impersonation below still runs
                // even though impersonate stays false in that branch.
                bool mustI = false;
                AjouteDebug("GetExchangeService Room=" + r.name + " ID=" + r.id);
                bool impersonate = getBitFromValue(Be.Flags1, 8);
                // pour avoir un access token, il faut utiliser a priori Azure. Voir basic_routineGoogle pour un exemple!
                if (!impersonate && url.ToLower().Contains("outlook.office365.com"))
                {
                    // In app-only mode Be.user acts as the client id and the decrypted Be.password
                    // as the client secret.
                    string secret = myTVTHelper.Decrypt(Be.password);
                    AjouteDebug("Mode Application without impersonate right");
                    var scopes = new[] { "https://outlook.office365.com/.default" };
                    var cca = Microsoft.Identity.Client.ConfidentialClientApplicationBuilder.Create(Be.user)
                    .WithClientSecret(secret).WithTenantId(Be.office365TenantId)
                    .Build();
                    // Blocks on the async token request. A token failure throws to the outer
                    // catch, while a null result leaves through the return below.
                    Microsoft.Identity.Client.AuthenticationResult authResult = cca.AcquireTokenForClient(scopes)
                    .ExecuteAsync().GetAwaiter().GetResult();
                    // Returning here leaves r.myService without credentials and skips the
                    // room-list expansion.
                    if (authResult == null)
                    {
                        AjouteDebug("cannot get token");
                        return;
                    }
                    r.myService.Credentials = new Microsoft.Exchange.WebServices.Data.OAuthCredentials(authResult.AccessToken);
                    mustI = true;
                }
                else
                {
                    // Requires both values. Setting impersonate forces the "mail:" impersonation
                    // below even when bit 8 was off.
                    if (Be.office365TenantId != "" && Be.Param6 != "")
                    {
                        AjouteDebug("OAuth for room " + r.name);
                        impersonate = true;
                        // A token loaded by loadEWSToken2 wins, and Param6 is only the fallback
                        // when that call returns an empty string.
                        string token = loadEWSToken2(Be.user, Be.office365TenantId);
                        if (token == "") token = Be.Param6;
                        // The prefix "webToken," is 9 characters, so Substring(9) keeps only the
                        // part after it; "webToken,abc" becomes "abc". The value returned by
                        // Refresh_token_Elrivel is then used directly as the access token.
                        if (token.StartsWith("webToken,"))
                        {
                            string refresh_token = Refresh_token_Elrivel(Be.office365TenantId, Be.user, myTVTHelper.Decrypt(Be.password), token.Substring(9));
                            r.myService.Credentials = new Microsoft.Exchange.WebServices.Data.OAuthCredentials(refresh_token); 
                            AjouteDebug("OAuth use webToken");
                        }
                        else
                        {

                            AjouteDebug("OAuth normal");
                            // The helper is given the stored token and attached to this app's user
                            // token cache before the silent request, because AcquireTokenSilent
                            // only works from cached accounts and never prompts.
                            sources.TokenCacheHelper tch = new sources.TokenCacheHelper();
                            tch.token = token;
                            Microsoft.Identity.Client.PublicClientApplication pca = (Microsoft.Identity.Client.PublicClientApplication)Microsoft.Identity.Client.PublicClientApplicationBuilder
                            .Create(Be.user)
                            .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                            .WithAuthority(Microsoft.Identity.Client.AzureCloudInstance.AzurePublic, Be.office365TenantId)
                            .Build();
                            tch.EnableSerialization(pca.UserTokenCache);
                            var ewsScopes = new string[] { "https://outlook.office.com/EWS.AccessAsUser.All" };
                            AjouteDebug("OAuth normal1");
                            // Be.tokenIssuer is passed as the login hint. When the cache holds no
                            // matching account, MSAL throws, and the outer catch then skips
                            // impersonation and room lists.
                            var result = await pca.AcquireTokenSilent(ewsScopes, Be.tokenIssuer).ExecuteAsync();
                            AjouteDebug("OAuth normal2");
                            if (result != null)
                            {
                                AjouteDebug("OAuth for room " + r.name + " succeeded");
                                r.myService.Credentials = new Microsoft.Exchange.WebServices.Data.OAuthCredentials(result.AccessToken);
                            }
                            else
                            {
                                // On a null result the service keeps no credentials, but execution
                                // continues into impersonation and group expansion.
                                AjouteDebug("OAuth for room " + r.name + " FAILED!");
                            }
                        }
                    }
                    else
                    {
                        AjouteDebug("OAuth: password??");
                        string pass;
                        // Room values override element values field by field. For example, a room
                        // user with an empty room password gets paired with the element's
                        // decrypted password.
                        if (r.password == "") pass = myTVTHelper.Decrypt(Be.password);
                        else pass = myTVTHelper.Decrypt(r.password);
                        string user;
                        if (r.user == "") user = Be.user;
                        else user = r.user;
                        r.myService.Credentials = new WebCredentials(user, pass, null);
                    }
                }

                AjouteDebug("après OAuth");
                // Impersonation is only applied for a single "mail:" entry. A comma-separated
                // calendarName, even one starting with "mail:", leaves the service unimpersonated.
                if (impersonate | mustI)
                {
                    if (!r.calendarName.Contains(',') && r.calendarName.StartsWith("mail:"))
                    {
                        // Drops the 5-character "mail:" prefix, leaving the SMTP address to
                        // impersonate.
                        string m = r.calendarName.Substring(5);
                        // The anchor header is only added in the OAuth modes. Because r.myService
                        // is new on each call, the header key is added only once per service
                        // object.
                        if (Be.office365TenantId != "" | mustI)
                        {
                            r.myService.HttpHeaders.Add("X-AnchorMailbox", m);
                        }
                        r.myService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, m);
                    }
                }
                // Kept in its own try so that a failed group expansion is logged as exception2
                // without discarding the credentials already set.
                try
                {
                    // Be.rlu is shared by every room of the element. Each list is expanded only by
                    // the first room that reaches this point, and later rooms skip it.
                    if (Be.rlu != null && Be.rlu.Count > 0)
                    {
                        for (int i = 0; i < Be.rlu.Count; i++)
                        {
                            if (!Be.rlu[i].done)
                            {
                                // done is set before ExpandGroup runs, so a list whose expansion
                                // throws or returns no members stays marked done with an empty or
                                // partial rooms list and is never retried.
                                Be.rlu[i].done = true;
                                Be.rlu[i].rooms = new List<string>();
                                ExpandGroupResults myGroupMembers = r.myService.ExpandGroup(Be.rlu[i].rl);
                                if (myGroupMembers == null || myGroupMembers.Members == null || myGroupMembers.Members.Count == 0)
                                {
                                    continue;
                                }
                                foreach (EmailAddress address in myGroupMembers.Members)
                                {
                                    Be.rlu[i].rooms.Add(address.Address);
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    AjouteDebug("GetExchangeService exception2 for room " + r.name + ":" + ex.Message);
                }
                AjouteDebug("OAuth fin");
            }
            catch (Exception ex)
            {
                AjouteDebug("GetExchangeService exception for room " + r.name + ":" +ex.Message);
            }
        }
        /// <summary>
        /// Returns only an access token, using the same app-only and delegated paths as
        /// GetExchangeService. Unlike that method, it takes the delegated path whenever app-only
        /// does not apply, without requiring office365TenantId or Param6. It uses Be.url with no
        /// room override and returns "" on a null result or any exception.
        /// </summary>
        public async Task<string> GetExchangeServiceToken(sources.TVTBookingElt Be)
        {
            string res = "";
            try
            {
                bool impersonate = getBitFromValue(Be.Flags1, 8);
                // This is the same app-only test as in GetExchangeService, but applied to Be.url
                // only.
                if (!impersonate && Be.url.ToLower().Contains("outlook.office365.com"))
                {
                    string secret = myTVTHelper.Decrypt(Be.password);
                    AjouteDebug("Mode Application without impersonate right");
                    var scopes = new[] { "https://outlook.office365.com/.default" };
                    var cca = Microsoft.Identity.Client.ConfidentialClientApplicationBuilder.Create(Be.user)
                    .WithClientSecret(secret).WithTenantId(Be.office365TenantId)
                    .Build();
                    Microsoft.Identity.Client.AuthenticationResult authResult = cca.AcquireTokenForClient(scopes)
                    .ExecuteAsync().GetAwaiter().GetResult();
                    if (authResult == null)
                    {
                        AjouteDebug("cannot get token");
                        return "";
                    }
                    // The app-only token is returned at once, so the delegated token code below
                    // never runs in this mode.
                    return (authResult.AccessToken);
                }

                string token = loadEWSToken2(Be.user, Be.office365TenantId);
                if (token == "") token = Be.Param6;
                // Here too, Substring(9) removes the "webToken," prefix before
                // Refresh_token_Elrivel is called, and its result becomes the returned token.
                if (token.StartsWith("webToken,"))
                {
                    res = Refresh_token_Elrivel(Be.office365TenantId, Be.user, myTVTHelper.Decrypt(Be.password), token.Substring(9));
                }
                else
                {

                    sources.TokenCacheHelper tch = new sources.TokenCacheHelper();
                    tch.token = token;
                    Microsoft.Identity.Client.PublicClientApplication pca = (Microsoft.Identity.Client.PublicClientApplication)Microsoft.Identity.Client.PublicClientApplicationBuilder
                    .Create(Be.user)
                    .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                    .WithAuthority(Microsoft.Identity.Client.AzureCloudInstance.AzurePublic, Be.office365TenantId)
                    .Build();
                    tch.EnableSerialization(pca.UserTokenCache);
                    var ewsScopes = new string[] { "https://outlook.office.com/EWS.AccessAsUser.All" };
                    // When no cached account exists, this throws and the method returns "" through
                    // the catch.
                    var result = await pca.AcquireTokenSilent(ewsScopes, Be.tokenIssuer).ExecuteAsync();
                    if (result != null)
                    {
                        AjouteDebug("OAuth succeeded");
                        res = result.AccessToken;
                    }
                    else
                    {
                        AjouteDebug("OAuth FAILED!");
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("GetExchangeServiceToken exception:" + ex.Message);
            }
            return (res);
        }

        //load the appointments in a room
        //[in]				r			:	a structure of type room
        //[in]				bat			:	a structure of type Batiment
        //[in]				gpl			: list of general params
        //[in]				startDate	: the start date of the analysis
        //[in]				modeStats	: a flag to indicate statiistic mode
        //[in]          dtSpecial : si le 2e paramètre nbJourSpecial>0, ajout d'infos pour le service de supervision
        //[in]          nbJourSPecial 
        //[in,out]		debugMess	:a string to add debug information
        //[in,out]		error		:string for error message
        //returns true if an error occurs
        public bool getAppointmentsForRoom(sources.TVTBookingElt Be, sources.Room r, sources.Batiment bat
            , List<sources.GeneralParams> gpl, DateTime startDate, bool modeStats, ref string debugMess, ref string error, DateTime dtSpecial, int nbJourSpecial)
        {
            // errorAppoint is the value returned. errorFindFolder only decides whether the
            // collected debugMess is written through AjouteDebug at the end.
            bool errorAppoint = false;
            bool errorFindFolder = false;
            try
            {
                // Copies identity fields into the room. Any exception here is ignored and the
                // lookup continues.
                try
                {
                    r.idBElt = Be.idBElt;
                    r.site = bat.id;
                    r.nomBelt = Be.filename;
                    r.nomBat = bat.name;
                }
                catch
                {
                    //pas grave on continue sans 
                }
                bool publicFolder = false;
                debugMess += "getAppointmentsForRoom " + r.name + "\r\n";
                // Flag bit 15 sends the room to the Microsoft Graph path and returns its result as
                // is. That path is not given debugMess or error, so neither is filled for it.
                if (getBitFromValue(Be.Flags1, 15)) // using Microsoft Graph?
                {
                    errorAppoint = getAppointmentsForRoomForMicrosoftGraph(Be, r, bat, gpl, startDate, modeStats, dtSpecial, nbJourSpecial).GetAwaiter().GetResult();
                    return (errorAppoint);
                }
                
                string name = r.calendarName;
                // Runs synchronously, and it must finish before any folder lookup because every
                // step below uses r.myService.
                GetExchangeServiceHead(Be, r).GetAwaiter().GetResult();
                if (r.traceListener != null)
                {
                    // Cleared so that the report logged when repError is set only covers this
                    // room's lookups.
                    r.traceListener.report = "";
                }
                bool repError = false;
                Folder inbox = null;
                try
                {
                    // Precedence is: an explicit calendarId first, then an empty name for the
                    // default calendar through a null folder id, and otherwise a comma-separated
                    // list of entries.
                    if (r.calendarId != "")
                    {
                        FolderId fid = r.calendarId;
                        getAppointments(r.myService, fid, r, bat, Be, true, gpl, startDate, modeStats, ref debugMess, ref error, dtSpecial, nbJourSpecial);
                    }
                    else if (name == "")
                    {
                        try
                        {
                            debugMess += "take default calendar but cannot create event!!\r\n";
                            getAppointments(r.myService, null, r, bat, Be, true, gpl, startDate, modeStats, ref debugMess, ref error, dtSpecial, nbJourSpecial);
                        }
                        catch (Exception ex2)
                        {
                            error = "Exception2B:" + ex2.Message;
                            debugMess += "Exception2B:" + ex2.Message + "\r\n";
                            errorFindFolder = true;
                        }
                    }
                    else
                    {
                        // Each entry is resolved on its own, so a failure on one still lets later
                        // entries load. publicFolder is declared outside the loop, so once an
                        // entry sets it, it stays true for every later entry.
                        List<string> folderPaths = name.Split(',').ToList();
                        debugMess += "folderPaths count=" + folderPaths.Count + "\r\n";
                        if (folderPaths.Count > 0)
                        {
                            int i;
                            for (i = 0; i < folderPaths.Count; i++)
                            {
                                debugMess += "Calendar[" + i + "]=" + folderPaths[i] + "\r\n";
                                Microsoft.Exchange.WebServices.Data.FolderId caFolderId = null;
                                
                                // The text after the 3-character "ID:" becomes the folder's unique
                                // id through the implicit string conversion, with no server
                                // lookup.
                                if (folderPaths[i].StartsWith("ID:"))
                                {
                                    caFolderId = folderPaths[i].Substring(3);
                                    debugMess += "dot not find calendar, take from uniqueID:" + caFolderId.UniqueId + "\r\n";
                                    if (caFolderId == null)
                                    {
                                        debugMess += "cannot find uniqueID!\r\n";
                                    }
                                }
                                else if (folderPaths[i].StartsWith("mail:"))
                                {
                                    // Uses the Calendar well-known folder of the mailbox named
                                    // after "mail:", and marks it as public for getAppointments.
                                    debugMess += "take from mail address:" + folderPaths[i].Substring(5) + "\r\n";
                                    publicFolder = true;
                                    try
                                    {
                                        caFolderId = new FolderId(WellKnownFolderName.Calendar, new Microsoft.Exchange.WebServices.Data.Mailbox(folderPaths[i].Substring(5)));
                                        if (caFolderId == null) debugMess += "cannot find Id for mail address\r\n";
                                    }
                                    catch (Exception exx)
                                    {
                                        error = "Exception11:" + exx.Message;
                                        debugMess += "Exception11:" + exx.Message + "\r\n";
                                        errorFindFolder = true;
                                    }
                                }
                                else
                                {

                                    // A plain name is searched under three roots in order: the
                                    // user's Calendar, then PublicFoldersRoot, then MsgFolderRoot.
                                    // Each root is only tried if the earlier ones found nothing,
                                    // and publicFolder is only set by a match under the public
                                    // root.
                                    if (caFolderId == null)
                                    {
                                        try
                                        {
                                            inbox = Folder.Bind(r.myService, WellKnownFolderName.Calendar);
                                            if (inbox != null)
                                            {
                                                caFolderId = FindPublicFolder(r.myService, inbox.Id, folderPaths[i]);
                                                if (caFolderId != null)
                                                {
                                                    debugMess += "find Calendar in user Calendars\r\n";
                                                }
                                            }
                                        }
                                        catch (Exception exx)
                                        {
                                            error = "Exception12:" + exx.Message;
                                            debugMess += "Exception12:" + exx.Message + "\r\n";
                                            errorFindFolder = true;
                                        }
                                    }
                                    if (caFolderId == null)
                                    {
                                        try
                                        {
                                            inbox = Folder.Bind(r.myService, WellKnownFolderName.PublicFoldersRoot);
                                            if (inbox != null)
                                            {
                                                caFolderId = FindPublicFolder(r.myService, inbox.Id, folderPaths[i]);
                                                if (caFolderId != null)
                                                {
                                                    publicFolder = true;
                                                    debugMess += "find Calendar in Public Calendars\r\n";
                                                }
                                            }
                                        }
                                        catch (Exception exx)
                                        {
                                            error = "Exception13:" + exx.Message;
                                            debugMess += "Exception13:" + exx.Message + "\r\n";
                                            errorFindFolder = true;
                                        }
                                    }
                                    if (caFolderId == null)
                                    {
                                        try
                                        {
                                            inbox = Folder.Bind(r.myService, WellKnownFolderName.MsgFolderRoot);
                                            if (inbox != null)
                                            {
                                                caFolderId = FindPublicFolder(r.myService, inbox.Id, folderPaths[i]);
                                                if (caFolderId != null)
                                                {
                                                    debugMess += "find Calendar in MsgFolderRoot\r\n";
                                                }
                                            }
                                        }
                                        catch (Exception exx)
                                        {
                                            error = "Exception14:" + exx.Message;
                                            debugMess += "Exception14:" + exx.Message + "\r\n";
                                            errorFindFolder = true;
                                        }
                                    }
                                }

                                // The message reports the whole calendarName, not just the entry
                                // that failed.
                                if (caFolderId == null)
                                {
                                    debugMess += string.Format("ERROR: Can't find calendar folder {0}", name) + "\r\n";
                                }
                                    

                                if (caFolderId != null)
                                {
                                    debugMess += "OK, found Calendar " + folderPaths[i] + " ID:" + caFolderId + "\r\n";
                                    // Called once for each resolved entry, with the same room and
                                    // the same ref debugMess and error.
                                    getAppointments(r.myService, caFolderId, r, bat, Be, publicFolder, gpl, startDate, modeStats, ref debugMess, ref error, dtSpecial, nbJourSpecial);
                                }
                            }
                        }
                    }
                }
                catch (Exception exc) {
                    // This catch is the only place in the EWS path that makes the method return
                    // true. It also prepends the message to debugMess and asks for the trace
                    // report to be logged.
                    errorFindFolder = true;
                    error = "Exception3:" + exc.Message;
                    debugMess = "getAppointmentsForRoom Exception3:" + exc.Message + "\r\n" + debugMess;
                    if (errorFindFolder)
                    {
                        repError = true;
                        errorAppoint = true;
                    }
                }
                if (repError)
                {
                    if (r.traceListener != null) AjouteDebug(r.traceListener.report);
                }
            }
            catch (Exception ex)
            {
                // An exception caught here only adds to debugMess and error. The returned value is
                // unchanged.
                error = "Exception:" + ex.Message;
                debugMess = debugMess + "getAppointmentsForRoom Exception: " + ex.Message + "\r\n";
                errorFindFolder = true;
            }
            // Per-entry failures such as Exception11 to Exception14 and Exception2B reach this
            // point with errorFindFolder set and debugMess logged, yet the method still returns
            // false.
            if (errorFindFolder) {

                AjouteDebug(debugMess);
            }
            return (errorAppoint);
        }

        /// <summary>
        /// Reads the mailbox's "Calendar" user configuration and copies its booking policy into
        /// r.bp. Each BookInPolicyLegDN entry is resolved in the directory, and the first match's
        /// address is appended to r.bp.groups, which is never cleared. r.bp is created only once
        /// some entry resolves. Any exception, including a cast of a value whose type differs, is
        /// logged and leaves the remaining settings unread.
        /// </summary>
        public void ShowCalendarConfig(ExchangeService service, sources.Room r)
        {
            try
            {
                string name = r.calendarName;
                // The rest of calendarName is used as the mailbox address, converted to a Mailbox
                // by the FolderId constructor.
                if (name.StartsWith("mail:")) name = name.Substring(5);
                AjouteDebug("ShowCalendarConfig calendar Name=" + name);
                FolderId cF = new FolderId(WellKnownFolderName.Calendar, name);
                UserConfiguration calendarUserConfig = UserConfiguration.Bind(service, "Calendar", cF, UserConfigurationProperties.All);
                if (calendarUserConfig == null)
                {
                    return;
                }
                object o = null;
                if (calendarUserConfig.Dictionary.TryGetValue("BookInPolicyLegDN", out o))
                {
                    string[] tA = (string[])o;
                    int max = tA.Count();
                    for (int i = 0; i < max; i++)
                    {
                        NameResolutionCollection nameResolutions = service.ResolveName(tA[i], ResolveNameSearchLocation.DirectoryOnly, false);
                        if (nameResolutions != null && nameResolutions.Count > 0)
                        {
                            if (r.bp == null) r.bp = new sources.roomBookinPolicy();
                            r.bp.groups.Add(nameResolutions[0].Mailbox.Address.ToString());
                        }
                    }

                }
                // The other settings are copied only when r.bp exists, either from an earlier call
                // or from a resolved BookInPolicy entry. Otherwise durations and flags are
                // skipped.
                if (r.bp != null)
                {
                    object o2 = null;
                    object o3 = null;
                    object o4 = null;
                    if (calendarUserConfig.Dictionary.TryGetValue("MaximumDurationInMinutes", out o4))
                    {
                        // This is an unboxing cast, so the stored value must be exactly Int32, or
                        // the catch below ends the method.
                        r.bp.MaximumDurationInMinutes = (Int32)o4;
                    }
                    if (calendarUserConfig.Dictionary.TryGetValue("BookingWindowInDays", out o3))
                    {
                        r.bp.BookingWindowInDays = (Int32)o3;
                    }
                    if (calendarUserConfig.Dictionary.TryGetValue("ForwardRequestsToDelegates", out o2))
                    {
                        r.bp.ForwardRequestsToDelegates = (bool)o2;
                    }
                    object o5 = null;
                    if (calendarUserConfig.Dictionary.TryGetValue("AutomateProcessing", out o5))
                    {
                        r.bp.AutomateProcessing = (Int32)o5;
                    }
                    object o6 = null;
                    if (calendarUserConfig.Dictionary.TryGetValue("AllBookInPolicy", out o6))
                    {
                        r.bp.AllBookInPolicy = (bool)o6;
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("ShowCalendarConfig catch error=" + ex.Message);
                return;
            }
        }
        /// <summary>
        /// Adds or refreshes an event in actionsLog.xml under TVToolsLocalDirectory. If the file
        /// exists but cannot be loaded, a new empty log replaces it when written. Every entry with
        /// the same eventId gets a new local modified time. A new entry is appended only when none
        /// matched, and the whole file is rewritten each call.
        /// </summary>
        public void handleActionsLogElt(sources.Room r, sources.Batiment bat, sources.TVTBookingElt Be, string eventId)
        {
            try
            {
                sources.TVTActionLog actionsLog = new sources.TVTActionLog();
                string path = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\actionsLog.xml";
                if (System.IO.File.Exists(path))
                {
                    actionsLog = actionsLog.load(path);
                    if (actionsLog == null)
                    {
                        AjouteDebug("handleActionsLogElt cannot load actionsLog");
                        actionsLog = new sources.TVTActionLog();
                    }
                    else
                    {
                        AjouteDebug("handleActionsLogElt actionsLog loaded count=" + actionsLog.BElts.Count);
                    }
                }
                bool mustAdd = true;
                if (actionsLog.BElts.Count > 0)
                {
                    // The loop does not stop at the first match, so duplicate entries with that
                    // eventId are all updated.
                    for (int i = 0; i < actionsLog.BElts.Count; i++)
                    {
                        if (actionsLog.BElts[i].eventId == eventId)
                        {
                            actionsLog.BElts[i].modified = DateTime.Now;
                            mustAdd = false;
                        }
                    }
                }
                if (mustAdd)
                {
                    sources.TVTActionLogElt actionLogElt = new sources.TVTActionLogElt();
                    actionLogElt.roomName = r.name;
                    actionLogElt.roomID = r.id;
                    actionLogElt.bookingID = Be.idBElt;
                    actionLogElt.eventId = eventId;
                    actionLogElt.modified = DateTime.Now;
                    actionsLog.BElts.Add(actionLogElt);
                }
                actionsLog.write(path);
            }
            catch (Exception ex)
            {
                AjouteDebug("handleActionsLogElt exception: " + ex.Message);
            }
        }
    }
}
