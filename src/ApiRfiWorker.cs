/*
 * Calls the payment backend's register and order-status endpoints over HTTP and maps the JSON
 * replies onto typed response classes. Each call gets a bearer token from ApiDeliveryWorker,
 * serializes its arguments once, signs that exact body and POSTs it. A reply of Error or Success
 * ends the call. An AuthError reply, or no usable reply, leads to one more POST, with a fresh
 * token first in the AuthError case. RegisterAsync returns the register reply, which also carries
 * the settings later used to follow the payment web page, and OrderStatusAsync reduces the status
 * reply to true, false or null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DeliveryMobile
{
    public static class ApiRfiWorker
    {
        private const string ClassName = "ApiRfiWorker";

        #region Data

        /// <summary>
        /// Members map the numeric errorCode sent by the server. RfiHelper relies on their order:
        /// it treats every value above Success as a failure.
        /// </summary>
        public enum ErrorCode
        {
            Success = 0,

            Error = 1,

            CardBad = 2,

            AuthError = 9999
        }

        /// <summary>
        /// Settings returned with a successful registration that steer page tracking. The URL lists
        /// and the return and fail URLs are matched by substring against page URLs, and
        /// TimeoutPaymentFlow is in seconds, with 0 meaning 300.
        /// </summary>
        public class Config
        {
            [JsonProperty(PropertyName = "checkPaymentUrlList")]
            public List<string> CheckPaymentUrlList { get; set; }

            [JsonProperty(PropertyName = "hiddenUrlList")]
            public List<string> HiddenUrlList { get; set; }

            [JsonProperty(PropertyName = "returnUrlDM")]
            public string ReturnUrl { get; set; }

            [JsonProperty(PropertyName = "failUrlDM")]
            public string FailUrl { get; set; }

            [JsonProperty(PropertyName = "timeoutPaymentFlow")]
            public int TimeoutPaymentFlow { get; set; }
        }

        public class RegistryResponse
        {
            /// <summary>
            /// Returns null when content.IsNull() holds. Because errorCode is Required.Always, a
            /// body without it makes Json.NET throw JsonSerializationException, and the callers'
            /// catch blocks treat that like a failed request.
            /// </summary>
            public static RegistryResponse Create(string content)
            {
                if (content.IsNull())
                    return null;
                return JsonConvert.DeserializeObject<RegistryResponse>(content);
            }

            [JsonProperty(Required = Required.Always, PropertyName = "errorCode")]
            public ErrorCode ErrorCode { get; set; }

            [JsonProperty(PropertyName = "errorMessage")]
            public string ErrorMessage { get; set; }

            [JsonProperty(PropertyName = "ACSUrl")]
            public string AcsUrl { get; set; }

            [JsonProperty(PropertyName = "MD")]
            public string Md { get; set; }

            [JsonProperty(PropertyName = "PaReq")]
            public string PaReq { get; set; }

            [JsonProperty(PropertyName = "TermUrl")]
            public string TermUrl { get; set; }

            [JsonProperty(PropertyName = "tid")]
            public string Tid { get; set; }

            [JsonProperty(PropertyName = "config")]
            public Config Config { get; set; }
        }

        public class OrderStatusResponse
        {
            [JsonProperty(Required = Required.Always, PropertyName = "errorCode")]
            public ErrorCode ErrorCode { get; set; }

            [JsonProperty(PropertyName = "errorMessage")]
            public string ErrorMessage { get; set; }

            public static OrderStatusResponse Create(string content)
            {
                if (content.IsNull())
                    return null;
                return JsonConvert.DeserializeObject<OrderStatusResponse>(content);
            }
        }

        public class RefundResponse
        {
            [JsonProperty(Required = Required.Always, PropertyName = "errorCode")]
            public ErrorCode ErrorCode { get; set; }

            [JsonProperty(PropertyName = "errorMessage")]
            public string ErrorMessage { get; set; }

            [JsonProperty(PropertyName = "paybackId")]
            public string PaybackId { get; set; }

            public static RefundResponse Create(string content)
            {
                if (content.IsNull())
                    return null;
                return JsonConvert.DeserializeObject<RefundResponse>(content);
            }
        }

        #endregion

        public static async Task<RegistryResponse> RegisterAsync(string orderNumber, decimal amount, string phone, string cardHashEncrypt, OrderRequest orderRequest)
        {
            // The token is fetched with true first. After an AuthError reply it is fetched again
            // with false before the retry, and a null token ends the call with null.
            string token = await ApiDeliveryWorker.GetTokenAsync(true);
            if (token.IsNull())
                return null;

            string url = string.Format("{0}/api/{1}/rfi/register", AppConfig.External.ApiUrl, "1");
            // The body is built and signed once and reused for both attempts, so the Signature
            // header stays valid for the retry.
            string message = new { cardHashEncrypt, orderNumber, phone, amount, orderRequest }.Serialized();
            string signature = "SIGNING_KEY_PLACEHOLDER".ReverseString().SignString(message);
            var content = new StringContent(message, System.Text.Encoding.UTF8, "application/json");
            RegistryResponse response = null;
            // One client serves both attempts, so the Signature header is added only once and only
            // the Authorization header is replaced before the second POST.
            using (HttpClientCustom client = new HttpClientCustom(30 * 1000))
            {
                client.DefaultRequestHeaders.Add("Signature", signature);
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                // The token of this source isn't handed to the request. Once an exception is
                // caught, IsCancellationRequested only tells whether 30 seconds have gone by, and
                // if so the call gives up without a retry.
                var timeout = new CancellationTokenSource(30 * 1000);
                try
                {
                    var result = await client.PostAsync(url, content);
                    response = RegistryResponse.Create(await result.Content.ReadAsStringAsync());
                }
                catch
                {
                    if (timeout.IsCancellationRequested)
                        return null;
                    // Any other failure leaves response null, which falls through to the retry
                    // below.
                    response = null;
                }
                finally
                {
                    timeout.Dispose();
                }

                // Outcome of the first attempt: Error returns null, Success or CardBad return the
                // response, AuthError refreshes the token, and a null response or any other code
                // retries with the same token.
                if (response != null && response.ErrorCode == ErrorCode.Error)
                {
                    return null;
                }

                if (response != null && (response.ErrorCode == ErrorCode.Success || response.ErrorCode == ErrorCode.CardBad))
                    return response;

                if (response != null && response.ErrorCode == ErrorCode.AuthError)
                {
                    token = await ApiDeliveryWorker.GetTokenAsync(false);
                    if (token.IsNull())
                        return null;
                }

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                // The retry is timed against AppSettings.Delivery.RequestTimeout rather than 30
                // seconds.
                timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    var result = await client.PostAsync(url, content);
                    response = RegistryResponse.Create(await result.Content.ReadAsStringAsync());
                }
                catch (Exception ex)
                {
                    // A failure is reported through SendError unless it came after the timeout
                    // elapsed, though full logging reports those too. The request body is read
                    // back for the report.
                    if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                        ApiDeliveryWorker.SendError("Ошибка при регистрации платежа", new string[] { $"{ClassName}.RegisterAsync", url, content.ReadAsStringAsync().Result, $"ex: {ex.Message}" });
                    return null;
                }
                finally
                {
                    timeout.Dispose();
                }

                // After the retry only Success or CardBad yield a response; Error, AuthError and
                // every other code end in null.
                if (response != null && (response.ErrorCode == ErrorCode.Success || response.ErrorCode == ErrorCode.CardBad))
                    return response;
            }
            return null;
        }

        /// <summary>
        /// Returns true for a Success reply, false for Error, and null when no token is available,
        /// the second request fails, or the retry answers with any other code. The
        /// attempt-and-retry flow matches RegisterAsync's.
        /// </summary>
        public static async Task<bool?> OrderStatusAsync(string orderId, string tid, bool? isComplete, Guid? terminalId)
        {
            string token = await ApiDeliveryWorker.GetTokenAsync(true);
            if (token.IsNull())
                return null;

            string url = string.Format("{0}/api/{1}/rfi/orderStatus", AppConfig.External.ApiUrl, "1");
            // isComplete and terminalId may be null, and Json.NET then writes them as JSON null.
            string message = JsonConvert.SerializeObject(new { orderId, tid, isComplete, terminalId });
            string signature = "SIGNING_KEY_PLACEHOLDER".ReverseString().SignString(message);
            var content = new StringContent(message, System.Text.Encoding.UTF8, "application/json");
            OrderStatusResponse response = null;
            using (HttpClientCustom client = new HttpClientCustom(30 * 1000))
            {
                client.DefaultRequestHeaders.Add("Signature", signature);
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                var timeout = new CancellationTokenSource(30 * 1000);
                try
                {
                    var result = await client.PostAsync(url, content);
                    response = OrderStatusResponse.Create(await result.Content.ReadAsStringAsync());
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

                // A first reply of CardBad matches none of these checks and is retried like a
                // missing reply.
                if (response != null && response.ErrorCode == ErrorCode.Error)
                {
                    return false;
                }

                if (response != null && response.ErrorCode == ErrorCode.Success)
                    return true;

                if (response != null && response.ErrorCode == ErrorCode.AuthError)
                {
                    token = await ApiDeliveryWorker.GetTokenAsync(false);
                    if (token.IsNull())
                        return null;
                }

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    var result = await client.PostAsync(url, content);
                    response = OrderStatusResponse.Create(await result.Content.ReadAsStringAsync());
                }
                catch (Exception ex)
                {
                    if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                        ApiDeliveryWorker.SendError("Ошибка при получении статуса платежа", new string[] { $"{ClassName}.OrderStatusAsync", url, content.ReadAsStringAsync().Result, $"ex: {ex.Message}" });
                    return null;
                }
                finally
                {
                    timeout.Dispose();
                }

                if (response != null && response.ErrorCode == ErrorCode.Error)
                    return false;

                if (response != null && response.ErrorCode == ErrorCode.Success)
                    return true;
            }
            return null;
        }
    }
}
