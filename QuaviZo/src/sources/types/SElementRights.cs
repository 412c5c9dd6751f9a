using System;

namespace QuaviZo.sources
{
    // a user's (or department's) right on a MediaItem or for a user: _userID is the TVTUser Compteur, _right 0 = all
    public partial class SElementRights
    {
        public int _right;
        public int _userID;
    }
}
