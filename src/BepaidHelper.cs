/*
 * Drives one card payment through an in-app web view for the bepaid flow. Register asks the
 * backend for a payment page and for the Config that steers every later step. The host then
 * reports each page start and finish, and those handlers match the URL against Config lists to
 * show the page, keep a progress state, or call PaymentFinish. Two timers run alongside, a
 * 30-second per-page timer and a whole-flow timer, sharing the flags isCheckRequired, isPaymentEnd
 * and isPageLoading with the handlers. Register must succeed before any page callback, because
 * those read config.
 */
using Android.Webkit;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using static DeliveryMobile.ApiBepaidWorker;

namespace DeliveryMobile
{
    public class BepaidHelper : IOnlinePayHelper
    {
        #region Properties

        private const string className = "BepaidHelper";

        private string trackingId;
        private string uid;
        private string token;

        /// <summary>
        /// Latches true once any reported URL contains an entry of CheckPaymentUrlList. When a
        /// timer fires, true means query the status and false means report a decline.
        /// </summary>
        private bool isCheckRequired;

        private readonly string recurrentToken;
        private readonly bool isRecurrent;

        /// <summary>
        /// Set at the start of PaymentFinish; from then on, page callbacks only stop the view and
        /// the timers' status branch is skipped.
        /// </summary>
        private bool isPaymentEnd;

        private readonly string orderNum;
        private readonly decimal sum;

        private OrderRequest orderRequest;

        private Config config;

        /// <summary>
        /// True between a page start and its finish; the delayed show in OnPageFinished checks it.
        /// </summary>
        private bool isPageLoading;

        private System.Threading.CancellationTokenSource tWebView;
        private System.Threading.CancellationTokenSource tPaymentFlow;

        public bool IsCheckRequired
        {
            get { return isCheckRequired; }
        }

        #endregion


        #region Events

        /// <summary>
        /// Events are raised without null checks, so the host must subscribe to each raised event
        /// before calling Register.
        /// </summary>
        public event OnlinePayHelperEventList.EventOnError OnError;
        public event OnlinePayHelperEventList.EventOnComplete OnComplete;
        /// <summary>
        /// The empty accessors discard subscriptions, so this event is never raised.
        /// </summary>
        public event OnlinePayHelperEventList.EventForceStateToCard ForceStateToCard { add { } remove { } }
        public event OnlinePayHelperEventList.EventForceWebViewStopLoading ForceWebViewStopLoading;
        public event OnlinePayHelperEventList.EventForceWebViewLoadUrl ForceWebViewLoadUrl;
        public event OnlinePayHelperEventList.EventForceStateToProcess ForceStateToProcess;
        public event OnlinePayHelperEventList.EventForceStateToPayment ForceStateToWebView;

        #endregion


        #region Public methods

