using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    /// <summary>
    /// A customer's opinion on an order. Marks holds a rating per SurveyItemType value
    /// ("Common", "Courier", ...); IsSend is set once the server has taken it.
    /// </summary>
    public class DeliveryOpinion
    {
        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }

        [JsonProperty("marks")]
        public Dictionary<string, int> Marks { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("isSend")]
        public bool IsSend { get; set; }
    }
}
