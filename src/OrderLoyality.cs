using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// The last loyalty calculation of the basket: the request that was sent and its result
    /// (kept by DatabaseHelper.SaveOrderLoyality, read back by GetOrderLoyality).
    /// </summary>
    public class OrderLoyality
    {
        [JsonProperty("request")]
        public OrderRequest Request { get; set; }

        [JsonProperty("response")]
        public ApiDeliveryWorker.CheckinAndCheckCreateOrderResult Response { get; set; }
    }
}
