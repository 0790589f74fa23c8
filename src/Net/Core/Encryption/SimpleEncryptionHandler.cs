/*
 * Encrypts and decrypts text with DES. Encrypt turns UTF-8 text into Base64 cipher text, and
 * Decrypt reverses that. Both derive the key and the IV from plain strings through
 * GetSpecifiedByteArray. On any error they return false, and the ref output then keeps the value
 * it had before the call.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Net.Core.Encryption
{
    public class SimpleEncryptionHandler
    {
        #region Public Methods

        /// <summary>
        /// Decryption only succeeds with the same key and iv strings that Encrypt used.
        /// </summary>
        public static bool Decrypt(string encrypt, string key, string iv, ref string outDecrypt)
        {
            try
            {
                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                provider.Key = GetSpecifiedByteArray(key);
                provider.IV = GetSpecifiedByteArray(iv);

                byte[] input = Convert.FromBase64String(encrypt);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, provider.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(input, 0, input.Length);
                        // FlushFinalBlock handles the last block and its padding; ms holds the
                        // complete result only after that step.
                        cs.FlushFinalBlock();
                        outDecrypt = Encoding.UTF8.GetString(ms.ToArray());
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool Encrypt(string source, string key, string iv, ref string outEncrypt)
        {
            try
            {
                byte[] input = Encoding.UTF8.GetBytes(source);
                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                provider.Key = GetSpecifiedByteArray(key);
                provider.IV = GetSpecifiedByteArray(iv);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, provider.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(input, 0, input.Length);
                        cs.FlushFinalBlock();
                        // Base64 keeps the binary cipher text safe to store as a string and is
                        // what Decrypt expects as input.
                        outEncrypt = Convert.ToBase64String(ms.ToArray());
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Takes the first eight ASCII bytes of the text and pads shorter text with zeros, so "abc"
        /// gives 61 62 63 00 00 00 00 00; characters outside ASCII become '?'.
        /// </summary>
        private static byte[] GetSpecifiedByteArray(string text)
        {
            byte[] specifiedByteArray = new byte[8];
            byte[] input = Encoding.ASCII.GetBytes(text);
            Array.Copy(input, 0, specifiedByteArray, 0, input.Length >= specifiedByteArray.Length ? specifiedByteArray.Length : input.Length);
            return specifiedByteArray;
        }
        #endregion Private Methods
    }
}
