namespace NorraRia.Datas.Common.Services
{
    /// <summary>
    /// Checks of the URLs, media types, sizes and file names of downloads (SecurityValidator).
    /// </summary>
    public interface ISecurityValidator
    {
        bool IsUrlSafe(string url);
        bool IsMediaTypeSafe(string contentType);
        bool IsFileSizeSafe(long size);
        string SanitizeFileName(string fileName);
        ValidationResult ValidateRssUrl(string url);
        ValidationResult ValidateMediaUrl(string url);
        bool IsExtensionBlocked(string fileName);
    }

    /// <summary>
    /// Result of a check: valid or not, the reason and what was seen.
    /// </summary>
    public class ValidationResult
    {
        public bool IsValid { get; set; }
        public string? ErrorMessage { get; set; }
        public Dictionary<string, object>? Details { get; set; }
    }

    public static class ValidationResultExtensions
    {
        public static ValidationResult Success()
        {
            return new ValidationResult { IsValid = true };
        }

        public static ValidationResult Failure(string errorMessage, Dictionary<string, object>? details)
        {
            return new ValidationResult { IsValid = false, ErrorMessage = errorMessage, Details = details };
        }
    }
}
