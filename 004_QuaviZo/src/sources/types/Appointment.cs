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
    }
}
