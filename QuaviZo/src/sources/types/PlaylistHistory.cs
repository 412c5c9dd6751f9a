using System;

namespace QuaviZo.sources
{
    // a playlist's history file as DorvoMex reads it back (XML) for getStatsPlaylist
    public partial class PlaylistHistory
    {
    }
}
