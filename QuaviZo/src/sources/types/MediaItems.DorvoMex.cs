using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    // members DorvoMex's controller uses
    public partial class MediaItems
    {
        /// <summary>
        /// This member has the same value as MediaItemsType.DataBase.
        /// </summary>
        public enum mediaItemType { DataBaseDirectory = MediaItemsType.DataBase }

        /// <summary>
        /// Compteur is a property over compteur, so the field loop in CopyMediaItems sees only
        /// compteur.
        /// </summary>
        public int Compteur { get { return compteur; } set { compteur = value; } }
        public List<SElementRights> _slRightL = new List<SElementRights>();
        public List<SElementRights> slRightL { get { return _slRightL; } set { _slRightL = value; } }
        public string author = "";
        public string background = "";
        public int defaultColor1;
        public int defaultColor2;
        public int defaultColor3;
        public int excelExport;
        public string excelName = "";
        public string excelS1 = "";
        public string excelS2 = "";
        public string excelSheet = "";
        public int googleSync;
        public bool playlistAnnonceur;
        public bool playlistStats;
        public int soundLevel;
        public int thumbnailType;
        public int var1;
        public int var5;
        public int var6;

        // copies the source's fields (title, variables, rights) onto this item, keeping its own id and place
        public void CopyMediaItems(MediaItems m)
        {
            // The loop below overwrites every public field, these four included, so they are saved
            // first and put back after it.
            int id = compteur;
            int lev = level;
            string nam = name;
            string roo = root;
            // GetFields() lists the public fields of both parts of the class, paramSEI and the
            // members packed into it included; properties such as Compteur and slRightL are not
            // listed.
            foreach (System.Reflection.FieldInfo f in typeof(MediaItems).GetFields())
                f.SetValue(this, f.GetValue(m));
            // After the loop this item would share m's rights list; a new list keeps adds and
            // removes on one item from reaching the other, though the SElementRights entries stay
            // shared.
            _slRightL = new List<SElementRights>(m._slRightL);
            compteur = id;
            level = lev;
            name = nam;
            root = roo;
        }

        // the members kept in paramSEI (the MediaItems table has no column of theirs), slot 1 first
        static readonly string[] paramSEIArguments = { "var1", "var5", "var6", "author", "background", "defaultColor1", "defaultColor2",
            "defaultColor3", "excelExport", "excelName", "excelS1", "excelS2", "excelSheet", "playlistAnnonceur", "playlistStats",
            "soundLevel", "thumbnailType", "_slRightL" };

        /// <summary>
        /// paramSEI is replaced whole on each call; run this before the row is written so the
        /// stored string matches the current members.
        /// </summary>
        public void faitArgument()
        {
            paramSEI = basicParametersClass.packFields(this, paramSEIArguments);
        }

        /// <summary>
        /// Reads the members back using the same array as faitArgument, so the slot order must
        /// match what was written: reordering the array misreads strings already stored.
        /// </summary>
        public void putArgument()
        {
            basicParametersClass.unpackFields(this, paramSEI, paramSEIArguments);
        }
    }
}
