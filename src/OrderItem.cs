using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    /// <summary>
    /// An order line. Id is the product id, OrderItemId the basket line id; Amount is the count
    /// times the product's weight scale.
    /// </summary>
    public class OrderItem
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("orderItemId")]
        public Guid OrderItemId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("sum")]
        public decimal Sum { get; set; }

        [JsonProperty("modifiers")]
        public List<OrderItemModifier> Modifiers { get; set; }

        /// <summary>
        /// The order line of a basket product line. The sum uses the terminal price times the
        /// weighted amount: Count 2 with WeightScale 0.5 gives Amount 1, and a price of 300 gives
        /// Sum 300.
        /// </summary>
        public static OrderItem FromBasket(Basket basket)
        {
            var item = new OrderItem
            {
                Id = basket.Product.Id,
                OrderItemId = basket.Id,
                Code = basket.Product.Code ?? string.Empty,
                Category = basket.Product.Category ?? string.Empty,
                Name = basket.Product.Name,
                Amount = basket.Count * basket.Product.WeightScale,
                Modifiers = basket.ModifierList
            };
            item.Sum = basket.Product.GetPriceByTerminal() * item.Amount;
            return item;
        }
    }
}
