using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class CompaniesLevels
    {
        /// <summary>
        /// A DuplicateItemsResult-style plain holder: every member is a public field with no checks
        /// on its value.
        /// </summary>
        public int compteur;
        public int level;
        public string name = "";
        public string password = "";
        public string passwordforRegister = "";
    }
}
