/*
 * Shows one past order in an Android activity that runs inside a MenuActivityGroup. OnCreate reads
 * the order and an optional message from the intent, binds and labels the views, wires the buttons
 * and calls RefreshOrderInfo, which fills the labels, the product list and the button visibility.
 * Later changes come through AppDelegate.Sender.OnChangeOrder to ChangeOrderIfNeeded. If the form
 * is visible it redraws at once; if not, it sets isChangeHistory so OnResumeForm redraws on
 * return. When an auto-update interval is configured, each redraw restarts a cancellable delay
 * that then asks the sender to update the order. Repeat rebuilds a basket from the order's items,
 * leaving out unavailable products, saves it and opens the basket or checkout screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    [Activity(Label = "Заказ", ScreenOrientation = ScreenOrientation.Portrait)]
    public class HistoryForm : Activity {

        /// <summary>
        /// Points to the instance that was last resumed. It is cleared in OnDestroy and CloseForm,
        /// so it is null once the form has closed.
        /// </summary>
        public static HistoryForm self;
        
        /// <summary>
        /// Set from history.LocalId right after the order is deserialized in OnCreate.
        /// </summary>
        public Guid historyID;

        private string className;

        private History history;

        private ListView lvOrder;
        private TextView lblNumber;
        private TextView lblStatusCaption;
        private TextView lblStatus;
        private TextView lblDateDelivery;
        private TextView lblAddress;
        private TextView lblAddressCaption;
        private TextView lblPay;
        private TextView lblPayCaption;
        private TextView lblDeliverySum;
        private TextView lblSumWithoutDiscount;
        private TextView lblSumCaption;
        private TextView lblSum;
        private TextView lblSumCurrency;
        private TextView lblReciepient;
        private TextView lblComm;
        private TextView lblOrderCaption;
        private TextView lblDurationCaption;
        private TextView lblDuration;
        /// <summary>
        /// Holds the product-list caption text captured in OnCreate. RefreshOrderInfo writes it
        /// back on every redraw.
        /// </summary>
        private string lblOrderCaptionHint = string.Empty;
        private ImageView btnRefresh;
        private Button btnBack, btnRepeat, btnOpinion, btnCall, btnLocationCourier;
        private ImageView pbStatus;
        private LinearLayout vCall, vRepeat, llBottom, vComment;
        private RelativeLayout vDeliverySum, vSumWithoutDiscount;
        private ScrollView svClient;
        /// <summary>
        /// The activity group's parent. Other screens, dialogs and the maps app are started through
        /// it, because this activity is nested in a group.
        /// </summary>
        private Activity context;

        /// <summary>
        /// Set when a change for this order arrives while the form is not visible. OnResumeForm
        /// then redraws from the stored history.
        /// </summary>
        private bool isChangeHistory = false;
        /// <summary>
        /// Processing shows the spinner instead of the refresh button; NotProcessing triggers a
        /// full redraw.
        /// </summary>
        private AppProcessStatusType historyStatus = AppProcessStatusType.NotProcessing;
        /// <summary>
        /// True from SubscribeEvent or OnResumeForm until OnPause. While false, incoming changes
        /// are only recorded.
        /// </summary>
        private bool isFormVisible = false;
        private Message message;
        private ConfigExternal configExternal;
        /// <summary>
        /// Filled by RepeatOrder through AddBasket and then saved as the new basket.
        /// </summary>
        private List<Basket> basketList;

        // Ожидание обновления статуса заказа
        System.Threading.CancellationTokenSource ctsUpdate;

        protected override void OnCreate(Bundle savedInstanceState) {
            
            base.OnCreate(savedInstanceState);
            className = GetType().Name;
            // Requires the direct parent to be a MenuActivityGroup. That group's own parent is
            // used as the launching context.
            context = (Parent as MenuActivityGroup).Parent;
            
            Util.UtilContext = this;
            SetContentView(Resource.Layout.HistoryFormLayout);
            // For a light status bar background, API levels above 23 set a system UI visibility
            // flag on the decor view, and older levels darken the status bar colour instead.
            if (Util.IsLight(AppColor.StatusBarBG)) {
                if ((int) Build.VERSION.SdkInt > 23) {
                    Window.DecorView.SystemUiVisibility = (StatusBarVisibility)8192;
                }
                else {
                    Window.SetStatusBarColor(Util.DarkenColor(AppColor.StatusBarBG));
                }
            }

            configExternal = AppConfig.External;

            btnBack = FindViewById<Button>(Resource.Id.btnHistoryFormBack);
            lblNumber = FindViewById<TextView>(Resource.Id.lbHistoryFormNumber);
            lblStatusCaption = FindViewById<TextView>(Resource.Id.lbHistoryFormStatusCaption);
            lblStatus = FindViewById<TextView>(Resource.Id.lbHistoryFormStatus);
            lblDateDelivery = FindViewById<TextView>(Resource.Id.lbHistoryFormDateDelivery);
            lblAddressCaption = FindViewById<TextView>(Resource.Id.lbHistoryFormAddressCaption);
            lblAddress = FindViewById<TextView>(Resource.Id.lbHistoryFormAddress);
            lblPayCaption = FindViewById<TextView>(Resource.Id.lbHistoryFormPayCaption);
            lblPay = FindViewById<TextView>(Resource.Id.lbHistoryFormPay);
            lblDurationCaption = FindViewById<TextView>(Resource.Id.lbHistoryFormDurationCaption);
            lblDuration = FindViewById<TextView>(Resource.Id.lbHistoryFormDuration);
            
            vDeliverySum = FindViewById<RelativeLayout>(Resource.Id.vHistoryFormBottomTotalDelivery);
            TextView lbShowDeliverySum = FindViewById<TextView>(Resource.Id.lbHistoryFormShowDeliverySum);
            lblDeliverySum = FindViewById<TextView>(Resource.Id.lbHistoryFormDeliverySum);
            TextView lbCurrencyDeliverySum = FindViewById<TextView>(Resource.Id.lbHistoryFormCurrencyDeliverySum);

            vSumWithoutDiscount = FindViewById<RelativeLayout>(Resource.Id.vHistoryFormBottomTotalWithoutDiscount);
            TextView lblSumWithoutDiscoutCaption = FindViewById<TextView>(Resource.Id.lbHistoryFormSumWithoutDiscountCaption);
            lblSumWithoutDiscount = FindViewById<TextView>(Resource.Id.lbHistoryFormSumWithoutDiscount);
            TextView lblSumWithoutDiscountCurrency = FindViewById<TextView>(Resource.Id.lbHistoryFormSumWithoutDiscountCurrency);
            TextView lblSumCaptionCurrency = FindViewById<TextView>(Resource.Id.lbHistoryFormSumCurrency);
            lblSumCaption = FindViewById<TextView>(Resource.Id.lbHistoryFormSumCaption);
            lblSum = FindViewById<TextView>(Resource.Id.lbHistoryFormSum);
            lblSumCurrency = FindViewById<TextView>(Resource.Id.lbHistoryFormSumCurrency);
            btnLocationCourier = FindViewById<Button>(Resource.Id.btnHistoryFormLocationCourier);
            TextView lblReciepientCaption = FindViewById<TextView>(Resource.Id.lbHistoryFormReciepientCaption);
            lblReciepient = FindViewById<TextView>(Resource.Id.lbHistoryFormReciepient);
            TextView lbCommCaption = FindViewById<TextView>(Resource.Id.lbHistoryFormCommCaption);
            lblComm = FindViewById<TextView>(Resource.Id.lbHistoryFormComm);

            lblOrderCaption = FindViewById<TextView>(Resource.Id.lbHistoryFormOrderCaption);

            btnCall = FindViewById<Button>(Resource.Id.btnHistoryFormCall);
            btnRepeat = FindViewById<Button>(Resource.Id.btnHistoryFormRepeat);
            btnOpinion = FindViewById<Button>(Resource.Id.btnHistoryFormOpinion);
            btnRefresh = FindViewById<ImageView>(Resource.Id.btnHistoryFormRefresh);
            lvOrder = FindViewById<ListView>(Resource.Id.lvHistoryForm);
            llBottom = FindViewById<LinearLayout>(Resource.Id.llHistoryFormBottom);            
            vCall = FindViewById<LinearLayout>(Resource.Id.vHistoryFormBottomCall);
            vRepeat = FindViewById<LinearLayout>(Resource.Id.vHistoryFormBottomRepeat);
            svClient = FindViewById<ScrollView>(Resource.Id.svHistoryForm);
            vComment = FindViewById<LinearLayout>(Resource.Id.vHistoryFormComment);
            pbStatus = FindViewById<ImageView>(Resource.Id.pbHistoryFormStatus);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(AppConfig.FieldCaptionTextBold, lblReciepientCaption, lbCommCaption, lblOrderCaption);
            Util.SetTextFontBold(lblNumber, lblStatus);
            Util.SetTextFont(lblStatusCaption, lblAddress, lblAddressCaption, lblPayCaption, lblPay, lbShowDeliverySum, lblDeliverySum, lbCurrencyDeliverySum, lblSumCaption, lblSum, lblSumWithoutDiscoutCaption, lblSumWithoutDiscount, lblSumWithoutDiscountCurrency, btnLocationCourier, lblReciepient, lblComm, btnCall, btnRepeat, btnOpinion);

            // The caption background image stays hidden unless the config enables it.
            if (AppConfig.CaptionImageBG) {
                FindViewById<ImageView>(Resource.Id.ivHistoryFormBack).Visibility = ViewStates.Visible;
            }
            btnBack.Text = UtilShared.ToUpper("Заказ", AppConfig.CaptionTextUpper);

            lblStatusCaption.Text = "Статус";
            lblPayCaption.Text = "Способ оплаты";
            lblSumCaption.Text = "Итого (со скидкой)";
            lblSumCurrency.Text = "₽".ToUpper();
            lblSumWithoutDiscoutCaption.Text = "Итого";
            lblSumWithoutDiscountCurrency.Text = "₽".ToUpper();
            lblReciepientCaption.Text = "Получатель".ToUpper();
            lbCommCaption.Text = "Комментарий".ToUpper();
            lblOrderCaption.Text = "Блюда в заказе".ToUpper();
            btnLocationCourier.Text = "Отследить курьера".ToUpper();
            btnCall.Text = "Позвонить".ToUpper();
            btnRepeat.Text = "Повторить".ToUpper();
            btnOpinion.Text = "Оставить отзыв";

            // The delivery-sum row starts hidden. The caption text is saved before any redraw can
            // change it.
            vDeliverySum.SetHidden();
            lblOrderCaptionHint = lblOrderCaption.Text;
            
            // The spinner stays hidden until RefreshOrderInfo decides from historyStatus whether
            // to show it.
            pbStatus.Visibility = ViewStates.Gone;
            pbStatus.SetColor(AppColor.ButtonOnTitleSelectBG);
            
            // A missing extra is replaced by an empty string before deserializing.
            string str = Intent.GetStringExtra("paramHistory") ?? string.Empty;
            // On a JsonSerializationException the raw text is reported, a toast is shown and the
            // form closes. The return happens before any handler is attached or any view is
            // filled.
            try {
                history = JsonConvert.DeserializeObject<History>(str);
            } catch (JsonSerializationException ex) {
                ApiDeliveryWorker.SendError("Ошибка десереализации List<History>", new[] {
                    className,
                    "OnCreate",
                    str,
                    ex.Message
                });
                Util.ToastShow("Информация о заказе недоступна", ToastLength.Long, this);
                CloseForm();
                return;
            }

            // The message is optional, so any exception while reading it leaves it null.
            try {
                message = JsonConvert.DeserializeObject<Message>(Intent.GetStringExtra("paramMessage") ?? string.Empty);
            } catch {
                message = null;
            }

            historyID = history.LocalId;
            btnBack.Click += delegate (object sender, EventArgs e) {
                CloseForm();
            };
            btnRefresh.Click += delegate(object sender, EventArgs e) {
                UpdateOrderInfoAsync();
            };
            btnRepeat.Click += delegate (object sender, EventArgs e) {
                RepeatOrder();
            };
            btnOpinion.Click += delegate(object sender, EventArgs e) {
                Intent intent = new Intent(this, typeof(OpinionForm));
                intent.PutExtra("paramOrderId", history.OrderId.ToString());
                intent.PutExtra("paramOrderNumber", history.Number);
                intent.PutExtra("paramOpinion", JsonConvert.SerializeObject(history.Opinion));
                context.StartActivityForResult(intent, 0, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.slide_in_right, Resource.Animation.slide_out_left).ToBundle());
            };
            // The button counts as enabled only at full opacity. The order is refreshed quietly
            // first, and the maps app opens only when both courier coordinates are greater than
            // zero. Zero, negative or missing coordinates show a toast.
            btnLocationCourier.Click += async delegate (object sender, EventArgs e) {
                if (btnLocationCourier.Alpha >= 1) {
                    await UpdateOrderInfoAsync(false);

                    if (history.OrderInfo.CourierInfo != null && history.OrderInfo.CourierInfo.Location != null
                         && history.OrderInfo.CourierInfo.Location.Latitude > 0
                         && history.OrderInfo.CourierInfo.Location.Longitude > 0) {
                        CallMaps(history.OrderInfo.CourierInfo.Location.Latitude, history.OrderInfo.CourierInfo.Location.Longitude);
                        return;
                    }

                    Util.ToastShow("Не удается отследить курьера. Попробуйте повторить позднее", ToastLength.Short, this);
                }
            };
            
            // The call section is shown only when an organization phone is configured. The click
            // handler reads the setting again when the button is pressed.
            if (!string.IsNullOrEmpty(AppSettings.OrganizationPhone)) {
                vCall.Visibility = ViewStates.Visible;
                btnCall.Click += (Object a, EventArgs b) => {
                    string phone = AppSettings.OrganizationPhone;
                    if (!string.IsNullOrEmpty(phone)) {
                        phone = phone.Trim();
                        string ph = string.Empty;
                        // Keeps a '+' only at position 0 and keeps every digit. For example, "+7
                        // (900) 12" becomes "+790012".
                        for (int i = 0; i < phone.Length; i++) {
                            if (i == 0 && phone[i] == '+') {
                                ph += phone[i];
                            }
                            else if (phone[i] >= '0' && phone[i] <= '9') {
                                ph += phone[i];
                            }
                        }

                        try {
                            // The tel: URI is opened with ActionView through the group context.
                            // Any failure to start it shows a toast.
                            Android.Net.Uri call = Android.Net.Uri.Parse("tel:" + AppSettings.OrganizationPhone);
                            Intent callIntent = new Intent(Intent.ActionView, call);
                            context.StartActivity(callIntent);
                        } catch {
                            Util.ToastShow("Не удается вызвать номер", ToastLength.Short, this);
                        }
                    }
                };
            }
            else {
                vCall.Visibility = ViewStates.Gone;
            }

            // The spinner state comes from the sender only when the sender is changing this very
            // order at the moment, so a form opened mid-update shows progress. A null sender gives
            // NotProcessing.
            historyStatus = AppDelegate.Sender?.ChangeOrderId == history.LocalId
                                ? AppDelegate.Sender.ChangeOrderStatus
                                : AppProcessStatusType.NotProcessing;

            // The first redraw happens before subscribing. SubscribeEvent then marks the form
            // visible, so the first OnResume does not redraw again.
            RefreshOrderInfo();

            SubscribeEvent();

            // A status passed in the intent is shown straight away with its mapped colour, and a
            // quiet server update is requested.
            string status = Intent.GetStringExtra("orderStatus");
            if (UtilShared.IsNotNull(status)) {
                SetStatus(status, GetColor(History.GetStatusCode(status)));

                UpdateOrderInfo(false);
            }

            // The config can also request an update on every open. Both this and the status extra
            // may fire, giving two requests.
            if (AppConfig.External.OrderStatusUpdateAfterOpenForm) {
                UpdateOrderInfo(false);
            }

            // A message carrying a URL opens its dialog over the group context.
            if (message?.Url != null && UtilShared.IsNotNull(message.Url)) {
                MessageListForm.ShowUrlDialog(context, message);
            }
        }

        /// <summary>
        /// The ListView sits inside a ScrollView, so its height is expanded to fit all rows. The
        /// scroll then returns to the top.
        /// </summary>
        private void UpdateProductListSource(List<Basket> productList) {
            lvOrder.Adapter = new HistoryProductListAdapter(this, productList);
            Util.SetListViewHeightBasedOnChildren(lvOrder);
            svClient.SmoothScrollTo(0, 0);
        }

        /// <summary>
        /// Closed or canceled orders hide refresh. New orders hide both refresh and repeat. Every
        /// other status shows refresh only when OrderId is not empty. Repeat also obeys the config
        /// flag that hides it. StopUpdateStatusAnimation calls this method to restore the refresh
        /// button that the spinner hid.
        /// </summary>
        private void RefreshButton() {
            if (history.StatusCode == OrderStatusCode.Closed || history.StatusCode == OrderStatusCode.Canceled) {
                btnRefresh.Visibility = ViewStates.Gone;

                vRepeat.SetVisible(!configExternal.HistoryOrderRepeatButtonHidden);
            }
            else if (history.StatusCode == OrderStatusCode.New) {
                vRepeat.Visibility = ViewStates.Gone;
                btnRefresh.Visibility = ViewStates.Gone;
            }
            else {
                vRepeat.SetVisible(!configExternal.HistoryOrderRepeatButtonHidden);
                if (history.OrderId != Guid.Empty) {
                    btnRefresh.Visibility = ViewStates.Visible;
                }
                else {
                    btnRefresh.Visibility = ViewStates.Gone;
                }
            }

            // Feedback is offered only for closed orders whose opinion is missing or not yet sent,
            // unless the config hides the button.
            btnOpinion.SetVisible(!AppConfig.External.FeedbackButtonHidden && history.StatusCode == OrderStatusCode.Closed && (history.Opinion == null || !history.Opinion.IsSend));

            // The bottom bar stays visible while any of the call button, the repeat section or the
            // call section is visible.
            llBottom.SetVisible(btnCall.IsVisible() || vRepeat.IsVisible() || vCall.IsVisible());



            // Courier tracking needs the config flag, a delivery (not self-service) order, loaded
            // OrderInfo and the Transfered status.
            if (AppConfig.External.CourierLocationButtonVisible && history != null && !history.IsSelfService && history.OrderInfo != null && history.StatusCode == OrderStatusCode.Transfered) {
                btnLocationCourier.Visibility = ViewStates.Visible;
            }
            else {
                btnLocationCourier.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Any exception from opening the maps app is turned into a toast.
        /// </summary>
        private void CallMaps(double latitude, double longitude) {
            try {
                Util.OpenMapsApp(latitude, longitude, context);
            }
            catch {
                Util.ToastShow("Не удается отследить курьера. Попробуйте повторить позднее", ToastLength.Short, context);
            }
        }

        /// <summary>
        /// Closed and canceled orders share one colour. Any code not listed falls back to the form
        /// text colour.
        /// </summary>
        private Color GetColor(OrderStatusCode statusCode) {
            switch (statusCode) {
                case OrderStatusCode.NotSent:
                    return AppColor.OrderStatusNotSent;

                case OrderStatusCode.New:
                    return AppColor.OrderStatusNew;

                case OrderStatusCode.Cook:
                    return AppColor.OrderStatusCook;

                case OrderStatusCode.Cooked:
                    return AppColor.OrderStatusCooked;

                case OrderStatusCode.Transfered:
                    return AppColor.OrderStatusTransfered;

                case OrderStatusCode.Closed:
                case OrderStatusCode.Canceled:
                    return AppColor.OrderStatusClosed;
            }

            return AppColor.FormText;
        }

        protected override void OnResume() {
            base.OnResume();

            self = this;
            OnResumeForm();
        }

        /// <summary>
        /// Marks the form hidden, so later change events are deferred until the next resume.
        /// </summary>
        protected override void OnPause() {
            base.OnPause();

            OnStopForm();
        }

        /// <summary>
        /// Detaches the change handler so the sender no longer calls into a destroyed activity.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();

            self = null;
            UnSubscribeEvent();
        }

        /// <summary>
        /// Hiding the refresh button while the spinner runs keeps the user from starting a second
        /// update.
        /// </summary>
        private void StartUpdateStatusAnimation() {
            pbStatus.Visibility = ViewStates.Visible;
            pbStatus.StartProgressBar();
            btnRefresh.Visibility = ViewStates.Gone;
        }

        public void StopUpdateStatusAnimation() {
            pbStatus.Visibility = ViewStates.Gone;
            pbStatus.StopProgressBar();
            RefreshButton();
        }

        /// <summary>
        /// For the "befit" app type, at least one swap product is required. Otherwise a toast is
        /// shown and nothing opens. The checkout form receives the just-saved basket sum and the
        /// swap products as JSON. All other app types open the basket tab with ClearTop.
        /// </summary>
        private void ShowBasketActivity(Product changeBasketProductFirst = null, Product changeBasketProductSecond = null, bool isChangeBasketProductSecondDefault = false) {
            Intent intent;
            if (AppConfig.AppType == "befit") {
                if (changeBasketProductFirst == null && changeBasketProductSecond == null) {
                    Util.ToastShow("Заказ не может быть продублирован", ToastLength.Short, this);
                    return;
                }

                intent = new Intent(this, typeof(OrderCheckoutForm))
                    .PutExtra("paramIsSelfServiceMarker", false)
                    .PutExtra("paramSum", Convert.ToDouble(DatabaseHelper.GetBasketSum()));

                if (changeBasketProductFirst != null) {
                    intent.PutExtra("paramChangeBasketProductFirst", JsonConvert.SerializeObject(changeBasketProductFirst));
                }

                if (changeBasketProductSecond != null) {
                    intent.PutExtra("paramChangeBasketProductSecond", JsonConvert.SerializeObject(changeBasketProductSecond));
                }

                intent.PutExtra("paramIsChangeBasketProductSecondDefault", isChangeBasketProductSecondDefault);

                context.StartActivity(intent);
                return;
            }

            intent = new Intent(this, typeof(TabHostForm));
            intent.PutExtra("paramShowActivity", typeof(BasketForm).Name);
            intent.AddFlags(ActivityFlags.ClearTop);
            context.StartActivity(intent);
        }

        /// <summary>
        /// The pending auto-update delay is cancelled first, so it cannot request an update after
        /// the form has gone. Then the group handles the back press.
        /// </summary>
        public void CloseForm() {
            CancelTimerUpdate();
            self = null;
            (Parent as MenuActivityGroup)?.OnBackPressed();
        }

        /// <summary>
        /// Removing the handler first means repeated calls leave exactly one subscription.
        /// </summary>
        private void SubscribeEvent() {
            UnSubscribeEvent();
            AppDelegate.Sender.OnChangeOrder += ChangeOrderIfNeeded;
            isFormVisible = true;
        }

        private void UnSubscribeEvent() {
            AppDelegate.Sender.OnChangeOrder -= ChangeOrderIfNeeded;
        }

        /// <summary>
        /// May be raised off the UI thread, so view work is posted with RunOnUiThread. Changes for
        /// other orders are ignored. The stored order and status are always replaced. A visible
        /// form shows either the spinner or a full redraw, and a hidden form sets isChangeHistory
        /// for OnResumeForm.
        /// </summary>
        private void ChangeOrderIfNeeded(History newHistory, AppProcessStatusType newHistoryStatus) {
            if (newHistory.LocalId != history.LocalId) {
                return;
            }

            history = newHistory;
            historyStatus = newHistoryStatus;

            if (isFormVisible && historyStatus == AppProcessStatusType.Processing) {
                RunOnUiThread(StartUpdateStatusAnimation);
            }

            if (isFormVisible && historyStatus == AppProcessStatusType.NotProcessing) {
                RunOnUiThread(RefreshOrderInfo);
            }

            isChangeHistory = !isFormVisible;
        }

        /// <summary>
        /// Returns early when the form is already visible. The first resume after OnCreate
        /// therefore does nothing, because SubscribeEvent already set the flag.
        /// </summary>
        private void OnResumeForm() {
            if (isFormVisible) {
                return;
            }
            isFormVisible = true;

            if (isChangeHistory) {
                RefreshOrderInfo();
            }
        }

        private void OnStopForm() {
            isFormVisible = false;
        }

        /// <summary>
        /// The stop list holds one product id for each stop-list entry with a balance of zero or
        /// less on the active terminals. Products missing from the database set isNotFind. Delivery
        /// services, items not in the menu, prohibited items and stopped items are left out
        /// silently. If several items carry swap codes, the last one processed decides the swap
        /// products.
        /// </summary>
        private async Task RepeatOrder() {
            basketList = new List<Basket>();
            bool isNotFind = false;
            Product changeBasketProductFirst = null;
            Product changeBasketProductSecond = null;
            bool isChangeBasketProductSecondDefault = false;
            List<Guid> terminalIdList = AppSettings.TerminalIdActiveList;
            List<Guid> stopList =
                DatabaseHelper
                    .GetStopListByTerminal(terminalIdList)
                    .Where(s => s.Balance <= 0)
                    .Select(s => s.ProductId)
                    .ToList();

            foreach (OrderItem orderItem in history.OrderItemList) {
                Product product = DatabaseHelper.GetProduct(orderItem.Id);
                if (product != null) {

                    if (product.IsDeliveryService || !product.IsIncludedInMenu) {
                        continue;
                    }

                    // A product is kept while at least one active terminal is not in its
                    // prohibited list. For example, active {A,B} with prohibited {A} keeps it,
                    // while prohibited {A,B} skips it.
                    if (terminalIdList != null && product.ProhibitedToSaleOn != null) {
                        bool isAll = (terminalIdList.Except(product.ProhibitedToSaleOn.Select(pt => pt.TerminalId)).Any());
                        if (!isAll) {
                            continue;
                        }
                    }

                    // A product is skipped when its id appears in the stop list at least as many
                    // times as there are active terminals. For example, two terminals and two
                    // zero-balance entries skip it.
                    if (stopList != null && stopList.Any() && terminalIdList != null && terminalIdList.Any()) {
                        if (stopList.Count(s => s == product.Id) >= terminalIdList.Count()) {
                            continue;
                        }
                    }

                    if (UtilShared.IsNotNull(product.ChangeBasketProductFirstCodeSecond)) {
                        changeBasketProductFirst = product;
                        changeBasketProductSecond = await DatabaseHelper.GetProductAsync(product.ChangeBasketProductFirstCodeSecond);
                    }
                    else if (UtilShared.IsNotNull(product.ChangeBasketProductFirstCodeFirst)) {
                        changeBasketProductSecond = product;
                        changeBasketProductFirst = await DatabaseHelper.GetProductAsync(product.ChangeBasketProductFirstCodeFirst);
                        isChangeBasketProductSecondDefault = true;
                    }

                    // Weighed goods convert the amount to a count by truncating. For example,
                    // amount 1.5 with scale 0.5 gives 3, and scale 1 gives the truncated amount. A
                    // scale of zero or less gives 1. The result is capped at MaxCountInOrder.
                    int basketCount;
                    if (product.WeightScale == 1) {
                        basketCount = (int) orderItem.Amount;
                    }
                    else if (product.WeightScale > 0) {
                        basketCount = (int) (orderItem.Amount / product.WeightScale);
                    }
                    else {
                        basketCount = 1;
                    }

                    if (basketCount > product.MaxCountInOrder) {
                        basketCount = product.MaxCountInOrder;
                    }

                    await AddBasket(product, basketCount);
                }
                else {
                    isNotFind = true;
                }
            }

            // On a successful save, the basket-change event is raised, a partial-availability
            // toast is shown if needed, and the basket screen opens. A failed save or an empty
            // result only shows a toast.
            if (basketList.Count > 0) {
                if (DatabaseHelper.SaveBasket(basketList, false)) {
                    this.RaiseEventChangeBasket(basketList);
                    if (isNotFind) {
                        Util.ToastShow("Заказ изменен, некоторые позиции на данный момент недоступны для заказа", ToastLength.Short, this);
                    }
                    ShowBasketActivity(changeBasketProductFirst, changeBasketProductSecond, isChangeBasketProductSecondDefault);
                }
                else {
                    Util.ToastShow("Заказ не может быть продублирован", ToastLength.Long, this);
                }
            }
            else {
                Util.ToastShow("Данный заказ не может быть продублирован. Ни один из товаров недоступен для заказа", ToastLength.Short, this);
            }
        }

        /// <summary>
        /// Modifiers are taken from the product's stored modifier list, using its checked entries,
        /// not from the past order item. Each modifier gets a new OrderItemId. A sum and VAT code
        /// are set only when the terminal price is non-zero.
        /// </summary>
        private async Task AddBasket(Product product, int count) {
            product.ModifierExList = await DatabaseHelper.GetModifierExListAsync(product.Id);

            List<OrderItemModifier> orderItemModifierList = null;
            if (product.ModifierExList != null && product.ModifierExList.Count > 0) {
                foreach (ModifierEx modifierEx in product.ModifierExList) {
                    if (!modifierEx.IsChecked) {
                        continue;
                    }

                    OrderItemModifier orderItemModifier = new OrderItemModifier {
                        Id = modifierEx.Modifier.Id,
                        Name = modifierEx.Modifier.Name,
                        Code = modifierEx.Modifier.Code,
                        Category = modifierEx.Modifier.Category,
                        OrderItemId = Guid.NewGuid(),
                        Amount = Convert.ToDecimal(Convert.ToDouble(modifierEx.Count))
                    };

                    decimal modifierPrice = modifierEx.Modifier.GetPriceByTerminal();
                    if (modifierPrice != 0) {
                        orderItemModifier.Sum = modifierPrice * orderItemModifier.Amount;
                        if (modifierEx.Modifier?.VatCode != null) {
                            orderItemModifier.VatCode = modifierEx.Modifier.VatCode;
                        }
                    }

                    if (modifierEx.IsGroup) {
                        orderItemModifier.GroupId = new Guid(modifierEx.Modifier.GroupId.ToString());
                        orderItemModifier.GroupName = modifierEx.GroupName;
                    }

                    if (orderItemModifierList == null) {
                        orderItemModifierList = new List<OrderItemModifier>();
                    }

                    orderItemModifierList.Add(orderItemModifier);
                }
            }

            // Merges into an existing entry for the same product. Without modifiers, the entry
            // must also have none. With modifiers, the lists must have the same length and match
            // position by position on amount, sum, group id, group name, id and name.
            int basketListIndex = -1;
            if (orderItemModifierList == null) {
                basketListIndex = basketList.FindIndex(x => x.Product.Id == product.Id && x.ModifierList == null);
            }
            else {
                List<Basket> comparisonList = basketList.FindAll(x => x.Product.Id == product.Id && x.ModifierList != null && x.ModifierList.Count == orderItemModifierList.Count);
                foreach (Basket bas in comparisonList) {
                    bool isEqual = true;
                    for (int i = 0; i <= bas.ModifierList.Count - 1; i++) {
                        if (bas.ModifierList[i].Amount != orderItemModifierList[i].Amount
                            || bas.ModifierList[i].Sum != orderItemModifierList[i].Sum
                                || bas.ModifierList[i].GroupId != orderItemModifierList[i].GroupId
                                    || bas.ModifierList[i].GroupName != orderItemModifierList[i].GroupName
                                        || bas.ModifierList[i].Id != orderItemModifierList[i].Id
                                            || bas.ModifierList[i].Name != orderItemModifierList[i].Name) {
                            isEqual = false;
                            break;
                        }
                    }
                    if (isEqual) {
                        basketListIndex = basketList.FindIndex(x => x.Id == bas.Id);
                        break;
                    }
                }
            }

            // Unit price is the terminal price, plus the default modifier sum for price-modifier
            // products, times WeightScale. For example, (100 + 20) × 0.5 gives 60, and a count of
            // 3 gives a sum of 180.
            decimal price = (product.GetPriceByTerminal()
                             + (product.IsPriceModifier
                                 ? product.GetModifierDefaultSumByTerminal()
                                 : 0)) * product.WeightScale;
            if (basketListIndex < 0) {
                basketList.Add(new Basket {
                    Order = basketList.Count,
                    Product = product,
                    Count = count,
                    Sum = price * count,
                    ModifierList = orderItemModifierList
                });
            }
            else {
                // A merged entry adds to its count and recomputes its sum from the total count.
                // Its modifier list is replaced by the new one.
                basketList[basketListIndex].Count += count;
                basketList[basketListIndex].Sum = price * basketList[basketListIndex].Count;
                basketList[basketListIndex].ModifierList = orderItemModifierList;
            }

            if (AppConfig.External.MetricaEventListAddBasket) {
                Metrica.EventAddBasket(AppSettings.OwnerPhoneFull, product.Name, price);
            }
        }

        /// <summary>
        /// Redraws the whole form from history. It may run from OnCreate, from a change event
        /// posted to the UI thread, or from OnResumeForm.
        /// </summary>
        private void RefreshOrderInfo() {
            if (historyStatus == AppProcessStatusType.Processing) {
                StartUpdateStatusAnimation();
            }
            else {
                StopUpdateStatusAnimation();
            }

            if (AppConfig.AppType == "befit") {
                lblNumber.Text = history.OrderItemString;
            }
            else {
                lblNumber.Text = UtilShared.IsNull(history.Number) ? "Без номера" : string.Format("{0} {1}", "№", history.Number);
            }
            
            // The creation date is appended to the title only when it is later than
            // DateTime.MinValue.
            string ss = UtilShared.ToUpper("Заказ", AppConfig.CaptionTextUpper);
            if (history.DateCreate > DateTime.MinValue) {
                ss += string.Format(" ({0})", history.DateCreateStr);
            }
            btnBack.SetText(ss);
            lblDateDelivery.Text = history.DateDeliveryStr;

            lblAddressCaption.Text = history.IsSelfService ? "Точка" : "Адрес";
            lblAddress.Text = history.IsSelfService ? history.TerminalName : history.AddressName;

            if (UtilShared.IsNotNull(history.PaymentTypeString)) {
                lblPay.SetVisible();
                lblPay.Text = history.PaymentTypeString;
            }
            else {
                lblPay.SetHidden();
            }
            lblPayCaption.SetVisible(lblPay.IsVisible());

            if (history.OrderDuration > 0) {
                lblDurationCaption.SetVisible();
                lblDuration.Text = history.OrderDuration.ToString();
            }
            else {
                lblDurationCaption.SetHidden();
            }
            lblDuration.SetVisible(lblDurationCaption.IsVisible());

            // The currency label beside the total is hidden on every redraw. A positive discount
            // shows the undiscounted total row and colours the discounted total with the discount
            // colour.
            lblSumCurrency.SetHidden();
            if (history.Discount > 0) {
                vSumWithoutDiscount.SetVisible();
                lblSumCaption.SetHidden(false);
                lblSumCaption.SetTextColor(AppColor.Discount);
                lblSum.SetTextColor(AppColor.Discount);
                lblSumCurrency.SetTextColor(AppColor.Discount);

                lblSumCaption.SetText("Итого (со скидкой)");
                lblSumWithoutDiscount.Text = UtilShared.ToCurrencyStr(history.Sum);
            }
            else {
                lblSumCaption.SetTextColor(AppColor.Price);
                lblSumCaption.SetVisible();
                lblSum.SetTextColor(AppColor.Price);
                lblSumCurrency.SetTextColor(AppColor.Price);

                lblSumCaption.SetText("Итого");
                vSumWithoutDiscount.SetHidden();
            }
            lblSum.Text = UtilShared.ToCurrencyStr(history.SumWithDiscount);

            lblReciepient.Text = history.Reciepient;
            lblComm.Text = history.Comment;
            vComment.SetVisible(UtilShared.IsNotNull(lblComm.Text));

            List<Basket> basket = new List<Basket>();
            // Rows are built only for display. Count is the amount converted to Int16. A
            // fractional amount such as 1.25 gives Count 1 and Weight 1.25, while whole amounts
            // get Weight -1.
            foreach (OrderItem orderItem in history.OrderItemList) {
                Basket bn = new Basket {
                    Count = decimal.ToInt16(orderItem.Amount),
                    Sum = orderItem.Sum,
                    Product = new Product {
                        Name = orderItem.Name
                    }
                };
                if (orderItem.Amount - Math.Truncate(orderItem.Amount) > 0) {
                    bn.Product.Weight = orderItem.Amount;
                }
                else {
                    bn.Product.Weight = -1;
                }
                basket.Add(bn);
            }
            UpdateProductListSource(basket);

            lblOrderCaption.SetText(lblOrderCaptionHint);

            // Orders still stored only locally always use the NotSent colour, whatever their
            // status code.
            if (history.IsLocal) {
                SetStatus(history.Status, GetColor(OrderStatusCode.NotSent));
            }
            else {
                SetStatus(history.Status, GetColor(history.StatusCode));
            }

            RefreshButton();

            // A positive interval restarts the auto-update delay after each redraw.
            if (AppConfig.External.OrderStatusAutoUpdateInterval > 0) {
                RunTimerUpdate();
            }
        }

        /// <summary>
        /// Lets synchronous callers start an update without awaiting it. Messages are shown by
        /// default.
        /// </summary>
        private void UpdateOrderInfo(bool isShowMessage = true) {
            UpdateOrderInfoAsync(isShowMessage);
        }

        private async Task UpdateOrderInfoAsync(bool isShowMessage = true) {
            
            // Does nothing while the sender is loading the archive or updating changed orders.
            // Otherwise the order is handed to the sender's update.
            if (AppDelegate.Sender?.ArchiveLoadingStatus == AppProcessStatusType.Processing
                    || AppDelegate.Sender?.ChangeHistoryUpdatingStatus == AppProcessStatusType.Processing) {
                return;
            }

            await AppDelegate.Sender?.UpdateOrderInfoAsync(history, isShowMessage);
        }

        private void SetStatus(string status, Color color) {
            lblStatus.SetText(status);
            lblStatus.SetTextColor(color);
        }

        /// <summary>
        /// Cancels any earlier delay and waits the configured number of seconds, for example 30.
        /// Cancellation ends in the catch, so no update is requested. A completed delay requests an
        /// update with messages shown.
        /// </summary>
        private async void RunTimerUpdate() {
            CancelTimerUpdate();

            using (ctsUpdate = new System.Threading.CancellationTokenSource()) {
                try {
                    await Task.Delay(TimeSpan.FromSeconds(AppConfig.External.OrderStatusAutoUpdateInterval), ctsUpdate.Token);
                }
                catch {
                    return;
                }
            }

            UpdateOrderInfo();
        }

        /// <summary>
        /// Any exception from Cancel or Dispose is swallowed, and the field ends up null on both
        /// paths.
        /// </summary>
        private void CancelTimerUpdate() {
            try {
                if (ctsUpdate != null) {
                    ctsUpdate.Cancel();
                }

                if (ctsUpdate != null) {
                    ctsUpdate.Dispose();
                }
            } catch {
                ctsUpdate = null;
            }

            ctsUpdate = null;
        }
    }
}
