/*
 * Handles two things: order edits on database files, and importing a distributor and garage
 * hierarchy into user accounts. The two authorized endpoints check the caller's view bag and
 * parameters, build a path under the media Databases folder, run a media access check, and hand
 * the work to other helpers. The private helpers share a distribData: its distributor list, the
 * loaded user list, the reference user, and the head level, media and playlist ids. Name builders
 * turn a distributor or garage name plus its reference into an account name, and a lookup finds
 * garages by numeric reference. The creation routines copy the reference user into new accounts,
 * while ADImportCSV writes an ordered garage list into a database XML and checkAD only logs
 * missing media items. Most failures are caught and logged through AjouteDebug rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Net.Http;
using System.Web.Http;
using System.Linq;
using System.Linq.Expressions;
using DorvoMex.Models;
using DevExpress.XtraRichEdit;
using System.Threading.Tasks;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Answers with a text that starts with "error" when a check fails or an exception occurs,
        /// returns null when the media access check yields null, and otherwise returns whatever
        /// DeleteOrderAll2 produces for the resolved file.
        /// </summary>
        [HttpGet]
        [Authorize]

        public string DeleteOrderAll(string name, int masterDBId)
        {
            try
            {
                myViewBag v = getViewBag(true);
                if (v == null)
                {
                    return "error: no viewbag";
                }

                // Null, empty name or a non-positive master id are rejected before any name
                // translation or file access takes place.
                if (name == "" || name == null || masterDBId <= 0)
                {
                    return "error: invalid parameter";
                }
                // The name is translated by transString before both the access check and the path,
                // so both see the same form of the name.
                name = transString(name, false);
                AjouteDebug("DeleteOrderAll name=" + name);
                // The access check runs at level 5 on the name plus ".xml"; a null result ends the
                // call with a null response and the file is never touched.
                var err = verifyIfUserCanAccessMedia(v, name + ".xml", 5, true, null);
                if (err == null)
                    return null;
                // For name "abc" this gives mediasDir\misc\Databases\abc.xml, which then goes
                // through sanitizeFilename before use.
                string filename = mediasDir + "\\misc\\Databases\\" + name + ".xml";
                filename = sanitizeFilename(filename);
                return DeleteOrderAll2(v, filename, masterDBId);
            }
            catch (Exception ex)
            {
                // The exception message is both logged and returned to the caller after the
                // "error:" prefix.
                AjouteDebug("DeleteOrderAll Exception error:" + ex.Message);
                return "error:" + ex.Message;
            }
        }

        /// <summary>
        /// Returns an empty string when there is no view bag, no order list or an empty order list.
        /// Type 2 goes to changeOrderInSchedule; type 0 is resolved to an XML file in the Databases
        /// folder and passed to changeOrderFromTable3; any other type gets an empty string.
        /// </summary>
        [HttpPost]
        [Authorize]

        public string changeOrder3(EmployeeOrderList edl)
        {
            myViewBag v = getViewBag(true);
            if (v == null)
                return "";
            if (edl == null || edl.employeeOrders == null || edl.employeeOrders.Count == 0)
                return "";
            string name = edl.name;
            int type = edl.type;
            // Only types 0 and 2 continue; type 2 returns at once, so the name translation and
            // access check below apply only to type 0.
            switch (edl.type)
            {
                case 0: //fichier de type XXX_cc.xml
                    break;
                case 2: //program
                    return changeOrderInSchedule(edl);

                default:
                    return "";
            }

            name = transString(name, false);
            // This is the same translation, level-5 access check and path building as in
            // DeleteOrderAll; a null check result returns null.
            var err = verifyIfUserCanAccessMedia(v, name + ".xml", 5, true, null);
            if (err == null)
                return null;
            string filename = mediasDir + "\\misc\\Databases\\" + name + ".xml";
            filename = sanitizeFilename(filename);
            return changeOrderFromTable3(v, filename, name, edl);
        }
        /// <summary>
        /// Merges a garage into a distributor list keyed by refe and returns the same list it
        /// changed. When no entry has the same refe, the garage is added to the given distributor
        /// and that object is appended. Otherwise the garage goes to every existing entry with that
        /// refe and the given object is dropped. Example: the list holds refe "12" and a new object
        /// with refe "12" comes with garage G, so the list still has one entry, now holding G.
        /// </summary>
        private List<distributeur> ajouteAListeDistributeur(distributeur id, List<distributeur> devices, garage g)
        {
            // An empty list gives the same result as the branch where no entry matches: the new
            // distributor and its garage are stored.
            if (devices.Count == 0)
            {
                id.garages.Add(g);
                devices.Add(id);
            }
            else
            {
                bool cont = devices.Any(cus => cus.refe == id.refe);
                if (!cont)
                {
                    id.garages.Add(g);
                    devices.Add(id);
                }
                else
                {
                    // The loop does not stop at the first match, so every entry with the same refe
                    // receives the garage.
                    for (int i = 0; i < devices.Count; i++)
                    {
                        if (devices[i].refe == id.refe)
                        {
                            devices[i].garages.Add(g);
                        }
                    }
                }
            }
            return devices;
        }

        /// <summary>
        /// Works on the distributor at index num. It finds or creates its account, then finds or
        /// creates one sub-account per garage under it. Nothing happens when dD.userl is null or
        /// empty. An exception is logged and swallowed, so accounts added before the failure stay
        /// in place.
        /// </summary>
        private void ADImportBaseGaragesSeul(myViewBag v, distribData dD, int num)
        {
            try
            {
                if (dD.userl != null && dD.userl.Count > 0)
                {
                    distributeur d = dD.distribs[num];
                    string name1 = d.name;
                    // The fixed prefix is stripped, then dash, dot, apostrophe, space and
                    // ampersand become underscores, and refe is put in front. Example: name "A.B &
                    // C" with refe "7" gives "7_A_B___C". getDistriName builds the same result.
                    string temp = "NORRIREL ";
                    if (name1.StartsWith(temp))
                    {
                        name1 = name1.Substring(temp.Length);
                    }
                    name1 = name1.Replace('-', '_');
                    name1 = name1.Replace('.', '_');
                    name1 = name1.Replace('\'', '_');
                    name1 = name1.Replace(' ', '_');
                    name1 = name1.Replace('&', '_');
                    name1 = d.refe + "_" + name1;

                    // The candidate and each user name are lowercased before comparing, so the
                    // match ignores case.
                    string name = name1.ToLower();
                    AjouteDebug("ADImportBaseGaragesSeul name=" + name1);
                    QuaviZo.sources.TVTUser ud = null;
                    for (int i = 0; i < dD.userl.Count; i++)
                    {
                        if (dD.userl[i].Name.ToLower() == name)
                        {
                            ud = dD.userl[i];
                            break;
                        }
                    }
                    // A missing distributor account is created only when a reference user exists.
                    // The copy gets an email built from refe, the head user as Admin, and an info
                    // text naming the source user and the current time.
                    if (ud == null)
                    {
                        if (dD.refUser != null)
                        {
                            ud = dD.refUser.copyUser();
                            string email = d.refe + "_affdyn@dealer.example";
                            ud.email = email;
                            ud.Name = name1;
                            ud.Admin = dD.headUserId;
                            DateTime dt = DateTime.Now;
                            ud.info = "account created from \r\nFrom user " + dD.refUser.Name + "\r\non " + dt.ToShortDateString() + " " + dt.ToShortTimeString();
                            // A schedule sub-level is created under the head level, plus two media
                            // items: type 1 under the head media id and type 5 under the head
                            // playlist id. Their compteur values become the starting levels. When
                            // createMediaItems returns null, that starting level keeps the value
                            // copied from the reference user.
                            ud.startingLevel = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, dD.headScheduleLevelId, name1, dD.slSource.paramSL, dD.slSource.masterLevel);
                            QuaviZo.sources.MediaItems mei = v.myTVTHelper.TVT.tvtEVW.createMediaItems(dD.headMediaId, 1, 1, v.myTVTHelper.TVT.myCompanyID, "", name1,0 ,0 ,v.tvtUser.email);
                            if (mei != null)
                            {
                                ud.startingLevelVideos = mei.compteur;
                            }
                            mei = v.myTVTHelper.TVT.tvtEVW.createMediaItems(dD.headPlaylistId, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", name1, 0, 0, v.tvtUser.email);
                            if (mei != null)
                            {
                                ud.startingLevelDatabase = mei.compteur;
                            }
                            // The MD starting level is taken from the current user, not created,
                            // so the new distributor shares that folder.
                            ud.startingLevelMD = v.tvtUser.startingLevelMD; //Le dossier MD est le même que celui de l'admin
                            v.myTVTHelper.TVT.tvtEVW.TVTUserAdd(ud, v.myTVTHelper.TVT.myCompanyID);
                            // Appending to dD.userl lets later calls for the same distributor find
                            // this account instead of creating another.
                            dD.userl.Add(ud);
                        }
                        else
                        {
                            AjouteDebug("ADImportBaseGaragesSeul dD.refUser=null!");
                        }
                    }
                    if (ud != null)
                    {
                        // The user list is requested with ud.Compteur and 1 as arguments, and this
                        // result is the only place searched for existing garage accounts.
                        List<QuaviZo.sources.TVTUser > userl2 = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, ud.Compteur,1, "");
                        if (d.garages != null && d.garages.Count > 0)
                        {
                            for (int i = 0; i < d.garages.Count; i++)
                            {
                                // Garage names keep spaces and dashes; only dot, apostrophe and
                                // ampersand are replaced, as in getGarageName.
                                name1 = d.garages[i].name;
                                name1 = name1.Replace('.', '_');
                                name1 = name1.Replace('\'', '_');
                                name1 = name1.Replace('&', '_');
                                // An unparsable or zero reference leaves v1 at 0, so num1 stays
                                // empty and the name starts with a single space.
                                int v1 = 0;
                                try
                                {
                                    v1 = int.Parse(d.garages[i].refe);
                                }
                                catch
                                {

                                }
                                string num1 = "";
                                // The number is left-padded to five digits: 42 gives "00042", 1234
                                // gives "01234", and 12345 or larger is kept as is.
                                if (v1 != 0)
                                {
                                    if (v1 >= 10000)
                                    {
                                        num1 = v1.ToString();
                                    }
                                    else
                                    {
                                        if (v1 >= 1000)
                                        {
                                            num1 = "0" + v1;
                                        }
                                        else
                                        {
                                            if (v1 >= 100)
                                            {
                                                num1 = "00" + v1;
                                            }
                                            else
                                            {
                                                if (v1 >= 10)
                                                {
                                                    num1 = "000" + v1;
                                                }
                                                else
                                                {
                                                    num1 = "0000" + v1;
                                                }
                                            }
                                        }
                                    }
                                }
                                name1 = num1 + " " + name1;
                                name = name1.ToLower();
                                QuaviZo.sources.TVTUser u2 = null;
                                if (userl2 != null && userl2.Count > 0)
                                {
                                    for (int i2 = 0; i2 < userl2.Count; i2++)
                                    {
                                        if (userl2[i2].Name.ToLower() == name)
                                        {
                                            u2 = userl2[i2];
                                            break;
                                        }
                                    }
                                }
                                // A new garage account copies the reference user, takes the
                                // distributor account's Compteur as Admin and an email built from
                                // the padded number. Unlike the distributor, it gets no schedule
                                // level or media folders.
                                if (u2 == null)
                                {
                                    u2 = dD.refUser.copyUser();
                                    string email = num1 + "_affdyn@dealer.example";
                                    u2.email = email;
                                    u2.Name = name1;
                                    u2.Admin = ud.Compteur;
                                    DateTime dt = DateTime.Now;
                                    u2.info = "account created from \r\nFrom user " + ud.Name + "\r\non " + dt.ToShortDateString() + " " + dt.ToShortTimeString();
                                    v.myTVTHelper.TVT.tvtEVW.TVTUserAdd(u2, v.myTVTHelper.TVT.myCompanyID);
                                    // Adding to userl2 means a second garage with the same
                                    // resulting name in this distributor is matched rather than
                                    // created again.
                                    userl2.Add(u2);
                                }


                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("ADImportBaseGaragesSeul Exception error1:" + ex.Message);
            }
        }
        /// <summary>
        /// Builds the distributor account name. Example: name "X-Y" with refe "3" gives "3_X_Y"; a
        /// name starting with the fixed prefix loses that prefix first.
        /// </summary>
        private string getDistriName(string name, string refe)
        {
            string temp = "NORRIREL ";
            if (name.StartsWith(temp))
            {
                name = name.Substring(temp.Length);
            }
            name = name.Replace('-', '_');
            name = name.Replace('.', '_');
            name = name.Replace('\'', '_');
            name = name.Replace(' ', '_');
            name = name.Replace('&', '_');
            name = refe + "_" + name;
            return name;
        }
        /// <summary>
        /// Builds the garage account name from the padded number, a space and the cleaned name.
        /// Example: "Garage. Nord" with refe "42" gives "00042 Garage_ Nord".
        /// </summary>
        private string getGarageName(string name, string refe)
        {
            name = name.Replace('.', '_');
            name = name.Replace('\'', '_');
            name = name.Replace('&', '_');
            string num = getGarageNum(refe);
            name = num + " " + name;
            return name;
        }
        /// <summary>
        /// Returns an empty string for a reference that does not parse or parses to zero; otherwise
        /// it returns the number padded to five digits.
        /// </summary>
        private string getGarageNum(string refe)
        {
            int v = 0;
            try
            {
                v = int.Parse(refe);
            }
            catch
            {

            }
            string num = "";
            // Example: "7" gives "00007", and "0042" parses to 42 and gives "00042", so leading
            // zeros in the input don't change the result.
            if (v != 0)
            {
                if (v >= 10000)
                {
                    num = v.ToString();
                }
                else
                {
                    if (v >= 1000)
                    {
                        num = "0" + v;
                    }
                    else
                    {
                        if (v >= 100)
                        {
                            num = "00" + v;
                        }
                        else
                        {
                            if (v >= 10)
                            {
                                num = "000" + v;
                            }
                            else
                            {
                                num = "0000" + v;
                            }
                        }
                    }
                }
            }
            return num;
        }
        /// <summary>
        /// Finds a garage by comparing references as integers, so "0042" and "42" match. The first
        /// hit in distributor order, then garage order, wins. Returns null for a zero or unparsable
        /// reference, when nothing matches, or after a logged exception.
        /// </summary>
        private garage ADChercheGarageFromRefe(myViewBag v, distribData dD, string refe)
        {
            try
            {
                AjouteDebug("ADChercheGarageFromRef refe=" + refe);
                int iref = 0;
                try
                {
                    iref = int.Parse(refe);
                }
                catch
                {
                }
                // Rejecting zero here also means garages whose own reference fails to parse (which
                // stays 0) can never be returned.
                if (iref == 0)
                    return null;
                if(dD.distribs !=null && dD.distribs.Count>0)
                {
                    for(int i=0;i<dD.distribs.Count;i++)
                    {
                        distributeur d = dD.distribs[i];
                        if(d.garages!=null && d.garages.Count>0)
                        {
                            if (d.garages != null && d.garages.Count > 0)
                            {
                                for (int z = 0; z < d.garages.Count; z++)
                                {
                                    int iref1 = 0;
                                    try
                                    {
                                        iref1 = int.Parse(d.garages[z].refe);
                                    }
                                    catch
                                    {
                                    }
                                    if (iref1 == iref)
                                    {
                                        AjouteDebug("ADChercheGarageFromRef trouvé!");
                                        return d.garages[z];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                AjouteDebug("ADChercheGarageFromRef Exception error1:" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Ids is a semicolon-separated list of garage references. Each reference is resolved to a
        /// garage and its account, and each account found adds a "startingLevelDatabase,name"
        /// entry. The sorted entries, then the not-found ones, are stored Base64-encoded as the
        /// ADListOrder argument of the database XML, which is then saved. Returns "OK", or an empty
        /// string when the path or XML can't be resolved, or null after a logged exception.
        /// </summary>
        private string ADImportCSV(myViewBag v, distribData dD, int databaseId, string Ids)
        {
            try
            {
                string res = "";
                string notfound = "";
                AjouteDebug("ADImportCSV databaseId=" + databaseId+ " Ids="+Ids);
                // The database item id is turned into its relative path under Databases; an empty
                // result stops the import before any file is read.
                string rootName = getFullMediaItemName1(v, databaseId, "");
                if(rootName==null || rootName=="")
                {
                    AjouteDebug("ADImportCSV rootname emty for id=" + databaseId);
                    return "";
                }    
                string origName = mediasDir + "\\misc\\Databases\\" + rootName;
                origName = origName.TrimEnd('\\');
                AjouteDebug("ADImportCSV origName=" + origName + " rootName="+rootName);
                QuaviZo.sources.myXML xml = new QuaviZo.sources.myXML();
                xml = xml.loadMyXML(origName);
                // An XML that fails to load or has fewer than two fields is treated as unusable,
                // and an empty string is returned.
                if (xml == null || xml.fields == null || xml.fields.Count < 2)
                {
                    AjouteDebug("ADImportCSV cannot load masterdb.xml");
                    return ""; //error
                }
                List<QuaviZo.sources.TVTUser> l=v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, 0, 0, "");
                if (l != null && l.Count > 0)
                {
                    AjouteDebug("ADImportCSV Count mil full=" + l.Count);
                }

                List<garageList> listOrder = new List<garageList>();
                // Split leaves empty pieces for ";;" or a trailing ";", and these are skipped by
                // the check on the next lines. A lone space is skipped too, but other padding
                // around a reference is not trimmed.
                List<string> ids = Ids.Split(';').ToList();
                if(ids!=null && ids.Count > 0)
                {
                    for(int i=0;i<ids.Count;i++)
                    {
                        if (ids[i] != "" && ids[i]!=" ")
                        {
                            garage g = ADChercheGarageFromRefe(v, dD, ids[i]);
                            if(g!=null)
                            {
                                string name = getGarageName(g.name,g.refe);
                                AjouteDebug("ADImportCSV found garage for " + ids[i] + " name=" + name);
                                if(l!=null)
                                {
                                    bool b = false;
                                    for(int z=0;z<l.Count;z++)
                                    {
                                        // This comparison is exact and case-sensitive, unlike the
                                        // lowercased comparisons in the creation routines.
                                        if(l[z].Name==name)
                                        {
                                            l[z].putArgument();
                                            // Example: startingLevelDatabase 315 for "00042
                                            // Garage_ Nord" gives the entry "315,00042 Garage_
                                            // Nord".
                                            string refe = l[z].startingLevelDatabase + "," + name;
                                            garageList gl = new garageList();
                                            gl.name = refe;
                                            // Leading zeros are trimmed before parsing; if parsing
                                            // fails, gl.refe keeps its default value and the entry
                                            // is still added.
                                            refe = g.refe.TrimStart('0');
                                            try
                                            {
                                                gl.refe = int.Parse(refe);
                                            }
                                            catch
                                            {

                                            }
                                            listOrder.Add(gl);
                                            b = true;
                                            break;
                                        }
                                    }
                                    // A garage that resolved but has no matching account becomes
                                    // "0,(not found) name", kept in input order after the sorted
                                    // entries.
                                    if(!b)
                                    {
                                        AjouteDebug("ADImportCSV pas trouvé mi");
                                        if (notfound != "")
                                            notfound += ";";
                                        notfound += "0,(not found) "+name;
                                    }
                                }
                            }
                            else
                            {
                                AjouteDebug("ADImportCSV cannot find garage for " + ids[i]);
                            }    
                        }

                    }
                    // Sort uses garageList's default comparison. Example: found "315,A" and
                    // "200,B" plus missing C join as "...;...;0,(not found) C".
                    if (listOrder.Count > 0)
                    {
                        listOrder.Sort();
                        for (int i = 0; i < listOrder.Count; i++)
                        {
                            if (res != "")
                                res += ";";
                            res += listOrder[i].name;
                        }
                    }
                    if (notfound != "")
                    {
                        if (res != "")
                            res += ";";
                        res += notfound;
                    }
                    AjouteDebug("ADImportCSV res=" + res);

                    // The joined list is stored as Base64 of its UTF-8 bytes, so any reader of
                    // ADListOrder has to decode it the same way.
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(res);
                    res = Convert.ToBase64String(bytes);
                    AjouteDebug("ADImportCSV res après=" + res);

                    // The argument is replaced and the file saved even when the list is empty, so
                    // an import with no matches clears the stored order.
                    xml.specialTypeParameter = xml.remplaceArgument(xml.specialTypeParameter, (int)Constant.ArgumentGroupSpecialDatasParameterType.ADListOrder, res);
                    AjouteDebug("ADImportCSV xml.specialTypeParameter= " + xml.specialTypeParameter);
                    xml.saveMyXML(origName, false, false);

                }
                AjouteDebug("ADImportCSV res=" + res);
                return "OK";
            }
            catch (Exception ex)
            {
                AjouteDebug("ADImportCSV Exception error1:" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Looks up a distributor by case-insensitive full name and returns its existing account if
        /// one is found. Otherwise it creates a full account: a hashed generated password, schedule
        /// level, videos and database folders, a "_Modeles" folder and an "_Emergency" folder
        /// holding a copy of the default master database. It then produces a PDF from a Word
        /// template and mails the credentials. Returns null when the name is unknown, when there is
        /// no reference user, when the default XML fails to load, or after a logged exception.
        /// </summary>
        private async Task<QuaviZo.sources.TVTUser> ADCreateDistributor(myViewBag v, distribData dD, string name)
        {
            try
            {
                // -1 marks "not found"; the search stops at the first distributor whose lowercased
                // name equals the lowercased input.
                int num = -1;
                string name1 = name.ToLower();
                for (int i = 0; i < dD.distribs.Count; i++)
                {
                    AjouteDebug("ADCreateDistributor compare name=" + name1 + " avec " + dD.distribs[i].name.ToLower());
                    if (dD.distribs[i].name.ToLower() == name1)
                    {
                        num = i;
                        break;
                    }
                }
                if (num == -1)
                {
                    AjouteDebug("ADCreateDistributor cannot find name=" + name + " in distrib list");
                    return null;
                }
                // From here on, the account name is built from the stored distributor name, not
                // the caller's text, using the same rules as getDistriName.
                distributeur d = dD.distribs[num];
                name = d.name;
                string temp = "NORRIREL ";
                if (name.StartsWith(temp))
                {
                    name = name.Substring(temp.Length);
                }
                name = name.Replace('-', '_');
                name = name.Replace('.', '_');
                name = name.Replace('\'', '_');
                name = name.Replace(' ', '_');
                name = name.Replace('&', '_');
                name = d.refe + "_" + name;
                name1 = name.ToLower();
                AjouteDebug("ADCreateDistributor name=" + name);
                QuaviZo.sources.TVTUser ud = null;
                if (dD.userl != null && dD.userl.Count > 0)
                {
                    for (int i = 0; i < dD.userl.Count; i++)
                    {
                        if (dD.userl[i].Name.ToLower() == name1)
                        {
                            ud = dD.userl[i];
                            break;
                        }
                    }
                }
                if (ud == null)
                {
                    if (dD.refUser != null)
                    {
                        ud = dD.refUser.copyUser();
                        // putArgument is called on the copy before its fields are changed, and
                        // faitArgument is called just before TVTUserAdd.
                        ud.putArgument();
                        string email = d.refe + "_affdyn@dealer.example";
                        ud.email = email;
                        ud.Name = name;
                        ud.Admin = dD.headUserId;
                        // The plain password stays in a local for the PDF and the mail, while only
                        // its hash goes into Password.
                        string password = v.myTVTHelper.generatePassword();
                        ud.info = ",webaccess_info:password=" + password;
                        ud.Password = v.myTVTHelper.passwordHash(password);
                        DateTime dt = DateTime.Now;
                        ud.info = "account created from \r\nFrom user " + dD.refUser.Name + "\r\non " + dt.ToShortDateString() + " " + dt.ToShortTimeString();
                        ud.startingLevel = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, dD.headScheduleLevelId, name, dD.slSource.paramSL, dD.slSource.masterLevel);
                        QuaviZo.sources.MediaItems mei = v.myTVTHelper.TVT.tvtEVW.createMediaItems(dD.headMediaId, 1, 1, v.myTVTHelper.TVT.myCompanyID, "", name, 0, 0, v.tvtUser.email);
                        if (mei != null)
                        {
                            ud.startingLevelVideos = mei.compteur;
                        }
                        mei = v.myTVTHelper.TVT.tvtEVW.createMediaItems(dD.headPlaylistId, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", name, 0, 0, v.tvtUser.email);
                        if (mei != null)
                        {
                            ud.startingLevelDatabase = mei.compteur;
                        }
                        //Prepare dossier des modèles par defaut
                        int newID1 = v.myTVTHelper.createMediaItemsDirectory(ud.startingLevelDatabase, 5, "_Modeles", true);
                        ud.startingLevelMD = newID1;

                        string orig = mediasDir + "\\misc\\Databases\\_default\\masterdb.xml";
                        QuaviZo.sources.myXML xml = new QuaviZo.sources.myXML();
                        xml = xml.loadMyXML(orig);
                        // This return happens before TVTUserAdd, so the account is neither stored
                        // nor added to dD.userl, although the level and folders above already
                        // exist.
                        if (xml == null || xml.fields == null || xml.fields.Count < 2)
                        {
                            AjouteDebug("createPlaylistFromUser cannot load masterdb.xml");
                            return null; //error
                        }
                        newID1 = v.myTVTHelper.createMediaItemsDirectory(ud.startingLevelDatabase, 5, "_Emergency", true);
                        // A "masterDb.xml" media item is created inside "_Emergency". Its folder
                        // tree is created on disk first, then the default master database is saved
                        // to that path.
                        QuaviZo.sources.MediaItems newMei = v.myTVTHelper.TVT.tvtEVW.createMediaItems(newID1, 5, 0, v.myTVTHelper.TVT.myCompanyID, "", "masterDb.xml", 0, 0, v.tvtUser.email);
                        if (newMei != null)
                        {
                            string rootName1 = getFullMediaItemName1(v, newMei.compteur, "");
                            string destName = mediasDir + @"\misc\Databases\" + rootName1;
                            destName = destName.TrimEnd('\\');
                            AjouteDebug("createPlaylistFromUser emergency databaseName=" + destName + " rootName=" + rootName1);
                            creeTousDirectory(destName);

                            #region xmlsaveparam
                            xml.saveMyXML(destName, false, false);
                            // A save error is only logged; account creation continues.
                            if (xml.error != "")
                            {
                                AjouteDebug("!!!! saveMyXMLP2 for " + destName + " Error=" + xml.error);
                            }
                            #endregion
                            // webAccessS7 gets the emergency folder's relative path without a
                            // trailing backslash, and webAccessS7i gets its id; both are set only
                            // when the media item was created.
                            rootName1 = getFullMediaItemName1(v, newID1, "");
                            ud.webAccessS7 = rootName1.TrimEnd('\\');
                            ud.webAccessS7i = newID1;
                        }


                        ud.faitArgument();
                        v.myTVTHelper.TVT.tvtEVW.TVTUserAdd(ud, v.myTVTHelper.TVT.myCompanyID);
                        dD.userl.Add(ud);
                        AjouteDebug("ADCreateDistributor new user name=" + ud.Name + " id=" + ud.Compteur);
                        //env mail
                        QuaviZo.sources.configuration myC = System.Web.HttpContext.Current.Application["Configuration"] as QuaviZo.sources.configuration;
                        string rootDir = myC.applicationDir;

                        string WordFilename = rootDir + @"\Accès TVTools Distributeur.docx";
                        string PdfFilenameSave = rootDir + @"\Accès TVTools Distributeur.pdf";
                        using (RichEditDocumentServer srv = new RichEditDocumentServer())
                        {
                            AjouteDebug("ADCreateGarageGenerePDF B1 " + WordFilename);
                            // If the template fails to load, no PDF or mail is produced, but the
                            // account has already been added.
                            bool res = srv.LoadDocument(WordFilename, DevExpress.XtraRichEdit.DocumentFormat.OpenXml);
                            if (res)
                            {
                                // The placeholders receive the distributor name, its reference,
                                // the login email and the plain password.
                                richEditDocumentServerReplace(srv, "#NAME", d.name);
                                richEditDocumentServerReplace(srv, "#NUM", d.refe);
                                richEditDocumentServerReplace(srv, "#LOGIN", email);
                                richEditDocumentServerReplace(srv, "#PASSWORD", password);
                                DevExpress.XtraPrinting.PdfExportOptions pdfOptions = new DevExpress.XtraPrinting.PdfExportOptions();
                                pdfOptions.DocumentOptions.Author = "TVTools - Dorrera 2024";
                                pdfOptions.DocumentOptions.Title = "Accès TVTools pour Distributeur AD";
                                pdfOptions.Compressed = false;
                                pdfOptions.ImageQuality = DevExpress.XtraPrinting.PdfJpegImageQuality.Highest;
                                try
                                {
                                    System.IO.File.Delete(PdfFilenameSave);
                                }
                                catch
                                {
                                }
                                using (System.IO.FileStream pdfFileStream = new System.IO.FileStream(PdfFilenameSave, System.IO.FileMode.Create))
                                {
                                    srv.ExportToPdf(pdfFileStream, pdfOptions);
                                }
                                string subject = "Création de Distributeur AD";
                                string body = "Bonjour,<br/><br/>";
                                body += "Création du Distributeur: " + d.name + "<br/>";
                                body += "Référence: " + d.refe + "<br/><br/>";
                                body += "Login: " + email + "<br/>";
                                body += "Password: " + password + "<br/>";
                                body += "<br/>";
                                body += "Message généré par cloud TVTools" + "<br/>";
                                // The mail to two fixed recipients carries the PDF as attachment.
                                // An exception here reaches the outer catch, so the method returns
                                // null even though the account was already added.
                                await mySendMail(v.myTVTHelper.TVToolsOptionsDir, "notify1@mail.example" + ";" + "notify2@mail.example", subject, body, PdfFilenameSave, "", false);
                            }
                        }

                    }
                    else
                    {
                        AjouteDebug("ADCreateDistributor dD.refUser=null!");
                    }
                }
                return ud;
            }
            catch (Exception ex)
            {
                AjouteDebug("ADCreateDistributor Exception error1:" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Loads the distributor data for the cloud name, then walks every schedule level. For each
        /// level at distributor depth under the fixed distributors path, it logs when no playlist
        /// media item and when no level media item has the same name, ignoring case. It only writes
        /// log lines and changes no data; it stops early when no schedule levels are returned.
        /// </summary>
        private void checkAD(myViewBag v)
        {
            string name = getNomCloud(v);
            distribData dD = ADGetDatasFromExcel(v, name, true);
            if (dD != null)
            {
                Dictionary<int, QuaviZo.sources.ScheduleLevels> scheduleLevelDicoAll = v.myTVTHelper.getScheduleLevels(v.tvtUser, true);
                if (scheduleLevelDicoAll == null || scheduleLevelDicoAll.Count == 0)
                {
                    return;
                }
                Dictionary<int, QuaviZo.sources.MediaItems> mediaDico =  v.myTVTHelper.getMedias(null);
                foreach (int i in scheduleLevelDicoAll.Keys)
                {
                    string fullName = scheduleLevelDicoAll[i].fullName.ToLower();
                    if (fullName.StartsWith("obnotec\\ad\\distributeurs\\"))
                    {
                        //est bien un sous-compte de ad\distributeurs
                        char cToCount = '\\';
                        // The lowercased prefix holds three backslashes, so a count of four means
                        // one more separator below it. Example: "obnotec\ad\distributeurs\a\b"
                        // counts four.
                        int count = fullName.Count(f => f == cToCount);
                        if (count == 4) //dossier niveau distributeur
                        {
                            //rechercher MediaItems playlist du meme nom
                            bool tr = false;
                            foreach (int i1 in mediaDico.Keys)
                            {
                                if (mediaDico[i1].type == (int)Constant.MediaItemType.Playlist && mediaDico[i1].name.ToLower() == scheduleLevelDicoAll[i].name.ToLower())
                                {
                                    tr = true;
                                    break;
                                }
                            }
                            if (!tr)
                            {
                                AjouteDebug("pas trouvé playlist pour " + scheduleLevelDicoAll[i].fullName);
                            }
                            // The flag is reset so the level media item search starts fresh and
                            // doesn't inherit the playlist result.
                            tr = false;
                            foreach (int i2 in mediaDico.Keys)
                            {
                                if (mediaDico[i2].type == (int)Constant.MediaItemType.Level && mediaDico[i2].name.ToLower() == scheduleLevelDicoAll[i].name.ToLower())
                                {
                                    tr = true;
                                    break;
                                }
                            }
                            if (!tr)
                            {
                                AjouteDebug("pas trouvé media level pour " + scheduleLevelDicoAll[i].fullName);
                            }

                        }
                    }
 
                }

            }
        }


    }

}
