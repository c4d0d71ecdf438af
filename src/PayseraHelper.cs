/*
 * Runs a card payment inside a host-owned web view and reports the outcome through events.
 * Register asks the backend for a payment page and a per-payment Config, then raises
 * ForceWebViewLoadUrl. After that the host reports each navigation through OnPageStarted and
 * OnPageFinished, which match URLs against the Config lists to decide when to ask the backend for
 * the final status through PaymentFinish. Two cancellable delays guard the flow: a per-page
 * web-view timer and a whole-flow timer. The flags isPaymentEnd, isCheckRequired and isPageLoading
 * are shared by all of these paths, and Register must succeed first because the page callbacks
 * read config. ApiPayseraWorker posts signed JSON with a bearer token and retries once, refreshing
 * the token first when the backend reports an auth error.
 */
using System;
using RestSharp.Extensions;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading;

namespace DeliveryMobile
{
	using static OnlinePayHelperEventList;


	public class PayseraHelper: IOnlinePayHelper
	{		
		public event EventOnError OnError;		
		public event EventOnComplete OnComplete;
		/// <summary>
		/// The add and remove accessors are empty, so subscribing does nothing and this event is
		/// never raised.
		/// </summary>
		public event EventForceStateToCard ForceStateToCard { add {} remove {} }
		public event EventForceWebViewStopLoading ForceWebViewStopLoading;
		public event EventForceWebViewLoadUrl ForceWebViewLoadUrl;
		public event EventForceStateToProcess ForceStateToProcess;
		public event EventForceStateToPayment ForceStateToWebView;

		private const string className = "PayseraHelper";

		private string orderExId;
		/// <summary>
		/// Cleared at the start of Register and FinishAuthorize and then filled from the backend
		/// response; PaymentFinish sends it to OrderStatusAsync.
		/// </summary>
		private string paymentId;

		/// <summary>
		/// Only ever goes from false to true during one Register cycle, when a loaded URL contains
		/// an entry of CheckPaymentUrlList. When a timer expires, this flag decides between
		/// reporting an error (false) and querying the payment status (true).
		/// </summary>
		private bool isCheckRequired;
		public bool IsCheckRequired { get { return isCheckRequired; } }

		private readonly string rebillId;
		private readonly bool isRecurrent;

		/// <summary>
		/// Once true, the page callbacks only stop loading and show the process state, so late
		/// navigations cannot start timers or a second status check.
		/// </summary>
		private bool isPaymentEnd;

		private readonly string orderNum;
		private readonly decimal sum;

		private OrderRequest orderRequest;

		private ApiPayseraWorker.Config config;

		/// <summary>
		/// True between OnPageStarted and OnPageFinished. OnPageFinished reads it again after its
		/// 1-second delay so it does not reveal the web view while a newer page is still loading.
		/// </summary>
		private bool isPageLoading;

		/// <summary>
		/// Holds the source of the running per-page timer, or null when none is running; the
		/// matching field below holds the flow timer.
		/// </summary>
		CancellationTokenSource tWebView;
		CancellationTokenSource tPaymentFlow;


