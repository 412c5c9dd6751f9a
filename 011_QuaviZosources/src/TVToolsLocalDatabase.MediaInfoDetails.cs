/*
 * Reads descriptive records from a SQL Server database and builds file-information entries from
 * media files through MediaInfo. Each public entry point switches on TVT.typeDB and forwards to a
 * method with the SQL suffix for the values it handles; other values return an empty result, a
 * default object, or null. The media methods ask MediaInfo for stream values by numeric parameter
 * and either add them to an IDRens as IDRensItem entries or parse them into a size or a duration.
 * Reads open a new connection on myConnectionStringRead and writes open one on myConnectionString;
 * failures are caught, their message is stored in the shared error field, and the partial result
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using System.Data.SqlClient;



using System.Linq;

using System.Net.Mail;

using System.Runtime.InteropServices;

using Chilkat;




namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Connection string for the writing path; saveModifRensCategorySQL opens its connection
        /// with it.
        /// </summary>
        public String myConnectionString;
        /// <summary>
        /// Connection string for the reading path; chercheCategorySQL and chercheChampsSQL open
        /// their connections with it.
        /// </summary>
        public String myConnectionStringRead;
        /// <summary>
        /// Holds the message of the most recent exception caught by the methods below; nothing here
        /// clears it on success, so it can still hold an earlier failure.
        /// </summary>
        public String error;
        public String info;
        public int ok;


        /// <summary>
        /// Shared object that supplies typeDB for the dispatch, traceDuration for timing logs,
        /// getMessage for localized text and AjouteDebug for logging.
        /// </summary>
        masterTVTClass TVT;
        /// <summary>
        /// Win32 call that writes the short (8.3) form of a path into shortPath, up to
        /// shortPathLength characters; the media methods pass this form to MediaInfo instead of the
        /// full name.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)] String path, [MarshalAs(UnmanagedType.LPTStr)] System.Text.StringBuilder shortPath, int shortPathLength);

        /// <summary>
        /// Returns the categories for database types 1 and 2 through chercheCategorySQL, passing
        /// maxC on unchanged; any other type gives an empty list.
        /// </summary>
        public List<rensCategory> chercheCategory(int maxC)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2:
                    return chercheCategorySQL(maxC);

                default:
                    return new List<rensCategory>();
            }
        }


        /// <summary>
        /// Type 1 returns without saving anything, type 2 writes through saveModifRensCategorySQL,
        /// and every other value also returns without doing anything.
        /// </summary>
        public void saveModifRensCategory(List<rensCategory> rcl)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return;

                case 2:
                    saveModifRensCategorySQL(rcl);
                    return;

            }
        }


        /// <summary>
        /// Types 1 and 2 load the field definitions through chercheChampsSQL; any other type gives
        /// an empty list.
        /// </summary>
        public List<Champs> chercheChamps()

        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2:
                    return chercheChampsSQL();

                default:
                    return new List<Champs>();
            }

        }


        /// <summary>
        /// Types 1 and 2 read the list definitions through chercheListesSQL; any other type gives
        /// an empty list.
        /// </summary>
        public List<RensListeDef> chercheListes()
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2:
                    return chercheListesSQL();

                default:
                    return new List<RensListeDef>();
            }



        }

        /// <summary>
        /// Unlike the other lookups, the fallback for an unknown database type is null rather than
        /// an empty list, so callers must check for it.
        /// </summary>
        public List<RensListe> reloadListe(int compteurLRD, int type, int classement)
        {

            switch (TVT.typeDB)
            {
                case 1:
                case 2:

                    return reloadListeSQL(compteurLRD, type, classement);

                default:
                    return null;
            }
        }

        /// <summary>
        /// For an unknown database type a new IDRens is returned with only its number and real name
        /// set and nothing loaded.
        /// </summary>
        public IDRens chargeID(int numIDRens, String realName)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2:

                    return chargeIDSQL(numIDRens, realName);


                default:
                    IDRens idr = new IDRens();
                    idr._numIDRens = numIDRens;
                    idr._realName = realName;

                    return idr;
            }


        }

        /// <summary>
        /// Types 1 and 2 both go to effectueModifsIDSQL and return its result.
        /// </summary>
        public valiseAModifRes effectueModifsID(valiseAModifID vAM)
        {
            switch (TVT.typeDB)
            {
                case 1:

                    return effectueModifsIDSQL(vAM);

                case 2:

                    return effectueModifsIDSQL(vAM);
            }


            // Reached only for other database types: it gives null when vAM or its val list is
            // null or empty, and an empty valiseAModifRes otherwise.
            valiseAModifRes vRes = new valiseAModifRes();
            TVT.AjouteDebug("effectueModifsID");

            if (vAM == null || vAM.val == null || vAM.val.Count == 0)
                return null;

            TVT.AjouteDebug("effectueModifsID fin");

            return vRes;
        }


        /// <summary>
        /// Builds a display entry that belongs to no stored field: the field and record numbers are
        /// 0, a new Champs carries the title and type, and the item type is copied from that Champs
        /// so both stay equal.
        /// </summary>
        public IDRensItem IDInfosFileElt(String title, String info, int type)
        {
            IDRensItem id = new IDRensItem();
            Champs c = new Champs();

            c._nomChamp = title;
            c._typeChamp = type;

            id._numeroChamp = 0;
            id._numIDRens = 0;
            id._champs = c;
            id._typeChamp = id._champs._typeChamp;
            id._rensString = info;

            return id;
        }



        /// <summary>
        /// Appends a fixed sequence of entries to idr._lidInfo: a general group, then either an
        /// image group or a video group followed by an audio group. idr._lidInfo must already
        /// exist. On any exception the message goes to error and the log, and the entries added
        /// before the failure stay in the list.
        /// </summary>
        public void chargeIDInfosFile(IDRens idr, String name)
        {

            try
            {
                MediaInfoLib.MediaInfo MI = new MediaInfoLib.MediaInfo();

                //  Check if MediaInfo.Dll is OK
                if (MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0").Length == 0)
                {
                    TVT.AjouteDebug("MediaInfo.Dll: this version of the DLL is not compatible");

                    return;
                }

                // isPict chooses between the image group and the video and audio groups below; it
                // becomes true only when the file has an extension that appears in the list.
                bool isPict = false;

                // The extension is the text after the last dot, so "clip.final.JPG" gives "JPG". A
                // name with no dot keeps isPict false.
                int idxex = name.LastIndexOf('.');
                if (idxex != -1)
                {
                    String ex = name.Substring(idxex + 1);

                    List<String> ext = new List<String>();

                    ext.Add("tga");
                    ext.Add("cr2");
                    ext.Add("tif");
                    ext.Add("jpeg");
                    ext.Add("jpg");
                    ext.Add("png");
                    ext.Add("bmp");
                    ext.Add("doc");
                    ext.Add("docx");
                    ext.Add("txt");
                    ext.Add("pdf");
                    ext.Add("psd");
                    ext.Add("gif");
                    ext.Add("tiff");
                    ext.Add("swf");
                    ext.Add("flv");
                    ext.Add("fla");
                    ext.Add("xls");
                    ext.Add("xlsx");
                    ext.Add("xlsm");
                    ext.Add("xlsmx");
                    ext.Add("indd");
                    ext.Add("eps");
                    ext.Add("ai");
                    ext.Add("exe");
                    ext.Add("dmg");
                    ext.Add("aep");
                    ext.Add("prproj");
                    ext.Add("etc");

                    for (int i = 0; i < ext.Count; i++)
                    {
                        // The match ignores case, so "PNG" and "png" both count.
                        if (ex.Equals(ext[i], StringComparison.InvariantCultureIgnoreCase))
                        {
                            isPict = true;
                            break;
                        }
                    }
                }

                // The buffer has a capacity of 255, and that capacity is passed as the length
                // limit so the call cannot write past it.
                StringBuilder shortPath = new StringBuilder(255);

                // The return value is not checked; newname below is whatever text the buffer holds
                // after the call.
                GetShortPathName(name, shortPath, shortPath.Capacity);

                String newname = shortPath.ToString();

                MI.Open(newname);


                // An entry of type 10 with empty text opens each group. The titles are passed as
                // numeric strings and are stored unchanged as the field name.
                idr._lidInfo.Add(IDInfosFileElt("383", "", 10));

                // The file's own full name is stored as the first value of the general group, not
                // the short path that was opened.
                idr._lidInfo.Add(IDInfosFileElt("155", name, 0));
                // Every Get call here reads stream number 0 of its kind by numeric parameter
                // index, so only the first stream of each kind is described.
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


                // Image files receive one group of four Image values; all other files receive a
                // Video group followed by an Audio group.
                if (isPict)
                {
                    idr._lidInfo.Add(IDInfosFileElt("862", "", 10));

                    idr._lidInfo.Add(IDInfosFileElt("386", MI.Get(MediaInfoLib.StreamKind.Image, 0, 13), 0));
                    idr._lidInfo.Add(IDInfosFileElt("364", MI.Get(MediaInfoLib.StreamKind.Image, 0, 33), 0));
                    idr._lidInfo.Add(IDInfosFileElt("365", MI.Get(MediaInfoLib.StreamKind.Image, 0, 35), 0));
                    idr._lidInfo.Add(IDInfosFileElt("368", MI.Get(MediaInfoLib.StreamKind.Image, 0, 39), 0));

                }
                else
                {
                    // Some titles repeat across groups, for example "344" and "364"; each repeat
                    // is a separate entry with its own value, and nothing is merged.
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


                // The handle is closed only after every entry has been added.
                MI.Close();
            }
            catch (Exception eb)
            {
                error = eb.Message;
                TVT.AjouteDebug("chargeIDInfosFile ERROR:" + error);
            }

        }

        /// <summary>
        /// Returns the picture or video frame size in w and h. Both start at 0 and keep that value
        /// if the library check fails or an exception occurs before they are assigned.
        /// </summary>
        public void getMediaInfoSize(String name, out int w, out int h)
        {
            w = 0;
            h = 0;

            try
            {
                MediaInfoLib.MediaInfo MI = new MediaInfoLib.MediaInfo();

                // The same version check as in chargeIDInfosFile; on failure w and h stay 0.
                if (MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0").Length == 0)
                {
                    TVT.AjouteDebug("MediaInfo.Dll: this version of the DLL is not compatible");
                    return;
                }

                bool isPict = false;

                // The extension test is the same as in chargeIDInfosFile, so a file is read as an
                // image under the same rule.
                int idxex = name.LastIndexOf('.');
                if (idxex != -1)
                {
                    String ex = name.Substring(idxex + 1);

                    List<String> ext = new List<String>();

                    ext.Add("tga");
                    ext.Add("cr2");
                    ext.Add("tif");
                    ext.Add("jpeg");
                    ext.Add("jpg");
                    ext.Add("png");
                    ext.Add("bmp");
                    ext.Add("doc");
                    ext.Add("docx");
                    ext.Add("txt");
                    ext.Add("pdf");
                    ext.Add("psd");
                    ext.Add("gif");
                    ext.Add("tiff");
                    ext.Add("swf");
                    ext.Add("flv");
                    ext.Add("fla");
                    ext.Add("xls");
                    ext.Add("xlsx");
                    ext.Add("xlsm");
                    ext.Add("xlsmx");
                    ext.Add("indd");
                    ext.Add("eps");
                    ext.Add("ai");
                    ext.Add("exe");
                    ext.Add("dmg");
                    ext.Add("aep");
                    ext.Add("prproj");
                    ext.Add("etc");

                    for (int i = 0; i < ext.Count; i++)
                    {
                        if (ex.Equals(ext[i], StringComparison.InvariantCultureIgnoreCase))
                        {
                            isPict = true;
                            break;
                        }
                    }
                }

                StringBuilder shortPath = new StringBuilder(255);

                GetShortPathName(name, shortPath, shortPath.Capacity);

                String newname = shortPath.ToString();

                MI.Open(newname);

                // The values come back as text; the word "pixels" and all spaces are removed so
                // that Int32.Parse sees only digits. Example: "1 920 pixels" becomes "1920", then
                // 1920.
                String width = "";
                String height = "";
                if (isPict)
                {
                    width = MI.Get(MediaInfoLib.StreamKind.Image, 0, 32);
                    height = MI.Get(MediaInfoLib.StreamKind.Image, 0, 34);
                }
                else
                {
                    width = MI.Get(MediaInfoLib.StreamKind.Video, 0, 86);
                    height = MI.Get(MediaInfoLib.StreamKind.Video, 0, 90);
                }

                if (width.Contains("pixels"))
                {
                    width = width.Replace("pixels", "");
                }
                if (height.Contains("pixels"))
                {
                    height = height.Replace("pixels", "");
                }

                if (width.Contains(" "))
                {
                    width = width.Replace(" ", "");
                }
                if (height.Contains(" "))
                {
                    height = height.Replace(" ", "");
                }
                MI.Close();

                // If width does not parse (for example when the stream is missing and the text is
                // empty) both sizes stay 0. If only height fails, w keeps its parsed value and h
                // stays 0.
                w = Int32.Parse(width);
                h = Int32.Parse(height);

            }
            catch (Exception eb)
            {
                error = eb.Message;
                TVT.AjouteDebug("getMediaInfoSiz ERROR:" + error);
            }


        }

        /// <summary>
        /// Returns a duration in milliseconds from the first audio stream, or 0 when the library
        /// check fails, the value is empty or not in the form parsed below, or an error occurs.
        /// </summary>
        public int getMediaInfoDuration(String name)
        {


            int duration = 0;

            try
            {
                MediaInfoLib.MediaInfo MI = new MediaInfoLib.MediaInfo();

                //  Check if MediaInfo.Dll is OK
                if (MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0").Length == 0)
                {
                    TVT.AjouteDebug("MediaInfo.Dll: this version of the DLL is not compatible");

                    return duration;
                }


                // This method opens the full name, not the short path used by the other two media
                // methods.
                MI.Open(name);


                // The value is expected as "hours:minutes:seconds.fraction". For "01:02:03.500"
                // the parts are 1, 2 and "03", so the result is 3 + 2*60 + 1*3600 = 3723 seconds,
                // then 3723000 ms. The fraction is dropped.
                String Duration = MI.Get(MediaInfoLib.StreamKind.Audio, 0, 61);

                try
                {
                    int idx;

                    int hours = 0;
                    int min = 0;

                    // Each step requires the next separator: without a second colon or a dot,
                    // duration stays 0 even if hours or minutes were parsed.
                    if (Duration != "")
                    {
                        idx = Duration.IndexOf(':');
                        if (idx != -1)
                        {
                            String shours = Duration.Substring(0, idx);
                            Duration = Duration.Substring(idx + 1);

                            hours = Int32.Parse(shours);

                            idx = Duration.IndexOf(':');
                            if (idx != -1)
                            {
                                String smin = Duration.Substring(0, idx);
                                Duration = Duration.Substring(idx + 1);

                                min = Int32.Parse(smin);

                                idx = Duration.IndexOf('.');
                                if (idx != -1)
                                {
                                    String ssec = Duration.Substring(0, idx);
                                    Duration = Duration.Substring(idx + 1);

                                    duration = Int32.Parse(ssec) + min * 60 + hours * 3600;

                                    // The multiplication is unchecked int arithmetic, so durations
                                    // above about 596 hours (2147483 seconds) wrap around.
                                    duration = duration * 1000;
                                }

                            }
                        }
                    }
                }
                catch
                {

                }



                MI.Close();
            }
            catch (Exception eb)
            {
                error = eb.Message;
                // Errors from this method are logged with the chargeIDInfosFile label.
                TVT.AjouteDebug("chargeIDInfosFile ERROR:" + error);
            }

            return duration;
        }





        /// <summary>
        /// Type 1 returns without saving, type 2 saves through sauveIDRensFieldWindowSQL, and other
        /// types only check va and log.
        /// </summary>
        public void sauveIDRensFieldWindow(valiseAModifIDRensDef va)
        {
            switch (TVT.typeDB)
            {
                case 1:

                    return;

                case 2:

                    sauveIDRensFieldWindowSQL(va);

                    return;
            }

            if (va == null || va.vAL == null || va.vAL.Count == 0)
                return;



            TVT.AjouteDebug("effectueModifsID fin");

        }

        /// <summary>
        /// Types 1 and 2 both save through sauveIDListesWindowSQL; other types only check va and
        /// log.
        /// </summary>
        public void sauveIDListesWindow(valiseAModifIDListeDef va)
        {
            switch (TVT.typeDB)
            {
                case 1:
                case 2:

                    sauveIDListesWindowSQL(va);

                    return;
            }

            if (va == null || va.vAL == null || va.vAL1 == null)
                return;



            TVT.AjouteDebug("effectueModifsID fin");

        }








        #region chercheCategorySQL
        // *******************************************************************
        // Quelques categories
        // *******************************************************************

        public List<rensCategory> chercheCategorySQL(int maxC)
        {
            // lrc is the result in display order. Rows are first read into lrc1 and moved into lrc
            // only after sorting, so an exception during the read leaves just the first entry in
            // lrc.
            List<rensCategory> lrc = new List<rensCategory>();
            SqlConnection myConnection = null;

            // RensCategory:
            // compteur
            // catNum
            // catName
            // catOrder
            // catColor
            // bufVX0-bufVX9

            int begDuration = Environment.TickCount & Int32.MaxValue;

            // A maxC of 0, or any value of 46 or more, becomes 46. A negative value is kept, and
            // the loop then stops after the first row.
            if (maxC == 0 || maxC >= 46)
                maxC = 46;

            try
            {
                // A leading entry with _compteur -1, _catNum 0 and a localized name from message
                // 88 always comes first, including when the query fails.
                rensCategory rc = new rensCategory();

                rc._compteur = -1;
                rc._catNum = 0;
                rc._catName = TVT.getMessage(88);

                lrc.Add(rc);

                List<rensCategory> lrc1 = new List<rensCategory>();

                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand sqlcmd = new SqlCommand();

                    sqlcmd.CommandText = "SELECT RensCategory.* FROM RensCategory ORDER BY RensCategory.catNum;";
                    sqlcmd.Connection = myConnection;


                    // Columns are read by position 0 to 14, so this code depends on the column
                    // order of RensCategory: counter, number, name, order, color, then bufVX0 to
                    // bufVX9. A NULL column leaves the field at its default.
                    SqlDataReader sqldr = sqlcmd.ExecuteReader();

                    int nCat = 0;
                    while (sqldr.Read())
                    {
                        rensCategory rc1 = new rensCategory();

                        if (!sqldr.IsDBNull(0))
                        {
                            rc1._compteur = sqldr.GetInt32(0);
                        }

                        if (!sqldr.IsDBNull(1))
                        {
                            rc1._catNum = sqldr.GetInt32(1);
                        }

                        if (!sqldr.IsDBNull(2))
                        {
                            rc1._catName = sqldr.GetString(2);
                        }

                        if (!sqldr.IsDBNull(3))
                        {
                            rc1._catOrder = sqldr.GetInt32(3);
                        }

                        if (!sqldr.IsDBNull(4))
                        {
                            rc1._catColor = sqldr.GetInt32(4);
                        }

                        if (!sqldr.IsDBNull(5))
                        {
                            rc1._bufVX[0] = sqldr.GetInt32(5);
                        }

                        if (!sqldr.IsDBNull(6))
                        {
                            rc1._bufVX[1] = sqldr.GetInt32(6);
                        }
                        if (!sqldr.IsDBNull(7))
                        {
                            rc1._bufVX[2] = sqldr.GetInt32(7);
                        }
                        if (!sqldr.IsDBNull(8))
                        {
                            rc1._bufVX[3] = sqldr.GetInt32(8);
                        }
                        if (!sqldr.IsDBNull(9))
                        {
                            rc1._bufVX[4] = sqldr.GetInt32(9);
                        }

                        if (!sqldr.IsDBNull(10))
                        {
                            rc1._bufVX[5] = sqldr.GetInt32(10);
                        }

                        if (!sqldr.IsDBNull(11))
                        {
                            rc1._bufVX[6] = sqldr.GetInt32(11);
                        }
                        if (!sqldr.IsDBNull(12))
                        {
                            rc1._bufVX[7] = sqldr.GetInt32(12);
                        }
                        if (!sqldr.IsDBNull(13))
                        {
                            rc1._bufVX[8] = sqldr.GetInt32(13);
                        }
                        if (!sqldr.IsDBNull(14))
                        {
                            rc1._bufVX[9] = sqldr.GetInt32(14);
                        }

                        // nCat is the 1-based position of the row in catNum order. It replaces an
                        // order of 0, so a category with no stored order sorts by its read
                        // position.
                        nCat++;

                        if (rc1._bufVX[0] == 0)
                        {
                            rc1._bufVX[0] = nCat;
                        }
                        else
                        {
                            // Orders above 46 are clamped to 46 so the sort loop below can still
                            // place them. Negative orders are not changed, match no value of n,
                            // and end up in the tail.
                            if (rc1._bufVX[0] > 46)
                                rc1._bufVX[0] = 46;
                        }

                        lrc1.Add(rc1);

                        // The limit counts rows read, not rows kept, so at most maxC rows follow
                        // the leading entry.
                        if (nCat >= maxC)
                            break;
                    }

                    sqldr.Close();
                    sqldr.Dispose();
                }

                // Categories are put in display order here. For n = 0..46 the first remaining row
                // whose _bufVX[0] equals n is moved into lrc. For example, rows read as (catNum 1,
                // order 3), (catNum 2, order 1), (catNum 3, order 2) come out as catNum 2, 3, 1.
                // Only one row is taken per value, so a second row with the same order falls
                // through to the tail.
                for (int n = 0; n <= 46; n++)
                {
                    for (int i = 0; i < lrc1.Count; i++)
                    {
                        if (lrc1[i]._bufVX[0] == n)
                        {
                            lrc.Add(lrc1[i]);
                            lrc1.RemoveAt(i);
                            break;
                        }
                    }
                }

                // Rows that lost a tie for the same value
                // are appended after the sorted ones. They keep the catNum order of the query.
                for (int i = 0; i < lrc1.Count; i++)
                {
                    lrc.Add(lrc1[i]);
                }
            }
            catch (Exception e)

            {
                // Only the message is kept. The leading entry and any rows already moved are still
                // returned.
                error = e.Message;
            }
            finally
            {
                // The connection is closed and disposed whether or not the read succeeded. The
                // reader is closed explicitly only on the normal path.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // The tick counts are masked to be non-negative; if the counter wraps between the two
            // reads, the logged difference is negative.
            if (TVT.traceDuration)
            {
                int endDuration = Environment.TickCount & Int32.MaxValue;

                int currentDuration = endDuration - begDuration;

                TVT.AjouteDebug("chercheCategory: duration of SQL: " + currentDuration.ToString() + "ms");
            }
            return lrc;
        }
        #endregion

        #region saveModifRensCategory1SQL
        /// <summary>
        /// Updates one RensCategory row selected by rc._compteur, using a connection the caller has
        /// already opened. Exceptions are not caught here and go up to the caller.
        /// </summary>
        public void saveModifRensCategory1SQL(ref SqlConnection myConnection, rensCategory rc)
        {
            {
                // catOrder, catColor and the ten bufVX values are written into the statement text
                // as quoted numbers; only catName is passed as a parameter.
                String requete = "UPDATE RensCategory" +
                            " SET [catName]=@catName,[catOrder]='" + rc._catOrder.ToString() + "'" +
                            ",[catColor]='" + rc._catColor.ToString() + "'";

                // Ten values are written, bufVX0 to bufVX9, so rc._bufVX must hold at least ten
                // entries.
                for (int i = 0; i < 10; i++)
                {
                    requete = requete + ",[bufVX" + i.ToString() + "]='" + rc._bufVX[i].ToString() + "'";
                }

                // Example: _compteur 5 gives "WHERE (([compteur])=5);", so only the row with that
                // counter is changed.
                requete = requete + " WHERE (([compteur])=" + rc._compteur.ToString() + ");";

                // The complete statement text is logged before it runs.
                TVT.AjouteDebug("update effectueModifsIDString:" + requete);

                SqlCommand myCommand;



                myCommand = new SqlCommand(requete);

                // A null or empty name is stored as an empty string, with the parameter size
                // declared as 255.
                if (rc._catName == null || rc._catName == "")
                {
                    myCommand.Parameters.Add("@catName", SqlDbType.NVarChar, 255).Value = "";
                }
                else
                {
                    // The declared parameter size is (length + 1) * 2; for "News" that is (4 + 1)
                    // * 2 = 10.
                    int b = rc._catName.Length;
                    b++;

                    myCommand.Parameters.Add("@catName", SqlDbType.NVarChar, b * 2).Value = rc._catName;
                }

                myCommand.Connection = myConnection;

                myCommand.ExecuteNonQuery();
            }
        }
        #endregion

        #region saveModifRensCategorySQL

        /// <summary>
        /// Saves each category in list order on one connection. A null or empty list returns before
        /// any connection is opened.
        /// </summary>
        public void saveModifRensCategorySQL(List<rensCategory> rcl)
        {
            SqlConnection myConnection = null;

            if (rcl == null || rcl.Count == 0)
                return;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    for (int i = 0; i < rcl.Count; i++)
                    {
                        // The list position becomes the stored order, so the third entry gets
                        // bufVX0 = 3. This also changes the caller's objects in the list.
                        rcl[i]._bufVX[0] = i + 1;
                        // Each row is sent in its own statement without a transaction. If one
                        // update throws, the loop stops, rows already updated stay changed, and
                        // the message goes to error.
                        saveModifRensCategory1SQL(ref myConnection, rcl[i]);
                    }
                }
            }
            catch (Exception e)

            {
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        #endregion.

        #region chercheChampsSQL
        /// <summary>
        /// Loads every RensFields row ordered by ordreChamp. On failure the rows read so far are
        /// returned and the message is stored in error.
        /// </summary>
        public List<Champs> chercheChampsSQL()
        {
            List<Champs> lch = new List<Champs>();
            SqlConnection myConnection = null;

            int begDuration = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand sqlcmd = new SqlCommand();

                    sqlcmd.CommandText = "SELECT RensFields.* FROM RensFields ORDER BY RensFields.ordreChamp;";
                    sqlcmd.Connection = myConnection;


                    // Columns are read by position 0 to 9, so the column order of RensFields must
                    // match these assignments. A NULL column leaves the field at its default.
                    SqlDataReader sqldr = sqlcmd.ExecuteReader();

                    while (sqldr.Read())
                    {
                        Champs champ = new Champs();

                        if (!sqldr.IsDBNull(0))
                        {
                            champ._CompteurNomsChamps = sqldr.GetInt32(0);
                        }

                        if (!sqldr.IsDBNull(1))
                        {
                            champ._typeChamp = sqldr.GetInt32(1);
                        }

                        if (!sqldr.IsDBNull(2))
                        {
                            champ._ordreChamp = sqldr.GetInt32(2);
                        }

                        if (!sqldr.IsDBNull(3))
                        {
                            champ._descriptionChamp = sqldr.GetString(3);
                        }

                        if (!sqldr.IsDBNull(4))
                        {
                            champ._nomChamp = sqldr.GetString(4);
                        }

                        if (!sqldr.IsDBNull(5))
                        {
                            champ._recherche = sqldr.GetInt32(5);
                        }

                        if (!sqldr.IsDBNull(6))
                        {
                            champ._dupliquer = sqldr.GetInt32(6);
                        }

                        if (!sqldr.IsDBNull(7))
                        {
                            champ._typeCategorieID = sqldr.GetInt32(7);
                        }

                        if (!sqldr.IsDBNull(8))
                        {
                            champ._format = sqldr.GetInt32(8);
                        }
                        if (!sqldr.IsDBNull(9))
                        {
                            // Column 9 is read as a string into paramSEI; all the other integer
                            // columns are read with GetInt32.
                            champ.paramSEI = sqldr.GetString(9);
                        }

                        lch.Add(champ);
                    }

                    sqldr.Close();
                    sqldr.Dispose();
                }
            }
            catch (Exception e)
            {
               error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // Timing is logged only when traceDuration is set, using the same masked tick counts
            // as chercheCategorySQL.
            if (TVT.traceDuration)
            {
                int endDuration = Environment.TickCount & Int32.MaxValue;

                int currentDuration = endDuration - begDuration;

                TVT.AjouteDebug("chercheChamps: duration of SQL: " + currentDuration.ToString() + "ms");
            }

            return lch;
        }


        #endregion
    }
}
