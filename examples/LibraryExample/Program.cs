/*
 * Prints product settings, counts how often three cache reads with a loader run it, converts a
 * zero-padded number, round-trips a text through encryption, and checks a token and a tampered
 * copy of it.
 */
using System;
using VELVOLIO.AlviRia.Caching;
using VELVOLIO.AlviRia.Configuration;
using VELVOLIO.AlviRia.Core;
using VELVOLIO.AlviRia.Security;

namespace LibraryExample
{
    /// <summary>
    /// A caller of VELVOLIO.AlviRia: settings, the cache, a conversion, an encryption and a token.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            Console.WriteLine("Product: " + AlviRiaConfig.Product.ProductName + ", languages " + string.Join(", ", AlviRiaConfig.Product.Languages));
            Console.WriteLine("Export limit: " + AlviRiaConfig.Develop.ExportLimitRecoreds);

            var cache = CacheManagerFactory.Create();
            // loads counts how many of the three Get calls below ran the loader, and is printed
            // next to the value read back.
            int loads = 0;
            for (int i = 0; i < 3; i++)
                cache.Get("example.answer", 5, () => { loads++; return 6 * 7; });
            Console.WriteLine("Cached answer: " + cache.Get<int>("example.answer") + " (loaded " + loads + " time)");

            Console.WriteLine("\"0042\" as int: " + TypeConverterHelper.Convert<int>("0042"));

            string cipher = Encryption.EncryptText("label 4710012345678");
            Console.WriteLine("Encrypted: " + cipher + " -> " + Encryption.DecryptText(cipher));

            var tokens = new ScTokenService();
            string token = tokens.GenerateTokenString("user LABEL01", DateTime.UtcNow.AddMinutes(10));
            // Prefixing x changes the token text; a null result prints refused through ?. and ??.
            Console.WriteLine("Token for: " + tokens.VerifyTokenString(token).Value + ", tampered token: " + (tokens.VerifyTokenString("x" + token)?.Value ?? "refused"));
        }
    }
}
