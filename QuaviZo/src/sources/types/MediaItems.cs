using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class MediaItems
    {
        /// <summary>
        /// Name and name are separate fields; CopyMediaItems restores only name, so Name is taken
        /// from the source item.
        /// </summary>
        public string Name = "";
        public string Param6 = "";
        public int _typeIDRens;
        public int archiveType;
        public bool archived;
        public int archivedBy;
        public string archivedByEmail = "";
        public DateTime? archivedDate;           // null while not archived (the column is NULL)
        public bool attached;
        public string canvaId = "";
        public bool change;
        public int company_ID;
        /// <summary>
        /// The item's id; CopyMediaItems keeps it and the Compteur property reads and writes it.
        /// </summary>
        public int compteur;
        public string condSEI = "";
        public DateTime created;
        public string createdBy = "";
        public string description = "";
        public string descriptionRTF = "";
        public int dirType;
        public int duration;
        public int encoded;
        public DateTime lastModified;
        public string lastModifiedBy = "";
        public int level;
        public int masterLevel;
        public string name = "";
        public string nameForSearch = "";
        /// <summary>
        /// Holds the members listed in paramSEIArguments; faitArgument overwrites it, so values put
        /// here directly are lost on the next call.
        /// </summary>
        public string paramSEI = "";
        public string realName = "";
        public string root = "";
        public int sizex;
        public int sizey;
        public string subtype = "";
        public string title = "";
        public int type;
        public int tempId;
    }
}
