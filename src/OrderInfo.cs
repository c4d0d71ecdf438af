/*
 * Holds one order as the server reports it, read by Newtonsoft.Json from the camelCase keys on
 * each property. It extends OrderRequestCustomData, so the custom fields that go out with an order
 * request come back on the same object under the same keys.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    /// <summary>
    /// An order as the server knows it (order info and order archive). Status is the server's
    /// status text, mapped by History.
    /// </summary>
    public class OrderInfo : OrderRequestCustomData
    {
        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("sum")]
        public decimal Sum { get; set; }

        [JsonProperty("discount")]
        public decimal Discount { get; set; }

        [JsonProperty("organization")]
        public string Organization { get; set; }

        [JsonProperty("deliveryTerminal")]
        public OrderDeliveryTerminalInfo DeliveryTerminal { get; set; }

        [JsonProperty("customer")]
        public Customer Customer { get; set; }

        [JsonProperty("address")]
        public Address Address { get; set; }

        [JsonProperty("items")]
        public List<OrderItem> Items { get; set; }

        [JsonProperty("payments")]
        public List<PaymentItem> Payments { get; set; }

        [JsonProperty("courierInfo")]
        public OrderCourierInfo CourierInfo { get; set; }

        /// <summary>
        /// The three dates are nullable, so a missing or null JSON value leaves them null instead
        /// of DateTime.MinValue.
        /// </summary>
        [JsonProperty("createdTime")]
        public DateTime? CreatedTime { get; set; }

        [JsonProperty("deliveryDate")]
        public DateTime? DeliveryDate { get; set; }

        [JsonProperty("dateSort")]
        public DateTime? DateSort { get; set; }
    }
}
