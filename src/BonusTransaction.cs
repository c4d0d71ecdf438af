/*
 * Holds one bonus transaction read from JSON, with an amount that reads as zero when the server
 * omits it.
 */
using Newtonsoft.Json;
using System;

namespace DeliveryMobile
{
    public class BonusTransaction
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Newtonsoft fills this private nullable property through its attribute; Sum reports 0
        /// when the value is null or missing.
        /// </summary>
        [JsonProperty("sum")]
        private decimal? sum { get; set; }
        public decimal Sum { get { return sum.GetValueOrDefault(); } }

        [JsonProperty("measure")]
        public string Measure { get; set; }

        [JsonProperty("date")]
        public DateTime? Date { get; set; }

        [JsonProperty("walletName")]
        public string WalletName { get; set; }

        public decimal FooterSumInc { get; set; }
        public decimal FooterSumDec { get; set; }
    }
}
