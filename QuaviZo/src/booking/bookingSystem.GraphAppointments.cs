/*
 * Works out a date window for one room from its day-count settings and the call's arguments, then
 * fetches that window's appointments through getAppointmentsForRoomForMicrosoftGraph2. A window
 * longer than 180 days is cut into consecutive 180-day pieces plus a remainder, each awaited
 * before the next starts. The room's ready flag is cleared during the fetch and set again at the
 * end, even after an exception, which is logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlServerCe;
using QuaviZo.sources;
using System.Threading.Tasks;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        public async Task<bool> getAppointmentsForRoomForMicrosoftGraph(TELREVEXBookingElt Be,  Room r, Batiment bat, List<GeneralParams> gpl, DateTime startDate, bool modeStats, DateTime dtSpecial, int nbJourSpecial)
        {
            bool res = false;
            try
            {
                DateTime dt = System.DateTime.Now;
                DateTime _StartDate = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0); ;
                int nbreJours, fois;

                // nbreJour2 moves the start back only when it is positive and below nbreJour; e.g.
                // nbreJour2=3, nbreJour=7 starts three days before today's midnight.
                nbreJours = r.nbreJour2;
                if ((nbreJours > 0)&&(nbreJours < r.nbreJour))
                {
                    _StartDate = _StartDate.AddDays(-nbreJours);
                }
                // 1 Jan 1900 means no start date was given; any other value replaces the computed
                // start outright.
                if (startDate != new DateTime(1900, 01, 01))
                {
                    _StartDate = startDate;
                }
                nbreJours = r.nbreJour;
                // The span is the larger of nbreJour and a nonzero nbreJour1, falling back to 2
                // days when both give zero.
                if ((r.nbreJour1 != 0) && (r.nbreJour1 > nbreJours)) nbreJours = r.nbreJour1;
                if (nbreJours == 0) nbreJours = 2;

                // A nonzero nbJourSpecial overrides both the span and the start.
                if (nbJourSpecial != 0)
                {
                    nbreJours = nbJourSpecial;
                    _StartDate = dtSpecial;
                }
                r.ready = false;
                if (nbreJours <= 180)
                {
                    DateTime _EndDate = _StartDate.AddDays(nbreJours);
                    AjouteDebug("getAppointmentsForRoomForMicrosoftGraphE from " + _StartDate.ToLongDateString() + " to " + _EndDate.ToLongDateString() + " nbreJours="+nbreJours);

                    await getAppointmentsForRoomForMicrosoftGraph2(r, bat, Be, gpl, _StartDate, _EndDate, modeStats);
                }
                else
                {
                    // E.g. 400 days gives two 180-day calls, then one 40-day call starting 360
                    // days in.
                    fois = nbreJours / 180;
                    for (int i = 0; i < fois; i++)
                    {
                        DateTime _EndDate = _StartDate.AddDays(180);
                        AjouteDebug("getAppointmentsForRoomForMicrosoftGraphE1 " + r.name + " from " + _StartDate.ToLongDateString() + " to " + _EndDate.ToLongDateString());
                        await getAppointmentsForRoomForMicrosoftGraph2(r, bat, Be, gpl, _StartDate, _EndDate, modeStats);
                        _StartDate = _StartDate.AddDays(180);
                        AjouteDebug("getAppointmentsForRoomForMicrosoftGraphE1 " + r.name + " fin");
                    }
                    if (nbreJours%180 != 0 )
                    {
                        DateTime _EndDate = _StartDate.AddDays(nbreJours % 180);
                        AjouteDebug("getAppointmentsForRoomForMicrosoftGraphE2 " + r.name + " from " + _StartDate.ToLongDateString() + " to " + _EndDate.ToLongDateString());
                        await getAppointmentsForRoomForMicrosoftGraph2(r, bat, Be, gpl, _StartDate, _EndDate, modeStats);
                        AjouteDebug("getAppointmentsForRoomForMicrosoftGraphE2 " + r.name + " fin");
                    }
                }          
            }
            catch (Exception ex)
            {
                AjouteDebug("getAppointmentsForRoom Exception: " + ex.Message + "\r\n");
            }
            // Reached after both success and a caught exception.
            r.ready = true;
            return res;
        }
    }
}
