// Stand-in for the Google Admin SDK Directory client: group membership read from a local folder.
// Folder: $TVT_CALENDAR_DIR/directory (TVT_CALENDAR_DIR defaults to <temp>/tvt-calendars); one file per
// group, named by the group's key (its e-mail), holding one member e-mail a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Services;

namespace Google.Apis.Admin.Directory.directory_v1
{
    public class DirectoryService : BaseClientService
    {
        public DirectoryService(Initializer initializer) : base(initializer)
        {
            Members = new MembersResource();
        }

        public override string Name => "admin";
        public override string BaseUri => "https://admin.googleapis.com/";
        public override string BasePath => "";
        public override string BatchUri => "https://admin.googleapis.com/batch/admin/directory_v1";
        public override string BatchPath => "batch/admin/directory_v1";
        public override IList<string> Features => new string[0];

        public class Scope
        {
            public static string AdminDirectoryGroupMemberReadonly = "https://www.googleapis.com/auth/admin.directory.group.member.readonly";
        }

        public virtual MembersResource Members { get; }
    }

    public class MembersResource
    {
        public virtual HasMemberRequest HasMember(string groupKey, string memberKey)
        {
            return new HasMemberRequest(groupKey, memberKey);
        }

        public class HasMemberRequest
        {
            private readonly string groupKey, memberKey;

            public HasMemberRequest(string groupKey, string memberKey)
            {
                this.groupKey = groupKey;
                this.memberKey = memberKey;
            }

            public MembersHasMember Execute()
            {
                string d = Environment.GetEnvironmentVariable("TVT_CALENDAR_DIR");
                if (string.IsNullOrEmpty(d)) d = Path.Combine(Path.GetTempPath(), "tvt-calendars");
                string name = groupKey ?? "";
                foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
                string f = Path.Combine(d, "directory", name);
                if (groupKey == null || !File.Exists(f))
                    throw new GoogleApiException("admin", "Not Found: group " + groupKey) { HttpStatusCode = System.Net.HttpStatusCode.NotFound };
                // Only lines in this group's own file count, so membership through a nested group
                // is never found, unlike the Directory API, which also reports nested membership.
                bool member = File.ReadAllLines(f).Any(l => string.Equals(l.Trim(), memberKey, StringComparison.OrdinalIgnoreCase));
                return new MembersHasMember { IsMember = member };
            }
        }
    }
}
