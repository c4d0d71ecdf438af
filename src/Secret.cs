/*
 * Sign and Key string constants, compiled into every assembly that reads them.
 */
namespace DeliveryMobile
{
	public static class Secret
	{
		public const string Sign = "YOUR_SIGN";

		public const string Key = "YOUR_KEY";
	}
}
