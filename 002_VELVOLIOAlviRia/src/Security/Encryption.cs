/*
 * Static helpers for TripleDES text encryption to Base64, for file-name cleanup and for MD5 hex
 * hashing. EncryptText and DecryptText build the key and IV from one static string and pass them
 * to the memory-stream helpers, which encode the text as UTF-16 (UnicodeEncoding) on both sides.
 * Ciphertext from ClientEncryption, which uses Rijndael and UTF-8, does not decrypt here.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VELVOLIO.AlviRia.Security
{
    public static class Encryption
    {
        static string encryptionPrivateKey = "ENCRYPTION_KEY_PLACEHOLDER";

        public static string EncryptText(string plainText)
        {
            // Null or empty input is returned unchanged rather than as null, unlike
            // ClientEncryption.
            if (String.IsNullOrEmpty(plainText)) return plainText;
            TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();
            // The key is the ASCII bytes of the first 16 characters, a two-key TripleDES key. The
            // IV is the 8 characters from index 8, matching the 8-byte block size. A shorter
            // string makes Substring throw.
            tdesProvider.Key = new ASCIIEncoding().GetBytes(encryptionPrivateKey.Substring(0, 16));
            tdesProvider.IV = new ASCIIEncoding().GetBytes(encryptionPrivateKey.Substring(8, 8));
            byte[] encryptedData = EncryptTextToMemory(plainText, tdesProvider.Key, tdesProvider.IV);
            return Convert.ToBase64String(encryptedData);

        }

        public static string DecryptText(string cipherText, bool throwIf = false)
        {
            if (String.IsNullOrEmpty(cipherText)) return cipherText;

            try
            {
                TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();
                tdesProvider.Key = new ASCIIEncoding().GetBytes(encryptionPrivateKey.Substring(0, 16));
                tdesProvider.IV = new ASCIIEncoding().GetBytes(encryptionPrivateKey.Substring(8, 8));

                byte[] data = Convert.FromBase64String(cipherText);
                return DecryptTextFromMemory(data, tdesProvider.Key, tdesProvider.IV);
            }
            catch
            {
                // With throwIf false, every failure, including bad Base64 or bad padding, yields
                // null; with throwIf true the original exception is rethrown.
                if (throwIf) throw;
                return null;
            }
        }

        private static byte[] EncryptTextToMemory(String data, byte[] key, byte[] iv)
        {
            MemoryStream mStream = null;
            CryptoStream encStream = null;
            try
            {
                mStream = new MemoryStream();
                encStream = new CryptoStream(mStream, new TripleDESCryptoServiceProvider().CreateEncryptor(key, iv), CryptoStreamMode.Write);

                byte[] buffer = (new UnicodeEncoding()).GetBytes(data);
                encStream.Write(buffer, 0, buffer.Length);
                // FlushFinalBlock writes the padded last block into mStream; without it, ToArray
                // would miss that block.
                encStream.FlushFinalBlock();

                //Return encrypted data
                return mStream.ToArray();
            }
            finally
            {
                if (mStream != null)
                    mStream.Close();
                if (encStream != null)
                    encStream.Close();
            }
        }

        private static String DecryptTextFromMemory(byte[] data, byte[] key, byte[] iv)
        {
            MemoryStream msDecrypt = null;
            CryptoStream csDecrypt = null;
            StreamReader srDecrypt = null;

            try
            {
                msDecrypt = new MemoryStream(data);
                csDecrypt = new CryptoStream(msDecrypt, new TripleDESCryptoServiceProvider().CreateDecryptor(key, iv), CryptoStreamMode.Read);
                // The text must be decoded with UnicodeEncoding because EncryptTextToMemory
                // encoded it that way.
                srDecrypt = new StreamReader(csDecrypt, new UnicodeEncoding());

                return srDecrypt.ReadToEnd();
            }
            finally
            {
                if (msDecrypt != null)
                    msDecrypt.Close();
                if (csDecrypt != null)
                    csDecrypt.Close();
                if (srDecrypt != null)
                    srDecrypt.Close();
            }
        }

        /// <summary>
        /// Replaces each of \ / : * ? &lt; &gt; | with a hyphen, so "a/b:c?.txt" becomes
        /// "a-b-c-.txt". A null name throws NullReferenceException.
        /// </summary>
        public static string SanitizeFileName(string fileName)
        {
            var result = fileName.Replace("\\", "-");
            result = result.Replace("/", "-");
            result = result.Replace(":", "-");
            result = result.Replace("*", "-");
            result = result.Replace("?", "-");
            result = result.Replace("<", "-");
            result = result.Replace(">", "-");
            result = result.Replace("|", "-");
            return result;
        }

        public static string EncryptToMd5(string input)
        {
            // Null, empty or whitespace input gives an empty string instead of a hash.
            if (string.IsNullOrWhiteSpace(input)) return "";
            using (var md5Hash = MD5.Create())
            {
                // Encoding.Default depends on the runtime and the system code page, so non-ASCII
                // input can hash differently between machines.
                var hash = md5Hash.ComputeHash(System.Text.Encoding.Default.GetBytes(input));

                // Create a new Stringbuilder to collect the bytes
                // and create a string.
                StringBuilder sBuilder = new StringBuilder();

                // Loop through each byte of the hashed data 
                // and format each one as a hexadecimal string.
                for (var i = 0; i < hash.Length; i++)
                {
                    // The x2 format gives two lowercase hex digits per byte, so byte 10 becomes 0a
                    // and the 16-byte MD5 yields 32 characters.
                    sBuilder.Append(hash[i].ToString("x2"));
                }

                // Return the hexadecimal string.
                return sBuilder.ToString();
            }

        }
    }
}
