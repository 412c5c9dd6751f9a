using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Microsoft.IdentityModel.Tokens;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    /// <summary>
    /// The members the other parts call and none defines: the debug log, the folder maker, the
    /// user token issuer that TokenValidationHandler checks, the refresh token and the
    /// name/password login behind LoginS and LoginDevice.
    /// </summary>
    public partial class PreparationApiController : ApiController
    {
        private static readonly object debugLock = new object();
        static string tvtslideDir = "";
        static string tvtslideURL = "";
        static List<string> comptesDemoZenbetecL = null;
        static int logNorvanixFois = 0;
        static string mapBoxApiKey = "";
        static readonly object mapBoxLock = new object();
        static List<officeLocation> ioll = null;

        /// <summary>
        /// One line of the office location file read for Login2: the directory's office
        /// location and the TVTools account that its users are placed under.
        /// </summary>
        public class officeLocation
        {
            public string location = "";
            public string tvtools = "";
        }

        /// <summary>
        /// Loads the office location file (first line is a header, then "location;tvtools" lines)
        /// into ioll. ioll stays null when the file cannot be read.
        /// </summary>
        private void readNorvanixOfficeLocation(string filename)
        {
            try
            {
                List<officeLocation> l = new List<officeLocation>();
                StreamReader file = new StreamReader(filename, System.Text.Encoding.Default);
                file.ReadLine();
                while (true)
                {
                    string line = file.ReadLine();
                    if (line == null || line == "")
                        break;
                    string[] ba = line.Split(';');
                    if (ba.Length >= 2 && ba[0] != "")
                        l.Add(new officeLocation() { location = ba[0].Trim(), tvtools = ba[1].Trim() });
                }
                file.Close();
                ioll = l;
            }
            catch (Exception e)
            {
                AjouteDebug("readNorvanixOfficeLocation exception=" + e.Message);
            }
        }

        /// <summary>
        /// Appends a dated line to logAPI.txt in the application folder. Failures are swallowed.
        /// </summary>
        private static void AjouteDebug(string mes)
        {
            try
            {
                if (string.IsNullOrEmpty(localDir)) return;
                string path = localDir + "\\logAPI.txt";
                lock (debugLock)
                {
                    StreamWriter sw;
                    if (File.Exists(path))
                        sw = File.AppendText(path);
                    else
                        sw = File.CreateText(path);
                    sw.WriteLine(DateTime.Now.ToString() + ":" + mes);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Appends a dated line to logLicence.txt in the application folder (licence moves and
        /// orders). Failures are swallowed.
        /// </summary>
        private static void AjouteDebugLicence(string mes)
        {
            try
            {
                if (string.IsNullOrEmpty(localDir)) return;
                lock (debugLock)
                {
                    StreamWriter sw = File.AppendText(localDir + "\\logLicence.txt");
                    sw.WriteLine(DateTime.Now.ToString() + ":" + mes);
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        private static void AjouteDebugS(string mes)
        {
            AjouteDebug(mes);
        }

        /// <summary>
        /// Creates every missing folder above the file name given.
        /// </summary>
        private static void creeTousDirectory(string fileName)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName)) return;
                string f = fileName;
                if (Path.DirectorySeparatorChar == '/') f = f.Replace('\\', '/');
                string dir = Path.GetDirectoryName(f);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
            }
            catch (Exception ex)
            {
                AjouteDebug("creeTousDirectory error for " + fileName + ":" + ex.Message);
            }
        }

        /// <summary>
        /// Signs a user JWT (RS256) with the private key of the application certificate. The
        /// claims are those getViewBag reads: Name = email, GivenName = the log-as email,
        /// NameIdentifier = admin id, Country = param1, Gender = param2, jti = the token id.
        /// A long-life token lasts a year, others 12 hours.
        /// </summary>
        private TokenCreation createToken(string email, bool longLife, string logasEmail, int admin, string param1, string param2)
        {
            try
            {
                configuration config = HttpContext.Current.Application["Configuration"] as configuration;
                string d = config.applicationDir + "\\" + config.pfxName;
                X509Certificate2 cert = new X509Certificate2(d, config.secretKey, X509KeyStorageFlags.Exportable);
                RSA rsaPrivateKey = cert.GetRSAPrivateKey();
                if (rsaPrivateKey == null)
                {
                    AjouteDebug("createToken r=null");
                    return null;
                }
                RsaSecurityKey key = new RsaSecurityKey(rsaPrivateKey);

                var tokenId = Guid.NewGuid().ToString();
                var claims = new List<Claim>
                    {
                        new Claim(ClaimTypes.Name, email ?? ""),
                        new Claim(ClaimTypes.GivenName, logasEmail ?? ""),
                        new Claim(ClaimTypes.NameIdentifier, admin.ToString()),
                        new Claim("jti", tokenId)
                    };
                if (!string.IsNullOrEmpty(param1)) claims.Add(new Claim(ClaimTypes.Country, param1));
                if (!string.IsNullOrEmpty(param2)) claims.Add(new Claim(ClaimTypes.Gender, param2));

                var jwt = new JwtSecurityToken(
                    issuer: System.Configuration.ConfigurationManager.AppSettings["issuer"],
                    audience: System.Configuration.ConfigurationManager.AppSettings["audience"],
                    claims: claims,
                    expires: longLife ? DateTime.UtcNow.AddYears(1) : DateTime.UtcNow.AddHours(12),
                    signingCredentials: new SigningCredentials(key, SecurityAlgorithms.RsaSha256)
                );

                return new TokenCreation()
                {
                    Token = new JwtSecurityTokenHandler().WriteToken(jwt),
                    guid = tokenId,
                    expires = jwt.ValidTo
                };
            }
            catch (Exception ex)
            {
                AjouteDebug("createToken error for " + email + ":" + ex.Message);
            }
            return null;
        }

        private static string GenerateUniqueToken()
        {
            byte[] b = new byte[64];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(b);
            }
            return Convert.ToBase64String(b).Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }

        /// <summary>
        /// Stores a 30-day refresh token for the access token just made (90 days for a trusted
        /// device), puts it in the HttpOnly cookie that Deconnexion reads, and returns both tokens.
        /// </summary>
        private TokenResponse GenerateRefreshTokenHead(helper h, int userId, string userName, TokenCreation e, string logasEmail, bool trustedDevice)
        {
            if (e == null) return null;
            TokenResponse t = new TokenResponse();
            t.Token = e.Token;
            t.expires = e.expires;
            try
            {
                RefreshToken refreshToken = new RefreshToken
                {
                    Token = GenerateUniqueToken(),
                    UserId = userId,
                    Username = userName ?? "",
                    JwtId = e.guid,
                    IssuedAt = DateTime.UtcNow,
                    ExpiresAt = trustedDevice ? DateTime.UtcNow.AddDays(90) : DateTime.UtcNow.AddDays(30),
                    IsRevoked = false,
                    IsTrustedDevice = trustedDevice,
                    IpAddress = GetClientIpAddress(),
                    LogasEmail = logasEmail ?? ""
                };
                if (h.TVT.tvtEVW.StoreRefreshToken(refreshToken))
                {
                    t.RefreshToken = refreshToken.Token;
                    if (HttpContext.Current != null)
                    {
                        HttpCookie cookie = new HttpCookie("refresh_token", refreshToken.Token)
                        {
                            Expires = refreshToken.ExpiresAt,
                            HttpOnly = true
                        };
                        HttpContext.Current.Response.Cookies.Add(cookie);
                    }
                }
                else
                {
                    AjouteDebug("GenerateRefreshTokenHead cannot store refresh token for user id=" + userId);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("GenerateRefreshTokenHead error:" + ex.Message);
            }
            return t;
        }

        /// <summary>
        /// Name and password login (admin != 0: a sub-account of that admin). A user with a
        /// Google Authenticator key must also give the current PIN. Every answer waits as long
        /// as Login2's, so the time does not tell which check failed.
        /// </summary>
        private async Task<IHttpActionResult> Login0(string username, string password, string twoFactor, int admin)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                System.Web.HttpContext.Current.Session["myViewBag"] = null;
            }
            catch { }
            try
            {
                AjouteDebug("Login0 user=" + username + " admin=" + admin);
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                {
                    sw.Stop();
                    waitSomeTime(sw.Elapsed);
                    return Unauthorized();
                }
                helper h = getDatabaseHelper();
                if (h == null)
                {
                    AjouteDebug("Login0 no database helper");
                    sw.Stop();
                    waitSomeTime(sw.Elapsed);
                    return Unauthorized();
                }
                TVTUser user = null;
                string userName = "";
                if (!validateUser(h, username, password, false, ref user, ref userName, admin))
                {
                    sw.Stop();
                    waitSomeTime(sw.Elapsed);
                    return Unauthorized();
                }
                user.putArgument();
                if (!string.IsNullOrEmpty(user.googleAutenticator))
                {
                    Google.Authenticator.TwoFactorAuthenticator authenticator = new Google.Authenticator.TwoFactorAuthenticator();
                    if (string.IsNullOrEmpty(twoFactor) || !authenticator.ValidateTwoFactorPIN(user.googleAutenticator, twoFactor, false))
                    {
                        AjouteDebug("Login0 two factor PIN refused for " + username);
                        sw.Stop();
                        waitSomeTime(sw.Elapsed);
                        return Unauthorized();
                    }
                }

                logs lg = new logs();
                lg.dt = DateTime.Now;
                lg.idElt = 0;
                lg.idUser = user.Compteur;
                lg.type = 20;
                lg.Param1 = "login:" + user.Name + " email:" + user.email + " user.userType=" + user.userType;
                h.TVT.tvtEVW.sauveLogs(lg, lg.idUser);

                TokenCreation e;
                if (user.userType != 0)
                    e = createToken(user.email, false, "", user.Admin, "", "");
                else e = createToken(user.email, false, "", 0, "", "");
                if (e == null)
                {
                    sw.Stop();
                    waitSomeTime(sw.Elapsed);
                    return InternalServerError();
                }
                TokenResponse t = GenerateRefreshTokenHead(h, user.Compteur, username, e, "", false);
                sw.Stop();
                waitSomeTime(sw.Elapsed);
                return Ok(t);
            }
            catch (Exception ex)
            {
                AjouteDebug("Login0: exception:" + ex.Message);
            }
            sw.Stop();
            waitSomeTime(sw.Elapsed);
            return Unauthorized();
        }
    }
}
