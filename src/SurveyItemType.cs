/*
 * Survey item categories as string constants whose values equal their own constant names.
 */
namespace DeliveryMobile
{
	public static class SurveyItemType
	{
		public const string Common = "Common";

		public const string Courier = "Courier";

		public const string DeliveryOperator = "DeliveryOperator";

		public const string DeliveryFood = "DeliveryFood";
	}
}
