/*
 * Data shapes for the electronic shelf label cloud: its settings, and one class each for the
 * companies, gateways, labels and label history tables. SolumTokenStatus holds the token state
 * that the task reports. The classes hold values only. Gateways and labels carry a CompanyCompteur
 * and labels an optional GatewayCompteur, integers alongside each row's own Compteur.
 */
namespace NorraRia.Models.Solum
{
    /// <summary>
    /// Settings of the ESL cloud (section "Solum" of appsettings.json): the API's base URL, its
    /// bearer token and the image sizes of label models.
    /// </summary>
    public class SolumConfiguration
    {
        /// <summary>
        /// Empty by default, so when no values are bound the URL and token are empty strings rather
        /// than null.
        /// </summary>
        public string BaseUrl { get; set; } = "";
        public string AccessToken { get; set; } = "";
        /// <summary>
        /// One entry per label ModelType with its width and height; the list starts empty, not
        /// null.
        /// </summary>
        public List<SolumModelResolution> ModelResolutions { get; set; } = new List<SolumModelResolution>();
    }

    public class SolumModelResolution
    {
        public string ModelType { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// A company/store of the ESL cloud (table SolumCompanies).
    /// </summary>
    public class SolumCompanyModel
    {
        public int Compteur { get; set; }
        /// <summary>
        /// Company and store codes default to string.Empty, so a new instance never holds null
        /// there, unlike the nullable names.
        /// </summary>
        public string CompanyCode { get; set; } = string.Empty;
        public string StoreCode { get; set; } = string.Empty;
        public string? CompanyName { get; set; }
        public string? StoreName { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? LastSyncAt { get; set; }
    }

    /// <summary>
    /// A gateway of a store (table SolumGateways).
    /// </summary>
    public class SolumGatewayModel
    {
        public int Compteur { get; set; }
        public string GatewayCode { get; set; } = string.Empty;
        /// <summary>
        /// This is not nullable, so every gateway carries a company reference, while a label's
        /// GatewayCompteur may be null.
        /// </summary>
        public int CompanyCompteur { get; set; }
        public string? GatewayName { get; set; }
        public string? IpAddress { get; set; }
        public bool IsOnline { get; set; }
        public DateTime? LastSeenAt { get; set; }
        public DateTime? LastConnectionDate { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// An electronic shelf label as the cloud lists it (table SolumLabels).
    /// </summary>
    public class SolumLabelModel
    {
        public int Compteur { get; set; }
        /// <summary>
        /// ISolumLabelRepository looks labels up by this code. It also compares this code against
        /// the given code list when deleting a company's labels that are missing from that list.
        /// </summary>
        public string LabelCode { get; set; } = string.Empty;
        public int CompanyCompteur { get; set; }
        public int? GatewayCompteur { get; set; }
        public string? LabelName { get; set; }
        public string? ModelType { get; set; }
        public string? FirmwareVersion { get; set; }
        /// <summary>
        /// These sizes are nullable, unlike MaxPages, so an unknown size stays apart from zero.
        /// </summary>
        public int? ImageWidth { get; set; }
        public int? ImageHeight { get; set; }
        public bool IsColor { get; set; }
        public string? ColorDepth { get; set; }
        public int MaxPages { get; set; }
        public bool SupportsDithering { get; set; }
        public bool NetworkStatus { get; set; }
        public string? UpdateStatus { get; set; }
        public string? Battery { get; set; }
        public string? BatteryLevel { get; set; }
        public string? Signal { get; set; }
        public int? DataChannelRssi { get; set; }
        public int? Temperature { get; set; }
        public DateTime? LastResponseTime { get; set; }
        public string? ArticleId { get; set; }
        public string? ArticleName { get; set; }
        public string? TemplateName { get; set; }
        public string? Floor { get; set; }
        public string? ShelfId { get; set; }
        public int? ShelfFloor { get; set; }
        public int? DisplayOrder { get; set; }
        public bool IsRailTag { get; set; }
        public bool IsWifiTag { get; set; }
        public string? Ssid { get; set; }
        public string? AdditionalBattery { get; set; }
        public string? AdditionalBatteryLevel { get; set; }
        public string? ErrorStatus { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? LastSyncAt { get; set; }
    }

    /// <summary>
    /// One operation on a label (table SolumLabelHistory).
    /// </summary>
    public class SolumLabelHistoryModel
    {
        public int Id { get; set; }
        public string LabelCode { get; set; } = string.Empty;
        public DateTime OperationDate { get; set; }
        /// <summary>
        /// SolumOperationType declares no members, so each stored int is cast as it is and reads
        /// back only as its number; the default is 0.
        /// </summary>
        public SolumOperationType OperationType { get; set; }
        public string? UserEmail { get; set; }
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
        public string? CurrentImagePath { get; set; }
        public string? NextImagePath { get; set; }
        public DateTime? ScheduleStartTime { get; set; }
        public DateTime? ScheduleEndTime { get; set; }
        public string? CustomBatchId { get; set; }
        public string? DetailedLogs { get; set; }
        public int? ExecutionTimeMs { get; set; }
    }

    /// <summary>
    /// Stored as an int (SolumLabelHistory.OperationType); no caller names a value.
    /// </summary>
    public enum SolumOperationType
    {
    }

    /// <summary>
    /// The cloud token's state as the Solum task reports it ("OK" when usable).
    /// </summary>
    public class SolumTokenStatus
    {
        public string Status { get; set; } = "";
        public string? ErrorMessage { get; set; }
        public DateTime? ExpiresAt { get; set; }
        /// <summary>
        /// A double, so it keeps fractions of a minute, next to the absolute ExpiresAt.
        /// </summary>
        public double? MinutesUntilExpiration { get; set; }
        public string? HealthIndicator { get; set; }
        public DateTime? LastRefreshAt { get; set; }
    }
}
