using NorraRia.Models.Archive;

namespace NorraRia.Datas.Common.Services.Archive
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface IArchivedFilesService
    {
        /// <summary>
        /// Detection and archiving each take the referenced media ids; pass the same set to both so
        /// the written report matches what was archived.
        /// </summary>
        Task<ArchiveResult> ArchiveUnusedFilesAsync( HashSet<int> referencedMediaIds, CancellationToken cancellationToken = default);
        Task<List<MediaCleanupCandidate>> DetectCandidatesAsync( HashSet<int> referencedMediaIds, CancellationToken cancellationToken = default);
        Task<MediaCleanupConfig?> LoadConfigAsync();
        Task WriteReportAsync(ArchiveResult result, List<MediaCleanupCandidate> candidates);
        string GetNomCloud();
    }
}
