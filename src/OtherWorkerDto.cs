/*
 * App-side models for contacts, news and reviews, which ApiOtherWorker fills from the site's raw
 * JSON types.
 */
using System;
using Newtonsoft.Json;
using RestSharp;

namespace DeliveryMobile
{
    public class Contact
    {
        public string FullUrl { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Description { get; set; }
        public string MapSearch { get; set; }
        public Guid CityId { get; set; }
    }

    public class News
    {
        public string FullUrl { get; set; }
        public string Name { get; set; }
        public string Date { get; set; }
        public string Description { get; set; }
        public Guid? ImageId { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>
        /// True only when both the image URL and the id parsed from its file name are present; a
        /// picture whose file name is not a Guid leaves this false.
        /// </summary>
        [JsonIgnore()]
        public bool IsImageExist => !string.IsNullOrEmpty(ImageUrl) && ImageId.HasValue;
    }

    public class Review
    {
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public int Rate { get; set; }
        public string Text { get; set; }
        public int Order { get; set; }
    }
}
