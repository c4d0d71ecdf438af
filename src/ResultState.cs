namespace DeliveryMobile
{
	/// <summary>
	/// Custom is -1, so Success takes 0 and the Reject values 1 to 5.
	/// </summary>
	public enum ResultState
	{
		Custom = -1,
		Success,
		RejectByMinSum,
		RejectByWorkTime,
		RejectByZone,
		RejectByStopList,
		RejectByPriceList
	}
}