		public PayseraHelper(string orderNum, decimal sum, string rebillId, bool isRecurrent, OrderRequest orderRequest)
		{
			// Caps the order number at 32 characters; a 40-character number keeps its first 32. A
			// null orderNum throws here.
			if (orderNum.Length > 32)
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
		/// Resets paymentId and both flags so the same instance can start a fresh cycle.
		/// </summary>
		public async void Register(String cardHash = null)
		{
			orderExId = orderRequest.Order.ExternalId.ToString();

			paymentId = null;
			isPaymentEnd = false;
			isCheckRequired = false;

			var registerResponse = await ApiPayseraWorker.RegisterAsync(
				AppSettings.OwnerPhoneFull,
				AppSettings.BonusSystem.Email,
				rebillId,
				isRecurrent,
				orderRequest
			);

			// A CardBad result also lands here, because its code 2 is greater than zero, even
			// though RegisterAsync passes it through.
			if (
				registerResponse == null ||
				registerResponse.ErrorCode > 0 ||
				registerResponse.PaymentUrl.IsNull() ||
				registerResponse.Config == null
			)
			{
				// This also raises ForceWebViewStopLoading, so that event needs a subscriber even
				// on this early failure path.
				CancelTimerPaymentFlow();

				OnError.Invoke("Платеж банковской картой невозможен", false);

				return;
			}

			paymentId = registerResponse.PaymentId;
			config = registerResponse.Config;

			// Starts only after config is set, because the timer reads config.TimeoutPaymentFlow.
			// It is started before the page loads so it covers the whole web session.
			RunTimerPaymentFlow();

			const string postMediaType = "application/json; charset=utf-8";
			// Gives the host the page URL, the body to post and that body's JSON media type.
			ForceWebViewLoadUrl.Invoke(registerResponse.PaymentUrl, registerResponse.PostData, postMediaType);
		}


		public async Task<bool> FinishAuthorize(string encryptedPaymentData)
		{
			paymentId = null;
			// isPaymentEnd is set before the request so that page callbacks arriving meanwhile
			// only stop loading and do not start timers or status checks.
			isPaymentEnd = true;
			isCheckRequired = false;

			ForceStateToProcess.Invoke();
			CancelTimerPaymentFlow();

			var result = await ApiPayseraWorker.FinishAuthorizeAsync(encryptedPaymentData, sum, orderRequest);

			if (
				result == null ||
				result.ErrorCode > 0 ||
				result.PaymentId.IsNull()
			)
			{
				// Shows the backend's own message when the response has one, otherwise the fixed
				// declined text.
				OnError.Invoke(result?.ErrorMessage ?? "Платеж отклонен", false);

				return false;
			}

			paymentId = result.PaymentId;

			OnComplete.Invoke(paymentId, true);

			return true;
		}


		/// <summary>
		/// isComletePayment is true when reached from the return URL, false from the fail URL, and
		/// null when a timer expired after a check URL was seen.
		/// </summary>
		public async Task PaymentFinish(bool? isComletePayment = null)
		{
			isPaymentEnd = true;
			isCheckRequired = false;

			ForceStateToProcess.Invoke();

			CancelTimerPaymentFlow();

			var result = await ApiPayseraWorker.OrderStatusAsync(
				paymentId,
				isComletePayment,
				orderRequest.DeliveryTerminalId,
				isRecurrent
			);

			// A null result means the status could not be obtained, so this reports completion
			// with no id and false rather than raising OnError.
			if (result == null)
			{
				OnComplete.Invoke(null, false);

				return;
			}

			// OrderStatusAsync hands back only Success or Error results, so a code above zero here
			// means Error.
			if (result.ErrorCode > 0)
			{
				OnError.Invoke("Платеж отклонен", false);

				return;
			}

			// Saves the reusable card data only when both values came back and the bonus system is
			// active; otherwise the previous values stay.
			if (result.RebillId.IsNotNull() && result.Pan.IsNotNull() && AppSettings.BonusSystem.IsActive)
			{
				AppSettings.CardOnlineRebillIdLast = result.RebillId;
				AppSettings.CardOnlinePanLast = result.Pan;
			}

			OnComplete.Invoke(paymentId, true);
		}


		public async Task <bool> RefundAsync(decimal sum)
		{
			return true;
		}
			

		public async Task AddOrderNumberAsync(String orderNumber)
		{
		}


		/// <summary>
		/// After the payment has ended, any new navigation is sent straight to OnPageFinished,
		/// which stops loading and keeps the process state.
		/// </summary>
		public void OnPageStarted(String url)
		{
			isPageLoading = true;

			if (isPaymentEnd)
			{
				OnPageFinished(url);

				return;
			}

			// Restarts the 30-second page timer; RunTimerWebView cancels any earlier one first.
			RunTimerWebView();

			if (url.IsNull())
			{
				ForceStateToProcess.Invoke();

				return;
			}

			// Uses substring matching, so any URL containing a list entry counts. The same check
			// runs again in OnPageFinished in case the start callback saw a different URL.
			if (!isCheckRequired && config.CheckPaymentUrlList != null)
			{
				foreach (var checkPaymentUrl in config.CheckPaymentUrlList)
				{
					if (url.Contains(checkPaymentUrl))
					{
						isCheckRequired = true;

						break;
					}
				}
			}

			// Stops the web view before the return or fail page renders and handles it at once;
			// OnPageFinished then calls PaymentFinish.
			if (url.Contains(config.ReturnUrl) || url.Contains(config.FailUrl))
			{
				ForceWebViewStopLoading.Invoke();

				OnPageFinished(url);

				return;
			}

			ForceStateToProcess.Invoke();
		}


		/// <summary>
		/// Also called from OnPageStarted, so it must cope with being reached before the page has
		/// actually loaded.
		/// </summary>
		public async void OnPageFinished(string url)
		{
			if (url == null)
			{
				// Turns a null URL into an empty string so the Contains calls below do not throw.
				url = string.Empty;
			}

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
				foreach (var checkPaymentUrl in config.CheckPaymentUrlList)
				{
					if (url.Contains(checkPaymentUrl))
					{
						isCheckRequired = true;

						break;
					}
				}
			}

			// The return URL is checked before the fail URL, so a URL that contains both counts as
			// a completed payment.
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

			// When the URL matches HiddenUrlList, the web view stays hidden behind the process
			// state. For any other URL, it is shown after one second, but only if no new page has
			// started and the payment has not ended. For example, a redirect that starts within
			// that second sets isPageLoading again, so the intermediate page is never shown.
			bool isSetDelay = false;

			if (config.HiddenUrlList != null)
			{
				foreach (var hiddenUrl in config.HiddenUrlList)
				{
					if (url.Contains(hiddenUrl))
					{
						isSetDelay = true;
						break;
					}
				}
			}

			if (!isSetDelay)
			{
				await Task.Delay(1000);

				if (!isPageLoading && !isPaymentEnd)
				{
					ForceStateToWebView.Invoke();
				}
			}
		}


