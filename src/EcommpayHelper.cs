/*
 * Drives a bank-card payment through a web view. It registers the payment, loads the returned
 * page, watches each started and finished URL against the server-supplied config, and reports the
 * outcome through events. Two timers guard the flow: a 30-second watchdog restarted on each page
 * start, and an overall payment-flow timer. When either expires or a return or fail URL is
 * reached, the order status is queried, or the payment is rejected if no check URL was ever seen.
 * The shared flags isPaymentEnd, isCheckRequired and isPageLoading coordinate the page callbacks,
 * the timers and the finishing methods. Register must succeed first, because the page callbacks
 * read config.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DeliveryMobile
{
    public class EcommpayHelper : IOnlinePayHelper
    {
        private const string className = "EcommpayHelper";

        public event OnlinePayHelperEventList.EventOnError OnError;
        public event OnlinePayHelperEventList.EventOnComplete OnComplete;
        /// <summary>
        /// The empty accessors discard subscriptions, so handlers attached to this event are never
        /// called.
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
        /// Becomes true once any loaded URL contains an entry of CheckPaymentUrlList and stays true
        /// until Register, FinishAuthorize or PaymentFinish resets it. When a timer expires, it
        /// decides between querying the status and rejecting outright.
        /// </summary>
        private bool isCheckRequired;
        public bool IsCheckRequired { get => isCheckRequired; }

        private readonly string recurringId;
        private readonly bool isRecurrent;
        /// <summary>
        /// Set once the payment is being finished. Later page events then only stop loading and
        /// show the process state.
        /// </summary>
        private bool isPaymentEnd;
        private readonly string orderNum;
        private readonly decimal sum;
        private OrderRequest orderRequest;
        private ApiEcommpayWorker.Config config;

        /// <summary>
        /// Cleared by OnPageFinished and set by OnPageStarted. It lets the delayed reveal in
        /// OnPageFinished skip showing the web view when another page has started meanwhile.
        /// </summary>
        private bool isPageLoading;
        private CancellationTokenSource tWebView;
        private CancellationTokenSource tPaymentFlow;

        /// <summary>
        /// The order number is cut to its first 32 characters, so a 40-character number loses its
        /// last 8.
        /// </summary>
        public EcommpayHelper(string orderNum, decimal sum, string recurringId, bool isRecurrent, OrderRequest orderRequest)
        {
            // Макс. Длина orderNum 32 символа
            if (orderNum.Length > 32)
                orderNum = orderNum.Substring(0, 32);

            this.orderNum = orderNum;
            this.sum = sum;
            this.recurringId = recurringId;
            this.isRecurrent = isRecurrent;
            this.orderRequest = orderRequest;
        }

        /// <summary>
        /// Restarts the flow from a clean state for the current order and raises OnError when the
        /// server gives no usable payment page.
        /// </summary>
        public async void Register(string cardHash = null)
        {
            // The previous flow's source may already be disposed by its timer's using block, so
            // ObjectDisposedException is ignored here.
            try { tPaymentFlow?.Cancel(); } catch (ObjectDisposedException) { }
            orderExId = orderRequest.Order.ExternalId.ToString();
            paymentId = null;
            isPaymentEnd = false;
            isCheckRequired = false;

            var responseData = await ApiEcommpayWorker.RegisterAsync(AppSettings.OwnerPhoneFull, AppSettings.BonusSystem.Email,
                                                                     recurringId, isRecurrent, orderRequest);
            // Only Success passes, since CardBad is also greater than Success. A missing URL or
            // config also counts as failure.
            if (responseData == null || responseData.ErrorCode > ApiEcommpayWorker.ErrorCode.Success
                || UtilShared.IsNull(responseData.PaymentUrl) || responseData.Config == null)
            {
                CancelTimerPaymentFlow();
                OnError.Invoke(String.Format("Платеж банковской картой невозможен"), false);
                return;
            }

            paymentId = responseData.PaymentId;
            config = responseData.Config;

            // Started only after config is stored, because the timer reads TimeoutPaymentFlow from
            // it.
            RunTimerPaymentFlow();

            const string additionalHeaders = "application/json; charset=utf-8";
            ForceWebViewLoadUrl(responseData.PaymentUrl, null, additionalHeaders);
        }

        /// <summary>
        /// Confirms an encrypted wallet payment directly with the server, bypassing the web page.
        /// It returns true and raises OnComplete only for a Success reply that has a PaymentId.
        /// </summary>
        public async Task<bool> FinishAuthorize(string encryptedPaymentData)
        {
            paymentId = null;
            // Marked ended before the request so any page callbacks arriving meanwhile only stop
            // loading.
            isPaymentEnd = true;
            isCheckRequired = false;
            ForceStateToProcess();

            CancelTimerPaymentFlow();

            var responseData = await ApiEcommpayWorker.FinishAuthorizeAsync(encryptedPaymentData, sum, orderRequest);
            if (responseData == null || responseData.ErrorCode > ApiEcommpayWorker.ErrorCode.Success || UtilShared.IsNull(responseData.PaymentId))
            {
                // Shows the server's message when there is a reply, otherwise a generic rejection
                // text.
                OnError.Invoke(responseData?.ErrorMessage ?? "Платеж отклонен", false);
                return false;
            }

            paymentId = responseData.PaymentId;
            OnComplete(paymentId, true);
            return true;
        }

        /// <summary>
        /// The argument is true when reached from the return URL, false from the fail URL, and null
        /// when a timer expired.
        /// </summary>
        public async Task PaymentFinish(bool? isComletePayment = null)
        {
            isPaymentEnd = true;
            isCheckRequired = false;
            ForceStateToProcess();

            CancelTimerPaymentFlow();

            // Проверка статуса операции
            var responseData = await ApiEcommpayWorker.OrderStatusAsync(paymentId, isComletePayment, orderRequest.DeliveryTerminalId, isRecurrent);
            // A missing reply is reported as completion without a payment id and with false,
            // rather than as an error.
            if (responseData == null)
            {
                OnComplete.Invoke(null, false);
                return;
            }
            if (responseData.ErrorCode > ApiEcommpayWorker.ErrorCode.Success)
            {
                OnError.Invoke(String.Format("Платеж отклонен"), false);
                return;
            }

            // Remembers the card for later recurring use only when the reply carries both the
            // recurring id and the masked number, and the bonus system is active.
            if (UtilShared.IsNotNull(responseData.RecurringId) && UtilShared.IsNotNull(responseData.Pan) && AppSettings.BonusSystem.IsActive)
            {
                AppSettings.CardOnlineRebillIdLast = responseData.RecurringId;
                AppSettings.CardOnlinePanLast = responseData.Pan;
                AppSettings.CardOnlineBankLast = AppConfig.External.OnlinePayType;
            }
            // A payment made with an existing recurring id still records the bank when none has
            // been stored yet.
            if (UtilShared.IsNotNull(recurringId) && AppSettings.CardOnlineBankLast == OnlinePayType.None)
            {
                AppSettings.CardOnlineBankLast = AppConfig.External.OnlinePayType;
            }

            OnComplete.Invoke(paymentId, true);
        }

        public async Task<bool> RefundAsync(decimal sum)
        {
            // Затычка
            return true;
        }

        public async Task AddOrderNumberAsync(string orderNumber)
        {
            // Затычка
        }

        /// <summary>
        /// With isPaymentEnd set, it delegates straight to OnPageFinished to stop the page.
        /// </summary>
        public void OnPageStarted(string url)
        {
            isPageLoading = true;
            if (isPaymentEnd)
            {
                OnPageFinished(url);
                return;
            }

            // Each page start restarts the 30-second watchdog, so a page that never finishes
            // loading ends the flow.
            RunTimerWebView();

            if (UtilShared.IsNull(url))
            {
                ForceStateToProcess();
                return;
            }

            // Once set, isCheckRequired is not cleared here, so the list is scanned only until the
            // first match.
            if (!isCheckRequired && config.CheckPaymentUrlList != null)
            {
                for (int i = 0; i < config.CheckPaymentUrlList.Count; i++)
                {
                    if (url.Contains(config.CheckPaymentUrlList[i]))
                    {
                        isCheckRequired = true;
                        break;
                    }
                }
            }

            // A return or fail URL is handled immediately at page start instead of waiting for it
            // to finish loading.
            if (url.Contains(config.ReturnUrl) || url.Contains(config.FailUrl))
            {
                ForceWebViewStopLoading.Invoke();
                OnPageFinished(url);
                return;
            }

            ForceStateToProcess.Invoke();
        }

        /// <summary>
        /// Decides the next step after a page finishes: finish the payment on a return or fail URL,
        /// keep the process state for hidden URLs, or reveal the web view.
        /// </summary>
        public async void OnPageFinished(string url)
        {
            // Null becomes empty so the Contains checks below do not throw on the url itself.
            url ??= String.Empty;

            CancelTimerWebView();

            isPageLoading = false;
            if (isPaymentEnd)
            {
                ForceWebViewStopLoading.Invoke();
                ForceStateToProcess.Invoke();
                return;
            }

            if (!isCheckRequired && config.CheckPaymentUrlList != null)
            {
                for (int i = 0; i < config.CheckPaymentUrlList.Count; i++)
                {
                    if (url.Contains(config.CheckPaymentUrlList[i]))
                    {
                        isCheckRequired = true;
                        break;
                    }
                }
            }

            // The return URL finishes with true and the fail URL with false. The return URL is
            // checked first, so a URL containing both counts as success.
            if (url.Contains(config.ReturnUrl))
            {
                await PaymentFinish(true);
                return;
            }
            else if (url.Contains(config.FailUrl))
            {
                await PaymentFinish(false);
                return;
            }

            bool isHiddenUrl = false;
            if (config.HiddenUrlList != null)
            {
                for (int i = 0; i < config.HiddenUrlList.Count; i++)
                {
                    if (url.Contains(config.HiddenUrlList[i]))
                    {
                        isHiddenUrl = true;
                        break;
                    }
                }
            }

            if (!isHiddenUrl)
            {
                // The web view is shown only if no new page started and the payment did not end
                // within one second. A quick redirect therefore keeps the process state on screen.
                await Task.Delay(1000);
                if (!isPageLoading && !isPaymentEnd)
                    ForceStateToWebView();
            }
        }

        /// <summary>
        /// Waits 30 seconds unless cancelled. On expiry, it rejects the payment if no check URL was
        /// seen, or else queries the status unless the payment already ended.
        /// </summary>
        private async void RunTimerWebView()
        {
            CancelTimerWebView();

            // The using block disposes the source when the wait ends but leaves the field pointing
            // at it. A cancelled wait returns from inside the block.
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

            if (!isCheckRequired)
            {
                CancelTimerPaymentFlow();
                OnError.Invoke(String.Format("Платеж отклонен"), false);
            }
            else if (!isPaymentEnd)
            {
                await PaymentFinish();
            }
        }
        /// <summary>
        /// Cancel on a source already disposed by RunTimerWebView's using block throws, and the
        /// catch just drops the reference. Either way the field ends null.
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
        /// Waits for the configured number of seconds and then applies the same decision as the web
        /// view timer, after first stopping that watchdog.
        /// </summary>
        private async void RunTimerPaymentFlow()
        {
            using (tPaymentFlow = new CancellationTokenSource())
            {
                try
                {
                    // For example, a TimeoutPaymentFlow of 120 waits 120000 ms, and 0 waits 300000
                    // ms.
                    await Task.Delay(config.TimeoutPaymentFlow == 0 ? 300000 : config.TimeoutPaymentFlow * 1000, tPaymentFlow.Token);
                }
                catch
                {
                    return;
                }
            }

            CancelTimerWebView();

            if (!isCheckRequired)
            {
                CancelTimerPaymentFlow();
                OnError.Invoke(String.Format("Платеж отклонен"), false);
            }
            else if (!isPaymentEnd)
            {
                await PaymentFinish();
            }
        }

        /// <summary>
        /// Also stops the web view loading and cancels the watchdog, so every path that ends the
        /// flow halts the page and both timers together.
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
