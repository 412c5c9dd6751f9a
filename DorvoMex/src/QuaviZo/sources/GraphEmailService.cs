/*
 * Sends HTML email through Microsoft Graph from a named mailbox, with local image files attached
 * inline so the body can show them by content id. Either constructor builds one Graph client using
 * the client-credentials flow and stores it in a field. The send method then uses that client for
 * each message it posts. Attachment content types come from a small lookup on the file extension.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Microsoft.Graph.Auth;

namespace QuaviZo.sources
{
    public class GraphEmailService
    {
        /// <summary>
        /// Set by one of the constructors. It stays null when the file constructor fails or finds
        /// fewer than four entries, and then every send ends in the catch and returns false.
        /// </summary>
        private GraphServiceClient _graphClient;

        /// <summary>
        /// Constructeur utilisant un fichier texte pour formater les variables.
        /// Le fichier doit contenir 4 lignes : ClientId, ClientSecret, TenantId, FromEmail
        /// </summary>
        public GraphEmailService(string filename)
        {
            try
            {
                StreamReader sr = new StreamReader(filename);
                string data = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                // Splitting on both '\n' and '\r' and dropping empty entries handles LF and CRLF
                // files and skips blank lines. For example, "a\r\nb\r\n\r\nc\r\nd" gives exactly
                // four entries.
                string[] parameters = data.Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // Fewer than four entries skips setup without any error, as does an exception from
                // the read, which the empty catch swallows.
                if (parameters.Count() > 3)
                {
                    string ClientId = parameters[0];
                    string ClientSecret = parameters[1];
                    string TenantId = parameters[2];                    
                    // Configuration du ServicePointManager
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // These ServicePointManager settings apply to the whole process, not just this
                    // client. The argument constructor does not change them.
                    ServicePointManager.DefaultConnectionLimit = 200;

                    var clientApp = ConfidentialClientApplicationBuilder
                        .Create(ClientId)
                        .WithTenantId(TenantId)
                        .WithClientSecret(ClientSecret)
                        .Build();

                    // Client-credentials flow: the ".default" scope grants the application
                    // permissions already consented for the app registration.
                    var authProvider = new ClientCredentialProvider(
                        clientApp,
                        "https://graph.microsoft.com/.default"
                    );

                    _graphClient = new GraphServiceClient(authProvider, null);
                }
            }
            catch (Exception ex)
            {
            }
        }/// <summary>
         /// Constructeur utilisant les paramètres passés en arguments
         /// </summary>
        public GraphEmailService(string clientId, string tenantId, string clientSecret)
        {
            // The parameter order here is client id, tenant id, then secret, which differs from
            // the file's line order. Unlike the file constructor, this one does not catch, so
            // exceptions from Build reach the caller.
            var clientApp = ConfidentialClientApplicationBuilder
                .Create(clientId)
                .WithTenantId(tenantId)
                .WithClientSecret(clientSecret)
                .Build();

            var authProvider = new ClientCredentialProvider(
                clientApp,
                "https://graph.microsoft.com/.default"
            );

            _graphClient = new GraphServiceClient(authProvider, null);
        }

        /// <summary>
        /// Each dictionary key becomes the attachment ContentId, referenced in HTML as "cid:key",
        /// and each value is a local file path. Any unreadable file or send error returns false and
        /// sends nothing. The message is saved to Sent Items because saveToSentItems is true.
        /// </summary>
        public async Task<bool> SendEmailWithEmbeddedImages(
            string fromEmail,
            string[] toEmails,
            string subject,
            string htmlBody,
            Dictionary<string, string> embeddedImages)
        {
            try
            {
                // A null toEmails throws here and the method returns false. Each address becomes a
                // To recipient.
                var recipients = toEmails.Select(email => new Recipient
                {
                    EmailAddress = new EmailAddress
                    {
                        Address = email
                    }
                }).ToList();

                var attachments = new List<Microsoft.Graph.Attachment>();
                // A null dictionary throws and the method returns false. An empty one sends the
                // message with no attachments.
                foreach (var image in embeddedImages)
                {
                    string contentId = image.Key;
                    string imagePath = image.Value;

                    byte[] fileContent = System.IO.File.ReadAllBytes(imagePath);
                    // Unknown extensions fall back to application/octet-stream, which clients may
                    // not render inline.
                    string contentType = GetContentType(Path.GetExtension(imagePath));

                    attachments.Add(new FileAttachment
                    {
                        ContentBytes = fileContent,
                        ContentId = contentId,
                        ContentType = contentType,
                        Name = Path.GetFileName(imagePath),
                        IsInline = true
                    });
                }

                // No From is set on the message, because the sending mailbox is chosen by the
                // request path below.
                var message = new Message
                {
                    Subject = subject,
                    Body = new ItemBody
                    {
                        ContentType = BodyType.Html,
                        Content = htmlBody
                    },
                    ToRecipients = recipients
                };

                // Ajouter tous les attachments au message
                message.Attachments = new MessageAttachmentsCollectionPage();
                foreach (var attachment in attachments)
                {
                    message.Attachments.Add(attachment);
                }

                // fromEmail selects the mailbox the message is sent as.
                await _graphClient.Users[fromEmail]
                    .SendMail(message, true)
                    .Request()
                    .PostAsync();

                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is written to the console. The caller sees only
                // false.
                Console.WriteLine($"Erreur lors de l'envoi de l'email via Graph: {ex.Message}");
                return false;
            }
        }

        private string GetContentType(string fileExtension)
        {
            // ToLower makes the match case-insensitive, so ".PNG" gives "image/png". A file with
            // no extension arrives as "" and falls to the default.
            switch (fileExtension.ToLower())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".bmp":
                    return "image/bmp";
                case ".svg":
                    return "image/svg+xml";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
