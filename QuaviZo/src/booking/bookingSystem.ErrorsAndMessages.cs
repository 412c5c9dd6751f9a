/*
 * Gathers booking error records written as XML job files into one persisted summary tree, grouped
 * by booking element, then building, then room. It also mails a daily HTML report per booking
 * element, processes queued message text files and opens a connection to a cloud web service.
 * traiteErreurs drives the error path at most every five minutes: it loads the summary, feeds each
 * job file through traiteErreursFile, traiteErreursFileOneElt and getTVTBookingAllErrorsForRoom,
 * calls errorsMessMail, saves the summary only when its modifs flag is set, and deletes the job
 * files. State shared across calls includes lastTraiteErreurs, p, connected, oservice, IDMachine
 * and myCompanyID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using TVTBooking2;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Finds or creates the room node for t along the path booking element (matched on idBElt),
        /// then building (idBat, searched only inside that element), then room (idRoom, searched
        /// only inside that building), and returns it. Any missing level is created from t's ids
        /// and names and linked into tae, so the caller can append to the returned node at once.
        /// When ids repeat, the first match in list order wins.
        /// </summary>
        public TVTBookingAllErrorsForRoom getTVTBookingAllErrorsForRoom(ref TVTBookingAllErrors tae, TVTBookingErrorElt t)
        {
            TVTBookingAllErrorsForRoom error = new TVTBookingAllErrorsForRoom();
            // A summary loaded from a file may carry no list, so one is created before it is read.
            if(tae.BElts == null)
            {
                tae.BElts = new List<TVTBookingAllErrorsForBElt>();
            }
            // An empty list cannot contain the element, so the full three-level path is built and
            // attached directly.
            if(tae.BElts.Count == 0)
            {
                TVTBookingAllErrorsForBElt nbe = new TVTBookingAllErrorsForBElt();
                nbe.idBElt = t.idBElt;
                nbe.name = t.BEltName;
                TVTBookingAllErrorsForSite nb = new TVTBookingAllErrorsForSite();
                nb.idBat = t.idBat;
                nb.name = t.BatName;
                error = new TVTBookingAllErrorsForRoom();
                error.idRoom = t.idRoom;
                error.name = t.name;
                nb.Rooms.Add(error);
                nbe.Bats.Add(nb);
                tae.BElts.Add(nbe);
                return error;
            }
            TVTBookingAllErrorsForBElt nbe2 = null;
            for (int n = 0; n < tae.BElts.Count;n++)
            {
                if (tae.BElts[n].idBElt == t.idBElt)
                {
                    nbe2 = tae.BElts[n];
                    break;
                }
            }
            // No element has this id, so a new element is added holding one new building, which
            // holds one new room.
            if(nbe2 == null)
            {
                nbe2 = new TVTBookingAllErrorsForBElt();
                nbe2.idBElt = t.idBElt;
                nbe2.name = t.BEltName;
                TVTBookingAllErrorsForSite nb = new TVTBookingAllErrorsForSite();
                nb.idBat = t.idBat;
                nb.name = t.BatName;
                error = new TVTBookingAllErrorsForRoom();
                error.idRoom = t.idRoom;
                error.name = t.name;
                nb.Rooms.Add(error);
                nbe2.Bats.Add(nb);
                tae.BElts.Add(nbe2);
                return error;
            }
            // The element exists but has no buildings, so the building and room are created under
            // it.
            if (nbe2.Bats.Count == 0)
            {
                TVTBookingAllErrorsForSite nb = new TVTBookingAllErrorsForSite();
                nb.idBat = t.idBat;
                nb.name = t.BatName;
                error = new TVTBookingAllErrorsForRoom();
                error.idRoom = t.idRoom;
                error.name = t.name;
                nb.Rooms.Add(error);
                nbe2.Bats.Add(nb);
                return error;
            }
            TVTBookingAllErrorsForSite nb2 = null;
            for (int n = 0; n < nbe2.Bats.Count; n++)
            {
                if (nbe2.Bats[n].idBat == t.idBat)
                {
                    nb2 = nbe2.Bats[n];
                    break;
                }
            }
            // The building is unknown within this element, so a new building holding the new room
            // is appended.
            if(nb2 == null)
            {
                TVTBookingAllErrorsForSite nb = new TVTBookingAllErrorsForSite();
                nb.idBat = t.idBat;
                nb.name = t.BatName;
                error = new TVTBookingAllErrorsForRoom();
                error.idRoom = t.idRoom;
                error.name = t.name;
                nb.Rooms.Add(error);
                nbe2.Bats.Add(nb);
                return error;
            }
            error = null;
            if(nb2.Rooms.Count == 0)
            {
                error = new TVTBookingAllErrorsForRoom();
                error.idRoom = t.idRoom;
                error.name = t.name;
                nb2.Rooms.Add(error);
                return error;
            }
            // Returns the existing room when its id matches, so errors for the same room
            // accumulate in one node.
            for(int n = 0;n < nb2.Rooms.Count;n++)
            {
                if (nb2.Rooms[n].idRoom == t.idRoom)
                {
                    error = nb2.Rooms[n];
                    return error;
                }
            }
            // No room matched, so a new room is appended to the building found above.
            error = new TVTBookingAllErrorsForRoom();
            error.idRoom = t.idRoom;
            error.name = t.name;
            nb2.Rooms.Add(error);
            return error;
        }

        /// <summary>
        /// Adds one error record to its room's history in tae and marks the summary as changed.
        /// Only records with type 0 are handled; records of any other type are ignored.
        /// </summary>
        public void traiteErreursFileOneElt(ref TVTBookingAllErrors tae, TVTBookingErrorElt t)
        {
            try { 
                if(t.type == 0) // room
                {
                    TVTBookingAllErrorsForRoom error = getTVTBookingAllErrorsForRoom(ref tae, t);
                    TVTBookingAllErrorsElt nbe = new TVTBookingAllErrorsElt();
                    // When the history already holds more than four entries, the first one is
                    // removed before appending. A list that starts with five or fewer entries
                    // therefore never goes above five. For example, five entries become four, then
                    // five again after the add.
                    if (error.Elts.Count > 4) error.Elts.RemoveAt(0);
                    nbe.error = t.error;
                    nbe.dt = t.dt;
                    nbe.idRoom = t.idRoom;
                    nbe.idBat = t.idBat;
                    nbe.idBElt = t.idBElt;
                    nbe.name = t.name;
                    error.Elts.Add(nbe);
                    // Tells traiteErreurs that the summary must be written back to disk.
                    tae.modifs = true;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("traiteErreursFile Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads one job file and merges each of its records into tae, in file order. It then
        /// writes the loaded content again into the errorJobs1 folder. Exceptions are logged and
        /// not rethrown, so the caller still goes on to delete the file.
        /// </summary>
        public void traiteErreursFile(ref TVTBookingAllErrors tae, String filename)
        {
            try
            {
                TVTBookingErrors t = new TVTBookingErrors();
                // load is called on a throwaway instance and its return value replaces t. A null
                // return skips both the merge and the copy.
                t = t.load(filename);
                if(t != null)
                {
                    if(t.Elts != null && t.Elts.Count > 0)
                    {
                        for(int k = 0;k < t.Elts.Count;k++)
                        {
                            traiteErreursFileOneElt(ref tae, t.Elts[k]);
                        }
                    }
                    String destPath;
                    DateTime dt = DateTime.Now;
                    // The copy is named after the current time only, for example
                    // errors_14_03_07.xml at 14:03:07. Two files handled within the same second
                    // therefore get the same name.
                    destPath = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\errorJobs1\\errors_" + dt.ToString("HH_mm_ss") + ".xml";
                    t.write(destPath);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("traiteErreursFile Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the report recipient list from the entries of p. In mode 0, idBElt is compared
        /// with each entry's idBElt and only the first match is used. In any other mode, it is
        /// compared with the ids in each entry's Batiments, and every matching entry contributes,
        /// so the same address can appear twice.
        /// </summary>
        public List<String> getMailAddress(int idBElt, int mode = 0)
        {
            List< String > mails = new List<String>();
            if (mode == 0)
            {
                // An id of 0 returns an empty list at once, before the default-address fallback at
                // the end.
                if(idBElt == 0)
                {
                    AjouteDebug("getMailAddress idBElt=0!!");
                    return mails;
                }
                 
                if (p != null)
                {
                    if(p.TVTBookingElts != null)
                    {
                        for (int m = 0;m < p.TVTBookingElts.Count;m++)
                        {
                            AjouteDebug("getMailAddress p.TVTBookingElts[m].idBElt=" + p.TVTBookingElts[m].idBElt.ToString() + " idBElt=" + idBElt.ToString()); 
                            if ( p.TVTBookingElts[m].idBElt == idBElt)
                            {
                                // metArgument is called on the matched entry before its
                                // mailForReport is read.
                                p.TVTBookingElts[m].metArgument();
                                AjouteDebug("getMailAddress p.TVTBookingElts[m].mailForReport=" + p.TVTBookingElts[m].mailForReport);
                                if (p.TVTBookingElts[m].mailForReport != "")
                                {
                                    // Addresses are split on ';', so "a;b" gives two entries. A
                                    // trailing ';' gives an extra empty entry.
                                    List<String> mails2 = p.TVTBookingElts[m].mailForReport.Split(';').ToList();
                                    if (mails2 != null && mails2.Count > 0)
                                    {
                                        for (int k = 0; k < mails2.Count; k++) 
                                            mails.Add(mails2[k]);
                                    }
                                }
                                break;
                            }
                        }
                    }
                 }
            }
            else
            {
                if (p != null && p.TVTBookingElts != null && p.TVTBookingElts.Count > 0)
                {
                    for (int m = 0; m < p.TVTBookingElts.Count; m++)
                    {
                        TVTBookingElt elt = p.TVTBookingElts[m];
                        if(elt.Batiments != null && elt.Batiments.Count > 0)
                        {
                            for (int k = 0; k < elt.Batiments.Count; k++)
                            {
                                if (elt.Batiments[k].id == idBElt)
                                {
                                    p.TVTBookingElts[m].metArgument();
                                    if (p.TVTBookingElts[m].mailForReport != "")
                                    {
                                        List<String> mails2 = p.TVTBookingElts[m].mailForReport.Split(';').ToList();
                                        if (mails2 != null && mails2.Count > 0)
                                        {
                                            for (int n = 0; n < mails2.Count; n++)
                                                mails.Add(mails2[n]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            // Falls back to a single fixed report address, so callers never get an empty list from
            // this point.
            if (mails.Count == 0)
            {
                mails.Add("reports@mail.example");
            }
            return mails;
        }
        /// <summary>
        /// Builds and sends at most one HTML mail per booking element. Each room contributes only
        /// its latest error, and only when that error is recent and not in the list of ignored
        /// messages. lastMail on the element records the send, and it is changed only when a mail
        /// actually goes out.
        /// </summary>
        public void errorsMessMail(TVTBookingAllErrors tae)
        {
            // Dates in the table are formatted with the French culture, for example 05/03/2024
            // 14:07.
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("fr-FR");
            AjouteDebug("errorsMessMail P1");
            String cr = "<br/>\n";
            String css = "<style> table { color: #333; width: 100%; border-collapse: collapse; border-spacing: 0; } td, th { border: 1px solid #CCC; height: 16px;padding: 4px; } th {background: #F3F3F3;font-weight: bold;} </style>\n";
            // The table header is built once and reused for each booking element that has rows.
            String StrContent = "";
            StrContent += "<table>\n";
            StrContent += "<tr>\n";
            StrContent += "<th>Batiment</th>\n";
            StrContent += "<th>Room</th>\n";
            StrContent += "<th>Date</th>\n";
            StrContent += "<th>Error</th>\n";
            StrContent += "</tr>\n";
            try { 
                // Nothing is sent when the summary has no elements. A null list throws here, and
                // the exception is logged by the catch below.
                if (tae.BElts.Count == 0) return;
                for (int n = 0; n < tae.BElts.Count; n++)
                {
                    String strMail = "";
                    TVTBookingAllErrorsForBElt be = tae.BElts[n];
                    DateTime now = DateTime.Now;
                    TimeSpan lastMailTS = now.Subtract(be.lastMail);
                    bool bMail = false;
                    // A mail is due once a full day (1440 minutes) has passed since lastMail.
                    // Otherwise it is due during the 06:00 hour on a new day. For example, with
                    // lastMail yesterday at 18:00, a call today at 06:10 is only 730 minutes
                    // later, but the day differs and the hour is 6, so it sends.
                    if (lastMailTS.TotalMinutes >= 1440) // une fois par jour
                    {
                        bMail = true;
                    }
                    else
                    {
                        if (now.DayOfYear != be.lastMail.DayOfYear)
                        {
                            if (now.Hour == 6)
                                bMail = true;
                        }
                    }
                    if (bMail)
                    {
                        AjouteDebug("errorsMessMail P2");
                        // n3 makes sure the CSS, the element title and the table header are
                        // written only once per mail, before the first row. b records that at
                        // least one row was added.
                        int n3 = 0;
                        bool b = false;
                        if (be.Bats.Count > 0) {
                            for (int n1 = 0; n1 < be.Bats.Count; n1++)
                            {
                                TVTBookingAllErrorsForSite bat = be.Bats[n1];
                                if (bat.Rooms.Count > 0)
                                {
                                    for (int n4 = 0; n4 < bat.Rooms.Count; n4++)
                                    {
                                        TVTBookingAllErrorsForRoom room = bat.Rooms[n4];
                                        if (room.Elts.Count > 0)
                                        {
                                            // Only the most recent error of each room is reported.
                                            // Older entries in its history are ignored.
                                            TVTBookingAllErrorsElt e = room.Elts[room.Elts.Count - 1];
                                            bool bMail1 = true;
                                            // Errors whose text contains any of these fragments
                                            // (timeouts, unavailability, closed connections and
                                            // similar) produce no row.
                                            if (e.error.Contains("503")) bMail1 = false;
                                            if (e.error.Contains("The Url property on the ExchangeService object must be set")) bMail1 = false;
                                            if (e.error.Contains("The response received from the service didn't contain valid XML")) bMail1 = false;
                                            if (e.error.Contains("You must load or assign this property before you can read its value")) bMail1 = false;
                                            if (e.error.Contains("The operation has timed out")) bMail1 = false;
                                            if (e.error.Contains("Try again later")) bMail1 = false;
                                            if (e.error.Contains("Le délai d'attente de l'opération a expiré")) bMail1 = false;
                                            if (e.error.Contains("The remote server returned an error: (440) Login Timeout")) bMail1 = false;
                                            if (e.error.Contains("'outlook.office365.com'")) bMail1 = false;
                                            if (e.error.Contains("503")) bMail1 = false;
                                            if (e.error.Contains("Le serveur a fermé une connexion qui devait être maintenue active")) bMail1 = false;
                                            if (e.error.Contains("The underlying connection was closed")) bMail1 = false;
                   
                                            if (bMail1) {
                                                TimeSpan ts = DateTime.Now.Subtract(e.dt);
                                                // Only errors less than 24 hours old are listed, so
                                                // a room whose last error is older adds nothing.
                                                if (ts.TotalMinutes < 1440)
                                                {
                                                    b = true;
                                                    if (n3 == 0)
                                                    {
                                                        if (strMail == "") strMail = css;
                                                        n3++;
                                                        strMail += "Booking solution: " + be.name + cr;
                                                        strMail += StrContent;
                                                    }
                                                    strMail += "<tr><td>" + bat.name + "</td>\n";
                                                    strMail += "<td>" + room.name + "</td>\n";
                                                    strMail += "<td>" + e.dt.ToString("dd/MM/yyyy HH:mm", ci) + "</td>\n";
                                                    strMail += "<td>" + e.error + "</td></tr>\n";
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The table is closed only when a header was opened for this element.
                        if (n3 > 0)
                        {
                            strMail += "</table>\n";
                            strMail += cr;
                            strMail += cr;
                        }
                        if (strMail != "" && b)
                        {
                            AjouteDebug("errorsMessMail P3");
                            // getMailAddress is called in its default mode, so it matches the
                            // element's own id.
                            System.Collections.Generic.List<string> mails = getMailAddress(be.idBElt);
                            strMail += cr + "ceci est un mail envoyé de manière automatique par le cloud TVTools" + cr;
                            strMail += "TVTools";
                            // The send time is stored on the element and modifs is set, so the
                            // throttle in the check above survives a restart once traiteErreurs
                            // saves the summary.
                            be.lastMail = DateTime.Now;
                            tae.modifs = true;
                            string strSubject1 = "Cloud:" + helper.TVTSchedulerName + " - booking errors report";

                            mySendMail(mails, strSubject1, strMail, "", true, 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("errorsMessMail Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the whole error cycle. It returns at once if fewer than five minutes have passed
        /// since the last run.
        /// </summary>
        public void traiteErreurs()
        {
            try {
                DateTime dt1 = DateTime.Now;
                if (dt1.Subtract(lastTraiteErreurs).TotalMinutes < 5) return; // toutes les 5 minutes;
                // The time is stored before any work is done, so a run that fails part-way still
                // waits five minutes before the next try.
                lastTraiteErreurs = dt1;
                TVTBookingAllErrors tae = new TVTBookingAllErrors();
                String path = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\errorsMess.xml";
                if (File.Exists(path))
                {
                    tae = tae.load(path);
                }
                // A missing or unreadable summary file leaves a new, empty summary in place.
                if (tae == null) tae = new TVTBookingAllErrors();
                // The flag is cleared after loading so that only changes made in this run trigger
                // a write.
                tae.modifs = false;
                List<String> filenames = new List<String>();

                path = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\errorJobs";
         
                // Job files are collected during enumeration and deleted only after the summary is
                // saved. If the folder is missing, the exception goes to the catch below, and
                // nothing is saved or deleted.
                IEnumerable<string> fileEntries = Directory.EnumerateFiles(path, "errors_*.xml");
                foreach (String filename in fileEntries)
                {
                    AjouteDebug("traiteErreurs " + filename);
                    
                    filenames.Add(filename);
                    traiteErreursFile(ref tae, filename);
                }
                path = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\errorsMess.xml";
                errorsMessMail(tae);
                if (tae.modifs)
                {
                    tae.write(path);
                }
                if(filenames.Count > 0)
                {
                    for(int k = 0;k < filenames.Count;k++) 
                    {
                        try
                        {
                            // A file that cannot be deleted is skipped silently. It stays in the
                            // folder and is read again on the next run.
                            File.Delete(filenames[k]);
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                AjouteDebug("traiteMessages Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Passes the text of each M_*.txt file in the Messages folder to traiteMessageFile, one
        /// file at a time. It deletes the files only after the whole loop has finished. An
        /// exception while reading ends the loop before any deletion, so files already processed
        /// remain in the folder.
        /// </summary>
        public void traiteMessages()
        {
            try { 
                List<string> filenames = new List<string>();
                string path = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\Messages";
                IEnumerable<string> fileEntries = Directory.EnumerateFiles(path, "M_*.txt");

                foreach (String filename in fileEntries)
                {
                    AjouteDebug("traiteMessages " + filename);
                    StreamReader sr1 = new StreamReader(filename);
                    String strContent = sr1.ReadToEnd();
                    sr1.Close(); sr1.Dispose();
                    filenames.Add(filename);
                    traiteMessageFile(strContent);
                }
                if (filenames.Count > 0)
                {
                    for (int k = 0; k < filenames.Count; k++)
                    {
                        try
                        {
                            File.Delete(filenames[k]);
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                AjouteDebug("traiteMessages Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the platform reports no SSL policy errors.
        /// </summary>
        public bool ValidateServerCertificate1(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// Connects once to the cloud service and caches the result in connected: 0 means not yet
        /// tried, 1 means failed, 2 means connected. Any non-zero value is returned straight away
        /// without a new attempt.
        /// </summary>
        private int connectToCloud5()
        {
            if (connected != 0) return connected;
            connected = 0;
            AjouteDebug("connect to cloud5");
            try
            {
                // The callback is set on ServicePointManager, so it applies to every HTTPS request
                // made by the process, not just this service.
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate1);
                oservice = new TVToolsService.TVToolsService1();
                
                // The client certificate is added only when the file exists in the current working
                // directory. Otherwise the connection is made without it.
                if(System.IO.File.Exists("certif-cl5.cer"))
                {
                    X509Certificate file = X509Certificate.CreateFromCertFile("certif-cl5.cer");
                    oservice.ClientCertificates.Add(file);
                }

                oservice.Url = "https://cloud5.service.example/lorsadex/TVToolsWebService.asmx";
                TVToolsService.TVToolsResponseByte ret = oservice.Connect("YOUR_LOGIN", "YOUR_COMPANY", System.Security.Principal.WindowsIdentity.GetCurrent().Name);
                if (ret.error != null)
                {
                    String strMess = "connect to cloud5 service error:  " + ret.error;
                    AjouteDebug(strMess);
                    connected = 1;
                    return connected;
                }
                // v2 is the company id returned by the service. Zero means the company or password
                // was refused.
                if (ret.v2 == 0)
                {
                    // mauvaises societes ou mot de passe
                    AjouteDebug("connect to cloud5 bad company or password");
                    connected = 1;
                    return connected;
                }

                // On success, v1 and v2 are kept as the machine id and the company id for later
                // calls.
                IDMachine = ret.v1;
                myCompanyID = ret.v2;
                AjouteDebug("connect to cloud5: OK. " + "IDMachine=" + IDMachine.ToString() + " companyID=" + myCompanyID.ToString());
                connected = 2;
                return connected;
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    String strMess = "connect to cloud5  error:  " + ex.Message;
                    AjouteDebug(strMess);
                }
            }
            // Reached only after an exception, which is recorded as a failed connection.
            connected = 1;
            return connected;
        }
    }
}
