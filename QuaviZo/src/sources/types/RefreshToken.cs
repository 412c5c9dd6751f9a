using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class RefreshToken
    {
        public string DeviceInfo = "";
        /// <summary>
        /// ExpiresAt and IssuedAt are not nullable and read as DateTime.MinValue until set.
        /// </summary>
        public DateTime ExpiresAt;
        public int Id;
        public string IpAddress = "";
        public bool IsRevoked;
        public bool IsTrustedDevice;
        public DateTime IssuedAt;
        public string JwtId = "";
        public string LogasEmail = "";
        public string Token = "";
        public int UserId;
        public string Username = "";
    }
}
