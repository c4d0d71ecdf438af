/*
 * Payment type string codes; the CardCourier constant's value is just CARD.
 */
namespace DeliveryMobile
{
	public static class PaymentTypeCode
	{
		public const string Cash = "CASH";

		public const string CardCourier = "CARD";

		public const string Room = "ROOM";
	}
}
