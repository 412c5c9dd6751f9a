/*
 * Implements the media-management actions of the controller: copying a database item into a
 * directory, moving or copying media items, creating media or database directories, creating
 * master databases, deleting media or databases, and finding the schedules that use a database
 * item. Most operations fetch the request's view bag with getViewBag(true) and give up early when
 * it is null. They build full item names with getFullMediaItemName1 and clear each name through
 * verifyIfUserCanAccessMedia before changing anything. The changes themselves go through
 * v.myTELREVEXHelper and its telrevexEVW SQL layer. The methods report results as comma-separated
 * id strings, "error:..." text or lists, and log caught exceptions through AjouteDebug instead of
 * letting them propagate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.AccessControl;
using System.Web.Http;
using DorvoMex.Models;
using System.Text;
using QuaviZo.sources;
using System.Net.Http.Headers;
using System.Data;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Copies item selectedID into directory dirID and returns the new item as a one-entry list
        /// built by addMediaItem. The caller cannot tell a missing view bag, a refused access
        /// check, a failed copy or an exception apart, because each of them returns the same empty
        /// list.
        /// </summary>
        private List<TelrevexAngMediaItem> addTELREVEXDatabase(int selectedID, int dirID)
        {
            var pl = new List<TelrevexAngMediaItem>();
            AjouteDebug("addTELREVEXDatabase  selectedID=" + selectedID + " dirID=" + dirID);

            myViewBag v = getViewBag(true);
            if (v == null) return pl;
            try
            {
                // verification de la sécurité
                string nameSource = getFullMediaItemName1(v, selectedID, "");
                // The trimmed name is both the name checked for access and the value stored as
                // modelSource in the copied file's XML further down.
                nameSource = nameSource.TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(v, nameSource, 5, false, null, false) == null)
                {
                    AjouteDebug("addTELREVEXDatabase not authorized1 for ID=" + selectedID + " name=" + nameSource);
                    return pl;
                }
                string nameDir = getFullMediaItemName1(v, dirID, "");
                nameDir = nameDir.TrimEnd('\\');
                // The destination directory is checked with the same arguments as the source, so
                // the user needs access to both ends before anything is copied.
                if (verifyIfUserCanAccessMedia(v, nameDir, 5, false, null, false) == null)
                {
                    AjouteDebug("addTELREVEXDatabase not authorized2 for ID=" + dirID + " name=" + nameDir);
                    return pl;
                }
                // copyMediaItem creates the new item under dirID on the user's behalf; the
                // returned item's compteur is the new id and realName is the path of its file on
                // disk.
                MediaItems nmei = v.myTELREVEXHelper.copyMediaItem(dirID, selectedID, v.telrevexUser);
                if (nmei != null)
                {
                    AjouteDebug("addTELREVEXDatabase new id=" + nmei.compteur + " mei.realName=" + nmei.realName);
                    // vérifie que ce fichier est bien de type tableur ...
                    if (File.Exists(nmei.realName))
                    {
                        myXML mx=new myXML();
                        // loadMyXML returns the loaded instance, which replaces the empty one
                        // created just before; a null result or an empty fields list means the
                        // copy is not treated as a spreadsheet and its XML is left as copied.
                        mx= mx.loadMyXML(nmei.realName);
                        if(mx!=null && mx.fields.Count > 0)
                        {
                            AjouteDebug("addTELREVEXDatabase OK");
                            mx.modelSource = nameSource;
                            mx.modelId = selectedID;
                            // Saving modelSource and modelId links the copy back to the item it
                            // came from, so the file records its origin by both name and id.
                            mx.saveMyXML(nmei.realName, false, false);
                        }
                        // faire une création de table pour cette database
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.createTELREVEXMediasDatabases2SQL(selectedID, nmei.compteur, false);
                    }
                    else
                    {
                        AjouteDebug("addTELREVEXDatabase cannot find " + nmei.realName);
                    }
                    // rechercher le nom de l'ancêtre
                    string rootname = getFullMediaItemName1(v, dirID, "");
                    AjouteDebug("addTELREVEXDatabase rootname=" + rootname);
                    // addMediaItem is what fills pl; without this call the method would return an
                    // empty list even after a successful copy.
                    addMediaItem(v, nmei, pl, rootname, nmei.type, 0, false, 0);
                }
                else
                {
                    AjouteDebug("addTELREVEXDatabase mei is null!");
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("addTELREVEXDatabase  Exception error:" + ex.Message.ToString());
            }
            return pl;
        }
        /// <summary>
        /// Moves, or copies when copyMode is set, the comma-separated ids in name into directory
        /// newLevel, and returns the ids handled as "id1,id2". For moves these are the original
        /// ids; for copies they are the new ids. Only type 0 is accepted.
        /// </summary>
        private string moveMediaTELREVEX(string name, int type, int newLevel, bool copyMode = false, bool doNotUpdateDatabase = false)
        {
            string res = "";
            myViewBag v = getViewBag(true);
            AjouteDebug("moveMediaTELREVEX name=" + name + " type=" + type + "newLevel=" + newLevel);
            if (v == null) return "error:no ViewBag";
            if (type != 0) return "error:only supported for Medias";
            string nameDir = getFullMediaItemName1(v, newLevel, "");
            nameDir = nameDir.TrimEnd('\\');
            // The destination is checked once, before the loop; each source item is checked again
            // inside the loop.
            if (verifyIfUserCanAccessMedia(v, nameDir, type, true, null, true) == null)
            {
                AjouteDebug("moveMediaTELREVEX error:cannot access this directory!");
                return ("error:cannot access this directory!");
            }
            try
            {
                int i;
                // oLevel keeps the parent level of the first item that is found, so after the loop
                // only that one source directory gets its last-modified date updated.
                int oLevel = 0;

                List<string> l1 = name.Split(',').ToList(); // permet de gérer la video
                if (l1 != null && l1.Count > 0)
                {
                    // sécurité l'id 1 est interdite, c'est l'id racine
                    int rootID = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getRootMediaItemIDSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, (int)DatabaseNames.Videos);
                    int videoID = v.telrevexUser.startingLevelVideos;
                    for (i = 0; i < l1.Count; i++)
                    {
                        int selectedID = 0;
                        try
                        {
                            // A non-numeric entry makes int.Parse throw; the empty catch below
                            // then skips that entry and the loop goes on with the next one.
                            selectedID = int.Parse(l1[i]);
                            if (selectedID != rootID && selectedID != videoID)
                            {
                                string originalName = getFullMediaItemName1(v, selectedID, "");
                                originalName = originalName.TrimEnd('\\');
                                AjouteDebug("moveMediaTELREVEX for ID=" + selectedID + " name=" + originalName);
                                if (verifyIfUserCanAccessMedia(v, originalName, type, true, null, true) == null)
                                {
                                    AjouteDebug("moveMediaTELREVEX not authorized for ID=" + selectedID + " name=" + originalName);
                                    // Returning here ends the whole operation: items moved earlier
                                    // in the loop stay moved, but the ids already gathered in res
                                    // are dropped in favour of this message.
                                    return ("not authorized");
                                }
                                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, selectedID);
                                if (mi == null)
                                {
                                    AjouteDebug("moveMediaTELREVEX1  mi=null for id=" + selectedID + "!");
                                }
                                else
                                {
                                    if (oLevel == 0) oLevel = mi.level;
                                    // putArgument is called before var1 is tested, in the same way
                                    // as in createMasterDbTELREVEX, where faitArgument is the call
                                    // made after var1 changes.
                                    mi.putArgument();
                                    if (mi.type == (int)DatabaseNames.Videos && mi.dirType == 1)
                                    {
                                        // si ce n'est pas un grand admin et que c'est un repertoire public c'est interdit
                                        if ((v.telrevexUser.webAccessval1 & 15) != 1)
                                        { // il faut au minimum que ce soit un admin global!
                                            if ((mi.var1 & (int)DirectoryValues.IsPublic) == (int)DirectoryValues.IsPublic)
                                            {
                                                AjouteDebug("error:cannot access this directory1!");
                                                return ("error:cannot access this directory!");
                                            }
                                        }
                                    }
                                    // This check uses the item's own name under its parent level
                                    // and passes the item itself, unlike the earlier check, which
                                    // used the name built from the id alone.
                                    string nameSource = getFullMediaItemName1(v, mi.level, mi.name);
                                    if (verifyIfUserCanAccessMedia(v, nameSource, type, true, mi, true) == null)
                                    {
                                        AjouteDebug("error:cannot access this directory!");
                                        return ("error:cannot access this directory!");
                                    }
                                    AjouteDebug("mediasDir=" + mediasDir);
                                    if (!copyMode)
                                    {
                                        // MediaItemsMove works against the mediasDir root and
                                        // records the user's Compteur; an id is added to res only
                                        // when it returns true.
                                        if (v.myTELREVEXHelper.MediaItemsMove(mediasDir, mi, newLevel, v.telrevexUser.Compteur))
                                        {
                                            string nameFinal = getFullMediaItemName1(v, newLevel, mi.name);
                                            AjouteDebug("moveMediaTELREVEX final source=" + nameSource + " dest=" + nameFinal);
                                            string tmps = mi.compteur.ToString();
                                            if (tmps != "")
                                            {
                                                // The ids accumulate in order, so moving 12 and then
                                                // 15 gives "12,15".
                                                if (res == "") res = tmps;
                                                else res += "," + tmps;
                                            }
                                            if (type == 0)
                                            {
                                                // Database entries that refer to the old path are
                                                // rewritten to the new path unless the caller passed
                                                // doNotUpdateDatabase; copies never rewrite them.
                                                if (!doNotUpdateDatabase)
                                                    updateDatabasesMediaNames(v, v.telrevexUser.startingLevelDatabase, nameSource, nameFinal, true);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // ici on copie l'élément
                                        MediaItems nmei = v.myTELREVEXHelper.copyMediaItem(newLevel, mi.compteur, v.telrevexUser);
                                        if (nmei != null)
                                        {
                                            string tmps = nmei.compteur.ToString();
                                            if (tmps != "")
                                            {
                                                if (res == "") res = tmps;
                                                else res += "," + tmps;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                    // The destination's date is updated even when nothing was moved, for example
                    // when every id was skipped or unparseable.
                    updateLastModifiedDateForDirectory(v, newLevel, DateTime.Now, true);
                    if (oLevel != 0) updateLastModifiedDateForDirectory(v, oLevel, DateTime.Now, true);
                }
                if (type == 0)
                {
                    // The early return above means type is always 0 here, so this runs whenever
                    // the loop finishes without a return or an exception.
                    legalDocVerifeSiDoitMettreAJourFichier(v, newLevel);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("moveMediaTELREVEX  Exception error:" + ex.Message.ToString());
            }
            AjouteDebug("moveMediaTELREVEX  res=" + res);
            return res;
        }

        /// <summary>
        /// Creates a subdirectory named name under rootLevel, either in the video tree (type 0) or
        /// in the database tree, and returns the new id as a string or an "error:..." message.
        /// </summary>
        private string createMediaDirectoryTELREVEX(string name, int type, int rootLevel, string title)
        {
            string res = "";
            myViewBag v = getViewBag(true);
            name = name.Trim();
            AjouteDebug("createMediaDirectoryTELREVEX name=" + name + " type=" + type + " rootLevel=" + rootLevel + " title=" + title);
            if (v == null) return "error:no ViewBag";
            if (type != 0 && type != (int)DatabaseNames.Databases) return "error:only supported for Medias";
            // Level 0 cannot be a parent, and users whose webAccessval3 is 19 cannot create
            // directories at all.
            if (rootLevel == 0) return "error:cannot create directory for level=0!";
            if (v.telrevexUser.webAccessval3 == 19)
            {
                AjouteDebug("createMediaDirectoryTELREVEX not authorized for user with specialUserType=19");
                return "error: not authorized";
            }

            // The name is sanitized before the validity check and the duplicate check, so both of
            // them see the sanitized form.
            name = sanitizeFilename(name);

            // verification de la sécurité
            string nameDir = getFullMediaItemName1(v, rootLevel, "");
            nameDir = nameDir.TrimEnd('\\');
            if (verifyIfUserCanAccessMedia(v, nameDir, type, true, null, true) == null)
            {
                AjouteDebug("createMediaDirectoryTELREVEX not authorized for ID=" + rootLevel + " name=" + nameDir);
                return ("error:not authorized");
            }
            try
            {
                // valideNomDirectory runs after sanitizing, so a name can still be refused here
                // with a message about valid characters.
                bool bAllowedStr = v.myTELREVEXHelper.valideNomDirectory(name);
                if (bAllowedStr == false)
                {
                    res = "error:please use only valid characters";
                }
                else
                {
                    int typeC = (int)DatabaseNames.Videos;
                    // typeC maps type 0 to the Videos tree and keeps Databases as it is; it is the
                    // type used to look up and create the item, while type is still used for the
                    // access checks.
                    switch (type)
                    {
                        case 0:
                            typeC = (int)DatabaseNames.Videos;
                            break;
                        case (int)DatabaseNames.Databases:
                            typeC = (int)DatabaseNames.Databases;
                            break;
                    }
                    // recherche si ce nom existe deja
                    string nameDir1 = getFullMediaItemName1(v, rootLevel, "");
                    nameDir1 = nameDir1.TrimEnd('\\');
                    // This repeats the access check made before the try with the same name and
                    // arguments.
                    if (verifyIfUserCanAccessMedia(v, nameDir1, type, true, null, true) == null)
                    {
                        AjouteDebug("error:cannot access this directory!");
                        return ("error:cannot access this directory!");
                    }
                    // An item with the same name already under rootLevel makes the method return
                    // an error instead of creating a duplicate.
                    MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL(name, rootLevel, typeC, false);
                    if (mi != null)
                    {
                        AjouteDebug("createMediaDirectoryTELREVEX error:" + name + " already exists in destination directory!");
                        return ("error:" + name + " already exists in destination directory!");
                    }
                    // createMediaItemsDirectory returns 0 on failure, which the else branch turns
                    // into "error:cannot create ID".
                    int newID = v.myTELREVEXHelper.createMediaItemsDirectory(rootLevel, typeC, name, true);
                    if (newID != 0)
                    {
                        AjouteDebug("createMediaDirectoryTELREVEX  newID=" + newID);
                        // The title arrives Base64-encoded UTF-8; a malformed value makes
                        // FromBase64String throw, and the outer catch then returns "error:..."
                        // even though the directory item has already been created.
                        if (title != "")
                        {
                            MediaItems nmei = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, newID);
                            if (nmei != null)
                            {
                                byte[] data = System.Convert.FromBase64String(title);
                                nmei.title = System.Text.Encoding.UTF8.GetString(data);
                                AjouteDebug("createMediaDirectoryTELREVEX  title=" + title);
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(nmei, v.telrevexUser.Compteur);
                            }
                        }
                        // recherche le nom complet de cet id
                        string fullname = getFullMediaItemName1(v, newID, "");
                        // The insert is recorded for the new id only after the item, and any
                        // title, have been written.
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, (int)DBOp.INSERT_DB, v.myTELREVEXHelper.TELREVEX.IDMachine, newID, (int)DATABASEI.DATATABLE, v.telrevexUser.email);
                        // updateLastModifiedDate is called with the new id.
                        updateLastModifiedDate(v, newID);
                        // devrait toujours etre le cas
                        fullname = fullname.TrimEnd('\\');
                        if (fullname != "")
                        {
                            // The on-disk location depends on the tree: mediasDir\videos\ for
                            // media and mediasDir\misc\Databases\ for databases, followed by the
                            // item's full name.
                            switch (type)
                            {
                                case 0:
                                    fullname = mediasDir + "\\videos\\" + fullname;
                                    break;
                                case (int)DatabaseNames.Databases:
                                    fullname = mediasDir + "\\misc\\Databases\\" + fullname;
                                    break;
                            }
                            AjouteDebug("createMediaDirectoryTELREVEX  source=" + fullname);
                            // A dummy last segment is appended so that the real directory is
                            // created as a parent; the same call in createMasterDbTELREVEX is
                            // given a file path.
                            fullname += @"\toto";
                            // devrait être créé avec le nom complet!
                            v.myTELREVEXHelper.TELREVEX.creeTousDirectory(fullname);
                        }
                        // The new id is returned even if fullname came back empty and no folder
                        // was created on disk.
                        res = newID.ToString();
                    }
                    else
                    {
                        res = "error:cannot create ID";
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("createMediaDirectoryTELREVEX  Exception error:" + ex.Message.ToString());
                res = "error:" + ex.Message.ToString();
            }
            AjouteDebug("createMediaDirectoryTELREVEX  res=" + res);
            return res;
        }

        // masterDb est toujours créer dans un repertoire /misc/Databases
        private void transformeDatabaseEnMasterDb(MediaItems newMei, string root)
        {
            // Lists the files directly in root and logs every name except masterDb.xml, compared
            // without regard to case. It makes no other change, and newMei is not read. If root is
            // missing, Directory.GetFiles throws and the outer catch logs the error.
            AjouteDebug("transformeDatabaseEnMasterDb  root=" + root);

            try
            {
                // recupere tous les fichiers à copier
                var sourceFiles = Directory.GetFiles(root);
                foreach (var sourceFile in sourceFiles)
                {
                    try
                    {
                        string fileName = System.IO.Path.GetFileName(sourceFile);
                        if (String.Compare(fileName, "masterDb.xml", StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            AjouteDebug("transformeDatabaseEnMasterDb file " + fileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        AjouteDebug("transformeDatabaseEnMasterDb1  Exception error:" + ex.Message.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("transformeDatabaseEnMasterDb  Exception error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Creates a database directory under rootLevel, flags it as a MasterDb, adds a
        /// masterDb.xml file item inside it, and fills that file from the _default template.
        /// Returns the new directory id or an "error:..." message. The emergency value is only
        /// logged.
        /// </summary>
        private string createMasterDbTELREVEX(string name, int rootLevel, int emergency, string title)
        {
            int type = (int)DatabaseNames.Databases;
            string res = "";
            myViewBag v = getViewBag(true);
            name = name.Trim();
            AjouteDebug("createMasterDbTELREVEX name=" + name + " type=" + type + " rootLevel=" + rootLevel + " emergency=" + emergency + " title=" + title);
            if (v == null) return "error:no ViewBag";
            if (rootLevel == 0) return "error:cannot create directory for level=0!";

            // verification de la sécurité
            string nameDir = getFullMediaItemName1(v, rootLevel, "");
            nameDir = nameDir.TrimEnd('\\');
            // The parent is always checked as a database tree, because type is fixed to Databases
            // for this method.
            if (verifyIfUserCanAccessMedia(v, nameDir, (int)DatabaseNames.Databases, true, null, true) == null)
            {
                AjouteDebug("createMasterDbTELREVEX not authorized for ID=" + rootLevel + " name=" + nameDir);
                return ("error:not authorized");
            }
            try
            {
                bool bAllowedStr = v.myTELREVEXHelper.valideNomDirectory(name);
                if (bAllowedStr == false)
                {
                    res = "error:please use only valid characters";
                }
                else
                {
                    // recherche si ce nom existe deja
                    MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL(name, rootLevel, type, false);
                    if (mi != null)
                    {
                        AjouteDebug("createMasterDbTELREVEX error:" + name + " already exists in destination directory!");
                        return ("error:" + name + " already exists in destination directory!");
                    }
                    // cette fonction genère les bons paramètres pour une directory MasterDb
                    int newID = v.myTELREVEXHelper.createMediaItemsDirectory(rootLevel, type, name, true);
                    if (newID != 0)
                    {
                        AjouteDebug("createMasterDbTELREVEX  newID=" + newID);
                        string fullname = getFullMediaItemName1(v, newID, "");
                        MediaItems nmei = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, newID);
                        if (nmei != null)
                        {
                            nmei.putArgument();
                            // The flag is added only when its bit is clear, so the addition acts
                            // as a bitwise OR; adding it again when it is already set would carry
                            // into other bits of var1.
                            if ((nmei.var1 & (int)DirectoryValues.MasterDb) != (int)DirectoryValues.MasterDb)
                            {
                                nmei.var1 = nmei.var1 + (int)DirectoryValues.MasterDb;
                                // faitArgument follows the change to var1, and
                                // updateModifsMediaItems below then saves the item together with
                                // any title.
                                nmei.faitArgument();
                            }
                            if (title != "")
                            {
                                // The title is decoded as Base64 UTF-8, as in
                                // createMediaDirectoryTELREVEX; an invalid value throws into the
                                // outer catch after the directory item already exists.
                                byte[] data = System.Convert.FromBase64String(title);
                                nmei.title = System.Text.Encoding.UTF8.GetString(data);
                                AjouteDebug("createMasterDbTELREVEX get title=" + nmei.title);
                            }
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(nmei, v.telrevexUser.Compteur);
                        }
                        // The directory insert is recorded before the file item is created, and
                        // the file item gets its own INSERT_DB record further down.
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, (int)DBOp.INSERT_DB, v.myTELREVEXHelper.TELREVEX.IDMachine, newID, (int)DATABASEI.DATATABLE, v.telrevexUser.email);
                        // devrait toujours etre le cas
                        fullname = fullname.TrimEnd('\\');
                        if (fullname != "")
                        {
                            fullname = mediasDir + "\\misc\\Databases\\" + fullname;
                            // Here creeTousDirectory receives a real file path, so the directory
                            // is made as its parent.
                            fullname += "\\masterDb.xml";
                            AjouteDebug("createMasterDbTELREVEX  source=" + fullname);
                            // devrait être créer avec le nom complet!
                            v.myTELREVEXHelper.TELREVEX.creeTousDirectory(fullname);
                            // The masterDb.xml entry is created as a child of newID in the
                            // database tree, with the item's display name set to the directory
                            // name.
                            MediaItems nmei1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(newID,
                                (int)DatabaseNames.Databases, 0, v.myTELREVEXHelper.TELREVEX.myCompanyID, name, "masterDb.xml", 0, 0, v.telrevexUser.email);
                            if (nmei1 != null)
                            {
                                string source = mediasDir + "\\misc\\Databases\\_default\\masterdb.xml";
                                if (!System.IO.File.Exists(source))
                                {
                                    AjouteDebug("createMasterDbTELREVEX  cannot find " + source);
                                }
                                else
                                {
                                    // The template overwrites any existing masterDb.xml; if the
                                    // template is missing, the file item still exists and is still
                                    // recorded, but no file is written.
                                    System.IO.File.Copy(source, fullname, true);
                                    // mettre à jour si nécessaire l'intérieur du fichier
                                    myXML mx = new myXML();
                                    mx = mx.loadMyXML(fullname);
                                    if (mx != null)
                                    {
                                        // var4 in the copied XML stores the id of the masterDb.xml
                                        // item, so the file records which item it belongs to.
                                        mx.var4 = nmei1.compteur.ToString();
                                        mx.saveMyXML(fullname, false, false);
                                    }
                                }
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, (int)DBOp.INSERT_DB, v.myTELREVEXHelper.TELREVEX.IDMachine, nmei1.compteur, (int)DATABASEI.DATATABLE, v.telrevexUser.email);
                            }
                        }
                        // The directory id is returned whether or not the file item or the
                        // template copy succeeded.
                        res = newID.ToString();
                    }
                    else
                    {
                        res = "error:cannot create ID";
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("createMasterDbTELREVEX  Exception error:" + ex.Message.ToString());
                res = "error:" + ex.Message.ToString();
            }
            AjouteDebug("createMasterDbTELREVEX  res=" + res);
            return res;
        }

        // si type = 0 supprime un/des medias, type=5 supprime une/des database
        private string deleteMediaTELREVEX(string name, int type, bool deleteFromPlaylist = false)
        {
            // res collects the fragments returned by deleteMediaTELREVEX1 for each id in the
            // comma-separated name list.
            string res = "", tmps;
            myViewBag v = getViewBag(true);
            AjouteDebug("deleteMediaTELREVEX name=" + name + " type=" + type);
            if (v == null) return "error:no ViewBag";
            if (type != 0 && type != (int)DatabaseNames.Databases)
                return "error:only supported for Medias or databases";
            try
            {
                int i;
                List<string> l1 = name.Split(',').ToList(); // permet de gérer la video
                if (l1 != null && l1.Count > 0)
                {
                    // sécurité l'id 1 est interdite, c'est l'id racine
                    int rootID = 0;
                    int videoID = 0;
                    if (type == 0)
                    {
                        rootID = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getRootMediaItemIDSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, (int)DatabaseNames.Videos);
                        videoID = v.telrevexUser.startingLevelVideos;
                    }
                    if (type == (int)DatabaseNames.Databases)
                    {
                        rootID = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getRootMediaItemIDSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, (int)DatabaseNames.Databases);
                        videoID = v.telrevexUser.startingLevelDatabase;
                    }
                    MediaItems mei=null;
                    bool needComma = false;
                    // needComma is false only for the first of several ids; with a single id it is
                    // true from the start, so deleteMediaTELREVEX1 receives true in that case too.
                    if (l1.Count == 1) needComma = true;
                    for (i = 0; i < l1.Count; i++)
                    {
                        int selectedID = 0;
                        try
                        {
                            // An unparseable entry leaves selectedID at 0, and that value is then
                            // compared with the protected ids like any other.
                            selectedID = int.Parse(l1[i]);
                        }
                        catch
                        {

                        }
                        if (selectedID != rootID && selectedID != videoID)
                        {
                            // Only the first eligible item is fetched, and this happens before its
                            // delete call; its parent level is the only directory whose
                            // last-modified date is updated after the loop.
                            if(mei==null)
                                mei = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, selectedID);
                            // The false argument and deleteFromPlaylist are passed through
                            // unchanged for every id; a null result adds nothing to res.
                            tmps = deleteMediaTELREVEX1(v, selectedID, type, false, needComma, deleteFromPlaylist);
                            if (tmps != null)
                            {
                                res += tmps;
                            }
                            needComma = true;
                        }
                    }
                    if (mei != null)
                    {
                        updateLastModifiedDateForDirectory(v, mei.level, DateTime.Now, true);
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("deleteMediaTELREVEX  Exception error:" + ex.Message.ToString());
            }
            AjouteDebug("deleteMediaTELREVEX  res=" + res);
            return res;
        }
        /// <summary>
        /// Returns the schedule levels that use the media under level, with entries removed when an
        /// earlier entry appears among their schedule parents. Returns null when the item is not
        /// found or when the lookup fails before the list is assigned.
        /// </summary>
        public List<int> verifyIfDatabasesIsInUse(myViewBag v, int level)
        {
            List<int> res = null;
            try
            {
                string sIds = "";
                var mei = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level);
                if (mei != null)
                {
                    AjouteDebug("verifyIfDatabasesIsInUse name=" + mei.name + " dirType=" + mei.dirType);
                    // For a directory, the ids of all descendant items of type Media are gathered;
                    // for any other item, only its own id is used.
                    if (mei.dirType == (int)DirectoryTypes.Directory)
                    {
                        // il faut récupérer les médias enfants pour voir si l'un d'eux est dans cette liste
                        var l = v.myTELREVEXHelper.getAllChildMedias(mei, null);
                        if (l != null)
                        {
                            AjouteDebug("verifyIfDatabasesIsInUse count=" + l.Count);
                            for (int i = 0; i < l.Count; i++)
                            {
                                if (l[i].dirType == (int)DirectoryTypes.Media)
                                {
                                    // The ids are joined with commas, so two media 12 and 15 give
                                    // "12,15"; a directory with no media children sends an empty
                                    // string.
                                    if (sIds != "") sIds += ",";
                                    sIds += l[i].compteur.ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        if (sIds != "") sIds += ",";
                        sIds += mei.compteur.ToString();
                    }
                    AjouteDebug("verifyIfDatabasesIsInUse s=" + sIds);
                    res = v.myTELREVEXHelper.TELREVEX.telrevexEVW.findScheduleLevelsUsedByPlaylists(sIds);
                    // Pruning only runs when there are at least two levels, because index 0 is
                    // never removed.
                    if (res != null && res.Count > 1)
                    {
                        AjouteDebug("verifyIfDatabasesIsInUse res.Count=" + res.Count + " res=" + string.Join(",", res));
                        // Walking from the end lets RemoveAt(i) shrink the list without shifting
                        // the entries still to be visited, which all have lower indexes.
                        for (int i = res.Count - 1; i > 0; i--)
                        {
                            bool alreadyPresent = false;
                            string s = getScheduleParents1(v, res[i], "");
                            AjouteDebug("verifyIfDatabasesIsInUse for res[" + i + "] s=" + s);
                            if (s != "")
                            {
                                List<string> l2 = s.Split(',').ToList();
                                if (l2 != null && l2.Count > 1)
                                {
                                    // The first entry of the parent string is skipped; each later
                                    // entry is compared with the entries before index i. For
                                    // example, with res = [3, 8], if the parents of 8 list 3 from
                                    // position 1 on, 8 is removed and [3] remains.
                                    for (int j = 1; j < l2.Count; j++)
                                    {
                                        // A non-numeric entry throws into the outer catch; res has
                                        // already been assigned by then, so the caller gets the
                                        // list as partly pruned at that point.
                                        int id = int.Parse(l2[j]);
                                        for (int k = 0; k < i; k++)
                                        {
                                            if (id == res[k])
                                            {
                                                AjouteDebug("verifyIfDatabasesIsInUse déjà présent");
                                                alreadyPresent = true;
                                            }
                                        }
                                    }
                                }
                            }
                            if (alreadyPresent)
                            {
                                AjouteDebug("verifyIfDatabasesIsInUse remove at " + i + " valeur=" + res[i]);
                                res.RemoveAt(i);
                            }
                        }
                    }
                    if (res == null || res.Count == 0)
                    {
                        AjouteDebug("verifyIfDatabasesIsInUse nothing");
                    }
                    else
                    {
                        AjouteDebug("verifyIfDatabasesIsInUse res=" + string.Join(",", res));
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("verifyIfDatabasesIsInUse error: " + ex.Message);
            }
            return res;
        }
    }
}
