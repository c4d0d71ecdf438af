using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// A terminal's working hours for one day of the week (DayOfWeek as System.DayOfWeek, 0 =
    /// Sunday). From and To are minutes since midnight.
    /// </summary>
    public class OpeningHour
    {
        [JsonProperty("dayOfWeek")]
        public int DayOfWeek { get; set; }

        [JsonProperty("allDay")]
        public bool AllDay { get; set; }

        [JsonProperty("closed")]
        public bool Closed { get; set; }

        [JsonProperty("from")]
        public int From { get; set; }

        [JsonProperty("to")]
        public int To { get; set; }

        [JsonProperty("deliveryDurationInMinutes")]
        public int DeliveryDurationInMinutes { get; set; }

        [JsonProperty("selfServiceDurationInMinutes")]
        public int SelfServiceDurationInMinutes { get; set; }
    }
}
