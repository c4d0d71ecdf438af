/*
 * Lists two barcode formats, Code128 and QR, implicitly numbered 0 and 1.
 */
namespace DeliveryMobile
{
	public enum BarCodeTypeEnum
	{
		Code128,
		QR
	}
}
