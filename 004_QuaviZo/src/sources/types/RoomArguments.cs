using System;

namespace QuaviZo.sources
{
    // Members the 004 database files use on Room that 009's Room.cs lacks (013's Room.cs, which
    // has them, needs the Exchange Web Services stand-in).
    public partial class Room
    {
        public bool clign = false;
        public bool clign1 = false;
        public DateTime lastModifiedEvent = new DateTime(1900, 1, 1);

    }

    public partial class Floor
    {
        public DateTime lastModified = new DateTime(1900, 1, 1);
    }
}
