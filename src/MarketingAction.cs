using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    /// <summary>
    /// A promotion (news card). A missing PeriodFrom/PeriodTo leaves that side open; an empty
    /// Region or DepartmentId means every region or department.
    /// </summary>
    public class MarketingAction
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }

        [JsonProperty("departmentId")]
        public Guid DepartmentId { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("periodFrom")]
        public DateTime? PeriodFrom { get; set; }

        [JsonProperty("periodTo")]
        public DateTime? PeriodTo { get; set; }

        [JsonProperty("linkList")]
        public List<string> LinkList { get; set; }

        [JsonProperty("isImageExist")]
        public bool IsImageExist { get; set; }

        [JsonProperty("imageId")]
        public Guid ImageId { get; set; }

        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }

        [JsonProperty("smallImageId")]
        public Guid SmallImageId { get; set; }

        [JsonProperty("smallImageUrl")]
        public string SmallImageUrl { get; set; }

        [JsonProperty("uploadDate")]
        public string UploadDate { get; set; }

        /// <summary>
        /// True when the date falls within the period; PeriodTo counts the whole day.
        /// </summary>
        public bool IsActive(DateTime date)
        {
            return (PeriodFrom == null || PeriodFrom.Value.Date <= date) && (PeriodTo == null || date < PeriodTo.Value.Date.AddDays(1));
        }
    }
}
