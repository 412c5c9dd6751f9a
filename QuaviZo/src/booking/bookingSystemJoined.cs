// Members of bookingSystem that only 014_QuaviZo/src/QuaviZo/booking or QuaviZo/src/booking hold,
// copied here unchanged from those files (which stay out of the build) so that the class is whole.
// From 014: bookingSystem.CoreAndRoomEvents.cs (fields, the 3-argument constructor, creeEvent/12),
// bookingSystem.GoogleCalendar.cs, bookingSystem.GrrICalRequeaSharePoint.cs; from 004: bookingSystem.CoreEarlier.cs
// (oservice, tvtoolsDir, the RENMEVIA visitor members).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using Google.Apis.Auth.OAuth2;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v2;
using Microsoft.Identity.Client;
using QuaviZo.Helper;
using QuaviZo.sources;
using TVTBooking2.TVToolsService;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        string _graphAPIEndpoint = "https://graph.microsoft.com/v1.0/me";

        string[] _scopes = new[] { "https://outlook.office.com/mail.read" };

        PublicClientApplication PublicClientApp;

        public int idBElt;

        AuthenticationResult authResult;

        public QuaviZo.sources.TVTDisposition telrevexDispo;

        public bookingSystem(string TVToolsDir1, string localDir1,int mode) // mode 0 = booking engine 1= web
        {
            localDir = localDir1;
            logfile = localDir + @"\masterLog1.txt";
            verifieDebug2();
            AjouteDebug2("enter init TELREVEXBooking");
            if (mode == 0)
            {
                if (mustTLS10)
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls;
                }
                else
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                }
            }
            success = false;
            p = null;
            error = "";
            tasks = null;
            TVToolsDir = TVToolsDir1;
            try
            {
                    myTELREVEXHelper = new Helper.helper(localDir, TVToolsDir, "logBookings", ref error, ref success);
                    if (error != "")
                    {
                        AjouteDebug2("myTELREVEXHelper error: " + error);
                    }
            }
            catch (Exception e)
            {
                AjouteDebug2("myTELREVEXHelper Exception: " + e.Message);
            }            
            verifieDebugLum();
            verifieDebugGoogleSync();
            try
            {
                string s = TVToolsDir + @"\prive\dotnet\TELREVEXBooking\jobsV2\test.txt";
                myTELREVEXHelper.creeTousDirectory(s);
                s = TVToolsDir + @"\prive\dotnet\TELREVEXBooking\errorJobs\test.txt";
                myTELREVEXHelper.creeTousDirectory(s);
                s = TVToolsDir + @"\prive\dotnet\TELREVEXBooking\googleNotifs\test.txt";
                myTELREVEXHelper.creeTousDirectory(s);
                s = TVToolsDir + @"\prive\dotnet\TELREVEXBooking\IPX800\files\test.txt";
                myTELREVEXHelper.creeTousDirectory(s);
                try
                {

                        string file3 = myTELREVEXHelper.TELREVEX.TVToolsLocalDirectory + @"\prive\dotnet\TELREVEXBooking\idDebug.txt";
                        if (System.IO.File.Exists(file3))
                        {
                            System.IO.StreamReader reader1;
                            reader1 = new System.IO.StreamReader(file3);
                            string strFileName = reader1.ReadToEnd();
                            reader1.Close();
                            reader1.Dispose();
                            idDebug = int.Parse(strFileName);
                        }
                }
                catch {}
                if (success)
                    {
                        if (myTELREVEXHelper.mySingletonForTELREVEX.myTELREVEXOptions.typeBase == 2)
                        {
                           
                            AjouteDebug("database connexion: succeeded");
                            myTELREVEXHelper.TELREVEX.telrevexEVW.updateDatabaseDefinition();
                            myTELREVEXHelper.TELREVEX.telrevex.TELREVEXUserL = myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserList(myTELREVEXHelper.TELREVEX.selectedCompaniesLevel, false);
                            p=new QuaviZo.sources.TVTBookingParam();                           
                            p.TELREVEXBookingElts = myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomBookingElts(myTELREVEXHelper.TELREVEX.selectedCompaniesLevel,0);                            
                            if ((mode == 0) && (p.TELREVEXBookingElts != null) && (p.TELREVEXBookingElts.Count != 0))
                            {
                                for (int i = p.TELREVEXBookingElts.Count - 1; i >= 0; i--)
                                {
                                    bool exec = true;
                                    if (p.TELREVEXBookingElts[i].mode == 1)
                                    {
                                        exec = true;
                                        if (getBitFromValue(p.TELREVEXBookingElts[i].flags, 3) == true)
                                        {
                                            if (mustTLS10 == false)
                                            {
                                                exec = false;
                                                myTELREVEXHelper.AjouteDebug("booking remove "+ p.TELREVEXBookingElts[i].filename);
                                                p.TELREVEXBookingElts.RemoveAt(i);
                                            }
                                        }
                                        else
                                        {
                                            if (mustTLS10 == true)
                                            {
                                                exec = false;
                                                myTELREVEXHelper.AjouteDebug("booking remove " + p.TELREVEXBookingElts[i].filename);
                                                p.TELREVEXBookingElts.RemoveAt(i);
                                            }
                                        }
                                    }

                                    if (exec == true)
                                    {
                                        p.TELREVEXBookingElts[i].Batiments = myTELREVEXHelper.TELREVEX.telrevexEVW.getBatimentSQL(p.TELREVEXBookingElts[i].idBElt, 0);
                                    }

                                }
                                generateIPXFile();
                            }
                            if ((p.TELREVEXBookingElts != null ) && (p.TELREVEXBookingElts.Count != 0))
                            {
                                p.putParams();
                                if (mode == 0)
                                {
                                    myTELREVEXHelper.AjouteDebug("booking initialized with "+ p.TELREVEXBookingElts.Count.ToString() +" elements");                                 
                                    if (p.maxEvents < 50) { p.maxEvents = 50; }
                                p.maxEvents = 1000;

                                    startGoogleSynchroTask();
                                    startCapteurTask();
                                    startTask();
                                }
                                success = true;
                            }
                            else
                            {
                                p = null;
                                success = false;
                            }                                                
                            string fileName12 = myTELREVEXHelper.TELREVEX.TVToolsLocalDirectory + @"\prive\dotnet\TELREVEXBooking\Cleode\files\toto.txt";
                            myTELREVEXHelper.creeTousDirectory(fileName12);
                            string fileName13 = myTELREVEXHelper.TELREVEX.TVToolsLocalDirectory + @"\prive\dotnet\TELREVEXBooking\Messages\toto.txt";
                            myTELREVEXHelper.creeTousDirectory(fileName13);
                        }
                        else
                        {
                            error = "not a SQL Server Database!";
                            AjouteDebug(error);
                        }
                    }
                    else
                    {
                        AjouteDebug2("success=false!");
                    }                                
            }
            catch (System.Exception e)
            {               
                AjouteDebug("bookingSystem Exception: " + e.Message);
                AjouteDebug2("bookingSystem Exception: " + e.Message);
            }
          
            AjouteDebug2("quit init TELREVEXBooking");
        }

        public async Task<string> creeEvent(QuaviZo.sources.TVTBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, string appID, DateTime startDate, DateTime endDate, string mytext, string description, string recurrence, string exception, string recurringEventId,int color)
        {
            try
            {
               switch (t.mode)
                {
                    case 0:
                    case 1: return await creeEventE(t, bat, r, appID, startDate, endDate, mytext, description);
                    case 2: break;
                    case 3: break;
                    case 4: break;                  
                    default: break;
                }
            }
            catch (System.Exception e)
            {
                AjouteDebug("creeEvent Exception: " + e.Message);
            }
            return "";            
        }

        public String chercheStatsG(TELREVEXBookingElt Be, Batiment bat, QuaviZo.sources.Room r, DateTime startDate, int nbJours)
        {
            string retour = "";

            int nb = 0;

            try
            {
                try
                {

                    if (Be.url == null || Be.url == "")
                    {
                        return "";
                    }


                    AjouteDebug("chercheStatsG for bat: " + bat.name + " for romm:" + r.name);

                    List<string> temp = new List<string>();

                    DateTime dt = startDate;
                    int nba = nbJours;
                    DateTime stopDate = dt.AddDays(nba);

                    DateTime startTime = dt;
                    DateTime endTime1 = dt.AddDays(nba);

                    // Unlike the recurrence lookup, the list is cleared before authorization, so a
                    // failure or a missing calendar leaves the room with no events.
                    r.tvtr = new List<TELREVEXRoomEvent>();

                    StoredResponse responseFrom = new StoredResponse(Be.url);
                    UserCredential credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                            new ClientSecrets
                            {
                                ClientId = "YOUR_CLIENT_ID",
                                ClientSecret = "YOUR_CLIENT_SECRET"
                            },
                            new[] { CalendarService.Scope.Calendar },
                            "user", CancellationToken.None, new SavedDataStore(responseFrom)).Result;

                    DriveService driveService = new DriveService(new Google.Apis.Services.BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "Drive API Sample"
                    });

                    CalendarService service = new CalendarService(new Google.Apis.Services.BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "Calendar API Sample"
                    });

                    if (p.modeDebug)
                    {
                        AjouteDebug("service created");
                    }

                    var request1 = service.CalendarList.List();
                    var result1 = request1.Execute();

                    if (result1.Items != null && result1.Items.Count > 0)
                    {
                        if (p.modeDebug)
                        {
                            AjouteDebug("Calendars Count for this account: " + result1.Items.Count.ToString());
                        }

                        int k = 0;
                        for (k = 0; k < result1.Items.Count; k++)
                        {

                            CalendarListEntry entry = result1.Items[k];
                            if (r.name == entry.Summary)
                            {

                                if (r.calendarId != entry.Id)
                                {
                                    r.calendarId = entry.Id;
                                }

                                if (p.modeDebug)
                                {
                                    AjouteDebug(entry.Summary + ": Must retreive Items for this Calendar");
                                }

                                if (p.modeDebug)
                                {
                                    AjouteDebug("calendarID:" + entry.Id);
                                }

                                EventsResource.ListRequest request2 = service.Events.List(entry.Id);

                                if (request2 == null)
                                {
                                    break;
                                }
                                // The window is [startDate, startDate + nbJours days). nbJours 0
                                // gives an empty window.
                                request2.TimeMin = startTime;
                                request2.TimeMax = endTime1;
                                // SingleEvents true expands recurring events into single
                                // instances. The Calendar API accepts OrderBy StartTime only in
                                // this mode.
                                request2.SingleEvents = true;
                                request2.OrderBy = EventsResource.ListRequest.OrderByEnum.StartTime;
                                request2.MaxResults = p.maxEvents;

                                var result2 = request2.Execute();
                                foreach (var eventItem in result2.Items)
                                {
                                    retrieveElement(eventItem, r, driveService, null, null, temp, startTime, endTime1, stopDate);
                                }
                                break;

                            }

                        }
                        if (k >= result1.Items.Count)
                        {
                            if (p.modeDebug)
                            {
                                AjouteDebug(r.name + ": do not retreive Items for this Calendar");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("chercheStatsG Exception: " + e.Message);
                }

                AjouteDebug("fin de chercheStatsG nombre d'events:" + nb.ToString());

                if (p.modeDebug)
                {
                    AjouteDebug("");
                }
            }
            catch (Exception e2)
            {
                if (e2.Message != null)
                {
                    AjouteDebug("chercheStatsG for bat: " + bat.name + " for romm:" + r.name + " error=" + e2.Message);
                }
            }

            return retour;

        }

        public void zipFiles()
        {
            compresseZip(myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking.zip", myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking");

            string bfiles = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\bfiles.txt";
            StreamWriter fd = new StreamWriter(bfiles);
            // Overwrites bfiles.txt with the current tick count after every zip, giving a new
            // marker value each time.
            fd.Write(DateTime.Now.Ticks.ToString());
            fd.Flush();
            fd.Close();
            fd.Dispose();

            AjouteDebug("XMLs saved.");

        }

        public void compresseZip(string filename, string sourceDir)
        {
            try
            {

                AjouteDebug("compresseZip start");

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "7za.exe";

                // The 7-Zip "a" command adds to an existing archive rather than replacing it, so
                // entries for files removed from sourceDir stay in booking.zip.
                psi.Arguments = "a -tzip \"" + filename + "\" \"" + sourceDir + "\"";

                psi.WorkingDirectory = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc";
                Process process = null;

                process = Process.Start(psi);

                Thread.Sleep(200);
                if (process != null)
                {

                    // Polls once a second for up to 300 s after a 200 ms pause, then kills 7za if
                    // it is still running. A slow compression can therefore leave a partial
                    // archive.
                    for (int j = 0; j < 300; j++)
                    {
                        if (process.HasExited)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }
                if (process != null)
                {
                    if (!process.HasExited)
                    {

                        process.Kill();
                    }
                    process.Close();
                    process.Dispose();
                    process = null;
                }


                AjouteDebug("compresseZip end");
            }
            catch (Exception e)
            {
                string b1 = e.Message;
                if (b1 != null)
                {
                    AjouteDebug("compresseZip for " + filename+ " error="+b1); ;
                }
            }
        }

        public void creeEvent(CalendarService service, string calendarID, string roomName, int min)
        {
            try
            {

                if (p.modeDebug)
                {
                    AjouteDebug("try to create event for room="+roomName+" calendarID=" + calendarID + " duration=" + min.ToString() + " min");

                }

                DateTime now = DateTime.Now;

                // The start is now with the seconds dropped. The end is start + min, rounded up to
                // the next quarter hour. For example, at 14:07 with 60 min the end is 15:07,
                // rounded to 15:15. With 0 min the end is 14:15.
                DateTime start = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);

                now = start.AddMinutes(min);

                DateTime end = now;

                if (now.Minute == 0)
                {
                    end = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
                }
                if (now.Minute > 0 && now.Minute <= 15)
                {
                    end = new DateTime(now.Year, now.Month, now.Day, now.Hour, 15, 0);
                }

                if (now.Minute > 15 && now.Minute <= 30)
                {
                    end = new DateTime(now.Year, now.Month, now.Day, now.Hour, 30, 0);
                }

                if (now.Minute > 30 && now.Minute <= 45)
                {
                    end = new DateTime(now.Year, now.Month, now.Day, now.Hour, 45, 0);

                }


                // Past :45 the end moves to the next full hour. AddHours also carries the day,
                // month and year, so 23:50 gives 00:00 on the next day.
                if (now.Minute > 45)
                {
                    now = now.AddHours(1);
                    end = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);

                }


                Event n = new Event();
                n.Summary = "Last Minute Booking";
                n.Location = roomName;
                n.Start = new EventDateTime();
                n.Start.DateTime = new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, 0);
                n.End = new EventDateTime();
                n.End.DateTime = new DateTime(end.Year, end.Month, end.Day, end.Hour, end.Minute, 0);

                Event createdEvent1 = service.Events.Insert(n, calendarID).Execute();

                if (createdEvent1 == null)
                {
                    AjouteDebug("cannot create event for calendarID=" + calendarID);
                }
                else
                {

                    if (p.modeDebug)
                    {
                        AjouteDebug("event created for calendarID=" + calendarID);
                    }
                    if (p.modeDebug)
                    {
                        AjouteDebug("start Time=" + start.ToLongTimeString());
                    }
                    if (p.modeDebug)
                    {
                        AjouteDebug("end Time=" + end.ToLongTimeString());
                    }

                }

            }
            catch (Exception e)
            {

                AjouteDebug("creeEvent Exception: " + e.Message);

            }

        }

        public void creeEvent(CalendarService service, string calendarID, string roomName, DateTime startt, DateTime endt, string subject,int color,String author)
        {
            try
            {

                if (p.modeDebug)
                {
                    AjouteDebug("try to create event for room=" + roomName + " calendarID=" + calendarID);

                }

                Event n = new Event();
                n.Summary = subject;
                // An empty author sets no description.
                if (author != "")
                {
                    n.Description = "reserved by " + author;
                }

                n.Location = roomName;
                n.Start = new EventDateTime();
                n.Start.DateTime = startt;
                n.End = new EventDateTime();
                n.End.DateTime = endt;

                // A color of 0 keeps the calendar's default color; any other value is sent as the
                // event's ColorId string.
                if (color != 0)
                {
                    n.ColorId = color.ToString();
                }
                Event createdEvent1 = service.Events.Insert(n, calendarID).Execute();

                if (createdEvent1 == null)
                {
                    AjouteDebug("cannot create event for calendarID=" + calendarID);
                }
                else
                {
                    if (p.modeDebug)
                    {
                        AjouteDebug("event created for calendarID=" + calendarID);
                    }
                    if (p.modeDebug)
                    {
                        AjouteDebug("start Time=" + startt.ToLongTimeString());
                    }
                    if (p.modeDebug)
                    {
                        AjouteDebug("end Time=" + endt.ToLongTimeString());
                    }
                }

            }
            catch (Exception e)
            {
                AjouteDebug("creeEvent Exception: " + e.Message);
            }

        }

        public void modifieEvent(CalendarService service, string calendarID, string eventID, int min)
        {
            try
            {
                if (p.modeDebug)
                {
                    AjouteDebug("try to modify event for calendarID=" + calendarID + " eventId="+eventID+" duration=" + min.ToString() + " min");

                }

                Event eventConcerned = service.Events.Get(calendarID, eventID).Execute();
                if (eventConcerned == null)
                {
                    AjouteDebug("There is no event stored in the calendar with that id");
                    return;
                }

                // All-day events carry End.Date rather than End.DateTime, so they are left
                // untouched here and nothing is sent.
                if (eventConcerned.End.DateTime != null)
                {
                    DateTime end;

                    end = eventConcerned.End.DateTime.Value;
                    end = end.AddMinutes(min);
                    
                    DateTime endf = end;

                    // Rounds the new end up to the next quarter hour; a minute already on :00 is
                    // kept. For example, end 10:50 + 30 min = 11:20 becomes 11:30, and 11:50
                    // becomes 12:00. 23:50 becomes 00:00 on the next day because AddHours carries
                    // the date.
                    if (end.Minute == 0)
                    {
                        endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0);
                    }
                    if (end.Minute > 0 && end.Minute <= 15)
                    {
                        endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 15, 0);
                    }

                    if (end.Minute > 15 && end.Minute <= 30)
                    {
                        endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 30, 0);
                    }

                    if (end.Minute > 30 && end.Minute <= 45)
                    {
                        endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 45, 0);

                    }


                    if (end.Minute > 45)
                    {
                        end = end.AddHours(1);
                        endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0);

                    }

                    eventConcerned.End.DateTime = new DateTime(endf.Year, endf.Month, endf.Day, endf.Hour, endf.Minute, 0);

                    if (p.modeSpecialPost)
                    {
                        DateTime end9 = eventConcerned.End.DateTime.Value;

                        endf = eventConcerned.Start.DateTime.Value;

                        TimeSpan k = end9.Subtract(endf);
                        int tps = (int)k.TotalSeconds;
                        if (tps < 0)
                        {
                            tps = -tps;
                        }
                        if (tps <= 5 * 60)
                        {
                            service.Events.Delete(calendarID, eventID).Execute(); ;

                        }
                        else
                        {
                            Event updatedEvent = service.Events.Update(eventConcerned, calendarID, eventID).Execute();
                        }
                    }
                    else
                    {
                        Event updatedEvent = service.Events.Update(eventConcerned, calendarID, eventID).Execute();
                    }

                    
                }


            }
            catch (Exception e)
            {

                AjouteDebug("creeEvent Exception: " + e.Message);

            }

        }

        public void modifieEvent(CalendarService service, string calendarID, string eventID, int min, int arrondi)
        {
            try
            {
                if (p.modeDebug)
                {
                    AjouteDebug("try to modify event for calendarID=" + calendarID + " eventId=" + eventID + " duration=" + min.ToString() + " min arrondi="+arrondi.ToString());

                }

                Event eventConcerned = service.Events.Get(calendarID, eventID).Execute();
                if (eventConcerned == null)
                {
                    AjouteDebug("There is no event stored in the calendar with that id");
                    return;
                }

                if (eventConcerned.End.DateTime != null)
                {
                    DateTime end;

                    end = eventConcerned.End.DateTime.Value;
                    end = end.AddMinutes(min);

                    DateTime endf = end;

                    // arrondi 0 leaves the extended end unrounded; the assignment below still
                    // drops the seconds. A value of 15 uses the fixed quarter-hour steps and any
                    // other value uses the generic ceiling.
                    if (arrondi != 0)
                    {


                        if (arrondi == 15)
                        {
                            if (end.Minute == 0)
                            {
                                endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0);
                            }
                            if (end.Minute > 0 && end.Minute <= 15)
                            {
                                endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 15, 0);
                            }

                            if (end.Minute > 15 && end.Minute <= 30)
                            {
                                endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 30, 0);
                            }

                            if (end.Minute > 30 && end.Minute <= 45)
                            {
                                endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 45, 0);

                            }


                            if (end.Minute > 45)
                            {
                                end = end.AddHours(1);
                                endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0);

                            }
                        }
                        else
                        {
                            int mn = end.Minute;

                            // Rounds the minute up to the next multiple of arrondi. For example,
                            // arrondi 20 and minute 41 give (41+19)/20 = 3, so 60; that becomes
                            // hour+1 at :00. arrondi 7 and minute 58 give 9×7 = 63, so 3 minutes
                            // past the next hour.
                            mn = (end.Minute + arrondi - 1) / arrondi;
                            mn *= arrondi;
                            // Only one hour is carried over, so a result of 60 or more ends up 60
                            // lower in the next hour. For example, arrondi 90 and minute 10 give
                            // 90, so 30 minutes past the next hour.
                            if (mn >= 60)
                            {
                                end = end.AddHours(1);
                                mn -= 60;
                            }
                            endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, mn, 0);
                        }
                    }

                    // When modeSpecialPost is set, an extension that leaves the event within 5
                    // minutes of its start (either side, since tps is made positive) deletes the
                    // event instead of saving it. For example, start 10:00 and new end 10:04 gives
                    // 240 s, so the event is deleted.
                    eventConcerned.End.DateTime = new DateTime(endf.Year, endf.Month, endf.Day, endf.Hour, endf.Minute, 0);

                    if (p.modeSpecialPost)
                    {
                        DateTime end9 = eventConcerned.End.DateTime.Value;

                        endf = eventConcerned.Start.DateTime.Value;

                        TimeSpan k = end9.Subtract(endf);
                        int tps = (int)k.TotalSeconds;
                        if (tps < 0)
                        {
                            tps = -tps;
                        }
                        if (tps <= 5 * 60)
                        {
                            service.Events.Delete(calendarID, eventID).Execute(); ;

                        }
                        else
                        {
                            Event updatedEvent = service.Events.Update(eventConcerned, calendarID, eventID).Execute();
                        }
                    }
                    else
                    {
                        Event updatedEvent = service.Events.Update(eventConcerned, calendarID, eventID).Execute();
                    }
                }


            }
            catch (Exception e)
            {

                AjouteDebug("creeEvent Exception: " + e.Message);

            }

        }

        public void endEvent(CalendarService service, string calendarID, string eventID)
        {
            try
            {
                if (p.modeDebug)
                {
                    AjouteDebug("try to end event for calendarID=" + calendarID + " eventId=" + eventID);

                }

                Event eventConcerned = service.Events.Get(calendarID, eventID).Execute();
                if (eventConcerned == null)
                {
                    AjouteDebug("There is no event stored in the calendar with that id");
                    return;
                }

                if (eventConcerned.End.DateTime != null)
                {
                    DateTime end;

                    // The end becomes one minute before now, truncated to the minute. For example,
                    // now 10:37:45 gives 10:36. If the event has not started yet, the end is
                    // clamped to its start, which gives a zero length.
                    end = DateTime.Now;
                    end = end.AddMinutes(-1);

                    if (eventConcerned.Start.DateTime > end)
                    {
                        end = eventConcerned.Start.DateTime.Value;
                    }
                    eventConcerned.End.DateTime = new DateTime(end.Year, end.Month, end.Day, end.Hour, end.Minute, 0);

                    // A zero or near-zero length (5 minutes or less) deletes the event when
                    // modeSpecialPost is set. A clamped end for an event not yet started therefore
                    // always deletes it in this mode.
                    if (p.modeSpecialPost)
                    {
                        DateTime end9 = eventConcerned.End.DateTime.Value;

                        DateTime end8 = eventConcerned.Start.DateTime.Value;

                        TimeSpan k = end9.Subtract(end8);
                        int tps = (int)k.TotalSeconds;
                        if (tps < 0)
                        {
                            tps = -tps;
                        }
                        if (tps <= 5 * 60)
                        {
                            service.Events.Delete(calendarID, eventID).Execute(); ;

                        }
                        else
                        {
                            Event updatedEvent = service.Events.Update(eventConcerned, calendarID, eventID).Execute();
                        }
                    }
                    else
                    {
                        Event updatedEvent = service.Events.Update(eventConcerned, calendarID, eventID).Execute();
                    }




                }


            }
            catch (Exception e)
            {

                AjouteDebug("endEvent Exception: " + e.Message);

            }

        }

        public void deleteEvent(CalendarService service, string calendarID, string eventID)
        {
            try
            {
                if (p.modeDebug)
                {
                    AjouteDebug("try to delete event for calendarID=" + calendarID + " eventId=" + eventID);

                }

                // The Delete call returns a string. Empty means success, a non-empty string is
                // logged as an error, and null is logged separately.
                string r = service.Events.Delete(calendarID, eventID).Execute();

                if (r == null)
                {
                    AjouteDebug("Delete return null");
                }
                else
                {
                    if (r != "")
                    {
                        AjouteDebug("must be an error=" + r);
                    }
                    else
                    {
                        if (p.modeDebug)
                        {
                            AjouteDebug("succeeded");
                        }
                    }
                }

            }
            catch (Exception e)
            {

                AjouteDebug("creeEvent Exception: " + e.Message);

            }

        }

        public void gereJobs(int idBElt,string roomName,string calendarID,CalendarService service, List<GeneralParams> gpl)
        {


            try
            {
                if (gpl == null)
                {
                    return;
                }
                if (gpl.Count == 0)
                {
                    return;
                }


                // Each job is run only when command1 equals idBElt and command2 equals roomName
                // exactly. command3 selects the action, and command4 to command6 are its
                // arguments.
                for (int k = 0; k < gpl.Count; k++)
                {
                    GeneralParams gp = gpl[k];
                    if (gp != null)
                    {
                        int i = 0;
                        try
                        {
                            // A non-numeric command1 leaves i at 0, so such a job matches only
                            // when idBElt is 0.
                            i = Int32.Parse(gp.command1);
                        }
                        catch
                        {
                        }

                        if (p.modeDebug)
                        {
                            AjouteDebug("configID: " + i.ToString() + " idBElt:"+idBElt.ToString());
                        }

                        if (i == idBElt) // same config
                        {

                            if (p.modeDebug)
                            {
                                AjouteDebug("same configID roomName="+roomName+" compare to "+ gp.command2);
                            }

                            if (gp.command2 == roomName)
                            {
                                if (p.modeDebug)
                                {
                                    AjouteDebug("same roomName");
                                }

                                if (p.modeDebug)
                                {
                                    AjouteDebug("com=: "+gp.command3);
                                }

                                int com = 0;

                                try
                                {
                                    // A missing or non-numeric command3 leaves com at 0. That
                                    // matches no case, so the job is skipped without an error.
                                    com = Int32.Parse(gp.command3);
                                }
                                catch
                                {
                                }

                                // Each job has its own try, so one failing job is logged and the
                                // next jobs in gpl still run.
                                try
                                {
                                    switch (com)
                                    {
                                        case 1: // create Event Last Minute Booking for x min
                                            {
                                                AjouteDebug1("room:" + roomName + " must add a Last Minute Booking event");

                                                int mn = 60;

                                                // A missing or non-numeric duration falls back to 60
                                                // minutes.
                                                try
                                                {
                                                    mn = Int32.Parse(gp.command4);
                                                }
                                                catch
                                                {

                                                }

                                                creeEvent(service, calendarID, gp.command2, mn);

                                                break;
                                            }

                                        case 2: // add x min for appointment ID
                                            {

                                                AjouteDebug1("room:" + roomName + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4);

                                                int mn = 60;

                                                try
                                                {
                                                    mn = Int32.Parse(gp.command5);
                                                }
                                                catch
                                                {

                                                }

                                                modifieEvent(service, calendarID, gp.command4, mn);

                                                break;
                                            }

                                        case 3: // end appointment ID
                                            {
                                                AjouteDebug1("room:" + roomName + " must end event ID=" + gp.command4);
                                                endEvent(service, calendarID, gp.command4);
                                                break;
                                            }

                                        case 4: // delete appointment ID
                                            {
                                                AjouteDebug1("room:" + roomName + " must delete event ID=" + gp.command4);
                                                deleteEvent(service, calendarID, gp.command4);
                                                break;
                                            }
                                        case 5: // 5|datedeb|dateEND|subject¤author
                                            {
                                                CultureInfo culture = new CultureInfo("fr-FR");
                                                // The dates must be exactly "dd/MM/yyyy HH:mm", for
                                                // example "03/07/2024 14:30". The quoted slashes
                                                // stay literal whatever the culture's separator is.
                                                // Any other format throws, and the job is skipped by
                                                // the catch below.
                                                DateTime dateDeb = DateTime.ParseExact(gp.command4, "dd'/'MM'/'yyyy HH:mm", culture);
                                                DateTime dateEnd = DateTime.ParseExact(gp.command5, "dd'/'MM'/'yyyy HH:mm", culture);

                                                string subject = "";
                                                string author = "";

                                                // command6 is split at the first '¤': the text
                                                // before it is the subject and the text after it is
                                                // the author. Without '¤' the whole text is the
                                                // subject and the author stays empty, so no
                                                // description is set.
                                                int p1 = gp.command6.IndexOf('¤');
                                                if (p1!=-1)
                                                {
                                                    author= gp.command6.Substring(p1 + 1);
                                                    subject = gp.command6.Substring(0, p1);
                                                }
                                                else
                                                {
                                                    subject = gp.command6;
                                                }

                                                creeEvent(service, calendarID, gp.command2, dateDeb, dateEnd, subject,0,author);
                                                AjouteDebug1("room:" + roomName + " must create a full event: startDate="+ gp.command4 + " enddate=" + gp.command5 + " name="+ subject);

                                                break;
                                            }
                                        case 6: // delay + durée
                                            {

                                                AjouteDebug1("room:" + roomName + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4+" arrondi="+gp.command6);

                                                int mn = 60;

                                                try
                                                {
                                                    mn = Int32.Parse(gp.command5);
                                                }
                                                catch
                                                {

                                                }

                                                int aa = 0;

                                                try
                                                {
                                                    // A missing or non-numeric arrondi stays 0, which
                                                    // means no rounding in modifieEvent.
                                                    aa = Int32.Parse(gp.command6);
                                                }
                                                catch
                                                {

                                                }

                                                modifieEvent(service, calendarID, gp.command4, mn, aa);
                                                break;
                                            }
                                    }
                                }
                                catch (Exception e1)
                                {
                                    if (e1.Message != null)
                                    {
                                        AjouteDebug("gereJobs error1: " + e1.Message);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                string err = e.Message;


                if (err != null)
                {
                    AjouteDebug("gereJobs error: " + err);
                }


            }

        }

        public string downloadFileMain(Google.Apis.Drive.v2.DriveService _service,Google.Apis.Drive.v2.Data.File file)
        {

            string realPath="";
            string localPath = "";

            try
            {

                if (file != null)
                {
                    string filename = file.OriginalFilename;

                    string ext = Path.GetExtension(filename); ;

                    // The local file name is the Drive Id plus the original extension, so two
                    // Drive files with the same name do not overwrite each other. A file without
                    // an extension gives just the Id.
                    localPath = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\temp\\googleDrive\\" + file.Id+ ext;

                    realPath = "TELREVEXCloud:Medias/misc/temp/googleDrive/" + file.Id + ext;

                    AjouteDebug("downloadFileMain must download " + localPath+" to " + realPath);

                    bool download = true;

                    DateTime? dde = file.ModifiedDate;

                    if (dde != null)
                    { 
                        if (File.Exists(localPath))
                        { 
                            FileInfo fi = new FileInfo(localPath);

                            // The download is skipped only when the local file's last write time
                            // equals the Drive modification date exactly. A null ModifiedDate
                            // always downloads.
                            if (fi.LastWriteTime == dde)
                            {
                                download = false;
                                AjouteDebug("downloadFileMain same date, do not download");
                            }
                        }
                    }

                    if (download)
                    {
                        myTELREVEXHelper.creeTousDirectory(localPath);
                        downloadFile(_service, file, localPath);


                        if (dde != null)
                        {
                            if (File.Exists(localPath))
                            {
                                FileInfo fi = new FileInfo(localPath);
                                // Stamping the Drive modification date onto the local file is what
                                // lets the comparison above skip the next download. This must stay
                                // after downloadFile, which rewrites the file.
                                fi.LastWriteTime = dde.Value;
                            } 
                        }
                    }
                }

            }

            catch (Exception e)
            {
                AjouteDebug("downloadFileMain Exception: " + e.Message);
            }
            // Returns the cloud path even when the download failed or was skipped. Returns an
            // empty string only when file is null.
            return realPath;
        }

        /// <summary>
        /// Recursive walk up the directory tree, stamping newDate on each ancestor; it stops at a
        /// level of 0 or at the first item that is not dirType 1 and type 1.
        /// </summary>
        private void updateLastModifiedDateForDirectory(helper myTVTHelper, int dirID, DateTime newDate)
        {
            try
            {
                AjouteDebug("updateLastModifiedDateForDirectory dirID=" + dirID.ToString());
                MediaItems newParent = myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(myTVTHelper.TVT.myCompanyID, dirID);
                // Anything that is not a directory of dirType 1 and type 1 stops the walk without
                // an error, including a missing item.
                if (newParent == null || newParent.dirType != 1 || newParent.type != 1)
                {
                    AjouteDebug("updateLastModifiedDateForDirectory mi=null or dirtype!=1 !");
                    return;
                }

                newParent.lastModified = newDate;
                myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(newParent, dirID);

                // The level field is used as the parent directory id, so a level of 0 ends the
                // climb at the root.
                if (newParent.level != 0)
                {
                    updateLastModifiedDateForDirectory(myTVTHelper, newParent.level, newDate);
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged and swallowed, so a bad ancestor leaves the directories
                // below it already stamped.
                AjouteDebug("createMediaItemAndBuildThumbnail Exception error:" + ex.Message.ToString());
            }
        }

        private void SubscribeDrive(DriveService service, string directoryId)
        {
            var parms = new Dictionary<string, string>();

            Google.Apis.Drive.v2.Data.Channel channel = new Google.Apis.Drive.v2.Data.Channel();

            // Each call creates a new channel id, so subscribing the same directory twice
            // registers two channels.
            channel.Id = System.Guid.NewGuid().ToString();
            channel.Type = "web_hook";
            channel.Params__ = parms;
            string notificationCallbackUrl = myTVTHelper.TVT.tvt.tvto.bufSX[10].ToLower();
            int i = notificationCallbackUrl.LastIndexOf('/');
            if (i != -1)
            {
                notificationCallbackUrl = notificationCallbackUrl.Substring(0, i);
            }

            // The web hook always points at the fixed page under the trimmed base; a base with no
            // '/' is used whole.
            channel.Address = notificationCallbackUrl + "/TVTSite/default.aspx";

            AjouteDebugGoogleSync("google subscribe url: " + channel.Address + " for directoryId=" + directoryId);
            try
            {

                // The returned channel is not kept, so nothing here can stop or renew the watch
                // later.
                var result = service.Files.Watch(channel, directoryId).Execute();
            }
            catch (System.Exception ex)
            {
                AjouteDebugGoogleSync("google subscribe Exception: " + ex.Message);

            }
        }

        public TVToolsService1 oservice;

        string tvtoolsDir = "";

        myXML transformeRENMEVIAVisiteur(string name, bool justCurrentDay) {
            try
            {
                myXML xml = new myXML();

                xml = xml.loadMyXML(name);

              
                if (xml == null || xml.fields==null || xml.fields.Count < 2 || xml.fields[0].records==null)
                {
                    AjouteDebug("transformeRENMEVIAVisiteur return null");
                    return null;
                }

                if (xml.canvaType == 0)
                {
                    AjouteDebug("transformeRENMEVIAVisiteur pas de roomId dans canvaType");
                    return null;
                }

               

                for(int i = 0; i < xml.fields.Count; i++)
                {
                    xml.fields[i].records = new List<myRecord>();
                }

                int roomId = xml.canvaType;

                DateTime dt = System.DateTime.Now;

                // filtre des evenements

                // normal  =1
                // à venir =2
                // en cours=3
                // passé   =4 
                // avec startDate=5
                // today =  6

                List<TVTRoomTVToolsEventBDD> events = null;

                if (!justCurrentDay)
                {
                    events = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(roomId, "", 1, dt, 1);
                }else
                {
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                    events = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(roomId, "", 6, dt, 1); // aujourd'hui
                }
                    if (events != null && events.Count > 0)
                {
                    events.Sort();

                    events.Reverse();

                    int guestCount = 0;

                    int iordre = 0;

                    for (int i = 0; i < events.Count; i++)
                    {
                        string guests = events[i].title;

                        int k = 0;

                        iordre = i + 1;

                        myRecord rec1 = new myRecord();
                        rec1.val = iordre.ToString() ; // order
                        xml.fields[k++].records.Add(rec1);

                        rec1 = new myRecord();
                        rec1.val = iordre.ToString() ; // index
                        xml.fields[k++].records.Add(rec1);



                        if (guests != "")
                        {
                            List<string> guestslist = guests.Split(new char[] { '|' }).ToList();

                            if (guestslist != null && guestslist.Count > 3)
                            {
                                int j = 0;
                                for (j = 0; j < guestslist.Count && k < xml.fields.Count-2 && (j<guestCount || guestCount==0); j++)
                                {
                                    rec1 = new myRecord();
                                    rec1.val = guestslist[j];
                                    xml.fields[k++].records.Add(rec1);
                                }
                                if (guestCount == 0)
                                {
                                    guestCount = j;
                                } else
                                {
                                    if (j < guestCount)
                                    {
                                        for (; j < guestCount; j++)
                                        {
                                            rec1 = new myRecord();
                                            rec1.val = "";
                                            xml.fields[k++].records.Add(rec1);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (guestCount != 0)
                                {
                                    for(int j=0;j< guestCount; j++)
                                    {
                                        rec1 = new myRecord();
                                        rec1.val = "";
                                        xml.fields[k++].records.Add(rec1);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (guestCount != 0)
                            {
                                for (int j = 0; j < guestCount; j++)
                                {
                                    rec1 = new myRecord();
                                    rec1.val = "";
                                    xml.fields[k++].records.Add(rec1);
                                }
                            }
                        }

                        rec1 = new myRecord();
                        if (events[i].StartDate != new DateTime(1900,1,1))
                        {
                            rec1.val = events[i].StartDate.ToString("dd/MM/yyyy HH:mm");
                               
                        }
                        else
                        {
                            rec1.val = "";
                        }
                        xml.fields[k++].records.Add(rec1);

                        rec1 = new myRecord();
                        if (events[i].EndDate != new DateTime(1900, 1, 1))
                        {
                            if (events[i].EndDate.Hour == 23 && events[i].EndDate.Minute == 59)
                            {
                                rec1.val = "";
                            } else
                            {
                                rec1.val = events[i].EndDate.ToString("dd/MM/yyyy HH:mm");
                            }
                                
                        }
                        else
                        {
                            rec1.val = "";
                        }
                        xml.fields[k++].records.Add(rec1);
                    }

                }
                else
                {
                    AjouteDebug("transformeRENMEVIAVisiteur aucun event ou mauvaise configuration (roomId=" +xml.canvaType.ToString() + ")");
                }

                xml.saveMyXML(name,false,false);
                if (xml.error != null && xml.error != "" ){
                    AjouteDebug("transformeRENMEVIAVisiteur for name=" + name + " xml.error=" + xml.error);
                }

                xml.saveMyXML(name + ".old", false, false);

                return xml;

            }
            catch (Exception ex)
            {
                AjouteDebug("transformeRENMEVIAVisiteur error: " + ex.Message);

            }
            return null;
        }

        public void ProcessRENMEVIAVisiteurs(int RoomId)
        {
            try
            {
                if (config == null)
                {
                    AjouteDebug("ProcessRENMEVIAVisiteurs: pas de configuration trouvée à " + RENMEVIAVisiteurConfigPath);
                    return;
                }

                if (config.Items == null || config.Items.Count == 0)
                {
                    AjouteDebug("ProcessRENMEVIAVisiteurs: aucun item à traiter");
                    return;
                }

                AjouteDebug("ProcessRENMEVIAVisiteurs for rommId=" + RoomId.ToString());

                // Parcours de la classe RENMEVIAVisiteurConfig
                foreach (var item in config.Items)
                {
                    try
                    {
                        if (RoomId == item.RoomId)
                        {
                            AjouteDebug("ProcessRENMEVIAVisiteurs: doit traiter " + item.RoomId.ToString() + " path=" + item.MyXMLPath);
                            myXML xml = transformeRENMEVIAVisiteur(item.MyXMLPath, item.JustCurrentDay);
                        }
                    }
                    catch (Exception ex)
                    {
                        AjouteDebug("ProcessRENMEVIAVisiteurs: erreur pour roomId=" + item.RoomId.ToString() + ": " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("ProcessRENMEVIAVisiteurs error: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the display event for one stored booking. It returns null on any exception, so
        /// callers must handle null.
        /// <summary>
        /// Builds the display event for one stored booking. It returns null on any exception, so
        /// callers must handle null.
        /// </summary>
        private TELREVEXRoomEvent getTELREVEXRoomEvent(Room r, TELREVEXRoomTVToolsEventBDD rte, bool mustAddTitle, bool mustAddAuthor, TimeZoneInfo zone, TimeZoneInfo localZone)
        {
            try
            {
                TELREVEXRoomEvent temp = new TELREVEXRoomEvent();
                temp.id = rte.compteur;
                // Without the title flag, the author's name is shown as the event name and the
                // description is blanked. realAuthor still gets the author further down.
                if (mustAddTitle)
                {
                    temp.name = rte.title;
                    temp.description = rte.description;
                }
                else
                {
                    temp.name = rte.author;
                    temp.description = "";
                }
                temp.room_name = r.name;
                DateTime d = rte.StartDate;
                // Both zones must be set for a conversion to happen; with either one null the
                // stored times are used unchanged.
                if ((zone != null) && (localZone != null))
                {
                    // ConvertTimeToUtc throws when the Kind is Local or Utc and does not match the
                    // zone passed, so the stored value is forced to Unspecified and read as
                    // wall-clock time in localZone. For example, 10:00 stored with localZone at
                    // UTC+1 becomes 09:00 UTC and then 11:00 in a zone at UTC+2. A time that falls
                    // in localZone's skipped daylight-saving hour also throws, and the catch then
                    // returns null for the whole event.
                    d = DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
                    DateTime convertedTime = TimeZoneInfo.ConvertTimeToUtc(d, localZone);
                    d = TimeZoneInfo.ConvertTimeFromUtc(convertedTime, zone);
                }
                temp.start_time = d.ToString("yyyy-MM-dd HH:mm:ss");
                temp.startTime = d;

                d = rte.EndDate;
                if ((zone != null) && (localZone != null))
                {
                    d = DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
                    DateTime convertedTime = TimeZoneInfo.ConvertTimeToUtc(d, localZone);
                    d = TimeZoneInfo.ConvertTimeFromUtc(convertedTime, zone);
                }
                temp.end_time = d.ToString("yyyy-MM-dd HH:mm:ss");

                temp.endTime = d;
                temp.idEvent = rte.compteur.ToString();
                temp.author = rte.author;

                temp.participants = rte.participants;
                if (rte.attachment1 != "")
                {
                    // Attachment fields are "display name;path". With no ';' nothing is set, and
                    // any parts after the second are ignored. Only an empty string skips this
                    // block; a null field throws at Split and the whole event comes back null. For
                    // example, "Plan.pdf;plan.pdf" gives attName1 "Plan.pdf" and attachment1
                    // "TELREVEXCloud:/Medias/misc/Booking/files/plan.pdf".
                    string[] att = rte.attachment1.Split(';');
                    if ((att != null) && (att.Count() > 1))
                    {
                        if (!att[1].Contains("TELREVEXCloud:"))
                        {
                            //we don't have TELREVEXCloud
                            temp.attachment1 = "TELREVEXCloud:/Medias/misc/Booking/files/" + att[1];
                        }
                        else
                        {
                            temp.attachment1 = att[1];
                        }
                        temp.attName1 = att[0];
                    }
                }
                if (rte.attachment2 != "")
                {
                    string[] att = rte.attachment2.Split(';');
                    if ((att != null) && (att.Count() > 1))
                    {
                        if (!att[1].Contains("TELREVEXCloud:"))
                        {
                            //we don't have TELREVEXCloud
                            temp.attachment2 = "TELREVEXCloud:/Medias/misc/Booking/files/" + att[1];
                        }
                        else
                        {
                            temp.attachment2 = att[1];
                        }
                        temp.attName2 = att[0];
                    }
                }
                if (rte.attachment3 != "")
                {
                    string[] att = rte.attachment3.Split(';');
                    if ((att != null) && (att.Count() > 1))
                    {
                        if (!att[1].Contains("TELREVEXCloud:"))
                        {
                            //we don't have TELREVEXCloud
                            temp.attachment3 = "TELREVEXCloud:/Medias/misc/Booking/files/" + att[1];
                        }
                        else
                        {
                            temp.attachment3 = att[1];
                        }
                        temp.attName3 = att[0];
                    }
                }
                temp.colorID = rte.colorID;
                temp.categories = rte.categories;
                temp.location = rte.location;
                temp.alterName = rte.alterName;
                temp.recurrence = rte.recurrence;
                temp.exception = rte.exception;
                temp.recurringEventId = rte.recurringEventId.ToString();
                temp.placeN = rte.placeN;
                temp.placeT = rte.placeT;
                temp.signage_name = r.signageName;

                temp.status = rte.status;

                temp.linked = rte.linked;
                temp.realAuthor = rte.author;
                temp.authorMail = rte.authorMail;
                temp.recurrenceType = rte.recurrenceType;
                temp.synchro = rte.synchro;
                temp.confCode = rte.confCode.ToString();
                temp.doNotShow = rte.doNotShow;
                temp.anonymous = rte.anonymous;

                return temp;
            }
            catch (Exception ex)
            {
                AjouteDebug("getTELREVEXRoomEvent Exception: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Exchanges a refresh token for a new access token at the Microsoft identity platform v2.0
        /// token endpoint. It returns the new access token, or "" on any missing input, bad token
        /// format, empty response or exception.
        /// </summary>
        private String Refresh_token_Elrivel(String tenantId, String clientId, String client_secret,String token)
        {
            try
            {
                String resultat = "";
                // Empty credentials are rejected before any network call. A null argument is not
                // caught here, but the outer catch turns the resulting exception into "".
                if (tenantId == "" || clientId == "" || client_secret == "") { AjouteDebug("Refresh_token_Elrivel invalid credentials"); return ""; }
                String url = "https://login.microsoftonline.com/" + tenantId + "/oauth2/v2.0/token";
                String old_access_token = "";
                String refreshToken = "";
                // The stored token must have the form "refresh#access". Parts after a second '#'
                // are ignored.
                if (token == "" || !token.Contains('#'))
                {
                    AjouteDebug("Refresh_token_Elrivel token is empty or invalid");
                    return "";
                }
                var splitted = token.Split('#');
                old_access_token = splitted[1];
                refreshToken = splitted[0];

                string grant_type = "refresh_token";
                var httpMb = (HttpWebRequest)WebRequest.Create(url);
                // Every value is escaped because the body is form-url-encoded. A secret containing
                // '&' or '=' would otherwise split into extra fields.
                string content = "client_id=" + Uri.EscapeDataString(clientId);
                content += "&refresh_token=" + Uri.EscapeDataString(refreshToken);
                content += "&grant_type=" + Uri.EscapeDataString(grant_type);
                content += "&client_secret=" + Uri.EscapeDataString(client_secret);
                // After escaping, the body holds only ASCII characters, so ASCII encoding loses
                // nothing and ContentLength matches the byte count.
                byte[] bytes = Encoding.ASCII.GetBytes(content);
                httpMb.Method = "POST";
                httpMb.ContentType = "application/x-www-form-urlencoded";
                httpMb.ContentLength = bytes.Length;
                using (Stream stream = httpMb.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                // A non-success HTTP status makes GetResponse throw a WebException, so error
                // replies end in the catch and return "".
                var response = (HttpWebResponse)httpMb.GetResponse();
                if (response != null)
                {
                    var iso = Encoding.ASCII;
                    using (var reader = new StreamReader(response.GetResponseStream(), iso))
                    {
                        resultat = reader.ReadToEnd();
                        AjouteDebug("Refresh_token_Elrivel receiving response");
                    }
                    if (resultat == null || resultat == "")
                    {
                        AjouteDebug("Refresh_token_Elrivel datas is null!! for " + url);
                        return "";
                    }
                    // The JSON is read dynamically. If access_token is absent, null is returned
                    // instead of "".
                    dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject(resultat);
                    AjouteDebug("Refresh_token_Elrivel token updated");
                    return result.access_token;
                }
                else
                {
                    AjouteDebug("Refresh_token_Elrivel response is null!! for " + url);
                    return "";
                }
            }
            catch (Exception e)
            {
                AjouteDebug("Refresh_token_Elrivel Exception:" + e.Message);
                return "";
            }
        }
    }
}
