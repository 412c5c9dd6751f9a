/*
 * Connects the booking system to Google Calendar and Google Drive. It turns calendar events into
 * room events, fetches their attached files, writes bookings back as calendar events, and decides
 * when a room's calendar should be fetched again. retrieveElement and
 * retrieveElementAvecOccurrence each read one fetched Event, work out its local start and end, and
 * append a TVTRoomEvent to the room's tvtr list. retrieveElement also downloads up to three
 * attachments through downloadFileMainHead and files the event into bookings. creeEventG and
 * deleteEventG authorize, find the calendar whose title equals the room name, and insert, update
 * or delete an event there. Shared state includes r.lastModified, r.calendarId, the telrevexDispo
 * cache and the caller's calendarItemS list, and most failures are logged and turned into false,
 * an empty string or a skipped event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SqlServerCe;

using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

using System.Threading;

using QuaviZo.Helper;
using System.Security.Cryptography;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;

using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;

using Google.Apis.Drive.v2;
using Google.Apis.Upload;
using UploadType = Google.Apis.Drive.v2.FilesResource.InsertMediaUpload.UploadType;
using File = Google.Apis.Drive.v2.Data.File;

namespace QuaviZo.booking {
    partial class bookingSystem {

        /// <summary>
        /// Keeps a local copy at res in line with a Drive file, and skips the download when the
        /// local last-write time already equals the file's ModifiedDate. After a download it stamps
        /// the local file with ModifiedDate, which lets the next call see the copy as current. It
        /// returns true whenever file is non-null and nothing throws, whatever downloadFile
        /// reported. It returns false for a null file or when an exception is caught and logged.
        /// </summary>
        public bool downloadFileMain2(DriveService _service, Google.Apis.Drive.v2.Data.File file, string res) {
            try {
                if (file != null) {
                    bool shallDownload = true;
                    // With no ModifiedDate on the Drive file there is nothing to compare, so the
                    // file is downloaded every time.
                    if (file.ModifiedDate != null) {
                        if (System.IO.File.Exists(res)) {                            
                            FileInfo fi = new System.IO.FileInfo(res);
                            DateTime d= (DateTime)file.ModifiedDate;
                            // The comparison is exact to the tick. For example, a ModifiedDate of
                            // 10:15:03.250 against a local stamp of 10:15:03.000 counts as
                            // different and triggers a new download.
                            if (fi.LastWriteTime == d) {
                                shallDownload = false;
                                AjouteDebugGoogleSync("downloadFileMain2 same date, do not download");
                            }
                        }
                    }
                    if (shallDownload) {
                        // The folders along res are created first because WriteAllBytes in
                        // downloadFile needs the target directory to exist.
                        myTELREVEXHelper.creeTousDirectory(res);
                        downloadFile(_service, file, res);

                        if (file.ModifiedDate != null) {
                            if (System.IO.File.Exists(res)) {
                                FileInfo fi = new System.IO.FileInfo(res);
                                // Stamping the copy with the Drive modification time sets up the
                                // state that the equality check above relies on; without it every
                                // call would download again.
                                fi.LastWriteTime = (DateTime)file.ModifiedDate;
                            }
                        }
                    }             
                    return true;
                }
            } catch (Exception ex) {
                AjouteDebugGoogleSync("downloadFileMain2 Exception: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Download a file
        /// </summary>
        /// <param name="_service">Drive API service instance.</param>
        /// <param name="_fileResource">Drive API Files resource.</param>
        /// <param name="_saveTo">location of where to save it to.</param>        
        public bool downloadFile(DriveService _service, Google.Apis.Drive.v2.Data.File _fileResource, string _saveTo) {
            // The fetch goes through the service's own HttpClient, so the request carries the same
            // credentials as the Drive API calls. A file with a null or empty DownloadUrl is
            // logged and reported as false without any network call.
            if (!String.IsNullOrEmpty(_fileResource.DownloadUrl)) {
                try {
                    var x = _service.HttpClient.GetByteArrayAsync(_fileResource.DownloadUrl);
                    // Reading Result blocks the calling thread until the whole body has arrived,
                    // and the entire file sits in memory before it is written. A network failure
                    // surfaces here as an exception, which the catch below logs before returning
                    // false.
                    byte[] arrBytes = x.Result;
                    // WriteAllBytes replaces any file already at _saveTo.
                    System.IO.File.WriteAllBytes(_saveTo, arrBytes);
                    AjouteDebug("downloadFile: ok");
                    return true;
                } catch (Exception ex) {
                    AjouteDebug("downloadFile: an error occurred: " + ex.Message);
                    return false;
                }
            } else {
                AjouteDebug("downloadFile: The file doesn't have any content stored on Drive.");
                return false;
            }
        }        

        // List all of the user's files , retrieve all files
        public List<Google.Apis.Drive.v2.Data.File> GetFiles(DriveService service, string search) {
            // Collects every file matching the optional Drive query by following page tokens until
            // the service stops returning one. On an exception the error is logged and the pages
            // already gathered are returned, so a partial list looks the same to the caller as a
            // complete one.
            List<Google.Apis.Drive.v2.Data.File> result = new List<Google.Apis.Drive.v2.Data.File>();            
            try {
                Google.Apis.Drive.v2.FilesResource.ListRequest request = service.Files.List();
                // Asks for up to 1000 files per page; larger result sets arrive over several pages
                // through the loop below.
                request.MaxResults = 1000;
                // A null search lists files without any query filter.
                if (search != null) {
                    request.Q = search;
                }
                Google.Apis.Drive.v2.Data.FileList files = request.Execute();
                // A page with null Items ends the loop, just as a missing NextPageToken does.
                while (files.Items != null) {
                    foreach (Google.Apis.Drive.v2.Data.File item in files.Items) {
                        result.Add(item);
                    }

                    if (files.NextPageToken == null) {
                        break;
                    }

                    // The same request object is reused with only PageToken changed, so the query
                    // and page size carry over. For example, 2500 matches arrive as pages of 1000,
                    // 1000 and 500, and the last page has no token.
                    request.PageToken = files.NextPageToken;
                    files = request.Execute();
                }
            } catch (Exception ex) {
                AjouteDebug("Google GetFiles error=" + ex.Message);
            }

            return result;
        }

        // <summary>
        // Download an event attachment
        // </summary>
        // <param name="service1">Drive API service instance.</param>
        // <param name="att">Calendar event attachment.</param>
        // <returns>Path of the downloaded file if successful, empty otherwise.</returns>                
        public string downloadFileMainHead(DriveService service1, Google.Apis.Calendar.v3.Data.EventAttachment att) {            
            // Stays empty unless one of the two routes below succeeds; retrieveElement stores this
            // value directly as an attachment reference.
            string item = "";
            try {
                // first solution 1
                bool mustDownload = false;
                try {
                    // First route: look the attachment up as a Drive file and pass it to
                    // downloadFileMain, whose result becomes the returned reference. Only a null
                    // result or an exception from this lookup switches to the direct download
                    // below.
                    Google.Apis.Drive.v2.Data.File f = service1.Files.Get(att.FileId).Execute();
                    if (f == null) {
                        mustDownload = true;
                    } else {
                        item = this.downloadFileMain(service1, f);
                    }                                        
                } catch (Exception ex) {
                    AjouteDebug("downloadFileMainHead Exception1: " + ex.Message);
                    mustDownload = true;
                }
                // alternative
                if (mustDownload) {                    
                    try {
                        // Second route: the export URL for the file id, fetched with a plain
                        // WebClient rather than through the Drive service's credentials.
                        String url = "https://drive.google.com/uc?export=download&id=" + att.FileId;
                        string ext = "";
                        try {
                            // For example, the title "plan.jpg" gives ".jpg", which is trimmed to
                            // "jpg" below.
                            ext = Path.GetExtension(att.Title);
                        } catch { }
                        if (ext.StartsWith(".")) {
                            ext = ext.Substring(1);
                        } else {
                            // recup l'extension en tenant compte
                            try {
                                // When the title has no extension, the part of the MIME type after
                                // its last slash is used instead, so "image/png" gives "png". A
                                // MIME type without a slash is used whole.
                                ext = att.MimeType;
                            } catch { }
                            if (ext != "") {
                                int n = ext.LastIndexOf('/');
                                if (n != -1) {
                                    ext = ext.Substring(n + 1);
                                }
                            }
                        }

                        // cas ou le fichier est dispo_xxx.jpg, il faut le renommer en dispo_
                        // c'est pour déterminer automatiquement le type d'écran
                        string toAdd="";
                        // For example, the title "dispo_146.jpg" yields toAdd "_dispo_146", so the
                        // stored name becomes the file id followed by "_dispo_146.jpg".
                        // retrieveElement later searches the returned reference for these dispo_
                        // and logo_ markers. When a title holds both markers, both tests produce
                        // the same value.
                        if (att.Title.IndexOf("dispo_", StringComparison.OrdinalIgnoreCase)>= 0) {
                            toAdd = "_" + Path.GetFileNameWithoutExtension(att.Title);
                        }
                        if (att.Title.IndexOf("logo_", StringComparison.OrdinalIgnoreCase) >= 0) {
                            toAdd = "_" + Path.GetFileNameWithoutExtension(att.Title);                            
                        }                                                

                        string baseDir = myTELREVEXHelper.TELREVEX.TVToolsDir + @"\misc\temp\googleDrive\";
                        string filePath = (baseDir + att.FileId + toAdd + "." + ext);
                        // Both paths are resolved before they are compared. A name that resolves
                        // outside baseDir, for example through ".." segments in the file id, makes
                        // the method log and return an empty reference without writing anything.
                        if (!Path.GetFullPath(filePath).StartsWith(Path.GetFullPath(baseDir), StringComparison.OrdinalIgnoreCase)) {
                            AjouteDebug("downloadFileMainHead invalid file name for attachment " + att.FileId);
                            return "";
                        }
                        myTELREVEXHelper.TELREVEX.creeTousDirectory(filePath);
                        // An existing file of that name is reused as it is, so this route does not
                        // fetch it again even if the attachment has since changed under the same
                        // id and title.
                        if (!System.IO.File.Exists(filePath)) {
                            AjouteDebug("downloadFileMain must download " + url + " to " + filePath);
                            Uri myUri = new Uri(url);
                            // DownloadFile blocks until it finishes and throws on HTTP or disk
                            // errors; the catch below logs these and item stays empty.
                            using (var client = new WebClient()) {
                                client.DownloadFile(myUri, filePath);
                            }
                        }
                        // The returned value is a media reference under TELREVEXCloud, not the
                        // disk path; it mirrors the folder used for filePath. An empty string
                        // means neither route produced a file.
                        item = "TELREVEXCloud:Medias/misc/temp/googleDrive/" + att.FileId + toAdd + "." + ext;                        
                    } catch (Exception ex) {
                        AjouteDebug("Attachments Exception2: " + ex.Message);
                    }
                }
            } catch (Exception ex) {
                AjouteDebug("downloadFileMainHead Exception: " + ex.Message);
            }                        
            return item;
        }

        /// <summary>
        /// Adds a calendar event to the room and its bookings
        /// </summary>
        private void retrieveElement(Event res, QuaviZo.sources.Room r, DriveService service1, QuaviZo.sources.TVTBooking b,
                                     QuaviZo.sources.TVTBooking b1,
                                     List<string> calendarItemS, DateTime startTime,
                                     DateTime endTime, DateTime endTime1) {
            // recup des attachments
            try {                
                // Builds at most one TVTRoomEvent from res: the event needs a start and an end, a
                // non-null status that is not cancelled, a place in the requested window, and a
                // key not yet in calendarItemS. The event is appended to r.tvtr, goes into b when
                // it starts before endTime1, and goes into b1 in every case. Any exception is
                // logged and ends the call.
                DateTime d;
                DateTime ts;
                DateTime te;

                /* start */

                // two possible cases all day and another day
                if (res.Updated != null) {
                    // r.lastModified keeps the latest Updated stamp seen across all of the room's
                    // events; an older stamp never lowers it.
                    d = (DateTime)res.Updated;
                    if (r.lastModified < d) {
                        r.lastModified = d;
                    }
                }
                // A timed event carries Start.DateTime and an all-day event only the Start.Date
                // string. The first is converted to local time, and the second is parsed to
                // midnight of that day, so "2017-11-22" becomes 22 November 2017 at 00:00.
                if (res.Start.DateTime == null) {
                    if (res.Start.Date == null) {
                        AjouteDebug(" for " + res.Summary + " Start.DateTime and Date are null! Forget it");
                        return;
                    }
                    // case all day 2017-11-22                        
                    ts = Convert.ToDateTime(res.Start.Date);
                } else {
                    ts = ((DateTime)res.Start.DateTime).ToLocalTime();                        
                }

                // The end is derived the same way, and an event missing both forms is dropped
                // before anything is added.
                if (res.End.DateTime == null) {
                    if (res.End.Date == null) {
                        AjouteDebug(" for " + res.Summary + " End.DateTime and Date are null! Forget it");
                        return;
                    }
                    // case all day 2017-11-22                        
                    te = Convert.ToDateTime(res.End.Date);                    
                } else {
                    te = ((DateTime)res.End.DateTime).ToLocalTime();
                }

                // An event with a null Status is only logged and is never added.
                if (res.Status != null) {
                    if (res.Status.Contains("event.canceled")) {
                        if (p.modeDebug) AjouteDebug("event cancelled!");
                    } else {
                        // this avoid recurring booking from beginning to end on Native!
                        int missInRange = 0;
                        // An event that ends at or before startTime, or starts at or after
                        // endTime, is skipped. For example, with a window of 08:00–20:00, an event
                        // from 07:00 to 08:00 ends exactly at startTime and is left out.
                        if (te <= startTime || ts >= endTime) {
                            // must not add that recurring event, it is far apart in time than start / end range
                            missInRange = 0;
                        } else {
                            // In current-day mode only an event running at this moment is kept.
                            // With now at 09:30, an event from 09:00 to 10:00 is kept and one from
                            // 10:00 to 11:00 is not.
                            if (currentDay) {
                                if (ts <= DateTime.Now && DateTime.Now <= te) {
                                    // must add that event, it is in between now!
                                    missInRange = 1;
                                } else {
                                    // must not add that event, it is past or future current time
                                    missInRange = 0;
                                }
                            } else {
                                // similar to TVTW, add events with start or end in specified range.
                                if (ts < startTime && te < startTime) {
                                    missInRange = 0;
                                } else {
                                    missInRange = 1;
                                }
                            }
                        }
                        if (missInRange == 1) {


                            // fabrique multi chaine pour savoir ce qui s'est passé
                            String multi = r.name + " " + res.Summary; // a recuperer pour faire comparaison
                            if (res.Description != null) {
                                multi += " " + res.Description;
                            }
                            if (res.Location != null) {
                                multi += " " + res.Location;
                            }
                            // The key is built from room name, summary, description, location,
                            // start, end, creator display name and participants, joined with
                            // spaces. Times enter at second precision in local time, so
                            // occurrences of a recurring event on different days give different
                            // keys, and a change to any of these fields also gives a new key.
                            multi += " " + ts.ToString("yyyy-MM-dd HH:mm:ss");
                            multi += " " + te.ToString("yyyy-MM-dd HH:mm:ss");

                            // creatorName falls back to the creator's email when there is no
                            // display name, but only a display name goes into the key.
                            string creatorName = "";
                            if (res.Creator != null) {
                                if (res.Creator.DisplayName != null) {
                                    multi += " " + res.Creator.DisplayName;
                                    creatorName = res.Creator.DisplayName;
                                } else {
                                    if (res.Creator.Email != null) {
                                        creatorName = res.Creator.Email;
                                    }
                                }
                            }
                            // ne sert qu'a trouver les differences avec le calendrier precedent!

                            // recupere les participants sous forme de chaine
                            string participants = "";
                            if (res.Attendees != null && res.Attendees.Count > 0) {
                                foreach (EventAttendee a in res.Attendees) {
                                    string itemAtt = "";
                                    if (a.DisplayName != null) {
                                        itemAtt = a.DisplayName;
                                    } else {
                                        itemAtt = a.Email;
                                    }
                                    // The creator is left out of participants, matched against
                                    // creatorName, and empty entries are skipped. For example,
                                    // attendees named A and B plus the creator give "A;B".
                                    if (itemAtt != null && itemAtt != "" && itemAtt != creatorName) {
                                        if (participants != null && participants != "") {
                                            participants += ";";
                                        }
                                        participants += itemAtt;
                                    }
                                }
                            }
                            if (participants != null) {
                                multi += " " + participants;
                            }

                            String att1 = "";
                            String att2 = "";
                            String att3 = "";
                            String recurrence = "";
                            // Attachments are downloaded only when a booking b is supplied, and
                            // only the first three are used; a failed download leaves its slot
                            // empty.
                            if (b!= null) {
                                try {
                                    if (res.Attachments!= null && res.Attachments.Count > 0) {
                                        if (res.Attachments.Count > 0) {
                                            att1 = downloadFileMainHead(service1, res.Attachments[0]);
                                        }
                                        if (res.Attachments.Count > 1) {
                                            att2 = downloadFileMainHead(service1, res.Attachments[1]);
                                        }
                                        if (res.Attachments.Count > 2) {
                                            att3 = downloadFileMainHead(service1, res.Attachments[2]);
                                        }
                                    }
                                } catch (Exception ex) {
                                    AjouteDebug("Attachments Exception: " + ex.Message);
                                }
                            }
                            // Only the first recurrence line is kept, with its prefix such as
                            // "RRULE:" still in place.
                            if (res.Recurrence != null && res.Recurrence.Count > 0) {
                                recurrence = res.Recurrence[0];
                            }

                            bool eventB = false;
                            // calendarItemS belongs to the caller and grows with each new key
                            // across calls, so an event whose key is already recorded is not added
                            // again.
                            if (calendarItemS.Count > 0) {
                                for (int i = 0; i < calendarItemS.Count; i++) {
                                    if (calendarItemS[i] == multi) {
                                        if (p.modeDebug) AjouteDebug("same event detected");
                                        eventB = true;                                                                                    
                                        break;
                                    }
                                }
                            }
                            if (eventB == false) {
                                // The key is recorded before the event is built, so if building
                                // throws, the same key is still treated as seen on later calls
                                // with this list.
                                calendarItemS.Add(multi);
                                // create event
                                sources.TVTRoomEvent e = new sources.TVTRoomEvent();
                                if (res.Summary != null) {
                                    e.name = res.Summary;
                                }
                                if (res.Description != null) {
                                    e.description = res.Description;
                                }
                                e.room_name = r.name;
                                e.signage_name = r.signageName;
                                // An empty signage name falls back to the room name.
                                if (e.signage_name == "") {
                                    e.signage_name = e.room_name;
                                }
                                if (res.Location != null) {
                                    e.location = res.Location;
                                }

                                // start_time and end_time are text copies of ts and te, such as
                                // "2017-11-22 09:00:00", kept alongside the DateTime values.
                                e.start_time = ts.ToString("yyyy-MM-dd HH:mm:ss");
                                e.end_time = te.ToString("yyyy-MM-dd HH:mm:ss");
                                e.startTime = ts;
                                e.endTime = te;
                                // idEvent keeps the calendar event id, which creeEventG and
                                // deleteEventG expect as appID.
                                e.idEvent = res.Id;
                                e.author = creatorName;
                                e.id = r.id;
                                e.participants = participants;

                                // la sequence est importante pour les dispositions et logo
                                // s'il y a des rendezvous sinon il faut les déplacer dans le tableau
                                // en prenant en compte les autres entrées dans l'ordre naturel

                                // echange si confirmation
                                if (att1.IndexOf("dispo_", StringComparison.OrdinalIgnoreCase) >= 0) {
                                    // These swaps move a dispo_ reference into the third slot and
                                    // a logo_ reference into the first. For example, att1
                                    // "X_dispo_146.jpg", att2 "Y" and att3 "Z_logo_a.png" become
                                    // att1 "Z_logo_a.png" and att3 "X_dispo_146.jpg" after the
                                    // first swap, and the later tests find nothing more to move.
                                    // When several slots carry markers, the order of the four
                                    // tests decides the result.
                                    String temp = att3;
                                    att3 = att1;
                                    att1 = temp;
                                }
                                // test si header
                                if (att2.IndexOf("dispo_", StringComparison.OrdinalIgnoreCase) >= 0) {
                                    string temp = att3;
                                    att3 = att2;
                                    att2 = temp;
                                }
                                // test si footer
                                if (att2.IndexOf("logo_", StringComparison.OrdinalIgnoreCase) >= 0) {
                                    string temp = att1;
                                    att1 = att2;
                                    att2 = temp;
                                }
                                if (att3.IndexOf("logo_", StringComparison.OrdinalIgnoreCase) >= 0) {
                                    string temp = att1;
                                    att1 = att3;
                                    att3 = temp;
                                }
                                e.attachment1 = att1;
                                e.attachment2 = att2;
                                e.attachment3 = att3;                                                                
                                // The seat count defaults to the room capacity and is overridden
                                // below only by a non-zero number parsed from the dispo_ file
                                // name.
                                e.placeN = r.capacity.ToString();
                                if (att3.IndexOf("dispo_", StringComparison.OrdinalIgnoreCase) >= 0) {
                                    // attention si c'est une dispo on doit faire un traitement
                                    // extraire le nombre de personnes savoir s'il y a une dispo fille ou non                                    
                                    // E-09042_FleursdeManioc_80.jpg
                                    try {
                                        // For a reference ending in "_dispo_146.jpg", the text
                                        // after the last underscore is "146.jpg", which is
                                        // stripped to "146", so placeN becomes "146". A
                                        // non-numeric tail such as "var1" makes Parse throw, and
                                        // placeN keeps the capacity.
                                        int indN = e.attachment3.LastIndexOf('_');
                                        if (indN != -1) {
                                            int n = 0;
                                            n = Int32.Parse(Path.GetFileNameWithoutExtension(e.attachment3.Substring(indN + 1)));
                                            if (n != 0) {
                                                e.placeN = n.ToString();
                                            }
                                        }
                                    } catch { 
                                        // ignore
                                    }

                                    // Si c'est dispo 146 dispo_var1.jpg on recup var1  
                                    // on pourra repère text multilingue.
                                    // il faut aussi supporter les anciennes versions : 
                                    // 123456_2017-07-15--09-00--10-00--TH 
                                    // 085_2017-06-10--09-00--10-00--TH.jpg
                                    try {                                        
                                        // placeT first gets everything after "dispo_", for example
                                        // "146.jpg". Only when that tail still holds an underscore
                                        // is the part before it looked up in the dispositions
                                        // list, such as "var1" from "var1_80.jpg". A matching
                                        // entry's dispoText then replaces placeT; with no match
                                        // the raw tail stays.
                                        int indX = att3.IndexOf("dispo_", StringComparison.OrdinalIgnoreCase);
                                        string dispo = att3.Substring(indX + 6); // juste après bdispo_
                                        e.placeT = dispo;
                                        indX = dispo.IndexOf("_");
                                        if (indX != -1) {
                                            dispo = dispo.Substring(0,indX);

                                            // dispositions.xml is loaded once and cached in
                                            // telrevexDispo; a failed load is logged and is
                                            // retried on the next event.
                                            if (telrevexDispo == null) {
                                                telrevexDispo = new sources.TVTDisposition();
                                                telrevexDispo = telrevexDispo.load("dispositions.xml");
                                            }
                                            if (telrevexDispo == null) AjouteDebug("GSuite dispo3 pas pu charger telrevexDispo");
                                            else {
                                                // The lookup ignores case and takes the first
                                                // matching entry.
                                                for (int i = 0; i < telrevexDispo.Dispositions.Count; i++) {
                                                    if (String.Compare(telrevexDispo.Dispositions[i].dispo, dispo, StringComparison.OrdinalIgnoreCase) == 0) {
                                                        e.placeT = telrevexDispo.Dispositions[i].dispoText;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    } catch { }
                                }    
                                e.recurrence = recurrence;
                                if (res.ColorId != null) {
                                    e.colorID = res.ColorId;
                                }
                                // The event is added to the room even when neither booking is
                                // supplied.
                                r.tvtr.Add(e);

                                // add event in room bookings                        
                                if (b!=null || b1 != null) {
                                    // b receives only events that start before endTime1, while b1
                                    // receives every event that passed the checks above. Both
                                    // bookings may hold the same TVTRoomEvent object.
                                    if (b != null && ts < endTime1) {
                                        // event starts before 59 minutes. add it in booking
                                        b.TELREVEXRoomEvents.Add(e);
                                    }                                    
                                    if (b1 != null)
                                        b1.TELREVEXRoomEvents.Add(e);
                                }
                            }
                        }
                    }
                } else {
                    AjouteDebug("status=null");
                }
                /* end */
            } catch (System.Exception ex) {
                // After an exception the event is missing from r.tvtr and from the bookings unless
                // it had already been added.
                AjouteDebug("error retrieveElement:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Adds every non-cancelled event that has a start and an end to r.tvtr. Unlike
        /// retrieveElement, it applies no time window, no duplicate check and no booking filing,
        /// and the attachment fields stay empty. It keeps the recurrence and exception rules
        /// without their prefixes, plus the recurring event id, in the form creeEventG takes back
        /// and re-prefixes.
        /// </summary>
        private void retrieveElementAvecOccurrence(Event res, QuaviZo.sources.Room r, DriveService service1) {
            try {
                DateTime d;
                DateTime ts;                
                DateTime te;

                /* start */

                // two possible cases all day and another day
                if (res.Updated != null) {
                    // As in retrieveElement, the room's lastModified only ever moves forward.
                    d = (DateTime)res.Updated;
                    if (r.lastModified < d) {
                        r.lastModified = d;
                    }
                }
                // Dates are parsed as in retrieveElement: timed events are converted to local
                // time, all-day dates become local midnight, and an event missing both forms is
                // dropped.
                if (res.Start.DateTime == null) {
                    if (res.Start.Date == null) {
                        AjouteDebug(" for " + res.Summary + " Start.DateTime and Date are null! Forget it");
                        return;
                    }
                    // case all day 2017-11-22   
                    ts = Convert.ToDateTime(res.Start.Date);                    
                } else {
                    ts = ((DateTime)res.Start.DateTime).ToLocalTime();                    
                }

                if (res.End.DateTime == null) {
                    if (res.End.Date == null) {
                        AjouteDebug(" for " + res.Summary + " End.DateTime and Date are null! Forget it");
                        return;
                    }
                    // case all day 2017-11-22                        
                    te = Convert.ToDateTime(res.End.Date);                    
                } else {
                    te = ((DateTime)res.End.DateTime).ToLocalTime();                    
                }
                if (res.Status != null) {
                    string status = res.Status;
                    AjouteDebug(" res.Status=" + res.Status);
                    if (status.Contains("event.canceled")) {
                        if (p.modeDebug) AjouteDebug("event cancelled!");
                    } else {
                        // fabrique multi chaine pour savoir ce qui s'est passé                                                
                        AjouteDebug(" res.Summary=" + res.Summary);
                        string multi = res.Summary; // a recuperer pour faire comparaison
                        if (res.Description != null) {
                            multi += " " + res.Description;
                        }
                        if (res.Location != null) {
                            multi += " " + res.Location;
                        }
                        multi += " " + ts.ToString("yyyy-MM-dd HH:mm:ss");
                        multi += " " + te.ToString("yyyy-MM-dd HH:mm:ss");

                        // Here the creator's email is not used as a fallback. When the creator has
                        // no display name, author stays empty and participants may then include
                        // the creator's own entry.
                        string creatorName = "";
                        if (res.Creator != null) {
                            if (res.Creator.DisplayName != null) {
                                multi += " " + res.Creator.DisplayName;
                                creatorName = res.Creator.DisplayName;
                            }
                        }

                        // recupere les participants sous forme de chaine
                        string participants = "";
                        if (res.Attendees != null && res.Attendees.Count > 0) {
                            foreach (EventAttendee a in res.Attendees) {
                                string itemAtt = "";
                                if (a.DisplayName != null) {
                                    itemAtt = a.DisplayName;
                                } else {
                                    itemAtt = a.Email;
                                }
                                if (itemAtt != null && itemAtt != "" && itemAtt != creatorName) {
                                    if (participants != null && participants != "") {
                                        participants += ";";
                                    }
                                    participants += itemAtt;
                                }
                            }
                        }
                        if (participants != null) {
                            multi += " " + participants;
                        }

                        String att1 = "";
                        String att2 = "";
                        String att3 = "";
                        String recurrence = "";
                        String exception = "";
                        String recurringEventId = "";
                        if (res.Recurrence != null && res.Recurrence.Count > 0) {                          

                            // Each RRULE or EXRULE line is stored without its prefix, and a later
                            // line of the same kind replaces an earlier one; other lines are only
                            // logged. For example, "RRULE:FREQ=WEEKLY;BYDAY=MO" is stored as
                            // "FREQ=WEEKLY;BYDAY=MO".
                            for (int i=0;i < res.Recurrence.Count;i++) {

                                AjouteDebug("recurrence[" + i.ToString() + "]=" + res.Recurrence[i]);

                                if (res.Recurrence[i].StartsWith("RRULE:")) {
                                    recurrence = res.Recurrence[i];
                                    recurrence = recurrence.Replace("RRULE:", "");
                                } else if(res.Recurrence[i].StartsWith("EXRULE:")) {
                                    exception = res.Recurrence[i];
                                    exception = exception.Replace("EXRULE:", "");
                                }
                            }
                        }
                        // recurringEventId is filled only for an instance of a recurring series
                        // and stays empty otherwise.
                        if (res.RecurringEventId != null && res.RecurringEventId != "") {
                            recurringEventId = res.RecurringEventId;
                        }

                        // create event
                        sources.TVTRoomEvent e = new sources.TVTRoomEvent();
                        if (res.Summary != null) {
                            e.name = res.Summary;
                        }
                        if (res.Description != null) {
                            e.description = res.Description;
                        }
                        e.room_name = r.name;
                        e.signage_name = r.signageName;
                        if (e.signage_name == "") {
                            e.signage_name = e.room_name;
                        }
                        if (res.Location != null) {
                            e.location = res.Location;
                        }

                        e.start_time = ts.ToString("yyyy-MM-dd HH:mm:ss");
                        e.end_time = te.ToString("yyyy-MM-dd HH:mm:ss");

                        e.startTime = ts;
                        e.endTime = te;
                        e.idEvent = res.Id;
                        e.author = creatorName;
                        e.id = r.id;
                        e.participants = participants;
                        e.attachment1 = att1;
                        e.attachment2 = att2;
                        e.attachment3 = att3;
                        e.recurrence = recurrence;
                        e.exception = exception;
                        e.recurringEventId = recurringEventId;
                        AjouteDebug("recurrence=" + recurrence);

                        if (res.ColorId != null) {
                            e.colorID = res.ColorId;
                        }
                        r.tvtr.Add(e);                        
                    }
                } else {
                    AjouteDebug("status=null");
                }
                /* end */
            } catch (System.Exception ex) {
                AjouteDebug("error retrieveElement:" + ex.Message.ToString());
            }
        }

        // cccVerifie si c'est normal d'aller sur le serveur prendre le calendrier
        public bool verifieNotificationsG(QuaviZo.sources.TVTBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r) {                                   
            // Decides whether the room's calendar should be fetched now, and each true result also
            // sets r.change to 1. A room whose calendarName is "doNot" is never fetched. A pending
            // watch signal triggers a fetch once it is more than one second old. Otherwise the
            // room is fetched when at least interval minutes have passed since r.lastEWSDate, and
            // interval starts at 1 minute.
            int interval = 1;
            
            DateTime d1 = DateTime.Now;
            if (r.calendarName == "doNot") {
                return false;
            }

            TimeSpan ts;
            // test for signal received from google after a signage request
            if (r.googleWatchSignal) {
                // The signal is consumed here: the flag is cleared and its date reset to
                // 1900-01-01, so the same signal cannot trigger a second fetch.
                ts = d1.Subtract(r.googleWatchSignalDate);
                if (ts.TotalSeconds > 1) {
                    AjouteDebug("---> change=1 for room " + r.name);
                    r.googleWatchSignal = false;
                    r.googleWatchSignalDate = new DateTime(1900, 1, 1);
                    r.change = 1;
                    // However, a notification sequence may begin 
                    // where the resource is a child of the notification channel resource being stopped.
                    // This is asynchronous message. Use the change number or tag.
                    return true;
                }
            }

            // test for signal received from google after a event change signage request occured
            // prob of timesheet! must force because of wrong detection of change of date
            if (r.googleWatchEvent == 2) {
                // ts is the event date minus now, so it is negative for a past date. When the date
                // is at most 12 hours ahead, or in the past, the watch state is reset to 0. When
                // it is further ahead, the interval grows to 15 minutes; for example, a date 20
                // hours ahead gives ts of 20 hours and an interval of 15.
                ts = r.googleWatchEventDate.Subtract(d1);
                if (ts.TotalHours <= 12) {
                    r.googleWatchEvent = 0;
                    r.googleWatchEventDate = new DateTime(1900, 1, 1);
                    AjouteDebug("verifieNotificationsG for room " + r.name + " googleWatchEventDate too old! ");
                } else {
                    interval = 15;
                }
            }

            // For example, with lastEWSDate at 10:00 and now at 10:00:50, 0.83 minutes is below an
            // interval of 1, so there is no fetch; at 10:01:00 it is due. lastEWSDate itself is
            // not updated here.
            ts = d1.Subtract(r.lastEWSDate);
            if (ts.TotalMinutes >= interval) {
                AjouteDebug("verifieNotificationsG for room " + r.name + " ts.TotalMinutes=" + ((int)ts.TotalMinutes).ToString() + " minutes=" + interval.ToString());
                r.change = 1;
                return true;
            }
            return false;
        }        

        // creation d'evenement de reservation de part la borne 
        // La resa est en local 
        // creation evenement sur google calendar        
        public string creeEventG(QuaviZo.sources.TVTBookingElt Be, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r,
                                      string appID, DateTime startDate,DateTime endDate, string mytext, 
                                      string description, string recurrence, string exception, string recurringEventId, int color, ref string debugMess) {
            // Creates a calendar event when appID is empty and otherwise overwrites event appID.
            // It tries each calendar whose title equals the room name and returns the event id
            // from the first that succeeds. Without a stored-response URL, or when no calendar
            // matches, nothing is created, or an exception is logged, it returns an empty string.
            AjouteDebug("creeEventG" + mytext + " room=" + r.name);

            try {
                // Without a stored-response URL there is no token store to authorize with, so an
                // empty id is returned at once.
                if (Be.url == null || Be.url == "") return "";
                AjouteDebug("creeEventG for bat: " + bat.name + " for room:" + r.name);                
                // Authorization keeps its tokens in a SavedDataStore that wraps a StoredResponse
                // built from Be.url, and Result blocks the caller until authorization completes.
                StoredResponse sr = new StoredResponse(Be.url);
                const string client_id = "YOUR_CLIENT_ID.apps.googleusercontent.com";
                const string client_secret = "YOUR_CLIENT_SECRET";
                CalendarService service2 = null;
                UserCredential credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                    new ClientSecrets { ClientId = client_id, ClientSecret = client_secret },
                    new[] { CalendarService.Scope.Calendar },
                    "user", CancellationToken.None, new SavedDataStore( sr)).Result;
                DriveService service1 = new DriveService(new Google.Apis.Services.BaseClientService.Initializer() {
                    HttpClientInitializer = credential,
                    ApplicationName = "Drive API Sample",
                });
                service2 = new CalendarService(new Google.Apis.Services.BaseClientService.Initializer() {
                    HttpClientInitializer = credential,
                    ApplicationName = "Calendar API Sample",
                });
                AjouteDebug("service created");
                // recup calendriers
                IList<CalendarListEntry> calendars = service2.CalendarList.List().Execute().Items;                

                if (calendars != null && calendars.Count > 0) {                    
                    AjouteDebug("Calendars Count for this account: " + calendars.Count.ToString());
                    int j = 0;
                    for (j = 0; j < calendars.Count; j++) {
                        CalendarListEntry calendar = calendars[j];
                        if (r.name == calendar.Summary) {
                            if (r.calendarId != calendar.Id) {
                                r.calendarId = calendar.Id;
                            }
                            AjouteDebug(calendar.Summary+ ": Must retreive Items for this Calendar");
                            AjouteDebug("calendarID:"+calendar.Id);
                            // recup des events
                            if (appID == null || appID == "") {

                                AjouteDebug("must create event");
                                Google.Apis.Calendar.v3.Data.Event new_event = new Google.Apis.Calendar.v3.Data.Event();                                
                                new_event.Summary = mytext;
                                new_event.Description = description;                            
                                // Location is always set to the room name.
                                new_event.Location = r.name;
                                new_event.Start = new EventDateTime();                                                                
                                new_event.Start.DateTime = startDate;
                                new_event.End = new EventDateTime();                                
                                new_event.End.DateTime = endDate;
                                // A colour of 0 means none is set, so the event keeps the calendar
                                // default on insert or its current colour on update.
                                if (color != 0) new_event.ColorId = color.ToString();
                                // Rules arrive without prefixes, in the form
                                // retrieveElementAvecOccurrence stores them, and get "RRULE:" and
                                // "EXRULE:" back here. For example, "FREQ=DAILY;COUNT=5" becomes
                                // "RRULE:FREQ=DAILY;COUNT=5".
                                List<String> occ = new List<String>();
                                if (recurrence != null && recurrence != "") {
                                    occ.Add("RRULE:" + recurrence);
                                }
                                if (exception != null && exception != "") {
                                    occ.Add("EXRULE:" + exception);
                                }
                                // A time zone is attached only when there are rules; a one-off
                                // event keeps just its DateTime values.
                                if (occ.Count > 0) {
                                    new_event.Recurrence = occ;
                                    new_event.Start.TimeZone = "Europe/Paris";
                                    new_event.End.TimeZone = "Europe/Paris";
                                }
                                if (recurringEventId != null && recurringEventId != "") {
                                    new_event.RecurringEventId = recurringEventId;
                                }
                                Google.Apis.Calendar.v3.Data.Event createdEvent = service2.Events.Insert(new_event, calendar.Id).Execute();
                                // A null result moves on to the next calendar with the same title;
                                // the first successful insert returns its id.
                                if (createdEvent == null) {
                                    AjouteDebug("cannot create event for calendarID=" + calendar.Id);
                                    continue;
                                }  else{
                                    AjouteDebug("événement créé id=" + createdEvent.Id);
                                    return createdEvent.Id;
                                }
                            } else {
                                AjouteDebug("must edit event");
                                // The event is read first, so fields not set below, such as
                                // attendees, keep their values in the update.
                                Google.Apis.Calendar.v3.Data.Event gEvent = service2.Events.Get(calendar.Id, appID).Execute();
                                if (gEvent == null) {
                                    AjouteDebug("There is no event stored in the calendar with id=" + appID);
                                } else {
                                    gEvent.Summary = mytext;
                                    gEvent.Description = description;
                                    gEvent.Location = r.name;
                                    // Start and End are replaced with fresh objects, so any
                                    // earlier time zone or all-day date is dropped unless rules
                                    // set a zone again below.
                                    gEvent.Start = new EventDateTime();
                                    gEvent.Start.DateTime = startDate;
                                    gEvent.End = new EventDateTime();
                                    gEvent.End.DateTime = endDate;
                                    if (color != 0) gEvent.ColorId = color.ToString();
                                    List<String> occ = new List<String>();
                                    if (recurrence != null && recurrence != "") {
                                        occ.Add("RRULE:"+recurrence);
                                    }
                                    if (exception != null && exception != "") {
                                        occ.Add("EXRULE:" + exception);
                                    }
                                    if (occ.Count > 0) {
                                        gEvent.Recurrence = occ;
                                        gEvent.Start.TimeZone = "Europe/Paris";
                                        gEvent.End.TimeZone = "Europe/Paris";
                                    }
                                    if (recurringEventId != null && recurringEventId != "") {
                                        gEvent.RecurringEventId = recurringEventId;
                                    }
                                    // The update sends the whole modified event and replaces the
                                    // stored one; the returned id is the one read from the
                                    // calendar.
                                    service2.Events.Update(gEvent, calendar.Id, appID).Execute();
                                    return gEvent.Id;
                                }
                            }
                           
                        }
                    }
                }
            } catch (Exception ex) {
                AjouteDebug("creeEventG Exception: " + ex.Message);
            }
            return "";
        }

        // suppression d'evenement de reservation de part la borne 
        // La resa est en local
        public string deleteEventG(QuaviZo.sources.TVTBookingElt Be, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r,
                                      string appID, ref string debugMess) {
            // Deletes event appID from a calendar whose title equals the room name, using the same
            // authorization as creeEventG. It returns appID on success and an empty string
            // otherwise.
            AjouteDebug("deleteEventG room=" + r.name + " appID=" + appID);
            try {
                // As in creeEventG, a missing stored-response URL ends the call with an empty
                // result.
                if (Be.url == null || Be.url == "") return "";
                AjouteDebug("creeEventG for bat: " + bat.name + " for room:" + r.name);
                StoredResponse sr = new StoredResponse(Be.url);
                const string client_id = "YOUR_CLIENT_ID.apps.googleusercontent.com";
                const string client_secret = "YOUR_CLIENT_SECRET";
                CalendarService service2 = null;
                UserCredential credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                    new ClientSecrets { ClientId = client_id, ClientSecret = client_secret },
                    new[] { CalendarService.Scope.Calendar },
                    "user", CancellationToken.None, new SavedDataStore(sr)).Result;
                DriveService service1 = new DriveService(new Google.Apis.Services.BaseClientService.Initializer() {
                    HttpClientInitializer = credential,
                    ApplicationName = "Drive API Sample",
                });
                service2 = new CalendarService(new Google.Apis.Services.BaseClientService.Initializer() {
                    HttpClientInitializer = credential,
                    ApplicationName = "Calendar API Sample",
                });
                AjouteDebug("service created");
                // recup calendriers
                IList<CalendarListEntry> calendars = service2.CalendarList.List().Execute().Items;

                if (calendars != null && calendars.Count > 0) {
                    AjouteDebug("Calendars Count for this account: " + calendars.Count.ToString());
                    int j = 0;
                    for (j = 0; j < calendars.Count; j++) {
                        CalendarListEntry calendar = calendars[j];
                        // Every calendar whose title equals the room name is tried until a delete
                        // succeeds.
                        if (r.name == calendar.Summary) {
                            if (r.calendarId != calendar.Id) {
                                r.calendarId = calendar.Id;
                            }
                            AjouteDebug(calendar.Summary + ": Must retreive Items for this Calendar");
                            AjouteDebug("calendarID:" + calendar.Id);

                            // recup des events

                            string createdEvent = service2.Events.Delete(calendar.Id, appID).Execute();
                            if (createdEvent == null) {
                                AjouteDebug("Delete return null");
                            } else {
                                if (createdEvent != "") {
                                    AjouteDebug("must be an error=" + createdEvent);
                                } else {
                                    AjouteDebug("succeeded to delete event");
                                    return appID;
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                AjouteDebug("creeEventG Exception: " + ex.Message);
            }
            return "";            
        }

        /// <summary>
        /// Accepts a name whose part without directory and extension contains only letters a to z
        /// in either case, digits, spaces, underscores and hyphens. For example, "Salle-1.jpg"
        /// passes and "Réunion" fails at "é". An empty name passes because the loop never runs. A
        /// null name makes ToLower throw, which is logged and leaves the result true.
        /// </summary>
        public bool valideNomDirectory(string name) {
            bool resu = true;

            // validation de filename sans extension
            string path = Path.GetFileNameWithoutExtension(name);

            // boucle sur les caracteres
            try {
                // Lowercasing first lets the a–z range cover capitals as well; the extension is
                // never checked.
                string namelc = path.ToLower();
                int i, n = namelc.Length;
                for (i = 0; i < n; i++) {
                    char c = namelc[i];
                    // soyons souple isalnum
                    if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == ' ' || c == '_' || c == '-'
                        ) {
                        // caractère autorisé
                    } else {
                        // caractère non autorisé
                        resu = false;
                        // The first character outside the allowed set decides the result.
                        break;
                    }
                }
            } catch (Exception ex) {
                AjouteDebugGoogleSync("valideNomDirectory Error:" + ex.Message.ToString());
            }
            return resu;
        }        


        // ajouté le nom de son parent
        public string getFullMediaItemName1(QuaviZo.Helper.helper myTELREVEXHelper, int dirID, string file) {

            // Builds a backslash-separated path by prefixing each parent folder's name in turn,
            // with level holding the parent's id and 0 marking the top. For example, dirID 5 named
            // "b" with level 3, whose item 3 is named "a" with level 0, gives "a\b\file".
            string resu = "";

            QuaviZo.sources.MediaItems td = myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(myTELREVEXHelper.TELREVEX.myCompanyID,dirID);
            // A failed lookup at any depth returns an empty string, which then replaces the whole
            // path built so far.
            if (td == null) {
                AjouteDebugGoogleSync("getFullMediaItemName1 mi=null! for file=" + file);
            } else {
                // An item with an empty name adds no segment.
                if (td.name != "")
                    resu = td.name + "\\" + file;
                else
                    resu = file;
                if (td.level != 0) {
                    // The recursion stops only at an item whose level is 0 or at a failed lookup.
                    resu = getFullMediaItemName1(myTELREVEXHelper, td.level, resu);
                }
            }
            return resu;
        }
    }
}
