/*
 * Drives one card payment through an in-app web view for the liqpay flow. Register gets a payment
 * URL plus data and signature from ApiLiqpayWorker, form-encodes those two as post data and asks
 * the host to load the page. The page start and finish callbacks then match URLs against the
 * Config lists, where only ReturnUrl and FailUrl end the flow. A per-page timer and a whole-flow
 * timer share the isCheckRequired and isPaymentEnd flags with those callbacks. PaymentFinish
 * queries the status by the order's external id and completes with the paymentId saved at
 * registration.
 */
using System;
using System.Threading.Tasks;
using static DeliveryMobile.ApiLiqpayWorker;

namespace DeliveryMobile
{
    public class LiqpayHelper : IOnlinePayHelper
    {
        #region Properties

        private const string className = "LiqpayHelper";

        private string orderExId;
        private string paymentId;

        /// <summary>
        /// Latches once a URL containing a CheckPaymentUrlList entry is seen; when a timer fires,
        /// it then queries the status instead of declining.
        /// </summary>
        private bool isCheckRequired;

        private readonly string cardToken;
        private readonly bool isRecurrent;

        /// <summary>
        /// Set first in PaymentFinish; after that, page callbacks only stop the view and show the
        /// progress state.
        /// </summary>
        private bool isPaymentEnd;

        private readonly string orderNum;
        private readonly decimal sum;

        private OrderRequest orderRequest;

        private Config config;

        /// <summary>
        /// True from a page start until its finish; the one-second delayed show checks it.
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
        /// Raised without null checks, as are the other events, so the host must subscribe before
        /// calling Register.
        /// </summary>
        public event OnlinePayHelperEventList.EventOnError OnError;
        public event OnlinePayHelperEventList.EventOnComplete OnComplete;
        /// <summary>
        /// The empty accessors drop every handler, so this event is never raised.
        /// </summary>
        public event OnlinePayHelperEventList.EventForceStateToCard ForceStateToCard { add { } remove { } }
        public event OnlinePayHelperEventList.EventForceWebViewStopLoading ForceWebViewStopLoading;
        public event OnlinePayHelperEventList.EventForceWebViewLoadUrl ForceWebViewLoadUrl;
        public event OnlinePayHelperEventList.EventForceStateToProcess ForceStateToProcess;
        public event OnlinePayHelperEventList.EventForceStateToPayment ForceStateToWebView;

        #endregion


        #region Public methods

        public LiqpayHelper(string orderNum, decimal sum, string cardToken, bool isRecurrent, OrderRequest orderRequest)
        {
            // Truncates to 32 characters, e.g. 40 becomes 32. A null orderNum throws on .Length.
            if (orderNum.Length > 32) orderNum = orderNum.Substring(0, 32);

            this.orderNum = orderNum;

            this.sum = sum;
            this.cardToken = cardToken;
            this.isRecurrent = isRecurrent;

            this.orderRequest = orderRequest;
        }
        /// <summary>
        /// Reads the external id from orderRequest on each call and clears paymentId and the flags
        /// for the new attempt.
        /// </summary>
        public async void Register(string cardHash = null)
        {
            orderExId = orderRequest.Order.ExternalId.ToString();
            paymentId = null;
            isPaymentEnd = false;
            isCheckRequired = false;

            RegisterResponse response = await ApiLiqpayWorker.RegisterAsync
            (
                AppSettings.OwnerPhoneFull,
                AppSettings.BonusSystem.Email,
                cardToken,
                isRecurrent,
                orderRequest
            );

            // Unlike the bepaid flow, a PaymentUrl is required here; no path reaches PaymentFinish
            // without a page.
            if (response == null || response.ErrorCode > 0 || UtilShared.IsNull(response.PaymentUrl) || response.Config == null)
            {
                CancelTimerPaymentFlow();
                OnError("Платеж банковской картой невозможен", false);
                return;
            }

            paymentId = response.PaymentId;
            config = response.Config;

            // Starts the flow countdown before loading, so a page that hangs still ends the
            // attempt.
            RunTimerPaymentFlow();

            System.Collections.Generic.Dictionary<string, string> parameters = new System.Collections.Generic.Dictionary<string, string>();
            parameters.Add("data", response.Data);
            parameters.Add("signature", response.Signature);
            // FormUrlEncodedContent percent-encodes each value and joins the pairs with &, e.g.
            // data=abc&signature=x%2By. .Result blocks until the string is read.
            string postData = new System.Net.Http.FormUrlEncodedContent(parameters).ReadAsStringAsync().Result;

            string headers = "accept-charset=\"utf-8\"";

            // The page is requested with the encoded pair as post data.
            ForceWebViewLoadUrl(response.PaymentUrl, postData, headers);
        }
        public async Task<bool> FinishAuthorize(string encryptedPaymentData)
        {
            return false;
        }
        /// <summary>
        /// isComletePayment is true from ReturnUrl, false from FailUrl, and null when a timer ends
        /// the flow.
        /// </summary>
        public async Task PaymentFinish(bool? isComletePayment = null)
        {
            // Setting this before the first await makes a repeated finish callback for the same
            // URL take the stop branch.
            isPaymentEnd = true;
            isCheckRequired = false;

            ForceStateToProcess();
            CancelTimerPaymentFlow();

            // The status request uses the external id and the isRecurrent flag as given.
            // TimeoutRequest seconds become milliseconds, e.g. 10 gives 10000, and 0 or less gives
            // 30000.
            OrderStatusResponse orderStatusResponse = await ApiLiqpayWorker.OrderStatusAsync(orderExId, isComletePayment, orderRequest.DeliveryTerminalId, isRecurrent, config.TimeoutRequest > 0 ? config.TimeoutRequest * 1000 : 30000);

            if (orderStatusResponse == null)
            {
                // An unknown outcome reports no payment id and false instead of an error.
                OnComplete(null, false);
                return;
            }
            if (orderStatusResponse.ErrorCode > 0)
            {
                OnError("Платеж отклонен", false);
                return;
            }
            // Unlike the bepaid flow, the card is stored without checking isRecurrent; a token, a
            // pan and an active bonus system are enough.
            if (UtilShared.IsNotNull(orderStatusResponse.RecurrentToken) && UtilShared.IsNotNull(orderStatusResponse.Pan) && AppSettings.BonusSystem.IsActive)
            {
                AppSettings.CardOnlineRebillIdLast = orderStatusResponse.RecurrentToken;

                AppSettings.CardOnlinePanLast = orderStatusResponse.Pan;

                AppSettings.CardOnlineBankLast = AppConfig.External.OnlinePayType;
            }
            // With a card token given and no bank recorded yet, the configured pay type is written
            // as the last bank.
            if (UtilShared.IsNotNull(cardToken) && AppSettings.CardOnlineBankLast == OnlinePayType.None)
            {
                AppSettings.CardOnlineBankLast = AppConfig.External.OnlinePayType;
            }

            // Reaching this line always reports success, with the paymentId from registration,
            // which may be null.
            OnComplete(paymentId, true);
        }
        /// <summary>
        /// Always returns true and sends no request.
        /// </summary>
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

