/*
 * Runs one card payment through a host web view and reports the outcome only through events.
 * Register asks the server for a payment page and a Config, then starts a payment-flow timer.
 * OnPageStarted and OnPageFinished match each page URL by substring against the Config lists to
 * decide whether to show the page, note that a status check is needed, or finish the payment. Two
 * cancellable timers run alongside: one for the whole flow and a 30 s timer restarted on each page
 * start. When either timer expires, the payment fails unless a check URL has been seen, in which
 * case the order status is queried. FinishAuthorize is a separate path that sends encrypted
 * payment data directly instead of using the web view.
 */
using System.Threading.Tasks;
using System;
using System.Threading;

namespace DeliveryMobile
{
    public class YandexKassaHelper: IOnlinePayHelper
    {
        private const string className = "YandexKassaHelper";

        /// <summary>
        /// Set in Register from the order's ExternalId and sent as orderId in the status query.
        /// </summary>
        private string orderExId;
        /// <summary>
        /// Comes from the register or finish reply. PaymentFinish passes it to the status query and
        /// to OnComplete.
        /// </summary>
        private string paymentId;

        /// <summary>
        /// Turns true once a page URL contains any CheckPaymentUrlList entry. It decides whether a
        /// timer expiry queries the status or reports an error.
        /// </summary>
        private bool isCheckRequired;
        public bool IsCheckRequired
        {
            get { return isCheckRequired; }
        }

        private readonly string rebillId;
        private readonly bool isRecurrent;
        /// <summary>
        /// Set when finishing starts. Later page callbacks then only stop loading and show the
        /// process state.
        /// </summary>
        private bool isPaymentEnd;

        private readonly string orderNum;
        private readonly decimal sum;
        private OrderRequest orderRequest;

        private ApiYandexKassaWorker.Config config;
        /// <summary>
        /// True between a page start and its finish. It is read after the 1 s delay in
        /// OnPageFinished so that a page which has started loading again is not revealed.
        /// </summary>
        private bool isPageLoading;
        
        /// <summary>
        /// Per-page timer source. It is null whenever no page timer is running.
        /// </summary>
        private CancellationTokenSource tWebView;
        private CancellationTokenSource tPaymentFlow;

        /// <summary>
        /// Every event except ForceStateToCard is raised without a null check, so each must have a
        /// subscriber before Register or the page callbacks run.
        /// </summary>
        public event OnlinePayHelperEventList.EventOnError OnError;
        public event OnlinePayHelperEventList.EventOnComplete OnComplete;
        public event OnlinePayHelperEventList.EventForceStateToCard ForceStateToCard { add { } remove { } }
        public event OnlinePayHelperEventList.EventForceWebViewStopLoading ForceWebViewStopLoading;
        public event OnlinePayHelperEventList.EventForceWebViewLoadUrl ForceWebViewLoadUrl;
        public event OnlinePayHelperEventList.EventForceStateToProcess ForceStateToProcess;
        public event OnlinePayHelperEventList.EventForceStateToPayment ForceStateToWebView;

        /// <summary>
        /// Order numbers longer than 32 characters keep only their first 32; for example, a
        /// 40-character number loses its last 8. orderNum must not be null.
        /// </summary>
        public YandexKassaHelper(string orderNum, decimal sum, string rebillId, bool isRecurrent, OrderRequest orderRequest)
        {
            if(orderNum.Length > 32)
            {
                orderNum = orderNum.Substring(0, 32);
            }

            this.orderNum = orderNum;
            this.sum = sum;
            this.rebillId = rebillId;
            this.isRecurrent = isRecurrent;
            this.orderRequest = orderRequest;
        }

        /// <summary>
        /// Resets the per-payment state and registers the payment with the owner's phone and the
        /// bonus-system email. Any failure (null reply, any non-zero code including CardBad, no
        /// payment URL or no Config) stops both timers and raises OnError. Otherwise the flow timer
        /// starts and the host is told to load the payment page.
        /// </summary>
        public async void Register(string cardHash = null)
        {
            orderExId = orderRequest.Order.ExternalId.ToString();
            paymentId = null;
            isPaymentEnd = false;
            isCheckRequired = false;

            ApiYandexKassaWorker.RegisterResponse response = await ApiYandexKassaWorker.RegisterAsync(AppSettings.OwnerPhoneFull, AppSettings.BonusSystem.Email, rebillId, isRecurrent, orderRequest);

            if(response == null || response.ErrorCode > ApiYandexKassaWorker.ErrorCode.Success || UtilShared.IsNull(response.PaymentUrl) || response.Config == null)
            {
                // Besides stopping both timers, this raises ForceWebViewStopLoading.
                CancelTimerPaymentFlow();

                OnError("Платеж банковской картой невозможен", false);
                return;
            }

            // Config must be stored before the page loads, because the page callbacks read its
            // lists and URLs.
            paymentId = response.PaymentId;
            config = response.Config;

            RunTimerPaymentFlow();

            string postContentType = "application/json; charset=utf-8";
            ForceWebViewLoadUrl(response.PaymentUrl, null, postContentType);
        }

