/*
 * Online payment options with explicit values 0 to 10; None is 0, the enum's default.
 */
namespace DeliveryMobile
{
	public enum OnlinePayType
	{
		None = 0,
		Alfabank = 1,
		Rfi = 2,
		CloudPayments = 3,
		Tinkoff = 4,
		Bepaid = 5,
		Liqpay = 6,
		Sberbank = 7,
		Paysera = 8,
		YandexKassa = 9,
		Ecommpay = 10
	}
}
