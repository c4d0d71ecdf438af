/*
 * Lowercase string forms of the three non-None OrderTypeEnum members.
 */
namespace DeliveryMobile
{
	public static class OrderTypeStrEnum
	{
		public const string Delivery = "delivery";

		public const string SelfService = "selfservice";

		public const string SelfInside = "selfinside";
	}
}
