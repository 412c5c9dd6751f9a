/*
 * Works out a date window for a room and fetches its appointments through
 * getAppointmentsForRoomForMicrosoftGraph2. A window of up to 180 days is fetched in one call.
 * Longer windows are split into consecutive 180-day slices plus a shorter remainder. The room's
 * ready flag is cleared before fetching and set again afterwards, even when an exception is caught
 * and logged. The returned value is always false.
 */
using System;
using System.Collections.Generic;
using QuaviZo.sources;
using System.Threading.Tasks;
using QuaviZo.booking;
using System.Net.Http;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        //*******************************
        // getAppointmentsForRoom
        public async Task<bool> getAppointmentsForRoomForMicrosoftGraph(TELREVEXBookingElt Be, Room r, Batiment bat, List<GeneralParams> gpl, DateTime startDate, Boolean modeStats, DateTime dtSpecial, int nbJourSpecial)
        {
            bool res = false;
            try
            {
                DateTime dt = DateTime.Now;
                DateTime _StartDate = new DateTime(dt.Year, dt.Month, dt.Day);
                int nbreJours2 = r.nbreJour2;
                // The start moves back by nbreJour2 days only when nbreJour2 is positive and
                // smaller than nbreJour.
                if (nbreJours2 > 0 && nbreJours2 < r.nbreJour)
                {
                    _StartDate = _StartDate.AddDays(-nbreJours2);
                }
                // 1 January 1900 means no start date was given; any other startDate replaces the
                // computed start, including the backward shift.
                if (startDate != new DateTime(1900, 1, 1))
                {
                    _StartDate = startDate;
                }
                int nbreJours = r.nbreJour;
                // The length is the larger of nbreJour and a nonzero nbreJour1, and falls back to
                // 2 days when that gives zero.
                if (r.nbreJour1 != 0 && r.nbreJour1 > nbreJours) nbreJours = r.nbreJour1;
                if (nbreJours == 0) nbreJours = 2;
                // A nonzero nbJourSpecial replaces both the length and the start, which becomes
                // dtSpecial.
                if (nbJourSpecial != 0)
                {
                    nbreJours = nbJourSpecial;
                    _StartDate = dtSpecial;
                }
                r.ready = false;
                if (nbreJours <= 180) {
                    DateTime _EndDate = _StartDate.AddDays(nbreJours);
                    AjouteDebug("getAppointmentsForRoomForMicrosoftGraphE from " + _StartDate.ToLongDateString() + " to " + _EndDate.ToLongDateString() + " nbreJours=" + nbreJours);
                    await getAppointmentsForRoomForMicrosoftGraph2(r, bat, Be, gpl, _StartDate, _EndDate, modeStats);
                }
                else
                {
                    // For example, 400 days gives two 180-day calls and then one 40-day call for
                    // the remainder.
                    int fois = nbreJours / 180;
                    for (int i = 0; i < fois; i++)
                    {
                        DateTime _EndDate = _StartDate.AddDays(180);
                        AjouteDebug("getAppointmentsForRoomForMicrosoftGraphE1 " + r.name + " from " + _StartDate.ToLongDateString() + " to " + _EndDate.ToLongDateString());
                        await getAppointmentsForRoomForMicrosoftGraph2(r, bat, Be, gpl, _StartDate, _EndDate, modeStats);
                        // The start advances by the same 180 days, so each slice begins where the
                        // previous one ended.
                        _StartDate = _StartDate.AddDays(180);
                        AjouteDebug("getAppointmentsForRoomForMicrosoftGraphE1 " + r.name + " fin");
                    }
                    if ((nbreJours % 180) != 0)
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

            // This line also runs after the catch, so ready is set again even when fetching fails.
            r.ready = true;
            return res;
        }

    }
}
