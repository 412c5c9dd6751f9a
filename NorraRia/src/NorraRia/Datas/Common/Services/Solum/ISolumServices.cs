using NorraRia.Models.Solum;

namespace NorraRia.Datas.Common.Services.Solum;

/// <summary>
/// Label synchronisation from the ESL cloud (SolumSyncService).
/// </summary>
public interface ISolumSyncService
{
    bool ShouldSync();
    Task<int> ForceSyncAsync(string companyCode, string storeCode);
    Task<int> SyncLabelsAsync(string companyCode, string storeCode);
}

/// <summary>
/// The ESL cloud's token and label images, as the Solum task calls them. Nothing in the repository
/// implements it (the cloud's token and image protocol is not written anywhere), so it is not registered.
/// </summary>
public interface ISolumEslService
{
    Task<SolumTokenStatus> GetTokenStatusAsync();
    Task CheckAndRefreshTokenIfNeededAsync(bool forceRefresh);
    Task<int> CheckAndUpdateImagesAsync(string companyCode, string storeCode, object metrics);
}

/// <summary>
/// Metrics of the Solum task's runs; not implemented in the repository either.
/// </summary>
public interface ISolumMetricsService
{
    object StartExecution(int? executionId);
    Task CompleteExecutionAsync(object metrics, SolumTokenStatus status);
}
