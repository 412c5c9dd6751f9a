using NorraRia.Models.Recordset;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Administration of the RecordSets: a RecordSet (by its Hash) fetched again from its source now.
    /// </summary>
    public interface IRecordSetAdministrationService
    {
        Task<RecordSetUpdateResult> ForceRecordsetUpdate(string hash);
    }
}
