/*
 * Sends signed, bearer-authenticated JSON requests to the delivery backend's liqpay register and
 * order-status endpoints and turns the replies into typed response objects. Each request method
 * gets a token from ApiDeliveryWorker, signs the serialized body and posts it through one
 * HttpClientCustom. The reply text then goes through the matching Create method. If the first
 * answer is not one the method accepts, the same content is posted a second time, after fetching a
 * token again when the server reported AuthError. A missing token, a failed second post or a
 * still-unaccepted answer ends in null, which callers must handle.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System;
using Java.Lang;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using Exception = System.Exception;
using Newtonsoft.Json;
using System.Threading;

//Правила тестирования карты 
//https://www.liqpay.ua/documentation/uk/java_testing
namespace DeliveryMobile
{
	public static class ApiLiqpayWorker
	{
		/// <summary>
		/// Prefix for the method names passed to ApiDeliveryWorker.SendError, so logged failures
		/// show which class and method failed.
		/// </summary>
		private static string ClassName { get; } = "ApiLiqpayWorker";

		/// <summary>
		/// Settings carried inside a register reply; here they are only deserialized, never read.
		/// </summary>
		public class Config
		{
			[JsonProperty("checkPaymentUrlList")]
			public List<string> CheckPaymentUrlList { get; set; }

			[JsonProperty("hiddenUrlList")]
			public List<string> HiddenUrlList { get; set; }

			[JsonProperty("returnUrlDM")]
			public string ReturnUrl { get; set; }

			[JsonProperty("failUrlDM")]
			public string FailUrl { get; set; }

			[JsonProperty("timeoutRequest")]
			public int TimeoutRequest { get; set; }

			[JsonProperty("timeoutPaymentFlow")]
			public int TimeoutPaymentFlow { get; set; }
		}
		/// <summary>
		/// Register reply. Because errorCode is not marked required, a JSON object without it
		/// deserializes with ErrorCode 0, which RegisterAsync treats as Success and returns.
		/// </summary>
		public class RegisterResponse
		{
			[JsonProperty("errorCode")]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }

			[JsonProperty("paymentId")]
			public string PaymentId { get; set; }

			[JsonProperty("paymentUrl")]
			public string PaymentUrl { get; set; }

			[JsonProperty("data")]
			public string Data { get; set; }

			[JsonProperty("signature")]
			public string Signature { get; set; }

			[JsonProperty("config")]
			public Config Config { get; set; }

			//Метод возвращает экземпляр класса, согласно сериализированному объекту
			public static RegisterResponse Create(string content)
			{
				// Content that UtilShared.IsNull rejects gives null, so callers see the same
				// result as for a failed request.
				if (UtilShared.IsNull(content))
					return null;

				return JsonConvert.DeserializeObject<RegisterResponse>(content);
			}
		}
		public class OrderStatusResponse
		{
			/// <summary>
			/// Required.Always makes deserialization throw when errorCode is absent; inside the
			/// request methods that exception is caught like a network failure.
			/// </summary>
			[JsonProperty("errorCode", Required = Required.Always)]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }

			[JsonProperty("recurrentToken")]
			public string RecurrentToken { get; set; }

			[JsonProperty("pan")]
			public string Pan { get; set; }

			[JsonProperty("actionCode")]
			public ActionCode ActionCode { get; set; }

			//Метод возвращает экземпляр класса, согласно сериализированному объекту
			public static OrderStatusResponse Create(string content)
			{
				if (UtilShared.IsNull(content))
					return null;

				return JsonConvert.DeserializeObject<OrderStatusResponse>(content);
			}
		}
		public class RefundResponse
		{
			[JsonProperty("errorCode", Required = Required.Always)]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }

			//Метод возвращает экземпляр класса, согласно сериализированному объекту
			public static RefundResponse Create(string content)
			{
				if (UtilShared.IsNull(content))
					return null;

				return JsonConvert.DeserializeObject<RefundResponse>(content);
			}
		}

		/// <summary>
		/// Card outcome attached to an order status; when the server sends integers, Json.NET maps
		/// them to these members by number, so the values must stay as they are.
		/// </summary>
		public enum ActionCode
		{
			None = 0,            //после получения
			Error = 1,           //системная ошибка
			CardNoMoney = 2,     //нет денег
			CardExpiried = 3,    //просрочена
			CardNumberBad = 4    //неверный номер карты
		}
		/// <summary>
		/// Result codes shared by all replies; each request method decides by these numbers whether
		/// to return, retry or give up.
		/// </summary>
		public enum ErrorCode
		{
			Success = 0,        //корректный запрос. Дальнейшее действие зависит от статуса платежа
			Error = 1,          //системная ошибка
			CardBad = 2,        //неверная карта
			AuthError = 9999    //некорректная авторизация
		}

		/// <summary>
		/// Trace: a first reply of 9999 leads to GetTokenAsync(false) and a second post, and a
		/// second reply of 0 or 2 is returned. A first reply of 1 returns null at once, with no
		/// second post.
		/// </summary>
		public static async Task<RegisterResponse> RegisterAsync(string phone, string email, string cardToken, bool isRecurrent, OrderRequest orderRequest)
		{
			var token = await ApiDeliveryWorker.GetTokenAsync(true);
			if (UtilShared.IsNull(token))
				return null;

			var url = string.Format("{0}/api/{1}/liqpay/register", AppConfig.External.ApiUrl, "1");
			// JSON property names come from the parameter names, so renaming a parameter changes
			// what the server receives.
			var body = JsonConvert.SerializeObject(new { phone, email, cardToken, isRecurrent, orderRequest });
			// The signature covers this exact body string; the retry reuses the same content, so
			// body and signature stay matched.
			var signature = UtilShared.SignString(UtilShared.ReverseString("SIGNATURE_KEY_PLACEHOLDER"), body);
			var content = new StringContent(body, Encoding.UTF8, "application/json");

			RegisterResponse res = null;
			using (var client = new HttpClientCustom(30000))
			{
				// Added once; the retry replaces only Authorization, so this Signature header is
				// sent on both posts.
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				// Acts as a timer: in the catch block, IsCancellationRequested tells whether 30000
				// ms have passed since this line.
				var timeout = new CancellationTokenSource(30000);
				try
				{
					var response = await client.PostAsync(url, content);
					res = RegisterResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch
				{
					// A failure before the timer runs out leaves res null and falls through to the
					// second post; a failure after it returns null without retrying.
					if (!timeout.IsCancellationRequested)
						res = null;
					else
						return null;
				}
				finally
				{
					timeout.Dispose();
				}

				//если заглушка заказа
				if (res != null && res.ErrorCode == ErrorCode.Error)
					return null;

				if (res != null && (res.ErrorCode == ErrorCode.Success || res.ErrorCode == ErrorCode.CardBad))
				{
					return res;
				}

				// Only on AuthError is a new token requested. For a null res or an unknown code,
				// the retry reuses the first token.
				if (res != null && res.ErrorCode == ErrorCode.AuthError)
				{
					token = await ApiDeliveryWorker.GetTokenAsync(false);
					if (UtilShared.IsNull(token))
						return null;
				}

				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				// The second attempt's timer uses the app's RequestTimeout setting instead of the
				// fixed 30000.
				timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
				try
				{
					var response = await client.PostAsync(url, content);
					res = RegisterResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch (Exception ex)
				{
					// Failures after the timer has run out are logged only when full logging is
					// enabled. The entry carries the URL and the request body.
					if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
						ApiDeliveryWorker.SendError("Ошибка при получении платежной страницы", new[] { $"{ClassName}.RegisterAsync", url, content.ReadAsStringAsync().Result, $"ex: {ex.Message}" });

					return null;
				}
				finally
				{
					timeout.Dispose();
				}

				if (res != null && (res.ErrorCode == ErrorCode.Success || res.ErrorCode == ErrorCode.CardBad))
				{
					return res;
				}
			}

			// Reached when the second reply is null or carries Error, AuthError or an unknown
			// code.
			return null;
		}
		
		/// <summary>
		/// Uses the same two-attempt scheme as RegisterAsync, but Success and Error are both
		/// returned, while CardBad triggers the second post. timeoutRequest sets both the client
		/// and the first timer.
		/// </summary>
		public static async Task<OrderStatusResponse> OrderStatusAsync(string orderId, bool? isComplete, Guid? terminalId, bool isRecurrent, int timeoutRequest)
		{
			var token = await ApiDeliveryWorker.GetTokenAsync(true);
			if (UtilShared.IsNull(token))
				return null;

			var url = string.Format("{0}/api/{1}/liqpay/orderStatus?accessToken=", AppConfig.External.ApiUrl, "1") + "{0}";
			var body = JsonConvert.SerializeObject(new { orderId, isComplete, terminalId, isRecurrent });
			var signature = UtilShared.SignString(UtilShared.ReverseString("SIGNATURE_KEY_PLACEHOLDER"), body);
			var content = new StringContent(body, Encoding.UTF8, "application/json");

			OrderStatusResponse res = null;
			using (var client = new HttpClientCustom(timeoutRequest))
			{
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				var timeout = new CancellationTokenSource(timeoutRequest);
				try
				{
					var response = await client.PostAsync(url, content);
					res = OrderStatusResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch
				{
					if (!timeout.IsCancellationRequested)
						res = null;
					else
						return null;
				}
				finally
				{
					timeout.Dispose();
				}

				// Unlike RegisterAsync, a system error reaches the caller as an object with
				// ErrorCode.Error instead of null.
				if (res != null && (res.ErrorCode == ErrorCode.Error || res.ErrorCode == ErrorCode.Success))
				{
					return res;
				}
				if (res != null && res.ErrorCode == ErrorCode.AuthError)
				{
					token = await ApiDeliveryWorker.GetTokenAsync(false);
					if (UtilShared.IsNull(token))
						return null;
				}

				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				// The second attempt ignores timeoutRequest and uses RequestTimeout.
				timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
				try
				{
					var response = await client.PostAsync(url, content);
					res = OrderStatusResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch (Exception ex)
				{
					if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
						ApiDeliveryWorker.SendError("Ошибка при получении статуса платежа", new[] { $"{ClassName}.OrderStatusAsync", url, content.ReadAsStringAsync().Result, $"ex: {ex.Message}" });

					return null;
				}
				finally
				{
					timeout.Dispose();
				}

				if (res != null && (res.ErrorCode == ErrorCode.Error || res.ErrorCode == ErrorCode.Success))
				{
					return res;
				}
			}

			return null;
		}
	}
}
