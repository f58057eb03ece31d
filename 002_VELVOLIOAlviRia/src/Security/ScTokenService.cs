/*
 * Issues and checks expiring tokens by delegating to RSAToken; verification adds an expiry check
 * on top of parsing.
 */
using System;

namespace VELVOLIO.AlviRia.Security
{
    public class ScTokenService
    {
        /// <summary>
        ///  Generate Token String with UTC ExpDate
        /// </summary>
        /// <param name="value"></param>
        /// <param name="expires"></param>
        /// <returns></returns>
        public string GenerateTokenString(string value, DateTime expires)
        {
            var rsaToken = new VELVOLIO.AlviRia.RSAToken();
            return rsaToken.GenerateTokenString(value, expires);
        }

        public RSAToken VerifyTokenString(string tokenString)
        {
            if (string.IsNullOrWhiteSpace(tokenString)) return null;
            var rsaToken = new VELVOLIO.AlviRia.RSAToken();
            rsaToken = rsaToken.FromTokenString(tokenString);
            // Expires is compared with DateTime.UtcNow, so an expiry given in local time shifts
            // the window. A token expiring exactly now is rejected.
            if (rsaToken != null && rsaToken.Expires > DateTime.UtcNow)
                return rsaToken;
            return null;
        }
    }
}
