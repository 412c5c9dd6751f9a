/*
 * Issues signed tokens to devices, talks to two remote service clients, and maintains the lists of
 * towns used for weather and train displays. GenerateJwtTokenForDevice signs a six-hour RS256 JWT
 * with the private key of a PFX certificate in the application directory. The jti it returns is
 * meant to be passed to GenerateRefreshTokenForDevice, which stores a 90-day refresh token tied to
 * that id. configureEVW builds and pings the everyWhere client that both send methods use, while
 * configureLORSADEX runs two command-120 exchanges to get machine settings and a session token,
 * which generic then stamps onto every later request. The town methods read a wanted list and
 * return if the town is already present; otherwise they write a request file and try to load or
 * cache the town's data.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;
using DorvoMex.LorsadexService;
using Microsoft.IdentityModel.Tokens;
using everyWhereDatabase;

namespace DorvoMex.Controllers
{
  public partial class PreparationApiController : ApiController
  {

    /// <summary>
    /// Builds a signed device JWT and returns it with its id and expiry. It returns null when no
    /// RSA private key can be obtained from the certificate. Any exception is logged with the
    /// device id and rethrown, so I/O or certificate password failures reach the caller as
    /// exceptions rather than as null.
    /// </summary>
    public TokenCreation GenerateJwtTokenForDevice(string deviceId, string deviceName, int deviceType)
    {
            try
            {
                RsaSecurityKey key = null;
                // Configuration is read from application state. If it is missing, config is null
                // and the next line throws, which the catch logs and rethrows.
                configuration config = HttpContext.Current.Application["Configuration"] as configuration;

                string secretKey = config.secretKey;
                string pfxName = config.pfxName;
                // The PFX path is the application directory and the configured file name joined by
                // a backslash; the configured secret is used as the PFX password.
                string d = config.applicationDir + "\\" + pfxName;
                // Marks the imported private key as exportable.
                X509KeyStorageFlags x509keyStorageFlags = X509KeyStorageFlags.Exportable;
                X509Certificate2 cert = new X509Certificate2(d, secretKey, x509keyStorageFlags);
                if (cert == null)
                {
                    AjouteDebug("createToken2 cert is null"); 
                }
                else
                {
                    // GetRSAPrivateKey yields null when the certificate carries no private key or
                    // its key is not RSA.
                    RSA rsaPrivateKey = cert.GetRSAPrivateKey();
                    if (rsaPrivateKey == null)
                    {
                        AjouteDebug("createToken2 r=null");
                    }
                    else
                    {
                        key = new RsaSecurityKey(rsaPrivateKey);
                    }
                }
                // Without a signing key no token can be produced, so the caller receives null
                // instead of an exception.
                if (key == null) return null;

                // Générer un ID unique pour le token
                var tokenId = Guid.NewGuid().ToString();

                // Device fields are mapped onto standard claim types: the id becomes Name, the
                // display name becomes GivenName, and the numeric type becomes NameIdentifier as
                // text, so a device of type 3 gets NameIdentifier "3".
                var claims = new List<Claim>
                    {
                        new Claim(ClaimTypes.Name, deviceId),
                        new Claim(ClaimTypes.GivenName, deviceName),
                        new Claim(ClaimTypes.NameIdentifier, deviceType.ToString()),
                        new Claim("jti", tokenId) // JWT ID pour identifier de manière unique
                    };

                // RS256 signs a SHA-256 hash with the RSA private key, so verifiers need the
                // certificate's public key.
                var signingCredentials = new SigningCredentials(key, SecurityAlgorithms.RsaSha256);

                // The issuer comes from appSettings and the audience is fixed, so validators must
                // expect that exact string. Expiry is six hours after issue in UTC, so a token
                // issued at 10:00 UTC carries an exp of 16:00 UTC.
                var jwt = new JwtSecurityToken(
                    issuer: System.Configuration.ConfigurationManager.AppSettings["issuer"],
                    audience: "TVToolsDevices",
                    claims: claims,
                    expires: DateTime.UtcNow.AddHours(6),
                    signingCredentials: signingCredentials
                );

                // Serialises header, payload and signature into the compact dot-separated form.
                string jwtTokenString = new JwtSecurityTokenHandler().WriteToken(jwt);

                // ValidTo is read back from the exp claim, so the returned expiry matches the
                // token itself, in whole seconds.
                return new TokenCreation()
                {
                    Token = jwtTokenString,
                    guid = tokenId,
                    expires = jwt.ValidTo
                };
            }
            catch (Exception ex)
            {
                AjouteDebug($"Erreur lors de la génération du JWT pour le device {deviceId} Message={ex.Message}");
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Creates a 90-day refresh token linked to a JWT by its jti and stores it through the
        /// helper's everyWhere data layer. The token is returned even when storing fails, because
        /// that failure is only logged. The method returns null if the database object is null or
        /// if any exception occurs.
        /// </summary>
        public RefreshToken GenerateRefreshTokenForDevice(myViewBag v, int userId, string deviceId, string jwtId, string ipAddress, string deviceInfo)
    {
            try
            {
                // Device tokens put the device id in Username. JwtId should be the guid from
                // GenerateJwtTokenForDevice so that this refresh token is bound to one issued JWT.
                var refreshToken = new RefreshToken
                {
                    Token = GenerateUniqueToken(),
                    UserId = userId,
                    Username = deviceId, // Utiliser deviceId comme username pour les devices
                    JwtId = jwtId,
                    IssuedAt = DateTime.UtcNow,
                    ExpiresAt = DateTime.UtcNow.AddDays(90), // 90 jours
                    IsRevoked = false,
                    IpAddress = ipAddress,
                    DeviceInfo = deviceInfo
                };
                string res="";
                // The connection name and options are stored encrypted and are decrypted here; the
                // database type and prefix are used as stored.
                var ovk = new TVToolsEveryWhereDatabase(v.myTVTHelper.decryptString(v.myTVTHelper.mySingletonForTVT.myTVTOptions.sqlName),
                                v.myTVTHelper.mySingletonForTVT.myTVTOptions.typeBase,
                                v.myTVTHelper.decryptString(v.myTVTHelper.mySingletonForTVT.myTVTOptions.sqlOptions),
                                v.myTVTHelper.mySingletonForTVT.myTVTOptions.sqlPrefix,
                                ref res);
                // A null object skips storage and falls through to the final return null.
                if(ovk!=null)
                {
                    ovk.ok = 1;
                    bool stored=v.myTVTHelper.TVT.tvtEVW.StoreRefreshToken(refreshToken); // RefreshTokens stands in the TVTools database: TVToolsLocalDatabase stores it
                    // A failed store is only logged. The caller still gets a token that is then
                    // absent from the store.
                    if (!stored)
                    {
                        AjouteDebug("Échec du stockage du refresh token pour le device=" + deviceId);
                    }

                    return refreshToken;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including decryption and constructor failures, stop here. Unlike the
                // JWT method, this one reports failure by returning null.
                AjouteDebug($"Erreur lors de la génération du refresh token pour le device=" + deviceId + " Message=" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Forwards a command code, two integers and two strings to the everyWhere service's
        /// genericMethod without starting an admin session. Failures are only logged, and the final
        /// "command sent" line is logged even when the connection failed.
        /// </summary>
        void sendgenericMethodEveryWhere(myViewBag v, int com, int val1, int val2, string s1, string s2)
    {
      try
      {
                AjouteDebug($"sendgenericMethodEveryWhere: com={com} val1={val1} val2={val2} s1={s1} s2={s2}");
                everyWhereConnection evw = configureEVW(v,false);
        // status is true only when the ping returned a nonzero company id.
        if (evw.status)
        {
                    evw.oserviceEVW.genericMethod(com, val1, val2, s1, s2);
        }
        else
        {
                    AjouteDebug("sendgenericMethodEveryWhere cannot connect to everyWhere");
                }

                AjouteDebug("sendgenericMethodEveryWhere command sent.");

      }
      catch (Exception ex)
      {
        
                AjouteDebug("sendgenericMethodEveryWhere Exception error:" + ex.Message.ToString());
            }
    }

        /// <summary>
        /// Specialised send that uses command 42. id and count go in the two integer slots, and
        /// firstId goes as text in the first string, so firstId 17 is sent as "17" and the default
        /// 0 as "0". The second string is empty.
        /// </summary>
        void sendCommandEveryWhereMasterDbUpdateCounters(myViewBag v, int id, int count, int firstId = 0)
        {
            try
            {
                AjouteDebug($"sendCommandEveryWhereMasterDbUpdateCounters: send {id} {count} changed Id={firstId}");
                everyWhereConnection evw = configureEVW(v, false);
                if (evw.status)
                {
                    evw.oserviceEVW.genericMethod(42, id, count, firstId+"","");
                }
                else
                {
                    AjouteDebug("sendCommandEveryWhereMasterDbUpdateCounters cannot connect to everyWhere");
                }

                // Logged whether or not the command was actually sent.
                AjouteDebug("sent");
            }
            catch (Exception ex)
            {
                AjouteDebug("sendCommandEveryWhereMasterDbUpdateCounters  Exception error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Builds an everyWhere client and checks it with Ping1. The returned object is never null.
        /// status is true only when the URL is set, the ping returned no error and the company id
        /// is nonzero. With startSession set, an admin session id is also requested, but a zero id
        /// is only logged and does not clear status.
        /// </summary>
        private everyWhereConnection configureEVW(myViewBag v, bool startSession)
        {
            everyWhereConnection result = new everyWhereConnection();

            try
            {
                string serverURL = v.myTVTHelper.mySingletonForTVT.myTVTOptions.serverURL;
                // An empty server URL leaves status false without any network call. A null URL
                // passes this test, then fails at Replace, which the catch logs.
                if (serverURL == "")
                {
                    AjouteDebug("!!!! configureEVW: Cannot send command");
                    return result;
                }
                // Installs a process-wide certificate validation callback through
                // ServicePointManager. It affects every HTTPS call in the application domain, not
                // just this client.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                result.oserviceEVW = new DorvoMex.nvService.TVToolsService1();
                // Credentials are set only when both stored encrypted values are non-empty; each
                // value is decrypted as it is passed in.
                if (v.myTVTHelper.mySingletonForTVT.myTVTOptions.serviceUser != "" &&  v.myTVTHelper.mySingletonForTVT.myTVTOptions.servicePassword != "")
                {
                    result.oserviceEVW.Credentials = new NetworkCredential(
                    v.myTVTHelper.decryptString(v.myTVTHelper.mySingletonForTVT.myTVTOptions.serviceUser),
                    v.myTVTHelper.decryptString(v.myTVTHelper.mySingletonForTVT.myTVTOptions.servicePassword));
                }
                // Swaps the path segment so the same host's nv service is targeted; for example, a
                // path ending /lorsadex/x.asmx becomes /nv/x.asmx. Replace changes every
                // occurrence of the segment.
                serverURL = serverURL.Replace("/lorsadex", "/nv");
                result.oserviceEVW.Url = serverURL;
                AjouteDebug("!!!! configureEVW url=" + serverURL);
                // Ping1 authenticates with the decrypted server password and company and returns
                // the company id as text in res.
                nvService.TVToolsResponse tvtr = result.oserviceEVW.Ping1(v.myTVTHelper.decryptString(v.myTVTHelper.mySingletonForTVT.myTVTOptions.serverPassword),
                                                                        v.myTVTHelper.decryptString(v.myTVTHelper.mySingletonForTVT.myTVTOptions.serverCompany));
                if (tvtr == null)
                {
                    AjouteDebug("configureEVW tvtr=null!!");
                }
                else
                {
                    if (tvtr.error == null)
                    {
                        // A null or non-numeric res makes int.Parse throw. The catch logs it and
                        // status stays false.
                        result.EVWCompanyID = int.Parse(tvtr.res);
                        if (result.EVWCompanyID == 0)
                        {
                            AjouteDebug("configureEVW everyWhere connexion error: Company not found or incorrect password!");
                        }
                        else
                        {
                            // Stores the company id on the shared singleton, where other code
                            // using that singleton can read it.
                            v.myTVTHelper.mySingletonForTVT.EVWCompanyID = result.EVWCompanyID;
                            if (startSession)
                            {
                                result.myNumID = result.oserviceEVW.StartAdminSession(result.EVWCompanyID);
                                if (result.myNumID == 0)
                                {
                                    AjouteDebug("admin session ID is null! Cannot start service");
                                }
                            }
                            result.status = true;
                        }
                    }
                    else
                    {
                        AjouteDebug("configureEVW cannot ping1");
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    string s = "configureEVW error:  " + ex.Message;
                    AjouteDebug(s);
                }
                
            }
            return result;
        }
        /// <summary>
        /// Sets every string slot of the request object to null and every integer slot to zero, so
        /// any field the caller does not set is sent empty. Passing by ref lets this work whether
        /// the type is a class or a struct.
        /// </summary>
        private void initTVToolsResponseByte(ref TVToolsResponseByte tvtr)
        {
            tvtr.res = null;
            tvtr.error = null;
            tvtr.s1 = null;
            tvtr.s2 = null;
            tvtr.s3 = null;
            tvtr.s4 = null;
            tvtr.s5 = null;
            tvtr.s6 = null;
            tvtr.s7 = null;
            tvtr.s8 = null;
            tvtr.v1 = 0;
            tvtr.v2 = 0;
            tvtr.v3 = 0;
            tvtr.v4 = 0;
            tvtr.v5 = 0;
            tvtr.v6 = 0;
            tvtr.v7 = 0;
            tvtr.v8 = 0;
        }
        /// <summary>
        /// Stamps the session context into the last three string slots before each call: s6 gets
        /// the token, and s7 and s8 get the two service directories. Any caller values in s6 to s8
        /// are overwritten, so requests can only use s1 to s5 for their own data. The call is sent
        /// with the connection's machine id.
        /// </summary>
        public DorvoMex.LorsadexService.TVToolsResponseByte generic(LORSADEXConnection res, int commande, DorvoMex.LorsadexService.TVToolsResponseByte tvtr)
        {
            tvtr.s6 = res.token;
            tvtr.s7 = res.TVT.webServiceTVToolsDir;
            tvtr.s8 = res.TVT.webServiceVideosDir;
            return (res.oserviceLORSADEX.generic(res.TVT.IDMachine, commande, tvtr));
        }
        /// <summary>
        /// Sends a single command with machine id 0 to the fixed cloud endpoint. It skips the
        /// handshake of configureLORSADEX and adds no token or directories. It returns the unzipped
        /// res text, or a string starting with "error=" for an unknown command, a null res or an
        /// exception, so callers must check that prefix.
        /// </summary>
        private string getAnswerFromProd6(myViewBag v, int com, TVToolsResponseByte tvts)
        {
            LORSADEXConnection result = new LORSADEXConnection();
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                result.oserviceLORSADEX = new DorvoMex.LorsadexService.TVToolsService1();
                result.oserviceLORSADEX.Credentials = new NetworkCredential("ftp", "YOUR_SERVICE_PASSWORD");
                result.oserviceLORSADEX.Url = "https://cloud.example/lorsadex/TVToolsWebservice.asmx";
                // This instance is used here only for its unzipString helper.
                result.TVT = new masterTVTClass(TVToolsDir,0,false);
                TVToolsResponseByte tvtr = result.oserviceLORSADEX.generic(0, com, tvts);
                // Service errors other than an unknown command are not returned as such. If res is
                // still set, it is unzipped and returned.
                if (tvtr.error != null)
                {
                    if (tvtr.error.StartsWith("unknown generic command"))
                    {
                        AjouteDebug("configureLORSADEX vieille version de cloud");
                        return ("error=not possible");
                    }
                }
                if (tvtr.res != null)
                {
                    return result.TVT.unzipString(tvtr.res);
                }
                return ("error=res is null");
            }
            catch (Exception ex)
            {
                return ("error=" + ex.Message);
            }
        }
        /// <summary>
        /// Logs in to the fixed cloud service in two command-120 steps. Step one (v1=1) sends
        /// encrypted shared credentials and gets back the machine id, company id, database type,
        /// directories, a scheduling key, zipped settings and a first token. Step two (v1=2) sends
        /// encrypted admin credentials for that company and may replace both the token and the
        /// settings. status becomes true only when step two returns settings that unzip and
        /// deserialize to a non-null object.
        /// </summary>
        private LORSADEXConnection configureLORSADEX(myViewBag v, bool startSession)
        {
            LORSADEXConnection result = new LORSADEXConnection();
            try
            {
                AjouteDebug("configureLORSADEX on prod6");
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                result.oserviceLORSADEX = new DorvoMex.LorsadexService.TVToolsService1();
                result.oserviceLORSADEX.Credentials = new NetworkCredential("ftp", "YOUR_SERVICE_PASSWORD");
                result.oserviceLORSADEX.Url = "https://cloud.example/lorsadex/TVToolsWebservice.asmx";
                result.TVT = new masterTVTClass(TVToolsDir,0,false);
                TVToolsResponseByte tvtr;
                TVToolsResponseByte ptvtr = new TVToolsResponseByte();
                // Clears all slots so unused ones are sent as null or zero; generic then fills s6
                // to s8.
                initTVToolsResponseByte(ref ptvtr);
                ptvtr.v1 = 1;
                ptvtr.s1 = v.myTVTHelper.encryptString("YOUR_SHARED_SECRET");
                ptvtr.s2 = v.myTVTHelper.encryptString("samplecorp");
                ptvtr.s3 = v.myTVTHelper.encryptString("webaccess");

                // generic copies the connection's current token and directories into s6 to s8
                // before this first call.
                tvtr = generic(result, 120, ptvtr);
                // Only an unknown-command error stops the handshake. Any other error continues
                // with whatever values the reply holds.
                if ((tvtr.error != null) && tvtr.error.StartsWith("unknown generic command"))
                {
                    AjouteDebug("configureLORSADEX vieille version de cloud");
                }
                else
                {
                    // A zero company id is only logged. Processing continues, and step two is then
                    // sent with company id 0.
                    if (tvtr.v2 == 0)
                    {
                        AjouteDebug("configureLORSADEX erreur");
                    }
                    result.TVT.IDMachine = tvtr.v1;
                    result.TVT.myCompanyID = tvtr.v2;
                    result.TVT.typeDB = tvtr.v3;
                    // Database type 1 selects the sdf extension; every other value, including 0,
                    // selects mdb.
                    switch (result.TVT.typeDB)
                    {
                        case 1:
                            result.TVT.extDB = "sdf";
                            break;
                        default:
                            result.TVT.extDB = "mdb";
                            break;
                    }
                    result.TVT.webServiceTVToolsDir = tvtr.s1;
                    result.TVT.webServiceVideosDir = tvtr.s2;
                    // This is a static field, so the key is shared by all users of
                    // ScheduleSettings in the process.
                    ScheduleSettings.key = tvtr.s3;
                    AjouteDebug("tvtr.v4=" + tvtr.v4);
                    if (tvtr.res != null)
                    {
                        AjouteDebug("P1");
                        string sMasterTVT = result.TVT.unzipString(tvtr.res);
                        AjouteDebug("P2");
                        result.TVT.tvt = new tvtClass();
                        // Settings from step one remain in place unless step two delivers settings
                        // of its own.
                        result.TVT.tvt = (tvtClass)result.TVT.DeserializeObjectString(sMasterTVT, result.TVT.tvt);
                        AjouteDebug("P3");
                    }
                    else
                    {
                        AjouteDebug("tvtr.res=null");
                    }
                    AjouteDebug("P4");

                    // This is the token from step one. Step two replaces it only with a non-empty
                    // s6.
                    result.token = tvtr.s4;
                    // The token value is masked in the log; only its presence is shown.
                    AjouteDebug("P5 token=" + (string.IsNullOrEmpty(result.token) ? "none" : "***"));
                    AjouteDebug("IDMachine: " + result.TVT.IDMachine);
                    AjouteDebug("modeServer: " + result.TVT.modeServer);
                    AjouteDebug("TVToolsDir: " + result.TVT.TVToolsDir);
                    AjouteDebug("VideosDir: " + result.TVT.VideosDir);
                    AjouteDebug("webServiceTVToolsDir: " + result.TVT.webServiceTVToolsDir);
                    AjouteDebug("webServiceVideosDir: " + result.TVT.webServiceVideosDir);

                    ptvtr = new TVToolsResponseByte();
                    initTVToolsResponseByte(ref ptvtr);
                    ptvtr.v1 = 2;
                    // Step two targets the company id learned in step one, with v3 set to 1.
                    ptvtr.v2 = result.TVT.myCompanyID;
                    ptvtr.v3 = 1;
                    ptvtr.s1 = v.myTVTHelper.encryptString("admin");
                    ptvtr.s2 = v.myTVTHelper.encryptString("YOUR_ADMIN_PASSWORD");

                    // generic now stamps the step-one token and directories into s6 to s8.
                    tvtr = generic(result, 120, ptvtr);

                    if (tvtr.error != null)
                    {
                        AjouteDebug("valideCredentials service error:  " + tvtr.error);
                    }
                    else
                    {
                        AjouteDebug("valideCredentials! token=" + (string.IsNullOrEmpty(tvtr.s6) ? "none" : "***"));
                        if ((tvtr.s6 != null) && (tvtr.s6!="")) result.token = tvtr.s6;
                        if (tvtr.res != null)
                        {
                            string str2 = "";
                            // Unzips with the helper's own instance and unzipString2, whereas step
                            // one used unzipString on the new instance.
                            str2 = v.myTVTHelper.TVT.unzipString2(tvtr.res);
                            if (str2 != null)
                            {
                                result.TVT.tvt = new tvtClass();
                                result.TVT.tvt = (tvtClass)result.TVT.DeserializeObjectString(str2, result.TVT.tvt);
                                if (result.TVT.tvt != null)
                                {
                                    AjouteDebug("ok for connecting to prod6 length=" + str2.Length);
                                    // This is the only path that sets status to true.
                                    result.status = true;
                                }
                            }
                        }
                        else
                        {
                            AjouteDebug("tvts.res = null");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {

                    string s = "configureLORSADEX error:  " + ex.Message;
                    AjouteDebug(s);
                }
            }
            return result;
        }
        /// <summary>
        /// Looks up a town through a premium weather API. It fetches the time zone and a five-day
        /// JSON forecast with location data, then lets TVTMeteoClass build Town objects using
        /// localized strings from an XML file. It returns the first town built, or null when there
        /// is no view bag, no forecast data, no town, or any exception.
        /// </summary>
        private Town chercheTown(string nameD)
        {
            try
            {
                AjouteDebug("chercheTown for " + nameD);
                myViewBag v = getViewBag(false);
                if (v == null)
                {
                    AjouteDebug("getMeteoTown no viewbag");
                    return null;
                }
                // The proxy is passed only to the forecast request; the time zone request is made
                // without it.
                WebProxy proxy = getProxy(v);
                PremiumAPI api = new PremiumAPI();
                string sURL = "http://api2.worldweatheronline.com/premium/v1/";
                string APIkey = "YOUR_WEATHER_API_KEY";
                // on va chercher le fuseau horaire 
                premium.localweather.LocalWeatherInput li = new premium.localweather.LocalWeatherInput();
                li.query = nameD;
                li.num_of_days = "5";
                li.format = "JSON";
                li.includelocation = "yes";
                premium.timezone.TimeZoneInput t = new premium.timezone.TimeZoneInput();
                t.query = nameD;
                // The time zone value returned by the API is handed on to getLocalWheather.
                int result = api.GetTimeZone(sURL, APIkey, t);
                premium.localweather.LocalWeather LW = api.GetLocalWeather(sURL, APIkey, li, proxy);
                TVTMeteoClass myMeteo;
                if ((LW != null) && (LW.data != null))
                {
                    configuration c = HttpContext.Current.Application["Configuration"] as configuration;
                    string s1 = c.applicationDir;
                    // The strings file is found under the parent of the application directory, so
                    // C:\sites\app gives C:\sites. A trailing separator changes this, because
                    // C:\sites\app\ gives C:\sites\app.
                    string s2 = Path.GetDirectoryName(s1);
                    TVTMeteoStrings mStrings = new TVTMeteoStrings();
                    mStrings = mStrings.load(s2 + @"\prive\dotnet\TVTSchedulerScanner\meteoStrings.xml");
                    // A missing strings file is only logged, and the null is still passed on.
                    if (mStrings == null) AjouteDebug("chercheTown cannot load meteoStrings.xml");
                    myMeteo = new TVTMeteoClass();
                    myMeteo.getLocalWheather(nameD, LW, result, mStrings);
                    // When the query matches several towns, only the first is returned.
                    if ((myMeteo.towns != null) && (myMeteo.towns.Count > 0)) return (myMeteo.towns[0]);
                    if (myMeteo.towns == null) AjouteDebug("chercheTown myMeteo.towns=null!!");
                    if ((myMeteo.towns != null) && (myMeteo.towns.Count == 0)) AjouteDebug("chercheTown myMeteo.towns.count=0!");
                    AjouteDebug("chercheTown myMeteo.error=" + myMeteo.error);
                    return (null);
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebug("doitVille error for " + nameD + ":" + e.Message);
            }
            return null;
        }
        private bool searchTownInWantedMeteo(myViewBag v, wantedGroup group, string town)
        {
            // Matching is exact and case-sensitive; a null or empty list gives false.
            if ((group.townList != null) && (group.townList.Count > 0))
            {
                for (int i = 0; i < group.townList.Count; i++)
                {
                    if (group.townList[i].name == town) return (true);
                }
            }
            return (false);
        }
        /// <summary>
        /// Rejects null and any name containing a character from Path.GetInvalidFileNameChars, such
        /// as a slash or backslash, so the value stays a single file name inside the towns folder.
        /// An empty string passes.
        /// </summary>
        private static bool isTownFileName(string name)
        {
            return name != null && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
        /// <summary>
        /// Registers a town for the train displays. It loads the wanted list and returns if any
        /// group already lists the town. Otherwise it writes a timestamped request file containing
        /// the town and then tries to load the town's cached XML.
        /// </summary>
        private void addNewTownInWantedTrain(myViewBag v, string town)
        {
            try
            {
                string filename;
                // The wanted list under the media folder takes precedence over the shared one
                // under TVToolsDir.
                filename = mediasDir+"\\prive\\wantedTrain.xml";
                if (!System.IO.File.Exists(filename))
                {
                    filename = TVToolsDir + "\\prive\\dotnet\\TVTSchedulerScanner\\wantedTrain.xml";
                }
                if (System.IO.File.Exists(filename))
                {
                    AjouteDebug("addNewTownInWantedTrain wanted train loaded, search town=" + town);
                    StreamReader sr;
                    sr = new StreamReader(filename, Encoding.UTF8);

                    string ts;

                    ts = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    wantedMeteo wM = new wantedMeteo();
                    // Deserializes with the helper's own instance. A null result is logged and
                    // nothing is written.
                    wM = (wantedMeteo)v.myTVTHelper.TVT.DeserializeObjectString(ts, wM);
                    if (wM != null)
                    {
                        if ((wM.groupList != null) && (wM.groupList.Count > 0))
                        {
                            for (int i = 0; i < wM.groupList.Count; i++)
                            {
                                if (searchTownInWantedMeteo(v, wM.groupList[i], town))
                                {
                                    AjouteDebug("addNewTownInWantedTrain found in group " + wM.groupList[i].filename);
                                    return;
                                }
                            }
                        }
                        CultureInfo cultureinfo = new CultureInfo("fr-FR");
                        string filenameForT = TVToolsDir+"\\prive\\dotNET\\TVTSchedulerScanner\\mustAddMeteoTrains\\user_"+ v.userEmail.Replace('@', '_').Replace('.', '_') + "_" + DateTime.Now.ToString("yyMMddHHmmss", cultureinfo)+".txt";
                        AjouteDebug("addNewTownInWantedTrain create "+ filenameForT+" for town=" + town);
                        // Creates any missing directories on the path first.
                        v.myTVTHelper.creeTousDirectory(filenameForT);
                        // CreateText writes UTF-8 and replaces an existing file of the same name.
                        StreamWriter sw = System.IO.File.CreateText(filenameForT);
                        sw.Write(town);
                        sw.Close();
                        string fileT = "misc\\train\\towns\\";
                        string t = town;
                        // Commas and spaces become underscores and other trailing whitespace is
                        // trimmed, so "Paris, FR" becomes "Paris__FR".
                        t = t.Replace(",", "_");
                        t = t.Replace(" ", "_");
                        t = t.TrimEnd();
                        // This check runs after the request file is written, so an invalid name
                        // still leaves a request file behind.
                        if (!isTownFileName(t))
                        {
                            AjouteDebug("addNewTownInWantedTrain invalid town file name for town=" + town);
                            return;
                        }
                        fileT += t + ".xml";
                        // on charge toutes les info de la ville
                        String info = v.myTVTHelper.loadFile(fileT);
                        Town town2 = new Town();
                        // An empty loadFile result skips deserialization and leaves town2 as a
                        // fresh Town.
                        if (info != "")
                        {
                            town2 = (Town)v.myTVTHelper.TVT.DeserializeObjectString(info, town2);
                            if (town2 != null)
                            {
                                AjouteDebug("addNewTownInWantedTrain town found " + town2.FeelsLikeC);
                            }
                            else
                            {
                                AjouteDebug("addNewTownInWantedTrain cannot deserialize town");
                            }
                        }
                        // A file that cannot be deserialized, or a town with an empty name, counts
                        // as not loaded.
                        if ((town2 == null) || (town2.name == ""))
                        {
                            AjouteDebug("addNewTownInWantedTrain must get town");
                            if ((town2 != null) && (town2.name != ""))
                            {
                                string sT;

                                sT = v.myTVTHelper.TVT.SerializeObject(town2);
                                v.myTVTHelper.saveFile(fileT, 0, sT);
                            }
                            else
                            {
                                AjouteDebug("addNewTownInWantedTrain town NOT loaded!!!!");
                            }
                        }
                    }
                    else
                    {
                        AjouteDebug("addNewTownInWantedTrain wM null!");
                    }
                }
                else
                {
                    AjouteDebug("addNewTownInWantedTrain cannot load " + filename);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebug("addNewTownInWantedTrain error:" + ex.Message);
            }
           
        }
        /// <summary>
        /// Follows the same flow as the train variant, but on the meteo wanted list, the
        /// mustAddMeteoTowns folder and the meteo towns folder. When no cached town with a name
        /// exists, it calls chercheTown and saves the result as XML in the towns folder.
        /// </summary>
        private void addNewTownInWantedMeteo(myViewBag v, string town)
        {
            try
            {
                string filename;
                filename = mediasDir + "\\prive\\wantedMeteo.xml";
                if (!System.IO.File.Exists(filename))
                {
                    filename = TVToolsDir + "\\prive\\dotnet\\TVTSchedulerScanner\\wantedMeteo.xml";
                }
                if (System.IO.File.Exists(filename))
                {
                    AjouteDebug("addNewTownInWantedMeteo wanted meteo loaded, search town=" + town);
                    StreamReader sr;
                    sr = new StreamReader(filename, Encoding.UTF8);

                    string ts;

                    ts = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    wantedMeteo wM = new wantedMeteo();
                    wM = (wantedMeteo)v.myTVTHelper.TVT.DeserializeObjectString(ts, wM);
                    if (wM != null)
                    {
                        if ((wM.groupList != null) && (wM.groupList.Count > 0))
                        {
                            for (int i = 0; i < wM.groupList.Count; i++)
                            {
                                if (searchTownInWantedMeteo(v, wM.groupList[i], town))
                                {
                                    AjouteDebug("addNewTownInWantedMeteo found in group " + wM.groupList[i].filename);
                                    return;
                                }
                            }
                        }
                        CultureInfo cultureinfo = new CultureInfo("fr-FR");
                        string filenameForT = TVToolsDir + "\\prive\\dotNET\\TVTSchedulerScanner\\mustAddMeteoTowns\\user_" + v.userEmail.Replace('@', '_').Replace('.', '_') + "_" + DateTime.Now.ToString("yyMMddHHmmss", cultureinfo) + ".txt";
                        AjouteDebug("addNewTownInWantedMeteo create " + filenameForT + " for town=" + town);
                        v.myTVTHelper.creeTousDirectory(filenameForT);
                        StreamWriter sw = System.IO.File.CreateText(filenameForT);
                        sw.Write(town);
                        sw.Close();
                        // This is a relative path resolved by the helper's loadFile and saveFile,
                        // so town Lyon maps to misc\meteo\towns\Lyon.xml.
                        string fileT = "misc\\meteo\\towns\\";
                        string t = town;
                        t = t.Replace(",", "_");
                        t = t.Replace(" ", "_");
                        t = t.TrimEnd();
                        if (!isTownFileName(t))
                        {
                            AjouteDebug("addNewTownInWantedMeteo invalid town file name for town=" + town);
                            return;
                        }
                        fileT += t + ".xml";
                        // on charge toutes les info de la ville
                        String info = v.myTVTHelper.loadFile(fileT);
                        Town town2 = new Town();
                        if (info != "")
                        {
                            town2 = (Town)v.myTVTHelper.TVT.DeserializeObjectString(info, town2);
                            if (town2 != null)
                            {
                                AjouteDebug("addNewTownInWantedMeteo town found " + town2.FeelsLikeC);
                            }
                            else
                            {
                                AjouteDebug("addNewTownInWantedMeteo cannot deserialize town");
                            }
                        }
                        // A town already cached with a name skips the network lookup.
                        if ((town2 == null)||(town2.name=="")) {
                            AjouteDebug("addNewTownInWantedMeteo must get town");
                            // chercheTown obtains its own view bag through getViewBag instead of
                            // using v.
                            town2 = chercheTown(town);
                            if ((town2 != null) && (town2.name != ""))
                            {
                                string sT;

                                sT = v.myTVTHelper.TVT.SerializeObject(town2);
                                // Caches the serialized town, so the next request for this name
                                // finds it and skips chercheTown.
                                v.myTVTHelper.saveFile(fileT, 0, sT);
                            }
                            else
                            {
                                AjouteDebug("addNewTownInWantedMeteo town NOT loaded!!!!");
                            }

                        }
                    }
                    else
                    {
                        AjouteDebug("addNewTownInWantedMeteo wM null!");
                    }
                }
                else
                {
                    AjouteDebug("addNewTownInWantedMeteo cannot load " + filename);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebug("addNewTownInWantedMeteo error:" + ex.Message);
            }

        }



    }
}
