namespace DeliveryMobile
{
	public enum AppProcessStatusType
	{
		Success = 0,
		Processing = 1,
		Error = 2,
		ErrorCheckCreateOrder = 3
	}
}
