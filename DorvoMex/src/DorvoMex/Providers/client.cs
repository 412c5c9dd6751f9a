/*
 * Describes an application client whose constructor fills in fixed values: its id, secret, display
 * name, JavaScript application type, active flag, refresh token lifetime and allowed origin.
 */
using System;
using System.Web;
using DorvoMex.Models;

namespace DorvoMex.Providers
{
    public class Client
    {
        public String Id { get; set; }

        public String Secret { get; set; }

        public String Name { get; set; }

        public ApplicationTypes ApplicationType { get; set; }

        public Boolean Active { get; set; }

        public int RefreshTokenLifeTime { get; set; }

        public String AllowedOrigin { get; set; }

        /// <summary>
        /// Every Client built with new gets identical values, so any different client needs its
        /// properties set after construction.
        /// </summary>
        public Client()
        {
            this.Id = "TvToolsWebAccess";
            this.Secret = "<client-secret-hash>";
            this.Name = "TvTools Web access Application";
            this.ApplicationType = ApplicationTypes.JavaScript;
            this.Active = true;
            this.RefreshTokenLifeTime = 7200;
            this.AllowedOrigin = "http://localhost:32150";
        }
    }
}
