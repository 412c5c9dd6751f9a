/*
 * Decides whether the current user may read or write a video or database media path, and walks a
 * media item's parent chain by looking up each item's level id in turn. verifyIfUserCanAccessMedia
 * first applies rights bits and fixed path prefixes. It then builds a list of authorized directory
 * ids, each with a write flag, and resolves the path one segment at a time from the root; access
 * is granted as soon as a resolved item is in that list. A non-null list means allowed and null
 * means denied. getMapBoxMap uses that check as a gate before it loads a stored parameter file,
 * downloads a map image and returns a public URL for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Mail;
using System.Security.Cryptography;
using DorvoMex.Models;
using System.IO;
using System.Data.SqlServerCe;
using System.Web.Security;
using QuaviZo.sources;
using Google.Authenticator;
using QuaviZo.Helper;
using System.Data.SqlClient;
using DevExpress.Spreadsheet;
using DevExpress.XtraPrinting;
using System.Data.OleDb;
using System.Globalization;
using Chilkat;
using System.Drawing.Imaging;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Http;
using Google.Apis.Discovery;
using Google.Apis.Services;
using static Google.Apis.Calendar.v3.CalendarListResource;
using Microsoft.Win32;
using System.Web.UI;


namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns an empty list for prefix shortcuts, a list holding mis when mis matches, or the
        /// items walked before the first authorized ancestor; returns null when access is denied or
        /// an exception occurs. Type 0 is videos and the database media types share one case. Any
        /// other type leaves breturn false, so the method ends in null unless the mis check grants
        /// access.
        /// </summary>
        List<MediaItems> verifyIfUserCanAccessMedia(myViewBag v, string name, int type = 0, bool modeWrite = false, MediaItems mis = null, bool admin = false)
        {
            // Trimming the trailing backslash stops the split below from producing an empty last
            // segment, e.g. "GD\x\" becomes "GD\x". Prefix tests such as "_default\\" still need a
            // separator after the first segment, so a bare "_default" does not match them.
            name = name.TrimEnd('\\');

            //si mis !=null verifi si le mis ou ses parents sont ds la liste des authorizésdirectoryid
            //sinon retourne NULL si pas authorisé sinon retourne a.add mediasItems mis trouvé

            List<MediaItems> a = new List<MediaItems>();
            // Each userDir pairs a directory id with whether writing is allowed under it; the walk
            // below compares resolved item ids against this list.
            List<userDir> authorizeDirs = new List<userDir>();
            // Base index into the rights array for the restriction-directory slots read in each
            // case.
            int rang = 0;
            try
            {
                // The helper is created once and stored on v so later calls reuse it; if none can
                // be obtained, access is denied.
                if (v.myTELREVEXHelper == null)
                {
                    v.myTELREVEXHelper = getDatabaseHelper();
                    if (v.myTELREVEXHelper == null) return null;
                }

                bool b = false;
                // mode selects the media tree for the SQL lookups, 1 for videos and 5 for
                // databases; breturn becomes true only after a case has finished building
                // authorizeDirs.
                int mode = 0;
                int startingLevel = 0;
                bool breturn = false;
                int niveau = 0;
                switch (type)
                {
                    //VIDEOS
                    case 0:
                        // Bit 20 of webAccessRights must be set for any video access at all.
                        b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 20);
                        if (!b) return null;


                        // Bit 21 makes video access read-only, so every write request is denied
                        // here, before any prefix rule runs.
                        b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 21);
                        if (b)
                        {
                            if (modeWrite) return null; //access a lecture seule
                        }

                        b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 1);


                        // Reads of this shared folder are always granted with an empty list.
                        // Writes are granted only when the user's startingLevelVideos equals the
                        // folder's own id, that is, when the user's root is that folder.
                        if (name.StartsWith("_default\\", StringComparison.OrdinalIgnoreCase))
                        {
                            if (modeWrite)
                            {
                                niveau = getIDFromName(v, @"videos\_default");
                                if (v.telrevexUser.startingLevelVideos != niveau)
                                {
                                    return null;
                                }
                            }
                            return a;//maintenant en lecture seule
                        }
                        if (name.StartsWith("_users\\", StringComparison.OrdinalIgnoreCase))
                        {
                            // The user's own subfolder, named by Compteur, can be written without
                            // the root check. Appending "\\" to name lets "_users\42" itself match
                            // "_users\42\" while "_users\420" does not. Example: Compteur 42 and
                            // name "_users\42\clip" skips the check and returns the empty list.
                            if (modeWrite && !(name + "\\").StartsWith(@"_users\" + v.telrevexUser.Compteur + @"\", StringComparison.OrdinalIgnoreCase))
                            {
                                niveau = getIDFromName(v, @"videos\_users");
                                if (v.telrevexUser.startingLevelVideos != niveau)
                                {
                                    return null;
                                }
                            }
                            return a;//maintenant en lecture seule
                        }
                        // Same rule as _default: reads are granted directly, and writes need the
                        // user's video root to be this folder.
                        if (name.StartsWith(@"EVAL\", StringComparison.OrdinalIgnoreCase))
                        {
                            if (modeWrite)
                            {
                                niveau = getIDFromName(v, @"videos\Eval");
                                if (v.telrevexUser.startingLevelVideos != niveau)
                                {
                                    return null;
                                }
                            }
                            return a;//maintenant en lecture seule
                        }
                        // Same rule again for the DEMO folder.
                        if (name.StartsWith(@"DEMO\", StringComparison.OrdinalIgnoreCase))
                        {
                            if (modeWrite)
                            {
                                niveau = getIDFromName(v, @"videos\DEMO");
                                if (v.telrevexUser.startingLevelVideos != niveau)
                                {
                                    return null;
                                }
                            }
                            return a;//maintenant en lecture seule
                        }
                        // Inside GD, only the named library subtree gets the read shortcut; other
                        // GD paths, and writes, go on to the general directory check.
                        if (name.StartsWith(@"GD\", StringComparison.OrdinalIgnoreCase))
                        {
                            if (name.StartsWith(@"GD\MEDIATHEQUE ZENBETEC", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!modeWrite) return a;
                            }
                        }
                        // Reads are granted outright; writes fall through to the directory check.
                        if (name.StartsWith(@"Dalletor\", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!modeWrite) return a;
                        }

                        mode = 1;
                        startingLevel = v.telrevexUser.startingLevelVideos;
                        // A zero starting level means the user has no video root, so nothing
                        // outside the shortcuts above is reachable.
                        if (startingLevel == 0) return null;// cas d'une personne sans autorisation...

                        string _mediasURL = mediasURL.ToLower();
                        // These extra prefix rules apply only when the media URL contains this
                        // host and the starting level is not one of the two listed ids; otherwise
                        // such paths go through the general check.
                        if (_mediasURL.Contains("norvanix.braralin.eu") && startingLevel != 55459 && startingLevel != 422989)
                        {
                            if (name.StartsWith(@"NORVANIX\000 - NORVANIX_National", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!modeWrite) return a;
                            }


                            // For the admin documents folder, the three listed addresses may read
                            // it. Anyone else may read only its _docs subfolder, and only when
                            // rights entry 41 is nonzero. Writes and every other case return null
                            // and never reach the general check.
                            if (name.StartsWith(@"NORVANIX\_docs_admin", StringComparison.OrdinalIgnoreCase))
                            {
                                if ((v.telrevexUser.email.ToLower() == "norvanix@braralin.eu") || (v.telrevexUser.email.ToLower() == "ikeaj@braralin.eu") || (v.telrevexUser.email.ToLower() == "ikead@braralin.eu"))
                                {
                                    if (!modeWrite) return a;
                                }
                                else
                                {
                                    if (v.telrevexUser.R.rights[41] != 0)
                                    {
                                        if (name.StartsWith(@"NORVANIX\_docs_admin\_docs", StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (!modeWrite) return a;
                                        }
                                    }
                                }

                                return null;
                            }
                            if (name.StartsWith(@"NORVANIX-DANEMARK\IKEADM__National", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!modeWrite) return a;
                            }
                        }

                        // The starting level is the first authorized directory and is always
                        // writable.
                        userDir us = new userDir();
                        us.id = startingLevel;
                        us.writeAccess = true;
                        authorizeDirs.Add(us);
                        rang = 480;
                        // With i = 0, 2, 4, 6, 8 this reads rights[480], [482], [484], [486] and
                        // [488]; the odd slots are skipped, and a zero slot means the slot is
                        // unused.
                        for (int i = 0; i < 10; i += 2)//niveaux de répertoires de restriction
                        {
                            int id = v.telrevexUser.R.rights[rang + i];
                            if (id != 0)
                            {
                                us = new userDir();
                                us.id = id;
                                us.writeAccess = false;

                                // The entry defaults to read-only; the item's flags and per-user
                                // rights below may change that.
                                MediaItems mj = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                                if (mj != null)
                                {
                                    mj.putArgument();
                                    // Bit 4096 of var1, which putArgument fills, grants write on
                                    // this directory. Any matching per-user entry below then
                                    // overrides it.
                                    if ((mj.var1 & 4096) == 4096)
                                    {
                                        us.writeAccess = true;
                                    }
                                    if (mj._slRightL != null && mj._slRightL.Count > 0)
                                    {
                                        // The id matched against _userID is familyCounter when it
                                        // is nonzero, otherwise Compteur. A matching entry with
                                        // _right 0 gives write and any other value gives read;
                                        // when several entries match, the last one wins.
                                        int famId = v.telrevexUser.Compteur; //id egal à COMPTEUR pour mediaitemright._userID
                                        if (v.telrevexUser.familyCounter != 0) famId = v.telrevexUser.familyCounter;
                                        for (int k = 0; k < mj._slRightL.Count; k++)
                                        {
                                            if (mj._slRightL[k]._userID == famId)
                                            {
                                                if (mj._slRightL[k]._right == 0) us.writeAccess = true;
                                                else us.writeAccess = false;
                                            }

                                        }
                                    }
                                }

                                // The directory is added even when its item lookup returned null,
                                // and it then stays read-only.
                                authorizeDirs.Add(us);
                            }
                        }
                        // Up to three inherited directories are added as read-only; a zero value
                        // means none.
                        if (v.telrevexUser.authorizeMediasDirectoryId1Herited != 0)
                        {
                            us = new userDir();
                            us.id = v.telrevexUser.authorizeMediasDirectoryId1Herited;
                            us.writeAccess = false;
                            authorizeDirs.Add(us);
                        }
                        if (v.telrevexUser.authorizeMediasDirectoryId2Herited != 0)
                        {
                            us = new userDir();
                            us.id = v.telrevexUser.authorizeMediasDirectoryId2Herited;
                            us.writeAccess = false;
                            authorizeDirs.Add(us);
                        }
                        if (v.telrevexUser.authorizeMediasDirectoryId3Herited != 0)
                        {
                            us = new userDir();
                            us.id = v.telrevexUser.authorizeMediasDirectoryId3Herited;
                            us.writeAccess = false;
                            authorizeDirs.Add(us);
                        }

                        breturn = true;

                        break;

                    //Database
                    case (int)mediaType.database:
                    case (int)mediaType.databaseTemplate:
                    case (int)mediaType.databaseInternal:
                    case (int)mediaType.databaseOneELine:
                    case (int)mediaType.databaseThin:

                        // Admin access requires the low four bits of webAccessval1 to be 0 or 1.
                        // For example, 0x15 & 15 = 5, so the request is denied and logged.
                        if (admin == true)
                        {
                            if ((v.telrevexUser.webAccessval1 & 15) != 1 && (v.telrevexUser.webAccessval1 & 15) != 0)
                            {
                                AjouteDebug("verifyIfUserCanAccessMedia user cannot get admin access to database for user " + v.telrevexUser.email);
                                return null;
                            }
                        }
                        // Bit 1 of webAccessRights is required for any database access.
                        b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 1);
                        if (!b)
                        {
                            AjouteDebug("verifyIfUserCanAccessMedia user cannot access database for user " + v.telrevexUser.email);
                            return null;
                        }


                        // Same rule as the video _default folder, but compared against
                        // startingLevelDatabase.
                        if (name.StartsWith("_default\\", StringComparison.OrdinalIgnoreCase))
                        {
                            if (modeWrite)
                            {
                                niveau = getIDFromName(v, @"databases\_default");
                                if (v.telrevexUser.startingLevelDatabase != niveau)
                                {
                                    return null;
                                }
                            }
                            return a;//maintenant en lecture seule
                        }

                        // These tests use Contains, so the marker can appear anywhere in the path,
                        // and ToLower makes them case-insensitive. Reads are granted with an empty
                        // list; writes fall through to the restriction checks.
                        if (name.ToLower().Contains("_rubriques"))
                        {
                            if (!modeWrite)
                                return a; //lecture seule pour rubriques
                        }

                        if (name.ToLower().Contains("DIFFUSIONS_BURALISTES".ToLower()))
                        {
                            if (!modeWrite)
                                return a; //lecture seule
                        }

                        if (name.ToLower().Contains("Diffusions_Automatiques".ToLower()))
                        {
                            if (!modeWrite)
                                return a; //lecture seule
                        }

                        if (name.ToLower().Contains("_misc\\offdays\\"))
                        {
                            if (!modeWrite)
                                return a; //lecture seule
                        }

                        if (name.ToLower().Contains("_modeles\\"))
                        {
                            if (!modeWrite)
                                return a; //lecture seule
                        }

                        //gestion des restrictions
                        if ((v.telrevexUser.webAccessval1 & 15) == 5)//READ
                        {
                            // When the low bits of webAccessval1 are 5, bit 19 is needed for any
                            // access. The next test, for value 4, requires bit 19 only for writes.
                            b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 19);
                            if (!b) return null;
                        }

                        // The non-short-circuit & evaluates both operands but gives the same truth
                        // value as &&.
                        if (((v.telrevexUser.webAccessval1 & 15) == 4) & (modeWrite))//WRITE
                        {
                            b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 19);
                            if (!b) return null;
                        }

                        mode = 5;
                        startingLevel = v.telrevexUser.startingLevelDatabase;
                        // Zero means the user has no database root, so the request is denied.
                        if (startingLevel == 0) return null;// cas d'une personne sans autorisation...

                        userDir us12 = new userDir();
                        us12.id = startingLevel;
                        us12.writeAccess = true;
                        authorizeDirs.Add(us12);

                        // startingLevelMD, when set, is a second writable root next to the
                        // database starting level.
                        if (v.telrevexUser.startingLevelMD != 0)
                        {
                            us12 = new userDir();
                            us12.id = v.telrevexUser.startingLevelMD;
                            us12.writeAccess = true;
                            authorizeDirs.Add(us12);
                        }


                        rang = 520;
                        // With i = 0, 2, 4 this reads rights[520], [522] and [524] as writable
                        // directories.
                        for (int i = 0; i < 5; i += 2)//niveaux de répertoires de restriction en ecriture
                        {
                            int id = v.telrevexUser.R.rights[rang + i];
                            if (id != 0)
                            {
                                us12 = new userDir();
                                us12.id = id;
                                us12.writeAccess = true;
                                authorizeDirs.Add(us12);
                            }
                        }
                        rang = 525;
                        // This reads rights[525], [527] and [529] as read-only directories.
                        for (int i = 0; i < 5; i += 2)//niveaux de répertoires de restriction
                        {
                            int id = v.telrevexUser.R.rights[rang + i];
                            if (id != 0)
                            {
                                us12 = new userDir();
                                us12.id = id;
                                us12.writeAccess = false;
                                authorizeDirs.Add(us12);
                            }
                        }

                        //acces d'urgence
                        if (v.databaseEmergencyId != 0)
                        {
                            // The emergency directory id carried on v is added as writable.
                            us12 = new userDir();
                            us12.id = v.databaseEmergencyId;
                            us12.writeAccess = true;
                            authorizeDirs.Add(us12);
                        }


                        breturn = true;
                        break;
                }

                // Fast path: when the caller passes an item already resolved and its compteur is
                // authorized for the requested mode, a list holding just that item is returned and
                // the path walk is skipped.
                if (mis != null)
                {
                    if (isIDInUserDirs(authorizeDirs, mis.compteur, modeWrite) == true)
                    {
                        a.Add(mis);
                        return a;
                    }
                }

                // Only the two handled cases set breturn, so any other type is denied here.
                if (!breturn) return null;

                // The root item id for this company and mode is the parent of the first path
                // segment; zero means there is no tree to walk.
                int racineIndentFromClient = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getRootMediaItemIDSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mode);
                if (racineIndentFromClient == 0) return null;

                List<string> liste = name.Split('\\').ToList();
                // When the name contains any forward slash, the split is redone on '/' alone, so
                // "a/b\c" yields "a" and "b\c".
                if (name.Contains('/')) liste = name.Split('/').ToList();

                // Each segment is looked up as a child of the previous item, and a missing segment
                // denies access. The first authorized item returns the items collected before it.
                // For "X\Y\Z" with Y authorized, the result holds only X; if X itself is
                // authorized, the result is empty.
                for (int i = 0; i < liste.Count; i++)
                {
                    MediaItems mja = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL(liste[i], racineIndentFromClient, mode, false);
                    if (mja == null)
                    {
                        return null;
                    }

                    racineIndentFromClient = mja.compteur;

                    if (isIDInUserDirs(authorizeDirs, mja.compteur, modeWrite) == true)
                    {
                        return a;
                    }

                    a.Add(mja);
                }

                //si de la database on test la lecture dans un misc database propriete
                if (mode == 5 && !modeWrite)
                {
                    // For database reads that found no authorized ancestor, a properties file
                    // under mediasDir\misc\Databases with the same relative name can still grant
                    // read. It needs at least two fields and the publicRead flag, and the result
                    // then holds every walked item.
                    string misc = mediasDir + @"\misc\Databases\" + name;
                    if (File.Exists(misc))
                    {
                        myXML fm = new myXML();
                        fm = fm.loadMyXML(misc);
                        if (fm != null && fm.fields != null && fm.fields.Count >= 2)
                        {
                            if ((fm.flag1 & (int)myXML.Flag1Mode.publicRead) != 0)
                            {
                                return a;
                            }
                        }
                    }
                }
                // The walk finished without reaching any authorized directory.
                return null;
            }
            catch (Exception err)
            {
                // Any exception is logged and the method denies access by returning null.
                AjouteDebug("verifyIfUserCanAccessMedia Exception error:" + err.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Builds a comma-separated list of ids from dirID up to the root by recursing on each
        /// item's level until level is 0. Example: item 7 with level 3, and item 3 with level 0,
        /// starting from "" gives "7,3". A missing item is logged and the ids gathered so far are
        /// returned.
        /// </summary>
        string getParents1(myViewBag v, int dirID, string res)
        {
            MediaItems a = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dirID);
            if (a == null)
            {
                AjouteDebug("getParents mi=null! for dirId=" + dirID);
            }
            else
            {
                if (res != "") res += ",";
                res += a.compteur.ToString();
                if (a.level != 0)
                {
                    res = getParents1(v, a.level, res);
                }
            }
            return res;
        }
        /// <summary>
        /// Returns true at the first item, starting at dirID and moving up the level chain, that
        /// carries the requested flag: type 1 checks var1 bit 131072, type 2 checks var1 bit
        /// 262144, and type 3 checks var5 bit 0x20. An unknown type only walks up and returns
        /// false. A missing item also returns false, and putArgument must run before the flags are
        /// read.
        /// </summary>
        bool chercherPropertyParent(myViewBag v, int propertyType, int dirID)
        {
            MediaItems a = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dirID);
            if (a == null)
            {
                return false;
            }
            else
            {
                a.putArgument();
                switch (propertyType)
                {
                    case 1: // gps
                        if ((a.var1 & 131072) == 131072)
                            return true;
                        break;
                    case 2: //calendar
                        if ((a.var1 & 262144) == 262144)
                            return true;
                        break;
                    case 3: //ar
                        if ((a.var5 & 0x20) == 0x20)
                            return true;
                        break;

                }
                if (a.level != 0)
                {
                    return chercherPropertyParent(v, propertyType, a.level);
                }
                else
                    return false;
            }

        }

        /// <summary>
        /// Passes straight through to the helper's method of the same name; the other code here
        /// expects a backslash-separated path relative to the media tree.
        /// </summary>
        string getFullMediaItemName1(myViewBag v, int dirID, string file = "")
        {
            return v.myTELREVEXHelper.getFullMediaItemName1(dirID, file);
        }

        /// <summary>
        /// Sets lastModified on dirID and then on each ancestor, saving each item as it goes. It
        /// stops and logs at the first item that is missing or is not dirType 1 and type 1. An
        /// exception is logged, and ancestors already saved keep the new date.
        /// </summary>
        void updateLastModifiedDateForDirectory(myViewBag v, int dirID, DateTime newDate, bool legal)
        {
            try
            {
                AjouteDebug("updateLastModifiedDateForDirectory dirID=" + dirID);
                MediaItems a = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dirID);
                if (a == null || a.dirType != 1 || a.type != 1)
                {
                    AjouteDebug("updateLastModifiedDateForDirectory mi=null or dirtype!=1 !");
                }
                else
                {
                    a.lastModified = newDate;

                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(a, dirID);
                    if (a.level != 0)
                    {
                        updateLastModifiedDateForDirectory(v, a.level, newDate, legal);
                    }
                }

            }
            catch (Exception err)
            {
                AjouteDebug("createMediaItemAndBuildThumbnail Exception error:" + err.Message.ToString());
            }
        }


        /// <summary>
        /// Returns the public URL of a map image generated for a stored map parameter file, or null
        /// on any denial, load failure or download failure.
        /// </summary>
        [Authorize]
        [HttpPost]
        public string getMapBoxMap(int databaseID)
        {
            try
            {
                string ret = "";
                // A null view bag or a blank user email ends the request before any lookup
                // happens.
                myViewBag v = getViewBag(true);
                AjouteDebug("getMapBoxMap databaseID=" + databaseID);
                if (v == null)
                {
                    AjouteDebug("getMapBoxMap get null so function not execute -createMediaItemAndBuildThumbnail ");
                    return null;
                }
                if (v.userEmail == "")
                {
                    AjouteDebug("getMapBoxMap email blank so function not execute -createMediaItemAndBuildThumbnail ");
                    return null;
                }
                // The id is turned into a relative name and checked with type 0 and modeWrite
                // true, so the caller needs video write rights on this path; the read-only prefix
                // shortcuts do not grant access.
                string name = getFullMediaItemName1(v, databaseID, "");
                name = name.TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(v, name, 0, true, null, false) == null)
                {
                    AjouteDebug("getMapBoxMap not authorized for ID=" + databaseID + " name=" + name);
                    return null;
                }
                AjouteDebug("getMapBoxMap origName=" + name);
                if (v.telrevexUser != null)
                {
                    TELREVEXAwesomiumParams p = new TELREVEXAwesomiumParams();
                    // The parameter file is read from the videos tree using the same relative name
                    // that was just authorized.
                    string fullName = mediasDir + "\\videos\\" + name;
                    TELREVEXAwesomiumParams p1 = p.load(fullName);
                    if (p1 == null)
                    {
                        AjouteDebug("getMapBoxMap cannot load " + fullName);
                        return null;
                    }
                    // Files whose com is 1 are skipped, and only var1 9 is handled, so any other
                    // value returns null.
                    if (p1.com != 1)
                    {
                        if (p1.var1 == 9)//TELREVEXAwesomiumParams.getMapBoxUrl
                        {
                            int x = p1.var4;
                            int y = p1.var5;
                            // Width falls back to 1280 and height to 720 when a value is not
                            // between 1 and 1280.
                            if (x <= 0 || x > 1280) x = 1280;
                            if (y <= 0 || y > 1280) y = 720;

                            // var2 stores the zoom multiplied by 100, and the remainder is padded
                            // to two digits. For example, 1250 gives "12.50" and 1205 gives
                            // "12.05", so s1 becomes command3,command2,12.50/1280x720.
                            int z = p1.var2 / 100;
                            int z1 = p1.var2 % 100;
                            string tempZ = z1.ToString();
                            if (tempZ.Length == 1) tempZ = "0" + tempZ;
                            string s1 = p1.command3 + "," + p1.command2 + "," + z + "." + tempZ + "/" + x + "x" + y;
                            AjouteDebug("getMapBoxMap s1=" + s1);
                            // The image is saved next to the file's thumbnail name, with the .jpg
                            // extension replaced by .png.
                            ret = WindowsThumbnailProvider.getVignetteVideoTempName(fullName);
                            string tempFile1 = ret.Replace(".jpg", ".png");
                            AjouteDebug("getMapBoxMap tempFile1=" + tempFile1);
                            if (downloadMap(v, s1, tempFile1))
                            {
                                // The returned URL uses the same thumbnail name derived from the
                                // relative path. Backslashes become slashes and only spaces are
                                // encoded as %20; other characters are left as they are.
                                ret = WindowsThumbnailProvider.getVignetteVideoTempName(name);
                                ret = ret.Replace(".jpg", ".png");

                                string destURL = mediasURL + "/videos/" + ret;
                                destURL = destURL.Replace("\\", "/");
                                destURL = destURL.Replace(" ", "%20");
                                AjouteDebug("getMapBoxMap succeeded destURL=" + destURL);
                                return destURL;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Exceptions are logged and the method falls through to the null return.
                AjouteDebug("getMapBoxMap Exception error:" + err.Message.ToString());
            }
            return null;
        }

    }
}
