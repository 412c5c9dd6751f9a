/*
 * Declares enum types naming stream kinds, info kinds and info options, plus a set of file option
 * flags.
 */
namespace MediaInfoLib
{
    public enum StreamKind
    {
        General,
        Video,
        Audio,
        Text,
        Chapters,
        Image
    };

    public enum InfoKind
    {
        Name,
        Text,
        Measure,
        Options,
        NameText,
        MeasureText,
        Info,
        HowTo
    };

    public enum InfoOptions
    {
        ShowInInform,
        Support,
        ShowInSupported,
        TypeOfValue
    };

    public enum InfoFileOptions
    {
        /// <summary>
        /// Values are distinct powers of two, so options combine bitwise, and zero means none is
        /// set.
        /// </summary>
        FileOption_Nothing = 0x00,
        FileOption_Recursive = 0x01,
        FileOption_CloseAll = 0x02,
        FileOption_Max = 0x04
    }
}
