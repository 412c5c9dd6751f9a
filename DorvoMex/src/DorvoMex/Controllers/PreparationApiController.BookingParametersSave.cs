/*
 * Saves a booking configuration's parameters, deletes a room from a booking site, and exchanges a
 * refresh token for a new access token. The save path checks the caller's rights, loads the single
 * booking element for the requested configuration, and copies the submitted values onto it. Which
 * fields it copies depends on the mode in var5. It writes the element back only when something
 * changed, then reloads the user's cached booking element and returns freshly read parameters. The
 * delete path sends a minimal update element listing one deleted room. The token helper posts a
 * refresh-token grant to the Microsoft identity platform and returns the new access token, or an
 * empty string on any failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Net;
using System.Text;
using System.IO;
using System.Net.Http.Headers;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {



        /// <summary>
        /// Returns the saved parameters as read back by getBookingParameters1, or a result whose
        /// command1 is "not Authorized" or "error". The parameter var1 is the booking configuration
        /// number and var5 picks the connection mode. var6 to var8 are day counts, var9 is a time
        /// zone index, gpP holds flag states, and command2, command3, command5 and command6 carry
        /// user, tenant or URL, report mail and password.
        /// </summary>
        private QuaviZo.sources.TVTAwesomiumParams saveBookingParameters1(DorvoMex.Models.myViewBag v, QuaviZo.sources.TVTAwesomiumParams tvtParam)
        {

            // Logging guards against a null tvtParam, but the first check below reads
            // tvtParam.var1 inside the try, so a null argument ends in the catch and returns
            // "error".
            AjouteDebug("saveBookingParameters1 " + (tvtParam == null ? "null" : "var1=" + tvtParam.var1 + " var5=" + tvtParam.var5));
            // Display labels of the form "(UTC±hh:mm) place". The hours and minutes sit at fixed
            // character positions, and the offset parser below depends on that.
            List<String> allTimeZones = new List<String>
            {
               "(UTC-10:00) Hawaii",
               "(UTC-10:00) Îles Aléoutiennes",
               "(UTC-09:30) Îles Marquises",
               "(UTC-09:00) Alaska",
               "(UTC-08:00) Basse Californie",
                "(UTC-08:00) Pacifique (É.-U. et Canada)",
                "(UTC-07:00) Arizona" ,
                "(UTC-07:00) Chihuahua, La Paz, Mazatlan" ,
                "(UTC-07:00) Montagnes Rocheuses (É.-U. et Canada)" ,
                "(UTC-07:00) Yukon" ,
                "(UTC-06:00) Amérique centrale" ,
                "(UTC-06:00) Centre (É.-U. et Canada)" ,
                "(UTC-06:00) Guadalajara, Mexico, Monterrey" ,
                "(UTC-06:00) Saskatchewan" ,
                "(UTC-06:00) Île de Pâques" , 
                "(UTC-05:00) Bogota, Lima, Quito, Rio Branco",
                "(UTC-05:00) Chetumal" ,
                "(UTC-05:00) Est (É.-U. et Canada)" ,
                "(UTC-05:00) Havane (La)" ,
                "(UTC-05:00) Haïti" ,
                "(UTC-05:00) Indiana (Est)" ,
                "(UTC-05:00) Îles Turques-et-Caïques" ,
                "(UTC-04:00) Asunción" ,
                "(UTC-04:00) Caracas" ,
                "(UTC-04:00) Cuiaba" ,
                "(UTC-04:00) Georgetown, La Paz, Manaus, San Juan" ,
                "(UTC-04:00) Heure Atlantique (Canada)" ,
                "(UTC-04:00) Santiago" ,
                "(UTC-03:30) Terre-Neuve-et-Labrador" ,
                "(UTC-03:00) Araguaína" ,
                "(UTC-03:00) Brasilia" ,
                "(UTC-03:00) Buenos Aires" ,
                "(UTC-03:00) Cayenne, Fortaleza" ,
                "(UTC-03:00) Groenland" ,
                "(UTC-03:00) Montevideo" ,
                "(UTC-03:00) Punta Arenas" ,
                "(UTC-03:00) Saint-Pierre-et-Miquelon" ,
                "(UTC-03:00) Salvador" ,
                "(UTC-02:00) Centre-Atlantique - Ancien" ,
                "(UTC-01:00) Les Açores" ,
                "(UTC-01:00) Îles de Cabo Verde" ,
                "(UTC+00:00) Dublin, Édimbourg, Lisbonne, Londres" ,
                "(UTC+00:00) Monrovia, Reykjavik" ,
                "(UTC+00:00) São Tomé" ,
                "(UTC+01:00) Casablanca",
                "(UTC+01:00) Afrique centrale - Ouest" ,
                "(UTC+01:00) Amsterdam, Berlin, Berne, Rome, Stockholm, Vienne" ,
                "(UTC+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague" ,
                "(UTC+01:00) Bruxelles, Copenhague, Madrid, Paris" ,
                "(UTC+01:00) Sarajevo, Skopje, Varsovie, Zagreb" ,
                "(UTC+02:00) Amman" ,
                "(UTC+02:00) Athènes, Bucarest" ,
                "(UTC+02:00) Beyrouth" ,
                "(UTC+02:00) Chisinau" ,
                "(UTC+02:00) Damas" ,
                "(UTC+02:00) Gaza, Hébron" ,
                "(UTC+02:00) Harare, Pretoria" ,
                "(UTC+02:00) Helsinki, Kiev, Riga, Sofia, Tallinn, Vilnius" ,
                "(UTC+02:00) Juba" ,
                "(UTC+02:00) Jérusalem" ,
                "(UTC+02:00) Kaliningrad" ,
                "(UTC+02:00) Khartoum" ,
                "(UTC+02:00) Le Caire" ,
                "(UTC+02:00) Tripoli" ,
                "(UTC+02:00) Windhoek" ,
                "(UTC+03:00) Bagdad" ,
                "(UTC+03:00) Istanbul" ,
                "(UTC+03:00) Koweït, Riyad" ,
                 "(UTC+03:00) Minsk" ,
                "(UTC+03:00) Moscou, Saint-Pétersbourg" ,
                "(UTC+03:00) Nairobi" ,
                "(UTC+03:00) Volgograd" ,
                "(UTC+03:30) Téhéran" ,
                "(UTC+04:00) Abu Dhabi, Muscat" ,
                "(UTC+04:00) Astrakhan, Oulianovsk" ,
                "(UTC+04:00) Bakou" ,
                "(UTC+04:00) Erevan" ,
                "(UTC+04:00) Izhevsk, Samara" ,
                "(UTC+04:00) Port Louis" ,
                "(UTC+04:00) Saratov" ,
                "(UTC+04:00) Tbilissi" ,
                "(UTC+04:30) Kaboul" ,
                "(UTC+05:00) Achgabat, Tachkent" ,
                "(UTC+05:00) Iekaterinbourg" ,
                "(UTC+05:00) Islamabad, Karachi" ,
                "(UTC+05:00) Kyzylorda" ,
                "(UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi" ,
                "(UTC+05:30) Sri Jayawardenepura" ,
                "(UTC+05:45) Katmandou" ,
                "(UTC+06:00) Astana" ,
                "(UTC+06:00) Dhaka" ,
                "(UTC+06:00) Omsk" ,
                "(UTC+06:30) Rangoon" ,
                "(UTC+07:00) Bangkok, Hanoi, Djakarta" ,
                "(UTC+07:00) Barnaoul, Gorno-Altaïsk" ,
                "(UTC+07:00) Hovd" ,
                "(UTC+07:00) Krasnoïarsk" ,
                "(UTC+07:00) Novossibirsk" ,
                "(UTC+07:00) Tomsk" ,
                "(UTC+08:00) Beijing, Chongqing, Hong Kong (R.A.S.), Urumqi" ,
                "(UTC+08:00) Irkoutsk" ,
                "(UTC+08:00) Kuala Lumpur, Singapour" ,
                "(UTC+08:00) Oulan-Bator" ,
                "(UTC+08:00) Perth" ,
                "(UTC+08:00) Taipei" ,
                "(UTC+08:45) Eucla" ,
                "(UTC+09:00) Chita" ,
                "(UTC+09:00) Iakoutsk" ,
                "(UTC+09:00) Osaka, Sapporo, Tokyo" ,
                "(UTC+09:00) Pyongyang" ,
                "(UTC+09:00) Séoul" ,
                "(UTC+09:30) Adélaïde" ,
                "(UTC+09:30) Darwin" ,
                "(UTC+10:00) Brisbane" ,
                "(UTC+10:00) Canberra, Melbourne, Sydney" ,
                "(UTC+10:00) Guam, Port Moresby" ,
                "(UTC+10:00) Hobart" ,
                "(UTC+10:00) Vladivostok" ,
                "(UTC+10:30) Île Lord Howe" ,
                "(UTC+11:00) Chokurdakh" ,
                "(UTC+11:00) Magadan" ,
                "(UTC+11:00) Sakhaline" ,
                "(UTC+11:00) Île Bougainville" ,
                "(UTC+11:00) Île Norfolk" ,
                "(UTC+11:00) Îles Salomon, Nouvelle-Calédonie" ,
                "(UTC+12:00) Anadyr, Petropavlovsk-Kamtchatski" ,
                "(UTC+12:00) Auckland, Wellington" ,
                "(UTC+12:00) Fidji" ,
                "(UTC+12:00) Petropavlovsk-Kamchatsky - Ancien" ,
                "(UTC+12:45) Îles Chatham" ,
                "(UTC+13:00) Nuku’alofa" ,
                "(UTC+13:00) Samoa" ,
                "(UTC+14:00) Kiritimati, Île",
                "(UTC+00:00) Greenwich Standard Time"
            };

            // Time zone identifiers written to btimezoneStd. The same index var9 reads this list
            // and the labels list above.
            List<String> allTimeZonesStd = new List<String>
            {
                "Hawaiian Standard Time",
                "Aleutian Standard Time",
                "Marquesas Standard Time",
                "Alaskan Standard Time",
                "Pacific Standard Time (Mexico)",
                "Pacific Standard Time",
                "US Mountain Standard Time",
                "Mountain Standard Time (Mexico)",
                "Mountain Standard Time",
                "Yukon Standard Time",
                "Central America Standard Time",
                "Central Standard Time",
                "Central Standard Time (Mexico)",
                "Canada Central Standard Time",
                "Easter Island Standard Time",
                "SA Pacific Standard Time",
                "Eastern Standard Time (Mexico)",
                "Eastern Standard Time",
                "Cuba Standard Time",
                "Haiti Standard Time",
                "US Eastern Standard Time",
                "Turks And Caicos Standard Time",
                "Paraguay Standard Time",
                "Venezuela Standard Time",
                "Central Brazilian Standard Time",
                "SA Western Standard Time",
                "Atlantic Standard Time",
                "Pacific SA Standard Time",
                "Newfoundland Standard Time",
                "Tocantins Standard Time",
                "E. South America Standard Time",
                "Argentina Standard Time",
                "SA Eastern Standard Time",
                "Greenland Standard Time",
                "Montevideo Standard Time",
                "Magallanes Standard Time",
                "Saint Pierre Standard Time",
                "Bahia Standard Time",
                "Mid-Atlantic Standard Time",
                "Azores Standard Time",
                "Cape Verde Standard Time",
                "GMT Standard Time",
                "Greenwich Standard Time",
                "Sao Tome Standard Time",
                "Morocco Standard Time",
                "W. Central Africa Standard Time",
                "W. Europe Standard Time",
                "Central Europe Standard Time",
                "Romance Standard Time",
                "Central European Standard Time",
                "Jordan Standard Time",
                "GTB Standard Time",
                "Middle East Standard Time",
                "E. Europe Standard Time",
                "Syria Standard Time",
                "West Bank Standard Time",
                "South Africa Standard Time",
                "FLE Standard Time",
                "South Sudan Standard Time",
                "Israel Standard Time",
                "Kaliningrad Standard Time",
                "Sudan Standard Time",
                "Egypt Standard Time",
                "Libya Standard Time",
                "Namibia Standard Time",
                "Arabic Standard Time",
                "Turkey Standard Time",
                "Arab Standard Time",
                "Belarus Standard Time",
                "Russian Standard Time",
                "E. Africa Standard Time",
                "Volgograd Standard Time",
                "Iran Standard Time",
                "Arabian Standard Time",
                "Astrakhan Standard Time",
                "Azerbaijan Standard Time",
                "Caucasus Standard Time",
                "Russia Time Zone 3",
                "Mauritius Standard Time",
                "Saratov Standard Time",
                "Georgian Standard Time",
                "Afghanistan Standard Time",
                "West Asia Standard Time",
                "Ekaterinburg Standard Time",
                "Pakistan Standard Time",
                "Qyzylorda Standard Time",
                "India Standard Time",
                "Sri Lanka Standard Time",
                "Nepal Standard Time",
                "Central Asia Standard Time",
                "Bangladesh Standard Time",
                "Omsk Standard Time",
                "Myanmar Standard Time",
                "SE Asia Standard Time",
                "Altai Standard Time",
                "W. Mongolia Standard Time",
                "North Asia Standard Time",
                "N. Central Asia Standard Time",
                "Tomsk Standard Time",
                "China Standard Time",
                "North Asia East Standard Time",
                "Singapore Standard Time",
                "Ulaanbaatar Standard Time",
                "W. Australia Standard Time",
                "Taipei Standard Time",
                "Aus Central W. Standard Time",
                "Transbaikal Standard Time",
                "Yakutsk Standard Time",
                "Tokyo Standard Time",
                "North Korea Standard Time",
                "Korea Standard Time",
                "Cen. Australia Standard Time",
                "AUS Central Standard Time",
                "E. Australia Standard Time",
                "AUS Eastern Standard Time",
                "West Pacific Standard Time",
                "Tasmania Standard Time",
                "Vladivostok Standard Time",
                "Lord Howe Standard Time",
                "Russia Time Zone 10",
                "Magadan Standard Time",
                "Sakhalin Standard Time",
                "Bougainville Standard Time",
                "Norfolk Standard Time",
                "Central Pacific Standard Time",
                "Russia Time Zone 11",
                "New Zealand Standard Time",
                "Fiji Standard Time",
                "Kamchatka Standard Time",
                "Chatham Islands Standard Time",
                "Tonga Standard Time",
                "Samoa Standard Time",
                "Line Islands Standard Time",
                "Greenwich Standard Time"
            };

            // Result returned on every rejection path; on success it is replaced by the value read
            // back at the end.
            QuaviZo.sources.TVTAwesomiumParams param = new QuaviZo.sources.TVTAwesomiumParams();
            bool cancancel;
            QuaviZo.sources.TVTBookingParam TVTBParam;
            QuaviZo.sources.TVTBookingElt TVTBElt;
            // change means the element must be written back; updateReq also asks for the reload
            // marker file after that write.
            bool change, updateReq;
            try
            {
                // A negative configuration number is rejected before any rights lookup.
                if (tvtParam.var1 < 0)
                {
                    param.command1 = "not Authorized";
                    return param;
                }
                // Only users whose rights entry 41 is zero go through these extra checks; any
                // non-zero value skips straight to the configuration match.
                if (v.tvtUser.R.rights[41] == 0)
                {
                    cancancel = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 3);
                    if (!cancancel)
                    {
                        AjouteDebug("saveBookingParameters1 not Authorized1");
                        param.command1 = "not Authorized";
                        return param;
                    }
                    // Keeps the high nibble of webAccessval1. For example 0x1A gives (0x1A & 0xF0)
                    // / 16 = 16 / 16 = 1 and passes, while 0x2A gives 2 and is rejected.
                    int numr = (v.tvtUser.webAccessval1 & 0xF0) / 16;
                    if (!(numr == 1))
                    {
                        AjouteDebug("saveBookingParameters1 not Authorized2");
                        param.command1 = "not Authorized";
                        return param;
                    }
                }
                AjouteDebug("saveBookingParameters1 P1");
                // Even with full rights, a user may only save the configuration assigned to them.
                if (!(v.tvtUser.bookingConfigurationNum == tvtParam.var1))
                {
                    AjouteDebug("saveBookingParameters1 not Authorized3");
                    param.command1 = "not Authorized";
                    return param;
                }

                TVTBParam = new QuaviZo.sources.TVTBookingParam();
                // The element list is looked up by company and configuration number; anything
                // other than exactly one element, including null or empty, is refused.
                TVTBParam.TVTBookingElts = v.myTVTHelper.TVT.tvtEVW.getTVTRoomBookingElts(v.myTVTHelper.TVT.myCompanyID, tvtParam.var1);
                if (TVTBParam.TVTBookingElts == null || !(TVTBParam.TVTBookingElts.Count == 1))
                {
                    AjouteDebug("saveBookingParameters1 not Authorized4");
                    param.command1 = "not Authorized";
                    return param;
                }
                TVTBElt = TVTBParam.TVTBookingElts[0];
                // metArgument is called before any field is compared, so the comparisons below see
                // the element's values after that call.
                TVTBElt.metArgument();
                AjouteDebug("saveBookingParameters1 P2 tvtParam.var5=" + tvtParam.var5);
                change = false;
                updateReq = false;
                // Each submitted value is compared with the stored one and copied only when it
                // differs, so resubmitting unchanged values causes no write.
                if (!(TVTBElt.nbreJours == tvtParam.var6))
                {
                    change = true;
                    TVTBElt.nbreJours = tvtParam.var6;
                }
                if (!(TVTBElt.nbreJours1 == tvtParam.var7))
                {
                    change = true;
                    TVTBElt.nbreJours1 = tvtParam.var7;
                }
                if (!(TVTBElt.nbreJours2 == tvtParam.var8))
                {
                    change = true;
                    TVTBElt.nbreJours2 = tvtParam.var8;
                }
                // The offset fields are only recomputed when the submitted index differs from the
                // stored one.
                if (!(TVTBElt.btimezoneId == tvtParam.var9))
                {
                    change = true;
                    TVTBElt.btimezoneId = tvtParam.var9;
                    // Index 48 is handled like 0, so it falls through to the default zone in the
                    // else branch.
                    if (TVTBElt.btimezoneId == 48) TVTBElt.btimezoneId = 0;
                    if (TVTBElt.btimezoneId != 0)
                    {
                        // The index reads both lists without a bounds check; an index outside the
                        // lists throws and the outer catch returns "error".
                        TVTBElt.btimezoneStd = allTimeZonesStd[TVTBElt.btimezoneId];
                        String tz = allTimeZones[TVTBElt.btimezoneId];
                        // Dropping the four-character "(UTC" prefix leaves the sign first. For
                        // "(UTC-10:00) Hawaii" tz becomes "-10:00) Hawaii".
                        tz = tz.Substring(4);
                        bool negatif = false;
                        if (tz[0] == '-') negatif = true;
                        // In "-10:00) Hawaii", characters 1–2 are "10" and characters 4–5 are
                        // "00"; the colon at 3 is skipped.
                        String hstr = tz.Substring(1, 2);
                        String mstr = tz.Substring(4, 2);
                        int h = 0;
                        int m = 0;
                        // A parse failure is swallowed, so a failed part stays 0 and the offset is
                        // built from what did parse.
                        try
                        {
                            h = Int32.Parse(hstr);
                            m = Int32.Parse(mstr);
                        }
                        catch { }
                        // The offset is kept in minutes. "(UTC+05:45) Katmandou" gives 5 * 60 + 45
                        // = 345, and "(UTC-10:00) Hawaii" gives -600.
                        int v1 = h * 60 + m;
                        if (negatif) v1 = -v1;
                        TVTBElt.btimezone = v1;
                    }
                    else
                    {
                        TVTBElt.btimezoneId = 0;
                        // Index 0 never reads the lists; it stores a fixed 60-minute offset with
                        // the matching identifier.
                        TVTBElt.btimezone = 60;
                        TVTBElt.btimezoneStd = "Romance Standard Time";
                    }
                }
                // Flag states are only applied when gpP is sent. getAllStatesGpP starts from the
                // current Flags1, and the result is stored only if it differs.
                if (tvtParam.gpP != null)
                {
                    int valr = getAllStatesGpP(v, TVTBElt.Flags1, 0, tvtParam.gpP);
                    AjouteDebug("saveBookingParameters1 valr=" + valr + " Be.Flags1=" + TVTBElt.Flags1);
                    if (!(valr == TVTBElt.Flags1))
                    {
                        TVTBElt.Flags1 = valr;
                        change = true;
                    }
                }
                // The mode decides which connection fields are taken from the request. Modes 0 and
                // 1 pin the URL, mode 2 takes it from command3, and mode 3 only updates the report
                // mail. Any other value changes nothing here, but the day, time zone and flag
                // changes above are still saved.
                switch (tvtParam.var5)
                {
                    case 0:
                        AjouteDebug("saveBookingParameters1 P3");
                        // Modes 0 and 1 always force this fixed Exchange Web Services endpoint,
                        // whatever the request holds.
                        if (TVTBElt.url != "https://outlook.office365.com/EWS/Exchange.asmx")
                        {
                            change = true;
                            updateReq = true;
                            TVTBElt.url = "https://outlook.office365.com/EWS/Exchange.asmx";
                        }
                        // cancancel is reused here as a plain boolean: modeBatiment becomes true
                        // only when var3 is exactly 1.
                        cancancel = false;
                        if (tvtParam.var3 == 1) cancancel = true;
                        if (!(TVTBElt.modeBatiment == cancancel))
                        {
                            change = true;
                            updateReq = true;
                            TVTBElt.modeBatiment = cancancel;
                        }
                        AjouteDebug("saveBookingParameters1 P3 tvtParam.command2=" + tvtParam.command2 + "  Be.user=" + TVTBElt.user);
                        // Changes to user, tenant or URL also set updateReq, while the report mail
                        // on its own does not.
                        if(tvtParam.command2 != TVTBElt.user)
                        {
                            AjouteDebug("saveBookingParameters1 P4");
                            TVTBElt.user = tvtParam.command2;
                            updateReq = true;
                            change = true;
                        }
                        if (tvtParam.command5 != TVTBElt.mailForReport)
                        {
                            TVTBElt.mailForReport = tvtParam.command5;
                            change = true;
                        }
                        if (tvtParam.command3 != TVTBElt.office365TenantId)
                        {
                            TVTBElt.office365TenantId = tvtParam.command3;
                            change = true;
                            updateReq = true;
                        }
                        // The stored password is kept encrypted. It is decrypted, unless empty, so
                        // it can be compared with the plain text in command6, and it is
                        // re-encrypted only when the two differ.
                        String pst6 = TVTBElt.password;
                        if (pst6 != "")
                        {
                            pst6 = v.myTVTHelper.Decrypt(pst6);
                        }
                        if (tvtParam.command6 != pst6)     //command6 password
                        {
                            TVTBElt.password = v.myTVTHelper.Encrypt(tvtParam.command6);
                            change = true;
                        }
                        // Mode 0 clears bits 8 and 4 of Flags1, and mode 1 sets them. Either one
                        // counts as a change needing a reload only when the bit actually flips.
                        cancancel = v.myTVTHelper.getBitFromValue(TVTBElt.Flags1, 8);
                        if (cancancel)
                        {
                            TVTBElt.Flags1 = v.myTVTHelper.setValueFromBit(TVTBElt.Flags1, 8, false);
                            updateReq = true;
                            change = true;
                        }
                        cancancel = v.myTVTHelper.getBitFromValue(TVTBElt.Flags1, 4);
                        if (cancancel)
                        {
                            TVTBElt.Flags1 = v.myTVTHelper.setValueFromBit(TVTBElt.Flags1, 4, false);
                            updateReq = true;
                            change = true;
                        }
                        break;
                    // Mode 1 applies the same fields as mode 0, and in the same way. The
                    // difference is that it sets flag bits 8 and 4 instead of clearing them.
                    case 1:
                        if (TVTBElt.url != "https://outlook.office365.com/EWS/Exchange.asmx")
                        {
                            change = true;
                            updateReq = true;
                            TVTBElt.url = "https://outlook.office365.com/EWS/Exchange.asmx";
                        }
                        cancancel = false;
                        if (tvtParam.var3 == 1) cancancel = true;
                        if (!(TVTBElt.modeBatiment == cancancel))
                        {
                            change = true;
                            updateReq = true;
                            TVTBElt.modeBatiment = cancancel;
                        }
                        if (tvtParam.command2 != TVTBElt.user)  //user
                        {
                            TVTBElt.user = tvtParam.command2;
                            change = true;
                            updateReq = true;
                        }
                        if (tvtParam.command3 != TVTBElt.office365TenantId)    //command3 : tenantId
                        {
                            TVTBElt.office365TenantId = tvtParam.command3;
                            change = true;
                            updateReq = true;
                        }
                        if (tvtParam.command5 != TVTBElt.mailForReport)
                        {
                            TVTBElt.mailForReport = tvtParam.command5;
                            change = true;
                        }
                        String pst7 = TVTBElt.password;
                        if (pst7 != "")
                        {
                            pst7 = v.myTVTHelper.Decrypt(pst7);
                        }
                        if (tvtParam.command6 != pst7)     //command6 password
                        {
                            TVTBElt.password = v.myTVTHelper.Encrypt(tvtParam.command6);
                            change = true;
                        }
                        // This is the reverse of mode 0: the bits are switched on when they are
                        // off.
                        cancancel = v.myTVTHelper.getBitFromValue(TVTBElt.Flags1, 8);
                        if (!cancancel)
                        {
                            TVTBElt.Flags1 = v.myTVTHelper.setValueFromBit(TVTBElt.Flags1, 8, true);
                            updateReq = true;
                            change = true;
                        }
                        cancancel = v.myTVTHelper.getBitFromValue(TVTBElt.Flags1, 4);
                        if (!cancancel)
                        {
                            TVTBElt.Flags1 = v.myTVTHelper.setValueFromBit(TVTBElt.Flags1, 4, true);
                            updateReq = true;
                            change = true;
                        }
                        break;
                    // Mode 2 takes the endpoint URL from command3, which holds the tenant id in
                    // modes 0 and 1. It leaves the tenant, password and flag bits 8 and 4
                    // untouched.
                    case 2:
                        if (TVTBElt.url != tvtParam.command3)
                        {
                            change = true;
                            updateReq = true;
                            TVTBElt.url = tvtParam.command3;
                        }
                        cancancel = false;
                        if (tvtParam.var3 == 1) cancancel = true;
                        if (!(TVTBElt.modeBatiment == cancancel))
                        {
                            change = true;
                            updateReq = true;
                            TVTBElt.modeBatiment = cancancel;
                        }
                        if (tvtParam.command2 != TVTBElt.user)  //user
                        {
                            TVTBElt.user = tvtParam.command2;
                            change = true;
                            updateReq = true;
                        }
                        if (tvtParam.command5 != TVTBElt.mailForReport)
                        {
                            TVTBElt.mailForReport = tvtParam.command5;
                            change = true;
                        }
                        break;
                    // In mode 3 a new report mail also sets updateReq, unlike in the other modes.
                    case 3:
                        if (tvtParam.command5 != TVTBElt.mailForReport)
                        {
                            TVTBElt.mailForReport = tvtParam.command5;
                            change = true;
                            updateReq = true;
                        }
                        break;
                }
                // All persistence happens here, once, after every field has been merged.
                if (change)
                {
                    // faitArgument is called before the element is logged and sent, so the update
                    // carries the state after that call.
                    TVTBElt.faitArgument();
                    AjouteDebug("saveBookingParameters1 Be=" + SerializeObject(TVTBElt));
                    // modifs is set before TVTBookingUpdate, which receives the whole element
                    // together with the company id.
                    TVTBElt.modifs = true;
                    v.myTVTHelper.TVT.tvtEVW.TVTBookingUpdate(TVTBElt, v.myTVTHelper.TVT.myCompanyID);
                    // The reload marker file is written only for changes that set updateReq, for
                    // example user, tenant, URL or flag bits 8 and 4.
                    if (updateReq)
                    {
                        v.myTVTHelper.saveFile("prive\\dotNET\\TVTBooking\\reloadBooking.txt", 3, "coucou", 1);
                    }
                    // The user's cached booking element is refreshed after the write, and
                    // metArgument is applied to it when one exists.
                    setUserTVTBookingElt(v);
                    if (v.tvtBookingElt != null)
                    {
                        v.tvtBookingElt.metArgument();
                    }
                }

                // The parameters are read back even when nothing changed, so the caller always
                // gets the stored state, not its own request echoed.
                param = getBookingParameters1(v, tvtParam.var1);
            }
            catch (Exception e)
            {
                // Any failure from rights lookup to the final read returns the same "error"
                // result; only the message goes to the debug log.
                if (e.Message != null) AjouteDebug("saveBookingParameters1 error:" + e.Message);
                param.command1 = "error";
                return param;
            }
            return param;
        }

        /// <summary>
        /// Asks the booking store to remove one room from one site of the caller's own
        /// configuration, and returns command1 "OK" when the update call returns.
        /// </summary>
        private QuaviZo.sources.TVTAwesomiumParams deleteBookingRoom(DorvoMex.Models.myViewBag v, int bookingId,int siteId,int roomId)
        {
            QuaviZo.sources.TVTAwesomiumParams param = new QuaviZo.sources.TVTAwesomiumParams();
            try
            {
                // The configuration must be the caller's own, and the site must pass
                // verifyIfBatimentIsAccessible, before anything is sent.
                if (!(v.tvtUser.bookingConfigurationNum == bookingId))
                {
                    param.command1 = "not Authorized";
                    return param;
                }
                if (!verifyIfBatimentIsAccessible(v, siteId))
                {
                    param.command1 = "not Authorized1";
                    return param;
                }

                // This value is only seen if an exception occurs after this point, because the
                // catch does not reset command1.
                param.command1 = "not implemented";

                // A new element carrying just the booking id and one site is sent, and that site
                // lists only the room to delete in deletedRooms.
                QuaviZo.sources.TVTBookingElt Be = new QuaviZo.sources.TVTBookingElt();
                Be.idBElt = bookingId;
                QuaviZo.sources.Batiment Bat = new QuaviZo.sources.Batiment();
                Bat.id = siteId;
                Bat.deletedRooms.Add(roomId);
                Be.Batiments.Add(Bat);
                // TVTBookingUpdate gets this minimal element with the company id; the element is
                // not marked with modifs as in the save path.
                v.myTVTHelper.TVT.tvtEVW.TVTBookingUpdate(Be, v.myTVTHelper.TVT.myCompanyID);
                param.command1 = "OK";
                // After the delete, the cached booking element is reloaded and metArgument is
                // applied to it, as in the save path.
                setUserTVTBookingElt(v);
                if (v.tvtBookingElt != null)
                {
                    v.tvtBookingElt.metArgument();
                }
            }
            catch (Exception e)
            {
                // Errors are only logged; the caller tells failure apart by command1 not being
                // "OK".
                if (e.Message != null) AjouteDebug("deleteBookingRoom error:" + e.Message);
            }
            return param;
        }


        /// <summary>
        /// Exchanges a refresh token for a new access token using the v2.0 token endpoint of the
        /// given tenant. It returns the access_token field of the JSON reply, or "" when
        /// credentials or token are empty or malformed, the reply is empty, or any exception
        /// occurs.
        /// </summary>
        private String Refresh_token_Elrivel(String tenantId, String clientId, String client_secret,String token)
        {
            try
            {
                String resultat = "";
                // Empty tenant, client id or secret return "" at once, before any network call.
                if (tenantId == "" || clientId == "" || client_secret == "") { AjouteDebug("Refresh_token_Elrivel invalid credentials"); return ""; }
                String url = "https://login.microsoftonline.com/" + tenantId + "/oauth2/v2.0/token";
                String old_access_token = "";
                String refreshToken = "";
                // The token arrives as "refresh#access", and a value without '#' is refused. For
                // "abc#xyz" the refresh token is "abc"; with more than one '#', only the first two
                // parts are used.
                if (token == "" || !token.Contains('#'))
                {
                    AjouteDebug("Refresh_token_Elrivel token is empty or invalid");
                    return "";
                }
                var splitted = token.Split('#');
                old_access_token = splitted[1];
                refreshToken = splitted[0];

                // The standard OAuth 2.0 refresh_token grant. Every value is escaped with
                // Uri.EscapeDataString so the body stays valid form-urlencoded.
                string grant_type = "refresh_token";
                var httpMb = (HttpWebRequest)WebRequest.Create(url);
                string content = "client_id=" + Uri.EscapeDataString(clientId);
                content += "&refresh_token=" + Uri.EscapeDataString(refreshToken);
                content += "&grant_type=" + Uri.EscapeDataString(grant_type);
                content += "&client_secret=" + Uri.EscapeDataString(client_secret);
                // The body is sent as ASCII bytes, and ContentLength is set from that byte count
                // before the request stream is written.
                byte[] bytes = Encoding.ASCII.GetBytes(content);
                httpMb.Method = "POST";
                httpMb.ContentType = "application/x-www-form-urlencoded";
                httpMb.ContentLength = bytes.Length;
                using (Stream stream = httpMb.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                // GetResponse throws a WebException for error status codes, so a rejected token
                // ends in the catch and returns "".
                var response = (HttpWebResponse)httpMb.GetResponse();
                if (response != null)
                {
                    // The response is read as ASCII, the same encoding the request body uses.
                    var iso = Encoding.ASCII;
                    using (var reader = new StreamReader(response.GetResponseStream(), iso))
                    {
                        resultat = reader.ReadToEnd();
                        AjouteDebug("Refresh_token_Elrivel receiving response");
                    }
                    if (resultat == null || resultat == "")
                    {
                        AjouteDebug("Refresh_token_Elrivel datas is null!! for " + url);
                        return "";
                    }
                    // The reply is parsed as dynamic JSON and only its access_token member is
                    // returned.
                    dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject(resultat);
                    AjouteDebug("Refresh_token_Elrivel token updated");
                    return result.access_token;
                }
                else
                {
                    AjouteDebug("Refresh_token_Elrivel response is null!! for " + url);
                    return "";
                }
            }
            catch (Exception e)
            {
                // Every exception, from network, HTTP status or JSON parsing, is logged and turned
                // into an empty string.
                AjouteDebug("Refresh_token_Elrivel Exception:" + e.Message);
                return "";
            }
        }

    }
}
