namespace DeliveryMobile
{
    /// <summary>
    /// The errorCode of a delivery response where the caller has no ApiDeliveryWorker.ErrorCode in
    /// scope: 0 = no error.
    /// </summary>
    public enum ErrorCodeEnum
    {
        NoError = 0
    }
}
