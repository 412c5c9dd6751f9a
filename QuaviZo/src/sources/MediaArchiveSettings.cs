namespace QuaviZo.sources
{
    /// <summary>
    /// Global configuration and constants for archive feature
    /// </summary>
    public static class MediaArchiveSettings
    {
        // Archive type constants (DB field 'nom').
        public const int ArchiveTypeTrash = 1;       // from 'trash' move
        /// <summary>
        /// The values must match the integers stored in the database, so changing them changes how
        /// existing rows are read.
        /// </summary>
        public const int ArchiveTypeManual = 0;      // unused - for future use (moved do folder 'archive')


        /// <summary>
        /// Switch to turn the whole feature ON or OFF, the default is off
        /// </summary>
        public static bool EnableSoftDelete = false;
    }
}
