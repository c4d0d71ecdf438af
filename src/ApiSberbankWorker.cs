/*
 * Sends signed JSON POST requests for the card payment flow to the delivery API under
 * /api/1/sberbank/ and turns each reply into a typed response. Each of the three request methods
 * takes a bearer token from ApiDeliveryWorker, serializes its arguments, signs the body and makes
 * up to two attempts on one HttpClientCustom. A failed or empty first reply leads to a second try,
 * as does an AuthError reply, which first gets a token again. Transport failures and codes that
 * are not accepted come back as null, and only failures in the second attempt are reported through
 * ApiDeliveryWorker.SendError. The nested enums and classes describe the reply JSON.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DeliveryMobile
{
    public static class ApiSberbankWorker
    {
        /// <summary>
        /// Put first in every error report so it shows which method failed, e.g.
        /// "ApiSberbankWorker.RegisterAsync".
        /// </summary>
        private const string ClassName = "ApiSberbankWorker";

        /// <summary>
        /// Registers a card payment and returns the reply with the payment page URL and the flow
        /// Config. Success and CardBad replies are returned and an Error reply gives null at once.
        /// Anything else (no reply, AuthError or another code) leads to one more attempt.
        /// SberbankHelper rejects any code above Success, so a returned CardBad still ends there as
        /// a failure.
        /// </summary>
        public static async Task<RegisterResponse> RegisterAsync(
            string phone, string email, string bindingId, bool isRecurrent, OrderRequest orderRequest)
        {
            // Without a token nothing is sent and the result is null.
            var token = await ApiDeliveryWorker.GetTokenAsync();
            if (UtilShared.IsNull(token))
                return null;

            var url = $"{AppConfig.External.ApiUrl}/api/{"1"}/sberbank/register";
            // The anonymous object's property names become the JSON keys, e.g.
            // {"phone":...,"email":...,"bindingId":...,"isRecurrent":true,"orderRequest":{...}}.
            var json = JsonConvert.SerializeObject(new
            {
                phone,
                email,
                bindingId,
                isRecurrent,
                orderRequest
            });

            // The signature covers this exact JSON string, which is also the body, so json must
            // not change after this point. The key is the constant string passed through
            // UtilShared.ReverseString.
            var signature = UtilShared.SignString(UtilShared.ReverseString("SIGNING_KEY_PLACEHOLDER"), json);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            RegisterResponse res = null;
            // One client and one content object serve both attempts. The Signature header is added
            // only once and still matches on the retry because the body is the same.
            using (var client = new HttpClientCustom(30000))
            {
                client.DefaultRequestHeaders.Add("Signature", signature);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // This source is never passed to PostAsync, so it cancels nothing. It only acts as
                // a clock: IsCancellationRequested turns true once 30000 ms have passed, and the
                // catch filters use it to tell a late exception from an early one.
                var timeout = new CancellationTokenSource(30000);
                try
                {
                    var response = await client.PostAsync(url, content);
                    var rContent = await response.Content.ReadAsStringAsync();
                    res = RegisterResponse.Create(rContent);
                }
                catch when (!timeout.IsCancellationRequested)
                {
                    // An early failure, such as a refused connection or JSON that fails to
                    // deserialize, falls through to the second attempt.
                    res = null;
                }
                catch (Exception) when (timeout.IsCancellationRequested)
                {
                    // A failure after the 30 s mark ends the call with no retry and no report.
                    return null;
                }
                finally { timeout.Dispose(); }

                // An Error reply is final and is not retried.
                if (res != null && res.ErrorCode == ErrorCode.Error)
                    return null;

                if (res != null && (res.ErrorCode == ErrorCode.Success || res.ErrorCode == ErrorCode.CardBad))
                    return res;

                if (res != null && res.ErrorCode == ErrorCode.AuthError)
                {
                    // On AuthError a token is fetched again with GetTokenAsync(false). When there
                    // was no reply at all, the old token is reused.
                    token = await ApiDeliveryWorker.GetTokenAsync(false);
                    if (UtilShared.IsNull(token))
                        return null;
                }

                // The header is replaced rather than added, so the second request carries exactly
                // one Authorization value.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // The second attempt's clock runs for AppSettings.Delivery.RequestTimeout ms
                // instead of 30000. The first source was already disposed in its finally block.
                timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    var response = await client.PostAsync(url, content);
                    var rContent = await response.Content.ReadAsStringAsync();
                    res = RegisterResponse.Create(rContent);
                }
                catch (Exception ex)
                {
                    // A failure is reported unless it came after the timeout, and timed-out
                    // failures are reported too when LoggingFullEnable is set. The report carries
                    // the method name, URL, request body and exception message.
                    if (timeout.IsCancellationRequested == false || AppConfig.External.LoggingFullEnable)
                    {
                        ApiDeliveryWorker.SendError("Ошибка при получении платежной страницы",
                            new[]
                            {
                                $"{ClassName}.RegisterAsync",
                                url, content.ReadAsStringAsync().Result,
                                $"{nameof(ex)}: {ex.Message}"
                            });
                    }

                    return null;
                }
                finally { timeout.Dispose(); }

                // After the retry only Success and CardBad are returned; Error, a second AuthError
                // or no reply all give null.
                if (res != null && (res.ErrorCode == ErrorCode.Success || res.ErrorCode == ErrorCode.CardBad))
                    return res;
            }

            return null;
        }

        /// <summary>
        /// Sends encryptedPaymentData with the sum and the platform name to finishAuthorize.
        /// Signing, the two attempts and the result rules are the same as in RegisterAsync; only
        /// the error report text and method tag differ.
        /// </summary>
        public static async Task<FinishAuthorizeResponse> FinishAuthorizeAsync(
            string encryptedPaymentData, decimal sum, OrderRequest orderRequest)
        {
            var token = await ApiDeliveryWorker.GetTokenAsync();
            if (UtilShared.IsNull(token))
                return null;

            var url = $"{AppConfig.External.ApiUrl}/api/{"1"}/sberbank/finishAuthorize";
            var json = JsonConvert.SerializeObject(new
            {
                encryptedPaymentData,
                sum,
                paymentVersion = AppConstant.PlatformName.ToLower(),
                orderRequest
            });

            var signature = UtilShared.SignString(UtilShared.ReverseString("SIGNING_KEY_PLACEHOLDER"), json);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            FinishAuthorizeResponse res = null;
            using (var client = new HttpClientCustom(30000))
            {
                client.DefaultRequestHeaders.Add("Signature", signature);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var timeout = new CancellationTokenSource(30000);
                try
                {
                    var response = await client.PostAsync(url, content);
                    var rContent = await response.Content.ReadAsStringAsync();
                    res = FinishAuthorizeResponse.Create(rContent);
                }
                catch when (!timeout.IsCancellationRequested)
                {
                    res = null;
                }
                catch (Exception) when (timeout.IsCancellationRequested)
                {
                    return null;
                }
                finally { timeout.Dispose(); }

                if (res != null && res.ErrorCode == ErrorCode.Error)
                    return null;

                if (res != null && (res.ErrorCode == ErrorCode.Success || res.ErrorCode == ErrorCode.CardBad))
                    return res;

                if (res != null && res.ErrorCode == ErrorCode.AuthError)
                {
                    // The token is fetched again only for AuthError; a missing reply retries with
                    // the same token.
                    token = await ApiDeliveryWorker.GetTokenAsync(false);
                    if (UtilShared.IsNull(token))
                        return null;
                }

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    var response = await client.PostAsync(url, content);
                    var rContent = await response.Content.ReadAsStringAsync();
                    res = FinishAuthorizeResponse.Create(rContent);
                }
                catch (Exception ex)
                {
                    if (timeout.IsCancellationRequested == false || AppConfig.External.LoggingFullEnable)
                    {
                        ApiDeliveryWorker.SendError("Ошибка при подтверждении платежа ApplePay",
                            new[]
                           {
                                $"{ClassName}.FinishAuthorizeAsync",
                                url, content.ReadAsStringAsync().Result,
                                $"{nameof(ex)}: {ex.Message}"
                           });
                    }

                    return null;
                }
                finally { timeout.Dispose(); }

                if (res != null && (res.ErrorCode == ErrorCode.Success || res.ErrorCode == ErrorCode.CardBad))
                    return res;
            }

            return null;
        }

        /// <summary>
        /// Queries the state of payment paymentId within order orderId. Unlike the other two
        /// methods, an Error reply is handed back to the caller rather than turned into null.
        /// CardBad is not accepted: after the first attempt it leads to a retry, and after the
        /// second it gives null.
        /// </summary>
        public static async Task<OrderStatusResponse> OrderStatusAsync(string orderId, string paymentId,
            bool? isComplete, Guid? terminalId, bool isRecurrent)
        {
            var token = await ApiDeliveryWorker.GetTokenAsync();
            if (UtilShared.IsNull(token))
                return null;

            var url = $"{AppConfig.External.ApiUrl}/api/{"1"}/sberbank/orderStatus";
            // isComplete and terminalId are nullable and are written as JSON null when absent.
            var json = JsonConvert.SerializeObject(new
            {
                orderId,
                paymentId,
                isComplete,
                terminalId,
                isRecurrent
            });

            var signature = UtilShared.SignString(UtilShared.ReverseString("SIGNING_KEY_PLACEHOLDER"), json);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            OrderStatusResponse res = null;
            using (var client = new HttpClientCustom(30000))
            {
                client.DefaultRequestHeaders.Add("Signature", signature);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var timeout = new CancellationTokenSource(30000);
                try
                {
                    var response = await client.PostAsync(url, content);
                    var rContent = await response.Content.ReadAsStringAsync();
                    res = OrderStatusResponse.Create(rContent);
                }
                catch when (!timeout.IsCancellationRequested)
                {
                    res = null;
                }
                catch (Exception) when (timeout.IsCancellationRequested)
                {
                    return null;
                }
                finally { timeout.Dispose(); }

                // Error is accepted here alongside Success, so the caller must check ErrorCode
                // itself.
                if (res != null && (res.ErrorCode == ErrorCode.Error || res.ErrorCode == ErrorCode.Success))
                    return res;

                if (res != null && res.ErrorCode == ErrorCode.AuthError)
                {
                    token = await ApiDeliveryWorker.GetTokenAsync(false);
                    if (UtilShared.IsNull(token))
                        return null;
                }

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    var response = await client.PostAsync(url, content);
                    var rContent = await response.Content.ReadAsStringAsync();
                    res = OrderStatusResponse.Create(rContent);
                }
                catch (Exception ex)
                {
                    if (timeout.IsCancellationRequested == false || AppConfig.External.LoggingFullEnable)
                    {
                        ApiDeliveryWorker.SendError("Ошибка при получении статуса платежа",
                           new[]
                           {
                                $"{ClassName}.OrderStatusAsync",
                                url, content.ReadAsStringAsync().Result,
                                $"{nameof(ex)}: {ex.Message}"
                           });
                    }

                    return null;
                }
                finally { timeout.Dispose(); }

                if (res != null && (res.ErrorCode == ErrorCode.Error || res.ErrorCode == ErrorCode.Success))
                    return res;
            }

            return null;
        }

        /// <summary>
        /// A numeric errorCode in the reply maps by value: Success 0, Error 1, CardBad 2, AuthError
        /// 9999. SberbankHelper tests ErrorCode &gt; Success, so there every code but Success
        /// counts as a failure.
        /// </summary>
        public enum ErrorCode
        {
            Success,
            Error,
            CardBad,
            AuthError = 9999
        }

        /// <summary>
        /// A reply without actionCode gets None, the 0 value.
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
        /// Payment-flow settings that come with the register reply. SberbankHelper matches the two
        /// URL lists and the two URLs as substrings of web view page URLs. TimeoutPaymentFlow is in
        /// seconds, and 0 stands for five minutes.
        /// </summary>
        public class Config
        {
            [JsonProperty("checkPaymentUrlList")]
            public System.Collections.Generic.List<string> CheckPaymentUrlList { get; set; }

            [JsonProperty("hiddenUrlList")]
            public System.Collections.Generic.List<string> HiddenUrlList { get; set; }

            /// <summary>
            /// The JSON key is returnUrlDM, not returnUrl; FailUrl likewise reads failUrlDM.
            /// </summary>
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
            /// Gives null when UtilShared.IsNull holds for the content, and the worker then
            /// retries. A reply without errorCode deserializes as Success (0), because the field is
            /// not marked required. Invalid JSON throws, and the worker catches that as a failed
            /// attempt.
            /// </summary>
            public static RegisterResponse Create(string content)
            {
                if (UtilShared.IsNull(content)) return null;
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

        public class FinishAuthorizeResponse
        {
            /// <summary>
            /// Same rule as RegisterResponse.Create, including Success when errorCode is missing.
            /// </summary>
            public static FinishAuthorizeResponse Create(string content)
            {
                if (UtilShared.IsNull(content)) return null;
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
                if (UtilShared.IsNull(content)) return null;
                return JsonConvert.DeserializeObject<OrderStatusResponse>(content);
            }

            /// <summary>
            /// Required.Always makes a reply without errorCode throw during deserialization instead
            /// of reading as Success. OrderStatusAsync catches that exception like any other failed
            /// attempt.
            /// </summary>
            [JsonProperty("errorCode", Required = Required.Always)]
            public ErrorCode ErrorCode { get; set; }

            [JsonProperty("errorMessage")]
            public string ErrorMessage { get; set; }

            [JsonProperty("bindingId")]
            public string BindingId { get; set; }

            [JsonProperty("pan")]
            public string Pan { get; set; }

            [JsonProperty("actionCode")]
            public ActionCode ActionCode { get; set; }
        }

        /// <summary>
        /// errorCode is required here as well, so a reply lacking it throws in Create rather than
        /// reading as Success.
        /// </summary>
        public class RefundResponse
        {
            [JsonProperty("errorCode", Required = Required.Always)]
            public ErrorCode ErrorCode { get; set; }

            [JsonProperty("errorMessage")]
            public string ErrorMessage { get; set; }

            public static RefundResponse Create(string content)
            {
                if (UtilShared.IsNull(content)) return null;
                return JsonConvert.DeserializeObject<RefundResponse>(content);
            }
        }
    }
}
