/*
 * Handles an authorised POST that creates or edits a room booking. It parses the two dates, checks
 * that the caller may write to the requested room by finding it among the buildings of the user's
 * booking element, and then follows one of two paths chosen by tvtBookingElt.mode. With mode 6 the
 * event is stored through the tvtEVW database calls: recurring series are expanded with
 * createRfc5545Events and checked for conflicts, and booking files and floor events are rebuilt
 * when the start falls inside the room's display window. Any other mode fills a TVTRoomEventBDD
 * and passes it to the cached myBookingModel's verifieEvent, then writes a job file. On both paths
 * a result starting with "ID:" is logged as a creation or a modification, and a consent mail is
 * prepared according to the final status.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using DorvoMex.Models;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System;
using System.IO;
using System.Collections.Generic;
using QuaviZo.sources;
using System.Linq;
using System.Security.Claims;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using DorvoMex.Providers;
using ICSharpCode.SharpZipLib.Zip;
using System.Web.UI.WebControls;
using System.Globalization;
using System.ComponentModel.DataAnnotations;
using DevExpress.Pdf;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;

using DevExpress.XtraRichEdit;

using DevExpress.Spreadsheet;
using Newtonsoft.Json.Linq;

namespace DorvoMex.Controllers
{
  public partial class PreparationApiController : System.Web.Http.ApiController
  {
    /// <summary>
    /// Callers tell success by the "ID:" prefix. The mode-6 path builds its result as "ID:" plus
    /// the stored counter, while the other path returns whatever verifieEvent gives back. The early
    /// exits inside the try return texts starting with "Error:".
    /// </summary>
    [System.Web.Http.AuthorizeAttribute]
    [System.Web.Http.HttpPostAttribute]

    public async System.Threading.Tasks.Task<string> bookingCreateEvent(booking resa)
    {
      // The request is logged in full before any check, so rejected requests can still be traced
      // in the debug output.
      AjouteDebug("bookingCreateEvent: for room=" + resa.roomId + " from " + resa.startDate + " to " + resa.endDate);
      AjouteDebug("bookingCreateEvent: resa=" + SerializeObject(resa));

      // This DateTime.Now value is only a placeholder, because a parse failure returns before it
      // is read.
      DateTime StartDate = DateTime.Now;
      try {
        // The text must match "dd/MM/yyyy HH:mm:ss" exactly under the invariant culture. A
        // single-digit day or a missing seconds part throws, and the caught exception turns into
        // the error reply.
        StartDate = DateTime.ParseExact(resa.startDate, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
      } catch (Exception e) {
        AjouteDebug("bookingCreateEvent:error =" + e.Message.ToString());
        return "Error: cannot parse start Date";
      }

      DateTime EndDate = DateTime.Now;
      try {
        // The end date follows the same exact format rule as the start. An end earlier than the
        // start is not rejected at this point.
        EndDate = DateTime.ParseExact(resa.endDate, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
      } catch (Exception e2) {
        AjouteDebug("bookingCreateEvent:error1 =" + e2.Message.ToString());
        return "Error: cannot parse end Date";
      }

      // When start and end are equal and both sit at 00:00, the request is read as a whole day and
      // the end is moved one day later. Any other pair of equal dates is refused. Example: start
      // and end both at 00:00 on day D give an end of D+1 at 00:00.
      if (StartDate == EndDate) {
        if (StartDate.Hour == 0 && StartDate.Minute == 0 && EndDate.Hour == 0 && EndDate.Minute == 0) {
          EndDate = EndDate.AddDays(1.0);
        } else {
          AjouteDebug("bookingCreateEvent:StartDate cannot be equal to EndDate. Cannot create event.");
          return "Error: StartDate cannot be equal to EndDate. Cannot create event.";
        }
      }

      // getViewBag(true) supplies the per-user state that the rest of the method reads. Without
      // it, or without a user email, nothing else can run.
      myViewBag v = getViewBag(true);
      if (v == null) {
        return "Error: big error1";
      } else if (v.userEmail == "") {
        return "Error: big error2";
      }

      // This stays empty unless the outer catch fills it. If v.tvtUser is null, none of the try
      // body runs and the method returns this empty string.
      string error = "";
      try {
        if (v.tvtUser != null) {
          // When the booking element has not been set up for this user yet, setUserTVTBookingElt
          // is called first, so that the null and Batiments checks below see its result.
          if (v.setTVTBookingElt == false) {
            AjouteDebug("bookingCreateEvent setUserTVTBookingElt=false");
            setUserTVTBookingElt(v);
          }

          if (v.tvtBookingElt == null) {
            AjouteDebug("bookingCreateEvent: tvtBookingElt=null!");
            return "Error: not authorized";
          } else if (v.tvtBookingElt.Batiments == null || v.tvtBookingElt.Batiments.Count == 0) {
            AjouteDebug("bookingCreateEvent: v.tvtBookingElt.Batiments == null");
            return "Error: not authorized1";
          } else {
            Room r = null;
            // verifier que l'utilisateur a les rights de créer une résevation dans cette solution.
            Batiment bat = null;
            // Access rests on membership: the room id must appear in the Rooms list of one of the
            // user's buildings. The matching room and building are kept in r and bat for the
            // same-room check, file regeneration and logs. The break leaves only the inner loop.
            for (int i = 0; i < v.tvtBookingElt.Batiments.Count; i++) {
              Batiment b = v.tvtBookingElt.Batiments[i];
              if (b.Rooms != null && b.Rooms.Count > 0) {
                for (int j = 0; j < b.Rooms.Count; j++) {
                  if (b.Rooms[j].id == resa.roomId) {
                    r = b.Rooms[j];
                    bat = b;
                    break;
                  }
                }
              } else {
                AjouteDebug("verifyIfRommIsAccessible: no room for bat " + b.name);
              }
            }
            if (r == null) {
              AjouteDebug("bookingCreateEvent not authorized for romm id=" + resa.roomId);
              return "Error: not authorized";
            }

            // metArgument runs on the room before its fields, such as nbreJour and name, are read
            // further down. regardeSiDoitRefaireEvenementFloor does the same before reading
            // floorID.
            r.metArgument();
            // Bit 3 of webAccessRights grants write access. A nonzero rights[41] lets the user
            // through even without that bit.
            bool write = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 3);
            if (write == false && v.tvtUser.R.rights[41] == 0) {
              AjouteDebug("bookingCreateEvent user not authorized! " + v.tvtUser.Name);
              return "Error: not authorized";
            }

            if (v.tvtUser.R.rights[41] == 0) {
              // The user type sits in the high nibble of webAccessval1 and is only checked when
              // rights[41] is zero. Example: 0x45 & 0xF0 = 0x40, and 0x40 / 16 = 4, so the request
              // is refused.
              int bookingUserType = (v.tvtUser.webAccessval1 & 0xF0) / 16; // 0x1=gestionnaire 0x2=gestionnaire avec consentement 0x3:réservant 0x4:lecteur 0x5:réservant avec anonymité

              if (bookingUserType == 4) {
                AjouteDebug("bookingCreateEvent user is only a reader: not authorized! " + v.tvtUser.Name);
                return "Error: not authorized";
              }
            }

            // doitf turns false only when a consent approval is recorded. While it is true, the
            // current user is written as author. Once it is false, the mail with code 0 is sent
            // and the displayed event is deleted further down.
            bool doitf = true;

            if (v.tvtBookingElt.mode == 6) {
              // The fr-FR culture is used only to format the occurrence day appended to the master
              // event's Param2.
              CultureInfo provider = new CultureInfo("fr-FR");

              AjouteDebug("bookingCreateEvent v.tvtBookingElt.mode == 6");
              string res = "";
              TVTRoomTVToolsEventBDD rev;
              // A non-empty eventId means an edit, and an empty one means a new event (the else
              // branch further down).
              if (resa.eventId != "") {
                AjouteDebug("bookingCreateEvent edition " + resa.eventId);
                int id = 0;
                try {
                  // A non-numeric id leaves id at 0, and id 0 is refused just below.
                  id = int.Parse(resa.eventId);
                } catch (Exception) {
                }

                if (id == 0) {
                  AjouteDebug("bookingCreateEvent id=0");
                  return "Error: not authorized";
                }

                AjouteDebug("bookingCreateEvent id0=" + id);

                // if id<0, id is the id of the ical. We should find the corresponding exception and get the primary event id.
                TVTRoomTVToolsEventRecurBDD recur = null;
                // A negative id refers to a recurrence row, not an event: -id is looked up and the
                // row's eventId gives the master event. Example: "-57" looks up row 57. recur
                // stays non-null to mark that one occurrence of a series is being edited.
                if (id < 0) {
                  List<TVTRoomTVToolsEventRecurBDD> recurl = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsRecurSQL(-id, 0, DateTime.Now, 1);
                  id = 0;
                  if (recurl != null && recurl.Count > 0) {
                    recur = recurl[0];
                    id = recurl[0].eventId;
                  }

                  if (id == 0) {
                    AjouteDebug("bookingCreateEvent id1=0");
                    return "Error: not authorized1";
                  }
                }

                AjouteDebug("bookingCreateEvent id=" + id + " resa.doNotShow=" + resa.doNotShow + " reas.anonymous=" + resa.anonymous);
                // The event is reloaded from the database by id, and only the first returned
                // element is used.
                List<TVTRoomTVToolsEventBDD> events = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(id, "", 0, new DateTime(1900, 1, 1), 1);
                if (events == null) {
                  AjouteDebug("bookingCreateEvent no event");
                  return "Error: big error3";
                }

                // A null list was caught above, and rev now holds the stored event that the
                // request's values overwrite below.
                rev = events[0];

                // The stored event must belong to the room and building found by the access check,
                // so an edit cannot move an event into a room the user was not checked against.
                if (rev.roomId != resa.roomId || rev.batId != bat.id) {
                  AjouteDebug("bookingCreateEvent not same room!");
                  return "Error: big error4";
                }

                // putArgument runs before fields are overwritten and before myRecurBooking and
                // recurrenceType are read below.
                rev.putArgument();
                rev.title = resa.title;
                rev.description = resa.description;
                rev.recurrence = resa.recurrence;
                rev.exception = resa.exception;
                rev.colorID = resa.color + "";
                rev.doNotShow = resa.doNotShow;
                rev.anonymous = resa.anonymous;

                // When the incoming attachment text already contains the stored name, the stored
                // one is kept. Otherwise prepareTVToolsAttachment gets the new value along with
                // the old name, and an empty incoming value clears the attachment. Slots 2 and 3
                // follow the same rule.
                if (resa.attachment1 != "") {
                  if (rev.attachment1 != "" && resa.attachment1.Contains(rev.attachment1)) {
                    // on a déjà traiter le document
                  } else rev.attachment1 = prepareTVToolsAttachment(v, resa.attachment1, rev.attachment1);
                } else rev.attachment1 = "";

                if (resa.attachment2 != "") {
                  if (rev.attachment2 != "" && resa.attachment2.Contains(rev.attachment2)) {
                    // on a déjà traiter le document
                  } else rev.attachment2 = prepareTVToolsAttachment(v, resa.attachment2, rev.attachment2);
                } else rev.attachment2 = "";

                if (resa.attachment3 != "") {
                  if (rev.attachment3 != "" && resa.attachment3.Contains(rev.attachment3)) {
                    // on a déjà traiter le document
                  } else rev.attachment3 = prepareTVToolsAttachment(v, resa.attachment3, rev.attachment3);
                } else rev.attachment3 = "";

                // A consent approval needs rights[41] nonzero or a user type of 1 or 2, plus
                // status 1 and an edit. The stored status then becomes 0, the approver's name, id
                // and time are recorded, and doitf=false keeps the original author.
                if (resa.consent == 1) {
                  int bookingUserType = (v.tvtUser.webAccessval1 & 0xF0) / 16; // 0x1=gestionnaire 0x2=gestionnaire avec consentement 0x3:réservant 0x4:lecteur 0x5:réservant avec anonymité

                  if ((v.tvtUser.R.rights[41] != 0 || (bookingUserType == 1)) || (bookingUserType == 2)) {
                    if (resa.status == 1 && resa.eventId != "") {
                      doitf = false;
                      rev.status = 0;
                      rev.consentName = v.tvtUser.Name;
                      rev.consentId = v.tvtUser.Compteur;
                      rev.consentDate = DateTime.Now;
                    }
                  }
                }

                // Without a consent approval, whoever edits the event becomes its author.
                if (doitf) {
                  rev.author = v.tvtUser.Name;
                  rev.authorMail = v.tvtUser.email;
                  rev.authorId = v.tvtUser.Compteur;
                }

                rev.lastModifiedBy = v.tvtUser.Name;
                rev.lastModifiedId = v.tvtUser.Compteur;

                if (recur == null) AjouteDebug("bookingCreateEvent recur=null");
                if (resa.RecurBooking == null) AjouteDebug("bookingCreateEvent resa.RecurBooking=null");

                List<TVTRoomTVToolsEventRecurBDD> recurEvents = null;

                // The requested recurrence and type 1 are swapped in only long enough for
                // createRfc5545Events(v, rev, false) to produce the occurrence list for the
                // conflict check. The stored values are then put back, so the branches below still
                // see the series as it was saved.
                if (resa.RecurBooking != null) {
                  recurBooking rec = rev.myRecurBooking;
                  int type = rev.recurrenceType;
                  rev.myRecurBooking = resa.RecurBooking;
                  rev.recurrenceType = 1;
                  recurEvents = createRfc5545Events(v, rev, false);
                  rev.myRecurBooking = rec;
                  rev.recurrenceType = type;
                }

                // The check gets the event's own counter and the occurrence list, which stays null
                // for a non-recurring edit. On conflict nothing has been written yet.
                if (!verifieSiPeutCreerEventDansSolutionTVTools(v, resa.roomId, StartDate, EndDate, rev.compteur, recurEvents)) {
                  return "Error: l'événément modifiét est en conflit avec un autre événement, il ne peut pas être créé.";
                }

                // c'est un event modifié ou recurrent dans une série
                if (recur != null && resa.RecurBooking == null) {
                  // This branch handles one occurrence edited on its own. The master's recurrence
                  // rows are deleted, the occurrence's day is appended to Param2 with ";" as
                  // separator, the master is updated and its occurrences regenerated. Example: an
                  // empty Param2 becomes "dd/MM/yyyy" of that day, and a second edit appends ";"
                  // and the next day.
                  AjouteDebug("bookingCreateEvent A1");
                  List<TVTRoomTVToolsEventBDD> events1 = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(id, "", 0, new DateTime(1900, 1, 1), 1);
                  if (events1 != null) {
                    AjouteDebug("bookingCreateEvent A2");
                    TVTRoomTVToolsEventBDD rev1 = events1[0];
                    rev1.putArgument();
                    if (rev1.myRecurBooking != null) {
                      AjouteDebug("bookingCreateEvent A3");
                      v.myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventRecurDeleteSQL(id, 1);
                      if (rev1.Param2 != "") rev1.Param2 += ";";
                      // Only the calendar day of the new start is kept, so the time part never
                      // reaches Param2.
                      DateTime dtv = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day);
                      rev1.Param2 += dtv.ToString("dd/MM/yyyy", provider);
                      v.myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventUpdateSQL(rev1);
                      createRfc5545Events(v, rev1, true);
                    }
                  }

                  // on créé simplement un nouvel event, en conservant l'original.
                  rev.StartDate = StartDate;
                  // The edited occurrence then becomes a separate single event with the new dates
                  // and the current user as author.
                  rev.EndDate = EndDate;
                  rev.author = v.tvtUser.Name;
                  rev.authorMail = v.tvtUser.email;
                  rev.authorId = v.tvtUser.Compteur;
                  rev.lastModifiedBy = v.tvtUser.Name;
                  rev.lastModifiedId = v.tvtUser.Compteur;
                  // rev still carries the fields loaded from the master, so the new row starts as
                  // a copy of it with the changes above.
                  v.myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventAddSQL(rev);
                  // on ne fait pas de createRfc5545Events() car c'est un événement simple, non périodique
                } else {
                  if (recur != null && resa.RecurBooking != null) {
                    // This branch handles a series changed from one of its occurrences. The
                    // master's own day is kept, while the new start time and the new duration are
                    // applied.
                    AjouteDebug("bookingCreateEvent B1 on modifie la série... mais pas depuis l'élément principal, il faut préserver les dates et mettre éventuellement les nouvelles heures");
                    // on modifie les attributs de l'event sauf les dates.
                    TimeSpan ts = EndDate - StartDate;
                    // ts.Minutes is only the minute component: a 90-minute span logs 30.
                    AjouteDebug("ts.Minutes="+ ts.Minutes+ " " +StartDate.ToShortDateString() + ":" + StartDate.ToShortTimeString()+ " - " + EndDate.ToShortDateString() + ":" + EndDate.ToShortTimeString());

                    // Example: master on day D at 09:00, request 14:00 to 15:30, ts = 90 minutes,
                    // giving D 14:00 to D 15:30. Seconds are reset to 0.
                    rev.StartDate = new DateTime(rev.StartDate.Year, rev.StartDate.Month, rev.StartDate.Day, StartDate.Hour, StartDate.Minute,0);
                    rev.EndDate = rev.StartDate.AddMinutes(ts.TotalMinutes);
                    AjouteDebug("après " + rev.StartDate.ToShortDateString() + ":" + rev.StartDate.ToShortTimeString()+ " - " + rev.EndDate.ToShortDateString() + ":" + rev.EndDate.ToShortTimeString());
                  } else { // autre cas: ce n'est pas un event répété, donc on met simplement les nouvelles dates.
                    // For a plain event or a master edited directly, the new dates replace the old
                    // ones.
                    AjouteDebug("bookingCreateEvent C1");
                    rev.StartDate = StartDate;
                    rev.EndDate = EndDate;

                    // If no recurrence was sent but the stored event is already recurring (type 1
                    // with a myRecurBooking), the stored rule is carried into resa.RecurBooking so
                    // the occurrences are rebuilt below with the new dates.
                    if (resa.RecurBooking == null && rev.recurrenceType == 1) {
                      if (rev.myRecurBooking != null) {
                        resa.RecurBooking = rev.myRecurBooking;
                      }
                    }
                  }

                  // Any recurrence present at this point marks the event as type 1 with that rule.
                  if (resa.RecurBooking != null) {
                    rev.recurrenceType = 1;
                    rev.myRecurBooking = resa.RecurBooking;
                  }

                  // The order is update, then delete every recurrence row of the id, then
                  // regenerate the rows only when a rule is present. A series left without a rule
                  // therefore ends up with no occurrence rows.
                  v.myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventUpdateSQL(rev);
                  v.myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventRecurDeleteSQL(id, 1);
                  if (resa.RecurBooking != null) {
                    createRfc5545Events(v, rev, true);
                  }
                }

                res = "ID:" + rev.compteur;
              } else {
                // Creation path: a fresh row is tied to the building and room from the access
                // check and to the booking element via idBElt.
                rev = new TVTRoomTVToolsEventBDD();
                rev.batId = bat.id;
                rev.solId = v.tvtBookingElt.idBElt;
                rev.roomId = resa.roomId;
                rev.eventId = "";
                rev.StartDate = StartDate;
                rev.EndDate = EndDate;
                rev.title = resa.title;
                rev.description = resa.description;
                rev.recurrence = resa.recurrence;
                rev.exception = resa.exception;
                rev.recurringEventId = 0;
                rev.colorID = resa.color + "";
                rev.doNotShow = resa.doNotShow;
                rev.anonymous = resa.anonymous;
                // Unlike the edit path, there is no stored name to compare with, so any non-empty
                // attachment is processed with an empty previous name.
                if (resa.attachment1 != "") rev.attachment1 = prepareTVToolsAttachment(v, resa.attachment1, ""); else rev.attachment1 = "";
                if (resa.attachment2 != "") rev.attachment2 = prepareTVToolsAttachment(v, resa.attachment2, ""); else rev.attachment2 = "";
                if (resa.attachment3 != "") rev.attachment3 = prepareTVToolsAttachment(v, resa.attachment3, ""); else rev.attachment3 = "";

                rev.author = v.tvtUser.Name;
                rev.authorMail = v.tvtUser.email;
                rev.authorId = v.tvtUser.Compteur;
                rev.lastModifiedBy = v.tvtUser.Name;
                rev.lastModifiedId = v.tvtUser.Compteur;

                // The status comes from the request, but a type-3 user without rights[41] always
                // gets status 1.
                rev.status = resa.status;

                if (v.tvtUser.R.rights[41] == 0) {
                  int bookingUserType = (v.tvtUser.webAccessval1 & 0xF0) / 16; // 0x1=gestionnaire 0x2=gestionnaire avec consentement 0x3:réservant 0x4:lecteur  0x5:réservant avec anonymité
                  if (bookingUserType == 3) {
                    rev.status = 1;
                  }
                }

                // The conflict check only runs for recurring creations, with 0 as the counter. A
                // single new event is added without it.
                if (resa.RecurBooking != null) {
                  rev.recurrenceType = 1;
                  rev.myRecurBooking = resa.RecurBooking;
                  List<TVTRoomTVToolsEventRecurBDD> recurEvents = createRfc5545Events(v, rev, false);

                  if (!verifieSiPeutCreerEventDansSolutionTVTools(v, resa.roomId, StartDate, EndDate, 0, recurEvents)) {
                    return "Error: le nouvel événement est en conflit avec un autre événement, il ne peut pas être créé.";
                  }
                }
                // The result text is built from rev.compteur after TVTRoomTVToolsEventAddSQL, and
                // the occurrence rows are generated only after the add.
                v.myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventAddSQL(rev);
                res = "ID:" + rev.compteur;
                if (resa.RecurBooking != null) {
                  createRfc5545Events(v, rev, true);
                }
              }

              // The room's in-memory lastModifiedEvent is set, and the database timestamps for
              // both the room and the building are updated. regardeSiDoitRefaireEvenementFloor
              // compares a room's lastModifiedEvent against the floor's lastModified.
              r.lastModifiedEvent = System.DateTime.Now;
              v.myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
              v.myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);

              // The window runs from today at 00:00 to nbreJour days later, and 0 counts as 1.
              // Example: nbreJour 3 triggers for starts from today 00:00 through day+3 00:00
              // inclusive. Outside it, no file is regenerated, and passing false to
              // refaitEvenementsFloors rebuilds every floor of the building.
              int nbreJour = r.nbreJour;
              if (nbreJour == 0) nbreJour = 1;
              DateTime dt1 = System.DateTime.Now;
              DateTime dt = new DateTime(dt1.Year, dt1.Month, dt1.Day);
              dt1 = dt.AddDays(nbreJour);
              if (StartDate >= dt && StartDate <= dt1) {
                genereBookingFile(v, v.tvtBookingElt, bat, r, true);
                refaitEvenementsFloors(v, v.tvtBookingElt, bat, false);
              }

              // On this path res always starts with "ID:" when reached, so the log and mail always
              // follow.
              if (res.StartsWith("ID:")) {
                // The log records the user, the room name, the raw start text and the title. Type
                // 31 is used when an eventId was sent and type 30 otherwise.
                QuaviZo.sources.logs log = new QuaviZo.sources.logs();
                log.dt = System.DateTime.Now;
                log.idElt = 0;
                log.idUser = v.tvtUser.Compteur;
                if (resa.eventId != "") {
                  log.type = 31; // modification
                  log.Param1 = "room=" + r.name + " " + resa.startDate + " " + resa.title;
                } else {
                  log.type = 30; // création
                  log.Param1 = "room=" + r.name + " " + resa.startDate + " " + resa.title;
                }
                v.myTVTHelper.TVT.tvtEVW.sauveLogs(log, log.idUser);

                // A confirmed event is converted with createTVTRoomEventBDDFromTVToolsEvent and
                // stored, then mail code 1 is prepared, flagged as a modification when an eventId
                // was sent.
                if (rev.status == 1) {
                  bool modifEvent = false;
                  if (resa.eventId != "") modifEvent = true;

                  TVTRoomEventBDD rev2 = createTVTRoomEventBDDFromTVToolsEvent(v, bat, r, rev);

                  // on peut directement le créer dans la bd! pas besoin de le vérifier comme la solution classique
                  v.myTVTHelper.TVT.tvtEVW.updateOrCreateTVTRoomEventsSQL(rev2); // ajoution

                  await prepareMailForConsent(v, r, rev2, 1, modifEvent);
                } else {
                  // After a consent approval (status 0, doitf false), mail code 0 goes out and the
                  // event is removed by rev.eventId with TVTRoomEventDeleteSQL.
                  if (!doitf) {
                    AjouteDebug("bookingCreateEvent K2 " + rev.authorId);
                    TVTRoomEventBDD rev2 = createTVTRoomEventBDDFromTVToolsEvent(v, bat, r, rev);
                    await prepareMailForConsent(v, r, rev2, 0, false);

                    v.myTVTHelper.TVT.tvtEVW.TVTRoomEventDeleteSQL(0, rev.eventId, 2);
                  } else {
                    // Any other unconfirmed event only triggers mail code 3.
                    TVTRoomEventBDD rev2 = createTVTRoomEventBDDFromTVToolsEvent(v, bat, r, rev);

                    await prepareMailForConsent(v, r, rev2, 3, false);
                  }
                }
              }
              return res;
            } else {
              // Non-mode-6 path: storage and validation are delegated to a myBookingModel.
              AjouteDebug("bookingCreateEvent booking filename=" + v.tvtBookingElt.filename);
              // The model is built once per view bag, from the booking file name without its
              // extension and localDir, and reused on later calls.
              if (v.m == null) {
                DateTime dt = System.DateTime.Now;
                string bookingFilename = Path.GetFileNameWithoutExtension(v.tvtBookingElt.filename);

                v.m = new myBookingModel(dt, bookingFilename, localDir, 0, 0, 0, v.userEmail, 0, false, false, "", 1);
                if (v.m == null) {
                  AjouteDebug("bookingCreateEvent v.m == null!!!");
                  return "Error: big error5";
                }
              }

              booking resa2 = null;

              // on récupère les documents attachés à l'evénement que l'on modifie en vérifiant qu'ils n'ont pas changés
              TVTRoomEventBDD rev = new TVTRoomEventBDD();
              // On an edit with at least one attachment, the current event is fetched to compare
              // names. Unchanged slots, and all slots when resa2 is null, are left unset on rev.
              if (resa.eventId != "") {
                if (resa.attachment1 != "" || resa.attachment2 != "" || resa.attachment3 != "") {
                  resa2 = await bookingGetEvent(0, resa.roomId, resa.eventId, 0);
                  if (resa2 != null) {
                    if (resa.attachment1 != "") {
                      if (resa2.attachment1 != "" && resa.attachment1.Contains(resa2.attachment1)) {
                        // on a déjà traiter le document
                      } else rev.attachment1 = prepareAttachment(v, resa.attachment1, resa2.attachment1);
                    }

                    if (resa.attachment2 != "") {
                      if (resa2.attachment2 != "" && resa.attachment2.Contains(resa2.attachment2)) {
                        // on a déjà traiter le document
                      } else rev.attachment2 = prepareAttachment(v, resa.attachment2, resa2.attachment2);
                    }

                    if (resa.attachment3 != "") {
                      if (resa2.attachment3 != "" && resa.attachment3.Contains(resa2.attachment3)) {
                        // on a déjà traiter le document
                      } else rev.attachment3 = prepareAttachment(v, resa.attachment3, resa2.attachment3);
                    }
                  }
                }
              } else {
                // On creation prepareAttachment is called for all three slots, including empty
                // ones.
                rev.attachment1 = prepareAttachment(v, resa.attachment1, "");
                rev.attachment2 = prepareAttachment(v, resa.attachment2, "");
                rev.attachment3 = prepareAttachment(v, resa.attachment3, "");
              }

              rev.roomId = resa.roomId;
              rev.eventId = resa.eventId;
              rev.StartDate = StartDate;
              rev.EndDate = EndDate;
              rev.title = resa.title;
              rev.description = resa.description;
              rev.recurrence = resa.recurrence;
              rev.exception = resa.exception;
              // Here recurringEventId is copied from the request, while the mode-6 creation sets
              // it to 0.
              rev.recurringEventId = resa.recurringEventId;
              rev.colorID = resa.color + "";
              rev.mustDoIt = resa.mustDoIt;
              rev.lastModifiedBy = v.tvtUser.Name;
              rev.lastModifiedId = v.tvtUser.Compteur;
              rev.doNotShow = resa.doNotShow;
              rev.anonymous = resa.anonymous;

              if (resa.RecurBooking != null) {
                rev.myRecurBooking = resa.RecurBooking;
              }
              // The consent rule is the same as in mode 6, but the author fields are copied from
              // the stored event (fetched if not done yet). This keeps the original author on the
              // event passed to verifieEvent.
              if (resa.consent == 1) {
                int bookingUserType = (v.tvtUser.webAccessval1 & 0xF0) / 16; // 0x1=gestionnaire 0x2=gestionnaire avec consentement 0x3:réservant 0x4:lecteur 0x5:réservant avec anonymité

                if ((v.tvtUser.R.rights[41] != 0 || (bookingUserType == 1)) || (bookingUserType == 2)) {
                  if (resa.status == 1 && resa.eventId != "") {
                    doitf = false;

                    if (resa2 == null) {
                      resa2 = await bookingGetEvent(0, resa.roomId, resa.eventId, 0);
                    }
                    if (resa2 != null) {
                      rev.author = resa2.author;
                      rev.authorId = resa2.authorId;
                      rev.authorEmail = resa2.authorEmail;
                    } else {
                      AjouteDebug("bookingCreateEvent cannot find event in resa2!");
                    }
                    rev.status = 0;
                    rev.consentName = v.tvtUser.Name;
                    rev.consentId = v.tvtUser.Compteur;
                    rev.consentDate = DateTime.Now;
                  }
                }
              }

              // Without a consent approval, the current user is author and the request's status is
              // used.
              if (doitf) {
                rev.author = v.tvtUser.Name;
                rev.authorEmail = v.tvtUser.email;
                rev.authorId = v.tvtUser.Compteur;
                rev.status = resa.status;
              }

              // This override never meets the consent branch, which needs rights[41] nonzero or
              // type 1 or 2, while this needs rights[41] zero and type 3.
              if (v.tvtUser.R.rights[41] == 0) {
                int bookingUserType = (v.tvtUser.webAccessval1 & 0xF0) / 16; // 0x1=gestionnaire 0x2=gestionnaire avec consentement 0x3:réservant 0x4:lecteur 0x5:réservant avec anonymité

                if (bookingUserType == 3) {
                  rev.status = 1;
                }
              }

              AjouteDebug("bookingCreateEvent status=" + rev.status);

              bool modifEvent = false;
              if (resa.eventId != "") modifEvent = true;
              AjouteDebug("bookingCreateEvent before att1=" + resa.attachment1 +" att2="+ resa.attachment2 +" att3="+ resa.attachment3 + " confCode="+ rev.confCode);
              // verifieEvent's result is returned unchanged, whether it starts with "ID:" or not.
              string resa_result = await v.m.verifieEvent(rev);
              string res = resa_result;
              if (res.StartsWith("ID:")) {
                QuaviZo.sources.logs log = new QuaviZo.sources.logs();
                log.dt = System.DateTime.Now;
                log.idElt = 0;
                log.idUser = v.tvtUser.Compteur;
                if (modifEvent) {
                  log.type = 31; // modification
                  log.Param1 = "room=" + r.name + " " + resa.startDate + " " + resa.title;
                } else {
                  log.type = 30; // création
                  log.Param1 = "room=" + r.name + " " + resa.startDate + " " + resa.title;
                }

                v.myTVTHelper.TVT.tvtEVW.sauveLogs(log, log.idUser);

                // After a successful save, a GeneralParams with var1=1 is written to the room's
                // job file path, with its directories created first.
                string filename = getJobFilenameV2(v, resa.roomId);
                GeneralParams gp = new GeneralParams();
                gp.var1 = 1;
                creeTousDirectory(filename);
                gp.write(filename);

                if (rev.status == 1) {
                  // The building is looked up again from the room. If none is found, nothing is
                  // stored and no mail is prepared.
                  Batiment b = getBatimentFromRoom(v, resa.roomId);
                  if (b != null) {
                    AjouteDebug("bookingCreateEvent got batiment: " + b.name);

                    rev.bookingId = v.tvtBookingElt.idBElt;
                    rev.siteId = b.id;
                    rev.siteName = b.name;
                    // The site name is cleared when the booking element has exactly one building.
                    if (v.tvtBookingElt != null && v.tvtBookingElt.Batiments != null && v.tvtBookingElt.Batiments.Count == 1) rev.siteName = "";

                    rev.roomName = r.name;
                    rev.roomId = r.id;

                    // Substring(3) removes the "ID:" prefix: "ID:812" gives "812".
                    rev.eventId = res.Substring(3);
                    rev.Param2 = rev.title;
                    v.myTVTHelper.TVT.tvtEVW.updateOrCreateTVTRoomEventsSQL(rev);

                    AjouteDebug("bookingCreateEvent K1 " + rev.authorId);

                    await prepareMailForConsent(v, r, rev, 1, modifEvent);
                  }
                } else {
                  // As in mode 6, a consent approval sends mail code 0 and then deletes by
                  // eventId, and other unconfirmed events get mail code 3.
                  if (!doitf) {
                    AjouteDebug("bookingCreateEvent K2 " + rev.authorId);
                    await prepareMailForConsent(v, r, rev, 0, false);
                    v.myTVTHelper.TVT.tvtEVW.TVTRoomEventDeleteSQL(0, rev.eventId, 2);
                  } else {
                    await prepareMailForConsent(v, r, rev, 3, false);
                  }
                }
              }
              AjouteDebug("bookingCreateEvent res=" + res);
              return res;
            }
          }
        }

      } catch (Exception e) {
        // Any exception inside the try, including from awaited calls, is turned into an "Error:
        // Exception:" reply instead of propagating.
        AjouteDebug("bookingCreateEvent Exception error:" + e.Message.ToString());
        error = "Error: Exception:" + e.Message.ToString();
      }
      return error;
    }

    /// <summary>
    /// Returns true at the first room of the building tied to floor f, directly through floorID or
    /// through its floorIDrf list, whose lastModifiedEvent is newer than f.lastModified. It returns
    /// false otherwise.
    /// </summary>
    private bool regardeSiDoitRefaireEvenementFloor(myViewBag v, TVTBookingElt t, Batiment bat, Floor f)
    {
      try {
        int id = f.id;
        for (int i = 0; i < bat.Rooms.Count; i++) {
          // metArgument runs on every room before floorID and floorIDrf are read.
          bat.Rooms[i].metArgument();

          if (bat.Rooms[i].floorID == id) {
            Room r = bat.Rooms[i];

            if (r.lastModifiedEvent > f.lastModified) {
              AjouteDebug("regardeSiDoitRefaireEvenementFloor floor=" + f.name + " room=" + r.name + " date=" + r.lastModifiedEvent.ToShortDateString() + " " + r.lastModifiedEvent.ToShortTimeString() + " lastSaved=" + f.lastModified.ToShortDateString() + " " + f.lastModified.ToShortTimeString());
              return true;
            }
          }

          // A room can also be tied to other floors through the floorIDrf list, and each such link
          // is checked with the same date comparison.
          if (bat.Rooms[i].floorIDrf != null && bat.Rooms[i].floorIDrf.Count > 0) {
            for (int j = 0; j < bat.Rooms[i].floorIDrf.Count; j++) {
              if (bat.Rooms[i].floorIDrf[j].id == id) {
                if (bat.Rooms[i].lastModifiedEvent > f.lastModified) {
                  AjouteDebug("regardeSiDoitRefaireEvenementFloor1 floor=" + f.name + " room=" + bat.Rooms[i].name + " date=" + bat.Rooms[i].lastEWSDate.ToShortDateString() + " " + bat.Rooms[i].lastEWSDate.ToShortTimeString() + " lastSaved=" + f.lastSaved.ToShortDateString() + " " + f.lastSaved.ToShortTimeString());
                  return true;
                }
              }
            }
          }
        }
      } catch (Exception ex) {
        // An exception, such as a null Rooms list, is logged and yields false, so that floor is
        // not rebuilt.
        AjouteDebug("regardeSiDoitRefaireEvenementFloor Exception: " + ex.Message);
      }
      return false;
    }

    // on refait les événements floor si un des rooms du floor a changé ses événements
    private void refaitEvenementsFloors(myViewBag v, TVTBookingElt t, Batiment bat, bool mode)
    {
      // With mode true, only floors flagged by regardeSiDoitRefaireEvenementFloor are rebuilt, and
      // with false every floor is. bookingCreateEvent passes false.
      try {
        AjouteDebug("refaitEvenementsFloors");
        if (bat.Floors != null && bat.Floors.Count > 0) {
          for (int i = 0; i < bat.Floors.Count; i++) {
            bool dorefait = true;
            if (mode) {
              // on regarde juste s'il y a un événement qui est plus récent que les autres
              dorefait = regardeSiDoitRefaireEvenementFloor(v, t, bat, bat.Floors[i]);
            }
            if (dorefait) {
              refaitEvenementsFloor(v, t, bat, bat.Floors[i]);
            }
          }
        }
      } catch (Exception ex) {
        // An exception stops the remaining floors and is only logged, so the caller is not
        // affected.
        AjouteDebug("refaitEvenementsFloors Exception: " + ex.Message);
      }
    }
  }
}