		/// <summary>
		/// If 30 seconds pass with no OnPageFinished, the current page counts as stuck. A cancel
		/// from CancelTimerWebView makes the delay throw, and the catch then returns silently.
		/// </summary>
		async void RunTimerWebView()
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

			// If no check URL was seen, the payment has not reached the processing stage, so the
			// whole flow stops with a decline. Otherwise the status is queried unless the payment
			// already ended.
			if (!isCheckRequired)
			{
				CancelTimerPaymentFlow();

				OnError.Invoke("Платеж отклонен", false);
			}
			else if (!isPaymentEnd)
			{
				await PaymentFinish();
			}
		}


		void CancelTimerWebView()
		{
			// Cancel can throw ObjectDisposedException because the timer's using block has already
			// disposed the source once the delay finished; the field is cleared in either case.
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


		async void RunTimerPaymentFlow()
		{
			using (tPaymentFlow = new CancellationTokenSource())
			{
				try
				{
					// config.TimeoutPaymentFlow is in seconds, and 0 means 5 minutes. For example,
					// 0 gives 300 × 1000 = 300000 ms, and 120 gives 120000 ms.
					await Task.Delay((config.TimeoutPaymentFlow == 0 ? 5 * 60 : config.TimeoutPaymentFlow) * 1000, tPaymentFlow.Token);
				}
				catch
				{
					return;
				}
			}

			// Stops the page timer first so it cannot also fire and report the same expiry a
			// second time.
			CancelTimerWebView();

			if (!isCheckRequired)
			{
				CancelTimerPaymentFlow();

				OnError.Invoke("Платеж отклонен", false);
			}
			else if (!isPaymentEnd)
			{
				await PaymentFinish();
			}
		}


		/// <summary>
		/// Public so the host can abort the flow. Each call stops web-view loading, then cancels
		/// the page timer and the flow timer.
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



	#region Api

	/// <summary>
	/// Client for the three payment endpoints. Each method serialises a body, signs that exact JSON
	/// string, posts it with a bearer token, and maps the reply into one of the response types.
	/// </summary>
	public static class ApiPayseraWorker
	{
		const string ClassName = "ApiPayseraWorker";


		/// <summary>
		/// Per-payment settings that come back from register. The URL lists are matched by
		/// substring in PayseraHelper, and TimeoutPaymentFlow is in seconds.
		/// </summary>
		public class Config
		{
			[JsonProperty("checkPaymentUrlList")]
			public System.Collections.Generic.List<string> CheckPaymentUrlList { get; set; }

			[JsonProperty("hiddenUrlList")]
			public System.Collections.Generic.List<string> HiddenUrlList { get; set; }

			[JsonProperty("returnUrlDM")]
			public string ReturnUrl { get; set; }

			[JsonProperty("failUrlDM")]
			public string FailUrl { get; set; }

			[JsonProperty("timeoutPaymentFlow")]
			public int TimeoutPaymentFlow { get; set; }
		}


		public enum ActionCode
		{
			None = 0, //Неизвестно
			Error = 1, //Ошибка
			CardNoMoney = 2, //Не хватает средств на карте
			CardExpiried = 3, //Срок действия карты истек
			CardNumberBad = 4, //Неверный номер карты
		}

		/// <summary>
		/// Codes the backend returns. AuthError makes the request methods fetch a new token before
		/// their single retry.
		/// </summary>
		public enum ErrorCode
		{
			Success = 0,
			Error = 1,
			CardBad = 2,
			AuthError = 9999,
		}


		public class RegisterResponse
		{
			/// <summary>
			/// Returns null instead of deserialising when IsNull reports no content, so callers
			/// treat an empty reply like a failed call.
			/// </summary>
			public static RegisterResponse Create(String content)
			{
				if (content.IsNull())
				{
					return null;
				}

				return JsonConvert.DeserializeObject <RegisterResponse>(content);
			}


			[JsonProperty("errorCode")]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }

			[JsonProperty("paymentId")]
			public string PaymentId { get; set; }

			[JsonProperty("paymentUrl")]
			public string PaymentUrl { get; set; }

			[JsonProperty("postData")]
			public string PostData { get; set; }

			[JsonProperty("config")]
			public Config Config { get; set; }
		}


		public class FinishAuthorizeResponse
		{
			public static FinishAuthorizeResponse Create(String content)
			{
				if (content.IsNull())
				{
					return null;
				}

				return JsonConvert.DeserializeObject<FinishAuthorizeResponse>(content);
			}


			[JsonProperty("errorCode")]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }

			[JsonProperty("paymentId")]
			public string PaymentId { get; set; }

			[JsonProperty("paymentUrl")]
			public string PaymentUrl { get; set; }

			[JsonProperty("config")]
			public Config Config { get; set; }
		}


