using System.Reflection;
using Microsoft.Extensions.Logging;
using TVTools.Plugins.Interfaces;

namespace NorraRia.Datas.Common.Services.Plugins
{
    /// <summary>
    /// The RSS plug-ins (IRssUniversalPlugin) loaded from the folder of the settings.
    /// </summary>
    public interface IUnifiedPluginManager
    {
        Task<IReadOnlyList<IRssUniversalPlugin>> GetPluginsAsync();
        Task<IReadOnlyList<IRssUniversalPlugin>> GetPluginsForStageAsync(ProcessingStage stage);
    }

    /// <summary>
    /// Loads once every assembly of Plugins:Directory, creates each IRssUniversalPlugin it holds and
    /// initialises it with its section Plugins:Settings:&lt;PluginId&gt;. Plugins:LogsDir is the
    /// folder of the plug-ins' own log files.
    /// </summary>
    public class UnifiedPluginManager : IUnifiedPluginManager
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<UnifiedPluginManager> _logger;
        private readonly SemaphoreSlim _loadLock = new SemaphoreSlim(1, 1);
        private List<IRssUniversalPlugin> _plugins;

        public UnifiedPluginManager(IConfiguration configuration, ILogger<UnifiedPluginManager> logger)
        {
            _configuration = configuration;
            _logger = logger;
        }

        public async Task<IReadOnlyList<IRssUniversalPlugin>> GetPluginsAsync()
        {
            // Fast path without the lock: once loaded, the same list is returned.
            if (_plugins != null)
            {
                return _plugins;
            }
            await _loadLock.WaitAsync();
            try
            {
                // Checked again under the lock, so a caller that waited while another loaded does
                // not load the assemblies a second time.
                if (_plugins == null)
                {
                    // An empty list is kept too, so a missing folder is not retried on later
                    // calls.
                    _plugins = await LoadPluginsAsync();
                }
                return _plugins;
            }
            finally
            {
                _loadLock.Release();
            }
        }

        public async Task<IReadOnlyList<IRssUniversalPlugin>> GetPluginsForStageAsync(ProcessingStage stage)
        {
            var plugins = await GetPluginsAsync();
            // Only enabled plug-ins that support the stage, highest Priority first.
            // SupportedStages is tested with HasFlag, so one plug-in can serve several stages.
            return plugins.Where(p => p.IsEnabled && p.SupportedStages.HasFlag(stage))
                .OrderByDescending(p => p.Priority)
                .ToList();
        }

        private async Task<List<IRssUniversalPlugin>> LoadPluginsAsync()
        {
            var plugins = new List<IRssUniversalPlugin>();
            // Set before any plug-in is created, so the value is already in AppContext when
            // plug-ins initialise; a relative path is resolved against the current directory.
            var logsDir = _configuration["Plugins:LogsDir"];
            if (!string.IsNullOrEmpty(logsDir))
            {
                AppContext.SetData("TVTools.PluginLogsDir", Path.GetFullPath(logsDir));
            }

            var directory = _configuration["Plugins:Directory"];
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                _logger.LogWarning($"[PLUGINS] Dossier des plugins introuvable: {directory}");
                return plugins;
            }

            // Files are taken in name order. OrderByDescending is stable, so plug-ins with equal
            // Priority keep this load order.
            foreach (var file in Directory.GetFiles(directory, "*.dll").OrderBy(f => f))
            {
                Type[] types;
                try
                {
                    // the default context: the plug-ins share the host's TVTools.Plugins.Interfaces; an
                    // assembly the host has already loaded (the interfaces beside the plug-ins) is not loaded twice
                    var name = AssemblyName.GetAssemblyName(file).Name;
                    var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                                   ?? Assembly.LoadFrom(Path.GetFullPath(file));
                    types = assembly.GetTypes();
                }
                catch (Exception ex) when (ex is BadImageFormatException || ex is ReflectionTypeLoadException || ex is FileLoadException)
                {
                    _logger.LogWarning(ex, $"[PLUGINS] Assembly ignorée: {file}");
                    continue;
                }

                foreach (var type in types.Where(t => typeof(IRssUniversalPlugin).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
                {
                    try
                    {
                        // Needs a public parameterless constructor; a failure here or in
                        // InitializeAsync drops only this type.
                        var plugin = (IRssUniversalPlugin)Activator.CreateInstance(type);
                        var section = _configuration.GetSection("Plugins:Settings:" + plugin.PluginId);
                        // Only the immediate children are read; a child that has subsections comes
                        // through with a null value.
                        var settings = section.GetChildren().ToDictionary(c => c.Key, c => (object)c.Value);
                        // An absent or empty section passes null, not an empty dictionary.
                        await plugin.InitializeAsync(settings.Count > 0 ? settings : null);
                        plugins.Add(plugin);
                        _logger.LogInformation($"[PLUGINS] Plugin chargé: {plugin.Name} {plugin.Version} ({plugin.SupportedStages})");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"[PLUGINS] Plugin {type.FullName} non chargé");
                    }
                }
            }
            return plugins;
        }
    }
}
