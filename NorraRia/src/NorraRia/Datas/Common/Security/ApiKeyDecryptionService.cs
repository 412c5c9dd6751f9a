using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Configuration;

namespace NorraRia.Datas.Common.Security
{
    /// <summary>
    /// Encrypts the AI providers' API keys kept in appsettings.json ("ENC:" + AES of the key),
    /// with the secret of "Secrets:ApiKeyEncryptionKey"; without that secret nothing is encrypted.
    /// </summary>
    public class ApiKeyDecryptionService
    {
        private const string Prefix = "ENC:";
        private readonly string _secret;

        public ApiKeyDecryptionService(IConfiguration configuration)
        {
            _secret = configuration["Secrets:ApiKeyEncryptionKey"];
        }

        public bool IsEncrypted(string value)
        {
            return value != null && value.StartsWith(Prefix, StringComparison.Ordinal);
        }

        public string EncryptApiKey(string apiKey)
        {
            if (string.IsNullOrEmpty(_secret))
            {
                throw new InvalidOperationException("Secrets:ApiKeyEncryptionKey is not set");
            }
            using Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(_secret));
            aes.GenerateIV();
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(apiKey), aes.IV);
            return Prefix + Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }
    }
}
