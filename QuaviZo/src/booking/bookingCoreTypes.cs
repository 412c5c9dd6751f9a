// Members of the core data types that only the booking engine uses (the types are partial; their
// other members are in QuaviZo/src/sources/types and 009_QuaviZo/src/QuaviZo/sources).
// Values that have no column of their own are kept in a Param text as numbered arguments
// (basicParametersClass); 8 is "linked", as the engine itself reads it in TVTRoomEvent.extented.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// The numbered arguments of a Param text (basicParametersClass format "n,value¤n,value").
    /// </summary>
    public static class bookingArguments
    {
        /// <summary>
        /// An absent argument and an empty value both give def, so an empty value cannot be told
        /// apart from a missing one.
        /// </summary>
        public static string get(string param, int key, string def)
        {
            string v = basicParametersClass.getArgument(param, key);
            return v == "" ? def : v;
        }

        public static int getInt(string param, int key, int def)
        {
            int v;
            // This falls back on def when the argument is absent or not an integer, e.g. "12a" or
            // "1.5".
            return int.TryParse(basicParametersClass.getArgument(param, key), out v) ? v : def;
        }

        /// <summary>
        /// Arguments come in key/value pairs: make(0, 5, 1, "x") gives argument 0 = "5" and
        /// argument 1 = "x". A trailing unpaired value is ignored. Each key must be a boxed int, or
        /// the cast throws InvalidCastException. Values are formatted with the invariant culture,
        /// so 1.5 is written as "1.5" whatever the machine's culture.
        /// </summary>
        public static string make(params object[] vals)
        {
            string s = "";
            for (int i = 0; i + 1 < vals.Length; i += 2)
            {
                s = basicParametersClass.addArgument(s, (int)vals[i], Convert.ToString(vals[i + 1], System.Globalization.CultureInfo.InvariantCulture));
            }
            return s;
        }
    }

    public partial class TVTRoomEvent
    {
        public int id;
        public string idEvent = "";
        public string name = "";
        public DateTime startTime;
        public DateTime endTime;
        public string start_time = "";
        public string end_time = "";
        public string author = "";
        public string authorMail = "";
        public int authorId;
        public string realAuthor = "";
        public string description = "";
        public string location = "";
        public string participants = "";
        public string room_name = "";
        public string signage_name = "";
        public string categories = "";
        public string colorID = "";
        public string recurrence = "";
        public string exception = "";
        public string recurringEventId = "";
        public int recurrenceType;
        public string confCode = "";
        public bool confirmed;
        public int status;
        public int linked;
        public int flag;
        public int synchro;
        public int anonymous;
        public int doNotShow;
        public string alterName = "";
        public string placeN = "";
        public string placeT = "";
        public string extented = "";
        public string attachment1 = "";
        public string attachment2 = "";
        public string attachment3 = "";
        public string attName1 = "";
        public string attName2 = "";
        public string attName3 = "";

        /// <summary>
        /// The extented list of the event from its fields (key 8 = linked).
        /// </summary>
        public void putArgument()
        {
            // This uses the same keys and order as TVTRoomEventBDD.faitArgument, so both Param
            // texts have the same layout.
            extented = bookingArguments.make(0, status, 1, confCode, 2, anonymous, 3, doNotShow, 8, linked);
        }
    }

    public partial class TVTRoomEventBDD
    {
        public string authorEmail = "";
        public string description = "";
        public string location = "";
        public string categories = "";
        public string colorID = "";
        public string recurrence = "";
        public string exception = "";
        public string recurringEventId = "";
        public int recurrenceType;
        public string confCode = "";
        public int linked;
        public int synchro;
        public int anonymous;
        public int doNotShow;
        public int limitedUpdate;
        public string alterName = "";
        public string reason = "";
        public string attachment1 = "";
        public string attachment2 = "";
        public string attachment3 = "";
        public string attName1 = "";
        public string attName2 = "";
        public string attName3 = "";
        public recurBooking myRecurBooking = null;

        /// <summary>
        /// Param1 from the fields that have no column (status, confCode, anonymous, doNotShow, linked).
        /// </summary>
        public void faitArgument()
        {
            // Keys 0, 1, 2, 3 and 8 must stay in step with putArgument1.
            Param1 = bookingArguments.make(0, status, 1, confCode, 2, anonymous, 3, doNotShow, 8, linked);
        }

        /// <summary>
        /// The fields back from Param1.
        /// </summary>
        public void putArgument1()
        {
            // Each field's current value is the default, so keys missing from Param1 leave that
            // field as it was.
            status = bookingArguments.getInt(Param1, 0, status);
            confCode = bookingArguments.get(Param1, 1, confCode);
            anonymous = bookingArguments.getInt(Param1, 2, anonymous);
            doNotShow = bookingArguments.getInt(Param1, 3, doNotShow);
            linked = bookingArguments.getInt(Param1, 8, linked);
        }
    }

    public partial class TVTRoomTVToolsEventBDD
    {
        public TVTRoomTVToolsEventBDD copie()
        {
            // This is a shallow copy: reference fields such as lists are shared with the original.
            return (TVTRoomTVToolsEventBDD)MemberwiseClone();
        }
    }

    public partial class Batiment
    {
        [XmlIgnore] public string IPX800URL = "";
        [XmlIgnore] public string IPX800User = "";
        [XmlIgnore] public string IPX800Password = "";
        [XmlIgnore] public int domoticServerID;
        [XmlIgnore] public int capteur;
        [XmlIgnore] public int capteurLum;
        [XmlIgnore] public int capteurLumDays;
        [XmlIgnore] public int capteurLumStart;
        [XmlIgnore] public int capteurLumEnd;
        [XmlIgnore] public bool mustCleode;
        [XmlIgnore] public bool mustClign;
        [XmlIgnore] public int cleodeFlags;
        [XmlIgnore] public int cleodeReservation;
        [XmlIgnore] public int cleodeLiberation;
        [XmlIgnore] public int cleodeEventDuration1;
        [XmlIgnore] public string cleodeEventSubject = "";

        /// <summary>
        /// The building's lights, sensors and release settings from Param1 (IPX800 address and login in Param2);
        /// metArgument unpacks Param5.
        /// </summary>
        public void metArgumentBooking()
        {
            // Missing keys give 0 or "", so every field is overwritten, unlike
            // TVTBookingElt.metArgument, which keeps current values. Key 8 is not read here.
            domoticServerID = bookingArguments.getInt(Param1, 0, 0);
            capteur = bookingArguments.getInt(Param1, 1, 0);
            capteurLum = bookingArguments.getInt(Param1, 2, 0);
            capteurLumDays = bookingArguments.getInt(Param1, 3, 0);
            capteurLumStart = bookingArguments.getInt(Param1, 4, 0);
            capteurLumEnd = bookingArguments.getInt(Param1, 5, 0);
            // Any nonzero value counts as on.
            mustCleode = bookingArguments.getInt(Param1, 6, 0) != 0;
            mustClign = bookingArguments.getInt(Param1, 7, 0) != 0;
            cleodeFlags = bookingArguments.getInt(Param1, 9, 0);
            cleodeReservation = bookingArguments.getInt(Param1, 10, 0);
            cleodeLiberation = bookingArguments.getInt(Param1, 11, 0);
            cleodeEventDuration1 = bookingArguments.getInt(Param1, 12, 0);
            cleodeEventSubject = bookingArguments.get(Param1, 13, "");
            IPX800URL = bookingArguments.get(Param2, 0, "");
            IPX800User = bookingArguments.get(Param2, 1, "");
            IPX800Password = bookingArguments.get(Param2, 2, "");
        }
    }

    public partial class TVTBookingElt
    {
        public int flags;
        public int btimezone;                   // offset from UTC in minutes (60 for the default zone)
        public string btimezoneIANA = "";
        public string btimezoneStd = "";
        public string cryptedPassword = "";
        public string exchange2007URL = "";
        public string exchange2010URL = "";
        public string office365TenantId = "";
        public int office365Token;
        public string tokenIssuer = "";
        public string mailForReport = "";
        public int nbreJours2;
        public List<int> avertirID = null;
        public List<roomListUser> rlu = new List<roomListUser>();
        [XmlIgnore] public TVTBooking b = null;

        /// <summary>
        /// The time zones and the Office 365 tenant from Param1.
        /// </summary>
        public void metArgument()
        {
            // A key missing from Param1 keeps the field's current value.
            btimezone = bookingArguments.getInt(Param1, 0, btimezone);
            btimezoneIANA = bookingArguments.get(Param1, 1, btimezoneIANA);
            btimezoneStd = bookingArguments.get(Param1, 2, btimezoneStd);
            office365TenantId = bookingArguments.get(Param1, 3, office365TenantId);
        }
    }

    public partial class capteur
    {
        public int alarmSentValue;
        /// <summary>
        /// This date stays in place until Param2 holds a date that parses.
        /// </summary>
        public DateTime alarmSentDate = new DateTime(1900, 1, 1);

        public capteur copie()
        {
            return (capteur)MemberwiseClone();
        }

        /// <summary>
        /// Param2 from the alarm sent (value, date).
        /// </summary>
        public void faitArgument()
        {
            // The date is written with a 24-hour pattern and read back by metArgument with the
            // invariant culture.
            Param2 = bookingArguments.make(0, alarmSentValue, 1, alarmSentDate.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public void metArgument()
        {
            // The value resets to 0 when missing. The date below changes only when it parses, so a
            // bad date keeps the previous one.
            alarmSentValue = bookingArguments.getInt(Param2, 0, 0);
            DateTime d;
            if (DateTime.TryParse(bookingArguments.get(Param2, 1, ""), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d)) alarmSentDate = d;
        }
    }

    public partial class TVTRoomInfo
    {
        public int configId;
        public string floorPlan = "";
        public string floorPlan2 = "";
    }

    public partial class IPX800
    {
        public bool generalLumFL;
        public int generalLumOutput;
        public bool generalClignFL;
        public string generalClignMode = "";
    }

    public partial class roomBookinPolicy
    {
        public bool AllBookInPolicy;
        public int AutomateProcessing;
        public int BookingWindowInDays;
        public bool ForwardRequestsToDelegates;
        public int MaximumDurationInMinutes;
    }

    public partial class ressourceMess
    {
        public string typeIncident = "";
        public string info = "";
        public TVTBookingElt t;
        public Batiment bat;
        public Room r;
    }

    public partial class roomStatsDemand
    {
        public int idRoom;
        public DateTime dtStart;
        public DateTime dtEnd;
        public List<RoomStat> rsl;
    }

    public partial class roomStatsResult
    {
        public string error = "";
        public int totalMinutes;
    }

    public partial class addEventClass
    {
        public string ID = "";
        public int duree;
    }

}
