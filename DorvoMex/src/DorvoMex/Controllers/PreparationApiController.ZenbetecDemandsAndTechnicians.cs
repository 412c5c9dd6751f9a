/*
 * Handles requests that work on demands (head entries and their answers), on technician assignment
 * records and on zip imports. Each handler takes the shared params object, reads its inputs from
 * the command and var slots, and writes a status string back into command1, either "OK" or an
 * "Error: ..." text. Demand handlers save through the telrevexEVW data layer and then send
 * notification emails. An email failure is only logged, and the handler then stores the result of
 * updateCache("Demands") in command2. An answer is a demand whose demandParentId points at a head
 * demand, and saving an answer also copies its status onto that head. Technician handlers share
 * one authorization gate, look up both users' full names in the company user list, and then add,
 * change or delete records, with exceptions caught and reported as an error status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using System.Globalization;
using System.Net.Mail;
using QuaviZo.sources;
using System.Configuration;
using System.Web.SessionState;
using ICSharpCode.SharpZipLib.Zip;
using DorvoMex.Models;
using System.Web.Http.Description;
using System.Runtime.Caching;
using System.Xml.Serialization;


namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        //Create a new demand (header or answer)
        private async System.Threading.Tasks.Task<TELREVEXAwesomiumParams> zenbetecDemandNew(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            // Inputs are command2 for the title, command3 for the author, command4 for the HTML
            // body, command5 for the store name, var7 and command7 for the category id and name,
            // and command8 and command9 for the start and end dates. The new row's id comes back
            // in var1.
            try
            {
                // The owning user level is the caller's own Compteur. A caller whose Compteur is 0
                // is therefore refused below with the missing-parameters status.
                int userLevelId = v.telrevexUser.Compteur;
                string title = telrevexParams.command2;
                string author = telrevexParams.command3;
                string html = telrevexParams.command4;
                // The HTML is cleared from the params as soon as it is read, so the returned
                // object never carries the body back, on error paths included.
                telrevexParams.command4 = "";
                string storeName = telrevexParams.command5;
                int categoryId = telrevexParams.var7;
                string categoryName = telrevexParams.command7;

                // Only the user, title and author are required. An empty body, store or category
                // still creates the demand.
                if (userLevelId == 0 || title == "" || author == "")
                {
                    telrevexParams.command1 = "Error: missing parameters";
                    return telrevexParams;
                }

                //Create the new demand (so parentId=0)
                BraraLinDemande demand = new BraraLinDemande();
                demand.userLevelId = userLevelId;
                demand.Title = title;
                demand.Created = DateTime.UtcNow;
                demand.CreatedId = v.telrevexUser.Compteur;
                demand.CreatedName = v.telrevexUser.Name;
                // Created and LastUpdated share one UTC instant, so a fresh demand shows no later
                // edit.
                demand.LastUpdated = demand.Created;
                demand.LastUpdatedId = v.telrevexUser.Compteur;
                demand.LastUpdatedName = v.telrevexUser.Name;
                demand.AuthorName = author;
                demand.ContentForFrontEnd = html;
                demand.StoreName = storeName;
                demand.CategoryId = categoryId;
                demand.CategoryName = categoryName;
                //Start and End Dates
                if (telrevexParams.command8 != "")
                {
                    DateTime dt;
                    // A date must be exactly two-digit day, two-digit month and four-digit year
                    // separated by slashes. A non-empty string that fails to parse leaves
                    // StartDate as the new object had it, and does not fall back to the
                    // placeholder below.
                    if (DateTime.TryParseExact(telrevexParams.command8, "dd/MM/yyyy",
                                        CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    {
                        demand.StartDate = dt;
                    }
                }
                else
                {
                    // An empty start date stores the fixed 1900 placeholder instead of leaving the
                    // field unset.
                    demand.StartDate = new DateTime(1900, 01, 01);
                }

                // The end date follows the same rules as the start date: strict format, an
                // unparsable text leaves it as is, and an empty text gives the placeholder.
                if (telrevexParams.command9 != "")
                {
                    DateTime dt;
                    if (DateTime.TryParseExact(telrevexParams.command9, "dd/MM/yyyy",
                                        CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    {
                        demand.EndDate = dt;
                    }
                }
                else
                {
                    demand.EndDate = new DateTime(1900, 01, 01);
                }



                // The data layer returns the saved entity, whose compteur is later returned in
                // var1. A null return is the only failure signal checked here.
                demand = v.myTELREVEXHelper.TELREVEX.telrevexEVW.BraraLinDemandeAddSQL(demand);
                if (demand == null)
                {
                    telrevexParams.command1 = "Error: cannot create demand";
                    return telrevexParams;
                }

                //Update phone numbers and email into back office
                ZenbetecDemandHandlePhoneEmail(v, html);

                //Send email to acknowledge demand

                bool emailSent = await SendNewDemandConfirmationToCreator(v, demand);
                // An email failure is logged but does not change the OK result, because the demand
                // is already saved at this point.
                if (!emailSent)
                {
                    AjouteDebug("zenbetecDemandNew Warning: could not send confirmation email");
                }

                telrevexParams.var1 = demand.compteur;
                telrevexParams.command1 = "OK";
                // The Demands cache is refreshed after the write, and its return value is handed
                // back in command2.
                telrevexParams.command2 = updateCache("Demands");

            }
            catch (Exception e)
            {
                // Only the message text is logged; the caller sees a generic exception status.
                AjouteDebug("zenbetecDemandNew Exception error:" + e.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;

        }

        //Add answer to an existing demand
        private async System.Threading.Tasks.Task<TELREVEXAwesomiumParams> zenbetecDemandAddAnswer(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            // Inputs are var2 for the head demand id, command4 for the answer HTML and var3 for
            // the status to put on the head demand. The new answer's id comes back in var1.
            try
            {
                int userLevelId = v.telrevexUser.Compteur;
                int demandId = telrevexParams.var2;
                string html = telrevexParams.command4;
                int parentStatus = telrevexParams.var3;
                telrevexParams.command4 = "";

                // Only the parent id is checked. An empty HTML body still creates an answer.
                if (demandId == 0 )
                {
                    telrevexParams.command1 = "Error: missing parameters";
                    return telrevexParams;
                }
                //Create the answer
                BraraLinDemande demand = new BraraLinDemande();
                demand.userLevelId = userLevelId;
                // Setting the parent link is what makes this row an answer. Title, author, store,
                // category and dates are not set on answers.
                demand.demandParentId = demandId;
                demand.Created = DateTime.UtcNow;
                demand.CreatedId = v.telrevexUser.Compteur;
                demand.CreatedName = v.telrevexUser.Name;
                demand.LastUpdated = demand.Created;
                demand.LastUpdatedId = v.telrevexUser.Compteur;
                demand.LastUpdatedName = v.telrevexUser.Name;
                demand.ContentForFrontEnd = html;


                // The answer is inserted before the parent is looked up. A later parent lookup
                // failure therefore returns an error status after the insert has already run.
                demand = v.myTELREVEXHelper.TELREVEX.telrevexEVW.BraraLinDemandeAddSQL(demand);
                if (demand == null)
                {
                    telrevexParams.command1 = "Error: cannot create demand";
                    return telrevexParams;
                }


                //get Mother demand and change status
                int totalCount = 0;
                // The parent is fetched by id with the same lookup arguments the other handlers
                // use. Anything other than exactly one row counts as not found.
                List<BraraLinDemande> demands = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getBraraLinDemandeSQL(demandId, out totalCount, "", 3, true, 0, 0, false, "", "", "");
                if (demands == null || demands.Count != 1)
                {
                    AjouteDebug("zenbetecDemandAnswerUpdate demand not found");
                    telrevexParams.command1 = "Error: nothing found";
                    return telrevexParams;
                }
                else
                {
                    BraraLinDemande headDemand = demands[0];
                    // The status sent with the answer is written onto the head demand, so the head
                    // carries the state chosen by the latest answer.
                    headDemand.Status = parentStatus;


                    // A failed parent update is only logged. In that case no emails are sent, but
                    // the call still finishes with OK.
                    headDemand = v.myTELREVEXHelper.TELREVEX.telrevexEVW.BraraLinDemandeUpdateSQL(headDemand);
                    if (headDemand == null)
                    {
                        AjouteDebug("zenbetecDemandAnswerUpdate cannot update parent demand");
                    }
                    else
                    {
                        // Who receives mail depends on whether the person answering created the
                        // head demand. The creator triggers SendReplyConfirmationToClient and
                        // SendClientReplyNotificationToAssignee; anyone else triggers
                        // SendManagerReplyNotificationToClient.
                        bool isCreatorReplying = v.telrevexUser.Compteur == headDemand.CreatedId;
                        if (isCreatorReplying)
                        {
                            // The two sends are awaited one after the other, and the second runs
                            // even when the first fails. A failure of either one only adds a
                            // single warning line.
                            bool clientEmailSent = await SendReplyConfirmationToClient(v, headDemand, demand);
                            bool assigneeEmailSent = await SendClientReplyNotificationToAssignee(v, headDemand, demand);
                            if (!clientEmailSent || !assigneeEmailSent)
                            {
                                AjouteDebug("zenbetecDemandAddAnswer Warning: some emails could not be sent");
                            }
                        }
                        else
                        {
                            bool clientEmailSent = await SendManagerReplyNotificationToClient(v, headDemand, demand);
                            if (!clientEmailSent)
                            {
                                AjouteDebug("zenbetecDemandAddAnswer Warning: could not send notification to client");
                            }
                        }
                    }
                }

                // var1 returns the id of the new answer row, not the id of the head demand.
                telrevexParams.var1 = demand.compteur;
                telrevexParams.command1 = "OK";
                telrevexParams.command2 = updateCache("Demands");

            }
            catch (Exception e)
            {
                AjouteDebug("zenbetecDemandAddAnswer Exception error:" + e.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;

        }

        //Update an existing answer
        private async System.Threading.Tasks.Task<TELREVEXAwesomiumParams> zenbetecDemandAnswerUpdate(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            // Inputs are var2 for the answer id, command4 for the new HTML, var6 set to 1 to keep
            // the existing HTML, var3 for the new status and var8 set to 0 to send emails. var1 is
            // not set on this path.
            try
            {
                int userLevelId = v.telrevexUser.Compteur;
                int demandId = telrevexParams.var2;
                // For example, var6 equal to 1 keeps the stored HTML. Any other value, 0 included,
                // replaces it even with an empty string.
                bool mustUpdateHTML = true;
                if (telrevexParams.var6 == 1)
                {
                    mustUpdateHTML = false;
                }
                string html = telrevexParams.command4;
                int status = telrevexParams.var3;
                telrevexParams.command4 = "";

                AjouteDebug("zenbetecDemandAnswerUpdate demandId=" + demandId);
                if (demandId == 0 )
                {
                    telrevexParams.command1 = "Error: missing parameters";
                    return telrevexParams;
                }

                //get Answer and update it
                int totalCount = 0;
                List<BraraLinDemande> demands = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getBraraLinDemandeSQL(demandId, out totalCount, "", 3, true, 0, 0, false, "", "", "");
                if (demands == null || demands.Count != 1)
                {
                    AjouteDebug("zenbetecDemandAnswerUpdate demand not found");
                    telrevexParams.command1 = "Error: nothing found";
                    return telrevexParams;
                }

                BraraLinDemande demand = demands[0];
                // A head demand has parent id 0 and is refused here. Head demands are changed
                // through zenbetecDemandUpdate.
                if (demand.demandParentId == 0)
                {
                    AjouteDebug("zenbetecDemandAnswerUpdate  it's not an answer");
                    telrevexParams.command1 = "Error: it's not an answer";
                    return telrevexParams;
                }

                demand.LastUpdated = DateTime.UtcNow;
                demand.LastUpdatedId = v.telrevexUser.Compteur;
                demand.LastUpdatedName = v.telrevexUser.Name;
                if (mustUpdateHTML)
                {
                    demand.ContentForFrontEnd = html;
                }
                // The status is overwritten on every call, so a caller must resend the current
                // status even when only the HTML changes.
                demand.Status = status;


                demand = v.myTELREVEXHelper.TELREVEX.telrevexEVW.BraraLinDemandeUpdateSQL(demand);
                if (demand == null)
                {
                    AjouteDebug("zenbetecDemandAnswerUpdate cannot update demand");
                    telrevexParams.command1 = "Error: cannot update demand";
                    return telrevexParams;
                }

                BraraLinDemande headDemand = null;
                // The parent is fetched by the id on the saved answer and given the same status,
                // so the answer and its head stay in step.
                if (demand.demandParentId != 0)
                {
                    int totalCount2 = 0;
                    demands = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getBraraLinDemandeSQL(demand.demandParentId, out totalCount2, "", 3, true, 0, 0, false, "", "", "");
                    if (demands == null || demands.Count != 1)
                    {
                        AjouteDebug("zenbetecDemandUpdate cannot get parent demand");
                    }
                    else
                    {
                        headDemand = demands[0];
                        headDemand.Status = status;
                        // The result of this update becomes headDemand. If it comes back null, the
                        // email block below is skipped.
                        headDemand = v.myTELREVEXHelper.TELREVEX.telrevexEVW.BraraLinDemandeUpdateSQL(headDemand);
                    }
                }

                //Send email to acknowledge answer
                if (telrevexParams.var8 == 0 && headDemand != null)
                {
                    // The choice of recipients uses the same creator test as
                    // zenbetecDemandAddAnswer, applied to the head demand's CreatedId.
                    bool isCreatorUpdating = v.telrevexUser.Compteur == headDemand.CreatedId;
                    if (isCreatorUpdating)
                    {
                        bool clientEmailSent = await SendReplyConfirmationToClient(v, headDemand, demand);
                        bool assigneeEmailSent = await SendClientReplyNotificationToAssignee(v, headDemand, demand);
                        if (!clientEmailSent || !assigneeEmailSent)
                        {
                            AjouteDebug("zenbetecDemandAnswerUpdate Warning: some emails could not be sent");
                        }
                    }
                    else
                    {
                        bool clientEmailSent = await SendManagerReplyNotificationToClient(v, headDemand, demand);
                        if (!clientEmailSent)
                        {
                            AjouteDebug("zenbetecDemandAnswerUpdate Warning: could not send notification to client");
                        }
                    }

                }

                // OK is returned even when the parent could not be fetched, because only the
                // answer's own update is required.
                telrevexParams.command1 = "OK";
                telrevexParams.command2 = updateCache("Demands");

            }
            catch (Exception e)
            {
                AjouteDebug("zenbetecDemandAnswerUpdate Exception error:" + e.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;

        }

        //Update the demand
        private async System.Threading.Tasks.Task<TELREVEXAwesomiumParams> zenbetecDemandUpdate(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            // This handler serves head demands and answers alike. Inputs are var2 for the id, var3
            // for the status, var4 for the priority, var5 for the assignee id, command2 and
            // command3 for the title and author, command4 with var6 for the HTML, command5 for the
            // store, var7 and command7 for the category, command8 and command9 for the dates, and
            // var8 for the mail mode.
            try
            {
                int userLevelId = v.telrevexUser.Compteur;
                int demandId = telrevexParams.var2;
                int status = telrevexParams.var3;
                string title = telrevexParams.command2;
                string author = telrevexParams.command3;
                bool mustUpdateHTML = true;
                if (telrevexParams.var6 == 1)
                {
                    mustUpdateHTML = false;
                }
                string html = telrevexParams.command4;
                string storeName = telrevexParams.command5;
                int categoryId = telrevexParams.var7;
                string categoryName = telrevexParams.command7;
                telrevexParams.command4 = "";

                // The author is logged together with the id, before the id is validated.
                AjouteDebug("zenbetecDemandUpdate demandId=" + demandId + " author=" + author);
                if (demandId == 0 )
                {
                    telrevexParams.command1 = "Error: missing parameters";
                    return telrevexParams;
                }

                //get Demand
                int totalCount = 0;
                List<BraraLinDemande> demands = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getBraraLinDemandeSQL(demandId, out totalCount, "", 3, true, 0, 0, false, "", "", "");
                if (demands == null || demands.Count != 1)
                {
                    telrevexParams.command1 = "Error: nothing found";
                    return telrevexParams;
                }
                BraraLinDemande demand = demands[0];

                // Title and author change only on a head demand. For an answer the values sent are
                // ignored.
                if (demand.demandParentId == 0)
                {
                    demand.Title = title;
                    demand.AuthorName = author;
                }

                demand.LastUpdated = DateTime.UtcNow;
                demand.LastUpdatedId = v.telrevexUser.Compteur;
                demand.LastUpdatedName = v.telrevexUser.Name;
                if (mustUpdateHTML) demand.ContentForFrontEnd = html;
                // Store, category, status and priority are overwritten on every call, so sending
                // blanks or zeros clears them.
                demand.StoreName = storeName;
                demand.CategoryId = categoryId;
                demand.CategoryName = categoryName;
                demand.Status = status;
                demand.Priority = telrevexParams.var4;

                int assignee = telrevexParams.var5;
                // An assignee of 0 leaves the current one in place. A non-zero id is applied only
                // when the user exists and verifieSiUserEstAccessible accepts it; otherwise it is
                // dropped without an error.
                if (assignee != 0)
                {
                    TELREVEXUser u = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(assignee);
                    if (u != null)
                    {
                        // putArgument is called on the fetched user before the access check, the
                        // same order used for every user fetched in this file.
                        u.putArgument();
                        if (verifieSiUserEstAccessible(v, u))
                        {
                            demand.AssigneeId = assignee;

                            // The company user list is used only to build the display name. If the
                            // list is empty, AssigneeId is set but AssigneeName keeps its previous
                            // value.
                            List<TELREVEXUser> userl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, false, 0, 0, "");
                            if (userl != null && userl.Count != 0)
                            {
                                demand.AssigneeName = getFullUserName2(v, u, userl, "");
                            }
                        }
                    }
                }

                //Start and End Dates
                if (telrevexParams.command8 != "")
                {
                    // Unlike creation, an empty or unparsable date here leaves the stored date
                    // unchanged. No placeholder is written.
                    DateTime dt;
                    if (DateTime.TryParseExact(telrevexParams.command8, "dd/MM/yyyy",
                                        CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    {
                        demand.StartDate = dt;
                    }
                }
                if (telrevexParams.command9 != "")
                {
                    DateTime dt;
                    if (DateTime.TryParseExact(telrevexParams.command9, "dd/MM/yyyy",
                                        CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    {
                        demand.EndDate = dt;
                    }
                }

                AjouteDebug("zenbetecDemandUpdate P1");
                demand = v.myTELREVEXHelper.TELREVEX.telrevexEVW.BraraLinDemandeUpdateSQL(demand);
                AjouteDebug("zenbetecDemandUpdate " + SerializeObject(demand));
                if (demand == null)
                {
                    telrevexParams.command1 = "Error: cannot update demand";
                    return telrevexParams;
                }
                AjouteDebug("zenbetecDemandUpdate P2");

                //get head Demand 
                BraraLinDemande headDemand = null;
                // For an answer, the head demand receives the same status, matching what
                // zenbetecDemandAnswerUpdate does.
                if (demand.demandParentId != 0)
                {
                    int totalCount2 = 0;
                    demands = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getBraraLinDemandeSQL(demand.demandParentId, out totalCount2, "", 3, true, 0, 0, false, "", "", "");
                    if (demands == null || demands.Count != 1)
                    {
                        AjouteDebug("zenbetecDemandUpdate cannot get parent demand");
                    }
                    else
                    {
                        headDemand = demands[0];
                        headDemand.Status = status;
                        headDemand = v.myTELREVEXHelper.TELREVEX.telrevexEVW.BraraLinDemandeUpdateSQL(headDemand);
                        categoryName = headDemand.CategoryName;
                    }

                }

                //Envoyer mail de confirmation demande
                if (telrevexParams.var8 == 0)
                {
                    //Mail de confirmation à l'utilisateur (main)
                    if (demand.demandParentId == 0)
                    {
                        // With var8 set to 0, a head demand gets the creation confirmation sent
                        // again to its creator.
                        bool emailSent = await SendNewDemandConfirmationToCreator(v, demand);
                        if (!emailSent)
                        {
                            AjouteDebug("zenbetecDemandUpdate Warning: could not send confirmation email");
                        }
                    }
                    else if (headDemand != null)
                    {
                        // For an answer, var8 set to 0 sends the reply mails using the creator
                        // test, but only if the head demand was found and saved above.
                        bool isCreatorUpdating = v.telrevexUser.Compteur == headDemand.CreatedId;
                        if (isCreatorUpdating)
                        {
                            bool clientEmailSent = await SendReplyConfirmationToClient(v, headDemand, demand);
                            bool assigneeEmailSent = await SendClientReplyNotificationToAssignee(v, headDemand, demand);
                            if (!clientEmailSent || !assigneeEmailSent)
                            {
                                AjouteDebug("zenbetecDemandUpdate Warning: some emails could not be sent");
                            }
                        }
                        else
                        {
                            bool clientEmailSent = await SendManagerReplyNotificationToClient(v, headDemand, demand);
                            if (!clientEmailSent)
                            {
                                AjouteDebug("zenbetecDemandUpdate Warning: could not send notification to client");
                            }
                        }
                    }
                }

                // var8 set to 2 mails the assignee instead, and only for a head demand. Any other
                // var8 value sends nothing.
                if (telrevexParams.var8 == 2)
                {
                    //Mail to assignee
                    if (demand.demandParentId == 0)
                    {
                        bool emailSent = await SendNotificationToAssignee(v, demand);
                        if (!emailSent)
                        {
                            AjouteDebug("zenbetecDemandUpdate Warning: could not send confirmation email");
                        }
                    }
                }

                AjouteDebug("zenbetecDemandUpdate P5");
                // var1 echoes the id of the updated row, which is the same value passed in through
                // var2.
                telrevexParams.var1 = demand.compteur;
                telrevexParams.command1 = "OK";
                telrevexParams.command2 = updateCache("Demands");

            }
            catch (Exception e)
            {
                AjouteDebug("zenbetecDemandUpdate Exception error:" + e.Message.ToString());
                // The stack trace is logged as well as the message.
                AjouteDebug("zenbetecDemandUpdate Exception error:" + e.StackTrace.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;

        }

        //Import a zip file
        private TELREVEXAwesomiumParams importZipFile(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            // Inputs are command2 for the uploaded file name under Uploads and command1 for the
            // subfolder to extract into. On success, command2 is replaced by the web-relative
            // destination folder.
            try
            {
                AjouteDebug("importZipFile " + telrevexParams.command2);

                // Three specific account names are refused: one only when its right 41 is 0, the
                // other two whatever their rights.
                if ((v.telrevexUser.R.rights[41] == 0 && v.telrevexUser.Name.ToLower() == "client@demo.example") || v.telrevexUser.Name.ToLower() == "clientd@demo.example" ||
                    v.telrevexUser.Name.ToLower() == "clientj@demo.example")
                {
                    telrevexParams.command1 = "Error: not authorized";
                    return telrevexParams;
                }


                // The name is joined to the Uploads folder and passed through sanitizeFilename.
                // The result must still lie inside Uploads and must exist, and both failures
                // return the same message.
                string filename = mediasDir + "\\Uploads\\" + telrevexParams.command2;
                AjouteDebug("importExcelFile filename=" + filename);
                filename = sanitizeFilename(filename);
                if (!isInsideFolder(mediasDir + "\\Uploads", filename))
                {
                    telrevexParams.command1 = "Error: uploaded file problem";
                    return telrevexParams;
                }
                if (!System.IO.File.Exists(filename))
                {
                    telrevexParams.command1 = "Error: uploaded file problem";
                    return telrevexParams;
                }
                AjouteDebug("importZipFile File is existing");


                List<string> directoryNames = new List<string>();
                // directoryNames is passed in empty and joined with slashes afterwards, so its
                // entries after the call become the folder chain for this user.
                List<string> fullNames = getFullUserName(v, v.telrevexUser, directoryNames);
                string directoryName = String.Join("/", directoryNames);
                // command1 is read here as input and is only overwritten with the status at the
                // end.
                string subDirName = telrevexParams.command1;
                // For example, directoryNames {a, b} with command1 "x" gives "misc/html/a/b/x"
                // and, locally, mediasDir\misc\html\a\b\x.
                string destDir = "misc/html/" + directoryName + "/" + subDirName;

                string localDestDir = mediasDir + "\\" + destDir.Replace('/', '\\');
                localDestDir = sanitizeFilename(localDestDir);
                // Containment is checked against misc\html, so a subfolder value that
                // isInsideFolder rejects stops the import before anything is extracted.
                if (!isInsideFolder(mediasDir + "\\misc\\html", localDestDir))
                {
                    telrevexParams.command1 = "Error: bad datas";
                    return telrevexParams;
                }

                AjouteDebug("importZipFile destDir=" + destDir + " localDestDir=" + localDestDir);

                // extractZip's outcome is not checked here. An exception it throws ends in the
                // catch and returns "Error: bad datas".
                extractZip(v, filename, localDestDir);
                telrevexParams.command2 = destDir;


                telrevexParams.command1 = "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("importZipFile Exception error:" + e.Message.ToString());
                telrevexParams.command1 = "Error: bad datas";
            }

            return telrevexParams;

        }


        //Create a new technician
        private TELREVEXAwesomiumParams zenbetecTechniciensNew(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            // Inputs are var2 for the technician user id, var3 for the user level id, and command2
            // and command3 for the start and end dates. The new record id returns in var1.
            try
            {
                CultureInfo culture = new CultureInfo("fr-FR");
                int technicienId = telrevexParams.var2;
                int userLevelId = telrevexParams.var3;
                // Both dates are parsed before any check. A malformed date throws into the catch
                // and returns "Error: bad datas", even when the ids are also missing.
                DateTime startDt = DateTime.ParseExact(telrevexParams.command2, "dd/MM/yyyy", culture);
                DateTime endDt = DateTime.ParseExact(telrevexParams.command3, "dd/MM/yyyy", culture);


                if (technicienId == 0 || userLevelId == 0)
                {
                    telrevexParams.command1 = "Error: missing parameters";
                    return telrevexParams;
                }

                // The request stops here when the user level is the caller, when the caller's
                // right 41 is 0, or when the caller's Admin value is non-zero. In any of those
                // cases only the account with Compteur 5378 continues, and only when the
                // configured media URL contains the given host.
                if ((userLevelId == v.telrevexUser.Compteur || v.telrevexUser.R.rights[41] == 0) || v.telrevexUser.Admin != 0)
                {
                    configuration config = (configuration)System.Web.HttpContext.Current.Application["Configuration"];
                    string mediasURLLower = config.mediasURL.ToLower();
                    if (v.telrevexUser.Compteur != 5378 || mediasURLLower.Contains("partner-host.example") == false)
                    {
                        telrevexParams.command1 = "Error: not authorized";
                        return telrevexParams;
                    }
                    else
                    {
                        AjouteDebug("zenbetecTechniciensNew special account detected");
                    }
                }


                // Equal start and end dates are refused as well as reversed ones. Since both parse
                // to midnight, a record spans at least one day.
                if (startDt >= endDt)
                {
                    telrevexParams.command1 = "Error: bad dates2";
                    return telrevexParams;
                }

                TELREVEXUser technicien = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(technicienId);
                if (technicien == null)
                {
                    telrevexParams.command1 = "Error: not authorized1";
                    return telrevexParams;
                }
                // putArgument runs on each fetched user before verifieSiUserEstAccessible is
                // called on it.
                technicien.putArgument();
                TELREVEXUser userLevel = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(userLevelId);
                if (userLevel == null)
                {
                    telrevexParams.command1 = "Error: not authorized2";
                    return telrevexParams;
                }
                userLevel.putArgument();
                // The 5378 account skips the per-user access checks. Every other caller must be
                // able to access both the technician and the user level.
                if (v.telrevexUser.Compteur != 5378)
                {
                    if (verifieSiUserEstAccessible(v, technicien) == false)
                    {
                        telrevexParams.command1 = "Error: not authorized3";
                        return telrevexParams;
                    }
                    if (verifieSiUserEstAccessible(v, userLevel) == false)
                    {
                        telrevexParams.command1 = "Error: not authorized4";
                        return telrevexParams;
                    }
                }

                List<TELREVEXUser> userl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, false, 0, 0, "");
                // An empty company user list is reported as not authorized. The full names below
                // are looked up in this list.
                if (userl == null || userl.Count == 0)
                {
                    telrevexParams.command1 = "Error: not authorized5";
                    return telrevexParams;
                }

                //Get technician and assigned userlevel fullname


                EveryWhereTechnicien ewe = new EveryWhereTechnicien();
                ewe.TechnicienId = technicienId;
                // The full names are stored on the record alongside both ids, with an empty string
                // as the last argument.
                ewe.TechnicienFullName = getFullUserName2(v, technicien, userl, "");
                ewe.userLevelId = userLevelId;
                ewe.userLevelName = getFullUserName2(v, userLevel, userl, "");
                ewe.Created = DateTime.UtcNow;
                ewe.CreatedId = v.telrevexUser.Compteur;
                ewe.CreatedName = v.telrevexUser.Name;
                ewe.LastUpdated = DateTime.UtcNow;
                ewe.LastUpdatedId = v.telrevexUser.Compteur;
                ewe.LastUpdatedName = v.telrevexUser.Name;
                ewe.StartDate = startDt;
                ewe.EndDate = endDt;

                // A null return from the insert is the only failure signal; otherwise the saved
                // record's compteur is returned.
                ewe = v.myTELREVEXHelper.TELREVEX.telrevexEVW.EveryWhereTechnicienAddSQL(ewe);
                if (ewe == null)
                {
                    telrevexParams.command1 = "Error: cannot create EveryWhereTechnicien";
                    return telrevexParams;
                }

                AjouteDebug("zenbetecTechniciensNew res=" + SerializeObject(ewe));
                telrevexParams.var1 = ewe.compteur;
                telrevexParams.command1 = "OK";

            }
            catch (Exception e)
            {
                AjouteDebug("zenbetecTechniciensNew Exception error:" + e.Message.ToString());
                telrevexParams.command1 = "Error: bad datas";
            }

            return telrevexParams;

        }

        //delete a  technician
        private TELREVEXAwesomiumParams zenbetecTechniciensDelete(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            // Ids are collected from var4 and from a comma-separated list in command1. Each
            // matching technician record that the caller may access is then deleted.
            try
            {
                CultureInfo culture = new CultureInfo("fr-FR");
                int technicienId = telrevexParams.var4; //only one technician
                List<int> technicienIDList = new List<int>();
                if (technicienId != 0)
                    technicienIDList.Add(technicienId);
                if (telrevexParams.command1 != null && telrevexParams.command1 != "")
                {
                    // For example, var4 of 4 with command1 "7,0,9" gives the list 4, 7, 9, with
                    // zero and negative ids dropped. An empty entry or non-number such as "7,,9"
                    // makes int.Parse throw, so nothing is deleted and the exception status is
                    // returned. An id given twice is processed twice.
                    List<string> strTIDlist = telrevexParams.command1.Split(',').ToList();
                    if (strTIDlist != null && strTIDlist.Count > 0)
                    {
                        for (int i = 0; i < strTIDlist.Count; i++)
                        {
                            int id = int.Parse(strTIDlist[i]);
                            if (id > 0)
                            {
                                technicienIDList.Add(id);
                            }
                        }
                    }
                }

                if (technicienIDList.Count == 0)
                {
                    telrevexParams.command1 = "Error: missing parameters";
                    return telrevexParams;
                }

                // This gate has no user-level condition. A right 41 of 0 or a non-zero Admin value
                // stops the call, unless the caller is the 5378 account and the media URL matches.
                if (v.telrevexUser.R.rights[41] == 0 || v.telrevexUser.Admin != 0)
                {
                    configuration config = (configuration)System.Web.HttpContext.Current.Application["Configuration"];
                    string mediasURLLower = config.mediasURL.ToLower();
                    if (v.telrevexUser.Compteur != 5378 || mediasURLLower.Contains("partner-host.example") == false)
                    {
                        telrevexParams.command1 = "Error: not authorized";
                        return telrevexParams;
                    }
                    else
                    {
                        AjouteDebug("zenbetecTechniciensDelete special account detected");
                    }
                }

                AjouteDebug("zenbetecTechniciensDelete count=" + technicienIDList.Count);
                for (int i = 0; i < technicienIDList.Count; i++)
                {
                    technicienId = technicienIDList[i];
                    AjouteDebug("zenbetecTechniciensDelete id=" + technicienId);
                    // Each id is used as the record's own id, both to fetch the record and to
                    // delete it. An id that does not yield exactly one record is logged and
                    // skipped.
                    List<EveryWhereTechnicien> ewel = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getEveryWhereTechnicienSQL(technicienId, "", 3);
                    if (ewel != null && ewel.Count == 1)
                    {
                        // Other callers must be able to access both the record's technician and
                        // its user level. Failing either check skips only that id, and the loop
                        // goes on.
                        if (v.telrevexUser.Compteur != 5378)
                        {
                            TELREVEXUser technicien = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(ewel[0].TechnicienId);
                            TELREVEXUser userLevel = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(ewel[0].userLevelId);
                            if (technicien == null || userLevel == null)
                            {
                                AjouteDebug("zenbetecTechniciensDelete not authorized id=" + technicienId);
                                continue;
                            }
                            technicien.putArgument();
                            userLevel.putArgument();
                            if (verifieSiUserEstAccessible(v, technicien) == false || verifieSiUserEstAccessible(v, userLevel) == false)
                            {
                                AjouteDebug("zenbetecTechniciensDelete not authorized id=" + technicienId);
                                continue;
                            }
                        }
                        // The delete call's result is not checked.
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.EveryWhereTechnicienDeleteSQL(technicienId);
                    }
                    else
                    {
                        AjouteDebug("zenbetecTechniciensDelete cannot get etl");
                    }
                }

                // OK is returned even when some or all ids were skipped, so the status does not
                // show which records were removed.
                telrevexParams.command1 = "OK";

            }
            catch (Exception e)
            {
                AjouteDebug("zenbetecTechniciensDelete Exception error:" + e.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;

        }

        //Update technician
        private TELREVEXAwesomiumParams zenbetecTechniciensUpdate(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            // Inputs are the same as for creation, plus var4 for the id of the record to change.
            // The Created fields are kept, and only the last-update fields are refreshed.
            try
            {
                CultureInfo culture = new CultureInfo("fr-FR");
                int eweId = telrevexParams.var4;
                int technicienId = telrevexParams.var2;
                int userLevelId = telrevexParams.var3;
                // As in creation, a malformed date throws before any check and comes back as
                // "Error: bad datas".
                DateTime startDt = DateTime.ParseExact(telrevexParams.command2, "dd/MM/yyyy", culture);
                DateTime endDt = DateTime.ParseExact(telrevexParams.command3, "dd/MM/yyyy", culture);


                if (technicienId == 0 || userLevelId == 0)
                {
                    telrevexParams.command1 = "Error: missing parameters";
                    return telrevexParams;
                }

                // This is the same gate as in creation, with a zero record id added as a further
                // stopping condition.
                if ((userLevelId == v.telrevexUser.Compteur || v.telrevexUser.R.rights[41] == 0 || v.telrevexUser.Admin != 0) || eweId == 0)
                {
                    configuration config = (configuration)System.Web.HttpContext.Current.Application["Configuration"];
                    string mediasURLLower = config.mediasURL.ToLower();
                    if (v.telrevexUser.Compteur != 5378 || mediasURLLower.Contains("partner-host.example") == false)
                    {
                        telrevexParams.command1 = "Error: not authorized";
                        return telrevexParams;
                    }
                    else
                    {
                        AjouteDebug("zenbetecTechniciensUpdate special account detected");
                    }
                }


                // Equal or reversed dates are refused, just as when creating a record.
                if (startDt >= endDt)
                {
                    telrevexParams.command1 = "Error: bad dates2";
                    return telrevexParams;
                }

                TELREVEXUser technicien = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(technicienId);
                if (technicien == null)
                {
                    telrevexParams.command1 = "Error: not authorized1";
                    return telrevexParams;
                }
                technicien.putArgument();
                TELREVEXUser userLevel = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(userLevelId);
                if (userLevel == null)
                {
                    telrevexParams.command1 = "Error: not authorized2";
                    return telrevexParams;
                }
                userLevel.putArgument();
                // The 5378 account again skips both access checks.
                if (v.telrevexUser.Compteur != 5378)
                {
                    if (verifieSiUserEstAccessible(v, technicien) == false)
                    {
                        telrevexParams.command1 = "Error: not authorized3";
                        return telrevexParams;
                    }
                    if (verifieSiUserEstAccessible(v, userLevel) == false)
                    {
                        telrevexParams.command1 = "Error: not authorized4";
                        return telrevexParams;
                    }
                }

                // The record is fetched only after both users pass their checks. Anything other
                // than exactly one record returns nothing found.
                List<EveryWhereTechnicien> ewel = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getEveryWhereTechnicienSQL(eweId, "", 3);
                if (ewel == null || ewel.Count != 1)
                {
                    telrevexParams.command1 = "Error: nothing found";
                    return telrevexParams;
                }

                List<TELREVEXUser> userl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, false, 0, 0, "");
                if (userl == null || userl.Count == 0)
                {
                    telrevexParams.command1 = "Error: not authorized5";
                    return telrevexParams;
                }

                //Update technician
                EveryWhereTechnicien ewe = ewel[0];
                // Both the technician and the user level can be reassigned on an existing record.
                // Their stored full names are rebuilt from the current user list.
                ewe.TechnicienId = technicienId;
                ewe.TechnicienFullName = getFullUserName2(v, technicien, userl, "");
                ewe.userLevelId = userLevelId;
                ewe.userLevelName = getFullUserName2(v, userLevel, userl, "");
                ewe.LastUpdated = DateTime.UtcNow;
                ewe.LastUpdatedId = v.telrevexUser.Compteur;
                ewe.LastUpdatedName = v.telrevexUser.Name;
                ewe.StartDate = startDt;
                ewe.EndDate = endDt;

                // A null return from the update is the only failure signal checked.
                ewe = v.myTELREVEXHelper.TELREVEX.telrevexEVW.EveryWhereTechnicienUpdateSQL(ewe);
                if (ewe == null)
                {
                    telrevexParams.command1 = "Error: cannot update demand";
                    return telrevexParams;
                }

                AjouteDebug("zenbetecTechniciensUpdate res=" + SerializeObject(ewe));
                // var1 returns the saved record's compteur, which matches the var4 sent in.
                telrevexParams.var1 = ewe.compteur;
                telrevexParams.command1 = "OK";

            }
            catch (Exception e)
            {
                AjouteDebug("zenbetecTechniciensUpdate Exception error:" + e.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }

            return telrevexParams;

        }




    }


}
