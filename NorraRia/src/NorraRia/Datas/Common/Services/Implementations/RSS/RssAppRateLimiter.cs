using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace NorraRia.Datas.Common.Services.Implementations.RSS
{
    /// <summary>
    /// Gestionnaire global de rate limiting pour les requêtes RSS.app
    /// Implémentation du singleton thread-safe avec file d'attente FIFO atomique
    /// </summary>
    public class RssAppRateLimiter
    {
        /// <summary>
        /// Sémaphore pour contrôler l'accès séquentiel aux requêtes RSS.app
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Instance de logger pour les événements de rate limiting
        /// </summary>
        private readonly ILogger<RssAppRateLimiter>? _logger;

        /// <summary>
        /// Timestamp de la dernière requête envoyée
        /// </summary>
        private DateTime _lastRequestTime = DateTime.MinValue;

        /// <summary>
        /// Nombre de requêtes actuellement en attente dans la file
        /// </summary>
        private int _waitingCount;

        /// <summary>
        /// Délai minimum entre deux requêtes RSS.app (1,1 seconde)
        /// </summary>
        private readonly TimeSpan _minimumDelay = TimeSpan.FromMilliseconds(1100); // 1.1s de sécurité

        /// <summary>
        /// File d'attente des requêtes RSS.app
        /// </summary>
        private readonly Queue<TaskCompletionSource<bool>> _waitingQueue = new Queue<TaskCompletionSource<bool>>();

        /// <summary>
        /// Instance singleton de la file d'attente RSS
        /// </summary>
        private static readonly RssAppRateLimiter _instance = new RssAppRateLimiter();

        /// <summary>
        /// Constructeur privé pour empêcher l'instanciation externe
        /// </summary>
        private RssAppRateLimiter()
        {
            // Créer un logger console simple
            try
            {
                var loggerFactory = LoggerFactory.Create(builder =>
                {
                    builder.AddConsole();
                });
                _logger = loggerFactory.CreateLogger<RssAppRateLimiter>();
            }
            catch
            {
                // Ignorer les erreurs de logger
            }
        }

        /// <summary>
        /// Obtient l'instance unique de RssAppRateLimiter
        /// </summary>
        public static RssAppRateLimiter Instance => _instance;

        /// <summary>
        /// Attend le prochain créneau disponible pour une requête RSS.app
        /// </summary>
        /// <param name="progressCallback">Callback optionnel pour informer sur l'attente</param>
        /// <returns>Index dans la file d'attente (approximatif)</returns>
        public async Task<int> WaitForNextSlotAsync(Action<string>? progressCallback = null)
        {
            // The semaphore admits one caller at a time, so each waiter measures the gap from the
            // previous caller's timestamp and sends are spaced at least 1100 ms apart.
            await _semaphore.WaitAsync();
            try
            {
                DateTime now = DateTime.UtcNow;
                TimeSpan timeSinceLastRequest = now - _lastRequestTime;

                // On the first call _lastRequestTime is DateTime.MinValue, so the gap is huge and
                // no delay applies.
                if (timeSinceLastRequest < _minimumDelay)
                {
                    TimeSpan remainingDelay = _minimumDelay - timeSinceLastRequest;
                    // Example: last request 400 ms ago gives 1100 - 400 = 700 ms, reported as "0.7
                    // secondes".
                    int delayMs = (int)remainingDelay.TotalMilliseconds;

                    _logger?.LogInformation(
                        "[RSS_APP_LIMITER] Waiting {DelayMs}ms before next request (last request was {TimeSince}ms ago)",
                        delayMs,
                        (int)timeSinceLastRequest.TotalMilliseconds);

                    // Informer l'utilisateur du temps d'attente restant
                    if (_waitingCount > 0)
                    {
                        progressCallback?.Invoke($"⏳ File d'attente RSS.app : {_waitingCount} requête(s) en attente. Patientez {delayMs / 1000.0:F1} secondes...");
                    }
                    else
                    {
                        progressCallback?.Invoke($"⏳ Respect de la limite RSS.app (1 req/sec). Patientez {delayMs / 1000.0:F1} secondes...");
                    }

                    // The delay runs while the semaphore is held, which is what keeps later
                    // callers queued behind this one.
                    await Task.Delay(delayMs);
                }
                else
                {
                    _logger?.LogDebug(
                        "[RSS_APP_LIMITER] No delay needed, {TimeSince}ms since last request",
                        (int)timeSinceLastRequest.TotalMilliseconds);

                    // Informer que la requête peut être envoyée sans attente
                    progressCallback?.Invoke($"✅ Créneau RSS.app disponible");
                }

                // The timestamp is taken after the delay, marking the moment this caller is
                // released to send, not the moment it arrived.
                _lastRequestTime = DateTime.UtcNow;
                return 0; // Position dans la file (pour l'instant non utilisé)
            }
            finally
            {
                // The counter is decremented after Release and without Interlocked, so it can race
                // with EnterQueue; the "> 0" check only keeps it from going negative.
                _semaphore.Release();

                // Décrémenter le compteur de requêtes en attente
                if (_waitingCount > 0)
                {
                    _waitingCount--;
                }
            }
        }

        /// <summary>
        /// Incrémente le compteur de requêtes en attente (appelé par ExecuteWithRateLimitAsync)
        /// Cette méthode est atomique grâce à Interlocked.Increment
        /// </summary>
        public void EnterQueue()
        {
            // Each call to ExecuteWithRateLimitAsync counts once here, but every attempt passes
            // through WaitForNextSlotAsync, so retries decrement the counter again and it drops
            // toward zero faster than requests leave.
            Interlocked.Increment(ref _waitingCount);
            _logger?.LogInformation(
                "[RSS_APP_LIMITER] Request entered queue. Total waiting: {Count}",
                _waitingCount);
        }

        /// <summary>
        /// Obtient le nombre de requêtes actuellement en attente
        /// Cette méthode n'utilise pas de verrou pour rester non-bloquante
        /// </summary>
        /// <returns>Nombre de requêtes en attente</returns>
        public int GetQueueLength()
        {
            // Lecture simple sans verrou - Volatile.Read garantit la visibilité atomique
            return Volatile.Read(ref _waitingCount);
        }

        /// <summary>
        /// Estime le temps d'attente pour une nouvelle requête
        /// Cette méthode n'utilise pas de verrou pour rester non-bloquante
        /// </summary>
        /// <returns>Temps d'attente estimé en millisecondes</returns>
        public int EstimateWaitTime()
        {
            // Lecture simple, pas de verrou (acceptable pour un estimé)
            DateTime now = DateTime.UtcNow;

            // Lecture non-atomique acceptable ici car c'est une estimation
            // Le risque de lecture partielle est négligeable
            TimeSpan timeSinceLastRequest = now - _lastRequestTime;

            // Example: 3 waiting and the slot already free gives 3 × 1100 = 3300 ms.
            if (timeSinceLastRequest >= _minimumDelay)
                return Volatile.Read(ref _waitingCount) * (int)_minimumDelay.TotalMilliseconds;

            int remainingDelay = (int)(_minimumDelay - timeSinceLastRequest).TotalMilliseconds;
            // Example: 300 ms since the last request and 2 waiting gives 800 + 2 × 1100 = 3000 ms.
            return remainingDelay + (Volatile.Read(ref _waitingCount) * (int)_minimumDelay.TotalMilliseconds);
        }

        /// <summary>
        /// Gère les erreurs de rate limiting avec un délai forcé supplémentaire
        /// </summary>
        /// <param name="progressCallback">Callback optionnel pour reporter la progression</param>
        /// <returns>Tâche terminée quand le delai supplémentaire est complet</returns>
        public async Task HandleRateLimitErrorAsync(Action<string>? progressCallback = null)
        {
            _logger?.LogWarning(
                "[RSS_APP_LIMITER] Rate limit hit! Enforcing 10 second cooldown");

            // Attendre un délai supplémentaire de 10 secondes avec compte à rebours
            int remainingSeconds = 10;
            // Ten one-second steps so the callback can show a countdown from 10 to 1; the cooldown
            // is not under the semaphore, so other callers keep being served meanwhile.
            while (remainingSeconds > 0)
            {
                progressCallback?.Invoke($"⚠\uFE0F Limite RSS.app atteinte. Attente forcée : {remainingSeconds} secondes...");
                await Task.Delay(1000);
                remainingSeconds--;
            }

            // Réinitialiser le timestamp pour éviter un attend immédiat
            _lastRequestTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Exécute une opération avec rate limiting automatique
        /// </summary>
        /// <typeparam name="T">Type de retour de l'opération</typeparam>
        /// <param name="operation">Opération à exécuter</param>
        /// <param name="operationName">Nom de l'opération (pour les logs)</param>
        /// <param name="progressCallback">Callback optionnel pour informer sur l'attente</param>
        /// <param name="maxRetries">Nombre maximum de tentatives (défaut: 3)</param>
        /// <returns>Résultat de l'opération</returns>
        public async Task<T> ExecuteWithRateLimitAsync<T>(
            Func<Task<T>> operation,
            string operationName,
            Action<string>? progressCallback = null,
            int maxRetries = 3)
        {
            if (operation == null)
                throw new ArgumentNullException(nameof(operation));

            // Called once, before the retry loop, so a request counts as one waiting entry however
            // many attempts it makes.
            EnterQueue(); // Incrémenter le compteur pour cette requête

            int attempts = 0;
            Exception? lastException = null;

            // Boucle de tentatives
            while (attempts < maxRetries)
            {
                attempts++;

                // Attendre le créneau avant chaque tentative
                await WaitForNextSlotAsync(progressCallback);

                try
                {
                    _logger?.LogInformation(
                        "[RSS_APP_LIMITER] Executing operation: {Operation} (Attempt {Attempt}/{MaxRetries})",
                        operationName, attempts, maxRetries);

                    // Déclencher l'événement de début d'opération
                    progressCallback?.Invoke($"🚀 Exécution : {operationName}...");

                    T result = await operation();

                    _logger?.LogInformation(
                        "[RSS_APP_LIMITER] Operation {Operation} completed successfully",
                        operationName);

                    // Déclencher l'événement de succès
                    progressCallback?.Invoke($"✅ {operationName} terminé avec succès");

                    // SUCCÈS : Retourner le résultat immédiatement
                    return result;
                }
                catch (HttpRequestException httpEx) when (httpEx.Message.Contains("429") ||
                    httpEx.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    _logger?.LogWarning(
                        "[RSS_APP_LIMITER] Rate limit hit for {Operation}, attempt {Attempt}/{MaxRetries}",
                        operationName, attempts, maxRetries);

                    lastException = httpEx;

                    // Si on a encore des tentatives, attendre et continuer la boucle
                    if (attempts < maxRetries)
                    {
                        // Attendre avant de retenter
                        await HandleRateLimitErrorAsync(progressCallback);

                        // Déclencher l'événement de nouvelle tentative
                        progressCallback?.Invoke($"🔄 Nouvelle tentative ({attempts + 1}/{maxRetries})...");

                        continue;
                    }
                    else
                    {
                        // Plus de tentatives : sortir de la boucle pour lancer l'exception finale
                        break;
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex,
                        "[RSS_APP_LIMITER] Operation {Operation} failed with non-rate-limit error",
                        operationName);

                    // Pour les erreurs autres que 429, relancer immédiatement
                    throw;
                }
            }

            // Si on arrive ici, c'est qu'on a épuisé toutes les tentatives
            _logger?.LogError(
                "[RSS_APP_LIMITER] Operation {Operation} failed after {MaxRetries} attempts",
                operationName, maxRetries);

            // Also reached without any attempt when maxRetries is zero or negative; lastException
            // is then null.
            throw new InvalidOperationException(
                $"L'opération {operationName} a échoué après {maxRetries} tentatives suite à des erreurs de rate limiting",
                lastException);
        }
    }
}
