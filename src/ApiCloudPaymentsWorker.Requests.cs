/*
 * Sends three signed JSON POST requests to the delivery API's cloudpayments endpoints: registering
 * a card payment, finishing an encrypted wallet authorization, and querying an order's payment
 * status. Each method gets a bearer token, serializes an anonymous payload, signs that exact text
 * into a Signature header, and posts it through a 30-second client. A reply whose code the method
 * treats as final is returned at once. Any other reply, including a null result, leads to a second
 * post of the same content, and after an auth error the token is fetched again first. Failures of
 * the second attempt are reported through SendError and yield null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;

namespace DeliveryMobile
{
	public static partial class ApiCloudPaymentsWorker
	{
		/// <summary>
		/// Prefix for the method name in the error reports sent from the retry paths.
		/// </summary>
		const string ClassName = "ApiCloudPaymentsWorker";

		#region Методы

		/// <summary>
		/// Returns the reply only when its code is Success or CardBad; Error, a missing token, a
		/// failed retry or any other code yields null. Example: the first reply is AuthError, so a
		/// token is fetched with GetTokenAsync(false) and the request is posted again; a Success
		/// reply to that second post is returned.
		/// </summary>
		public static async Task<RegisterResponse> RegisterAsync(string phone, decimal sum, OrderRequest orderRequest)
		{
			string token = await ApiDeliveryWorker.GetTokenAsync(true);
			// When UtilShared.IsNull reports no token, no request is built or sent.
			if (UtilShared.IsNull(token)) return null;

			// The API version segment is fixed to 1.
			string url = string.Format("{0}/api/{1}/cloudpayments/register", AppConfig.External.ApiUrl, "1");

			var data = new
			{
				phone = phone,
				sum = sum,
				order = orderRequest
			};
			string jsonData = JsonConvert.SerializeObject(data);
			// The signature covers exactly this JSON text, and the same content object is posted
			// on both attempts, so the signed body and the sent body stay identical.
			string signature = UtilShared.SignString(UtilShared.ReverseString("SIGNING_KEY_PLACEHOLDER"), jsonData);
			var content = new StringContent(jsonData, System.Text.Encoding.UTF8, "application/json");

			RegisterResponse result = null;
			// The client and its Signature header serve both attempts; only Authorization is
			// replaced between them.
			using (var client = new HttpClientCustom(30 * 1000))
			{
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				// The source is read only in the catch. If its 30 seconds have passed when an
				// exception arrives, the method gives up; a quicker failure leaves result null and
				// goes on to the retry.
				var timeout = new CancellationTokenSource(30 * 1000);
				try
				{
					result = RegisterResponse.Create(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
				}
				catch
				{
					if (!timeout.IsCancellationRequested) result = null;
					else return null;
				}
				finally { timeout.Dispose(); }
				// Error is final and is not retried.
				if (result != null && result.ErrorCode == ErrorCode.Error) return null;
				if (result != null && (result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad)) return result;

				// Only AuthError triggers a new token; a null result or any other code is retried
				// with the existing token.
				bool isAuthError = result != null && result.ErrorCode == ErrorCode.AuthError;
				// The assignment inside the call stores the new token; isAuthError stays true only
				// if that fetch returned nothing.
				if (isAuthError) isAuthError = UtilShared.IsNull(token = await ApiDeliveryWorker.GetTokenAsync(false));
				if (isAuthError) return null;

				// Setting the property replaces the old bearer value instead of adding a second
				// header.
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				// The second attempt measures elapsed time against the configured request timeout
				// instead of 30 seconds.
				timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
				try
				{
					result = RegisterResponse.Create(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
				}
				catch(Exception e)
				{
					// Failures after the timeout are logged only when full logging is on; quicker
					// failures are always logged.
					if(!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable) 
					{
						// content.ReadAsStringAsync().Result reads the posted JSON back so the
						// report includes the request body.
						ApiDeliveryWorker.SendError("Ошибка при получении платежной страницы", new string[] {
							String.Format("{0}.RegisterAsync", ClassName),
							url,
							content.ReadAsStringAsync().Result,
							String.Format("ex: {0}", e.Message)
						});
					}
					return null;
				}
				finally { timeout.Dispose(); }
				// Any other outcome of the second attempt, including a repeated AuthError, falls
				// through to null.
				if (result != null && (result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad)) return result;
			}
			return null;
		}

		/// <summary>
		/// Follows the same two-attempt flow as RegisterAsync and also sends the lowercased
		/// platform name as clientType. Success or CardBad replies are returned; everything else
		/// yields null.
		/// </summary>
		public static async Task<FinishAuthorizeResponse> FinishAuthorizeAsync(string encryptedPaymentData, decimal sum, OrderRequest orderRequest)
		{
			string token = await ApiDeliveryWorker.GetTokenAsync(true);
			if (UtilShared.IsNull(token)) return null;

			string url = string.Format("{0}/api/{1}/cloudpayments/finishAuthorize", AppConfig.External.ApiUrl, "1");

			var data = new
			{
				encryptedPaymentData = encryptedPaymentData,
				sum = sum,
				clientType = AppConstant.PlatformName.ToLower(),
				order = orderRequest
			};
			string jsonData = JsonConvert.SerializeObject(data);
			string signature = UtilShared.SignString(UtilShared.ReverseString("SIGNING_KEY_PLACEHOLDER"), jsonData);
			var content = new StringContent(jsonData, System.Text.Encoding.UTF8, "application/json");

			FinishAuthorizeResponse result = null;
			using (var client = new HttpClientCustom(30 * 1000))
			{
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				var timeout = new CancellationTokenSource(30 * 1000);

				try
				{
					result = FinishAuthorizeResponse.Create(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
				}
				catch
				{
					if (!timeout.IsCancellationRequested) result = null;
					else return null;
				}
				finally { timeout.Dispose(); }
				if (result != null && result.ErrorCode == ErrorCode.Error) return null;
				if (result != null && (result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad)) return result;

				bool isAuthError = result != null && result.ErrorCode == ErrorCode.AuthError;
				if (isAuthError) isAuthError = UtilShared.IsNull(token = await ApiDeliveryWorker.GetTokenAsync(false));
				if (isAuthError) return null;

				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
				try
				{
					result = FinishAuthorizeResponse.Create(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
				}
				catch (Exception e)
				{
					if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
					{
						// This report leaves out the request body.
						ApiDeliveryWorker.SendError("Ошибка при подтверждении платежа ApplePay", new string[] {
							String.Format("{0}.FinishAuthorizeAsync", ClassName),
							url,
							String.Format("ex: {0}", e.Message)
						});
					}
					return null;
				}
				finally { timeout.Dispose(); }
				if (result != null && (result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad)) return result;
			}
			return null;
		}

		/// <summary>
		/// Unlike the other two methods, both Error and Success are final and are returned, so
		/// PaymentFinish can tell a declined payment from no answer. CardBad is not final here: it
		/// is retried, and a second CardBad yields null.
		/// </summary>
		public static async Task<OrderStatusResponse> OrderStatusAsync(string orderExId, bool? isComplete, Guid? terminalId)
		{
			string token = await ApiDeliveryWorker.GetTokenAsync(true);
			if (UtilShared.IsNull(token)) return null;

			string url = string.Format("{0}/api/{1}/cloudpayments/orderStatus", AppConfig.External.ApiUrl, "1");

			// With Newtonsoft's default settings, a null isComplete or terminalId is written as a
			// JSON null.
			var data = new
			{
				orderExId = orderExId,
				isComplete = isComplete,
				terminalId = terminalId
			};

			string jsonData = JsonConvert.SerializeObject(data);
			string signature = UtilShared.SignString(UtilShared.ReverseString("SIGNING_KEY_PLACEHOLDER"), jsonData);
			var content = new StringContent(jsonData, System.Text.Encoding.UTF8, "application/json");

			OrderStatusResponse result = null;
			using (var client = new HttpClientCustom(30 * 1000))
			{
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                var timeout = new CancellationTokenSource(30 * 1000);

				try
				{
					result = OrderStatusResponse.Create(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
                }
				catch 
				{
					if (!timeout.IsCancellationRequested) result = null;
					else return null;
				}
				finally { timeout.Dispose(); }
				if (result != null && (result.ErrorCode == ErrorCode.Error || result.ErrorCode == ErrorCode.Success)) return result;

				bool isAuthError = result != null && result.ErrorCode == ErrorCode.AuthError;
				if (isAuthError) isAuthError = UtilShared.IsNull(token = await ApiDeliveryWorker.GetTokenAsync(false));
				if (isAuthError) return null;

				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
				try
				{
					result = OrderStatusResponse.Create(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
				}
				catch(Exception e) 
				{
					if(!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable) 
					{
						ApiDeliveryWorker.SendError("Ошибка при получении статуса платежа", new string[] {
							String.Format("{0}.OrderStatusAsync", ClassName),
							url,
							content.ReadAsStringAsync().Result,
							String.Format("ex: {0}", e.Message)
						});
					}
					return null;
				}
				finally { timeout.Dispose(); }
				if (result != null && (result.ErrorCode == ErrorCode.Error || result.ErrorCode == ErrorCode.Success)) return result;
			}
			return null;
		}
		#endregion
	}
}
