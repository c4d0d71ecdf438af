/*
 * Json.NET shapes for street lookup: a CityStreet holds a city id and its Street list, and each
 * Street repeats its own cityId next to its id and name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    public class CityStreet
    {
        [JsonProperty(PropertyName = "cityId")]
        public Guid CityId { get; set; }

        [JsonProperty(PropertyName = "streetList")]
        public List<Street> StreetList { get; set; }
    }

    public class Street
    {
        [JsonProperty(PropertyName = "cityId")]
        public Guid CityId { get; set; }

        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}
