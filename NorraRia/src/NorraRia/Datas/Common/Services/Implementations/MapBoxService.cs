/*
 * Exposes create, read, update and delete for two record kinds, mapBoxItem and mapBoxMTItem, by
 * passing each call through to one shared repository. Each public method wraps its repository call
 * in a catch-all that logs the exception and returns a fallback instead: an empty list, null, 0 or
 * false. Lookups by id load the full list and search it in memory on counter. Creates stamp asked
 * and last with local time when unset, and updates overwrite last before saving.
 */
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.DatabasesDevices.Interfaces;
using QuaviZo.sources;

namespace NorraRia.Datas.Common.Services.Implementations
{
    public class MapBoxService : IMapBoxService
    {
        private readonly IMapBoxRepository _mapBoxRepository;
        private readonly ILogger<MapBoxService> _logger;

        /// <summary>
        /// Null dependencies throw here, outside any catch, so a misconfigured container fails when
        /// the service is built rather than on first use.
        /// </summary>
        public MapBoxService(IMapBoxRepository mapBoxRepository, ILogger<MapBoxService> logger)
        {
            _mapBoxRepository = mapBoxRepository ?? throw new ArgumentNullException(nameof(mapBoxRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #region MapBox Operations

        /// <summary>
        /// The optional param is handed to the repository unchanged, null included. On failure the
        /// empty list looks the same as a query with no rows.
        /// </summary>
        public async Task<List<mapBoxItem>> GetMapBoxItemsAsync(string? param = null)
        {
            try
            {
                return await _mapBoxRepository.GetMapboxItemsAsync(param);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving MapBox items: {Message}", ex.Message);
                return new List<mapBoxItem>();
            }
        }

        /// <summary>
        /// Fetches every item with string.Empty as the parameter, then scans for the first match on
        /// counter. Cost grows with the table size. If counters repeat, the earliest in list order
        /// wins, and an unknown id gives null just like an error does.
        /// </summary>
        public async Task<mapBoxItem?> GetMapBoxItemByIdAsync(int id)
        {
            try
            {
                List<mapBoxItem> items = await _mapBoxRepository.GetMapboxItemsAsync(string.Empty);
                return items.FirstOrDefault(item => item.counter == id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving MapBox item by ID {Id}: {Message}", id, ex.Message);
                return null;
            }
        }

        public async Task<int> CreateMapBoxItemAsync(mapBoxItem item)
        {
            try
            {
                // This throw is caught by the handler below, so a null item is logged and returns
                // 0 rather than reaching the caller.
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                // Set creation date if not set
                if (item.asked == DateTime.MinValue)
                {
                    item.asked = DateTime.Now;
                }
                if (item.last == DateTime.MinValue)
                {
                    item.last = DateTime.Now;
                }

                // The int from the repository is returned as is. 0 is also the value returned
                // after any exception.
                return await _mapBoxRepository.InsertMapboxItemAsync(item);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating MapBox item: {Message}", ex.Message);
                return 0;
            }
        }

        public async Task<bool> UpdateMapBoxItemAsync(mapBoxItem item)
        {
            try
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                // Update last modified date
                item.last = DateTime.Now;

                // last was set to local now just above, replacing any value the caller supplied,
                // so the stored modification time always reflects this call.
                return await _mapBoxRepository.UpdateMapboxItemAsync(item);
            }
            catch (Exception ex)
            {
                // item is null-conditional here because the null-check throw above also lands in
                // this handler.
                _logger.LogError(ex, "Error updating MapBox item {Id}: {Message}", item?.counter, ex.Message);
                return false;
            }
        }

        public async Task<bool> DeleteMapBoxItemAsync(int id)
        {
            try
            {
                // The bool from the repository is passed through, and false also stands for a
                // failure that was logged.
                return await _mapBoxRepository.DeleteMapboxItemAsync(id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting MapBox item {Id}: {Message}", id, ex.Message);
                return false;
            }
        }

        #endregion

        #region MapBoxMT Operations

        /// <summary>
        /// Same pass-through and empty-list fallback as the mapBoxItem version, against the MT
        /// repository methods.
        /// </summary>
        public async Task<List<mapBoxMTItem>> GetMapBoxMTItemsAsync(string? param = null)
        {
            try
            {
                return await _mapBoxRepository.GetMapBoxMTItemsAsync(param);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving MapBoxMT items: {Message}", ex.Message);
                return new List<mapBoxMTItem>();
            }
        }

        public async Task<mapBoxMTItem?> GetMapBoxMTItemByIdAsync(int id)
        {
            try
            {
                // Loads the whole MT list with string.Empty and picks the first counter match. Any
                // miss or error yields null.
                List<mapBoxMTItem> items = await _mapBoxRepository.GetMapBoxMTItemsAsync(string.Empty);
                return items.FirstOrDefault(item => item.counter == id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving MapBoxMT item by ID {Id}: {Message}", id, ex.Message);
                return null;
            }
        }

        public async Task<int> CreateMapBoxMTItemAsync(mapBoxMTItem item)
        {
            try
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                // Set creation date if not set
                if (item.asked == DateTime.MinValue)
                {
                    item.asked = DateTime.Now;
                }
                if (item.last == DateTime.MinValue)
                {
                    item.last = DateTime.Now;
                }

                // asked and last were filled just above only when they held DateTime.MinValue, the
                // default for a never-set DateTime, so values the caller set are kept.
                return await _mapBoxRepository.InsertMapBoxMTItemAsync(item);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating MapBoxMT item: {Message}", ex.Message);
                return 0;
            }
        }

        public async Task<bool> UpdateMapBoxMTItemAsync(mapBoxMTItem item)
        {
            try
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                // Update last modified date
                item.last = DateTime.Now;

                return await _mapBoxRepository.UpdateMapBoxMTItemAsync(item);
            }
            catch (Exception ex)
            {
                // Log the id when available. A null item reaches this handler from the throw
                // above, so it is logged with a null id and the method returns false.
                _logger.LogError(ex, "Error updating MapBoxMT item {Id}: {Message}", item?.counter, ex.Message);
                return false;
            }
        }

        public async Task<bool> DeleteMapBoxMTItemAsync(int id)
        {
            try
            {
                return await _mapBoxRepository.DeleteMapBoxMTItemAsync(id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting MapBoxMT item {Id}: {Message}", id, ex.Message);
                return false;
            }
        }

        #endregion
    }
}
