using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http.Filters;

namespace DorvoMex
{
    /// <summary>
    /// Gzips an action's answer when the request accepts gzip ([CompressFilter] on an action).
    /// </summary>
    public class CompressFilterAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Runs after the action. The answer is left untouched when there is no response or no
        /// content, or when no Accept-Encoding entry is exactly "gzip".
        /// </summary>
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            HttpResponseMessage response = actionExecutedContext.Response;
            if (response == null || response.Content == null) return;
            bool acceptsGzip = actionExecutedContext.Request.Headers.AcceptEncoding.Any(e => e.Value == "gzip");
            if (!acceptsGzip) return;

            // The whole body is buffered first. The content type is kept aside because the new
            // ByteArrayContent starts with no headers.
            byte[] content = response.Content.ReadAsByteArrayAsync().Result;
            MediaTypeHeaderValue contentType = response.Content.Headers.ContentType;
            MemoryStream output = new MemoryStream();
            // leaveOpen is true so output survives the GZipStream's disposal. Disposing writes the
            // gzip trailer, so ToArray must come after this block.
            using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress, true))
            {
                gzip.Write(content, 0, content.Length);
            }
            response.Content = new ByteArrayContent(output.ToArray());
            response.Content.Headers.ContentType = contentType;
            response.Content.Headers.ContentEncoding.Add("gzip");
        }
    }
}
