/*
 * Delegate types for payment-helper events: completion with an id and confirmed flag, errors, and
 * requests to switch screen state or to stop or load the web view, optionally with a body.
 */
namespace DeliveryMobile
{
    public class OnlinePayHelperEventList
    {
        public delegate void EventOnComplete(string payId, bool isConfirmed);
        public delegate void EventOnError(string message, bool isCall = false);

        public delegate void EventForceWebViewStopLoading();

        public delegate void EventForceStateToCard(string message = null);
        public delegate void EventForceStateToProcess();
        public delegate void EventForceStateToPayment();
        public delegate void EventForceWebViewLoadUrl(string url, string body = null, string contentType = null);
    }
}
