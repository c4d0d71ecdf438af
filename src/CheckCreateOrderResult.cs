using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// The server's check of an order before it is sent. A non-empty Problem blocks sending and
    /// is shown as is.
    /// </summary>
    public class CheckCreateOrderResult
    {
        [JsonProperty("problem")]
        public string Problem { get; set; }

        [JsonProperty("deliveryRestriction")]
        public DeliveryRestriction DeliveryRestriction { get; set; }

        [JsonProperty("deliveryServiceProductInfo")]
        public DeliveryServiceProductInfo DeliveryServiceProductInfo { get; set; }

        [JsonProperty("googlePayGateway")]
        public string GooglePayGateway { get; set; }

        [JsonProperty("googlePayMerchantId")]
        public string GooglePayMerchantId { get; set; }
    }
}
