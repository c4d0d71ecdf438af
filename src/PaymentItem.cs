using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// A payment line of an order.
    /// </summary>
    public class PaymentItem
    {
        [JsonProperty("paymentType")]
        public PaymentType PaymentType { get; set; }

        [JsonProperty("sum")]
        public decimal Sum { get; set; }
    }
}
