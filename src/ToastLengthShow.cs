/*
 * Toast duration flags as integers: Short is 0 and Long is 1.
 */
namespace DeliveryMobile
{
	public static class ToastLengthShow
	{
		public const int Long = 1;

		public const int Short = 0;
	}
}
