/*
 * Creates and deletes web-access user accounts under an administrator tree, and runs an email-code
 * sign-up for the Redmine ticket system. addNewUser0 checks the caller through getViewBag and
 * picks a template user whose settings the new account copies and a master user who becomes its
 * admin. It then stores the account, sends a confirmation code if needed and returns the rights
 * from getUserRights. deleteUser uses getAllChildUsers to remove a user along with every account
 * below it in the Admin chain. For the ticket system, sendEmailForRedmine or createRedmineAccount
 * writes a random code to a GUID-named file and mails it, and verifyRedmineCode later reads that
 * file back, so the send call must come first with the same GUID.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Text;
using System.Timers;
using System.Web;
using System.Web.Http;
using System.Collections;
using System.Security.Cryptography;
using libphonenumber;
using DorvoMex.Models;
using System.Threading.Tasks;
using System.Runtime.Caching;
using static System.Net.WebRequestMethods;
using QuaviZo.sources;
using System.Web.Http.Results;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        #region manage addNewUser
        /// <summary>
        /// Returns null for a missing request, a missing session, a caller without right 41, a
        /// failed SMS code or any caught exception. Every other refusal comes back as
        /// returnError(...). The parameters are positional: command1 to command5 hold name, email,
        /// password, company and phone, var1 the selected user id, var2 the mode, var3 the mail
        /// language and var4 the SMS choice.
        /// </summary>
        async Task<IEnumerable<userRights>> addNewUser0(TVTAwesomiumParams tvtParams)
        {
            try
            {
                if (tvtParams == null)
                {
                    AjouteDebug("addNewUser tvtParams=null!!");
                    return null;
                }

                string name = tvtParams.command1;
                string email = tvtParams.command2;
                string password = tvtParams.command3;
                string company = tvtParams.command4;
                string phone = tvtParams.command5;
                int selectedUserId = tvtParams.var1;
                // var2 sets the mode: 1 and 5 place the account directly under the selected user,
                // 2 keeps the template's rights and web settings as copied, and 4 is public
                // self-registration. Every other value, 2 included, creates a sibling that shares
                // the selected user's admin.
                bool subUser = false;
                bool copyUser = false;
                if (tvtParams.var2 == 1) subUser = true;
                if (tvtParams.var2 == 5) subUser = true;
                if (tvtParams.var2 == 2) copyUser = true;

                AjouteDebug($"addNewUser tvtParams.var1={tvtParams.var1}");

                // The number is parsed with France as the default region, formatted in
                // international form, then stripped of dashes and spaces. For example "06 12 34 56
                // 78" becomes "+33 6 12 34 56 78" and then "+33612345678". A parse failure throws
                // into the outer catch, so the call returns null.
                if (phone != "")
                {
                    AjouteDebug($"addNewUser phone avant " + phone);
                    PhoneNumber pn = PhoneNumberUtil.Instance.Parse(phone, "FR");
                    phone = pn.Format(PhoneNumberUtil.PhoneNumberFormat.INTERNATIONAL);
                    AjouteDebug($"addNewUser phone " + phone);

                    phone = phone.Replace("-", "");
                    phone = phone.Replace(" ", "");
                    AjouteDebug($"addNewUser phone après " + phone);
                }


                string url = tvtParams.command6;
                // getViewBag(true) supplies the logged-in caller (tvtUser) and the data helper;
                // without it nothing can be checked, so the request ends with null.
                myViewBag v = getViewBag(true);
                if (v == null)
                {
                    return null;
                }

                // A caller whose right 41 is zero gets null here, before any mode is looked at,
                // rather than an error message.
                if (v.tvtUser.R.rights[41] == 0)
                {
                    return null;
                }


                switch (tvtParams.var2)
                {
                    // Public registration: the email must parse as a MailAddress, and the account
                    // is always created under the caller. An existing account with this name or
                    // email blocks it, unless getTVTUserSQL(email, 3) finds a matching account and
                    // validateUserNewName returns 0 once that account is deleted.
                    case 4:
                        try
                        {
                            MailAddress m = new MailAddress(email);
                        }
                        catch (FormatException)
                        {
                            return returnError("invalid email");
                        }

                        //verifie if email exist
                        selectedUserId = v.tvtUser.Compteur;
                        subUser = true;
                        if (validateUserNewName(name, email, selectedUserId) != 0)
                        {
                            AjouteDebug($"user " + email + " already exists!");
                            //on devrait pouvoir supprimer un utilisateur temporaire
                            bool doit = true;
                            TVTUser userE = v.myTVTHelper.TVT.tvtEVW.getTVTUserSQL(email, 3);
                            if (userE != null)
                            {
                                AjouteDebug($"delete temporary user " + email);
                                v.myTVTHelper.TVT.tvtEVW.TVTUserDelete(userE.Compteur);
                                if (validateUserNewName(name, email, selectedUserId) == 0) doit = false;
                            }
                            if (doit)
                            {
                                AjouteDebug("email " + email + " allready exist, please choose another one");
                                return returnError("email " + email + " allready exist, please choose another one");
                            }
                        }

                        // With var4 == 1 the code goes out by SMS, so the normalised phone must be
                        // non-empty and must pass IsPhoneNbr.
                        if (tvtParams.var4 == 1)
                        {
                            if (phone == "")
                            {
                                AjouteDebug($"addNewUser SMS, phone=null");
                                return returnError("please enter a phone number");
                            }


                            if (!IsPhoneNbr(phone))
                            {
                                AjouteDebug($"addNewUser SMS not match");

                                return returnError("please enter a valid phone number");
                            }
                        }

                        AjouteDebug($"addNewUser from public access selectedUserId={selectedUserId} name={name}");
                        break;

                    // Public admin mode keeps the id from var1 and forces sub-user placement; no
                    // duplicate or email check is made in this branch.
                    case 5:
                        // public access amindin
                        subUser = true;
                        AjouteDebug($"addNewUser from public access1 selectedUserId={selectedUserId} name={name}");
                        break;

                    default:
                        // The remaining modes need validateUserNewName to return 0 for this name
                        // and email, and a non-zero selected user id.
                        if (validateUserNewName(name, email, 0) != 0)
                        {
                            return returnError("an account with this mail already exists");
                        }
                        if (v.tvtUser.R.rights[41] == 0)
                        {
                            return returnError("you have no right to create new user");
                        }
                        if (selectedUserId == 0)
                        {
                            AjouteDebug("addNewUser selectedUserId=0!");
                            return returnError("selectedUserId=0");
                        }
                        AjouteDebug($"addNewUser selectedUserId={selectedUserId} name={name} subUser={subUser}");
                        break;
                }
                TVTUser masterUser;
                TVTUser u;
                // When the caller selects themself, the caller is both template and master, so the
                // tree checks and the lookup below are skipped.
                if (selectedUserId == v.tvtUser.Compteur)
                {
                    AjouteDebug($"addNewUser create user for admin id={selectedUserId}");
                    masterUser = v.tvtUser;
                    u = v.tvtUser;
                }
                else
                {
                    // Bit 16 of the caller's webAccessRights picks the tree check. Without it, the
                    // selected user must sit below the caller. With it, a caller whose Admin is 0
                    // may pick any user; otherwise the selected user must sit below the caller's
                    // own admin.
                    bool adminMode = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 16);
                    if (!adminMode)
                    {
                        if (!findIfUserIsAUserOfAdmin(v, selectedUserId, v.tvtUser.Compteur))
                        {
                            AjouteDebug($"addNewUser user with id={selectedUserId} is not in admin tree!");
                            return returnError("cannot create user, because new user is not in admin tree");
                        }
                    }
                    else
                    {
                        if (v.tvtUser.Admin == 0) { } //true admin
                        else
                        {
                            if (!findIfUserIsAUserOfAdmin(v, selectedUserId, v.tvtUser.Admin))
                            {
                                AjouteDebug($"addNewUser user with id={selectedUserId} is not in admin root tree!");
                                return returnError($"addNewUser user with id={selectedUserId} is not in admin root tree!");
                            }
                        }
                    }

                    // The selected user is loaded from SQL and putArgument is called before its
                    // fields are read, as with every user loaded in this file.
                    u = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(selectedUserId);

                    if (u == null)
                    {
                        AjouteDebug($"addNewUser cannot get TVTools user id={selectedUserId}");
                        return returnError($"addNewUser cannot get TVTools user id={selectedUserId}");

                    }

                    u.putArgument();

                    if (!verifieSiUserEstAccessible(v, u)) return null;

                    // Outside admin mode the selected user must itself have a non-zero Admin,
                    // whatever the placement mode.
                    if (!adminMode)
                    {
                        if (u.Admin == 0)
                        {
                            AjouteDebug($"addNewUser u.Admin == 0 !!!");
                            return returnError($"addNewUser u.Admin == 0 !!!");
                        }
                    }

                    // A sub-user goes directly under the selected user. Otherwise the master is
                    // the selected user's admin, and selectedUserId is moved to that admin, which
                    // the rights and web-access conditions below compare with the caller.
                    if (subUser)
                    {
                        masterUser = u;
                    }
                    else
                    {
                        selectedUserId = u.Admin;
                        masterUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(selectedUserId);
                        if (masterUser != null) masterUser.putArgument();
                    }
                }

                bool special = false;
                // A missing master is fatal outside admin mode. In admin mode the caller becomes
                // both template and master, and special makes the account top-level, with Admin
                // and referencedUser both set to 0.
                if (masterUser == null)
                {
                    bool adminMode = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 16);
                    if (!adminMode)
                    {
                        AjouteDebug($"addNewUser cannot get masterUser !!!");
                        return returnError($"addNewUser cannot get masterUser !!!");
                    }
                    else
                    {
                        masterUser = v.tvtUser;
                        u = v.tvtUser;
                        special = true;
                    }
                }

                // check if masterUser is public
                switch (tvtParams.var2)
                {
                    // Both public modes work only from a master whose webAccessRights has bit 28
                    // set.
                    case 4:
                    case 5:
                        bool allowed = v.myTVTHelper.getBitFromValue(masterUser.webAccessRights, 28);
                        if (!allowed)
                        {
                            AjouteDebug($"addNewUser creation d'utilisateur qu'à partir d'un utilisateur public!");
                            return returnError($"addNewUser creation d'utilisateur qu'à partir d'un utilisateur public!");
                        }
                        break;
                }

                // Levels, group, flag, rights, booking configuration, params and head levels all
                // come from the template u, while Admin points at masterUser; the two differ in
                // sibling mode.
                TVTUser user = new TVTUser();
                user.email = email;
                user.Name = name;
                if (password != "")
                    user.Password = v.myTVTHelper.passwordHash(password);
                if (!special) //admin personnalise
                    user.Admin = masterUser.Compteur;
                else
                    user.Admin = 0;
                user.startingLevel = u.startingLevel;
                user.startingLevelDesigns = u.startingLevelDesigns;
                user.startingLevelCommands = u.startingLevelCommands;
                user.startingLevelGroups = u.startingLevelGroups;
                user.startingLevelDashboard = u.startingLevelDashboard;
                user.startingLevelTemplates = u.startingLevelTemplates;
                user.startingLevelDatabase = u.startingLevelDatabase;
                user.startingLevelTemplates1 = u.startingLevelTemplates1;
                user.startingLevelTemplates1b = u.startingLevelTemplates1b;
                user.startingLevelVideos = u.startingLevelVideos;
                user.startingLevelMD = u.startingLevelMD;
                user.startingLevelmz = u.startingLevelmz;

                user.Groupe = u.Groupe;
                user.email = email;
                user.company_ID = v.myTVTHelper.TVT.myCompanyID;
                user.flag = u.flag;
                user.rightString = u.rightString;
                # region manage right


                // The single | evaluates both sides. With copyUser false the condition is true
                // whatever the id, so the copied rights are reloaded, right 41 is cleared so the
                // account cannot create users, and the result is saved back. Example: var2 = 2
                // with caller 7 selecting user 12, whose Admin is 7, moves selectedUserId to 7,
                // which equals the caller, so the reset still applies.
                if (!copyUser | (selectedUserId == v.tvtUser.Compteur))
                {
                    user.R.chargeRights(u.rightString);
                    user.R.rights[41] = 0; //only true admin could put this right in user
                    user.rightString = user.R.saveRights();
                }
                #endregion

                if (!special) // option avec admin personnalise
                    user.referencedUser = u.referencedUser;
                else
                    user.referencedUser = 0;

                user.bookingConfigurationNum = u.bookingConfigurationNum;
                user.param1 = u.param1;
                user.param2 = u.param2;
                user.param3 = u.param3;
                user.param4 = u.param4;
                user.param5 = u.param5;
                user.headLevel = u.headLevel;
                user.headLevelDesigns = u.headLevelDesigns;
                user.headLevelVideos = u.headLevelVideos;
                user.headLevelTemplates = u.headLevelTemplates;
                user.headLevelDatabase = u.headLevelDatabase;
                user.headLevelTemplates1b = u.headLevelTemplates1b;
                user.putArgument();

                AjouteDebug("addNewUser u.webAccessRights=" + u.webAccessRights);
                # region manage webaccess
                // Same condition as for the rights. Web access is rebuilt: bits 1 and 21 are
                // turned on and bits 2 to 8 and 15 to 30 turned off, while bits 9 to 14 are not
                // touched. The string, directory and id settings are emptied.
                if (!copyUser | (selectedUserId == v.tvtUser.Compteur))
                {
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 1, true);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 2, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 3, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 4, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 5, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 6, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 7, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 8, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 15, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 16, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 17, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 18, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 19, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 20, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 21, true);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 22, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 23, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 24, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 25, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 26, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 27, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 28, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 29, false);
                    user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 30, false);

                    user.webAccessS1 = "";
                    user.webAccessS2 = "";
                    user.webAccessS3 = "";
                    user.webAccessS4 = "";
                    user.webAccessS5 = "";
                    user.webAccessS6 = "";
                    user.webAccessS7 = "";
                    user.webAccessS7i = 0;
                    user.webAccessS8 = "";
                    user.webAccessS8i = 0;
                    user.webAccessval2 = 0;
                    user.webAccessval1 = 0;
                    user.authorizeMediasDirectoryId1 = 0;
                    user.authorizeMediasDirectoryId2 = 0;
                    user.authorizeMediasDirectoryId3 = 0;
                    // webAccessval1 is 0 here. Masking with 16773375 (0xFFF0FF, which clears bits
                    // 8 to 11) and adding 4 << 8 leaves 1024, a database user level of 4 held in
                    // bits 8 to 11.
                    int databaseUserLevel = 4;
                    int val = user.webAccessval1 & 16773375;
                    user.webAccessval1 = val + (databaseUserLevel << 8);
                    user.uniqueID = 0;
                    user.webAccessval3 = 0;
                    user.param7 = "";
                }
                #endregion

                string key = "";
                switch (tvtParams.var2)
                {
                    case 4: //public registration
                        user.userType = 1;
                        if (tvtParams.var4 == 1) //sms
                        {

                            // For SMS, key is only the marker "SMS". When Generate_code_SMS
                            // returns false, the method returns null before the account is stored.
                            if (Generate_code_SMS(phone))
                            {
                                key = "SMS";
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else // email
                        {
                            // The email code uses a cryptographic generator. The uint modulo
                            // 899999 gives 0 to 899998, so r runs from 100000 to 999998 and always
                            // has six digits. Example: 1000000 % 899999 = 100001, so r = 200001.
                            byte[] rndBytes = new byte[4];
                            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                                rng.GetBytes(rndBytes);
                            int r = 100000 + (int)(BitConverter.ToUInt32(rndBytes, 0) % 899999);
                            key = r.ToString();
                        }
                        // The code, or the SMS marker, is stored on the new account in
                        // googleAutenticatorTemp.
                        user.googleAutenticatorTemp = key;

                        // A registering account gets bit 3 set, and gets bits 17 and 29 only when
                        // the template has them.
                        user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 3, true);
                        bool b = v.myTVTHelper.getBitFromValue(u.webAccessRights, 17);
                        if (b)
                        {
                            user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 17, true);
                        }
                        b = v.myTVTHelper.getBitFromValue(u.webAccessRights, 29);
                        if (b)
                        {
                            user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 29, true);
                        }
                        // Masking with 16776975 (0xFFFF0F) clears bits 4 to 7, and adding 3 << 4
                        // (48) stores booking user type 3 there. For example, 1024 from the reset
                        // above becomes 1072.
                        int bookingUserType = 3;
                        int val1 = user.webAccessval1 & 16776975;
                        val1 = val1 + (bookingUserType << 4);
                        user.webAccessval1 = val1;
                        break;

                    case 5: //public admin
                        user.userType = 2;
                        break;



                }
                // faitArgument is called once all fields are set and before the account is
                // written, just as putArgument follows each load.
                user.phone = phone;
                user.company = company;
                user.faitArgument();

                // The account is stored at the helper's selectedCompaniesLevel. From here on it
                // exists even if the mail, the update or getUserRights fails afterwards.
                v.myTVTHelper.TVT.tvtEVW.TVTUserAdd(user, v.myTVTHelper.TVT.selectedCompaniesLevel);
                AjouteDebug("addNewUser compteur=" + user.Compteur);
                // force is set only for public registration and is passed on to getUserRights.
                bool force = false;
                switch (tvtParams.var2)
                {
                    case 4: //public registration
                        string subject = "";
                        string body = "";
                        force = true;
                        if (tvtParams.var4 == 1) //sms
                        {
                            AjouteDebug("addNewUser must send SMS");

                        } //envoi code par SMS
                        else
                        {
                            //validation par email
                            // envoi code sur email via serveur tvtools 
                            String cloudName = "TVTools";
                            if (QuaviZo.Helper.helper.TVTSchedulerName != "") cloudName = QuaviZo.Helper.helper.TVTSchedulerName;
                            // var3 == 0 sends the French text and any other value English. The
                            // French body names the scheduler when TVTSchedulerName is not empty.
                            switch (tvtParams.var3)
                            {
                                case 0:
                                    subject = "Confirmation d'email pour inscription TVTools webaccess";
                                    body = "Bonjour,<br/>";
                                    body = body + "Votre code de confirmation: " + key + "<br/>";
                                    body = body + "<br/>";
                                    body = body + "Message généré par cloud " + cloudName + "<br/>";
                                    break;
                                default:
                                    subject = "Email confirmation for TVTools webaccess registration";
                                    body = "Hello,<br/>";
                                    body = body + "Your confirmation code:" + key + "<br/>";
                                    body = body + "autogenerated mail by TVTools Cloud<br/>";
                                    break;

                            }

                            await mySendMail(v.myTVTHelper.TVToolsOptionsDir, email, subject, body, "", "", false);
                        }
                        break;
                    case 5:
                        // Public admin accounts are renamed after the add so the name carries the
                        // stored counter. For example, counter 57 and name "desk" give
                        // "ID_57_desk", and info is rebuilt from that name. faitArgument again
                        // precedes the write.
                        user.Name = "ID_" + user.Compteur + "_" + user.Name;
                        user.info = ",webaccess_info:Name=" + user.Name;
                        user.lastModified = DateTime.Now;
                        user.faitArgument();
                        v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(user);
                        break;
                }

                AjouteDebug("addNewUser user.Compteur=" + user.Compteur);
                // The returned value is the new account's rights as read back by getUserRights for
                // its counter.
                IEnumerable<userRights> res = getUserRights(user.Compteur, force);
                AjouteDebug("addNewUser. return ");

                return res;
            }
            catch (Exception e)
            {
                // Any exception is only logged and turns into null; an account already stored is
                // left in place.
                AjouteDebug("addNewUser Exception error:" + e.Message.ToString());
            }
            AjouteDebug("addNewUser return null!!!!!!!!!!!!");
            return null;

        }

        /// <summary>
        /// Collects u and then, depth first, every user in allUsers whose Admin chain leads to u,
        /// appending to userl (created when null). Example: with 5 under 3 and 8 under 5, a call
        /// for 3 yields [3, 5, 8]. A null u returns userl unchanged, which may be null.
        /// </summary>
        List<TVTUser> getAllChildUsers(TVTUser u, List<TVTUser> userl, List<TVTUser> allUsers)
        {
            if (u == null) return userl;
            if (userl == null) userl = new List<TVTUser>();
            userl.Add(u);
            if ((allUsers != null) && (allUsers.Count > 0))
            {
                for (int d = 0; d < allUsers.Count; d++)
                {
                    if (allUsers[d].Admin == u.Compteur)
                    {
                        userl = getAllChildUsers(allUsers[d], userl, allUsers);
                    }
                }
            }
            return userl;
        }







#endregion
#region deleteUser
        /// <summary>
        /// Returns -1 for a zero id, no session, no right, a failed accessibility check or an
        /// exception. Returns 0 on success, and also when the caller names themself, in which case
        /// nothing is deleted. Returns 1 when the user is outside the caller's tree, 2 when it has
        /// child accounts and force is false, and 4 when the child list comes back empty.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]

        public int deleteUser(int id, bool force = true)
        {
            int selectedUserId = id;
            if (selectedUserId == 0)
            {
                AjouteDebug("deleteUser selectedUserI=0!");
                return -1;
            }

            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return -1;
            }
            // The right to delete comes from right 41 or from bit 28 of webAccessRights. The
            // variable is later reused for bit 16, which picks the tree check the same way as in
            // addNewUser0.
            bool adminMode = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 28);
            if ((v.tvtUser.R.rights[41] == 0) && !adminMode)
            {
                AjouteDebug($"deleteUser no right: v.tvtUser.R.rights[41]={v.tvtUser.R.rights[41]} val={adminMode}");
                return -1;
            }
            if (v.tvtUser.Compteur == selectedUserId)
                return 0;
            try
            {
                adminMode = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 16);
                if (adminMode)
                {
                    if (v.tvtUser.Admin == 0) { } //true admin
                    else
                    {
                        if (!findIfUserIsAUserOfAdmin(v, selectedUserId, v.tvtUser.Admin))
                        {
                            AjouteDebug($"deleteUser user with id={selectedUserId} is not in admin root tree!");
                            return 1;
                        }
                    }
                }
                else
                {
                    if (!findIfUserIsAUserOfAdmin(v, selectedUserId, v.tvtUser.Compteur))
                    {
                        AjouteDebug($"deleteUser user with id={selectedUserId} is not in admin tree!");
                        return 1;
                    }
                }

                bool multiUsers = false;

                // Any company user whose Admin equals the id marks it as having children, and the
                // same list is then walked by getAllChildUsers.
                List<TVTUser> userl = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID);
                if (userl != null && userl.Count > 0)
                {
                    for (int d = 0; d < userl.Count; d++)
                    {
                        if (userl[d].Admin == selectedUserId)
                        {
                            AjouteDebug($"deleteUser multiUsers=true force=" + force);
                            if (!force)
                                return 2;// exist another user in admin tree and force is false
                            multiUsers = true;
                            break;
                        }
                    }
                }
                else
                {
                    AjouteDebug($"deleteUser userl=null!");
                }
                TVTUser u = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(selectedUserId);
                u.putArgument();
                if (!verifieSiUserEstAccessible(v, u)) return -1;
                if (multiUsers)//special delete
                {
                    // The subtree list starts with u itself, so the selected user is deleted
                    // first, followed by its descendants in depth-first order. Entries with
                    // counter 0 are skipped.
                    List<TVTUser> userlmu = getAllChildUsers(u, null, userl);
                    if (userlmu != null && userlmu.Count > 0)
                    {
                        AjouteDebug($"deleteUser must delete " + userlmu.Count + " users");
                        for (int h = 0; h < userlmu.Count; h++)
                        {
                            AjouteDebug("deleteUser name=" + userlmu[h].Name + " email=" + userlmu[h].email);
                            if (userlmu[h].Compteur != 0)
                            {
                                v.myTVTHelper.TVT.tvtEVW.TVTUserDelete(userlmu[h].Compteur);
                            }
                        }
                    }
                    else
                    {
                        AjouteDebug($"deleteUser userlmu=null!");
                        return 4;
                    }
                }
                else
                    v.myTVTHelper.TVT.tvtEVW.TVTUserDelete(selectedUserId);

            }
            catch (Exception e)
            {
                AjouteDebug("deleteUser Exception error:" + e.Message.ToString());
                return -1;
            }

            return 0;
        }
#endregion

        /// <summary>
        /// Looks the email up through getRedmineDatas. It reports "OK: " plus the email when found;
        /// otherwise it returns an "Error: ..." string for missing configuration, no user or an
        /// exception.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public string verifieIfRedmineUserExist(string email)
        {
            try
            {
                redmineDatas redmineD = null;
                Redmine.User ru = null;
                redmineD = getRedmineDatas();
                if (redmineD == null)
                {
                    AjouteDebug("verifieIfRedmineUserExist cannot get redmineDatas");
                    return "Error: cannot get redmineDatas";
                }
                ru = redmineD.getUser(email);
                if (ru != null)
                {
                    AjouteDebug("verifieIfRedmineUserExist " + email + " found");
                    return "OK: " + email;
                }
                return "Error: no redmine user";
            }
            catch (Exception e)
            {
                AjouteDebug("verifieIfRedmineUserExist Exception error:" + e.Message.ToString());
            }
            return "Error: exception";
        }

        /// <summary>
        /// First step of the ticket-system sign-up. After rejecting a GUID that is null, empty or
        /// longer than 100 characters, it writes code;email;phone to uploads\GUID.xml under
        /// mediasDir. It then mails the code to the user and to the support desk. A second call
        /// with the same GUID overwrites the file, so only the latest code counts.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public async Task<string> sendEmailForRedmine(string email, string phoneNumber, string type, string language, string GUID)
        {
            try
            {
                if ((GUID == null) || (GUID == "") || (GUID.Length > 100)) return "Error:";
                configuration myConfiguration = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                String MediasDir = myConfiguration.mediasDir;
                byte[] rndBytes = new byte[4];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    rng.GetBytes(rndBytes);
                // Same six-digit range as in addNewUser0, from 100000 to 999998.
                int r = 100000 + (int)(BitConverter.ToUInt32(rndBytes, 0) % 899999);
                string key = r.ToString();
                string subject = "";
                string body = "";

                string final = key + ";" + email + ";" + phoneNumber;
                string filename = MediasDir + "\\uploads\\" + GUID + ".xml";
                filename = sanitizeFilename(filename);
                StreamWriter sw = new StreamWriter(filename);
                sw.Write(final);
                sw.Flush();
                sw.Close();
                sw.Dispose();
                // Only the exact string "FR" selects French; null or any other value gives
                // English.
                switch (language)
                {
                    case "FR":
                        subject = "Confirmation d'email pour inscription au système de tickets de TVTools";
                        body = "Bonjour,<br/>";
                        body = body + "Votre code de confirmation: " + key + "<br/>";
                        body = body + "<br/>";
                        body = body + "Message généré par système TVTools<br/>";
                        break;
                    default:
                        subject = "Email confirmation for TVTools ticket system registration";
                        body = "Hello,<br/>";
                        body = body + "Your confirmation code:" + key + "<br/>";
                        body = body + "autogenerated mail by TVTools server<br/>";
                        break;

                }

                await mySendMail(TVToolsDir, email, subject, body, "", "", false);
                await mySendMail(TVToolsDir, "ticket-desk@support.example", subject, body, "", "", false);
                return "OK";

            }
            catch (Exception e)
            {
                AjouteDebug("sendEmailForRedmin Exception error:" + e.Message.ToString());
            }
            return "Error: exception";
        }
        /// <summary>
        /// Second step: reads the file stored for the same GUID, needs at least three ';'-separated
        /// fields, and compares the first with code as exact strings. On a match it creates the
        /// ticket account with the stored email as login, name and mail, attaches it through
        /// associateUser, and mails the credentials. Error1 to Error6 mark the failing step; a
        /// missing file throws and yields Error6.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public async Task<string> verifyRedmineCode(string GUID, string code)
        {
            try
            {
                if ((GUID == null) || (GUID == "") || (GUID.Length > 100)) return "Error1:";
                configuration myConfiguration = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                String MediasDir = myConfiguration.mediasDir;

                string filename = MediasDir + "\\uploads\\" + GUID + ".xml";
                filename = sanitizeFilename(filename);
                AjouteDebug("verifyRedmineCode filename=" + filename);
                StreamReader sw = new StreamReader(filename, System.Text.Encoding.UTF8);
                string source = sw.ReadToEnd();
                sw.Close();
                sw.Dispose();
                AjouteDebug("verifyRedmineCode source read");
                // Fields are found by position, so a stored email or phone containing ';' would
                // shift the values read below.
                List<string> Ids = source.Split(';').ToList();
                if ((Ids == null) || (Ids.Count < 3))
                {
                    return "Error2";
                }
                AjouteDebug("verifyRedmineCode compare code");

                if (Ids[0] == code)
                {
                    redmineDatas rd = getRedmineDatas();

                    if (rd == null)
                    {
                        AjouteDebug("verifyRedmineCode cannot get redmineDatas");
                        return "Error3";
                    }

                    AjouteDebug("verifyRedmineCode create redmine user " + Ids[1] + " " + Ids[2]);
                    // Twelve random bytes encode to a 16-character Base64 password with no
                    // padding.
                    byte[] pwBytes = new byte[12];
                    using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                        rng.GetBytes(pwBytes);
                    string tempPassword = Convert.ToBase64String(pwBytes);
                    Redmine.NewUser myUser = new Redmine.NewUser(Ids[1], Ids[1], "A renseigner", tempPassword, Ids[1]);
                    Redmine.User ruser = rd.r.createUser(myUser);

                    if (ruser == null)
                    {
                        AjouteDebug("verifyRedmineCode cannot create user");
                        return "Error4";
                    }

                    string ret = rd.r.associateUser(24, ruser.id);
                    AjouteDebug("verifieRedmineUser associateUser=" + ret);

                    string body = "";
                    String cloudName = "TVTools";
                    if (QuaviZo.Helper.helper.TVTSchedulerName != "") cloudName = QuaviZo.Helper.helper.TVTSchedulerName;
                    string subject = "Création d'un compte pour le système de ticket de TVTools";
                    body = "Bonjour,<br/><br/>Merci de trouver ci-dessous les informations de connexion:<br/>";
                    body = body + "Compte: " + myUser.login + "<br/>";
                    body = body + "Mot de passe temporaire:" + tempPassword + "<br/>";
                    body = body + "<br/>";
                    body = body + "adresse de connexion: https://support.example/login <br/>";
                    body = body + "<br/>";
                    body = body + "Note: vous n'avez pas besoin de vous connecter: il est possible de répondre simplement dans le corps du message, quand vous recevrez des retours de vos tickets<br/>";
                    body = body + "Pour des informations complémentaires, merci de consulter https://support.example/my/account";
                    await mySendMail(TVToolsDir, myUser.login, subject, body, "", "", false);

                    return "OK";
                }
                return "Error5";

            }
            catch (Exception e)
            {
                AjouteDebug("verifyRedmineCode Exception error:" + e.Message.ToString());
            }
            return "Error6";
        }
        /// <summary>
        /// Works like sendEmailForRedmine, except the file holds only the code, with no email or
        /// phone. verifyRedmineCode needs three fields from that file, so for a GUID last written
        /// here it returns Error2.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public async Task<string> createRedmineAccount(string email, string language, string GUID, string code)
        {
            try
            {
                if ((GUID == null) || (GUID == "") || (GUID.Length > 100)) return "Error:";
                configuration myConfiguration = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                String MediasDir = myConfiguration.mediasDir;
                byte[] rndBytes = new byte[4];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    rng.GetBytes(rndBytes);
                int r = 100000 + (int)(BitConverter.ToUInt32(rndBytes, 0) % 899999);
                string key = r.ToString();
                string subject = "";
                string body = "";
                string filename = MediasDir + "\\uploads\\" + GUID + ".xml";
                filename = sanitizeFilename(filename);
                StreamWriter sw = new StreamWriter(filename);
                sw.Write(key);
                sw.Flush();
                sw.Close();
                sw.Dispose();
                switch (language)
                {
                    case "FR":
                        subject = "Confirmation d'email pour inscription au système de tickets de TVTools";
                        body = "Bonjour,<br/>";
                        body = body + "Votre code de confirmation: " + key + "<br/>";
                        body = body + "<br/>";
                        body = body + "Message généré par système TVTools<br/>";
                        break;
                    default:
                        subject = "Email confirmation for TVTools ticket system registration";
                        body = "Hello,<br/>";
                        body = body + "Your confirmation code:" + key + "<br/>";
                        body = body + "autogenerated mail by TVTools server<br/>";
                        break;

                }

                await mySendMail(TVToolsDir, email, subject, body, "", "", false);
                await mySendMail(TVToolsDir, "ticket-desk@support.example", subject, body, "", "", false);
                return "OK";

            }
            catch (Exception e)
            {
                AjouteDebug("sendEmailForRedmin Exception error:" + e.Message.ToString());
            }
            return "Error: exception";
        }
    }

}
