namespace NorraRia.Datas.Common.Services.Interfaces
{
    // the container configuration's members (SybeVik's ContainerConfigViewModel)
    public partial interface IRecordSetCacheService
    {
        Task<int> CreateTemporaryRecordSetAsync(string sourceUrl, string? sourceType, int? updateFrequency);
        /// <summary>
        /// Nullable result, so callers must check it; CreateTemporaryRecordSetAsync returns a plain
        /// int.
        /// </summary>
        Task<int?> GetExistingRecordSetIdAsync(string sourceUrl);
        Task<string?> GetRecordSetDataAsync(int recordSetId, string format);
        Task MarkRecordSetAsPermanentAsync(int recordSetId);
        Task<bool> UpdateRecordSetTitleAsync(int recordSetId, string? title);
    }
}
