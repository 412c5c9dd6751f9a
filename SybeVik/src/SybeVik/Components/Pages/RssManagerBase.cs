using Microsoft.Extensions.Logging;
using SybeVik.Components.Shared;
using NorraRia.Datas.Common.Utilities;

namespace SybeVik.Components.Pages
{
  /// <summary>
  /// Page base that replaces the master-admin requirement with its own RSS rights check, run before
  /// the base initialization.
  /// </summary>
  public abstract class RssManagerBase : SecuredPageBase
  {
    // Pas d'exigence MasterAdmin : on garde une validation personnalisée.
    protected override bool RequireMasterAdmin => false;
    protected override string PageName => "RssManager";

    /// <summary>
    /// Override pour ajouter la validation personnalisée RSS.
    /// </summary>
    protected override async Task OnInitializedAuthorizedAsync()
    {
      // Validation personnalisée des droits RSS
      bool isAuthorizedForRssManager = await IsUserAuthorizedForRssManager(CurrentUser);

      if (!isAuthorizedForRssManager)
      {
        Logger.LogWarning($"[RssManager] Utilisateur {CurrentUser.email} (ID:{CurrentUser.Compteur}) non autorisé - validation personnalisée échouée");
        SecurityService.LogAdminAccess(CurrentUser, "DENIED:RssManager");
        NavigationManager.NavigateTo("unauthorized", forceLoad: false);
        // Returning here keeps the base initialization from running for a refused user.
        return;
      }

      Logger.LogInformation($"[RssManager] Utilisateur {CurrentUser.email} (ID:{CurrentUser.Compteur}) autorisé - validation personnalisée OK");
      // Reached only when the custom check passes.
      await base.OnInitializedAuthorizedAsync();
    }

    /// <summary>
    /// Validation personnalisée des droits d'accès RSS Manager
    /// </summary>
    private async Task<bool> IsUserAuthorizedForRssManager(NorraRia.Models.Users.TVTUser user)
    {
      // Master Admin peut toujours accéder
      if (BitUtils.getBitFromValue(user.flag, 2))
      {
        Logger.LogInformation($"[RssManager] Accès autorisé (Master Admin) - {user.email}");
        return await Task.FromResult(true);
      }

      // Vérifier les droits d'accès RSS dans les rights arrays
      if (user.R.rights[41] != 0) // Site Admin
      {
        Logger.LogInformation($"[RssManager] Accès autorisé (Site Admin) - {user.email}");
        return await Task.FromResult(true);
      }

      // The admin checks come first, so master and site admins pass even without web access or
      // with a read-only type.
      bool hasWebAccess = BitUtils.getBitFromValue(user.webAccessRights, 1);
      if (!hasWebAccess)
      {
        Logger.LogWarning($"[RssManager] Accès refusé (webAccessRights invalide) - {user.email}");
        return false;
      }

      // Bloquer les accès en lecture seule (compte type 4 ou 5)
      int accountType = user.webAccessval1 & 0b00001111;
      // Only the low four bits hold the account type, so a webAccessval1 of 0x24 gives 4 and is
      // refused.
      if (accountType == 4 || accountType == 5)
      {
        Logger.LogWarning($"[RssManager] Accès refusé (compte en lecture seule, type={accountType}) - {user.email}");
        return false;
      }

      Logger.LogInformation($"[RssManager] Accès autorisé (validation standard) - {user.email}");
      return await Task.FromResult(true);
    }
  }
}
