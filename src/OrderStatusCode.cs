/*
 * Order statuses; None aliases Undefined (-1), and value 8 is skipped before Delivered.
 */
namespace DeliveryMobile
{
	public enum OrderStatusCode
	{
		Undefined = -1,
		None = Undefined,
		NotSent = 0,
		NotAccepted = 1,
		New = 2,
		Cook = 3,
		Cooked = 4,
		Transfered = 5,
		Closed = 6,
		Canceled = 7,
        Delivered = 9
	}
}