        /// <summary>
        /// Marks the payment as ended before the call, so page callbacks that arrive meanwhile no
        /// longer drive the flow. Success needs both errorCode 0 and a payment id. The server's
        /// error message is shown when the reply has one, and a default text otherwise.
        /// </summary>
        public async Task<bool> FinishAuthorize(string encryptedPaymentData)
        {
            paymentId = null;
            isPaymentEnd = true;
            isCheckRequired = false;

            ForceStateToProcess.Invoke();
            CancelTimerPaymentFlow();

            ApiYandexKassaWorker.FinishAuthorizeResponse response = await ApiYandexKassaWorker.FinishAuthorizeAsync(encryptedPaymentData, sum, orderRequest);

            if(response == null || response.ErrorCode > ApiYandexKassaWorker.ErrorCode.Success || UtilShared.IsNull(response.PaymentId))
            {
                OnError(response?.ErrorMessage ?? "Платеж отклонен", false);
                return false;
            }
            else
            {
                paymentId = response.PaymentId;

                OnComplete(paymentId, true);
                return true;
            }
        }

        /// <summary>
        /// isComletePayment is true when reached from the return URL, false from the fail URL, and
        /// null from a timer expiry. A null reply completes with OnComplete(null, false) rather
        /// than raising OnError, and any non-zero code raises OnError.
        /// </summary>
        public async Task PaymentFinish(bool? isComletePayment = null)
        {
            isPaymentEnd = true;
            isCheckRequired = false;

            ForceStateToProcess.Invoke();

            CancelTimerPaymentFlow();

            ApiYandexKassaWorker.OrderStatusResponse response = await ApiYandexKassaWorker.OrderStatusAsync(orderExId, paymentId, isComletePayment, orderRequest.DeliveryTerminalId, isRecurrent);

            if(response == null)
            {
                OnComplete(null, false);
                return;
            }
            
            if(response.ErrorCode > ApiYandexKassaWorker.ErrorCode.Success)
            {
                OnError("Платеж отклонен", false);
                return;
            }

            // The card is remembered for later payments only when the reply has both a rebill id
            // and a pan and the bonus system is active.
            if(UtilShared.IsNotNull(response.RebillId) && UtilShared.IsNotNull(response.Pan) && AppSettings.BonusSystem.IsActive)
            {
                AppSettings.CardOnlineRebillIdLast = response.RebillId;
                AppSettings.CardOnlinePanLast = response.Pan;
                AppSettings.CardOnlineBankLast = AppConfig.External.OnlinePayType;
            }

            // When paying with a saved rebill id and no bank is recorded yet, the current online
            // pay type is recorded.
            if(UtilShared.IsNotNull(rebillId) && AppSettings.CardOnlineBankLast == OnlinePayType.None)
            {
                AppSettings.CardOnlineBankLast = AppConfig.External.OnlinePayType;
            }

            // Completes with the payment id kept from the register or finish reply, because the
            // status reply carries none.
            OnComplete(paymentId, true);
        }

        public async Task<bool> RefundAsync(decimal sum)
        {
            return true;
        }

        public async Task AddOrderNumberAsync(string orderNumber) { }

        /// <summary>
        /// Relies on the Config from a successful Register. Once the payment has ended, the event
        /// is routed straight to OnPageFinished, which stops loading.
        /// </summary>
        public void OnPageStarted(string url)
        {
            isPageLoading = true;

            if(isPaymentEnd)
            {
                OnPageFinished(url);
                return;
            }

            // Each page start restarts the 30 s page timer. OnPageFinished cancels it.
            RunTimerWebView();

            if(UtilShared.IsNull(url))
            {
                ForceStateToProcess.Invoke();
                return;
            }

            // Once set, the flag stays true until Register or a finishing method clears it.
            if(!isCheckRequired && config.CheckPaymentUrlList != null)
            {
                foreach(string s in config.CheckPaymentUrlList)
                {
                    if(url.Contains(s))
                    {
                        isCheckRequired = true;
                        break;
                    }
                }
            }

            // The return or fail page is never shown. Loading stops and the URL is handled as a
            // finished page at once.
            if(url.Contains(config.ReturnUrl) || url.Contains(config.FailUrl))
            {
                ForceWebViewStopLoading.Invoke();
                OnPageFinished(url);
                return;
            }

            ForceStateToProcess.Invoke();
        }

