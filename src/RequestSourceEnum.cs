/*
 * Where a request comes from: basket, order checkout or order send, numbered 0 to 2.
 */
namespace DeliveryMobile
{
	public enum RequestSourceEnum
	{
		Basket,
		OrderCheckout,
		OrderSend
	}
}
