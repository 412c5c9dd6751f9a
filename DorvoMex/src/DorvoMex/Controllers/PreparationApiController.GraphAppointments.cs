/*
 * Queries Microsoft Graph for one room's calendar events over a window of whole days, starting at
 * today's local midnight, and returns a plain-text report of what it found. The method builds the
 * UTC window, sends one authenticated GET to the calendarView endpoint and parses the JSON
 * dynamically. Each event is then mapped into a TELREVEXRoomEvent, and one report line per event
 * is appended to a string. HTTP errors and exceptions are also written into that string as text
 * rather than being thrown to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.UI;
using DevExpress.XtraPrinting;
using Newtonsoft.Json;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// nbreJours sets the length of the window in days, and with 0 the start and end are equal.
        /// accessToken is sent as a Bearer header, and calendarId fills the users path segment.
        /// </summary>
        async Task<string> GetAppointments_Microsoft_Graph(myViewBag v, string accessToken, string calendarId, Room r, int nbreJours, bool doNotSaveID)
        {
            bool doit1 = true;

            // command collects every report line, each ending with CRLF, and is the only value
            // returned.
            string command = "";

            if (doit1)
            {
                var dt1 = DateTime.Now;

                // Drops the time of day from the current local time, so a call at 15:40 with
                // nbreJours 3 covers today 00:00 up to 00:00 three days later.
                DateTime startDateTime = new DateTime(dt1.Year, dt1.Month, dt1.Day, 00, 00, 00);
                DateTime endDateTime = startDateTime.AddDays(nbreJours);

                // The bounds are converted to UTC and written with a Z, so the service reads
                // them as this server's local midnights.
                string formattedStartDateTime = startDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss'Z'");
                string formattedEndDateTime = endDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss'Z'");

                command += "Get appointments from " + startDateTime.ToLongDateString() + " to " + endDateTime.ToLongDateString();
                command += "\r\n";

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

                    // $top=50 limits this single request to 50 events, and no further pages are
                    // fetched, so a busier window reports at most 50.
                    var requestUrl = $"https://graph.microsoft.com/v1.0/users/{calendarId}/calendar/calendarView" +
                                   $"?startDateTime={formattedStartDateTime}&endDateTime={formattedEndDateTime}&$top=50";

                    AjouteDebug("URL Finale : " + requestUrl);

                    var request = new HttpRequestMessage(HttpMethod.Get, requestUrl);

                    try
                    {
                        var response = await client.SendAsync(request);

                        AjouteDebug("réponse demande de test : " + response);

                        if (response.IsSuccessStatusCode)
                        {
                            var jsonResponse = await response.Content.ReadAsStringAsync();
                            // The JSON is parsed without a schema, so the member accesses below
                            // are resolved at run time. A missing property reads as null, but a
                            // null parent accessed with a plain dot throws, which lands in the
                            // catch.
                            dynamic eventsData = JsonConvert.DeserializeObject(jsonResponse);
                            var events = eventsData.value; // Access appointments

                            // Check if appointments are empty
                            if (events == null || events.Count == 0)
                            {
                                command += "No appointments found.";
                                command += "\r\n";
                            }
                            else
                            {
                                command += $"Count: {events.Count}";
                                command += "\r\n";

                                foreach (var calendarEvent in events)
                                {
                                    TELREVEXRoomEvent item = new TELREVEXRoomEvent
                                    {
                                        room_name = r.name,
                                        idEvent = calendarEvent.id,
                                        id = r.id,
                                        name = calendarEvent.subject ?? "",
                                        start_time = calendarEvent.start.dateTime ?? "2000-01-01 00:00:00",
                                        end_time = calendarEvent.end.dateTime ?? "2000-01-01 00:00:00",
                                        author = calendarEvent.organizer?.emailAddress?.name ?? ""
                                    };

                                    // Joins the attendees' display names with commas, so attendees
                                    // named A and B give "A,B", and an empty attendees array gives
                                    // an empty string.
                                    item.participants = calendarEvent.attendees != null ? string.Join(",", ((IEnumerable<dynamic>)calendarEvent.attendees).Select(a => (string)a.emailAddress.name)) : "";

                                    item.description = calendarEvent.body?.content ?? "";

                                    command += "Appointment: " + item.name + " start_time: " + item.start_time + " end_time: " + item.end_time;
                                    command += "\r\n";
                                }
                            }
                        }
                        else
                        {
                            // A non-success status, for example 401 from an expired token, is
                            // reported as its code and reason phrase instead of throwing.
                            command += $"Error fetching appointments: {response.StatusCode} - {response.ReasonPhrase}";
                            command += "\r\n";
                        }
                    }
                    catch (Exception e)
                    {
                        // Network failures and binding errors from the dynamic JSON access end up
                        // here, and lines appended before the failure remain in the report.
                        command += "Error: " + e.Message;
                        command += "\r\n";
                    }
                }
            }
            return command;
        }
    }
}
