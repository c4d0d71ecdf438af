namespace DeliveryMobile
{
	public enum AppProcessStatusType
	{
		Success = 0,
		// Not running: the same value as Success (finished).
		None = Success,
		/// <summary>
		/// Three names share 0, so a switch can list only one of them.
		/// </summary>
		NotProcessing = Success,
		Processing = 1,
		Error = 2,
		ErrorCheckCreateOrder = 3
	}
}
