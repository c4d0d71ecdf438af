/*
 * Wraps the app's calls to the delivery server and the typed shapes of their replies. Each public
 * method passes a path, a body and a reply factory to PostAsync. PostAsync serializes and signs
 * the body, gets a token through GetTokenAsync, posts the request and hands the raw reply text to
 * the factory. The dictionary and order-info calls then filter the result through Ok. The token
 * and config calls run with isAuth false, so they never call GetTokenAsync themselves. Failures
 * are reported through SendError unless isReport is off, and the nested Bonus class holds the
 * loyalty calls, whose reply codes have their own numbering.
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
    /// <summary>
    /// Client of the delivery server: every call is POST {ApiUrl}/api/1/&lt;path&gt; with a signed JSON
    /// body and the bearer token. An AuthError reply gets a fresh token and one more attempt. A failed
    /// request, a missing token or an unreadable reply gives null.
    /// </summary>
    public static class ApiDeliveryWorker
    {
        /// <summary>
        /// Prefix of the method name in error reports. A failed order/info call is reported as
        /// "ApiDeliveryWorker.order/info".
        /// </summary>
        private const string ClassName = "ApiDeliveryWorker";

        #region Транспорт

        // Before the first config download there is no External; the account's default host is used.
        private static string ApiUrl => AppConfig.External?.ApiUrl ?? DeliveryAccount.ApiUrlDefault;

        /// <summary>
        /// Shared JSON reader behind the reply factories. A reply that UtilShared.IsNull rejects
        /// becomes null without reaching Json.NET. Malformed JSON throws, and inside PostAsync that
        /// lands in its catch and ends as a reported null.
        /// </summary>
        private static T Parse<T>(string content) where T : class
            => UtilShared.IsNull(content) ? null : JsonConvert.DeserializeObject<T>(content);

        /// <summary>
        /// Filter used by the dictionary and order-info calls: the reply passes only when its
        /// ErrorCode is Success, so a null reply, Error or AuthError all become null. Because
        /// Success is 0, a reply body with no errorCode deserializes as Success and passes.
        /// </summary>
        private static T Ok<T>(T response) where T : DeliveryResponse
            => response?.ErrorCode == ErrorCode.Success ? response : null;

        /// <summary>
        /// The body is signed once and sent unchanged on both attempts. Cancellation through ct gives
        /// null without an error report; isReport is false for the token and error calls themselves.
        /// </summary>
        private static async Task<T> PostAsync<T>(string path, object body, Func<string, T> create,
            CancellationToken ct = default, string apiUrl = null, bool isAuth = true, bool isReport = true) where T : class
        {
            // With path "order/info" this gives "{ApiUrl}/api/1/order/info"; apiUrl replaces the
            // host only when a caller passes it, as the config call does.
            var url = $"{apiUrl ?? ApiUrl}/api/1/{path}";
            var json = JsonConvert.SerializeObject(body);
            // The signature is computed over this exact serialized string, and StringContent sends
            // that same string. The body must therefore not be serialized again between signing
            // and sending. The key is Secret.Sign passed through UtilShared.ReverseString.
            var signature = UtilShared.SignString(UtilShared.ReverseString(Secret.Sign), json);

            // The loop runs at most twice: only attempt 0 can reach the continue below, and a call
            // with isAuth false leaves on its first pass.
            for (int attempt = 0; ; attempt++)
            {
                string token = null;
                if (isAuth)
                {
                    // Attempt 0 takes the cached token. Attempt 1 is reached only after AuthError
                    // and passes false, which forces a fresh login. A missing token ends the call
                    // with null and no error report.
                    token = await GetTokenAsync(attempt == 0);
                    if (UtilShared.IsNull(token))
                        return null;
                }

                try
                {
                    // A new client is built for each attempt with the configured request timeout,
                    // and it is disposed together with the content when the attempt ends.
                    using (var client = new HttpClientCustom(AppSettings.Delivery.RequestTimeout))
                    using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                    {
                        // These headers are added to this client's defaults, so the signature and
                        // the bearer token both go on the single request it sends.
                        client.DefaultRequestHeaders.Add("Signature", signature);
                        if (isAuth)
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                        // Only the send observes ct; reading the body below does not take it. The
                        // HTTP status is not checked, and the outcome is read from the body alone.
                        var response = await client.PostAsync(url, content, ct);
                        var rContent = await response.Content.ReadAsStringAsync();

                        // On the first authorized attempt, the reply is parsed once as a bare
                        // DeliveryResponse only to look for AuthError (9999). On a match the loop
                        // retries with a new token. On the second attempt the reply goes to create
                        // unexamined, even if it is AuthError again.
                        if (isAuth && attempt == 0 && Parse<DeliveryResponse>(rContent)?.ErrorCode == ErrorCode.AuthError)
                            continue;

                        // The factory decides the result type. Most factories are a Create that
                        // wraps Parse, so an empty reply also yields null here.
                        return create(rContent);
                    }
                }
                catch (Exception ex)
                {
                    // A cancelled request also throws into this catch, and checking ct keeps user
                    // cancellation out of the error reports. isReport false keeps the token and
                    // error calls from reporting their own failures.
                    if (isReport && !ct.IsCancellationRequested)
                        SendError("Ошибка запроса к серверу доставки", $"{ClassName}.{path}", url, json, $"{nameof(ex)}: {ex.Message}");
                    // Every exception ends as null for the caller, whether it comes from the
                    // network, a timeout, cancellation or JSON.
                    return null;
                }
            }
        }

        #endregion

        #region Служебные

        /// <summary>
        /// With isCache the cached token is returned while it is valid; false forces a new one.
        /// </summary>
        public static async Task<string> GetTokenAsync(bool isCache = true)
        {
            // A cached value that UtilShared.IsNotNull accepts is returned as is, without a server
            // call.
            if (isCache && UtilShared.IsNotNull(AppSettings.Delivery.AccessTokenCash))
                return AppSettings.Delivery.AccessTokenCash;

            // Logs in with the account's credentials. isAuth false stops this request from asking
            // for a token itself, and isReport false keeps login failures out of the error
            // reports.
            var res = await PostAsync("token", new { login = DeliveryAccount.Login, password = DeliveryAccount.Pass },
                GetTokenResponse.Create, isAuth: false, isReport: false);
            // A reply that is not Success or carries no token yields null, and PostAsync then ends
            // the calling request with null.
            if (res == null || res.ErrorCode != ErrorCode.Success || UtilShared.IsNull(res.AccessToken))
                return null;

            // The token is cached only when AppDelegate.Sender is set. Otherwise it is still
            // returned, but the next call has to log in again.
            if (AppDelegate.Sender != null)
                AppSettings.Delivery.UpdateAccessTokenCash(res.AccessToken, res.LifeTime);
            return res.AccessToken;
        }

        /// <summary>
        /// Both names lead to the same fire-and-forget report.
        /// </summary>
        public static void SendError(string message, params string[] details) => SendErrorNoThrowEmail(message, details);

        /// <summary>
        /// Fire-and-forget report to the server (no e-mail); never throws, and its own failure is not reported.
        /// </summary>
        public static void SendErrorNoThrowEmail(string message, params string[] details)
        {
            // The try covers building the report from the settings and starting the post; any
            // exception thrown there is swallowed.
            try
            {
                // Collects the app, settings and account identity at the moment of the failure.
                // The details are joined into one message with new lines, and null details give an
                // empty message.
                var error = new ErrorApp
                {
                    Subject = message,
                    AppName = AppConfig.ApplicationName,
                    PackageName = AppConfig.PackageName,
                    AppVersion = AppSettings.Version,
                    AppPlatform = AppConstant.PlatformName,
                    CityId = AppSettings.CityId,
                    CityName = AppSettings.CityName,
                    Region = AppSettings.Region,
                    DbIsInit = AppSettings.DbIsInit,
                    Login = DeliveryAccount.Login,
                    OwnerPhone = AppSettings.OwnerPhone,
                    OwnerName = AppSettings.OwnerName,
                    Message = string.Join(Environment.NewLine, details ?? new string[0])
                };
                // The task is discarded, so the caller does not wait for it. isReport false means
                // a failed report produces no further report. Because isAuth stays at its default
                // of true, the report still needs a token first.
                _ = PostAsync("error", error, DeliveryResponse.Create, isReport: false);
            }
            catch { }
        }

        /// <summary>
        /// The one call that takes the base URL: the config is not loaded yet.
        /// </summary>
        public static Task<ConfigExternal> GetConfigAsync(string apiUrl)
            => PostAsync("config", new { }, Parse<ConfigExternal>, apiUrl: apiUrl, isAuth: false);

        #endregion

        #region Справочники

        /// <summary>
        /// Each dictionary call posts an empty JSON object as its body. Ok returns the typed reply
        /// only on Success and null otherwise.
        /// </summary>
        public static async Task<GetCityListResponse> GetCityListAsync()
            => Ok(await PostAsync("cityList", new { }, GetCityListResponse.Create));

        public static async Task<GetStreetListResponse> GetStreetListAsync()
            => Ok(await PostAsync("streetList", new { }, GetStreetListResponse.Create));

        public static async Task<GetNomenclatureResponse> GetNomenclatureAsync()
            => Ok(await PostAsync("nomenclature", new { }, GetNomenclatureResponse.Create));

        public static async Task<GetTerminalListResponse> GetTerminalListAsync()
            => Ok(await PostAsync("terminalList", new { }, GetTerminalListResponse.Create));

        public static async Task<GetActionListResponse> GetActionListAsync()
            => Ok(await PostAsync("actionList", new { }, GetActionListResponse.Create));

        public static async Task<GetOrganizationInfoResponse> GetOrganizationInfoAsync()
            => Ok(await PostAsync("organizationInfo", new { }, GetOrganizationInfoResponse.Create));

        public static async Task<GetDeliveryIntervalListListResponse> GetDeliveryIntervalListAsync()
            => Ok(await PostAsync("deliveryIntervalList", new { }, GetDeliveryIntervalListListResponse.Create));

        public static async Task<GetStopListResponse> GetStopListAsync()
            => Ok(await PostAsync("stopList", new { }, GetStopListResponse.Create));

        public static async Task<GetPaymentTypeListResponse> GetPaymentTypeListAsync()
            => Ok(await PostAsync("paymentTypeList", new { }, GetPaymentTypeListResponse.Create));

        public static async Task<GetWorkBreakListResponse> GetWorkBreakListAsync()
            => Ok(await PostAsync("workBreakList", new { }, GetWorkBreakListResponse.Create));

        #endregion

        #region Заказ

        /// <summary>
        /// Not filtered through Ok: the caller gets the parsed result whatever it says, or null
        /// when the request failed.
        /// </summary>
        public static Task<CheckCreateOrderResult> CheckCreateOrderAsync(OrderRequest orderRequest, CancellationToken ct)
            => PostAsync("order/checkCreate", orderRequest, Parse<CheckCreateOrderResult>, ct);

        /// <summary>
        /// Config sendOrderBiz sends the order to the biz variant. The reply is returned whatever its
        /// ErrorCode, so the screen can show DisplayMessage.
        /// </summary>
        public static Task<CreateOrderResponse> CreateOrderAsync(OrderRequest orderRequest, CancellationToken ct)
            => PostAsync(AppConfig.External?.SendOrderBiz == true ? "order/createBiz" : "order/create",
                orderRequest, CreateOrderResponse.Create, ct);

        /// <summary>
        /// Yields the OrderInfo of a Success reply. Any other code or a failed request gives null.
        /// </summary>
        public static async Task<OrderInfo> GetOrderInfoAsync(Guid orderId, bool isChildOrder)
            => Ok(await PostAsync("order/info", new { orderId, isChildOrder }, GetOrderInfoResponse.Create))?.OrderInfo;

        /// <summary>
        /// Throws when no list comes back, so the archive download counts as failed.
        /// </summary>
        public static async Task<List<OrderInfo>> GetOrderListAsync(Guid customerId, string phone)
            => Ok(await PostAsync("order/list", new { customerId, phone }, GetOrderListResponse.Create))?.OrderList
                ?? throw new InvalidOperationException("Не удалось получить архив заказов");

        /// <summary>
        /// Returns the reply unfiltered, so the caller can read ErrorCode and DisplayMessage.
        /// </summary>
        public static Task<DeliveryResponse> SendOpinionAsync(DeliveryOpinion opinion)
            => PostAsync("order/opinion", opinion, DeliveryResponse.Create);

        /// <summary>
        /// The address is wrapped in an object, so the body is {"address": {...}} rather than the
        /// bare address. CheckAddressResponse does not derive from DeliveryResponse, so Ok cannot
        /// be applied and the caller reads its ErrorCode itself.
        /// </summary>
        public static Task<CheckAddressResponse> CheckAddressAsync(Address address)
            => PostAsync("address/check", new { address }, CheckAddressResponse.Create);

        /// <summary>
        /// The anonymous object's property names become the JSON keys, so the body is {"longitude":
        /// …, "latitude": …}.
        /// </summary>
        public static Task<GetAddressByLocationResponse> GetAddressByLocation(double longitude, double latitude)
            => PostAsync("address/byLocation", new { longitude, latitude }, GetAddressByLocationResponse.Create);

        /// <summary>
        /// ct lets the screen cancel the booking; a cancelled call gives null and is not reported.
        /// </summary>
        public static Task<DeliveryResponse> BookTableAsync(string name, string phone, Guid terminalId, DateTime date,
            int persons, string table, string comment, CancellationToken ct)
            => PostAsync("bookTable", new { name, phone, terminalId, date, persons, table, comment }, DeliveryResponse.Create, ct);

        /// <summary>
        /// True only on a Success reply; a failed request, a null reply or any other code gives
        /// false.
        /// </summary>
        public static async Task<bool> UpdatePushTokenAsync(string phone, string addToken, string removeToken)
            => (await PostAsync("pushToken", new { phone, addToken, removeToken }, DeliveryResponse.Create))?.ErrorCode == ErrorCode.Success;

        #endregion

        #region Ответы

        /// <summary>
        /// AuthError is pinned to 9999, as in the payment workers.
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// Json.NET also leaves 0 in ErrorCode when the reply has no errorCode field.
            /// </summary>
            Success,
            Error,
            /// <summary>
            /// PostAsync compares the first attempt's reply against this value to trigger the token
            /// refresh.
            /// </summary>
            AuthError = 9999
        }

        /// <summary>
        /// Base reply type. Its Create is the factory for calls whose reply carries nothing but a
        /// code and a message.
        /// </summary>
        public class DeliveryResponse
        {
            public static DeliveryResponse Create(string content) => Parse<DeliveryResponse>(content);

            [JsonProperty("errorCode")] public ErrorCode ErrorCode { get; set; }
            [JsonProperty("displayMessage")] public string DisplayMessage { get; set; }
        }

        /// <summary>
        /// Base of the dictionary replies; it adds the revision number the server sends with each
        /// list.
        /// </summary>
        public class RevisionResponse : DeliveryResponse
        {
            [JsonProperty("revision")] public int Revision { get; set; }
        }

        public class GetTokenResponse : DeliveryResponse
        {
            /// <summary>
            /// new hides DeliveryResponse.Create, which has the same signature. Each reply type
            /// needs its own Create so that the method group handed to PostAsync produces that
            /// type.
            /// </summary>
            public static new GetTokenResponse Create(string content) => Parse<GetTokenResponse>(content);

            [JsonProperty("accessToken")] public string AccessToken { get; set; }
            /// <summary>Minutes; 0 means the default lifetime.</summary>
            [JsonProperty("lifeTime")] public int LifeTime { get; set; }
        }

        public class GetCityListResponse : RevisionResponse
        {
            public static new GetCityListResponse Create(string content) => Parse<GetCityListResponse>(content);

            [JsonProperty("cityList")] public List<City> CityList { get; set; }
        }

        public class GetStreetListResponse : RevisionResponse
        {
            public static new GetStreetListResponse Create(string content) => Parse<GetStreetListResponse>(content);

            [JsonProperty("streetList")] public List<CityStreet> StreetList { get; set; }
        }

        public class GetNomenclatureResponse : RevisionResponse
        {
            public static new GetNomenclatureResponse Create(string content) => Parse<GetNomenclatureResponse>(content);

            [JsonProperty("nomenclature")] public Nomenclature Nomenclature { get; set; }
        }

        public class GetTerminalListResponse : RevisionResponse
        {
            public static new GetTerminalListResponse Create(string content) => Parse<GetTerminalListResponse>(content);

            [JsonProperty("terminalList")] public List<DeliveryTerminal> TerminalList { get; set; }
        }

        public class GetActionListResponse : RevisionResponse
        {
            public static new GetActionListResponse Create(string content) => Parse<GetActionListResponse>(content);

            [JsonProperty("actionList")] public List<MarketingAction> ActionList { get; set; }
        }

        public class GetOrganizationInfoResponse : RevisionResponse
        {
            public static new GetOrganizationInfoResponse Create(string content) => Parse<GetOrganizationInfoResponse>(content);

            [JsonProperty("organizationInfo")] public OrganizationInfo OrganizationInfo { get; set; }
        }

        public class GetDeliveryIntervalListListResponse : RevisionResponse
        {
            public static new GetDeliveryIntervalListListResponse Create(string content) => Parse<GetDeliveryIntervalListListResponse>(content);

            [JsonProperty("deliveryIntervalList")] public List<DeliveryInterval> DeliveryIntervalList { get; set; }
        }

        public class GetStopListResponse : RevisionResponse
        {
            public static new GetStopListResponse Create(string content) => Parse<GetStopListResponse>(content);

            [JsonProperty("stopList")] public List<StopListItem> StopList { get; set; }
        }

        public class GetPaymentTypeListResponse : RevisionResponse
        {
            public static new GetPaymentTypeListResponse Create(string content) => Parse<GetPaymentTypeListResponse>(content);

            [JsonProperty("paymentTypeList")] public List<PaymentType> PaymentTypeList { get; set; }
        }

        public class WorkBreak
        {
            [JsonProperty("terminalId")] public Guid TerminalId { get; set; }
            [JsonProperty("serverBreakStart")] public DateTime ServerBreakStart { get; set; }
            /// <summary>Minutes.</summary>
            [JsonProperty("pause")] public int Pause { get; set; }
        }

        public class GetWorkBreakListResponse : RevisionResponse
        {
            public static new GetWorkBreakListResponse Create(string content) => Parse<GetWorkBreakListResponse>(content);

            [JsonProperty("serverTime")] public DateTime ServerTime { get; set; }
            [JsonProperty("workBreakList")] public List<WorkBreak> WorkBreakList { get; set; }
        }

        /// <summary>
        /// CreateOrderAsync returns this reply unfiltered, so callers check ErrorCode before using
        /// OrderInfo.
        /// </summary>
        public class CreateOrderResponse : DeliveryResponse
        {
            public static new CreateOrderResponse Create(string content) => Parse<CreateOrderResponse>(content);

            [JsonProperty("orderInfo")] public OrderInfo OrderInfo { get; set; }
        }

        public class GetOrderInfoResponse : DeliveryResponse
        {
            public static new GetOrderInfoResponse Create(string content) => Parse<GetOrderInfoResponse>(content);

            [JsonProperty("orderInfo")] public OrderInfo OrderInfo { get; set; }
        }

        public class GetOrderListResponse : DeliveryResponse
        {
            public static new GetOrderListResponse Create(string content) => Parse<GetOrderListResponse>(content);

            [JsonProperty("orderList")] public List<OrderInfo> OrderList { get; set; }
        }

        public class GetAddressByLocationResponse : DeliveryResponse
        {
            public static new GetAddressByLocationResponse Create(string content) => Parse<GetAddressByLocationResponse>(content);

            [JsonProperty("address")] public Address Address { get; set; }
        }

        public class CheckAddressResponse
        {
            public static CheckAddressResponse Create(string content) => Parse<CheckAddressResponse>(content);

            [JsonProperty("errorCode")] public ErrorCodeEnum ErrorCode { get; set; }
            [JsonProperty("checkResult")] public bool CheckResult { get; set; }
            [JsonProperty("displayMessage")] public string DisplayMessage { get; set; }
        }

        /// <summary>
        /// One loyalty calculation of the basket, as AppDelegate builds it and DatabaseHelper keeps it.
        /// </summary>
        public class CheckinAndCheckCreateOrderResult
        {
            /// <summary>
            /// The loyalty result and the order check are kept together as one pair.
            /// </summary>
            [JsonProperty("checkinResult")] public Bonus.CheckinResult CheckinResult { get; set; }
            [JsonProperty("checkCreateOrderResult")] public CheckCreateOrderResult CheckCreateOrderResult { get; set; }
        }

        #endregion

        #region Бонусы

        /// <summary>
        /// Inside this class the nested ErrorCode hides the outer one, so ErrorCode.Success in
        /// these methods means Bonus.ErrorCode.Success, whose value is 1.
        /// </summary>
        public static class Bonus
        {
            /// <summary>
            /// Unlike the delivery dictionary calls, these methods return the reply unfiltered, and
            /// callers inspect the Bonus ErrorCode themselves.
            /// </summary>
            public static Task<GetCustomerResponse> GetCustomer(string phone, Guid? customerId, string cardNumber = null)
                => PostAsync("bonus/customer", new { phone, customerId, cardNumber }, GetCustomerResponse.Create);

            public static Task<CustomersUpdateResponse> CustomersUpdate(Guid? id, string phone, string name, string email,
                DateTime? birthday, Customer.SexType sex, bool shouldReceivePromoActionsInfo, string cardNumber)
                => PostAsync("bonus/customerUpdate", new { id, phone, name, email, birthday, sex, shouldReceivePromoActionsInfo, cardNumber },
                    CustomersUpdateResponse.Create);

            public static Task<AddCustomerCardResponse> AddCustomerCard(Guid customerId, string track)
                => PostAsync("bonus/addCard", new { customerId, track }, AddCustomerCardResponse.Create);

            public static Task<CheckinOrderResponse> CheckinOrder(string phone, string shortCode)
                => PostAsync("bonus/checkinOrder", new { phone, shortCode }, CheckinOrderResponse.Create);

            public static Task<ActivationResponse> Activation(string phone, bool isCall)
                => PostAsync("bonus/activation", new { phone, isCall }, ActivationResponse.Create);

            /// <summary>
            /// Called with code null to poll whether the confirmation call has come.
            /// </summary>
            public static Task<CheckCodeResponse> CheckCode(string phone, string code, CancellationToken ct)
                => PostAsync("bonus/checkCode", new { phone, code }, CheckCodeResponse.Create, ct);

            /// <summary>
            /// Null unless the server answers Ok or Success.
            /// </summary>
            public static async Task<CheckinResult> CalculateCheckinResultAsync(OrderRequest orderRequest, bool isCalculate, CancellationToken ct)
            {
                // The order request and the calculate flag travel as one object: {"orderRequest":
                // …, "isCalculate": …}.
                var res = await PostAsync("bonus/checkin", new { orderRequest, isCalculate }, CheckinResult.Create, ct);
                // Ok (0) and Success (1) both pass the <= test. Error (2), NotAuthorization (3)
                // and a failed request give null.
                return res != null && res.ErrorCode <= ErrorCode.Success ? res : null;
            }

            public static async Task<List<BonusTransaction>> GetTransactionListAsync(Guid customerId)
            {
                var res = await PostAsync("bonus/transactions", new { customerId }, GetTransactionListResponse.Create);
                // Uses the same acceptance test as the check-in call. The list may still be null
                // if an accepted reply has no transactionList.
                return res != null && res.ErrorCode <= ErrorCode.Success ? res.TransactionList : null;
            }

            /// <summary>
            /// Numbered apart from the delivery ErrorCode: here 0 and 1 are both success values.
            /// PostAsync reads bonus replies through the outer enum only to look for 9999, and none
            /// of these values equals it.
            /// </summary>
            public enum ErrorCode
            {
                Ok = 0,
                Success = 1,
                Error = 2,
                NotAuthorization = 3
            }

            public class BonusResponse
            {
                [JsonProperty("errorCode")] public ErrorCode ErrorCode { get; set; }
                [JsonProperty("errorMessage")] public string ErrorMessage { get; set; }
                [JsonProperty("displayMessage")] public string DisplayMessage { get; set; }
            }

            public class GetCustomerResponse : BonusResponse
            {
                public static GetCustomerResponse Create(string content) => Parse<GetCustomerResponse>(content);

                [JsonProperty("id")] public Guid? Id { get; set; }
                [JsonProperty("name")] public string Name { get; set; }
                [JsonProperty("phone")] public string Phone { get; set; }
                [JsonProperty("email")] public string Email { get; set; }
                [JsonProperty("birthday")] public DateTime? Birthday { get; set; }
                [JsonProperty("sex")] public Customer.SexType Sex { get; set; }
                [JsonProperty("shouldReceivePromoActionsInfo")] public bool ShouldReceivePromoActionsInfo { get; set; }
                [JsonProperty("cards")] public List<GuestCardInfo> Cards { get; set; }
                [JsonProperty("balance")] public decimal Balance { get; set; }
                [JsonProperty("bonusRankName")] public string BonusRankName { get; set; }
                [JsonProperty("bonusRankPercent")] public decimal BonusRankPercent { get; set; }
                [JsonProperty("walletBalanceList")] public List<WalletCodeInfo> WalletBalanceList { get; set; }
            }

            public class CustomersUpdateResponse : BonusResponse
            {
                public static CustomersUpdateResponse Create(string content) => Parse<CustomersUpdateResponse>(content);

                [JsonProperty("customerId")] public Guid CustomerId { get; set; }
                [JsonProperty("walletBalanceList")] public List<WalletCodeInfo> WalletBalanceList { get; set; }
            }

            public class AddCustomerCardResponse : BonusResponse
            {
                public static AddCustomerCardResponse Create(string content) => Parse<AddCustomerCardResponse>(content);

                [JsonProperty("problem")] public string Problem { get; set; }
            }

            public class CheckinOrderResponse : BonusResponse
            {
                public static CheckinOrderResponse Create(string content) => Parse<CheckinOrderResponse>(content);

                [JsonProperty("number")] public string Number { get; set; }
            }

            public class ActivationResponse : BonusResponse
            {
                public static ActivationResponse Create(string content) => Parse<ActivationResponse>(content);

                [JsonProperty("phoneWaitCall")] public string PhoneWaitCall { get; set; }
            }

            public class CheckCodeResponse : BonusResponse
            {
                public static CheckCodeResponse Create(string content) => Parse<CheckCodeResponse>(content);

                [JsonProperty("isWaitCall")] public bool IsWaitCall { get; set; }
            }

            public class GetTransactionListResponse : BonusResponse
            {
                public static GetTransactionListResponse Create(string content) => Parse<GetTransactionListResponse>(content);

                [JsonProperty("transactionList")] public List<BonusTransaction> TransactionList { get; set; }
            }

            public class WalletCodeInfo
            {
                [JsonProperty("code")] public string Code { get; set; }
                [JsonProperty("name")] public string Name { get; set; }
                [JsonProperty("sum")] public decimal Sum { get; set; }
                /// <summary>2 = counted in pieces.</summary>
                [JsonProperty("programType")] public int ProgramType { get; set; }
            }

            public class FreeProductsGroup
            {
                [JsonProperty("productCodes")] public List<string> ProductCodes { get; set; }
                [JsonProperty("sourceActionId")] public Guid SourceActionId { get; set; }
            }

            public class Upsale
            {
                [JsonProperty("productCodes")] public List<string> ProductCodes { get; set; }
                [JsonProperty("sourceActionId")] public Guid SourceActionId { get; set; }
            }

            public class ProgramResult
            {
                [JsonProperty("programId")] public Guid ProgramId { get; set; }
                [JsonProperty("freeProducts")] public List<FreeProductsGroup> FreeProducts { get; set; }
                [JsonProperty("upsales")] public List<Upsale> Upsales { get; set; }
            }

            public class LoyaltyResult
            {
                [JsonProperty("programResults")] public List<ProgramResult> ProgramResults { get; set; }
            }

            public class CheckinResult : BonusResponse
            {
                public static CheckinResult Create(string content) => Parse<CheckinResult>(content);

                [JsonProperty("discountSum")] public decimal DiscountSum { get; set; }
                [JsonProperty("discountSumByPromoCode")] public decimal DiscountSumByPromoCode { get; set; }
                [JsonProperty("promoCode")] public string PromoCode { get; set; }
                [JsonProperty("hintList")] public List<string> HintList { get; set; }
                [JsonProperty("availablePaymentList")] public List<WalletCodeInfo> AvailablePaymentList { get; set; }
                [JsonProperty("loyaltyResult")] public LoyaltyResult LoyaltyResult { get; set; }
            }
        }

        #endregion
    }
}
