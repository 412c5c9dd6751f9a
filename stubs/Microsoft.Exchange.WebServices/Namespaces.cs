// Stand-in for the Exchange Web Services managed API: namespaces that callers name in using directives
// without calling any of their members.
namespace Microsoft.Exchange.WebServices
{
    internal class Namespace
    {
    }
}

namespace Microsoft.Exchange.WebServices.Auth
{
    internal class Namespace
    {
    }
}
