namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// GroupName and Members have no initialiser, so they stay null until set.
    /// </summary>
    public class SyncGroupInfo
    {
        public string GroupName { get; set; }
        public bool IsMaster { get; set; }
        public List<int> Members { get; set; }
    }

    public class DeviceInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
    }

    public class StatisticsEntry
    {
        public int DeviceId { get; set; }
        public int MediaId { get; set; }
        public int Type { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// What a licence key holds once decrypted.
    /// </summary>
    public class MatruDataResult
    {
        /// <summary>
        /// Every member starts as null; ErrorMessage sits beside the decrypted values.
        /// </summary>
        public string Name { get; set; }
        public string Var1 { get; set; }
        public string Var2 { get; set; }
        public string Var3 { get; set; }
        public string SV1 { get; set; }
        public string SV2 { get; set; }
        public string SV3 { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// The string members start as null until set.
    /// </summary>
    public class DeviceCryptographicOptions
    {
        public CryptoMode Mode { get; set; }
        public string EncryptionKey { get; set; }
        public string AesIV { get; set; }
        public string PfxCertificatePath { get; set; }
        public string PfxPassword { get; set; }
    }
}
