namespace NorraRia.Datas.Common.Services.Interfaces
{
    public interface IRecordSetCacheService
    {
        Task CleanupTemporaryRecordSetsAsync();
    }
}
