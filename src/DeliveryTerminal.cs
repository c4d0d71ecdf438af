using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeliveryMobile
{
    /// <summary>
    /// A restaurant / pickup point. OrderTypeList and PaymentTypeList say what it accepts;
    /// PaymentTypeList holds payment type codes ("CASH", "CARD", ...). An empty Region or
    /// DepartmentId means every region or department.
    /// </summary>
    public class DeliveryTerminal
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }

        [JsonProperty("departmentId")]
        public Guid DepartmentId { get; set; }

        [JsonProperty("deliveryGroupName")]
        public string DeliveryGroupName { get; set; }

        [JsonProperty("isOrderProhibited")]
        public bool IsOrderProhibited { get; set; }

        [JsonProperty("isBookProhibited")]
        public bool IsBookProhibited { get; set; }

        [JsonProperty("isSelfInsideBookTable")]
        public bool? IsSelfInsideBookTable { get; set; }

        [JsonProperty("orderDateIsChange")]
        public bool OrderDateIsChange { get; set; }

        [JsonProperty("orderTypeList")]
        public List<OrderTypeEnum> OrderTypeList { get; set; }

        [JsonProperty("paymentTypeList")]
        public List<string> PaymentTypeList { get; set; }

        [JsonProperty("phoneList")]
        public List<string> PhoneList { get; set; }

        [JsonProperty("selfServiceDurationInMinutes")]
        public int SelfServiceDurationInMinutes { get; set; }

        [JsonProperty("openingHours")]
        public List<OpeningHour> OpeningHours { get; set; }

        [JsonProperty("workBreakExpired")]
        public DateTime? WorkBreakExpired { get; set; }

        #region methods

        /// <summary>
        /// The working hours for the day of the date, or null if none are given.
        /// </summary>
        public OpeningHour OpeningHour(DateTime date)
        {
            return OpeningHours?.FirstOrDefault(o => o.DayOfWeek == (int)date.DayOfWeek);
        }

        /// <summary>
        /// Working hours averaged over the terminals that have hours for the date: closed only if
        /// all are closed, all day if any is; null if none has hours.
        /// </summary>
        public static OpeningHour GetOpenHourAverage(List<DeliveryTerminal> terminalList, DateTime date)
        {
            var hours = terminalList?.Select(t => t.OpeningHour(date)).Where(o => o != null).ToList();
            if (hours == null || hours.Count == 0) return null;
            var open = hours.Where(o => !o.Closed).ToList();
            if (open.Count == 0) return new OpeningHour { DayOfWeek = (int)date.DayOfWeek, Closed = true };
            return new OpeningHour
            {
                DayOfWeek = (int)date.DayOfWeek,
                AllDay = open.Any(o => o.AllDay),
                From = (int)open.Average(o => o.From),
                To = (int)open.Average(o => o.To),
                DeliveryDurationInMinutes = (int)open.Average(o => o.DeliveryDurationInMinutes),
                SelfServiceDurationInMinutes = (int)open.Average(o => o.SelfServiceDurationInMinutes)
            };
        }

        #endregion
    }
}
