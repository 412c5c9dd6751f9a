using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class TVTMeteoClass
    {
        public string error { get; set; }
        public List<Town> towns { get; set; }

        /// <summary>
        /// Makes towns from the weather answer LW for the place nameD: one Town named nameD with
        /// the current condition's felt temperature (data.current_condition[0].FeelsLikeC). The
        /// callers read no other value; timeZone and mStrings are not needed for these. error
        /// tells why towns stays empty.
        /// </summary>
        public void getLocalWheather(string nameD, premium.localweather.LocalWeather LW, int timeZone, TVTMeteoStrings mStrings)
        {
            towns = new List<Town>();
            error = "";
            try
            {
                JToken current = null;
                if (LW != null && LW.data != null && LW.data.values != null && LW.data.values.TryGetValue("current_condition", out current))
                {
                    JToken c0 = current is JArray ? (current.HasValues ? current[0] : null) : current;
                    Town t = new Town();
                    t.name = nameD;
                    t.FeelsLikeC = c0 == null ? "" : (string)c0["FeelsLikeC"];
                    towns.Add(t);
                }
                else
                {
                    error = "no current_condition in the weather answer";
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }
}
