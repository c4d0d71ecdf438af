/*
 * Defines what a payment helper must offer: Register starts it with an optional card hash,
 * OnPageStarted and OnPageFinished take web-page URLs, and FinishAuthorize, PaymentFinish,
 * RefundAsync and AddOrderNumberAsync run asynchronously. Outcomes and requests to change the view
 * come back only through the events, not as return values of the void methods.
 */
using System.Threading.Tasks;

namespace DeliveryMobile
{
    public interface IOnlinePayHelper
    {
        void Register(string cardHash = null);

        Task<bool> FinishAuthorize(string encryptedPaymentData);

        void OnPageStarted(string url);

        void OnPageFinished(string url);

        /// <summary>
        /// The result is a nullable bool that defaults to null, so three distinct inputs are
        /// possible.
        /// </summary>
        Task PaymentFinish(bool? result = null);

        Task<bool> RefundAsync(decimal sum);

        Task AddOrderNumberAsync(string iikoOrderNum);

        void CancelTimerPaymentFlow();

        event OnlinePayHelperEventList.EventOnError OnError;
        event OnlinePayHelperEventList.EventOnComplete OnComplete;

        event OnlinePayHelperEventList.EventForceWebViewLoadUrl ForceWebViewLoadUrl;
        event OnlinePayHelperEventList.EventForceWebViewStopLoading ForceWebViewStopLoading;
        event OnlinePayHelperEventList.EventForceStateToCard ForceStateToCard;
        event OnlinePayHelperEventList.EventForceStateToProcess ForceStateToProcess;
        event OnlinePayHelperEventList.EventForceStateToPayment ForceStateToWebView;
        bool IsCheckRequired { get; }
    }
}
