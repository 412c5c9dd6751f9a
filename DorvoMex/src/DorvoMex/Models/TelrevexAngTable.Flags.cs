namespace DorvoMex.Models
{
    public partial class TelrevexAngTable
    {
        /// <summary>
        /// Bits of Flags. FLAG_NEWAPI marks a table made by the new API (value chosen: nothing
        /// reads Flags back; README, DorvoMex left-out section).
        /// </summary>
        public enum FlagsConstants
        {
            FLAG_NEWAPI = 1
        }
    }
}
