// members of the booking data classes that DorvoMex's controller uses
using System;

namespace QuaviZo.sources
{
    public partial class TVTRoomTVToolsEventBDD
    {
        public DateTime consentDate;
        public int consentId;
        public string consentName = "";
        public recurBooking myRecurBooking = null;

        public void putArgument()
        {
            basicParametersClass.unpackFields(this, Param1, param1Arguments);
            myRecurBooking = Param3 == "" ? null : new recurBooking();
            if (myRecurBooking != null) basicParametersClass.unpackFields(myRecurBooking, Param3, param3Arguments);
        }
    }

    public partial class TVTRoomEventBDD
    {
        public DateTime consentDate;
        public int consentId;
        public string consentName = "";
        public bool mustDoIt;

        // the fields back from Param1 (the booking engine's putArgument1)
        public void putArgument()
        {
            putArgument1();
        }
    }

    public partial class TVTBookingElt
    {
        public int btimezoneId;
        public string googleKey = "";
        public string halfdayParams = "";
        public bool modeBatiment;
        public string tokenOriginalDate = "";
        public string TVTKeyID = "";            // bookingElt columns (NorraRia's repository reads them)
        public string TVTKeyRoomListG = "";

        // Param1 from the time zones and the Office 365 tenant (metArgument reads them back)
        public void faitArgument()
        {
            Param1 = bookingArguments.make(0, btimezone, 1, btimezoneIANA, 2, btimezoneStd, 3, office365TenantId);
        }
    }

    public partial class TVTRoomEvent
    {
        public DateTime CreatedDate;
        public string author1 = "";
        public string lastModifiedBy = "";
        public int lastModifiedId;
        public int linked1;
        public int status1;
    }
}
