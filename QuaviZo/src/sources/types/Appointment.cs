using System;

namespace DorvoMex.Models
{
    /// <summary>
    /// An appointment kept on a room (Room.appointments): its calendar id, text and times.
    /// </summary>
    public class Appointment
    {
        public string AppointmentRealId = "";
        public string Text = "";
        public DateTime StartDate;
        public DateTime EndDate;
        public string status = "";          // as shown: requested, cancelled, unavailable, booked
        public string author = "";
        public string description = "";
        public string roomName = "";
    }
}
