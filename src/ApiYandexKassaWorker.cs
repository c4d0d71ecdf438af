/*
 * Sends signed JSON POST requests to the delivery API's yandexKassa endpoints and parses each
 * reply into a response class. Each of the three async methods works the same way. It gets a
 * token, serializes its arguments, signs that exact JSON and posts it once. An auth-error reply
 * fetches a new token before one more attempt with the same body and signature, and some other
 * failures retry with the same token. Every outcome that is not an accepted reply ends in null, so
 * callers read null as "no usable answer".
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DeliveryMobile
{
    public static class ApiYandexKassaWorker
    {
        /// <summary>
        /// Names this class in the method label passed to ApiDeliveryWorker.SendError.
        /// </summary>
        private const string ClassName = "ApiYandexKassaWorker";

        /// <summary>
        /// Values of the server's errorCode field. Callers in the helper test "&gt; Success", so
        /// CardBad and AuthError count as failures there too. AuthError (9999) is the only code
        /// that makes the methods below fetch a new token.
        /// </summary>
        public enum ErrorCode
        {
            Success = 0,
            Error = 1,
            CardBad = 2,
            AuthError = 9999
        }

        /// <summary>
        /// Finer reason code carried by the order status reply.
        /// </summary>
        public enum ActionCode
        {
            None = 0,
            Error = 1,
            CardNoMoney = 2,
            CardExpiried = 3,
            CardNumberBad = 4
        }

        /// <summary>
        /// Payment-flow settings delivered with a register or finish reply. The helper matches web
        /// view URLs against the two lists and the return/fail URLs by substring, and reads
        /// TimeoutPaymentFlow as seconds, with 0 meaning its default.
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

        public class RegisterResponse
        {
            /// <summary>
            /// Content that UtilShared.IsNull flags gives null without parsing. Otherwise Json.NET
            /// deserializes it and throws on malformed JSON, and the try blocks in the request
            /// methods catch that throw.
            /// </summary>
            public static RegisterResponse Create(string content)
            {
                if(UtilShared.IsNull(content))
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<RegisterResponse>(content);
            }

            /// <summary>
            /// Without a Required flag, a reply that lacks errorCode deserializes to the enum
            /// default, Success (0).
            /// </summary>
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

        public class FinishAuthorizeResponse
        {
            public static FinishAuthorizeResponse Create(string content)
            {
                if(UtilShared.IsNull(content))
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
            public static OrderStatusResponse Create(string content)
            {
                if(UtilShared.IsNull(content))
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<OrderStatusResponse>(content);
            }

            /// <summary>
            /// Required.Always makes a status reply without errorCode throw during parsing instead
            /// of silently reading as Success (0).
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
            /// <summary>
            /// As in OrderStatusResponse, a missing errorCode makes deserialization throw rather
            /// than default to Success.
            /// </summary>
            [JsonProperty("errorCode", Required = Required.Always)]
            public ErrorCode ErrorCode { get; set; }

            [JsonProperty("errorMessage")]
            public string ErrorMessage { get; set; }

            public static RefundResponse Create(string content)
            {
                if(UtilShared.IsNull(content))
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<RefundResponse>(content);
            }
        }

        /// <summary>
        /// Returns the register reply only when its code is Success or CardBad. A missing token, an
        /// Error reply on the first try, a failed or unaccepted second try, or a first-try
        /// exception after the timeout source has fired all return null.
        /// </summary>
        public static async Task<RegisterResponse> RegisterAsync(string phone, string email, string rebillId, bool isRecurrent, OrderRequest orderRequest)
        {
            // The first attempt uses the token from GetTokenAsync(true). After an AuthError reply,
            // the retry below asks again with false.
            string token = await ApiDeliveryWorker.GetTokenAsync(true);

            if(UtilShared.IsNull(token))
            {
                return null;
            }

            // The API version path segment is fixed at "1", giving
            // "{ApiUrl}/api/1/yandexKassa/register".
            string url = string.Format("{0}/api/{1}/yandexKassa/register", AppConfig.External.ApiUrl, "1");

            string json = JsonConvert.SerializeObject(new { phone, email, rebillId, isRecurrent, orderRequest });
            // The signature covers the exact JSON string sent as the body. Both are built once and
            // reused unchanged by the retry, so they always match. The key string is reversed
            // before it is passed to SignString.
            string signature = UtilShared.SignString(UtilShared.ReverseString("YOUR_API_SIGNING_KEY"), json);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            RegisterResponse result = null;

            using(var client = new HttpClientCustom(30000))
            {
                client.DefaultRequestHeaders.Add("Signature", signature);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // Source that cancels itself 30000 ms after creation. The catch below reads its
                // state to choose between giving up and retrying.
                var timeout = new CancellationTokenSource(30000);
                try
                {
                    result = RegisterResponse.Create(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
                }
                catch
                {
                    // If the exception is caught before the source fires, result stays null. That
                    // skips the token refresh below, so the request is retried once with the same
                    // token. Once the source has fired, the method gives up without retrying.
                    if(!timeout.IsCancellationRequested)
                    {
                        result = null;
                    }
                    else
                    {
                        return null;
                    }
                }
                finally
                {
                    timeout.Dispose();
                }

                // First reply: Error ends the call with null and no retry, while Success and
                // CardBad are returned as they are. AuthError, or any other code, falls through to
                // the retry path.
                if(result != null)
                {
                    if(result.ErrorCode == ErrorCode.Error)
                    {
                        return null;
                    }
                    else if(result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad)
                    {
                        return result;
                    }
                }

                // Only AuthError fetches a fresh token. Example: errorCode 9999 leads to
                // GetTokenAsync(false); if that returns a non-null token, the header is replaced
                // and the request is posted again, and if it returns null the call ends with null.
                bool needGetToken = result != null && result.ErrorCode == ErrorCode.AuthError;
                if(needGetToken)
                {
                    token = await ApiDeliveryWorker.GetTokenAsync(false);
                    needGetToken = UtilShared.IsNull(token);
                }

                if(needGetToken)
                {
                    return null;
                }

                // Replaces the Authorization header on the shared client so the second POST
                // carries the refreshed token. On the same-token retry path it simply sets the
                // same value again.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // The second attempt's source uses the configured
                // AppSettings.Delivery.RequestTimeout instead of the fixed 30000 ms.
                timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    result = RegisterResponse.Create(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
                }
                catch(Exception ex)
                {
                    // Failures are reported with the URL and request body, except when the source
                    // has already fired. In that case they are reported only if full logging is
                    // enabled. Either way the call ends with null.
                    if(!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                    {
                        ApiDeliveryWorker.SendError("Ошибка при получении платежной страницы",
                            string.Format("{0}.RegisterAsync", ClassName),
                            url,
                            content.ReadAsStringAsync().Result,
                            string.Format("ex: {0}", ex.Message)
                        );
                    }

                    return null;
                }
                finally
                {
                    timeout.Dispose();
                }

                // There is no third attempt. Success or CardBad is returned, and any other code,
                // including a second AuthError, leads to null.
                if(result != null)
                {
                    if(result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same two-attempt flow as RegisterAsync, with the same acceptance rules, against the
        /// finishAuthorize endpoint. The body carries the encrypted payment data, the sum, the
        /// platform name and the order.
        /// </summary>
        public static async Task<FinishAuthorizeResponse> FinishAuthorizeAsync(string encryptedPaymentData, decimal sum, OrderRequest orderRequest)
        {
            string token = await ApiDeliveryWorker.GetTokenAsync(true);

            if(UtilShared.IsNull(token))
            {
                return null;
            }

            string url = string.Format("{0}/api/{1}/yandexKassa/finishAuthorize", AppConfig.External.ApiUrl, "1");

            // The platform name is lowercased before serialization, so the server receives the
            // AppConstant value in lower case.
            string json = JsonConvert.SerializeObject(new { encryptedPaymentData, sum, platform = AppConstant.PlatformName.ToLower(), orderRequest });
            string signature = UtilShared.SignString(UtilShared.ReverseString("YOUR_API_SIGNING_KEY"), json);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            FinishAuthorizeResponse result = null;

            using(var client = new HttpClientCustom(30000))
            {
                client.DefaultRequestHeaders.Add("Signature", signature);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var timeout = new CancellationTokenSource(30000);
                try
                {
                    result = FinishAuthorizeResponse.Create(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
                }
                catch
                {
                    if(!timeout.IsCancellationRequested)
                    {
                        result = null;
                    }
                    else
                    {
                        return null;
                    }
                }
                finally
                {
                    timeout.Dispose();
                }

                // Same classification as in RegisterAsync: Error stops at once, and Success or
                // CardBad is returned.
                if(result != null)
                {
                    if(result.ErrorCode == ErrorCode.Error)
                    {
                        return null;
                    }
                    else if(result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad)
                    {
                        return result;
                    }
                }

                bool needGetToken = result != null && result.ErrorCode == ErrorCode.AuthError;
                if(needGetToken)
                {
                    token = await ApiDeliveryWorker.GetTokenAsync(false);
                    needGetToken = UtilShared.IsNull(token);
                }

                if(needGetToken)
                {
                    return null;
                }

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    result = FinishAuthorizeResponse.Create(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
                }
                catch(Exception ex)
                {
                    if(!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                    {
                        ApiDeliveryWorker.SendError("Ошибка при подтверждении платежа ApplePay/GooglePay",
                            string.Format("{0}.FinishAuthorizeAsync", ClassName),
                            url,
                            content.ReadAsStringAsync().Result,
                            string.Format("ex: {0}", ex.Message)
                        );
                    }

                    return null;
                }
                finally
                {
                    timeout.Dispose();
                }

                if(result != null)
                {
                    if(result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same two-attempt flow against the orderStatus endpoint, with different acceptance rules.
        /// Error is returned as a result instead of null, so the caller can see a declined status,
        /// and CardBad is not accepted. A null isComplete or terminalId is serialized as JSON null.
        /// </summary>
        public static async Task<OrderStatusResponse> OrderStatusAsync(string orderId, string paymentId, bool? isComplete, Guid? terminalId, bool isRecurrent)
        {
            string token = await ApiDeliveryWorker.GetTokenAsync(true);

            if(UtilShared.IsNull(token))
            {
                return null;
            }

            string url = string.Format("{0}/api/{1}/yandexKassa/orderStatus", AppConfig.External.ApiUrl, "1");

            string json = JsonConvert.SerializeObject(new { orderId, paymentId, isComplete, terminalId, isRecurrent });
            string signature = UtilShared.SignString(UtilShared.ReverseString("YOUR_API_SIGNING_KEY"), json);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            OrderStatusResponse result = null;

            using(var client = new HttpClientCustom(30000))
            {
                client.DefaultRequestHeaders.Add("Signature", signature);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var timeout = new CancellationTokenSource(30000);
                try
                {
                    result = OrderStatusResponse.Create(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
                }
                catch
                {
                    if(!timeout.IsCancellationRequested)
                    {
                        result = null;
                    }
                    else
                    {
                        return null;
                    }
                }
                finally
                {
                    timeout.Dispose();
                }

                if(result != null)
                {
                    // Unlike the other two methods, an Error reply is handed back to the caller
                    // rather than turned into null. AuthError still leads to the token refresh
                    // below.
                    if(result.ErrorCode == ErrorCode.Error || result.ErrorCode == ErrorCode.Success)
                    {
                        return result;
                    }
                }

                bool needGetToken = result != null && result.ErrorCode == ErrorCode.AuthError;
                if(needGetToken)
                {
                    token = await ApiDeliveryWorker.GetTokenAsync(false);
                    needGetToken = UtilShared.IsNull(token);
                }

                if(needGetToken)
                {
                    return null;
                }

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    result = OrderStatusResponse.Create(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
                }
                catch(Exception ex)
                {
                    if(!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                    {
                        ApiDeliveryWorker.SendError("Ошибка при получении статуса платежа",
                            string.Format("{0}.OrderStatusAsync", ClassName),
                            url,
                            content.ReadAsStringAsync().Result,
                            string.Format("ex: {0}", ex.Message)
                        );
                    }

                    return null;
                }
                finally
                {
                    timeout.Dispose();
                }

                if(result != null)
                {
                    // A second reply of Success or Error is returned, and any other code gives
                    // null.
                    if(result.ErrorCode == ErrorCode.Error || result.ErrorCode == ErrorCode.Success)
                    {
                        return result;
                    }
                }
            }

            return null;
        }
    }
}
