using Newtonsoft.Json;
using System;

namespace DeliveryMobile
{
    /// <summary>
    /// Which terminal delivers to the address of an order check, and how long it takes.
    /// </summary>
    public class DeliveryRestriction
    {
        [JsonProperty("deliveryTerminalId")]
        public Guid? DeliveryTerminalId { get; set; }

        [JsonProperty("deliveryDurationInMinutes")]
        public int DeliveryDurationInMinutes { get; set; }
    }
}
