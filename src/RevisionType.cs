/*
 * Ten revision kinds, implicitly numbered 0 to 9 from CityList to DeliveryIntervalList.
 */
namespace DeliveryMobile
{
	public enum RevisionType
	{
		CityList,
		StreetList,
		Nomenclature,
		TerminalList,
		OrganizationInfo,
		StopList,
		PaymentTypeList,
		WorkBreakList,
		ActionList,
		DeliveryIntervalList
	}
}
