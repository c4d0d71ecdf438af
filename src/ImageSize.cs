/*
 * Integer image-size constants: Full maps to 0 and Medium to 150.
 */
namespace DeliveryMobile
{
	public static class ImageSize
	{
		public const int Full = 0;

		public const int Medium = 150;
	}
}
