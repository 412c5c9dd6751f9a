/*
 * Holds one booking as a plain property bag with no logic of its own: its author and last editor,
 * its room, its time span, its recurrence and flags such as doNotShow and anonymous.
 */
using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class booking
    {
        public DateTime CreatedDate { get; set; }
        public int anonymous { get; set; }
        public string attachment1 { get; set; }
        public string attachment2 { get; set; }
        public string attachment3 { get; set; }
        public string author { get; set; }
        public int authorId { get; set; }
        public string confCode { get; set; }
        public int consent { get; set; }
        public string description { get; set; }
        public int doNotShow { get; set; }
        /// <summary>
        /// endDate and startDate are strings, unlike CreatedDate, so callers must parse them before
        /// comparing dates.
        /// </summary>
        public string endDate { get; set; }
        public string eventId { get; set; }
        public string exception { get; set; }
        public string lastModifiedBy { get; set; }
        public int lastModifiedId { get; set; }
        public string recurrence { get; set; }
        public int recurrenceType { get; set; }
        public string recurringEventId { get; set; }
        public int roomId { get; set; }
        public string startDate { get; set; }
        public int status { get; set; }
        public string title { get; set; }
        public recurBooking RecurBooking { get; set; }
        public string authorEmail { get; set; }
        public int color { get; set; }
        public int linked { get; set; }
        /// <summary>
        /// mustDoIt has the same name as the TVTRoomEventBDD flag that lets verifieEvent skip its
        /// overlap test, but nothing here links the two.
        /// </summary>
        public bool mustDoIt { get; set; }
    }
}
