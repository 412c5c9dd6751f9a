// Stand-in for the Google Admin SDK Directory client: the answer of members.hasMember.
namespace Google.Apis.Admin.Directory.directory_v1.Data
{
    public class MembersHasMember
    {
        public virtual bool? IsMember { get; set; }
    }
}
