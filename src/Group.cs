/*
 * Holds one menu group or department as read from JSON. GroupListForm shows a group only when its
 * ParentGroup equals the active department and IsIncludedInMenu is true, ordered by Order.
 */
using Newtonsoft.Json;
using System;

namespace DeliveryMobile
{
    /// <summary>
    /// A menu group; departments have the same shape (Nomenclature.DepartmentList). ParentGroup
    /// is the department or parent group id.
    /// </summary>
    public class Group
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("parentGroup")]
        public Guid ParentGroup { get; set; }

        /// <summary>
        /// Sort key for the tiles: lower values come first.
        /// </summary>
        [JsonProperty("order")]
        public int Order { get; set; }

        /// <summary>
        /// For a department, false makes SelectDepartment refuse it with the unavailable-by-address
        /// toast.
        /// </summary>
        [JsonProperty("isIncludedInMenu")]
        public bool IsIncludedInMenu { get; set; }

        [JsonProperty("isImageExist")]
        public bool IsImageExist { get; set; }

        [JsonProperty("imageId")]
        public Guid ImageId { get; set; }

        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }

        [JsonProperty("uploadDate")]
        public string UploadDate { get; set; }
    }
}
