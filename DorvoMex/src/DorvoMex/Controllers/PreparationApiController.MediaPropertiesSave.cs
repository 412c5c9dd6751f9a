/*
 * Saves media item properties sent to the API controller. Each write loads the item by id through
 * the tvtEVW SQL layer, checks the current user's access, copies the posted values into the item
 * and writes it back, then signals the change with finChangementPourMediaItem. A second entry
 * point only reads or writes var6 on a directory that has bit 32768 set in var1, the bit the main
 * save sets from prop.legalDoc. A certificate generator fills a Word template with one item's
 * data, exports it to PDF in a "_Certificats" folder and registers that PDF as a new media item.
 * The two paths that update an existing item call putArgument after loading it and faitArgument
 * before updateModifsMediaItemsSQL, and that order is kept in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Http;
using System.IO;
using System.Globalization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Runtime.Caching;
using System.Net.NetworkInformation;
using System.Diagnostics;

using System.Runtime.InteropServices; // pour processus hidden
using System.Drawing.Printing;

using Chilkat;
using Newtonsoft.Json;

using DorvoMex.Helper;
using DorvoMex.Models;

using QuaviZo.Helper;
using QuaviZo.sources;

using ICSharpCode.SharpZipLib;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

using DDay.iCal;
using DDay.iCal.Serialization.iCalendar;

using System.Security.Principal;

using Microsoft.SharePoint.Client;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.IdentityModel;
using System.Runtime.Caching.Hosting;

using System.Drawing.Drawing2D;

using System.DirectoryServices.AccountManagement;

using System.Data.SqlServerCe;

using System.ServiceProcess;
using System.Threading;
using System.Security.Authentication;
using System.Security.Policy;
using System.Net.Http.Headers;
using System.Security.Claims;


namespace DorvoMex.Controllers
{
	public partial class PreparationApiController : ApiController
	{

        /// <summary>
        /// Returns "OK" or a string starting with "error:". Failures inside the try block are
        /// logged and become "error: unknown error". A return before the SQL update leaves the
        /// database untouched, even if some fields of mi were already changed in memory.
        /// </summary>
        private string saveMediaPropertiesFromId1(TvtMediaPropertiesSave prop)
        {
            // When the view bag or its user is missing, the method stops before any lookup or
            // access check and returns a fixed error string.
            myViewBag v = getViewBag(true);
            if (v == null) return "error: no viewbag";    // pas encore defini
            if (v.tvtUser == null) return "error: no user";    // pas encore defini

            if (prop == null) return "error: no TvtMediaPropertiesSave";    

            string ret = "";

            try
            {
                // on vérifie que l'utilisateur a le droit de toucher à ce Media
                string ficitem = getFullMediaItemName1(v, prop.id, "");
                // Strips trailing backslashes from the path that getFullMediaItemName1 builds from
                // the id, so the access check gets "a\b" rather than "a\b\".
                ficitem = ficitem.TrimEnd('\\');

                // This is the first of two access checks. It uses only the path resolved from
                // prop.id and passes no item. The second check, below, uses the parent path taken
                // from mi.level and passes the loaded item, and both checks must succeed.
                if (verifyIfUserCanAccessMedia(v, ficitem, 0, true, null, false) == null)
                {
                    AjouteDebug("saveMediaPropertiesFromId1 not authorized for ID=" + prop.id + " name=" + ficitem);
                    return "error: not authorized";
                }

                // va chercher le MediaItem à partir de son Id
                QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, prop.id);
                // The lookup is scoped to myCompanyID. A null result leads to "error: unknown Id"
                // without writing anything.
                if (mi != null)
                {
                    // on verifie si on peut y accéder
                    string completename = getFullMediaItemName1(v, mi.level, "");
                    // The path here is built from mi.level, the item's parent, rather than from
                    // its own id, and the loaded item is passed in as well.
                    if (verifyIfUserCanAccessMedia(v, completename, 0, true, mi, false) == null)
                    {
                        return "error: cannot access this id (2)";
                    }

				    // mettre a jour l'objet Media item
				    mi.putArgument();
				    // Title and description are copied as sent, so an empty value in prop clears
				    // the stored text.
				    mi.description = prop.description;
				    mi.title = prop.title;

                    // prop.tvtcond est du style "SC:HH:MM:SS"
                    bool doitMAJCond = true;
                    // For a directory (dirType 1), a user whose webAccessval3 is 19 is refused.
                    // The return comes before faitArgument and the SQL update, so the title and
                    // description already set on mi are never saved.
                    if (mi.dirType==1 && v.tvtUser.webAccessval3 == 19)
                    {
                        // l'utilisateur ne peut pas modifier sd ni ed dans un répertoire (finesse oblige !)
                        AjouteDebug("saveMediaPropertiesFromId1 not authorized for user with specialUserType=19");
                        return "error: not authorized";
                    }

                    // An item with both type 1 and dirType 1 keeps its existing condSEI. Every
                    // other item takes prop.tvtcond as it is, including an empty string.
                    if (mi.type == 1 && mi.dirType == 1)
                    {
                        // c'est un répertoire virtuel on ne touche pas aux condition vu qu'elle sont ignorées
                        doitMAJCond = false;
                    }
                    if (doitMAJCond == true) mi.condSEI = prop.tvtcond;

                    // The duration is only taken when setDuration is true and the name ends in one
                    // of the listed image extensions. The comparison is case sensitive, so
                    // "photo.JPG" keeps its stored duration.
                    if (prop.setDuration)
                    {
                        string ext1 = Path.GetExtension(mi.name);
                        if (ext1 == ".png" || ext1 == ".bmp" || ext1 == ".svg" || ext1 == ".jpg" || ext1 == ".jpeg" || ext1 == ".psd" || ext1 == ".webp")
                        {
                            mi.duration = prop.duration;
                        }
                    }

                    // When slRightChange is set and the list is not empty, the existing rights are
                    // replaced by new SElementRights built one for one from prop, copying only
                    // right and userID. Three entries in prop give three entries on mi.
                    if (prop.slRightChange && prop.slRightL != null && prop.slRightL.Count>0)
                    {
                        // on doit remplacer les droits existants par ceux indiqué (on a vérifié que l'utilisateur peut le faire car prop contient ses droits)
					    // liste des SElementRights pour des droits user ou department sur ce MediaItem
					    mi.slRightL = new List<SElementRights>();
                        for (int i=0;i<prop.slRightL.Count;i++)
                        {
                            SElementRights sr = new SElementRights();
                            sr._right = prop.slRightL[i].right;
                            sr._userID= prop.slRightL[i].userID;
                            mi.slRightL.Add(sr);
                        }
                    }
                    else
                    {
                        try
                        {
                             // When slRightChange is false but prop.slRightL has entries, the
                             // stored rights are left unchanged. They are cleared only when the
                             // incoming list is null or empty and the item currently has rights.
                             // Any exception in this check is swallowed.
                             if ((prop.slRightL == null || prop.slRightL.Count == 0) && mi.slRightL!=null && mi.slRightL.Count!=0)
                            {
                                mi.slRightL = new List<SElementRights>();
                            }
                        }
                        catch
                        { }
                    }

                    mi.thumbnailType = prop.thumbnailType;
                    // A non-empty color string is converted with convertiColorToVal. A converted
                    // value of 0 is stored as 1 because 0 is read as a reset, while an empty
                    // string stores 0 on purpose. For example, color1 "" gives defaultColor1 = 0,
                    // and a color that converts to 0 gives 1.
                    if (prop.color1 != "")
                    {
                        mi.defaultColor1 = convertiColorToVal(prop.color1);
                        if (mi.defaultColor1 == 0) mi.defaultColor1 = 1;// on ne met jamais à 0 car cela serait compris comme un reset
                    }
                    else
                    {
                        mi.defaultColor1 = 0;
                    }
                    // The same rule as color1: 0 is kept for an empty string only.
                    if (prop.color2 != "")
                    {
                        mi.defaultColor2 = convertiColorToVal(prop.color2);
                        if (mi.defaultColor2 == 0) mi.defaultColor2 = 1;// on ne met jamais à 0 car cela serait compris comme un reset
                    }
                    else
                    {
                        mi.defaultColor2 = 0;
                    }
                    // The same rule for the third color.
                    if (prop.color3 != "")
                    {
                        mi.defaultColor3 = convertiColorToVal(prop.color3);
                        if (mi.defaultColor3 == 0) mi.defaultColor3 = 1;// on ne met jamais à 0 car cela serait compris comme un reset
                    }
                    else
                    {
                        mi.defaultColor3 = 0;
                    }


                    // doitMAJExcel turns true when any of excelExport, excelSheet, excelName,
                    // excelS1 or excelS2 differs, and each differing field is copied. If only
                    // excelSheet changes, the flag is true and gereExcel runs after the save.
                    bool doitMAJExcel = false;
                    if (mi.excelExport != prop.excelExport)
                    {
                        doitMAJExcel = true;
                        mi.excelExport = prop.excelExport;
                    }
                    if (mi.excelSheet != prop.excelSheet)
                    {
                        doitMAJExcel = true;
                        mi.excelSheet = prop.excelSheet;
                    }
                    if (mi.excelName != prop.excelName)
                    {
                        doitMAJExcel = true;
                        mi.excelName = prop.excelName;
                    }
                    if (mi.excelS1 != prop.excelS1)
                    {
                        doitMAJExcel = true;
                        mi.excelS1 = prop.excelS1;
                    }
                    if (mi.excelS2 != prop.excelS2)
                    {
                        doitMAJExcel = true;
                        mi.excelS2 = prop.excelS2;
                    }
                    // background is copied when it differs but, unlike the excel fields, does not
                    // set doitMAJExcel.
                    if (mi.background != prop.background)
                    {
                        // pour sei SEI transparent        0x00000000        0x00000000
                        mi.background = prop.background;
                    }
                    // A change of Param6 asks for the excel refresh only when excelExport is
                    // non-zero. excelExport was already updated above, so the new value is the one
                    // tested here.
                    if (mi.Param6 != prop.Param6)
                    {
                        mi.Param6 = prop.Param6;
                        if (mi.excelExport != 0)
                        {
                            doitMAJExcel = true;
                        }
                    }
                    
                    if (mi.soundLevel!= prop.soundLevel )
                    {
                        mi.soundLevel = prop.soundLevel;
                    }
                    // For directories, each checkbox owns one bit. The bit is subtracted if
                    // present, then added back if the flag is true, so it ends up matching the
                    // flag and other bits are kept. Example: var1 = 6144 (2048+4096),
                    // copyWebAccess false, allowAttachedWebAccess true, all other flags false:
                    // 2048 is removed and 4096 is removed then re-added, giving 4096.
                    if (mi.dirType == 1)
                    {
                        if ((mi.var1 & 2048) == 2048) mi.var1 -= 2048;
                        if (prop.copyWebAccess) mi.var1 += 2048;
                        if ((mi.var1 & 8192) == 8192) mi.var1 -= 8192;
                        if (prop.visibleWebAccess) mi.var1 += 8192;
                        if ((mi.var1 & 16384) == 16384) mi.var1 -= 16384;
                        if (prop.visibleWebAccess2) mi.var1 += 16384;
                        if ((mi.var1 & 32768) == 32768) mi.var1 -= 32768;
                        if (prop.legalDoc) mi.var1 += 32768;
                        if ((mi.var1 & 4096) == 4096) mi.var1 -= 4096;
                        if (prop.allowAttachedWebAccess) mi.var1 += 4096;
                        if ((mi.var1 & 65536) == 65536) mi.var1 -= 65536;
                        if (prop.licence) mi.var1 += 65536;
                        if ((mi.var1 & 131072) == 131072) mi.var1 -= 131072;
                        if (prop.val1) mi.var1 += 131072;
                        if ((mi.var1 & 262144) == 262144) mi.var1 -= 262144;
                        if (prop.val2) mi.var1 += 262144;
                        if ((mi.var1 & 524288) == 524288) mi.var1 -= 524288;
                        if (prop.val3) mi.var1 += 524288;
                        if ((mi.var1 & 1048576) == 1048576) mi.var1 -= 1048576;
                        if (prop.val4) mi.var1 += 1048576;
                        if ((mi.var1 & 2097152) == 2097152) mi.var1 -= 2097152;
                        if (prop.val5) mi.var1 += 2097152;
                        if ((mi.var1 & 4194304) == 4194304) mi.var1 -= 4194304;
                        if (prop.val6) mi.var1 += 4194304;
                        if ((mi.var1 & 8388608) == 8388608) mi.var1 -= 8388608;
                        if (prop.val7) mi.var1 += 8388608;
                        // The same clear-then-set pattern runs on var5 for bits 1, 4, 8, 16 and
                        // 32, fed by val8 to val11 and val14. Bit 2 of var5 is not touched here.
                        if ((mi.var5 & 1) == 1) mi.var5 -= 1;
                        if (prop.val8) mi.var5 += 1;
                        if ((mi.var5 & 4) == 4) mi.var5 -= 4;
                        if (prop.val9) mi.var5 += 4;
                        if ((mi.var5 & 8) == 8) mi.var5 -= 8;
                        if (prop.val10) mi.var5 += 8;
                        if ((mi.var5 & 16) == 16) mi.var5 -= 16;
                        if (prop.val11) mi.var5 += 16;
                        if ((mi.var5 & 32) == 32) mi.var5 -= 32;
                        if (prop.val14) mi.var5 += 32;
                        // This comes after the excel comparisons, so an excel field change on a
                        // directory is still stored on mi, but gereExcel is never called for a
                        // directory.
                        doitMAJExcel = false;   // le pb du multisession dj n'est plus d'actualité doitMAJExcel ne peut pas concerner un MediaDir
                    }
                    else
                    {
                        // For a non-directory, val1 empties condSEI. This overrides the
                        // prop.tvtcond value assigned earlier, so the order of the two steps
                        // matters.
                        if (prop.val1)
                        {
                            // anti-collb 
                            mi.condSEI = "";
                        }
                    }

                    AjouteDebug("saveMediaPropertiesFromId1 mi.excelSheet=" + mi.excelSheet + " prop.excelSheet=" + prop.excelSheet + " doitExcel=" + doitMAJExcel.ToString() + " mi.defaultColor1=" + mi.defaultColor1 + " prop.color1=" + prop.color1 + " mi.defaultColor2=" + mi.defaultColor2 + " prop.color2=" + prop.color2);

                    // on met à jour
                    mi.faitArgument();

                    // on met à jour
                    v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItemsSQL(mi, v.tvtUser.Compteur, 1);
                    // After the SQL update with the user's Compteur, the change is signalled with
                    // the machine id, the item's compteur and the user's email, in this order.
                    v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, mi.compteur, 4, v.tvtUser.email);

                    // gereExcel runs only after the save and receives the updated mi.
                    if (doitMAJExcel==true)
                    {
                        gereExcel(v, mi);
                    }

                    // on verifie si le répertoire n'est pas légal et n'est pas dans un legal
                    // on met à jour le fichier dans tvtolegal.json
                    legalDocVerifeSiDoitMettreAJourFichier(v, mi.level);
                    // After the item is saved, the legal file check and the last-modified stamp
                    // both apply to the parent directory (mi.level), and the stamp uses the
                    // server's local time.
                    updateLastModifiedDateForDirectory(v, mi.level, DateTime.Now, true);


                    ret = "OK";
                }
                else
                {
                    // pas trouvé 
                    ret = "error: unknown Id";
                }

            }
            catch (Exception ex)
            {
                // Only the log keeps the exception text. The caller gets the generic error string.
                AjouteDebug("saveMediaPropertiesFromId1 Exception error:" + ex.Message.ToString());
                ret = "error: unknown error";
            }

            return ret;
        }

        /// <summary>
        /// var1 selects the operation: 1 stores var3 into the item's var6 and saves it, and 2
        /// copies var6 back into var3 without saving. The status is returned in command1. The
        /// method returns null when the view bag, user or tvtParams is missing, or when var2 is not
        /// a positive id.
        /// </summary>
        private QuaviZo.sources.TVTAwesomiumParams saveMediaPropertiesFromIdPartial(myViewBag v, QuaviZo.sources.TVTAwesomiumParams tvtParams)
        {
            if (v == null) return null;    // pas encore defini
            if (v.tvtUser == null) return null;    // pas encore defini

            // The rights check runs before the null test on tvtParams. An unauthorized call
            // therefore returns null when no parameters were given, and otherwise returns the
            // parameters with an error in command1. The logged message names this as a site admin
            // check.
            if (v.tvtUser.R.rights[41] == 0)
            {
                AjouteDebug("saveMediaPropertiesFromIdPartial not a site admin");
                if (tvtParams == null) return null;
                tvtParams.command1 = "error: not authorized, need higher privilege";
                return tvtParams;
            }

            if (tvtParams == null) return null;    // pas encore defini

            // This default remains in command1 when var1 is neither 1 nor 2, because the switch
            // has no other case.
            tvtParams.command1 = "error: unknown";

            try
            {
                switch(tvtParams.var1)
                {
                    case 1:
                        {
                            // on vérifie que l'utilisateur a le droit de toucher à ce Media
                            int mediaId = tvtParams.var2;
                            // A non-positive id returns null rather than tvtParams, so the caller
                            // gets no status text.
                            if (mediaId <= 0) return null;
                            string ficitem = getFullMediaItemName1(v, mediaId, "");
                            ficitem = ficitem.TrimEnd('\\');

                            if (verifyIfUserCanAccessMedia(v, ficitem, 0, true, null, false) == null)
                            {
                                AjouteDebug("saveMediaPropertiesFromIdPartial not authorized for ID=" + mediaId + " name=" + ficitem);
                                tvtParams.command1 = "error: not authorized";
                                return tvtParams;
                            }

                            // va chercher le MediaItem à partir de son Id
                            QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, mediaId);
                            if (mi == null)
                            {
                                AjouteDebug("saveMediaPropertiesFromIdPartial not found for ID=" + mediaId + " name=" + ficitem);
                                tvtParams.command1 = "error: not authorized1";
                                return tvtParams;
                            }
                            mi.putArgument();

                            // The item must be a directory with bit 32768 of var1 set, which the
                            // main save sets from prop.legalDoc. A file, or a directory without
                            // that bit, is rejected.
                            if (mi.dirType != 1 || (mi.var1 & 32768) == 0)
                            {
                                AjouteDebug("saveMediaPropertiesFromIdPartial not a legal directory");
                                tvtParams.command1 = "error: not a legal directory";
                                return tvtParams;
                            }

                            // var6 is overwritten with var3 exactly as sent. The faitArgument, SQL
                            // update and change signal follow in the same order as in the main
                            // save.
                            mi.var6 = tvtParams.var3;
                            mi.faitArgument();

                            // on met à jour
                            v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItemsSQL(mi, v.tvtUser.Compteur, 1);
                            v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, mi.compteur, 4, v.tvtUser.email);

                            tvtParams.command1 = "OK";
                        }
                        break;

                    case 2:
                        {
                            // on vérifie que l'utilisateur a le droit de toucher à ce Media
                            int mediaId = tvtParams.var2;
                            if (mediaId <= 0) return null;
                            string ficitem = getFullMediaItemName1(v, mediaId, "");
                            ficitem = ficitem.TrimEnd('\\');

                            if (verifyIfUserCanAccessMedia(v, ficitem, 0, true, null, false) == null)
                            {
                                AjouteDebug("saveMediaPropertiesFromIdPartial not authorized for ID=" + mediaId + " name=" + ficitem);
                                tvtParams.command1 = "error: not authorized";
                                return tvtParams;
                            }

                            // va chercher le MediaItem à partir de son Id
                            QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, mediaId);
                            if (mi == null)
                            {
                                AjouteDebug("saveMediaPropertiesFromIdPartial not found for ID=" + mediaId + " name=" + ficitem);
                                tvtParams.command1 = "error: not authorized1";
                                return tvtParams;
                            }
                            mi.putArgument();

                            if (mi.dirType != 1 || (mi.var1 & 32768) == 0)
                            {
                                AjouteDebug("saveMediaPropertiesFromIdPartial not a legal directory");
                                tvtParams.command1 = "error: not a legal directory";
                                return tvtParams;
                            }
                            // Read only: no faitArgument and no SQL update in this case.
                            tvtParams.var3 = mi.var6;

                            tvtParams.command1 = "OK";
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                AjouteDebug("saveMediaPropertiesFromIdPartial Exception error:" + ex.Message.ToString());
                // Any exception also leaves tvtParams returned, with this status in command1.
                tvtParams.command1 = "error: exception";
            }

            return tvtParams;
        }

        /* pour mettre dans le sharepoint ne pas avoir de / et autres caractères bizarres dans le nom du fichier */
        /* idéalement il faudrait le faire en utilisant NormalizationForm.FormC, mais ces fonctions normalizexx ne sont pas prise en charge dans system.net ? */
        private string RemoveAccentsAndSpecialChars(string input)
        {
            // Normalize the input string to decompose accented characters into base characters and diacritics
            string normalizedString = input.Normalize(NormalizationForm.FormD);

            // Build a new string with accents and special characters removed
            string result = "";
            // FormD splits an accented letter into its base letter plus a combining mark, and the
            // mark is dropped. Letters and digits are lowercased, and every other character,
            // including spaces, dots and slashes, becomes "_". Example: "Été 2/3" gives "ete_2_3".
            // An empty input gives "", and a null input throws when Normalize is called.
            foreach (char c in normalizedString)
            {
                // Check if the Unicode category is not NonSpacingMark (diacritics)
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    // Char.IsLetterOrDigit also accepts letters from non-Latin scripts, so those
                    // are kept in lower case.
                    if (Char.IsLetterOrDigit(c))
                    {
                        result += Char.ToLowerInvariant(c);
                    }
                    else
                    {
                        result += "_";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Does not return a value. Every failure is either a silent return or an exception logged
        /// by the outer catch, so the caller cannot tell whether a certificate was produced.
        /// </summary>
        private void genereCertificatPourLegal(myViewBag v, MediaItems mi)
        {
            // il faut trouver le répertoire legal master il faut trouver le répertoire _certificats (on le crée sinon)
            // il faut générer un document wor avec les valeurs du fichiers
            // il faut le metrre dans le repertoire de certificat
            // il faut ajouter le fichier à la base de donnée avec en thumbnail ce fichier word

            try
            {
                AjouteDebug("genereCertificatPourLegal P1");

                // putArgument is called before any var1, condSEI or name field of mi is read.
                if (mi == null) return;
                mi.putArgument();
                AjouteDebug("genereCertificatPourLegal P2");

                // on remonte à la recherche du répertoire maitre
                MediaItems masterdir = null;
                // Walks up the parents starting at mi.level, so mi itself is never tested. The
                // walk stops at the first ancestor with bit 32768 or at level 0. Example: if
                // mi.level is 12, item 12 lacks the bit and its level is 5, and item 5 has the
                // bit, then item 5 becomes masterdir.
                int lev1 = mi.level;
                while (lev1 != 0)
                {
                    AjouteDebug("genereCertificatPourLegal P4");
                    MediaItems mi2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, lev1);
                    // If an ancestor cannot be loaded, the whole generation stops with nothing
                    // written.
                    if (mi2 == null) return;
                    AjouteDebug("genereCertificatPourLegal P5");
                    mi2.putArgument();
                    if ((mi2.var1 & 32768) == 32768)
                    {
                        masterdir = mi2;
                        break;
                    }
                    else
                    {
                        lev1 = mi2.level;
                    }
                }
                AjouteDebug("genereCertificatPourLegal P3");

                // If no flagged ancestor is found, no certificate is made.
                if (masterdir == null) return;
                AjouteDebug("genereCertificatPourLegal trouvé master=" + masterdir.name);

                if (masterdir != null)
                {
                    // on cherche s'il y a un répertoire "_certificats"
                    MediaItems certif = null;
                    // Lists the items whose level equals masterdir.level, i.e. those sharing the
                    // master's parent. Among them it looks for a directory named exactly
                    // "_Certificats", with a case-sensitive match, and skips mi's own compteur.
                    List<MediaItems> toutRep = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, masterdir.level, null, "", false, "", false);

                    if (toutRep != null && toutRep.Count > 0)
                    {
                        for (int i = 0; i < toutRep.Count; i++)
                        {
                            if (toutRep[i].dirType == 1)
                            {
                                if (toutRep[i].compteur == mi.compteur)
                                {
                                    // pas celui là on veut aussi pas ses enfants !
                                    continue;
                                }
                                if (toutRep[i].name == "_Certificats")
                                {
                                    certif = toutRep[i];
                                    break;
                                }
                            }
                        }
                    }
                    // When no such folder exists, one named "_Certificats" is created under
                    // masterdir.level, the same level that was searched. A null result skips the
                    // rest.
                    if (certif == null)
                    {
                        AjouteDebug("genereCertificatPourLegal doit créer certificats");
                        // on doit le créer
                        certif = v.myTVTHelper.TVT.tvtEVW.createMediaItems(masterdir.level, 1, 1, v.myTVTHelper.TVT.myCompanyID, "", "_Certificats", 0, 0, "");
                    }

                    if (certif != null)
                    {
                        AjouteDebug("genereCertificatPourLegal certif OK");

                        // fr-FR is used for every date parse and format below.
                        CultureInfo culture = new CultureInfo("fr-FR");

                        int itemid = mi.compteur;
                        // A zero compteur stops the generation here, after the "_Certificats"
                        // folder may already have been created.
                        if (itemid == 0) return;

                        string ficitemName = getFullMediaItemName1(v, mi.compteur, "");
                        ficitemName = ficitemName.TrimEnd('\\');
                        // fullw is the item's file on disk under mediasDir\videos. It is used only
                        // to find a preview image.
                        string fullw = mediasDir + "\\videos\\" + ficitemName;

                        // on recupère une vignette utile pour la suite
                        string filePath1 = "";  // il s'agit de l'image de la vidéo
                        // Two temporary thumbnail names are tried in order. filePath1 stays empty
                        // if the source file is missing or neither thumbnail exists, and an empty
                        // value leaves the template's second image in place.
                        if (System.IO.File.Exists(fullw))
                        {
                            filePath1 = WindowsThumbnailProvider.getVignetteVideoTempName(fullw);
                            AjouteDebug("getImportCertificate: ask thumbnail=" + filePath1);
                            if (!System.IO.File.Exists(filePath1))
                            {
                                filePath1 = WindowsThumbnailProvider.getVignetteVideoDirTempName(fullw);
                                AjouteDebug("getImportCertificate: ask thumbnail2=" + filePath1);
                                if (!System.IO.File.Exists(filePath1))
                                {
                                    AjouteDebug("getImportCertificate: pas trouvé");
                                    filePath1 = "";
                                }
                            }
                        }
                        AjouteDebug("getImportCertificate pdf=" + fullw + " filePath1=" + filePath1);

                        AjouteDebug("getImportCertificate mi.condSEI=" + mi.condSEI + " origName=" + ficitemName);

                        QuaviZo.sources.TVTAwesomiumParams param1 = new QuaviZo.sources.TVTAwesomiumParams();

                        // applicationDir supplies both the default logo and the Word templates.
                        configuration conf = HttpContext.Current.Application["Configuration"] as configuration;
                        string appDir = conf.applicationDir;

                        // chercher le logo par défaut
                        string logoEntreprise1 = appDir + "\\tvtLegalDefaultLogo.png";

                        string docEntreprise1 = appDir + "\\certificatSource.docx";
                        // The lowercased item path is checked for one specific folder segment.
                        // When it matches, the alternative template file replaces the standard
                        // one.
                        if (ficitemName.ToLower().Contains("veldania\\"))
                        {
                            docEntreprise1 = appDir + "\\certificatSourceVeldania.docx";
                        }

                        // on va créer le documen pdf qui sera dans _certificats dans le master
                        string ficitemName1 = getFullMediaItemName1(v, certif.compteur, "");
                        ficitemName1 = ficitemName1.TrimEnd('\\');
                        // The PDF is written into the disk folder of the "_Certificats" item, not
                        // next to the source media.
                        string pdfServerFileName = mediasDir + "\\videos\\" + ficitemName1;
                        string pdfServerName = "";

                        // A name not starting with "ID" gives the file name without extension,
                        // which is not sanitized. Otherwise the title is used: cut to 100
                        // characters, a four-character extension removed, then sanitized. Example:
                        // title "Rapport été.mp4" has '.' at index 11, becomes "Rapport été", then
                        // "rapport_ete".
                        if (!mi.name.StartsWith("ID"))
                        {
                            pdfServerName = Path.GetFileNameWithoutExtension(mi.name);
                        }
                        else
                        {
                            pdfServerName = mi.title;
                            // An empty title falls back to the file name without extension, which
                            // is still passed through RemoveAccentsAndSpecialChars below.
                            if (pdfServerName == "")
                            {
                                pdfServerName = Path.GetFileNameWithoutExtension(mi.name);
                            }
                            else
                            {
                                int largo = pdfServerName.Length;
                                if (largo > 100)
                                {
                                    pdfServerName = pdfServerName.Substring(0, 100);
                                }
                                largo = pdfServerName.Length;
                                if (largo > 4) if (pdfServerName[largo - 4] == '.')
                                    {
                                        pdfServerName = pdfServerName.Substring(0, largo - 4);
                                    }
                            }
                            pdfServerName = RemoveAccentsAndSpecialChars(pdfServerName);
                           

                        }
                        

                        DateTime ladate = DateTime.Now;
                        // The final name is "C_", then the current time in the yyyyMMdd_hhmm
                        // pattern, then "_", the base name and ".pdf". hh is the hour on a 12-hour
                        // clock.
                        pdfServerName = ladate.ToString("C_yyyyMMdd_hhmm_",culture) + pdfServerName + ".pdf";
                        


                        pdfServerFileName = pdfServerFileName + "\\" + pdfServerName;
                        AjouteDebug("getImportCertificate namepdf=" + pdfServerName);
                        AjouteDebug("getImportCertificate PdfFilenameSave=" + pdfServerFileName);

                        string keyName = "";
                        string keyValue = "";

                        // The document server is disposed when the using block ends, after the PDF
                        // export.
                        using (var docServer = new DevExpress.XtraRichEdit.RichEditDocumentServer())
                        {

                            AjouteDebug("genereCertificatPourLegal B1 " + docEntreprise1);
                            bool load1 = docServer.LoadDocument(docEntreprise1, DevExpress.XtraRichEdit.DocumentFormat.OpenXml);
                            // If the template cannot be loaded, no PDF is written and no media
                            // item is added.
                            if (load1)
                            {
                                AjouteDebug("genereCertificatPourLegal B2");
                                DevExpress.XtraRichEdit.API.Native.Document activeDocument = docServer.Document;

                                // Each placeholder follows the same pattern: FindAll over the
                                // whole document range, then Replace for every match. A
                                // placeholder missing from the template has no effect.
                                keyName = "#FICHIER";
                                keyValue = mi.name;
                                DevExpress.XtraRichEdit.API.Native.DocumentRange[] rgs = activeDocument.FindAll(keyName, DevExpress.XtraRichEdit.API.Native.SearchOptions.None, activeDocument.Range);
                                if (rgs != null)
                                {
                                    for (int i = 0; i < rgs.Length; i++)
                                    {
                                        activeDocument.Replace(rgs[i], keyValue);
                                    }
                                }

                                keyName = "#TITLE";
                                keyValue = mi.title;
                                // #TITLE falls back to the file name when the item has no title.
                                if (keyValue == "") keyValue = mi.name;
                                rgs = activeDocument.FindAll(keyName, DevExpress.XtraRichEdit.API.Native.SearchOptions.None, activeDocument.Range);
                                if (rgs != null)
                                {
                                    for (int i = 0; i < rgs.Length; i++)
                                    {
                                        activeDocument.Replace(rgs[i], keyValue);
                                    }
                                }

                                keyName = "#DOSSIER";
                                keyValue = ficitemName;
                                // #DOSSIER gets the item path up to its last backslash, i.e. the
                                // parent folder path. A path with no backslash is used whole.
                                int digui1 = keyValue.LastIndexOf('\\');
                                if (digui1 != -1)
                                {
                                    keyValue = keyValue.Substring(0, digui1);
                                }
                                rgs = activeDocument.FindAll(keyName, DevExpress.XtraRichEdit.API.Native.SearchOptions.None, activeDocument.Range);
                                if (rgs != null)
                                {
                                    for (int i = 0; i < rgs.Length; i++)
                                    {
                                        activeDocument.Replace(rgs[i], keyValue);
                                    }
                                }

                                keyName = "#MAIL";
                                keyValue = mi.author;
                                // #MAIL uses the item's author, or the email of the user making
                                // the change when no author is stored.
                                if (keyValue == "")
                                {
                                    // on le met à partir de l'utilisateur qui fait la modif c'est logique d'après nous
                                    keyValue = v.tvtUser.email;
                                }
                                rgs = activeDocument.FindAll(keyName, DevExpress.XtraRichEdit.API.Native.SearchOptions.None, activeDocument.Range);
                                if (rgs != null)
                                {
                                    for (int i = 0; i < rgs.Length; i++)
                                    {
                                        activeDocument.Replace(rgs[i], keyValue);
                                    }
                                }

                                // cherche les dates de publication et de suppression
                                AjouteDebug("genereCertificatPourLegal C0=" + mi.condSEI);
                                string datep = "";
                                string dates = "";
                                string dated = "";
                                DateTime ldates = DateTime.Now;
                                // The publication and archiving dates come from condSEI under the
                                // keys "sd:" and "ed:". A value that parses as d/M/yyyy is
                                // rewritten as dd/MM/yyyy, which zero-pads a one-digit day and
                                // month. A value that fails to parse is kept as raw text.
                                if (mi.condSEI != "")
                                {
                                    datep = v.myTVTHelper.findArgument(mi.condSEI, "sd:");
                                    dates = v.myTVTHelper.findArgument(mi.condSEI, "ed:");
                                    if (dates != "")
                                    {
                                        try
                                        {
                                            AjouteDebug("genereCertificatPourLegal C2=" + dates);
                                            dates = DateTime.ParseExact(dates, "d/M/yyyy", culture).ToString("dd/MM/yyyy", culture);
                                            AjouteDebug("genereCertificatPourLegal C2suite=" + dates);
                                        }
                                        catch
                                        { }
                                    }
                                    // dated copies the archiving value, so #DATEARCHIVAGE and
                                    // #DATESUPPRESSION show the same date when one exists. Without
                                    // one, the first gets a text default and the second a fixed
                                    // fallback date string.
                                    dated = dates;
                                    if (datep != "")
                                    {
                                        try
                                        {
                                            AjouteDebug("genereCertificatPourLegal C3=" + datep);
                                            // ldates changes only when the publication date
                                            // parses. Otherwise it stays at DateTime.Now.
                                            ldates = DateTime.ParseExact(datep, "d/M/yyyy", culture);
                                            datep = ldates.ToString("dd/MM/yyyy",culture);
                                            AjouteDebug("genereCertificatPourLegal C3suite=" + datep);
                                        }
                                        catch
                                        { }
                                    }
                                }
                                if (datep == "") datep = "Document permanent";
                                if (dates == "") dates = "Pas de date de suppression";
                                if (dated == "") dated = "01/01/2042";

                                keyName = "#DATEPUBLICATION";
                                keyValue = datep;
                                rgs = activeDocument.FindAll(keyName, DevExpress.XtraRichEdit.API.Native.SearchOptions.None, activeDocument.Range);
                                if (rgs != null)
                                {
                                    for (int i = 0; i < rgs.Length; i++)
                                    {
                                        activeDocument.Replace(rgs[i], keyValue);
                                    }
                                }
                                keyName = "#DATEARCHIVAGE";
                                keyValue = dates;
                                rgs = activeDocument.FindAll(keyName, DevExpress.XtraRichEdit.API.Native.SearchOptions.None, activeDocument.Range);
                                if (rgs != null)
                                {
                                    for (int i = 0; i < rgs.Length; i++)
                                    {
                                        activeDocument.Replace(rgs[i], keyValue);
                                    }
                                }
                                keyName = "#DATESUPPRESSION";
                                keyValue = dated;
                                rgs = activeDocument.FindAll(keyName, DevExpress.XtraRichEdit.API.Native.SearchOptions.None, activeDocument.Range);
                                if (rgs != null)
                                {
                                    for (int i = 0; i < rgs.Length; i++)
                                    {
                                        activeDocument.Replace(rgs[i], keyValue);
                                    }
                                }
                                keyName = "#DATECREATION";
                                DateTime pickDate1 = mi.created;
                                // #DATECREATION shows the earlier of mi.created and the
                                // publication date. When the publication text failed to parse,
                                // ldates is still the current time, so mi.created is kept unless
                                // it lies in the future.
                                if (datep != "Document permanent")
                                {
                                    if (ldates < pickDate1)
                                    {
                                        pickDate1 = ldates;
                                    }
                                }
                                keyValue = pickDate1.ToString("dd/MM/yyyy HH:mm", culture);
                                rgs = activeDocument.FindAll(keyName, DevExpress.XtraRichEdit.API.Native.SearchOptions.None, activeDocument.Range);
                                if (rgs != null)
                                {
                                    for (int i = 0; i < rgs.Length; i++)
                                    {
                                        activeDocument.Replace(rgs[i], keyValue);
                                    }
                                }

                                AjouteDebug("getImportCertificate datep=" + datep + " dates=" + dates + " dated=" + dated + " mi.created=" + mi.created.ToString("dd/MM/yyyy HH:mm", culture) + " mi.condSEI=" + mi.condSEI);

                                // cherche le logo de l'entreprise
                                string foundlogo = chercheLogoForLegal(v, mi.level);
                                // chercheLogoForLegal returns a path relative to mediasDir\videos.
                                // An empty result keeps the default logo from the application
                                // directory.
                                if (foundlogo != "")
                                {
                                    logoEntreprise1 = mediasDir + "\\videos\\" + foundlogo;
                                }
                                AjouteDebug("getImportCertificate logo=" + logoEntreprise1);
                                
                                // Images are replaced by position: the first becomes the logo, the
                                // second becomes the media preview, and later ones are left alone.
                                // dej1 tracks this with 0, then 1, then 2. BeginUpdate and
                                // EndUpdate bracket all the edits.
                                var imgs = activeDocument.Images.Get(activeDocument.Range);
                                activeDocument.BeginUpdate();
                                int dej1 = 0;
                                foreach (var img in imgs)
                                {
                                    if (dej1 == 0)
                                    {
                                        dej1 = 1;
                                        SizeF taille1 = img.Size;
                                        AjouteDebug(img.Uri.ToString());
                                        DevExpress.XtraRichEdit.API.Native.DocumentRange dr = img.Range;
                                        activeDocument.Delete(dr);
                                        DevExpress.XtraRichEdit.API.Native.DocumentImage imgnew1 = activeDocument.Images.Insert(dr.Start, DevExpress.XtraRichEdit.API.Native.DocumentImageSource.FromUri(logoEntreprise1, docServer));
                                        if (imgnew1 != null)
                                        {
                                            // la taille doit être bidouillé sinon perte de format
                                            float lewidth1 = imgnew1.Size.Width;
                                            float lehei1 = imgnew1.Size.Height;
                                            try
                                            {
                                                // The new picture keeps the template box's size on
                                                // its longer side and scales the other side to its
                                                // own ratio. Example: a 200x100 box and a 400x100
                                                // logo give a height of 100*200/400 = 50, so the
                                                // result is 200x50. Any error in this calculation is
                                                // ignored.
                                                if (lewidth1 > lehei1)
                                                {
                                                    taille1.Height = lehei1 * taille1.Width / lewidth1;
                                                }
                                                else
                                                {
                                                    taille1.Width = lewidth1 * taille1.Height / lehei1;
                                                }
                                            }
                                            catch
                                            { }
                                            imgnew1.Size = taille1;
                                        }
                                    }
                                    else
                                    {
                                        if (dej1 == 1)
                                        {
                                            // dej1 moves to 2 even when there is no preview image,
                                            // so at most the first two images are ever replaced.
                                            if (filePath1 != "")
                                            {
                                                // on met l'image pour l'aperçu de la media
                                                SizeF taille1 = img.Size;
                                                AjouteDebug(img.Uri.ToString());
                                                DevExpress.XtraRichEdit.API.Native.DocumentRange dr = img.Range;
                                                activeDocument.Delete(dr);
                                                DevExpress.XtraRichEdit.API.Native.DocumentImage imgnew1 = activeDocument.Images.Insert(dr.Start, DevExpress.XtraRichEdit.API.Native.DocumentImageSource.FromUri(filePath1, docServer));
                                                if (imgnew1 != null)
                                                {
                                                    // la taille doit être bidouillé sinon perte de format
                                                    float lewidth1 = imgnew1.Size.Width;
                                                    float lehei1 = imgnew1.Size.Height;
                                                    try
                                                    {
                                                        if (lewidth1 > lehei1)
                                                        {
                                                            taille1.Height = lehei1 * taille1.Width / lewidth1;
                                                        }
                                                        else
                                                        {
                                                            taille1.Width = lewidth1 * taille1.Height / lehei1;
                                                        }
                                                    }
                                                    catch
                                                    { }
                                                    imgnew1.Size = taille1;
                                                }
                                            }
                                            dej1 = 2;
                                        }
                                    }
                                }
                                activeDocument.EndUpdate();

                                AjouteDebug("genereCertificatPourLegal B3");
                                // The export is uncompressed, at the highest JPEG quality, with
                                // fixed author and title metadata.
                                var pdfOptions = new DevExpress.XtraPrinting.PdfExportOptions();
                                pdfOptions.DocumentOptions.Author = "TVTools - Dorrera 2023";
                                pdfOptions.DocumentOptions.Title = "Certificat d'import";
                                pdfOptions.Compressed = false;
                                pdfOptions.ImageQuality = DevExpress.XtraPrinting.PdfJpegImageQuality.Highest;
                                // creeTousDirectory is called with the full file path before the
                                // stream is opened on it.
                                creeTousDirectory(pdfServerFileName);

                                AjouteDebug("genereCertificatPourLegal B4 " + pdfServerFileName);
                                // FileMode.Create overwrites an existing file of the same name,
                                // for example a second certificate for the same item produced
                                // within the same minute.
                                using (FileStream pdfFileStream = new FileStream(pdfServerFileName, FileMode.Create))
                                {
                                    docServer.ExportToPdf(pdfFileStream, pdfOptions);
                                }
                                // The PDF is registered as a new media item inside "_Certificats"
                                // under the same name, and its thumbnail is built from the PDF
                                // file.
                                QuaviZo.sources.MediaItems mi1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(certif.compteur, 1, 0, v.myTVTHelper.TVT.myCompanyID, "", pdfServerName, 0, 0, "");
                                if (mi1 != null)
                                {
                                    v.myTVTHelper.updateThumbnail(mi1, pdfServerFileName, v.tvtUser.Compteur);
                                }


                            }





                            
                        }
                       
                    }
                }
            }catch(Exception ex)
            {
                // Only the message is logged. Files or folders created before the failure are left
                // in place.
                AjouteDebug("genereCertificatPourLegal Exception error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Runs the scheduler core executable from its working folder with com as the only
        /// argument, and blocks the calling thread until it ends. After an initial 1 s pause, the
        /// process is polled every 100 ms up to 1000 times, about 100 s more, and then killed if it
        /// is still running. Any failure, including a start error, is only logged.
        /// </summary>
        private void startTVTCore(myViewBag v, int com )
        {
            try
            {
                AjouteDebug("startTVTCore com=" + com);
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "TVTSchedulerScannerCore.exe";
                startInfo.Arguments = com.ToString();

                string workingDirectory = TVToolsDir+ "\\prive\\dotNET\\TVTSchedulerScanner\\TVTCore";
                startInfo.WorkingDirectory = workingDirectory;
                Process process = null;

                process = Process.Start(startInfo);
                Thread.Sleep(1000);

                if (process!=null)
                {
                    int comprempl = 0;
                    while (true)
                    {
                        if (process.HasExited)
                        {
                            AjouteDebug("startTVTCore end detected");
                            break;
                        }
                        Thread.Sleep(100);
                        comprempl++;
                        // The loop ends at 1000 polls, so the total wait is about 1 s + 1000 × 100
                        // ms ≈ 101 s.
                        if (comprempl >= 1000) break;
                    }
                }
                if (process!=null)
                {
                    if (process.HasExited==false)
                    {
                        // Only a process that is still running is killed. In both cases the handle
                        // is then closed and disposed.
                        process.Kill();
                    }
                    process.Close();
                    process.Dispose();
                    process = null;
                }

                AjouteDebug("startTVTCore end");
            }
            catch (Exception ex)
            {
                AjouteDebug("startTVTCore catch error: " + ex.Message);
            }

        }
    }
}
