using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class Champs
    {
        public int _CompteurNomsChamps;
        public string _descriptionChamp = "";
        public int _dupliquer;
        public int _format;
        public string _nomChamp = "";
        public int _ordreChamp;
        /// <summary>
        /// ordreChamp is a property over _ordreChamp, so both names read and write the same value.
        /// </summary>
        public int ordreChamp { get { return _ordreChamp; } set { _ordreChamp = value; } }
        public int _recherche;
        public int _typeCategorieID;
        public int _typeChamp;
        public string paramSEI = "";
    }
}
