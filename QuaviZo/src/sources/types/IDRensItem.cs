using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class IDRensItem
    {
        public Champs _champs;
        public int _mode;
        public int _numIDRens;
        public int _numIDRensItem;
        public int _numeroChamp;
        public DateTime _rensDate;
        public int _rensNum;
        public string _rensString = "";
        public int _typeChamp;
        /// <summary>
        /// champs is a property over _champs; _champs starts null until assigned, unlike the lists
        /// and strings in these types.
        /// </summary>
        public Champs champs { get { return _champs; } set { _champs = value; } }
    }
}
