/*
 * Reads technical metadata from local files through the MediaInfo library. It also applies queued
 * edits of field, list-definition and list-entry records to an OLE DB database, and reads
 * categories from SQL Server CE. Each MediaInfo method checks the library version, opens the file,
 * reads fixed parameter indices and closes it, logging failures instead of throwing. The two save
 * entry points hand off to CE or SQL variants according to TVT.typeDB; otherwise they open one
 * OleDbConnection and pass each queued record to an effectueModifs method chosen by its Action
 * code. Field deletions and type changes cascade into vireIDRensFieldWindow, and new list
 * definitions pass their key to child entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using Chilkat;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        // ################################################################
        // fonction chargeIDInfosFile
        // chargement des informations sur un fichier local d'IDRens
        // ################################################################
        public void chargeIDInfosFile(IDRens idr, String name)
        {
            // The whole body is inside one try, so an exception from the native library, the
            // short-path call or the list appends is only recorded in error and the debug log. Any
            // entries already added to idr._lidInfo before the failure stay there.
            try
            {
                // A new MediaInfo instance is created for each call and is opened and closed
                // inside this method, so no reader state is shared between calls.
                MediaInfoLib.MediaInfo MI = new MediaInfoLib.MediaInfo();
                // The version handshake returns empty text when the loaded DLL does not accept the
                // requested version string. In that case only a debug line is written and idr is
                // left unchanged.
                if (MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0").Length == 0)
                {
                    TVT.AjouteDebug("MediaInfo.Dll: this version of the DLL is not compatible");
                }
                else
                {
                    // vérifier si ça ne serait pas une image ou un PDF
                    bool isImage = false;
                    String extension;
                    // The extension is the text after the last dot, so "clip.Movie.JPG" gives
                    // "JPG". A name with no dot leaves isImage false and goes down the video/audio
                    // branch.
                    int iq = name.LastIndexOf('.');
                    if (iq != -1)
                    {
                        extension = name.Substring(iq + 1);
                        // Any extension in this list sends the file down the Image-stream branch
                        // below, including document, archive and executable types as well as
                        // picture types.
                        List<String> fInt = new List<string>();
                        {
                            fInt.Add("tga");
                            fInt.Add("cr2");
                            fInt.Add("tif");
                            fInt.Add("jpeg");
                            fInt.Add("jpg");
                            fInt.Add("png");
                            fInt.Add("bmp");
                            fInt.Add("doc");
                            fInt.Add("docx");
                            fInt.Add("txt");
                            fInt.Add("pdf");
                            fInt.Add("psd");
                            fInt.Add("gif");
                            fInt.Add("tiff");
                            fInt.Add("swf");
                            fInt.Add("flv");
                            fInt.Add("fla");
                            fInt.Add("xls");
                            fInt.Add("xlsx");
                            fInt.Add("xlsm");
                            fInt.Add("xlsmx");
                            fInt.Add("indd");
                            fInt.Add("eps");
                            fInt.Add("ai");
                            fInt.Add("exe");
                            fInt.Add("dmg");
                            fInt.Add("aep");
                            fInt.Add("prproj");
                            fInt.Add("etc");
                        }
                        for (int i = 0; i < fInt.Count; i++)
                        {
                            // The comparison ignores case, so "JPG" and "jpg" both match. The loop
                            // stops at the first hit.
                            if (extension.Equals(fInt[i], StringComparison.InvariantCultureIgnoreCase))
                            {
                                isImage = true;
                                break;
                            }
                        }
                    }

                    // Conversion du nom en short path

                    StringBuilder buffer = new StringBuilder(255);
                    // GetShortPathName is the Win32 call that writes the 8.3 form of a path into
                    // buffer, bounded by its capacity of 255 characters. That short form is what
                    // MI.Open receives, while entry 155 keeps the long name.
                    GetShortPathName(name, buffer, buffer.Capacity);
                    String shortname = buffer.ToString();


                    // Every MI.Get below asks for stream number 0 of its kind, so only the first
                    // General, Video, Audio or Image stream of the file is reported.
                    MI.Open(shortname);

                    // Entries are appended in a fixed order. An entry with empty text and last
                    // argument 10 precedes each group, and value entries use 0. The General-stream
                    // group always comes first, whatever the file type.
                    idr._lidInfo.Add(IDInfosFileElt("383", "", 10));
                    idr._lidInfo.Add(IDInfosFileElt("155", name, 0));
                    // Each MI.Get reads one numbered parameter of the General stream, and the
                    // first argument of IDInfosFileElt is the key stored with it. Whatever text
                    // MediaInfo returns, empty included, is stored without checks.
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
                    // The branch decides which stream kinds fill the rest of the list. Both
                    // branches reuse keys already used by the General group, such as 344 and 364.
                    // As a result _lidInfo can hold one key several times, and the entries are
                    // told apart only by the group entry that precedes them.
                    if (isImage)
                    {
                        // In the image branch, one group of four Image-stream parameters follows
                        // the General group.
                        idr._lidInfo.Add(IDInfosFileElt("862", "", 10));
                        idr._lidInfo.Add(IDInfosFileElt("386", MI.Get(MediaInfoLib.StreamKind.Image, 0, 13), 0));
                        idr._lidInfo.Add(IDInfosFileElt("364", MI.Get(MediaInfoLib.StreamKind.Image, 0, 33), 0));
                        idr._lidInfo.Add(IDInfosFileElt("365", MI.Get(MediaInfoLib.StreamKind.Image, 0, 35), 0));
                        idr._lidInfo.Add(IDInfosFileElt("368", MI.Get(MediaInfoLib.StreamKind.Image, 0, 39), 0));
                    }
                    else
                    {
                        // Non-image files get two groups: first Video stream 0 under this group
                        // entry, then Audio stream 0 under its own group entry further down.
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

                        // In the audio group, keys 344, 360, 370 and 373 repeat keys already used
                        // in the General or Video groups.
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

                    // Close is reached only when no exception was thrown after Open.
                    MI.Close();
                }
            }
            catch (Exception e)
            {
                // error holds only the most recent message and is overwritten by each later
                // failure in this class.
                error = e.Message;
                TVT.AjouteDebug("chargeIDInfosFile ERROR:" + error);
            }
        }

        // ################################################################
        // fonction getMediaInfoSize
        // return width and height of the file
        // ################################################################
        public void getMediaInfoSize(String name, out int w, out int h)
        {
            // The outputs are zeroed first, so callers get 0 for both whenever the DLL check fails
            // or any later step throws.
            w = 0;
            h = 0;
            try
            {
                MediaInfoLib.MediaInfo MI = new MediaInfoLib.MediaInfo();
                // This is the same version handshake as in chargeIDInfosFile. When it fails, the
                // outputs stay 0.
                if (MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0").Length == 0)
                {
                    TVT.AjouteDebug("MediaInfo.Dll: this version of the DLL is not compatible");
                }
                else
                {
                    // vérifier si ça ne serait pas une image ou un PDF
                    bool isImage = false;
                    String extension;
                    // This is the same extension test as in chargeIDInfosFile. Listed extensions
                    // read their size from Image stream 0 and all others from Video stream 0.
                    int iq = name.LastIndexOf('.');
                    if (iq != -1)
                    {
                        extension = name.Substring(iq + 1);
                        List<String> fInt = new List<string>();
                        {
                            fInt.Add("tga");
                            fInt.Add("cr2");
                            fInt.Add("tif");
                            fInt.Add("jpeg");
                            fInt.Add("jpg");
                            fInt.Add("png");
                            fInt.Add("bmp");
                            fInt.Add("doc");
                            fInt.Add("docx");
                            fInt.Add("txt");
                            fInt.Add("pdf");
                            fInt.Add("psd");
                            fInt.Add("gif");
                            fInt.Add("tiff");
                            fInt.Add("swf");
                            fInt.Add("flv");
                            fInt.Add("fla");
                            fInt.Add("xls");
                            fInt.Add("xlsx");
                            fInt.Add("xlsm");
                            fInt.Add("xlsmx");
                            fInt.Add("indd");
                            fInt.Add("eps");
                            fInt.Add("ai");
                            fInt.Add("exe");
                            fInt.Add("dmg");
                            fInt.Add("aep");
                            fInt.Add("prproj");
                            fInt.Add("etc");
                        }
                        for (int i = 0; i < fInt.Count; i++)
                        {
                            if (extension.Equals(fInt[i], StringComparison.InvariantCultureIgnoreCase))
                            {
                                isImage = true;
                                break;
                            }
                        }
                    }

                    // Conversion du nom en short path

                    StringBuilder buffer = new StringBuilder(255);
                    // As in chargeIDInfosFile, the 8.3 short path is what gets opened.
                    GetShortPathName(name, buffer, buffer.Capacity);
                    String shortname = buffer.ToString();


                    MI.Open(shortname);
                    String ww, hh;
                    ww = "";
                    hh = "";
                    // Only one stream kind is queried. A non-image file without a video stream
                    // therefore gives empty text for both values.
                    if (isImage)
                    {
                        // dimensions
                        ww = MI.Get(MediaInfoLib.StreamKind.Image, 0, 32);
                        hh = MI.Get(MediaInfoLib.StreamKind.Image, 0, 34);
                    }
                    else
                    {
                        // dimensions
                        ww = MI.Get(MediaInfoLib.StreamKind.Video, 0, 86);
                        // Video dimensions come from parameters 86 and 90, while image dimensions
                        // come from 32 and 34.
                        hh = MI.Get(MediaInfoLib.StreamKind.Video, 0, 90);
                    }
                    // efface pixels si nécessaire
                    if (ww.Contains("pixels"))
                    {
                        ww = ww.Replace("pixels", "");
                    }
                    if (hh.Contains("pixels"))
                    {
                        hh = hh.Replace("pixels", "");
                    }

                    // converti si besoin des espaces en nblanc
                    if (ww.Contains(" "))
                    {
                        ww = ww.Replace(" ", "");
                    }
                    if (hh.Contains(" "))
                    {
                        hh = hh.Replace(" ", "");
                    }

                    // The file is closed before parsing, so a parse failure below does not leave
                    // MediaInfo holding it open.
                    MI.Close();

                    // conversion
                    w = Int32.Parse(ww);
                    h = Int32.Parse(hh);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getMediaInfoSiz ERROR:" + error);
            }
        }


        // ################################################################
        // fonction getMediaInfoDuration
        // renvoi la durée du fichier en ms
        // ################################################################
        public int getMediaInfoDuration(String name)
        {
            // v stays 0 unless the whole duration text is parsed.
            int v = 0;
            try
            {
                MediaInfoLib.MediaInfo MI = new MediaInfoLib.MediaInfo();
                if (MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0").Length == 0)
                {
                    TVT.AjouteDebug("MediaInfo.Dll: this version of the DLL is not compatible");
                }
                else
                {
                    // Unlike the two methods above, this one opens the name as given, without the
                    // short-path conversion and without any extension check.
                    MI.Open(name);
                    // The duration is read from Audio stream 0, parameter 61, which is the same
                    // value stored under key 344 in the audio group of chargeIDInfosFile. A file
                    // with no audio stream yields empty text and returns 0.
                    String dd = MI.Get(MediaInfoLib.StreamKind.Audio, 0, 61);
                    // This inner try swallows parse errors, so v stays 0 and MI.Close below still
                    // runs.
                    try
                    {
                        int e;
                        int ho = 0;
                        int mi = 0;
                        // The expected text has the form hours:minutes:seconds.fraction. For
                        // example, "01:02:03.500" gives ho = 1 and mi = 2, then seconds "03" gives
                        // 3 + 2*60 + 1*3600 = 3723, and 3723 * 1000 = 3723000. If the text lacks
                        // either colon or the dot, v stays 0.
                        if (dd != "")
                        {
                            e = dd.IndexOf(':');
                            if (e != -1)
                            {
                                String s = dd.Substring(0, e);
                                dd = dd.Substring(e + 1);
                                ho = Int32.Parse(s);

                                e = dd.IndexOf(':');
                                if (e != -1)
                                {
                                    s = dd.Substring(0, e);
                                    dd = dd.Substring(e + 1);
                                    mi = Int32.Parse(s);

                                    e = dd.IndexOf('.');
                                    if (e != -1)
                                    {
                                        s = dd.Substring(0, e);
                                        dd = dd.Substring(e + 1);
                                        // Only the whole seconds before the dot are counted. The
                                        // fractional part left in dd is discarded.
                                        v = Int32.Parse(s) + mi * 60 + ho * 3600;
                                        v *= 1000;
                                    }
                                }
                            }
                        }
                    }
                    catch { }

                    // Close runs whether or not parsing succeeded, because the parse errors were
                    // caught above.
                    MI.Close();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                // The log tag reads chargeIDInfosFile, so failures from this method appear under
                // that name in the debug output.
                TVT.AjouteDebug("chargeIDInfosFile ERROR:" + error);
            }

            return v;
        }

        // ################################################################
        // fonction effectueModifsIDListesWindow
        // update (which must be added, replaced or deleted from 
        // the ListeTable of the window to the origiName database
        // ################################################################
        public void effectueModifsIDListesWindow(ref OleDbConnection myConnection, valiseAModifIDListe1 vl)
        {
            String cmdStr;
            OleDbCommand myCommand;

            // Action 2 deletes the entry with key CompteurLR, 0 updates its Nom and ordre, and 1
            // inserts a new entry and stores the generated key in vl.CompteurLR. Any other value
            // does nothing. myConnection must already be open, and this method neither opens nor
            // closes it.
            switch (vl.Action)
            {
                case 2:
                    // The row is located by its key alone. The DELETE * form is Jet/Access SQL
                    // syntax.
                    cmdStr = "DELETE * FROM RensListeTable WHERE ((CompteurLR)=" + vl.CompteurLR + ");";
                    myCommand = new OleDbCommand(cmdStr);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 0:
                    // Only Nom goes through the positional ? parameter. ordre and the key are
                    // written into the SQL text, with ordre as a quoted literal.
                    cmdStr = "UPDATE RensListeTable SET [Nom]=?,[ordre]='"
                                + vl.ordre + "' WHERE (([CompteurLR])=" + vl.CompteurLR + ");";
                    TVT.AjouteDebug("update effectueModifsIDString:" + cmdStr);
                    myCommand = new OleDbCommand(cmdStr);
                    // A null or empty Nom binds empty text with size 255. Otherwise the size is
                    // (length + 1) * 2, so "Rouge" (5 characters) is bound with size 12.
                    if (vl.Nom == null || vl.Nom == "")
                        myCommand.Parameters.Add("@Nom", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int tailleMot = vl.Nom.Length;
                        tailleMot++;
                        myCommand.Parameters.Add("@Nom", OleDbType.Char, tailleMot * 2).Value = vl.Nom;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 1:
                    // The new row takes Nom from the parameter, while numeroListe and ordre are
                    // quoted literals in the text. The key column is left for the database to
                    // generate.
                    cmdStr = "INSERT INTO RensListeTable([Nom],[numeroListe],[ordre]) VALUES (?,";

                    cmdStr += "'" + vl.numeroListe + "',";
                    cmdStr += "'" + vl.ordre + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + cmdStr);
                    myCommand = new OleDbCommand(cmdStr);
                    if (vl.Nom == null || vl.Nom == "")
                        myCommand.Parameters.Add("@Nom", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int tailleMot = vl.Nom.Length;
                        tailleMot++;
                        myCommand.Parameters.Add("@Nom", OleDbType.Char, tailleMot * 2).Value = vl.Nom;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The same command and connection are reused for Select @@Identity, which
                    // returns the autonumber generated on this connection by the insert just run.
                    // The cast expects an integer result.
                    String cmdStr1 = "Select @@Identity";
                    myCommand.CommandText = cmdStr1;
                    // Storing the new key in vl.CompteurLR lets a later update or delete of this
                    // entry target the row just created.
                    vl.CompteurLR = (int)myCommand.ExecuteScalar();
                    break;
                default:
                    break;
            }
        }

        // ################################################################
        // fonction effectueModifsIDDefWindow
        // update (which must be added, replaced or deleted from 
        // the ListeTable of the window to the origiName database
        // ################################################################
        public void effectueModifsIDDefWindow(ref OleDbConnection myConnection, valiseAModifIDListe vl)
        {
            String cmdStr;
            OleDbCommand myCommand;

            // The same Action codes apply here (2 delete, 0 update, 1 insert), but for a list
            // definition keyed by CompteurLRD. Other codes do nothing.
            switch (vl.Action)
            {
                case 2:
                    // Only the RensListeDef row is removed. RensListeTable entries that point to
                    // this definition are not touched by this method.
                    cmdStr = "DELETE * FROM RensListeDef WHERE ((CompteurLRD)=" + vl.CompteurLRD + ");";
                    myCommand = new OleDbCommand(cmdStr);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 0:
                    // The four placeholders are bound in order: designation, type, defaultValue,
                    // classement. OLE DB matches ? markers by position, not by parameter name, so
                    // the Add calls must follow this column order.
                    cmdStr = "UPDATE RensListeDef SET [designation]=?,[type]=?,[defaultValue]=?,[classement]=?"
                                    + " WHERE (([CompteurLRD])=" + vl.CompteurLRD + ");";
                    TVT.AjouteDebug("update effectueModifsIDString:" + cmdStr);
                    myCommand = new OleDbCommand(cmdStr);
                    // This uses the same sizing rule as for Nom: empty text with size 255, or
                    // (length + 1) * 2 otherwise.
                    if (vl.designation == null || vl.designation == "")
                        myCommand.Parameters.Add("@designation", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int tailleMot = vl.designation.Length;
                        tailleMot++;
                        myCommand.Parameters.Add("@designation", OleDbType.Char, tailleMot * 2).Value = vl.designation;
                    }
                    // The ?? operator substitutes empty text if Convert.ToString yields null.
                    myCommand.Parameters.AddWithValue("@type", Convert.ToString(vl.type) ?? "");
                    myCommand.Parameters.AddWithValue("@defaultValue", Convert.ToString(vl.defaultValue) ?? "");
                    myCommand.Parameters.AddWithValue("@classement", Convert.ToString(vl.classement) ?? "");
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 1:
                    // Here designation, type, defaultValue and classement are bound as parameters,
                    // while numeroListe is written into the text as a quoted literal between the
                    // first and second markers.
                    cmdStr = "INSERT INTO RensListeDef([designation],[numeroListe],[type],[defaultValue],[classement]) VALUES (?,";

                    cmdStr += "'" + vl.numeroListe + "',";
                    cmdStr += "?,";
                    cmdStr += "?,";
                    cmdStr += "?);";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + cmdStr);
                    myCommand = new OleDbCommand(cmdStr);
                    if (vl.designation == null || vl.designation == "")
                        myCommand.Parameters.Add("@designation", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int tailleMot = vl.designation.Length;
                        tailleMot++;
                        myCommand.Parameters.Add("@designation", OleDbType.Char, tailleMot * 2).Value = vl.designation;
                    }
                    myCommand.Parameters.AddWithValue("@type", Convert.ToString(vl.type) ?? "");
                    myCommand.Parameters.AddWithValue("@defaultValue", Convert.ToString(vl.defaultValue) ?? "");
                    myCommand.Parameters.AddWithValue("@classement", Convert.ToString(vl.classement) ?? "");
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The generated key of the new definition is read back on the same connection,
                    // before any child entry is written.
                    cmdStr = "Select @@Identity";
                    myCommand.CommandText = cmdStr;
                    vl.CompteurLRD = (int)myCommand.ExecuteScalar();
                    // IDRensListe windows
                    if (vl.vAL_vAL1 != null && vl.vAL_vAL1.Count > 0)
                    {
                        for (int ir = 0; ir < vl.vAL_vAL1.Count; ir++)
                        {
                            valiseAModifIDListe1 vl1 = vl.vAL_vAL1[ir];
                            vl1.numeroListe = vl.CompteurLRD;
                            effectueModifsIDListesWindow(ref myConnection, vl1);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        // ################################################################
        // fonction vireIDRensFieldWindow
        // virer les valeurs attachées à une variable supprimée
        // ################################################################
        public void vireIDRensFieldWindow(ref OleDbConnection myConnection, int tc, int compteur)
        {
            // Type codes are folded before the switch: 41 to 79 become 1 and 101 to 139 become 0,
            // so 50 goes to RensNum and 120 to RensString. Any code that matches no case after
            // folding, such as 40, 80 or 6, deletes nothing.
            if (tc > 40 && tc < 80)
                tc = 1;
            if (tc > 100 && tc < 140)
                tc = 0;

            // The case selects the value table for the field type, and every row whose numeroChamp
            // equals compteur is deleted from it.
            switch (tc)
            {
                // String
                case 0:
                    String cmdStr = "DELETE * FROM RensString WHERE ((numeroChamp)=" + compteur + ");";
                    OleDbCommand myCommand = new OleDbCommand(cmdStr);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                // Num|Int|Bool
                case 1:
                // Codes 1, 2 and 3 all keep their values in RensNum.
                case 2:
                case 3:
                    cmdStr = "DELETE * FROM RensNum WHERE ((numeroChamp)=" + compteur + ");";
                    myCommand = new OleDbCommand(cmdStr);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                // Memo
                case 4:
                    // Code 4 values are kept in RensMemo.
                    cmdStr = "DELETE * FROM RensMemo WHERE ((numeroChamp)=" + compteur + ");";
                    myCommand = new OleDbCommand(cmdStr);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 5:
                    // Code 5 values are kept in RensDate.
                    cmdStr = "DELETE * FROM RensDate WHERE ((numeroChamp)=" + compteur + ");";
                    myCommand = new OleDbCommand(cmdStr);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;


            }
        }


        // ################################################################
        // fonction effectueModifsIDRensFieldWindow
        // update (which must be added, replaced or deleted from 
        // the ListeTable of the window to the origiName database
        // ################################################################
        public void effectueModifsIDRensFieldWindow(ref OleDbConnection myConnection, valiseAModifIDRens vl)
        {
            String cmdStr;
            OleDbCommand myCommand;

            // The Action codes are again 2 delete, 0 update and 1 insert, this time for a field
            // definition keyed by CompteurNomsChamps. Other codes do nothing.
            switch (vl.Action)
            {
                case 2:
                    // The definition row is deleted first. After that, vireIDRensFieldWindow
                    // removes the stored values of that field from the table matching its current
                    // typeChamp.
                    cmdStr = "DELETE * FROM RensFields WHERE ((CompteurNomsChamps)=" + vl.CompteurNomsChamps + ");";
                    myCommand = new OleDbCommand(cmdStr);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    vireIDRensFieldWindow(ref myConnection, vl.typeChamp, vl.CompteurNomsChamps);
                    break;
                case 0:
                    // nomChamp and paramSEI are bound in this order to the two ? markers.
                    // typeChamp, ordreChamp and typeCategorieID are quoted literals, and the key
                    // is written into the text.
                    cmdStr = "UPDATE RensFields SET [nomChamp]=?,[paramSEI]=?,[typeChamp]='"
                                + vl.typeChamp + "',[ordreChamp]='" + vl.ordreChamp
                                    + "',[typeCategorieID]='" + vl.typeCategorieID
                                    + "' WHERE (([CompteurNomsChamps])=" + vl.CompteurNomsChamps + ");";
                    TVT.AjouteDebug("update effectueModifsIDRensField:" + cmdStr);
                    myCommand = new OleDbCommand(cmdStr);
                    // The member nomsChamp supplies column nomChamp, sized with the same
                    // empty-or-(length + 1) * 2 rule as the other text parameters.
                    if (vl.nomsChamp == null || vl.nomsChamp == "")
                        myCommand.Parameters.Add("@nomChamp", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int tailleMot = vl.nomsChamp.Length;
                        tailleMot++;
                        myCommand.Parameters.Add("@nomChamp", OleDbType.Char, tailleMot * 2).Value = vl.nomsChamp;
                    }
                    if (vl.paramSEI == null || vl.paramSEI == "")
                        myCommand.Parameters.Add("@paramSEI", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int tailleMot = vl.paramSEI.Length;
                        tailleMot++;
                        myCommand.Parameters.Add("@paramSEI", OleDbType.Char, tailleMot * 2).Value = vl.paramSEI;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // When the type changes, the values saved under the old type are deleted using
                    // oldTypeChamp and are not converted. For example, going from 0 to 4 clears
                    // the RensString rows of this field.
                    if (vl.typeChamp != vl.oldTypeChamp)
                    {
                        vireIDRensFieldWindow(ref myConnection, vl.oldTypeChamp, vl.CompteurNomsChamps);
                    }
                    break;
                case 1:
                    // The insert writes paramSEI as the second placeholder, after nomChamp.
                    cmdStr = "INSERT INTO RensFields([nomChamp],[paramSEI],[typeChamp],[ordreChamp],[typeCategorieID]) VALUES (?,?,";

                    // The three numeric settings are appended as quoted literals after the two ?
                    // markers.
                    cmdStr += "'" + vl.typeChamp + "',";
                    cmdStr += "'" + vl.ordreChamp + "',";
                    cmdStr += "'" + vl.typeCategorieID + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + cmdStr);
                    myCommand = new OleDbCommand(cmdStr);
                    if (vl.nomsChamp == null || vl.nomsChamp == "")
                        myCommand.Parameters.Add("@nomChamp", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int tailleMot = vl.nomsChamp.Length;
                        tailleMot++;
                        myCommand.Parameters.Add("@nomChamp", OleDbType.Char, tailleMot * 2).Value = vl.nomsChamp;
                    }
                    if (vl.paramSEI == null || vl.paramSEI == "")
                        myCommand.Parameters.Add("@paramSEI", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int tailleMot = vl.paramSEI.Length;
                        tailleMot++;
                        myCommand.Parameters.Add("@paramSEI", OleDbType.Char, tailleMot * 2).Value = vl.paramSEI;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    cmdStr = "Select @@Identity";
                    myCommand.CommandText = cmdStr;
                    // The generated key is stored back in vl.CompteurNomsChamps.
                    vl.CompteurNomsChamps = (int)myCommand.ExecuteScalar();
                    break;
                default:
                    break;
            }
        }


        // ################################################################
        // fonction sauveIDRensFieldWindow
        // fonction de sauvegarde des definitions des variables
        // ################################################################
        public void sauveIDRensFieldWindow(valiseAModifIDRensDef va)
        {
            // typeDB 1 goes to the CE variant and 2 to the SQL variant, and both return here. Only
            // other values reach the OLE DB path, and the null check below runs after this
            // dispatch.
            switch (TVT.typeDB)
            {
                case 1:
                    sauveIDRensFieldWindowCE(va);
                    return;
                case 2:
                    sauveIDRensFieldWindowSQL(va);
                    return;
            }

            // A null or empty queue returns before a connection is opened and before the
            // end-of-run log line.
            if (va == null || va.vAL == null || va.vAL.Count == 0)
                return;

            OleDbConnection myConnection = null;
            // TickCount is masked to a non-negative value. The difference taken later gives the
            // elapsed milliseconds of the connect and all changes.
            int tc = System.Environment.TickCount & Int32.MaxValue;

            try
            {
                // One connection is used for the whole batch and no transaction is opened. If a
                // change throws, the changes before it stay applied and the rest are skipped.
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int i = 0;
                    // Changes are applied in queue order, so an update or delete queued after an
                    // insert sees the key written back by that insert.
                    for (i = 0; i < va.vAL.Count; i++)
                    {
                        effectueModifsIDRensFieldWindow(ref myConnection, va.vAL[i]);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                // The finally block closes the connection only if it is still open, and disposes
                // it whether or not an error occurred.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int td = (System.Environment.TickCount & Int32.MaxValue) - tc;
                TVT.AjouteDebug("sauveIDRensFieldWindow: duration of SQL: " + td + "ms");
            }
            // This line is logged on the OLE DB path even when an exception was caught above.
            TVT.AjouteDebug("effectueModifsID fin");
        }

        // ################################################################
        // fonction sauveIDListesWindow
        // fonction de sauvegarde des listes
        // ################################################################
        public void sauveIDListesWindow(valiseAModifIDListeDef va)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    sauveIDListesWindowCE(va);
                    return;
                case 2:
                    sauveIDListesWindowSQL(va);
                    return;
            }
            // Both queues must be non-null, although either may be empty.
            if (va == null || va.vAL == null || va.vAL1 == null)
                return;
            OleDbConnection myConnection = null;
            int tc = System.Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int i = 0;
                    // All definitions, together with their nested entries, are processed before
                    // the standalone entries in vAL1.
                    for (i = 0; i < va.vAL.Count; i++)
                    {
                        effectueModifsIDDefWindow(ref myConnection, va.vAL[i]);
                    }
                    for (i = 0; i < va.vAL1.Count; i++)
                    {
                        effectueModifsIDListesWindow(ref myConnection, va.vAL1[i]);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // The elapsed time covers opening the connection plus both loops.
            if (TVT.traceDuration)
            {
                int td = (System.Environment.TickCount & Int32.MaxValue) - tc;
                TVT.AjouteDebug("sauveIDListesWindow: duration of SQL: " + td + "ms");
            }
            TVT.AjouteDebug("effectueModifsID fin");
        }


        // ################################################################
        // fonction chercheCategoryCE
        // lecture de la base relativement à la liste des categories attachées
        // renvoi la liste des catégorie
        // ################################################################
        public List<rensCategory> chercheCategoryCE(int maxC)
        {
            // The result starts with a synthetic entry. It is returned even when the query fails,
            // so callers always get at least one element.
            List<rensCategory> rdata = new List<rensCategory>();

            SqlCeConnection myConnection = null;
            int tc = System.Environment.TickCount & Int32.MaxValue;
            // A maxC of 0, or any value of 46 or more, becomes 46. A negative value passes through
            // unchanged, so the break below stops after the first row.
            if (maxC == 0 || maxC >= 46)
                maxC = 46;

            try
            {
                rensCategory cat = new rensCategory();
                cat._compteur = -1;
                cat._catNum = 0;
                // The synthetic entry has _compteur -1 and _catNum 0, and takes its name from
                // message 88.
                cat._catName = TVT.getMessage(88);
                rdata.Add(cat);
                List<rensCategory> rdata1 = new List<rensCategory>();

                // Rows are read in catNum order. The loop below reads columns by position 0 to 14,
                // so it depends on the table's column order.
                String cs0 = "SELECT RensCategory.* FROM RensCategory "
                                        + "ORDER BY RensCategory.catNum;";

                // This read uses myConnectionStringRead rather than the connection string used for
                // writes.
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();


                    SqlCeCommand myCommand = new SqlCeCommand(cs0);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    int nbd = 0;
                    while (myReader.Read())
                    {
                        rensCategory cat1 = new rensCategory();
                        // A column that is NULL leaves the matching field at whatever rensCategory
                        // sets by default.
                        if (!myReader.IsDBNull(0))
                        {
                            cat1._compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            cat1._catNum = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            cat1._catName = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            cat1._catOrder = myReader.GetInt32(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            cat1._catColor = myReader.GetInt32(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            // Columns 5 to 14 fill _bufVX[0] to _bufVX[9]. Element 0 is used below
                            // as the display slot.
                            cat1._bufVX[0] = myReader.GetInt32(5);
                        }
                        if (!myReader.IsDBNull(6))
                        {
                            cat1._bufVX[1] = myReader.GetInt32(6);
                        }
                        if (!myReader.IsDBNull(7))
                        {
                            cat1._bufVX[2] = myReader.GetInt32(7);
                        }
                        if (!myReader.IsDBNull(8))
                        {
                            cat1._bufVX[3] = myReader.GetInt32(8);
                        }
                        if (!myReader.IsDBNull(9))
                        {
                            cat1._bufVX[4] = myReader.GetInt32(9);
                        }
                        if (!myReader.IsDBNull(10))
                        {
                            cat1._bufVX[5] = myReader.GetInt32(10);
                        }
                        if (!myReader.IsDBNull(11))
                        {
                            cat1._bufVX[6] = myReader.GetInt32(11);
                        }
                        if (!myReader.IsDBNull(12))
                        {
                            cat1._bufVX[7] = myReader.GetInt32(12);
                        }
                        if (!myReader.IsDBNull(13))
                        {
                            cat1._bufVX[8] = myReader.GetInt32(13);
                        }
                        if (!myReader.IsDBNull(14))
                        {
                            cat1._bufVX[9] = myReader.GetInt32(14);
                        }
                        // nbd is the 1-based row count. A slot of 0 becomes the row's position, so
                        // the third row with slot 0 gets slot 3. A slot above 46 is clamped to 46.
                        nbd++;
                        if (cat1._bufVX[0] == 0)
                            cat1._bufVX[0] = nbd;
                        else if (cat1._bufVX[0] > 46) cat1._bufVX[0] = 46;
                        rdata1.Add(cat1);
                        // Reading stops after maxC rows, and categories beyond that are not loaded
                        // at all.
                        if (nbd >= maxC)
                            break;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }

                // Slots 0 to 46 are filled in order, each with the first remaining category
                // holding that slot. A second category with the same slot is appended after this
                // in catNum order. Example: A (0, so slot 1), B (slot 3), C (slot 3), D (slot
                // 25) gives A, B, D, C. Slot 0 itself never matches because zeros were replaced
                // above.
                for (int i = 0; i <= 46; i++)
                {
                    // RemoveAt is followed immediately by break, so removing an item never causes
                    // the scan to skip the next one.
                    for (int j = 0; j < rdata1.Count; j++)
                    {
                        if (rdata1[j]._bufVX[0] == i)
                        {
                            rdata.Add(rdata1[j]);
                            rdata1.RemoveAt(j);
                            break;
                        }
                    }
                }


                // add the remaining without order despecification
                for (int i = 0; i < rdata1.Count; i++)
                {
                    // Categories left over from slot conflicts are appended in their remaining
                    // catNum order.
                    rdata.Add(rdata1[i]);
                }


            }
            catch (Exception e)
            {
                // Errors here are stored in error but not logged, and the method still returns
                // whatever it collected.
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }


            if (TVT.traceDuration)
            {
                int td = (System.Environment.TickCount & Int32.MaxValue) - tc;
                TVT.AjouteDebug("chercheCategory: duration of SQL: " + td + "ms");
            }
            // The result always starts with the synthetic entry, followed by at most maxC
            // categories ordered by slot.
            return rdata;
        }
    }


}
