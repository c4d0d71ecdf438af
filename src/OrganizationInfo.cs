using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    /// <summary>
    /// The organization's profile for the contacts screen. Phone/Email/HomePage are the main
    /// values, the *List members all of them; PhoneOriginalList keeps the numbers as written.
    /// </summary>
    public class OrganizationInfo
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("emailList")]
        public List<string> EmailList { get; set; }

        [JsonProperty("homePage")]
        public string HomePage { get; set; }

        [JsonProperty("homePageList")]
        public List<string> HomePageList { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("phoneList")]
        public List<string> PhoneList { get; set; }

        [JsonProperty("phoneOriginalList")]
        public List<string> PhoneOriginalList { get; set; }

        [JsonProperty("logoUrl")]
        public string LogoUrl { get; set; }

        [JsonProperty("location")]
        public LocationInfo Location { get; set; }
    }
}
