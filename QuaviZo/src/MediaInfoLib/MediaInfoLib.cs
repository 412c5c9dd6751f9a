/*
 * Declares the file, info-kind, info-option and stream-kind enumerations used when querying media
 * information, with each member pinned to an explicit integer value so its number never shifts.
 */
namespace MediaInfoLib;

public enum InfoFileOptions
{
    FileOption_Nothing = 0,
    FileOption_Recursive = 1,
    FileOption_CloseAll = 2,
    FileOption_Max = 4
}

public enum InfoKind
{
    Name = 0,
    Text = 1,
    Measure = 2,
    Options = 3,
    NameText = 4,
    MeasureText = 5,
    Info = 6,
    HowTo = 7
}

public enum InfoOptions
{
    ShowInInform = 0,
    Support = 1,
    ShowInSupported = 2,
    TypeOfValue = 3
}

public enum StreamKind
{
    General = 0,
    Video = 1,
    Audio = 2,
    Text = 3,
    Chapters = 4,
    Image = 5
}
