using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using QuaviZo.sources;
using System;
using System.Threading.Tasks;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;

namespace NorraRia.Controllers
{
    /// <summary>
    /// Contrôleur pour gérer les commandes des sessions clients
    /// </summary>
    [ApiController]
    [Route("[controller]")]
    public class CommandController : ControllerBase
    {
        private readonly ILogger<CommandController> _logger;
        private readonly IPPCCommandService _ppcCommandService;
        private readonly ITVTStateManager _tvtStateManager;
        private readonly ITVToolsConfiguration _tvtoolsConfiguration;

        /// <summary>
        /// Constructeur du contrôleur de commandes
        /// </summary>
        /// <param name="logger">Logger pour enregistrer les événements</param>
        /// <param name="ppcCommandService">Service de gestion des commandes PPC</param>
        /// <param name="tvtStateManager">Gestionnaire d'état TVTools</param>
        /// <param name="tvtoolsConfiguration">Configuration TVTools</param>
        public CommandController(
            ILogger<CommandController> logger,
            IPPCCommandService ppcCommandService,
            ITVTStateManager tvtStateManager,
            ITVToolsConfiguration tvtoolsConfiguration)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _ppcCommandService = ppcCommandService ?? throw new ArgumentNullException(nameof(ppcCommandService));
            _tvtStateManager = tvtStateManager ?? throw new ArgumentNullException(nameof(tvtStateManager));
            _tvtoolsConfiguration = tvtoolsConfiguration ?? throw new ArgumentNullException(nameof(tvtoolsConfiguration));
        }

        /// <summary>
        /// Envoi d'une commande à une session spécifique
        /// </summary>
        /// <param name="sessionIDPPC">ID de la session émettrice</param>
        /// <param name="message">Message de commande</param>
        /// <param name="sessionID">ID de la session cible</param>
        /// <returns>Résultat de l'opération</returns>
        [ProducesResponseType(200)]
        [ProducesResponseType(500)]
        [HttpPost("/sendCommand1")]
        public async Task<ActionResult<TVToolsResponse>> SendCommand(
            [FromQuery] int sessionIDPPC,
            [FromQuery] string message,
            [FromQuery] int sessionID)
        {
            // Failures and exceptions are both reported through response.error; every path returns
            // this object, so this action never sets a 500 status itself.
            var response = new TVToolsResponse();

            try
            {
                _logger.LogInformation("Command received: PPC={PPC}, Target={Target}, Message={Message}",
                    sessionIDPPC, sessionID, message);

                // Vérification et gestion des commandes cloud (PPC = 0)
                if (sessionIDPPC == 0)
                {
                    // A zero emitter ID is answered with ok without calling the command service,
                    // so nothing is actually sent for it.
                    _logger.LogWarning("Command with sessionIDPPC=0 detected. This is a cloud command.");
                    response.res = "ok";
                    return response;
                }

                // Utiliser le service pour envoyer la commande
                bool success = await _ppcCommandService.SendCommandAsync(sessionIDPPC, message, sessionID);

                if (success)
                {
                    response.res = "ok";
                    _logger.LogInformation("Command successfully sent from PPC {SessionIDPPC} to session {SessionID}",
                        sessionIDPPC, sessionID);
                }
                else
                {
                    // A false result from the service is not an exception, so it gets a plain
                    // failure text rather than an exception message.
                    response.error = $"Failed to send command from PPC {sessionIDPPC} to session {sessionID}";
                    _logger.LogWarning("Command failed: {Error}", response.error);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing command from PPC {SessionIDPPC} to session {SessionID}",
                    sessionIDPPC, sessionID);
                // The exception message is copied into the response body that goes back to the
                // caller.
                response.error = $"Internal server error: {ex.Message}";
            }

            return response;
        }

        /// <summary>
        /// Démarrage d'une session de commande PPC
        /// </summary>
        /// <param name="sessionIDs">Liste des IDs de sessions cibles</param>
        /// <param name="message">Message de commande</param>
        /// <param name="sessionPPC">ID de la session émettrice</param>
        /// <returns>Nombre de sessions cibles initialisées</returns>
        [HttpPost("/sendCommandPPCDebut1")]
        [ProducesResponseType(200)]
        public async Task<ActionResult<int>> StartCommandSession(
            [FromQuery] int[] sessionIDs,
            [FromQuery] string message,
            [FromQuery] int sessionPPC)
        {
            // Returns 0 for an empty target list, for any thrown exception, and when the service
            // initialises no target, so a 0 alone does not tell these cases apart.
            try
            {
                _logger.LogInformation("Starting PPC command session: PPC={PPC}, Targets={TargetCount}, Message={Message}",
                    sessionPPC, sessionIDs.Length, message);

                // Vérification des paramètres
                if (sessionIDs == null || sessionIDs.Length == 0)
                {
                    _logger.LogWarning("No target sessions specified for PPC {SessionPPC}", sessionPPC);
                    return 0;
                }

                // An empty or null message is only logged; it is still passed to the service
                // unchanged.
                if (string.IsNullOrEmpty(message))
                {
                    _logger.LogWarning("Empty command message for PPC {SessionPPC}", sessionPPC);
                    // On continue malgré tout, car un message vide est peut-être valide dans ce contexte
                }

                // Utilisation du service centralisé
                int result = await _ppcCommandService.StartCommandSessionAsync(sessionPPC, sessionIDs, message);

                _logger.LogInformation("PPC command session started: {SuccessCount} targets successfully initialized", result);
                // The count comes from the service and can be lower than the number of requested
                // targets.
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error starting PPC command session {SessionPPC}", sessionPPC);
                return 0;
            }
        }
    }
}
