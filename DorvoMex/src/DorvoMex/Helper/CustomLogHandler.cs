/*
 * Wraps each Web API request in a message handler that records request details, passes the request
 * down the pipeline, then fills in response details once the inner handlers return. It appends one
 * text line per request to logAuth.txt in the configured application directory. The log path is
 * read once from the Configuration object held in application state and is then kept in a static
 * field shared by every instance.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using QuaviZo.sources;
using System.IO;

namespace DorvoMex.Helper
{
    class CustomLogHandler : DelegatingHandler
    {
        /// <summary>
        /// Empty until the first successful path lookup, and shared across instances and requests,
        /// so the configuration is read only once.
        /// </summary>
        private static string logfile = "";
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            LogMetadata logMetadata = BuildRequestMetadata(request);

            // Metadata is built before this await so RequestTimestamp reflects when the request
            // arrived rather than when it completed.
            var response = await base.SendAsync(request, cancellationToken); //-------- Execution des paths ---------------

            logMetadata = BuildResponseMetadata(logMetadata, response);
            // Logging is awaited before the response is returned, so the log line is written
            // before the response leaves this handler.
            await SendToLog(logMetadata);
            return response;

        }

        private LogMetadata BuildRequestMetadata(HttpRequestMessage request)
        {
            string clientIP = "";
            // The MS_HttpContext property is present only when hosted under ASP.NET; without it,
            // or if it is not an HttpContextWrapper, the IP stays empty.
            if (request.Properties.ContainsKey("MS_HttpContext"))
            {
                var ctx = request.Properties["MS_HttpContext"] as HttpContextWrapper;
                if (ctx != null)
                {
                    clientIP = ctx.Request.UserHostAddress;
                }
            }

            return new LogMetadata
            {
                ip = clientIP,
                RequestMethod = request.Method.Method,
                RequestTimestamp = DateTime.Now,
                RequestUri = request.RequestUri.ToString()
            };
        }

        private LogMetadata BuildResponseMetadata(LogMetadata logMetadata, HttpResponseMessage response)
        {
            logMetadata.ResponseStatusCode = response.StatusCode;
            logMetadata.ResponseTimestamp = DateTime.Now;
            logMetadata.ResponseContentType = response.Content?.Headers.ContentType?.MediaType;
            return logMetadata;
        }

        private async Task<bool> SendToLog(LogMetadata logMetadata)
        {
            await Task.CompletedTask;

            String uri = logMetadata.RequestUri;
            int apiPos = uri.IndexOf("PreparationApi");
            // The 15 skips PreparationApi (14 characters) and the slash after it, e.g.
            // host/PreparationApi/orders/5 becomes orders/5; URIs without that segment are logged
            // whole.
            if (apiPos != -1) uri = uri.Substring(apiPos + 15);
            AjouteDebug("ip=" + logMetadata.ip + " type=" + logMetadata.RequestContentType + " uri=" + uri + " method=" + logMetadata.RequestMethod);
            return true;
        }
        
        private void AjouteDebug (string mes)
        {
            try
            {
                if (logfile == "")
                {
                    configuration c = HttpContext.Current.Application["Configuration"] as configuration;

                    logfile = c.applicationDir + "\\logAuth.txt";

                }
                string path = logfile;

                StreamWriter sw;

                if (File.Exists(path))
                {
                    sw = File.AppendText(path);
                }
                else
                {
                    sw = File.CreateText(path);
                }
                sw.WriteLine(DateTime.Now.ToString() + ":" + mes);
                sw.Flush();
                sw.Close();
            }
            catch (Exception)
            {

            }
        }
    }
}