        public BepaidHelper(string orderNum, decimal sum, string recurrentToken, bool isRecurrent, OrderRequest orderRequest)
        {
            // Keeps at most 32 characters, e.g. a 40-character number loses its last 8. A null
            // orderNum throws here.
            if (orderNum.Length > 32) orderNum = orderNum.Substring(0, 32);

            this.orderNum = orderNum;

            this.sum = sum;
            this.recurrentToken = recurrentToken;
            this.isRecurrent = isRecurrent;

            this.orderRequest = orderRequest;
        }
        /// <summary>
        /// Resets the per-attempt fields first, so a repeated call starts a fresh attempt for the
        /// same order.
        /// </summary>
        public async void Register(string cardHash = null)
        {
            trackingId = orderRequest.Order.ExternalId.ToString();
            uid = null;
            token = null;
            isPaymentEnd = false;
            isCheckRequired = false;

            RegisterResponse response = await ApiBepaidWorker.RegisterAsync
            (
                AppSettings.OwnerPhoneFull,
                AppSettings.BonusSystem.Email,
                recurrentToken,
                isRecurrent,
                orderRequest
            );

            // ErrorCode > 0 also rejects CardBad. A reply that has a Uid but no PaymentUrl passes
            // this check and skips the page.
            if (response == null || response.ErrorCode > 0 || response.Config == null || (UtilShared.IsNull(response.PaymentUrl) && UtilShared.IsNull(response.Uid)))
            {
                CancelTimerPaymentFlow();
                OnError("Платеж банковской картой невозможен", false);
                return;
            }

            token = response.Token;
            uid = response.Uid;
            config = response.Config;

            // With no page to show, the status is queried at once with isComletePayment null, and
            // no flow timer is started.
            if (UtilShared.IsNull(response.PaymentUrl))
            {
                await PaymentFinish();
                return;
            }

            // The flow timer starts before the page loads, so a page that never finishes still
            // ends the attempt.
            RunTimerPaymentFlow();

            string headers = "application/json; charset=utf-8";

            // No post data is sent; the page is requested by URL alone.
            ForceWebViewLoadUrl(response.PaymentUrl, null, headers);
        }
        public async Task<bool> FinishAuthorize(string encryptedPaymentData)
        {
            return false;
        }
        /// <summary>
        /// isComletePayment is true from ReturnUrl, false from FailUrl, and null from ForwardUrl,
        /// the timers or the no-page path.
        /// </summary>
        public async Task PaymentFinish(bool? isComletePayment = null)
        {
            // Setting this before the first await means that a second OnPageFinished for the same
            // final URL takes the stop branch instead of finishing twice.
            isPaymentEnd = true;
            isCheckRequired = false;

            ForceStateToProcess();
            // This also stops loading in the view and cancels the page timer.
            CancelTimerPaymentFlow();

            // TimeoutRequest is in seconds, so 15 becomes 15000 ms, and 0 or less falls back to
            // 30000. The recurrent flag sent is also true when no recurrentToken was given.
            OrderStatusResponse orderStatusResponse = await ApiBepaidWorker.OrderStatusAsync(token, trackingId, isComletePayment, orderRequest.DeliveryTerminalId, isRecurrent || UtilShared.IsNull(recurrentToken), config.TimeoutRequest > 0 ? config.TimeoutRequest * 1000 : 30000);

            if (orderStatusResponse == null)
            {
                // A null result means the outcome is unknown, so the host gets no uid and false
                // rather than an error.
                OnComplete(null, false);
                return;
            }
            if (orderStatusResponse.ErrorCode > 0)
            {
                OnError("Платеж отклонен", false);
                return;
            }
            // The card is stored only for a recurrent payment whose reply has both a token and a
            // pan, and only while the bonus system is active.
            if (isRecurrent && UtilShared.IsNotNull(orderStatusResponse.RecurrentToken) && UtilShared.IsNotNull(orderStatusResponse.Pan) && AppSettings.BonusSystem.IsActive)
            {
                AppSettings.CardOnlineRebillIdLast = orderStatusResponse.RecurrentToken;

                AppSettings.CardOnlinePanLast = orderStatusResponse.Pan;

                AppSettings.CardOnlineBankLast = AppConfig.External.OnlinePayType;
            }
            if (UtilShared.IsNotNull(recurrentToken) && AppSettings.CardOnlineBankLast == OnlinePayType.None)
            {
                AppSettings.CardOnlineBankLast = AppConfig.External.OnlinePayType;
            }
            // With a recurrentToken, the uid from registration is kept. Otherwise the status
            // reply's uid replaces it, and success is reported only when that uid is non-null.
            if (UtilShared.IsNull(recurrentToken)) uid = orderStatusResponse.Uid;

            OnComplete(uid, UtilShared.IsNotNull(uid));
        }
        /// <summary>
        /// Always returns false and sends no request.
        /// </summary>
        public async Task<bool> RefundAsync(decimal sum)
        {
            return false;
        }
        public async Task AddOrderNumberAsync(string orderNumber)
        {
        }

