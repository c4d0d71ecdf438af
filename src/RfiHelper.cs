/*
 * Drives one card payment through the payment backend and a web view. Register sends the encrypted
 * card data, then either finishes at once or asks the view to POST the returned form to the ACS
 * page. From there the page callbacks watch URLs to decide when the payment ends, while two timers
 * catch a page stuck for 30 seconds and a flow running too long. Every ending path that queries
 * the server goes through PaymentFinish, which raises OnComplete or OnError. The isPaymentEnd and
 * isCheckRequired flags, shared by callbacks and timers, keep later events from restarting or
 * misjudging the flow.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Linq;

namespace DeliveryMobile
{
    public class RfiHelper : IOnlinePayHelper
    {
        private const string className = "RfiHelper";

        private string orderExId = null;
        private string tid = null;
        /// <summary>
        /// Set once a page URL contains an entry of CheckPaymentUrlList. When a timer expires, only
        /// a flow with this flag set is checked with the server; otherwise it is reported as
        /// declined.
        /// </summary>
        private bool isCheckRequired = false;
        /// <summary>
        /// True once PaymentFinish starts. Later page events then only stop the view, and timers
        /// skip finishing again.
        /// </summary>
        private bool isPaymentEnd = false;
        private string orderNum = null;
        private decimal sum = 0;
        private OrderRequest orderRequest = null;
        private ApiRfiWorker.Config config = null;
        /// <summary>
        /// Lets the one-second wait in OnPageFinished tell whether a new page started meanwhile.
        /// </summary>
        private bool isPageLoading = false;
        private CancellationTokenSource tWebView = null;
        private CancellationTokenSource tPaymentFlow = null;

        public event OnlinePayHelperEventList.EventOnError OnError;
        public event OnlinePayHelperEventList.EventOnComplete OnComplete;
        public event OnlinePayHelperEventList.EventForceWebViewStopLoading ForceWebViewStopLoading;
        public event OnlinePayHelperEventList.EventForceStateToCard ForceStateToCard;
        public event OnlinePayHelperEventList.EventForceStateToProcess ForceStateToProcess;
        public event OnlinePayHelperEventList.EventForceWebViewLoadUrl ForceWebViewLoadUrl;
        public event OnlinePayHelperEventList.EventForceStateToPayment ForceStateToWebView;

        public bool IsCheckRequired { get { return isCheckRequired; } }

        public RfiHelper(string orderNum, decimal sum, OrderRequest orderRequest)
        {
            // Kept to at most 32 characters; for example, a 40-character number keeps only its
            // first 32.
            if (orderNum.Length > 32)
                orderNum = orderNum.Substring(0, 32);
            this.orderNum = orderNum;
            this.sum = sum;
            this.orderRequest = orderRequest;
        }

        public async void Register(string cardHashEncrypt = null)
        {
            // Without card data the screen goes back to card entry with no message.
            if (cardHashEncrypt.IsNull())
            {
                ForceStateToCard(null);
                return;
            }
            ForceStateToProcess();

            orderExId = orderRequest.Order.ExternalId.ToString();
            tid = null;
            // Flags are reset so a new attempt after a failed one starts from a known state.
            isPaymentEnd = false;
            isCheckRequired = false;

            ApiRfiWorker.RegistryResponse response = await ApiRfiWorker.RegisterAsync(orderNum, sum, AppSettings.OwnerPhoneFull, cardHashEncrypt, orderRequest);
            // RegisterAsync returns only Success or CardBad replies, so a code above Success here
            // means CardBad. A reply without a tid also counts as a failure.
            if (response == null || response.ErrorCode > ApiRfiWorker.ErrorCode.Success || response.Tid.IsNull())
            {
                // Stops the web view and any running timers before reporting.
                CancelTimerPaymentFlow();
                if (response != null && response.ErrorCode == ApiRfiWorker.ErrorCode.CardBad)
                {
                    ForceStateToCard("Проверьте правильность ввода карточных данных");
                    return;
                }
                OnError("Платеж банковской картой невозможен");
                return;
            }

            tid = response.Tid;
            config = response.Config;
            // The flow timer starts only after config is stored, because it reads
            // TimeoutPaymentFlow from it.
            RunTimerPaymentFlow();
            // With no ACS URL there is no page step, so the status is queried straight away.
            if (response.AcsUrl.IsNull())
            {
                await PaymentFinish();
                return;
            }

            FormUrlEncodedContent postData = new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
            {
                { "PaReq", response.PaReq },
                { "MD", response.Md },
                { "TermUrl", response.TermUrl }
            });

            // The form is encoded into a body string so the view can POST PaReq, MD and TermUrl to
            // the ACS URL.
            string body = postData.ReadAsStringAsync().Result;
            string contentType = "application/x-www-form-urlencoded; charset=utf-8";
            ForceWebViewLoadUrl(response.AcsUrl, body, contentType);
        }

        public async Task<bool> FinishAuthorize(string encryptedPaymentData)
        {
            return false;
        }

        /// <summary>
        /// isComletePayment is true when reached from the return URL, false from the fail URL, and
        /// null from timers or when there was no page step; it is passed on to the status query. A
        /// null status raises OnComplete with isConfirmed false, false raises a declined error, and
        /// true raises a confirmed completion.
        /// </summary>
        public async Task PaymentFinish(bool? isComletePayment = null)
        {
            // Set first so page callbacks and timers arriving during the status request do nothing
            // further.
            isPaymentEnd = true;
            isCheckRequired = false;
            ForceStateToProcess();
            CancelTimerPaymentFlow();

            bool? response = await ApiRfiWorker.OrderStatusAsync(orderExId, tid, isComletePayment, orderRequest.DeliveryTerminalId);
            if (response == null)
            {
                OnComplete(tid, false);
                return;
            }

            if (!response.Value)
            {
                OnError("Платеж отклонен");
                return;
            }

            OnComplete(tid, true);
        }

        public async Task<bool> RefundAsync(decimal sum)
        {
            return true;
        }

        public void OnPageStarted(string url)
        {
            isPageLoading = true;

            // After the end, any new page is handed to OnPageFinished, which stops loading.
            if (isPaymentEnd)
            {
                OnPageFinished(url);
                return;
            }

            // Each page start restarts the 30-second page timer.
            RunTimerWebView();
            if (url.IsNull())
            {
                ForceStateToProcess();
                return;
            }

            if (!isCheckRequired && config?.CheckPaymentUrlList != null)
            {
                foreach (string u in config.CheckPaymentUrlList)
                {
                    if (url.Contains(u))
                    {
                        isCheckRequired = true;
                        break;
                    }
                }
            }

            // Return and fail URLs are handled as soon as loading starts, without waiting for the
            // page to finish.
            if (url.Contains(config.ReturnUrl) || url.Contains(config.FailUrl))
            {
                OnPageFinished(url);
                return;
            }
            ForceStateToProcess();
        }

        public async void OnPageFinished(string url)
        {
            CancelTimerWebView();
            isPageLoading = false;

            if (isPaymentEnd)
            {
                ForceWebViewStopLoading();
                ForceStateToProcess();
                return;
            }

            if (url.IsNull())
            {
                CancelTimerPaymentFlow();
                if (!isPaymentEnd)
                    await PaymentFinish();
                return;
            }

            if (!isCheckRequired && config?.CheckPaymentUrlList != null)
            {
                foreach (string u in config.CheckPaymentUrlList)
                {
                    if (url.Contains(u))
                    {
                        isCheckRequired = true;
                        break;
                    }
                }
            }

            // The return URL is tested first, so a URL containing both the return and the fail URL
            // counts as a return.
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

            // Pages matching HiddenUrlList are never shown, and the screen stays in the process
            // state.
            bool isHiddenUrl = false;
            if (config?.HiddenUrlList != null)
            {
                foreach (string u in config.HiddenUrlList)
                {
                    if (url.Contains(u))
                    {
                        isHiddenUrl = true;
                        break;
                    }
                }
            }

            if (!isHiddenUrl)
            {
                // Waits one second and shows the view only if no other page started and the
                // payment did not end, so quick redirects stay hidden.
                await Task.Delay(1000);
                if (!isPageLoading && !isPaymentEnd)
                    ForceStateToWebView();
            }
        }

        private async void RunTimerWebView()
        {
            CancelTimerWebView();
            using (tWebView = new CancellationTokenSource())
            {
                try
                {
                    await Task.Delay(30 * 1000, tWebView.Token);
                }
                catch
                {
                    return;
                }
            }

            // When the page timer fires, a flow that never reached a check URL is declined;
            // otherwise the status is queried.
            if (!isCheckRequired)
            {
                CancelTimerPaymentFlow();
                OnError("Платеж отклонен");
                return;
            }

            if (!isPaymentEnd)
                await PaymentFinish();
        }

        private void CancelTimerWebView()
        {
            try
            {
                // Cancel on a source already disposed by the using block in RunTimerWebView throws
                // ObjectDisposedException. The catch swallows it, and the field is cleared either
                // way.
                tWebView?.Cancel();
                tWebView?.Dispose();
            }
            catch
            {
                tWebView = null;
            }
            tWebView = null;
        }

        private async void RunTimerPaymentFlow()
        {
            using (tPaymentFlow = new CancellationTokenSource())
            {
                try
                {
                    // The timeout comes from config in seconds, with 0 meaning 300; for example,
                    // 120 gives a 120,000 ms delay.
                    await Task.Delay((config.TimeoutPaymentFlow == 0 ? 5 * 60 : config.TimeoutPaymentFlow) * 1000, tPaymentFlow.Token);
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
                OnError("Платеж отклонен");
            }
            else if (!isPaymentEnd)
                await PaymentFinish();
        }

        public void CancelTimerPaymentFlow()
        {
            // Also stops the web view and the page timer, so one call halts every running part of
            // the flow.
            ForceWebViewStopLoading();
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

        public async Task AddOrderNumberAsync(string iikoOrderNum)
        {
        }
    }
}
