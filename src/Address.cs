using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DeliveryMobile
{
    /// <summary>
    /// A delivery address. LocalId keys it in the saved address book; Name is the display text
    /// built by InitName.
    /// </summary>
    public class Address
    {
        [JsonProperty("localId")]
        public Guid? LocalId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("cityId")]
        public Guid? CityId { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("streetId")]
        public Guid? StreetId { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("home")]
        public string Home { get; set; }

        [JsonProperty("housing")]
        public string Housing { get; set; }

        [JsonProperty("apartment")]
        public string Apartment { get; set; }

        [JsonProperty("entrance")]
        public string Entrance { get; set; }

        [JsonProperty("floor")]
        public string Floor { get; set; }

        [JsonProperty("doorphone")]
        public string Doorphone { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("location")]
        public LocationInfo Location { get; set; }

        #region methods

        /// <summary>
        /// Rebuilds Name from the parts: "[город, ]ул. улица, д. дом, кор. корпус, кв. квартира".
        /// </summary>
        public void InitName(bool withCity)
        {
            var parts = new List<string>();
            if (withCity && !string.IsNullOrEmpty(City)) parts.Add(City);
            if (!string.IsNullOrEmpty(Street)) parts.Add("ул. " + Street);
            if (!string.IsNullOrEmpty(Home)) parts.Add("д. " + Home);
            if (!string.IsNullOrEmpty(Housing)) parts.Add("кор. " + Housing);
            if (!string.IsNullOrEmpty(Apartment)) parts.Add("кв. " + Apartment);
            Name = string.Join(", ", parts);
        }

        /// <summary>
        /// Name (built from the parts if empty); withCoords appends the coordinates when known.
        /// </summary>
        public string GetName(bool withCoords = false)
        {
            if (string.IsNullOrEmpty(Name)) InitName(true);
            if (!withCoords || Location == null) return Name;
            var coords = string.Format(CultureInfo.InvariantCulture, "{0:0.######}, {1:0.######}", Location.Latitude, Location.Longitude);
            return string.IsNullOrEmpty(Name) ? coords : $"{Name} ({coords})";
        }

        #endregion
    }
}
