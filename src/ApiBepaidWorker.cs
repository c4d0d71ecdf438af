/*
 * Sends signed JSON requests to the payment backend's bepaid register and order-status endpoints
 * and turns the replies into response objects. Both methods take the same path. They fetch a
 * bearer token, serialize an anonymous object, sign that exact body, then post it at most twice
 * through one client. A final error code from the first post is returned at once. An AuthError
 * fetches a token with GetTokenAsync(false) before the second post, and any other outcome simply
 * posts again. An exception on the second post is logged through ApiDeliveryWorker.SendError and
 * yields null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    public static partial class ApiBepaidWorker
    {
        #region Properties

        /// <summary>
        /// Prefix for the method names written into error reports, e.g.
        /// "ApiBepaidWorker.RegisterAsync".
        /// </summary>
        private const string ClassName = "ApiBepaidWorker";

        #endregion


        #region Public methods

        /// <summary>
        /// Returns the reply only when its code is Success or CardBad. Error, a null token, an
        /// elapsed first interval or an exception on the second post all give null. The body is
        /// built once, so both posts send identical bytes under the same Signature header.
        /// </summary>
        public static async Task<RegisterResponse> RegisterAsync(string phone, string email, string recurrentToken, bool isRecurrent, OrderRequest orderRequest)
        {
            // Called with its default argument here, and with false before the retry that follows
            // an AuthError.
            string token = await ApiDeliveryWorker.GetTokenAsync();
            if (UtilShared.IsNull(token)) return null;

            string url = string.Format("{0}/api/{1}/bepaid/register", AppConfig.External.ApiUrl, "1");

            // The anonymous object's property names become the JSON keys, so renaming a parameter
            // changes the body the server receives.
            string content = JsonConvert.SerializeObject(new { phone, email, recurrentToken, isRecurrent, orderRequest });
            // The signature covers exactly this serialized string; if content changed after this
            // line, the header would no longer match the body.
            string sign = UtilShared.SignString(UtilShared.ReverseString("YOUR_API_SECRET"), content);
            StringContent stringContent = new StringContent(content, Encoding.UTF8, "application/json");

            RegisterResponse result = null;
            using (HttpClientCustom client = new HttpClientCustom(30000))
            {
                // Headers are set on the client rather than on a request, so they travel with both
                // posts below.
                client.DefaultRequestHeaders.Add("Signature", sign);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // This source is not passed to PostAsync. It only lets the catch tell whether
                // 30000 ms have passed since it was created.
                CancellationTokenSource timeout = new CancellationTokenSource(30000);
                try
                {
                    HttpResponseMessage response = await client.PostAsync(url, stringContent);
                    result = RegisterResponse.Create(await response.Content.ReadAsStringAsync());
                }
                catch
                {
                    // An exception before the interval elapses falls through to the second
                    // attempt. One after it ends the call with null and writes no log entry.
                    if (!timeout.IsCancellationRequested) result = null;
                    else return null;
                }
                finally
                {
                    timeout.Dispose();
                }
                // Error is final for registration and yields null without a retry. CardBad is
                // handed back so the caller sees the reply.
                if (result != null && result.ErrorCode == ErrorCode.Error) return null;
                if (result != null && (result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad)) return result;

                // Only AuthError fetches a new token. A null result or any other code posts again
                // with the old one.
                if (result != null && result.ErrorCode == ErrorCode.AuthError)
                {
                    if (UtilShared.IsNull(token = await ApiDeliveryWorker.GetTokenAsync(false))) return null;
                }

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // The second attempt measures elapsed time against
                // AppSettings.Delivery.RequestTimeout instead of the fixed 30000.
                timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    HttpResponseMessage response = await client.PostAsync(url, stringContent);
                    result = RegisterResponse.Create(await response.Content.ReadAsStringAsync());
                }
                catch (Exception ex)
                {
                    // The failure is reported when the interval had not elapsed, and in every case
                    // when full logging is on.
                    if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                    {
                        ApiDeliveryWorker.SendError("Ошибка при получении платежной страницы", new string[] { string.Format("{0}.RegisterAsync", ClassName), url, string.Format("ex: {0}", ex.Message) });
                    }
                    return null;
                }
                finally
                {
                    timeout.Dispose();
                }
                // Any code on the retry other than Success or CardBad, AuthError included, ends in
                // null.
                if (result != null && (result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.CardBad)) return result;
            }
            return null;
        }
        /// <summary>
        /// Uses the same two-attempt scheme as RegisterAsync, but timeoutRequest in milliseconds
        /// sets both the client and the first interval. Error counts as a final answer that is
        /// returned, not discarded.
        /// </summary>
        public static async Task<OrderStatusResponse> OrderStatusAsync(string paytoken, string trackingId, bool? isComplete, Guid? terminalId, bool isRecurrent, int timeoutRequest)
        {
            string token = await ApiDeliveryWorker.GetTokenAsync();
            if (UtilShared.IsNull(token)) return null;

            string url = string.Format("{0}/api/{1}/bepaid/orderStatus", AppConfig.External.ApiUrl, "1");

            // isComplete and terminalId are nullable; when unset they are written as JSON null and
            // are still covered by the signature.
            string content = JsonConvert.SerializeObject(new { paytoken, trackingId, isComplete, terminalId, isRecurrent });
            string sign = UtilShared.SignString(UtilShared.ReverseString("YOUR_API_SECRET"), content);
            StringContent stringContent = new StringContent(content, Encoding.UTF8, "application/json");

            OrderStatusResponse result = null;
            using (HttpClientCustom client = new HttpClientCustom(timeoutRequest))
            {
                client.DefaultRequestHeaders.Add("Signature", sign);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                CancellationTokenSource timeout = new CancellationTokenSource(timeoutRequest);
                try
                {
                    HttpResponseMessage response = await client.PostAsync(url, stringContent);
                    result = OrderStatusResponse.Create(await response.Content.ReadAsStringAsync());
                }
                catch
                {
                    if (!timeout.IsCancellationRequested) result = null;
                    else return null;
                }
                finally
                {
                    timeout.Dispose();
                }
                // Unlike registration, Error is returned here so the caller can report a declined
                // payment.
                if (result != null && (result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.Error)) return result;

                if (result != null && result.ErrorCode == ErrorCode.AuthError)
                {
                    if (UtilShared.IsNull(token = await ApiDeliveryWorker.GetTokenAsync(false))) return null;
                }

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);
                try
                {
                    HttpResponseMessage response = await client.PostAsync(url, stringContent);
                    result = OrderStatusResponse.Create(await response.Content.ReadAsStringAsync());
                }
                catch (Exception ex)
                {
                    if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                    {
                        ApiDeliveryWorker.SendError("Ошибка при получении статуса платежа", new string[] { string.Format("{0}.OrderStatusAsync", ClassName), url, string.Format("ex: {0}", ex.Message) });
                    }
                    return null;
                }
                finally
                {
                    timeout.Dispose();
                }
                // After the retry, an AuthError, a null result or any unlisted code still yields
                // null.
                if (result != null && (result.ErrorCode == ErrorCode.Success || result.ErrorCode == ErrorCode.Error)) return result;
            }
            return null;
        }

        #endregion
    }
}
