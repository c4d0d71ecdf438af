/*
 * Carries one error report about the app: app identity and platform, the selected city, login and
 * owner data, and the failing response's code, status and message, each bound to its JSON key.
 */
using System;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    public class ErrorApp
    {
        [JsonProperty("subject")]
        public string Subject { get; set; }
        [JsonProperty("appName")]
        public string AppName { get; set; }
        [JsonProperty("packageName")]
        public string PackageName { get; set; }
        [JsonProperty("appVersion")]
        public string AppVersion { get; set; }
        [JsonProperty("appPlatform")]
        public string AppPlatform { get; set; }
        [JsonProperty("cityId")]
        public Guid CityId { get; set; }
        [JsonProperty("cityName")]
        public string CityName { get; set; }
        /// <summary>
        /// Unlike the keys around it, this one starts with a capital letter, so the JSON name is
        /// "Region".
        /// </summary>
        [JsonProperty("Region")]
        public string Region { get; set; }
        [JsonProperty("dbIsInit")]
        public bool DbIsInit { get; set; }
        [JsonProperty("login")]
        public string Login { get; set; }
        [JsonProperty("ownerPhone")]
        public string OwnerPhone { get; set; }
        [JsonProperty("ownerName")]
        public string OwnerName { get; set; }
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("httpStatusCode")]
        public int HttpStatusCode { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
