/*
 * Declares the wire types for the bepaid endpoints: numeric status enums and JSON-mapped classes
 * that ApiBepaidWorker fills from response bodies and BepaidHelper reads. Each Create method
 * deserializes a raw body with Json.NET and runs inside the worker's try blocks, so a parse
 * failure surfaces there as a caught exception.
 */
using Newtonsoft.Json;

namespace DeliveryMobile
{
    public static partial class ApiBepaidWorker
    {
        #region Properties

        /// <summary>
        /// The helpers compare these numerically; wherever they test ErrorCode &gt; 0, CardBad and
        /// AuthError count as failure along with Error.
        /// </summary>
        public enum ErrorCode
        {
            Success = 0,
            Error = 1,
            CardBad = 2,
            AuthError = 9999
        }
        public enum ActionCode
        {
            None = 0,
            Error = 1,
            CardNoMoney = 2,
            CardExpiried = 3,
            CardNumberBad = 4
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Timeouts are in seconds, and the helpers multiply them by 1000, so TimeoutRequest 20
        /// becomes 20000 ms and 0 selects their defaults. The URL fields are matched with
        /// string.Contains against each page URL the web view reports.
        /// </summary>
        public class Config
        {
            [JsonProperty(PropertyName = "checkPaymentUrlList")]
            public System.Collections.Generic.List<string> CheckPaymentUrlList { get; set; }
            [JsonProperty(PropertyName = "hiddenUrlList")]
            public System.Collections.Generic.List<string> HiddenUrlList { get; set; }
            [JsonProperty(PropertyName = "returnUrlDM")]
            public string ReturnUrl { get; set; }
            [JsonProperty(PropertyName = "failUrlDM")]
            public string FailUrl { get; set; }
            [JsonProperty(PropertyName = "forwardUrlDM")]
            public string ForwardUrl { get; set; }
            [JsonProperty(PropertyName = "timeoutPaymentFlow")]
            public int TimeoutPaymentFlow { get; set; }
            [JsonProperty(PropertyName = "timeoutRequest")]
            public int TimeoutRequest { get; set; }
        }

        public class RegisterResponse
        {
            /// <summary>
            /// When UtilShared.IsNull accepts the body, null is returned without parsing. A body
            /// with no errorCode leaves ErrorCode at 0, which reads as Success.
            /// </summary>
            public static RegisterResponse Create(string content)
            {
                if (UtilShared.IsNull(content)) return null;

                return JsonConvert.DeserializeObject<RegisterResponse>(content);
            }

            [JsonProperty(PropertyName = "errorCode")]
            public ErrorCode ErrorCode { get; set; }
            [JsonProperty(PropertyName = "errorMessage")]
            public string ErrorMessage { get; set; }
            [JsonProperty(PropertyName = "token")]
            public string Token { get; set; }
            [JsonProperty(PropertyName = "uid")]
            public string Uid { get; set; }
            [JsonProperty(PropertyName = "paymentUrl")]
            public string PaymentUrl { get; set; }
            [JsonProperty(PropertyName = "config")]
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
            /// Required.Always makes Json.NET throw when errorCode is absent, so such a body
            /// reaches the worker's catch instead of reading as Success.
            /// </summary>
            [JsonProperty(PropertyName = "errorCode", Required = Required.Always)]
            public ErrorCode ErrorCode { get; set; }
            [JsonProperty(PropertyName = "errorMessage")]
            public string ErrorMessage { get; set; }
            [JsonProperty(PropertyName = "recurrentToken")]
            public string RecurrentToken { get; set; }
            [JsonProperty(PropertyName = "uid")]
            public string Uid { get; set; }
            [JsonProperty(PropertyName = "pan")]
            public string Pan { get; set; }
            [JsonProperty(PropertyName = "actionCode")]
            public ActionCode ActionCode { get; set; }
        }

        #endregion
    }
}
