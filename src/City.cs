/*
 * Maps a city from JSON; Region is what the stored city list is filtered on.
 */
using Newtonsoft.Json;
using System;

namespace DeliveryMobile
{
    public class City
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }
    }
}
