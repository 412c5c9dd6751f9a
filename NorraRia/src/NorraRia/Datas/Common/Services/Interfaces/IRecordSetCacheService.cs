namespace NorraRia.Datas.Common.Services.Interfaces
{
    public partial interface IRecordSetCacheService
    {
        /// <summary>
        /// The preview members are declared in the other part of this partial interface.
        /// </summary>
        Task CleanupTemporaryRecordSetsAsync();
    }
}
