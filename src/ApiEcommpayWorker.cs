/*
 * Sends signed JSON requests to the server's payment endpoints for registering a card payment,
 * confirming an encrypted wallet payment and querying a payment's status, and defines the reply
 * shapes those endpoints return. All three request methods follow the same sequence: get a bearer
 * token, serialize the body once, sign that exact string, then post up to twice on one client.
 * Whether a second attempt is made depends on the first reply: a final error code stops at once,
 * success is returned at once, an auth error fetches a new token before retrying, and a failed or
 * unreadable reply retries with the same token. The nested Config, ErrorCode and response classes
 * are what EcommpayHelper reads to drive the payment page.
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
    public static class ApiEcommpayWorker
    {
        /// <summary>
        /// Prefix for the method name placed in error reports sent through
        /// ApiDeliveryWorker.SendError.
        /// </summary>
        private const string ClassName = "ApiEcommpayWorker";

        /// <summary>
        /// Returns the parsed reply only when its code is Success or CardBad. In every other case
        /// it returns null, including when no token can be obtained, when the reply code is Error,
        /// or when the second attempt fails.
        /// </summary>
        public static async Task<RegisterResponse> RegisterAsync(string phone, string email, string recurringId, bool isRecurrent, OrderRequest orderRequest)
        {
            // The first token is requested with argument true. After an AuthError reply a new one
            // is fetched with false before the retry.
            string token = await ApiDeliveryWorker.GetTokenAsync(true);
            if (UtilShared.IsNull(token))
                return null;

            // The API version segment is fixed at "1" for all three endpoints.
            string url = string.Format("{0}/api/{1}/ecommpay/register", AppConfig.External.ApiUrl, "1");
            string content = JsonConvert.SerializeObject(new { phone, email, recurringId, isRecurrent, orderRequest });
            // The signature covers the exact JSON string placed in postData, so the body must not
            // be rebuilt between signing and sending. The key is the constant string passed
            // through UtilShared.ReverseString.
            string signature = UtilShared.SignString(UtilShared.ReverseString("SIGN_SALT_PLACEHOLDER"), content);
            // One StringContent instance is posted in both attempts and read again for the error
            // report.
            var postData = new StringContent(content, Encoding.UTF8, "application/json");

            RegisterResponse response = null;
            using (var client = new HttpClientCustom(30000))
            {
                // Added once to the client's default headers, so the same signature goes with the
                // retry, which is valid because the body does not change.
                client.DefaultRequestHeaders.Add("Signature", signature);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var timeoutRequest = new CancellationTokenSource(30000);
                try
                {
                    var responseData = await client.PostAsync(url, postData);
                    response = RegisterResponse.Create(await responseData.Content.ReadAsStringAsync());
                }
                catch
                {
                    // If the 30-second source has already fired by the time any exception is
                    // caught, the method gives up without retrying or logging. Any other exception
                    // leaves response null, which falls through to the retry below.
                    if (timeoutRequest.IsCancellationRequested)
                        return null;

                    response = null;
                }
                finally
                {
                    timeoutRequest.Dispose();
                }
                // Decision after the first attempt: Error returns null, Success or CardBad returns
                // the reply, AuthError refreshes the token, and a null reply or any other code
                // retries with the current token.
                if (response != null && response.ErrorCode == ErrorCode.Error)
                    return null;
                if (response != null && (response.ErrorCode == ErrorCode.Success || response.ErrorCode == ErrorCode.CardBad))
                    return response;
                if (response != null && response.ErrorCode == ErrorCode.AuthError)
                    token = await ApiDeliveryWorker.GetTokenAsync(false);
                if (UtilShared.IsNull(token))
                    return null;

                // Overwrites the Authorization header so the retry carries the refreshed token, or
                // the unchanged one when no refresh happened.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // The second attempt's timeout comes from app settings rather than the fixed 30000
                // ms used by the first.
                timeoutRequest = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    var responseData = await client.PostAsync(url, postData);
                    response = RegisterResponse.Create(await responseData.Content.ReadAsStringAsync());
                }
                catch (System.Exception ex)
                {
                    // A failure is reported unless the retry's timeout had already fired. With
                    // full logging enabled, timeouts are reported too.
                    if (!timeoutRequest.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                    {
                        ApiDeliveryWorker.SendError("Ошибка при получении платежной страницы", new string[]
                        {
                            string.Format("{0}.RegisterAsync", ClassName),
                            url,
                            postData.ReadAsStringAsync().Result,
                            string.Format("ex: {0}", ex.Message)
                        });
                    }
                    return null;
                }
                finally
                {
                    timeoutRequest.Dispose();
                }

                // Only Success or CardBad from the second reply is returned. Error, AuthError or a
                // null reply fall through to the final null.
                if (response != null && (response.ErrorCode == ErrorCode.Success || response.ErrorCode == ErrorCode.CardBad))
                    return response;
            }

            return null;
        }

        /// <summary>
        /// Follows the same two-attempt flow as RegisterAsync against the finishAuthorize endpoint.
        /// It returns the reply only for Success or CardBad.
        /// </summary>
        public static async Task<FinishAuthorizeResponse> FinishAuthorizeAsync(string encryptedPaymentData, decimal sum, OrderRequest orderRequest)
        {
            string token = await ApiDeliveryWorker.GetTokenAsync(true);
            if (UtilShared.IsNull(token))
                return null;

            string url = string.Format("{0}/api/{1}/ecommpay/finishAuthorize", AppConfig.External.ApiUrl, "1");
            // The body carries the encrypted payment data, the sum, the order and the app's
            // platform name in lower case.
            string content = JsonConvert.SerializeObject(new { encryptedPaymentData, sum, platform = AppConstant.PlatformName.ToLower(), orderRequest });
            string signature = UtilShared.SignString(UtilShared.ReverseString("SIGN_SALT_PLACEHOLDER"), content);
            var postData = new StringContent(content, Encoding.UTF8, "application/json");

            FinishAuthorizeResponse response = null;
            using (var client = new HttpClientCustom(30000))
            {
                client.DefaultRequestHeaders.Add("Signature", signature);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var timeoutRequest = new CancellationTokenSource(30000);
                try
                {
                    var responseData = await client.PostAsync(url, postData);
                    response = FinishAuthorizeResponse.Create(await responseData.Content.ReadAsStringAsync());
                }
                catch
                {
                    if (timeoutRequest.IsCancellationRequested)
                        return null;

                    response = null;
                }
                finally
                {
                    timeoutRequest.Dispose();
                }
                if (response != null && response.ErrorCode == ErrorCode.Error)
                    return null;
                if (response != null && (response.ErrorCode == ErrorCode.Success || response.ErrorCode == ErrorCode.CardBad))
                    return response;
                if (response != null && response.ErrorCode == ErrorCode.AuthError)
                    token = await ApiDeliveryWorker.GetTokenAsync(false);
                if (UtilShared.IsNull(token))
                    return null;

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                timeoutRequest = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    var responseData = await client.PostAsync(url, postData);
                    response = FinishAuthorizeResponse.Create(await responseData.Content.ReadAsStringAsync());
                }
                catch (System.Exception ex)
                {
                    if (!timeoutRequest.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                    {
                        ApiDeliveryWorker.SendError("Ошибка при подтверждении платежа ApplePay/GooglePay", new string[]
                        {
                            string.Format("{0}.FinishAuthorizeAsync", ClassName),
                            url,
                            postData.ReadAsStringAsync().Result,
                            string.Format("ex: {0}", ex.Message)
                        });
                    }
                    return null;
                }
                finally
                {
                    timeoutRequest.Dispose();
                }

                if (response != null && (response.ErrorCode == ErrorCode.Success || response.ErrorCode == ErrorCode.CardBad))
                    return response;
            }

            return null;
        }

        /// <summary>
        /// Follows the same two-attempt flow against the orderStatus endpoint, but here an Error
        /// reply is a final answer that is returned to the caller rather than turned into null.
        /// CardBad is not accepted at either step, so it leads to a retry after the first attempt
        /// and to null after the second.
        /// </summary>
        public static async Task<OrderStatusResponse> OrderStatusAsync(string paymentId, bool? isComplete, Guid? terminalId, bool isRecurrent)
        {
            string token = await ApiDeliveryWorker.GetTokenAsync(true);
            if (UtilShared.IsNull(token))
                return null;

            string url = string.Format("{0}/api/{1}/ecommpay/orderStatus", AppConfig.External.ApiUrl, "1");
            string content = JsonConvert.SerializeObject(new { paymentId, isComplete, terminalId, isRecurrent });
            string signature = UtilShared.SignString(UtilShared.ReverseString("SIGN_SALT_PLACEHOLDER"), content);
            var postData = new StringContent(content, Encoding.UTF8, "application/json");

            OrderStatusResponse response = null;
            using (var client = new HttpClientCustom(30000))
            {
                client.DefaultRequestHeaders.Add("Signature", signature);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var timeoutRequest = new CancellationTokenSource(30000);
                try
                {
                    var responseData = await client.PostAsync(url, postData);
                    response = OrderStatusResponse.Create(await responseData.Content.ReadAsStringAsync());
                }
                catch
                {
                    if (timeoutRequest.IsCancellationRequested)
                        return null;

                    response = null;
                }
                finally
                {
                    timeoutRequest.Dispose();
                }
                // Error and Success both end the exchange with the reply returned. AuthError
                // refreshes the token, and anything else retries with the current token.
                if (response != null && (response.ErrorCode == ErrorCode.Error || response.ErrorCode == ErrorCode.Success))
                    return response;
                if (response != null && response.ErrorCode == ErrorCode.AuthError)
                    token = await ApiDeliveryWorker.GetTokenAsync(false);
                if (UtilShared.IsNull(token))
                    return null;

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                timeoutRequest = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    var responseData = await client.PostAsync(url, postData);
                    response = OrderStatusResponse.Create(await responseData.Content.ReadAsStringAsync());
                }
                catch (System.Exception ex)
                {
                    if (!timeoutRequest.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                    {
                        ApiDeliveryWorker.SendError("Ошибка при получении статуса платежа", new string[]
                        {
                            string.Format("{0}.OrderStatusAsync", ClassName),
                            url,
                            postData.ReadAsStringAsync().Result,
                            string.Format("ex: {0}", ex.Message)
                        });
                    }
                    return null;
                }
                finally
                {
                    timeoutRequest.Dispose();
                }

                if (response != null && (response.ErrorCode == ErrorCode.Error || response.ErrorCode == ErrorCode.Success))
                    return response;
            }

            return null;
        }

        /// <summary>
        /// Page-flow settings delivered with the register reply. EcommpayHelper matches loaded page
        /// URLs against these lists and the return and fail URLs, and uses TimeoutPaymentFlow as a
        /// number of seconds, where 0 selects its 300-second default.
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
        /// Callers test failure with "&gt; Success", so Error, CardBad and AuthError all count as
        /// failures there.
        /// </summary>
        public enum ErrorCode
        {
            Success = 0,
            Error = 1,
            CardBad = 2,
            AuthError = 9999
        }

        /// <summary>
        /// A missing errorCode here deserializes to the default 0, which is Success, because the
        /// property is not marked as required.
        /// </summary>
        public class RegisterResponse
        {
            /// <summary>
            /// Returns null for empty content. Malformed JSON throws, and that exception lands in
            /// the caller's catch block.
            /// </summary>
            public static RegisterResponse Create(string content)
            {
                if (UtilShared.IsNull(content))
                    return null;

                return JsonConvert.DeserializeObject<RegisterResponse>(content);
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

        /// <summary>
        /// Reply shape of the finishAuthorize endpoint. EcommpayHelper requires a non-empty
        /// PaymentId in it before reporting completion.
        /// </summary>
        public class FinishAuthorizeResponse
        {
            public static FinishAuthorizeResponse Create(string content)
            {
                if (UtilShared.IsNull(content))
                    return null;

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

        /// <summary>
        /// Card failure detail carried in the order status reply as a numeric value.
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
        /// Reply shape of the orderStatus endpoint. RecurringId and Pan are stored as the last used
        /// card when both are present.
        /// </summary>
        public class OrderStatusResponse
        {
            public static OrderStatusResponse Create(string content)
            {
                if (UtilShared.IsNull(content))
                    return null;

                return JsonConvert.DeserializeObject<OrderStatusResponse>(content);
            }

            /// <summary>
            /// Required.Always makes deserialization throw when errorCode is absent. Inside the
            /// request methods that exception is handled like a failed request.
            /// </summary>
            [JsonProperty("errorCode", Required = Required.Always)]
            public ErrorCode ErrorCode { get; set; }

            [JsonProperty("errorMessage")]
            public string ErrorMessage { get; set; }

            [JsonProperty("recurringId")]
            public string RecurringId { get; set; }

            [JsonProperty("pan")]
            public string Pan { get; set; }

            [JsonProperty("actionCode")]
            public ActionCode ActionCode { get; set; }
        }

        /// <summary>
        /// Refund reply with the same required errorCode rule as OrderStatusResponse.
        /// </summary>
        public class RefundResponse
        {
            [JsonProperty("errorCode", Required = Required.Always)]
            public ErrorCode ErrorCode { get; set; }

            [JsonProperty("errorMessage")]
            public string ErrorMessage { get; set; }

            /// <summary>
            /// Returns null for empty content. Otherwise it deserializes, and throws if errorCode
            /// is missing.
            /// </summary>
            public static RefundResponse Create(string content)
            {
                if (UtilShared.IsNull(content))
                    return null;

                return JsonConvert.DeserializeObject<RefundResponse>(content);
            }
        }
    }
}
