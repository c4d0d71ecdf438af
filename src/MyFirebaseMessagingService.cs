using System;
using Android.OS;

namespace DeliveryMobile
{
    /// <summary>
    /// Push messages. Firebase cannot be reached here, so no messaging service runs: a push comes
    /// only as the extras of the intent that opens the app (StartForm, TabHostForm), with the keys
    /// title, body, type (news, order, balance), orderId, orderStatus and url.
    /// </summary>
    public class MyFirebaseMessagingService
    {
        /// <summary>
        /// The message in the extras; null only without extras. Title and Body stay null when the
        /// extras hold no push, which the callers check.
        /// </summary>
        public static Message GetMessageExtras(Bundle extras)
        {
            if (extras == null) return null;

            Guid.TryParse(extras.GetString("orderId"), out Guid orderId);
            return new Message
            {
                Date = DateTime.Now,
                Title = extras.GetString("title"),
                Body = extras.GetString("body"),
                Type = extras.GetString("type"),
                OrderId = orderId == Guid.Empty ? (Guid?)null : orderId,
                OrderStatus = extras.GetString("orderStatus"),
                Url = extras.GetString("url")
            };
        }
    }
}
