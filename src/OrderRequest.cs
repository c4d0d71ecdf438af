/*
 * Carries the whole order as it goes to the server and into History: the customer, the Order body,
 * the chosen terminal, the promo code, the discount, the bonus payment and the online payment
 * result. It inherits the fields of OrderRequestCustomData, so they serialise at the same JSON
 * level as the fields here. OrderSendForm fills it in BuildOrderRequest and sets the online
 * payment fields once a gateway reports completion.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    /// <summary>
    /// An order as the app sends it (order check, loyalty calculation, order creation, online
    /// payment) and keeps it in History.
    /// </summary>
    public class OrderRequest : OrderRequestCustomData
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

        /// <summary>
        /// The sum paid from bonus wallets. OrderSendForm sets IsBonus when this sum is above zero.
        /// </summary>
        [JsonProperty("bonus")]
        public decimal Bonus { get; set; }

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
