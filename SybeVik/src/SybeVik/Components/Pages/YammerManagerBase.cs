/*
 * Base for the YammerManager page, secured by SecuredPageBase without requiring master admin.
 */
using SybeVik.Components.Shared;

namespace SybeVik.Components.Pages
{
  public abstract class YammerManagerBase : SecuredPageBase
  {
    /// <summary>
    /// Unlike RssManagerBase, adds no custom access check of its own.
    /// </summary>
    protected override bool RequireMasterAdmin => false;
    protected override string PageName => "YammerManager";
  }
}
