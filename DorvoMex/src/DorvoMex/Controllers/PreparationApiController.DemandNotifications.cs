/*
 * Builds and sends the HTML notification emails for a demand (ticket): to the assignee when a
 * demand is assigned or a client replies, and to the client when their reply is recorded or a
 * manager answers. Each sender follows the same order: choose recipients, build a complete HTML
 * page in a StringBuilder, then pass it to mySendMail inside a try block that turns any send
 * failure into a false result. The pages share one CSS block and one layout of status, creation,
 * assignment and ticket-reference rows. Codes and dates are rendered through GetStatusText,
 * GetPriorityText and FormatDateToParis. Demand bodies are decoded with
 * ExtractHtmlContentFromBase64.
 */
using System;
using System.Collections.Concurrent;
using System.Data.SqlServerCe;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net.Http.Formatting;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Mail;
using System.Web;
using System.Web.Http;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using QuaviZo.sources;
using DorvoMex.Models;
using MailPriority = System.Net.Mail.MailPriority;
using System.Web.UI;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Envoie un email de notification à l'assigné d'une demande quand le client y répond
        /// </summary>
        /// <param name="v">myViewBag contenant les informations du contexte</param>
        /// <param name="headDemand">La demande d'origine (ticket principal)</param>
        /// <param name="replyDemand">La nouvelle réponse ajoutée par le client</param>
        /// <returns>True si l'email a été envoyé avec succès</returns>
        private async Task<bool> SendClientReplyNotificationToAssignee(myViewBag v, BraraLinDemande headDemand, BraraLinDemande replyDemand)
        {
            // Récupérer l'email de l'assigné à partir de son ID
            string assigneeEmail = "";
            // Default label for the "Assigné à" row. It stays in place whenever no assignee with a
            // non-empty redmineUser is resolved, including when AssigneeId is zero.
            string assigneeName = "non assigné";

            // Trouver l'assigné dans la liste des utilisateurs
            if (headDemand.AssigneeId != 0)
            {
                // An AssigneeId of zero is treated as "no assignee", so the lookup only runs for
                // non-zero ids. The result can be null when the id matches no user.
                var assignee = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(headDemand.AssigneeId);
                if (assignee == null)
                {
                    // A null lookup is logged here and then also falls through to the "no email
                    // configured" log below, because the next test checks for null again.
                    AjouteDebug("SendClientReplyNotificationToAssignee is null");
                }
                else assignee.putArgument();
                // Both conditions are needed: a found user whose redmineUser is empty gives no
                // recipient and leaves assigneeName at its default.
                if (assignee != null && !string.IsNullOrEmpty(assignee.redmineUser))
                {
                    // The user's redmineUser value is used directly as the recipient address, and
                    // Name becomes the label shown in the email.
                    assigneeEmail = assignee.redmineUser;
                    assigneeName = assignee.Name;
                }
                else
                {
                    // This branch covers both a null lookup result and a user with an empty
                    // redmineUser, so the message is not specific to either case.
                    AjouteDebug("SendClientReplyNotificationToAssignee: L'assigné existe mais n'a pas d'email configuré");
                }
            }
            else
            {
                // Only reached when AssigneeId is zero; assigneeEmail stays empty and is replaced
                // by the support address below.
                AjouteDebug("SendClientReplyNotificationToAssignee: Aucun gestionnaire n'est assigné à cette demande");
            }

            // Logs the resolved pair before the fallback, so an empty assigneeEmail here shows
            // that the support address is about to be used.
            AjouteDebug($"SendClientReplyNotificationToAssignee: assigneeEmail={assigneeEmail} assigneeName={assigneeName} headDemand.AssigneeId={headDemand.AssigneeId}");
            // Guarantees there is always a recipient: with no resolvable assignee the email goes
            // only to the fixed support address.
            if (string.IsNullOrEmpty(assigneeEmail))
            {
                // Si aucun assigné n'est trouvé, utiliser l'email de l'administrateur
                assigneeEmail = "support@helpdesk.example";
            }

            // Préparer l'objet de l'email
            string subject = $"[Ticket #{headDemand.TicketID}] Nouvelle réponse client sur une demande";

            // Construire le corps de l'email en HTML
            var body = new StringBuilder();

            // Ajouter le style et la structure HTML
            body.AppendLine("<!DOCTYPE html>");
            // The page is declared French with UTF-8 so that the accented labels below render
            // correctly in mail clients.
            body.AppendLine("<html lang=\"fr\">");
            body.AppendLine("<head>");
            body.AppendLine("<meta charset=\"UTF-8\">");
            // Inline style block shared in the same form by every sender in this class; the class
            // names used in the body rows below must match these selectors.
            body.AppendLine("<style>");
            body.AppendLine("body { font-family: Arial, sans-serif; line-height: 1.6; color: #333333; margin: 0; padding: 0; }");
            body.AppendLine(".container { width: 100%; }");
            body.AppendLine(".warning { background-color: #fff3cd; border-left: 4px solid #ffc107; padding: 10px; margin: 10px 0; }");
            body.AppendLine(".message-header { background-color: #ddd; padding: 5px 10px; margin-top: 10px; font-weight: bold; }");
            body.AppendLine(".message-content { padding: 10px; }");
            body.AppendLine(".header { background-color: #444444; color: white; padding: 10px; font-weight: bold; font-size: 16px; margin-top: 20px; }");
            body.AppendLine(".status-row { padding: 5px 10px; }");
            body.AppendLine(".status-badge { color: black; padding: 2px 5px; }");
            body.AppendLine(".status-label { font-weight: bold; }");
            body.AppendLine(".created-by { color: #666; padding: 5px 10px; border-bottom: 1px solid #ddd; }");
            body.AppendLine(".info-row { border-bottom: 1px solid #ddd; padding: 8px 10px; }");
            body.AppendLine(".info-label { font-weight: bold; }");
            body.AppendLine(".details-header { font-size: 18px; font-weight: bold; margin: 15px 10px 10px 10px; }");
            body.AppendLine(".details-content { padding: 0 10px; }");
            body.AppendLine(".highlight { background-color: #f8f9fa; border-left: 4px solid #007bff; padding: 10px; margin-top: 10px; }");
            body.AppendLine("</style>");
            body.AppendLine("</head>");
            body.AppendLine("<body>");
            body.AppendLine("<div class=\"container\">");
            // Warning banner shown at the top of every email asking the recipient not to reply to
            // it.
            body.AppendLine("<div class=\"warning\">");
            body.AppendLine("<strong>Important:</strong> Merci de ne pas répondre à ce mail.<br>");
            body.AppendLine("</div>");
            body.AppendLine("<div class=\"highlight\">");
            body.AppendLine("<p><strong>Information :</strong> Un client a répondu à une demande qui vous est assignée.</p>");
            // The link targets the portal demand page with TicketID as the id query parameter, so
            // it always opens the head ticket, not the reply.
            body.AppendLine($"<p>Lien direct:<a href=\"https://portal.example/webaccessnew/demands?id={headDemand.TicketID}\">[Ticket #{headDemand.TicketID}]</a></p>");
            body.AppendLine("</div>");

            // Afficher la réponse du client
            body.AppendLine("<div class=\"message-header\">Réponse du client :</div>");
            body.AppendLine("<div class=\"message-content\">");

            // The reply body is decoded from ContentForFrontEnd. An empty or null result selects
            // the fixed fallback paragraph instead of an empty section.
            string replyContent = ExtractHtmlContentFromBase64(replyDemand.ContentForFrontEnd);
            if (string.IsNullOrEmpty(replyContent))
            {
                // Keeps the "Réponse du client" section from being empty when the reply carries no
                // decodable content.
                body.AppendLine("<p>Aucun contenu détaillé n'a été fourni pour cette réponse.</p>");
            }
            else
            {
                // Decoded content is appended as markup without HtmlEncode, unlike the plain text
                // fields such as Title, StoreName and AuthorName that are encoded below.
                body.AppendLine(replyContent);
            }
            body.AppendLine("</div>");

            // Afficher les détails de la demande et la réponse
            body.AppendLine($"<div class=\"message-header\">#{headDemand.TicketID} Nouvelle réponse client: {HttpUtility.HtmlEncode(headDemand.Title)}</div>");

            // Statut de la demande
            body.AppendLine("<div class=\"status-row\">");
            // Status is passed as a string and converted back to an int by GetStatusText. For
            // example, a Status of 1 renders as "En cours" and an unmapped value renders as
            // "Inconnu".
            body.AppendLine($"<span class=\"status-label\">Statut actuel: </span><span class=\"status-badge\">{GetStatusText(headDemand.Status.ToString())}</span>");
            body.AppendLine("</div>");

            // Créé par et date
            body.AppendLine("<div class=\"created-by\">");
            // Created is treated as UTC and shown in Paris time. A default DateTime yields an
            // empty string, so the line reads "Créé le:  par …".
            body.AppendLine($"Créé le: {FormatDateToParis(headDemand.Created)} par {HttpUtility.HtmlEncode(headDemand.AuthorName)}");
            body.AppendLine("</div>");

            // Informations de la demande
            body.AppendLine("<div class=\"info-row\">");
            // Store and category names come straight from the head demand and are HTML-encoded, so
            // characters such as & or < appear as text.
            body.AppendLine($"<span class=\"info-label\">Magasin:</span> {HttpUtility.HtmlEncode(headDemand.StoreName)}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            body.AppendLine($"<span class=\"info-label\">Catégorie:</span> {HttpUtility.HtmlEncode(headDemand.CategoryName)}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            // Priority follows the same string round trip as status. A Priority of 3 renders as
            // "Urgente" and an unmapped value renders as "Inconnue".
            body.AppendLine($"<span class=\"info-label\">Priorité:</span> {GetPriorityText(headDemand.Priority.ToString())}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            // Uses the name resolved by the lookup above, not headDemand.AssigneeName, so an
            // unresolved assignee shows the "non assigné" default.
            body.AppendLine($"<span class=\"info-label\">Assigné à:</span> {HttpUtility.HtmlEncode(assigneeName)}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            // The creator and creation time are repeated here in the info rows, in the same format
            // as the created-by line above.
            body.AppendLine($"<span class=\"info-label\">Créé par:</span> {HttpUtility.HtmlEncode(headDemand.AuthorName)} le {FormatDateToParis(headDemand.Created)}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            // TicketID is written without encoding, the same way it appears in the subject and the
            // link.
            body.AppendLine($"<span class=\"info-label\">Référence ticket:</span> #{headDemand.TicketID}");
            body.AppendLine("</div>");

            // Détails de la demande
            body.AppendLine("<div class=\"details-header\">Détails de la demande originale</div>");

            body.AppendLine("<div class=\"details-content\">");
            // The head demand body is decoded the same way as the reply body. An empty result
            // selects the fixed fallback paragraph.
            string originalContent = ExtractHtmlContentFromBase64(headDemand.ContentForFrontEnd);
            if (string.IsNullOrEmpty(originalContent))
            {
                // Fixed fallback text written when the original demand has no decodable content.
                body.AppendLine("<p>ceci est une description</p>");
            }
            else
            {
                body.AppendLine(originalContent);
            }
            body.AppendLine("</div>");

            // Closes the container div opened at the start of the body.
            body.AppendLine("</div>"); // fin du container
            body.AppendLine("</body>");
            body.AppendLine("</html>");

            // Envoyer l'email
            try
            {
                // Build recipient list including both assignee and manager
                if (!assigneeEmail.Contains("support@helpdesk.example")) assigneeEmail += ";support@helpdesk.example";
                AjouteDebug("SendClientReplyNotificationToAssignee: Envoi d'un email à " + assigneeEmail);
                // The support address is appended once to the recipient list unless it is already
                // part of it. When the fallback was used, the list is just the support address. An
                // assignee A gives "A;" followed by the support address. The list is passed as one
                // semicolon-separated string.
                await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, assigneeEmail, subject, body.ToString(), "", "", true, 2);
                AjouteDebug("Notification email sent to assignee: " + assigneeEmail);
                // Only the send is guarded: an exception while building the body above propagates
                // to the caller, while a send failure returns false.
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged with the exception message only and reported to the caller
                // as false instead of being rethrown.
                AjouteDebug("Error sending notification email to assignee: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Envoie un email de notification à l'assigné d'une demande quand une nouvelle demande est soumise
        /// </summary>
        private async Task<bool> SendNotificationToAssignee(myViewBag v, BraraLinDemande headDemand)
        {
            // Récupérer l'email de l'assigné à partir de son ID
            string assigneeEmail = "";
            // Same recipient resolution as the client-reply notification: an AssigneeId of zero, a
            // null lookup or an empty redmineUser all leave this default and route the email to
            // support only.
            string assigneeName = "non assigné";

            // Trouver l'assigné dans la liste des utilisateurs
            if (headDemand.AssigneeId != 0)
            {
                // The user lookup and its null handling mirror the reply notification exactly,
                // including the double log when the result is null.
                var assignee = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(headDemand.AssigneeId);
            if (assignee == null)
                {
                    AjouteDebug("SendClientReplyNotificationToAssignee is null");
                }
                else assignee.putArgument();
                // Only a found user with a non-empty redmineUser becomes the recipient and
                // supplies the displayed name.
                if (assignee != null && !string.IsNullOrEmpty(assignee.redmineUser))
                {
                    assigneeEmail = assignee.redmineUser;
                    assigneeName = assignee.Name;
                }
                else
                {
                    AjouteDebug("SendClientReplyNotificationToAssignee: L'assigné existe mais n'a pas d'email configuré");
                }
            }
            else
            {
                AjouteDebug("SendClientReplyNotificationToAssignee: Aucun gestionnaire n'est assigné à cette demande");
            }

            // Debug messages in this method carry the reply-notification prefix, so log entries
            // from both methods share the same text.
            AjouteDebug($"SendClientReplyNotificationToAssignee: assigneeEmail={assigneeEmail} assigneeName={assigneeName} headDemand.AssigneeId={headDemand.AssigneeId}");
            // Ensures a recipient exists: without a resolved assignee the message goes only to the
            // support address.
            if (string.IsNullOrEmpty(assigneeEmail))
            {
                // Si aucun assigné n'est trouvé, utiliser l'email de l'administrateur
                assigneeEmail = "support@helpdesk.example";
            }

            // Préparer l'objet de l'email
            string subject = $"[Ticket #{headDemand.TicketID}] Nouvelle réponse client sur une demande";

            // Construire le corps de l'email en HTML
            var body = new StringBuilder();

            // Ajouter le style et la structure HTML
            body.AppendLine("<!DOCTYPE html>");
            body.AppendLine("<html lang=\"fr\">");
            body.AppendLine("<head>");
            body.AppendLine("<meta charset=\"UTF-8\">");
            body.AppendLine("<style>");
            body.AppendLine("body { font-family: Arial, sans-serif; line-height: 1.6; color: #333333; margin: 0; padding: 0; }");
            body.AppendLine(".container { width: 100%; }");
            body.AppendLine(".warning { background-color: #fff3cd; border-left: 4px solid #ffc107; padding: 10px; margin: 10px 0; }");
            body.AppendLine(".message-header { background-color: #ddd; padding: 5px 10px; margin-top: 10px; font-weight: bold; }");
            body.AppendLine(".message-content { padding: 10px; }");
            body.AppendLine(".header { background-color: #444444; color: white; padding: 10px; font-weight: bold; font-size: 16px; margin-top: 20px; }");
            body.AppendLine(".status-row { padding: 5px 10px; }");
            body.AppendLine(".status-badge { color: black; padding: 2px 5px; }");
            body.AppendLine(".status-label { font-weight: bold; }");
            body.AppendLine(".created-by { color: #666; padding: 5px 10px; border-bottom: 1px solid #ddd; }");
            body.AppendLine(".info-row { border-bottom: 1px solid #ddd; padding: 8px 10px; }");
            body.AppendLine(".info-label { font-weight: bold; }");
            body.AppendLine(".details-header { font-size: 18px; font-weight: bold; margin: 15px 10px 10px 10px; }");
            body.AppendLine(".details-content { padding: 0 10px; }");
            body.AppendLine(".highlight { background-color: #f8f9fa; border-left: 4px solid #007bff; padding: 10px; margin-top: 10px; }");
            body.AppendLine("</style>");
            body.AppendLine("</head>");
            body.AppendLine("<body>");
            body.AppendLine("<div class=\"container\">");
            body.AppendLine("<div class=\"warning\">");
            body.AppendLine("<strong>Important:</strong> Merci de ne pas répondre à ce mail.<br>");
            body.AppendLine("</div>");
            body.AppendLine("<div class=\"highlight\">");
            // The highlight text is the only body difference from the reply notification here: it
            // announces an assignment rather than a client reply.
            body.AppendLine("<p><strong>Information :</strong> Une Demande vous a été assignée.</p>");
            // Portal link keyed by the head TicketID, as in the other senders.
            body.AppendLine($"<p>Lien direct:<a href=\"https://portal.example/webaccessnew/demands?id={headDemand.TicketID}\">[Ticket #{headDemand.TicketID}]</a></p>");
            body.AppendLine("</div>");

            // Afficher les détails de la demande
            body.AppendLine("</div>");
            // The title is HTML-encoded. Status, priority and date rows follow and reuse the same
            // helpers as the other senders.
            body.AppendLine($"<div class=\"message-header\">#{headDemand.TicketID} Demande du client: {HttpUtility.HtmlEncode(headDemand.Title)}</div>");

            // Statut de la demande
            body.AppendLine("<div class=\"status-row\">");
            // Same status mapping: a Status of 0 renders as "Nouveau".
            body.AppendLine($"<span class=\"status-label\">Statut actuel: </span><span class=\"status-badge\">{GetStatusText(headDemand.Status.ToString())}</span>");
            body.AppendLine("</div>");

            // Créé par et date
            body.AppendLine("<div class=\"created-by\">");
            body.AppendLine($"Créé le: {FormatDateToParis(headDemand.Created)} par {HttpUtility.HtmlEncode(headDemand.AuthorName)}");
            body.AppendLine("</div>");

            // Informations de la demande
            body.AppendLine("<div class=\"info-row\">");
            // Store, category and author are encoded text fields taken from the head demand.
            body.AppendLine($"<span class=\"info-label\">Magasin:</span> {HttpUtility.HtmlEncode(headDemand.StoreName)}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            body.AppendLine($"<span class=\"info-label\">Catégorie:</span> {HttpUtility.HtmlEncode(headDemand.CategoryName)}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            // Same priority mapping: a Priority of 0 renders as "Basse".
            body.AppendLine($"<span class=\"info-label\">Priorité:</span> {GetPriorityText(headDemand.Priority.ToString())}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            // Shows the resolved assignee name or the "non assigné" default.
            body.AppendLine($"<span class=\"info-label\">Assigné à:</span> {HttpUtility.HtmlEncode(assigneeName)}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            body.AppendLine($"<span class=\"info-label\">Créé par:</span> {HttpUtility.HtmlEncode(headDemand.AuthorName)} le {FormatDateToParis(headDemand.Created)}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            body.AppendLine($"<span class=\"info-label\">Référence ticket:</span> #{headDemand.TicketID}");
            body.AppendLine("</div>");

            // Détails de la demande
            body.AppendLine("<div class=\"details-header\">Détails de la demande originale</div>");

            body.AppendLine("<div class=\"details-content\">");
            // No reply demand exists for a new submission, so only the head demand body is decoded
            // and shown.
            string originalContent = ExtractHtmlContentFromBase64(headDemand.ContentForFrontEnd);
            if (string.IsNullOrEmpty(originalContent))
            {
                // Fixed text written when the head demand has no decodable content.
                body.AppendLine("<p>ceci est une description</p>");
            }
            else
            {
                body.AppendLine(originalContent);
            }
            body.AppendLine("</div>");

            body.AppendLine("</div>"); // fin du container
            body.AppendLine("</body>");
            body.AppendLine("</html>");

            // Envoyer l'email
            try
            {
                // Build recipient list including both assignee and manager
                if (!assigneeEmail.Contains("support@helpdesk.example")) assigneeEmail += ";support@helpdesk.example";
                AjouteDebug("SendClientReplyNotificationToAssignee: Envoi d'un email à " + assigneeEmail);
                // Same recipient rule as the reply notification: the support address is added once
                // unless the list already contains it, and the call is awaited inside the try.
                await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, assigneeEmail, subject, body.ToString(), "", "", true, 2);
                AjouteDebug("Notification email sent to assignee: " + assigneeEmail);
                // Reports success only after mySendMail completes without throwing.
                return true;
            }
            catch (Exception ex)
            {
                // A send failure is logged and returned as false, so callers can continue after a
                // failed notification.
                AjouteDebug("Error sending notification email to assignee: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Envoie un email de confirmation au client qui vient de répondre à une demande
        /// </summary>
        /// <param name="v">myViewBag contenant les informations du contexte</param>
        /// <param name="headDemand">La demande d'origine (ticket principal)</param>
        /// <param name="replyDemand">La nouvelle réponse ajoutée par le client</param>
        /// <returns>True si l'email a été envoyé avec succès</returns>
        private async Task<bool> SendReplyConfirmationToClient(myViewBag v, BraraLinDemande headDemand, BraraLinDemande replyDemand)
        {
            // Préparer l'objet de l'email
            string subject = $"[Ticket #{headDemand.TicketID}] Votre message a bien été envoyé";

            // Construire le corps de l'email en HTML
            var body = new StringBuilder();

            // Ajouter le style et la structure HTML
            body.AppendLine("<!DOCTYPE html>");
            // Client-facing confirmation page. It reuses the shared style rules and adds a
            // reply-section rule.
            body.AppendLine("<html lang=\"fr\">");
            body.AppendLine("<head>");
            body.AppendLine("<meta charset=\"UTF-8\">");
            body.AppendLine("<style>");
            body.AppendLine("body { font-family: Arial, sans-serif; line-height: 1.6; color: #333333; margin: 0; padding: 0; }");
            body.AppendLine(".container { width: 100%; }");
            body.AppendLine(".warning { background-color: #fff3cd; border-left: 4px solid #ffc107; padding: 10px; margin: 10px 0; }");
            body.AppendLine(".message-header { background-color: #ddd; padding: 5px 10px; margin-top: 10px; font-weight: bold; }");
            body.AppendLine(".message-content { padding: 10px; }");
            body.AppendLine(".header { background-color: #444444; color: white; padding: 10px; font-weight: bold; font-size: 16px; margin-top: 20px; }");
            body.AppendLine(".status-row { padding: 5px 10px; }");
            body.AppendLine(".status-badge { color: black; padding: 2px 5px; }");
            body.AppendLine(".status-label { font-weight: bold; }");
            body.AppendLine(".created-by { color: #666; padding: 5px 10px; border-bottom: 1px solid #ddd; }");
            body.AppendLine(".info-row { border-bottom: 1px solid #ddd; padding: 8px 10px; }");
            body.AppendLine(".info-label { font-weight: bold; }");
            body.AppendLine(".details-header { font-size: 18px; font-weight: bold; margin: 15px 10px 10px 10px; }");
            body.AppendLine(".details-content { padding: 0 10px; }");
            // Extra style rule present only in this sender's stylesheet.
            body.AppendLine(".reply-section { margin-top: 20px; border-top: 1px solid #ddd; padding-top: 10px; }");
            body.AppendLine("</style>");
            body.AppendLine("</head>");
            body.AppendLine("<body>");
            body.AppendLine("<div class=\"container\">");
            body.AppendLine("<div class=\"warning\">");
            body.AppendLine("<strong>Important:</strong> Merci de ne pas répondre à ce mail.<br>");
            body.AppendLine("</div>");

            // Message de confirmation et information
            body.AppendLine("<div class=\"message-header\">Message de Zenbetec :</div>");
            // Fixed greeting and confirmation text telling the client that the reply was passed on
            // to the team.
            body.AppendLine("<div class=\"message-content\">");
            body.AppendLine("<p>Bonjour,</p>");
            body.AppendLine("<p>Votre réponse a été transmise à notre équipe. Nous vous tiendrons informé(e) dès qu'une mise à jour sera disponible.</p>");
            // Gives the client the same portal link to the head ticket that the assignee emails
            // carry.
            body.AppendLine($"<p>Lien direct:<a href=\"https://portal.example/webaccessnew/demands?id={headDemand.TicketID}\">[Ticket #{headDemand.TicketID}]</a></p>");
            body.AppendLine("<p>Bien cordialement,<br>L'équipe Zenbetec</p>");
            body.AppendLine("</div>");

            // Afficher la demande
            body.AppendLine($"<div class=\"message-header\">#{headDemand.TicketID} Votre message a bien été envoyé: {HttpUtility.HtmlEncode(headDemand.Title)}</div>");

            // Statut de la demande
            body.AppendLine("<div class=\"status-row\">");
            body.AppendLine($"<span class=\"status-label\">Statut actuel: </span><span class=\"status-badge\">{GetStatusText(headDemand.Status.ToString())}</span>");
            body.AppendLine("</div>");

            // Créé par et date
            body.AppendLine("<div class=\"created-by\">");
            body.AppendLine($"Créé le: {FormatDateToParis(headDemand.Created)} par {HttpUtility.HtmlEncode(headDemand.AuthorName)}");
            body.AppendLine("</div>");

            // Informations sur l'assignation
            body.AppendLine("<div class=\"info-row\">");
            // Unlike the assignee emails, the name comes from headDemand.AssigneeName without a
            // user lookup. An empty or null name leaves the row blank instead of showing "non
            // assigné".
            body.AppendLine($"<span class=\"info-label\">Assigné à:</span> {(string.IsNullOrEmpty(headDemand.AssigneeName) ? "" : HttpUtility.HtmlEncode(headDemand.AssigneeName))}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            // Creator name is encoded and the creation time is converted to Paris time.
            body.AppendLine($"<span class=\"info-label\">Créé par:</span> {HttpUtility.HtmlEncode(headDemand.AuthorName)} le {FormatDateToParis(headDemand.Created)}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            body.AppendLine($"<span class=\"info-label\">Référence ticket:</span> #{headDemand.TicketID}");
            body.AppendLine("</div>");

            // Afficher le contenu de la réponse du client
            body.AppendLine("<div class=\"details-header\">Votre réponse</div>");
            body.AppendLine("<div class=\"details-content\">");
            // The client's own reply is shown first under "Votre réponse", before the original
            // demand. Empty content selects the fixed fallback paragraph.
            string replyContent = ExtractHtmlContentFromBase64(replyDemand.ContentForFrontEnd);
            if (string.IsNullOrEmpty(replyContent))
            {
                body.AppendLine("<p>Aucun contenu détaillé n'a été fourni pour cette réponse.</p>");
            }
            else
            {
                // Decoded reply markup is appended as-is, without encoding.
                body.AppendLine(replyContent);
            }
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"details-header\">Détails de la demande originale</div>");
            body.AppendLine("<div class=\"details-content\">");
            // The original demand body follows the reply, with the same fallback text when
            // decoding yields nothing.
            string originalContent = ExtractHtmlContentFromBase64(headDemand.ContentForFrontEnd);
            if (string.IsNullOrEmpty(originalContent))
            {
                body.AppendLine("<p>ceci est une description</p>");
            }
            else
            {
                body.AppendLine(originalContent);
            }
            body.AppendLine("</div>");

            body.AppendLine("</div>"); // fin du container
            body.AppendLine("</body>");
            body.AppendLine("</html>");

            // Envoyer l'email
            try
            {
                // Get creator email from the demand data with proper fallback
                string creatorEmail = GetEmailFromDemand(headDemand);

                // Build recipient list including both creator and manager
                string emails = "";
                // GetEmailFromDemand runs inside the try, so an exception there returns false
                // instead of propagating.
                if (!string.IsNullOrEmpty(creatorEmail))
                {
                    emails = creatorEmail;
                }

                // Adds the separator only when a creator address exists, so the list never starts
                // with a semicolon. With no creator address, the list is just the support address.
                if (!string.IsNullOrEmpty(emails)) emails += ";";
                // The support address is always added here, with no duplicate check, unlike the
                // assignee senders.
                emails += "support@helpdesk.example";

                // Sends one email to the creator and support together, using the same option
                // directory and trailing arguments as the other senders.
                await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, emails, subject, body.ToString(), "", "", true, 2);
                AjouteDebug("Confirmation email sent to client: " + emails);
                return true;
            }
            catch (Exception ex)
            {
                AjouteDebug("Error sending confirmation email to client: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Notifies the demand's creator, with support added to the recipients, that a manager has
        /// replied. The manager's reply is shown above the original demand. It uses the same body
        /// structure, recipient building and error handling as SendReplyConfirmationToClient, but
        /// omits the reply section entirely when the reply has no content.
        /// </summary>
        private async Task<bool> SendManagerReplyNotificationToClient(myViewBag v, BraraLinDemande headDemand, BraraLinDemande replyDemand)
        {
            // Préparer l'objet de l'email
            string subject = $"[Ticket #{headDemand.TicketID}] Vous avez reçu une réponse à votre demande";

            // Construire le corps de l'email en HTML
            var body = new StringBuilder();

            // Ajouter le style et la structure HTML
            body.AppendLine("<!DOCTYPE html>");
            // Same shared style rules as the other client email, without the reply-section rule.
            body.AppendLine("<html lang=\"fr\">");
            body.AppendLine("<head>");
            body.AppendLine("<meta charset=\"UTF-8\">");
            body.AppendLine("<style>");
            body.AppendLine("body { font-family: Arial, sans-serif; line-height: 1.6; color: #333333; margin: 0; padding: 0; }");
            body.AppendLine(".container { width: 100%; }");
            body.AppendLine(".warning { background-color: #fff3cd; border-left: 4px solid #ffc107; padding: 10px; margin: 10px 0; }");
            body.AppendLine(".message-header { background-color: #ddd; padding: 5px 10px; margin-top: 10px; font-weight: bold; }");
            body.AppendLine(".message-content { padding: 10px; }");
            body.AppendLine(".header { background-color: #444444; color: white; padding: 10px; font-weight: bold; font-size: 16px; margin-top: 20px; }");
            body.AppendLine(".status-row { padding: 5px 10px; }");
            body.AppendLine(".status-badge { color: black; padding: 2px 5px; }");
            body.AppendLine(".status-label { font-weight: bold; }");
            body.AppendLine(".created-by { color: #666; padding: 5px 10px; border-bottom: 1px solid #ddd; }");
            body.AppendLine(".info-row { border-bottom: 1px solid #ddd; padding: 8px 10px; }");
            body.AppendLine(".info-label { font-weight: bold; }");
            body.AppendLine(".details-header { font-size: 18px; font-weight: bold; margin: 15px 10px 10px 10px; }");
            body.AppendLine(".details-content { padding: 0 10px; }");
            body.AppendLine("</style>");
            body.AppendLine("</head>");
            body.AppendLine("<body>");
            body.AppendLine("<div class=\"container\">");
            body.AppendLine("<div class=\"warning\">");
            body.AppendLine("<strong>Important:</strong> Merci de ne pas répondre à ce mail.<br>");
            body.AppendLine("</div>");

            // Message de notification et information
            body.AppendLine("<div class=\"message-header\">Message de Zenbetec :</div>");
            // Fixed greeting, announcement of the team's reply, portal link and signature.
            body.AppendLine("<div class=\"message-content\">");
            body.AppendLine("<p>Bonjour,</p>");
            body.AppendLine("<p>Un membre de l'équipe Zenbetec a répondu à votre demande.</p>");
            body.AppendLine($"<p>Lien direct:<a href=\"https://portal.example/webaccessnew/demands?id={headDemand.TicketID}\">[Ticket #{headDemand.TicketID}]</a></p>");
            body.AppendLine("<p>Bien cordialement,<br>L'équipe Zenbetec</p>");
            body.AppendLine("</div>");

            // Afficher la demande avec l'information sur l'assigné
            body.AppendLine($"<div class=\"message-header\">#{headDemand.TicketID} Vous avez reçu une réponse: {HttpUtility.HtmlEncode(headDemand.Title)}</div>");

            // Statut de la demande
            body.AppendLine("<div class=\"status-row\">");
            body.AppendLine($"<span class=\"status-label\">Statut actuel: </span><span class=\"status-badge\">{GetStatusText(headDemand.Status.ToString())}</span>");
            body.AppendLine("</div>");

            // Créé par et date
            body.AppendLine("<div class=\"created-by\">");
            body.AppendLine($"Créé le: {FormatDateToParis(headDemand.Created)} par {HttpUtility.HtmlEncode(headDemand.AuthorName)}");
            body.AppendLine("</div>");

            // Informations sur l'assignation
            body.AppendLine("<div class=\"info-row\">");
            // The assignee name comes from the demand itself and is blank when empty or null.
            body.AppendLine($"<span class=\"info-label\">Assigné à:</span> {(string.IsNullOrEmpty(headDemand.AssigneeName) ? "" : HttpUtility.HtmlEncode(headDemand.AssigneeName))}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            body.AppendLine($"<span class=\"info-label\">Créé par:</span> {HttpUtility.HtmlEncode(headDemand.AuthorName)} le {FormatDateToParis(headDemand.Created)}");
            body.AppendLine("</div>");

            body.AppendLine("<div class=\"info-row\">");
            body.AppendLine($"<span class=\"info-label\">Référence ticket:</span> #{headDemand.TicketID}");
            body.AppendLine("</div>");

            // Afficher le contenu de la réponse du manager
            string replyContent = ExtractHtmlContentFromBase64(replyDemand.ContentForFrontEnd);
            // When the manager's reply decodes to nothing, no header or content block is written
            // at all, so the email goes straight to the demand details.
            if (string.IsNullOrEmpty(replyContent))
            {
            }
            else
            {
                // The reply block appears only for non-empty content and is inserted as markup
                // without encoding.
                body.AppendLine("<div class=\"message-header\">Réponse de Zenbetec :</div>");
                body.AppendLine("<div class=\"message-content\">");
                body.AppendLine(replyContent);
                body.AppendLine("</div>");
            }

            // Détails de la demande
            body.AppendLine("<div class=\"details-header\">Détails de la demande</div>");

            body.AppendLine("<div class=\"details-content\">");
            // The original demand body is always shown, with the fixed fallback text when decoding
            // yields nothing.
            string originalContent = ExtractHtmlContentFromBase64(headDemand.ContentForFrontEnd);
            if (string.IsNullOrEmpty(originalContent))
            {
                body.AppendLine("<p>ceci est une description</p>");
            }
            else
            {
                body.AppendLine(originalContent);
            }
            body.AppendLine("</div>");

            body.AppendLine("</div>"); // fin du container
            body.AppendLine("</body>");
            body.AppendLine("</html>");

            // Envoyer l'email
            try
            {
                // Get creator email from the demand data with proper fallback
                string creatorEmail = GetEmailFromDemand(headDemand);

                // Build recipient list including both creator and manager
                string emails = "";
                // Recipient building matches the confirmation email: the creator address if
                // present, then the support address after a single separator.
                if (!string.IsNullOrEmpty(creatorEmail))
                {
                    emails = creatorEmail;
                }

                if (!string.IsNullOrEmpty(emails)) emails += ";";
                emails += "support@helpdesk.example";

                // The await sits inside the try, so any send exception is caught and turned into
                // false.
                await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, emails, subject, body.ToString(), "", "", true, 2);
                AjouteDebug("Notification email sent to client: " + emails);
                return true;
            }
            catch (Exception ex)
            {
                // Logs the failure message only; the caller sees false.
                AjouteDebug("Error sending notification email to client: " + ex.Message);
                return false;
            }
        }
        // Fonction utilitaire pour formater les dates en heure de paris
        private string FormatDateToParis(DateTime utcDate)
        {
            // An unset DateTime renders as an empty string instead of a converted midnight value.
            if (utcDate == default(DateTime))
                return "";

            // FindSystemTimeZoneById throws when the id is not known on the host, and
            // ConvertTimeFromUtc throws when the value's Kind is Local. Both cases fall to the
            // catch.
            try
            {
                // Timezone "Romance Standard Time" correspond au fuseau horaire de Paris
                TimeZoneInfo parisTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Romance Standard Time");
                // The zone rules apply daylight saving. For example, 14:30 UTC becomes 15:30 in
                // winter and 16:30 in summer.
                DateTime parisTime = TimeZoneInfo.ConvertTimeFromUtc(utcDate, parisTimeZone);
                // Day-first format with a 24-hour clock and no seconds, such as "05/03/… 09:07".
                return parisTime.ToString("dd/MM/yyyy HH:mm");
            }
            catch
            {
                // Fallback en cas d'erreur : date UTC non convertie
                return utcDate.ToString("dd/MM/yyyy HH:mm") + " (UTC)";
            }
        }
        // Fonction utilitaire pour traduire les codes de statut
        private string GetStatusText(string statusCode)
        {
            // Parses the code passed as a string. Anything that is not an integer, such as an enum
            // name or an empty string, yields "Inconnu".
            int status;
            if (!int.TryParse(statusCode, out status))
                return "Inconnu";

            // Maps codes 0 to 4 to French labels. For example, "2" gives "Retour" and "4" gives
            // "En Attente".
            switch (status)
            {
                case 0:
                    return "Nouveau";
                case 1:
                    return "En cours";
                case 2:
                    return "Retour";
                case 3:
                    return "Complété";
                case 4:
                    return "En Attente";
                // Any integer outside 0 to 4, negative values included, falls back to the same
                // label as a parse failure.
                default:
                    return "Inconnu";
            }
        }

        // Fonction utilitaire pour traduire les codes de priorité
        private string GetPriorityText(string priorityCode)
        {
            // The priority code follows the same parse-then-switch path as status. Non-numeric
            // input yields the feminine form "Inconnue".
            int priority;
            if (!int.TryParse(priorityCode, out priority))
                return "Inconnue";

            // Maps 0 to 4 in ascending urgency. For example, "1" gives "Normale" and "4" gives
            // "Immédiate".
            switch (priority)
            {
                case 0:
                    return "Basse";
                case 1:
                    return "Normale";
                case 2:
                    return "Haute";
                case 3:
                    return "Urgente";
                case 4:
                    return "Immédiate";
                // Integers outside 0 to 4 fall back to "Inconnue", the same label as non-numeric
                // input.
                default:
                    return "Inconnue";
            }
        }
    }
}
