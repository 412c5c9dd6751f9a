/*
 * Handles a modification of a special-type-16 item whose parameter string describes a grid of rows
 * with two devices each. It checks that matching schedule levels exist and moves each listed
 * device to the schedule level for its grid slot. It reads a row count, a per-row count, a parent
 * schedule level id and a Base64 JSON device list from the parameter, then finds the "_Diffusion"
 * level for the media item's level and requires its sub-levels to cover every Row/Left/Right slot.
 * Devices without an id are matched by name against the computer list from connectToEveryWhere;
 * computers on the wrong level get their level saved and a command sent through one connection
 * that is opened when first needed and closed at the end. The method returns true only when a
 * device id was filled in by name, after rewriting res.specialTypeParameter; every other path,
 * exceptions included, returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;

using System.Net.Http;

using System.Drawing.Printing;
using System.Drawing.Imaging;

using System.Security.Policy;
using Google.Authenticator;
using System.Net.Http.Headers;
using System.Text;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// res is changed in place when true is returned. oldParam is the previous parameter
        /// string, and databaseID picks the media item whose level names the diffusion level.
        /// </summary>
        private bool handleModifSpecialType16(myViewBag v, myXML res, string oldParam, int databaseID)
        {
            try
            {
                if (res.specialTypeParameter != "")
                {
                    AjouteDebug("handleModifSpecialType16 res.specialTypeParameter=" + res.specialTypeParameter);
                    // Key 34 holds the row count and key 35 the devices per row. An empty value
                    // leaves 0, which makes the method return false below; a non-numeric value
                    // throws into the outer catch.
                    string strp = getArgument(res.specialTypeParameter, 34);
                    AjouteDebug("handleModifSpecialType16 param34=" + strp);
                    int rowNumber = 0;
                    if (strp != "") rowNumber = int.Parse(strp);
                    strp = getArgument(res.specialTypeParameter, 35);
                    AjouteDebug("handleModifSpecialType16 param35=" + strp);
                    int numberByRow = 0;
                    if (strp != "") numberByRow = int.Parse(strp);

                    MediaItems miMasterDB = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseID);
                    if (miMasterDB == null)
                    {
                        AjouteDebug("handleModifSpecialType16 miMasterDB == null");
                        return false;
                    }
                    // The master item's level field is itself a media item id. Its name builds the
                    // level name searched below, so "Store" gives "Store_Diffusion".
                    MediaItems miLevel = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, miMasterDB.level);
                    if (miLevel == null)
                    {
                        AjouteDebug("handleModifSpecialType16 miLevel == null");
                        return false;
                    }
                    int arg5 = 0;
                    string strp5 = getArgument(res.specialTypeParameter, 5);
                    AjouteDebug("handleModifSpecialType16 param5=" + strp5);
                    // Key 5 must hold exactly two comma-separated parts, and only the first is
                    // used as the parent schedule level id. For example, "12,7" gives arg5 = 12,
                    // while "12" alone returns false.
                    if (strp5 != "")
                    {
                        List<string> prms5 = strp5.Split(',').ToList();
                        if (prms5 == null || prms5.Count != 2) return false;
                        arg5 = int.Parse(prms5[0]);
                    }
                    AjouteDebug("handleModifSpecialType16 rowNumber=" + rowNumber + " numberByRow=" + numberByRow+" scheduleLevelID="+arg5);
                    if (arg5 == 0 || rowNumber == 0 || numberByRow == 0) return false;

                    // Fetched with 0 as the fourth argument. The first entry is taken as the
                    // parent level, and an empty result aborts.
                    List<ScheduleLevels> mysl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, arg5, 0, "");
                    if (mysl == null || mysl.Count == 0)
                    {
                        AjouteDebug("handleModifSpecialType16 schedule level not found");
                        return false;
                    }
                    ScheduleLevels slParent = mysl[0];
                    slParent.putArgument();
                    string leveName = miLevel.name + "_Diffusion";
                    bool foundSL = false;
                    int specialLevelID = 0;
                    ScheduleLevels slMain = null;
                    List<ScheduleLevels> mysll1 = null;

                    // The list fetched for the same id with 1 is scanned case-insensitively for
                    // the diffusion level name. The loop stops at the first name match, whether or
                    // not that level's sub-levels pass the row check.
                    List<ScheduleLevels> allSls = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, arg5, 1, "");
                    if (allSls != null && allSls.Count > 0)
                    {
                        for (int i = 0; i < allSls.Count; i++)
                        {
                            if (allSls[i].name.ToLower() == leveName.ToLower())
                            {
                                AjouteDebug("createZenbetecVitrine trouvé SL:" + leveName);
                                // The matched level's own list supplies the grid slots. Its order
                                // later pairs index i of the device list with mysll1[i].
                                mysll1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, allSls[i].compteur, 1, "");
                            
                                if (mysll1 != null && mysll1.Count > 0)
                                {
                                    // Only a two-per-row layout is checked, so any other
                                    // numberByRow leaves foundSL false and the method returns
                                    // false.
                                    if(numberByRow == 2) { 
                                        int rowIndex = 0;
                                        for (rowIndex = 0; rowIndex < rowNumber; rowIndex++)
                                        {
                                            bool foundLeft = false;
                                            bool foundRight = false;
                                            // Slot names are 1-based, so rowIndex 0 looks for
                                            // Row1_Left and Row1_Right.
                                            int realRow = rowIndex + 1;
                                            string leftSL =  "Row"+ realRow + "_Left";
                                            string rightSL = "Row" + realRow + "_Right";
                                            for (int j = 0; j < mysll1.Count; j++)
                                            {
                                                if (mysll1[j].name.ToLower() == leftSL.ToLower())
                                                {
                                                    AjouteDebug("createZenbetecVitrine trouvé:" + leftSL);
                                                    foundRight = true;
                                                }
                                                if (mysll1[j].name.ToLower() == rightSL.ToLower())
                                                {
                                                    AjouteDebug("createZenbetecVitrine trouvé:" + rightSL);
                                                    foundLeft = true;
                                                }
                                            }
                                            // Stops at the first row missing either name. rowIndex
                                            // then ends below rowNumber, and the test that follows
                                            // fails.
                                            if(!foundLeft || !foundRight) { 
                                                break;
                                            }
                                        }

                                       // Reaching rowNumber means every row had both names
                                       // present.
                                       if (rowIndex >= rowNumber) foundSL = true;


                                    }
                                }
          
                                // The matched level is recorded even when the row check failed;
                                // the foundSL test below decides whether to go on.
                                slMain = allSls[i];
                                slMain.putArgument();
                                specialLevelID = slMain.compteur;
                                break;
                            }
                        }
                    }
                    if(foundSL == false)
                    {
                        AjouteDebug("handleModifSpecialType16 foundSL=false");
                        return false;
                    }
                    // Besides the names being present, the slot count must match exactly. For
                    // example, 3 rows of 2 needs 6 sub-levels, and a seventh one fails.
                    int total = numberByRow * rowNumber;
                    if (mysll1 == null || mysll1.Count != total)
                    {
                        AjouteDebug("handleModifSpecialType16 mysll1 problem");
                        return false;
                    }

                    // Set only when a device id is filled in from a computer name. This alone
                    // decides whether the parameter is rewritten and true is returned.
                    bool foundBug = false;
                    AjouteDebug("handleModifSpecialType16 res.specialTypeParameter=" + res.specialTypeParameter);
                    strp = getArgument(res.specialTypeParameter, 3);
                    AjouteDebug("handleModifSpecialType16 param=" + strp);
                    if (strp != "")
                    {
                        // Key 3 carries Base64 of UTF-8 JSON. A bad Base64 string or bad JSON
                        // throws into the outer catch.
                        byte[] encodedDataAsBytes = System.Convert.FromBase64String(strp);
                        strp = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes); 
                        masterSpecialTypeParameterParam3Head objr = JsonConvert.DeserializeObject<masterSpecialTypeParameterParam3Head>(strp);
                        if (objr != null)
                        {
                            AjouteDebug("handleModifSpecialType16 objr=" + SerializeObject(objr));

                            masterSpecialTypeParameterParam3Head objrOld = null;
                            AjouteDebug("handleModifSpecialType16 oldParam=" + oldParam);
                            // The previous parameter's key 3 is decoded the same way. Only the
                            // JSON step is guarded, so a JSON error is logged and objrOld stays
                            // null.
                            if (oldParam != "")
                            {
                                AjouteDebug("handleModifSpecialType16 P1");

                                strp = getArgument(oldParam, 3);
                                AjouteDebug("handleModifSpecialType16 param=" + strp);
                                if (strp != "")
                                {
                                    encodedDataAsBytes = System.Convert.FromBase64String(strp);
                                    strp = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
                                    try
                                    {
                                        AjouteDebug("handleModifSpecialType16 P2");

                                        objrOld = JsonConvert.DeserializeObject<masterSpecialTypeParameterParam3Head>(strp);
                                        AjouteDebug("handleModifSpecialType16 objrOld=" + SerializeObject(objrOld));
                                    }catch(Exception ex)
                                    {
                                        AjouteDebug("handleModifSpecialType16 Exception1 error:" + ex.Message.ToString());
                                    }
                                }
                            }

                            if (objr.devices != null && objr.devices.Count() > 0)
                            {
                                AjouteDebug("handleModifSpecialType16 A1 objr.devices.Count()=" + objr.devices.Count()+"  total="+ total);

                                // Every grid slot needs a device entry. A list whose length
                                // differs from total aborts before any device is touched.
                                if (objr.devices.Count() != total)
                                {
                                    AjouteDebug("handleModifSpecialType16 bjr.devices.Count()="+ objr.devices.Count()+ " != numberByRow * rowNumber="+ total);
                                    return false;
                                }

                                // The computer list is fetched once and scanned in full for each
                                // device.
                                var myEveryWhereComputers = v.myTELREVEXHelper.connectToEveryWhere();
                                if (myEveryWhereComputers == null)
                                {
                                    AjouteDebug("handleModifSpecialType16 computers=null");
                                    return false;
                                }

                                string searchName = "";
                                // The common name prefix is taken from the first device's name, so
                                // "Shop_Row1_Left" gives "Shop". Without that suffix, searchName
                                // stays empty and no lookup by name happens.
                                if(objr.devices[0].deviceName != "")
                                {
                                    if (objr.devices[0].deviceName.Contains("_Row1_Left"))
                                    {
                                        searchName = objr.devices[0].deviceName.Replace("_Row1_Left", "");
                                    }
                                }
                                AjouteDebug("handleModifSpecialType16 searchName=" + searchName);

                                // Opened at most once, on the first computer that needs a level
                                // change, and shared by all later changes.
                                everyWhereConnection myEveryWhereConnection = null;
                                for (int i = 0; i < total; i++)
                                {
                                    int did = 0;
                                    // An empty id becomes 0, which marks the device for lookup by
                                    // name. A non-numeric id throws into the outer catch.
                                    if (objr.devices[i].deviceId != "") did = int.Parse(objr.devices[i].deviceId);
                                    // Maps the list index to a slot. With two per row, i = 3 gives
                                    // row 3/2+1 = 2 and remainder 1, so "_Row2_Right" and fullName
                                    // "Shop_Row2_Right".
                                    int rowIndex = i / numberByRow;
                                    rowIndex++;
                                    int def = i % numberByRow;

                                    string newMid = "";
                                    if (numberByRow == 2)
                                    {
                                        if (def == 0) newMid = "_Row" + rowIndex + "_Left";
                                        else newMid = "_Row" + rowIndex + "_Right";
                                    }
                                    string fullName = "";
                                    if (searchName != "")
                                    {
                                        fullName= searchName+ newMid;
                                    }
                                    AjouteDebug("handleModifSpecialType16 i="+i +" did="+did+ " fullName=" + fullName+ " computers.Count="+ myEveryWhereComputers.Count);
                                    for (int m = 0; m < myEveryWhereComputers.Count; m++)
                                    {
                                        BraraLinResponseComputersEVW cc = myEveryWhereComputers[m];
                                        // The name comparison against PCName is case-insensitive.
                                        // On a match, the found counterID and exact PCName are
                                        // written back into objr, which is what gets saved.
                                        if (did == 0)
                                        {
                                            if (fullName != "")
                                            {
                                                if (fullName.ToLower() == cc.PCName.ToLower())
                                                {
                                                    AjouteDebug("!!!! handleModifSpecialType16 trouvé!");

                                                    did = cc.counterID;
                                                    objr.devices[i].deviceId = did.ToString();
                                                    objr.devices[i].deviceName = cc.PCName;
                                                    foundBug = true;
                                                }
                                            }
                                        }
                                        // Runs after the name lookup in the same pass, so a
                                        // computer just matched by name has its level checked at
                                        // once.
                                        if (myEveryWhereComputers[m].counterID == did)
                                        {
                                            ScheduleLevels mysls1 = mysll1[i];
                                            
                                            // The computer is already on the slot's level, so
                                            // nothing is saved or sent.
                                            if (cc.level == mysls1.compteur)
                                            {
                                                AjouteDebug("handleModifSpecialTypeAssignLevelToDevice same level!");
                                            }
                                            else { 

                                                AjouteDebug("handleModifSpecialTypeAssignLevelToDevice must change oldLevel=" + cc.level + " to " + mysls1.compteur);
                                                if (myEveryWhereConnection == null)
                                                {
                                                    // Created when first needed. If its status is false,
                                                    // the change for this computer is only logged and
                                                    // skipped.
                                                    myEveryWhereConnection = configureEVW(v, true); 
                                                }
                                                if (myEveryWhereConnection.status)
                                                {
                                                    string fullScheduleName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, mysls1.compteur);
                                                    AjouteDebug("handleModifSpecialTypeAssignLevelToDevice fullScheduleName=" + fullScheduleName);
                                                    // An empty full name skips both the save and the
                                                    // command.
                                                    if(fullScheduleName != "")
                                                    {
                                                        string targetOutput = "";
                                                        // The new level is saved for the computer first, and
                                                        // then the command built below is sent to that one
                                                        // computer.
                                                        v.myTELREVEXHelper.saveComputerScheduleLevel(did, mysls1.compteur, fullScheduleName, ref targetOutput);

                                                        List<int> comIDS = new List<int>();
                                                        comIDS.Add(cc.counterID);
                                                        // The command layout is "1!" plus the connection
                                                        // number, then "!059¤", the full level name and "$".
                                                        string s1 = "059¤" + fullScheduleName + "$";
                                                        s1 = "1!" + myEveryWhereConnection.myNumID + "!" + s1;
                                                        AjouteDebug("handleModifSpecialTypeAssignLevelToDevice send for device Id=" + did + " com:" + s1);
                                                        myEveryWhereConnection.oserviceEVW.sendCommandPPCDebut1(comIDS.ToArray(), s1, myEveryWhereConnection.myNumID);
                                                    }
                                                }
                                                else
                                                {
                                                    AjouteDebug("handleModifSpecialTypeAssignLevelToDevice myEveryWhereConnection.status == false");
                                                }
                                            }
                                        }
                                    }
                                }
                                // The session is stopped only if a connection was opened and
                                // reported success.
                                if (myEveryWhereConnection != null && myEveryWhereConnection.status == true)
                                {
                                    myEveryWhereConnection.oserviceEVW.StopSession1(myEveryWhereConnection.myNumID);
                                }

                            }
                        }
                        // Level changes alone never lead to true; only an id filled in by name
                        // does.
                        if (foundBug)
                        {
                            string json = JsonConvert.SerializeObject(objr, Newtonsoft.Json.Formatting.Indented);
                            byte[] encodedDataAsBytes2 = System.Text.Encoding.UTF8.GetBytes(json);
                            json = System.Convert.ToBase64String(encodedDataAsBytes2);
                            // Rebuilds the whole parameter as key,value pairs separated by
                            // semicolons, reusing the original key-5 text and the re-encoded
                            // device JSON. Any other keys the old string held are not carried
                            // over.
                            res.specialTypeParameter = "34," + rowNumber + ";35," + numberByRow + ";5," + strp5 + ";3," + json;
                            AjouteDebug("handleModifSpecialType16 save changes=" + res.specialTypeParameter);

                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse, decode or data-access exception lands here, is logged, and the method
                // returns false.
                AjouteDebug("handleModifSpecialType16 Exception error:" + ex.Message.ToString());
            }
            return false;
        }


        
    }
}
