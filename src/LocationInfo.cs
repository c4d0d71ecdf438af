using Newtonsoft.Json;
using System;

namespace DeliveryMobile
{
    /// <summary>
    /// A geo point (address, organization, courier). Accuracy is in metres.
    /// </summary>
    public class LocationInfo
    {
        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonProperty("accuracy")]
        public float Accuracy { get; set; }

        [JsonProperty("date")]
        public DateTime? Date { get; set; }
    }
}
