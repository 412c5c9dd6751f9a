// Stand-in for the Google.Authenticator library, which no registry serves. Only the members that
// DorvoMex calls, written from those calls; the time-based codes (RFC 6238) come from Otp.NET.
using System;
using System.Text;
using OtpNet;

namespace Google.Authenticator
{
    public class SetupCode
    {
        public string Account { get; set; }
        public string ManualEntryKey { get; set; }
        public string QrCodeSetupImageUrl { get; set; }
    }

    public class TwoFactorAuthenticator
    {
        /// <summary>
        /// The key is the account's secret text; the manual entry key is its Base32 form and the
        /// image URL an otpauth:// URI (no QR image is drawn: qrPixelsPerModule is not used).
        /// </summary>
        public SetupCode GenerateSetupCode(string issuer, string accountTitleNoSpaces, string accountSecretKey, bool secretIsBase32, int qrPixelsPerModule)
        {
            byte[] key = secretIsBase32 ? Base32Encoding.ToBytes(accountSecretKey) : Encoding.UTF8.GetBytes(accountSecretKey);
            string manual = Base32Encoding.ToString(key).TrimEnd('=');
            string account = (accountTitleNoSpaces ?? "").Replace(" ", "");
            string uri = "otpauth://totp/" + Uri.EscapeDataString(issuer) + ":" + Uri.EscapeDataString(account)
                + "?secret=" + manual + "&issuer=" + Uri.EscapeDataString(issuer);
            return new SetupCode { Account = account, ManualEntryKey = manual, QrCodeSetupImageUrl = uri };
        }

        /// <summary>
        /// True when the 6-digit PIN matches the current 30-second step, or one step before or after.
        /// </summary>
        public bool ValidateTwoFactorPIN(string accountSecretKey, string twoFactorCodeFromClient, bool secretIsBase32)
        {
            if (string.IsNullOrEmpty(accountSecretKey) || string.IsNullOrEmpty(twoFactorCodeFromClient)) return false;
            byte[] key = secretIsBase32 ? Base32Encoding.ToBytes(accountSecretKey) : Encoding.UTF8.GetBytes(accountSecretKey);
            Totp totp = new Totp(key);
            long step;
            return totp.VerifyTotp(twoFactorCodeFromClient.Trim(), out step, new VerificationWindow(1, 1));
        }
    }
}
