/*
 * Encrypts and decrypts text with Rijndael in CBC mode with PKCS7 padding, carrying ciphertext as
 * Base64. EncryptText and DecryptText derive the key and IV from GetPrivateKey and pass the byte
 * arrays to the private helpers. Those helpers check their arguments and run the transform through
 * a CryptoStream over a MemoryStream. Output of EncryptText round-trips only through DecryptText
 * of this class, because the helpers in Encryption use another cipher and another text encoding.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VELVOLIO.AlviRia.Security
{
    public class ClientEncryption
    {
        public ClientEncryption()
        {
            this.Secret = "SECRET_PLACEHOLDER";
        }
        public string Secret { get; set; }
        public string GetPrivateKey()
        {
            return "KEY_PLACEHOLDER1";
        }

        public string DecryptText(string cipherText)
        {
            // Null or empty input returns null, and any failure below (bad Base64, wrong padding
            // or wrong key) also returns null, so callers cannot tell these cases apart.
            if (String.IsNullOrEmpty(cipherText)) return null;
            try
            {
                byte[] key = Encoding.UTF8.GetBytes(GetPrivateKey());
                // Key and IV are both taken from GetPrivateKey. An IV must be 16 bytes for the
                // 128-bit block, so that string must encode to exactly 16 UTF-8 bytes.
                byte[] iv = Encoding.UTF8.GetBytes(GetPrivateKey());
                byte[] bytes_CipherText = Convert.FromBase64String(cipherText);
                string result = DecryptStringFromBytes(bytes_CipherText, key, iv);
                return result;
            }
            catch
            {
                return null;
            }

        }

        public string EncryptText(string plainText)
        {
            // Unlike DecryptText there is no catch here, so cryptographic or encoding errors
            // propagate to the caller.
            if (String.IsNullOrEmpty(plainText)) return null;
            byte[] key = Encoding.UTF8.GetBytes(GetPrivateKey());
            byte[] iv = Encoding.UTF8.GetBytes(GetPrivateKey());
            byte[] bytes_PlainText = EncryptStringToBytes(plainText, key, iv);
            string result = Convert.ToBase64String(bytes_PlainText);
            return result;
        }

        private string DecryptStringFromBytes(byte[] cipherText, byte[] key, byte[] iv)
        {
            // Empty arrays are rejected with ArgumentNullException, the same as nulls.
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("key");
            }
            if (iv == null || iv.Length == 0)
            {
                throw new ArgumentNullException("key");
            }
            string plaintext = null;
            using (var rijAlg = new RijndaelManaged())
            {
                rijAlg.Mode = CipherMode.CBC;
                rijAlg.Padding = PaddingMode.PKCS7;
                rijAlg.FeedbackSize = 128;
                rijAlg.Key = key;
                rijAlg.IV = iv;
                ICryptoTransform dencryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
                using (MemoryStream memoryStream = new MemoryStream(cipherText))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, dencryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader readerStream = new StreamReader(cryptoStream))
                        {
                            // StreamReader decodes the plaintext as UTF-8, which matches
                            // StreamWriter's default on the encrypting side.
                            plaintext = readerStream.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;

        }

        private byte[] EncryptStringToBytes(string plainText, byte[] key, byte[] iv)
        {
            if (string.IsNullOrEmpty(plainText) || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("key");
            }
            if (iv == null || iv.Length == 0)
            {
                throw new ArgumentNullException("key");
            }
            byte[] encrypted;
            using (var rijAlg = new RijndaelManaged())
            {
                rijAlg.Mode = CipherMode.CBC;
                rijAlg.Padding = PaddingMode.PKCS7;
                rijAlg.FeedbackSize = 128;
                rijAlg.Key = key;
                rijAlg.IV = iv;
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter writerStream = new StreamWriter(cryptoStream))
                        {
                            writerStream.Write(plainText);
                        }
                        // This runs only after the StreamWriter's using block ends, because
                        // disposing the writer closes the CryptoStream, which writes the final
                        // padded block. MemoryStream.ToArray still works on the closed stream.
                        encrypted = memoryStream.ToArray();
                    }

                }
            }
            return encrypted;
        }



    }
}
