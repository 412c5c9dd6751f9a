using System;

namespace QuaviZo.sources
{
    public partial class Floor
    {
        /// <summary>
        /// Starts at the fixed value below rather than DateTime.MinValue, unlike the unset
        /// timestamps in the other types.
        /// </summary>
        public DateTime lastModified = new DateTime(1900, 1, 1);
    }
}
