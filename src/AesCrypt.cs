using System;
using System.Linq;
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
                return Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV)).ToArray());
            }
        }

        public static string DecryptString(string cipherText, string key = null)
        {
            if (UtilShared.IsNull(cipherText)) return null;
            try
            {
                var data = Convert.FromBase64String(cipherText);
                using (var aes = Create(key))
                    return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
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
                    return Encoding.UTF8.GetString(aes.DecryptCbc(data, MD5.HashData(Encoding.UTF8.GetBytes(KeyDefault))));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// EncryptCbc / DecryptCbc pad with PKCS7.
        /// </summary>
        private static Aes Create(string key)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? KeyDefault));
            return aes;
        }

        #endregion
    }
}
