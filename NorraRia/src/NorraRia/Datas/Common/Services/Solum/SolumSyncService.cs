/*
 * Pulls the label list for one company and store pair from a remote HTTP API and mirrors it into
 * the local label, company and gateway repositories. SyncLabelsAsync drives a run in order: it
 * finds or creates the company row, then fetches and deserializes the labels. For each label it
 * finds or creates the named gateway and then inserts or updates the label, and at the end it
 * deletes that company's stored labels whose codes were not returned. ParseModelType derives image
 * size and colour depth from the model type string, trying configuration first and a built-in
 * pattern table second. One in-memory timestamp, shared by every company and store this instance
 * syncs, is set after a run and read by ShouldSync so callers can space runs at least 15 minutes
 * apart.
 */
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Options;
using NorraRia.Datas.Databases.Solum.Interfaces;
using NorraRia.Models.Solum;

namespace NorraRia.Datas.Common.Services.Solum;

/// <summary>
/// Service de synchronisation des ESL depuis l'API Solum LINK
/// </summary>
public class SolumSyncService : ISolumSyncService
{
    /// <summary>
    /// Requests use absolute URLs built from configuration and carry their own Authorization
    /// header, so only this client's Timeout, set in the constructor, is relied on.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ILogger<SolumSyncService> _logger;
    private readonly SolumConfiguration _config;
    private readonly ISolumLabelRepository _labelRepository;
    private readonly ISolumCompanyRepository _companyRepository;
    private readonly ISolumGatewayRepository _gatewayRepository;
    
    // Intervalle de synchronisation : toutes les 15 minutes
    private const int SYNC_INTERVAL_MINUTES = 15;
    
    // Contrôle pour éviter les synchronisations trop fréquentes
    private DateTime _lastSyncTime = DateTime.MinValue;

    /// <summary>
    /// HttpClient accepts a Timeout change only before it sends its first request, so the injected
    /// client must not have been used yet or this constructor throws.
    /// </summary>
    public SolumSyncService(
        HttpClient httpClient,
        IOptions<SolumConfiguration> config,
        ISolumLabelRepository labelRepository,
        ISolumCompanyRepository companyRepository,
        ISolumGatewayRepository gatewayRepository,
        ILogger<SolumSyncService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
        _config = config.Value;
        _labelRepository = labelRepository;
        _companyRepository = companyRepository;
        _gatewayRepository = gatewayRepository;
        
        // Configuration du client HTTP avec timeout
        _httpClient.Timeout = TimeSpan.FromSeconds(30);
    }

    /// <summary>
    /// Vérifie si une synchronisation doit être déclenchée
    /// </summary>
    public bool ShouldSync()
    {
        // The timestamp starts at DateTime.MinValue, so the first call is true until a sync has
        // run. Example: a run that ended 14 minutes ago gives 14 < 15, so false; at 15 minutes or
        // more it is true. The value is shared by all companies and stores, so a run for one store
        // also delays the answer for the others.
        var timeSinceLastSync = DateTime.UtcNow - _lastSyncTime;
        return timeSinceLastSync.TotalMinutes >= SYNC_INTERVAL_MINUTES;
    }

    /// <summary>
    /// Force une synchronisation immédiate
    /// </summary>
    public async Task<int> ForceSyncAsync(string companyCode, string storeCode)
    {
        // Runs the sync whatever ShouldSync says. The result is SyncLabelsAsync's count, where 0
        // means either an empty API list or a failure, because failures are caught inside.
        _logger.LogWarning("[SolumSync] ========== FORCE SYNC TRIGGERED ==========");
        _logger.LogWarning("[SolumSync] Force sync requested for {Company}/{Store}", companyCode, storeCode);
        var result = await SyncLabelsAsync(companyCode, storeCode);
        _logger.LogWarning("[SolumSync] Force sync finished. Result: {Result}", result);
        return result;
    }

