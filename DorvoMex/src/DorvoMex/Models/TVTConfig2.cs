using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using QuaviZo.Helper;

namespace DorvoMex.Models
{
    public class TVTConfig2
    {
        public List<TVTConfig2Parameter> parameters { get; set; } = new List<TVTConfig2Parameter>();

        /// <summary>
        /// Reads the server parameters from their XML text; null when it cannot be read.
        /// </summary>
        public TVTConfig2 load(string s)
        {
            try
            {
                if (string.IsNullOrEmpty(s)) return (null);
                XmlSerializer serializer = new XmlSerializer(GetType());
                return ((TVTConfig2)serializer.Deserialize(new StringReader(s.TrimStart('\uFEFF'))));
            }
            catch (Exception)
            {
            }
            return (null);
        }
    }

    /// <summary>
    /// One named value of the server parameters.
    /// </summary>
    public class TVTConfig2Parameter
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public static class TVTConfig2HelperExtensions
    {
        /// <summary>
        /// The value of the named server parameter ("" when it is not there).
        /// </summary>
        public static string getTVTConfig2Parameter(this helper h, TVTConfig2 c, string name)
        {
            if (c == null || c.parameters == null) return "";
            for (int i = 0; i < c.parameters.Count; i++)
            {
                if (c.parameters[i].name == name) return c.parameters[i].value ?? "";
            }
            return "";
        }
    }
}
