using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class TVTDeviceParameters
    {
        public TELREVEXDeviceParametersForAndroid androidParams { get; set; }
        public bool generalSwitchOff { get; set; }
        public int levelID { get; set; }
        public bool setParam { get; set; }
        public int setVar0 { get; set; }
        public int setVar1 { get; set; }
        public int setVar2 { get; set; }
        public int setVar3 { get; set; }
        public int setVar4 { get; set; }
        public int setVar5 { get; set; }
        public int setVar6 { get; set; }
        public int setVar7 { get; set; }
        public int setVar8 { get; set; }
        public int setVar9 { get; set; }
        public string var0 { get; set; }
        public string var1 { get; set; }
        public string var2 { get; set; }
        public string var3 { get; set; }
        public string var4 { get; set; }
        public string var5 { get; set; }
        public string var6 { get; set; }
        public string var7 { get; set; }
        public string var8 { get; set; }
        public string var9 { get; set; }
        public TVTDeviceParametersForWindows windowsParams { get; set; }
    }
}