    /// <summary>
    /// Synchronise tous les ESL depuis l'API Solum LINK
    /// </summary>
    public async Task<int> SyncLabelsAsync(string companyCode, string storeCode)
    {
        // Every exception below, including the two InvalidOperationExceptions thrown on purpose,
        // lands in the final catch, which logs and returns 0. Callers therefore get 0 rather than
        // an exception.
        try
        {
            _logger.LogWarning("[SolumSync] ========== Starting Label Sync ==========");
            _logger.LogWarning("[SolumSync] Company: {Company}, Store: {Store}", companyCode, storeCode);

            // 1. S'assurer que la compagnie existe
            var company = await EnsureCompanyExistsAsync(companyCode, storeCode);
            // The company's Compteur is the foreign key for gateways, labels and the final delete,
            // so the run cannot continue without it.
            if (company == null) 
            {
                var error = "Failed to create/retrieve company record";
                _logger.LogError("[SolumSync] {Error}", error);
                throw new InvalidOperationException($"[SolumSync] {error}");
            }

            // 2. Récupérer les labels depuis l'API Solum LINK
            var apiLabels = await FetchLabelsFromApiAsync(companyCode, storeCode);
            // Null stands for every failure in FetchLabelsFromApiAsync: an HTTP error status, a
            // missing labelList, bad JSON or any other exception. It is turned into an exception
            // here only to reach the shared catch, so _lastSyncTime stays unchanged and ShouldSync
            // keeps returning true.
            if (apiLabels == null)
            {
                var error = "Failed to fetch labels from Solum API - check logs for details";
                _logger.LogError("[SolumSync] {Error}", error);
                throw new InvalidOperationException($"[SolumSync] {error}");
            }
            
            // Si l'API retourne une liste vide, il s'agit peut-être d'un problème temporaire de l'API
            if (apiLabels.Count == 0)
            {
                // An empty list counts as a sync for throttling, but it stops before the delete
                // step. That step would otherwise remove every stored label of this company,
                // because no code would be kept.
                _logger.LogWarning("[SolumSync] No labels returned from API - skipping cleanup for safety (could be temporary API issue)");
                _lastSyncTime = DateTime.UtcNow;
                return 0;
            }
            
            _logger.LogWarning("[SolumSync] Received {Count} labels from API", apiLabels.Count);

            // 3. Synchroniser chaque label
            int created = 0, updated = 0;
            // Collects every API code, duplicates included, and is passed to
            // DeleteLabelsNotInListAsync after the loop so that this company's labels absent from
            // the API are removed. If any write in the loop throws, the catch skips this delete
            // entirely.
            var labelCodes = new List<string>();

            foreach (var apiLabel in apiLabels)
            {
                _logger.LogWarning("[SolumSync] Processing label: {LabelCode}", apiLabel.LabelCode);
                labelCodes.Add(apiLabel.LabelCode);

                // S'assurer que la gateway existe si elle est présente
                int? gatewayCompteur = null;
                // Labels without a gateway name keep gatewayCompteur null. For an existing label,
                // that null replaces any gateway link stored before.
                if (!string.IsNullOrEmpty(apiLabel.Gateway?.Name))
                {
                    gatewayCompteur = await EnsureGatewayExistsAsync(company.Compteur, apiLabel.Gateway);
                }

                // Vérifier si le label existe déjà
                var existingLabel = await _labelRepository.GetByLabelCodeAsync(apiLabel.LabelCode);
                
                // The lookup is by label code alone, not by company. A found row is updated in
                // place and keeps its CompanyCompteur, because UpdateLabelFromApi never sets it. A
                // code repeated in the API list is created on its first occurrence and updated on
                // the next, provided CreateAsync has stored it by then.
                if (existingLabel == null)
                {
                    _logger.LogWarning("[SolumSync] Creating NEW label: {LabelCode}", apiLabel.LabelCode);
                    // Créer un nouveau label
                    var newLabel = MapApiLabelToModel(apiLabel, company.Compteur, gatewayCompteur);
                    await _labelRepository.CreateAsync(newLabel);
                    created++;
                    _logger.LogWarning("[SolumSync] Label created successfully: {LabelCode}", apiLabel.LabelCode);
                }
                else
                {
                    _logger.LogWarning("[SolumSync] UPDATING existing label: {LabelCode} (Compteur={Compteur})", apiLabel.LabelCode, existingLabel.Compteur);
                    // Mettre à jour le label existant
                    existingLabel = UpdateLabelFromApi(existingLabel, apiLabel, gatewayCompteur);
                    await _labelRepository.UpdateAsync(existingLabel);
                    updated++;
                }
            }

            // 4. Supprimer les labels qui n'existent plus sur l'API
            int deleted = await _labelRepository.DeleteLabelsNotInListAsync(company.Compteur, labelCodes);

            _logger.LogInformation("[SolumSync] Sync completed: {Created} created, {Updated} updated, {Deleted} deleted",
                created, updated, deleted);

            // Mettre à jour le timestamp de dernière synchronisation
            _lastSyncTime = DateTime.UtcNow;

            // Mettre à jour la date de dernière sync de la compagnie
            company.LastSyncAt = DateTime.UtcNow;
            // The in-memory _lastSyncTime just above is set before this write. If this company
            // update throws, the run still counts as a sync for ShouldSync even though the method
            // returns 0.
            await _companyRepository.UpdateAsync(company);

            // Returns the number of labels received, not created plus updated. With a duplicated
            // code, this count exceeds the number of distinct labels stored.
            return apiLabels.Count;
        }
        catch (Exception ex)
        {
            // Returns 0 here as well, so only the logs tell a failed run apart from one whose API
            // list was empty.
            _logger.LogError(ex, "[SolumSync] Error during label synchronization");
            return 0;
        }
    }

