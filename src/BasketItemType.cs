/*
 * Kinds of basket rows, numbered 0 to 4 from Product to Hint.
 */
namespace DeliveryMobile
{
	public enum BasketItemType
	{
		Product = 0,
		Footer = 1,
		UpSale = 2,
		FreeProduct = 3,
		Hint = 4
	}
}
