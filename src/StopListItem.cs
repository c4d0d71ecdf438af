/*
 * Json.NET record of one stop-list entry: the remaining balance of one product at one terminal.
 */
using Newtonsoft.Json;
using System;

namespace DeliveryMobile
{
	public class StopListItem
	{
        [JsonProperty(PropertyName = "terminalId")]
        public Guid TerminalId;

        [JsonProperty(PropertyName = "productId")]
        public Guid ProductId;

        [JsonProperty(PropertyName = "balance")]
        public decimal Balance;
    }
}
