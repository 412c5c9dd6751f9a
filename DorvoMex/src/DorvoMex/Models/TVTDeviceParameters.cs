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

        /// <summary>
        /// True when these parameters differ from o (the ones stored before) in anything the
        /// devices use.
        /// </summary>
        public bool compare(TVTDeviceParameters o)
        {
            // Having no earlier parameters counts as a change.
            if (o == null) return true;
            if (generalSwitchOff != o.generalSwitchOff || levelID != o.levelID || setParam != o.setParam) return true;
            // One side having androidParams and the other not is a change. Inside it, only
            // screenOrientation is compared.
            if ((androidParams == null) != (o.androidParams == null)) return true;
            if (androidParams != null && androidParams.screenOrientation != o.androidParams.screenOrientation) return true;
            // Same presence rule for windowsParams. Inside it, only modePortrait, scrx and scry
            // are compared, so other fields never count.
            if ((windowsParams == null) != (o.windowsParams == null)) return true;
            if (windowsParams != null && (windowsParams.modePortrait != o.windowsParams.modePortrait || windowsParams.scrx != o.windowsParams.scrx || windowsParams.scry != o.windowsParams.scry)) return true;
            // The ten setVar and var pairs go into arrays so that one loop compares them by index.
            // A new pair needs adding to all four arrays and to the loop bound.
            int[] s1 = { setVar0, setVar1, setVar2, setVar3, setVar4, setVar5, setVar6, setVar7, setVar8, setVar9 };
            int[] s2 = { o.setVar0, o.setVar1, o.setVar2, o.setVar3, o.setVar4, o.setVar5, o.setVar6, o.setVar7, o.setVar8, o.setVar9 };
            string[] v1 = { var0, var1, var2, var3, var4, var5, var6, var7, var8, var9 };
            string[] v2 = { o.var0, o.var1, o.var2, o.var3, o.var4, o.var5, o.var6, o.var7, o.var8, o.var9 };
            for (int i = 0; i < 10; i++)
            {
                // A null var and an empty one compare equal here, so switching between them is
                // never reported as a change.
                if (s1[i] != s2[i] || (v1[i] ?? "") != (v2[i] ?? "")) return true;
            }
            return false;
        }
    }
}