        /// <summary>
        /// async void, so the host cannot await the status query it may start. A null URL is
        /// treated as an empty string so the substring checks below can run.
        /// </summary>
        public async void OnPageFinished(string url)
        {
            if(url == null)
            {
                url = string.Empty;
            }

            CancelTimerWebView();
            isPageLoading = false;

            if(isPaymentEnd)
            {
                ForceWebViewStopLoading.Invoke();
                ForceStateToProcess.Invoke();
                return;
            }

            if(!isCheckRequired && config.CheckPaymentUrlList != null)
            {
                foreach(string s in config.CheckPaymentUrlList)
                {
                    if(url.Contains(s))
                    {
                        isCheckRequired = true;
                        break;
                    }
                }
            }

            // The return URL is tested before the fail URL, so a URL containing both counts as a
            // successful payment.
            if(url.Contains(config.ReturnUrl))
            {
                await PaymentFinish(true);
                return;
            }

            if(url.Contains(config.FailUrl))
            {
                await PaymentFinish(false);
                return;
            }

            // A URL containing any HiddenUrlList entry keeps the process state instead of showing
            // the page.
            bool isNotStateToWebView = false;

            if(config.HiddenUrlList != null)
            {
                foreach(string s in config.HiddenUrlList)
                {
                    if(url.Contains(s))
                    {
                        isNotStateToWebView = true;
                        break;
                    }
                }
            }

            if(!isNotStateToWebView)
            {
                // Waits 1 s, then shows the page only if no new page has started and the payment
                // has not ended meanwhile. For example, a redirect that starts its next page
                // within that second stays hidden.
                await Task.Delay(1000);

                if(!isPageLoading && !isPaymentEnd)
                {
                    ForceStateToWebView.Invoke();
                }
            }
        }

        /// <summary>
        /// Cancels any earlier page timer, then waits 30000 ms. A cancellation ends the method
        /// silently. On expiry, if no check URL has been seen, both timers stop and OnError is
        /// raised; otherwise the status is queried unless the payment has already ended.
        /// </summary>
        private async void RunTimerWebView()
        {
            CancelTimerWebView();

            using(tWebView = new CancellationTokenSource())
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

            if(!isCheckRequired)
            {
                CancelTimerPaymentFlow();

                OnError("Платеж отклонен", false);
            }
            else if(!isPaymentEnd)
            {
                await PaymentFinish();
            }
        }

        /// <summary>
        /// Cancels, then disposes. The field is null afterwards whether or not either call throws.
        /// </summary>
        private void CancelTimerWebView()
        {
            try
            {
                if(tWebView != null)
                {
                    tWebView.Cancel();
                }

                if(tWebView != null)
                {
                    tWebView.Dispose();
                }
            }
            catch { tWebView = null; }
            finally
            {
                tWebView = null;
            }
        }

        /// <summary>
        /// TimeoutPaymentFlow is read as seconds, with 0 meaning 300000 ms; for example, 120 gives
        /// 120000 ms. On expiry, the page timer is cancelled first so it cannot report a second
        /// outcome. The same check-URL rule as the page timer then decides between OnError and a
        /// status query.
        /// </summary>
        private async void RunTimerPaymentFlow()
        {
            using(tPaymentFlow = new CancellationTokenSource())
            {
                try
                {
                    await Task.Delay(config.TimeoutPaymentFlow == 0 ? 300000 : config.TimeoutPaymentFlow * 1000, tPaymentFlow.Token);
                }
                catch
                {
                    return;
                }
            }

            CancelTimerWebView();

            if(!isCheckRequired)
            {
                CancelTimerPaymentFlow();

                OnError("Платеж отклонен", false);
            }
            else if(!isPaymentEnd)
            {
                await PaymentFinish();
            }
        }

        /// <summary>
        /// Public, so the host can end the flow too. It stops web view loading, cancels the page
        /// timer, then cancels and disposes the flow timer, leaving the field null.
        /// </summary>
        public void CancelTimerPaymentFlow()
        {
            ForceWebViewStopLoading.Invoke();
            CancelTimerWebView();

            try
            {
                if(tPaymentFlow != null)
                {
                    tPaymentFlow.Cancel();
                }

                if(tPaymentFlow != null)
                {
                    tPaymentFlow.Dispose();
                }
            }
            catch { tPaymentFlow = null; }
            finally
            {
                tPaymentFlow = null;
            }
        }
    }
}
