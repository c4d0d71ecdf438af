/*
 * Lowercase type strings for push messages: news or order.
 */
namespace DeliveryMobile
{
	public static class PushMessageType
	{
		public const string News = "news";

		public const string Order = "order";
	}

}
