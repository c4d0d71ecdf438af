/*
 * Holds a menu product deserialized from the server's JSON, including fields it does not name,
 * through otherFields. GetPriceByTerminal and GetModifierDefaultSumByTerminal return cached values
 * and compute them on first use. PriceByTerminalUpdate and ModifierDefaultSumByTerminalUpdate
 * recompute them from the current AppSettings.TerminalIdActiveList.
 * ProductListForm.FilterProductList calls both update methods for every product it keeps, so
 * prices shown in lists follow the active terminals.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeliveryMobile
{
    /// <summary>
    /// A menu product; modifiers are products too (ModifierEx.Modifier). Prices may differ by
    /// terminal: PriceByTerminal and ModifierDefaultSumByTerminal hold the exceptions, keyed by
    /// terminal id; the first active terminal with an entry wins, else Price / ModifierDefaultSum.
    /// </summary>
    public class Product
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("groupId")]
        public Guid? GroupId { get; set; }

        [JsonProperty("parentGroupName")]
        public string ParentGroupName { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// Keys are terminal ids. A terminal with no entry here falls back to Price.
        /// </summary>
        [JsonProperty("priceByTerminal")]
        public Dictionary<Guid, decimal> PriceByTerminal { get; set; }

        [JsonProperty("modifierDefaultSum")]
        public decimal ModifierDefaultSum { get; set; }

        [JsonProperty("modifierDefaultSumByTerminal")]
        public Dictionary<Guid, decimal> ModifierDefaultSumByTerminal { get; set; }

        [JsonProperty("weight")]
        public decimal Weight { get; set; }

        /// <summary>
        /// Newtonsoft sets only the properties present in the JSON, so this stays 1 when the server
        /// omits weightScale.
        /// </summary>
        [JsonProperty("weightScale")]
        public decimal WeightScale { get; set; } = 1;

        [JsonProperty("energyFullAmount")]
        public decimal EnergyFullAmount { get; set; }

        [JsonProperty("fatFullAmount")]
        public decimal FatFullAmount { get; set; }

        [JsonProperty("fiberFullAmount")]
        public decimal FiberFullAmount { get; set; }

        [JsonProperty("carbohydrateFullAmount")]
        public decimal CarbohydrateFullAmount { get; set; }

        [JsonProperty("maxCountInOrder")]
        public int MaxCountInOrder { get; set; }

        [JsonProperty("duration")]
        public int Duration { get; set; }

        [JsonProperty("isPriceModifier")]
        public bool IsPriceModifier { get; set; }

        [JsonProperty("isDeliveryService")]
        public bool IsDeliveryService { get; set; }

        [JsonProperty("isIncludedInMenu")]
        public bool IsIncludedInMenu { get; set; }

        [JsonProperty("isSelfServiceOnly")]
        public bool IsSelfServiceOnly { get; set; }

        [JsonProperty("unavailable")]
        public bool Unavailable { get; set; }

        [JsonProperty("vatCode")]
        public int? VatCode { get; set; }

        [JsonProperty("images")]
        public List<Picture> Images { get; set; }

        [JsonProperty("isImageExist")]
        public bool IsImageExist { get; set; }

        [JsonProperty("imageId")]
        public Guid ImageId { get; set; }

        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }

        [JsonProperty("uploadDate")]
        public string UploadDate { get; set; }

        [JsonProperty("isStickerImageExist")]
        public bool IsStickerImageExist { get; set; }

        [JsonProperty("stickerImageId")]
        public Guid StickerImageId { get; set; }

        [JsonProperty("stickerImageUrl")]
        public string StickerImageUrl { get; set; }

        [JsonProperty("stickerImageUploadDate")]
        public string StickerImageUploadDate { get; set; }

        /// <summary>
        /// FilterProductList hides a product only when every active terminal appears here. With
        /// active terminals A and B and an entry for A only, B remains, so the product is listed.
        /// </summary>
        [JsonProperty("prohibitedToSaleOn")]
        public List<StopListItem> ProhibitedToSaleOn { get; set; }

        [JsonProperty("changeBasketProductFirstCodeFirst")]
        public string ChangeBasketProductFirstCodeFirst { get; set; }

        [JsonProperty("changeBasketProductFirstCodeSecond")]
        public string ChangeBasketProductFirstCodeSecond { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("withModifierSwitcher")]
        public bool WithModifierSwitcher { get; set; }

        [JsonProperty("openCardBeforeBasket")]
        public bool OpenCardBeforeBasket { get; set; }

        /// <summary>
        /// The server's other fields (its "modifierList" links among them), kept so that the
        /// stored product is the one received.
        /// </summary>
        [JsonExtensionData]
        private IDictionary<string, JToken> otherFields;

        /// <summary>
        /// Filled at run time from the local store, not from JSON.
        /// </summary>
        [JsonIgnore]
        public List<ModifierEx> ModifierExList { get; set; }

        #region price by terminal

        /// <summary>
        /// Cached results of ByTerminal, where null means not computed yet. They are not reset when
        /// Price, the dictionaries or the active terminals change; only the *Update methods refresh
        /// them.
        /// </summary>
        private decimal? priceByTerminal;
        private decimal? modifierDefaultSumByTerminal;

        public decimal GetPriceByTerminal()
        {
            if (priceByTerminal == null) PriceByTerminalUpdate();
            return priceByTerminal.Value;
        }

        public decimal GetModifierDefaultSumByTerminal()
        {
            if (modifierDefaultSumByTerminal == null) ModifierDefaultSumByTerminalUpdate();
            return modifierDefaultSumByTerminal.Value;
        }

        /// <summary>
        /// Call again after the active terminal list or the price fields change, or
        /// GetPriceByTerminal keeps returning the old value.
        /// </summary>
        public void PriceByTerminalUpdate()
        {
            priceByTerminal = ByTerminal(PriceByTerminal, Price);
        }

        public void ModifierDefaultSumByTerminalUpdate()
        {
            modifierDefaultSumByTerminal = ByTerminal(ModifierDefaultSumByTerminal, ModifierDefaultSum);
        }

        /// <summary>
        /// The order of the active terminal list decides the winner. For example, with active
        /// terminals A then B, values {A: 450, B: 480} and a default of 500, A is found first and
        /// 450 is returned. With only {B: 480}, the result is 480. With a null list or null values,
        /// the result is 500.
        /// </summary>
        private static decimal ByTerminal(Dictionary<Guid, decimal> values, decimal defaultValue)
        {
            var terminalId = AppSettings.TerminalIdActiveList?.FirstOrDefault(t => values != null && values.ContainsKey(t));
            // terminalId is null when the active list is null. TryGetValue still guards the
            // lookup, so a terminal id without an entry yields defaultValue.
            return terminalId != null && values != null && values.TryGetValue(terminalId.Value, out var value) ? value : defaultValue;
        }

        #endregion
    }
}
