using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeliveryMobile
{
    /// <summary>
    /// A payment type. Code is "CASH", "CARD" or the online code (config onlinePayTypeCode);
    /// OrderTypeList holds OrderTypeStrEnum values, null meaning every order type.
    /// </summary>
    public class PaymentType
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isBonusWallet")]
        public bool IsBonusWallet { get; set; }

        [JsonProperty("orderTypeList")]
        public List<string> OrderTypeList { get; set; }
    }
}
