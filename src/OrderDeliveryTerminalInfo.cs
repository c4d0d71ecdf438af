using Newtonsoft.Json;
using System;

namespace DeliveryMobile
{
    /// <summary>
    /// The terminal of an order as the server reports it (OrderInfo.DeliveryTerminal).
    /// </summary>
    public class OrderDeliveryTerminalInfo
    {
        [JsonProperty("deliveryTerminalId")]
        public Guid? DeliveryTerminalId { get; set; }

        [JsonProperty("restaurantName")]
        public string RestaurantName { get; set; }
    }
}
