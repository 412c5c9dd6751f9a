/*
 * Creates user accounts from imported CSV rows and rewrites a reservation export XML file with one
 * room's events. importNorreLin reads rows into the shared list rexl through readRexRotaty. For
 * each row it finds a template user by sector and clones that user's settings into a new account,
 * unless the row's mail already exists. transformeRENMEVIAVisiteur loads an XML skeleton and
 * empties it. It then fills one record per event, with visitor columns taken from the event title,
 * and saves the result twice. Both methods report through AjouteDebug and catch every exception
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Routing;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Reads the CSV rows and, for each row whose sector matches a template user, adds a new
        /// account cloned from that template. Rows with no template are logged as not found, and
        /// rows whose mail already exists are skipped.
        /// </summary>
        private void importNorreLin(myViewBag v)
        {
            AjouteDebug("importNorreLin");
            try
            {
                string name = "c:\\braralin\\webaccessapi\\comptes.csv";
                // readRexRotaty must run first, because the rest of the method reads the rows it
                // leaves in the rexl field.
                readRexRotaty(name);
            

                // A null or empty list from readCytaTix means nothing is imported and no count is
                // logged.
                if (rexl != null && rexl.Count > 0)
                {
                    AjouteDebug("importNorreLin P1");

                    // The user list is read once, before the loop, and is never refreshed. A mail
                    // that appears twice in the file is therefore checked only against accounts
                    // that existed before the run, so both rows create an account.
                    List<TELREVEXUser> listUsers = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID,false,0, 0, "");

                    int cpt = 0;
                    for (int i = 0; i < rexl.Count; i++)
                    {
                        NorreLin rex= rexl[i];
                        // Template users are those whose Admin equals this value and whose Name
                        // equals the row's secteur.
                        int groupid = 612;



                        AjouteDebug("user:"+rex.name+" secteur:"+rex.secteur);

                        TELREVEXUser telrevexUser = null;
                        bool isAlreadyCreated=false;
                        // The scan does not stop at the first hit, so when several users match,
                        // the last matching template wins. The mail check looks at every user in
                        // the list, whatever its group.
                        for (int i2 = 0; i2 < listUsers.Count; i2++)
                        {
                            if (listUsers[i2].Admin == groupid && listUsers[i2].Name== rex.secteur)
                            {
                                telrevexUser = listUsers[i2];
                            }
                            if (listUsers[i2].email == rex.mail)
                            {
                                isAlreadyCreated = true;
                            }
                        }
                        if (telrevexUser == null)
                        {
                            AjouteDebug("!!! pas trouvé");
                        }
                        else
                        {
                            // cpt also counts rows skipped as already created, so the logged count
                            // is the number of rows with a template, not the number of accounts
                            // added.
                            cpt++;
                            if(isAlreadyCreated)
                            {
                                AjouteDebug("trouvé! id="+ telrevexUser.Compteur + " mais déjà créé");
                                continue;
                            }
                            else
                            {
                                AjouteDebug("trouvé! id=" + telrevexUser.Compteur);
                            }

                            // The new account takes its mail, name and company from the CSV row.
                            // Nearly everything else is copied from the template, and Admin points
                            // at the template's Compteur.
                            TELREVEXUser user2 = new TELREVEXUser();

                            user2.email = rex.mail;
                            user2.Name = rex.name;
                            user2.Password = v.myTELREVEXHelper.passwordHash("<initial-password>");
                            user2.Admin = telrevexUser.Compteur;
                            user2.startingLevel = telrevexUser.startingLevel;
                            user2.startingLevelDesigns = telrevexUser.startingLevelDesigns;
                            user2.startingLevelCommands = telrevexUser.startingLevelCommands;
                            user2.startingLevelGroups = telrevexUser.startingLevelGroups;
                            user2.startingLevelDashboard = telrevexUser.startingLevelDashboard;
                            user2.startingLevelTemplates = telrevexUser.startingLevelTemplates;
                            user2.startingLevelDatabase = telrevexUser.startingLevelDatabase;
                            user2.startingLevelTemplates1 = telrevexUser.startingLevelTemplates1;
                            user2.startingLevelTemplates1b = telrevexUser.startingLevelTemplates1b;
                            user2.startingLevelVideos = telrevexUser.startingLevelVideos;
                            user2.startingLevelMD = telrevexUser.startingLevelMD;
                            user2.startingLevelmz = telrevexUser.startingLevelmz;
                            user2.Groupe = telrevexUser.Groupe;
                            user2.company_ID = v.myTELREVEXHelper.TELREVEX.myCompanyID;
                            user2.flag = telrevexUser.flag;

                            user2.rightString = telrevexUser.rightString;
                            user2.company = rex.fonction;
                            // The template's rights are parsed, entry 41 is cleared and the result
                            // is serialized again. This replaces the rightString copied just
                            // above, so that copy only matters if chargeRights or saveRights reads
                            // it.
                            user2.R.chargeRights(telrevexUser.rightString);

                            user2.R.rights[41] = 0;
                            user2.rightString = user2.R.saveRights();



                            user2.referencedUser = telrevexUser.referencedUser;
                            user2.bookingConfigurationNum = telrevexUser.bookingConfigurationNum;
                            user2.param1 = telrevexUser.param1;
                            user2.param2 = telrevexUser.param2;
                            user2.param3 = telrevexUser.param3;
                            user2.param4 = telrevexUser.param4;
                            user2.param5 = telrevexUser.param5;
                            user2.headLevel = telrevexUser.headLevel;
                            user2.headLevelDesigns = telrevexUser.headLevelDesigns;
                            user2.headLevelVideos = telrevexUser.headLevelVideos;
                            user2.headLevelTemplates = telrevexUser.headLevelTemplates;
                            user2.headLevelDatabase = telrevexUser.headLevelDatabase;
                            user2.headLevelTemplates1b = telrevexUser.headLevelTemplates1b;




                            user2.putArgument();

                            // Each setValueFromBit call returns webAccessRights with one bit
                            // changed. Bits 1, 15, 19, 20 and 24 are set, and the other bits in
                            // 2–8 and 16–30 are cleared. Bits 9–14 keep whatever value the field
                            // holds after putArgument.
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 1, true);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 2, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 3, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 4, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 5, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 6, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 7, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 8, false);

                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 15, true);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 16, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 17, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 18, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 19, true);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 20, true);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 21, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 22, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 23, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 24, true);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 25, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 26, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 27, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 28, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 29, false);
                            user2.webAccessRights = v.myTELREVEXHelper.setValueFromBit(user2.webAccessRights, 30, false);
                            user2.webAccessS1 = "";
                            user2.webAccessS2 = "";
                            user2.webAccessS3 = "";
                            user2.webAccessS4 = "";
                            user2.webAccessS5 = "";
                            user2.webAccessS6 = "";
                            user2.webAccessS7 = "";
                            user2.webAccessS7i = 0;
                            user2.webAccessS8 = "";
                            user2.webAccessS8i = 0;
                            user2.webAccessval2 = 0;
                            user2.authorizeMediasDirectoryId1 = 0;
                            user2.authorizeMediasDirectoryId2 = 0;
                            user2.authorizeMediasDirectoryId3 = 0;
                            user2.webAccessval1 = 1;
                            user2.uniqueID = 0;
                            user2.webAccessval3 = 0;
                            user2.param7 = "";
                            user2.scheduleUserType = 0;
                            user2.faitArgument();




                            // The account is stored with the helper's selectedCompaniesLevel. The
                            // template user itself is left unchanged.
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserAdd(user2, v.myTELREVEXHelper.TELREVEX.selectedCompaniesLevel);
                        }

                    }
                    AjouteDebug("count="+cpt);
                }
                
            }
            catch (Exception e)
            {
                // An exception ends the whole import, so accounts already added by earlier rows
                // stay in place and later rows are not processed.
                AjouteDebug("importNorreLin exception=" + e.Message);
            }
        }

        //transforme un xml "generique" squelette d'export reservations en xml spécifique RENMEVIA visiteur (toutes les réservations pour une salle donnée)
        // on s'en sert pour les doublons, comme ça le XML est directement utilisable dans le doublons
        private myXML transformeRENMEVIAVisiteur(myViewBag v, string name,bool justCurrentDay)
        {
            // Returns the rebuilt XML, or null when the file is unusable, has no room id or an
            // exception occurs.
            try
            {
                myXML xml = new myXML();
                xml = xml.loadMyXML(name);
                // The skeleton needs at least two fields, because every record writes its row
                // number into fields 0 and 1.
                if (xml == null || xml.fields == null || xml.fields.Count < 2 || xml.fields[0].records == null)
                {
                    AjouteDebug("transformeRENMEVIAVisiteur return null");
                    return null;
                }
                if(xml.canvaType==0)
                {
                    AjouteDebug("transformeRENMEVIAVisiteur pas de roomId dans canvaType");
                    return null;
                }
                //on enleve les élements
                for (int i = 0; i < xml.fields.Count; i++)
                {
                    // All existing records are dropped, so the saved file holds only the events
                    // added below, or nothing when none are found.
                    xml.fields[i].records = new List<myRecord>();
                }

                // canvaType is read as the room id, and the zero value was rejected just above.
                int roomId = xml.canvaType;

                DateTime now = DateTime.Now;
                List<TELREVEXRoomBraraLinEventBDD> liste=null;
                if(!justCurrentDay)
                {
                    // With justCurrentDay false, the query gets the current time and mode 1.
                    liste = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomBraraLinEventsSQL(roomId, "", 1, now, 1);
                }
                else
                {
                    // Otherwise the time is cut back to midnight of today and mode 6 is passed.
                    now= new DateTime(now.Year,now.Month,now.Day,0,0,0);
                    liste = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomBraraLinEventsSQL(roomId, "", 6, now, 1);
                }
                
                
                if (liste!=null && liste.Count > 0)
                {
                    // Sort followed by Reverse puts the events in the reverse of the order defined
                    // by the event type's own comparison.
                    liste.Sort();
                    liste.Reverse();

                    int nbVisiteur = 0;
                    int count=0;

                    int i;
                    for ( i = 0; i < liste.Count; i++)
                    {
                        string visiteur = liste[i].title;
                        int ii = 0;
                        // Rows are numbered from 1, and the same number goes into both of the
                        // first two fields.
                        count = i+1;
                        myRecord myr = new myRecord();
                        myr.val = count.ToString();
                        xml.fields[ii++].records.Add(myr);
                        myr = new myRecord();
                        myr.val = count.ToString();
                        xml.fields[ii++].records.Add(myr);

                        if (visiteur != "")
                        {
                            
                            // Only titles with more than three '|'-separated parts are spread into
                            // visitor columns.
                            List<string> liste2 = visiteur.Split('|').ToList<string>();
                            if (liste2 != null && liste2.Count > 3)
                            {
                                int j = 0;
                                // Copying stops at the end of the parts, at the third-last field
                                // (the last two are kept for the dates), or at nbVisiteur once it
                                // is known. For example, with 8 fields a 5-part title writes its
                                // first 4 parts into fields 2–5 and stops at ii = 6.
                                for (j = 0; j < liste2.Count && ii < xml.fields.Count - 2 && (j < nbVisiteur || nbVisiteur==0); j++)
                                {
                                    myr = new myRecord();
                                    myr.val = liste2[j];
                                    xml.fields[ii++].records.Add(myr);
                                }
                                if(nbVisiteur==0)
                                {
                                    // The first title that is split fixes the number of visitor
                                    // columns for every later row. In the 8-field example this
                                    // gives 4.
                                    nbVisiteur = j;
                                }
                                else
                                {
                                    // Shorter titles are padded with empty values so that the
                                    // dates land in the same fields. For example, with 10 fields,
                                    // a first 6-part title gives nbVisiteur = 6, and a later
                                    // 4-part title writes 4 values and then 2 blanks.
                                    if (j < nbVisiteur)
                                    {
                                        for (; j < nbVisiteur; j++)
                                        {
                                            myr = new myRecord();
                                            myr.val = "";
                                            xml.fields[ii++].records.Add(myr);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Titles with three parts or fewer get only blanks, and only once
                                // nbVisiteur has been set by an earlier row.
                                if(nbVisiteur!=0)
                                {
                                    for (int j = 0; j < nbVisiteur; j++)
                                    {
                                        myr = new myRecord();
                                        myr.val = "";
                                        xml.fields[ii++].records.Add(myr);
                                    }
                                }
                            }
                        }
                        else
                        {
                            //ajoute des vides pour les autres vides
                            if (nbVisiteur != 0)
                            {
                                for (int j = 0; j < nbVisiteur; j++)
                                {
                                    myr = new myRecord();
                                    myr.val = "";
                                    xml.fields[ii++].records.Add(myr);
                                }
                            }
                        }



                        // on rajoute les heures
                        myr = new myRecord();
                        // A start date of 1 January 1900 is written as an empty value.
                        if (liste[i].StartDate != new DateTime(1900, 1, 1))
                        {
                            myr.val = liste[i].StartDate.ToString("dd/MM/yyyy HH:mm");
                        }
                        else
                        {
                            myr.val = "";
                        }
                        xml.fields[ii++].records.Add(myr);
                        myr = new myRecord();
                        if (liste[i].EndDate != new DateTime(1900, 1, 1))
                        {
                            // An end time of 23:59 is written as empty on any day, since only the
                            // hour and minute are compared.
                            if(liste[i].EndDate.Hour==23 && liste[i].EndDate.Minute==59)
                            {
                                myr.val = "";
                            }
                            else
                            {
                                myr.val = liste[i].EndDate.ToString("dd/MM/yyyy HH:mm");
                            }
                        }
                        else
                        {
                            myr.val = "";
                        }
                        xml.fields[ii++].records.Add(myr);

                    }
                }
                else
                {
                    AjouteDebug("transformeRENMEVIAVisiteur aucun event ou mauvaise configuration (roomId=" +xml.canvaType+ ")");
                }
                
                
                // The result is written back over the source file and then copied to name +
                // ".old". xml.error is checked only after the first save.
                xml.saveMyXML(name, false, false);
                if (xml.error != null && xml.error != "")
                {
                    AjouteDebug("transformeRENMEVIAVisiteur for name=" + name + " xml.error=" + xml.error);
                }
                xml.saveMyXML(name + ".old", false, false);

                // The emptied skeleton is still saved and returned when no event was found.
                return xml;
            }
            catch (Exception e1)
            {
                // An exception thrown before saveMyXML leaves the file on disk unchanged.
                AjouteDebug("transformeRENMEVIAVisiteur error: " + e1.Message);
            }
            return null;
        }

    }
}
