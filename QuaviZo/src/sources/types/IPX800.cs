using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class IPX800
    {
        public int Flags1;
        public int Flags2;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public int batimentId;
        public string description = "";
        /// <summary>
        /// id and Count are separate plain fields; Count is not computed from anything here.
        /// </summary>
        public int id;
        public int input1;
        public int input2;
        public bool modifs;
        public string name = "";
        public int output1;
        public int output2;
        public int state;
        /// <summary>
        /// Both timestamps start at DateTime.MinValue until assigned, and setting one leaves the
        /// other unchanged.
        /// </summary>
        public DateTime stateLastModified;
        public DateTime valsLastModified;
        public int Count;
    }
}
