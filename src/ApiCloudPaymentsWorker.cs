/*
 * Defines the models that the request methods deserialize from the API's JSON, plus the numeric
 * error and action codes those models carry. Each response type has a static Create that returns
 * null for missing content and otherwise runs a Json.NET deserialization. Register and
 * FinishAuthorize replies can include a Config, which the helper keeps to guide the web view flow.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeliveryMobile
{
	public static partial class ApiCloudPaymentsWorker
	{
		#region Models

		/// <summary>
		/// Callers test with greater than Success, so every nonzero value, including AuthError
		/// 9999, counts as a failure.
		/// </summary>
		public enum ErrorCode
		{
			Success = 0,
			Error = 1,
			CardBad = 2,
			AuthError = 9999,
		}
		public enum ActionCode
		{
			None = 0,
			Error = 1,
			CardNoMoney = 2,
			CardExpiried = 3,
			CardNumberBad = 4,
		}

		/// <summary>
		/// Arrives with the register reply, and CloudPaymentsHelper uses it for URL matching and
		/// the payment timeout.
		/// </summary>
		public class Config
		{
			/// <summary>
			/// Substrings: a started page whose URL contains any of them marks the payment as
			/// needing a status query.
			/// </summary>
			[JsonProperty("checkPaymentUrlList")]
			public List<string> CheckPaymentUrlList { get; set; }

			/// <summary>
			/// Substrings of finished page URLs for which the web view stays hidden.
			/// </summary>
			[JsonProperty("hiddenUrlList")]
			public List<string> HiddenUrlList { get; set; }

			[JsonProperty("returnUrlDM")]
			public string ReturnUrl { get; set; }

			[JsonProperty("failUrlDM")]
			public string FailUrl { get; set; }

			/// <summary>
			/// In seconds; zero makes the helper fall back to 300 seconds.
			/// </summary>
			[JsonProperty("timeoutPaymentFlow")]
			public int TimeoutPaymentFlow { get; set; }
		}

		public class RegisterResponse
		{
			/// <summary>
			/// Метод создания объекта из Json-строки
			/// </summary>
			public static RegisterResponse Create(string content)
			{
				if (UtilShared.IsNull(content)) return null;
				// Invalid JSON throws from DeserializeObject; in the request methods, this happens
				// inside their try blocks.
				return JsonConvert.DeserializeObject<RegisterResponse>(content);
			}

			[JsonProperty("errorCode")]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }

			[JsonProperty("invoiceId")]
			public string InvoiceId { get; set; }

			[JsonProperty("formUrl")]
			public string FormUrl { get; set; }

			[JsonProperty("postData")]
			public string PostData { get; set; }

			[JsonProperty("config")]
			public Config Config { get; set; }
		}

		public class FinishAuthorizeResponse
		{
			public static FinishAuthorizeResponse Create(string content)
			{
				if (UtilShared.IsNull(content)) return null;
				return JsonConvert.DeserializeObject<FinishAuthorizeResponse>(content);
			}

			[JsonProperty("errorCode")]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }

			[JsonProperty("invoiceId")]
			public string InvoiceId { get; set; }

			[JsonProperty("paymentUrl")]
			public string PaymentUrl { get; set; }

			[JsonProperty("config")]
			public Config Config { get; set; }
		}

		public class OrderStatusResponse
		{
			public static OrderStatusResponse Create(string content)
			{
				if (UtilShared.IsNull(content)) return null;
				return JsonConvert.DeserializeObject<OrderStatusResponse>(content);
			}

			/// <summary>
			/// Required.Always makes deserialization throw when errorCode is missing, so such a
			/// reply becomes an exception instead of a default 0, which is Success.
			/// </summary>
			[JsonProperty("errorCode", Required = Required.Always)]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }

			[JsonProperty("transactionId")]
			public string TransactionId { get; set; }

			[JsonProperty("actionCode")]
			public ActionCode ActionCode { get; set; }
		}

		public class RefundResponse
		{
			[JsonProperty("errorCode", Required = Required.Always)]
			public ErrorCode ErrorCode { get; set; }

			[JsonProperty("errorMessage")]
			public string ErrorMessage { get; set; }

			/// <summary>
			/// Метод создания объекта из Json-строки
			/// </summary>
			public static RefundResponse Create(string content)
			{
				if (UtilShared.IsNull(content)) return null;
				return JsonConvert.DeserializeObject<RefundResponse>(content);
			}
		}
		#endregion
	}
}
