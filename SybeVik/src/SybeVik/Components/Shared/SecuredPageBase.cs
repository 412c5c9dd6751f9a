using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Utilities;
using NorraRia.Datas.Databases.Users.Interfaces;
using NorraRia.Models.Users;
using SybeVik.Services;

namespace SybeVik.Components.Shared
{
    /// <summary>
    /// Base of the admin pages: loads the signed-in user (NorraRia's users, by the id the sign-in
    /// keeps in the cookie), refuses a page that needs a master admin to anyone else, then runs the page's
    /// own initialisation.
    /// </summary>
    public abstract class SecuredPageBase : ComponentBase
    {
        [Inject] protected AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;
        [Inject] protected ITVTUserRepository UserRepository { get; set; } = default!;
        [Inject] protected ILoggerFactory LoggerFactory { get; set; } = default!;
        [Inject] protected NavigationManager NavigationManager { get; set; } = default!;
        [Inject] protected AdminSecurityService SecurityService { get; set; } = default!;
        [Inject] protected ILocalizationService LocalizationService { get; set; } = default!;

        protected ILogger Logger { get; private set; } = default!;
        protected TVTUser CurrentUser { get; private set; }
        protected bool IsAuthorized { get; private set; }

        /// <summary>
        /// Pages require a master admin unless they override this to false; even then, the user
        /// must still be found.
        /// </summary>
        protected virtual bool RequireMasterAdmin => true;
        protected abstract string PageName { get; }

        protected override async Task OnInitializedAsync()
        {
            Logger = LoggerFactory.CreateLogger(GetType());
            var state = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            // The name is taken only from an authenticated identity and is used only in the log.
            var email = state.User.Identity?.IsAuthenticated == true ? state.User.Identity.Name : null;
            if (!string.IsNullOrEmpty(email))
            {
                // The user is looked up by the NameIdentifier claim; a missing or non-numeric
                // claim leaves CurrentUser null, which leads to a denial.
                CurrentUser = int.TryParse(state.User.FindFirst(ClaimTypes.NameIdentifier)?.Value, out int id) ? await UserRepository.GetUserByIdAsync(id) : null;
            }
            // Master admin is bit 2 of the user's flag, as read by BitUtils.getBitFromValue.
            if (CurrentUser == null || (RequireMasterAdmin && !BitUtils.getBitFromValue(CurrentUser.flag, 2)))
            {
                Logger.LogWarning($"[{PageName}] Accès refusé - {email}");
                // The audit entry needs a user, so an anonymous denial appears only in the log.
                if (CurrentUser != null)
                {
                    SecurityService.LogAdminAccess(CurrentUser, "DENIED:" + PageName);
                }
                // forceLoad makes a full page load; the return keeps OnInitializedAuthorizedAsync
                // from ever running for a denied user.
                NavigationManager.NavigateTo("account/login", forceLoad: true);
                return;
            }
            // Set only after both checks have passed.
            IsAuthorized = true;
            SecurityService.LogAdminAccess(CurrentUser, PageName);
            await OnInitializedAuthorizedAsync();
        }

        /// <summary>
        /// The page's own initialisation, for an authorised user only.
        /// </summary>
        protected virtual Task OnInitializedAuthorizedAsync()
        {
            return Task.CompletedTask;
        }
    }
}
