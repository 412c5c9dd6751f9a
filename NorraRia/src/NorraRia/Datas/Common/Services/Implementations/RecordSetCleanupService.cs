/*
 * Runs the temporary RecordSet cleanup as a hosted background task: once inside StartAsync, then
 * in a loop that repeats every hour until the stopping token fires. Each pass resolves
 * IRecordSetCacheService from a new DI scope, so scoped dependencies are disposed after every run.
 * A failing pass is logged and swallowed, so one error does not stop the loop. Cancellation of the
 * wait or of the token ends it.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Service d'arrière-plan pour effectuer le nettoyage des RecordSets temporaires
    /// </summary>
    public class RecordSetCleanupService : BackgroundService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<RecordSetCleanupService> _logger;
        /// <summary>
        /// Time between two passes of the loop. The delay starts after a pass finishes, so passes
        /// are spaced by their run time plus one hour.
        /// </summary>
        private readonly TimeSpan _checkInterval = TimeSpan.FromHours(1);

        public RecordSetCleanupService(
            IServiceProvider serviceProvider,
            ILogger<RecordSetCleanupService> logger)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("RecordSetCleanupService started");

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // Créer un scope pour récupérer les services scoped
                    using var scope = _serviceProvider.CreateScope();
                    // GetRequiredService throws if the service is not registered. That exception
                    // lands in the catch below, and the loop tries again after the delay.
                    var recordSetService = scope.ServiceProvider.GetRequiredService<IRecordSetCacheService>();

                    _logger.LogDebug("Running cleanup of temporary RecordSets");
                    await recordSetService.CleanupTemporaryRecordSetsAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error during RecordSet cleanup");
                }

                // Cancellation during the wait surfaces as TaskCanceledException and leaves the
                // loop at once instead of running another pass.
                try
                {
                    // Attendre l'intervalle ou jusqu'à annulation
                    await Task.Delay(_checkInterval, stoppingToken);
                }
                catch (TaskCanceledException)
                {
                    // Service en cours d'arrêt - sortir de la boucle
                    break;
                }
            }

            _logger.LogInformation("RecordSetCleanupService stopped");
        }

        public override async Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("RecordSetCleanupService is starting");

            // Effectuer une première vérification immédiate au démarrage
            try
            {
                using var scope = _serviceProvider.CreateScope();
                var recordSetService = scope.ServiceProvider.GetRequiredService<IRecordSetCacheService>();

                await recordSetService.CleanupTemporaryRecordSetsAsync();
                _logger.LogInformation("Initial cleanup completed");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during initial cleanup");
            }

            // Awaited only after the initial cleanup, so host startup waits for that pass to
            // finish before ExecuteAsync is launched.
            await base.StartAsync(cancellationToken);
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("RecordSetCleanupService is stopping");
            return base.StopAsync(cancellationToken);
        }
    }
}
