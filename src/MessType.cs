/*
 * String message-kind tags; each constant's value equals its own name, ErrorIiko included.
 */
namespace DeliveryMobile
{
	public static class MessType
	{
		public const string Error = "Error";

		public const string ErrorIiko = "ErrorIiko";

		public const string Info = "Info";

		public const string Warning = "Warning";
	}
}
