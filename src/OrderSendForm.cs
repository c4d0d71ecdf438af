/*
 * Runs the final order submission over four panels (progress, payment WebView, card entry and
 * completion), which ShowState switches. OnCreate starts SendOrderAsync, which builds an
 * OrderRequest from the intent extras and the basket and checks it with the server. It then either
 * creates the order at once or hands control to an IOnlinePayHelper chosen by the configured
 * gateway. The helper's events drive the panels and, on OnComplete, call CreateOrderAsync.
 * Failures reported by the server or the helper end in ReturnError, which closes the screen with a
 * message for the checkout form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// Sends the order built from the checkout extras and the basket: checks it on the server,
    /// takes an online card payment through the configured gateway helper when that payment type
    /// was chosen, creates the order, sends the order e-mail where the config asks, keeps it in
    /// the history and empties the basket. Success is shown here; an error goes back to
    /// OrderCheckoutPayForm as ResultFromActivity "OrderSend" with paramMessage and paramIsCall.
    /// </summary>
    [Activity(Label = "Отправка заказа", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class OrderSendForm : Activity
    {
        private Button btnBack;
        private LinearLayout vProcess;
        private WebView wvPayment;
        private LinearLayout vCard;
        private LinearLayout vComplete;
        private ImageView pbBusy;
        private TextView lblCardMessage;

        /// <summary>
        /// Read once in OnCreate; all later decisions in this screen use this snapshot of the
        /// external config.
        /// </summary>
        private ConfigExternal configExternal;
        private OrderRequest orderRequest;
        private IOnlinePayHelper payHelper;
        /// <summary>
        /// The amount the card or cash must cover: paramSum minus the bonus wallets. It is set in
        /// BuildOrderRequest and then used by the online-pay test, the gateway helper, the card
        /// title and any refund.
        /// </summary>
        private decimal paySum;
        /// <summary>
        /// Set only when the gateway reports completion. CreateOrderAsync refunds only when this is
        /// true.
        /// </summary>
        private bool isPaid;
        /// <summary>
        /// Set when the success panel shows. Until then the back button does nothing.
        /// </summary>
        private bool isComplete;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.OrderSendForm);
            Util.UtilContext = this;
            configExternal = AppConfig.External;

            btnBack = FindViewById<Button>(Resource.Id.btnOrderSendBack);
            vProcess = FindViewById<LinearLayout>(Resource.Id.vOrderSendProcess);
            pbBusy = FindViewById<ImageView>(Resource.Id.pbOrderSend);
            TextView lblProcess = FindViewById<TextView>(Resource.Id.lblOrderSendProcess);
            wvPayment = FindViewById<WebView>(Resource.Id.wvOrderSendPayment);
            vCard = FindViewById<LinearLayout>(Resource.Id.vOrderSendCard);
            vComplete = FindViewById<LinearLayout>(Resource.Id.vOrderSendComplete);
            lblCardMessage = FindViewById<TextView>(Resource.Id.lblOrderSendCardMessage);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(lblProcess, lblCardMessage);
            pbBusy.SetColor(AppColor.FormTextListView);

            btnBack.Text = AppLocalization.OrderSendForm.btnBack.ToUpper(AppConfig.CaptionTextUpper);
            lblProcess.Text = AppLocalization.OrderSendForm.lblDescription;
            btnBack.Click += (s, e) => OnBackPressed();

            // Not awaited, so OnCreate returns while the server check is still running.
            SendOrderAsync();
        }

        public override void OnBackPressed()
        {
            // While the order is on its way there is nothing to go back to.
            if (isComplete)
            {
                ShowMain(typeof(GroupListActivityGroup).Name);
            }
        }

        #region Отправка заказа

        private async void SendOrderAsync()
        {
            ShowState(vProcess);
            // Must run before the online-pay test below, because it is what sets paySum.
            orderRequest = BuildOrderRequest();

            var check = await ApiDeliveryWorker.CheckCreateOrderAsync(orderRequest, CancellationToken.None);
            // A missing check result is reported with the call flag on. A problem text from the
            // server is shown as it is, without the flag.
            if (check == null)
            {
                ReturnError(AppLocalization.OrderSendForm.OrderSendError, true);
                return;
            }
            if (UtilShared.IsNotNull(check.Problem))
            {
                ReturnError(check.Problem, false);
                return;
            }

            // Online payment needs all three of these: the chosen payment code equals the
            // configured online code, a gateway is configured, and something is left after
            // bonuses. An order paid fully by bonus wallets has paySum 0 and skips the gateway.
            bool isOnlinePay = Intent.GetStringExtra("paramPaymentType") == configExternal.OnlinePayTypeCode
                && configExternal.OnlinePayType != OnlinePayType.None && paySum > 0;
            if (isOnlinePay)
            {
                // Returns without creating the order; the helper's OnComplete handler calls
                // CreateOrderAsync later.
                StartPayment();
                return;
            }

            await CreateOrderAsync();
        }

        /// <summary>
        /// Builds the order like AppDelegate's loyalty request (product lines of the basket at the
        /// terminal price), plus the recipient, time, comment and payments from the extras.
        /// </summary>
        private OrderRequest BuildOrderRequest()
        {
            // A local reader for JSON extras. A missing key becomes an empty string, and any parse
            // failure gives null rather than an exception.
            T read<T>(string key) where T : class
            {
                try { return JsonConvert.DeserializeObject<T>(Intent.GetStringExtra(key) ?? string.Empty); }
                catch { return null; }
            }

            bool isSelfService = Intent.GetBooleanExtra("paramIsSelfService", false);
            var terminal = read<DeliveryTerminal>("paramTerminal");
            var checkinResult = read<ApiDeliveryWorker.Bonus.CheckinResult>("paramCheckinResult");
            var bonusList = read<List<ApiDeliveryWorker.Bonus.WalletCodeInfo>>("paramBonusPaymentList") ?? new List<ApiDeliveryWorker.Bonus.WalletCodeInfo>();
            // paramPhone gets "+7" put in front of it, so a missing extra gives just "+7".
            string phone = "+7" + Intent.GetStringExtra("paramPhone");
            string comment = Intent.GetStringExtra("paramComment");
            // The date is parsed with en-US rules. A missing or unparsable value falls back to the
            // current time.
            if (!DateTime.TryParse(Intent.GetStringExtra("paramDeliveryDate"), CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out DateTime deliveryDate))
            {
                deliveryDate = DateTime.Now;
            }

            // Only the product lines of the basket become order items. FullSum below also adds up
            // only these lines.
            var basketList = DatabaseHelper.GetBasketList().Where(x => x.ItemType == BasketItemType.Product).ToList();
            var items = basketList.Select(OrderItem.FromBasket).ToList();

            // The card or cash pays what the bonus wallets leave.
            decimal bonusSum = bonusList.Sum(x => x.Sum);
            // For example, paramSum 1000 with wallets of 200 and 100 gives paySum 700, three
            // payment items (two bonus lines and one of 700) and Bonus 300.
            paySum = Convert.ToDecimal(Intent.GetDoubleExtra("paramSum", 0)) - bonusSum;
            var paymentItems = bonusList.Select(x => new PaymentItem { PaymentType = new PaymentType { Code = x.Code, Name = x.Name, IsBonusWallet = true }, Sum = x.Sum }).ToList();
            // The chosen payment type always gets a line, placed last, carrying whatever the
            // wallets leave.
            paymentItems.Add(new PaymentItem { PaymentType = new PaymentType { Code = Intent.GetStringExtra("paramPaymentType"), Name = Intent.GetStringExtra("paramPaymentName") }, Sum = paySum });

            // A missing or unparsable interval id stays Guid.Empty and is sent as null below.
            Guid.TryParse(Intent.GetStringExtra("paramDeliveryIntervalId"), out Guid deliveryIntervalId);

            // ExternalId is a new Guid each time this runs, and StartPayment uses it as the
            // gateway order number. Address is read only for delivery orders, and PersonsCount
            // defaults to 1.
            return new OrderRequest
            {
                Customer = new Customer { Id = AppSettings.BonusSystem.CustomerId, Name = Intent.GetStringExtra("paramName"), Phone = phone },
                DeliveryTerminalId = terminal?.Id,
                DeliveryRestaurantName = terminal?.Name,
                TerminalAvailableList = AppSettings.TerminalIdActiveList,
                RequestSource = Enum.GetName(typeof(RequestSourceEnum), RequestSourceEnum.OrderSend),
                PromoCode = configExternal.PromoCodeAvailable && UtilShared.IsNotNull(AppSettings.PromoCode) ? AppSettings.PromoCode : null,
                Discount = checkinResult?.DiscountSum ?? 0,
                IsBonus = bonusSum > 0,
                Bonus = bonusSum,
                NoCall = Intent.GetBooleanExtra("paramNoCall", false),
                IsSelfInside = Intent.GetBooleanExtra("paramIsSelfInside", false),
                HowTimesPeriodType = (OrderRequestCustomData.HowTimesPeriodTypeEnum)Intent.GetIntExtra("paramHowTimesPeriodType", 0),
                DeliveryIntervalId = deliveryIntervalId == Guid.Empty ? (Guid?)null : deliveryIntervalId,
                OrderCount = Intent.GetIntExtra("paramOrderCount", 0),
                OrderDuration = Intent.GetIntExtra("paramOrderDuration", 0),
                CustomCheckFirst = Intent.GetStringExtra("paramCustomCheckFirst"),
                CustomCheckSecond = Intent.GetStringExtra("paramCustomCheckSecond"),
                IsGooglePay = UtilShared.IsNotNull(Intent.GetStringExtra("paramGooglePayGateway")),
                DateSort = DateTime.Now,
                Order = new Order
                {
                    ExternalId = Guid.NewGuid(),
                    DateCreate = DateTime.Now,
                    Date = string.Format("{0:yyyy-MM-dd HH:mm:ss zzz}", deliveryDate),
                    Phone = phone,
                    FullSum = basketList.Sum(x => x.Sum),
                    Items = items,
                    IsSelfService = isSelfService,
                    OrderType = isSelfService ? OrderType.SelfServiceOrder : OrderType.DeliveryOrder,
                    Address = isSelfService ? null : read<Address>("paramAddress"),
                    PaymentItems = paymentItems,
                    PointOfSaleGroupName = terminal?.DeliveryGroupName,
                    PersonsCount = Intent.GetIntExtra("paramPersonsCount", 1),
                    Comment = comment,
                    CommentOriginal = comment
                }
            };
        }

        /// <summary>
        /// The server order, or failing that the order e-mail when the config makes the e-mail an
        /// order channel (sendOrderBiz off or sendEmailAllOrderRequired). A paid order that cannot
        /// be sent is refunded.
        /// </summary>
        private async Task CreateOrderAsync()
        {
            // Shown again because this is also reached from the payment WebView or the card panel.
            ShowState(vProcess);

            var response = await ApiDeliveryWorker.CreateOrderAsync(orderRequest, CancellationToken.None);
            // An error code or a missing response leaves orderInfo null, which counts as not sent.
            var orderInfo = response?.ErrorCode == ApiDeliveryWorker.ErrorCode.Success ? response.OrderInfo : null;
            bool isSent = orderInfo != null;

            // The e-mail goes out for every order when SendEmailAllOrder is on, and otherwise only
            // as a fallback after the server order failed.
            if (configExternal.SendEmailAllOrder || !isSent)
            {
                bool isEmailSent = await new EmailHelper().SendOrderEmail(orderRequest, orderInfo);
                // The e-mail alone counts as a sent order only when SendOrderBiz is off or the
                // e-mail is required. For example, a failed server order with the e-mail sent,
                // SendOrderBiz on and the e-mail not required still leaves isSent false.
                isSent = isSent || (isEmailSent && (!configExternal.SendOrderBiz || configExternal.SendEmailAllOrderRequired));
            }

            if (!isSent)
            {
                string message = UtilShared.IsNotNull(response?.DisplayMessage) ? response.DisplayMessage : AppLocalization.OrderSendForm.OrderSendError;
                // The call flag is on only when no response came back at all.
                bool isCall = response == null;
                // A failed order that was already paid is refunded for paySum. If the refund also
                // fails, the message asks the user to call.
                if (payHelper != null && isPaid)
                {
                    bool isRefund = await payHelper.RefundAsync(paySum);
                    message = isRefund ? AppLocalization.OrderSendForm.OrderSendErrorRefund : AppLocalization.OrderSendForm.OrderSendErrorRefundCall;
                    isCall = !isRefund;
                }
                ReturnError(message, isCall);
                return;
            }

            // Only the online-pay flow has a helper here, and only a server order has a number to
            // attach to the payment.
            if (payHelper != null && UtilShared.IsNotNull(orderInfo?.Number))
            {
                await payHelper.AddOrderNumberAsync(orderInfo.Number);
            }

            // The order is stored in history and announced before the basket is cleared, so an
            // emptied basket always follows a saved order.
            var history = new History(orderRequest);
            history.UpdateSavedProperties(orderInfo);
            var historyList = DatabaseHelper.GetHistoryList();
            historyList.Add(history);
            DatabaseHelper.SaveHistoryList(historyList);
            AppDelegate.Sender?.RaiseEventChangeOrder(history, AppProcessStatusType.None);

            // Clearing the basket, dropping the promo code and raising the basket event happen
            // only after a successful send.
            DatabaseHelper.ClearBasket();
            AppSettings.PromoCode = null;
            this.RaiseEventChangeBasket(null);

            ShowComplete(orderInfo);
        }

        #endregion

        #region Онлайн оплата

        private void StartPayment()
        {
            // The order's ExternalId as 32 hex digits without hyphens serves as the gateway order
            // number.
            string orderNum = orderRequest.Order.ExternalId.Value.ToString("N");
            string rebillId = Intent.GetStringExtra("paramCardOnlineRebillId");
            bool isRecurrent = Intent.GetBooleanExtra("paramSaveCardOnline", false);

            // Alfabank, CloudPayments and Rfi get only the number, sum and request. The other
            // gateways also get the saved card's rebillId and the save-card flag.
            switch (configExternal.OnlinePayType)
            {
                case OnlinePayType.Sberbank: payHelper = new SberbankHelper(orderNum, paySum, rebillId, isRecurrent, orderRequest); break;
                case OnlinePayType.Tinkoff: payHelper = new TinkoffHelper(orderNum, paySum, rebillId, isRecurrent, orderRequest); break;
                case OnlinePayType.Alfabank: payHelper = new AlfabankHelper(orderNum, paySum, orderRequest); break;
                case OnlinePayType.YandexKassa: payHelper = new YandexKassaHelper(orderNum, paySum, rebillId, isRecurrent, orderRequest); break;
                case OnlinePayType.Liqpay: payHelper = new LiqpayHelper(orderNum, paySum, rebillId, isRecurrent, orderRequest); break;
                case OnlinePayType.Bepaid: payHelper = new BepaidHelper(orderNum, paySum, rebillId, isRecurrent, orderRequest); break;
                case OnlinePayType.CloudPayments: payHelper = new CloudPaymentsHelper(orderNum, paySum, orderRequest); break;
                case OnlinePayType.Ecommpay: payHelper = new EcommpayHelper(orderNum, paySum, rebillId, isRecurrent, orderRequest); break;
                case OnlinePayType.Paysera: payHelper = new PayseraHelper(orderNum, paySum, rebillId, isRecurrent, orderRequest); break;
                case OnlinePayType.Rfi: payHelper = new RfiHelper(orderNum, paySum, orderRequest); break;
            }

            // The helpers raise their events from timers too, so every handler moves to the UI
            // thread.
            payHelper.OnError += (message, isCall) => RunOnUiThread(() => ReturnError(message, isCall));
            // isPaid is set before CreateOrderAsync, so a send that then fails refunds the
            // payment.
            payHelper.OnComplete += (payId, isConfirmed) => RunOnUiThread(async () =>
            {
                isPaid = true;
                orderRequest.IsOnlinePayConfirmed = isConfirmed;
                orderRequest.OnlinePayOrderId = payId;
                await CreateOrderAsync();
            });
            // A null body means a plain page load; otherwise the body is posted as UTF-8 bytes.
            payHelper.ForceWebViewLoadUrl += (url, body, contentType) => RunOnUiThread(() =>
            {
                ShowState(wvPayment);
                if (body == null)
                    wvPayment.LoadUrl(url);
                else
                    wvPayment.PostUrl(url, Encoding.UTF8.GetBytes(body));
            });
            payHelper.ForceWebViewStopLoading += () => RunOnUiThread(() => wvPayment.StopLoading());
            payHelper.ForceStateToProcess += () => RunOnUiThread(() => ShowState(vProcess));
            payHelper.ForceStateToWebView += () => RunOnUiThread(() => ShowState(wvPayment));
            payHelper.ForceStateToCard += (message) => RunOnUiThread(() => ShowCard(message));

            btnBack.Text = AppLocalization.OrderSendForm.lblCaption.ToUpper(AppConfig.CaptionTextUpper);
            // The client forwards every page start and finish URL to the helper.
            wvPayment.SetWebViewClient(new PayWebViewClient(payHelper));
            // Handlers and the WebView client are attached before Register, so events raised
            // during Register already have a handler.
            payHelper.Register();
        }

        /// <summary>
        /// Card entry for gateways that take the card in the app (RFI); the card data goes to
        /// Register encrypted.
        /// </summary>
        private void ShowCard(string message)
        {
            EditText eNumber = FindViewById<EditText>(Resource.Id.eOrderSendCardNumber);
            EditText eMonth = FindViewById<EditText>(Resource.Id.eOrderSendCardMonth);
            EditText eYear = FindViewById<EditText>(Resource.Id.eOrderSendCardYear);
            EditText eHolder = FindViewById<EditText>(Resource.Id.eOrderSendCardHolder);
            Button btnPay = FindViewById<Button>(Resource.Id.btnOrderSendCardPay);

            FindViewById<TextView>(Resource.Id.lblOrderSendCardTitle).Text = AppLocalization.OrderSendForm.lblCardTitle.ToFormat(UtilShared.ToCurrencyStr(paySum, true));
            eNumber.Hint = AppLocalization.OrderSendForm.lblCardNumber;
            eMonth.Hint = AppLocalization.OrderSendForm.lblCardMonth;
            eYear.Hint = AppLocalization.OrderSendForm.lblCardYear;
            eHolder.Hint = AppLocalization.OrderSendForm.lblCardHolder;
            btnPay.Text = AppLocalization.OrderSendForm.btnCardSend.ToUpper();
            lblCardMessage.Text = message;
            lblCardMessage.SetVisible(UtilShared.IsNotNull(message), true);

            btnPay.Click -= btnCardPay_Click;
            btnPay.Click += btnCardPay_Click;
            ShowState(vCard);

            void btnCardPay_Click(object sender, EventArgs e)
            {
                Util.HideKeyboard(this);
                // The four fields go out as one JSON object, which is encrypted with AesCrypt
                // before the helper receives it.
                string card = UtilShared.Serialized(new { number = eNumber.Text, month = eMonth.Text, year = eYear.Text, holder = eHolder.Text });
                payHelper.Register(AesCrypt.EncryptString(card));
            }
        }

        private class PayWebViewClient : WebViewClient
        {
            private readonly IOnlinePayHelper helper;

            public PayWebViewClient(IOnlinePayHelper helper)
            {
                this.helper = helper;
            }

            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                // The base call runs first, and then the helper gets the URL.
                helper.OnPageStarted(url);
            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                helper.OnPageFinished(url);
            }
        }

        #endregion

        #region Результат

        /// <summary>
        /// Exactly one of the four panels is visible at a time, and the busy animation runs only
        /// while the progress panel shows.
        /// </summary>
        private void ShowState(Android.Views.View view)
        {
            vProcess.SetVisible(view == vProcess, true);
            wvPayment.SetVisible(view == wvPayment, true);
            vCard.SetVisible(view == vCard, true);
            vComplete.SetVisible(view == vComplete, true);
            if (view == vProcess)
                pbBusy.StartProgressBar();
            else
                pbBusy.StopProgressBar();
        }

        private void ReturnError(string message, bool isCall)
        {
            // Stops the helper's payment timer, so no later timer event acts on a closed screen.
            payHelper?.CancelTimerPaymentFlow();
            Intent intent = new Intent();
            intent.PutExtra("ResultFromActivity", "OrderSend");
            intent.PutExtra("paramMessage", message);
            intent.PutExtra("paramIsCall", isCall);
            // Errors also return Result.Ok. The caller recognises them by the ResultFromActivity
            // extra.
            SetResult(Result.Ok, intent);
            Finish();
        }

        private void ShowComplete(OrderInfo orderInfo)
        {
            // Set first, so the back button works from this point on.
            isComplete = true;
            ShowState(vComplete);

            TextView lblSuccess = FindViewById<TextView>(Resource.Id.lblOrderSendSuccess);
            TextView lblNumber = FindViewById<TextView>(Resource.Id.lblOrderSendNumber);
            TextView lblSum = FindViewById<TextView>(Resource.Id.lblOrderSendSum);
            TextView lblMessage = FindViewById<TextView>(Resource.Id.lblOrderSendMessage);
            Button btnMain = FindViewById<Button>(Resource.Id.btnOrderSendMain);
            Button btnOrders = FindViewById<Button>(Resource.Id.btnOrderSendOrders);
            Util.SetTextFontBold(lblSuccess);
            Util.SetTextFont(lblNumber, lblSum, lblMessage, btnMain, btnOrders);

            btnBack.Text = AppLocalization.OrderSendForm.btnBackComplete.ToUpper(AppConfig.CaptionTextUpper);
            lblSuccess.Text = AppLocalization.OrderSendForm.lblDescription1;
            lblNumber.Text = $"{AppLocalization.OrderSendForm.lblDescription2}: {orderInfo?.Number}";
            lblNumber.SetVisible(UtilShared.IsNotNull(orderInfo?.Number), true);
            // The shown sum is the basket total minus the loyalty discount; for example, FullSum
            // 1000 and Discount 150 show 850. Bonus payments are not subtracted.
            lblSum.Text = $"{AppLocalization.OrderSendForm.lblSumTitle}: {UtilShared.ToCurrencyStr(orderRequest.Order.FullSum - orderRequest.Discount, true)}";

            string message = orderRequest.Order.IsSelfService ? configExternal.CreateOrderResultSelfServiceConfirmedMessage : configExternal.CreateOrderResultConfirmedMessage;
            // An online payment that the gateway did not confirm replaces the config's success
            // message with a warning.
            if (payHelper != null && !orderRequest.IsOnlinePayConfirmed)
            {
                message = AppLocalization.OrderSendForm.PayNotConfirmed;
            }
            lblMessage.Text = message;
            lblMessage.SetVisible(UtilShared.IsNotNull(message), true);

            btnMain.Text = AppLocalization.OrderSendForm.btnMain.ToUpper();
            btnOrders.Text = AppLocalization.OrderSendForm.btnGoOrder.ToUpper();
            btnMain.Click += (s, e) => ShowMain(typeof(GroupListActivityGroup).Name);
            btnOrders.Click += (s, e) => ShowMain(typeof(HistoryListForm).Name);
        }

        /// <summary>
        /// Closes the checkout screens and shows the given tab of the main screen.
        /// </summary>
        private void ShowMain(string showActivity)
        {
            // OrderCheckoutPayForm is only flagged to close, while OrderCheckoutForm is closed at
            // once.
            if (OrderCheckoutPayForm.self != null)
            {
                OrderCheckoutPayForm.self.isCloseForm = true;
            }
            OrderCheckoutForm.self?.CloseForm();

            Intent intent = new Intent(this, typeof(TabHostForm));
            intent.PutExtra("paramShowActivity", showActivity);
            // With ClearTop and SingleTop, an existing main screen is brought to the front and
            // receives the new tab extra instead of a second one being stacked.
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            StartActivity(intent);
            Finish();
        }

        #endregion
    }
}
