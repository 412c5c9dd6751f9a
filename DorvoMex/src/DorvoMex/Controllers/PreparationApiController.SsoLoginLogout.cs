/*
 * Handles single sign-on login and logout for the API. Login2 turns a one-use token file from the
 * Files folder into a user record. It then finds or places the matching database user in an admin
 * tree, using one of three flows chosen by which config file sits under localDir. It writes a log
 * entry and returns a refresh token response. The office-location rows in ioll are a field shared
 * across requests: they are loaded once and read under a lock. Deconnexion revokes refresh tokens
 * from the request body or cookie, expires the refresh and forms-auth cookies, and abandons the
 * session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Web;
using System.Web.Http;
using QuaviZo.Helper;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Login2 never throws to the caller: every failure, including an exception anywhere in the
        /// main try block, ends in Unauthorized. Each step that rejects or that later decides the
        /// outcome appends text to result, and that text is saved through the reason-saving call.
        /// The flow-specific rejections are tagged with a category, while the early checks and the
        /// success path pass null. A caller needs a token whose file still exists, so a token can
        /// succeed only once.
        /// </summary>
        [HttpGet]
        public IHttpActionResult Login2(string ssoToken, string userName = "", int type = 0)
        {
            // The stopwatch runs from entry to every return, and each return path stops it and
            // passes the elapsed time to waitSomeTime first.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                // Clearing the cached view bag keeps state from an earlier login out of this one.
                // Without a usable session the access throws, and that error is ignored.
                System.Web.HttpContext.Current.Session["myViewBag"] = null;
            }
            catch { }

            AjouteDebug("Login2:"+ssoToken);
            // The literal text "undefined" is treated the same as a missing token.
            if (ssoToken == null || ssoToken == "undefined")
            {
                AjouteDebug("Login2 ssoToken == undefined");
                sw.Stop();
                waitSomeTime(sw.Elapsed);
                return Unauthorized();
            }
            string path;
            try
            {
                // Resolving both paths to full form and requiring the file path to start with the
                // folder keeps the lookup inside Files. For example, a token of "..\x" resolves to
                // localDir\x.xml, which fails the prefix test. Characters that make GetFullPath
                // throw also end with a null path.
                string filesDir = Path.GetFullPath(localDir + @"\Files\");
                path = Path.GetFullPath(filesDir + ssoToken + ".xml");
                if (!path.StartsWith(filesDir, StringComparison.OrdinalIgnoreCase))
                    path = null;
            }
            catch (Exception)
            {
                path = null;
            }
            // A token with no matching file gets the same Unauthorized as a malformed one.
            if (path == null || !File.Exists(path))
            {
                AjouteDebug("Login2 cannot find:" +ssoToken);
                sw.Stop();
                waitSomeTime(sw.Elapsed);
                return Unauthorized();
            }

            try
            {
                // The file is read fully as UTF-8 and closed before it is deleted, since an open
                // reader would block the delete.
                System.IO.StreamReader file = new System.IO.StreamReader(path, System.Text.Encoding.UTF8);
                string res = file.ReadToEnd();
                file.Close();
                file.Dispose();
                try
                {
                    // Deleting the file right after reading it is what makes the token single use.
                    // If the delete fails, the error is ignored and the file stays, so the same
                    // token could be read again.
                    File.Delete(path);
                }
                catch { }
                string result = "";

                userAccess u = new userAccess();
                // loadFromString builds the user record from the file text, and a null result
                // means the text could not be parsed.
                u = u.loadFromString(res);

                if (u == null)
                {
                    result = "Login2 cannot load userAccess";
                    saveNorvanixReason(result, null);
                    AjouteDebug(result);
                    sw.Stop();
                    waitSomeTime(sw.Elapsed);
                    return Unauthorized();
                }
                if (u.username == "")
                {
                    result = "Login2 no name in userAccess!";
                    saveNorvanixReason(result, null);
                    AjouteDebug(result);
                    sw.Stop();
                    waitSomeTime(sw.Elapsed);
                    return Unauthorized();
                }
                // The token stored inside the file must equal the token used to find it, so a file
                // whose content belongs to another token is refused.
                if (u.guid != ssoToken)
                {
                    result = "Login2 not same token!!! guid=" + u.guid;
                    saveNorvanixReason(result, null);
                    AjouteDebug(result);
                    sw.Stop();
                    waitSomeTime(sw.Elapsed);
                    return Unauthorized();
                }
                AjouteDebug("Login2 name=" + u.username+ " root=" + u.root2 + " email="+ u.email + " type="+type);
                AjouteDebug("Login2 jobTitle=" + u.jobTitle +" officeLocation="+u.officeLocation);
                AjouteDebug("Login2 groups=" + u.groups);

                // The suffix is only passed to validateUserADFS in the third flow. Type 1 selects
                // the second suffix, and any other value keeps the default.
                string suff = "_ADFS_";
                switch (type)
                {
                    case 1:
                        suff = "_Microsoft_";
                        break;
                }
                // One database helper serves every lookup, update, delete and log write in all
                // three flows.
                QuaviZo.Helper.helper tvtEVW = getDatabaseHelper();
                TVTUser user = null;

                // Which flow runs depends on which file is present. With the csv file, placement
                // follows the office location; with prilalio.txt, it follows directory groups; with
                // neither, validateUserADFS decides.
                string norvanixIOLLPath = localDir + @"\ikea.csv";
                if (File.Exists(norvanixIOLLPath))
                {
                    result = "User=" + u.username + " email=" + u.email +" jobTitle="+u.jobTitle+ " officeLocation="+u.officeLocation + "\n";
                    string tvtoolsS = "";
                    // Office location is the only key to the csv mapping, so an empty one cannot
                    // be placed.
                    if (u.officeLocation == "")
                    {
                        result += "readNorvanixOfficeLocation officeLocation is empty";
                        saveNorvanixReason(result, "norvanix");
                        AjouteDebug(result);
                        sw.Stop();
                        waitSomeTime(sw.Elapsed);
                        return Unauthorized();
                    }
                    // ioll is loaded lazily by the first request that needs it. It is checked
                    // again after loading because the loader can leave it null or empty, and both
                    // cases reject.
                    if (ioll == null)
                    {
                        readNorvanixOfficeLocation(norvanixIOLLPath);
                        AjouteDebug("readNorvanixOfficeLocation loaded " + SerializeObject(ioll));
                    }
                    if (ioll == null || ioll.Count == 0)
                    {
                        result += "readNorvanixOfficeLocation cannot load ioll";
                        saveNorvanixReason(result, "norvanix");
                        AjouteDebug(result);
                        sw.Stop();
                        waitSomeTime(sw.Elapsed);
                        return Unauthorized();
                    }
                    AjouteDebug("readNorvanixOfficeLocation u.officeLocation=" + u.officeLocation + " u.jobTitle=" + u.jobTitle);
                    // The lock guards the shared list while it is scanned. The match is
                    // case-insensitive through ToLower, and the first matching row wins: "Lyon"
                    // from SSO matches a row "LYON".
                    lock (ioll)
                    {
                        for (int io = 0; io < ioll.Count; io++)
                        {
                            AjouteDebug("readNorvanixOfficeLocation compare ioll[io].location=" + ioll[io].location + " avec u.officeLocation=" + u.officeLocation);
                            if (ioll[io].location.ToLower() == u.officeLocation.ToLower())
                            {
                                tvtoolsS = ioll[io].tvtools;
                                break;
                            }
                        }
                    }
                    AjouteDebug("readNorvanixOfficeLocation tvtoolsS=" + tvtoolsS);
                    AjouteDebug("readNorvanixOfficeLocation P1");
                    // An empty value means no row matched, or the matched row had an empty target
                    // column. Either way there is no admin to place the user under.
                    if (tvtoolsS == "")
                    {
                        result += "OfficeLocation not found in norvanix.csv, please contact Dorrera";                        
                        saveNorvanixReason(result, "norvanix");
                        AjouteDebug(result);
                        sw.Stop();
                        waitSomeTime(sw.Elapsed);
                        return Unauthorized();
                    }
                    List<TVTUser> userL = null;
                    TVTUser admin;
                    // The admin account is found by the name taken from the csv row, and it
                    // becomes the required ancestor of the user.
                    admin = tvtEVW.TVT.tvtEVW.getTVTUserFromNameSQL(tvtoolsS);
                    if (admin == null)
                    {
                        result += "admin non trouvé for " + tvtoolsS+". Please contact Dorrera";
                        saveNorvanixReason(result, "norvanix");
                        AjouteDebug(result);
                        sw.Stop();
                        waitSomeTime(sw.Elapsed);
                        return Unauthorized();
                    }
                    AjouteDebug("readNorvanixOfficeLocation admin=" + admin.Name + " tvtoolsS=" + tvtoolsS);
                    // The existing account is found by the SSO email, not by the user name.
                    user = tvtEVW.TVT.tvtEVW.getTVTUserSQL(u.email, 0, 0);
                    if (user != null)
                    {
                        user.putArgument();
                        AjouteDebug("readNorvanixOfficeLocation utilisateur TVTools trouvé, regarde s'il est bien dans l'arborescence de l'admin "+admin.Name);
                        // These four checks refuse SSO for an account that is itself the target
                        // admin, for two fixed top-level admin names, and for a target admin that
                        // has no parent of its own.
                        if (user.Compteur == admin.Compteur)
                        {
                            result += "user is a root account, not possible to connect him with SSO, please contact Dorrera";
                            saveNorvanixReason(result, "norvanix");
                            AjouteDebug(result);
                            sw.Stop();
                            waitSomeTime(sw.Elapsed);
                            return Unauthorized();
                        }
                        if (admin.Name == "NORVANIX")
                        {
                            result += "user is master NORVANIX account, not possible to connect him with SSO, please contact Dorrera";
                            saveNorvanixReason(result, "norvanix");
                            AjouteDebug(result);
                            sw.Stop();
                            waitSomeTime(sw.Elapsed);
                            return Unauthorized();
                        }
                        if (admin.Name == "NORVANIX-DANEMARK")
                        {
                            result += "user is master NORVANIX-DANEMARK account, not possible to connect him with SSO, please contact Dorrera";
                            saveNorvanixReason(result, "norvanix");
                            AjouteDebug(result);
                            sw.Stop();
                            waitSomeTime(sw.Elapsed);
                            return Unauthorized();
                        }
                        if (admin.Admin == 0)
                        {
                            result += "user is root account, not possible to connect him with SSO, please contact Dorrera";
                            saveNorvanixReason(result, "norvanix");
                            AjouteDebug(result);
                            sw.Stop();
                            waitSomeTime(sw.Elapsed);
                            return Unauthorized();
                        }


                        // valide becomes true only if the target admin appears among the user's
                        // ancestors.
                        bool valide = false;
                        //read admin of this user, and check if he is in the new admin tree
                        int id1 = user.Admin;
                        // The walk climbs parent ids until it hits 0, a missing user, the target
                        // admin, or 20 steps, so a long or looping chain still ends. Example:
                        // user.Admin=10, user 10 has Admin=5, and admin.Compteur=5. The first step
                        // moves id1 to 5, and the second step finds 5 and sets valide.
                        int numProcLeft = 0;
                        if (id1 != 0)
                        {
                            while (id1 != 0 && numProcLeft < 20)
                            {
                                TVTUser ut = tvtEVW.TVT.tvtEVW.getTVTUserFromIdSQL(id1);
                                if (ut != null)
                                {
                                    if (ut.Compteur == admin.Compteur)
                                    {
                                        AjouteDebug("readNorvanixOfficeLocation yes!");
                                        valide = true;
                                        break;
                                    }
                                    else
                                    {
                                        id1 = ut.Admin;
                                    }
                                }
                                else
                                {
                                    // An ancestor that cannot be loaded ends the walk without a
                                    // match.
                                    id1 = 0;
                                }
                                numProcLeft++;
                            }
                        }

                        //deja, on a deja les bons droits
                        if (!valide)
                        {
                            // Bit 3 of webAccessRights2, or one of three fixed account ids, keeps
                            // an account where it is even outside the target tree.
                            bool doNotMove = tvtEVW.getBitFromValue(user.webAccessRights2, 3);
                            if ((user.Admin == 6493 || user.Compteur == 7520 || user.Compteur == 7327) || doNotMove)
                            {
                                if (doNotMove)
                                {
                                    AjouteDebug("readNorvanixOfficeLocation: 'Do not move based on OfficeLocation' detected");
                                }
                                else
                                {
                                    AjouteDebug("readNorvanixOfficeLocation: NORVANIX_BS/Accès TSS ADMIN EXT détecté");
                                }
                                   
                                valide = true;
                            }
                            else
                            {
                                AjouteDebug("readNorvanixOfficeLocation: le user n'est pas dans le bon niveau, il va falloir le détruire et en recréer un au bon endroit");
                                result += "user is not in the good TVTools level, must delete old location and create new one\n";
                            }
                        }
                        else
                        {
                            if (user.Admin == 6493)
                            {
                                AjouteDebug("readNorvanixOfficeLocation: NORVANIX_BS/Accès TSS ADMIN EXT détecté (2)");
                            }
                            else
                            {
                                // When the account is in the right tree but its stored job title
                                // is non-empty and differs from the SSO one, the account is still
                                // treated as misplaced and rebuilt. Accounts under parent 6493
                                // skip this test.
                                if (user.jobTitle != "" && user.jobTitle != u.jobTitle)
                                {
                                    string s = "not same jobTitle from SSO=" + u.jobTitle + " from TVTools dabase=" + user.jobTitle;
                                    AjouteDebug(s);
                                    result += s + "\n";
                                    valide = false;
                                }
                            }
                        }

                        if (!valide)
                        {
                            AjouteDebug("readNorvanixOfficeLocation: le user n'est pas dans le bon niveau, il va falloir le détruire et en recréer un au bon endroit");
                            result += "user is not in the good TVTools level, must delete old location and create new one\n";
                            // The company-wide user list is loaded at most once per request and
                            // reused below when the user is created.
                            if (userL == null)
                                userL = tvtEVW.TVT.tvtEVW.getTVTUserListSQL(tvtEVW.TVT.myCompanyID, false, 0, 0, "");
                            if (user == null)
                            {
                                result += "cannoty get user list, please contact Dorrera";
                                saveNorvanixReason(result, "norvanix");
                                AjouteDebug(result);
                                sw.Stop();
                                waitSomeTime(sw.Elapsed);
                                return Unauthorized();
                            }
                            // An account is a parent if any user in the list has it as Admin.
                            // Parents cannot be deleted without orphaning them, so they are
                            // renamed instead.
                            bool containsChild = false;

                            if (userL.Count > 0)
                            {
                                for (int i = 0; i < userL.Count; i++)
                                {
                                    if (userL[i].Admin == user.Compteur)
                                    {
                                        containsChild = true;
                                        break;
                                    }
                                }
                            }
                            if (containsChild)
                            {
                                AjouteDebug("readNorvanixOfficeLocation existing user has children!!");
                                result += "old location has children, put old account to _recovery\n";
                                user.putArgument();
                                // The new name keeps the initials of the old one. "Anna Berg"
                                // becomes "_recovery_AB", and a name with no space keeps only its
                                // first letter.
                                string us = user.Name.Substring(0, 1);
                                int ud = user.Name.IndexOf(' ');
                                if (ud != -1)
                                    us += user.Name.Substring(ud + 1, 1);
                                // Clearing the email detaches the renamed account from this SSO
                                // email, so the user gets a fresh account below.
                                user.email = "";
                                user.Name = "_recovery_" + us;
                                user.lastModified = DateTime.Now;
                                user.faitArgument();
                                tvtEVW.TVT.tvtEVW.TVTUserUpdate(user);
                                user = null;
                            }
                            else
                            {
                                AjouteDebug("readNorvanixOfficeLocation no child, delete user, before create him at good location");
                                // A childless misplaced account is deleted outright. Setting user
                                // to null sends both branches into the creation step.
                                tvtEVW.TVT.tvtEVW.TVTUserDelete(user.Compteur);
                                user = null;
                            }
                        }
                    }
                    //we are in the good level
                    if (user == null)
                    {
                        // user is null here either because no account had this email or because
                        // the old one was just renamed or deleted.
                        if (userL == null)
                            userL = tvtEVW.TVT.tvtEVW.getTVTUserListSQL(tvtEVW.TVT.myCompanyID, false, 0, 0, "");
                        if (userL == null)
                        {
                            result += "cannot get user list (2), please contact Dorrera";
                            saveNorvanixReason(result, "norvanix");
                            AjouteDebug(result);
                            sw.Stop();
                            waitSomeTime(sw.Elapsed);
                            return Unauthorized();
                        }
                        // Access defaults to 2. Two job titles get 1, and the two graphic
                        // communication titles get 3. Titles are matched exactly, including case.
                        int access = 2;

                        if (u.jobTitle == "Technical Support Specialist" || u.jobTitle == "Operations & Payment Leader")
                            access = 1;
                        if (u.jobTitle == "Graphic Communication Co-worker")
                               access = 3;
                        if (u.jobTitle == "Graphic Communication Leader")
                            access = 3;
                        // The new account is built from the target admin and placed under it.
                        // putArgument is then called on the result.
                        user = createUserFromOtherUser(tvtEVW, admin, u.email, u.username, userL, access);
                        user.putArgument();
                    }
                    if (user == null)
                    {
                        result += "cannot create user, please contact Dorrera";
                    }
                    else
                    { 
                        // The stored job title is brought in line with the SSO title, so the job
                        // title test passes on the next login. As elsewhere in this file,
                        // faitArgument runs before TVTUserUpdate.
                        if (user.jobTitle == "" || user.jobTitle != u.jobTitle)
                        {
                            user.jobTitle = u.jobTitle;
                            user.faitArgument();
                            tvtEVW.TVT.tvtEVW.TVTUserUpdate(user);
                            result += "user " + u.email + " can log (update jobTitle in database).";
                        }
                        else
                        {
                            result += "user " + u.email + " can log.";
                        }
                    }
                }
                else //prilalio.txt
                {
                    // In this flow, placement comes from directory group membership instead of the
                    // csv.
                    string configFile = localDir + @"\cea.txt";
                    
                    AjouteDebug("configFile=" + configFile);
                    if (File.Exists(configFile))
                    {
                        result = "Login2 PRILALIO  User=" + u.username + " email=" + u.email + "\n";
                        // The account is found in the domain by SamAccountName, using the SSO user
                        // name. If it is not found, user stays null and the request is refused at
                        // the end.
                        using (PrincipalContext domainContext = new PrincipalContext(ContextType.Domain, "intra.prilalio.example"))
                        using (UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(domainContext, IdentityType.SamAccountName, u.username))
                        if (userPrincipal == null)
                        {
                            result += "cannot get user from PrincipalContext, please contact Dorrera";
                        }
                        else
                        {
                            result += "user.DistinguishedName=" + userPrincipal.DistinguishedName + "\n";
                            List<string> groups = new List<string>();
                            using (DirectoryEntry directoryEntry = new DirectoryEntry("LDAP://intra.prilalio.example"))
                            using (DirectorySearcher search = new DirectorySearcher(directoryEntry))
                            {
                            // The filter selects every group that lists the user's distinguished
                            // name as a direct member. GetUserGroupsRecursive then adds to groups
                            // from each hit.
                            search.Filter = "(&(objectClass=group)(member=" + userPrincipal.DistinguishedName + "))";
                            AjouteDebug("Login2 PRILALIO search.Filter=" + search.Filter);
                            search.PropertiesToLoad.Add("cn");
                            search.PropertiesToLoad.Add("samaccountname");
                            search.PropertiesToLoad.Add("memberOf");
                            using (SearchResultCollection searchResults = search.FindAll())
                            if (searchResults == null)
                            {
                                result += "no group";
                            }
                            else
                            {
                                result += "group count=" + searchResults.Count + "\n";
                                foreach (SearchResult result1 in searchResults)
                                {
                                    GetUserGroupsRecursive(groups, result1, directoryEntry);
                                }
                                if (groups.Count > 0)
                                {
                                    result += "user is member of " + groups.Count + " groups\n";

                                    // Group names are matched against user names in this list,
                                    // case-insensitively, so a database user named like a
                                    // directory group acts as that group's parent account.
                                    List<TVTUser> userL = tvtEVW.TVT.tvtEVW.getTVTUserListSQL(tvtEVW.TVT.myCompanyID, false, 0, 0, "");
                                    if (userL != null && userL.Count > 0)
                                    {
                                        user = tvtEVW.TVT.tvtEVW.getTVTUserSQL(u.email, 0, 0);
                                        if (user != null)
                                        {
                                            TVTUser admin = null;
                                            result += "user allready existing\n";
                                            user.putArgument();
                                            // The loop has no break, so if several entries share
                                            // that id the last one becomes admin.
                                            for (int i = 0; i < userL.Count; i++)
                                            {
                                                if (userL[i].Compteur == user.Admin)
                                                {
                                                    admin = userL[i];
                                                }
                                            }
                                            // If the current parent is not in the list, the
                                            // existing account is kept as it is and can still log
                                            // in.
                                            if (admin == null)
                                            {
                                                result += "cannot find admin id=" + user.Admin + "!!\n";
                                            }
                                            else
                                            {
                                                // Holds -1 while the account is in the right place,
                                                // or the index of the last other group that matched.
                                                // Once the right group is found the search stops, so a
                                                // later group cannot overwrite the value.
                                                int valide = -1;
                                                bool bonEndroit = false;
                                                // Example: groups are [A, B], and only B matches the
                                                // current parent. A matches another user at index 7,
                                                // so valide becomes 7. B then resets valide to -1
                                                // and stops both loops, and the account stays put.
                                                foreach (string s in groups)
                                                {
                                                    AjouteDebug("group=" + s);
                                                    for (int i = 0; i < userL.Count; i++)
                                                    {
                                                        if (String.Compare(s, userL[i].Name, StringComparison.OrdinalIgnoreCase) == 0)
                                                        {
                                                            result += "user is member of TVTools Groups: " + s + "\n";
                                                            if (userL[i].Compteur == admin.Compteur)
                                                            {
                                                                result += "user is as the good place, member of TVTools Groups: " + s + "\n";
                                                                valide = -1;
                                                                bonEndroit = true;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                result += "user is memeber from another group: " + s + "\n";
                                                                valide = i;
                                                            }
                                                        }
                                                    }
                                                    if (bonEndroit)
                                                        break;
                                                }
                                                // Relocation happens only when some group matched
                                                // another user and none matched the current parent.
                                                // If no group matches any user, the account stays
                                                // where it is.
                                                if (valide != -1)
                                                {

                                                    bool containsChild = false;


                                                    if (userL.Count > 0)
                                                    {
                                                        for (int i = 0; i < userL.Count; i++)
                                                        {
                                                            if (userL[i].Admin == user.Compteur)
                                                            {
                                                                containsChild = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    // This is the same rule as the csv flow: a parent
                                                    // account is renamed with its initials and loses its
                                                    // email, and a childless account is deleted.
                                                    if (containsChild)
                                                    {
                                                        result += "old location has children, put old account to _recovery\n";
                                                        user.putArgument();
                                                        string us = user.Name.Substring(0, 1);
                                                        int ud = user.Name.IndexOf(' ');
                                                        if (ud != -1)
                                                            us += user.Name.Substring(ud + 1, 1);
                                                        user.email = "";
                                                        user.Name = "_recovery_" + us;
                                                        user.lastModified = DateTime.Now;
                                                        user.faitArgument();
                                                        tvtEVW.TVT.tvtEVW.TVTUserUpdate(user);
                                                        user = null;
                                                    }
                                                    else
                                                    {
                                                        result += "no child, delete user, before create him at good level\n";
                                                        tvtEVW.TVT.tvtEVW.TVTUserDelete(user.Compteur);
                                                        user = null;
                                                    }
                                                }

                                            }
                                        }

                                        if (user == null)
                                        {

                                            // The new account goes under the user named after the
                                            // first group, in group order, that matches any user,
                                            // with access 2. If no group matches, user stays null.
                                            foreach (string s in groups)
                                            {
                                                if (user != null)
                                                    break;
                                                for (int i = 0; i < userL.Count; i++)
                                                {
                                                    if (String.Compare(s, userL[i].Name, StringComparison.OrdinalIgnoreCase) == 0)
                                                    {
                                                        result += "user is member of TVTools Groups: " + s + "\n";
                                                        user = createUserFromOtherUser(tvtEVW, userL[i], u.email, u.username, userL, 2);
                                                        user.putArgument();
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    result += "user is not member of a group\n";
                                }
                            }
                            }
                        }
                    }
                    else
                    {
                        user = validateUserADFS(tvtEVW, u, suff);
                    }
                }
                // This catches every flow that ended without an account. Its reason text is tagged
                // with the directory-flow category, whichever flow produced it.
                if (user == null)
                {
                    result += " Login2 cannot find user in TVTools Database or cannot create it";
                    saveNorvanixReason(result, "prilalio");
                    AjouteDebug(result);
                    sw.Stop();
                    waitSomeTime(sw.Elapsed);
                    return Unauthorized();
                }
                result += " Login2 ok for user=" + user.Name + " email=" + user.email;
                saveNorvanixReason(result, null);
                AjouteDebug(result);

                // Each successful SSO login writes a log entry of type 20 for the user's id,
                // holding the name, email and userType.
                logs lg = new logs();
                lg.dt = DateTime.Now;
                lg.idElt = 0;
                lg.idUser = user.Compteur;
                lg.type = 20;
                lg.Param1 = "login:" + user.Name + " email:" + user.email+" user.userType="+ user.userType;
                AjouteDebug("Login2 put log=" + lg.Param1);
                //utilisateur dans le bon groupe --> on peut le logguer
                tvtEVW.TVT.tvtEVW.sauveLogs(lg, lg.idUser);
                TokenCreation e;
                // Accounts with a non-zero userType pass their parent id into the token, and all
                // others pass 0.
                if (user.userType != 0)
                    e = createToken(user.email, false, "", user.Admin, "", "");
                else e = createToken(user.email, false, "", 0, "", "");

                // userName is only passed on here and plays no part in finding or placing the
                // account.
                TokenResponse t = GenerateRefreshTokenHead(tvtEVW, user.Compteur, userName, e, "", false);
                sw.Stop();
                waitSomeTime(sw.Elapsed);
                 return Ok(t);
            }
            catch (Exception ex)
            {
                // Any exception from reading, parsing, the database or the directory ends as a
                // plain Unauthorized, and only the message is logged.
                AjouteDebug("Login2: exception:" + ex.Message);
                sw.Stop();
                waitSomeTime(sw.Elapsed);
                return Unauthorized();
            }
        }

        /// <summary>
        /// Deconnexion needs an authenticated request and an existing view bag. Once both checks
        /// pass it returns Ok, even if revoking or clearing cookies failed, because those errors
        /// are only logged.
        /// </summary>
        [Authorize]
        [HttpPost]
        public IHttpActionResult Deconnexion([FromBody] QuaviZo.sources.LogoutRequest model)
        {
            AjouteDebug("Logout");
            // getViewBag is called with false and must return a view bag, or the request is
            // refused before any token or cookie is touched.
            myViewBag mvb = getViewBag(false);
            if (mvb == null)
            {
                return BadRequest("Invalid session");
            }
            else
            {
                if (model == null)
                {
                    AjouteDebug("Logout: model is null");
                    return BadRequest("model is null");
                }
                try
                {
                    //Révoque le refresh token
                    string tokenFromBody = model?.RefreshToken;
                    // The logs only say whether a token was present and never write its value.
                    AjouteDebug("Logout: tokenFromBody=" + (string.IsNullOrEmpty(tokenFromBody) ? "none" : "present"));
                    string tokenFromCookie = null;
                    // Each part of the chain is checked in turn, so a request without the cookie
                    // leaves tokenFromCookie null.
                    if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Cookies != null && HttpContext.Current.Request.Cookies["refresh_token"] != null)
                    {
                        tokenFromCookie = HttpContext.Current.Request.Cookies["refresh_token"].Value;
                    }
                    AjouteDebug("Logout: tokenFromCookie=" + (string.IsNullOrEmpty(tokenFromCookie) ? "none" : "present"));
                    // Préférer le token passé dans le body, sinon fallback sur le cookie
                    string tokenToRevoke = !string.IsNullOrEmpty(tokenFromBody) ? tokenFromBody : tokenFromCookie;
                    AjouteDebug("Logout:tokenToRevoke=" + (string.IsNullOrEmpty(tokenToRevoke) ? "none" : "present"));
                    // A single revocation happens only when a token was found in the body or the
                    // cookie.
                    if (!string.IsNullOrEmpty(tokenToRevoke))
                    {
                        mvb.myTVTHelper.TVT.tvtEVW.RevokeRefreshToken(tokenToRevoke, "Explicit logout");
                        AjouteDebug("Revoked refresh token");
                    }

                    // Optionnel : révoquer tous les refresh tokens de l'utilisateur (si demandé)
                    if ((model?.RevokeAllSessions ?? string.IsNullOrEmpty(tokenToRevoke)) && mvb.tvtUser != null)
                    {
                        mvb.myTVTHelper.TVT.tvtEVW.RevokeAllUserRefreshTokens(mvb.tvtUser.Compteur);
                        AjouteDebug($"Revoked all refresh tokens for user: {mvb.tvtUser.email}");
                    }

                    // Supprime le cookie HttpOnly
                    AjouteDebug("Logout:here");
                    if (HttpContext.Current != null)
                    {
                        // Sending a cookie with the same name and a past expiry tells the browser
                        // to drop it. The "/" path has to match the path the cookie was issued
                        // with for the browser to replace it.
                        HttpCookie cookie = new HttpCookie("refresh_token")
                        {
                            Expires = DateTime.Now.AddDays(-1),
                            HttpOnly = true,
                            Secure = true
                        };
                        cookie.Path = "/";
                        HttpContext.Current.Response.Cookies.Add(cookie);
                    }
                    AjouteDebug("Logout:here1");
                }
                catch (Exception ex)
                {
                    AjouteDebug("Logout exception: " + ex.Message.ToString());
                }
                // This block is separate from the one above, so a failure while revoking tokens
                // does not skip clearing the session.
                try
                {
                    // Supprime explicitement le cookie de session ASP.NET
                    HttpCookie sessionCookie = HttpContext.Current.Request.Cookies[".ASPXAUTH"];
                    if (sessionCookie != null)
                    {
                        AjouteDebug("Logout cookie de session ASP.NET trouvé");
                        // The incoming forms-auth cookie is sent back with a past expiry, which
                        // removes it from the browser.
                        sessionCookie.Expires = DateTime.Now.AddDays(-1);
                        HttpContext.Current.Response.Cookies.Add(sessionCookie);
                    }
                    AjouteDebug("Logout avant abandon");
                    // Clear session
                    HttpContext.Current.Session.Abandon();
                    AjouteDebug("Logout après abandon");
                }
                catch (Exception ex)
                {
                    AjouteDebug("Logout exception: " + ex.Message.ToString());

                }
                // The response does not say whether any token was actually revoked.
                return Ok(new { message = "Successfully logged out" });
            }
        }
    }
}
