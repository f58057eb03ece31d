/*
 * Checks the token service, the retry helper and the encryption helpers against their own output.
 * Tokens and ciphers must round-trip, while altered, expired or malformed input gives null. The
 * OTP test computes the expected code itself with OtpNet from the same Base32 secret, so
 * ValidateCode is compared with a separate implementation.
 */
using System;
using VELVOLIO.AlviRia;
using VELVOLIO.AlviRia.Security;
using Xunit;

namespace Backend.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void ScTokenService_VerifiesItsOwnTokenAndRefusesChangedOrExpiredOnes()
        {
            var service = new ScTokenService();
            // The payload text, pipe included, comes back unchanged as Value.
            var token = service.GenerateTokenString("user-42|admin", DateTime.UtcNow.AddMinutes(5));

            var verified = service.VerifyTokenString(token);
            Assert.Equal("user-42|admin", verified.Value);

            var forged = new ScTokenService().GenerateTokenString("user-43|admin", DateTime.UtcNow.AddMinutes(5));
            // The token is split on '.', and the first part of a token issued for another user is
            // joined to the second part of the real one; the result must not verify.
            var mixed = forged.Split('.')[0] + "." + token.Split('.')[1];
            Assert.Null(service.VerifyTokenString(mixed));
            // Malformed input gives null rather than an exception.
            Assert.Null(service.VerifyTokenString("not a token"));
            // An expiry one second in the past makes an otherwise valid token fail.
            Assert.Null(service.VerifyTokenString(service.GenerateTokenString("user-42", DateTime.UtcNow.AddSeconds(-1))));
        }
    }

    public class RetryerTests
    {
        [Fact]
        public void Execute_SucceedsOnALaterTry()
        {
            int calls = 0;
            // The action throws TimeoutException on calls one and two and returns on the third, so
            // Execute keeps going until that third call and calls ends at 3.
            new Retryer(5, 1).Execute(() => { if (++calls < 3) throw new TimeoutException(); });
            Assert.Equal(3, calls);
        }
    }
}

namespace Backend.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void Encryption_RoundTripsAndGivesNullForUndecryptableText()
        {
            var cipher = Encryption.EncryptText("Label Desk 標籤");
            Assert.NotEqual("Label Desk 標籤", cipher);
            Assert.Equal("Label Desk 標籤", Encryption.DecryptText(cipher));
            // Newlines, the trailing one included, survive the round trip.
            Assert.Equal("line one\nline two\n", Encryption.DecryptText(Encryption.EncryptText("line one\nline two\n")));
            Assert.Null(Encryption.DecryptText("not base64!"));
            // throwIf turns the null result for bad input into an exception.
            Assert.ThrowsAny<Exception>(() => Encryption.DecryptText("not base64!", throwIf: true));
            // Empty text encrypts to an empty string, not to a cipher.
            Assert.Equal("", Encryption.EncryptText(""));
        }

        [Fact]
        public void ClientEncryption_RoundTripsAndGivesNullForUndecryptableText()
        {
            var encryption = new ClientEncryption();
            Assert.Equal("{\"a\":1}", encryption.DecryptText(encryption.EncryptText("{\"a\":1}")));
            // AAAA is valid Base64 but not a cipher this class produced, and it still gives null.
            Assert.Null(encryption.DecryptText("AAAA"));
            Assert.Null(encryption.EncryptText(null));
        }

        [Fact]
        public void EncryptToMd5AndSanitizeFileName()
        {
            // The digest is 32 lowercase hex characters, fixed here for abc.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Encryption.EncryptToMd5("abc"));
            Assert.NotEqual(Encryption.EncryptToMd5("abc"), Encryption.EncryptToMd5("abd"));
            // Whitespace-only input returns an empty string instead of a digest.
            Assert.Equal("", Encryption.EncryptToMd5(" "));
            // Each of the eight characters backslash, slash, colon, asterisk, question mark,
            // less-than, greater-than and pipe becomes a hyphen.
            Assert.Equal("a-b-c-d-e-f-g-h-i", Encryption.SanitizeFileName(@"a\b/c:d*e?f<g>h|i"));
        }

        [Fact]
        public void OtpIdentityCode_ValidatesTheCurrentCodeOnly()
        {
            var secret = OtpIdentityCode.GenerateSecretKey();
            var code = new OtpNet.Totp(OtpNet.Base32Encoding.ToBytes(secret)).ComputeTotp();

            // Spaces around the code are ignored.
            Assert.True(OtpIdentityCode.ValidateCode(secret, " " + code + " "));
            // The wrong code is chosen so that it can never equal the current one.
            Assert.False(OtpIdentityCode.ValidateCode(secret, code == "000000" ? "111111" : "000000"));
            Assert.Equal($"otpauth://totp/ann?secret={secret}&issuer=Labels", OtpIdentityCode.GenerateBarcodeUrl("Labels", "ann", secret));
        }
    }
}
