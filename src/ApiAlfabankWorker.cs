/*
 * Calls the delivery backend's Alfabank endpoints to register a payment and query its status,
 * turning the JSON replies into the nested response classes. Each call fetches a bearer token from
 * ApiDeliveryWorker, signs the JSON body and posts it at most twice through one HttpClientCustom.
 * A first reply with an accepted error code returns at once. Any other outcome leads to a second
 * post, with the token refreshed beforehand only when the reply was AuthError. Failures on the
 * second post are reported through ApiDeliveryWorker.SendError, and when neither post yields an
 * accepted code the methods return null.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeliveryMobile
{
	public static class ApiAlfabankWorker
	{
		#region fields

		private const string ClassName = "ApiAlfabankWorker";
		/// <summary>
		/// Never sent as is: the methods reverse it with UtilShared.ReverseString and use the
		/// result as the key that signs each request body.
		/// </summary>
		private const string PublicToken = "PUBLIC_TOKEN_PLACEHOLDER";

		#endregion

		#region Serialization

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
		/// Reply to the register call. Because errorCode has no Required flag here, a reply without
		/// it deserializes with ErrorCode 0, which RegisterAsync treats as Success.
		/// </summary>
		public class RegistryResponse
		{
			[JsonProperty("errorCode")]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }

			[JsonProperty("orderId")]
			public string OrderId { get; set; }

			[JsonProperty("formUrl")]
			public string FormUrl { get; set; }

			[JsonProperty("config")]
			public Config Config { get; set; }

			/// <summary>
			/// Returns null when UtilShared.IsNull reports the content empty. Malformed JSON makes
			/// JsonConvert throw, and because Create runs inside the worker's try block, that
			/// counts as a failed attempt.
			/// </summary>
			public static RegistryResponse Create(string content)
			{
				if (UtilShared.IsNull(content))
					return null;

				return JsonConvert.DeserializeObject<RegistryResponse>(content);
			}
		}

		public class OrderStatusResponse
		{
			/// <summary>
			/// Required.Always makes deserialization throw when errorCode is missing, so
			/// OrderStatusAsync handles such a reply like a network failure.
			/// </summary>
			[JsonProperty("errorCode", Required = Required.Always)]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }

			[JsonProperty("actionCode")]
			public ActionCode ActionCode { get; set; }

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

			public static RefundResponse Create(string content)
			{
				if (UtilShared.IsNull(content))
					return null;

				return JsonConvert.DeserializeObject<RefundResponse>(content);
			}
		}

		#endregion

		#region enums

		public enum ErrorCode
		{
			Success = 0,
			Error = 1,
			CardBad = 2, // Банковская карта отклонена (при регистрации заказа, для вызова формы ввода банковской карты)
			AuthError = 9999 // не верный токен (повторить)
		}

		public enum ActionCode
		{
			None = 0,
			Error = 1,
			CardNoMoney = 2, // Не хватает средств на карте
			CardExpiried = 3, // срок действия карты истек
			CardNumberBad = 4, // Не верно указан PAN (номер карты)
		}

		#endregion


		#region methods

		/// <summary>
		/// Registers a payment for orderNumber and amount. Success and CardBad both return the
		/// reply. Error on the first post returns null at once, with no second attempt.
		/// </summary>
		public static async Task<RegistryResponse> RegisterAsync(string orderNumber, decimal amount)
		{
			string token = await ApiDeliveryWorker.GetTokenAsync(true);
			if (UtilShared.IsNull(token))
				return null;

			string url = $"{AppConfig.External.ApiUrl}/api/1/alfabank/register";
			string requestbody = JsonConvert.SerializeObject(new { orderNumber = orderNumber, amount = amount });
			// The body and signature are computed once and reused for the retry, so both posts
			// send the same body under the same Signature header.
			string signature = UtilShared.SignString(UtilShared.ReverseString(PublicToken), requestbody);

			StringContent content = new StringContent(requestbody, Encoding.UTF8, "application/json");
			RegistryResponse response = null;
			using (HttpClientCustom client = new HttpClientCustom(30000))
			{
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				// Only read after a failure: if 30 seconds have elapsed by the time the catch
				// runs, the method gives up with null instead of retrying.
				CancellationTokenSource timeout = new CancellationTokenSource(30000);
				try
				{
					HttpResponseMessage httpResponseMessage = await client.PostAsync(url, content);
					response = RegistryResponse.Create(await httpResponseMessage.Content.ReadAsStringAsync());
				}
				catch
				{
					if (timeout.IsCancellationRequested)
						return null;
					response = null;
				}
				finally
				{
					timeout.Dispose();
				}

				// An unparsable or empty reply, an exception raised before 30 seconds, or any code
				// other than these three falls through to the second post.
				if (response != null)
				{
					if (response.ErrorCode == ErrorCode.Error) // error
						return null;
					if (response.ErrorCode == ErrorCode.Success || response.ErrorCode == ErrorCode.CardBad) // success, card bad
						return response;
				}

				// Only an AuthError reply fetches a new token with GetTokenAsync(false). Otherwise
				// the retry reuses the first token, which the next line sets again unchanged.
				if (response != null && response.ErrorCode == ErrorCode.AuthError)
				{
					token = await ApiDeliveryWorker.GetTokenAsync(false);
					if (UtilShared.IsNull(token))
						return null;
				}
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				// The second post is timed against AppSettings.Delivery.RequestTimeout instead of
				// the fixed 30000 ms.
				timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
				try
				{
					HttpResponseMessage httpResponseMessage = await client.PostAsync(url, content);
					response = RegistryResponse.Create(await httpResponseMessage.Content.ReadAsStringAsync());
				}
				catch (Exception ex)
				{
					// A failure after that timeout has elapsed is logged only when
					// LoggingFullEnable is set. Any earlier failure is always logged, together
					// with the request body read back from content.
					if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
						ApiDeliveryWorker.SendError("Ошибка при регистрации платежа", $"{ClassName}.RegisterAsync", url, content.ReadAsStringAsync().Result, $"ex: {ex.Message}");
					response = null;
				}
				finally
				{
					timeout.Dispose();
				}

				// Unlike the first attempt, Error here ends in null, as do AuthError and any other
				// code.
				if (response != null)
				{
					if (response.ErrorCode == ErrorCode.Success || response.ErrorCode == ErrorCode.CardBad) // success, card bad
						return response;
				}
			}

			return null;
		}

		/// <summary>
		/// Queries the status of orderId, passing isComplete through unchanged, so null serializes
		/// as JSON null. Success and Error both return the reply, so callers must read ErrorCode
		/// and ActionCode themselves. CardBad and AuthError lead to the retry.
		/// </summary>
		public static async Task<OrderStatusResponse> OrderStatusAsync(string orderId, bool? isComplete)
		{
			string token = await ApiDeliveryWorker.GetTokenAsync(true);
			if (UtilShared.IsNull(token))
				return null;

			string url = $"{AppConfig.External.ApiUrl}/api/1/alfabank/orderStatus";
			string requestbody = JsonConvert.SerializeObject(new { orderId = orderId, isComplete = isComplete });
			string signature = UtilShared.SignString(UtilShared.ReverseString(PublicToken), requestbody);

			StringContent content = new StringContent(requestbody, Encoding.UTF8, "application/json");
			OrderStatusResponse response = null;
			using (HttpClientCustom client = new HttpClientCustom(30000))
			{
				client.DefaultRequestHeaders.Add("Signature", signature);
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				// Same rule as in RegisterAsync: a failure seen after 30 seconds ends the call
				// with null.
				CancellationTokenSource timeout = new CancellationTokenSource(30000);
				try
				{
					HttpResponseMessage httpResponseMessage = await client.PostAsync(url, content);
					response = OrderStatusResponse.Create(await httpResponseMessage.Content.ReadAsStringAsync());
				}
				catch
				{
					if (timeout.IsCancellationRequested)
						return null;
					response = null;
				}
				finally
				{
					timeout.Dispose();
				}

				if (response != null)
				{
					if (response.ErrorCode == ErrorCode.Success || response.ErrorCode == ErrorCode.Error) // success, error
						return response;
				}

				// An AuthError reply refreshes the token before the second post. A null reply
				// retries with the same token.
				if (response != null && response.ErrorCode == ErrorCode.AuthError)
				{
					token = await ApiDeliveryWorker.GetTokenAsync(false);
					if (UtilShared.IsNull(token))
						return null;
				}
				client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

				timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
				try
				{
					HttpResponseMessage httpResponseMessage = await client.PostAsync(url, content);
					response = OrderStatusResponse.Create(await httpResponseMessage.Content.ReadAsStringAsync());
				}
				catch (Exception ex)
				{
					if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
						ApiDeliveryWorker.SendError("Ошибка при получении статуса платежа", $"{ClassName}.OrderStatusAsync", url, content.ReadAsStringAsync().Result, $"ex: {ex.Message}");
					response = null;
				}
				finally
				{
					timeout.Dispose();
				}

				if (response != null)
				{
					// CardBad, AuthError or a failed second post all return null.
					if (response.ErrorCode == ErrorCode.Success || response.ErrorCode == ErrorCode.Error) // success, error
						return response;
				}
			}

			return null;
		}

		#endregion
	}
}
