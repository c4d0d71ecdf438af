/*
 * Default service URL, login and password as constants, compiled into each caller.
 */
namespace DeliveryMobile
{
	public static class DeliveryAccount
	{
		public const string ApiUrlDefault = "https://service.example";

		public const string Login = "YOUR_LOGIN";

		public const string Pass = "YOUR_PASSWORD";
	}
}
