/*
 * Json.NET container holding the lists under departmentList, groupList and productList.
 * Departments and groups share the Group type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeliveryMobile
{
	public class Nomenclature
	{
        [JsonProperty(PropertyName = "departmentList")]
        public List<Group> DepartmentList { get; set; }

        [JsonProperty(PropertyName = "groupList")]
        public List<Group> GroupList { get; set; }

        [JsonProperty(PropertyName = "productList")]
        public List<Product> ProductList { get; set; }
    }
}
