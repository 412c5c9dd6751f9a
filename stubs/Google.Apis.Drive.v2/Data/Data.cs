// Stand-in for the Google Drive v2 client: the data classes, with the fields the project uses.
using System;
using System.Collections.Generic;

namespace Google.Apis.Drive.v2.Data
{
    public class File
    {
        public virtual string Id { get; set; }
        public virtual string Kind { get; set; }
        public virtual string Title { get; set; }
        public virtual string MimeType { get; set; }
        public virtual string OriginalFilename { get; set; }
        public virtual DateTime? ModifiedDate { get; set; }
        public virtual string DownloadUrl { get; set; }
    }

    public class FileList
    {
        public virtual IList<File> Items { get; set; }
        public virtual string NextPageToken { get; set; }
    }

    public class About
    {
        public virtual User User { get; set; }
    }

    public class User
    {
        public virtual string EmailAddress { get; set; }
    }

    public class Channel
    {
        public virtual string Id { get; set; }
        public virtual string Type { get; set; }
        public virtual string Address { get; set; }
        public virtual IDictionary<string, string> Params__ { get; set; }
    }
}
