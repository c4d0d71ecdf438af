/*
 * Holds a delivery time interval from JSON, whose display text is simply its Value string.
 */
using Newtonsoft.Json;
using System;

namespace DeliveryMobile
{
    public class DeliveryInterval
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        public string GetIntervalText()
        {
            return Value;
        }
    }
}
