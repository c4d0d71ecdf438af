/*
 * Groups the order fields that the app sends as custom data and reads back from the server.
 * OrderRequest and OrderInfo share them through inheritance, so both serialise them under the same
 * JSON keys. The nested enum gives the repeat period of an order.
 */
using System;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// The order's custom data that the request sends and the order info gives back.
    /// </summary>
    public class OrderRequestCustomData
    {
        [JsonProperty("customCheckFirst")]
        public string CustomCheckFirst { get; set; }

        [JsonProperty("customCheckSecond")]
        public string CustomCheckSecond { get; set; }

        [JsonProperty("deliveryIntervalId")]
        public Guid? DeliveryIntervalId { get; set; }

        /// <summary>
        /// Under Newtonsoft.Json's default settings the enum goes out as its number. OrderSendForm
        /// casts the int extra paramHowTimesPeriodType straight into this type, so a number outside
        /// 0 to 2 is kept without a named value.
        /// </summary>
        [JsonProperty("howTimesPeriodType")]
        public HowTimesPeriodTypeEnum HowTimesPeriodType { get; set; }

        [JsonProperty("noCall")]
        public bool NoCall { get; set; }

        [JsonProperty("isSelfInside")]
        public bool IsSelfInside { get; set; }

        [JsonProperty("orderCount")]
        public int OrderCount { get; set; }

        [JsonProperty("orderDuration")]
        public int OrderDuration { get; set; }

        [JsonProperty("isChildOrder")]
        public bool IsChildOrder { get; set; }

        [JsonProperty("parentOrderNumber")]
        public string ParentOrderNumber { get; set; }

        [JsonProperty("parentOrderId")]
        public Guid? ParentOrderId { get; set; }

        [JsonProperty("isApplePay")]
        public bool IsApplePay { get; set; }

        [JsonProperty("isGooglePay")]
        public bool IsGooglePay { get; set; }

        /// <summary>
        /// How often a repeated order comes; the values are what checkout sends (1, 2).
        /// </summary>
        public enum HowTimesPeriodTypeEnum
        {
            None = 0,
            Daily = 1,
            EveryTwoDays = 2
        }
    }
}
