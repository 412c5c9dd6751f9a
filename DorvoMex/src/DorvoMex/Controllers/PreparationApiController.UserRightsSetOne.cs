/*
 * Applies an edited userRights record from the client to a stored TELREVEXUser, then returns the
 * record as read back afterwards. setUserRights1 first loads the target user. The caller must
 * either be editing their own account, or hold right 41 and pass verifieSiUserEstAccessible. It
 * then compares each incoming field with the stored one and copies what differs, many values being
 * bit flags in webAccessRights and webAccessRights2 or nibbles of webAccessval1. Most rights edits
 * need the caller's right 41, several also need a matching bit in the caller's own
 * webAccessRights, and on one host regardeSiDroitModifPourNorvanix can veto them. All changes
 * collect on the in-memory user and are written by one TELREVEXUserUpdate only when saveIt was
 * raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Linq.Expressions;
using System.Web.Http.Results;
using System.Runtime.CompilerServices;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns null on each rejection: null or zero-id input, no view bag, unknown user,
        /// missing permission, invalid name or email, or any exception inside the main try.
        /// Otherwise it returns the fresh result of getUserRightsOne. A refused field is never
        /// reported as an error; it simply keeps its stored value in the returned record.
        /// </summary>
        private userRights setUserRights1(userRights ur)
        {
            // A zero userId is handled like a missing record; the two cases differ only in the
            // debug message written.
            if (ur == null || ur.userId == 0)
            {
                if (ur == null)
                    AjouteDebug("setUserRights userRights is null!");
                else
                    AjouteDebug("setUserRights error userRights id=0!");
                return null;
            }
            // Trim empty space
            ur.email = ur.email.TrimEnd();
            ur.name = ur.name.TrimEnd();

            // The view bag supplies the calling user as telrevexUser, whose rights gate the
            // changes below, and the helper used for database access and for reading and writing
            // single bits.
            myViewBag viewBag = getViewBag(true);
            if (viewBag == null)
            {
                AjouteDebug("setUserRights error viewbag is null!");
                return null;
            }

            // The stored record is loaded by id and every change is made on this copy u; ur is
            // only read for requested values, or overwritten when a request is refused.
            TELREVEXUser u = viewBag.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(ur.userId);
            if (u == null)
            {
                AjouteDebug("setUserRights error cannot get BraraLin user for id=" + ur.userId);
                return null;
            }
            AjouteDebug("setUserRights for user=" + u.email);
            // putArgument is called on each user freshly loaded from the database before its
            // fields are used, here, in both Admin-chain walks below, and again after the final
            // update.
            u.putArgument();

            // recupere les droits
            u.R.chargeRights(u.rightString);
            AjouteDebug("setUserRights get rightString="+u.rightString);

            bool isItMyAccount = false;
            // Compteur is the identity compared here. Editing your own record skips both
            // permission checks. Editing someone else needs right 41 and a true result from
            // verifieSiUserEstAccessible; failing either returns null before anything changes.
            if (u.Compteur == viewBag.telrevexUser.Compteur)
            {
                isItMyAccount = true;   // this is my own account
            }
            else
            {
                if (viewBag.telrevexUser.R.rights[41] == 0)
                {
                    AjouteDebug("setUserRights error1 for " + u.email);
                    return null;
                }
                if (verifieSiUserEstAccessible(viewBag, u) == false)
                {
                    AjouteDebug("setUserRights error2 fir" + u.email);
                    return null;
                }
            }


            try
            {

                // Every branch that alters u raises saveIt, and it alone decides whether the
                // record is written at the end.
                bool saveIt = false;

                // The company's user list is fetched once and shared by the name uniqueness scans
                // and by verifieSiMailExiste.
                List<TELREVEXUser> allUsers = viewBag.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(viewBag.myTELREVEXHelper.TELREVEX.myCompanyID, false, 0, 0, "");

                // An empty incoming name means keep the current one. The rule depends on the
                // stored userType. Any type other than 0, 1 or 2 falls to default, which leaves
                // nameOk false, so such a user's name is never changed here.
                if (u.Name != ur.name && ur.name!="")
                {
                    bool nameOk = false;
                    switch (u.userType)
                    {
                        default:
                            break;
                        // cas surveilleur
                        case 0:
                            nameOk = true; // cela peut changer
                            // For type 0 an invalid name makes the whole call return null, while a
                            // duplicate only keeps the old name. Uniqueness is checked against
                            // every other user of the company, whatever their Admin value.
                            if (validateString(ur.name, false) == -1)
                            {
                                AjouteDebug("setUserRights error3 for" + u.email+" ur.name="+ur.name);
                                return null;
                            }
                            if (allUsers != null && allUsers.Count > 0)
                            {
                                for (int i1 = 0; i1 < allUsers.Count; i1++)
                                {
                                    if (allUsers[i1].Compteur == u.Compteur) continue;  // on saute notre enregistrement
                                    if (allUsers[i1].Name == ur.name)
                                    {
                                        nameOk = false;    // vérifie si pas un autre utilisateur porte le même nom
                                        break;
                                    }
                                }
                            }
                            break;

                        // cas Client    
                        case 1:
                        case 2:
                            nameOk = true; // cela peut changer

                            // For types 1 and 2 the name only has to be unique among users with
                            // the same Admin value, so two users under different Admin ids may
                            // share a name.
                            if (allUsers != null && allUsers.Count > 0)
                            {
                                for (int i1 = 0; i1 < allUsers.Count; i1++)
                                {
                                    if (allUsers[i1].Compteur == u.Compteur) continue;  // on saute notre enregistrement
                                    if (allUsers[i1].Name == ur.name 
                                        && allUsers[i1].Admin== u.Admin)    // meme famille?
                                    {
                                        nameOk = false;    // vérifie si pas un autre utilisateur porte le même nom
                                        break;
                                    }
                                }
                            }
                            break;
                    }
                    if (nameOk == true)
                    {
                        u.Name = ur.name;
                        saveIt = true;
                    }
                    else
                    {
                        // A refused rename does not fail the call; the stored name is written back
                        // into ur instead.
                        ur.name = u.Name;   // remplace l'information du site car pas le droit de le changer
                    }
                }

                // An empty incoming email also means keep the current address.
                if (u.email != ur.email && ur.email != "")
                {
                    // When verifieSiMailExiste returns false the stored email is kept; when it
                    // returns true the new address must still parse as a MailAddress.
                    bool mayBeOk= verifieSiMailExiste(u, allUsers, ur.email);
                    if (mayBeOk)
                    {
                        // vérifier que l'adresse e-mail est correcte!
                        try
                        {
                            // The MailAddress constructor throws FormatException for a malformed
                            // address. That rejects the whole call with null, and the name change
                            // made above is lost because nothing has been saved yet.
                            System.Net.Mail.MailAddress addr = new System.Net.Mail.MailAddress(ur.email);
                        }
                        catch (System.FormatException)
                        {
                            AjouteDebug("setUserRights error4 for" + u.email);
                            return null;
                        }

                        u.email = ur.email;
                        saveIt = true;
                    }
                    else
                    {
                        // As for the name, a refused email change writes the stored address back
                        // into ur.
                        ur.email = u.email; // remplace l'information du user, car pas le droit de changer l'adresse e-mail
                    }
                }
                // phone, company, userType and redmineUser are copied whenever they differ, with
                // no permission check of their own.
                if (u.phone != ur.phone)
                {
                    saveIt = true;
                    u.phone = ur.phone;
                }
                if (u.company != ur.company)
                {
                    saveIt = true;

                    u.company = ur.company;
                }
                // The name rule above used the stored userType, because this copy runs after it; a
                // call that changes both applies the name rule of the old type.
                if (u.userType != ur.userType)
                {
                    saveIt = true;

                    u.userType = ur.userType;
                }

                if (u.redmineUser != ur.redmineUser)
                {
                    u.redmineUser = ur.redmineUser;
                    saveIt = true;
                }


                // u.info holds two parts joined by the marker ",webaccess_info:". infosWeb1 is the
                // text before the marker and infosWeb2 the text after it; the marker is 16
                // characters long, hence li6 + 16. Example: "abc,webaccess_info:xyz" gives li6 =
                // 3, infosWeb1 = "abc" and infosWeb2 = "xyz". Without the marker the whole string
                // becomes infosWeb1 and infosWeb2 stays empty.
                string infosWeb1 = "";
                string infosWeb2 = "";
                AjouteDebug("setUserRights:u.info=" + u.info);
                int li6 = u.info.IndexOf(",webaccess_info:");
                if (li6 != -1)
                {
                    AjouteDebug("setUserRights:li=" + li6);
                    // When the marker starts the string, li6 is 0 and infosWeb1 stays empty.
                    if (li6 != 0) infosWeb1 = u.info.Substring(0, li6);
                    infosWeb2 = u.info.Substring(li6 + 16);
                }
                else
                {
                    infosWeb1 = u.info;
                }

                // The client may send info as "base64: " followed by Base64 of UTF-8 text. The
                // eight-character prefix is stripped and the rest decoded. A malformed payload
                // makes FromBase64String throw FormatException, which the outer catch turns into a
                // null result.
                if (ur.info.StartsWith("base64: "))
                {
                    AjouteDebug("setUserRights infobase64 found " + ur.info);
                    ur.info = ur.info.Substring(8);
                    byte[] data = System.Convert.FromBase64String(ur.info);
                    ur.info = System.Text.Encoding.UTF8.GetString(data);
                }
                AjouteDebug("setUserRights:infosWeb=" + infosWeb2 + " ur.info=" + ur.info);
                // Only the part after the marker can be edited here; infosWeb1 is always kept. An
                // empty ur.info drops the marker and the web part. Any other value is rejoined
                // with the marker, e.g. infosWeb1 "abc" and ur.info "new" give
                // "abc,webaccess_info:new".
                if (infosWeb2 != ur.info)
                {
                    if (ur.info == "")
                    {
                        u.info = infosWeb1;
                    }
                    else
                    {
                        AjouteDebug("setUserRights:infosTELREVEX=" + infosWeb1);
                        u.info = infosWeb1 + ",webaccess_info:" + ur.info;
                        AjouteDebug("setUserRights:u.info final=" + u.info);
                    }
                    saveIt = true;
                }

                // trueFalseOk ends false when an ancestor of the target, reached by following
                // Admin ids, has bit 30 of webAccessRights set; familyAccount writes that same bit
                // further down. The target's own bit is not checked, since the walk starts at
                // u.Admin. The walk stops at Admin 0, at an unknown id, or after 20 steps, so an
                // Admin cycle cannot loop forever.
                bool trueFalseOk = true;
                bool trueFalseOk1;
                int li5 = u.Admin;
                if (li5 != 0)
                {
                    int li7 = 0;
                    while (li5 != 0 && li7 < 20)
                    {
                        li7++;
                        TELREVEXUser userx = viewBag.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(li5);
                        if (userx != null)
                        {
                            userx.putArgument();
                            li5 = userx.Admin;
                            trueFalseOk1 = viewBag.myTELREVEXHelper.getBitFromValue(userx.webAccessRights, 30);
                            if (trueFalseOk1 == true)
                            {
                                trueFalseOk = false;    // famuly account
                                AjouteDebug("famuly account detected");
                                break;
                            }
                        }
                        else
                        {
                            li5 = 0;
                        }
                    }

                }




                // All rights and settings edits sit in this block; when a family ancestor was
                // found, only the plain fields above can change.
                if (trueFalseOk)
                {
                    // Edits in this block need the caller's right 41. A caller without it can only
                    // be editing their own account, given the check at the top, and still reaches
                    // the fields after this block.
                    if (viewBag.telrevexUser.R.rights[41] != 0)    // si je suis super administrateur
                    {
                        AjouteDebug("SR1");
                        // Promotion and demotion never apply to the caller's own record, so a
                        // super administrator cannot clear their own right 41 here.
                        if (u.Compteur != viewBag.telrevexUser.Compteur)   // et que je ne suis pas sur mon propre compte
                        {
                            AjouteDebug("SR2");
                            // Promotion writes -1 into right 41 and demotion writes 0; every test
                            // in this method treats any non-zero value as set. rightString is
                            // rebuilt at once, so the checks below and the final save see the new
                            // state. When the request is vetoed it is simply ignored.
                            if (ur.siteAdmin)   // si je veux mettre l'utilisateur en tant que superadmin
                            {
                                if (u.R.rights[41] == 0)    // et que l'utilisateur est normal
                                {
                                    AjouteDebug("SR2a");
                                    bool mayBeOk = false;
                                    // mediasURL is lower-cased and searched for the host literal.
                                    // Only on that host does regardeSiDroitModifPourNorvanix get a
                                    // say; everywhere else the change is allowed. The same pattern
                                    // recurs throughout this method.
                                    if (mediasURL.ToLower().Contains("site1.portal.example"))
                                    {
                                        // on vérifie si le learningCD n'est pas installé, et si pas OK on change pas le status
                                        mayBeOk = regardeSiDroitModifPourNorvanix(viewBag);
                                    }
                                    else
                                    {
                                        AjouteDebug("SR2d");
                                        mayBeOk = true;
                                    }
                                    if (mayBeOk)
                                    {
                                        AjouteDebug("SR2e");
                                        u.R.rights[41] = -1;
                                        u.rightString = u.R.saveRights();
                                        saveIt = true;
                                    }
                                }
                            }
                            else
                            {   // je veux que l'utilisateur ne soit plus superadmin
                                // Demotion only acts on a target whose right 41 is currently set,
                                // so repeating the request changes nothing.
                                if (u.R.rights[41] != 0) // et que l'utilisateur est superadmin
                                {
                                    bool mayBeOk = false;
                                    if (mediasURL.ToLower().Contains("site1.portal.example"))
                                    {
                                        // on vérifie si le learningCD n'est pas installé, et si pas OK on change pas le status
                                        mayBeOk = regardeSiDroitModifPourNorvanix(viewBag);
                                    }
                                    else
                                    {
                                        mayBeOk = true;
                                    }

                                    if (mayBeOk)
                                    {
                                        u.R.rights[41] = 0;
                                        u.rightString = u.R.saveRights();
                                        saveIt = true;
                                    }
                                }
                            }
                            AjouteDebug("SR3");
                            // Bits 16 and 18 of webAccessRights follow
                            // userManagementCanSeeSameLevel and userManagementCanLogAs. They are
                            // edited only for targets that hold right 41 after the step above, so
                            // a promotion and these two flags can be set in the same call.
                            if (u.R.rights[41] != 0) // si il est superadmin
                            {
                                AjouteDebug("SR4");
                                trueFalseOk1 = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 16);
                                bool trueFalseOk2 = ur.userManagementCanSeeSameLevel;
                                AjouteDebug("setUserRights: userManagementCanSeeSameLevel val=" + trueFalseOk1.ToString() + " newVal=" + trueFalseOk2.ToString());
                                if (trueFalseOk1 != trueFalseOk2)
                                {
                                    bool mayBeOk = true;
                                    if (mediasURL.ToLower().Contains("site1.portal.example"))
                                    {
                                        mayBeOk = regardeSiDroitModifPourNorvanix(viewBag);
                                    }

                                    // For a target with Admin 0, bit 16 cannot change while
                                    // doNotAuthorizeCanSee.txt exists in applicationDir of the
                                    // Configuration object held in application state; the file is
                                    // checked on each call.
                                    if (u.Admin == 0)
                                    {
                                        // pour les familles on met à false si le fichier est présent
                                        TELREVEXScheduler.sources.configuration config2=(HttpContext.Current.Application["Configuration"] as TELREVEXScheduler.sources.configuration);
                                        string doNotCanSeePath = config2.applicationDir + "\\doNotAuthorizeCanSee.txt";
                                        if (File.Exists(doNotCanSeePath))
                                        {
                                            AjouteDebug("setUserRights: doNotAuthorizeCanSee.txt detected");
                                            mayBeOk = false;
                                        }
                                    }

                                    if (mayBeOk)
                                    {
                                        AjouteDebug("SR5");
                                        u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 16, trueFalseOk2);
                                        saveIt = true;
                                    }

                                }
                                trueFalseOk1 = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 18);
                                trueFalseOk2 = ur.userManagementCanLogAs;
                                AjouteDebug("setUserRights: userManagementCanLogAs val=" + trueFalseOk1.ToString() + " newVal=" + trueFalseOk2.ToString());
                                if (trueFalseOk1 != trueFalseOk2)
                                {
                                    bool mayBeOk = true;
                                    if (mediasURL.ToLower().Contains("site1.portal.example"))
                                    {
                                        mayBeOk = regardeSiDroitModifPourNorvanix(viewBag);
                                    }
                                    if (mayBeOk)
                                    {
                                        u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 18, trueFalseOk2);
                                       
                                        saveIt = true;
                                    }
                                }
                            }
                        }

                        AjouteDebug("setUserRights ur.webAppVersion=" + ur.webAppVersion);
                        // This block runs only when the client reports a webAppVersion above 736;
                        // older clients leave all these fields untouched even if ur carries values
                        // for them.
                        if (ur.webAppVersion > 736)
                        {
                            // scheduleLevelId, uniqueID and specialUserType are copied as sent,
                            // into startingLevel, uniqueID and webAccessval3.
                            if (ur.scheduleLevelId != u.startingLevel)
                            {
                                u.startingLevel = ur.scheduleLevelId;
                                saveIt = true;
                            }
                            if (ur.uniqueID != u.uniqueID)
                            {
                                u.uniqueID = ur.uniqueID;
                                saveIt = true;
                            }
                            if (ur.specialUserType != u.webAccessval3)
                            {
                                u.webAccessval3 = ur.specialUserType;
                                saveIt = true;
                            }

                            AjouteDebug("setUserRights ur.modelStartLevelId=" + ur.modelStartLevelId + "  u.startingLevelMD=" + u.startingLevelMD);
                            // A zero modelStartLevelId clears startingLevelMD without any check.
                            // Any other id is resolved to a full name, its trailing backslash
                            // trimmed, and accepted only when verifyIfUserCanAccessMedia returns
                            // an item. Otherwise the old value stays and only a debug line records
                            // the refusal.
                            if (ur.modelStartLevelId != u.startingLevelMD)
                            {
                                if (ur.modelStartLevelId == 0)
                                {
                                    u.startingLevelMD = 0;
                                    saveIt = true;
                                }
                                else
                                {
                                    string fullName1 = getFullMediaItemName1(viewBag, ur.modelStartLevelId, "");
                                    fullName1 = fullName1.TrimEnd('\\');
                                    AjouteDebug("setUserRights name1=" + fullName1);
                                    if (verifyIfUserCanAccessMedia(viewBag, fullName1, 5, false, null, false) != null)
                                    {
                                        u.startingLevelMD = ur.modelStartLevelId;
                                        saveIt = true;
                                    }
                                    else
                                    {
                                        AjouteDebug("setUserRights cannot set u.startingLevelMD");
                                    }
                                }
                            }

                            bool mustSave;
                            // setUserRightsK returns true when it changed u. The four calls handle
                            // different attached-level lists, each with its own pair of numeric
                            // arguments passed as they stand.
                            mustSave = setUserRightsK(viewBag, u, ur.databaseAttachedLevels, 520, 5);
                            if (mustSave == true)
                            {
                                AjouteDebug("setUserRights must save due to databaseAttachedLevels changes");
                                saveIt = true;
                            }
                            mustSave = setUserRightsK(viewBag, u, ur.databaseModelsAttachedLevels, 525, 5);
                            if (mustSave == true)
                            {
                                AjouteDebug("setUserRights must save due to databaseModelsAttachedLevels changes");
                                saveIt = true;
                            }
                            mustSave = setUserRightsK(viewBag, u, ur.scheduleAttachedLevels, 460, 10);
                            if (mustSave == true)
                            {
                                AjouteDebug("setUserRights must save due to scheduleAttachedLevels changes");
                                saveIt = true;
                            }
                            mustSave = setUserRightsK(viewBag, u, ur.mediasAttachedLevels, 480, 10);
                            if (mustSave == true)
                            {
                                AjouteDebug("setUserRights must save due to attached media directory changes");
                                saveIt = true;
                            }


                            // databaseEmergencyId is stored as a pair: webAccessS7i holds the id
                            // and webAccessS7 the resolved name. Each non-zero id is checked with
                            // verifyIfUserCanAccessMedia before it is stored; a failed check is
                            // only logged.
                            if (ur.databaseEmergencyId != u.webAccessS7i)
                            {
                                AjouteDebug("setUserRights: ur.databaseEmergencyId=" + ur.databaseEmergencyId + " u.webAccessS7i=" + u.webAccessS7i);
                                // When the target has no id of its own, the Admin chain is walked
                                // for up to 20 steps to find the first ancestor that has one. If
                                // found, a request of 0 clears the target, a request equal to the
                                // ancestor's id changes nothing, and a different id is verified
                                // and stored. The break leaves li5 non-zero, so the fallback below
                                // is skipped.
                                if (u.webAccessS7i == 0)
                                {
                                    // cherche en remontant la hierarchie 
                                    li5 = u.Admin;
                                    int li7 = 0;
                                    while (li5 != 0 && li7 < 20)
                                    {
                                        li7++;
                                        TELREVEXUser userx = viewBag.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(li5);
                                        if (userx != null)
                                        {
                                            userx.putArgument();
                                            if (userx.webAccessS7i != 0)
                                            {
                                                AjouteDebug("setUserRights: admin.webAccessS7i=" + userx.webAccessS7i);
                                                if (ur.databaseEmergencyId ==0)
                                                {
                                                    u.webAccessS7i = 0;
                                                    u.webAccessS7 = "";
                                                    saveIt = true;
                                                }
                                                else
                                                {
                                                    if (ur.databaseEmergencyId != userx.webAccessS7i)
                                                    {
                                                        string str1 = getFullMediaItemName1(viewBag, ur.databaseEmergencyId, "");
                                                        str1 = str1.TrimEnd('\\');
                                                        var item = verifyIfUserCanAccessMedia(viewBag, str1, 5, true, null, false);
                                                        if (item == null)
                                                        {
                                                            AjouteDebug("setUserRights: set emergency hacker1");
                                                        }
                                                        else
                                                        {
                                                            AjouteDebug("setUserRights: set emergency level id=" + ur.databaseEmergencyId + " name=" + str1);
                                                            u.webAccessS7i = ur.databaseEmergencyId;
                                                            u.webAccessS7 = str1;
                                                            saveIt = true;
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                            li5 = userx.Admin;

                                        }
                                        else
                                        {
                                            li5 = 0;
                                        }
                                    }

                                    // li5 is 0 only when the chain ended with no ancestor holding
                                    // an id; the requested id is then verified and stored
                                    // directly. If the 20-step limit ended the walk, li5 stays
                                    // non-zero and nothing is set.
                                    if (li5 == 0)
                                    {
                                        string str1 = getFullMediaItemName1(viewBag, ur.databaseEmergencyId, "");
                                        str1 = str1.TrimEnd('\\');
                                        var item = verifyIfUserCanAccessMedia(viewBag, str1, 5, true, null, false);
                                        if (item == null)
                                        {
                                            AjouteDebug("setUserRights: set emergency hacker2");
                                        }
                                        else
                                        {
                                            AjouteDebug("setUserRights: set emergency level1 id=" + ur.databaseEmergencyId + " name=" + str1);
                                            u.webAccessS7i = ur.databaseEmergencyId;
                                            u.webAccessS7 = str1;
                                            saveIt = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // When the target already has its own id, 0 clears both fields
                                    // and any other id replaces them after the access check.
                                    if (ur.databaseEmergencyId == 0)
                                    {
                                        u.webAccessS7i = 0;
                                        u.webAccessS7 = "";
                                        saveIt = true;
                                    }
                                    else
                                    {
                                        string str1 = getFullMediaItemName1(viewBag, ur.databaseEmergencyId, "");
                                        str1 = str1.TrimEnd('\\');
                                        var item = verifyIfUserCanAccessMedia(viewBag, str1, 5, true, null, false);
                                        if (item == null)
                                        {
                                            AjouteDebug("setUserRights: set emergency hacker3");
                                        }
                                        else
                                        {
                                            AjouteDebug("setUserRights: set emergency level2 id=" + ur.databaseEmergencyId + " name=" + str1);
                                            u.webAccessS7i = ur.databaseEmergencyId;
                                            u.webAccessS7 = str1;
                                            saveIt = true;
                                        }
                                    }
                                }
                            }
                        }

                        // The database section needs bit 1 in the caller's own webAccessRights, on
                        // top of right 41. Each flag below is read from the target, compared with
                        // the requested value, and written through setValueFromBit only when it
                        // differs.
                        trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(viewBag.telrevexUser.webAccessRights, 1);
                        if (trueFalseOk == true)    // si on a les droits
                        {
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 1);
                            bool newVal = ur.databaseButton;
                            AjouteDebug("setUserRights: databaseUserType val=" + trueFalseOk.ToString() + " newVal=" + newVal.ToString());
                            if (trueFalseOk != newVal)
                            {
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 1, newVal);
                                saveIt = true;
                            }


                            AjouteDebug("setUserRights:ur.databaseUserType=" + ur.databaseUserType);
                            // The low nibble of webAccessval1 holds databaseUserType. When the
                            // host check applies and fails, a request to change the type to 1 is
                            // replaced by the current value and dropped; other values still go
                            // through. The update clears the nibble with 0xffFFf0, which also
                            // drops any bits above the low 24, then adds the new type: 0x123 with
                            // type 5 becomes 0x125.
                            int li1 = u.webAccessval1 & 0x0f;
                            if (mediasURL.ToLower().Contains("site1.portal.example"))
                            {
                                if (regardeSiDroitModifPourNorvanix(viewBag) == false)
                                {
                                    if (ur.databaseUserType != li1) // pas de changement de droits
                                    {
                                        if (ur.databaseUserType == 1)
                                        {
                                            ur.databaseUserType = li1;
                                        }
                                    }
                                }
                            }
                            if (ur.databaseUserType != li1)
                            {
                                li1 = u.webAccessval1 & 0xffFFf0;
                                u.webAccessval1 = li1 + ur.databaseUserType;
                                saveIt = true;
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 23);
                            AjouteDebug("setUserRights: usercanEditMulitcastDatabase val=" + trueFalseOk.ToString() + " newVal=" + ur.usercanEditMulitcastDatabase.ToString());
                            if (trueFalseOk != ur.usercanEditMulitcastDatabase) 
                            {
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 23, ur.usercanEditMulitcastDatabase);
                                saveIt = true;
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 19);
                            AjouteDebug("setUserRights: emergencyMessageCanUse val=" + trueFalseOk.ToString() + " newVal=" + ur.emergencyMessageCanUse.ToString());
                            if (trueFalseOk != ur.emergencyMessageCanUse)
                            {
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 19, ur.emergencyMessageCanUse);
                                saveIt = true;
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 21);
                            AjouteDebug("setUserRights: mediaLibraryReadOnly val=" + trueFalseOk.ToString() + " newVal=" + ur.mediaLibraryReadOnly.ToString());
                            if (trueFalseOk != ur.mediaLibraryReadOnly)
                            {
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 21, ur.mediaLibraryReadOnly);
                                saveIt = true;
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 22);
                            AjouteDebug("setUserRights: emergencyMessageLimited val=" + trueFalseOk.ToString() + " newVal=" + ur.emergencyMessageLimited.ToString());
                            if (trueFalseOk != ur.emergencyMessageLimited)
                            {
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 22, ur.emergencyMessageLimited);
                                saveIt = true;
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 20);
                            AjouteDebug("setUserRights: mediaLibraryCanUse val=" + trueFalseOk.ToString() + " newVal=" + ur.mediaLibraryCanUse.ToString()
                                + " u.webAccessval1 & 0x0f="+(u.webAccessval1 & 0x0f));
                            // mediaLibraryCanUse, bit 20, changes only while the database type
                            // nibble is 5. Because the type was updated just above, one call can
                            // set type 5 and this flag together.
                            if (trueFalseOk != ur.mediaLibraryCanUse)
                            {
                                int li4 = u.webAccessval1 & 0x0f;
                                if (li4==5)
                                {
                                    u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 20, ur.mediaLibraryCanUse);
                                    saveIt = true;
                                }
                                
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 25);
                            // Bits 25, 26 and 27 follow userNotShownInStats, userNoRedMessage and
                            // userShowNewRecord, with no gate beyond the section's own.
                            if (trueFalseOk != ur.userNotShownInStats)
                            {
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 25, ur.userNotShownInStats);
                                saveIt = true;
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 26);
                            if (trueFalseOk != ur.userNoRedMessage)
                            {
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 26, ur.userNoRedMessage);
                                saveIt = true;
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 27);
                            if (trueFalseOk != ur.userShowNewRecord)
                            {
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 27, ur.userShowNewRecord);
                                saveIt = true;
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 1);
                            if (trueFalseOk != ur.verifyMediasFormat)
                            {
                                u.webAccessRights2 = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights2, 1, ur.verifyMediasFormat);
                                saveIt = true;
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 2);
                            // Bit 2 of webAccessRights2 changes only when the caller's email
                            // equals the fixed address in the code; for any other caller a
                            // differing value is ignored.
                            if (trueFalseOk != ur.scheduleUserCanLock)
                            {
                                if (viewBag.telrevexUser.email == "lock.admin@mail.example")
                                {
                                    u.webAccessRights2 = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights2, 2, ur.scheduleUserCanLock);
                                    saveIt = true;
                                }
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 3);
                            if (trueFalseOk != ur.userNotMoveOfficeLocation)
                            {
                                u.webAccessRights2 = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights2, 3, ur.userNotMoveOfficeLocation);
                                saveIt = true;
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 4);
                            if (trueFalseOk != ur.useBetaVersion)
                            {
                                u.webAccessRights2 = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights2, 4, ur.useBetaVersion);
                                saveIt = true;
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 5);
                            if (trueFalseOk != ur.bugReport)
                            {
                                u.webAccessRights2 = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights2, 5, ur.bugReport);
                                saveIt = true;
                            }
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 6);
                            if (trueFalseOk != ur.userNeedToChangePassword)
                            {
                                u.webAccessRights2 = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights2, 6, ur.userNeedToChangePassword);
                                saveIt = true;
                            }

                            // defaultMediaDuration and startingLevelmz are copied as sent.
                            if (ur.defaultMediaDuration != u.webAccessval4)
                            {
                                u.webAccessval4 = ur.defaultMediaDuration;
                                saveIt = true;
                            }

                            if (ur.startingLevelmz != u.startingLevelmz)
                            {
                                u.startingLevelmz = ur.startingLevelmz;
                                saveIt = true;
                            }

                            // The second nibble of webAccessval1, (value & 0x0f00) / 256, holds
                            // the database user level. The incoming level is set to 0 before the
                            // comparison, so any non-zero nibble is cleared: 0x345 becomes 0x045.
                            li1 = (u.webAccessval1 & 0x0f00) / 256;
                            ur.databaseUserLevel = 0;
                            if (ur.databaseUserLevel != li1)
                            {
                                li1 = u.webAccessval1 & 0xfff0ff;
                                u.webAccessval1 = li1 + (ur.databaseUserLevel * 256);
                                saveIt = true;
                            }
                            // A start level of 0 is ignored rather than clearing the stored one.
                            // Non-zero ids are accepted only when verifyIfUserCanAccessMedia
                            // returns an item, called with 5 for the database level and 0 for the
                            // videos level below. Rejected attempts are only logged.
                            if (u.startingLevelDatabase != ur.databaseStartLevelId && ur.databaseStartLevelId != 0)
                            {
                                string fullName1 = getFullMediaItemName1(viewBag, ur.databaseStartLevelId, "");
                                fullName1 = fullName1.TrimEnd('\\');
                                if (verifyIfUserCanAccessMedia(viewBag, fullName1, 5, true, null, false) == null)
                                {
                                    AjouteDebug("!!!!!! setUserRights: attempt to set startingLevelDatabase to " + ur.databaseStartLevelId);
                                }
                                else
                                {
                                    u.startingLevelDatabase = ur.databaseStartLevelId;
                                    saveIt = true;
                                }
                            }
                            if (u.startingLevelVideos != ur.mediasStartLevelId  && ur.mediasStartLevelId != 0)
                            {
                                string fullName1 = getFullMediaItemName1(viewBag, ur.mediasStartLevelId, "");
                                fullName1 = fullName1.TrimEnd('\\');
                                AjouteDebug("!!!!!! setUserRights: set startingLevelVideos to "+fullName1);
                                if (verifyIfUserCanAccessMedia(viewBag, fullName1, 0, true, null, false) == null)
                                {
                                    AjouteDebug("!!!!!! setUserRights: attempt to set startingLevelVideos to " + ur.mediasStartLevelId);
                                }
                                else
                                {
                                    u.startingLevelVideos = ur.mediasStartLevelId;
                                    saveIt = true;
                                }
                            }
                        }

                        // The everywhere section needs bit 2 in the caller's rights. When the host
                        // check applies and fails, a request to set everywhereUserType to 0 is
                        // replaced by the current value; any other differing value is stored.
                        trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(viewBag.telrevexUser.webAccessRights, 2);
                        if (trueFalseOk == true)    // si on a les droits
                        {
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 2);
                            if (trueFalseOk != ur.everyWhereButton)
                            {
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 2, ur.everyWhereButton);
                                saveIt = true;
                            }
                            if (ur.everywhereUserType != u.everywhereUserType)

                            {
                                if (mediasURL.ToLower().Contains("site1.portal.example"))
                                {
                                    if (regardeSiDroitModifPourNorvanix(viewBag) == false)
                                    {
                                        if (ur.everywhereUserType == 0)
                                        {
                                            ur.everywhereUserType = u.everywhereUserType;
                                        }
                                    }
                                }
                                 u.everywhereUserType = ur.everywhereUserType;
                                 saveIt = true;
                            }
                            AjouteDebug("!!!!!! setUserRights:  u.everywhereUserType=" + u.everywhereUserType);
                        }
                        else
                        {
                            AjouteDebug("!!!!!! setUserRights: attempt everyWhereUserType");

                        }
                        AjouteDebug("!!!!!! setUserRights A1 ur.scheduleAdvancedMode=" + ur.scheduleAdvancedMode);
                        // The schedule section needs bit 24 in the caller's rights or right 41.
                        // When the host check applies and fails, a request for scheduleUserType 0
                        // becomes the current value, and the second comparison then finds nothing
                        // to change.
                        trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(viewBag.telrevexUser.webAccessRights, 24);
                        if (trueFalseOk == true || viewBag.telrevexUser.R.rights[41] !=0)    // si on a les droits ou si c'est un super admin
                        {
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 24);
                            AjouteDebug("!!!!!! setUserRights A2 val=" + trueFalseOk + " newVal=" + ur.scheduleAdvancedMode);
                            if (trueFalseOk != ur.scheduleAdvancedMode)
                            {
                                AjouteDebug("!!!!!! setUserRights A3");
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 24, ur.scheduleAdvancedMode);
                                saveIt = true;
                            }
                            if (u.scheduleUserType != ur.scheduleUserType)

                            {
                                if (mediasURL.ToLower().Contains("site1.portal.example"))
                                {
                                    if (regardeSiDroitModifPourNorvanix(viewBag) == false)
                                    {
                                        if (ur.scheduleUserType == 0)
                                        {
                                            ur.scheduleUserType = u.scheduleUserType;
                                        }
                                    }
                                }
                                if (u.scheduleUserType != ur.scheduleUserType) // pas de changement de droits
                                {
                                    u.scheduleUserType = ur.scheduleUserType;
                                    saveIt = true;
                                }
                            }
                            AjouteDebug("!!!!!! setUserRights: ur.scheduleUserType=" + ur.scheduleUserType + " u.scheduleAdvancedMode=" + u.scheduleAdvancedMode);
                        }
                        else
                        {
                            AjouteDebug("!!!!!! setUserRights: attempt scheduleUserType");
                        }
                        // Booking needs bit 3 in the caller's rights. The booking user type is the
                        // nibble (webAccessval1 & 0xf0) / 16. When the host check applies and
                        // fails, a target currently at type 1 keeps it, because li1 is set to the
                        // request and the next test finds no difference. The update clears the
                        // nibble with 0xffff0f and adds type * 16: 0x125 with type 4 becomes
                        // 0x145.
                        trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(viewBag.telrevexUser.webAccessRights, 3);
                        if (trueFalseOk == true)    // si on a les droits
                        {
                            AjouteDebug("!!!!!! setUserRights: booking button is visible");
                            trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 3);
                            if (trueFalseOk != ur.bookingButton)

                            {
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 3, ur.bookingButton);
                                saveIt = true;
                            }
                            int li1 = (u.webAccessval1 & 0x00f0) / 16;
                            AjouteDebug("!!!!!! setUserRights: booking user type " + li1 + " " + ur.bookingUserType);
                            if (li1 != ur.bookingUserType)
                            {
                                if (mediasURL.ToLower().Contains("site1.portal.example"))
                                {
                                    if (regardeSiDroitModifPourNorvanix(viewBag) == false)
                                    {
                                        if (li1 == 1)
                                        {
                                            li1 = ur.bookingUserType;
                                        }
                                    }
                                }
                                if (li1 != ur.bookingUserType)
                                {
                                    li1 = u.webAccessval1 & 0xffff0f;
                                    li1 += ur.bookingUserType * 16;
                                    u.webAccessval1 = li1;
                                    saveIt = true;
                                }
                            }
                        }
                        // userManagement, bit 4, needs the matching bit 4 in the caller's own
                        // rights.
                        trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(viewBag.telrevexUser.webAccessRights, 4);
                        if (trueFalseOk == true)    // si on a les droits
                        {
                                trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 4);
                                if (trueFalseOk != ur.userManagement)
                                {
                                    u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 4, ur.userManagement);
                                    saveIt = true;
                                }
                        }

                        // Bits 7, 8 and 9 of webAccessRights2 need nothing beyond right 41.
                        trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 7);
                        if (trueFalseOk != ur.demandsAdmin)
                        {
                            u.webAccessRights2 = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights2, 7, ur.demandsAdmin);
                            saveIt = true;
                        }
                        trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 8);
                        if (trueFalseOk != ur.demandsCanAssign)
                        {
                            u.webAccessRights2 = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights2, 8, ur.demandsCanAssign);
                            saveIt = true;
                        }
                        trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 9);
                        if (trueFalseOk != ur.deviceRegistrationCanAssign)
                        {
                            u.webAccessRights2 = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights2, 9, ur.deviceRegistrationCanAssign);
                            saveIt = true;
                        }
                    }

                    // No right 41 is needed from here on, so a caller editing their own account
                    // also reaches these fields.
                    trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 29);
                    if (trueFalseOk != ur.bookingDoNotSendMail)
                    {
                        u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 29, ur.bookingDoNotSendMail);
                        saveIt = true;
                    }

                    trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 30);
                    // The family flag is bit 30, the bit the ancestor walk above looks for. It is
                    // the only change here that is also recorded. The text goes to
                    // saveNorvanixReason, and a logs entry of type 39, with the target as idElt
                    // and the caller as idUser, is passed to sauveLogs right away, before the user
                    // update at the end.
                    if (trueFalseOk != ur.familyAccount)
                    {
                        AjouteDebug("setUserRights change family account from " + trueFalseOk.ToString() + " to " + ur.familyAccount.ToString() + " for account " + u.Name);

                        u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 30, ur.familyAccount);
                        saveIt = true;

                        string str = "turn family flag to " + ur.familyAccount.ToString() + " for " + u.email;
                        saveNorvanixReason(str, null);


                        TELREVEXScheduler.sources.logs log = new TELREVEXScheduler.sources.logs();
                        log.dt = DateTime.Now;
                        log.idElt = u.Compteur;
                        log.idUser = viewBag.telrevexUser.Compteur;
                        log.type = 39;  // famille
                        log.Param1 = str;
                        viewBag.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(log, log.idUser);
                    }

                    // Public access, bit 28, is forced off for targets holding right 41. Any
                    // caller who reaches here may turn it off, turning it on needs the caller's
                    // right 41, and both need the host check when it applies. Turning it on also
                    // sets bits 2, 3, 4 and 24, the database type nibble to 5, everywhereUserType
                    // to 3 and scheduleUserType to 2, overriding values set earlier in this call.
                    trueFalseOk = viewBag.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 28);
                    bool newVal2 = ur.publicAccess;
                    if (u.R.rights[41] != 0) newVal2 = false;
                    if (trueFalseOk != newVal2 && (newVal2 == false || viewBag.telrevexUser.R.rights[41] != 0))

                    {
                        bool mayBeOk = false;
                        if (mediasURL.ToLower().Contains("site1.portal.example"))
                        {
                            // on vérifie si le learningCD n'est pas installé, et si pas OK on change pas le status
                            mayBeOk = regardeSiDroitModifPourNorvanix(viewBag);
                        }
                        else
                        {
                            mayBeOk = true;
                        }
                        if (mayBeOk)
                        {
                            u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 28, newVal2);
                            if (newVal2)
                            {
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 2, newVal2);
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 3, newVal2);
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 4, newVal2);
                                u.webAccessRights = viewBag.myTELREVEXHelper.setValueFromBit(u.webAccessRights, 24, newVal2);
                                int li1 = u.webAccessval1 & 0xffFFf0;
                                u.webAccessval1 = li1 + 5;
                                u.everywhereUserType = 3;
                                u.scheduleUserType = 2;

                            }
                            saveIt = true;
                        }
                    }
                    // The remaining fields are copied whenever they differ, with no further
                    // permission check.
                    if (u.param7 != ur.extraParameters)
                    {
                        u.param7 = ur.extraParameters;
                        saveIt = true;
                    }

                    if (u.bookingEMail != ur.bookingEMail)
                    {
                        u.bookingEMail = ur.bookingEMail;
                        saveIt = true;
                    }
                    if (u.authorizedRoomIds != ur.authorizedRoomIds)
                    {
                        u.authorizedRoomIds = ur.authorizedRoomIds;
                        saveIt = true;
                    }
                    if (u.authorizedRoomNames != ur.authorizedRoomNames)
                    {
                        u.authorizedRoomNames = ur.authorizedRoomNames;
                        saveIt = true;
                    }

                    if (u.mediasAttachedPictos != ur.mediasAttachedPictos)
                    {
                        u.mediasAttachedPictos = ur.mediasAttachedPictos;
                        saveIt = true;
                    }

                    if (u.mediasAttachedGeneral != ur.mediasAttachedGeneral)
                    {
                        u.mediasAttachedGeneral = ur.mediasAttachedGeneral;
                        saveIt = true;
                    }

                    AjouteDebug("setUserRights u.customAppUrl=" + u.customAppUrl + " ur.customAppUrl=" + ur.customAppUrl);
                    if (u.customAppUrl != ur.customAppUrl)
                    {
                        u.customAppUrl = ur.customAppUrl;
                        saveIt = true;
                    }

                }

                // All accepted changes are written in one update. rightString is rebuilt from R,
                // lastModified is stamped, and everyWhereLimitedUserSL is reset to 0 on every
                // save. faitArgument is called before TELREVEXUserUpdate and putArgument after,
                // matching how loaded users are handled above.
                if (saveIt)
                {
                    u.rightString = u.R.saveRights();
                    u.lastModified = DateTime.Now;
                    AjouteDebug("setUserRights save settings rightString=" + u.rightString);
                    u.everyWhereLimitedUserSL = 0;
                    u.faitArgument();
                    viewBag.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserUpdate(u);
                    u.putArgument();
                    // When the target is the caller, the view bag's telrevexUser is replaced so it
                    // matches the saved record.
                    if (isItMyAccount)
                    {
                        viewBag.telrevexUser = u;
                    }
                }

                // The result is read back through getUserRightsOne even when nothing was saved, so
                // the caller sees stored values rather than its own request; this replaces the
                // corrections written into ur above.
                ur = getUserRightsOne(ur.userId, false);
                return ur;

            }

            catch (Exception e1)
            {
                // Any exception inside the try, such as the FormatException from a malformed
                // Base64 info, is logged and turned into null, and unsaved changes are lost.
                AjouteDebug("setUserRights Exception error:" + e1.Message.ToString());
                return null;
            }
        }
    }
}
