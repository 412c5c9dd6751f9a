using NorraRia.Datas.Common.Services.Implementations;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Taken from the public members of DeviceCryptographicService.
    /// </summary>
    public interface IDeviceCryptographicService
    {
        Task<string> EncryptAsync(string plainText);
        Task<string> DecryptAsync(string cipherText);
        Task<bool> ExtractMatruDataAsync(string encryptedKey, MatruDataResult result);
    }
}
