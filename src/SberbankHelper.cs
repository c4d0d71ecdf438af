/*
 * Drives one card payment through a web view. Register asks the server for a payment page and
 * starts a payment-flow timer. The host then reports page loads through OnPageStarted and
 * OnPageFinished, and the helper raises events that switch the UI between process, web view and
 * stop-loading states. Reaching the return or fail URL, or a timer expiring after a check URL was
 * seen, runs PaymentFinish, which queries the order status and raises OnComplete or OnError.
 * FinishAuthorize ends the flow directly from encrypted payment data. The callbacks and timers
 * share isPaymentEnd, isCheckRequired and isPageLoading, and config must be set by a successful
 * Register before any page callback runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DeliveryMobile
{
    public class SberbankHelper : IOnlinePayHelper
    {
        private const string className = "SberbankHelper";

        public event OnlinePayHelperEventList.EventOnError OnError;
        public event OnlinePayHelperEventList.EventOnComplete OnComplete;
        /// <summary>
        /// The accessors are empty, so handlers attached here are never stored or raised.
        /// </summary>
        public event OnlinePayHelperEventList.EventForceStateToCard ForceStateToCard
        {
            add { }
            remove { }
        }
        public event OnlinePayHelperEventList.EventForceWebViewStopLoading ForceWebViewStopLoading;
        public event OnlinePayHelperEventList.EventForceWebViewLoadUrl ForceWebViewLoadUrl;
        public event OnlinePayHelperEventList.EventForceStateToProcess ForceStateToProcess;
        public event OnlinePayHelperEventList.EventForceStateToPayment ForceStateToWebView;

        private string orderExId;
        private string paymentId;
        /// <summary>
        /// Set once any page URL contains an entry of CheckPaymentUrlList. It stays set until
        /// Register or a finish method clears it, and it decides whether an expired timer queries
        /// the status or fails the payment.
        /// </summary>
        private bool isCheckRequired;
        private readonly string orderNum;
        private readonly decimal sum;
        private readonly string bindingId;
        private readonly bool isRecurrent;
        /// <summary>
        /// Once true, page callbacks only stop loading and show the process state, so a late page
        /// event cannot start a second finish.
        /// </summary>
        private bool isPaymentEnd;
        private OrderRequest orderRequest;
        private ApiSberbankWorker.Config config;
        private bool isPageLoading;
        private CancellationTokenSource tWebView, tPaymentFlow;

        public bool IsCheckRequired { get { return isCheckRequired; } }

        public SberbankHelper(string orderNum, decimal sum, string bindingId, bool isRecurrent, OrderRequest orderRequest)
        {
            // Order numbers longer than 32 characters keep their first 32, e.g. a 40-character
            // number loses its last 8. A null orderNum throws here.
            if (orderNum.Length > 32) orderNum = orderNum.Substring(0, 32);

            this.orderNum = orderNum;
            this.sum = sum;
            this.bindingId = bindingId;
            this.isRecurrent = isRecurrent;
            this.orderRequest = orderRequest;
        }

        /// <summary>
        /// Resets the flow state and registers the payment. Any code above Success (CardBad
        /// included), a missing payment URL or a missing config fails the payment through OnError.
        /// The events are invoked without null checks, so handlers must be attached before this
        /// runs.
        /// </summary>
        public async void Register(string cardHash = null)
        {
            orderExId = orderRequest.Order.ExternalId.ToString();
            paymentId = null;
            isPaymentEnd = false;
            isCheckRequired = false;

            var res = await ApiSberbankWorker.RegisterAsync(AppSettings.OwnerPhoneFull,
                AppSettings.BonusSystem.Email, bindingId, isRecurrent, orderRequest);
            if (res == null || res.ErrorCode > ApiSberbankWorker.ErrorCode.Success
                || UtilShared.IsNull(res.PaymentUrl) || res.Config == null)
            {
                CancelTimerPaymentFlow();
                OnError.Invoke("Платеж банковской картой невозможен", false);
                return;
            }

            paymentId = res.PaymentId;
            config = res.Config;
            // The flow timer starts only after config is stored, because its length comes from
            // config.TimeoutPaymentFlow.
            RunTimerPaymentFlow();

            var postData = "application/json; charset=utf-8";
            ForceWebViewLoadUrl.Invoke(res.PaymentUrl, null, postData);
        }

        public async Task<bool> FinishAuthorize(string encryptedPaymentData)
        {
            paymentId = null;
            // The flow is marked ended before the request, so page callbacks arriving meanwhile
            // are ignored.
            isPaymentEnd = true;
            isCheckRequired = false;

            ForceStateToProcess.Invoke();
            CancelTimerPaymentFlow();

            var res = await ApiSberbankWorker.FinishAuthorizeAsync(encryptedPaymentData, sum, orderRequest);

            // Ошибки оплаты
            if (res == null || res.ErrorCode > ApiSberbankWorker.ErrorCode.Success || UtilShared.IsNull(res.PaymentId))
            {
                OnError.Invoke(res?.ErrorMessage ?? "Платеж отклонен", false);
                return false;
            }

            paymentId = res.PaymentId;
            OnComplete.Invoke(paymentId, true);
            return true;
        }

        /// <summary>
        /// isComletePayment is true from the return URL, false from the fail URL and null when a
        /// timer expired.
        /// </summary>
        public async Task PaymentFinish(bool? isComletePayment = null)
        {
            isPaymentEnd = true;
            isCheckRequired = false;

            ForceStateToProcess.Invoke();
            CancelTimerPaymentFlow();

            var res = await ApiSberbankWorker.OrderStatusAsync(orderExId, paymentId, isComletePayment, orderRequest.DeliveryTerminalId, isRecurrent);

            // No status reply is reported through OnComplete with null and false rather than
            // through OnError.
            if (res == null)
            {
                OnComplete.Invoke(null, false);
                return;
            }

            // Ошибки оплаты
            if (res.ErrorCode > ApiSberbankWorker.ErrorCode.Success)
            {
                OnError.Invoke("Платеж отклонен", false);
                return;
            }

            // Привязка карты
            if (UtilShared.IsNotNull(res.BindingId) && UtilShared.IsNotNull(res.Pan) && AppSettings.BonusSystem.IsActive)
            {
                AppSettings.CardOnlineRebillIdLast = res.BindingId;
                AppSettings.CardOnlinePanLast = res.Pan;
                AppSettings.CardOnlineBankLast = AppConfig.External.OnlinePayType;
            }

            // When paying with a stored binding, the bank type is filled in only if none has been
            // recorded yet.
            if (UtilShared.IsNotNull(bindingId) && AppSettings.CardOnlineBankLast == OnlinePayType.None)
            {
                AppSettings.CardOnlineBankLast = AppConfig.External.OnlinePayType;
            }

            OnComplete.Invoke(paymentId, true);
        }

        /// <summary>
        /// Reports success without contacting the server.
        /// </summary>
        public async Task<bool> RefundAsync(decimal sum)
        {
            return true;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public async Task AddOrderNumberAsync(string orderNumber)
        {
            return;
        }

        /// <summary>
        /// Called by the host as each page begins to load. Every call restarts the 30 s web view
        /// timer.
        /// </summary>
        public void OnPageStarted(string url)
        {
            isPageLoading = true;

            // After the end of the flow, a starting page is handled as finished, which only stops
            // loading.
            if (isPaymentEnd)
            {
                OnPageFinished(url);
                return;
            }

            RunTimerWebView();

            if (UtilShared.IsNull(url))
            {
                ForceStateToProcess.Invoke();
                return;
            }

            if (isCheckRequired == false && config.CheckPaymentUrlList != null)
            {
                foreach (var u in config.CheckPaymentUrlList)
                {
                    if (url.Contains(u))
                    {
                        isCheckRequired = true;
                        break;
                    }
                }
            }

            // The return or fail URL is handled as soon as it starts loading, so PaymentFinish
            // runs before that page renders. The later real OnPageFinished for it sees
            // isPaymentEnd and only stops loading.
            if (url.Contains(config.ReturnUrl) || url.Contains(config.FailUrl))
            {
                ForceWebViewStopLoading.Invoke();
                OnPageFinished(url);
                return;
            }

            ForceStateToProcess.Invoke();
            return;
        }

        public async void OnPageFinished(string url)
        {
            // A null URL is read as empty so the Contains checks below cannot throw on it.
            if (url == null) url = string.Empty;
            CancelTimerWebView();
            isPageLoading = false;

            if (isPaymentEnd)
            {
                ForceWebViewStopLoading.Invoke();
                ForceStateToProcess.Invoke();
                return;
            }

            if (isCheckRequired == false && config.CheckPaymentUrlList != null)
            {
                foreach (var u in config.CheckPaymentUrlList)
                {
                    if (url.Contains(u))
                    {
                        isCheckRequired = true;
                        break;
                    }
                }
            }

            if (url.Contains(config.ReturnUrl))
            {
                await PaymentFinish(true);
                return;
            }

            if (url.Contains(config.FailUrl))
            {
                await PaymentFinish(false);
                return;
            }

            var isHideWebView = false;
            if (config.HiddenUrlList != null)
            {
                foreach (var u in config.HiddenUrlList)
                {
                    if (url.Contains(u))
                    {
                        isHideWebView = true;
                        break;
                    }
                }
            }

            // Shows the web view only if no new page started within 1 s and the flow has not
            // ended. A page that redirects at once therefore never appears.
            if (isHideWebView == false)
            {
                await Task.Delay(1000);
                if (isPageLoading == false && isPaymentEnd == false)
                {
                    ForceStateToWebView.Invoke();
                }
            }
        }

        /// <summary>
        /// Keeps a single 30 s web view timer: any earlier one is cancelled first, and cancellation
        /// returns quietly. On expiry without a check URL the payment fails; with one, the status
        /// is queried if the flow is still open.
        /// </summary>
        private async void RunTimerWebView()
        {
            CancelTimerWebView();

            using (tWebView = new CancellationTokenSource())
            {
                try
                {
                    await Task.Delay(30000, tWebView.Token);
                }
                catch
                {
                    return;
                }
            }

            if (isCheckRequired == false)
            {
                CancelTimerPaymentFlow();
                OnError.Invoke("Платеж отклонен", false);
            }

            else if (isPaymentEnd == false)
                await PaymentFinish();
        }
        /// <summary>
        /// Cancel on a source that is already disposed throws ObjectDisposedException. The catch
        /// swallows it, and the field ends up null either way.
        /// </summary>
        private void CancelTimerWebView()
        {
            try
            {
                tWebView?.Cancel();
                tWebView?.Dispose();
            }
            catch
            {
                tWebView = null;
            }
            tWebView = null;
        }

        /// <summary>
        /// Waits TimeoutPaymentFlow seconds, or 300000 ms when it is 0, e.g. 120 gives 120000 ms.
        /// On expiry it follows the same decision as the web view timer, after stopping that timer.
        /// </summary>
        private async void RunTimerPaymentFlow()
        {
            using (tPaymentFlow = new CancellationTokenSource())
            {
                try
                {
                    await Task.Delay(config.TimeoutPaymentFlow == 0 ? 5 * 60 * 1000 : config.TimeoutPaymentFlow * 1000, tPaymentFlow.Token);
                }
                catch
                {
                    return;
                }
            }

            CancelTimerWebView();
            if (isCheckRequired == false)
            {
                CancelTimerPaymentFlow();
                OnError.Invoke("Платеж отклонен", false);
            }

            else if (isPaymentEnd == false)
                await PaymentFinish();
        }
        /// <summary>
        /// Also stops web view loading and the web view timer, so it serves as the general stop for
        /// the flow.
        /// </summary>
        public void CancelTimerPaymentFlow()
        {
            ForceWebViewStopLoading.Invoke();
            CancelTimerWebView();
            try
            {
                tPaymentFlow?.Cancel();
                tPaymentFlow?.Dispose();
            }
            catch
            {
                tPaymentFlow = null;
            }
            tPaymentFlow = null;
        }
    }
}
