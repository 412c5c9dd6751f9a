using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// Holds one parameter set per device in a list that stays null until assigned.
    /// </summary>
    public class TVTDevicesParameters
    {
        public List<TVTDeviceParameters> parameters { get; set; }
    }
}
