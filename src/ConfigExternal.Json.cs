/*
 * Holds the app settings read from an external JSON document through Newtonsoft.Json, binding each
 * JSON key to a property by its JsonProperty name rather than by the property's own name. Many raw
 * values land in private properties and are exposed through computed getters that add fallbacks,
 * lowercase or match strings, or combine several flags, so callers should read the derived
 * property and not the raw one. Some getters also read other classes' state, such as AppConfig
 * defaults, AppSettings.StartSuccessLastDateTime and AppConstant.IsOs, so their result can change
 * between calls even when the JSON does not. Every computed getter recalculates on each access and
 * keeps no cache, and the computed list getters build a new list each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// A key missing from the JSON leaves value-type properties at their defaults (false or 0) and
    /// reference or nullable properties at null. That is why several getters below substitute a
    /// fallback for null, zero or non-positive input instead of trusting the raw value.
    /// </summary>
    public class ConfigExternal
    {
        #region Tabs

        /// <summary>
        /// Tab identifiers as lowercase strings, matching the form TabList returns after it
        /// lowercases the configured entries, so comparisons against TabList work with these
        /// constants as they are.
        /// </summary>
        public static class TabListEnum
        {
            public const string Loyality = "loyality";
            public const string Menu = "menu";
            public const string Profile = "profile";
            public const string Basket = "basket";
            public const string About = "about";
            public const string AboutWeb = "aboutweb";
            public const string Search = "search";
        }

        [JsonProperty("orderTypeRequired")]
        public bool OrderTypeRequired { get; set; }

        /// <summary>
        /// Private, but the JsonProperty attribute still lets Newtonsoft fill it from the tabList
        /// key; callers read it through TabList.
        /// </summary>
        [JsonProperty("tabList")]
        private List<string> tabList { get; set; }

        /// <summary>
        /// With no tabList key the result is Menu, Profile, Basket and About in that order.
        /// Otherwise entries that UtilShared.IsNotNull rejects are dropped and the rest are
        /// lowercased, keeping the configured order and any duplicates, so ["Menu", "BASKET"]
        /// yields ["menu", "basket"]. An empty configured list stays empty and does not fall back
        /// to the default.
        /// </summary>
        public List<string> TabList
        {
            get
            {
                if (tabList == null) return new List<string>
                {
                    TabListEnum.Menu, TabListEnum.Profile,
                    TabListEnum.Basket, TabListEnum.About
                };
                // The filter runs before the lowercasing because ToLower is then called on every
                // entry that remains.
                var list = tabList.Where(x => UtilShared.IsNotNull(x)).ToList();
                list = list.Select(t => t.ToLower()).ToList();
                return list;
            }
        }

        #endregion Tabs

        #region About

        [JsonProperty("organizationEmail")]
        public string OrganizationEmail { get; set; }

        [JsonProperty("userAgreement")]
        public string UserAgreement { get; set; }

        [JsonProperty("nomenclatureRevisionWarning")]
        public string NomenclatureRevisionWarning { get; set; }

        [JsonProperty("vkPageUrl")]
        public string VkPageUrl { get; set; }

        [JsonProperty("facebookPageUrl")]
        public string FacebookPageUrl { get; set; }

        [JsonProperty("instagramPageUrl")]
        public string InstagramPageUr { get; set; }

        [JsonProperty("youtubePageUrl")]
        public string YoutubePageUrl { get; set; }

        #endregion

        #region Menu

        [JsonProperty("productInStopListVisible")]
        public bool ProductInStopListVisible { get; set; }

        [JsonProperty("groupModifierSortAZ")]
        public bool GroupModifierSortAZ { get; set; }

        [JsonProperty("modifierSortAZ")]
        public bool ModifierSortAZ { get; set; }

        [JsonProperty("switcherModifierPriceHidden")]
        public bool SwitcherModifierPriceHidden { get; set; }

        #endregion

        #region URL

        [JsonProperty("deliveryInfoUrl")]
        public string DeliveryInfoUrl { get; set; }

        [JsonProperty("userAgreementUrl")]
        public string UserAgreementUrl { get; set; }

        [JsonProperty("privacyPolicyUrl")]
        public string PrivacyPolicyUrl { get; set; }

        [JsonProperty("contractOfferUrl")]
        public string ContractOfferUrl { get; set; }

        [JsonProperty("defaultSelfServiceDurationInMinutes")]
        public int DefaultSelfServiceDurationInMinutes { get; set; }

        #endregion

        #region Loyality

        [JsonProperty("privateMenuEnabled")]
        public bool PrivateMenuEnabled { get; set; }

        [JsonProperty("marketingActionVisible")]
        public bool MarketingActionVisible { get; set; }

        [JsonProperty("marketingActionSlideInterval")]
        private int? marketingActionSlideInterval { get; set; }
        /// <summary>
        /// Only null or a missing key gives the fallback of 5; an explicit 0 or a negative value
        /// from the JSON is returned unchanged.
        /// </summary>
        public int MarketingActionSlideInterval => marketingActionSlideInterval ?? 5;

        #endregion

        #region Login

        /// <summary>
        /// Raw authorization method names, compared case-sensitively by the two getters below.
        /// </summary>
        [JsonProperty("authorizationType")]
        private List<string> AuthorizationTypeStr { get; set; }

        /// <summary>
        /// True only when the list exists and contains the exact string "call"; a null or empty
        /// list gives false.
        /// </summary>
        public bool AuthorizationTypeCall =>
            AuthorizationTypeStr?.Any(x => x == "call") == true;

        /// <summary>
        /// SMS is the default when nothing is configured: a null or missing list gives true. An
        /// empty list, or one holding only "call", gives false. For example ["call", "sms"] enables
        /// both methods and [] enables neither.
        /// </summary>
        public bool AuthorizationTypeSms =>
            AuthorizationTypeStr?.Any(x => x == "sms") == true || AuthorizationTypeStr == null;

        [JsonProperty("phoneNumberOnlyAuth")]
        public bool PhoneNumberOnlyAuth { get; set; }

        [JsonProperty("saveAddressDisable")]
        public bool SaveAddressDisable { get; set; }

        [JsonProperty("promoCodeAvailable")]
        public bool PromoCodeAvailable { get; set; }

        /// <summary>
        /// A null or missing list makes every one of the four derived flags below false, so no user
        /// part is required.
        /// </summary>
        [JsonProperty("userPartsRequired")]
        public List<string> UserPartsRequired { get; set; }

        /// <summary>
        /// Sex, email and birthday are matched against exact lowercase strings, so "Email" in the
        /// JSON does not count.
        /// </summary>
        public bool UserPartsRequiredSex => UserPartsRequired?.Any(x => x == "sex") == true;

        public bool UserPartsRequiredEmail => UserPartsRequired?.Any(x => x == "email") == true;

        public bool UserPartsRequiredBirthday => UserPartsRequired?.Any(x => x == "birthday") == true;

        /// <summary>
        /// Unlike the three checks above, each entry is lowercased first, so "CardNumber" and
        /// "cardnumber" both set this flag. The null-conditional lets a null entry compare as not
        /// equal.
        /// </summary>
        public bool UserPartsRequiredCardNumber => UserPartsRequired?.Any(x => x?.ToLower() == "cardnumber") == true;

        [JsonProperty("orderSendAuthorizationRequired")]
        public bool OrderSendAuthorizationRequired { get; set; }

        [JsonProperty("userPushNotificationDefault")]
        public bool UserPushNotificationDefault { get; set; }

        [JsonProperty("customerCardDynamic")]
        public bool CustomerCardDynamic { get; set; }

        [JsonProperty("customerCardTimeout")]
        public int CustomerCardTimeout { get; set; }

        [JsonProperty("customerCardEncryptKey")]
        public string CustomerCardEncryptKey { get; set; }

        /// <summary>
        /// Event names are matched by lowercasing each entry, so "Init" and "INIT" both enable the
        /// init event. A null list turns every event flag off.
        /// </summary>
        [JsonProperty("metricaEventList")]
        public List<string> MetricaEventList { get; set; }

        public bool MetricaEventListInitApp =>
            MetricaEventList?.Any(x => x.ToLower() == "init") == true;

        public bool MetricaEventListStartApp =>
            MetricaEventList?.Any(x => x.ToLower() == "start") == true;

        public bool MetricaEventListLoginUser =>
            MetricaEventList?.Any(x => x.ToLower() == "login") == true;

        public bool MetricaEventListGroupSelect =>
            MetricaEventList?.Any(x => x.ToLower() == "group") == true;

        public bool MetricaEventListActionSelect =>
            MetricaEventList?.Any(x => x.ToLower() == "action") == true;

        public bool MetricaEventListProductSelect =>
            MetricaEventList?.Any(x => x.ToLower() == "product") == true;

        public bool MetricaEventListAddBasket =>
            MetricaEventList?.Any(x => x.ToLower() == "basket") == true;

        public bool MetricaEventListCheckoutOrder =>
            MetricaEventList?.Any(x => x.ToLower() == "checkout") == true;

        /// <summary>
        /// Each name is matched as a whole string, so "ordersend" enables only OrderSend and not
        /// OrderSendPrepare, and "ordersendprepare" enables only OrderSendPrepare.
        /// </summary>
        public bool MetricaEventListOrderSendPrepare =>
            MetricaEventList?.Any(x => x.ToLower() == "ordersendprepare") == true;

        public bool MetricaEventListOrderSend =>
            MetricaEventList?.Any(x => x.ToLower() == "ordersend") == true;

        #endregion

        #region Group

        [JsonProperty("checkinOrderAvailable")]
        public bool CheckinOrderAvailable { get; set; }

        [JsonProperty("checkinOrderCameraHidden")]
        public bool CheckinOrderCameraHidden { get; set; }

        [JsonProperty("groupListHidden")]
        public bool GroupListHidden { get; set; }

        [JsonProperty("groupListColumnCount")]
        private int groupListColumnCount { get; set; }
        /// <summary>
        /// Zero, a missing key or a negative value all give one column, so the layout never
        /// receives a non-positive count.
        /// </summary>
        public int GroupListColumnCount => groupListColumnCount > 0 ? groupListColumnCount : 1;

        [JsonProperty("groupListItemHeightAspect")]
        private float groupListItemHeightAspect { get; set; }
        /// <summary>
        /// A missing, zero or negative aspect becomes 2.4. Any positive value is used as given.
        /// </summary>
        public float GroupListItemHeightAspect => groupListItemHeightAspect <= 0f ? 2.4f : groupListItemHeightAspect;

        [JsonProperty("buttonProductListToBasketHidden")]
        public bool ButtonProductListToBasketHidden { get; set; }

        [JsonProperty("searchButtonHidden")]
        public bool SearchButtonHidden { get; set; }

        [JsonProperty("departmentItemCount")]
        private float departmentItemCount { get; set; }
        /// <summary>
        /// Only an exact 0, which includes a missing key, triggers the 3.3 fallback. Negative
        /// values pass through, unlike the non-positive checks on the group list settings above,
        /// and because the comparison is exact a value such as 0.0001 is kept.
        /// </summary>
        public float DepartmentItemCount => !departmentItemCount.Equals(0) ? departmentItemCount : 3.3f;

        [JsonProperty("departmentItemWidthToHeightAspect")]
        private float departmentItemWidthToHeightAspect { get; set; }
        /// <summary>
        /// Same exact-zero rule as DepartmentItemCount, with a fallback of 1.3.
        /// </summary>
        public float DepartmentItemWidthToHeightAspect =>
            !departmentItemWidthToHeightAspect.Equals(0) ? departmentItemWidthToHeightAspect : 1.3f;

        [JsonProperty("departmentFullShowAtStart")]
        public bool DepartmentFullShowAtStart { get; set; }

        #endregion

        #region Card

        [JsonProperty("barcodeCardAvailable")]
        public bool BarcodeCardAvailable { get; set; }

        [JsonProperty("barcodeCardShowNumber")]
        public bool BarcodeCardShowNumber { get; set; }

        #endregion

        #region WorkBreakPlugin

        [JsonProperty("workBreakPluginEnable")]
        public bool WorkBreakPluginEnable { get; set; }

        #endregion

        #region OrderCheckout

        [JsonProperty("deliveryServiceOnBasketHidden")]
        public bool DeliveryServiceOnBasketHidden { get; set; }

        [JsonProperty("textStaticBasketNotification")]
        public string TextStaticBasketNotification { get; set; }

        /// <summary>
        /// Raw order type string; OrderTypeListAvailable turns it into the enum list.
        /// </summary>
        [JsonProperty("orderTypeAvailable")]
        private string OrderTypeAvailableStr { get; set; }

        /// <summary>
        /// Built fresh on every read. "delivery" gives [Delivery], "selfservice" gives
        /// [SelfService], and null or any other value gives both. SelfInside is then appended when
        /// SelfServiceInsideAvailable is true, so "SelfService" with that flag set yields
        /// [SelfService, SelfInside].
        /// </summary>
        public List<OrderTypeEnum> OrderTypeListAvailable
        {
            get
            {
                var list = new List<OrderTypeEnum>();
                // Lowercasing makes the match case-insensitive, and the null-conditional sends a
                // missing value to the default branch.
                switch (OrderTypeAvailableStr?.ToLower())
                {
                    case "delivery":
                        list.Add(OrderTypeEnum.Delivery);
                        break;
                    case "selfservice":
                        list.Add(OrderTypeEnum.SelfService);
                        break;
                    default:
                        list.Add(OrderTypeEnum.Delivery);
                        list.Add(OrderTypeEnum.SelfService);
                        break;
                }
                // Added after the switch, so SelfInside is always the last entry when present and
                // is never the only entry.
                if (SelfServiceInsideAvailable)
                    list.Add(OrderTypeEnum.SelfInside);
                return list;
            }
        }

        [JsonProperty("checkoutOrderShowAlwaysDeliveryTerminal")]
        public bool CheckoutOrderShowAlwaysDeliveryTerminal { get; set; }

        [JsonProperty("deliveryPaymentCashVisible")]
        public bool DeliveryPaymentCashVisible { get; set; }

        [JsonProperty("selfServiceInsideAvailable")]
        public bool SelfServiceInsideAvailable { get; set; }

        [JsonProperty("selfServiceInsideText")]
        public string SelfServiceInsideText { get; set; }

        [JsonProperty("selfServiceInsideDefaultValue")]
        public bool SelfServiceInsideDefaultValue { get; set; }

        [JsonProperty("selfInsideBookTableVisible")]
        public bool SelfInsideBookTableVisible { get; set; }

        [JsonProperty("orderDateTimeHidden")]
        public bool OrderDateTimeHidden { get; set; }
        [JsonProperty("orderDateIsChange")]
        public bool OrderDateIsChange { get; set; }

        [JsonProperty("orderTimeHidden")]
        public bool OrderTimeHidden { get; set; }

        [JsonProperty("orderDateTimeCalcHidden")]
        public bool OrderDateTimeCalcHidden { get; set; }

        [JsonProperty("personCountHidden")]
        public bool PersonCountHidden { get; set; }

        [JsonProperty("commentPayOnlineIdHidden")]
        public bool CommentPayOnlineIdHidden { get; set; }

        [JsonProperty("clearBasketAfterChangeDepartment")]
        public bool ClearBasketAfterChangeDepartment { get; set; }

        /// <summary>
        /// Raw JSON flag; callers read SendOrderBiz, which can override it.
        /// </summary>
        [JsonProperty("sendOrderBiz")]
        private bool SendOrderBizExternal { get; set; }

        /// <summary>
        /// The raw flag applies only when AppConfig.IsBankReviewBuild is false; when that is true
        /// the result is false whatever the JSON says. JsonIgnore keeps this computed value out of
        /// serialized output.
        /// </summary>
        [JsonIgnore]
        public bool SendOrderBiz => !AppConfig.IsBankReviewBuild && SendOrderBizExternal;

        [JsonProperty("checkOrderAddressBeforeSend")]
        public bool CheckOrderAddressBeforeSend { get; set; }

        [JsonProperty("checkWorkTimeBeforeSend")]
        public bool CheckWorkTimeBeforeSend { get; set; }

        [JsonProperty("sendEmailAllOrder")]
        public bool SendEmailAllOrder { get; set; }

        [JsonProperty("sendEmailAllOrderRequired")]
        public bool SendEmailAllOrderRequired { get; set; }

        [JsonProperty("createOrderResultNotConfirmedMessagePhone")]
        public string CreateOrderResultNotConfirmedMessagePhone { get; set; }

        [JsonProperty("createOrderResultNotConfirmedMessage")]
        public string CreateOrderResultNotConfirmedMessage { get; set; }

        [JsonProperty("createOrderResultConfirmedMessage")]
        public string CreateOrderResultConfirmedMessage { get; set; }

        [JsonProperty("createOrderResultSelfServiceConfirmedMessage")]
        public string CreateOrderResultSelfServiceConfirmedMessage { get; set; }

        [JsonProperty("createPrepareOrderResultConfirmedMessage")]
        public string CreatePrepareOrderResultConfirmedMessage { get; set; }

        [JsonProperty("createPrepareOrderResultSelfServiceConfirmedMessage")]
        public string CreatePrepareOrderResultSelfServiceConfirmedMessage { get; set; }

        [JsonProperty("noCallLayoutHidden")]
        public bool NoCallLayoutHidden { get; set; }

        [JsonProperty("noCallLayoutDefault")]
        public bool NoCallLayoutDefault { get; set; }

        [JsonProperty("needCutleryVisible")]
        public bool NeedCutleryVisible { get; set; }

        [JsonProperty("needCutleryDefault")]
        public bool NeedCutleryDefault { get; set; }

        [JsonProperty("contactlessDeliveryHidden")]
        public bool ContactlessDeliveryHidden { get; set; }

        [JsonProperty("preorderDeliveryMaxDay")]
        public int? preorderDeliveryMaxDay { get; set; }
        /// <summary>
        /// A null or missing value defers to AppConfig.PreorderDeliveryMaxDay; an explicit 0 is
        /// kept as 0.
        /// </summary>
        public int PreorderDeliveryMaxDay => preorderDeliveryMaxDay ?? AppConfig.PreorderDeliveryMaxDay;

        [JsonProperty("privacyPolicyUrlInOrderCheckout")]
        public bool PrivacyPolicyUrlInOrderCheckout { get; set; }

        [JsonProperty("contractOfferUrlInOrderCheckout")]
        public bool ContractOfferUrlInOrderCheckout { get; set; }

        [JsonProperty("addressOnMapDisable")]
        public bool AddressOnMapDisable { get; set; }

        [JsonProperty("courierLocationButtonVisible")]
        public bool CourierLocationButtonVisible { get; set; }

        #endregion

        #region Feedback

        [JsonProperty("feedbackButtonHidden")]
        public bool FeedbackButtonHidden { get; set; }

        #endregion

        #region OrderStatus

        [JsonProperty("orderStatusUpdateAfterOpenForm")]
        public bool OrderStatusUpdateAfterOpenForm { get; set; }

        [JsonProperty("orderListStatusUpdateAfterOpenForm")]
        public bool OrderListStatusUpdateAfterOpenForm { get; set; }

        [JsonProperty("orderListStatusAutoUpdateInterval")]
        public int OrderListStatusAutoUpdateInterval { get; set; }

        [JsonProperty("orderStatusAutoUpdateInterval")]
        public int OrderStatusAutoUpdateInterval { get; set; }

        [JsonProperty("historyOrderRepeatButtonHidden")]
        public bool HistoryOrderRepeatButtonHidden { get; set; }

        #endregion

        #region SplashScreen

        [JsonProperty("splashScreenUrl")]
        private string splashScreenUrl { get; set; }
        /// <summary>
        /// The getter turns null into an empty string so callers can test it without a null check.
        /// The setter stores whatever it is given, including null, and the next read still returns
        /// the empty string.
        /// </summary>
        public string SplashScreenUrl
        {
            get => splashScreenUrl ?? string.Empty;
            set => splashScreenUrl = value;
        }

        #endregion

        #region Location

        [JsonProperty("groupNameHidden")]
        public bool GroupNameHidden { get; set; }

        [JsonProperty("deliveryDurationHidden")]
        public bool DeliveryDurationHidden { get; set; }

        [JsonProperty("deliveryAvailableMaxDistance")]
        public int? DeliveryAvailableMaxDistance { get; set; }

        [JsonProperty("deliveryAvailableDistanceNegative")]
        public bool DeliveryAvailableDistanceNegative { get; set; }

        [JsonProperty("locationOnlyGpsProvider")]
        public bool LocationOnlyGpsProvider { get; set; }

        #endregion

        #region Payment

        [JsonProperty("platiusAgreementUrl")]
        public string PlatiusAgreementUrl { get; set; }

        [JsonProperty("apiAlfabank")]
        public string ApiAlfabank { get; set; }

        [JsonProperty("alfabankProcessingEventCheckPaymentRequired")]
        public string AlfabankProcessingEventCheckPaymentRequired { get; set; }

        [JsonProperty("alfabankProcessingEventRedirectNoInput")]
        public string AlfabankProcessingEventRedirectNoInput { get; set; }

        [JsonProperty("alfabankIsServerProcessing")]
        public bool AlfabankIsServerProcessing { get; set; }

        [JsonProperty("alfabankPaymentInfoUrl")]
        public string AlfabankPaymentInfoUrl { get; set; }

        [JsonProperty("alfabankPaymentInfoInOrderCheckout")]
        public bool AlfabankPaymentInfoInOrderCheckout { get; set; }

        /// <summary>
        /// Raw provider name as written in the JSON; read OnlinePayType for the parsed value.
        /// </summary>
        [JsonProperty("onlinePayType")]
        public string OnlinePayTypeStr { get; set; }

        /// <summary>
        /// The provider name is lowercased before matching, so "CloudPayments" gives CloudPayments.
        /// Null, an empty string or any name without a case here gives None. A provider is
        /// recognised only if it has a case label in this switch.
        /// </summary>
        [JsonIgnore]
        public OnlinePayType OnlinePayType
        {
            get
            {
                switch (OnlinePayTypeStr?.ToLower())
                {
                    case "alfabank":
                        return DeliveryMobile.OnlinePayType.Alfabank;
                    case "rfi":
                        return DeliveryMobile.OnlinePayType.Rfi;
                    case "cloudpayments":
                        return DeliveryMobile.OnlinePayType.CloudPayments;
                    case "tinkoff":
                        return DeliveryMobile.OnlinePayType.Tinkoff;
                    case "bepaid":
                        return DeliveryMobile.OnlinePayType.Bepaid;
                    case "liqpay":
                        return DeliveryMobile.OnlinePayType.Liqpay;
                    case "sberbank":
                        return DeliveryMobile.OnlinePayType.Sberbank;
                    case "paysera":
                        return DeliveryMobile.OnlinePayType.Paysera;
                    case "yandexkassa":
                        return DeliveryMobile.OnlinePayType.YandexKassa;
                    case "ecommpay":
                        return DeliveryMobile.OnlinePayType.Ecommpay;
                    default:
                        return DeliveryMobile.OnlinePayType.None;
                }
            }
        }

        [JsonProperty("onlinePayTypeCode")]
        public string OnlinePayTypeCode { get; set; }

        [JsonProperty("onlinePaySaveCardHidden")]
        public bool OnlinePaySaveCardHidden { get; set; }

        [JsonProperty("onlinePayAgreementUrl")]
        public string OnlinePayAgreementUrl { get; set; }

        [JsonProperty("onlinePayAgreementInOrderCheckout")]
        public bool OnlinePayAgreementInOrderCheckout { get; set; }

        [JsonProperty("onlinePayOnlyTerminal")]
        public bool OnlinePayOnlyTerminal { get; set; }

        [JsonProperty("paymentCashPromoImageUrl")]
        public string PaymentCashPromoImageUrl { get; set; }

        [JsonProperty("paymentCardCourierPromoImageUrl")]
        public string PaymentCardCourierPromoImageUrl { get; set; }

        [JsonProperty("paymentCardOnlinePromoImageUrl")]
        public string PaymentCardOnlinePromoImageUrl { get; set; }

        #endregion

        #region Bonus

        [JsonProperty("bonusInfoUrl")]
        public string BonusInfoUrl { get; set; }

        [JsonProperty("bonusDescription")]
        public string BonusDescription { get; set; }

        [JsonProperty("bonusAvailable")]
        public bool BonusAvailable { get; set; }

        [JsonProperty("bonusDecimalPlaces")]
        public int BonusDecimalPlaces { get; set; }

        [JsonProperty("bonusHistoryDisable")]
        public bool BonusHistoryDisable { get; set; }

        #endregion

        #region OtherContent

        [JsonProperty("aboutFormUrl")]
        public string AboutFormUrl { get; set; }

        [JsonProperty("otherAccountApiUrl")]
        public string OtherAccountApiUrl { get; set; }

        [JsonProperty("otherAccountNewsPartUrl")]
        public string OtherAccountNewsPartUrl { get; set; }

        [JsonProperty("otherAccountReviewPartUrl")]
        public string OtherAccountReviewPartUrl { get; set; }

        [JsonProperty("otherAccountSendReviewPartUrl")]
        public string OtherAccountSendReviewPartUrl { get; set; }

        [JsonProperty("otherAccountContactPartUrl")]
        public string OtherAccountContactPartUrl { get; set; }

        #endregion

        #region OtherMenu

        [JsonProperty("menuNotificationVisible")]
        public bool MenuNotificationVisible { get; set; }

        [JsonProperty("menuBarCodeVisible")]
        private bool menuBarCodeVisible { get; set; }
        /// <summary>
        /// The raw flag alone is not enough: the bar code menu item shows only when it is set and
        /// at least one of CheckinOrderAvailable or BarcodeCardAvailable is true. Enabling it
        /// without either feature keeps it hidden.
        /// </summary>
        public bool MenuBarCodeVisible => menuBarCodeVisible && (CheckinOrderAvailable || BarcodeCardAvailable);

        [JsonProperty("menuBookTableVisible")]
        public bool MenuBookTableVisible { get; set; }

        [JsonProperty("barCodeType")]
        public string BarCodeTypeStr { get; set; }

        /// <summary>
        /// Exact, case-sensitive match: only "qr" selects QR, while "QR", null or any other value
        /// gives Code128.
        /// </summary>
        public BarCodeTypeEnum BarCodeType => BarCodeTypeStr == "qr" ? BarCodeTypeEnum.QR : BarCodeTypeEnum.Code128;

        [JsonProperty("menuFeedbackUrl")]
        public string MenuFeedbackUrl { get; set; }

        [JsonProperty("menuFeedbackType")]
        public string MenuFeedbackType { get; set; }

        [JsonProperty("feedbackRankDefault")]
        public int FeedbackRankDefault { get; set; }

        [JsonProperty("feedbackAfterOrderSendPause")]
        public int FeedbackAfterOrderSendPause { get; set; }

        [JsonProperty("menuExternalUrl")]
        public string MenuExternalUrl { get; set; }

        [JsonProperty("menuExternalTitle")]
        public string MenuExternalTitle { get; set; }

        [JsonProperty("menuExternalDescription")]
        public string MenuExternalDescription { get; set; }

        [JsonProperty("menuFreeProductVisible")]
        public bool MenuFreeProductVisible { get; set; }

        #endregion

        #region System

        [JsonProperty("apiUrl")]
        public string ApiUrl { get; set; }

        [JsonProperty("apiUrl2")]
        public string ApiUrl2 { get; set; }

        [JsonProperty("nomenclatureDownloadGap")]
        public int NomenclatureDownloadGap { get; set; }

        [JsonProperty("configDownloadGap")]
        public int ConfigDownloadGap { get; set; }

        /// <summary>
        /// The JSON key configDownloadFailMax binds to DownloadFailMax. The binding follows the key
        /// string in the attribute, not the property name.
        /// </summary>
        [JsonProperty("configDownloadFailMax")]
        public int DownloadFailMax { get; set; }

        [JsonProperty("loggingFullEnable")]
        public bool LoggingFullEnable { get; set; }

        /// <summary>
        /// The per-platform build numbers and links are private. The UpdateData region exposes the
        /// one for the running platform, and a missing key leaves a build number at 0.
        /// </summary>
        [JsonProperty("updateMinBuildAndroid")]
        private int UpdateMinBuildAndroid { get; set; }

        [JsonProperty("updateMinBuildAndroidRecommended")]
        private int UpdateMinBuildAndroidRecommended { get; set; }

        [JsonProperty("updateMinBuildIos")]
        private int UpdateMinBuildIos { get; set; }

        [JsonProperty("updateMinBuildIosRecommended")]
        private int UpdateMinBuildIosRecommended { get; set; }

        [JsonProperty("updateLinkAndroid")]
        private string UpdateLinkAndroid { get; set; }

        [JsonProperty("updateLinkIos")]
        private string UpdateLinkIos { get; set; }

        [JsonProperty("updateNotification")]
        public string UpdateNotification { get; set; }

        [JsonProperty("yandexAppMetricaApiKey")]
        private string YandexAppMetricaApiKeyExternal { get; set; }

        /// <summary>
        /// Uses the AppConfig key whenever UtilShared.IsNull reports the JSON value as null, so a
        /// configured key overrides the built-in one only when present.
        /// </summary>
        public string YandexAppMetricaApiKey => UtilShared.IsNull(YandexAppMetricaApiKeyExternal) ?
            AppConfig.YandexAppMetricaApiKey : YandexAppMetricaApiKeyExternal;

        [JsonProperty("appsFlyerDevKey")]
        private string appsFlyerDevKey { get; set; }
        /// <summary>
        /// The dev key is returned only when AppleAppId is set. Without an Apple app id the getter
        /// returns null even if appsFlyerDevKey is present, and this holds on either platform.
        /// </summary>
        public string AppsFlyerDevKey => UtilShared.IsNull(AppleAppId) ? null : appsFlyerDevKey;

        [JsonProperty("appleAppId")]
        public string AppleAppId { get; set; }

        [JsonProperty("googleMapsApiKey")]
        private string GoogleMapsApiKeyExternal { get; set; }
        /// <summary>
        /// Same fallback rule as YandexAppMetricaApiKey, using AppConfig.GoogleMapsApiKey when the
        /// JSON value is null.
        /// </summary>
        public string GoogleMapsApiKey => UtilShared.IsNull(GoogleMapsApiKeyExternal) ?
            AppConfig.GoogleMapsApiKey : GoogleMapsApiKeyExternal;

        [JsonProperty("emailService")]
        public string EmailService { get; set; }

        [JsonProperty("emailServiceExternal")]
        public string EmailServiceExternal { get; set; }

        /// <summary>
        /// Encrypted sender mail settings, readable only through EmailOrderFromList.
        /// </summary>
        [JsonProperty("emailOrderFromEncrypt")]
        private string EmailOrderFromEncrypt { get; set; }

        /// <summary>
        /// Decodes on every read. It AES-decrypts the raw string with a key built by reversing a
        /// fixed string, decodes the plaintext as Base64, reads the bytes as UTF-8 text and
        /// deserializes that JSON into SmtpSettings entries. Each stage that UtilShared.IsNull
        /// rejects returns null, so null means no usable settings rather than an empty list.
        /// </summary>
        public List<SmtpSettings> EmailOrderFromList
        {
            get
            {
                if (UtilShared.IsNull(EmailOrderFromEncrypt)) return null;
                var base64Str = AesCrypt.DecryptString(
                    EmailOrderFromEncrypt,
                    UtilShared.ReverseString("EMAIL_ORDER_AES_KEY_PLACEHOLDER"));
                if (UtilShared.IsNull(base64Str)) return null;
                // Only the final deserialization sits inside the try, so an exception raised by
                // the decrypt or Base64 steps is not caught by this getter.
                var bytes = Convert.FromBase64String(base64Str);
                if (bytes == null) return null;
                // The variable is reused, and from here it holds the decoded JSON text rather than
                // Base64.
                base64Str = System.Text.Encoding.UTF8.GetString(bytes);
                if (UtilShared.IsNull(base64Str)) return null;
                try
                {
                    // Any deserialization exception is swallowed and reported as null, the same
                    // result as having no settings at all.
                    return JsonConvert.DeserializeObject<List<SmtpSettings>>(base64Str);
                }
                catch
                {
                    return null;
                }
            }
        }

        #endregion

        #region Task

        [JsonProperty("isLockAppTask")]
        public bool IsLockAppTask { get; set; }

        [JsonProperty("lockAppText")]
        public string LockAppText { get; set; }

        [JsonIgnore]
        public bool IsDeleteAllPhotoTask
        {
            // True when the time parsed from deleteAllPhotoTask is later than
            // AppSettings.StartSuccessLastDateTime. If the key is missing or parsing fails,
            // TryParse leaves time at DateTime.MinValue, and no time is earlier than that, so the
            // result is false. A task time one day after the last successful start gives true
            // until that start time moves past it. Parsing uses the current culture.
            get
            {
                DateTime.TryParse(DeleteAllPhotoTaskStr, out var time);
                return AppSettings.StartSuccessLastDateTime < time;
            }
        }

        [JsonProperty("deleteAllPhotoTask")]
        private string DeleteAllPhotoTaskStr { get; set; }

        [JsonIgnore]
        public bool IsDeleteAllAddressTask
        {
            // Same rule as IsDeleteAllPhotoTask, applied to the deleteAllAddressTask time; a
            // missing or unparsable value gives false.
            get
            {
                DateTime.TryParse(DeleteAllAddressTaskStr, out var time);
                return AppSettings.StartSuccessLastDateTime < time;
            }
        }

        [JsonProperty("deleteAllAddressTask")]
        private string DeleteAllAddressTaskStr { get; set; }

        [JsonIgnore]
        public bool IsUpdateNomenclatureTask
        {
            // Same rule as IsDeleteAllPhotoTask, applied to the updateNomenclatureTask time; a
            // missing or unparsable value gives false.
            get
            {
                DateTime.TryParse(UpdateNomenclatureTaskStr, out var time);
                return AppSettings.StartSuccessLastDateTime < time;
            }
        }

        [JsonProperty("updateNomenclatureTask")]
        private string UpdateNomenclatureTaskStr { get; set; }

        #endregion

        #region RevisionServer

        [JsonProperty("revisionServer")]
        public RevisionState RevisionServer { get; set; }

        #endregion

        #region UpdateData

        /// <summary>
        /// When AppConstant.IsOs is true, the Ios-suffixed values are used, otherwise the Android
        /// ones. The three getters here make the same choice, so a build number and its link always
        /// come from the same platform's keys.
        /// </summary>
        [JsonIgnore]
        public int UpdateMinBuild => AppConstant.IsOs ? UpdateMinBuildIos : UpdateMinBuildAndroid;
        [JsonIgnore]
        public int UpdateMinBuildRecommended => AppConstant.IsOs ?
            UpdateMinBuildIosRecommended : UpdateMinBuildAndroidRecommended;
        [JsonIgnore]
        public string UpdateLink => AppConstant.IsOs ? UpdateLinkIos : UpdateLinkAndroid;

        #endregion
    }
}
