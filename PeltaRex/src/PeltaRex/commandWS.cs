using System;
using System.Collections.Generic;

namespace PeltaRex
{
    /// <summary>
    /// Plain field holder; no value is checked or defaulted here.
    /// </summary>
    public class commandWS
    {
        public int com; //type of command
        public int numCommande; //num du message
        public int module; //device, diffuseur, maj, supervision, TVToolsAdmin, apps, playing
        public int sourceID;
        /// <summary>
        /// Never initialized here, so stays null until a caller assigns a list.
        /// </summary>
        public List<int> destID;
        public int v1;//return value
        public int v2;//return value
        public int v3;//return value
        public String s1;
        public String s2;
        public String s3;
        public long ticks;

    }
}
