using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Utilities;
using NorraRia.Models.ViewBag;

namespace NorraRia.Datas.Common.Services.Web
{
    /// <summary>
    /// Classe de base pour tous les contrôleurs TVTools
    /// Fournit des fonctionnalités communes: ViewBag, gestion d'erreurs, validation d'accès
    /// </summary>
    public abstract class TVTControllerBase : ControllerBase
    {
        protected readonly IViewBagService _viewBagService;
        protected readonly ILogger _logger;

        /// <summary>
        /// Initialise une nouvelle instance de la classe de base
        /// </summary>
        /// <param name="viewBagService">Service pour la récupération du ViewBag</param>
        /// <param name="logger">Logger pour les traces</param>
        protected TVTControllerBase(IViewBagService viewBagService, ILogger logger)
        {
            _viewBagService = viewBagService ?? throw new ArgumentNullException(nameof(viewBagService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Récupère le ViewBag pour l'utilisateur actuel
        /// </summary>
        /// <returns>ViewBag contenant les informations utilisateur et permissions</returns>
        protected async Task<myViewBag?> GetViewBagAsync()
        {
            try 
            {
                // Both a null result and an exception yield null, so callers cannot tell a missing
                // session from a service error.
                var viewBag = await _viewBagService.GetViewBagAsync();
                
                if (viewBag == null)
                {
                    _logger.LogWarning("Impossible d'obtenir le ViewBag pour l'utilisateur");
                }
                
                return viewBag;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la récupération du ViewBag");
                return null;
            }
        }

        /// <summary>
        /// Vérifie si l'utilisateur a accès à une fonctionnalité spécifique
        /// </summary>
        /// <param name="viewBag">ViewBag contenant les informations utilisateur</param>
        /// <param name="featureBitPosition">Position du bit pour la fonctionnalité</param>
        /// <returns>True si l'utilisateur a accès, false sinon</returns>
        protected bool CheckAccess(myViewBag? viewBag, int featureBitPosition)
        {
            // A missing ViewBag and a missing user both deny access.
            if (viewBag?.tvtUser == null)
                return false;

            return BitUtils.getBitFromValue(viewBag.tvtUser.webAccessRights, featureBitPosition);
        }

        /// <summary>
        /// Renvoie une réponse d'erreur standardisée
        /// </summary>
        /// <param name="message">Message d'erreur</param>
        /// <param name="statusCode">Code HTTP (défaut: 400 Bad Request)</param>
        /// <returns>Résultat d'action représentant l'erreur</returns>
        protected IActionResult ErrorResponse(string message, int statusCode = 400)
        {
            _logger.LogWarning("Erreur API: {Message}", message);
            // Error bodies always have the shape { error = message }, whatever the status code.
            return StatusCode(statusCode, new { error = message });
        }

        /// <summary>
        /// Renvoie une réponse de succès standardisée
        /// </summary>
        /// <param name="data">Données optionnelles à inclure dans la réponse</param>
        /// <returns>Résultat d'action représentant le succès</returns>
        protected IActionResult SuccessResponse(object? data = null)
        {
            return Ok(new { success = true, data });
        }

        /// <summary>
        /// Exécute une action avec gestion standardisée des exceptions
        /// </summary>
        /// <param name="action">Action à exécuter</param>
        /// <returns>Résultat de l'action ou erreur standardisée</returns>
        protected async Task<IActionResult> ExecuteWithExceptionHandlingAsync(Func<Task<IActionResult>> action)
        {
            try
            {
                return await action();
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.LogWarning(ex, "Accès non autorisé");
                // UnauthorizedAccessException is caught before the general handler and becomes
                // 403; its message is returned to the client.
                return ErrorResponse(ex.Message, 403);
            }
            catch (ArgumentException ex)
            {
                _logger.LogWarning(ex, "Argument invalide");
                return ErrorResponse(ex.Message, 400);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur non gérée");
                // Unexpected exceptions return a fixed message so internal details stay in the log
                // only.
                return ErrorResponse("Une erreur interne s'est produite.", 500);
            }
        }

        /// <summary>
        /// Vérifie l'authentification de l'utilisateur et le ViewBag
        /// </summary>
        /// <param name="viewBag">ViewBag à vérifier</param>
        /// <param name="errorResult">Résultat d'erreur si non authentifié</param>
        /// <returns>True si authentifié, false sinon</returns>
        protected bool IsUserAuthenticated(myViewBag? viewBag, out IActionResult? errorResult)
        {
            // Produces 401 where CheckAccess would give only false, so call this first to tell the
            // client to re-authenticate.
            if (viewBag == null || viewBag.tvtUser == null)
            {
                errorResult = ErrorResponse("Utilisateur non authentifié ou session expirée", 401);
                return false;
            }

            errorResult = null;
            return true;
        }

        /// <summary>
        /// Nom du contrôleur utilisé pour les traces
        /// </summary>
        protected virtual string ControllerName => GetType().Name.EndsWith("Controller") 
            ? GetType().Name[..^10] // Remove "Controller" suffix
            : GetType().Name;

        /// <summary>
        /// Enregistre un message de debug avec le préfixe du contrôleur
        /// </summary>
        /// <param name="msg">Message à journaliser</param>
        protected void AjouteDebug(string msg)
        {
            // The message is interpolated before logging, so it is not stored as a structured
            // template property.
            _logger.LogInformation($"{ControllerName}:{msg}");
        }
    }
}
