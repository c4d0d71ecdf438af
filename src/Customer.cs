using Newtonsoft.Json;
using System;

namespace DeliveryMobile
{
    /// <summary>
    /// The customer of an order.
    /// </summary>
    public class Customer
    {
        /// <summary>
        /// Order matches the profile's sex list: "Не определен", "Мужской", "Женский".
        /// </summary>
        public enum SexType
        {
            None,
            Male,
            Women
        }

        [JsonProperty("id")]
        public Guid? Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        public Customer GetCopy()
        {
            return (Customer)MemberwiseClone();
        }
    }
}
