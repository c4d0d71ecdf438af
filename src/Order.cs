using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    /// <summary>
    /// The order body of an OrderRequest. Date is the wanted delivery time as text
    /// ("yyyy-MM-dd HH:mm:ss zzz" when sent, "dd.MM.yyyy HH:mm:ss" when rebuilt from the archive);
    /// ExternalId is the app's own order id, also used by the online payments.
    /// </summary>
    public class Order
    {
        [JsonProperty("externalId")]
        public Guid? ExternalId { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("dateCreate")]
        public DateTime DateCreate { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("fullSum")]
        public decimal FullSum { get; set; }

        [JsonProperty("items")]
        public List<OrderItem> Items { get; set; }

        [JsonProperty("isSelfService")]
        public bool IsSelfService { get; set; }

        [JsonProperty("orderType")]
        public OrderType OrderType { get; set; }

        [JsonProperty("address")]
        public Address Address { get; set; }

        [JsonProperty("addressTemp")]
        public Address AddressTemp { get; set; }

        [JsonProperty("paymentItems")]
        public List<PaymentItem> PaymentItems { get; set; }

        [JsonProperty("pointOfSaleGroupName")]
        public string PointOfSaleGroupName { get; set; }

        [JsonProperty("personsCount")]
        public int PersonsCount { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("commentOriginal")]
        public string CommentOriginal { get; set; }
    }
}
