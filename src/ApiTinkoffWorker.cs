/*
 * Sends signed, bearer-authenticated JSON requests to the delivery backend's tinkoff endpoints:
 * register, finishAuthorize and orderStatus. It deserializes each reply into a typed object. Every
 * method first takes a token from ApiDeliveryWorker, signs the serialized body and posts it
 * through one HttpClientCustom. When the first reply is not one the method accepts, the same
 * content goes out again, after fetching a token again only if the server answered AuthError.
 * Register and finishAuthorize accept Success and CardBad, while orderStatus accepts Success and
 * Error. Every other outcome, including a missing token or a failed second post, is returned as
 * null.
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

namespace DeliveryMobile
{
	//API по упровлению заказом http://www.tinkoff.ru/mswiki/pages/viewpage.action?pageId=75627518
	//Правила тестирования https://acq.tinkoff.ru/help/payment_testing.html
	public static class ApiTinkoffWorker
	{
		/// <summary>
		/// Prefix for the method names sent with each error report to ApiDeliveryWorker.SendError.
		/// </summary>
		private static string ClassName { get; } = "ApiTinkoffWorker";

		/// <summary>
		/// Settings returned with register and finishAuthorize replies; no method here reads them.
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

			[JsonProperty("timeoutPaymentFlow")]
			public int TimeoutPaymentFlow { get; set; }
		}
		/// <summary>
		/// Register reply. errorCode is optional here, so a JSON object lacking it gets ErrorCode 0
		/// (Success) and is returned by RegisterAsync as accepted.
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

			[JsonProperty("config")]
			public Config Config { get; set; }

			//Метод возвращает экземпляр класса, согласно сериализированному объекту
			public static RegisterResponse Create(string content)
			{
				if (UtilShared.IsNull(content))
					return null;

				return JsonConvert.DeserializeObject<RegisterResponse>(content);
			}
		}
		/// <summary>
		/// finishAuthorize reply with the same fields as the register reply, including the optional
		/// errorCode that defaults to Success.
		/// </summary>
		public class FinishAuthorizeResponse
		{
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

			//Метод возвращает экземпляр класса, согласно сериализированному объекту
			public static FinishAuthorizeResponse Create(string content)
			{
				if (UtilShared.IsNull(content))
					return null;

				return JsonConvert.DeserializeObject<FinishAuthorizeResponse>(content);
			}
		}
		/// <summary>
		/// Status reply. RebillId and Pan are filled from the server's fields of the same names.
		/// </summary>
		public class OrderStatusResponse
		{
			/// <summary>
			/// A reply without errorCode throws during Create; the request methods catch that the
			/// same way as a failed post.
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

			//Метод возвращает экземпляр класса, согласно сериализированному объекту
			public static OrderStatusResponse Create(string content)
			{
				if (UtilShared.IsNull(content))
					return null;

				return JsonConvert.DeserializeObject<OrderStatusResponse>(content);
			}
		}
		/// <summary>
		/// Refund reply; its missing errorCode also throws, because of Required.Always.
		/// </summary>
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
		public enum ActionCode
		{
			None = 0,            //после получения
			Error = 1,           //системная ошибка
			CardNoMoney = 2,     //нет денег
			CardExpiried = 3,    //просрочена
			CardNumberBad = 4    //неверный номер карты
		}
		/// <summary>
		/// Codes that steer every request method: AuthError (9999) leads to a fresh token before
		/// the second post.
		/// </summary>
		public enum ErrorCode
		{
			Success = 0,        //корректный запрос. Дальнейшее действие зависит от статуса платежа
			Error = 1,          //системная ошибка
			CardBad = 2,        //неверная карта
			AuthError = 9999    //некорректная авторизация
		}

		/// <summary>
		/// Example: the first reply has errorCode 9999, so the token is fetched with false and the
		/// post repeated; a second reply of 2 (CardBad) is returned. A first reply of 1 ends in
		/// null without a second post.
		/// </summary>
		public static async Task<RegisterResponse> RegisterAsync(string phone, string email, string rebillId, bool isRecurrent, OrderRequest orderRequest)
		{
			// A null or empty token stops the method before any request is built.
			var token = await ApiDeliveryWorker.GetTokenAsync(true);
			if (UtilShared.IsNull(token))
				return null;

			var url = string.Format("{0}/api/{1}/tinkoff/register", AppConfig.External.ApiUrl, "1");
			var body = JsonConvert.SerializeObject(new { phone, email, rebillId, isRecurrent, orderRequest });
			// The signature covers this body string; both posts send the same content, so it stays
			// valid for the retry.
			var signature = UtilShared.SignString(UtilShared.ReverseString("SIGNATURE_KEY_PLACEHOLDER"), body);
			var content = new StringContent(body, Encoding.UTF8, "application/json");

			RegisterResponse res = null;
			// One client serves both posts. The Signature header added next stays for the retry,
			// while Authorization is overwritten.
			using (var client = new HttpClientCustom(30000))
			{
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				var timeout = new CancellationTokenSource(30000);
				try
				{
					var response = await client.PostAsync(url, content);
					res = RegisterResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch
				{
					// Exceptions before the 30000 ms timer runs out leave res null and lead to a
					// second post with the same token. Exceptions after it end the call with null.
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

				// CardBad is returned rather than retried, so the caller can show the card
				// problem.
				if (res != null && (res.ErrorCode == ErrorCode.Success || res.ErrorCode == ErrorCode.CardBad))
				{
					return res;
				}

				// For a null res or an unrecognized code, the second post reuses the current
				// token.
				if (res != null && res.ErrorCode == ErrorCode.AuthError)
				{
					token = await ApiDeliveryWorker.GetTokenAsync(false);
					if (UtilShared.IsNull(token))
						return null;
				}

				// Overwrites the bearer value; only this header changes between the two posts.
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				// The retry timer takes RequestTimeout from app settings, not 30000.
				timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
				try
				{
					var response = await client.PostAsync(url, content);
					res = RegisterResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch (Exception ex)
				{
					// Failures after the timer has run out are reported only with full logging on;
					// the report includes URL and body.
					if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
						ApiDeliveryWorker.SendError("Ошибка при получении платежной страницы", new[] { $"{ClassName}.RegisterAsync", url, content.ReadAsStringAsync().Result, $"ex: {ex.Message}" });

					return null;
				}
				finally
				{
					timeout.Dispose();
				}

				// Any other second reply, including AuthError again, falls through to null.
				if (res != null && (res.ErrorCode == ErrorCode.Success || res.ErrorCode == ErrorCode.CardBad))
				{
					return res;
				}
			}

			return null;
		}
		/// <summary>
		/// Sends encrypted payment data with the sum and the order, and applies the same accept,
		/// retry and null rules as RegisterAsync.
		/// </summary>
		public static async Task<FinishAuthorizeResponse> FinishAuthorizeAsync(string encryptedPaymentData, decimal sum, OrderRequest orderRequest)
		{
			var token = await ApiDeliveryWorker.GetTokenAsync(true);
			if (UtilShared.IsNull(token))
				return null;

			var url = string.Format("{0}/api/{1}/tinkoff/finishAuthorize", AppConfig.External.ApiUrl, "1");
			// platform is the lowercased AppConstant.PlatformName, so the server always receives
			// lower case.
			var body = JsonConvert.SerializeObject(new { encryptedPaymentData, sum, platform = AppConstant.PlatformName.ToLower(), orderRequest });
			var signature = UtilShared.SignString(UtilShared.ReverseString("SIGNATURE_KEY_PLACEHOLDER"), body);
			var content = new StringContent(body, Encoding.UTF8, "application/json");

			FinishAuthorizeResponse res = null;
			using (var client = new HttpClientCustom(30000))
			{
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				// Only IsCancellationRequested is read, in the catch block, to tell whether 30000
				// ms have passed.
				var timeout = new CancellationTokenSource(30000);
				try
				{
					var response = await client.PostAsync(url, content);
					res = FinishAuthorizeResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch
				{
					// An early failure leads to a retry; a failure after the timer has run out
					// returns null.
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

				// Success and CardBad end the call after the first post; a first reply of Error
				// has already returned null above.
				if (res != null && (res.ErrorCode == ErrorCode.Success || res.ErrorCode == ErrorCode.CardBad))
				{
					return res;
				}

				// A fresh token is requested only for AuthError; if it comes back empty, the
				// method returns null without a second post.
				if (res != null && res.ErrorCode == ErrorCode.AuthError)
				{
					token = await ApiDeliveryWorker.GetTokenAsync(false);
					if (UtilShared.IsNull(token))
						return null;
				}

				// Reuses the same content and Signature header with the possibly new token.
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
				try
				{
					var response = await client.PostAsync(url, content);
					res = FinishAuthorizeResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch (Exception ex)
				{
					// The report names FinishAuthorizeAsync and carries the request body read back
					// from content.
					if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
						ApiDeliveryWorker.SendError("Ошибка при подтверждении платежа ApplePay", new[] { $"{ClassName}.FinishAuthorizeAsync", url, content.ReadAsStringAsync().Result, $"ex: {ex.Message}" });

					return null;
				}
				finally
				{
					timeout.Dispose();
				}

				// Any other second reply leaves the using block and ends in null.
				if (res != null && (res.ErrorCode == ErrorCode.Success || res.ErrorCode == ErrorCode.CardBad))
				{
					return res;
				}
			}

			// Null here means no accepted reply after two posts.
			return null;
		}
		/// <summary>
		/// Unlike RegisterAsync, Error is an accepted reply, while CardBad triggers the second
		/// post. Both the client and the first timer use a fixed 30000.
		/// </summary>
		public static async Task<OrderStatusResponse> OrderStatusAsync(string orderId, string paymentId, bool? isComplete, Guid? terminalId, bool isRecurrent)
		{
			var token = await ApiDeliveryWorker.GetTokenAsync(true);
			if (UtilShared.IsNull(token))
				return null;

			// Unlike register, the query string is empty; order and payment ids travel only in the
			// signed body.
			var url = string.Format("{0}/api/{1}/tinkoff/orderStatus", AppConfig.External.ApiUrl, "1");
			var body = JsonConvert.SerializeObject(new { orderId, paymentId, isComplete, terminalId, isRecurrent });
			var signature = UtilShared.SignString(UtilShared.ReverseString("SIGNATURE_KEY_PLACEHOLDER"), body);
			var content = new StringContent(body, Encoding.UTF8, "application/json");

			OrderStatusResponse res = null;
			// The client is built with a fixed 30000, so no caller-supplied timeout applies to
			// this method.
			using (var client = new HttpClientCustom(30000))
			{
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				var timeout = new CancellationTokenSource(30000);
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

				// Error is returned as an object here, so callers must check ErrorCode rather than
				// rely on null.
				if (res != null && (res.ErrorCode == ErrorCode.Error || res.ErrorCode == ErrorCode.Success))
				{
					return res;
				}
				// After AuthError, the method fetches a token again with false before the second
				// post.
				if (res != null && res.ErrorCode == ErrorCode.AuthError)
				{
					token = await ApiDeliveryWorker.GetTokenAsync(false);
					if (UtilShared.IsNull(token))
						return null;
				}

				// The second post sends the same body and signature under the possibly new bearer
				// token.
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
				try
				{
					var response = await client.PostAsync(url, content);
					res = OrderStatusResponse.Create(await response.Content.ReadAsStringAsync());
				}
				catch (Exception ex)
				{
					// The error report names OrderStatusAsync and includes URL and body.
					if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
						ApiDeliveryWorker.SendError("Ошибка при получении статуса платежа", new[] { $"{ClassName}.OrderStatusAsync", url, content.ReadAsStringAsync().Result, $"ex: {ex.Message}" });

					return null;
				}
				finally
				{
					timeout.Dispose();
				}

				// A second reply of CardBad or AuthError is not accepted and falls through to
				// null.
				if (res != null && (res.ErrorCode == ErrorCode.Error || res.ErrorCode == ErrorCode.Success))
				{
					return res;
				}
			}

			// Null covers a missing token, a late failure and an unaccepted second reply alike.
			return null;
		}
	}
}
