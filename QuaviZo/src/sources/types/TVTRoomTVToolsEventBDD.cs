using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTRoomTVToolsEventBDD
    {
        public DateTime CreatedDate;
        public DateTime EndDate;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public DateTime StartDate;
        public string alterName = "";
        public int anonymous;
        public string attachment1 = "";
        public string attachment2 = "";
        public string attachment3 = "";
        public string author = "";
        public int authorId;
        public string authorMail = "";
        public int batId;
        public string categories = "";
        public string colorID = "";
        public int compteur;
        public int confCode;
        public int confirmed;
        public string description = "";
        public int doNotShow;
        public string eventId = "";
        public string exception = "";
        public string lastModifiedBy = "";
        /// <summary>
        /// The only timestamp given a starting value: local time when the object is built, while
        /// the other DateTime members start at DateTime.MinValue.
        /// </summary>
        public DateTime lastModifiedDate = DateTime.Now;
        public int lastModifiedId;
        public int linked;
        public string location = "";
        public string participants = "";
        public string placeN = "";
        public string placeT = "";
        public string recurrence = "";
        public int recurrenceType;
        public int recurringEventId;
        public int roomId;
        public int solId;
        public int status;
        public int synchro;
        public string title = "";

        // the members kept in Param1 (RoomTVToolsEvents has no column of theirs; Param2 holds the exception days)
        // and the fields of myRecurBooking kept in Param3 (none when there is no recurrence), slot 1 first
        static readonly string[] param1Arguments = { "consentName", "consentId", "consentDate" };
        /// <summary>
        /// These names are looked up on myRecurBooking, not on this event, even though
        /// recurrenceType also exists here as a field of its own.
        /// </summary>
        static readonly string[] param3Arguments = { "recurrenceType", "startDate", "endDate", "endMode", "endAfter", "dailyEveryMode",
            "weeklyEvery", "weeklyDays", "monthlyMode", "monthlyDay", "monthlyEveryMonth", "monthlyThe", "monthlyTheDay", "yearlyMode",
            "yearlyEvery", "yearlyDay", "yearlyMonth", "yearlyWeekDay" };

        // Called before the row is written.
        public void faitArgument()
        {
            Param1 = basicParametersClass.packFields(this, param1Arguments);
            // Without a myRecurBooking, Param3 is set to an empty string, so an earlier recurrence
            // is not kept in the row.
            Param3 = myRecurBooking == null ? "" : basicParametersClass.packFields(myRecurBooking, param3Arguments);
        }
    }
}
