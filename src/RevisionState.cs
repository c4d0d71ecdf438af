/*
 * Holds one integer for each of ten named data lists, bound to camelCase JSON keys; the class has
 * no logic of its own.
 */
using Newtonsoft.Json;

namespace DeliveryMobile
{
    public class RevisionState
    {
        /// <summary>
        /// A key that is missing from the JSON leaves its property at 0, the default for int.
        /// </summary>
        [JsonProperty("cityList")]
        public int CityList { get; set; }
        [JsonProperty("streetList")]
        public int StreetList { get; set; }
        [JsonProperty("nomenclature")]
        public int Nomenclature { get; set; }
        [JsonProperty("terminalList")]
        public int TerminalList { get; set; }
        [JsonProperty("organizationInfo")]
        public int OrganizationInfo { get; set; }
        [JsonProperty("stopList")]
        public int StopList { get; set; }
        [JsonProperty("paymentTypeList")]
        public int PaymentTypeList { get; set; }
        [JsonProperty("workBreakList")]
        public int WorkBreakList { get; set; }
        [JsonProperty("actionList")]
        public int ActionList { get; set; }
        [JsonProperty("deliveryIntervalList")]
        public int DeliveryIntervalList { get; set; }
    }
}
