/*
 * Describes a modifier of an order or basket line with camelCase JSON keys and turns a list of
 * modifiers into one display line. GetModifierStr is the only logic: it joins the names with
 * commas and, when asked, adds the amount.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeliveryMobile
{
    /// <summary>
    /// A modifier of an order or basket line.
    /// </summary>
    public class OrderItemModifier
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

        [JsonProperty("groupId")]
        public Guid GroupId { get; set; }

        [JsonProperty("groupName")]
        public string GroupName { get; set; }

        [JsonProperty("vatCode")]
        public int? VatCode { get; set; }

        /// <summary>
        /// The modifiers as one line, "Сыр, Бекон x2"; withAmount adds " xN" to amounts above 1.
        /// </summary>
        public static string GetModifierStr(List<OrderItemModifier> modifiers, bool withAmount)
        {
            if (modifiers == null) return string.Empty;
            // Amounts are printed with up to two decimals and no trailing zeros, so 2 gives "x2"
            // and 1.5 gives "x1.5". An amount of 1 or less shows the name alone, and a null list
            // gives an empty string.
            return string.Join(", ", modifiers.Select(m => withAmount && m.Amount > 1 ? $"{m.Name} x{m.Amount:0.##}" : m.Name));
        }
    }
}