        /// <summary>
        /// Each page start restarts the 30-second page timer.
        /// </summary>
        public void OnPageStarted(string url)
        {
            isPageLoading = true;

            // A page that loads after the payment ended is routed to the finish handler, which
            // stops the view.
            if (isPaymentEnd)
            {
                OnPageFinished(url);
                return;
            }

            RunTimerWebView();

            if (UtilShared.IsNull(url))
            {
                ForceStateToProcess();
                return;
            }

            // This is checked on start as well as on finish, so a redirect that never finishes
            // still sets the flag.
            if (!isCheckRequired && config.CheckPaymentUrlList != null)
            {
                foreach (string urlPart in config.CheckPaymentUrlList)
                {
                    if (url.Contains(urlPart))
                    {
                        isCheckRequired = true;
                        break;
                    }
                }
            }

            // Final URLs are handled at page start, without waiting for the page. All three Config
            // URLs must be non-null, or Contains throws.
            if (url.Contains(config.ReturnUrl) || url.Contains(config.FailUrl) || url.Contains(config.ForwardUrl))
            {
                ForceWebViewStopLoading();
                OnPageFinished(url);
            }
            else
            {
                ForceStateToProcess();
            }
        }
        public async void OnPageFinished(string url)
        {
            if (url == null) url = string.Empty;

            // The page has finished, so its 30-second timer no longer applies.
            CancelTimerWebView();

            isPageLoading = false;

            if (isPaymentEnd)
            {
                ForceWebViewStopLoading();
                ForceStateToProcess();
                return;
            }

            if (!isCheckRequired && config.CheckPaymentUrlList != null)
            {
                foreach (string urlPart in config.CheckPaymentUrlList)
                {
                    if (url.Contains(urlPart))
                    {
                        isCheckRequired = true;
                        break;
                    }
                }
            }

            if (url.Contains(config.ReturnUrl))
            {
                await PaymentFinish(true);
            }
            else if (url.Contains(config.FailUrl))
            {
                await PaymentFinish(false);
            }
            else if (url.Contains(config.ForwardUrl))
            {
                await PaymentFinish();
            }
            else
            {
                // Pages matching HiddenUrlList stay behind the progress state and are never shown.
                bool isRedirectUrl = false;
                if (config.HiddenUrlList != null)
                {
                    foreach (string urlPart in config.HiddenUrlList)
                    {
                        if (url.Contains(urlPart))
                        {
                            isRedirectUrl = true;
                            break;
                        }
                    }
                }

                if (!isRedirectUrl)
                {
                    // After one second the view is shown only if no new page has started and the
                    // payment has not ended, so a quick redirect chain keeps the progress state.
                    await Task.Delay(1000);
                    if (!isPageLoading && !isPaymentEnd) ForceStateToWebView();
                }
            }
        }

        /// <summary>
        /// Callers do not wait on this. It ends when the delay completes, or silently when the
        /// delay is cancelled.
        /// </summary>
        private async void RunTimerWebView()
        {
            CancelTimerWebView();

            using (tWebView = new System.Threading.CancellationTokenSource())
            {
                try
                {
                    await Task.Delay(30000, tWebView.Token);
                }
                catch
                {
                    return;
                }

                // Elapsing with no check URL seen aborts the whole flow with a decline. Once one
                // was seen, the status is queried instead, unless the payment already ended.
                if (!isCheckRequired)
                {
                    CancelTimerPaymentFlow();
                    OnError("Платеж отклонен", false);
                }
                else if (!isPaymentEnd)
                {
                    await PaymentFinish();
                }
            }
        }
        /// <summary>
        /// Cancels, then disposes. If the source was already disposed by its using block, Cancel
        /// throws ObjectDisposedException, which is swallowed; the field is cleared either way.
        /// </summary>
        private void CancelTimerWebView()
        {
            try
            {
                if (tWebView != null) tWebView.Cancel();
                if (tWebView != null) tWebView.Dispose();
            }
            catch
            {
                tWebView = null;
            }
            tWebView = null;
        }

        /// <summary>
        /// Waits TimeoutPaymentFlow seconds, or 300000 ms when that is 0; e.g. 120 gives 120000 ms.
        /// </summary>
        private async void RunTimerPaymentFlow()
        {
            using (tPaymentFlow = new System.Threading.CancellationTokenSource())
            {
                try
                {
                    await Task.Delay(config.TimeoutPaymentFlow == 0 ? 300000 : config.TimeoutPaymentFlow * 1000, tPaymentFlow.Token);
                }
                catch
                {
                    return;
                }

                // The page timer is stopped first so that it cannot produce a second outcome.
                CancelTimerWebView();

                if (!isCheckRequired)
                {
                    CancelTimerPaymentFlow();
                    OnError("Платеж отклонен", false);
                }
                else if (!isPaymentEnd)
                {
                    await PaymentFinish();
                }
            }
        }
        /// <summary>
        /// Also callable by the host. It stops loading in the view, then cancels the page timer and
        /// the flow timer.
        /// </summary>
        public void CancelTimerPaymentFlow()
        {
            ForceWebViewStopLoading();

            CancelTimerWebView();

            try
            {
                if (tPaymentFlow != null) tPaymentFlow.Cancel();
                if (tPaymentFlow != null) tPaymentFlow.Dispose();
            }
            catch
            {
                tPaymentFlow = null;
            }
            tPaymentFlow = null;
        }

        #endregion
    }
}
