using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using VELVOLIO.AlviRia.Configuration;

namespace VELVOLIO.AlviRia
{
    /// <summary>
    /// A value with its UTC expiry, signed with the RSA key (XML form) of the "RSATokenKey" app
    /// setting. The token text is Base64(value|expiry ticks) "." Base64(signature).
    /// </summary>
    public class RSAToken
    {
        private const string KeySettingName = "RSATokenKey";

        public string Value { get; set; }

        public DateTime Expires { get; set; }

        public string GenerateTokenString(string value, DateTime expires)
        {
            byte[] payload = Encoding.UTF8.GetBytes(value + "|" + expires.Ticks.ToString(CultureInfo.InvariantCulture));
            using (var rsa = CreateRsa())
            {
                byte[] signature = rsa.SignData(payload, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return Convert.ToBase64String(payload) + "." + Convert.ToBase64String(signature);
            }
        }

        /// <summary>
        /// Returns null when the text is not a token or its signature does not match; expiry is the
        /// caller's check.
        /// </summary>
        public RSAToken FromTokenString(string tokenString)
        {
            try
            {
                string[] parts = tokenString.Split('.');
                if (parts.Length != 2)
                    return null;

                byte[] payload = Convert.FromBase64String(parts[0]);
                byte[] signature = Convert.FromBase64String(parts[1]);
                using (var rsa = CreateRsa())
                {
                    if (!rsa.VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                        return null;
                }

                string text = Encoding.UTF8.GetString(payload);
                int separator = text.LastIndexOf('|');
                long ticks = long.Parse(text.Substring(separator + 1), CultureInfo.InvariantCulture);
                return new RSAToken { Value = text.Substring(0, separator), Expires = new DateTime(ticks, DateTimeKind.Utc) };
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static RSA CreateRsa()
        {
            var rsa = RSA.Create();
            rsa.FromXmlString(AlviRiaConfig.GetAppSetting(KeySettingName));
            return rsa;
        }
    }
}
