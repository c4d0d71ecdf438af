/*
 * Runs a card payment inside a web view. Register asks ApiAlfabankWorker to register the order,
 * keeps the returned order id and config, starts the overall payment-flow timer and asks the host
 * to load the form URL. The host then reports page events through OnPageStarted and
 * OnPageFinished. These match each URL against the config's return, fail, check and hidden URL
 * lists to switch the UI state or to finish. PaymentFinish queries the order status and raises
 * OnComplete or OnError. Register must set config before any page event, because the page handlers
 * read it without a null check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DeliveryMobile
{
	public class AlfabankHelper : IOnlinePayHelper
	{
		private const string className = "AlfabankHelper";
		private string payId;
		/// <summary>
		/// Set to true once any visited URL contains an entry of CheckPaymentUrlList. When it is
		/// set, a timeout queries the order status instead of reporting a rejection. Only Register
		/// and PaymentFinish set it back to false.
		/// </summary>
		private bool isCheckRequired = false;
		/// <summary>
		/// Set by PaymentFinish. Page events that arrive afterwards only stop loading and show the
		/// process state.
		/// </summary>
		private bool isPaymentEnd = false;
		private string orderNum;
		private decimal sum;
		private OrderRequest orderRequest;
		private ApiAlfabankWorker.Config config = null;
		private bool isPageLoading = false;
		private CancellationTokenSource tWebView = null;
		private CancellationTokenSource tPaymentFlow = null;

        public bool IsCheckRequired { get { return this.isCheckRequired; } }

		public event OnlinePayHelperEventList.EventOnError OnError = delegate { };
		public event OnlinePayHelperEventList.EventOnComplete OnComplete = delegate { };

		public event OnlinePayHelperEventList.EventForceStateToCard ForceStateToCard = delegate { };
		public event OnlinePayHelperEventList.EventForceWebViewStopLoading ForceWebViewStopLoading = delegate { };
		public event OnlinePayHelperEventList.EventForceWebViewLoadUrl ForceWebViewLoadUrl = delegate { };
		public event OnlinePayHelperEventList.EventForceStateToProcess ForceStateToProcess = delegate { };
		public event OnlinePayHelperEventList.EventForceStateToPayment ForceStateToWebView = delegate { };

		public AlfabankHelper(string orderNum, decimal sum, OrderRequest orderRequest)
		{
			// Order numbers longer than 32 characters keep only their first 32, so a 40-character
			// number is cut to 32.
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
			// Clears the previous attempt's state so that Register can run again.
			this.payId = null;
			this.isPaymentEnd = false;
			this.isCheckRequired = false;
			ApiAlfabankWorker.RegistryResponse response = await ApiAlfabankWorker.RegisterAsync(this.orderNum, this.sum);
			// If any part of the registration result is missing or reports an error, the timers
			// are cancelled and OnError is raised.
			if (response == null || response.ErrorCode > 0 || (UtilShared.IsNull(response.OrderId)) || response.Config == null)
			{
				this.CancelTimerPaymentFlow();
				this.OnError("Платеж банковской картой невозможен", false);
				return;
			}
			this.payId = response.OrderId;
			this.config = response.Config;
			// The flow timer starts before the form loads, so its timeout covers the whole card
			// dialog.
			this.RunTimerPaymentFlow();
			this.ForceWebViewLoadUrl(response.FormUrl, null, null);
		}

		public async Task<bool> FinishAuthorize(string encryptedPaymentData)
		{
			return false;
		}

		public async Task PaymentFinish(bool? isComletePayment = null)
		{
			// isPaymentEnd is set before the first await, so page events that arrive while the
			// status request runs do not start a second finish.
			this.isPaymentEnd = true;
			this.isCheckRequired = false;
			this.ForceStateToProcess();
			this.CancelTimerPaymentFlow();
			ApiAlfabankWorker.OrderStatusResponse response = await ApiAlfabankWorker.OrderStatusAsync(this.payId, isComletePayment);
			// A null status response is reported as completion with false. A nonzero ErrorCode
			// maps ActionCode to a card-specific message.
			if (response == null)
			{
				this.OnComplete(this.payId, false);
			}
			else
			{
				if (response.ErrorCode > 0)
				{
					switch (response.ActionCode)
					{
						case ApiAlfabankWorker.ActionCode.CardNoMoney:
							this.OnError("Недостаточно средств на карте", false);
							break;
						case ApiAlfabankWorker.ActionCode.CardExpiried:
							this.OnError("Истек срок действия карты", false);
							break;
						case ApiAlfabankWorker.ActionCode.CardNumberBad:
							this.OnError("Проверьте правильность ввода карточных данных", false);
							break;
						default:
							this.OnError("Платеж отклонен", false);
							break;
					}
				}
				else
				{
					this.OnComplete(this.payId, true);
				}
			}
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
			this.isPageLoading = true;
			// After the payment has ended, a page start is handled as a finish, which stops
			// loading.
			if (this.isPaymentEnd)
			{
				this.OnPageFinished(url);
				return;
			}
			// Each page start restarts the 30-second page timer, and OnPageFinished cancels it.
			this.RunTimerWebView();
			if (UtilShared.IsNull(url))
			{
				this.ForceStateToProcess();
				return;
			}
			if (!isCheckRequired && this.config.CheckPaymentUrlList != null)
			{
				foreach (string checkUrl in config.CheckPaymentUrlList)
				{
					if (url.Contains(checkUrl))
					{
						isCheckRequired = true;
						break;
					}
				}
			}
			// A return or fail URL is finished as soon as it starts loading. When the host reports
			// the later finish for the same URL, it only stops loading, because isPaymentEnd is
			// already set.
			if (url.Contains(this.config.ReturnUrl) || url.Contains(this.config.FailUrl))
			{
				this.OnPageFinished(url);//Конец диалога с карточкой
			}
			else
			{
				this.ForceStateToProcess();//Диалог с карточкой
			}
		}

		public async void OnPageFinished(string url)
		{
			this.CancelTimerWebView();
			this.isPageLoading = false;
			if (this.isPaymentEnd)
			{
				this.ForceWebViewStopLoading();
				this.ForceStateToProcess();
				return;
			}
			//URL еще пустой
			if (UtilShared.IsNull(url))
			{
				this.CancelTimerPaymentFlow();
				if (!this.isPaymentEnd)
				{
					//Диалог с карточкой закончен
					await this.PaymentFinish(null);
				}
				return;
			}
			if (!this.isCheckRequired && this.config.CheckPaymentUrlList != null)
			{
				foreach (string checkUrl in this.config.CheckPaymentUrlList)
				{
					if (url.Contains(checkUrl))
					{
						this.isCheckRequired = true;
						break;
					}
				}
			}
			//Конец диалога с карточкой, (платеж ОК)
			if (url.Contains(this.config.ReturnUrl))
			{
				await this.PaymentFinish(true);
				return;
			}
			//Конец диалога с карточкой, (платеж НЕ ОК)
			if (url.Contains(this.config.FailUrl))
			{
				await this.PaymentFinish(false);
				return;
			}
			bool isHidden = false;
			if (this.config.HiddenUrlList != null)
			{
				foreach (string hiddenUrl in this.config.HiddenUrlList)
				{
					if (url.Contains(hiddenUrl))
					{
						isHidden = true;
						break;
					}
				}
			}
			// A visible page is shown only after a one-second delay, and only if no new page has
			// started and the payment has not ended in the meantime. Hidden pages stay behind the
			// process state.
			if (!isHidden)
			{
				await Task.Delay(1 * 1000);
				if (!this.isPageLoading && !this.isPaymentEnd)
				{
					//Форма с карточкой
					this.ForceStateToWebView();
				}
			}
		}

		/// <summary>
		/// If the timer is cancelled it returns silently. When the 30 seconds run out, the payment
		/// is rejected unless a check URL was seen, in which case the status is queried.
		/// </summary>
		private async void RunTimerWebView()
		{
			this.CancelTimerWebView();
			using (this.tWebView = new CancellationTokenSource())
			{
				try { await Task.Delay(30 * 1000, this.tWebView.Token); } catch { return; }
			}
			if (!this.isCheckRequired)
			{
				this.CancelTimerPaymentFlow();
				this.OnError("Платеж отклонен", false);
			}
			else if (!this.isPaymentEnd)
			{
				await this.PaymentFinish(null);
			}
		}
		private void CancelTimerWebView()
		{
			try
			{
				if (this.tWebView != null) this.tWebView.Cancel();
				if (this.tWebView != null) this.tWebView.Dispose();
			}
			catch { }
			this.tWebView = null;
		}

		private async void RunTimerPaymentFlow()
		{
			using (this.tPaymentFlow = new CancellationTokenSource())
			{
				// The timeout is read from config in seconds, with 0 meaning five minutes: 0 gives
				// 300000 ms, and 120 gives 120000 ms.
				try { await Task.Delay(this.config.TimeoutPaymentFlow == 0 ? (5 * 60 * 1000) : (this.config.TimeoutPaymentFlow * 1000), this.tPaymentFlow.Token); } catch { return; }
			}
			this.CancelTimerWebView();
			if (!this.isCheckRequired)
			{
				this.CancelTimerPaymentFlow();
				this.OnError("Платеж отклонен", false);
			}
			else if (!this.isPaymentEnd)
			{
				await this.PaymentFinish(null);
			}
		}
		/// <summary>
		/// Stops web view loading and both timers. Because of the null checks and the reset to
		/// null, a repeated call only stops loading again.
		/// </summary>
		public void CancelTimerPaymentFlow()
		{
			this.ForceWebViewStopLoading();
			this.CancelTimerWebView();
			try
			{
				if (this.tPaymentFlow != null) this.tPaymentFlow.Cancel();
				if (this.tPaymentFlow != null) this.tPaymentFlow.Dispose();
			}
			catch { }
			this.tPaymentFlow = null;
		}
    }
}
