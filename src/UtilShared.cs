using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace DeliveryMobile
{
    /// <summary>
    /// Platform-neutral helpers; most are also called as extension methods.
    /// </summary>
    public static class UtilShared
    {
        private const string className = "UtilShared";

        /// <summary>
        /// Money format: space between thousands, comma before the kopecks, which are shown only
        /// when not zero unless AppConfig.DecimalPlacesZeroVisible.
        /// </summary>
        private static readonly NumberFormatInfo currencyFormat = new NumberFormatInfo { NumberGroupSeparator = " ", NumberDecimalSeparator = "," };

        #region strings

        public static bool IsNull(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNull(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static bool IsNotNull(this object value)
        {
            return value != null;
        }

        public static string ReverseString(this string value)
        {
            if (value == null) return null;
            var chars = value.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        /// <summary>
        /// Signature of the data with the key: HMAC-SHA256 over the UTF-8 bytes, lower-case hex.
        /// </summary>
        public static string SignString(this string key, string data)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key ?? string.Empty)))
                return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(data ?? string.Empty))).ToLowerInvariant();
        }

        public static string Serialized(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static string ToFormat(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// Upper-cases only when isUpper (the AppConfig.*TextUpper settings).
        /// </summary>
        public static string ToUpper(this string value, bool isUpper)
        {
            return isUpper ? value?.ToUpper() : value;
        }

        #endregion

        #region numbers and dates

        public static string ToCurrencyStr(this decimal value, bool withCurrency = false)
        {
            return FormatCurrency(value, withCurrency ? AppLocalization.Common.CurrencyStr : null);
        }

        public static string ToCurrencyShortStr(this decimal value, bool withCurrency = false)
        {
            return FormatCurrency(value, withCurrency ? AppLocalization.Common.CurrencyShortStr : null);
        }

        private static string FormatCurrency(decimal value, string currency)
        {
            var text = value.ToString(AppConfig.DecimalPlacesZeroVisible ? "#,0.00" : "#,0.##", currencyFormat);
            return currency == null ? text : $"{text} {currency}";
        }

        /// <summary>
        /// Rounds down to decimalPlaces (12.349 -> 12.34 with 2).
        /// </summary>
        public static decimal RoundFloor(this decimal value, int decimalPlaces)
        {
            var factor = (decimal)Math.Pow(10, decimalPlaces);
            return Math.Floor(value * factor) / factor;
        }

        /// <summary>
        /// Rounds up to the next whole 5 minutes (seconds dropped), so the time is never earlier.
        /// </summary>
        public static DateTime RoundTo5Minute(this DateTime value)
        {
            var minutes = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, value.Kind);
            if (minutes < value) minutes = minutes.AddMinutes(1);
            return minutes.AddMinutes((5 - minutes.Minute % 5) % 5);
        }

        #endregion

        #region other

        /// <summary>
        /// Adds an analytics event parameter; a null value is sent as an empty string.
        /// </summary>
        public static void AddParameter(Dictionary<string, string> param, string key, string value)
        {
            param[key] = value ?? string.Empty;
        }

        public static void AddParameter(Dictionary<string, string> param, string key, decimal value)
        {
            param[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static void AddParameter(Dictionary<string, string> param, string key, bool value)
        {
            param[key] = value.ToString();
        }

        /// <summary>
        /// The same address: city, street, house, housing and apartment match (case and empty
        /// values ignored).
        /// </summary>
        public static bool Compare(Address a, Address b)
        {
            if (a == null || b == null) return a == b;
            Func<Address, string[]> parts = x => new[] { x.City, x.Street, x.Home, x.Housing, x.Apartment }.Select(s => (s ?? string.Empty).Trim().ToLowerInvariant()).ToArray();
            return parts(a).SequenceEqual(parts(b));
        }

        /// <summary>
        /// Downloads an image; a failure is reported under the given name and thrown to the caller.
        /// </summary>
        public static async Task<byte[]> GetImage(string url, string name)
        {
            try
            {
                using (var client = new HttpClientCustom(AppSettings.Delivery.RequestTimeout))
                    return await client.GetByteArrayAsync(url);
            }
            catch (Exception ex)
            {
                ApiDeliveryWorker.SendError("Ошибка загрузки изображения", new[] { $"{className}.GetImage", name, url, $"{nameof(ex)}: {ex.Message}" });
                throw;
            }
        }

        #endregion
    }
}
