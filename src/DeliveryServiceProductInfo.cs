using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// The delivery fee line of an order check.
    /// </summary>
    public class DeliveryServiceProductInfo
    {
        [JsonProperty("productSum")]
        public decimal ProductSum { get; set; }
    }
}
