/*
 * Reads room bookings from Exchange, reads a room mailbox's booking-policy settings, and keeps an
 * XML log of events that were acted on. getAppointmentsForRoom copies booking-element and building
 * identity onto the Room, then either hands off to the Microsoft Graph routine or connects through
 * GetExchangeServiceHead and resolves one or more calendar folders, passing each one found to
 * getAppointments. Progress and failures accumulate in the ref strings debugMess and error, which
 * are flushed through AjouteDebug when an exception was caught. ShowCalendarConfig fills r.bp from
 * the mailbox's Calendar user configuration, and handleActionsLogElt loads, updates and rewrites
 * actionsLog.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuaviZo.sources;
using System.Data.SqlClient;
using System.Globalization;
using Exchange;
using western;
using System.Net.Mail;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Util.Store;
using System.Security.Cryptography.X509Certificates;
using Google.Apis.Auth;
using Google.Apis.Drive.v2;
using System.Net.Http;
using QuaviZo.Helper;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /*!
         \brief get Exchange boking informations about a room in one Exchange Bookable Element
         *
         * \param[in]     Be               Exchange boking Element
         * \param[in]     r                Room element
         * \param[in]     bat              Building element
         * \param[in]     gpl              list of Genral parameters
         * \param[in]     startDate        start date of the event
         * \param[out]    debugMess        debug message
         * 
         * \return bool  
         */
        public bool getAppointmentsForRoom(TELREVEXBookingElt Be, Room r, Batiment bat, List<GeneralParams> gpl, DateTime startDate, bool modeStats, ref String debugMess, ref String error, DateTime dtSpecial, int nbJourSpecial)
        {
            // isException is the return value and becomes true only from the Graph result or from
            // the Exception3 catch. GotException is set by any caught failure, including
            // per-folder lookups that let the loop carry on, and only decides whether debugMess is
            // dumped at the end.
            bool isException = false;
            bool GotException = false;

            // The outer try catches anything that escapes, such as failures in the Graph call or
            // in GetExchangeServiceHead; that path logs the error but leaves isException false.
            try
            {
            try
            {
                // Has its own empty catch, so a failure while copying is ignored and the fields
                // assigned before the failure are kept.
                r.idBElt = Be.idBElt;
                r.site = bat.id;
                r.nomBelt = Be.filename;
                r.nomBat = bat.name;
            }
            catch
            {

            }
            // This is declared once outside the folder loop and never reset. Once a "mail:" entry
            // or a public-folder hit sets it true, every later entry in the same list is also
            // passed to getAppointments as public.
            bool isPublic = false;
            debugMess += "getAppointmentsForRoom " + r.name + "\r\n";
            //----------------------------- special case of code with Microsoft Graf-----------------------
            if (getBitFromValue(Be.Flags1, 15))
            {
                // The async routine is waited on synchronously, and GetResult rethrows its
                // exception unwrapped into the outer catch. Its result is returned directly;
                // debugMess and error are not passed to it, so this path adds nothing more to
                // them.
                isException = getAppointmentsForRoomForMicrosoftGraph(Be, r, bat, gpl, startDate, modeStats, dtSpecial, nbJourSpecial).GetAwaiter().GetResult();
                return isException;
            }

            //-----------------------------------------exchange part------------------------------------
            string folderPath = r.calendarName;
            // Waited on synchronously before any use of r.myService below.
            GetExchangeServiceHead(Be, r).GetAwaiter().GetResult();
            if (r.traceListener != null)
            {
                // The report is cleared so that the text passed later to AjouteDebug covers only
                // this call.
                r.traceListener.report = "";
            }
            // Set only in the Exception3 catch, and it gates the dump of the trace listener
            // report.
            bool debugReport = false;


            Microsoft.Exchange.WebServices.Data.Folder rootFolder = null;

            try
            {
                // An explicit calendarId takes priority over calendarName; the string converts
                // implicitly to an EWS FolderId and is always read as public.
                if (r.calendarId != "")
                {
                    Microsoft.Exchange.WebServices.Data.FolderId calendarFolderId = r.calendarId;

                    getAppointments(r.myService, calendarFolderId, r, bat, Be, true, gpl, startDate, modeStats, ref debugMess, ref error, dtSpecial, nbJourSpecial);
                }
                else
                {
                    if (folderPath == "")
                    {

                        try
                        {
                            // default room
                            debugMess += "take default calendar but cannot create event!!\r\n";
                            // A null folder id is passed, so the calendar that getAppointments
                            // chooses is used. The debug text notes that events cannot be created
                            // this way.
                            getAppointments(r.myService, null, r, bat, Be, true, gpl, startDate, modeStats, ref debugMess, ref error, dtSpecial, nbJourSpecial);
                        }
                        catch (Exception e)
                        {
                            error = "Exception2B:" + e.Message;
                            debugMess += "Exception2B:" + e.Message + "\r\n";
                            GotException = true;
                        }
                    }
                    else
                    {
                        // StringSplitOptions.None keeps empty entries and spaces. For example,
                        // "Room A, mail:x@y" gives "Room A" and " mail:x@y"; the leading space
                        // makes the second entry fail the "mail:" test, so it is searched as a
                        // folder path instead.
                        List<string> folderPaths = folderPath.Split(new string[] { "," }, StringSplitOptions.None).ToList();
                        debugMess += "folderPaths count=" + folderPaths.Count + "\r\n";
                        if (folderPaths.Count > 0)
                        {
                            for (int i= 0; i < folderPaths.Count; i++)
                            {
                                debugMess += "Calendar[" + i + "]=" + folderPaths[i] + "\r\n";
                                Microsoft.Exchange.WebServices.Data.FolderId calendarFolderId = null;
                                // "ID:" entries are unique folder ids, "mail:" entries are mailbox
                                // addresses, and anything else is a folder name searched in three
                                // roots.
                                if (folderPaths[i].StartsWith("ID:"))
                                {
                                    //test of ID instead of path
                                    debugMess += "dot not find calendar, take from uniqueID:" + folderPaths[i].Substring(3) + "\r\n";
                                    // Drops the three-character prefix, so "ID:abc" becomes "abc",
                                    // and converts it implicitly to a FolderId.
                                    calendarFolderId = folderPaths[i].Substring(3);

                                    if (calendarFolderId == null)
                                    {
                                        debugMess += "cannot find uniqueID!\r\n";
                                    }
                                }
                                else
                                {
                                    if (folderPaths[i].StartsWith("mail:"))
                                    {
                                        debugMess += "take from mail address:" + folderPaths[i].Substring(5) + "\r\n";
                                        // Set before the id is built, so it stays true even if
                                        // construction throws.
                                        isPublic = true;
                                        try
                                        {
                                            // Targets the well-known Calendar folder of the
                                            // mailbox named after "mail:".
                                            calendarFolderId = new Microsoft.Exchange.WebServices.Data.FolderId(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Calendar, folderPaths[i].Substring(5));
                                            if (calendarFolderId == null) debugMess += "cannot find Id for mail address\r\n";
                                        }
                                        catch (Exception ee)
                                        {
                                            error = "Exception11:" + ee.Message;
                                            debugMess += "Exception11:" + ee.Message + "\r\n";
                                            GotException = true;
                                        }
                                    }
                                    else
                                    {
                                        // The id is still null here, so the fallback chain always
                                        // starts. Each stage runs only if the earlier ones found
                                        // nothing.
                                        if (calendarFolderId == null)
                                        {
                                            try
                                            {
                                                // First attempt: search for the path under the
                                                // connected account's own Calendar folder.
                                                rootFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(r.myService, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Calendar);
                                                if (rootFolder != null)
                                                {
                                                    calendarFolderId = FindPublicFolder(r.myService, rootFolder.Id, folderPaths[i]);
                                                    if (calendarFolderId != null)
                                                    {
                                                        debugMess += "find Calendar in user Calendars\r\n";
                                                    }
                                                }
                                            }
                                            catch (Exception ee)
                                            {
                                                error = "Exception12:" + ee.Message;
                                                debugMess += "Exception12:" + ee.Message + "\r\n";
                                                GotException = true;
                                            }
                                        }

                                        if (calendarFolderId == null)
                                        {
                                            try
                                            {
                                                // Second attempt: the public folders root. Only a
                                                // hit here sets isPublic.
                                                rootFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(r.myService, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.PublicFoldersRoot); if (rootFolder != null)
                                                {
                                                    calendarFolderId = FindPublicFolder(r.myService, rootFolder.Id, folderPaths[i]);
                                                    if (calendarFolderId != null)
                                                    {
                                                        isPublic = true; //IPM.Appoint.
                                                        debugMess += "find Calendar in Public Calendars\r\n";
                                                    }
                                                }
                                            }
                                            catch (Exception ee)
                                            {
                                                error = "Exception13:" + ee.Message;
                                                debugMess += "Exception13:" + ee.Message + "\r\n";
                                                GotException = true;
                                            }
                                        }
                                        if (calendarFolderId == null)
                                        {
                                            try
                                            {
                                                // Third attempt: the mailbox's MsgFolderRoot. A
                                                // failure in any stage is logged and the chain moves
                                                // on, and error keeps only the latest message.
                                                rootFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(r.myService, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.MsgFolderRoot);
                                                if (rootFolder != null)
                                                {
                                                    calendarFolderId = FindPublicFolder(r.myService, rootFolder.Id, folderPaths[i]);
                                                    if (calendarFolderId != null)
                                                    {
                                                        debugMess += "find Calendar in MsgFolderRoot\r\n";
                                                    }
                                                }
                                            }
                                            catch (Exception ee)
                                            {
                                                error = "Exception14:" + ee.Message;
                                                debugMess += "Exception14:" + ee.Message + "\r\n";
                                                GotException = true;
                                            }
                                        }

                                    }
                                }

                                if (calendarFolderId == null)
                                {
                                    // The message shows the whole folderPath string, not only the
                                    // entry that failed.
                                    debugMess += string.Format("ERROR: Can't find calendar folder {0}", folderPath) + "\r\n";
                                }

                                if (calendarFolderId != null)
                                {
                                    debugMess += "OK, found Calendar " + folderPaths[i] + " ID:" + calendarFolderId + "\r\n";
                                    // getAppointments runs once for each resolved entry, always
                                    // for the same room r, so several calendars feed one room.
                                    getAppointments(r.myService, calendarFolderId, r, bat, Be, isPublic, gpl, startDate, modeStats, ref debugMess, ref error, dtSpecial, nbJourSpecial);
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception e)
            {


                // Reached by failures the inner handlers don't catch, for example from
                // getAppointments. The message is prepended so it heads the debug text, and the
                // method will return true.
                GotException = true;
                error = "Exception3:" + e.Message;
                debugMess = "getAppointmentsForRoom Exception3:" + e.Message + "\r\n" + debugMess;
                if (GotException)
                {
                    debugReport = true;
                    isException = true;
                }
            }
            // The trace listener's report is dumped only after an Exception3 failure.
            if (debugReport)
            {
                if (r.traceListener != null) AjouteDebug(r.traceListener.report);
            }

            }
            catch (Exception e)
            {
                // This catch does not set isException, so the method returns false even though the
                // failure is logged.
                error = "Exception:" + e.Message;
                debugMess += "getAppointmentsForRoom Exception: " + e.Message + "\r\n";
                GotException = true;
            }
            // debugMess is dumped whenever any stage caught an exception, even if other calendars
            // were read successfully.
            if (GotException)
            {
                AjouteDebug(debugMess);
            }
            return isException;
        }
        /*!
         \brief get Exchange calendar parameters (not now)
         *
         * \param[in]  service       Exchange Connexion Service Head
         * \param[in]  r             Room element
         * 
         * 
         */
        public void ShowCalendarConfig(Microsoft.Exchange.WebServices.Data.ExchangeService service, Room r)
        {
            // Reads the "Calendar" user configuration of the room mailbox into r.bp. Binding,
            // name-resolution and cast failures all end in the catch, where they are only logged.
            try
            {
                string calendarName = r.calendarName;
                // Only a leading "mail:" is stripped. A comma-separated calendarName is not split,
                // so the whole string is used as the mailbox address.
                if (calendarName.StartsWith("mail:")) calendarName = calendarName.Substring(5);

                AjouteDebug("ShowCalendarConfig calendar Name=" + calendarName);

                //mailbox of the owner of the calendar
                Microsoft.Exchange.WebServices.Data.FolderId masterMailboxCal = new Microsoft.Exchange.WebServices.Data.FolderId(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Calendar, calendarName);


                // UserConfigurationProperties.All loads the Dictionary read below.
                Microsoft.Exchange.WebServices.Data.UserConfiguration userConfig = Microsoft.Exchange.WebServices.Data.UserConfiguration.Bind(service, "Calendar", masterMailboxCal, Microsoft.Exchange.WebServices.Data.UserConfigurationProperties.All);
                // if expected User Configuration was not found, then exit
                if (userConfig == null)
                    return;

                // retrieve the list of delegates who can "Book-In-Policy".
                object dictionaryObject = null;
                // Each stored delegate entry is resolved against the directory only, and the first
                // match's address is added. r.bp is created only when a delegate resolves. Because
                // groups is appended to on every call, calling again on the same room adds
                // duplicates.
                if (userConfig.Dictionary.TryGetValue("BookInPolicyLegDN", out dictionaryObject))
                {
                    string[] listMailboxDelegates = (string[])dictionaryObject;
                    // Count() on the array equals its Length.
                    for (int i = 0, n = listMailboxDelegates.Count(); i < n; i++)
                    {
                        Microsoft.Exchange.WebServices.Data.NameResolutionCollection ncol = service.ResolveName(listMailboxDelegates[i], Microsoft.Exchange.WebServices.Data.ResolveNameSearchLocation.DirectoryOnly, false);
                        if (ncol != null && ncol.Count > 0)
                        {
                            if (r.bp == null) r.bp = new sources.roomBookinPolicy();
                            r.bp.groups.Add(ncol[0].Mailbox.Address.ToString());
                        }


                    }
                }

                // if our room is authenticated to "Book-In-Policy"
                if (r.bp != null)
                {

                    object dictionaryBool = null;
                    object dictionaryint = null;
                    object dictionaryint2 = null;
                    if (userConfig.Dictionary.TryGetValue("MaximumDurationInMinutes", out dictionaryint2))
                    {
                        // The direct casts throw if a stored value has another type. That aborts
                        // the remaining reads, and values already assigned are kept.
                        r.bp.MaximumDurationInMinutes = (int)dictionaryint2;
                    }
                    if (userConfig.Dictionary.TryGetValue("BookingWindowInDays", out dictionaryint))
                    {
                        r.bp.BookingWindowInDays = ((int)dictionaryint);
                    }
                    if (userConfig.Dictionary.TryGetValue("ForwardRequestsToDelegates", out dictionaryBool))
                    {
                        r.bp.ForwardRequestsToDelegates = (bool)dictionaryBool;
                    }
                    object dictionaryint3 = null;
                    if (userConfig.Dictionary.TryGetValue("AutomateProcessing", out dictionaryint3))
                    {
                        r.bp.AutomateProcessing = (int)dictionaryint3;
                    }


                    dictionaryBool = null;
                    if (userConfig.Dictionary.TryGetValue("AllBookInPolicy", out dictionaryBool))
                    {
                        r.bp.AllBookInPolicy = (bool)dictionaryBool;
                    }
                }



            }
            catch (Exception e) { AjouteDebug("ShowCalendarConfig catch error=" + e.Message); }
        }


        /// <summary>
        /// Records that eventId was handled for this room: if an entry with that eventId already
        /// exists its timestamp is refreshed, otherwise a new entry is added, and the whole log
        /// file is then rewritten.
        /// </summary>
        public void handleActionsLogElt(Room r, Batiment bat, TELREVEXBookingElt Be, String eventId)
        {
            try
            {

                TELREVEXActionLog log = new TELREVEXActionLog();
                // The path is built with backslashes under TVToolsLocalDirectory, so it assumes
                // Windows-style separators.
                string actionsPath = myTELREVEXHelper.TELREVEX.TVToolsLocalDirectory + "\\prive\\dotnet\\TELREVEXBooking\\actionsLog.xml";
                if (File.Exists(actionsPath))
                {
                    // If loading gives null, an empty log is used instead. The write at the end
                    // then replaces the unreadable file with a log holding only the new entry.
                    log = log.load(actionsPath);
                    if (log == null)
                    {
                        AjouteDebug("handleActionsLogElt cannot load actionsLog");
                        log = new TELREVEXActionLog();
                    }
                    else
                    {
                        AjouteDebug("handleActionsLogElt actionsLog loaded count=" + log.BElts.Count);

                    }
                }
                // Stays true only when no existing entry matches. Every entry with the same
                // eventId gets its timestamp refreshed, not just the first one.
                bool chgMade = true;
                if (log.BElts.Count > 0)
                {
                    for (int i = 0; i < log.BElts.Count; i++)
                    {
                        if (log.BElts[i].eventId == eventId)
                        {
                            log.BElts[i].modified = DateTime.Now;
                            chgMade = false;
                        }
                    }
                }
                if (chgMade)
                {
                    //new elt
                    TELREVEXActionLogElt nlog = new TELREVEXActionLogElt();

                    nlog.roomName = r.name;
                    nlog.roomID = r.id;
                    nlog.bookingID = Be.idBElt;
                    nlog.eventId = eventId;
                    // DateTime.Now stores local time, not UTC.
                    nlog.modified = DateTime.Now;

                    log.BElts.Add(nlog);
                }
                // Runs on every call, including when only a timestamp changed. Any failure here is
                // only logged by the catch.
                log.write(actionsPath);


            }
            catch (Exception e)
            {
                AjouteDebug("handleActionsLogElt exception: " + e.Message);
            }
        }
    }
}
