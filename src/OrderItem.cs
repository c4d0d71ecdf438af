using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    /// <summary>
    /// An order line. Id is the product id, OrderItemId the basket line id; Amount is the count
    /// times the product's weight scale.
    /// </summary>
    public class OrderItem
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("orderItemId")]
        public Guid OrderItemId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("sum")]
        public decimal Sum { get; set; }

        [JsonProperty("modifiers")]
        public List<OrderItemModifier> Modifiers { get; set; }
    }
}
