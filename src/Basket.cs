/*
 * Holds one basket row as JSON-mapped properties. The basket screen builds these rows and the
 * local store saves them as JSON. Product lines are priced through Count and Sum. The footer row
 * carries the totals, discounts and problems. IsSaleByTerminal compares the product's prohibited
 * terminals with the active terminal list on every read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeliveryMobile
{
    /// <summary>
    /// A basket line. ItemType tells product lines from the footer, hint, free-product and
    /// upsale rows that the basket screen adds.
    /// </summary>
    public class Basket
    {
        /// <summary>
        /// Each new instance gets a fresh Guid, and a stored "id" replaces it on reading, so a line
        /// keeps its id across saves; the adapter's buttons report this id.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; } = Guid.NewGuid();

        [JsonProperty("itemType")]
        public BasketItemType ItemType { get; set; }

        [JsonProperty("product")]
        public Product Product { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("sum")]
        public decimal Sum { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("modifierList")]
        public List<OrderItemModifier> ModifierList { get; set; }

        [JsonProperty("bonusAvailableList")]
        public List<ApiDeliveryWorker.Bonus.WalletCodeInfo> BonusAvailableList { get; set; }

        /// <summary>
        /// Null means no promo-code discount: the footer then hides that row and counts it as 0 in
        /// the amount to pay.
        /// </summary>
        [JsonProperty("discountByPromoCode")]
        public decimal? DiscountByPromoCode { get; set; }

        [JsonProperty("discount")]
        public decimal Discount { get; set; }

        [JsonProperty("deliverySum")]
        public decimal DeliverySum { get; set; }

        [JsonProperty("checkinResultProblem")]
        public string CheckinResultProblem { get; set; }

        [JsonProperty("checkCreateOrderProblem")]
        public string CheckCreateOrderProblem { get; set; }

        [JsonProperty("hint")]
        public string Hint { get; set; }

        [JsonProperty("programId")]
        public Guid ProgramId { get; set; }

        [JsonProperty("sourceActionId")]
        public Guid SourceActionId { get; set; }

        /// <summary>
        /// False when the product is prohibited for sale at every active terminal.
        /// </summary>
        [JsonIgnore]
        public bool IsSaleByTerminal
        {
            get
            {
                var terminalIdList = AppSettings.TerminalIdActiveList;
                // Active {A, B} with A prohibited leaves {B}, so the line is saleable; with A and
                // B prohibited nothing is left and it is not. A null product, prohibited list or
                // active list gives true, but an empty active list gives false.
                return Product?.ProhibitedToSaleOn == null || terminalIdList == null ||
                    terminalIdList.Except(Product.ProhibitedToSaleOn.Select(p => p.TerminalId)).Any();
            }
        }
    }
}