    /// <summary>
    /// Récupère les labels depuis l'API Solum LINK
    /// </summary>
    private async Task<List<ApiLabelResponse>?> FetchLabelsFromApiAsync(string companyCode, string storeCode)
    {
        try
        {
            // TrimEnd strips trailing slashes from the configured base, so a base with or without
            // a final '/' both give base/labels?company=…&store=…; the two codes are inserted as
            // given.
            var url = $"{_config.BaseUrl.TrimEnd('/')}/labels?company={companyCode}&store={storeCode}";
            _logger.LogWarning("[SolumSync] Fetching labels from: {Url}", url);

            // Add Authentication Header manually to ensure it's sent
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Add("Authorization", $"Bearer {_config.AccessToken}");
            
            var response = await _httpClient.SendAsync(request);
            // The body is read before the status check so that an error response's text can be
            // logged together with its status.
            var jsonContent = await response.Content.ReadAsStringAsync();

            _logger.LogWarning("[SolumSync] API Response Status: {StatusCode}", response.StatusCode);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError("[SolumSync] API error: {StatusCode} - {Response}", 
                    response.StatusCode, jsonContent);
                return null;
            }

            // Logs at most the first 500 characters, so a 12,000-character body is cut to its
            // first 500.
            _logger.LogWarning("[SolumSync] Raw API response (first 500 chars): {Response}", 
                jsonContent.Length > 500 ? jsonContent.Substring(0, 500) : jsonContent);

            // The root must be a JSON object. TryGetProperty and EnumerateObject throw on any
            // other kind, and the general catch below turns that into null.
            var jsonDoc = JsonDocument.Parse(jsonContent);
            var root = jsonDoc.RootElement;

            if (!root.TryGetProperty("labelList", out var labelListProp))
            {
                _logger.LogError("[SolumSync] No labelList in API response. Response keys: {Keys}", 
                    string.Join(", ", root.EnumerateObject().Select(p => p.Name)));
                return null;
            }

            // GetArrayLength throws if labelList is not an array, JSON null included, which also
            // ends in the general catch with null.
            _logger.LogWarning("[SolumSync] Starting JSON deserialization of {Count} labels", labelListProp.GetArrayLength());

            // Case-insensitive names let camelCase keys such as labelCode fill the PascalCase
            // properties. The converter handles the DateTime? properties LastResponseTime and
            // LastConnectionDate.
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                Converters = { new FlexibleDateTimeConverter() }
            };

            // Only the raw text of labelList is deserialized, so positions in a JsonException from
            // this call are relative to that array, not to the full response body.
            var labels = JsonSerializer.Deserialize<List<ApiLabelResponse>>(
                labelListProp.GetRawText(), options);

