using System;
using System.Security.Cryptography;
using System.Text;

namespace DeliveryMobile
{
    /// <summary>
    /// String encryption for stored values (card data, activation list) and exchanged values
    /// (bonus QR payload, order e-mail settings). Format: AES-256-CBC, PKCS7, key = SHA-256 of the
    /// UTF-8 key string, a random 16-byte IV before the cipher bytes, the whole Base64. Without a
    /// key the app's own key is used. Decryption gives null when the text does not decrypt.
    /// </summary>
    public static class AesCrypt
    {
        private static string KeyDefault
        {
            get { return UtilShared.ReverseString("APP_AES_KEY_PLACEHOLDER"); }
        }

        #region methods

        public static string EncryptString(string plainText, string key = null)
        {
            if (plainText == null) return null;
            using (var aes = Create(key))
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(plainText);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    var result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        public static string DecryptString(string cipherText, string key = null)
        {
            if (UtilShared.IsNull(cipherText)) return null;
            try
            {
                var data = Convert.FromBase64String(cipherText);
                using (var aes = Create(key))
                {
                    var iv = new byte[16];
                    Array.Copy(data, iv, iv.Length);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a value stored by old versions: Rijndael (AES-256-CBC, PKCS7) with the app's key,
        /// key = SHA-256 and IV = MD5 of the UTF-8 key string, no IV in the text, Base64. Used only
        /// to move such values to EncryptString.
        /// </summary>
        public static string DecryptRijndael(string cipherText)
        {
            if (UtilShared.IsNull(cipherText)) return null;
            try
            {
                var data = Convert.FromBase64String(cipherText);
                using (var aes = Create(null))
                {
                    aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(KeyDefault));
                    using (var decryptor = aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch
            {
                return null;
            }
        }

        private static Aes Create(string key)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? KeyDefault));
            return aes;
        }

        #endregion
    }
}
