/*
 * Reads technical properties of media files through the MediaInfo library, and writes or loads the
 * database definitions of ID fields, lists and categories. chargeIDInfosFile fills an IDRens with
 * key/value entries from MediaInfo, picking image fields or video-and-audio fields by file
 * extension. getMediaInfoSize extracts a pixel size and getMediaInfoDuration a duration in
 * milliseconds. The sauve methods pick a backend from TELREVEX.typeDB; on the OleDb path they open
 * one connection and pass it to the effectueModifs methods, which turn each change object's Action
 * into a DELETE, UPDATE or INSERT and, after an insert, read the new key back with @@Identity on
 * that same connection. chercheCategoryCE reads categories from SQL Server CE and reorders them by
 * a stored position.
 */
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using System;
using System.Data;
using System.Linq;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Appends to idr._lidInfo one entry per MediaInfo property of the file at name: a general
        /// group first, then either an image group or a video group followed by an audio group.
        /// Entries are only appended, never replaced, so one key can appear once per group, in the
        /// order added. An exception is caught, its message kept in error and logged, and entries
        /// already appended stay in the list.
        /// </summary>
        public void chargeIDInfosFile(IDRens idr,string name) {
           
             try {

             // Each call creates its own MediaInfo object and opens the file in it.
             MediaInfoLib.MediaInfo MI = new MediaInfoLib.MediaInfo();
           
                 // MediaInfo answers this option with an empty string when the loaded library
                 // cannot serve the requested version; the method then logs and returns before
                 // touching idr.
                 string ver = MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0");
            if (ver.Length == 0)
            {
                TELREVEX.AjouteDebug("MediaInfo.Dll: this version of the DLL is not compatible");
                return;
            }
                // b becomes true when the extension is in the list below and selects the image
                // branch instead of video and audio; it stays false for a name without a dot.
                bool b = false;

                    String extension;
                    // The last dot anywhere in name is used, so "clip.final.JPG" gives "JPG"; if
                    // the only dot is in a directory name, the extension holds the rest of the
                    // path and matches nothing.
                    int p1 = name.LastIndexOf('.');
                    if (p1 != -1) {
                        extension = name.Substring(p1 + 1);

                        // Extensions read through the Image stream kind, including non-picture
                        // types such as doc, pdf or exe; any extension not listed is read as video
                        // and audio.
                        List<string> tfile = new List<string>();

                        tfile.Add("tga");
                        tfile.Add("cr2");
                        tfile.Add("tif");
                        tfile.Add("jpeg");
                        tfile.Add("jpg");
                        tfile.Add("png");
                        tfile.Add("bmp");
                        tfile.Add("doc");
                        tfile.Add("docx");
                        tfile.Add("txt");
                        tfile.Add("pdf");
                        tfile.Add("psd");
                        tfile.Add("gif");
                        tfile.Add("tiff");
                        tfile.Add("swf");
                        tfile.Add("flv");
                        tfile.Add("fla");
                        tfile.Add("xls");
                        tfile.Add("xlsx");
                        tfile.Add("xlsm");
                        tfile.Add("xlsmx");
                        tfile.Add("indd");
                        tfile.Add("eps");
                        tfile.Add("ai");
                        tfile.Add("exe");
                        tfile.Add("dmg");
                        tfile.Add("aep");
                        tfile.Add("prproj");
                        tfile.Add("etc");

                        // Case-insensitive linear search: "PNG" matches "png", and the loop stops
                        // at the first hit.
                        for (int i = 0; i < tfile.Count; i++) {
                            if (extension.Equals(tfile[i], StringComparison.InvariantCultureIgnoreCase)) {
                                b = true;
                                break;
                            }
                        }
                    }

                    // GetShortPathName writes a short form of name into shortPath, bounded by its
                    // capacity of 255 characters, and MediaInfo opens that string rather than
                    // name.
                    StringBuilder shortPath = new StringBuilder(255);
                    GetShortPathName(name, shortPath, shortPath.Capacity);
                    string filename = shortPath.ToString();
                    MI.Open(filename);

                    // Each IDInfosFileElt pairs a key string with a value; the entries with an
                    // empty value and 10 as last argument are added at the start of each group,
                    // ahead of the values of that group.
                    idr._lidInfo.Add(IDInfosFileElt("383", "", 10));
                    // The full original name is stored here, not the short path that was opened.
                    idr._lidInfo.Add(IDInfosFileElt("155", name, 0));
                    // MI.Get(kind, 0, index) reads the property at that index of the first stream
                    // of the given kind; the returned text is stored as is.
                    idr._lidInfo.Add(IDInfosFileElt("344", MI.Get(MediaInfoLib.StreamKind.General, 0, 81), 0));
                    idr._lidInfo.Add(IDInfosFileElt("345", MI.Get(MediaInfoLib.StreamKind.General, 0, 114), 0));
                    idr._lidInfo.Add(IDInfosFileElt("346", MI.Get(MediaInfoLib.StreamKind.General, 0, 115), 0));
                    idr._lidInfo.Add(IDInfosFileElt("347", MI.Get(MediaInfoLib.StreamKind.General, 0, 259), 0));
                    idr._lidInfo.Add(IDInfosFileElt("348", MI.Get(MediaInfoLib.StreamKind.General, 0, 147), 0));
                    idr._lidInfo.Add(IDInfosFileElt("349", MI.Get(MediaInfoLib.StreamKind.General, 0, 200), 0));
                    idr._lidInfo.Add(IDInfosFileElt("350", MI.Get(MediaInfoLib.StreamKind.General, 0, 186), 0));
                    idr._lidInfo.Add(IDInfosFileElt("351", MI.Get(MediaInfoLib.StreamKind.General, 0, 168), 0));
                    idr._lidInfo.Add(IDInfosFileElt("352", MI.Get(MediaInfoLib.StreamKind.General, 0, 183), 0));
                    idr._lidInfo.Add(IDInfosFileElt("353", MI.Get(MediaInfoLib.StreamKind.General, 0, 152), 0));
                    idr._lidInfo.Add(IDInfosFileElt("354", MI.Get(MediaInfoLib.StreamKind.General, 0, 157), 0));
                    idr._lidInfo.Add(IDInfosFileElt("355", MI.Get(MediaInfoLib.StreamKind.General, 0, 231), 0));
                    idr._lidInfo.Add(IDInfosFileElt("356", MI.Get(MediaInfoLib.StreamKind.General, 0, 179), 0));
                    idr._lidInfo.Add(IDInfosFileElt("357", MI.Get(MediaInfoLib.StreamKind.General, 0, 201), 0));
                    idr._lidInfo.Add(IDInfosFileElt("358", MI.Get(MediaInfoLib.StreamKind.General, 0, 206), 0));
                    idr._lidInfo.Add(IDInfosFileElt("359", MI.Get(MediaInfoLib.StreamKind.General, 0, 208), 0));
                    idr._lidInfo.Add(IDInfosFileElt("380", MI.Get(MediaInfoLib.StreamKind.General, 0, 76), 0));
                    idr._lidInfo.Add(IDInfosFileElt("360", MI.Get(MediaInfoLib.StreamKind.General, 0, 47), 0));
                    idr._lidInfo.Add(IDInfosFileElt("361", MI.Get(MediaInfoLib.StreamKind.General, 0, 85), 0));
                    idr._lidInfo.Add(IDInfosFileElt("362", MI.Get(MediaInfoLib.StreamKind.General, 0, 87), 0));
                    idr._lidInfo.Add(IDInfosFileElt("363", MI.Get(MediaInfoLib.StreamKind.General, 0, 93), 0));
                   
                    // Image branch: four values from the first Image stream, after a group entry
                    // of its own.
                    if (b) {
                            idr._lidInfo.Add(IDInfosFileElt("862", "", 10));
                            idr._lidInfo.Add(IDInfosFileElt("386", MI.Get(MediaInfoLib.StreamKind.Image, 0, 13), 0));
                            idr._lidInfo.Add(IDInfosFileElt("364", MI.Get(MediaInfoLib.StreamKind.Image, 0, 33), 0));
                            idr._lidInfo.Add(IDInfosFileElt("365", MI.Get(MediaInfoLib.StreamKind.Image, 0, 35), 0));
                            idr._lidInfo.Add(IDInfosFileElt("368", MI.Get(MediaInfoLib.StreamKind.Image, 0, 39), 0));

                        } else {
                            // Video then audio, each group starting with its own entry; in this
                            // branch key 344 ends up three times in the list and 360, 370 and 373
                            // twice, so readers of _lidInfo see those keys more than once.
                            idr._lidInfo.Add(IDInfosFileElt("382", "", 10));
                            idr._lidInfo.Add(IDInfosFileElt("344", MI.Get(MediaInfoLib.StreamKind.Video, 0, 68), 0));
                            idr._lidInfo.Add(IDInfosFileElt("364", MI.Get(MediaInfoLib.StreamKind.Video, 0, 85), 0));
                            idr._lidInfo.Add(IDInfosFileElt("365", MI.Get(MediaInfoLib.StreamKind.Video, 0, 89), 0));
                            idr._lidInfo.Add(IDInfosFileElt("366", MI.Get(MediaInfoLib.StreamKind.Video, 0, 98), 0));
                            idr._lidInfo.Add(IDInfosFileElt("367", MI.Get(MediaInfoLib.StreamKind.Video, 0, 78), 0));
                            idr._lidInfo.Add(IDInfosFileElt("368", MI.Get(MediaInfoLib.StreamKind.Video, 0, 125), 0));
                            idr._lidInfo.Add(IDInfosFileElt("369", MI.Get(MediaInfoLib.StreamKind.Video, 0, 108), 0));
                            idr._lidInfo.Add(IDInfosFileElt("370", MI.Get(MediaInfoLib.StreamKind.Video, 0, 42), 0));
                            idr._lidInfo.Add(IDInfosFileElt("371", MI.Get(MediaInfoLib.StreamKind.Video, 0, 12), 0));
                            idr._lidInfo.Add(IDInfosFileElt("372", MI.Get(MediaInfoLib.StreamKind.Video, 0, 75), 0));
                            idr._lidInfo.Add(IDInfosFileElt("373", MI.Get(MediaInfoLib.StreamKind.Video, 0, 148), 0));
                            idr._lidInfo.Add(IDInfosFileElt("381", "", 10));
                            idr._lidInfo.Add(IDInfosFileElt("344", MI.Get(MediaInfoLib.StreamKind.Audio, 0, 61), 0));
                            idr._lidInfo.Add(IDInfosFileElt("360", MI.Get(MediaInfoLib.StreamKind.Audio, 0, 12), 0));
                            idr._lidInfo.Add(IDInfosFileElt("374", MI.Get(MediaInfoLib.StreamKind.Audio, 0, 18), 0));
                            idr._lidInfo.Add(IDInfosFileElt("370", MI.Get(MediaInfoLib.StreamKind.Audio, 0, 37), 0));
                            idr._lidInfo.Add(IDInfosFileElt("375", MI.Get(MediaInfoLib.StreamKind.Audio, 0, 63), 0));
                            idr._lidInfo.Add(IDInfosFileElt("376", MI.Get(MediaInfoLib.StreamKind.Audio, 0, 65), 0));
                            idr._lidInfo.Add(IDInfosFileElt("377", MI.Get(MediaInfoLib.StreamKind.Audio, 0, 72), 0));
                            idr._lidInfo.Add(IDInfosFileElt("378", MI.Get(MediaInfoLib.StreamKind.Audio, 0, 77), 0));
                            idr._lidInfo.Add(IDInfosFileElt("379", MI.Get(MediaInfoLib.StreamKind.Audio, 0, 81), 0));
                            idr._lidInfo.Add(IDInfosFileElt("373", MI.Get(MediaInfoLib.StreamKind.Audio, 0, 110), 0));
                        }
                    MI.Close();
                 } catch (Exception ex) {
                    // The message is kept in the class's error field and logged; the caller gets
                    // no other signal that loading failed.
                    error = ex.Message;
                    TELREVEX.AjouteDebug("chargeIDInfosFile ERROR:"+ error);
                
             }
            finally
            {
               
              }
             
        }

        
        /// <summary>
        /// Returns the pixel width and height through w and h, read from the first Image stream for
        /// listed extensions and from the first Video stream otherwise. Both start at 0, so an
        /// incompatible library, a failed open or unparsable text leaves them at 0; if only the
        /// height fails to parse, w keeps the parsed width.
        /// </summary>
        public void getMediaInfoSize(string name, out int w, out int h) {
            h = 0;
            w = 0;
            try {

                MediaInfoLib.MediaInfo MI = new MediaInfoLib.MediaInfo();

                string ver = MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0");
                if (ver.Length == 0) {
                    TELREVEX.AjouteDebug("MediaInfo.Dll: this version of the DLL is not compatible");
                    return ;
                }
                // Same extension test as in chargeIDInfosFile; the two lists must stay in step for
                // size and info to read the same stream kind.
                bool b = false;

                String extension;
                int p1 = name.LastIndexOf('.');
                if (p1 != -1) {
                    extension = name.Substring(p1 + 1);

                    List<string> tfile = new List<string>();

                    tfile.Add("tga");
                    tfile.Add("cr2");
                    tfile.Add("tif");
                    tfile.Add("jpeg");
                    tfile.Add("jpg");
                    tfile.Add("png");
                    tfile.Add("bmp");
                    tfile.Add("doc");
                    tfile.Add("docx");
                    tfile.Add("txt");
                    tfile.Add("pdf");
                    tfile.Add("psd");
                    tfile.Add("gif");
                    tfile.Add("tiff");
                    tfile.Add("swf");
                    tfile.Add("flv");
                    tfile.Add("fla");
                    tfile.Add("xls");
                    tfile.Add("xlsx");
                    tfile.Add("xlsm");
                    tfile.Add("xlsmx");
                    tfile.Add("indd");
                    tfile.Add("eps");
                    tfile.Add("ai");
                    tfile.Add("exe");
                    tfile.Add("dmg");
                    tfile.Add("aep");
                    tfile.Add("prproj");
                    tfile.Add("etc");

                    for (int i = 0; i < tfile.Count; i++) {
                        if (extension.Equals(tfile[i], StringComparison.InvariantCultureIgnoreCase)) {
                            b = true;
                            break;
                        }
                    }
                }

                // As in chargeIDInfosFile, MediaInfo opens the short form of the path.
                StringBuilder shortPath = new StringBuilder(255);
                GetShortPathName(name, shortPath, shortPath.Capacity);
                string filename = shortPath.ToString();
                MI.Open(filename);
                string s1, s2;

                s1 = "";
                s2 = "";
                if (b) {
                    s1 = MI.Get(MediaInfoLib.StreamKind.Image, 0, 32);
                    s2 = MI.Get(MediaInfoLib.StreamKind.Image, 0, 34);
                } else {
                    s1 = MI.Get(MediaInfoLib.StreamKind.Video, 0, 86);
                    s2 = MI.Get(MediaInfoLib.StreamKind.Video, 0, 90);   
                }

                // Text such as "1 920 pixels" becomes "1920": the word "pixels" and every space
                // are removed before Int32.Parse.
                if (s1.Contains("pixels")) {
                    s1 = s1.Replace("pixels", "");
                }
                if (s2.Contains("pixels")) {
                    s2 = s2.Replace("pixels", "");
                }
                if (s1.Contains(" ")) {
                    s1 = s1.Replace(" ", "");
                }
                if (s2.Contains(" ")) {
                    s2 = s2.Replace(" ", "");
                }

                // The file is closed before parsing, so a parse exception does not skip Close.
                MI.Close();
                // An empty or non-numeric string makes Int32.Parse throw; the catch logs it and
                // the out values keep what was assigned so far.
                w = Int32.Parse(s1);
                h = Int32.Parse(s2);
                
            } catch (Exception ex) {
                error = ex.Message;
                TELREVEX.AjouteDebug("getMediaInfoSiz ERROR:" + error);
            }
            finally {
               
            }
          
        }
        /// <summary>
        /// Returns the duration of the first Audio stream in milliseconds, or 0 when the library is
        /// incompatible, the value is empty or not in hours:minutes:seconds.fraction form, or any
        /// error occurs. Unlike the two methods above it opens name directly and does no extension
        /// test.
        /// </summary>
        public int getMediaInfoDuration(string name)
        {
            int res = 0;
            try
            {

                MediaInfoLib.MediaInfo MI = new MediaInfoLib.MediaInfo();

                string ver = MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0");
                if (ver.Length == 0)
                {
                    TELREVEX.AjouteDebug("MediaInfo.Dll: this version of the DLL is not compatible");
                    return res;
                }

                MI.Open(name);
                string duration;
                // Expected text form is hours:minutes:seconds.fraction; each part is cut off at
                // its separator and parsed in turn, and the remainder carries on to the next step.
                duration = MI.Get(MediaInfoLib.StreamKind.Audio, 0, 61);
                // This inner catch swallows parse errors so that MI.Close below still runs; res is
                // only assigned after all three parts parse, so a failure leaves it at 0.
                try {
                    string s;
                    int ind;
                    int hours = 0;
                    int minu = 0;
                    int sec = 0;
                    if (duration != "") {
                        ind = duration.IndexOf(':');
                        if (ind != -1) {
                            s = duration.Substring(0, ind);
                            duration = duration.Substring(ind + 1);
                            hours = Int32.Parse(s);
                            ind = duration.IndexOf(':');
                            if (ind != -1) {
                                s = duration.Substring(0, ind);
                                duration = duration.Substring(ind + 1);
                                minu = Int32.Parse(s);
                                ind = duration.IndexOf('.');
                                if (ind != -1) {
                                    s = duration.Substring(0, ind);
                                    duration = duration.Substring(ind + 1);
                                    sec = Int32.Parse(s);
                                    // Example: "01:02:03.456" gives hours 1, minutes 2, seconds 3,
                                    // so res = 3 + 120 + 3600 = 3723, then 3723000; the fraction
                                    // after the dot is dropped, so the result is always whole
                                    // seconds times 1000.
                                    res = sec + minu * 60 + hours * 3600;
                                    res *= 1000;
                                }
                            }

                        }
                    }
                } catch { }

                MI.Close();

            }
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("chargeIDInfosFile ERROR:" + error);

            }
            finally
            {

            }

            return res;
        }

        //--------------------

        public void effectueModifsIDListesWindow(ref OleDbConnection myConnection, valiseAModifIDListe1 vl) {
            // Applies one list-entry change to RensListeTable on the caller's open connection,
            // chosen by vl.Action; any other action value does nothing. Exceptions are not caught
            // here and reach the caller.
            string strSQL;
            OleDbCommand myCommand;
            switch (vl.Action) {
                case modifIDAction.DELETE_ID:
                    // Removes the row whose key CompteurLR matches; numeric values are written
                    // into the SQL text with ToString.
                    strSQL = "DELETE * FROM RensListeTable WHERE ((CompteurLR)=" + vl.CompteurLR.ToString()
                             + ");";
                    myCommand = new OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case modifIDAction.MODIF_ID:
                    // OleDb binds ? placeholders by position, not by name, so the one parameter
                    // added below fills [Nom]; ordre and the key are written into the SQL text,
                    // ordre as a quoted string.
                    strSQL = "UPDATE RensListeTable SET [Nom]=?,[ordre]='" + vl.ordre.ToString()
                        + "' WHERE (([CompteurLR])=" + vl.CompteurLR.ToString() + ");";
                    TELREVEX.AjouteDebug("update effectueModifsIDString:" + strSQL);
                    myCommand = new OleDbCommand(strSQL);
                    // A null or empty Nom is stored as an empty string with size 255; otherwise
                    // the size is (length + 1) * 2, so "abc" gives 8.
                    if (vl.Nom == null || vl.Nom == "") myCommand.Parameters.Add("@Nom", OleDbType.Char, 255).Value = "";
                    else {
                        int bl = vl.Nom.Length;
                        bl++;
                        myCommand.Parameters.Add("@Nom", OleDbType.Char, bl * 2).Value = vl.Nom;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case modifIDAction.ADD_ID:
                    // Only [Nom] is a placeholder; numeroListe and ordre are written inline as
                    // quoted text.
                    strSQL = "INSERT INTO RensListeTable([Nom],[numeroListe],[ordre]) VALUES (?,";
                    strSQL += "'" + vl.numeroListe.ToString() + "',";
                    strSQL += "'" + vl.ordre.ToString() + "');";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDString:" + strSQL);
                    myCommand = new OleDbCommand(strSQL);
                    if (vl.Nom == null || vl.Nom == "") myCommand.Parameters.Add("@Nom", OleDbType.Char, 255).Value = "";
                    else {
                        int bl = vl.Nom.Length;
                        bl++;
                        myCommand.Parameters.Add("@Nom", OleDbType.Char, bl * 2).Value = vl.Nom;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // @@Identity returns the last identity value created on this connection, so it
                    // must run on the same connection right after the INSERT; the new key is
                    // written back to vl.CompteurLR for the caller.
                    strSQL = "Select @@Identity";
                    myCommand.CommandText = strSQL;

                    // The (int) unboxing requires the scalar to be exactly an Int32.
                    vl.CompteurLR = (int)myCommand.ExecuteScalar();
                    break;
            }

        }



        /// <summary>
        /// Applies one list-definition change to RensListeDef. After an insert it also applies each
        /// child list entry in vl.vAL_vAL1, first setting its numeroListe to the new definition key
        /// so the entries point at the row just created.
        /// </summary>
        public void effectueModifsIDDefWindow(ref OleDbConnection myConnection, valiseAModifIDListe vl) {
            string strSQL;
            OleDbCommand myCommand;
            switch (vl.Action) {
                case modifIDAction.DELETE_ID:
                    strSQL = "DELETE * FROM RensListeDef WHERE ((CompteurLRD)=" + vl.CompteurLRD.ToString()
                             + ");";
                    myCommand = new OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case modifIDAction.MODIF_ID:
                    // The four placeholders take the parameters in the order they are added:
                    // designation, type, defaultValue, classement; reordering the Add calls would
                    // swap the columns.
                    strSQL = "UPDATE RensListeDef SET [designation]=?,[type]=?,[defaultValue]=?,[classement]=?"
                        + " WHERE (([CompteurLRD])=" + vl.CompteurLRD.ToString() + ");";
                    TELREVEX.AjouteDebug("update effectueModifsIDString:" + strSQL);
                    myCommand = new OleDbCommand(strSQL);
                    if (vl.designation == null || vl.designation == "") myCommand.Parameters.Add("@designation", OleDbType.Char, 255).Value = "";
                    else {
                        int bl = vl.designation.Length;
                        bl++;
                        myCommand.Parameters.Add("@designation", OleDbType.Char, bl * 2).Value = vl.designation;
                    }
                    // type, defaultValue and classement are passed as the strings their ToString
                    // returns.
                    myCommand.Parameters.AddWithValue("@type", vl.type.ToString());
                    myCommand.Parameters.AddWithValue("@defaultValue", vl.defaultValue.ToString());
                    myCommand.Parameters.AddWithValue("@classement", vl.classement.ToString());
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case modifIDAction.ADD_ID:
                    // numeroListe sits inline between the first and second placeholder, so the
                    // four parameters still bind in designation, type, defaultValue, classement
                    // order.
                    strSQL = "INSERT INTO RensListeDef([designation],[numeroListe],[type],[defaultValue],[classement]) VALUES (?,";
                    strSQL += "'" + vl.numeroListe.ToString() + "',";
                    strSQL += "?,?,?);";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDString:" + strSQL);
                    myCommand = new OleDbCommand(strSQL);
                    if (vl.designation == null || vl.designation == "") myCommand.Parameters.Add("@designation", OleDbType.Char, 255).Value = "";
                    else {
                        int bl = vl.designation.Length;
                        bl++;
                        myCommand.Parameters.Add("@designation", OleDbType.Char, bl * 2).Value = vl.designation;
                    }
                    myCommand.Parameters.AddWithValue("@type", vl.type.ToString());
                    myCommand.Parameters.AddWithValue("@defaultValue", vl.defaultValue.ToString());
                    myCommand.Parameters.AddWithValue("@classement", vl.classement.ToString());

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    strSQL = "Select @@Identity";
                    myCommand.CommandText = strSQL;
                    // The identity query has no placeholders, so the four parameters are removed
                    // before it runs.
                    myCommand.Parameters.Clear();

                    vl.CompteurLRD = (int)myCommand.ExecuteScalar();
                    // Children are applied only after the parent key is known; each goes through
                    // effectueModifsIDListesWindow with its own Action, so an ADD child is
                    // inserted under the new parent.
                    if (vl.vAL_vAL1 != null && vl.vAL_vAL1.Count > 0) {
                        for (int i = 0; i < vl.vAL_vAL1.Count; i++) {
                            // Items are cast to valiseAModifIDListe1; an item of another type
                            // throws InvalidCastException and the remaining children are not
                            // applied.
                            valiseAModifIDListe1 vl1 = (valiseAModifIDListe1)vl.vAL_vAL1[i];
                            vl1.numeroListe = vl.CompteurLRD;
                            effectueModifsIDListesWindow(ref myConnection, vl1);
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Deletes every stored value of the field whose key is compteur from the table for its
        /// type: 0 RensString, 1 to 3 RensNum, 4 RensMemo, 5 RensDate. Values 41 to 79 are first
        /// folded to 1 and 101 to 139 to 0, so tc = 50 deletes from RensNum and tc = 120 from
        /// RensString; 40, 80, 100, 140 and any other unmatched value delete nothing.
        /// </summary>
        public void vireIDRensFieldWindow( ref OleDbConnection myConnection, int tc, int compteur) {
            if (tc > 40 && tc < 80) tc = 1;
            if (tc > 100 && tc < 140) tc = 0;
            string strSQL;
            OleDbCommand myCommand;
            switch (tc) {
                case 0:
                    strSQL = "DELETE * FROM RensString WHERE ((numeroChamp)=" + compteur.ToString()
                                 + ");";
                    myCommand = new OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 1:
                case 2:
                case 3:
                    strSQL = "DELETE * FROM RensNum WHERE ((numeroChamp)=" + compteur.ToString()
                                 + ");";
                    myCommand = new OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 4:
                    strSQL = "DELETE * FROM RensMemo WHERE ((numeroChamp)=" + compteur.ToString()
                                         + ");";
                    myCommand = new OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 5:
                    strSQL = "DELETE * FROM RensDate WHERE ((numeroChamp)=" + compteur.ToString()
                              + ");";
                    myCommand = new OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
            }
        }
        /// <summary>
        /// Applies one field-definition change to RensFields and keeps the value tables in step: a
        /// delete also removes the field's values, and an update that changes typeChamp removes the
        /// values kept under the old type.
        /// </summary>
        public void effectueModifsIDRensFieldWindow(ref OleDbConnection myConnection, valiseAModifIDRens vl) {
            string strSQL;
            OleDbCommand myCommand;
            switch (vl.Action) {
                case modifIDAction.DELETE_ID: 
                    strSQL = "DELETE * FROM RensFields WHERE ((CompteurNomsChamps)=" + vl.CompteurNomsChamps.ToString()
                                 + ");";
                    myCommand = new OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The value table is chosen from vl.typeChamp, so it must hold the type the
                    // field had in the database for the right table to be cleared.
                    vireIDRensFieldWindow(ref myConnection, vl.typeChamp, vl.CompteurNomsChamps);
                    break;
                case modifIDAction.MODIF_ID:
                    // Placeholders are nomChamp then paramSEI, matching the order of the two Add
                    // calls; typeChamp, ordreChamp and typeCategorieID are written inline as
                    // quoted text.
                    strSQL = "UPDATE RensFields SET [nomChamp]=?,[paramSEI]=?,[typeChamp]='" + vl.typeChamp.ToString() + "',[ordreChamp]='" + vl.ordreChamp.ToString()
                        + "',[typeCategorieID]='"
                        + vl.typeCategorieID.ToString()
                        + "' WHERE (([CompteurNomsChamps])=" + vl.CompteurNomsChamps.ToString() + ");";
                    TELREVEX.AjouteDebug("update effectueModifsIDRensField:" + strSQL);
                    myCommand = new OleDbCommand(strSQL);
                    if (vl.nomsChamp == null || vl.nomsChamp == "") myCommand.Parameters.Add("@nomChamp", OleDbType.Char, 255).Value = "";
                    else {
                        int bl = vl.nomsChamp.Length;
                        bl++;
                        myCommand.Parameters.Add("@nomChamp", OleDbType.Char, bl * 2).Value = vl.nomsChamp;
                    }
                    if (vl.paramSEI == null || vl.paramSEI == "") myCommand.Parameters.Add("@paramSEI", OleDbType.Char, 255).Value = "";
                    else {
                        int bl = vl.paramSEI.Length;
                        bl++;
                        myCommand.Parameters.Add("@paramSEI", OleDbType.Char, bl * 2).Value = vl.paramSEI;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // Values are deleted whenever the type number differs, even when both types
                    // map to the same table, as when 1 becomes 2 and both use RensNum.
                    if (vl.typeChamp != vl.oldTypeChamp) {
                        vireIDRensFieldWindow(ref myConnection, vl.oldTypeChamp, vl.CompteurNomsChamps);

                    }

                    break;
                case modifIDAction.ADD_ID:
                    // As in the update, the placeholders are nomChamp, then paramSEI.
                    strSQL = "INSERT INTO RensFields([nomChamp],[paramSEI],[typeChamp],[ordreChamp],[typeCategorieID]) VALUES (?,?,";
                    strSQL += "'" + vl.typeChamp.ToString() + "',";
                    strSQL += "'" + vl.ordreChamp.ToString() + "',";
                    strSQL += "'" + vl.typeCategorieID.ToString() + "');";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDString:" + strSQL);
                    myCommand = new OleDbCommand(strSQL);
                    if (vl.nomsChamp == null || vl.nomsChamp == "") myCommand.Parameters.Add("@nomChamp", OleDbType.Char, 255).Value = "";
                    else {
                        int bl = vl.nomsChamp.Length;
                        bl++;
                        myCommand.Parameters.Add("@nomChamp", OleDbType.Char, bl * 2).Value = vl.nomsChamp;
                    }
                    if (vl.paramSEI == null || vl.paramSEI == "") myCommand.Parameters.Add("@paramSEI", OleDbType.Char, 255).Value = "";
                    else {
                        int bl = vl.paramSEI.Length;
                        bl++;
                        myCommand.Parameters.Add("@paramSEI", OleDbType.Char, bl * 2).Value = vl.paramSEI;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    strSQL = "Select @@Identity";
                    myCommand.CommandText = strSQL;

                    // As for lists, the new key is read with @@Identity on the same connection and
                    // stored in vl.CompteurNomsChamps.
                    vl.CompteurNomsChamps = (int)myCommand.ExecuteScalar();
                    break;
            }
        }
        /// <summary>
        /// Saves a batch of field-definition changes. The CE and SQLSERVER backends are handed va
        /// before the null check; any other typeDB value takes the OleDb path here, applying each
        /// vAL item in order over one connection.
        /// </summary>
        public void sauveIDRensFieldWindow(valiseAModifIDRensDef va) {
            switch(TELREVEX.typeDB) {
                case TVTACCESS.CE:
                    sauveIDRensFieldWindowCE(va);
                    return;
                    case TVTACCESS.SQLSERVER:
                    sauveIDRensFieldWindowSQL(va);
                    return;
            }

            // A null batch or an empty list returns at once, without logging.
            if (va == null || va.vAL == null || va.vAL.Count == 0) return;
            OleDbConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the tick count stays nonnegative
            // after Environment.TickCount turns negative.
            int ticksBefore = System.Environment.TickCount & Int32.MaxValue;
            try {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    // No transaction is opened, so if one item throws, the items before it stay
                    // applied and those after it are skipped.
                    for (int i = 0; i < va.vAL.Count; i++) {
                        effectueModifsIDRensFieldWindow(ref myConnection, va.vAL[i]);
                    }
                }
            } catch (Exception ex) {
                // The error is recorded and logged; the method still reports its duration and end
                // below.
                error = ex.Message;
                TELREVEX.AjouteDebug(error);
            }
            finally {


                // The connection is closed and disposed whether or not an item failed.
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration) {
                // The measured time covers opening the connection and every command.
                int dur = (System.Environment.TickCount & Int32.MaxValue) - ticksBefore;
                TELREVEX.AjouteDebug("sauveIDRensFieldWindow: duration of SQL: " + dur.ToString() + "ms");
            }
            TELREVEX.AjouteDebug("effectueModifsID fin");
        }

        /// <summary>
        /// Saves list definitions and list entries; on the OleDb path both vAL and vAL1 must be
        /// non-null, though either may be empty.
        /// </summary>
        public void sauveIDListesWindow(valiseAModifIDListeDef va) {

            switch (TELREVEX.typeDB) {
                case TVTACCESS.CE:
                    sauveIDListesWindowCE(va);
                    return;
                case TVTACCESS.SQLSERVER:
                    sauveIDListesWindowSQL(va);
                    return;
            }
            if (va == null || va.vAL == null || va.vAL1 == null) return;
            OleDbConnection myConnection = null;
            int ticksBefore = System.Environment.TickCount & Int32.MaxValue;
            try {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    // Definitions go first, so the entries in vAL1 are applied after the
                    // definitions and the child entries already handled inside
                    // effectueModifsIDDefWindow.
                    for (int i = 0; i < va.vAL.Count; i++) {
                        effectueModifsIDDefWindow(ref myConnection, va.vAL[i]);
                    }

                    for (int i = 0; i < va.vAL1.Count; i++) {
                        effectueModifsIDListesWindow(ref myConnection, va.vAL1[i]);
                    }

                }
            } catch (Exception ex) {
                error = ex.Message;
                TELREVEX.AjouteDebug(error);
            }
            finally {

                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
             if (TELREVEX.traceDuration) {
                int dur = (System.Environment.TickCount & Int32.MaxValue) - ticksBefore;
                TELREVEX.AjouteDebug("sauveIDListesWindow: duration of SQL: " + dur.ToString() + "ms");
            }
            TELREVEX.AjouteDebug("effectueModifsID fin");
        }

        // Categories
        public List<rensCategory> chercheCategoryCE(int maxC) {
            // Returns a fixed first entry whose _compteur is -1, followed by the categories
            // ordered by their stored position _bufVX[0]. At most maxC rows are read, with 0 or
            // any value from 46 up meaning 46. On error the partial list is returned and the
            // message kept in error without logging.
            List<rensCategory> vc = new List<rensCategory>(); // Arr. de resultats
           
            SqlCeConnection myConnection = null;
             int ticksBefore = System.Environment.TickCount & Int32.MaxValue;
            // Example: maxC = 10 reads up to ten rows; maxC = 0 or 60 reads up to 46.
            if ((maxC == 0) || (maxC >= 46))
            {
                maxC = 46;
            }

            try {
               
                // First, rensCategory with _compteur==-1 contains ID Infos
                rensCategory rs = new rensCategory();
                rs._compteur = -1;
                rs._catNum = 0;
                // Message 88 supplies the display name of this first entry, whose _catNum is 0.
                rs._catName = TELREVEX.getMessage(88);
                vc.Add(rs);
                List<rensCategory> lc = new List<rensCategory>();
                // Then, all other rensCategory
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null) {
                    myConnection.Open();

                    // Columns are read by ordinal, so RensCategory must list the counter, catNum,
                    // catName, catOrder and catColor, then ten values for _bufVX[0] to _bufVX[9],
                    // in that order.
                    string strSQL = "SELECT RensCategory.* FROM RensCategory ORDER BY RensCategory.catNum;";
                    SqlCeCommand myCommand = new SqlCeCommand(strSQL);
                    myCommand.Connection = myConnection;

                    // Create SqlCeDataReader instance and populate datastream for resultset.  
                    SqlCeDataReader myReader = myCommand.ExecuteReader();
                    int nb=0;
                    while (myReader.Read()) {
                        rs = new rensCategory();
                        // A NULL column leaves the field at the value the rensCategory constructor
                        // gave it.
                        if (!myReader.IsDBNull(0)) rs._compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) rs._catNum = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) rs._catName = myReader.GetString(2);
                         if (!myReader.IsDBNull(3)) rs._catOrder = myReader.GetInt32(3);
                         if (!myReader.IsDBNull(4)) rs._catColor = myReader.GetInt32(4);
                         if (!myReader.IsDBNull(5)) rs._bufVX[0] = myReader.GetInt32(5);
                         if (!myReader.IsDBNull(6)) rs._bufVX[1] = myReader.GetInt32(6);
                         if (!myReader.IsDBNull(7)) rs._bufVX[2] = myReader.GetInt32(7);
                         if (!myReader.IsDBNull(8)) rs._bufVX[3] = myReader.GetInt32(8);
                         if (!myReader.IsDBNull(9)) rs._bufVX[4] = myReader.GetInt32(9);
                         if (!myReader.IsDBNull(10)) rs._bufVX[5] = myReader.GetInt32(10);
                         if (!myReader.IsDBNull(11)) rs._bufVX[6] = myReader.GetInt32(11);
                         if (!myReader.IsDBNull(12)) rs._bufVX[7] = myReader.GetInt32(12);
                         if (!myReader.IsDBNull(13)) rs._bufVX[8] = myReader.GetInt32(13);
                         if (!myReader.IsDBNull(14)) rs._bufVX[9] = myReader.GetInt32(14);
                        nb++;
                        // A position of 0 means none is stored, and the row's 1-based read count
                        // is used instead, so the third row read gets 3. Stored positions above 46
                        // are capped at 46; negative ones stay as they are, match no placement
                        // slot and end up among the leftovers.
                        if (rs._bufVX[0] == 0) rs._bufVX[0] = nb;
                        else
                        {
                            if (rs._bufVX[0] > 46) rs._bufVX[0] = 46;
                            
                        }

                        lc.Add(rs);

                        // nb counts the rows already added, so reading stops after exactly maxC
                        // rows when the table has that many.
                        if (nb >=maxC) break;

                      
                    }
                    myReader.Close();
                    myReader.Dispose();
                 
                }
                // Only positions 0 to 46 are placed here: for each one, the first remaining
                // category whose _bufVX[0] equals it is moved to the result. Example: rows read
                // with _bufVX[0] = 0, 0, 2 become 1, 2, 2, so position 1 takes the first row,
                // position 2 the second, and the third row is appended afterwards.
                for (int i=0; i<=46; i++)
                {
                  
                    // No read position is 0 after the loop above, so slot 0 never places anything;
                    // breaking right after RemoveAt keeps the index j valid.
                    for (int j = 0; j < lc.Count; j++)
                    {
                        if (lc[j]._bufVX[0] == i)
                        {
                            vc.Add(lc[j]);
                            lc.RemoveAt(j);
                            break;
                        } 
                    }
                }
                // Categories left over (a second row with the same position) keep their read
                // order, i.e. catNum order.
                for (int j=0; j < lc.Count; j++)
                {
                    vc.Add(lc[j]);
                }
            } catch (Exception ex) {
                error = ex.Message;
              
            }
            finally {
                // Free resources
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration) {
                int dur = (System.Environment.TickCount & Int32.MaxValue) - ticksBefore;
                TELREVEX.AjouteDebug("chercheCategory: duration of SQL: " + dur.ToString() + "ms");
            }
           
            // The list always holds at least the ID Infos entry, even when the database could not
            // be opened.
            return vc; // Renvoi resultat...
        }
    }

}