		public class OrderStatusResponse
		{
			public static OrderStatusResponse Create(String content)
			{
				if (content.IsNull())
				{
					return null;
				}

				return JsonConvert.DeserializeObject<OrderStatusResponse>(content);
			}


			/// <summary>
			/// Required.Always makes deserialisation throw if errorCode is missing; the caller's
			/// catch then treats that reply as a failed attempt.
			/// </summary>
			[JsonProperty("errorCode", Required = Required.Always)]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }

			[JsonProperty("rebillId")]
			public string RebillId { get; set; }

			[JsonProperty("pan")]
			public string Pan { get; set; }

			[JsonProperty("actionCode")]
			public ActionCode ActionCode { get; set; }
		}


		public class RefundResponse
		{
			[JsonProperty("errorCode", Required = Required.Always)]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }


			public static RefundResponse Create(String content)
			{
				if (content.IsNull())
				{
					return null;
				}

				return JsonConvert.DeserializeObject<RefundResponse>(content);
			}
		}


		/// <summary>
		/// Returns a response only for Success or CardBad, and null for everything else. The first
		/// attempt uses a fixed 30-second window; the retry uses the configured request timeout.
		/// </summary>
		public static async Task<RegisterResponse> RegisterAsync(String phone, String email, string rebillId, bool isRecurrent, OrderRequest orderRequest)
		{
			var token = await ApiDeliveryWorker.GetTokenAsync(true);

			if (token.IsNull())
			{
				return null;
			}

			var url = string.Format(@"{0}/api/{1}/paysera/register", AppConfig.External.ApiUrl, "1");

			var json = JsonConvert.SerializeObject(new
			{
				phone = phone,
				email = email,
				rebillId = rebillId,
				isRecurrent = isRecurrent,
				orderRequest = orderRequest,
			});

			// The signature covers the serialised body, so the same json string must be what gets
			// posted.
			string signature = UtilShared.SignString(UtilShared.ReverseString("PAYSERA_SIGN_KEY_PLACEHOLDER"), json);

			var content = new StringContent(json, Encoding.UTF8, "application/json");


			RegisterResponse result;

			using (var client = new HttpClientCustom(30 * 1000))
			{
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				// This source is not passed to PostAsync. Its IsCancellationRequested only shows
				// whether 30 seconds have passed since it was created, which separates a slow call
				// from a quick failure.
				var timeout = new CancellationTokenSource(30 * 1000); //наш таймаут

				try
				{
					var response = await client.PostAsync(url, content);

					result = RegisterResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch
				{
					if (timeout.IsCancellationRequested)
					{
						//наш сработал
						return null;
					}
					else
					{
						//сбой, идем дальше по механике
						 result = null;
					}
				}
				finally
				{
					timeout.Dispose();
				}

				// An Error reply returns at once with no retry.
				if (result != null && result.ErrorCode == ErrorCode.Error)
				{
					return null;
				}

				if (result != null && (result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad))
				{
					return result;
				}

				// On AuthError the token is fetched again with false. In every other case (a null
				// result or an unexpected code) the retry reuses the current token.
				if (result != null && result.ErrorCode == ErrorCode.AuthError)
				{
					token = await ApiDeliveryWorker.GetTokenAsync(false);
				}

				if (token.IsNull())
				{
					return null;
				}

				//надо повторить с полным timeout
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				// The retry reuses the same client, Signature header and content, with a window
				// taken from AppSettings.Delivery.RequestTimeout.
				timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

				try
				{
					var response = await client.PostAsync(url, content);
					result = RegisterResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch (Exception ex)
				{
					// Logs the failure unless the window had already elapsed, though full logging
					// forces it either way. The posted body is included in the log.
					if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
					{
						ApiDeliveryWorker.SendError(
							@"Ошибка при получении платежной страницы",
							new string[]
							{
								string.Format(@"{0}.RegisterAsync", ClassName),
								url,
								content.ReadAsStringAsync().Result,
								string.Format("ex: {0}", ex.Message),
							}
						);
					}

					return null;
				}
				finally
				{
					timeout.Dispose();
				}

				if (result != null && (result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad))
				{
					return result;
				}

				return null;
			}
		}


		/// <summary>
		/// Same two-attempt pattern as RegisterAsync, sent to the finishAuthorize endpoint; Success
		/// or CardBad is returned and everything else becomes null.
		/// </summary>
		public static async Task<FinishAuthorizeResponse> FinishAuthorizeAsync(string encryptedPaymentData, decimal sum, OrderRequest orderRequest)
		{
			var token = await ApiDeliveryWorker.GetTokenAsync(true);

			if (token.IsNull())
			{
				return null;
			}

			var url = string.Format(@"{0}/api/{1}/paysera/finishAuthorize", AppConfig.External.ApiUrl, "1");

			// The body carries the sum, the encrypted data and the lower-cased platform name
			// together with the order.
			var json = JsonConvert.SerializeObject(new
			{
				encryptedPaymentData = encryptedPaymentData,
				sum = sum,
				sourceType = AppConstant.PlatformName.ToLower(),
				orderRequest = orderRequest,
			});

			string signature = UtilShared.SignString(UtilShared.ReverseString("PAYSERA_SIGN_KEY_PLACEHOLDER"), json);

			var content = new StringContent(json, Encoding.UTF8, "application/json");


			FinishAuthorizeResponse result;

			using (var client = new HttpClientCustom(30 * 1000))
			{
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				var timeout = new CancellationTokenSource(30 * 1000); //наш таймаут

				try
				{
					var response = await client.PostAsync(url, content);

					result = FinishAuthorizeResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch
				{
					if (timeout.IsCancellationRequested)
					{
						//наш сработал
						return null;
					}
					else
					{
						//сбой, идем дальше по механике
						result = null;
					}
				}
				finally
				{
					timeout.Dispose();
				}

				if (result != null && result.ErrorCode == ErrorCode.Error)
				{
					return null;
				}

				if (result != null && (result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad))
				{
					return result;
				}

				if (result != null && result.ErrorCode == ErrorCode.AuthError)
				{
					token = await ApiDeliveryWorker.GetTokenAsync(false);
				}

				if (token.IsNull())
				{
					return null;
				}

				//надо повторить с полным timeout
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

				try
				{
					var response = await client.PostAsync(url, content);
					result = FinishAuthorizeResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch (Exception ex)
				{
					if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
					{
						ApiDeliveryWorker.SendError(
							@"Ошибка при подтверждении платежа ApplePay",
							new string[]
							{
								string.Format(@"{0}.FinishAuthorizeAsync", ClassName),
								url,
								content.ReadAsStringAsync().Result,
								string.Format("ex: {0}", ex.Message),
							}
						);
					}

					return null;
				}
				finally
				{
					timeout.Dispose();
				}

				if (result != null && (result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad))
				{
					return result;
				}

				return null;
			}
		}



		/// <summary>
		/// Unlike the other two methods, an Error reply is returned rather than turned into null,
		/// so PaymentFinish can report a decline; a CardBad reply leads to the retry.
		/// </summary>
		public static async Task<OrderStatusResponse> OrderStatusAsync(string paymentId, bool? isComplete, Guid? terminalId, bool isRecurrent)
		{
			var token = await ApiDeliveryWorker.GetTokenAsync(true);

			if (token.IsNull())
			{
				return null;
			}

			var url = string.Format(@"{0}/api/{1}/paysera/orderStatus", AppConfig.External.ApiUrl, "1");

			var json = JsonConvert.SerializeObject(new
			{
				paymentId = paymentId, 
				isComplete = isComplete, 
				terminalId = terminalId,
				isRecurrent = isRecurrent,
			});

			string signature = UtilShared.SignString(UtilShared.ReverseString("PAYSERA_SIGN_KEY_PLACEHOLDER"), json);

			var content = new StringContent(json, Encoding.UTF8, "application/json");


			OrderStatusResponse result;

			using (var client = new HttpClientCustom(30 * 1000))
			{
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				var timeout = new CancellationTokenSource(30 * 1000); //наш таймаут

				try
				{
					var response = await client.PostAsync(url, content);

					result = OrderStatusResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch
				{
					if (timeout.IsCancellationRequested)
					{
						//наш сработал
						return null;
					}
					else
					{
						//сбой, идем дальше по механике
						result = null;
					}
				}
				finally
				{
					timeout.Dispose();
				}

				// Success and Error both end the call here, with no second attempt.
				if (result != null && (result.ErrorCode == ErrorCode.Error || result.ErrorCode == ErrorCode.Success))
				{
					return result;
				}

				if (result != null && result.ErrorCode == ErrorCode.AuthError)
				{
					token = await ApiDeliveryWorker.GetTokenAsync(false);
				}

				if (token.IsNull())
				{
					return null;
				}

				//надо повторить с полным timeout
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

				try
				{
					var response = await client.PostAsync(url, content);
					result = OrderStatusResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch (Exception ex)
				{
					if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
					{
						ApiDeliveryWorker.SendError(
							@"Ошибка при получении статуса платежа",
							new string[]
							{
								string.Format(@"{0}.OrderStatusAsync", ClassName),
								url,
								content.ReadAsStringAsync().Result,
								string.Format("ex: {0}", ex.Message),
							}
						);
					}

					return null;
				}
				finally
				{
					timeout.Dispose();
				}

				// After the retry, only Success or Error gets through; any other reply, or no
				// reply, gives null, which PaymentFinish reports as an unknown outcome.
				if (result != null && (result.ErrorCode == ErrorCode.Error || result.ErrorCode == ErrorCode.Success))
				{
					return result;
				}

				return null;
			}
		}
	}

	#endregion
}
