using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    /// <summary>
    /// An order as the app sends it (order check, loyalty calculation, order creation, online
    /// payment) and keeps it in History.
    /// </summary>
    public class OrderRequest
    {
        [JsonProperty("restaurantId")]
        public string RestaurantId { get; set; }

        [JsonProperty("deliveryTerminalId")]
        public Guid? DeliveryTerminalId { get; set; }

        [JsonProperty("deliveryRestaurantName")]
        public string DeliveryRestaurantName { get; set; }

        [JsonProperty("terminalAvailableList")]
        public List<Guid> TerminalAvailableList { get; set; }

        [JsonProperty("customer")]
        public Customer Customer { get; set; }

        [JsonProperty("order")]
        public Order Order { get; set; }

        [JsonProperty("requestSource")]
        public string RequestSource { get; set; }

        [JsonProperty("promoCode")]
        public string PromoCode { get; set; }

        [JsonProperty("discount")]
        public decimal Discount { get; set; }

        [JsonProperty("isBonus")]
        public bool IsBonus { get; set; }

        [JsonProperty("bonus")]
        public decimal Bonus { get; set; }

        [JsonProperty("customCheckFirst")]
        public string CustomCheckFirst { get; set; }

        [JsonProperty("customCheckSecond")]
        public string CustomCheckSecond { get; set; }

        [JsonProperty("deliveryIntervalId")]
        public Guid? DeliveryIntervalId { get; set; }

        [JsonProperty("howTimesPeriodType")]
        public OrderRequestCustomData.HowTimesPeriodTypeEnum HowTimesPeriodType { get; set; }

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

        [JsonProperty("isOnlinePayConfirmed")]
        public bool IsOnlinePayConfirmed { get; set; }

        [JsonProperty("onlinePayOrderId")]
        public string OnlinePayOrderId { get; set; }

        [JsonProperty("restoException")]
        public string RestoException { get; set; }

        [JsonProperty("dateSort")]
        public DateTime? DateSort { get; set; }
    }
}
