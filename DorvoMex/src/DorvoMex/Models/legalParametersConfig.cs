using System.Collections.Generic;

namespace DorvoMex.Models
{
    /// <summary>
    /// One entry of the legal-solution options file: the password that selects it and the
    /// solution options it offers.
    /// </summary>
    public class legalParametersConfig
    {
        public string password { get; set; }
        public List<legalParametersOption> options { get; set; } = new List<legalParametersOption>();
    }
}
