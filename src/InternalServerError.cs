/*
 * Named integer constants for server error codes. Each name only repeats its number, so the code
 * value itself carries the meaning. Err207, Err210 and Err127 are listed out of numeric order.
 */
namespace DeliveryMobile
{
	public static class InternalServerError
	{
        public const int Err103 = 103;
        public const int Err104 = 104;
        public const int Err105 = 105;
        public const int Err106 = 106;
        public const int Err107 = 107;
        public const int Err108 = 108;
        public const int Err109 = 109;
        public const int Err110 = 110;
        public const int Err111 = 111;
        public const int Err112 = 112;
        public const int Err207 = 207;
        public const int Err210 = 210;
        public const int Err127 = 127;
    }
}
