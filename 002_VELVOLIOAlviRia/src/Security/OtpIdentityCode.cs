/*
 * Supports TOTP two-factor codes through Otp.NET. It creates a random 20-byte secret shared as
 * Base32, builds an otpauth URI for authenticator apps, and checks 6-digit SHA1 codes on 30-second
 * steps.
 */
using OtpNet;
using System;

namespace VELVOLIO.AlviRia.Security
{
    public class OtpIdentityCode
    {
        public static string GenerateSecretKey()
        {
            byte[] key = KeyGeneration.GenerateRandomKey(20);
            string base32Key = Base32Encoding.ToString(key);
            return base32Key;
        }

        public static string GenerateBarcodeUrl(string issuer, string name, string secretKey)
        {
            var result = $"otpauth://totp/{Uri.EscapeDataString(name)}?secret={secretKey}&issuer={Uri.EscapeDataString(issuer)}";
            return result;
        }

        public static bool ValidateCode(string secretKey, string code)
        {
            byte[] secretKeyBytes = Base32Encoding.ToBytes(secretKey);

            long timeStepMatched = 0;
            OtpNet.Totp totp = new OtpNet.Totp(secretKeyBytes, 30, OtpHashMode.Sha1, 6, null);
            // Window (0, 1) accepts the current step and the next one, but not the previous step;
            // a null code throws on Trim.
            var valid = totp.VerifyTotp(code.Trim(), out timeStepMatched, new VerificationWindow(0, 1));
            if (valid)
            {
                return true;
            }
            return false;
        }
    }
}
