/*
 * Encrypts plaintext AI API keys in the appsettings.json next to the binaries, once at host
 * startup. The hosted service's StartAsync calls EncryptAIKeysIfNeeded synchronously. That method
 * reads three key values from IConfiguration and asks ApiKeyDecryptionService whether each one is
 * already encrypted. It encrypts any plaintext key, rewrites it into the file's text, and writes
 * the file once if anything changed. Failures in either class are logged and swallowed rather than
 * stopping startup.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NorraRia.Datas.Common.Security;

namespace NorraRia.Datas.Common.Services.AI;

/// <summary>
/// Hosted Service pour encrypter automatiquement les cl√©s AI API au d√©marrage
/// </summary>
public class AIConfigurationEncryptionHostedService : IHostedService
{
	private readonly AIConfigurationEncryptionService _encryptionService;
	private readonly ILogger<AIConfigurationEncryptionHostedService> _logger;

	public AIConfigurationEncryptionHostedService(
		AIConfigurationEncryptionService encryptionService,
		ILogger<AIConfigurationEncryptionHostedService> logger)
	{
		_encryptionService = encryptionService;
		_logger = logger;
	}

	/// <summary>
	/// The cancellation token is ignored. All the work finishes before the returned task, which is
	/// already completed.
	/// </summary>
	public Task StartAsync(CancellationToken cancellationToken)
	{
		try
		{
			_logger.LogInformation("[AIEncryption] Checking AI keys encryption at startup...");
			
			// Points at the appsettings.json next to the binaries, which may differ from where
			// configuration was actually loaded.
			var appSettingsPath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
			// Runs synchronously at startup; errors are logged and never stop the host from
			// starting.
			_encryptionService.EncryptAIKeysIfNeeded(appSettingsPath);
			
			_logger.LogInformation("[AIEncryption] AI keys encryption check completed successfully");
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "[AIEncryption] Error during AI keys encryption check");
		}

		// This is returned even after a logged error, so the host treats this service's start as
		// successful.
		return Task.CompletedTask;
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		// There is nothing to undo on shutdown, because the encryption runs only during start.
		return Task.CompletedTask;
	}
}

/// <summary>
/// Service pour encrypter automatiquement les cl√©s AI API dans appsettings.json
/// </summary>
public partial class AIConfigurationEncryptionService
{
	private readonly IConfiguration _configuration;
	private readonly ApiKeyDecryptionService _apiKeyDecryptionService;
	private readonly ILogger<AIConfigurationEncryptionService> _logger;

	public AIConfigurationEncryptionService(
		IConfiguration configuration,
		ApiKeyDecryptionService apiKeyDecryptionService,
		ILogger<AIConfigurationEncryptionService> logger)
	{
		_configuration = configuration;
		_apiKeyDecryptionService = apiKeyDecryptionService;
		_logger = logger;
	}

	/// <summary>
	/// Encrypt les cl√©s AI API en plaintext dans appsettings.json
	/// Sections prot√©g√©es : AIProviders:Claude:ApiKey, AIProviders:OpenAI:ApiKey, Translation:ClaudeApiKey
	/// </summary>
	public void EncryptAIKeysIfNeeded(string appSettingsPath)
	{
		try
		{
			if (!File.Exists(appSettingsPath))
			{
				_logger.LogWarning("[AIEncryption] appsettings.json not found at {Path}", appSettingsPath);
				return;
			}

			_logger.LogInformation("[AIEncryption] Reading appsettings.json from: {Path}", appSettingsPath);
			
			// Any of the three branches can set this flag. It alone decides whether the file is
			// backed up and rewritten, so an all-encrypted or empty set of keys leaves the file
			// untouched.
			var needsEncryption = false;
			var content = File.ReadAllText(appSettingsPath);
			var updatedContent = content;

			// 1. V√©rifier AIProviders:Claude:ApiKey
			var claudeApiKey = _configuration.GetValue<string>("AIProviders:Claude:ApiKey");

			// Only presence and length are logged, never the key itself. The value checked comes
			// from the merged IConfiguration, not from the file text read above.
			_logger.LogInformation("[AIEncryption] AIProviders:Claude:ApiKey found: {HasValue}, Length: {Length}",
				!string.IsNullOrWhiteSpace(claudeApiKey), claudeApiKey?.Length ?? 0);

			// Missing or whitespace-only keys skip both branches and write no further log. A value
			// that IsEncrypted reports as encrypted is left as it is.
			if (!string.IsNullOrWhiteSpace(claudeApiKey) && !_apiKeyDecryptionService.IsEncrypted(claudeApiKey))
			{
				_logger.LogWarning("[AIEncryption] AIProviders:Claude:ApiKey is plaintext - encrypting...");
				var encrypted = _apiKeyDecryptionService.EncryptApiKey(claudeApiKey);
				// Each replacement works on the text from the previous step, so all three updates
				// accumulate into a single write.
				updatedContent = UpdateJsonKeyInSection(updatedContent, "ApiKey", encrypted, "Claude");
				needsEncryption = true;
				_logger.LogInformation("[AIEncryption] AIProviders:Claude:ApiKey encrypted successfully");
			}
			else if (!string.IsNullOrWhiteSpace(claudeApiKey))
			{
				_logger.LogInformation("[AIEncryption] AIProviders:Claude:ApiKey already encrypted");
			}

			// 2. V√©rifier AIProviders:OpenAI:ApiKey
			var openAiApiKey = _configuration.GetValue<string>("AIProviders:OpenAI:ApiKey");

			_logger.LogInformation("[AIEncryption] AIProviders:OpenAI:ApiKey found: {HasValue}, Length: {Length}",
				!string.IsNullOrWhiteSpace(openAiApiKey), openAiApiKey?.Length ?? 0);

			if (!string.IsNullOrWhiteSpace(openAiApiKey) && !_apiKeyDecryptionService.IsEncrypted(openAiApiKey))
			{
				_logger.LogWarning("[AIEncryption] AIProviders:OpenAI:ApiKey is plaintext - encrypting...");
				var encrypted = _apiKeyDecryptionService.EncryptApiKey(openAiApiKey);
				updatedContent = UpdateJsonKeyInSection(updatedContent, "ApiKey", encrypted, "OpenAI");
				needsEncryption = true;
				_logger.LogInformation("[AIEncryption] AIProviders:OpenAI:ApiKey encrypted successfully");
			}
			else if (!string.IsNullOrWhiteSpace(openAiApiKey))
			{
				_logger.LogInformation("[AIEncryption] AIProviders:OpenAI:ApiKey already encrypted");
			}

			// 3. V√©rifier Translation:ClaudeApiKey
			var translationClaudeApiKey = _configuration.GetValue<string>("Translation:ClaudeApiKey");
			// Unlike the two provider keys, this one gets no presence log before the check. Inside
			// its section the property is named ClaudeApiKey rather than ApiKey.
			if (!string.IsNullOrWhiteSpace(translationClaudeApiKey) &&
				!_apiKeyDecryptionService.IsEncrypted(translationClaudeApiKey))
			{
				_logger.LogWarning("[AIEncryption] Translation:ClaudeApiKey is plaintext - encrypting...");
				var encrypted = _apiKeyDecryptionService.EncryptApiKey(translationClaudeApiKey);
				updatedContent = UpdateJsonKeyInSection(updatedContent, "ClaudeApiKey", encrypted, "Translation");
				needsEncryption = true;
				_logger.LogInformation("[AIEncryption] Translation:ClaudeApiKey encrypted successfully");
			}
			else if (!string.IsNullOrWhiteSpace(translationClaudeApiKey))
			{
				_logger.LogInformation("[AIEncryption] Translation:ClaudeApiKey already encrypted or not present");
			}

			if (needsEncryption)
			{
				// Sauvegarder backup
				var backupPath = $"{appSettingsPath}.backup.{DateTime.UtcNow:yyyyMMdd_HHmmss}";
				// The backup name follows the pattern appsettings.json.backup.yyyyMMdd_HHmmss; for
				// example, a run at 14:05:09 UTC ends in _140509. Overwrite is allowed, so a
				// second run in the same second replaces the copy.
				File.Copy(appSettingsPath, backupPath, true);
				_logger.LogInformation("[AIEncryption] Backup created: {BackupPath}", backupPath);

				// Sauvegarder appsettings.json avec cl√©s encrypt√©es
				File.WriteAllText(appSettingsPath, updatedContent);
				// The backup is removed only after the write returns. If WriteAllText throws,
				// Delete is skipped and the copy stays beside the file.
				File.Delete(backupPath);
				_logger.LogInformation("[AIEncryption] appsettings.json updated with encrypted AI keys");
			}
			else
			{
				_logger.LogDebug("[AIEncryption] No plaintext AI keys found - no changes needed");
			}
		}
		catch (Exception ex)
		{
			// This covers read, encryption and write errors. An exception before the write leaves
			// appsettings.json unchanged.
			_logger.LogError(ex, "[AIEncryption] Error encrypting AI keys in appsettings.json");
		}
	}
}
