using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// Where the courier of an order is.
    /// </summary>
    public class OrderCourierInfo
    {
        [JsonProperty("location")]
        public LocationInfo Location { get; set; }
    }
}
