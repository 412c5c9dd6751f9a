/*
 * Blazor modal logic that auto-fills a deployment ring with generated devices. When the modal is
 * shown, OnParametersSet resets the fill settings to defaults that depend on the ring.
 * GenerateAndApply sends the view model's schedule path, device type and discovered families to
 * the ring service, passes a non-empty result to the parent through OnDevicesGenerated, then
 * closes through the two-way Show binding.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using SybeVik.ViewModels;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.Deployments;
using NorraRia.Datas.Databases.Deployments.Models;

namespace SybeVik.Components.Deployments.Modals;

public partial class RingAutoFillModal
{
    [Parameter] public bool Show { get; set; }
    [Parameter] public EventCallback<bool> ShowChanged { get; set; }
    [Parameter] public DeploymentConfigViewModel ViewModel { get; set; } = default!;
    /// <summary>
    /// Only the exact value "RING0" selects ring 0; any other value is treated as ring 1 here and
    /// in the target defaults.
    /// </summary>
    [Parameter] public string RingName { get; set; } = "RING0";
    [Parameter] public EventCallback<List<DeviceSelectionDto>> OnDevicesGenerated { get; set; }

    [Inject] private ILocalizationService LocalizationService { get; set; } = default!;
    [Inject] private ILogger<RingAutoFillModal> Logger { get; set; } = default!;
    [Inject] private IDeploymentRingService RingService { get; set; } = default!;

    /// <summary>
    /// The value 50 holds only until OnParametersSet runs with Show true.
    /// </summary>
    private AutoFillConfigDto config = new() { TargetCount = 50 };
    private bool isGenerating;
    private string errorMessage = "";

    /// <summary>Nombre de devices actuel dans le ring cible</summary>
    private int CurrentDeviceCount => RingName == "RING0"
        ? ViewModel.Ring0Devices.Count
        : ViewModel.Ring1Devices.Count;

    protected override void OnParametersSet()
    {
        // This runs on every parameter update while Show is true, not only when the modal opens,
        // so config goes back to these defaults each time.
        if (Show)
        {
            config = new AutoFillConfigDto
            {
                TargetCount = RingName == "RING0" ? 100 : 500,
                Strategy = "Balanced",
                BalanceByEnseigne = true,
                BalanceByMagasin = false,
                MinDevicesPerFamily = 2
            };
            errorMessage = "";
        }
    }

    private async Task GenerateAndApply()
    {
        try
        {
            isGenerating = true;
            errorMessage = "";
            // Rendering before the await lets the busy state show during generation.
            StateHasChanged();

            Logger.LogInformation("[AutoFill] Generating {Count} devices with strategy {Strategy} for {Ring}",
                config.TargetCount, config.Strategy, RingName);

            var devices = await RingService.GenerateAutoFillAsync(
                ViewModel.ScheduleLevelPath,
                ViewModel.DeviceType,
                config,
                ViewModel.DiscoveredFamilies);

            if (devices == null || !devices.Any())
            {
                errorMessage = LocalizationService.GetString("Deployment.AutoFillModal.NoDevicesFound");
                // The return still passes through finally, which rerenders so the message appears,
                // and the modal stays open.
                return;
            }

            Logger.LogInformation("[AutoFill] Generated {Count} devices for {Ring}", devices.Count, RingName);

            // If the parent callback throws, the catch shows the error and the modal does not
            // close.
            await OnDevicesGenerated.InvokeAsync(devices);
            await CloseModal();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "[AutoFill] Error generating devices for {Ring}", RingName);
            // The localized prefix is followed by the raw exception text.
            errorMessage = LocalizationService.GetString("Deployment.AutoFillModal.ErrorPrefix") + " " + ex.Message;
        }
        finally
        {
            isGenerating = false;
            StateHasChanged();
        }
    }

    private async Task CloseModal()
    {
        Show = false;
        await ShowChanged.InvokeAsync(false);
    }
}
