/*
 * Watches the payment web view with two cancellable timers and reacts to page start and finish
 * callbacks. The flow timer, started after registration, limits the whole payment. The page timer
 * restarts on each page start and fires if no finish arrives within 30 seconds. When either timer
 * fires, the payment is declined if no check URL has been seen; otherwise PaymentFinish queries
 * the status. Page URLs are matched by substring against the return, fail, check and hidden
 * entries from the server config.
 */
using Android.Content;
using Android.Content.PM;
using Android.Net.Http;
using Android.Webkit;
using System;

namespace DeliveryMobile
{
	public partial class CloudPaymentsHelper : IOnlinePayHelper
	{
		/// <summary>
		/// Set on page start and cleared on page finish; the delayed show in OnPageFinished reads
		/// it so the view is not shown while another page is loading.
		/// </summary>
		bool isPageLoading = false;

		#region Таймеры

		System.Threading.CancellationTokenSource tWebView = null;
		System.Threading.CancellationTokenSource tPaymentFlow = null;

		/// <summary>
		/// Cancelling the previous timer first means only the latest page start can fire; a
		/// cancelled delay returns through the catch without acting.
		/// </summary>
		private async void RunTimerWebView()
		{
			CancelTimerWebView();

			using (tWebView = new System.Threading.CancellationTokenSource())
			{
				try
				{
					await System.Threading.Tasks.Task.Delay(30 * 1000, tWebView.Token);
				}
				catch { return; }
			}

			// Without a matched check URL, the payment is reported as declined and no status query
			// is made.
			if (!isCheckRequired)
			{
				CancelTimerPaymentFlow();
				OnError("Платеж отклонен", false);
				return;
			}
			// PaymentFinish sets isPaymentEnd, so a later timer firing does not query the status a
			// second time.
			if (!isPaymentEnd)
			{
				await PaymentFinish();
			}
		}

		/// <summary>
		/// Exceptions from Cancel or Dispose are swallowed, and the field ends null either way.
		/// </summary>
		private void CancelTimerWebView()
		{
			try
			{
				if (this.tWebView != null)
				{
					this.tWebView.Cancel();
				}
				if (this.tWebView != null)
				{
					this.tWebView.Dispose();
				}
			}
			catch
			{
				this.tWebView = null;
			}
			this.tWebView = null;
		}

		private async void RunTimerPaymentFlow()
		{
			using (tPaymentFlow = new System.Threading.CancellationTokenSource())
			{
				try
				{
					// A zero setting gives 300 000 ms; a setting of 120 gives 120 000 ms.
					await System.Threading.Tasks.Task.Delay(this.config.TimeoutPaymentFlow == 0 ? 300 * 1000 : this.config.TimeoutPaymentFlow * 1000, tPaymentFlow.Token);
				}
				catch { return; }
			}

			// Stops the page timer so it cannot start a second finish.
			CancelTimerWebView();

			if (!isCheckRequired)
			{
				CancelTimerPaymentFlow();
				OnError("Платеж отклонен", false);
				return;
			}
			if (!isPaymentEnd)
			{
				await PaymentFinish();
			}
		}

		/// <summary>
		/// Also raises ForceWebViewStopLoading and stops the page timer, so one call ends all of
		/// the web view activity.
		/// </summary>
		public void CancelTimerPaymentFlow()
		{
			ForceWebViewStopLoading();
			CancelTimerWebView();

			try
			{
				if (this.tPaymentFlow != null)
				{
					this.tPaymentFlow.Cancel();
				}
				if (this.tPaymentFlow != null)
				{
					this.tPaymentFlow.Dispose();
				}
			}
			catch
			{
				this.tPaymentFlow = null;
			}
			this.tPaymentFlow = null;
		}
		#endregion
		#region WebView

		public void OnPageStarted(string url)
		{
			isPageLoading = true;

			// After the payment has ended, any page start is handled at once as a finished page.
			if (isPaymentEnd)
			{
				OnPageFinished(url);
				return;
			}
			RunTimerWebView();

			// An empty URL just shows the progress state and skips all matching.
			if (UtilShared.IsNull(url))
			{
				ForceStateToProcess();
				return;
			}

			if (!isCheckRequired)
			{
				if (this.config.CheckPaymentUrlList != null)
				{
					foreach (var u in this.config.CheckPaymentUrlList)
					{
						if (url.Contains(u))
						{
							isCheckRequired = true;
							break;
						}
					}
				}
			}

			// Reaching the return or fail URL stops loading and goes straight to the finish
			// handling with that URL.
			if (url.Contains(config.ReturnUrl) || url.Contains(config.FailUrl))
			{
				ForceWebViewStopLoading();
				OnPageFinished(url);
				return;
			}
			ForceStateToProcess();
		}

		public async void OnPageFinished(string url)
		{
			// Null becomes empty so the Contains calls below do not throw.
			if (url == null) url = String.Empty;

			CancelTimerWebView();
			isPageLoading = false;

			if (isPaymentEnd)
			{
				ForceWebViewStopLoading();
				ForceStateToProcess();
				return;
			}

			// The return URL passes true as the completion hint to the status query; the fail URL
			// passes false.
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

			bool isShowWebView = true;

			if (this.config.HiddenUrlList != null)
			{
				foreach (var u in this.config.HiddenUrlList)
				{
					if (url.Contains(u))
					{
						isShowWebView = false;
						break;
					}
				}
			}

			if (isShowWebView)
			{
				// Waits one second so that a redirect which starts another page sets isPageLoading
				// again, and the view is not shown in between.
				await System.Threading.Tasks.Task.Delay(1000);
				if (!isPageLoading && !isPaymentEnd)
				{
					ForceStateToWebView();
				}
			}
		}
		#endregion
	}
}
