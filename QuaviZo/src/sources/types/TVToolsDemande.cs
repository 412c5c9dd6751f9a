using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsDemande
    {
        public int AssigneeId;
        public string AssigneeName = "";
        public int AuthorId;
        public string AuthorName = "";
        public int CategoryId;
        public string CategoryName = "";
        public string ContentForFrontEnd = "";
        public DateTime Created;
        public int CreatedId;
        public string CreatedName = "";
        public string Extra = "";
        public DateTime LastUpdated;
        public int LastUpdatedId;
        public string LastUpdatedName = "";
        public int Priority;
        public int Status;
        public string StoreName = "";
        public int TicketID;
        public string Title = "";
        public int compteur;
        public int demandParentId;
        public int userLevelId;
        public DateTime StartDate;          // the period asked for in a search
        public DateTime EndDate;
        public int totalCount;              // rows of the whole search, on the first item of a page
    }
}
