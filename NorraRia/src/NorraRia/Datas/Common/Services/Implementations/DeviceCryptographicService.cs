/*
 * Encrypts and decrypts strings for devices with either TripleDES or AES, and pulls device fields
 * out of a decrypted, checksummed record. The constructor reads the options and, for any mode
 * other than Legacy, loads a PFX certificate; if that fails it switches the mode to Legacy.
 * EncryptAsync picks the algorithm from the mode, while DecryptAsync picks it from whether the
 * text starts with "AES:". ExtractMatruDataAsync decrypts through DecryptAsync, checks a
 * character-sum checksum, then splits the remaining text into seven fields.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NorraRia.Datas.Common.Services.Interfaces;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Service de chiffrement adapté aux appareils
    /// avec mécanisme de transition entre TripleDES et AES
    /// </summary>
    public class DeviceCryptographicService : IDeviceCryptographicService
    {
        private readonly ILogger<DeviceCryptographicService> _logger;
        private readonly DeviceCryptographicOptions _options;
        /// <summary>
        /// Stays null in Legacy mode or after a failed load, and the AES methods throw in that
        /// case.
        /// </summary>
        private X509Certificate2 _certificate;
        /// <summary>
        /// Decoded once in the constructor and reused by both AES methods, so encryption and
        /// decryption must share the same configured IV.
        /// </summary>
        private readonly byte[] _aesIV; // Vecteur d'initialisation fixe pour AES

        // Identifiant de format pour distinguer les données chiffrées en AES
        private const string AES_IDENTIFIER = "AES:";
        
        /// <summary>
        /// The IV is decoded before the certificate step and outside any try, so a null or invalid
        /// AesIV makes construction throw even in Legacy mode.
        /// </summary>
        public DeviceCryptographicService(
            IOptions<DeviceCryptographicOptions> options,
            ILogger<DeviceCryptographicService> logger)
        {
            _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            
            // Convertir le vecteur d'initialisation de base64 en bytes
            _aesIV = Convert.FromBase64String(_options.AesIV);
            
            // Charger le certificat si nécessaire
            if (_options.Mode != Services.Interfaces.CryptoMode.Legacy)
            {
                // A certificate failure does not stop construction; the service falls back to
                // TripleDES instead.
                try
                {
                    LoadCertificate();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Erreur lors du chargement du certificat. Le mode Legacy sera utilisé.");
                    // Changing the mode here makes later calls on this instance encrypt with
                    // TripleDES and reject nothing as Modern.
                    _options.Mode = Services.Interfaces.CryptoMode.Legacy;
                }
            }
        }

        /// <summary>
        /// The path and file checks throw before the inner try, so only a load failure or a missing
        /// private key is logged here as well as in the constructor.
        /// </summary>
        private void LoadCertificate()
        {
            if (string.IsNullOrEmpty(_options.PfxCertificatePath))
            {
                throw new InvalidOperationException("Le chemin du certificat PFX n'est pas défini");
            }

            if (!File.Exists(_options.PfxCertificatePath))
            {
                throw new FileNotFoundException("Le fichier de certificat PFX n'a pas été trouvé", _options.PfxCertificatePath);
            }

            try
            {
                // Charger le certificat avec la clé privée
                var certFlags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable;
                // The password and storage flags come straight from the options; a wrong password
                // makes this constructor throw, and the catch below rethrows it.
                _certificate = new X509Certificate2(_options.PfxCertificatePath, _options.PfxPassword, certFlags);

                if (!_certificate.HasPrivateKey)
                {
                    throw new CryptographicException("Le certificat ne contient pas de clé privée");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du chargement du certificat: {Message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Null or empty input comes back unchanged rather than as ciphertext.
        /// </summary>
        public async Task<string> EncryptAsync(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }

            // Cas spécial : "melusine" n'est jamais chiffré
            if (plainText == "melusine")
            {
                return plainText;
            }

            try
            {
                // Modern and LegacyOutputModern write AES; Legacy, ModernFallbackLegacy and any
                // other value write TripleDES.
                switch (_options.Mode)
                {
                    case Services.Interfaces.CryptoMode.Modern:
                    case Services.Interfaces.CryptoMode.LegacyOutputModern:
                        return await EncryptAesAsync(plainText);

                    case Services.Interfaces.CryptoMode.Legacy:
                    case Services.Interfaces.CryptoMode.ModernFallbackLegacy:
                    default:
                        return await EncryptTripleDesAsync(plainText);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du chiffrement: {Message}", ex.Message);
                // Every failure, including a missing certificate, reaches the caller as a
                // CryptographicException with the original exception inside.
                throw new CryptographicException("Le chiffrement a échoué", ex);
            }
        }

        /// <summary>
        /// The algorithm is chosen by the "AES:" prefix, not by the mode, so AES and TripleDES data
        /// can be mixed in any mode except Modern.
        /// </summary>
        public async Task<string> DecryptAsync(string cipherText)
        {
            // Like EncryptAsync, this passes through null, empty and the "melusine" literal, so
            // that value round-trips as itself.
            if (string.IsNullOrEmpty(cipherText) || cipherText == "melusine")
            {
                return cipherText;
            }

            try
            {
                // Vérification si c'est une donnée AES identifiée
                bool isAesEncrypted = cipherText.StartsWith(AES_IDENTIFIER);

                if (isAesEncrypted)
                {
                    // En mode Modern, on refuse tout déchiffrement non-AES
                    if (_options.Mode == Services.Interfaces.CryptoMode.Modern && !cipherText.StartsWith(AES_IDENTIFIER))
                    {
                        throw new CryptographicException("Seul le mode AES est accepté en mode Modern");
                    }

                    return await DecryptAesAsync(cipherText);
                }
                else
                {
                    // En mode Modern, on ne déchiffre jamais en TripleDES
                    if (_options.Mode == Services.Interfaces.CryptoMode.Modern)
                    {
                        // This exception and the AES certificate check are both caught below and
                        // rethrown as a generic decryption failure.
                        throw new CryptographicException("Le déchiffrement TripleDES n'est pas autorisé en mode Modern");
                    }

                    // Without a prefix the whole string is read as Base64 TripleDES output; a
                    // malformed string fails in FromBase64String.
                    return await DecryptTripleDesAsync(cipherText);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du déchiffrement: {Message}", ex.Message);
                // The error is logged here before it is wrapped, so callers that swallow it still
                // leave a log entry.
                throw new CryptographicException("Le déchiffrement a échoué", ex);
            }
        }

        /// <summary>
        /// The key is the 16-byte MD5 of EncryptionKey, which TripleDES takes as a two-key key; ECB
        /// uses no IV. For example, "hello" (5 bytes) pads to one 8-byte block and becomes 12
        /// Base64 characters.
        /// </summary>
        private Task<string> EncryptTripleDesAsync(string plainText)
        {
            // Utiliser la logique de chiffrement Triple DES existante
            byte[] keyArray = GetKeyBytes(_options.EncryptionKey, true);
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(plainText);

            // A new algorithm object is built on every call and disposed at the end, so nothing is
            // shared between calls.
            using (SymmetricAlgorithm algorithm = CreateTripleDesProvider(keyArray))
            {
                using (ICryptoTransform cTransform = algorithm.CreateEncryptor())
                {
                    byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                    return Task.FromResult(Convert.ToBase64String(resultArray).Trim());
                }
            }
        }

        private Task<string> DecryptTripleDesAsync(string cipherText)
        {
            // Utiliser la logique de déchiffrement Triple DES existante
            byte[] keyArray = GetKeyBytes(_options.EncryptionKey, true);
            // The input must be exactly what EncryptTripleDesAsync produced with the same
            // EncryptionKey, or padding removal throws.
            byte[] toDecryptArray = Convert.FromBase64String(cipherText);

            using (SymmetricAlgorithm algorithm = CreateTripleDesProvider(keyArray))
            {
                using (ICryptoTransform cTransform = algorithm.CreateDecryptor())
                {
                    byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
                    return Task.FromResult(Encoding.UTF8.GetString(resultArray));
                }
            }
        }

        /// <summary>
        /// The key comes from both the certificate and EncryptionKey, so changing either one leaves
        /// earlier AES output undecryptable.
        /// </summary>
        private Task<string> EncryptAesAsync(string plainText)
        {
            if (_certificate == null)
            {
                throw new InvalidOperationException("Le certificat n'est pas chargé");
            }

            // Dériver une clé AES à partir du certificat
            byte[] keyBytes = DeriveKeyFromCertificate();

            using (var aes = Aes.Create())
            {
                aes.Key = keyBytes;
                // With a fixed IV and a fixed key, the same plaintext always gives the same
                // ciphertext.
                aes.IV = _aesIV;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                    // For example, "hello" pads to one 16-byte block, which encodes to 24 Base64
                    // characters, so the result is 28 characters long with the prefix.
                    byte[] encryptedBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

                    // Ajouter un identifiant de format pour distinguer les données chiffrées en AES des données TripleDES
                    string result = AES_IDENTIFIER + Convert.ToBase64String(encryptedBytes);
                    return Task.FromResult(result);
                }
            }
        }

        /// <summary>
        /// The caller must only pass strings that start with the prefix, because the first four
        /// characters are dropped without a check.
        /// </summary>
        private Task<string> DecryptAesAsync(string cipherText)
        {
            if (_certificate == null)
            {
                throw new InvalidOperationException("Le certificat n'est pas chargé");
            }

            // Extraire les données chiffrées (sans l'identifiant)
            string encryptedData = cipherText.Substring(AES_IDENTIFIER.Length);

            // Dériver la même clé AES que pour le chiffrement
            byte[] keyBytes = DeriveKeyFromCertificate();

            using (var aes = Aes.Create())
            {
                aes.Key = keyBytes;
                aes.IV = _aesIV;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (var decryptor = aes.CreateDecryptor())
                {
                    // Anything after the prefix that is not valid Base64 throws here, before
                    // decryption.
                    byte[] encryptedBytes = Convert.FromBase64String(encryptedData);
                    byte[] decryptedBytes = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
                    return Task.FromResult(Encoding.UTF8.GetString(decryptedBytes));
                }
            }
        }

        /// <summary>
        /// The key is rebuilt on every call with PBKDF2 (10,000 iterations, SHA-256) and is never
        /// cached. The inputs are the certificate thumbprint bytes and the UTF-8 EncryptionKey, and
        /// the output is 32 bytes, the size AES-256 needs.
        /// </summary>
        private byte[] DeriveKeyFromCertificate()
        {
            // Dériver une clé AES-256 à partir du certificat et de la clé de chiffrement en utilisant PBKDF2
            if (_certificate == null)
            {
                throw new InvalidOperationException("Le certificat n'est pas disponible");
            }

            try
            {
                // Empreinte du certificat, utilisée comme mot de passe (la clé de chiffrement sert de sel)
                byte[] salt = _certificate.GetCertHash();

                // Dériver la clé avec PBKDF2
                using (var deriveBytes = new Rfc2898DeriveBytes(
                    salt,
                    Encoding.UTF8.GetBytes(_options.EncryptionKey),
                    10000, // Nombre d'itérations
                    HashAlgorithmName.SHA256))
                {
                    // Retourner une clé de 32 octets (AES-256)
                    return deriveBytes.GetBytes(32);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la dérivation de la clé AES: {Message}", ex.Message);
                throw;
            }
        }

        // Méthodes de gestion des fournisseurs de chiffrement TripleDES
        private static SymmetricAlgorithm CreateTripleDesProvider(byte[] keyArray)
        {
            // TripleDES.Create supplies the algorithm; setting Key throws if the array is not a
            // valid TripleDES key length.
            var tdes = TripleDES.Create();
            tdes.Key = keyArray;
            // ECB needs no IV, so the key alone decides the output.
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            return tdes;
        }

        /// <summary>
        /// Both callers pass true, so the key is always the 16-byte MD5 digest, whatever the length
        /// of EncryptionKey.
        /// </summary>
        private static byte[] GetKeyBytes(string key, bool useHashing)
        {
            byte[] keyArray;
            if (useHashing)
            {
                using (var hashmd5 = MD5.Create())
                {
                    keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                }
            }
            else
            {
                // On this branch the raw bytes become the key, so the string's UTF-8 length must
                // be a valid TripleDES key size.
                keyArray = Encoding.UTF8.GetBytes(key);
            }

            return keyArray;
        }

        /// <summary>
        /// Extrait les données de l'appareil à partir d'une clé chiffrée
        /// </summary>
        /// <param name="encryptedKey">Donnée chiffrée contenant les informations de l'appareil</param>
        /// <param name="result">Objet résultat qui sera rempli avec les données extraites</param>
        /// <returns>True si l'extraction a réussi, False sinon</returns>
        public async Task<bool> ExtractMatruDataAsync(string encryptedKey, MatruDataResult result)
        {
            // Every output goes into result. On failure Name holds a short status text and the
            // method returns false.
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }
            
            // Valeurs par défaut pour les cas d'erreur
            result.Name = string.Empty;
            result.Var1 = string.Empty;
            result.Var2 = string.Empty;
            result.Var3 = string.Empty;
            result.SV1 = string.Empty;
            result.SV2 = string.Empty;
            result.SV3 = string.Empty;
            result.ErrorMessage = string.Empty;

            try
            {
                // Empty input returns before decryption, so no cryptographic error is logged for
                // it.
                if (string.IsNullOrEmpty(encryptedKey))
                {
                    result.Name = "no data";
                    return false;
                }

                // Décrypter les données
                string sFinal;
                try
                {
                    // Any decryption exception is reduced to a status here, so ErrorMessage stays
                    // empty for decryption failures.
                    sFinal = await DecryptAsync(encryptedKey);
                }
                catch
                {
                    result.Name = "decrypt problem";
                    return false;
                }

                if (string.IsNullOrEmpty(sFinal))
                {
                    result.Name = "decrypt problem";
                    return false;
                }

                // Format : données,hash
                int lastCommaIndex = sFinal.LastIndexOf(',');
                // The last comma splits the record, so the data part may itself contain commas. A
                // "melusine" input, which decrypts to itself, stops here.
                if (lastCommaIndex == -1)
                {
                    result.Name = "no ',' !!!";
                    return false;
                }

                // Séparer les données et le hash
                string hashString = sFinal.Substring(lastCommaIndex + 1);
                // For example, "a,b,c,d,e,f,g,964" gives hash text "964" and data "a,b,c,d,e,f,g".
                string dataString = sFinal.Substring(0, lastCommaIndex);

                // Vérifier le hash
                if (!uint.TryParse(hashString, out uint providedHash))
                {
                    result.Name = "invalid hash format";
                    return false;
                }

                // Calculer le hash des données et le comparer
                uint calculatedHash = CalculateHash(dataString);
                // In that example the character codes 97 to 103 add up to 700, plus six commas at
                // 44 each, which gives 964, so the check passes.
                if (calculatedHash != providedHash)
                {
                    result.Name = "Bad Hash";
                    return false;
                }

                // Extraire les champs
                return ExtractFields(dataString, result);
            }
            catch (Exception ex)
            {
                // Only unexpected errors after decryption end up here, and they are the only
                // failures that fill ErrorMessage.
                result.ErrorMessage = "Error extracting MatruData: " + ex.Message;
                _logger.LogError(ex, "Error extracting MatruData: {Message}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Calcule le hash des données (somme simpliste des codes de caractères)
        /// </summary>
        private uint CalculateHash(string input)
        {
            // Empty data gives 0, so a decrypted ",0" passes the check and then fails only on the
            // field count.
            if (string.IsNullOrEmpty(input))
                return 0;

            uint sum = 0;
            for (int i = 0; i < input.Length; i++)
            {
                // Each UTF-16 code unit adds its numeric value, so reordering characters does not
                // change the sum. In C#'s default unchecked context the uint wraps on overflow.
                sum += input[i];
            }
            return sum;
        }

        /// <summary>
        /// Extrait les champs de données
        /// </summary>
        private bool ExtractFields(string data, MatruDataResult result)
        {
            // The data is split on every comma, with no quoting, so a field cannot contain a
            // comma.
            string[] fields = data.Split(',');
            // With fewer than seven fields the method returns false and Name stays empty, with no
            // status text.
            if (fields.Length < 7)
            {
                return false;
            }

            // Only the first seven fields are used; any fields after them are ignored.
            result.Name = fields[0];
            result.Var1 = fields[1];
            result.Var2 = fields[2];
            result.Var3 = fields[3];
            result.SV1 = fields[4];
            result.SV2 = fields[5];
            result.SV3 = fields[6];

            return true;
        }
    }
}
