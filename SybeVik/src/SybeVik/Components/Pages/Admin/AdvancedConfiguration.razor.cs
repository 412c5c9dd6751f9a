using Microsoft.AspNetCore.Authorization;
using SybeVik.Components.Shared;

namespace SybeVik.Components.Pages.Admin
{

    [Authorize(Policy = "BlazorOnly")]
    public partial class AdvancedConfiguration : AdminDashboardBase
    {

    }
}
