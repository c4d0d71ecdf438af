/*
 * Runs the order checkout screen. The customer chooses delivery, take-away or eat-in, then an
 * address or pickup point, a delivery time and extra options, and sees the recalculated total
 * before the order goes to OrderCheckoutPayForm. OnCreate binds the views and attaches the
 * handlers, then waits for the delivery intervals and the Google Pay readiness check; only after
 * both does OnCreateView fill texts from config and settings and choose a default order type. Most
 * changes to type, address, terminal, time or basket call
 * AppDelegate.Sender.CalculateOrderLoyality. The result returns through the OnChangeOrderLoyality
 * event into UpdateLoyality, which redraws the sums and re-enables the Next button; events that
 * arrive while the activity is stopped are flagged and replayed in OnResume. btnNext_Click
 * validates through CheckForm, builds a combined comment string and opens the pay form.
 */
using Android.App;
using Android.Content;
using Android.Gms.Wallet;
using Android.OS;
using Android.Provider;
using Android.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Content.PM;
using Android.Util;
using Android.Net;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace DeliveryMobile
{
    /// <summary>
    /// Portrait-only activity for the checkout step. All state lives in instance fields shared by
    /// the click handlers, so the order-type flags, the chosen terminal and address, and
    /// customOrderTime must stay consistent across handlers that each recompute an OrderTypeEnum
    /// from isSelfService and isSelfInside.
    /// </summary>
    [Activity(Label = "Оформление заказа", ScreenOrientation = ScreenOrientation.Portrait)]
    public class OrderCheckoutForm : Activity
    {
        #region Формирование формы
        /// <summary>
        /// Public static handle to the live checkout form. It is assigned only after both awaits in
        /// OnCreate complete and is reset to null in CloseForm, so a reader can see null while the
        /// form is still starting.
        /// </summary>
        public static OrderCheckoutForm self = null;
        public bool isCloseForm = false;

        RelativeLayout btnAddress;
        RelativeLayout btnTerminal;
        RelativeLayout vTime;
        RelativeLayout vDeliveryType;
        RelativeLayout vChangeBasketProduct;
        RelativeLayout vHowTimes;
        RelativeLayout vOrderCount;
        RelativeLayout vContactless;

        LinearLayout llPerson;
        LinearLayout vBookTable;
        LinearLayout vAddress;
        LinearLayout vTerminal;
        LinearLayout vNoCall;
        LinearLayout vHowTimesButton;

        LinearLayout vCustomCheckFirst;
        LinearLayout vCustomCheckSecond;

        ImageView imgCaptionBG;
        ImageView imgNoCall;
        ImageView imgCustomCheckFirst;
        ImageView imgCustomCheckSecond;
        ImageView imgContactless;
        ImageView imgTime;
        ImageView imgDate;
        ImageView imgAddress;
        ImageView imgTerminal;

        ImageButton btnClose;

        TextView lblTitle;

        Button btnPromoCode;
        Button btnProfile;
        Button btnUpdateLoyality;
        Button btnSendOrder;
        Button btnTime;
        Button btnDate;
        Button btnMinus;
        Button btnPlus;
        Button btnOrderCountMinus;
        Button btnOrderCountPlus;
        Button btnShowContactList;

        ToggleButton btnDelivery;
        ToggleButton btnSelfService;
        ToggleButton btnSelfInside;

        ToggleButton btnChangeBasketProductFirst;
        ToggleButton btnChangeBasketProductSecond;

        ToggleButton btnHowTimesFirst;
        ToggleButton btnHowTimesSecond;

        ToggleButton btnTimeNow;
        ToggleButton btnTimeManual;

        TextView lblIsSelfServiceOnlyMarker;
        TextView lblRecipientCaption;
        TextView lblPhonePrefix;
        TextView lblTypeCaption;

        TextView lblOrderCountCaption;
        TextView lblOrderCount;
        TextView lblChangeBasketProductCaption;
        TextView lblHowTimesCaption;

        TextView lblCustomCheckFirst;
        TextView lblCustomCheckSecond;
        TextView lblContactless;

        TextView btnDeliveryInfo;
        TextView lblPersonCaption;
        TextView lblBookTableCaption;
        TextView lblCommentCaption;
        TextView lblPerson;

        TextView lblAddressCaption;
        TextView lblAddressName;
        TextView lblAddressDetail;

        TextView lblTerminalCaption;
        TextView lblTerminalName;
        TextView lblTerminalDetail;

        TextView lblNoCall;

        TextView lblPayDivider;
        TextView lblSumTitle;
        TextView lblSum;
        TextView lblSumWithDiscount;
        TextView lblSumDiscountTitle;
        TextView lblSumDiscount;
        TextView lblSumDiscountPromocodeTitle;
        TextView lblSumDiscountPromocode;
        TextView lblSumDeliveryTitle;
        TextView lblSumDelivery;
        TextView lblSumPayTitle;
        TextView lblSumPay;
        TextView lblSumBonusTitle;
        TextView lblSumBonus;

        TextView lblCheckCreateMessage;

        EditText eName;
        EditText ePhone;
        EditText eCustomCheckFirst;
        EditText eContactless;
        EditText eBookTable;
        EditText eComm;
        EditText eHowTimes;

        ScrollView svMain;

        ImageView pbUpdateLoyality;

        RelativeLayout vBusy;
        RelativeLayout vCommentCaption;

        ImageView pbBusy;

        /// <summary>
        /// Terminals from the local database whose ids appear in AppSettings.TerminalIdActiveList.
        /// It stays null when that id list is null, and every use below guards for that with ?. or
        /// a null check.
        /// </summary>
        List<DeliveryTerminal> terminalList = null;
        Address address = null;
        /// <summary>
        /// Terminal chosen for delivery mode ("where to bring it from"). It is kept separate from
        /// terminalSelfService so that switching between modes does not overwrite the other mode's
        /// choice. UpdateLoyality may replace it with the terminal named in the server's delivery
        /// restriction.
        /// </summary>
        DeliveryTerminal terminal = null;
        /// <summary>
        /// Pickup or eat-in point. UpdateTerminal writes here whenever isSelfService is true, and
        /// CheckForm requires it in both self-service modes.
        /// </summary>
        DeliveryTerminal terminalSelfService = null;

        /// <summary>
        /// Final comment sent to the pay form. btnNext_Click builds it from the comment box plus
        /// the texts of the checked options, joined by ". ".
        /// </summary>
        string comm = null;
        /// <summary>
        /// Requested delivery or pickup moment. In "now" mode UpdateLoyality rewrites it as now
        /// plus orderDurationInMinutes. In manual mode only the time and date dialogs change it,
        /// and every change triggers a loyalty recalculation.
        /// </summary>
        DateTime customOrderTime;
        /// <summary>
        /// Minimum preparation or delivery lead time in minutes. It comes from the server's
        /// DeliveryRestriction when one is present, otherwise from the AppSettings maximum for the
        /// current mode. It drives the "now" time and the minimum-time check in CheckForm.
        /// </summary>
        int orderDurationInMinutes;

        /// <summary>
        /// True once the customer picks manual time. While it is false, the time and date buttons
        /// ignore taps, and loyalty requests pass null instead of customOrderTime.
        /// </summary>
        bool isManualDeliveryDate = false;
        /// <summary>
        /// When true, delivery is left out of the type switcher, and btnDelivery_Click redirects to
        /// a self-service mode or disables Next, showing the explanatory marker label.
        /// </summary>
        bool isSelfServiceOnlyMarker = false;
        bool isReadyToGooglePay = false;
        /// <summary>
        /// Set by UpdateProfileIfNeeded when a profile change arrives while the form is stopped;
        /// OnResumeForm replays it.
        /// </summary>
        bool isUpdateProfile = false;
        /// <summary>
        /// Set by UpdateLoyalityIfNeeded when a loyalty result arrives while the form is stopped;
        /// OnResumeForm replays it with a null result, so UpdateLoyality reads the stored one.
        /// </summary>
        bool isUpdateLoyality = false;
        /// <summary>
        /// True between SubscribeEvent/OnResumeForm and OnStopForm. It decides whether incoming
        /// events redraw immediately or are deferred through the two flags above.
        /// </summary>
        bool isFormVisible = false;
        bool isPromocodeAvailable = false;
        bool orderDateIsChange = false;
        /// <summary>
        /// Makes the nomenclature revision warning appear at most once per form instance. The
        /// second tap on Next goes straight to the pay form.
        /// </summary>
        bool isShowNomenclatureRevisionWarning = false;

        /// <summary>
        /// Basket total before discounts, read from the database in UpdateLoyality. It is also
        /// passed to the checkout metrics event in OnCreateView.
        /// </summary>
        decimal sum = 0;
        Product changeBasketProductFirst = null;
        Product changeBasketProductSecond = null;
        /// <summary>
        /// Chooses which course-length toggle starts selected when both change-basket products are
        /// present. No shown code sets it, so the first toggle starts selected.
        /// </summary>
        bool isChangeBasketProductSecondDefault = false;
        /// <summary>
        /// Rounding precision for discounts. OnCreateView replaces it with
        /// configExternal.BonusDecimalPlaces before the first UpdateLoyality call.
        /// </summary>
        int decimalPlaces = 2;
        string googlePayGateway = null;
        string googlePayMerchantId = null;
        ConfigExternal configExternal = null;

        List<PaymentType> paymentTypeList = null;
        /// <summary>
        /// Order types offered in the switcher, rebuilt on each InitDeliveryTypeSwitcher call.
        /// Later code checks it for Delivery to decide whether the contactless block may be shown.
        /// </summary>
        List<OrderTypeEnum> orderTypeList = new List<OrderTypeEnum>();

        bool IsCardAvailableOs { get { return Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat; } }

        /// <summary>
        /// The two flags encode the mode. Both false means delivery; isSelfService alone means
        /// take-away; both true means eat-in. isSelfInside is never true without isSelfService in
        /// the click handlers below.
        /// </summary>
        bool isSelfService = false;
        bool isSelfInside = false;
        bool isNoCall = false;
        bool isCustomCheckFirst = false;
        bool isCustomCheckSecond = false;
        bool isContactless = false;

        /// <summary>
        /// Guest count, kept between 1 and 30 by btnMinus_Click and btnPlus_Click and sent as
        /// paramPersonsCount.
        /// </summary>
        int person = 1;
        int orderCount = 1;

        /// <summary>
        /// Pickup-point caption and placeholder texts captured in OnCreateView.
        /// btnSelfServiceAndInside restores them when no pickup point is chosen, after delivery
        /// mode has overwritten the shared labels.
        /// </summary>
        string defTerminalCaption;
        string defTerminalName;
        string defTerminalDetail;

        /// <summary>
        /// Values extracted from the last loyalty result. UpdateLoyality clears them first, then
        /// refills them on Success or Error; ShowOrderCheckoutPayForm forwards them.
        /// </summary>
        ApiDeliveryWorker.Bonus.CheckinResult checkinResult = null;
        decimal discount;
        decimal? discountPromocode;
        DeliveryServiceProductInfo deliveryServiceProduct;
        string promoCode;

        /// <summary>
        /// Lifecycle entry. It binds every view and handler synchronously, then awaits the interval
        /// list and the Google Pay check. Because the method is async void, OnResume can run during
        /// those awaits. OnCreateView and the self assignment happen only afterwards, while
        /// handlers are already live.
        /// </summary>
        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.OrderCheckout);

            configExternal = AppConfig.External;

            var svMainContent = FindViewById<LinearLayout>(Resource.Id.svMainContent);
            // A tap on empty space in the scroll content hides the keyboard and removes focus from
            // whichever field holds it.
            svMainContent.Click += delegate
            {
                Util.HideKeyboard(this);
                svMainContent.FindFocus()?.ClearFocus();
            };

            btnAddress = FindViewById<RelativeLayout>(Resource.Id.layoutAddress);
            btnTerminal = FindViewById<RelativeLayout>(Resource.Id.layoutTerminal);
            vTime = FindViewById<RelativeLayout>(Resource.Id.layoutTime);
            vDeliveryType = FindViewById<RelativeLayout>(Resource.Id.layoutDeliveryType);
            vChangeBasketProduct = FindViewById<RelativeLayout>(Resource.Id.layoutChangeBasketProduct);
            vHowTimes = FindViewById<RelativeLayout>(Resource.Id.layoutHowTimes);
            vOrderCount = FindViewById<RelativeLayout>(Resource.Id.layoutOrderCount);
            vContactless = FindViewById<RelativeLayout>(Resource.Id.layoutContactless);

            llPerson = FindViewById<LinearLayout>(Resource.Id.layoutPerson);
            vBookTable = FindViewById<LinearLayout>(Resource.Id.layoutBookTable);
            vAddress = FindViewById<LinearLayout>(Resource.Id.layoutAddressInfo);
            vTerminal = FindViewById<LinearLayout>(Resource.Id.layoutTerminalInfo);
            vNoCall = FindViewById<LinearLayout>(Resource.Id.layoutNoCall);
            vHowTimesButton = FindViewById<LinearLayout>(Resource.Id.layoutHowTimesButton);

            vCustomCheckFirst = FindViewById<LinearLayout>(Resource.Id.layoutCustomCheckFirst);
            vCustomCheckSecond = FindViewById<LinearLayout>(Resource.Id.layoutCustomCheckSecond);

            imgCaptionBG = FindViewById<ImageView>(Resource.Id.imgCaptionBG);
            imgNoCall = FindViewById<ImageView>(Resource.Id.imgNoCall);
            imgCustomCheckFirst = FindViewById<ImageView>(Resource.Id.imgCustomCheckFirst);
            imgCustomCheckSecond = FindViewById<ImageView>(Resource.Id.imgCustomCheckSecond);
            imgContactless = FindViewById<ImageView>(Resource.Id.imgContactless);
            imgTime = FindViewById<ImageView>(Resource.Id.imgTime);
            imgDate = FindViewById<ImageView>(Resource.Id.imgDate);
            imgAddress = FindViewById<ImageView>(Resource.Id.imgAddress);
            imgTerminal = FindViewById<ImageView>(Resource.Id.imgTerminal);

            btnClose = FindViewById<ImageButton>(Resource.Id.btnClose);

            lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);

            btnPromoCode = FindViewById<Button>(Resource.Id.btnPromoCode);
            btnProfile = FindViewById<Button>(Resource.Id.btnProfile);
            btnUpdateLoyality = FindViewById<Button>(Resource.Id.btnUpdateLoyality);
            btnSendOrder = FindViewById<Button>(Resource.Id.btnNext);
            btnTime = FindViewById<Button>(Resource.Id.btnTime);
            btnDate = FindViewById<Button>(Resource.Id.btnDate);
            btnMinus = FindViewById<Button>(Resource.Id.btnMinus);
            btnPlus = FindViewById<Button>(Resource.Id.btnPlus);
            btnOrderCountMinus = FindViewById<Button>(Resource.Id.btnOrderCountMinus);
            btnOrderCountPlus = FindViewById<Button>(Resource.Id.btnOrderCountPlus);
            btnShowContactList = FindViewById<Button>(Resource.Id.btnShowContactList);

            btnDelivery = FindViewById<ToggleButton>(Resource.Id.cbDelivery);
            btnSelfService = FindViewById<ToggleButton>(Resource.Id.cbSelfService);
            btnSelfInside = FindViewById<ToggleButton>(Resource.Id.cbSelfInside);

            btnChangeBasketProductFirst = FindViewById<ToggleButton>(Resource.Id.cbChangeBasketProductFirst);
            btnChangeBasketProductSecond = FindViewById<ToggleButton>(Resource.Id.cbChangeBasketProductSecond);
            btnHowTimesFirst = FindViewById<ToggleButton>(Resource.Id.cbHowTimesFirst);
            btnHowTimesSecond = FindViewById<ToggleButton>(Resource.Id.cbHowTimesSecond);
            btnTimeNow = FindViewById<ToggleButton>(Resource.Id.cbTimeNow);
            btnTimeManual = FindViewById<ToggleButton>(Resource.Id.cbTimeManual);

            lblIsSelfServiceOnlyMarker = FindViewById<TextView>(Resource.Id.lblIsSelfServiceOnlyMarker);
            lblRecipientCaption = FindViewById<TextView>(Resource.Id.lblRecipientCaption);
            lblPhonePrefix = FindViewById<TextView>(Resource.Id.lblPhonePrefix);
            lblTypeCaption = FindViewById<TextView>(Resource.Id.lblTypeCaption);

            lblOrderCountCaption = FindViewById<TextView>(Resource.Id.lblOrderCountCaption);
            lblOrderCount = FindViewById<TextView>(Resource.Id.lblOrderCount);
            lblChangeBasketProductCaption = FindViewById<TextView>(Resource.Id.lblChangeBasketProductCaption);
            lblHowTimesCaption = FindViewById<TextView>(Resource.Id.lblHowTimesCaption);

            lblCustomCheckFirst = FindViewById<TextView>(Resource.Id.lblCustomCheckFirst);
            lblCustomCheckSecond = FindViewById<TextView>(Resource.Id.lblCustomCheckSecond);
            lblContactless = FindViewById<TextView>(Resource.Id.lblContactless);

            btnDeliveryInfo = FindViewById<TextView>(Resource.Id.lblDeliveryInfo);
            lblPersonCaption = FindViewById<TextView>(Resource.Id.lblPersonCaption);
            lblBookTableCaption = FindViewById<TextView>(Resource.Id.lblBookTableCaption);
            lblCommentCaption = FindViewById<TextView>(Resource.Id.lblCommentCaption);
            lblPerson = FindViewById<TextView>(Resource.Id.lblPerson);

            lblAddressCaption = FindViewById<TextView>(Resource.Id.lblAddressCaption);
            lblAddressName = FindViewById<TextView>(Resource.Id.lblAddressName);
            lblAddressDetail = FindViewById<TextView>(Resource.Id.lblAddressDetail);

            lblTerminalCaption = FindViewById<TextView>(Resource.Id.lblTerminalCaption);
            lblTerminalName = FindViewById<TextView>(Resource.Id.lblTerminalName);
            lblTerminalDetail = FindViewById<TextView>(Resource.Id.lblTerminalDetail);

            lblNoCall = FindViewById<TextView>(Resource.Id.lblNoCall);

            lblPayDivider = FindViewById<TextView>(Resource.Id.lblPayDivider);
            lblSumTitle = FindViewById<TextView>(Resource.Id.lblSumTitle);
            lblSum = FindViewById<TextView>(Resource.Id.lblSum);
            lblSumWithDiscount = FindViewById<TextView>(Resource.Id.lblSumWithDiscount);
            lblSumDiscountTitle = FindViewById<TextView>(Resource.Id.lblSumDiscountTitle);
            lblSumDiscount = FindViewById<TextView>(Resource.Id.lblSumDiscount);
            lblSumDiscountPromocodeTitle = FindViewById<TextView>(Resource.Id.lblSumDiscountPromocodeTitle);
            lblSumDiscountPromocode = FindViewById<TextView>(Resource.Id.lblSumDiscountPromocode);
            lblSumDeliveryTitle = FindViewById<TextView>(Resource.Id.lblSumDeliveryTitle);
            lblSumDelivery = FindViewById<TextView>(Resource.Id.lblSumDelivery);
            lblSumPayTitle = FindViewById<TextView>(Resource.Id.lblSumPayTitle);
            lblSumPay = FindViewById<TextView>(Resource.Id.lblSumPay);
            lblSumBonusTitle = FindViewById<TextView>(Resource.Id.lblSumBonusTitle);
            lblSumBonus = FindViewById<TextView>(Resource.Id.lblSumBonus);

            lblCheckCreateMessage = FindViewById<TextView>(Resource.Id.lblCheckCreateMessage);

            eName = FindViewById<EditText>(Resource.Id.eName);
            ePhone = FindViewById<EditText>(Resource.Id.ePhone);
            eCustomCheckFirst = FindViewById<EditText>(Resource.Id.eCustomCheckFirst);
            eContactless = FindViewById<EditText>(Resource.Id.eContactless);
            eBookTable = FindViewById<EditText>(Resource.Id.eBookTable);
            eComm = FindViewById<EditText>(Resource.Id.eComment);
            eHowTimes = FindViewById<EditText>(Resource.Id.eHowTimes);

            svMain = FindViewById<ScrollView>(Resource.Id.svMain);

            pbUpdateLoyality = FindViewById<ImageView>(Resource.Id.pbUpdateLoyality);

            vBusy = FindViewById<RelativeLayout>(Resource.Id.layoutBusy);
            vCommentCaption = FindViewById<RelativeLayout>(Resource.Id.layoutCommentCaption);

            pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);

            // Hides the keyboard as soon as the phone field holds exactly 10 characters, which is
            // the only length CheckForm accepts.
            void ePhone_TextChanged(object sender, EventArgs e)
            {
                if ((sender as EditText).Text.Length == Convert.ToInt16("10"))
                {
                    Util.HideKeyboard(this);
                }
            }
            ePhone.TextChanged += ePhone_TextChanged;

            // If the form is in a self-service mode and delivery is configured, it first requests
            // a loyalty recalculation with OrderTypeEnum.None and no address or terminal, then
            // closes.
            btnClose.Click += delegate
            {
                if (isSelfService)
                {
                    if (configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.Delivery))
                    {
                        AppDelegate.Sender.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, OrderTypeEnum.None, null, null, null, null);
                    }
                }
                CloseForm();
            };

            // Opens the profile screen with request code 2. Its result goes through the
            // non-contact branch of OnActivityResult, which switches on the ResultFromActivity
            // extra.
            btnProfile.Click += delegate
            {
                Intent intent = new Intent(this, typeof(ProfileForm));
                intent.PutExtra("paramIsFromOrderCheckout", true);
                StartActivityForResult(intent, 2, ActivityOptions.MakeCustomAnimation(this, Resource.Animation.form_open, Resource.Animation.form_close_rev).ToBundle());
            };

            // After a 400 ms delay, each of these four focus handlers scrolls so that the target
            // is the field's bottom edge: the container's top plus the field's top plus its
            // height.
            eCustomCheckFirst.FocusChange += (sender, e) =>
            {
                if (e.HasFocus)
                {
                    svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, vCustomCheckFirst.Top + eCustomCheckFirst.Top + eCustomCheckFirst.Height); }, 400);
                }
            };
            eBookTable.FocusChange += (sender, e) =>
            {
                if (e.HasFocus)
                {
                    svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, vBookTable.Top + eBookTable.Top + eBookTable.Height); }, 400);
                }
            };
            eComm.FocusChange += (sender, e) =>
            {
                if (e.HasFocus)
                {
                    svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, vCommentCaption.Top + eComm.Top + eComm.Height); }, 400);
                }
            };
            eContactless.FocusChange += (sender, e) =>
            {
                if (e.HasFocus)
                {
                    svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, vContactless.Top + eContactless.Top + eContactless.Height); }, 400);
                }
            };

            btnAddress.Click += btnAddress_Click;
            btnTerminal.Click += btnTerminal_Click;
            btnDeliveryInfo.Click += btnDeliveryInfo_Click;
            btnPromoCode.Click += ChangePromoCode;
            btnUpdateLoyality.Click += btnUpdateLoyality_Click;
            btnSendOrder.Click += btnNext_Click;
            btnTime.Click += btnTime_Click;
            btnDate.Click += btnDate_Click;
            btnMinus.Click += btnMinus_Click;
            btnPlus.Click += btnPlus_Click;
            btnOrderCountMinus.Click += btnOrderCountMinus_Click;
            btnOrderCountPlus.Click += btnOrderCountPlus_Click;
            btnShowContactList.Click += ShowContact;
            btnDelivery.Click += btnDelivery_Click;
            btnSelfService.Click += btnSelfService_Click;
            btnSelfInside.Click += btnSelfInside_Click;
            btnChangeBasketProductFirst.Click += btnChangeBasketProductFirst_Click;
            btnChangeBasketProductSecond.Click += btnChangeBasketProductSecond_Click;
            btnHowTimesFirst.Click += btnHowTimesFirst_Click;
            btnHowTimesSecond.Click += btnHowTimesSecond_Click;
            btnTimeNow.Click += btnTimeNow_Click;
            btnTimeManual.Click += btnTimeManual_Click;
            vNoCall.Click += vNoCall_Click;
            vCustomCheckFirst.Click += chkCustomCheckFirst_Click;
            vCustomCheckSecond.Click += chkCustomCheckSecond_Click;
            vContactless.Click += chkContactless_Click;

            // Loaded once per OnCreate. howTimesList is a Select over the same list, so an index
            // picked in the dialog addresses the matching interval in both lists.
            var deliveryIntervalList = await DatabaseHelper.GetDeliveryIntervalListAsync();
            var howTimesList = deliveryIntervalList.Select(s => s.GetIntervalText()).ToList();
            
            // Each tap builds a fresh picker. The chosen text goes into eHowTimes, and the
            // interval Id is stored with SetIdentity, which ShowOrderCheckoutPayForm later reads
            // as paramDeliveryIntervalId.
            eHowTimes.Click += delegate
            {
                FragmentTransaction transaction = FragmentManager.BeginTransaction();

                void dialog_OnSelect(int index)
                {
                    eHowTimes.SetText(howTimesList[index]);
                    eHowTimes.SetIdentity(deliveryIntervalList[index].Id);
                }

                PopupPickerViewDialog dialog = new PopupPickerViewDialog("Время доставки", howTimesList);
                dialog.OnSelect -= dialog_OnSelect;
                dialog.OnSelect += dialog_OnSelect;
                dialog.Cancelable = true;

                dialog.Show(transaction, "");
            };

            // The result later gates whether the Google Pay gateway and merchant id are passed to
            // the pay form.
            isReadyToGooglePay = await IsReadyToGooglePay();
            OrderCheckoutForm.self = this;

            OnCreateView();
        }

        /// <summary>
        /// Asks the Wallet payments client, built for the test environment, whether card or
        /// tokenized-card payment is possible. It returns the awaited answer cast to bool.
        /// </summary>
        async Task<bool> IsReadyToGooglePay()
        {
            IsReadyToPayRequest request = IsReadyToPayRequest.NewBuilder()
                .AddAllowedPaymentMethod(WalletConstants.PaymentMethodCard)
                .AddAllowedPaymentMethod(WalletConstants.PaymentMethodTokenizedCard)
                .Build();
            var paymentsClient = WalletClass.GetPaymentsClient(this, new WalletClass.WalletOptions.Builder().SetEnvironment(WalletConstants.EnvironmentTest).Build());
            return (bool)await paymentsClient.IsReadyToPayAsync(request);
        }

        /// <summary>
        /// Launches the system picker over phone contacts with request code 1. OnActivityResult
        /// copies the chosen number into the friend-phone field.
        /// </summary>
        void ShowContact(object sender, EventArgs e)
        {
            StartActivityForResult(new Intent(Intent.ActionPick, ContactsContract.CommonDataKinds.Phone.ContentUri), 1);
        }

        /// <summary>
        /// Builds orderTypeList and the three toggles. If the type is not forced, it takes the
        /// configured types, drops Delivery under the self-service-only marker, and drops any type
        /// that no active terminal supports. If the type is forced, it offers only
        /// AppSettings.OrderTypeActive. It then hides unused toggles, selects a default and shapes
        /// the button borders.
        /// </summary>
        void InitDeliveryTypeSwitcher()
        {
            orderTypeList.Clear();

            if (configExternal.OrderTypeRequired == false)
            {
                if (configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.Delivery) && isSelfServiceOnlyMarker == false)
                {
                    orderTypeList.Add(OrderTypeEnum.Delivery);
                }
                if (configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.SelfService))
                {
                    orderTypeList.Add(OrderTypeEnum.SelfService);
                }
                if (configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.SelfInside))
                {
                    orderTypeList.Add(OrderTypeEnum.SelfInside);
                }
                // Pruning by terminal. For example, if the config allows all three types but no
                // terminal lists SelfInside, eat-in is removed even though config permits it.
                if (terminalList != null)
                {
                    if (terminalList.Any(x => x.OrderTypeList.Any(y => y == OrderTypeEnum.Delivery)) == false)
                    {
                        orderTypeList.Remove(OrderTypeEnum.Delivery);
                    }
                    if (terminalList.Any(x => x.OrderTypeList.Any(y => y == OrderTypeEnum.SelfService)) == false)
                    {
                        orderTypeList.Remove(OrderTypeEnum.SelfService);
                    }
                    if (terminalList.Any(x => x.OrderTypeList.Any(y => y == OrderTypeEnum.SelfInside)) == false)
                    {
                        orderTypeList.Remove(OrderTypeEnum.SelfInside);
                    }
                }
            }
            else
            {
                orderTypeList.Add(AppSettings.OrderTypeActive);
            }

            if (orderTypeList.Any(x => x == OrderTypeEnum.SelfInside) == false)
            {
                btnSelfInside.SetHidden();
            }
            if (orderTypeList.Any(x => x == OrderTypeEnum.SelfService) == false)
            {
                btnSelfService.SetHidden();
            }
            if (orderTypeList.Any(x => x == OrderTypeEnum.Delivery) == false)
            {
                btnDelivery.SetHidden();
            }

            // Default selection order is eat-in (when available and default by config, or forced
            // as the active type), then delivery, then take-away. The handlers get a null
            // EventArgs, so the self-service handlers skip their recalculation here.
            if (orderTypeList.Any(x => x == OrderTypeEnum.SelfInside) == true && (configExternal.SelfServiceInsideDefaultValue == true || (configExternal.OrderTypeRequired == true && AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside)))
            {
                btnSelfInside_Click(btnSelfInside, null);
            }
            else if (orderTypeList.Any(x => x == OrderTypeEnum.Delivery) == true)
            {
                btnDelivery_Click(btnDelivery, null);
            }
            else
            {
                btnSelfService_Click(btnSelfService, null);
            }

            // The switcher row is hidden when only one type remains and it is Delivery, or
            // whenever the type is forced.
            if (orderTypeList.Count == 1 && ((orderTypeList.Any(x => x == OrderTypeEnum.Delivery) == true) || configExternal.OrderTypeRequired))
            {
                vDeliveryType.SetVisible(false);
            }
            else
            {
                // For each button, the first flag means a visible button sits to its left and the
                // second means one sits to its right. Neither gives LeftRight, only a right
                // neighbour gives Left, only a left neighbour gives Right, and both give the plain
                // border. With all three visible, Delivery gets Left, SelfService gets border and
                // SelfInside gets Right.
                bool isSelected = false;
                bool isSelected2 = btnSelfService.IsVisible() || btnSelfInside.IsVisible();
                btnDelivery.Background = Resources.GetDrawable(!isSelected && !isSelected2 ? Resource.Drawable.borderDeliveryTypeLeftRight : !isSelected && isSelected2 ? Resource.Drawable.borderDeliveryTypeLeft : isSelected && !isSelected2 ? Resource.Drawable.borderDeliveryTypeRight : Resource.Drawable.border);

                isSelected = btnDelivery.IsVisible();
                isSelected2 = btnSelfInside.IsVisible();
                btnSelfService.Background = Resources.GetDrawable(!isSelected && !isSelected2 ? Resource.Drawable.borderDeliveryTypeLeftRight : !isSelected && isSelected2 ? Resource.Drawable.borderDeliveryTypeLeft : isSelected && !isSelected2 ? Resource.Drawable.borderDeliveryTypeRight : Resource.Drawable.border);

                isSelected = btnDelivery.IsVisible() || btnSelfService.IsVisible();
                isSelected2 = false;
                btnSelfInside.Background = Resources.GetDrawable(!isSelected && !isSelected2 ? Resource.Drawable.borderDeliveryTypeLeftRight : !isSelected && isSelected2 ? Resource.Drawable.borderDeliveryTypeLeft : isSelected && !isSelected2 ? Resource.Drawable.borderDeliveryTypeRight : Resource.Drawable.border);
            }
        }

        /// <summary>
        /// Labels each course-length toggle with the product's Description, or its Name when the
        /// Description is empty. The second toggle appears only when the two product codes differ
        /// (both null counts as equal). The first toggle is enabled, and the regularity buttons row
        /// shown, only when the second toggle is visible.
        /// </summary>
        void InitChangeBasketProductSwitcher()
        {
            if (changeBasketProductFirst != null)
            {
                btnChangeBasketProductFirst.SetText(UtilShared.IsNotNull(changeBasketProductFirst.Description) ? changeBasketProductFirst.Description : changeBasketProductFirst.Name);
            }
            if (changeBasketProductSecond != null)
            {
                btnChangeBasketProductSecond.SetText(UtilShared.IsNotNull(changeBasketProductSecond.Description) ? changeBasketProductSecond.Description : changeBasketProductSecond.Name);
            }

            btnChangeBasketProductSecond.SetVisible(changeBasketProductFirst?.Code != changeBasketProductSecond?.Code);
            if (btnChangeBasketProductSecond.IsVisible())
            {
                btnChangeBasketProductFirst.Background = Resources.GetDrawable(Resource.Drawable.borderDeliveryTypeLeft);
            }
            else
            {
                btnChangeBasketProductFirst.Background = Resources.GetDrawable(Resource.Drawable.borderDeliveryTypeLeftRight);
            }

            btnChangeBasketProductFirst.SetEnabled(btnChangeBasketProductSecond.IsVisible());
            vHowTimesButton.SetVisible(btnChangeBasketProductSecond.IsVisible());
        }

        /// <summary>
        /// Sets one order-type toggle. Selecting it calls the other two with false, and a false
        /// call never recurses, so only one toggle ends up checked. A hidden toggle is left
        /// untouched, which lets callers select types blindly.
        /// </summary>
        void btnDeliverySelected(bool isSelected = true)
        {
            if (btnDelivery.IsVisible() == false)
            {
                return;
            }

            btnDelivery.Checked = (isSelected);
            Util.SetTextFont(isSelected, btnDelivery);

            if (isSelected == true)
            {
                btnSelfServiceSelected(false);
                btnSelfInsideSelected(false);
            }
        }

        void btnSelfServiceSelected(bool isSelected = true)
        {
            if (btnSelfService.IsVisible() == false)
            {
                return;
            }

            btnSelfService.Checked = (isSelected);
            Util.SetTextFont(isSelected, btnSelfService);

            if (isSelected == true)
            {
                btnDeliverySelected(false);
                btnSelfInsideSelected(false);
            }
        }

        void btnSelfInsideSelected(bool isSelected = true)
        {
            if (btnSelfInside.IsVisible() == false)
            {
                return;
            }

            btnSelfInside.Checked = (isSelected);
            Util.SetTextFont(isSelected, btnSelfInside);

            if (isSelected == true)
            {
                btnDeliverySelected(false);
                btnSelfServiceSelected(false);
            }
        }

        void btnDeliveryEnabled(bool isEnabled = true)
        {
            btnDelivery.SetEnabled(isEnabled);
        }

        /// <summary>
        /// The same one-of-two pattern for the course-length pair; the font calls mark this toggle
        /// and un-mark its partner.
        /// </summary>
        void btnChangeBasketProductFirstSelected(bool isSelected = true)
        {
            if (btnChangeBasketProductFirst.IsVisible() == false)
            {
                return;
            }

            btnChangeBasketProductFirst.Checked = (isSelected);
            if (isSelected == true)
            {
                btnChangeBasketProductSecondSelected(false);
            }
            Util.SetTextFont(true, btnChangeBasketProductFirst);
            Util.SetTextFont(false, btnChangeBasketProductSecond);
        }

        void btnChangeBasketProductSecondSelected(bool isSelected = true)
        {
            if (btnChangeBasketProductSecond.IsVisible() == false)
            {
                return;
            }

            btnChangeBasketProductSecond.Checked = (isSelected);
            if (isSelected == true)
            {
                btnChangeBasketProductFirstSelected(false);
            }
            Util.SetTextFont(true, btnChangeBasketProductSecond);
            Util.SetTextFont(false, btnChangeBasketProductFirst);
        }

        void btnHowTimesFirstSelected(bool isSelected = true)
        {
            if (btnHowTimesFirst.IsVisible() == false)
            {
                return;
            }

            btnHowTimesFirst.Checked = (isSelected);
            if (isSelected == true)
            {
                btnHowTimesSecondSelected(false);
            }
            Util.SetTextFont(true, btnHowTimesFirst);
            Util.SetTextFont(false, btnHowTimesSecond);
        }

        void btnHowTimesSecondSelected(bool isSelected = true)
        {
            if (btnHowTimesSecond.IsVisible() == false)
            {
                return;
            }

            btnHowTimesSecond.Checked = (isSelected);
            if (isSelected == true)
            {
                btnHowTimesFirstSelected(false);
            }
            Util.SetTextFont(true, btnHowTimesSecond);
            Util.SetTextFont(false, btnHowTimesFirst);
        }

        /// <summary>
        /// Returns 1 when the second regularity toggle is checked and 0 otherwise. btnNext_Click
        /// maps 0 to the daily text and 1 to the every-other-day text.
        /// </summary>
        int GetHowTimesSelected()
        {
            return Convert.ToInt32(btnHowTimesSecond.Checked);
        }

        /// <summary>
        /// "Now" mode. It disables the time and date buttons but still shows them with the computed
        /// time, unless OrderDateTimeCalcHidden hides the buttons and their icons.
        /// </summary>
        void btnTimeNowSelected(bool isSelected = true)
        {
            if (btnTimeNow.IsVisible() == false)
            {
                return;
            }

            btnTimeNow.Checked = (isSelected);
            if (isSelected == true)
            {
                btnTimeManualSelected(false);
            }
            Util.SetTextFont(isSelected, btnTimeNow);
            Util.SetTextFont(!isSelected, btnTimeManual);

            btnTime.SetEnabled(false);
            btnDate.SetEnabled(false);
            btnDate.Alpha = 1;

            btnTime.SetVisible(!configExternal.OrderDateTimeCalcHidden);
            btnDate.SetVisible(btnTime.IsVisible());
            imgDate.SetVisible(btnTime.IsVisible());
            imgTime.SetVisible(btnTime.IsVisible());
        }

        /// <summary>
        /// Manual mode. It always shows the time and date buttons and enables the time button. The
        /// date button is enabled only when orderDateIsChange allows picking another day.
        /// </summary>
        void btnTimeManualSelected(bool isSelected = true)
        {
            if (btnTimeManual.IsVisible() == false)
            {
                return;
            }

            btnTimeManual.Checked = (isSelected);
            if (isSelected == true)
            {
                btnTimeNowSelected(false);
            }
            Util.SetTextFont(isSelected, btnTimeManual);
            Util.SetTextFont(!isSelected, btnTimeNow);

            btnTime.SetEnabled(true);
            btnDate.SetEnabled(orderDateIsChange);

            btnTime.SetVisible();
            btnDate.SetVisible();
            imgDate.SetVisible();
            imgTime.SetVisible();
        }

        void SetFormTitle(string title)
        {
            lblTitle.SetText(title);
        }

        /// <summary>
        /// Opens the saved-address list, passing the current address serialized, unless saved
        /// addresses are disabled, in which case it opens the street list. Both use request code 0
        /// and return through OnActivityResult.
        /// </summary>
        void btnAddress_Click(object sender, EventArgs e)
        {
            if (AppConfig.External.SaveAddressDisable == false)
            {
                Intent intent = new Intent(this, typeof(AddressListForm));
                if (address != null)
                {
                    intent.PutExtra("paramInAddress", UtilShared.Serialized(address));
                }
                StartActivityForResult(intent, 0);
                OverridePendingTransition(Resource.Animation.form_open_rev, Resource.Animation.form_close_rev);
            }
            else
            {
                StartActivityForResult(new Intent(this, typeof(StreetListForm)), 0);
            }

            OverridePendingTransition(Resource.Animation.form_open_rev, Resource.Animation.form_close_rev);
        }

        /// <summary>
        /// Opens the terminal list. The address block's visibility tells delivery mode apart, which
        /// selects the caption and paramIsSelfService. The current mode is sent as an int
        /// OrderTypeEnum, together with the active department id, so the list can filter.
        /// </summary>
        void btnTerminal_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(TerminalListForm));

            if (vAddress.IsVisible())
            {
                intent.PutExtra("paramCaption", "Откуда привезти");
                intent.PutExtra("paramIsSelfService", false);
            }
            else
            {
                intent.PutExtra("paramCaption", defTerminalCaption);
                intent.PutExtra("paramIsSelfService", true);
            }

            if (isSelfInside == true)
            {
                intent.PutExtra("paramOrderType", (Int32)OrderTypeEnum.SelfInside);
            }
            else if (isSelfService == true)
            {
                intent.PutExtra("paramOrderType", (Int32)OrderTypeEnum.SelfService);
            }
            else
            {
                intent.PutExtra("paramOrderType", (Int32)OrderTypeEnum.Delivery);
            }

            intent.PutExtra("paramDepartmentId", AppSettings.DepartmentIdActive.ToString());

            StartActivityForResult(intent, 0);
            OverridePendingTransition(Resource.Animation.form_open_rev, Resource.Animation.form_close_rev);
        }

        /// <summary>
        /// Ignored in "now" mode. The dialog's OK goes to btnTime_Change. Its clear action resets
        /// to the computed minimum time via btnTimeOrDate_Clear. The handlers are removed before
        /// being added so a handler is never attached twice.
        /// </summary>
        void btnTime_Click(object sender, EventArgs e)
        {
            if (isManualDeliveryDate == false)
            {
                return;
            }

            void dialog_OnClear()
            {
                btnTimeOrDate_Clear();
            }

            PopupOrderTimeDialog dialog = new PopupOrderTimeDialog("Отмена", "Сейчас", customOrderTime);
            dialog.OnOk -= btnTime_Change;
            dialog.OnOk += btnTime_Change;
            dialog.OnClear -= dialog_OnClear;
            dialog.OnClear += dialog_OnClear;
            dialog.Show(this);
        }

        /// <summary>
        /// Like btnTime_Click, but picks a day no earlier than today. btnDate_Change keeps the
        /// current hour and minute.
        /// </summary>
        void btnDate_Click(object sender, EventArgs e)
        {
            if (isManualDeliveryDate == false)
            {
                return;
            }

            void dialog_OnClear()
            {
                btnTimeOrDate_Clear();
            }

            PopupOrderDateDialog dialog = new PopupOrderDateDialog("Отмена", "Сейчас", customOrderTime);
            dialog.OnOk -= btnDate_Change;
            dialog.OnOk += btnDate_Change;
            dialog.OnClear -= dialog_OnClear;
            dialog.OnClear += dialog_OnClear;
            dialog.MinDate = DateTime.Now.Date;
            dialog.Show(this);
        }

        /// <summary>
        /// Non-cancelable yes/no prompt raised by CheckForm when the manual time is too early. Yes
        /// resets the time through btnTimeOrDate_Clear using the current orderDurationInMinutes.
        /// </summary>
        void DialogMinTimeShow(string message)
        {
            void dialog_OkClick()
            {
                btnTimeOrDate_Clear(orderDurationInMinutes);
            }

            PopupSimpleDialog dialog = new PopupSimpleDialog("Оформление", message, "Да", "Нет");
            dialog.OkClick -= dialog_OkClick;
            dialog.OkClick += dialog_OkClick;
            dialog.Cancelable = false;
            dialog.Show(this);
        }

        /// <summary>
        /// Opens the configured delivery-info URL in a viewer; any failure while parsing or
        /// starting the activity becomes a toast.
        /// </summary>
        void btnDeliveryInfo_Click(object sender, EventArgs e)
        {
            if (UtilShared.IsNull(AppConfig.External.DeliveryInfoUrl))
            {
                return;
            }

            try
            {
                var uri = Android.Net.Uri.Parse(AppConfig.External.DeliveryInfoUrl);
                var intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            }
            catch
            {
                Util.ToastShow("Не удается открыть ссылку");
            }
        }

        /// <summary>
        /// Packs the whole checkout state into extras for OrderCheckoutPayForm. Delivery mode sends
        /// the address and delivery terminal, and self-service modes send the pickup point.
        /// Optional extras are added only when their block is visible and checked, so the pay form
        /// sees them missing rather than empty.
        /// </summary>
        void ShowOrderCheckoutPayForm(object sender)
        {
            Intent intent = new Intent(this, typeof(OrderCheckoutPayForm));

            intent.PutExtra("paramIsSelfService", isSelfService);

            intent.PutExtra("paramPhone", ePhone.Text);
            intent.PutExtra("paramName", eName.Text.Trim());
            if (isSelfService == false)
            {
                intent.PutExtra("paramAddress", UtilShared.Serialized(address));
                if (terminal != null)
                {
                    intent.PutExtra("paramTerminal", UtilShared.Serialized(terminal));
                }
                intent.PutExtra("paramIsTerminal", terminal != null);
            }
            else
            {
                if (terminalSelfService != null)
                {
                    intent.PutExtra("paramTerminal", UtilShared.Serialized(terminalSelfService));
                }
                intent.PutExtra("paramIsTerminal", terminalSelfService != null);
            }

            intent.PutExtra("paramComment", comm);
            intent.PutExtra("paramPersonsCount", person);

            intent.PutExtra("paramIsManualDeliveryDate", isManualDeliveryDate);
            // In "now" mode the date is recomputed here from the current clock rather than taken
            // from customOrderTime. It is formatted with the en-US culture, so the string does not
            // depend on the device locale.
            var customOrderTimeEx = isManualDeliveryDate ? customOrderTime : UtilShared.RoundTo5Minute(DateTime.Now.AddMinutes(orderDurationInMinutes));
            intent.PutExtra("paramDeliveryDate", customOrderTimeEx.ToString(new System.Globalization.CultureInfo("en-US")));

            intent.PutExtra("paramDeliveryServiceProduct", JsonConvert.SerializeObject(deliveryServiceProduct));

            // Same formula as the displayed total. For example, sum 1000, discount 100, promocode
            // 50 and delivery 200 give 1050.
            intent.PutExtra("paramSum", Convert.ToDouble((sum - discount) - discountPromocode.GetValueOrDefault() + (deliveryServiceProduct == null ? 0 : deliveryServiceProduct.ProductSum)));
            intent.PutExtra("paramPromocodeApplied", discountPromocode.HasValue);
            // The Google Pay parameters are passed only when the device reported readiness and the
            // last loyalty result supplied both a gateway and a merchant id.
            if (isReadyToGooglePay && UtilShared.IsNotNull(googlePayGateway) && UtilShared.IsNotNull(googlePayMerchantId))
            {
                intent.PutExtra("paramGooglePayGateway", googlePayGateway);
                intent.PutExtra("paramGooglePayMerchantId", googlePayMerchantId);
            }

            intent.PutExtra("paramCheckinResult", UtilShared.Serialized(checkinResult));
            intent.PutExtra("paramNoCall", isNoCall);
            intent.PutExtra("paramIsSelfInside", isSelfInside);

            if (vHowTimes.IsVisible())
            {
                // Period type 1 or 2 is read from the Checked state of the first toggle; 0 is
                // sent when the regularity block is hidden.
                intent.PutExtra("paramHowTimesPeriodType", (btnHowTimesFirst.Checked ? 1 : 2));
                // The interval id comes from the identity stored by the eHowTimes picker and is
                // null if nothing was picked.
                intent.PutExtra("paramDeliveryIntervalId", (eHowTimes.GetIdentity()?.ToString()));
            }
            else
            {
                intent.PutExtra("paramHowTimesPeriodType", 0);
            }
            if (vOrderCount.IsVisible())
            {
                intent.PutExtra("paramOrderCount", orderCount);
            }

            if (vCustomCheckFirst.IsVisible() && isCustomCheckFirst)
            {
                intent.PutExtra("paramCustomCheckFirst", eCustomCheckFirst.Text);
            }
            if (vCustomCheckSecond.IsVisible() && isCustomCheckSecond)
            {
                // Only the string form of the flag is sent, which here is always "True" because
                // the block requires isCustomCheckSecond.
                intent.PutExtra("paramCustomCheckSecond", isCustomCheckSecond.ToString());
            }

            if (vChangeBasketProduct.IsVisible())
            {
                // Safe to dereference both products here, because OnCreateView shows this block
                // only when both are non-null.
                intent.PutExtra("paramOrderDuration", (btnChangeBasketProductFirst.Checked ? changeBasketProductFirst.Duration : changeBasketProductSecond.Duration));
            }

            if (vContactless.IsVisible() && isContactless)
            {
                intent.PutExtra("paramContactlessDescription", string.IsNullOrEmpty(eContactless.GetText()?.Trim()) ? "Бесконтактная доставка" : eContactless.GetText());
            }

            if (vBookTable.IsVisible() && UtilShared.IsNotNull(eBookTable.GetText()))
            {
                intent.PutExtra("paramBookTable", eBookTable.GetText()?.Trim());
            }

            StartActivityForResult(intent, 0);
            OverridePendingTransition(Resource.Animation.form_open_rev, Resource.Animation.form_close_rev);
        }
        #endregion

        void ScrollGoDown()
        {
        }

        /// <summary>
        /// Handles results with Ok status (-1) and non-null data only. Request code 1 is the
        /// contact picker. Every other code (0 from address, terminal and street lists, 2 from the
        /// profile) is routed by the ResultFromActivity extra.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if ((int)resultCode == -1 && data != null)
            {
                if (requestCode == 1)
                {
                    var cursor = ContentResolver.Query(data.Data, null, null, null, null);
                    if (cursor != null && cursor.Count > 0)
                    {
                        cursor.MoveToFirst();
                        // Only the first row of the returned cursor is read, and its phone number
                        // goes into the friend-phone field.
                        string data1 = cursor.GetString(cursor.GetColumnIndexOrThrow(ContactsContract.CommonDataKinds.Phone.Number));

                        eCustomCheckFirst.Text = data1;
                    }
                }
                else
                {
                    var idAsText = "";

                    switch (data.GetStringExtra("ResultFromActivity"))
                    {
                        case "AddressList":
                        case "Address":
                            {
                                // A missing extra becomes an empty string. Deserialization
                                // problems are swallowed, so a bad result simply leaves the
                                // address unchanged.
                                idAsText = data.GetStringExtra("paramAddress") ?? string.Empty;
                                try
                                {
                                    UpdateAddress(JsonConvert.DeserializeObject<Address>(idAsText));
                                }
                                catch { }

                                break;
                            }

                        case "TerminalList":
                            {
                                // Unlike the address case, a failed terminal deserialization
                                // returns early, skipping the scroll to the bottom.
                                idAsText = data.GetStringExtra("paramTerminal") ?? string.Empty;
                                try
                                {
                                    UpdateTerminal(JsonConvert.DeserializeObject<DeliveryTerminal>(idAsText));
                                }
                                catch
                                {
                                    return;
                                }

                                svMain.SmoothScrollTo(0, svMain.Height);
                                break;
                            }

                        case "StreetList":
                            {
                                // Street results carry only an id and a name. An Address is built
                                // from them with the city from AppSettings, then goes through the
                                // normal UpdateAddress path, including the recalculation.
                                idAsText = data.GetStringExtra("paramStreetId") ?? string.Empty;
                                if (UtilShared.IsNull(idAsText))
                                {
                                    break;
                                }

                                var streetId = new Guid(idAsText);
                                idAsText = data.GetStringExtra("paramStreetName") ?? string.Empty;
                                try
                                {
                                    UpdateAddress(new Address { CityId = AppSettings.CityId, City = AppSettings.CityName, StreetId = streetId, Street = idAsText });
                                }
                                catch { }

                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the static handle before finishing, then plays the slide-out-bottom exit
        /// animation.
        /// </summary>
        public void CloseForm()
        {
            OrderCheckoutForm.self = null;
            Finish();
            OverridePendingTransition(0, Resource.Animation.abc_slide_out_bottom);
        }

        protected override void OnResume()
        {
            base.OnResume();
            OnResumeForm();
        }

        protected override void OnStop()
        {
            base.OnStop();
            OnStopForm();
        }

        /// <summary>
        /// Keeps the typed comment in AppSettings while the basket still has items. OnCreateView
        /// restores it into the comment box.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            if (eComm != null && DatabaseHelper.GetBasketCount() > 0)
            {
                AppSettings.OrderComment = eComm.GetText();
            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();

            OverridePendingTransition(0, Resource.Animation.abc_slide_out_bottom);
        }

        /// <summary>
        /// Non-cancelable promo code dialog pre-filled with the current code. The trimmed value
        /// goes to UpdatePromoCode, which ignores an unchanged code.
        /// </summary>
        void ChangePromoCode(object sender, EventArgs e)
        {
            FragmentTransaction transaction = FragmentManager.BeginTransaction();

            PopupPromoCodeDialog dialog = new PopupPromoCodeDialog("Промокод", this.promoCode, "Отмена");
            dialog.OnOk += (string value) =>
            {
                UpdatePromoCode(value.Trim());
            };
            dialog.Cancelable = false;
            dialog.Show(transaction, "dialog fragment");
        }

        /// <summary>
        /// Posted to the UI thread. The button stays hidden unless the bonus system is active and
        /// isPromocodeAvailable is true. An empty text shows the default upper-case caption, and
        /// any other text shows the code itself.
        /// </summary>
        void SetPromoCodeButton(string text)
        {
            RunOnUiThread(() =>
            {
                if (!AppSettings.BonusSystem.IsActive || !isPromocodeAvailable)
                {
                    btnPromoCode.SetHidden();
                    return;
                }

                btnPromoCode.SetVisible(isPromocodeAvailable && AppSettings.BonusSystem.IsActive);
                btnPromoCode.SetText(text == string.Empty ? "Промокод".ToUpper() : text);
            });
        }

        /// <summary>
        /// Overlay with a spinner shown around the network address check in CheckForm; HideBusy
        /// reverses it in the same steps.
        /// </summary>
        void ShowBusy()
        {
            pbBusy.StartProgressBar();
            vBusy.SetVisible();
        }

        void HideBusy()
        {
            vBusy.SetHidden();
            pbBusy.StopProgressBar();
        }

        #region Процедуры обработки событий
        /// <summary>
        /// Unsubscribes first so that repeated calls never stack duplicate handlers on
        /// AppDelegate.Sender, then marks the form visible.
        /// </summary>
        void SubscribeEvent()
        {
            UnSubscribeEvent();
            AppDelegate.Sender.OnChangeOrderLoyality += UpdateLoyalityIfNeeded;
            AppDelegate.Sender.OnChangeProfile += UpdateProfileIfNeeded;

            isFormVisible = true;
        }

        void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnChangeOrderLoyality -= UpdateLoyalityIfNeeded;
            AppDelegate.Sender.OnChangeProfile -= UpdateProfileIfNeeded;
        }

        /// <summary>
        /// Called from AppDelegate.Sender, possibly off the UI thread. When the form is visible it
        /// redraws on the UI thread and clears the pending flag. Otherwise it only sets the flag,
        /// and OnResumeForm replays it.
        /// </summary>
        void UpdateLoyalityIfNeeded(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality)
        {
            if (isFormVisible)
            {
                RunOnUiThread(() => { UpdateLoyality(loyality); });
            }

            isUpdateLoyality = !isFormVisible;
        }

        void UpdateProfileIfNeeded()
        {
            if (isFormVisible)
            {
                RunOnUiThread(() => { UpdateProfile(); });
            }

            isUpdateProfile = !isFormVisible;
        }

        /// <summary>
        /// Does nothing while the form is already marked visible, as after OnCreateView's
        /// SubscribeEvent. After OnStopForm it marks the form visible again and replays any
        /// deferred loyalty or profile update.
        /// </summary>
        void OnResumeForm()
        {
            if (isFormVisible)
            {
                return;
            }

            isFormVisible = true;

            if (isUpdateLoyality)
            {
                UpdateLoyalityIfNeeded(null);
            }
            if (isUpdateProfile)
            {
                UpdateProfileIfNeeded();
            }
        }

        void OnStopForm()
        {
            isFormVisible = false;
        }

        /// <summary>
        /// Second phase of creation, run after OnCreate's awaits. It resolves active terminals,
        /// subscribes to events, sets texts, fonts and colours, restores saved contact and comment,
        /// computes the initial time, initialises every optional block, and finally draws the sums
        /// from the stored loyalty state.
        /// </summary>
        void OnCreateView()
        {
            var terminalIdList = AppSettings.TerminalIdActiveList;
            if (terminalIdList != null)
            {
                // Keeps only database terminals whose Id appears in the active id list, in
                // database order.
                terminalList = DatabaseHelper.GetTerminalList().Join(terminalIdList, ta => ta.Id, t => t, (ta, t) => ta).ToList();
            }

            // Manual date change is allowed only if the config allows it and, when terminals are
            // known, at least one terminal allows it.
            orderDateIsChange = configExternal.OrderDateIsChange;
            if (terminalList != null)
            {
                if (terminalList.Any(x => x.OrderDateIsChange) == false)
                {
                    orderDateIsChange = false;
                }
            }

            SubscribeEvent();

            imgCaptionBG.SetVisible(AppConfig.CaptionImageBG);

            SetFormTitle(UtilShared.ToUpper("Оформление", AppConfig.CaptionTextUpper));

            btnPromoCode.SetText("Промокод".ToUpper());
            btnSendOrder.SetText("Далее".ToUpper());
            
            eName.SetHint("Имя*");
            lblPhonePrefix.SetText("+7");
            ePhone.SetHint("9261234567*");
            lblIsSelfServiceOnlyMarker.SetText("Доставка недоступна для некоторых позиций в заказе");

            lblAddressCaption.SetText("Адрес доставки".ToUpper());
            btnDeliveryInfo.SetText("Информация о доставке");
            lblAddressName.SetText("Адрес не выбран");
            lblAddressDetail.SetText("Нажмите для выбора адреса");

            defTerminalCaption = "Где забрать";
            lblTerminalCaption.SetText(defTerminalCaption.ToUpper());
            lblTerminalName.SetText("Точка самовывоза не выбрана");
            defTerminalName = lblTerminalName.Text;
            lblTerminalDetail.SetText("Нажмите для выбора точки самовывоза");
            defTerminalDetail = lblTerminalDetail.Text;

            lblChangeBasketProductCaption.SetText("Количество дней в курсе".ToUpper());
            lblHowTimesCaption.SetText("Регулярность доставки".ToUpper());
            lblOrderCountCaption.SetText("Продолжительность (недель)".ToUpper());

            lblCustomCheckFirst.SetText("Nutrilo мне порекомендовал друг");
            eCustomCheckFirst.SetHint("Телефон*");
            lblCustomCheckSecond.SetText("Мне нужен комплект столовых приборов");
            lblContactless.SetText("Бесконтактная доставка");
            eContactless.SetHint("Укажите где оставить (не обязательно)");

            btnTime.SetText("Сейчас");
            btnDate.SetText("Сегодня");
            lblPersonCaption.SetText("Сколько вас".ToUpper());
            lblBookTableCaption.SetText("№ стола".ToUpper());
            lblCommentCaption.SetText("Комментарий".ToUpper());

            lblNoCall.SetText("Не перезванивать");

            lblSumTitle.SetText("Сумма заказа");
            lblSumDiscountTitle.SetText("Скидка".ToLower());
            lblSumDiscountPromocodeTitle.SetText("Промокод".ToLower());
            lblSumDeliveryTitle.SetText("Стоимость доставки");
            lblSumPayTitle.SetText("Итого к оплате".ToUpper());

            btnUpdateLoyality.SetText("Обновить".ToUpper());

            Util.SetTextFont(AppConfig.FontSizeMedium, lblSumTitle, lblSumWithDiscount);
            Util.SetTextFont(AppConfig.FontSizeSmall, lblSumDeliveryTitle, lblSumDelivery);
            Util.SetTextFont(AppConfig.FontSizeListItemDesc, lblSumDiscountTitle, lblSumDiscount, lblSumDiscountPromocodeTitle, lblSumDiscountPromocode);
            Util.SetTextFont(AppConfig.FontSizeSmall, btnDeliveryInfo);
            Util.SetTextFontBold(AppConfig.FontSizeMedium, lblSumPayTitle, lblSumPay);
            Util.SetTextFont(AppConfig.FontSizeButtonListCell, btnUpdateLoyality, btnPromoCode);

            Util.SetTextColor(AppColor.FormText, lblSumTitle);
            Util.SetTextColor(AppColor.Discount, lblSumWithDiscount, lblSumDiscountTitle, lblSumDiscount);
            Util.SetTextColor(Util.IsTransparent(AppColor.DiscountByPromocode) ? AppColor.Discount : AppColor.DiscountByPromocode, lblSumDiscountPromocodeTitle, lblSumDiscountPromocode);
            Util.SetTextColor(AppColor.FormText, lblSumDeliveryTitle, lblSumDelivery, lblSumPayTitle, lblSumPay);

            lblSumDelivery.SetHidden();

            btnDeliveryInfo.SetVisible(UtilShared.IsNotNull(configExternal.DeliveryInfoUrl));

            ePhone.SetText(AppSettings.OwnerPhone);
            eName.SetText(AppSettings.OwnerName);
            eComm.SetText(AppSettings.OrderComment);

            vTime.SetVisible(!configExternal.OrderDateTimeHidden);
            vNoCall.SetVisible(!configExternal.NoCallLayoutHidden);
            isNoCall = configExternal.NoCallLayoutDefault;
            if (vNoCall.IsVisible()) { imgNoCall.SetImage(isNoCall ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff); }

            // With no active order type the maximum delivery time is used. Otherwise the stored
            // loyalty result's restriction supplies the lead time, falling back to the maximum at
            // any missing link.
            orderDurationInMinutes = AppSettings.OrderTypeActive == OrderTypeEnum.None
                ? AppSettings.DeliveryDurationInMinuteMax
                : DatabaseHelper.GetOrderLoyality()?.Response?.CheckCreateOrderResult?.DeliveryRestriction?.DeliveryDurationInMinutes ?? AppSettings.DeliveryDurationInMinuteMax;

            customOrderTime = UtilShared.RoundTo5Minute(DateTime.Now.AddMinutes(orderDurationInMinutes));

            lblIsSelfServiceOnlyMarker.SetHidden(true);

            InitDeliveryTypeSwitcher();

            // When the order type is forced, the address button stays usable only if no type is
            // active or no saved address exists, and the terminal button only if no type is
            // active. Arrows and hint labels follow their buttons.
            if (configExternal.OrderTypeRequired)
            {
                btnAddress.SetEnabled(AppSettings.OrderTypeActive == OrderTypeEnum.None || AppSettings.AddressId == Guid.Empty || UtilShared.IsNull(AppSettings.AddressName));
                btnTerminal.SetEnabled(AppSettings.OrderTypeActive == OrderTypeEnum.None);
                imgAddress.SetVisible(btnAddress.IsEnabled());
                lblAddressDetail.SetVisible(imgAddress.IsVisible(), false);
                imgTerminal.SetVisible(btnTerminal.IsEnabled());
                lblTerminalDetail.SetVisible(imgTerminal.IsVisible(), false);
            }

            llPerson.SetVisible(!configExternal.PersonCountHidden);
            btnMinus.SetEnabled(person > 1);
            btnPlus.SetEnabled(person < 30);

            // Shown only when both course products exist. This is the guarantee
            // ShowOrderCheckoutPayForm relies on when it reads their durations.
            vChangeBasketProduct.SetVisible(changeBasketProductFirst != null && changeBasketProductSecond != null);
            if (vChangeBasketProduct.IsVisible())
            {
                if (isChangeBasketProductSecondDefault == true)
                {
                    btnChangeBasketProductSecondSelected();
                }
                else
                {
                    btnChangeBasketProductFirstSelected();
                }
            }

            // The regularity, course-length and friend-referral blocks appear only for one
            // AppConfig.AppType value; regularity then starts on its second option.
            vHowTimes.SetVisible(AppConfig.AppType == "befit");
            if (vHowTimes.IsVisible())
            {
                btnHowTimesSecond_Click(null, null);
            }

            vOrderCount.SetVisible(vHowTimes.IsVisible());
            if (vOrderCount.IsVisible())
            {
                btnOrderCountMinus.SetEnabled(orderCount > 1);
            }

            vCustomCheckFirst.SetVisible(vHowTimes.IsVisible());
            // The friend-phone field and the contact button start hidden.
            // chkCustomCheckFirst_Click reveals them once the box is ticked.
            eCustomCheckFirst.SetHidden();
            btnShowContactList.SetVisible(eCustomCheckFirst.IsVisible());

            vCustomCheckSecond.SetVisible(configExternal.NeedCutleryVisible);
            isCustomCheckSecond = configExternal.NeedCutleryDefault;

            if (vCustomCheckFirst.IsVisible()) { imgCustomCheckFirst.SetImage(Util.ResourceCheckButtonOff); }
            if (vCustomCheckSecond.IsVisible()) { imgCustomCheckSecond.SetImage(isCustomCheckSecond ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff); }

            // Contactless delivery is offered only when delivery is an available type and config
            // does not hide it. The self-service handlers hide it again.
            vContactless.SetVisible((orderTypeList.Any(x => x == OrderTypeEnum.Delivery) && !configExternal.ContactlessDeliveryHidden));
            eContactless.SetHidden();

            InitChangeBasketProductSwitcher();

            decimalPlaces = configExternal.BonusDecimalPlaces;
            // Draws the sums from whatever status AppDelegate.Sender currently reports, loading
            // the stored loyalty result when needed.
            UpdateLoyality(null);

            if (AppConfig.External.MetricaEventListCheckoutOrder)
            {
                Metrica.EventCheckoutOrder(AppSettings.OwnerPhoneFull, sum);
            }
        }

        #region Выбор типа заказа: Доставка, Самовывоз
        /// <summary>
        /// Switches to delivery. It shows the address block, restores the saved address if none is
        /// set, shows or hides the delivery terminal block per config, and handles the
        /// self-service-only marker. It recalculates loyalty only when leaving a self-service mode
        /// or when a saved address was just loaded.
        /// </summary>
        void btnDelivery_Click(object sender, EventArgs e)
        {
            var isSelfServicePrev = isSelfService;
            isSelfService = false;
            isSelfInside = false;

            btnDeliverySelected();
            btnSelfServiceSelected(false);
            btnSelfInsideSelected(false);

            vAddress.SetVisible();

            // The inner variable shadows the field. UpdateAddress with isUpdateLoyality false
            // stores it in the field, and forcing isSelfServicePrev makes the single recalculation
            // at the end cover it.
            if (address == null && AppSettings.AddressId != Guid.Empty && UtilShared.IsNull(AppSettings.AddressName) == false)
            {
                var address = DatabaseHelper.GetAddress(AppSettings.AddressId);
                if (address != null)
                {
                    UpdateAddress(address, false, false);
                    isSelfServicePrev = true;
                }
            }
            Util.SetTextColor(address == null ? AppColor.WarningText : AppColor.FormText, lblAddressName);

            if (configExternal.CheckoutOrderShowAlwaysDeliveryTerminal)
            {
                vTerminal.SetVisible();

                lblTerminalCaption.SetText("Откуда привезти".ToUpper());
                if (terminal == null)
                {
                    lblTerminalName.SetText("Место приготовления не выбрано");
                    lblTerminalDetail.SetText("Нажмите для выбора места приготовления");
                }
                Util.SetTextColor(terminal == null ? AppColor.WarningText : AppColor.FormText, lblTerminalName);
            }
            else
            {
                vTerminal.SetHidden();
            }

            // Under the self-service-only marker, delivery is refused. It moves to eat-in or
            // take-away when take-away is configured; otherwise it unchecks delivery and disables
            // Next.
            if (isSelfServiceOnlyMarker == true)
            {
                if (configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.SelfService))
                {
                    if (configExternal.SelfServiceInsideAvailable && configExternal.SelfServiceInsideDefaultValue)
                    {
                        btnSelfInside_Click(null, null);
                    }
                    else
                    {
                        btnSelfService_Click(null, null);
                    }
                }
                else
                {
                    btnDeliverySelected(false);
                    btnSendOrder.SetEnabled(false);
                }
            }

            lblIsSelfServiceOnlyMarker.SetVisible(isSelfServiceOnlyMarker);

            vBookTable.SetHidden();

            if (isSelfServicePrev == true)
            {
                // The type is recomputed here because the marker branch above may already have
                // switched the form into a self-service mode.
                OrderTypeEnum orderType = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
                if (isManualDeliveryDate == false)
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, address, terminal?.Id, null, terminal?.DeliveryGroupName);
                }
                else
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, address, terminal?.Id, customOrderTime, terminal?.DeliveryGroupName);
                }
            }

            vContactless.SetVisible((orderTypeList.Any(x => x == OrderTypeEnum.Delivery) && !configExternal.ContactlessDeliveryHidden));
        }

        /// <summary>
        /// Switches to take-away. The recalculation is skipped when the form is already in plain
        /// take-away, and when the call is programmatic (null EventArgs), as in
        /// InitDeliveryTypeSwitcher.
        /// </summary>
        void btnSelfService_Click(object sender, EventArgs e)
        {
            var isCalcLoyality = !(isSelfService == true && isSelfInside == false);

            isSelfInside = false;

            btnSelfServiceSelected();
            btnDeliverySelected(false);
            btnSelfInsideSelected(false);

            btnSelfServiceAndInside();

            vBookTable.SetHidden();

            OrderTypeEnum orderType = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;

            if (isCalcLoyality && e != null)
            {
                if (isManualDeliveryDate == false)
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, null, terminalSelfService?.Id, null, terminalSelfService?.DeliveryGroupName);
                }
                else
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, null, terminalSelfService?.Id, customOrderTime, terminalSelfService?.DeliveryGroupName);
                }
            }
            vContactless.SetHidden();
        }

        /// <summary>
        /// Switches to eat-in. The skip rules mirror btnSelfService_Click, but the check is against
        /// already being in eat-in.
        /// </summary>
        void btnSelfInside_Click(object sender, EventArgs e)
        {
            var isCalcLoyality = !(isSelfService == true && isSelfInside == true);

            isSelfInside = true;

            btnSelfInsideSelected();
            btnDeliverySelected(false);
            btnSelfServiceSelected(false);

            btnSelfServiceAndInside();

            // The terminal's own table-booking flag wins when a pickup point is set and the flag
            // is non-null; otherwise the config default decides.
            vBookTable.SetVisible(isSelfInside && ((terminalSelfService?.IsSelfInsideBookTable ?? null) ?? configExternal.SelfInsideBookTableVisible));

            OrderTypeEnum orderType = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;

            if (isCalcLoyality && e != null)
            {
                if (isManualDeliveryDate == false)
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, null, terminalSelfService?.Id, null, terminalSelfService?.DeliveryGroupName);
                }
                else
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, null, terminalSelfService?.Id, customOrderTime, terminalSelfService?.DeliveryGroupName);
                }
            }

            vContactless.SetHidden();
        }

        /// <summary>
        /// Shared part of both self-service modes. It sets isSelfService, swaps the address block
        /// for the terminal block, auto-picks the first active terminal when a self-service type is
        /// forced, and sets the caption: the configured eat-in text or the default pickup caption.
        /// </summary>
        void btnSelfServiceAndInside()
        {
            isSelfService = true;

            btnDeliverySelected(false);

            vTerminal.SetVisible();

            vAddress.SetHidden();

            if (configExternal.OrderTypeRequired)
            {
                if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfService || AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside)
                {
                    UpdateTerminal(terminalList?.First());
                }
            }

            lblTerminalCaption.SetText((isSelfInside ? configExternal.SelfServiceInsideText : defTerminalCaption)?.ToUpper());
            if (terminalSelfService == null)
            {
                lblTerminalName.SetText(defTerminalName);
                lblTerminalDetail.SetText(defTerminalDetail);
            }
            Util.SetTextColor(terminalSelfService == null ? AppColor.WarningText : AppColor.FormText, lblTerminalName);
        }
        #endregion

        #region Немедленная или Ручная установка времени и даты доставки
        /// <summary>
        /// Returns to "now" mode. The recalculation runs only if the form was in manual mode before
        /// and the tap was real; it then sends a null time so the server computes the lead time.
        /// </summary>
        void btnTimeNow_Click(object sender, EventArgs e)
        {
            var isCalcLoyality = isManualDeliveryDate;
            isManualDeliveryDate = false;
            btnTimeNowSelected();

            if (!isCalcLoyality || e == null)
            {
                return;
            }

            OrderTypeEnum orderType = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
            if (isSelfService)
            {
                AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, address, terminalSelfService?.Id, null, terminalSelfService?.DeliveryGroupName);
            }
            else
            {
                AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, address, terminal?.Id, null, terminal?.DeliveryGroupName);
            }
        }

        /// <summary>
        /// Only switches the mode and the buttons. The loyalty result changes only once a time or
        /// date is actually picked.
        /// </summary>
        void btnTimeManual_Click(object sender, EventArgs e)
        {
            isManualDeliveryDate = true;
            btnTimeManualSelected();
        }
        #endregion

        #region Обновление адреса и точки самовывоза
        /// <summary>
        /// Stores a non-null address, shows its name, and persists it to AppSettings. The
        /// recalculation can be suppressed for callers that trigger their own, as btnDelivery_Click
        /// does.
        /// </summary>
        void UpdateAddress(Address addr, bool isScroll = true, bool isUpdateLoyality = true)
        {
            if (addr == null)
            {
                return;
            }
            address = addr;

            lblAddressName.SetText(address.Name);
            Util.SetTextColor(address == null ? AppColor.WarningText : AppColor.FormText, lblAddressName);

            // The saved id is the address's LocalId when present, otherwise a newly generated
            // Guid, so the saved id is never empty after a successful update.
            AppSettings.AddressId = addr.LocalId?.ToString() != null ? new Guid(addr.LocalId.ToString()) : Guid.NewGuid();
            AppSettings.AddressName = addr.Name;

            if (isScroll == true)
            {
                ScrollGoDown();
            }

            OrderTypeEnum orderType = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;

            if (isUpdateLoyality)
            {
                if (isManualDeliveryDate == false)
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, address, terminal?.Id, null, terminal?.DeliveryGroupName);
                }
                else
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, address, terminal?.Id, customOrderTime, terminal?.DeliveryGroupName);
                }
            }
        }

        /// <summary>
        /// Stores the terminal in the slot for the current mode and labels it with its Address, or
        /// its Name when Address is empty. It re-evaluates table booking and always recalculates
        /// loyalty, sending the address only in delivery mode.
        /// </summary>
        void UpdateTerminal(DeliveryTerminal term, bool isScroll = true)
        {
            if (term == null)
            {
                return;
            }

            if (isSelfService == true) { terminalSelfService = term; } else { terminal = term; }

            lblTerminalName.SetText(UtilShared.IsNull(term.Address) ? term.Name ?? term.Name ?? string.Empty : term.Address);
            Util.SetTextColor(term == null ? AppColor.WarningText : AppColor.FormText, lblTerminalName);

            vBookTable.SetVisible(isSelfInside && (term?.IsSelfInsideBookTable ?? configExternal.SelfInsideBookTableVisible));

            if (isScroll == true)
            {
                ScrollGoDown();
            }

            OrderTypeEnum orderType = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;

            if (isManualDeliveryDate == false)
            {
                AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, isSelfService ? null : address, term?.Id, null, term?.DeliveryGroupName);
            }
            else
            {
                AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, isSelfService ? null : address, term?.Id, customOrderTime, term?.DeliveryGroupName);
            }
        }
        #endregion

        #region Продолжительность (и цена) курса
        /// <summary>
        /// Replaces the whole basket with the first course product times orderCount, then
        /// recalculates. If adding fails, a toast shows the inner exception message or a fallback
        /// text, and no recalculation is made.
        /// </summary>
        async void btnChangeBasketProductFirst_Click(object sender, EventArgs e)
        {
            btnChangeBasketProductFirstSelected();
            btnChangeBasketProductSecondSelected(false);
            DatabaseHelper.ClearBasket();
            try
            {
                await BasketForm.AddBasketAsync(changeBasketProductFirst, orderCount);
            }
            catch (Exception ex)
            {
                Util.ToastShow((ex?.InnerException?.Message ?? null) ?? "Не удалось добавить товар в корзину", ToastLength.Long, AppDelegate.Sender);
                return;
            }
            btnUpdateLoyality_Click(btnUpdateLoyality, null);
        }

        async void btnChangeBasketProductSecond_Click(object sender, EventArgs e)
        {
            btnChangeBasketProductSecondSelected();
            btnChangeBasketProductFirstSelected(false);
            DatabaseHelper.ClearBasket();
            try
            {
                await BasketForm.AddBasketAsync(changeBasketProductSecond, orderCount);
            }
            catch (Exception ex)
            {
                Util.ToastShow((ex?.InnerException?.Message ?? null) ?? "Не удалось добавить товар в корзину", ToastLength.Long, AppDelegate.Sender);
                return;
            }
            btnUpdateLoyality_Click(btnUpdateLoyality, null);
        }
        #endregion

        #region Регулярность доставки
        /// <summary>
        /// Regularity changes only affect the comment and the pay-form extras; no recalculation is
        /// requested.
        /// </summary>
        void btnHowTimesFirst_Click(object sender, EventArgs e)
        {
            btnHowTimesFirstSelected();
            btnHowTimesSecondSelected(false);
        }

        void btnHowTimesSecond_Click(object sender, EventArgs e)
        {
            btnHowTimesSecondSelected();
            btnHowTimesFirstSelected(false);
        }
        #endregion

        #region Продолжительность курса
        /// <summary>
        /// Rescales every product line to the new count at its unit price, saves the basket and
        /// recalculates. For example, Sum 3000 with Count 2 gives 1500 per unit; with orderCount 3
        /// the line becomes Count 3, Sum 4500.
        /// </summary>
        void ChangeOrderCount()
        {
            var basketList = DatabaseHelper.GetBasketList();
            foreach (var basket in basketList)
            {
                if (basket.ItemType == BasketItemType.Product)
                {
                    var sumUnit = basket.Sum / basket.Count;
                    basket.Count = orderCount;
                    basket.Sum = sumUnit * orderCount;
                }
            }
            DatabaseHelper.SaveBasket(basketList);
            btnUpdateLoyality_Click(btnUpdateLoyality, null);
        }

        /// <summary>
        /// Course length stays between 1 and 30. The enabled state of each button is the guard, and
        /// both buttons are refreshed after every step.
        /// </summary>
        void btnOrderCountMinus_Click(object sender, EventArgs e)
        {
            if (btnOrderCountMinus.IsEnabled())
            {
                orderCount -= 1;
                ChangeOrderCount();
                lblOrderCount.SetText(orderCount.ToString());
                btnOrderCountMinus.SetEnabled(orderCount > 1);
                btnOrderCountPlus.SetEnabled(orderCount < 30);
            }
        }

        void btnOrderCountPlus_Click(object sender, EventArgs e)
        {
            if (btnOrderCountPlus.IsEnabled())
            {
                orderCount += 1;
                ChangeOrderCount();
                lblOrderCount.SetText(orderCount.ToString());
                btnOrderCountMinus.SetEnabled(orderCount > 1);
                btnOrderCountPlus.SetEnabled(orderCount < 30);
            }
        }
        #endregion

        #region Дата и время доставки
        /// <summary>
        /// Combines the current customOrderTime date with the picked hour and minute. If the result
        /// is already past, it moves to the next day with a warning. For example, at 18:00 picking
        /// 17:30 for today yields 17:30 tomorrow, and the date button shows that date. It
        /// recalculates only when the time really changed.
        /// </summary>
        void btnTime_Change(DateTime newDate)
        {
            newDate = customOrderTime.Date.AddHours(newDate.Hour).AddMinutes(newDate.Minute);
            if (newDate < System.DateTime.Now)
            {
                newDate = newDate.AddDays(1);
                PopupSimpleDialog dialog = new PopupSimpleDialog("Оформление", "Внимание! Изменилась дата вашего заказа", "OK");
                dialog.Show(this);
                btnDate.SetText(newDate.Date > DateTime.Now.Date ? newDate.Date.ToString("dd.MM.yyyy") : "Сегодня");
            }
            btnTime.SetText(newDate.ToString("HH:mm"));
            if (customOrderTime != newDate)
            {
                customOrderTime = newDate;

                OrderTypeEnum orderType = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
                if (isSelfService)
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, null, terminalSelfService?.Id, customOrderTime, terminalSelfService?.DeliveryGroupName);
                }
                else
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, address, terminal?.Id, customOrderTime, terminal?.DeliveryGroupName);
                }
            }
        }

        /// <summary>
        /// Resets to the earliest time: now plus the given duration, or the mode's maximum when
        /// none is given. It rewrites both buttons, and if the value changed it recalculates with a
        /// null time, letting the server treat it as soonest.
        /// </summary>
        void btnTimeOrDate_Clear(int? duration = null)
        {
            orderDurationInMinutes = duration ?? (isSelfService ? AppSettings.SelfServiceDurationInMinuteMax : AppSettings.DeliveryDurationInMinuteMax);

            var customOrderTimeEx = UtilShared.RoundTo5Minute(DateTime.Now.AddMinutes(orderDurationInMinutes));
            btnTime.SetText(customOrderTimeEx.ToString("HH:mm"));
            btnDate.SetText(customOrderTimeEx.Date > DateTime.Now.Date ? customOrderTimeEx.Date.ToString("dd.MM.yyyy") : "Сегодня");
            if (customOrderTime != customOrderTimeEx)
            {
                customOrderTime = customOrderTimeEx;
                OrderTypeEnum orderType = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
                if (isSelfService)
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, null, terminalSelfService?.Id, null, terminalSelfService?.DeliveryGroupName);
                }
                else
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, address, terminal?.Id, null, terminal?.DeliveryGroupName);
                }
            }
        }

        /// <summary>
        /// Keeps the current hour and minute on the picked day. A moment already past is pushed one
        /// day forward with the same warning as btnTime_Change. The buttons are refreshed, and a
        /// change triggers a recalculation.
        /// </summary>
        void btnDate_Change(DateTime newDate)
        {
            newDate = newDate.Date.AddHours(customOrderTime.Hour).AddMinutes(customOrderTime.Minute);
            if (newDate < System.DateTime.Now)
            {
                newDate = newDate.AddDays(1);
                PopupSimpleDialog dialog = new PopupSimpleDialog("Оформление", "Внимание! Изменилась дата вашего заказа", "OK");
                dialog.Show(this);
            }
            btnTime.SetText(newDate.ToString("HH:mm"));
            btnDate.SetText(newDate.Date > DateTime.Now.Date ? newDate.Date.ToString("dd.MM.yyyy") : "Сегодня");
            if (customOrderTime != newDate)
            {
                customOrderTime = newDate;

                OrderTypeEnum orderType = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
                if (isSelfService)
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, null, terminalSelfService?.Id, customOrderTime, terminalSelfService?.DeliveryGroupName);
                }
                else
                {
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, address, terminal?.Id, customOrderTime, terminal?.DeliveryGroupName);
                }
            }
        }
        #endregion

        #region Заполнение листа для отправки со всеми заказными полями
        /// <summary>
        /// A null sender redraws from the current flag without toggling it. Ticking shows the
        /// friend-phone field and the contact button; unticking hides them and the keyboard.
        /// </summary>
        void chkCustomCheckFirst_Click(object sender, EventArgs e)
        {
            if (sender != null)
            {
                isCustomCheckFirst = !isCustomCheckFirst;
            }
            imgCustomCheckFirst.SetImage(isCustomCheckFirst ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);
            eCustomCheckFirst.SetVisible(isCustomCheckFirst);
            btnShowContactList.SetVisible(eCustomCheckFirst.IsVisible());
            if (isCustomCheckFirst == false) { Util.HideKeyboard(this); }
        }

        void chkCustomCheckSecond_Click(object sender, EventArgs e)
        {
            if (sender != null)
            {
                isCustomCheckSecond = !isCustomCheckSecond;
            }
            imgCustomCheckSecond.SetImage(isCustomCheckSecond ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);
        }

        /// <summary>
        /// Same pattern as the friend checkbox, for the contactless flag and its optional drop-off
        /// note.
        /// </summary>
        void chkContactless_Click(object sender, EventArgs e)
        {
            if (sender != null)
            {
                isContactless = !isContactless;
            }
            imgContactless.SetImage(isContactless ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);
            eContactless.SetVisible(isContactless);
            if (isContactless == false) { Util.HideKeyboard(this); }
        }
        #endregion

        /// <summary>
        /// Toggles the no-call flag. btnNext_Click appends the label's text to the comment when the
        /// flag is set.
        /// </summary>
        void vNoCall_Click(object sender, EventArgs e)
        {
            isNoCall = !isNoCall;
            imgNoCall.SetImage(isNoCall ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);
        }

        /// <summary>
        /// Central recalculation request used by the refresh button, the basket changes and the
        /// promo code. It sends the address only in delivery mode, the terminal for the current
        /// mode, and customOrderTime only in manual mode.
        /// </summary>
        void btnUpdateLoyality_Click(object sender, EventArgs e)
        {
            OrderTypeEnum orderType = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
            if (isManualDeliveryDate == false)
            {
                AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, isSelfService ? null : address, (isSelfService ? terminalSelfService : terminal)?.Id, null, (isSelfService ? terminalSelfService : terminal)?.DeliveryGroupName);
            }
            else
            {
                AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, null, orderType, isSelfService ? null : address, (isSelfService ? terminalSelfService : terminal)?.Id, customOrderTime, (isSelfService ? terminalSelfService : terminal)?.DeliveryGroupName);
            }
        }

        /// <summary>
        /// The guest count stays between 1 and 30, with the same enabled-state guard as the
        /// course-length buttons.
        /// </summary>
        void btnMinus_Click(object sender, EventArgs e)
        {
            if (btnMinus.IsEnabled())
            {
                person -= 1;
                lblPerson.SetText(person.ToString());
                btnMinus.SetEnabled(person > 1);
                btnPlus.SetEnabled(person < 30);
            }
        }

        void btnPlus_Click(object sender, EventArgs e)
        {
            if (btnPlus.IsEnabled())
            {
                person += 1;
                lblPerson.SetText(person.ToString());
                btnMinus.SetEnabled(person > 1);
                btnPlus.SetEnabled(person < 30);
            }
        }
        #endregion

        /// <summary>
        /// Runs the checks in order and stops at the first failure, showing a toast or dialog and
        /// often focusing the field. The checks are name, phone, address, terminal, table number,
        /// payment types, manual time limits and opening hours, friend phone, server problem text,
        /// and finally an optional online address check.
        /// </summary>
        async Task<bool> CheckForm()
        {
            if (string.IsNullOrEmpty(eName.Text))
            {
                Util.ToastShow("Необходимо ввести имя получателя");
                eName.SetFocus();
                return false;
            }

            if (string.IsNullOrEmpty(ePhone.Text))
            {
                Util.ToastShow("Необходимо ввести телефон получателя");
                ePhone.SetFocus();
                return false;
            }

            // Only exactly 10 characters pass; the "+7" prefix is a separate label and is not part
            // of the field.
            if (ePhone.Text.Length < Convert.ToInt16("10") || ePhone.Text.Length > Convert.ToInt16("10"))
            {
                Util.ToastShow("Неверно введен номер телефона получателя");
                ePhone.SetFocus();
                return false;
            }

            if (isSelfService == false && address == null)
            {
                Util.ToastShow("Необходимо ввести адрес доставки");
                return false;
            }

            // Delivery needs a terminal only when the config always shows the delivery terminal
            // block; both self-service modes always need a pickup point.
            if (isSelfService == false ? (configExternal.CheckoutOrderShowAlwaysDeliveryTerminal == true && terminal == null) : terminalSelfService == null)
            {
                Util.ToastShow(isSelfService ? "Необходимо выбрать точку для самовывоза" : "Необходимо выбрать место приготовления");
                return false;
            }

            if (vBookTable.IsVisible() && UtilShared.IsNull(eBookTable.GetText()))
            {
                Util.ToastShow("Необходимо указать № стола");
                return false;
            }

            // The payment types are loaded once and cached. A type qualifies if it is not a bonus
            // wallet and either has no OrderTypeList or lists the current mode as the lower-case
            // enum name, such as "delivery" or "selfinside".
            if (paymentTypeList == null)
            {
                paymentTypeList = DatabaseHelper.GetPaymentTypeList();
            }
            if (paymentTypeList == null || paymentTypeList.Count == 0)
            {
                Util.ToastShow("Отсутствуют доступные типы оплаты. Выберите другой тип заказа");
                return false;
            }
            else
            {
                var isPaymentTypeExist = false;
                if (isSelfInside)
                {
                    isPaymentTypeExist = paymentTypeList.Any(p => !p.IsBonusWallet && (p.OrderTypeList is null || p.OrderTypeList.Any(o => o == OrderTypeEnum.SelfInside.ToString().ToLower())));
                }
                else if (isSelfService)
                {
                    isPaymentTypeExist = paymentTypeList.Any(p => !p.IsBonusWallet && (p.OrderTypeList is null || p.OrderTypeList.Any(o => o == OrderTypeEnum.SelfService.ToString().ToLower())));
                }
                else
                {
                    isPaymentTypeExist = paymentTypeList.Any(p => !p.IsBonusWallet && (p.OrderTypeList is null || p.OrderTypeList.Any(o => o == OrderTypeEnum.Delivery.ToString().ToLower())));
                }
                if (isPaymentTypeExist == false)
                {
                    Util.ToastShow("Отсутствуют доступные типы оплаты. Выберите другой тип заказа");
                    return false;
                }
            }

            // Manual times must be no earlier than now plus the lead time. Too early opens
            // DialogMinTimeShow instead of a toast, offering to jump to the minimum.
            if (isManualDeliveryDate)
            {
                var orderDatePrev = DateTime.Now;
                var minDate = UtilShared.RoundTo5Minute(orderDatePrev.AddMinutes(orderDurationInMinutes));
                if (customOrderTime < minDate)
                {
                    var orderMinutes = string.Format("{0} {1}", orderDurationInMinutes, "мин");
                    DialogMinTimeShow(isSelfService ? $"Минимальное время приготовления {orderMinutes}. Установить минимальное время?" : $"Минимальное время приготовления и доставки {orderMinutes}. Установить минимальное время?");
                    return false;
                }

                orderDatePrev = DateTime.Now.Date;
                // The limit is midnight today plus PreorderDeliveryMaxDay days. With 3, any time
                // after midnight at the start of the third day from today is rejected.
                var maxDate = orderDatePrev.AddDays(configExternal.PreorderDeliveryMaxDay);
                if (customOrderTime > maxDate)
                {
                    Util.ToastShow($"Заказ можно оформить максимум за {configExternal.PreorderDeliveryMaxDay} дн от текущей даты");
                    return false;
                }

                // Uses the opening hours of the current mode's terminal for that moment, or, when
                // there is no terminal or no hours, DeliveryTerminal.GetOpenHourAverage over
                // terminalList. If no hours are found at all, the check passes.
                if (configExternal.CheckWorkTimeBeforeSend)
                {
                    OpeningHour worktime = null;
                    if ((isSelfService ? terminalSelfService : terminal) != null)
                    {
                        worktime = (isSelfService ? terminalSelfService : terminal).OpeningHour(customOrderTime);
                    }
                    if (worktime == null || (isSelfService ? terminalSelfService : terminal) == null)
                    {
                        worktime = DeliveryTerminal.GetOpenHourAverage(terminalList, customOrderTime);
                    }
                    if (worktime != null)
                    {
                        if (worktime.Closed == true)
                        {
                            Util.ToastShow("К сожалению в указанное время заведение не работает");
                            return false;
                        }
                        if (worktime.AllDay == false)
                        {
                            // The minutes since midnight must lie between From and To minus the
                            // mode's lead time. For example, From 600, To 1320 and delivery 60
                            // allow 600 to 1260; an order at 21:30 is 1290 and is rejected.
                            int deliveryFrom = worktime.From;
                            int deliveryTo = worktime.To - (isSelfService ? worktime.SelfServiceDurationInMinutes : worktime.DeliveryDurationInMinutes);
                            var order = (customOrderTime - customOrderTime.Date).TotalMinutes;
                            if (!(order >= deliveryFrom && order <= deliveryTo))
                            {
                                Util.ToastShow("К сожалению в указанное время заведение не работает");
                                return false;
                            }
                        }
                    }
                }
            }

            if (isCustomCheckFirst == true && UtilShared.IsNull(eCustomCheckFirst.Text))
            {
                Util.ToastShow("Необходимо заполнить номер телефона друга, порекомендовавшего Вам Nutrilo");
                eCustomCheckFirst.SetFocus();
                return false;
            }

            // A non-empty Problem text in the stored loyalty result blocks sending and is shown in
            // a non-cancelable dialog.
            var checkCreateOrderResult = DatabaseHelper.GetOrderLoyality()?.Response;
            if (checkCreateOrderResult?.CheckCreateOrderResult?.Problem != null && UtilShared.IsNotNull(checkCreateOrderResult?.CheckCreateOrderResult?.Problem))
            {
                OrderSendMessageShow(checkCreateOrderResult?.CheckCreateOrderResult?.Problem);
                return false;
            }

            // The network check runs only in delivery mode with an address and when config
            // requests it. The finally block hides the overlay on every exit path. A null result
            // lets the order through.
            if (configExternal.CheckOrderAddressBeforeSend && isSelfService == false && address != null)
            {
                ShowBusy();
                try
                {
                    var checkResult = await ApiDeliveryWorker.CheckAddressAsync(address);
                    if (checkResult != null && (checkResult.ErrorCode != ErrorCodeEnum.NoError || checkResult.CheckResult == false))
                    {
                        OrderSendMessageShow(UtilShared.IsNotNull(checkResult.DisplayMessage) ? checkResult.DisplayMessage : "Заказ не может быть доставлен по указанному адресу");
                        return false;
                    }
                }
                finally
                {
                    HideBusy();
                }
            }
            return true;
        }

        /// <summary>
        /// Empty messages are ignored; anything else is shown in a non-cancelable OK dialog.
        /// </summary>
        void OrderSendMessageShow(string message)
        {
            if (UtilShared.IsNull(message))
            {
                return;
            }
            PopupSimpleDialog dialog = new PopupSimpleDialog("Отправка заказа", message, "OK")
            {
                Cancelable = false
            };
            dialog.Show(this);
        }

        /// <summary>
        /// Checks connectivity and CheckForm, then builds comm from the comment box and the active
        /// options, each joined with ". ". Example: comment "Домофон" with no-call set becomes
        /// "Домофон. Не перезванивать". It then opens the pay form, possibly after a one-time
        /// update warning.
        /// </summary>
        async void btnNext_Click(object sender, EventArgs e)
        {
            if (Util.IsOnline(this) == false)
            {
                Util.ToastShow("Отсутствует подключение");
                return;
            }

            if (await CheckForm() == false)
            {
                return;
            }

            comm = eComm.Text.Trim();

            if (isNoCall == true)
            {
                comm += (UtilShared.IsNotNull(comm) ? ". " : "") + lblNoCall.GetText();
            }

            if (isSelfService == true && isSelfInside == true)
            {
                // Only eat-in reaches this line, so the configured eat-in text is what gets
                // appended.
                comm += (UtilShared.IsNotNull(comm) ? ". " : "") + (isSelfInside ? configExternal.SelfServiceInsideText : "С собой");
            }

            if (vHowTimes.IsVisible())
            {
                comm += (UtilShared.IsNotNull(comm) ? ". " : "") + ((GetHowTimesSelected() == 0) ? "Ежедневно" : "Раз в два дня") + " " + eHowTimes.GetText();
            }

            if (vCustomCheckFirst.IsVisible() && isCustomCheckFirst == true)
            {
                comm += (UtilShared.IsNotNull(comm) ? ". " : "") + lblCustomCheckFirst.GetText() + " " + eCustomCheckFirst.Text;
            }
            if (vCustomCheckSecond.IsVisible() && isCustomCheckSecond == true)
            {
                comm += (UtilShared.IsNotNull(comm) ? ". " : "") + lblCustomCheckSecond.GetText();
            }
            if (vContactless.IsVisible() && isContactless == true)
            {
                comm += (UtilShared.IsNotNull(comm) ? ". " : "") + (string.IsNullOrEmpty(eContactless.GetText()?.Trim()) ? "Бесконтактная доставка" : eContactless.GetText());
            }

            if (vBookTable.IsVisible() && UtilShared.IsNotNull(eBookTable.GetText()))
            {
                comm += (UtilShared.IsNotNull(comm) ? ". " : "") + string.Format("{0} {1}", "№ стола", eBookTable.GetText()?.Trim());
            }

            // Shown at most once per form instance, when a warning text is configured and the
            // nomenclature revision needs an update. The pay form opens from the dialog's OK,
            // through the local function that captures sender.
            if (isShowNomenclatureRevisionWarning == false && UtilShared.IsNotNull(configExternal.NomenclatureRevisionWarning) && AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.Nomenclature))
            {
                isShowNomenclatureRevisionWarning = true;

                PopupSimpleDialog dialog = new PopupSimpleDialog("Обновление", configExternal.NomenclatureRevisionWarning, "OK");
                dialog.OkClick -= dialog_OkClick;
                dialog.OkClick += dialog_OkClick;
                dialog.Cancelable = false;
                dialog.Show(this);
            }
            else
            {
                ShowOrderCheckoutPayForm(sender);
            }

            void dialog_OkClick()
            {
                ShowOrderCheckoutPayForm(sender);
            }
        }

        /// <summary>
        /// Redraws the price block from the loyalty status. It first hides the sum rows and clears
        /// every derived field. Processing shows a spinner and disables Next. Success and Error
        /// read the basket and the result (stored when the argument is null), fill discounts,
        /// delivery cost, terminal, lead time and Google Pay ids, then re-enable Next. Other
        /// statuses leave everything hidden.
        /// </summary>
        void UpdateLoyality(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality)
        {
            var loyalityStatus = AppDelegate.Sender?.CalculateOrderLoyalityStatus;

            lblSumTitle.SetHidden();
            lblSum.SetHidden();
            lblSumWithDiscount.SetHidden();
            lblSumDeliveryTitle.SetHidden();
            lblSumDelivery.SetHidden();
            lblSumDiscountTitle.SetHidden();
            lblSumDiscount.SetHidden();
            lblSumDiscountPromocodeTitle.SetHidden();
            lblSumDiscountPromocode.SetHidden();

            lblSumPayTitle.SetVisible();

            // The reset happens on every call, so a Processing status never leaves stale discounts
            // or Google Pay ids for the pay form.
            googlePayGateway = null;
            googlePayMerchantId = null;

            promoCode = AppSettings.PromoCode;
            btnPromoCode.SetHidden();

            checkinResult = null;
            discount = 0;
            deliveryServiceProduct = null;
            discountPromocode = null;

            switch (loyalityStatus)
            {
                case AppProcessStatusType.Processing:
                    {
                        pbUpdateLoyality.SetColor(AppColor.FormText);
                        pbUpdateLoyality.StartProgressBar();

                        pbUpdateLoyality.SetVisible();
                        lblSumPay.SetHidden();
                        btnUpdateLoyality.SetHidden();
                        pbUpdateLoyality.SetVisible();

                        this.btnSendOrder.Alpha = 0.5f;
                        this.btnSendOrder.SetEnabled(false);
                        break;
                    }
                case AppProcessStatusType.Success:
                case AppProcessStatusType.Error:
                    {
                        pbUpdateLoyality.StopProgressBar();
                        pbUpdateLoyality.SetHidden();

                        sum = DatabaseHelper.GetBasketSum();

                        if (loyality == null)
                        {
                            loyality = DatabaseHelper.GetOrderLoyality()?.Response;
                        }

                        if (loyality != null && loyality.CheckinResult != null)
                        {
                            // Both discounts are rounded down via RoundFloor to decimalPlaces. A
                            // promocode discount exists only when the result echoes a promo code,
                            // so discountPromocode stays null otherwise.
                            discount = UtilShared.RoundFloor(loyality.CheckinResult.DiscountSum, decimalPlaces);
                            discountPromocode = UtilShared.IsNotNull(loyality.CheckinResult.PromoCode) ? (decimal?)UtilShared.RoundFloor(loyality.CheckinResult.DiscountSumByPromoCode, decimalPlaces) : null;

                            checkinResult = loyality.CheckinResult;

                            lblSumDiscount.SetVisible(discount > 0);
                            lblSumDiscount.SetText("-" + UtilShared.ToCurrencyStr(discount, true));
                            lblSumDiscountTitle.SetVisible(lblSumDiscount.IsVisible());

                            // With a saved code, the row shows either its discount or a "not
                            // found" title when the server returned no code; with no saved code,
                            // the row is hidden.
                            if (UtilShared.IsNotNull(AppSettings.PromoCode))
                            {
                                if (discountPromocode != null)
                                {
                                    lblSumDiscountPromocodeTitle.SetVisible();
                                    lblSumDiscountPromocodeTitle.SetText("Промокод".ToLower());
                                    lblSumDiscountPromocode.SetVisible(lblSumDiscountPromocodeTitle.IsVisible());
                                    lblSumDiscountPromocode.SetText(String.Format("{0}{1}", (discountPromocode > 0 ? "-" : ""), UtilShared.ToCurrencyStr(discountPromocode.Value, true)));
                                }
                                else
                                {
                                    lblSumDiscountPromocodeTitle.SetVisible();
                                    lblSumDiscountPromocodeTitle.SetText("Промокод не найден".ToLower());
                                    lblSumDiscountPromocode.SetHidden();
                                }
                            }
                            else
                            {
                                lblSumDiscountPromocodeTitle.SetHidden();
                                lblSumDiscountPromocode.SetHidden();
                            }
                        }

                        if (loyality?.CheckCreateOrderResult?.DeliveryServiceProductInfo != null && loyality.CheckCreateOrderResult.DeliveryServiceProductInfo.ProductSum > 0)
                        {
                            deliveryServiceProduct = loyality.CheckCreateOrderResult.DeliveryServiceProductInfo;

                            lblSumDelivery.SetVisible(deliveryServiceProduct.ProductSum > 0);
                            lblSumDeliveryTitle.SetVisible(lblSumDelivery.IsVisible());
                            lblSumDelivery.SetText(UtilShared.ToCurrencyStr(deliveryServiceProduct.ProductSum, true));
                        }

                        // In delivery mode the terminal always follows the server: it is set to
                        // the restriction's terminal found in terminalList, or null when no
                        // restriction terminal is given or it is not in the list.
                        if (loyality?.CheckCreateOrderResult?.DeliveryRestriction?.DeliveryTerminalId != null)
                        {
                            if (!isSelfService)
                            {
                                this.terminal = this.terminalList?.Find(x => x.Id == loyality.CheckCreateOrderResult.DeliveryRestriction.DeliveryTerminalId);
                            }
                        }
                        else if (!isSelfService)
                        {
                            this.terminal = null;
                        }

                        if (loyality?.CheckCreateOrderResult?.DeliveryRestriction != null)
                        {
                            orderDurationInMinutes = loyality.CheckCreateOrderResult.DeliveryRestriction.DeliveryDurationInMinutes;
                        }
                        else
                        {
                            orderDurationInMinutes = isSelfService ? AppSettings.SelfServiceDurationInMinuteMax : AppSettings.DeliveryDurationInMinuteMax;
                        }

                        this.lblCheckCreateMessage.SetHidden();
                        this.googlePayGateway = loyality?.CheckCreateOrderResult?.GooglePayGateway;
                        this.googlePayMerchantId = loyality?.CheckCreateOrderResult?.GooglePayMerchantId;

                        // In "now" mode the buttons and customOrderTime track the newly returned
                        // lead time; manual times are left alone.
                        if (isManualDeliveryDate == false)
                        {
                            var customOrderTimeEx = UtilShared.RoundTo5Minute(DateTime.Now.AddMinutes(orderDurationInMinutes));
                            btnDate.SetText(customOrderTimeEx.Date > DateTime.Now.Date ? customOrderTimeEx.Date.ToString("dd.MM.yyyy") : "Сегодня");
                            btnTime.SetText(customOrderTimeEx.ToString("HH:mm"));

                            customOrderTime = customOrderTimeEx;
                        }

                        // The struck-through original sum appears only when something changes the
                        // total: a discount, a promocode row or a positive delivery charge.
                        lblSumWithDiscount.SetVisible(discount > 0 || lblSumDiscountPromocodeTitle.IsVisible() || (deliveryServiceProduct != null && deliveryServiceProduct.ProductSum > 0));
                        lblSumWithDiscount.SetText(UtilShared.ToCurrencyStr(sum, true));
                        Util.SetTextColor(AppColor.Gray, lblSumTitle, lblSumWithDiscount);

                        lblSumTitle.SetVisible(lblSumWithDiscount.IsVisible());
                        lblSum.SetHidden();
                        lblSumPay.SetVisible();
                        // Total to pay = sum − discount − promocode (0 when null) + delivery. For
                        // example, 1000 − 100 − 50 + 200 = 1050.
                        lblSumPay.SetText(UtilShared.ToCurrencyStr((sum - discount - discountPromocode.GetValueOrDefault()) + (deliveryServiceProduct == null ? 0 : deliveryServiceProduct.ProductSum), true));

                        // The refresh button appears only after an Error, letting the customer
                        // retry the recalculation by hand.
                        btnUpdateLoyality.SetVisible(loyalityStatus == AppProcessStatusType.Error);
                        this.btnSendOrder.Alpha = 1;
                        this.btnSendOrder.SetEnabled(true);
                        break;
                    }
                default:
                    break;
            }

            SetPromoCodeButton(promoCode);
        }

        /// <summary>
        /// Reloads the recipient name from settings and shows the profile button only when the
        /// bonus system is active.
        /// </summary>
        void UpdateProfile()
        {
            eName.SetText(AppSettings.OwnerName);
            btnProfile.SetVisible(AppSettings.BonusSystem.IsActive);
        }

        /// <summary>
        /// An unchanged code is ignored. A new code updates the button, is persisted to
        /// AppSettings, and triggers a recalculation that applies it.
        /// </summary>
        void UpdatePromoCode(String text)
        {
            if (text == promoCode)
            {
                return;
            }

            promoCode = text;
            SetPromoCodeButton(text);

            AppSettings.PromoCode = promoCode;
            this.btnUpdateLoyality_Click(btnUpdateLoyality, null);
        }
    }
}
