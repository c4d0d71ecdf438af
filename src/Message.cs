/*
 * Holds one notification message, which may be tied to an order and its status.
 */
using System;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    public class Message
    {
        [JsonProperty("id")]
        private Guid? IdSave { get; set; }
        /// <summary>
        /// Without a stored id, each read returns a new Guid; the JSON key "id" binds to the
        /// private backing property.
        /// </summary>
        public Guid Id { get { return IdSave ?? Guid.NewGuid(); } set { IdSave = value; } }
        public DateTime Date { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string Url { get; set; }
        public string Type { get; set; }
        public Guid? OrderId { get; set; }
        public string OrderStatus { get; set; }
    }
}
