using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// A customer's loyalty card.
    /// </summary>
    public class GuestCardInfo
    {
        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("track")]
        public string Track { get; set; }
    }
}
