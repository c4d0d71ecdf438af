/*
 * Drives one online card payment. Register asks the API for a payment form and loads it in the web
 * view, FinishAuthorize submits encrypted wallet data directly, and PaymentFinish queries the
 * final status. Results and UI changes reach the host only through the events, so the host
 * subscribes before calling. The isPaymentEnd and isCheckRequired flags are shared with the web
 * view and timer handlers, and each entry point resets them first.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Net.Http;
using Android.Webkit;

namespace DeliveryMobile
{
	public partial class CloudPaymentsHelper : IOnlinePayHelper
	{
		const string className = "CloudPaymentsHelper";

		public event OnlinePayHelperEventList.EventOnError OnError;
		public event OnlinePayHelperEventList.EventOnComplete OnComplete;
		/// <summary>
		/// The empty accessors drop any subscription; this helper never raises the event.
		/// </summary>
		public event OnlinePayHelperEventList.EventForceStateToCard ForceStateToCard { add { } remove { } }
		public event OnlinePayHelperEventList.EventForceWebViewStopLoading ForceWebViewStopLoading;
		public event OnlinePayHelperEventList.EventForceWebViewLoadUrl ForceWebViewLoadUrl;
		public event OnlinePayHelperEventList.EventForceStateToProcess ForceStateToProcess;
		public event OnlinePayHelperEventList.EventForceStateToPayment ForceStateToWebView;

		string orderExId;
		bool isCheckRequired = false;
		bool isPaymentEnd = false;

		public bool IsCheckRequired { get { return isCheckRequired; } }

		string orderNum;
		decimal sum;
		OrderRequest orderRequest;
		ApiCloudPaymentsWorker.Config config;

		public CloudPaymentsHelper(string orderNum, decimal sum, OrderRequest orderRequest)
		{
			// Order numbers longer than 32 characters keep only their first 32; a null orderNum
			// throws here.
			if (orderNum.Length > 32)
			{
				orderNum = orderNum.Substring(0, 32);
			}
			this.orderNum = orderNum;
			this.sum = sum;
			this.orderRequest = orderRequest;
		}

		public async void Register(string cardHash = null)
		{
			// Later status queries use this external id; FinishAuthorize replaces it with the
			// invoice id.
			this.orderExId = this.orderRequest.Order.ExternalId.ToString();
			this.isPaymentEnd = false;
			this.isCheckRequired = false;

			var response = await ApiCloudPaymentsWorker.RegisterAsync(AppSettings.OwnerPhoneFull, this.sum, orderRequest);

			// A nonzero code, a missing form URL or a missing config aborts the payment, so
			// CardBad fails here even though RegisterAsync returns it.
			if (response == null || response.ErrorCode > ApiCloudPaymentsWorker.ErrorCode.Success || UtilShared.IsNull(response.FormUrl) || response.Config == null)
			{
				CancelTimerPaymentFlow();
				OnError("Платеж банковской картой невозможен", false);
				return;
			}
			// Must be set before the flow timer and page callbacks run, because they read it.
			config = response.Config;
			RunTimerPaymentFlow();
			string postDataType = "application/json; charset=utf-8";
			// The form is loaded with the server's post data sent as a JSON body.
			ForceWebViewLoadUrl(response.FormUrl, response.PostData, postDataType);
		}

		public async Task<bool> FinishAuthorize(string encryptedPaymentData)
		{
			orderExId = null;
			// Marking the payment as ended first makes the page callbacks and timers stop acting.
			isPaymentEnd = true;
			isCheckRequired = false;

			ForceStateToProcess();
			CancelTimerPaymentFlow();

			var response = await ApiCloudPaymentsWorker.FinishAuthorizeAsync(encryptedPaymentData, this.sum, orderRequest);

			if (response == null || response.ErrorCode > ApiCloudPaymentsWorker.ErrorCode.Success || UtilShared.IsNull(response.InvoiceId))
			{
				// Shows the server's message when there is one; otherwise a generic decline.
				OnError(response?.ErrorMessage ?? "Платеж отклонен", false);
				return false;
			}
			orderExId = response.InvoiceId;
			OnComplete(orderExId, true);
			return true;
		}

		/// <summary>
		/// isComletePayment is true after the return URL, false after the fail URL, and null when a
		/// timer fired.
		/// </summary>
		public async Task PaymentFinish(bool? isComletePayment = null)
		{
			isPaymentEnd = true;
			isCheckRequired = false;
			ForceStateToProcess();
			CancelTimerPaymentFlow();

			var response = await ApiCloudPaymentsWorker.OrderStatusAsync(this.orderExId, isComletePayment, orderRequest.DeliveryTerminalId);

			// A missing reply is reported as an incomplete OnComplete rather than as an error.
			if (response == null)
			{
				OnComplete(null, false);
				return;
			}
			// Error from the status endpoint ends as a decline; CardBad never gets here because
			// OrderStatusAsync returns null for it.
			if (response.ErrorCode > ApiCloudPaymentsWorker.ErrorCode.Success)
			{
				OnError("Платеж отклонен", false);
				return;
			}
			OnComplete(response.TransactionId, true);
		}

		public async Task<bool> RefundAsync(decimal sum)
		{
			return true;
		}

		public async Task AddOrderNumberAsync(string orderNumber)
		{
		}
	}
}
