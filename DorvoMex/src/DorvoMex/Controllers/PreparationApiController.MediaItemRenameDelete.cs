#define PREPA04

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Text;
using Google.Authenticator;
using DorvoMex.Models;
using QuaviZo.sources;
using System.Net.Mail;
using System.Net.Http.Headers;


namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        //---------renameMediaItemTVT--------
        string renameMediaItemTVT(string dest, int id, int type)
        {
            // Only the outer catch fills this; every other outcome returns its own message
            // directly.
            string exceptionStr = "";
            myViewBag v = getViewBag(true);
            // Trimming happens before logging and before the name checks, so surrounding spaces
            // never reach the validity check or the file system.
            if (dest != null) dest = dest.Trim();
            AjouteDebug("renameMediaItemTVT dest=" + dest + " id=" + id + " type=" + type);
            if (v == null)
            {
                return "error:no ViewBag";
            }
            // Read-only users are rejected before the type check or any database lookup.
            if (v.tvtUser.webAccessval3 == TVTConst.logs.specialUserType.specialUserTypeReadOnly)
            {
                AjouteDebug("renameMediaItemTVT not authorized for user with specialUserType=19");
                return "error: not authorized";
            }
            // Any type other than 5 stops here, so every later step in this method runs with type
            // 5.
            if (type != 5)
            {
                return "error:only supported for Models";
            }
            // The full path of the item is built from its id, and its trailing backslash is
            // removed before the access check.
            string name = getFullMediaItemName1(v, id, "");
            name = name.TrimEnd('\\');
            if (verifyIfUserCanAccessMedia(v, name, type, true, null, true) == null)
            {
                AjouteDebug("renameDirectoryTVT not authorized for ID=" + id + " name=" + name);
                return ("error: not authorized");
            }
            try
            {
                int head = 0;
                if (type == 0) head = v.tvtUser.startingLevelVideos;
                if (type == 5)  // Databases
                {
                    head = v.tvtUser.startingLevelDatabase;
                    // A name without ".xml" gets that extension forced on it: "report.txt" becomes
                    // "report.xml", "report" becomes "report.xml". The comparison is case
                    // sensitive, so "A.XML" becomes "A.xml".
                    string extension = Path.GetExtension(dest);
                    if (extension != ".xml")
                    {
                        dest = Path.GetFileNameWithoutExtension(dest) + ".xml";
                    }
                }
                // head is the user's starting level for this media type. A value of 0 means there
                // is no root to walk up to, so nothing can be renamed.
                if (head == 0)
                {
                    return ("error:cannot rename user directory because there is no default media directory!");
                }
                // Validation runs on the name after the extension fix, so the checked name is the
                // one that will be used.
                bool isValide = v.myTVTHelper.valideNomDirectory(dest);
                if (isValide == false)
                {
                    return ("error:please use only valid characters!");
                }
                QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                string src = "";
                string dst = "";
                // dirType 1 marks a directory, and directories are handled by renameDirectoryTVT,
                // so this method refuses them.
                if (mi == null || mi.dirType == 1)
                {
                    return ("error:id is not a mediaItem!");
                }
                // The comparison is exact and case sensitive, so a change in case only gets past
                // this check and goes on to the duplicate check.
                if (mi.name == dest)
                {
                    return ("error:same name!");
                }
                src = getFullMediaItemName1(v, id, "");
                src = src.TrimEnd('\\');
                // This second access check runs on the same path as before but without the final
                // true argument.
                if (verifyIfUserCanAccessMedia(v, src, type, true, null) == null)
                {
                    AjouteDebug("error:cannot access this MediaItem!");
                    return ("error:cannot access this MediaItem!");
                }
                // src is cleared so it can collect the relative path from the item up to, but not
                // including, the top-level ancestor.
                src = "";
                mi.putArgument();
                // Example: item "b.xml" with parent 12 ("Sub", parent 7), and item 7 with parent
                // 0. The first pass gives src "b.xml" and dst as the new name. The second pass
                // gives src "Sub\b.xml" and dst "Sub\new.xml". Item 7 has level 0, so the loop
                // ends and its name is left out.
                while (mi.level != 0)  // tant qu'il y a un parent
                {
                    AjouteDebug("renameMediaItemTVT mi.compteur=" + mi.compteur + " name=" + mi.name + " mi.level=" + mi.level + " head=" + head);
                    if (src == "")
                    {
                        src = mi.name;
                        dst = dest;
                    }
                    else
                    {
                        src = mi.name + "\\" + src;
                        dst = mi.name + "\\" + dst;
                    }
                    // A missing parent record stops the rename with an error before anything on
                    // disk changes.
                    mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, mi.level);
                    if (mi == null)
                    {
                        return ("error:id is not a directory (1)!");
                    }
                }
                // src stays empty only when the item itself has level 0, because then the loop
                // body never ran.
                if (src == "")  // the directory is not in user accessible directories
                {
                    return ("error:cannot rename this directory because it is not present in user directories!");
                }
                // The item is loaded again because mi now points at the top-level ancestor left by
                // the loop.
                mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                QuaviZo.sources.MediaItems miFound = null;
                if (type == 0)
                {
                    // The new name is looked up among the items that share the item's parent,
                    // passing 1 or 5 according to the type. Any hit stops the rename.
                    miFound = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL(dest, mi.level, 1, false);
                }
                if (type == 5)
                {
                    miFound = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL(dest, mi.level, 5, false);
                }
                if (miFound != null)
                {
                    return ("error:" + dest + " already exists in destination directory!");
                }
                string source = "";
                string destination = "";
                if (type == 0)
                {
                    source = mediasDir + "\\videos\\" + src;
                    destination = mediasDir + "\\videos\\" + dst;
                }
                if (type == 5)
                {
                    // Example: src "Sub\b.xml" gives mediasDir\misc\databases\Sub\b.xml.
                    source = mediasDir + "\\misc\\databases\\" + src;
                    destination = mediasDir + "\\misc\\databases\\" + dst;
                }
                AjouteDebug("renameMediaItemTVT must move source=" + source + " to " + destination);
                // File.Move throws when the destination exists, so any file already there is
                // removed first. A failed delete is ignored, but a failed move returns an error
                // before the database record is renamed.
                try
                {
                    File.Delete(destination);
                }
                catch { }
                try
                {
                    File.Move(source, destination);
                }
                catch (System.Exception ex)
                {
                    return ("error: cannot move " + source + " to " + destination + ":" + ex.Message.ToString());
                }
                // The preview image paths are built next, so the thumbnail follows the file to its
                // new name.
                string ssrc = "";
                string sdst = "";
                if (type == 0)  // TVTSchedulerPlayout
                {
                    source = mediasDir + "\\videos\\" + src;
                    destination = mediasDir + "\\videos\\" + dst;
                    // The extension of the new name, without its dot, becomes part of the preview
                    // name: "clip.mp4" in "A" gives misc\Databases\A\temp\clip_mp4.jpg.
                    string ssExtension = Path.GetExtension(dst);
                    if (ssExtension.StartsWith(".")) ssExtension = ssExtension.Substring(1);
                    ssrc = mediasDir + "\\misc\\Databases\\" + Path.GetDirectoryName(src) + "\\temp\\" + Path.GetFileNameWithoutExtension(src) + "_" + ssExtension + ".jpg";
                    sdst = mediasDir + "\\misc\\Databases\\" + Path.GetDirectoryName(dst) + "\\temp\\" + Path.GetFileNameWithoutExtension(dst) + "_" + ssExtension + ".jpg";
                }
                if (type == 5)  // TVTSchedulerDatabases
                {
                    // For database files the preview suffix is always "_xml.jpg": "Sub\b.xml" maps
                    // to misc\Databases\Sub\temp\b_xml.jpg, which moves to Sub\temp\new_xml.jpg.
                    ssrc = mediasDir + "\\misc\\Databases\\" + Path.GetDirectoryName(src) + "\\temp\\" + Path.GetFileNameWithoutExtension(src) + "_xml.jpg";
                    sdst = mediasDir + "\\misc\\Databases\\" + Path.GetDirectoryName(dst) + "\\temp\\" + Path.GetFileNameWithoutExtension(dst) + "_xml.jpg";
                }
                // Preview handling is best effort. A missing preview or a failed move is swallowed
                // and never blocks the rename, which has already happened on disk.
                try
                {
                    File.Delete(sdst);
                }
                catch { }
                try
                {
                    File.Move(ssrc, sdst);
                }
                catch
                {
                }
                // The new name is set on the reloaded record, which is then passed to
                // updateModifsMediaItems together with the user id.
                mi.name = dest;
                // This happens only after the disk move succeeded.
                v.myTVTHelper.TVT.tvtEVW.addUserLogSQL(v.tvtUser.Compteur, mi.compteur, 18, "from " + source + " to " + destination, "");
                // The log entry uses code 18, the same code renameDirectoryTVT uses, with the full
                // old and new disk paths as text.
                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(mi, v.tvtUser.Compteur);
                // deleteDirectoryTVT makes the same notification call but with 5 in the fifth
                // position instead of 4.
                v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, id, 4, v.tvtUser.email);
                return ("OK: rename " + source + " in " + destination);
            }
            catch (System.Exception ex)
            {
                // Exceptions from lookups, path building or logging after the early checks end up
                // here as an error string instead of propagating.
                exceptionStr = "error: Exception error:" + ex.Message.ToString();
            }
            return exceptionStr;
        }
        //---------renameDirectoryTVT--------
        string renameDirectoryTVT(string dest, int id, int type, string title)
        {
            // Only the outer catch fills this. Every other outcome returns its own message
            // directly.
            string exceptionStr = "";
            myViewBag v = getViewBag(true);
            if (dest != null) dest = dest.Trim();

            // A slash or backslash would add path levels to the Directory.Move target, so such
            // names are refused before anything else is checked.
            if (dest.Contains('/') || dest.Contains('\\'))
                return "error: please do not put / or \\ character";

            AjouteDebug("renameDirectoryTVT dest=" + dest + " id=" + id + " type=" + type + " title=" + title);
            if (v == null)
            {
                return "error:no ViewBag";
            }
            // Both video folders (0) and database folders (5) can be renamed here, unlike
            // renameMediaItemTVT.
            if (type != 0 && type != 5)
            {
                return "error:only supported for Medias";
            }

            // Block ReadOnly users from renaming directories
            if (v.tvtUser.webAccessval3 == TVTConst.logs.specialUserType.specialUserTypeReadOnly)
            {
                AjouteDebug("renameDirectoryTVT not authorized for user with specialUserType=19");
                return "error: not authorized";
            }

            // The name is sanitized after the slash check and before valideNomDirectory. The
            // same-name and duplicate checks below compare against the sanitized value.
            dest = sanitizeFilename(dest);
            string name = getFullMediaItemName1(v, id, "");
            name = name.TrimEnd('\\');
            if (verifyIfUserCanAccessMedia(v, name, type, true, null, true) == null)
            {
                AjouteDebug("renameDirectoryTVT not authorized for ID=" + id + " name=" + name);
                return ("error: not authorized");
            }
            try
            {
                int head = 0;
                if (type == 0) head = v.tvtUser.startingLevelVideos;
                if (type == 5) head = v.tvtUser.startingLevelDatabase;  // Databases
                if (head == 0)
                {
                    return ("error:cannot rename user directory because there is no default media directory!");
                }
                bool isValide = v.myTVTHelper.valideNomDirectory(dest);
                if (isValide == false)
                {
                    return ("error:please use only valid characters!");
                }
                QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                string src = "";
                string dst = "";
                // dirType 0 marks a plain item, so only directory records may be renamed here.
                if (mi == null || mi.dirType == 0)
                {
                    return ("error:id is not a directory!");
                }
                if (mi.name == dest)
                {
                    return ("error:same name!");
                }
                // The user's own root folder (head) keeps its name. Only folders below it may be
                // renamed.
                if (mi.compteur == head)
                {
                    return ("error:cannot rename master user directory!");
                }
                // For paths containing "veldania", a user with rights[41] equal to 0 cannot rename
                // a folder whose var1 has bit 32768 set.
                if (name.ToLower().Contains("veldania") && type == 0)
                {
                    if (v.tvtUser.R.rights[41] == 0)
                    {
                        mi.putArgument();
                        if ((mi.var1 & 32768) == 32768)
                        {
                            AjouteDebug("renameDirectoryTVT not authorized for veldania user");
                            return ("error: not authorized");
                        }
                    }
                }
                src = getFullMediaItemName1(v, id, "");
                src = src.TrimEnd('\\');
                // This second access check runs on the same path, without the final true argument.
                if (verifyIfUserCanAccessMedia(v, src, type, true, null) == null)
                {
                    AjouteDebug("error:cannot access this directory!");
                    return ("error:cannot access this directory!");
                }
                src = "";
                mi.putArgument();
                // For type 0, users whose webAccessval1 low four bits are not 1 cannot rename
                // folders with var1 bit 0x4000. For example, 0x21 has low bits 1 and skips the
                // check, while 0x22 has low bits 2 and is checked.
                if (type == 0 && !((v.tvtUser.webAccessval1 & 0xF) == 1))
                {
                    if ((mi.var1 & 0x4000) == 0x4000)
                    {
                        AjouteDebug("error:cannot rename this directory!");
                        return ("error:cannot rename this directory!");
                    }
                }
                // This is the same upward walk as in renameMediaItemTVT. The level-0 ancestor's
                // name is left out of src and dst, and only the last segment of dst differs from
                // src.
                while (mi.level != 0)  // tant qu'il y a un parent
                {
                    AjouteDebug("renameDirectoryTVT mi.compteur=" + mi.compteur + " name=" + mi.name + " mi.level=" + mi.level + " head=" + head);
                    if (src == "")
                    {
                        src = mi.name;
                        dst = dest;
                    }
                    else
                    {
                        src = mi.name + "\\" + src;
                        dst = mi.name + "\\" + dst;
                    }
                    mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, mi.level);
                    if (mi == null)
                    {
                        return ("error:id is not a directory (1)!");
                    }
                }
                if (src == "")  // the directory is not in user accessible directories
                {
                    return ("error:cannot rename this directory because it is not present in user directories!");
                }
                // The folder is reloaded because the walk left mi at the top-level ancestor.
                mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                QuaviZo.sources.MediaItems miFound = null;
                if (type == 0)
                {
                    miFound = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL(dest, mi.level, 1, false);
                }
                if (type == 5)
                {
                    miFound = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL(dest, mi.level, 5, false);
                }
                if (miFound != null)
                {
                    // A name taken by a sibling of the same kind under the same parent stops the
                    // rename before the disk move.
                    return ("error:" + dest + " already exists in destination directory!");
                }
                string source = "";
                string destination = "";
                if (type == 0)
                {
                    source = mediasDir + "\\videos\\" + src;
                    destination = mediasDir + "\\videos\\" + dst;
                }
                if (type == 5)
                {
                    source = mediasDir + "\\misc\\databases\\" + src;
                    destination = mediasDir + "\\misc\\databases\\" + dst;
                }
                AjouteDebug("renameDirectoryTVT must move source=" + source + " to " + destination);
                // title arrives as base64 of UTF-8 text. Invalid base64 throws into the outer
                // catch before the disk move.
                string newTitle = null;
                if (!string.IsNullOrEmpty(title))
                {
                    byte[] bytes = Convert.FromBase64String(title);
                    newTitle = Encoding.UTF8.GetString(bytes);
                }
                try
                {
                    // A failed disk move returns an error before the database name, log and title
                    // are updated.
                    Directory.Move(source, destination);
                }
                catch (System.Exception ex)
                {
                    return ("error: cannot move " + source + " to " + destination + ":" + ex.Message.ToString());
                }
                // The new name is applied to the reloaded record, and logging then records the
                // disk paths with code 18.
                mi.name = dest;
                v.myTVTHelper.TVT.tvtEVW.addUserLogSQL(v.tvtUser.Compteur, mi.compteur, 18, "from " + source + " to " + destination, "");
                // The title was decoded before the disk move. An empty or missing title keeps the current
                // title.
                if (newTitle != null)
                {
                    mi.title = newTitle;
                    AjouteDebug("renameDirectoryTVT get title=" + mi.title);
                }
                // Name and title are saved together in one update after the log entry.
                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(mi, v.tvtUser.Compteur);
                // The renamed folder's own id gets its last-modified date updated, whereas
                // deleteDirectoryTVT updates the parent level.
                updateLastModifiedDate(v, id);
                // The notification passes 4, as the file rename does.
                v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, id, 4, v.tvtUser.email);
                // For video folders, every database under the user's database root that refers to
                // the old folder URL is rewritten. The call passes modeFile false, so paths below
                // the folder follow too. For example, src "Clips\Old" and dst "Clips\New" become
                // "TVTCloud:/Medias/videos/Clips/Old" and "TVTCloud:/Medias/videos/Clips/New".
                if (type == 0)
                {
                    updateDatabasesMediaNames(v, v.tvtUser.startingLevelDatabase, src, dst, false);
                    // Called with the folder id only after the record and the database references
                    // have been updated.
                    legalDocVerifeSiDoitMettreAJourFichier(v, id);
                }
                return ("OK: rename " + source + " in " + destination);
            }
            catch (System.Exception ex)
            {
                // Exceptions, including a failed base64 decode of title, end up here as an error
                // string.
                exceptionStr = "error: Exception error:" + ex.Message.ToString();
            }
            return exceptionStr;
        }
        //---------updateDatabasesMediaNames2--------
        bool updateDatabasesMediaNames2(myViewBag v, string filename, string source, string dest, bool modeFile)
        {
            // Returns true when at least one value was rewritten. The file is only saved in that
            // case.
            bool changeMade = false;
            // filename arrives relative to the database root and is sanitized only after mediasDir
            // is prefixed.
            filename = mediasDir + "\\misc\\databases\\" + filename;
            filename = sanitizeFilename(filename);
            if (!System.IO.File.Exists(filename))
            {
                AjouteDebug("updateDatabasesMediaNames2 doesn't exist!!! filename=" + filename);
                return changeMade;
            }
            bool firstChange = true;
            try
            {
                bool DBmaster = false;
                // A file named masterDb (any case, any extension) skips the tvtparam1 rewrite but
                // still gets the plain value replacement below.
                if (string.Compare(Path.GetFileNameWithoutExtension(filename), "masterDb", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    AjouteDebug("updateDatabasesMediaNames2 filename=" + filename + " masterDB detected");
                    DBmaster = true;
                }
                myXML myxml = new myXML();
                myxml = myxml.loadMyXML(filename);
                // Fewer than two fields counts as unloadable. The loops take the row count from
                // field 0 and read the same row index from every field.
                if ((myxml == null || myxml.fields == null) || myxml.fields.Count < 2)
                {
                    AjouteDebug("updateDatabasesMediaNames2 cannot load!!! filename=" + filename);
                    return changeMade;
                }
                // i walks rows and j walks fields, so each cell is visited once per row.
                for (int i = 0; i < myxml.fields[0].records.Count; i++)
                {
                    for (int j = 0; j < myxml.fields.Count; j++)
                    {
                        // modify tvtparam1 if addMediaObjectbase64
                        if (myxml.fields[j].name == "tvtparam1" && DBmaster != true)
                        {
                            // tvtparam1 holds base64 UTF-8 text. Inside it, each
                            // <addMediaObjectbase64>...</addMediaObjectbase64> block holds another
                            // base64 payload that may contain a media URL.
                            string tparam1 = myxml.fields[j].records[i].val;
                            if (tparam1 != "")
                            {
                                byte[] data = Convert.FromBase64String(tparam1);
                                string param1 = Encoding.UTF8.GetString(data);
                                string srcparam1 = param1;
                                if (param1.Contains("<addMediaObjectbase64>"))
                                {
                                    string param11 = "";
                                    // param11 collects the rebuilt text while param1 shrinks to
                                    // the part not yet processed. The loop ends when no opening
                                    // tag remains.
                                    while (param1.Contains("<addMediaObjectbase64>"))  // au moins 1 match
                                    {
                                        int idx = param1.IndexOf("<addMediaObjectbase64>");
                                        if (idx != -1)
                                        {
                                            // 22 is the length of "<addMediaObjectbase64>". The
                                            // opening tag is copied into param11, and param1 then
                                            // starts at the payload.
                                            param11 += param1.Substring(0, idx + 22);
                                            param1 = param1.Substring(idx + 22);
                                            idx = param1.IndexOf("</addMediaObjectbase64>");
                                            if (idx != -1)
                                            {
                                                string p = param1.Substring(0, idx);
                                                // param1 keeps the closing tag, which holds no
                                                // opening tag, so the next search finds the
                                                // following block and the closing tag is copied over
                                                // later.
                                                param1 = param1.Substring(idx);
                                                byte[] dataP = Convert.FromBase64String(p);
                                                string paramP = Encoding.UTF8.GetString(dataP);
                                                // In directory mode the search is for source plus
                                                // "/", so ".../Old" does not match ".../Older/x".
                                                // Only the first match in each payload is replaced,
                                                // and the slash after source is kept:
                                                // ".../Old/a.mp4" becomes ".../New/a.mp4".
                                                idx = paramP.IndexOf(modeFile ? source : source + "/", StringComparison.OrdinalIgnoreCase);
                                                if (idx != -1)
                                                {
                                                    string before = paramP.Substring(0, idx);
                                                    int len = source.Length;
                                                    paramP = paramP.Substring(idx + len);
                                                    before = before + dest + paramP;
                                                    byte[] dataMod = Encoding.UTF8.GetBytes(before);
                                                    paramP = Convert.ToBase64String(dataMod);
                                                    param11 += paramP;
                                                    changeMade = true;
                                                }
                                                else
                                                {
                                                    AjouteDebug("updateDatabasesMediaNames2 cannot find!! source=" + source + " dest=" + dest);
                                                    // A payload without a match is copied back in its
                                                    // original base64 form, unchanged.
                                                    param11 += p;
                                                }
                                            }
                                            else
                                            {
                                                AjouteDebug("updateDatabasesMediaNames2 not normal1");
                                                // When a closing tag is missing, the loop stops and
                                                // the rest of the text, opening tag included, is
                                                // still appended below, so no text is dropped.
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            AjouteDebug("updateDatabasesMediaNames2 not normal2");
                                            break;
                                        }
                                    }
                                    // Whatever follows the last processed block is appended
                                    // unchanged.
                                    param11 += param1;
                                    // The field is re-encoded only when the rebuilt text differs
                                    // from the decoded original, so unchanged cells keep their
                                    // exact stored value.
                                    if (param11 == srcparam1)
                                    {
                                        ;
                                    }
                                    else
                                    {
                                        byte[] dataMod2 = Encoding.UTF8.GetBytes(param11);
                                        myxml.fields[j].records[i].val = Convert.ToBase64String(dataMod2);
                                    }
                                }
                            }
                        }
                        // In directory mode any value equal to source or starting with source and
                        // a slash gets its prefix replaced, so everything under a renamed folder
                        // follows it. In file mode
                        // only an exact case-insensitive match is replaced.
                        if (modeFile == false)
                        {
                            // Example: with source ".../Clips/Old", the value
                            // ".../Clips/Old/a.mp4" becomes dest + "/a.mp4", ".../Clips/old"
                            // becomes dest, and ".../Clips/Older" is left alone.
                            if (myxml.fields[j].records[i].val.StartsWith(source + "/", StringComparison.OrdinalIgnoreCase) || string.Compare(myxml.fields[j].records[i].val, source, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                changeMade = true;
                                int len = source.Length;
                                string newVal = myxml.fields[j].records[i].val.Substring(len);
                                newVal = dest + newVal;
                                if (firstChange)
                                {
                                    firstChange = false;
                                    AjouteDebug("updateDatabasesMediaNames2 filename=" + filename + " source=" + source + " dest=" + dest);
                                }
                                AjouteDebug("!!!!!!! transforme " + myxml.fields[j].records[i].val + " en " + newVal);
                                myxml.fields[j].records[i].val = newVal;
                            }
                        }
                        else
                        {
                            // File mode replaces the whole value only on an exact case-insensitive
                            // match, so longer values that start with source stay as they are.
                            if (string.Compare(myxml.fields[j].records[i].val, source, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                changeMade = true;
                                AjouteDebug("!!!!!!! updateDatabasesMediaNames2 transforme " + myxml.fields[j].records[i].val + " en " + dest);
                                myxml.fields[j].records[i].val = dest;
                            }
                        }
                    }
                }
                // A save error is only logged, and the method still returns true.
                if (changeMade)
                {
                    myxml.saveMyXML(filename, false, false);
                    if (myxml.error != "")
                    {
                        AjouteDebug("!!!! saveMyXMLP4 for " + filename + " Error=" + myxml.error);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A bad base64 value or a short record list lands here. The method returns
                // changeMade as it stood, and the file is not saved if the exception came before
                // the save.
                AjouteDebug("updateDatabasesMediaNames2 exception!!! filename=" + filename + " Exception error:" + ex.Message.ToString());
            }
            return changeMade;
        }
        //---------updateDatabasesMediaNames1--------
        int updateDatabasesMediaNames1(myViewBag v, int head, string root, string source, string dest, int count, bool modeFile)
        {
            // A level of 0 ends the walk at once and returns count unchanged.
            if (head == 0) return count;
            // Lists the direct children of head. Directories are walked depth-first, and every
            // other item is treated as a database file.
            List<QuaviZo.sources.MediaItems> lmi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, head, null, "");
            if (lmi != null && lmi.Count > 0)
            {
                for (int i = 0; i < lmi.Count; i++)
                {
                    if (lmi[i].dirType == 1)  // type dir ...
                    {
                        // root grows by one folder name and a backslash per level, so it always
                        // holds the path relative to the database root. The running count is
                        // passed down and returned.
                        count = updateDatabasesMediaNames1(v, lmi[i].compteur, root + lmi[i].name + "\\", source, dest, count, modeFile);
                    }
                    else  // type database ....
                    {
                        // count rises once per file that had at least one change, not once per
                        // changed value.
                        if (updateDatabasesMediaNames2(v, root + lmi[i].name, source, dest, modeFile))
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }
        //---------updateDatabasesMediaNames--------
        void updateDatabasesMediaNames(myViewBag v, int head, string source, string dest, bool modeFile = false)
        {
            try
            {
                // A user without a database root (head 0) gets no rewrite at all.
                if (head == 0) return;
                // Relative Windows paths become the URL form stored in databases: "Clips\My Old"
                // becomes "TVTCloud:/Medias/videos/Clips/My%20Old". Only spaces are escaped.
                source = "TVTCloud:/Medias/videos/" + source;
                source = source.Replace("\\", "/");
                source = source.Replace(" ", "%20");
                // dest is built the same way, so the prefix swap in updateDatabasesMediaNames2
                // keeps the URL scheme intact.
                dest = "TVTCloud:/Medias/videos/" + dest;
                dest = dest.Replace("\\", "/");
                dest = dest.Replace(" ", "%20");
                // The full name of the database root is the starting prefix for every file path
                // passed to the recursive walk.
                string root = getFullMediaItemName1(v, head, "");
                int count = updateDatabasesMediaNames1(v, head, root, source, dest, 0, modeFile);
                AjouteDebug("updateDatabasesMediaNames head=" + head + " source=" + source + " dest=" + dest + " count=" + count);
            }
            catch (System.Exception ex)
            {
                // Failures are only logged. The caller has already finished its rename and gets no
                // signal.
                AjouteDebug("updateDatabasesMediaNames catch error:" + ex.Message.ToString());
            }
        }
        //---------deleteDatabasesMediaNames2--------
        bool deleteDatabasesMediaNames2(myViewBag v, string filename, string source)
        {
            // Only reads the file. Returns true when any cell starts with source, and false for a
            // missing or unloadable file.
            bool found = false;
            filename = mediasDir + "\\misc\\databases\\" + filename;
            filename = sanitizeFilename(filename);
            if (!System.IO.File.Exists(filename))
            {
                return false;
            }
            try
            {
                myXML myxml = new myXML();
                myxml = myxml.loadMyXML(filename);
                if ((myxml == null || myxml.fields == null) || myxml.fields.Count < 2)
                {
                    return false;
                }
                for (int i = 0; i < myxml.fields[0].records.Count; i++)
                {
                    for (int j = 0; j < myxml.fields.Count; j++)
                    {
                        // The prefix test has no trailing slash, so ".../Old" also matches values
                        // under ".../Older".
                        if (myxml.fields[j].records[i].val.StartsWith(source, StringComparison.OrdinalIgnoreCase))
                        {
                            found = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                AjouteDebug("deleteDatabasesMediaNames2 exception!!! filename=" + filename + " Exception error:" + ex.Message.ToString());
            }
            return found;
        }
        //---------deleteDatabasesMediaNames1--------
        List<string> deleteDatabasesMediaNames1(myViewBag v, int head, string root, string source, List<string> l)
        {
            // l stays null until the first match, so the caller gets null when no database refers
            // to source.
            if (head == 0) return l;
            List<QuaviZo.sources.MediaItems> lmi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, head, null, "");
            if (lmi != null && lmi.Count > 0)
            {
                for (int i = 0; i < lmi.Count; i++)
                {
                    if (lmi[i].dirType == 1)  // type dir ...
                    {
                        // Directories are walked depth-first, with root extended by the folder
                        // name and a backslash.
                        l = deleteDatabasesMediaNames1(v, lmi[i].compteur, root + lmi[i].name + "\\", source, l);
                    }
                    else
                    {
                        if (deleteDatabasesMediaNames2(v, root + lmi[i].name, source))
                        {
                            if (l == null) l = new List<string>();
                            // Entries are database paths relative to the database root, in walk
                            // order.
                            l.Add(root + lmi[i].name);
                        }
                    }
                }
            }
            return l;
        }
        //---------deleteDatabasesMediaNames--------
        List<string> deleteDatabasesMediaNames(myViewBag v, int head, string source, int id)
        {
            // Null here means the same as "nothing found": no database root to search.
            if (head == 0) return null;
            // Uses the same URL conversion as updateDatabasesMediaNames, so the prefixes line up
            // with the stored values.
            source = "TVTCloud:/Medias/videos/" + source;
            source = source.Replace("\\", "/");
            source = source.Replace(" ", "%20");
            string root = getFullMediaItemName1(v, head, "");
            AjouteDebug("updateDatabasesMediaNames head=" + head + " source=" + source);
            List<string> l = deleteDatabasesMediaNames1(v, head, root, source, null);
            if (l != null)
            {
                AjouteDebug("deleteDatabasesMediaNames head=" + head + " source=" + source + " Databases are using this Medias level count=" + l.Count);
            }
            else
            {
                AjouteDebug("deleteDatabasesMediaNames head=" + head + " source=" + source + " not found");
            }
            return l;
        }
        //---------deleteDirectoryTVT--------
        string deleteDirectoryTVT(int id, int type)
        {
            string exceptionStr = "";
            EmployeeDeleteList eList = new EmployeeDeleteList();
            eList.employeeIDs.Add(id);
            // Any non-zero result from verifyIfMediaIsInUse refuses the delete before the view bag
            // or the user is even looked at.
            int retVal = verifyIfMediaIsInUse(eList);

            if (retVal != 0)
            {
                AjouteDebug("deleteDirectoryTVT not authorized(1) for ID=" + id);
                return ("error: not authorized");
            }

            myViewBag v = getViewBag(true);
            AjouteDebug("deleteDirectoryTVT id=" + id + " type=" + type);
            if (v == null)
            {
                return "error:no ViewBag";
            }

            if (v.tvtUser.webAccessval3 == TVTConst.logs.specialUserType.specialUserTypeReadOnly)
            {
                AjouteDebug("deleteDirectoryTVT not authorized for user with specialUserType=19");
                return "error: not authorized";
            }

            if (type != 0 && type != 5)
            {
                return "error:only supported for Medias";
            }
            try
            {
                int head = 0;
                if (type == 0) head = v.tvtUser.startingLevelVideos;
                if (type == 5) head = v.tvtUser.startingLevelDatabase;
                // Without a root for this type, nothing can be deleted.
                if (head == 0)
                {
                    return ("error:cannot delete user directory because there is no default media directory!");
                }
                QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                string src = "";
                // Only directory records can be deleted here. Plain items (dirType 0) are refused.
                if (mi == null || mi.dirType == 0)
                {
                    return ("error:id is not a directory!");
                }
                // The user's root folder itself can never be deleted.
                if (mi.compteur == head)
                {
                    return ("error:cannot delete master user directory!");
                }
                src = getFullMediaItemName1(v, id, "");
                src = src.TrimEnd('\\');
                // Deleting requires the same access check with the extra true argument that the
                // rename paths use first.
                if (verifyIfUserCanAccessMedia(v, src, type, true, null, true) == null)
                {
                    AjouteDebug("deleteDirectoryTVT not authorized for ID=" + id + " name=" + src);
                    return ("error: not authorized");
                }
                mi.putArgument();
                // The same "veldania" rule as in renameDirectoryTVT applies: with rights[41] equal
                // to 0, a folder with var1 bit 32768 cannot be deleted.
                if (src.ToLower().Contains("veldania") && type == 0)
                {
                    if (v.tvtUser.R.rights[41] == 0)
                    {
                        mi.putArgument();
                        if ((mi.var1 & 32768) == 32768)
                        {
                            AjouteDebug("deleteDirectoryTVT not authorized for veldania user");
                            return ("error: cannot delete legal directory with simple user rights");
                        }
                    }
                }
                string source = "";
                // Example: src "Clips\Old" with type 0 gives mediasDir\videos\Clips\Old.
                if (type == 0)
                {
                    source = mediasDir + "\\videos\\" + src;
                }
                if (type == 5)
                {
                    source = mediasDir + "\\misc\\databases\\" + src;
                }
                AjouteDebug("deleteDirectoryTVT delete directory=" + source);
                // If a sibling with the same name in any case exists, both records map to the same
                // disk folder. The folder is then kept and only this record is removed.
                bool idsDifferent = true;
                List<QuaviZo.sources.MediaItems> lmi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, mi.level, null, "");
                if (lmi != null && lmi.Count > 0)
                {
                    AjouteDebug("deleteDirectoryTVT: count=" + lmi.Count);
                    for (int i = 0; i < lmi.Count; i++)
                    {
                        if (lmi[i].compteur != mi.compteur)
                        {
                            // Example: "Promo" (id 40) and "promo" (id 41) under one parent.
                            // Deleting 40 keeps the folder on disk for 41.
                            if (string.Compare(lmi[i].name, mi.name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                AjouteDebug("deleteDirectoryTVT: doublon détecté pour id=" + mi.compteur + " et " + lmi[i].compteur + " name=" + lmi[i].name + " fullname=" + source);
                                idsDifferent = false;
                            }
                        }
                    }
                }

                // ── Soft-Delete (Archivieren) ──────────────────────
                if (QuaviZo.sources.MediaArchiveSettings.EnableSoftDelete)
                {
                    AjouteDebug("deleteDirectoryTVT: soft-delete (archive) id=" + id);
                    int archivedCount = v.myTVTHelper.TVT.tvtEVW.MediaItemsArchiveRecursiveSQL(id, true, v.tvtUser.Compteur, v.tvtUser.email);
                    // The parent level's date is updated, because the parent's contents changed.
                    updateLastModifiedDate(v, mi.level);
                    v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, id, 5, v.tvtUser.email);
                    return ("OK: " + source + " archived (soft-delete, " + archivedCount + " items)");
                }
                // ── Hard-Delete ─────────────────────────

                if (idsDifferent)
                {
                    try
                    {
                        // The recursive disk delete is best effort. A failure does not stop the
                        // record from being deleted below.
                        Directory.Delete(source, true);
                    }
                    catch
                    {
                    }
                }
                if (type == 5)  // database
                {
                    // Database folders also have their libraries removed through the helper, using
                    // the record and the user.
                    v.myTVTHelper.deleteMediaItemLibraries(mi, v.tvtUser);
                }
                if (type == 0)
                {
                    // Video folders can have a per-id config file, for example config_42.xml under
                    // misc\LegalParameters, which is removed if present.
                    string tmpName = mediasDir + "\\misc\\LegalParameters\\config_" + id + ".xml";
                    try
                    {
                        File.Delete(tmpName);
                    }
                    catch { }
                }
                // The record is removed with the disk path passed along, after the disk and the
                // side files have been handled.
                v.myTVTHelper.TVT.tvtEVW.MediaItemsDelete(id, 1, v.tvtUser.Compteur, source);
                updateLastModifiedDate(v, mi.level);
                v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, id, 5, v.tvtUser.email);
                if (type == 0)
                {
                    // Runs with the deleted folder's id after the record removal and the
                    // notification.
                    legalDocVerifeSiDoitMettreAJourFichier(v, id);
                }
                return ("OK: " + source + " deleted");
            }
            catch (System.Exception ex)
            {
                exceptionStr = "error: Exception error:" + ex.Message.ToString();
            }
            return exceptionStr;
        }
        //---------deleteDirectoryPreviewTVT--------
        int deleteDirectoryPreviewTVT(myViewBag v, int id, int type)
        {
            // Logs the call and returns 0 without touching the disk or the database.
            AjouteDebug("deleteDirectoryPreviewTVT id=" + id + " type=" + type);
            return (0);
        }
    }
}
