/*
 * Order kinds with None as 0, so default(OrderTypeEnum) is None.
 */
namespace DeliveryMobile
{
	public enum OrderTypeEnum
	{
		None = 0,
		Delivery = 1,
		SelfService = 2,
		SelfInside = 3 //В заведении
	}
}
