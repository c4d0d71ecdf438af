/*
 * Tab bar entries, implicitly numbered from Loyality as 0 to AboutWeb as 6.
 */
namespace DeliveryMobile
{
	public enum TabBarTypeEnum
	{
		Loyality,
		Basket,
		Menu,
		Profile,
		Search,
		About,
		AboutWeb
	}
}
