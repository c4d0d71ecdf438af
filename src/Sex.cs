/*
 * Integer codes for sex: not specified is 0, male is 1 and female is 2.
 */
namespace DeliveryMobile
{
	public static class Sex
    {
        public static int NotSpecified = 0;

        public static int Male = 1;

        public static int Female = 2;
    }
}
