/*
 * Drives one online card payment for an order through a web view, calling RegisterAsync,
 * FinishAuthorizeAsync and OrderStatusAsync and reporting through the IOnlinePayHelper events.
 * Register gets the payment page and its Config, starts the overall timer and has the host load
 * the page. OnPageStarted and OnPageFinished then match each URL against Config, and on ReturnUrl
 * or FailUrl they call PaymentFinish, which queries the order status and raises OnComplete or
 * OnError. FinishAuthorize instead authorises encrypted payment data directly. The isPaymentEnd
 * and isCheckRequired flags are shared by these paths and by two timers; events are invoked
 * without null checks, so handlers must be attached first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using static DeliveryMobile.ApiTinkoffWorker;
using static DeliveryMobile.OnlinePayHelperEventList;

namespace DeliveryMobile
{
    public class TinkoffHelper : IOnlinePayHelper
    {
        private const string className = "TinkoffHelper";

        public event EventOnError             OnError;
        public event EventOnComplete          OnComplete;
        /// <summary>
        /// The accessors are empty, so handlers are not stored and this class never raises this
        /// event.
        /// </summary>
        public event EventForceStateToCard    ForceStateToCard
        {
            add
            {
            }

            remove
            {
            }
        }
        public event EventForceWebViewStopLoading ForceWebViewStopLoading;
        public event EventForceWebViewLoadUrl     ForceWebViewLoadUrl;
        public event EventForceStateToProcess     ForceStateToProcess;
        public event EventForceStateToPayment     ForceStateToWebView;

        private string orderExId;
        private string paymentId;
        /// <summary>
        /// Becomes true once any visited URL contains an entry of CheckPaymentUrlList; from then
        /// on, the timers ask for the order status instead of failing the payment.
        /// </summary>
        private bool   isCheckRequired;
        public bool IsCheckRequired => isCheckRequired;

        private readonly string rebillId;
        private readonly bool   isRecurrent;
        /// <summary>
        /// Set when finishing starts; after that, page callbacks only stop the web view and keep
        /// the process state.
        /// </summary>
        private bool isPaymentEnd;
        private readonly string orderNum;
        private readonly decimal sum;
        private          OrderRequest orderRequest;
        private          Config config;
        private bool isPageLoading;

        public TinkoffHelper(string orderNum, decimal sum, string rebillId, bool isRecurrent, OrderRequest orderRequest)
        {
            // Keeps the first 32 characters, so a 40-character number loses its last 8; a null
            // orderNum throws here.
            if (orderNum.Length > 32)
                orderNum = orderNum.Substring(0, 32);
            this.orderNum     = orderNum;
            this.sum          = sum;
            this.rebillId     = rebillId;
            this.isRecurrent  = isRecurrent;
            this.orderRequest = orderRequest;
        }

        public async void Register(string cardHash = null)
        {
            // State is reset so that Register can start a fresh attempt on the same instance.
            orderExId       = orderRequest.Order.ExternalId.ToString();
            paymentId       = null;
            isPaymentEnd    = false;
            isCheckRequired = false;

            RegisterResponse registerResponse = await RegisterAsync(AppSettings.OwnerPhoneFull, AppSettings.BonusSystem.Email, rebillId, isRecurrent, orderRequest);

            // On any of these failures the payment timer is never started, but
            // CancelTimerPaymentFlow still stops the web view before the error is raised.
            if (registerResponse == null || registerResponse.ErrorCode > 0 || UtilShared.IsNull(registerResponse.PaymentUrl) || registerResponse.Config == null)
            {
                CancelTimerPaymentFlow();
                OnError.Invoke("Платеж банковской картой невозможен", false);
                return;
            }

            // Config must be set before the timer starts and before page callbacks arrive, since
            // both dereference it.
            paymentId = registerResponse.PaymentId;
            config    = registerResponse.Config;
            RunTimerPaymentFlow();

            const string postOptions = "application/json; charset=utf-8";
            ForceWebViewLoadUrl.Invoke(registerResponse.PaymentUrl, null, postOptions);
        }

        public async Task<bool> FinishAuthorize(string encryptedPaymentData)
        {
            // The end flag is set before the await, so page callbacks arriving in the meantime
            // only stop the view.
            paymentId       = null;
            isPaymentEnd    = true;
            isCheckRequired = false;

            ForceStateToProcess.Invoke();
            CancelTimerPaymentFlow();

            FinishAuthorizeResponse response = await FinishAuthorizeAsync(encryptedPaymentData, sum, orderRequest);
            if (response == null || response.ErrorCode > 0 || UtilShared.IsNull(response.PaymentId))
            {
                OnError.Invoke(response?.ErrorMessage ?? "Платеж отклонен", false);
                return false;
            }

            paymentId = response.PaymentId;
            OnComplete.Invoke(paymentId, true);
            return true;
        }

        public async Task PaymentFinish(bool? isComletePayment = null)
        {
            isPaymentEnd = true;
            isCheckRequired = false;

            ForceStateToProcess.Invoke();

            CancelTimerPaymentFlow();
            // isComletePayment is true when reached from ReturnUrl, false from FailUrl, and null
            // when a timer expires.
            OrderStatusResponse response = await OrderStatusAsync(orderExId, paymentId, isComletePayment, orderRequest.DeliveryTerminalId, isRecurrent);
            // A missing response is not treated as a decline: OnComplete is raised with no id and
            // false, while a positive ErrorCode raises OnError.
            if (response == null)
            {
                OnComplete.Invoke(null, false);
                return;
            }
            if (response.ErrorCode > 0)
            {
                OnError.Invoke("Платеж отклонен", false);
                return;
            }

            // Card data is kept for later payments only when both RebillId and Pan came back and
            // the bonus system is active.
            if (UtilShared.IsNotNull(response.RebillId) && UtilShared.IsNotNull(response.Pan) && AppSettings.BonusSystem.IsActive)
            {
                AppSettings.CardOnlineRebillIdLast = response.RebillId;
                AppSettings.CardOnlinePanLast      = response.Pan;
                AppSettings.CardOnlineBankLast     = AppConfig.External.OnlinePayType;
            }

            if (UtilShared.IsNotNull(rebillId) && AppSettings.CardOnlineBankLast == OnlinePayType.None)
                AppSettings.CardOnlineBankLast = AppConfig.External.OnlinePayType;

            OnComplete.Invoke(paymentId, true);
        }

        public async Task<bool> RefundAsync(decimal sum)
        {
            return true;
        }

        public async Task AddOrderNumberAsync(string orderNumber)
        {
        }

        public void OnPageStarted(string url)
        {
            isPageLoading = true;
            // Once the payment is ending, any new page is handed straight to OnPageFinished, which
            // only stops loading.
            if (isPaymentEnd)
            {
                OnPageFinished(url);
                return;
            }
            // Every page start restarts the 30-second page timer, and OnPageFinished cancels it.
            RunTimerWebView();
            if (UtilShared.IsNull(url))
            {
                ForceStateToProcess.Invoke();
                return;
            }

            if (!isCheckRequired && config.CheckPaymentUrlList != null)
                foreach (string item in config.CheckPaymentUrlList)
                    if (url.Contains(item))
                    {
                        isCheckRequired = true;
                        break;
                    }
            // Result URLs are caught at start, so the page is stopped before it shows and is
            // handled at once as finished; matching is by substring.
            if (url.Contains(config.ReturnUrl) || url.Contains(config.FailUrl))
            {
                ForceWebViewStopLoading.Invoke();
                OnPageFinished(url);
            }
            else
                ForceStateToProcess.Invoke();
        }

        public async void OnPageFinished(string url)
        {
            // Null becomes empty so the Contains checks below do not throw.
            if (url == null)
                url = string.Empty;
            CancelTimerWebView();
            isPageLoading = false;
            if (isPaymentEnd)
            {
                ForceWebViewStopLoading.Invoke();
                ForceStateToProcess.Invoke();
                return;
            }

            if (!isCheckRequired && config.CheckPaymentUrlList != null)
                foreach (string item in config.CheckPaymentUrlList)
                    if (url.Contains(item))
                    {
                        isCheckRequired = true;
                        break;
                    }

            // ReturnUrl is checked before FailUrl, so a URL containing both counts as a completed
            // payment.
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

            bool isHidden = false;
            if (config.HiddenUrlList != null)
            {
                foreach (string item in config.HiddenUrlList)
                {
                    if (url.Contains(item))
                    {
                        isHidden = true;
                        break;
                    }
                }
            }

            if (!isHidden)
            {
                // After a one-second wait the web view is shown only if no new page has started
                // and the payment is not ending, so a page quickly replaced by a redirect stays
                // hidden.
                await Task.Delay(1000);
                if (!isPageLoading && !isPaymentEnd)
                    ForceStateToWebView.Invoke();
            }
        }

        private CancellationTokenSource tWebView;
        /// <summary>
        /// Fires 30 seconds after the latest page start unless that page finishes first.
        /// </summary>
        private async void RunTimerWebView()
        {
            CancelTimerWebView();
            using (tWebView = new CancellationTokenSource())
                try
                {
                    await Task.Delay(30000, tWebView.Token);
                }
                catch
                {
                    return;
                }

            // On expiry, if no check URL has been seen the payment fails; if one has, the status
            // is queried unless finishing has already started.
            if (!isCheckRequired)
            {
                CancelTimerPaymentFlow();
                OnError.Invoke("Платеж отклонен", false);
            }
            else if (!isPaymentEnd)
                await PaymentFinish();
        }
        /// <summary>
        /// Cancels, then disposes, and clears the field even when either call throws.
        /// </summary>
        private void CancelTimerWebView()
        {
            try
            {
                if (tWebView != null)
                    tWebView.Cancel();
                if (tWebView != null)
                    tWebView.Dispose();
            }
            catch
            {
                tWebView = null;
            }
            tWebView = null;
        }

        private CancellationTokenSource tPaymentFlow;
        private async void RunTimerPaymentFlow()
        {
            using (tPaymentFlow = new CancellationTokenSource()) 
                try
                {
                    // A TimeoutPaymentFlow of 0 means 300000 ms; otherwise seconds are converted
                    // to milliseconds, so 120 gives 120000 ms.
                    await Task.Delay(config.TimeoutPaymentFlow == 0 ? 300000 : config.TimeoutPaymentFlow * 1000, tPaymentFlow.Token);
                }
                catch
                {
                    return;
                }

            CancelTimerWebView();
            if (!isCheckRequired)
            {
                CancelTimerPaymentFlow();
                OnError.Invoke("Платеж отклонен", false);
            }
            else if (!isPaymentEnd)
                await PaymentFinish();
        }
        public void CancelTimerPaymentFlow()
        {
            // Every call also asks the host to stop loading the web view, including on the error
            // path in Register.
            ForceWebViewStopLoading.Invoke();
            CancelTimerWebView();
            try
            {
                if (tPaymentFlow != null)
                    tPaymentFlow.Cancel();
                if (tPaymentFlow != null)
                    tPaymentFlow.Dispose();
            }
            catch
            {
                tPaymentFlow = null;
            }
            tPaymentFlow = null;
        }
    }
}
