namespace DeliveryMobile
{
    /// <summary>
    /// The order's kind as the server takes it (Order.OrderType).
    /// </summary>
    public enum OrderType
    {
        DeliveryOrder,
        SelfServiceOrder
    }
}
