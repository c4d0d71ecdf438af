/*
 * Shows the payment step of checkout. It reads the order sum, bonus check-in result, terminal and
 * order type from the launching intent, offers the payment methods allowed for that terminal and
 * order type, and hands the choice to OrderSendForm. OnCreate wires the views and handlers, then
 * OnCreateView builds the method list, which selects its first entry through the same click
 * handlers the user triggers. Flag fields such as isCash, isCard and isDeposit500 hold the current
 * choice, and SendOrder and ShowSendOrderActivity read them to build the outgoing intent. Checked
 * bonus wallets lower sumPay, which sets the send-button style. Promo images from
 * AppDelegate.Sender are applied at once while the form is visible, or kept until the next resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Systems;
using Android.Graphics;
using Android.Database;
using Newtonsoft.Json;
using System.IO;
using Java.IO;
using Square.Picasso;
using File = System.IO.File;

namespace DeliveryMobile
{
	/// <summary>
	/// Activity for the payment step, locked to portrait. Its state lives in fields filled in
	/// OnCreate and changed by the click handlers below.
	/// </summary>
	[Activity(Label = "Оформление заказа", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class OrderCheckoutPayForm : Activity
    {
        /// <summary>
        /// Static handle to the live instance. OnCreate sets it just before OnCreateView and
        /// CloseForm clears it, so other code can reach the open form.
        /// </summary>
        public static OrderCheckoutPayForm self = null;

        /// <summary>
        /// When true, the next OnResume closes the form instead of refreshing it.
        /// </summary>
        public bool isCloseForm = false;
        /// <summary>
        /// Whether a new online card should be remembered. chkSaveCardOnline shows it, and it is
        /// written to AppSettings.CardOnlineSave only when paying with a new card.
        /// </summary>
        public bool isSaveCardOnline = false;

		/// <summary>
		/// True on API level 19 and above.
		/// </summary>
		private bool IsCardAvailableOs => (int)Build.VERSION.SdkInt >= 19;

		/// <summary>
		/// Google Pay is offered only when both of these intent extras are non-empty.
		/// </summary>
		private string googlePayGateway;
		private string googlePayMerchantId;

        private LinearLayout vBonusPayment;
        private LinearLayout vDeposite;
        private LinearLayout vPaymentType;
        private LinearLayout vAgreement;
        private RelativeLayout vOnlineCard;
		private RelativeLayout chkDeposite;
		private ImageView imgCaptionBG;
		private ImageView imgDeposite;
		private ImageView chkSaveCardOnline;
        private ImageView imgCardOnlineRemove;
		private ImageView btnCardOnlineRemove;
		private ImageView imgPromo;
        private Button btnBack;
        private Button btnSendOrder;
        private LinearLayout vGooglePay;
        private LinearLayout vCard;
		private LinearLayout vCash;
        private LinearLayout vCardCourier;
        private TextView lblGooglePay;
        private TextView lblCard;
        private TextView lblCash;
        private TextView lblCardCourier;		
		private ToggleButton btnDeposite500;
		private ToggleButton btnDeposite1000;
		private ToggleButton btnDeposite2000;
		private ToggleButton btnDeposite5000;
		private ToggleButton btnDepositeCustom;
		private TextView lblDeposite;
        private TextView lblSumPayTitle;
        private TextView lblSumPay;
        private TextView lblCardOnlinePan;
        private TextView lblSaveCardOnline1;
        private TextView lblAgreementTitle;
        private TextView btnCardAgreement;        
        private TextView btnPrivacyPolicy;
        private TextView btnContractOffer;	
		private EditText eDepositeCustom;
        
        private bool isFormVisible;
        private bool isUpdateImage;
        /// <summary>
        /// Latest promo-image update that arrived while the form was not visible; OnResumeForm
        /// replays it.
        /// </summary>
        private TabHostForm.UpdateImageProgress updateImage;

		/// <summary>
		/// Bonus check-in result from the intent, or null when the extra could not be deserialized.
		/// Its AvailablePaymentList supplies the wallets offered below.
		/// </summary>
		private ApiDeliveryWorker.Bonus.CheckinResult checkinResult;

		/// <summary>
		/// Wallets offered for this order. isBonusList runs in parallel, so isBonusList[i] is the
		/// check state of bonusAvailableList[i].
		/// </summary>
		private List<ApiDeliveryWorker.Bonus.WalletCodeInfo> bonusAvailableList;
        private List<bool> isBonusList;

        /// <summary>
        /// sum is the order total from the intent. sumPay is that total minus the Sum of every
        /// checked wallet, and it is recomputed on each wallet toggle.
        /// </summary>
        private decimal sum;
		private decimal sumPay;
        private string comment;
		private DeliveryTerminal terminal;
        /// <summary>
        /// Rebill id of a saved online card to reuse, or null to pay with a new card. btnCard_Click
        /// sets it and the delete-card dialog clears it.
        /// </summary>
        private string cardOnlineRebillId;
        private bool isBonusAvailable;
        private bool isSelfService;
		private bool isSelfInside;
        private int decimalPlaces = 0;

        private ConfigExternal configExternal;
        private OrganizationInfo organization;

		/// <summary>
		/// Selected payment method. Each method click handler sets exactly one of these to true and
		/// the others to false.
		/// </summary>
		private bool isCash = false;
        private bool isCard = false;
		private bool isCardApplePay = false;
		private bool isCardGooglePay = false;
		private bool isCardCourier = false;
        /// <summary>
        /// isDeposit means the customer wants change from cash. The five amount flags below are
        /// kept mutually exclusive by the btnDeposit*_Click handlers.
        /// </summary>
        private bool isDeposit = false;
		private bool isDeposit500 = false;
		private bool isDeposit1000 = false;		
		private bool isDeposit2000 = false;
		private bool isDeposit5000 = false;
		private bool isDepositCustom = false;

		/// <summary>
		/// Views are found and handlers attached before OnCreateView runs. This order matters
		/// because building the payment list fires those handlers to select the first method.
		/// </summary>
		protected override void OnCreate(Bundle savedInstanceState)
        { 
            base.OnCreate(savedInstanceState);
            
            SetContentView(Resource.Layout.OrderCheckoutPayForm);

			// For a light status-bar colour, API levels above 23 switch the status-bar icons to
			// dark. Older levels darken the bar colour instead, so the light icons stay readable.
			if (Util.IsLight(AppColor.StatusBarBG))
			{
				if ((int)Build.VERSION.SdkInt > 23)
				{
					this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LightStatusBar);
				}
				else
				{
					this.Window.SetStatusBarColor(Util.DarkenColor(AppColor.StatusBarBG));
				}
			}

			Util.UtilContext = this;

			btnBack = FindViewById<Button>(Resource.Id.btnBack);
			imgCaptionBG = FindViewById<ImageView>(Resource.Id.imgCaptionBG);
			vPaymentType = FindViewById<LinearLayout>(Resource.Id.vPaymentType);
			vGooglePay = FindViewById<LinearLayout>(Resource.Id.vGooglePay);
			vCard = FindViewById<LinearLayout>(Resource.Id.vCard);			           
            vCash = FindViewById<LinearLayout>(Resource.Id.vCash);
            vCardCourier = FindViewById<LinearLayout>(Resource.Id.vCardCourier);
            lblGooglePay = FindViewById<TextView>(Resource.Id.lblGooglePay);
            lblCard = FindViewById<TextView>(Resource.Id.lblCard);
            lblCash = FindViewById<TextView>(Resource.Id.lblCash);
            lblCardCourier = FindViewById<TextView>(Resource.Id.lblCardCourier);
            lblCardOnlinePan = FindViewById<TextView>(Resource.Id.lblCardOnlinePan);
            lblSaveCardOnline1 = FindViewById<TextView>(Resource.Id.lblSaveCardOnline1);
			vOnlineCard = FindViewById<RelativeLayout>(Resource.Id.vOnlineCard);
            // Both fields are looked up with the same id, so they refer to one view; hiding or
            // showing either one affects the other.
            imgCardOnlineRemove = FindViewById<ImageView>(Resource.Id.btnCardOnlineRemove);
            btnCardOnlineRemove = FindViewById<ImageView>(Resource.Id.btnCardOnlineRemove);
            chkSaveCardOnline = FindViewById<ImageView>(Resource.Id.chkSaveCardOnline);
            vAgreement = FindViewById<LinearLayout>(Resource.Id.vAgreement);
            lblAgreementTitle = FindViewById<TextView>(Resource.Id.lblAgreementTitle);
            btnCardAgreement = FindViewById<TextView>(Resource.Id.btnCardAgreement);            
            btnPrivacyPolicy = FindViewById<TextView>(Resource.Id.btnPrivacyPolicy);
            btnContractOffer = FindViewById<TextView>(Resource.Id.btnContractOffer);            
			imgPromo = FindViewById<ImageView>(Resource.Id.imgPromo);
            lblSumPayTitle = FindViewById<TextView>(Resource.Id.lblSumPayTitle);
            lblSumPay = FindViewById<TextView>(Resource.Id.lblSumPay);
            chkDeposite = FindViewById<RelativeLayout>(Resource.Id.chkDeposite);
            imgDeposite = FindViewById<ImageView>(Resource.Id.imgDeposite);
			lblDeposite = FindViewById<TextView>(Resource.Id.lblDeposite);
			vDeposite = FindViewById<LinearLayout>(Resource.Id.vDeposite);
            btnDeposite500 = FindViewById<ToggleButton>(Resource.Id.btnDeposite500);
            btnDeposite1000 = FindViewById<ToggleButton>(Resource.Id.btnDeposite1000);
            btnDeposite2000 = FindViewById<ToggleButton>(Resource.Id.btnDeposite2000);
            btnDeposite5000 = FindViewById<ToggleButton>(Resource.Id.btnDeposite5000);
            btnDepositeCustom = FindViewById<ToggleButton>(Resource.Id.btnDepositeCustom);
			eDepositeCustom = FindViewById<EditText>(Resource.Id.eDepositeCustom);
			btnSendOrder = FindViewById<Button>(Resource.Id.btnSendOrder);			                        			
            vBonusPayment = FindViewById<LinearLayout>(Resource.Id.vBonusPayment);

			RelativeLayout rlClient = FindViewById<RelativeLayout>(Resource.Id.rlClient);			

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(lblGooglePay, lblCard, lblCash, lblCardCourier, 
							 btnDeposite500, btnDeposite1000, btnDeposite2000, btnDeposite5000, btnDepositeCustom, 
							 lblDeposite, btnSendOrder, lblCardOnlinePan, lblSaveCardOnline1);

            configExternal = AppConfig.External;

            // The sum arrives as a double extra, 0 when absent, and is converted to decimal.
            // sumPay starts equal to it until wallets are checked.
            sum = Convert.ToDecimal(this.Intent.GetDoubleExtra("paramSum", 0));
            sumPay = sum;
			try
            {
				// A missing extra becomes an empty string. Any deserialization exception leaves
				// checkinResult null, and then no bonus wallets are offered.
				checkinResult = JsonConvert.DeserializeObject<ApiDeliveryWorker.Bonus.CheckinResult>(this.Intent.GetStringExtra("paramCheckinResult") ?? string.Empty);
            }
            catch
            {
				checkinResult = null;
            }
            // The comment can later get a change note appended by SendOrder before it is
            // forwarded.
            comment = this.Intent.GetStringExtra("paramComment");
            isSelfService = this.Intent.GetBooleanExtra("paramIsSelfService", false);
			isSelfInside = this.Intent.GetBooleanExtra("paramIsSelfInside", false);

            try
            {
                // Same pattern as above. A null terminal makes InitPaymentTypeSwitcher fall back
                // to the active terminals stored in AppSettings.
                terminal = JsonConvert.DeserializeObject<DeliveryTerminal>(this.Intent.GetStringExtra("paramTerminal") ?? string.Empty);
            }
            catch
            {
                terminal = null;
            }

			googlePayGateway = this.Intent.GetStringExtra("paramGooglePayGateway") ?? null;
			googlePayMerchantId = this.Intent.GetStringExtra("paramGooglePayMerchantId") ?? null;
			
			// Tapping the background hides the keyboard and drops focus, for example from the
			// custom change field.
			rlClient.Click += delegate
			{
				Util.HideKeyboard(this);
                var focus = rlClient.FindFocus();
                if (focus != null) focus.ClearFocus();
			};

			btnBack.Click += delegate
			{
				CloseForm();
			};

			vCash.Click += btnCash_Click;

			// Labels, hides and styles the change buttons before their click handlers are
			// attached.
			InitDepositeSwitcher();
			chkDeposite.Click += chkDeposite_Click;
			btnDeposite500.Click += btnDeposit500_Click;
			btnDeposite1000.Click += btnDeposit1000_Click;
			btnDeposite2000.Click += btnDeposit2000_Click;
			btnDeposite5000.Click += btnDeposit5000_Click;
			btnDepositeCustom.Click += btnDepositCustom_Click;
			// Caps the custom change amount at 4 characters, so the longest entry is four digits,
			// such as 9999.
			eDepositeCustom.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(Convert.ToInt16("4")) });
			
			vCard.Click += btnCard_Click;
			vGooglePay.Click += btnCardGooglePay_Click;

            btnCardAgreement.Click += btnCardAgreement_Click;
            btnPrivacyPolicy.Click += btnPrivacyPolicy_Click;
            btnContractOffer.Click += btnContractOffer_Click;
            vCardCourier.Click += btnCardCourier_Click;
            // After the user confirms, forgets the saved online card for this order and in
            // AppSettings. The card panel then returns to the new-card state with the save
            // checkbox shown.
            btnCardOnlineRemove.Click += delegate
            {
                var popup = new PopupSimpleDialog("Удаление карты", "Вы уверены что хотите удалить данные банковской карты?", "Да", "Нет");
                popup.OkClick += () =>
                {
                    cardOnlineRebillId = null;
                    AppSettings.CardOnlinePanLast = String.Empty;
                    AppSettings.CardOnlineRebillIdLast = String.Empty;
                    AppSettings.CardOnlineBankLast = OnlinePayType.None;
                    imgCardOnlineRemove.SetHidden(true);
                    lblSaveCardOnline1.SetVisible(true, true);
                    chkSaveCardOnline.SetVisible(true, true);
                    lblCardOnlinePan.SetText("Новая карта");
                };
                popup.Show(this);
            };
            chkSaveCardOnline.Click += chkSaveCardOnline_Click;
            // Stores the inverse and then calls the handler with a non-null sender, which toggles
            // it back. A saved setting of true ends as true, with the On image drawn.
            isSaveCardOnline = !AppSettings.CardOnlineSave;
            chkSaveCardOnline_Click(chkSaveCardOnline, null);
            btnSendOrder.Click += delegate
            {
                SendOrder();
            };
            // Stretches the send button to the full parent width when the app config asks for
            // full-width buttons.
            if (AppConfig.ButtonFullWidth)
            {
                var lp = (RelativeLayout.LayoutParams)btnSendOrder.LayoutParameters;
                lp.Width = RelativeLayout.LayoutParams.MatchParent;
                btnSendOrder.LayoutParameters = lp;
                btnSendOrder.RequestLayout();
            }

			// self is published just before OnCreateView builds the payment list and subscribes to
			// image updates.
			self = this;
            OnCreateView();
        }

		/// <summary>
		/// Sets the labels of the five change buttons and shows only those with text. Each visible
		/// button gets a segment background from its visible neighbours, and the first visible one
		/// is highlighted.
		/// </summary>
		private void InitDepositeSwitcher()
		{
			try
			{
                // Each preset label is its amount followed by the rouble sign, for example 500₽.
                btnDeposite500.SetText($"500{"₽"}");
            }
			catch
			{
                btnDeposite500.SetText($"500{{0}}");
            }

			try
			{
                btnDeposite1000.SetText($"1000{"₽"}");
            }
			catch
			{
                btnDeposite1000.SetText($"1000{{0}}");
            }

			try
			{
                btnDeposite2000.SetText($"2000{"₽"}");
            }
			catch
			{
                btnDeposite2000.SetText($"2000{{0}}");
            }

			try
			{
                btnDeposite5000.SetText($"5000{"₽"}");
            }
			catch
			{
                btnDeposite5000.SetText($"5000{{0}}");
            }

			// The custom button's label is Другое, which opens the free amount field when chosen.
			btnDepositeCustom.SetText("Другое");

			// A button stays visible only when its label is not empty.
			btnDeposite500.SetVisible(UtilShared.IsNotNull(btnDeposite500.GetText()));
			btnDeposite1000.SetVisible(UtilShared.IsNotNull(btnDeposite1000.GetText()));
			btnDeposite2000.SetVisible(UtilShared.IsNotNull(btnDeposite2000.GetText()));
			btnDeposite5000.SetVisible(UtilShared.IsNotNull(btnDeposite5000.GetText()));
			btnDepositeCustom.SetVisible(UtilShared.IsNotNull(btnDepositeCustom.GetText()));
			bool left = false;
			bool right = btnDeposite1000.IsVisible() || !btnDeposite2000.IsVisible() || !btnDeposite5000.IsVisible() || !btnDepositeCustom.IsVisible();
			// Background rule for each segment: with no visible neighbour on either side it gets
			// Center, with only a right neighbour Left, with only a left neighbour Right, and with
			// both Middle.
			btnDeposite500.Background = this.Resources.GetDrawable((!left && !right) ? Resource.Drawable.DeliveryMobile_Deposite1_Center_Selector : (!left && right) ? Resource.Drawable.DeliveryMobile_Deposite1_Left_Selector : (left && !right) ? Resource.Drawable.DeliveryMobile_Deposite1_Right_Selector : Resource.Drawable.DeliveryMobile_Deposite1_Middle_Selector, null);
			left = btnDeposite500.IsVisible();
			right = btnDeposite2000.IsVisible() || btnDeposite5000.IsVisible() || btnDepositeCustom.IsVisible();
			btnDeposite1000.Background = this.Resources.GetDrawable((!left && !right) ? Resource.Drawable.DeliveryMobile_Deposite1_Center_Selector : (!left && right) ? Resource.Drawable.DeliveryMobile_Deposite1_Left_Selector : (left && !right) ? Resource.Drawable.DeliveryMobile_Deposite1_Right_Selector : Resource.Drawable.DeliveryMobile_Deposite1_Middle_Selector, null);
			left = btnDeposite500.IsVisible() || btnDeposite1000.IsVisible();
			right = btnDeposite5000.IsVisible() || btnDepositeCustom.IsVisible();
			btnDeposite2000.Background = this.Resources.GetDrawable((!left && !right) ? Resource.Drawable.DeliveryMobile_Deposite1_Center_Selector : (!left && right) ? Resource.Drawable.DeliveryMobile_Deposite1_Left_Selector : (left && !right) ? Resource.Drawable.DeliveryMobile_Deposite1_Right_Selector : Resource.Drawable.DeliveryMobile_Deposite1_Middle_Selector, null);
			// With all five visible, 5000 has neighbours on both sides and gets Middle. Custom,
			// below, has only a left neighbour and gets Right.
			left = btnDeposite500.IsVisible() || btnDeposite1000.IsVisible() || btnDeposite2000.IsVisible();
			right = btnDepositeCustom.IsVisible();
			btnDeposite5000.Background = this.Resources.GetDrawable((!left && !right) ? Resource.Drawable.DeliveryMobile_Deposite1_Center_Selector : (!left && right) ? Resource.Drawable.DeliveryMobile_Deposite1_Left_Selector : (left && !right) ? Resource.Drawable.DeliveryMobile_Deposite1_Right_Selector : Resource.Drawable.DeliveryMobile_Deposite1_Middle_Selector, null);
			left = btnDeposite500.IsVisible() || btnDeposite1000.IsVisible() || btnDeposite2000.IsVisible() || btnDeposite5000.IsVisible();
			right = false;
			btnDepositeCustom.Background = this.Resources.GetDrawable((!left && !right) ? Resource.Drawable.DeliveryMobile_Deposite1_Center_Selector : (!left && right) ? Resource.Drawable.DeliveryMobile_Deposite1_Left_Selector : (left && !right) ? Resource.Drawable.DeliveryMobile_Deposite1_Right_Selector : Resource.Drawable.DeliveryMobile_Deposite1_Middle_Selector, null);

			// Highlights the first visible button only. The isDeposit500 flag itself is set later
			// by chkDeposite_Click when change is switched on with no amount chosen.
			if (btnDeposite500.IsVisible())
			{
				btnDeposite500Selected();
			}
			else if (btnDeposite1000.IsVisible())
			{
				btnDeposite1000Selected();
			}
			else if (btnDeposite2000.IsVisible())
			{
				btnDeposite2000Selected();
			}
			else if (btnDeposite5000.IsVisible())
			{
				btnDeposite5000Selected();
			}
			else if (btnDepositeCustom.IsVisible())
			{
				btnDepositeCustomSelected();
			}
		}

		/// <summary>
		/// Rebuilds the method list from the database payment types, keeping those that the
		/// terminal and the order type allow, then builds the bonus-wallet checkboxes.
		/// </summary>
		private void InitPaymentTypeSwitcher()
		{
			// Code of the online-card payment type from the external config; upper-cased database
			// codes are compared against it below.
			string mCardCode = configExternal.OnlinePayTypeCode;
			var paymentTypeList = DatabaseHelper.GetPaymentTypeList();

			// Each method starts out allowed, and the terminal checks below can only turn methods
			// off.
			bool isCash = true, isCardCash = true, isCard = true;
			isBonusAvailable = false;

			// Without a terminal list, the active terminals decide. A method stays allowed if any
			// active terminal has no list or lists its code. If no active terminal has a list at
			// all, all three stay true.
			if (terminal == null || terminal.PaymentTypeList == null || terminal.PaymentTypeList.Count == 0)
			{
				var terminalActiveList = AppSettings.TerminalIdActiveList;
				// The join keeps only database terminals whose Id appears in the active-id list
				// from AppSettings.
				List<DeliveryTerminal> terminalAll = DatabaseHelper.GetTerminalList().Join(terminalActiveList, ta => ta.Id, t => t, (ta, t) => ta).ToList();
				if (terminalAll.Any(x => x.PaymentTypeList != null && x.PaymentTypeList.Count > 0))
				{
					isCash = terminalAll.Any(x => x.PaymentTypeList == null || x.PaymentTypeList.Count == 0 || x.PaymentTypeList.Any(y => y == "CASH"));
					isCardCash = terminalAll.Any(x => x.PaymentTypeList == null || x.PaymentTypeList.Count == 0 || x.PaymentTypeList.Any(y => y == mCardCode));
					isCard = terminalAll.Any(x => x.PaymentTypeList == null || x.PaymentTypeList.Count == 0 || x.PaymentTypeList.Any(y => y == "CARD"));
				}
			}
			else
			{
				// With a terminal list, a method is allowed only if its exact code appears in that
				// list.
				isCash = terminal.PaymentTypeList.Any(y => y == "CASH");
				isCardCash = terminal.PaymentTypeList.Any(y => y == mCardCode);
				isCard = terminal.PaymentTypeList.Any(y => y == "CARD");
			}

			// Self-inside takes precedence over self-service, and neither flag means delivery. A
			// payment type with a null OrderTypeList is kept for every order type.
			if (isSelfInside)
			{
				paymentTypeList = paymentTypeList.Where(p => p.OrderTypeList == null || p.OrderTypeList.Any(o => o == "selfinside")).ToList();
			}
			else if (isSelfService)
			{
				paymentTypeList = paymentTypeList.Where(p => p.OrderTypeList == null || p.OrderTypeList.Any(o => o == "selfservice")).ToList();
			}
			else
			{
				paymentTypeList = paymentTypeList.Where(p => p.OrderTypeList == null || p.OrderTypeList.Any(o => o == "delivery")).ToList();
			}

			// Clears earlier children so a rebuild never duplicates entries. The entries are the
			// layout's own views, added back as each type qualifies.
			vPaymentType.RemoveAllViews();
			foreach (var item in paymentTypeList)
			{
				// Database codes are upper-cased before comparison with CASH, CARD and mCardCode.
				string code = item.Code.ToUpper();

				// The bank-review build adds the online-card and Google Pay entries for the online
				// card code even when no online provider is configured.
				if (code == mCardCode && (isCardCash && (int)configExternal.OnlinePayType != 0 || AppConfig.IsBankReviewBuild))
				{
					// Google Pay is added ahead of the card entry, so when it is the first child
					// it becomes the default selection.
					if (UtilShared.IsNotNull(googlePayGateway) && UtilShared.IsNotNull(googlePayMerchantId))
					{
                        vPaymentType.AddView(vGooglePay);
						lblGooglePay.SetText("Google Pay");
						// Whichever entry becomes the sole child is selected by calling its click
						// handler with a null sender. Entries added later do not change that
						// choice.
						if (vPaymentType.ChildCount == 1) btnCardGooglePay_Click(null, null);
					}

                    vPaymentType.AddView(vCard);
                    lblCard.SetText(item.Name);
                    if (vPaymentType.ChildCount == 1) btnCard_Click(null, null);
				}
				else if (code == "CASH" && isCash)
				{
                    vPaymentType.AddView(vCash);
                    lblCash.SetText(item.Name);
                    if (vPaymentType.ChildCount == 1) btnCash_Click(null, null);
				}
				else if (code == "CARD" && isCard)
				{
                    vPaymentType.AddView(vCardCourier);
                    lblCardCourier.SetText(item.Name);
                    if (vPaymentType.ChildCount == 1) btnCardCourier_Click(null, null);
				}
			}

            var checkinResult = this.checkinResult;
            // A wallet is offered only when its code is a payment type allowed for this order type
            // and, if a terminal with a type list was passed, also in that terminal's list; a null
            // or empty terminal list lets every wallet through.
            bonusAvailableList = checkinResult?.AvailablePaymentList?.Where(ap => (terminal?.PaymentTypeList == null || terminal.PaymentTypeList.Count == 0 || terminal.PaymentTypeList.Any(pt => pt == ap.Code)) && paymentTypeList.Any(pt => pt.Code == ap.Code)).ToList();
            // Any offered wallet turns on isBonusAvailable. OnCreateView still checks the
            // bonus-system flags before showing the section.
            if (bonusAvailableList != null && bonusAvailableList.Any())
            {
                isBonusAvailable = true;
                while (vBonusPayment.ChildCount > 1) vBonusPayment.RemoveViewAt(vBonusPayment.GetChildAt(0)?.Tag != null ? 0 : 1);
                // Rows from an earlier build have just been removed, down to one child: index 0 is
                // removed while the first child carries a Tag, otherwise index 1. All check states
                // then restart as unchecked.
                isBonusList = new List<bool>();
                float density = Resources.DisplayMetrics.Density;
                // Sizes are in dp converted to pixels. At density 2.0 the checkbox is 80 px
                // square, with a 10 px right margin.
                int widthHeight = (int)(40 * density);
                int padding = (int)(5 * density);

                for (int i = 0; i < bonusAvailableList.Count; i++)
                {
                    isBonusList.Add(false);
                    LinearLayout vChk = new LinearLayout(this) { Orientation = Orientation.Horizontal };
                    LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    vChk.LayoutParameters = lp;
                    vChk.RequestLayout();
                    // The row and its checkbox share the identity i. The click handler uses it to
                    // find the checkbox and as the index into isBonusList.
                    vChk.SetIdentity(i);
                    vChk.Click += (sender, e) =>
                    {
                        // A missing or non-numeric identity leaves every state unchanged.
                        string identity = (sender as LinearLayout).GetIdentity();
                        if (UtilShared.IsNull(identity)) return;
                        for (int j = 0; j < (sender as LinearLayout).ChildCount; j++)
                        {
                            if ((sender as LinearLayout).GetChildAt(j) is ImageView && (sender as LinearLayout).GetChildAt(j).GetIdentity() == identity)
                            {
                                int n = -1;
                                if (!int.TryParse(identity, out n)) return;
                                isBonusList[n] = !isBonusList[n];
                                ((sender as LinearLayout).GetChildAt(j) as ImageView).SetImage(isBonusList[n] ? Util.ResourceCheckButtonBonusOn : Util.ResourceCheckButtonBonusOff);
                                break;
                            }
                        }

                        // sumPay is recomputed from scratch rather than adjusted. With sum 1000
                        // and checked wallets of 200 and 300 it becomes 500. No lower bound is
                        // applied here; UpdateButtonSendOrderStyle treats zero or less as nothing
                        // to pay.
                        sumPay = sum;
                        for (int k = 0; k < isBonusList.Count; k++) if (isBonusList[k]) sumPay -= bonusAvailableList[k].Sum;
                        lblSumPay.SetText(UtilShared.ToCurrencyStr(sumPay, true));
                        UpdateButtonSendOrderStyle();
                    };
                    vBonusPayment.AddView(vChk);
                    ImageView chk = new ImageView(this);
                    chk.SetScaleType(ImageView.ScaleType.Center);
                    chk.SetImage(Util.ResourceCheckButtonBonusOff);
                    chk.SetIdentity(i);
                    lp = new LinearLayout.LayoutParams(widthHeight, widthHeight);
                    lp.SetMargins(0, 0, padding, 0);
                    chk.LayoutParameters = lp;
                    chk.RequestLayout();
                    vChk.AddView(chk);
                    TextView lbl = new TextView(this) { Gravity = GravityFlags.CenterVertical };
                    Util.SetTextFont(AppConfig.FontSizeMedium, lbl);
                    Util.SetTextColor(AppColor.Bonus, lbl);
                    lbl.SetLines(1);
                    // Row text is the wallet name followed by its Sum formatted as currency.
                    lbl.SetText($"{bonusAvailableList[i].Name} {UtilShared.ToCurrencyStr(bonusAvailableList[i].Sum, true)}");
                    lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                    lbl.LayoutParameters = lp;
                    lbl.RequestLayout();
                    vChk.AddView(lbl);
                }
            }
        }

		/// <summary>
		/// Opens a link in whatever app handles ACTION_VIEW. A null or empty url does nothing, and
		/// a failed start shows a short toast.
		/// </summary>
		private void OpenUrl(string url)
		{
			if (UtilShared.IsNull(url)) return;
			try
			{
				var uri = Android.Net.Uri.Parse(url);
				var intent = new Intent(Intent.ActionView, uri);
				this.StartActivity(intent);
			}
			catch
			{
				Util.ToastShow("Не удается открыть ссылку", ToastLength.Short, this);
			}
		}

        /// <summary>
        /// Shows the result message from OrderSendForm in a dialog that cannot be dismissed by back
        /// or outside taps. When isCall is set, the second button dials the organisation phone.
        /// </summary>
        private void OrderSendMessageShow(string message, bool isCall)
        {
            FragmentTransaction ft = this.FragmentManager.BeginTransaction();
            var t = new PopupSimpleDialog("Отправка заказа", message, "OK", isCall ? "Позвонить" : null);
            if (isCall)
            {
                t.CancelClick += () =>
                {
                    string phone = AppSettings.OrganizationPhone.Trim();
                    if (!string.IsNullOrEmpty(phone))
                    {
                        // Keeps a '+' only at position 0, plus every digit, and drops spaces and
                        // punctuation. For example, '+1 (23) 45-6' becomes '+123456'.
                        string number = string.Empty;
                        for (int i = 0; i < phone.Length; i++)
                        {
                            if (i == 0 && phone[i] == '+') number += phone[i].ToString();
                            else if (phone[i] >= '0' && phone[i] <= '9') number += phone[i].ToString();
                        }
                        try
                        {
                            // ACTION_VIEW on a tel: uri opens the dialer with the number filled in
                            // rather than placing the call.
                            var uri = Android.Net.Uri.Parse("tel:" + number);
                            var intent = new Intent(Intent.ActionView, uri);
                            this.StartActivity(intent);
                        }
                        catch
                        {
                            Util.ToastShow("Не удается вызвать номер", ToastLength.Short, this);
                        }
                    }
                };
            }
            t.Cancelable = false;
            t.Show(ft, "");
        }

		/// <summary>
		/// OrderSendForm reports back with ResultFromActivity set to OrderSend. The request code is
		/// not checked, so any Ok result carrying that marker shows its message.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok && data != null && data.GetStringExtra("ResultFromActivity") == "OrderSend")
            {
                OrderSendMessageShow(data.GetStringExtra("paramMessage"), data.GetBooleanExtra("paramIsCall", false));            
            }
        }

        /// <summary>
        /// Copies every incoming extra to OrderSendForm, then overrides the comment and adds the
        /// payment type, display name and checked wallets.
        /// </summary>
        private void ShowSendOrderActivity()
        {
            var intent = new Intent(this, typeof(OrderSendForm));
            intent.PutExtras(this.Intent.Extras);
            // comment may already carry the change note appended by btnSendOrderConfirm.
            intent.PutExtra("paramComment", comment);

			// Google Pay extras are blanked by default and filled in again only when Google Pay is
			// the chosen method.
			intent.PutExtra("paramGooglePayGateway", string.Empty);
			intent.PutExtra("paramGooglePayMerchantId", string.Empty);

            if (isCard)
            {
                intent.PutExtra("paramPaymentType", configExternal.OnlinePayTypeCode);
                intent.PutExtra("paramPaymentName", lblCard.Text);
                // Asks to save the card only when the saved-card panel is shown, the box is
                // checked and no saved card is being reused.
                intent.PutExtra("paramSaveCardOnline", vOnlineCard.IsVisible() && isSaveCardOnline && UtilShared.IsNull(cardOnlineRebillId));
                intent.PutExtra("paramCardOnlineRebillId", cardOnlineRebillId);
                // The save preference is stored only for new-card payments, so paying with a saved
                // card leaves it unchanged.
                if (UtilShared.IsNull(cardOnlineRebillId))
                {
                    AppSettings.CardOnlineSave = isSaveCardOnline;
                }
            }
			else if (isCardGooglePay)
			{
				intent.PutExtra("paramPaymentType",	configExternal.OnlinePayTypeCode);
				intent.PutExtra("paramPaymentName", "Google Pay");
				intent.PutExtra("paramGooglePayGateway", googlePayGateway);
				intent.PutExtra("paramGooglePayMerchantId", googlePayMerchantId);
			}
            else if (isCardCourier)
            {
                intent.PutExtra("paramPaymentType", "CARD");
                intent.PutExtra("paramPaymentName", lblCardCourier.Text);
            }
            else
            {
                intent.PutExtra("paramPaymentType", "CASH");
                intent.PutExtra("paramPaymentName", lblCash.Text);
            }
            // Only checked wallets are serialized. With none checked, the extra is not added at
            // all.
            if (bonusAvailableList != null && bonusAvailableList.Any())
            {
                if (isBonusList.Any(x => x))
                {
                    List<ApiDeliveryWorker.Bonus.WalletCodeInfo> list = new List<ApiDeliveryWorker.Bonus.WalletCodeInfo>();
                    for (int i = 0; i < isBonusList.Count; i++) if (isBonusList[i]) list.Add(bonusAvailableList[i]);
                    intent.PutExtra("paramBonusPaymentList", UtilShared.Serialized(list));
                }
            }

			// The check-in result is serialized again, so OrderSendForm receives it even after the
			// intent extras were copied.
			intent.PutExtra("paramCheckinResult", UtilShared.Serialized(this.checkinResult));
            // Request code 0; the answer comes back through OnActivityResult.
            this.StartActivityForResult(intent, 0);
            this.OverridePendingTransition(Resource.Animation.slideinright, Resource.Animation.slideoutleft);
        }

		private void SetFormTitle(string title)
        {
            btnBack.SetText(title);
        }

		/// <summary>
		/// Highlights or clears the cash entry. Selecting it clears the other method highlights and
		/// refreshes the send button. Calls with false change only this entry, so the mutual calls
		/// between these methods stop after one level. An entry that is not visible is left alone.
		/// </summary>
		private void btnCashSelected(bool isSelected = true)
		{
			if (!vCash.IsVisible()) return;
			vCash.Background = isSelected ? this.Resources.GetDrawable(Resource.Drawable.DeliveryMobile_ToggleButtonBonus_Active, null) : null;
			Util.SetTextFont(isSelected, lblCash);

            if (isSelected)
            {
                btnCardSelected(false);
				btnCardGooglePaySelected(false);
				btnCardCourierSelected(false);
				UpdateButtonSendOrderStyle();
            }
		}

		private void btnCardSelected(bool isSelected = true)
        {
            if (!vCard.IsVisible()) return;
            vCard.Background = isSelected ? this.Resources.GetDrawable(Resource.Drawable.DeliveryMobile_ToggleButtonBonus_Active, null) : null;
            Util.SetTextFont(isSelected, lblCard);

            if (isSelected)
            {
                btnCashSelected(false);                
				btnCardGooglePaySelected(false);
				btnCardCourierSelected(false);

				UpdateButtonSendOrderStyle();
            }
        }

		private void btnCardApplePaySelected(bool isSelected = true)
		{
		}

		private void btnCardGooglePaySelected(bool isSelected = true)
		{
			if (!vGooglePay.IsVisible()) return;
			vGooglePay.Background = isSelected ? this.Resources.GetDrawable(Resource.Drawable.DeliveryMobile_ToggleButtonBonus_Active, null) : null;
			Util.SetTextFont(isSelected, lblGooglePay);

			if (isSelected)
			{
				btnCashSelected(false);
				btnCardSelected(false);
				btnCardCourierSelected(false);

				UpdateButtonSendOrderStyle();
			}
		}

		/// <summary>
		/// Google Pay with an amount to pay shows an image-only Google Pay button, with the dark
		/// artwork on a light theme. In every other case the text is Далее for an online card with
		/// an amount and Отправить otherwise, with the standard background and no icon.
		/// </summary>
		private void UpdateButtonSendOrderStyle()
		{
			if (isCardGooglePay && sumPay > 0)
			{
				btnSendOrder.SetText(string.Empty);
				btnSendOrder.Background = this.Resources.GetDrawable(AppConfig.AppThemeLight ? Resource.Drawable.DeliveryMobile_GooglePayButtonStyleDark_Selector : Resource.Drawable.DeliveryMobile_GooglePayButtonStyleLight_Selector, null);
				btnSendOrder.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, this.Resources.GetDrawable(AppConfig.AppThemeLight ? Resource.Drawable.Drawable_GooglePayBuyDark_24dp : Resource.Drawable.Drawable_GooglePayBuyLight_24dp, null), null, null);
			}
			else
			{
				if (sumPay > 0 && isCard)
				{
					btnSendOrder.SetText("Далее".ToUpper());
				}
				else
				{
					btnSendOrder.SetText("Отправить".ToUpper());
				}
				btnSendOrder.Background = this.Resources.GetDrawable(Resource.Drawable.DeliveryMobile_ButtonStateStyle, null);
				btnSendOrder.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, null, null, null);
			}
		}

        private void btnCardCourierSelected(bool isSelected = true)
        {
            if (!vCardCourier.IsVisible()) return;
            vCardCourier.Background = isSelected ? this.Resources.GetDrawable(Resource.Drawable.DeliveryMobile_ToggleButtonBonus_Active, null) : null;
            Util.SetTextFont(isSelected, lblCardCourier);

            if (isSelected)
            {
                btnCashSelected(false);                
                btnCardSelected(false);
				btnCardGooglePaySelected(false);

				UpdateButtonSendOrderStyle();
            }
        }

		/// <summary>
		/// Same exclusive-highlight pattern as the payment entries, applied to the toggle's Checked
		/// state. Choosing a preset also hides the custom amount field.
		/// </summary>
		private void btnDeposite500Selected(bool isSelected = true)
		{
			if (!btnDeposite500.IsVisible()) return;
			btnDeposite500.Checked = isSelected;
			Util.SetTextFont(isSelected, btnDeposite500);
			
			if (isSelected)
			{
				btnDeposite1000Selected(false);
				btnDeposite2000Selected(false);
				btnDeposite5000Selected(false);
				btnDepositeCustomSelected(false);

				eDepositeCustom.SetHidden(true);
			}
		}

		private void btnDeposite1000Selected(bool isSelected = true)
		{
			if (!btnDeposite1000.IsVisible()) return;
			btnDeposite1000.Checked = isSelected;
			Util.SetTextFont(isSelected, btnDeposite1000);
			
			if (isSelected)
			{
				btnDeposite500Selected(false);
				btnDeposite2000Selected(false);
				btnDeposite5000Selected(false);
				btnDepositeCustomSelected(false);

				eDepositeCustom.SetHidden(true);
			}
		}

		private void btnDeposite2000Selected(bool isSelected = true)
		{
			if (!btnDeposite2000.IsVisible()) return;
			btnDeposite2000.Checked = isSelected;
			Util.SetTextFont(isSelected, btnDeposite2000);
			
			if (isSelected)
			{
				btnDeposite500Selected(false);
				btnDeposite1000Selected(false);
				btnDeposite5000Selected(false);
				btnDepositeCustomSelected(false);

				eDepositeCustom.SetHidden(true);
			}
		}

		private void btnDeposite5000Selected(bool isSelected = true)
		{
			if (!btnDeposite5000.IsVisible()) return;
			btnDeposite5000.Checked = isSelected;
			Util.SetTextFont(isSelected, btnDeposite5000);
			
			if (isSelected)
			{
				btnDeposite500Selected(false);
				btnDeposite1000Selected(false);
				btnDeposite2000Selected(false);
				btnDepositeCustomSelected(false);

				eDepositeCustom.SetHidden(true);
			}
		}

		/// <summary>
		/// Selecting Другое shows the custom amount field, and deselecting it hides the field
		/// again.
		/// </summary>
		private void btnDepositeCustomSelected(bool isSelected = true)
		{
			if (!btnDepositeCustom.IsVisible()) return;
			btnDepositeCustom.Checked = isSelected;
			eDepositeCustom.SetVisible(isSelected);
			Util.SetTextFont(isSelected, btnDepositeCustom);
			
			if (isSelected)
			{
				btnDeposite500Selected(false);
				btnDeposite1000Selected(false);
				btnDeposite2000Selected(false);
				btnDeposite5000Selected(false);
			}
		}
		
		private void ScrollGoDown()
		{                        
		}

		/// <summary>
		/// Clears the static handle before finishing, so nothing reaches a closed form, then slides
		/// the form out to the right.
		/// </summary>
		public void CloseForm()
        {
            self = null;
            this.Finish();
            this.OverridePendingTransition(0, Resource.Animation.slideoutright);
		}

		/// <summary>
		/// При открытии формы
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();

            // isCloseForm lets other code ask this form to close the next time it comes to the
            // front.
            if (isCloseForm)
            {
                CloseForm();
                return;
            }
            OnResumeForm();			
		}

		/// <summary>
		/// При закрытии формы
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();

            // Marks the form hidden, so later promo-image updates are stored instead of applied.
            OnStopForm();			
		}

		/// <summary>
		/// При полной остановке формы
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

            // Detaches from AppDelegate.Sender, so the shared sender no longer holds this
            // activity.
            UnSubscribeEvent();            
		}

        public override void OnBackPressed()
        {
            // The slide-out animation is applied after base handling, matching CloseForm.
            base.OnBackPressed();

            this.OverridePendingTransition(0, Resource.Animation.slideoutright);           
        }

		/// <summary>
		/// Sizes an ImageView for a cached photo and loads it with Picasso. The view is hidden
		/// first and is shown again only by the load's success callback.
		/// </summary>
		public static void LoadImage(ImageView imageView, string fileName)
		{
            imageView.SetHidden(true);

            // Without a cached bitmap, the view simply stays hidden.
            Bitmap photo = DatabaseHelper.GetPhoto(fileName, AppSettings.ImageSizeFull);
            if (photo == null) return;

            float heightMax = AppSettings.ImageSizeFull;
            // The height scales the photo to a width of ImageSizeFull and is capped at
            // ImageSizeFull. With ImageSizeFull 600, a 300×200 photo gives k = 2 and height 400,
            // while a 300×600 photo gives 1200, capped to 600.
            float k = (float)AppSettings.ImageSizeFull / (float)photo.Width;
            float h = photo.Height * k;
            h = (h > heightMax ? heightMax : h);
            
            var lp1 = imageView.LayoutParameters;
            lp1.Height = (int)Math.Round(h);
            imageView.LayoutParameters = lp1;
            imageView.RequestLayout();
            // When the file check fails, the view gets the empty-photo background at full height
            // instead of a picture.
            if (!DatabaseHelper.CheckPhoto(fileName))
            {
                imageView.SetBackgroundColor(AppColor.ProductPhotoEmptyBG);
                imageView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)heightMax);
                imageView.RequestLayout();
                return;
            }
            try
            {
                using (Java.IO.File file = new Java.IO.File(fileName))
                {
                    // Picasso loads asynchronously. The success callback shows the view and clears
                    // the background; the error callback applies the same placeholder as above.
                    Picasso.Get().Load(file).Into(imageView, () =>
                    {
                        imageView.SetVisible(true, true);
                        imageView.SetBackgroundResource(Android.Resource.Color.Transparent);                    
                    },
                     (exception) =>
                    {
                        imageView.SetBackgroundColor(AppColor.ProductPhotoEmptyBG);
                        imageView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)heightMax);
                        imageView.RequestLayout();
                    });
                }
            }
            catch
            {
                imageView.SetBackgroundColor(AppColor.ProductPhotoEmptyBG);
                imageView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)heightMax);
                imageView.RequestLayout();
                return;
            }
        }

        private void btnCardAgreement_Click(object sender, EventArgs e)
        {
            OpenUrl(configExternal.OnlinePayAgreementUrl);
        }

        private void btnPrivacyPolicy_Click(object sender, EventArgs e)
        {
            OpenUrl(configExternal.PrivacyPolicyUrl);
        }

        private void btnContractOffer_Click(object sender, EventArgs e)
        {
            OpenUrl(configExternal.ContractOfferUrl);
        }

		/// <summary>
		/// Selects cash. Sets the flags, highlights the entry, hides the card agreement and the
		/// saved-card panel, shows the change option and loads the cash promo image.
		/// </summary>
		private void btnCash_Click(object sender, EventArgs e)
		{
			isCash = true;
			isCard = isCardApplePay = isCardGooglePay = isCardCourier = false;

            btnCashSelected();
			btnCardSelected(false);
			btnCardApplePaySelected(false);
			btnCardGooglePaySelected(false);
			btnCardCourierSelected(false);			

			btnCardAgreement.SetHidden(true);
			// Runs after the card agreement's visibility changes, so the agreement container
			// matches the links still shown.
			AgreementButtonAnalize();

			chkDeposite.SetVisible(true, true);
			// A null sender only re-applies the current isDeposit state without toggling it, so a
			// change choice made earlier survives switching methods.
			chkDeposite_Click(null, null);

			btnSendOrder.SetText("Отправить".ToUpper());
			Util.SetTextFont(AppConfig.FontSizeSmall, btnSendOrder);

			vOnlineCard.SetHidden(true);
			
			// The cash promo image is loaded only when a promo url is set; otherwise the promo
			// view is hidden.
			if (UtilShared.IsNotNull(AppSettings.PaymentCashPromoImageUrl))
			{
				// The organization is read once and cached. Its Id is part of the local promo file
				// name.
				if (organization == null)
				{
					organization = DatabaseHelper.GetOrganization();
				}
				string configOrganizationId = organization.Id.ToString();
				string localFileName = DatabaseHelper.GetPhotoFileName("paymentCashPromoImageUrl", configOrganizationId, 0);
				LoadImage(imgPromo, localFileName);
			}
			else
			{
				imgPromo.SetHidden(true);
			}
			
			if (sender != null) ScrollGoDown();
		}

		/// <summary>
		/// Selects online card payment and decides whether to offer a saved card.
		/// </summary>
		private void btnCard_Click(object sender, EventArgs e)
		{
			isCard = true;
			isCash = isCardApplePay = isCardGooglePay = isCardCourier = false;

			// The agreement link needs the in-checkout flag, a non-empty url, and either a
			// configured online provider or the bank-review build.
			btnCardAgreement.SetVisible(configExternal.OnlinePayAgreementInOrderCheckout && UtilShared.IsNotNull(configExternal.OnlinePayAgreementUrl) && (AppConfig.IsBankReviewBuild || (int)configExternal.OnlinePayType != 0));
			AgreementButtonAnalize();

			// Change from cash does not apply here, so the checkbox and the amount buttons are
			// both hidden.
			chkDeposite.SetHidden(true);
			vDeposite.SetHidden(true);

            btnCardSelected();
			btnCardApplePaySelected(false);
			btnCardGooglePaySelected(false);
            btnCashSelected(false);
            btnCardCourierSelected(false);			

            // Далее when something is left to pay, Отправить when wallets cover the whole sum.
            btnSendOrder.SetText((sumPay > 0) ? "Далее".ToUpper() : "Отправить".ToUpper());
			Util.SetTextFont(AppConfig.FontSizeSmall, btnSendOrder);

			vOnlineCard.SetHidden(true);
			
            // Reset first, so a rebill id from an earlier selection is not reused when the panel
            // below is not shown.
            cardOnlineRebillId = null;
            string card = AppSettings.CardOnlinePanLast;
            string rebillId = AppSettings.CardOnlineRebillIdLast;
            OnlinePayType bank = AppSettings.CardOnlineBankLast;

			// The saved-card panel appears only when config does not hide it, the provider is one
			// of the six listed and the bonus system is active.
			if (!AppConfig.External.OnlinePaySaveCardHidden)
            { 
                if (AppConfig.External.OnlinePayType == OnlinePayType.Tinkoff ||
                    AppConfig.External.OnlinePayType == OnlinePayType.Bepaid ||
                    AppConfig.External.OnlinePayType == OnlinePayType.Liqpay ||
                    AppConfig.External.OnlinePayType == OnlinePayType.Sberbank ||
                    AppConfig.External.OnlinePayType == OnlinePayType.YandexKassa ||
                    AppConfig.External.OnlinePayType == OnlinePayType.Ecommpay)
                {
                    if (AppSettings.BonusSystem.IsActive)
                    {
                        vOnlineCard.SetVisible(true, true);
                        if (UtilShared.IsNotNull(card) && UtilShared.IsNotNull(rebillId))
                        {
                            // A stored card is reused when it was saved for the current provider
                            // or with no provider recorded. A card from another provider is
                            // ignored, and the new-card state is shown.
                            if (bank == configExternal.OnlinePayType || bank == OnlinePayType.None)
                            {
                                imgCardOnlineRemove.SetVisible(true, true);
                                lblSaveCardOnline1.SetHidden(true);
                                chkSaveCardOnline.SetHidden(true);
                                cardOnlineRebillId = rebillId;
                                lblCardOnlinePan.SetText(card);
                            }
                            else
                            {
                                imgCardOnlineRemove.SetHidden(true);
                                lblSaveCardOnline1.SetVisible(true, true);
                                chkSaveCardOnline.SetVisible(true, true);
                                lblCardOnlinePan.SetText("Новая карта");
                            }
                        }
                        else
                        {
                            imgCardOnlineRemove.SetHidden(true);
                            lblSaveCardOnline1.SetVisible(true, true);
                            chkSaveCardOnline.SetVisible(true, true);
                            lblCardOnlinePan.SetText("Новая карта");
                        }
                    }
                }
            }
			
			if (UtilShared.IsNotNull(AppSettings.PaymentCardOnlinePromoImageUrl))
			{
				if (organization == null)
				{
					organization = DatabaseHelper.GetOrganization();
				}
				string configOrganizationId = organization.Id.ToString();
				string localFileName = DatabaseHelper.GetPhotoFileName("paymentCardOnlinePromoImageUrl", configOrganizationId, 0);
				LoadImage(imgPromo, localFileName);
			}
			else
			{
				imgPromo.SetHidden(true);
			}
			
			if (sender != null) ScrollGoDown();
		}

        private void btnCardApplePay_Click(object sender, EventArgs e)
		{
			isCardApplePay = true;
			isCard = isCardGooglePay = isCardCourier = isCash = false;

			btnCardAgreement.SetVisible(configExternal.OnlinePayAgreementInOrderCheckout && UtilShared.IsNotNull(configExternal.OnlinePayAgreementUrl) && (AppConfig.IsBankReviewBuild || (int)configExternal.OnlinePayType != 0));
			AgreementButtonAnalize();

			chkDeposite.SetHidden(true);
			vDeposite.SetHidden(true);

			btnCardApplePaySelected();
			btnCardSelected(false);
			btnCardGooglePaySelected(false);
            btnCashSelected(false);
            btnCardCourierSelected(false);			

            btnSendOrder.SetText(sumPay > 0 ? "\uF8FFPay" : "Отправить".ToUpper());
			Util.SetTextFont(sumPay > 0 ? AppConfig.FontSizeMedium : AppConfig.FontSizeSmall, btnSendOrder);

			vOnlineCard.SetHidden(true);
			
			if (UtilShared.IsNotNull(AppSettings.PaymentCardOnlinePromoImageUrl))
			{
				if (organization == null)
				{
					organization = DatabaseHelper.GetOrganization();
				}
				string configOrganizationId = organization.Id.ToString();
				string localFileName = DatabaseHelper.GetPhotoFileName("paymentCardOnlinePromoImageUrl", configOrganizationId, 0);
				LoadImage(imgPromo, localFileName);
			}
			else
			{
				imgPromo.SetHidden(true);
			}
			
			if (sender != null) ScrollGoDown();
		}

		/// <summary>
		/// Selects Google Pay. Like the card path, it hides the change options and shows the card
		/// agreement under the same conditions.
		/// </summary>
		private void btnCardGooglePay_Click(object sender, EventArgs e)
		{
			isCardGooglePay = true;
			isCard = isCardApplePay = isCardCourier = isCash = false;

			btnCardAgreement.SetVisible(configExternal.OnlinePayAgreementInOrderCheckout && UtilShared.IsNotNull(configExternal.OnlinePayAgreementUrl) && (AppConfig.IsBankReviewBuild || (int)configExternal.OnlinePayType != 0));
			AgreementButtonAnalize();

			chkDeposite.SetHidden(true);
			vDeposite.SetHidden(true);

			btnCardGooglePaySelected(true);
			btnCardSelected(false);
			btnCardApplePaySelected(false);
			btnCashSelected(false);
			btnCardCourierSelected(false);

			// Repeats the text that UpdateButtonSendOrderStyle set in the call above: empty when
			// there is an amount, because the button then shows Google Pay artwork.
			btnSendOrder.SetText(sumPay > 0 ? string.Empty : "Отправить".ToUpper());

			vOnlineCard.SetHidden(true);

			if (UtilShared.IsNotNull(AppSettings.PaymentCardOnlinePromoImageUrl))
			{
				if (organization == null)
				{
					organization = DatabaseHelper.GetOrganization();
				}
				string configOrganizationId = organization.Id.ToString();
				string localFileName = DatabaseHelper.GetPhotoFileName("paymentCardOnlinePromoImageUrl", configOrganizationId, 0);
				LoadImage(imgPromo, localFileName);
			}
			else
			{
				imgPromo.SetHidden(true);
			}

			if (sender != null) ScrollGoDown();
		}

		/// <summary>
		/// Selects card payment to the courier: no online agreement, no change options and no
		/// saved-card panel. Loads the courier promo image instead.
		/// </summary>
		private void btnCardCourier_Click(object sender, EventArgs e)
        {
			isCardCourier = true;
			isCard = isCardApplePay = isCardGooglePay = isCash = false;

            btnCardAgreement.SetHidden(true);
			AgreementButtonAnalize();

			chkDeposite.SetHidden(true);
			vDeposite.SetHidden(true);

            btnCardCourierSelected();
			btnCashSelected(false);
			btnCardSelected(false);
			btnCardApplePaySelected(false);
			btnCardGooglePaySelected(false);

			btnSendOrder.SetText("Отправить".ToUpper());
			Util.SetTextFont(AppConfig.FontSizeSmall, btnSendOrder);

			vOnlineCard.SetHidden(true);

			if (UtilShared.IsNotNull(AppSettings.PaymentCardCourierPromoImageUrl))
			{
				if (organization == null)
				{
					organization = DatabaseHelper.GetOrganization();
				}
				string configOrganizationId = organization.Id.ToString();
				string localFileName = DatabaseHelper.GetPhotoFileName("paymentCardCourierPromoImageUrl", configOrganizationId, 0);
				LoadImage(imgPromo, localFileName);
			}
			else
			{
				imgPromo.SetHidden(true);
			}
			
			if (sender != null) ScrollGoDown();
        }		

		/// <summary>
		/// With a sender, the change checkbox toggles; with null, only the current state is
		/// redrawn.
		/// </summary>
		private void chkDeposite_Click(object sender, EventArgs e)
		{
			if (sender != null) isDeposit = !isDeposit;
			vDeposite.SetVisible(isDeposit);
			imgDeposite.SetImage(isDeposit ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);
			if (sender != null && isDeposit) ScrollGoDown();

			// Turning change on with no amount flag set makes 500 the chosen amount.
			if (isDeposit && !isDeposit500 && !isDeposit1000 && !isDeposit2000 && !isDeposit5000 && !isDepositCustom) isDeposit500 = true;
		}

		/// <summary>
		/// Each amount handler sets its own flag, clears the other four and updates the toggle
		/// states; the five handlers differ only in which amount they pick.
		/// </summary>
		private void btnDeposit500_Click(object sender, EventArgs e)
		{
			isDeposit500 = true;
			isDeposit1000 = isDeposit2000 = isDeposit5000 = isDepositCustom = false;
			
			btnDeposite500Selected();
			btnDeposite1000Selected(false);
			btnDeposite2000Selected(false);
			btnDeposite5000Selected(false);
			btnDepositeCustomSelected(false);
		}

		private void btnDeposit1000_Click(object sender, EventArgs e)
		{
			isDeposit1000 = true;
			isDeposit500 = isDeposit2000 = isDeposit5000 = isDepositCustom = false;
			
			btnDeposite1000Selected();
			btnDeposite500Selected(false);
			btnDeposite2000Selected(false);
			btnDeposite5000Selected(false);
			btnDepositeCustomSelected(false);
		}

		private void btnDeposit2000_Click(object sender, EventArgs e)
		{
			isDeposit2000 = true;
			isDeposit500 = isDeposit1000 = isDeposit5000 = isDepositCustom = false;
			
			btnDeposite2000Selected();
			btnDeposite500Selected(false);
			btnDeposite1000Selected(false);
			btnDeposite5000Selected(false);
			btnDepositeCustomSelected(false);
		}

		private void btnDeposit5000_Click(object sender, EventArgs e)
		{
			isDeposit5000 = true;
			isDeposit500 = isDeposit1000 = isDeposit2000 = isDepositCustom = false;
			
			btnDeposite5000Selected();
			btnDeposite500Selected(false);
			btnDeposite1000Selected(false);
			btnDeposite2000Selected(false);
			btnDepositeCustomSelected(false);
		}

		private void btnDepositCustom_Click(object sender, EventArgs e)
		{
			isDepositCustom = true;
			isDeposit500 = isDeposit1000 = isDeposit2000 = isDeposit5000 = false;
			
			btnDepositeCustomSelected();
			btnDeposite500Selected(false);
			btnDeposite1000Selected(false);
			btnDeposite2000Selected(false);
			btnDeposite5000Selected(false);
		}

		/// <summary>
		/// Stops the send when custom change is chosen with an empty amount, focusing the field, or
		/// when the device is offline.
		/// </summary>
		private bool CheckForm()
		{
			if (isDeposit && isDepositCustom && string.IsNullOrEmpty(eDepositeCustom.GetText()))
			{
				Util.ToastShow("Сумма сдачи указана некорректно", ToastLength.Short, this);
				eDepositeCustom.SetFocus();
				return false;
			}

			if (!Util.IsOnline(this))
			{
				Util.ToastShow("Отсутствует подключение", ToastLength.Short, this);
				return false;
			}

			return true;
		}

        /// <summary>
        /// Validates the form, then runs btnSendOrderConfirm either right away or from a
        /// confirmation popup.
        /// </summary>
        private void SendOrder()
        {
			if (!CheckForm()) return;

            if (UtilShared.IsNotNull(string.Empty) && AppSettings.StartAppWithoutInternet)
            {
                var popup = new PopupSimpleDialog("Оформление", string.Empty, "OK");
                // Removing before adding keeps the handler attached only once.
                popup.OkClick -= btnSendOrderConfirm;
                popup.OkClick += btnSendOrderConfirm;
                popup.Show(this);
            }
            else
            {
                btnSendOrderConfirm();
            }

			// Builds the change note only for cash with change switched on, appends it to the
			// comment and opens OrderSendForm.
			void btnSendOrderConfirm()
			{
				string depositeComent = string.Empty;
				if (isCash && isDeposit)
				{
					if (isDeposit500) depositeComent = $"Подготовить сдачу с 500 {"₽"}";
					else if (isDeposit1000) depositeComent = $"Подготовить сдачу с 1000 {"₽"}";
					else if (isDeposit2000) depositeComent = $"Подготовить сдачу с 2000 {"₽"}";
					else if (isDeposit5000) depositeComent = $"Подготовить сдачу с 5000 {"₽"}";
					else if (isDepositCustom) depositeComent = $"Подготовить сдачу с {eDepositeCustom.GetText()} {"₽"}";
				}
				// With the comment 'Door code 12' and 1000 chosen, the comment becomes 'Door code
				// 12. Подготовить сдачу с 1000 ₽'. An empty comment takes the note alone.
				if (UtilShared.IsNotNull(depositeComent)) comment += (UtilShared.IsNotNull(comment) ? ". " : "") + depositeComent;

				ShowSendOrderActivity();
			}
        }

        #region AddFormEvents

        /// <summary>
        /// Unsubscribes first, so a repeated call never attaches the handler twice, then marks the
        /// form visible.
        /// </summary>
        private void SubscribeEvent()
        {
            UnSubscribeEvent();

            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
			isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
        }

        /// <summary>
        /// Only payment promo images matter here. A visible form applies the file through
        /// RunOnUiThread; otherwise the latest update is stored for OnResumeForm.
        /// </summary>
        private void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            if (kind == TabHostForm.UpdateImageProgress.KindImage.PaymentPromo)
            {
                if (isFormVisible)
                {
                    RunOnUiThread(() => { UpdateImage(fileName); });
                }
                else
                {
                    updateImage = new TabHostForm.UpdateImageProgress(kind, id, fileName);
                }
                // isUpdateImage is true exactly when an update was stored rather than applied.
                isUpdateImage = !isFormVisible;
            }
		}

        /// <summary>
        /// Loads the image only when its file name contains the promo key that matches the selected
        /// cash, courier or online-card method.
        /// </summary>
        private void UpdateImage(string fileName)
        {
            if (fileName.IndexOf("paymentCashPromoImageUrl") >= 0 && isCash || 
                fileName.IndexOf("paymentCardCourierPromoImageUrl") >= 0 && isCardCourier ||
                fileName.IndexOf("paymentCardOnlinePromoImageUrl") >= 0 && isCard)
            {
                LoadImage(imgPromo, fileName);
            }
        }

        /// <summary>
        /// Returns early when the form is already visible. This is the case on the first resume,
        /// because SubscribeEvent set the flag during OnCreate.
        /// </summary>
        private void OnResumeForm()
        {            
            if (isFormVisible) return;
            isFormVisible = true;

            if (isUpdateImage && updateImage != null)
            {
                UpdateImage(updateImage.FileName);
            }
        }

        private void OnStopForm()
        {
			// Drops any stored update at pause, so only updates that arrive while paused are
			// replayed on resume.
			isFormVisible = false;
            updateImage = null;            
        }

        #endregion

        #region Styles

        /// <summary>
        /// Sets captions and fonts, builds the method and wallet lists, sets link visibility and
        /// subscribes to image updates. The link checks run after InitPaymentTypeSwitcher because
        /// its auto-selection sets the method flags they read.
        /// </summary>
        private void OnCreateView()
        {
            //от фона формы  
            imgCaptionBG.SetVisible(AppConfig.CaptionImageBG);

            //заголовок формы           
            SetFormTitle(UtilShared.ToUpper("Оплата", AppConfig.CaptionTextUpper));            
            
			lblSumPayTitle.SetText("К оплате".ToUpper());
			btnSendOrder.SetText("Отправить".ToUpper());
			lblDeposite.SetText("Сдача с...");

            lblAgreementTitle.SetText("Нажимая \"ОТПРАВИТЬ\" вы принимаете");
            btnCardAgreement.SetText("Соглашение об оплате");            
            btnPrivacyPolicy.SetText("Политика конфиденциальности");
            btnContractOffer.SetText("Договор оферты");
            lblSaveCardOnline1.SetText("Сохранить\nкарту");

            Util.SetTextFont(AppConfig.FontSizeSmall, btnCardAgreement, btnPrivacyPolicy, btnContractOffer, lblAgreementTitle);
            Util.SetTextFontBold(AppConfig.FontSizeLarge, lblSumPayTitle, lblSumPay);            
            Util.SetTextColor(AppColor.FormText, lblSumPayTitle, lblSumPay);

            // Shows the full sum; wallet toggles later replace it with sumPay.
            lblSumPay.SetText(UtilShared.ToCurrencyStr(sum, true));

            vOnlineCard.SetHidden(true);
			vDeposite.SetHidden(true);

			InitPaymentTypeSwitcher();

            // With cash or courier selected, the payment agreement link is hidden.
            if (!isCard && !isCardGooglePay && !isCardApplePay) btnCardAgreement.SetHidden(true);
            btnPrivacyPolicy.SetVisible(UtilShared.IsNotNull(configExternal.PrivacyPolicyUrl) && configExternal.PrivacyPolicyUrlInOrderCheckout, true);
            btnContractOffer.SetVisible(UtilShared.IsNotNull(configExternal.ContractOfferUrl) && configExternal.ContractOfferUrlInOrderCheckout, true);
            AgreementButtonAnalize();

            // The wallet section needs offered wallets plus both bonus-system flags from
            // AppSettings.
            vBonusPayment.SetVisible((isBonusAvailable && AppSettings.BonusSystem.IsBonusWalletAvailable && AppSettings.BonusSystem.IsActive && bonusAvailableList != null), true);
            this.decimalPlaces = configExternal.BonusDecimalPlaces;
            // Subscribing last means an image update can only arrive once the promo view and the
            // method flags are set.
            SubscribeEvent();
        }

        /// <summary>
        /// Shows the agreement block when at least one of its three links is visible. It must be
        /// called after every change to those links.
        /// </summary>
        private void AgreementButtonAnalize()
        {
            vAgreement.SetVisible(btnCardAgreement.IsVisible() || btnPrivacyPolicy.IsVisible() || btnContractOffer.IsVisible(), true);
        }

        /// <summary>
        /// A null sender only redraws the checkbox from isSaveCardOnline; a real click toggles the
        /// flag first.
        /// </summary>
        private void chkSaveCardOnline_Click(object sender, EventArgs e)
        {
            if (sender != null) isSaveCardOnline = !isSaveCardOnline;
            chkSaveCardOnline.SetImage(isSaveCardOnline ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);
		}

        #endregion
    }
}
