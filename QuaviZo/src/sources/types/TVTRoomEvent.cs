using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTRoomEvent
    {
        public TVTRoomEvent copie()
        {
            // A shallow copy: reference-type members are shared with the original.
            return (TVTRoomEvent)MemberwiseClone();
        }
    }
}
