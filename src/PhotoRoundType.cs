/*
 * Lowercase string values for photo rounding: all, top, left, right, bottom or none, one constant
 * for each.
 */
namespace DeliveryMobile
{
	public static class PhotoRoundType
	{
		public const string All = "all";

		public const string Top = "top";

		public const string Left = "left";

		public const string Right = "right";

		public const string Bottom = "bottom";

		public const string None = "none";
	}
}
