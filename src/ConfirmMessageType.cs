namespace DeliveryMobile
{
    /// <summary>
    /// What the confirm screen's call button does; kept in the button's identity as the number.
    /// </summary>
    public enum ConfirmMessageType
    {
        Call,
        CancelCall
    }
}
