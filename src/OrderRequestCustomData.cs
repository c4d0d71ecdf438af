namespace DeliveryMobile
{
    public class OrderRequestCustomData
    {
        /// <summary>
        /// How often a repeated order comes; the values are what checkout sends (1, 2).
        /// </summary>
        public enum HowTimesPeriodTypeEnum
        {
            None = 0,
            Daily = 1,
            EveryTwoDays = 2
        }
    }
}
