/*
 * Offers a static Init method taking an API key; its body is empty.
 */
using android=Android;

namespace DeliveryMobile
{
	public static class Maps
	{
		public static void Init(string apiKey)
		{
		}
	}
}