            if (isPaymentEnd)
            {
                OnPageFinished(url);
                return;
            }

            // Every page start restarts the 30-second page countdown.
            RunTimerWebView();

            if (UtilShared.IsNull(url))
            {
                ForceStateToProcess();
                return;
            }

            // Checked on start too, so a URL that never finishes loading still latches the flag.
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

            // Only the return and fail URLs end the flow here, and both must be non-null for
            // Contains. Matching pages are stopped and handled at once.
            if (url.Contains(config.ReturnUrl) || url.Contains(config.FailUrl))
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

            // The page finished, so its 30-second countdown is cancelled.
            CancelTimerWebView();

            isPageLoading = false;

            if (isPaymentEnd)
            {
                ForceWebViewStopLoading();
                ForceStateToProcess();
                return;
            }

            // A URL that only finishes, without a matching start, can still set the flag here.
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

            // The return URL is checked before the fail URL, so a URL containing both is treated
            // as a completed payment.
            if (url.Contains(config.ReturnUrl))
            {
                await PaymentFinish(true);
            }
            else if (url.Contains(config.FailUrl))
            {
                await PaymentFinish(false);
            }
            else
            {
                // Pages matching HiddenUrlList stay behind the progress state.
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
                    // After one second, the view is shown only if no newer page started and the
                    // payment has not ended.
                    await Task.Delay(1000);
                    if (!isPageLoading && !isPaymentEnd && !isRedirectUrl) ForceStateToWebView();
                }
            }
        }

        /// <summary>
        /// Fire-and-forget. A cancelled delay ends it silently, and its using block disposes its
        /// own source when it finishes.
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

                // With no check URL seen, the flow is aborted with a decline; otherwise the status
                // is queried unless the payment already ended.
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
        /// Exceptions from cancelling or disposing a source its using block already disposed are
        /// swallowed, and the field ends null on both paths.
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

        private async void RunTimerPaymentFlow()
        {
            // Cancels any countdown left from an earlier Register so that only the newest one can
            // fire. Exceptions from an already disposed source are ignored.
            try
            {
                if (tPaymentFlow != null) tPaymentFlow.Cancel();
            }
            catch
            {
            }

            using (tPaymentFlow = new System.Threading.CancellationTokenSource())
            {
                try
                {
                    // Waits TimeoutPaymentFlow seconds, or 300000 ms when that is 0; e.g. 90 gives
                    // 90000 ms.
                    await Task.Delay(config.TimeoutPaymentFlow == 0 ? 300000 : config.TimeoutPaymentFlow * 1000, tPaymentFlow.Token);
                }
                catch
                {
                    return;
                }

                // The page countdown is stopped first so that it cannot produce a second outcome.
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
        /// Public, so the host can call it too. It stops loading in the view, then cancels the page
        /// and flow countdowns.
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