            if (labels != null)
            {
                _logger.LogWarning("[SolumSync] Successfully deserialized {Count} labels", labels.Count);
            }

            // An empty array yields an empty list, which SyncLabelsAsync treats differently from
            // null.
            return labels;
        }
        catch (JsonException jsonEx)
        {
            // Catches parse errors from both JsonDocument.Parse and Deserialize. Returning null
            // makes the caller abort the run before anything is deleted.
            _logger.LogError(jsonEx, "[SolumSync] JSON parsing error at Path: {Path}, LineNumber: {Line}, Position: {Position}", 
                jsonEx.Path, jsonEx.LineNumber, jsonEx.BytePositionInLine);
            return null;
        }
        catch (Exception ex)
        {
            // Anything else also becomes null, such as a network error, the 30-second timeout or a
            // non-object root.
            _logger.LogError(ex, "[SolumSync] Unexpected error fetching labels from API");
            return null;
        }
    }

    /// <summary>
    /// S'assure que la compagnie existe dans la base de données
    /// </summary>
    private async Task<SolumCompanyModel?> EnsureCompanyExistsAsync(string companyCode, string storeCode)
    {
        // A company is identified by the pair of codes, and an existing row is returned untouched.
        var company = await _companyRepository.GetByCodesAsync(companyCode, storeCode);
        
        if (company != null)
            return company;

        // Créer une nouvelle compagnie
        var newCompany = new SolumCompanyModel
        {
            CompanyCode = companyCode,
            StoreCode = storeCode,
            CompanyName = companyCode, // Par défaut, on utilise le code
            StoreName = $"Store {storeCode}",
            IsActive = true,
            CreatedAt = DateTime.UtcNow
        };

        // CreateAsync's result is taken as the new row's key and copied back, because callers use
        // Compteur as the foreign key for gateways and labels.
        var compteur = await _companyRepository.CreateAsync(newCompany);
        newCompany.Compteur = compteur;

        _logger.LogInformation("[SolumSync] Created new company: {Company}/{Store} (Compteur={Compteur})",
            companyCode, storeCode, compteur);

        return newCompany;
    }

    /// <summary>
    /// S'assure que la gateway existe dans la base de données
    /// </summary>
    private async Task<int?> EnsureGatewayExistsAsync(int companyCompteur, GatewayInfo gatewayInfo)
    {
        // Gateways are looked up by name alone, so a gateway already stored under another company
        // is reused and its CompanyCompteur is left unchanged. Because this runs once per label, a
        // gateway shared by N labels is read and written N times per sync.
        var gateway = await _gatewayRepository.GetByGatewayCodeAsync(gatewayInfo.Name);

        if (gateway != null)
        {
            // Mettre à jour la date de dernière connexion
            gateway.LastConnectionDate = gatewayInfo.LastConnectionDate;
            // Appearing in the API response marks the gateway online. LastConnectionDate is
            // overwritten even when the API sent none.
            gateway.IsOnline = true;
            gateway.LastSeenAt = DateTime.UtcNow;
            await _gatewayRepository.UpdateAsync(gateway);
            return gateway.Compteur;
        }

        // Créer une nouvelle gateway
        var newGateway = new SolumGatewayModel
        {
            GatewayCode = gatewayInfo.Name,
            CompanyCompteur = companyCompteur,
            GatewayName = gatewayInfo.Name,
            IsOnline = true,
            LastSeenAt = DateTime.UtcNow,
            LastConnectionDate = gatewayInfo.LastConnectionDate,
            CreatedAt = DateTime.UtcNow
        };

        // The caller stores the returned key as the label's GatewayCompteur.
        var compteur = await _gatewayRepository.CreateAsync(newGateway);
        _logger.LogDebug("[SolumSync] Created new gateway: {Gateway} (Compteur={Compteur})",
            gatewayInfo.Name, compteur);

        return compteur;
    }

    /// <summary>
    /// Convertit une réponse API en modèle de base de données
    /// </summary>
    private SolumLabelModel MapApiLabelToModel(ApiLabelResponse apiLabel, int companyCompteur, int? gatewayCompteur)
    {
        // Extraire les informations de résolution du type de modèle
        var (width, height, isColor, colorDepth) = ParseModelType(apiLabel.Type);

        // Only the first entry of ArticleList, TemplateName and Position is kept, and a null or
        // empty list leaves the matching fields null. Width, height and colour come from
        // ParseModelType and stay null or false when the type is not recognised.
        return new SolumLabelModel
        {
            LabelCode = apiLabel.LabelCode,
            CompanyCompteur = companyCompteur,
            GatewayCompteur = gatewayCompteur,
            LabelName = apiLabel.LabelCode, // Par défaut, on utilise le code comme nom
            ModelType = apiLabel.Type,
            FirmwareVersion = apiLabel.FirmwareVersion,
            ImageWidth = width,
            ImageHeight = height,
            IsColor = isColor,
            ColorDepth = colorDepth,
            MaxPages = 7, // Par défaut
            SupportsDithering = true,
            NetworkStatus = apiLabel.NetworkStatus,
            UpdateStatus = apiLabel.UpdateStatus,
            Battery = apiLabel.Battery,
            BatteryLevel = apiLabel.BatteryLevel,
            Signal = apiLabel.Signal,
            DataChannelRssi = apiLabel.DataChannelRssi,
            Temperature = apiLabel.Temperature,
            LastResponseTime = apiLabel.LastResponseTime,
            ArticleId = apiLabel.ArticleList?.FirstOrDefault()?.ArticleId,
            ArticleName = apiLabel.ArticleList?.FirstOrDefault()?.ArticleName,
            TemplateName = apiLabel.TemplateName?.FirstOrDefault(),
            Floor = apiLabel.Position?.FirstOrDefault()?.Floor,
            ShelfId = apiLabel.Position?.FirstOrDefault()?.ShelfId,
            ShelfFloor = apiLabel.Position?.FirstOrDefault()?.ShelfFloor,
            DisplayOrder = apiLabel.Position?.FirstOrDefault()?.Order,
            IsRailTag = apiLabel.IsRailTag,
            IsWifiTag = apiLabel.IsWifiTag,
            Ssid = apiLabel.Ssid,
            AdditionalBattery = apiLabel.AdditionalBattery,
            AdditionalBatteryLevel = apiLabel.AdditionalBatteryLevel,
            ErrorStatus = apiLabel.ErrorStatus,
            IsActive = true,
            CreatedAt = DateTime.UtcNow,
            LastSyncAt = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Met à jour un label existant avec les données de l'API
    /// </summary>
    private SolumLabelModel UpdateLabelFromApi(SolumLabelModel existingLabel, ApiLabelResponse apiLabel, int? gatewayCompteur)
    {
        // Overwrites the live status fields from the API. Values set only at creation (LabelName,
        // TemplateName, MaxPages, SupportsDithering, IsActive, CreatedAt, CompanyCompteur) are
        // kept as stored.
        existingLabel.GatewayCompteur = gatewayCompteur;
        existingLabel.ModelType = apiLabel.Type;
        existingLabel.FirmwareVersion = apiLabel.FirmwareVersion;
        
        // Mettre à jour les dimensions si elles sont manquantes
        if (!existingLabel.ImageWidth.HasValue || !existingLabel.ImageHeight.HasValue)
        {
            var (width, height, isColor, colorDepth) = ParseModelType(apiLabel.Type);
            // Size and colour are filled only when a stored dimension is missing and the type
            // yields both. A label that already has a stored size keeps its size, IsColor and
            // ColorDepth even if its model type changed.
            if (width.HasValue && height.HasValue)
            {
                existingLabel.ImageWidth = width;
                existingLabel.ImageHeight = height;
                existingLabel.IsColor = isColor;
                existingLabel.ColorDepth = colorDepth;
                _logger.LogInformation("[SolumSync] Updated missing dimensions for label {LabelCode}: {Width}x{Height}", 
                    existingLabel.LabelCode, width, height);
            }
        }
        
        existingLabel.NetworkStatus = apiLabel.NetworkStatus;
        existingLabel.UpdateStatus = apiLabel.UpdateStatus;
        existingLabel.Battery = apiLabel.Battery;
        existingLabel.BatteryLevel = apiLabel.BatteryLevel;
        existingLabel.Signal = apiLabel.Signal;
        existingLabel.DataChannelRssi = apiLabel.DataChannelRssi;
        existingLabel.Temperature = apiLabel.Temperature;
        existingLabel.LastResponseTime = apiLabel.LastResponseTime;
        existingLabel.ArticleId = apiLabel.ArticleList?.FirstOrDefault()?.ArticleId;
        existingLabel.ArticleName = apiLabel.ArticleList?.FirstOrDefault()?.ArticleName;
        existingLabel.Floor = apiLabel.Position?.FirstOrDefault()?.Floor;
        existingLabel.ShelfId = apiLabel.Position?.FirstOrDefault()?.ShelfId;
        existingLabel.ShelfFloor = apiLabel.Position?.FirstOrDefault()?.ShelfFloor;
        existingLabel.DisplayOrder = apiLabel.Position?.FirstOrDefault()?.Order;
        existingLabel.IsRailTag = apiLabel.IsRailTag;
        existingLabel.IsWifiTag = apiLabel.IsWifiTag;
        existingLabel.Ssid = apiLabel.Ssid;
        existingLabel.AdditionalBattery = apiLabel.AdditionalBattery;
        existingLabel.AdditionalBatteryLevel = apiLabel.AdditionalBatteryLevel;
        existingLabel.ErrorStatus = apiLabel.ErrorStatus;
        existingLabel.LastSyncAt = DateTime.UtcNow;

        return existingLabel;
    }

    /// <summary>
    /// Parse le type de modèle pour extraire les dimensions et couleurs
    /// </summary>
    private (int? Width, int? Height, bool IsColor, string? ColorDepth) ParseModelType(string? modelType)
    {
        // A null or empty type gives the all-unknown tuple, the same result as the catch below.
        if (string.IsNullOrEmpty(modelType))
            return (null, null, false, null);

        try
        {
            // Recherche dans la configuration
            int? width = null;
            int? height = null;
            
            // Configuration takes precedence: the first entry whose ModelType equals the type,
            // ignoring case, supplies the size, and the built-in table is not consulted.
            var resolution = _config.ModelResolutions?.FirstOrDefault(m => 
                m.ModelType?.Equals(modelType, StringComparison.OrdinalIgnoreCase) == true);
            
            if (resolution != null)
            {
                width = resolution.Width;
                height = resolution.Height;
            }
            else
            {
                // Fallback: Détection basée sur des motifs connus
                // Les motifs utilisent des underscores (ex: "9_7", "12_2", "13_3")
                var resolutions = new Dictionary<string, (int Width, int Height)>
                {
                    // Modèles 9.7 pouces
                    { "9_7", (672, 960) },
                    // Modèles 12.2 pouces
                    { "12_2", (768, 960) },
                    // Modèles 13.3 pouces
                    { "13_3", (960, 1280) },
                    // Modèles 2.9 pouces
                    { "2_9", (296, 128) },
                    // Modèles 4.2 pouces
                    { "4_2", (400, 300) },
                };

                // Unlike the configuration lookup, these are case-sensitive substring matches, and
                // the first key hit in iteration ends the search. Example: a type such as X_4_2_3C
                // with no configuration entry gives 400 by 300, colour, "3C". A type matching no
                // key leaves width and height null.
                foreach (var pattern in resolutions.Keys)
                {
                    if (modelType.Contains(pattern))
                    {
                        width = resolutions[pattern].Width;
                        height = resolutions[pattern].Height;
                        break;
                    }
                }
            }

            // Détection des couleurs
            bool isColor = false;
            // Colour is judged from the type string in both branches. The checks run in the order
            // _BW, _6C, _4C, _3C and the first hit wins, so a type containing _BW is black and
            // white whatever else it contains. A type matching none of them leaves false and null.
            string? colorDepth = null;
            
            // _BW = noir et blanc, _3C/_4C/_6C = couleur
            if (modelType.Contains("_BW"))
            {
                isColor = false;
                colorDepth = "BW";
            }
            else if (modelType.Contains("_6C"))
            {
                isColor = true;
                colorDepth = "6C";
            }
            else if (modelType.Contains("_4C"))
            {
                isColor = true;
                colorDepth = "4C";
            }
            else if (modelType.Contains("_3C"))
            {
                isColor = true;
                colorDepth = "3C";
            }

            // Width and height may be null while colour is set, for example an unknown size with
            // _BW. UpdateLabelFromApi needs both sizes before it copies anything.
            return (width, height, isColor, colorDepth);
        }
        catch
        {
            return (null, null, false, null);
        }
    }

    /// <summary>
    /// Modèle de réponse API pour les labels
    /// </summary>
    private class ApiLabelResponse
    {
        /// <summary>
        /// Deserialized with case-insensitive names. A missing labelCode leaves the empty string,
        /// and the missing booleans NetworkStatus, IsRailTag and IsWifiTag default to false rather
        /// than null.
        /// </summary>
        public string LabelCode { get; set; } = string.Empty;
        public string? UpdateStatus { get; set; }
        public List<ArticleInfo>? ArticleList { get; set; }
        public DateTime? LastResponseTime { get; set; }
        public string? Battery { get; set; }
        public string? BatteryLevel { get; set; }
        public string? Signal { get; set; }
        public int? DataChannelRssi { get; set; }
        public GatewayInfo? Gateway { get; set; }
        public string? Type { get; set; }
        public string? FirmwareVersion { get; set; }
        public bool NetworkStatus { get; set; }
        public List<PositionInfo>? Position { get; set; }
        public List<string>? TemplateName { get; set; }
        public int? Temperature { get; set; }
        public bool IsRailTag { get; set; }
        public bool IsWifiTag { get; set; }
        public string? Ssid { get; set; }
        public string? AdditionalBattery { get; set; }
        public string? AdditionalBatteryLevel { get; set; }
        public string? ErrorStatus { get; set; }
    }

    private class ArticleInfo
    {
        public string? ArticleId { get; set; }
        public string? ArticleName { get; set; }
    }

    private class GatewayInfo
    {
        /// <summary>
        /// Name serves as the gateway lookup key and as its stored code and name. SyncLabelsAsync
        /// skips gateways whose Name is null or empty.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public DateTime? LastConnectionDate { get; set; }
    }

    private class PositionInfo
    {
        public string? Floor { get; set; }
        public string? ShelfId { get; set; }
        public int? ShelfFloor { get; set; }
        public int? Order { get; set; }
    }

    /// <summary>
    /// Convertisseur JSON flexible pour accepter plusieurs formats de date
    /// </summary>
    private class FlexibleDateTimeConverter : JsonConverter<DateTime?>
    {
        /// <summary>
        /// Used for every DateTime? property during label deserialization. Text that cannot be
        /// parsed becomes null instead of throwing, so one bad date does not fail the whole list.
        /// </summary>
        public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return null;

            // An empty string is treated the same as JSON null.
            var dateString = reader.GetString();
            if (string.IsNullOrEmpty(dateString))
                return null;

            // Essayer différents formats de date
            if (DateTime.TryParseExact(dateString, new[] {
                "yyyy-MM-dd HH:mm:ss.ffffff",
                "yyyy-MM-dd HH:mm:ss"
            }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
            {
                // The exact layouts use the invariant culture and DateTimeStyles.None, so the
                // result has Kind Unspecified. Only a space separator with six fraction digits or
                // none matches; a value with three fraction digits, for instance, falls through to
                // TryParse.
                return result;
            }

            // Fallback sur TryParse standard
            if (DateTime.TryParse(dateString, out var fallback))
                return fallback;

            // Reached when DateTime.TryParse, which uses the current culture, also rejects the
            // text.
            return null;
        }

        public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
        {
            if (value.HasValue)
            {
                // Writes the first exact layout that Read accepts, so a written value reads back
                // to microsecond precision.
                writer.WriteStringValue(value.Value.ToString("yyyy-MM-dd HH:mm:ss.ffffff"));
            }
            else
            {
                writer.WriteNullValue();
            }
        }
    }
}
