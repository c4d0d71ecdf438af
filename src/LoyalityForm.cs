/*
 * Runs the loyalty home screen, an Android activity. It shows the organization logo, bonus wallet
 * balances, the customer's card barcode (either static or a time-limited encrypted QR), an order
 * check-in code entry and a list of currently active marketing actions. OnCreate binds views from
 * a list header and calls OnCreateView to fill them. App-wide events from AppDelegate.Sender are
 * run on the UI thread only while the form is visible; otherwise they are remembered as flags and
 * replayed by OnResumeForm. While visible, two cancellable delays run: one re-fetches the customer
 * profile every minute, and one regenerates the dynamic QR when it expires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.OS;
using Android.Content.Res;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Content;
using Android.Text;
using Android.Graphics;
using ZXing.Mobile;
using ZXing;
using Newtonsoft.Json;
using static DeliveryMobile.ApiDeliveryWorker.Bonus;
namespace DeliveryMobile
{
	[Activity(Label = "Домой", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class LoyalityForm : Activity, View.IOnTouchListener
	{
		/// <summary>
		/// Snapshot of AppConfig.External taken in OnCreateView; the barcode code reads this, while
		/// CheckinUpdate and ActionUpdate read AppConfig.External directly.
		/// </summary>
		private ConfigExternal configExternal;
		private OrganizationInfo organization;
		/// <summary>
		/// Set to 0 in OnCreate and passed unchanged to BarCodeForm.ShowBarCode.
		/// </summary>
		private float viewWidth;

		/// <summary>
		/// These four flags record app events that arrived while the form was hidden, so
		/// OnResumeForm can replay each one once.
		/// </summary>
		private bool isAppInitStart;
		private bool isAppInitFinish;
		private bool isUpdateAuth;
		private bool isFormVisible;
		private bool isUpdateImage;
		/// <summary>
		/// Holds only the most recent image event received while hidden; earlier ones are
		/// overwritten, and OnStopForm clears it.
		/// </summary>
		private TabHostForm.UpdateImageProgress updateImage;
		/// <summary>
		/// Time of the last profile fetch or auth redraw; OnResumeForm fetches again only when more
		/// than a minute has passed.
		/// </summary>
		private DateTime lastFormActive;

		/// <summary>
		/// True only while the camera result is written into the code fields, so their TextChanged
		/// handlers do not auto-submit a second time.
		/// </summary>
		private bool shortCodeIsCamera;
		/// <summary>
		/// Marks that the dynamic QR must be regenerated and its timer restarted on the next
		/// resume.
		/// </summary>
		private bool isBarcodeTimer;
		/// <summary>
		/// Token sources for the pending barcode and profile delays; null when no delay is pending.
		/// </summary>
		private CancellationTokenSource tBarcode;
		private CancellationTokenSource ctsUpdate;
		/// <summary>
		/// Active marketing actions shown by the list adapter; a row's list position minus
		/// HeaderViewsCount is its index here.
		/// </summary>
		private List<MarketingAction> actionList;

		private RelativeLayout vMain;
		private RelativeLayout vBusy;
		private RelativeLayout vWallet;
		private RelativeLayout vBarCode;
		private LinearLayout vNoAuth;
		private LinearLayout vAuth;
		private LinearLayout vBonus;
		private LinearLayout vCheckin;
		private Button btnLogin;
		private Button btnBonusSum;
		private Button btnCheckinOrder;
		private Button btnDownload;
		private ImageView imgLogo;
		private ImageView imgBarCode;
		private ImageView imgCode128;
		private ImageView imgQR;
		private TextView lblNoAuth;
		private TextView lblBarCode;
		private TextView lblBarcodeExpires;
		private TextView lblCheckinOrder;
		private TextView lblActionCaption;
		private TextView lblStatus;
		private TextView lblDownload;
		private ImageView pbDownload;
		private ImageView pbBusy;
		private ImageView btnBonusRefresh;
		private ImageView pbBonusRefresh;
		private EditText eCheckinCode1;
		private EditText eCheckinCode2;
		private ImageButton btnCheckinCodeClear;
		private ImageButton btnCheckinCamera;
		private ImageButton btnRefresh;
		private ListView lvMain;
		private LinearLayout vDownload;
		/// <summary>
		/// Parent activity captured in OnCreate; used as the launching context for the login, bonus
		/// info and action page forms.
		/// </summary>
		private Activity context;
		/// <summary>
		/// Debounce flag for list item taps, reset one second after each handled tap.
		/// </summary>
		private bool clickItem;

		private void SubscribeEvent()
		{
			// Unsubscribing first keeps exactly one handler per event, because OnCreateView, which
			// calls this, runs again on every AppInitFinish.
			UnSubscribeEvent();
			AppDelegate.Sender.OnAppInitStart += AppInitStartIfNeeded;
			AppDelegate.Sender.OnAppInitFinish += AppInitFinishIfNeeded;
			AppDelegate.Sender.OnChangeProfile += UpdateAuthIfNeeded;
			AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;

			// Marks the form visible immediately, so the first OnResumeForm after OnCreate returns
			// before the replay steps.
			this.isFormVisible = true;
		}

		private void UnSubscribeEvent()
		{
			AppDelegate.Sender.OnAppInitStart -= AppInitStartIfNeeded;
			AppDelegate.Sender.OnAppInitFinish -= AppInitFinishIfNeeded;
			AppDelegate.Sender.OnChangeProfile -= UpdateAuthIfNeeded;
			AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
		}

		private void AppInitStartIfNeeded()
		{
			// Events may arrive off the UI thread, so work is marshalled through RunOnUiThread;
			// the flag becomes true only when hidden and false when handled now.
			if (this.isFormVisible)
				this.RunOnUiThread(() => AppInitStart());

			this.isAppInitStart = !this.isFormVisible;
		}
		private void AppInitFinishIfNeeded()
		{
			if (this.isFormVisible)
				this.RunOnUiThread(() => AppInitFinish());

			this.isAppInitFinish = !this.isFormVisible;
		}

		private void UpdateAuthIfNeeded()
		{
			if (this.isFormVisible)
				this.RunOnUiThread(() => AuthUpdate());

			this.isUpdateAuth = !this.isFormVisible;
		}

		private void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
		{
			// Only the organization logo and small action images matter here; other kinds are
			// ignored and leave the flag untouched.
			if (kind == TabHostForm.UpdateImageProgress.KindImage.OrganizationLogo || kind == TabHostForm.UpdateImageProgress.KindImage.MarketingActionSmall)
			{
				if (this.isFormVisible)
					this.RunOnUiThread(() => UpdateImage(kind, id, fileName));
				else
					this.updateImage = new TabHostForm.UpdateImageProgress(kind, id, fileName);

				this.isUpdateImage = !this.isFormVisible;
			}
		}
		private async void OnResumeForm()
		{

			// The profile timer is restarted on every resume, even when the early return below is
			// taken.
			if (AppSettings.BonusSystem.IsActive)
				RunTimerUpdate();

			// After OnCreate the form is already visible (SubscribeEvent set it), so only a resume
			// following OnStopForm replays deferred work.
			if (this.isFormVisible)
				return;

			this.isFormVisible = true;

			if (this.isBarcodeTimer)
			{
				// The flag is cleared before regenerating, because BarCodeDynamicUpdate sets it
				// again if the form is not visible.
				this.isBarcodeTimer = false;
				_ = BarCodeDynamicUpdate();
			}

			// Each replay goes through the IfNeeded method, which now sees the form visible, runs
			// the work on the UI thread and resets its flag to false.
			if (this.isAppInitStart)
				AppInitStartIfNeeded();

			if (this.isAppInitFinish)
				AppInitFinishIfNeeded();

			if (this.isUpdateAuth)
				UpdateAuthIfNeeded();

			if (this.isUpdateImage && this.updateImage != null)
				UpdateImageIfNeeded(this.updateImage.Kind, this.updateImage.ItemId, this.updateImage.FileName);

			// Example: resumed 90 seconds after the last fetch gives 1.5 minutes, so the profile
			// is fetched; after 30 seconds it is not.
			if ((DateTime.Now - this.lastFormActive).TotalMinutes > 1)
				await GetCustomerAsync();
		}

		private void OnStopForm()
		{
			// Clearing the pending image starts a fresh hidden period; only image events received
			// from now on are replayed.
			this.isFormVisible = false;
			this.updateImage = null;

			CancelTimerUpdate();
			// The flag is set before cancelling, because CancelTimerBarcode nulls tBarcode and the
			// pending QR refresh would otherwise be lost.
			if (this.tBarcode != null)
				this.isBarcodeTimer = true;
			CancelTimerBarcode();
		}

		private void AppInitStart()
		{
			// Each view is null-checked before use; this hides the download controls and starts
			// the download spinner.
			if (this.btnDownload != null) this.btnDownload.SetHidden(true);
			if (this.lblDownload != null) this.lblDownload.SetHidden(true);
			if (this.pbDownload != null) this.pbDownload.StartProgressBar();
		}

		private void AppInitFinish()
		{
			// A finished app init rebuilds the whole screen from current settings and database
			// data.
			OnCreateView();
		}

		/// <summary>
		/// Runs once from OnCreate and again after each app init. Wallet handlers and event
		/// subscriptions are reset before anything is drawn. If the database has no organization,
		/// the method stops after the static texts are set and leaves the auth blocks as they were.
		/// </summary>
		private async void OnCreateView()
		{
			this.configExternal = AppConfig.External;

			StopRefresh();
			WalletInit();

			SubscribeEvent();

			this.btnLogin.SetText("Войти".ToUpper());

			Util.SetTextFont(AppConfig.FontSizeMedium, this.lblNoAuth);
			this.lblNoAuth.SetTextColor(AppColor.FormText);
			this.lblStatus.SetTextColor(AppColor.FormText);
			Util.SetTextFontBold(AppConfig.FontSizeSmall, this.lblStatus);

			this.lblCheckinOrder.SetText("Введите код с вашего чека");
			this.btnCheckinOrder.SetText("Открыть заказ".ToUpper());

			this.lblActionCaption.SetText("Акции");
			this.lblActionCaption.SetTextColor(AppColor.FormTextListView);

			this.organization = DatabaseHelper.GetOrganization();
			if (this.organization == null)
			{
				return;
			}

			// Both auth blocks are hidden first; AuthUpdate then shows the one that matches the
			// current login state.
			this.vAuth.SetHidden(true);
			this.vNoAuth.SetHidden(true);
			AuthUpdate();
			// The logo file name is looked up with the organization Id in both id slots and index
			// 0.
			LoadImage(DatabaseHelper.GetPhotoFileName(this.organization.Id, this.organization.Id, 0));

			this.vDownload.SetHidden(true);

			// Actions load last and fill the list adapter below the header.
			await ActionUpdate();
		}

		/// <summary>
		/// Shows either the logged-in block or the login prompt, based on BonusSystem.IsActive.
		/// When logged in, it rebuilds the wallet, check-in and barcode sections and stamps
		/// lastFormActive. When logged out, it sets the prompt text and stops any pending QR
		/// refresh.
		/// </summary>
		private void AuthUpdate()
		{
			bool auth = AppSettings.BonusSystem.IsActive;

			vNoAuth.SetVisible(!auth);
			vAuth.SetVisible(auth);

			AuthInit();

			if (auth)
			{
				UpdateWalletBalanceList();

				if (AppSettings.BonusSystem.IsActive)
					this.lastFormActive = DateTime.Now;
				CheckinUpdate();
				BarcodeUpdate();
			}
			else
			{
				Util.SetTextFont(AppConfig.FontSizeSmall, new TextView[] { this.btnLogin });
				Util.SetTextFont(AppConfig.FontSizeMedium, new TextView[] { this.lblNoAuth });

				this.lblNoAuth.SetText("Для доступа к профилю и бонусам необходима авторизация. Нажмите кнопку \"ВОЙТИ\".");

				CancelTimerBarcode();
			}

			ActionUIUpdate();
		}

		/// <summary>
		/// Hides the barcode block, then shows it again only if the card can be drawn. If no card
		/// number is stored, it asks BarCodeForm.UpdateCardNumber for one behind the busy overlay.
		/// A dynamic QR needs a QR type, CustomerCardDynamic and a non-empty encryption key; any
		/// other case draws the plain number.
		/// </summary>
		private async void BarcodeUpdate()
		{
			this.vBarCode.SetHidden(true);

			if (!this.configExternal.BarcodeCardAvailable)
				return;

			BarCodeInit();

			// Only one of the two image views is used, chosen by the configured type; both start
			// hidden, and ShowBarCode draws into the chosen one.
			this.imgBarCode = this.configExternal.BarCodeType == BarCodeTypeEnum.QR ? this.imgQR : this.imgCode128;
			this.imgCode128.SetHidden(true);
			this.imgQR.SetHidden(true);

			StopRefresh();
			string number = AppSettings.BonusSystem.UserCardNumber;
			if (UtilShared.IsNull(number))
			{
				StartRefresh();
				try
				{
					if (await BarCodeForm.UpdateCardNumber(this))
						number = AppSettings.BonusSystem.UserCardNumber;
				}
				finally
				{
					StopRefresh();
				}
			}
			// The number label is visible only when a number exists, number display is enabled and
			// barcodes are available.
			this.lblBarCode.SetVisible(UtilShared.IsNotNull(number) && this.configExternal.BarcodeCardShowNumber && this.configExternal.BarcodeCardAvailable);
			this.lblBarcodeExpires.SetHidden(true);
			this.btnRefresh.SetHidden(true);

			if (UtilShared.IsNotNull(number))
			{
				if (UtilShared.IsNotNull(number) && (this.configExternal.BarCodeType == BarCodeTypeEnum.QR && this.configExternal.CustomerCardDynamic && UtilShared.IsNotNull(this.configExternal.CustomerCardEncryptKey)))
				{
					await BarCodeDynamicUpdate();
				}
				else
				{
					this.vBarCode.SetVisible(await BarCodeForm.ShowBarCode(this.imgBarCode, this.viewWidth, number));
				}

				if (this.lblBarCode.IsVisible())
					this.lblBarCode.SetText(number);
			}

			ActionUIUpdate();
		}

		/// <summary>
		/// Builds a QR that expires CustomerCardTimeout seconds from now. The expiry goes into the
		/// payload as Unix seconds in UTC and into the label as local time. Example: a timeout of
		/// 60 at 23:59:30 gives 00:00:30; the expiry date then differs from today's date, so the
		/// date is appended to the label.
		/// </summary>
		private async Task BarCodeDynamicUpdate()
		{
			int timeout = this.configExternal.CustomerCardTimeout;
			DateTime dateExp = DateTime.Now.AddSeconds(timeout);
			var qrExpires = (int)dateExp.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
			string number = GetDynamicCardNumber(AppSettings.BonusSystem.UserCardNumber, qrExpires, this.configExternal.CustomerCardEncryptKey);

			this.vBarCode.SetVisible(await BarCodeForm.ShowBarCode(this.imgBarCode, this.viewWidth, number));

			this.lblBarcodeExpires.SetText(string.Format("{0} {1}{2}", "Действует до".ToLower(), dateExp.ToString("HH:mm:ss"), dateExp.Date > DateTime.Now.Date ? " " + dateExp.ToString("dd.MM.yyyy") : ""));

			this.lblBarcodeExpires.SetVisible(true);
			this.btnRefresh.SetVisible(true);

			// Rescheduling only while visible avoids running the timer in the background; a hidden
			// form sets a flag so OnResumeForm regenerates the QR.
			if (this.isFormVisible)
				RunTimerBarcode();
			else
				this.isBarcodeTimer = true;
		}

		/// <summary>
		/// Returns "cardNumber:cipher", where the cipher is AesCrypt.EncryptString over JSON like
		/// {"cardNumber":…,"qrExpires":…}; the card number is also kept in readable form before the
		/// colon.
		/// </summary>
		private static string GetDynamicCardNumber(string cardNumber, int qrExpires, string key)
		{
			string json = Newtonsoft.Json.JsonConvert.SerializeObject(new { cardNumber, qrExpires });
			string text = string.Format("{0}:{1}", cardNumber, AesCrypt.EncryptString(json, key));
			return text;
		}

		/// <summary>
		/// Cancels any previous delay, then waits CustomerCardTimeout seconds. Cancellation throws
		/// out of Task.Delay, and the catch returns without regenerating. When the wait completes,
		/// BarCodeDynamicUpdate reschedules this method, so the QR refreshes once per timeout while
		/// the form is visible.
		/// </summary>
		private async void RunTimerBarcode()
		{
			CancelTimerBarcode();
			using (this.tBarcode = new CancellationTokenSource())
			{
				try
				{
					await Task.Delay(TimeSpan.FromSeconds(this.configExternal.CustomerCardTimeout), this.tBarcode.Token);
				}
				catch
				{
					return;
				}
			}

			await BarCodeDynamicUpdate();
		}

		/// <summary>
		/// Any exception from Cancel or Dispose, for example when the using block has already
		/// disposed the source, is swallowed, and the field ends up null on every path.
		/// </summary>
		private void CancelTimerBarcode()
		{
			try
			{
				if (this.tBarcode != null)
					this.tBarcode.Cancel();

				if (this.tBarcode != null)
					this.tBarcode.Dispose();
			}
			catch
			{
				this.tBarcode = null;
			}
			this.tBarcode = null;
		}

		/// <summary>
		/// Scans a check-in code with the camera behind the busy overlay. Only a 9-character code
		/// with a dash at index 4 is accepted; for example, "1234-5678" fills the fields with
		/// "1234" and "5678". Writing the fields under shortCodeIsCamera blocks the auto-submit in
		/// the TextChanged handlers, so the order is submitted once, by the explicit call below.
		/// </summary>
		private async void btnCheckinCamera_Click(object sender, EventArgs e)
		{
			StartRefresh();
			try
			{
				string s = await BarCodeForm.GetCodeByCamera(this);
				if (UtilShared.IsNull(s))
					return;

				if (s.Length != 9 || s.IndexOf('-') != 4)
				{
					new PopupSimpleDialog("Заказ", "Ваш код неверный", "OK", null, null).Show(this);
					return;
				}
				this.shortCodeIsCamera = true;
				this.eCheckinCode1.SetText(s.Substring(0, 4));
				this.eCheckinCode2.SetText(s.Substring(5, 4));
				this.shortCodeIsCamera = false;
				this.btnCheckinCodeClear.SetVisible(UtilShared.IsNotNull(this.eCheckinCode1.Text) || UtilShared.IsNotNull(this.eCheckinCode2.Text), false);
				btnCheckinOrder_Click(this.btnCheckinOrder, null);
			}
			finally
			{
				StopRefresh();
			}
		}

		/// <summary>
		/// Clears focus from both fields, then sends "part1-part2", with a null field treated as
		/// empty, while the busy overlay is shown.
		/// </summary>
		private async void btnCheckinOrder_Click(object sender, EventArgs e)
		{
			this.eCheckinCode1.ClearFocus();
			this.eCheckinCode2.ClearFocus();
			StartRefresh();
			try
			{
				await BarCodeForm.CheckinOrder((this.eCheckinCode1.Text ?? string.Empty) + "-" + (this.eCheckinCode2.Text ?? string.Empty), this);
			}
			finally
			{
				StopRefresh();
			}
		}

		/// <summary>
		/// Shows the check-in block only when the external config allows it; otherwise no handlers
		/// are wired. When shown, the handlers are rewired, the camera button follows its hidden
		/// setting and both fields are cleared.
		/// </summary>
		private void CheckinUpdate()
		{
			bool checkinOrderAvailable = AppConfig.External.CheckinOrderAvailable;
			this.vCheckin.SetVisible(checkinOrderAvailable);

			if (!checkinOrderAvailable)
				return;

			CheckinInit();
			Util.SetTextFont(AppConfig.FontSizeSmall, this.btnCheckinOrder);

			this.btnCheckinCamera.SetVisible(!this.configExternal.CheckinOrderCameraHidden, false);

			// Clearing the fields raises TextChanged with length 0, which only hides the clear
			// button.
			this.eCheckinCode1.SetText(string.Empty);
			this.eCheckinCode2.SetText(string.Empty);
		}

		/// <summary>
		/// Hides the caption first. When actions are switched off, the method returns before the
		/// adapter is replaced. Otherwise it keeps only actions active at the current time; a null
		/// result from the database stays null, and ActionInit then leaves the caption hidden.
		/// </summary>
		private async Task ActionUpdate()
		{
			bool marketingActionVisible = AppConfig.External.MarketingActionVisible;

			this.lblActionCaption.SetHidden(true);

			if (!marketingActionVisible)
				return;

			this.actionList = (await DatabaseHelper.GetActionListAsync(AppSettings.Region, AppSettings.DepartmentIdActive))?.Where(x => x.IsActive(DateTime.Now)).ToList();

			ActionInit();
		}

		/// <summary>
		/// Needs organization to be set; it is called only after the null check in OnCreateView or
		/// from later image events. Without a LogoUrl nothing is loaded.
		/// </summary>
		private void LoadImage(string fileName)
		{
			if (!string.IsNullOrEmpty(this.organization.LogoUrl))
				AboutForm.LoadImage(this.imgLogo, fileName);
		}

		/// <summary>
		/// Fetches the customer profile with the small wallet spinner shown. NotAuthorization logs
		/// out locally. Success compares every stored profile field with the response and returns
		/// early when they all match, so no events are raised. Any difference saves the profile and
		/// raises the auth, profile and basket events; the profile event returns here through
		/// UpdateAuthIfNeeded to redraw. A null response or any other code changes nothing.
		/// </summary>
		private async Task GetCustomerAsync()
		{
			StopRefresh();

			this.pbBonusRefresh.SetVisible(true, true);
			this.pbBonusRefresh.StartProgressBar();
			this.btnBonusRefresh.SetHidden(false);
			GetCustomerResponse t = await ApiDeliveryWorker.Bonus.GetCustomer(string.Empty, AppSettings.BonusSystem.CustomerId, null);
			try
			{
				if (t != null)
				{
					if (t.ErrorCode == ErrorCode.NotAuthorization)
					{
						AppSettings.BonusSystem.Logout();
					}
					else if (t.ErrorCode == ErrorCode.Success)
					{
						// The wallet list is compared as serialized JSON text against the stored
						// JSON string, so it counts as unchanged only when the serializations
						// match exactly.
						if (t.Name == AppSettings.OwnerName &&
							t.Phone == AppSettings.OwnerPhoneFull &&
							t.Email == AppSettings.BonusSystem.Email &&
							t.Birthday == AppSettings.BonusSystem.Birthday &&
							t.ShouldReceivePromoActionsInfo == AppSettings.BonusSystem.ShouldReceivePromoActionsInfo &&
							t.Cards?.FirstOrDefault()?.Number == AppSettings.BonusSystem.UserCardNumber &&
							t.BonusRankName == AppSettings.BonusSystem.BonusRankName &&
							t.BonusRankPercent == AppSettings.BonusSystem.BonusRankPercent &&
							JsonConvert.SerializeObject(t.WalletBalanceList) == AppSettings.BonusSystem.WalletBalanceList)
						{
							return;
						}
						TabHostForm.SaveProfile(t);
						AppDelegate.Sender?.RaiseEventChangeAuth();
						AppDelegate.Sender?.RaiseEventChangeProfile();
						AppDelegate.Sender?.RaiseEventChangeBasket();
					}
				}
			}
			finally
			{
				this.pbBonusRefresh.StopProgressBar();
				this.pbBonusRefresh.SetHidden(true);
				this.btnBonusRefresh.SetVisible(this.vBonus.IsVisible(), true);

				this.lastFormActive = DateTime.Now;

				if (this.isFormVisible)
					RunTimerUpdate();
			}
		}

		/// <summary>
		/// Cancels any pending delay, then waits one minute. GetCustomerAsync restarts this timer
		/// from its finally block, so the profile refreshes every minute while the form is visible;
		/// cancellation returns through the catch.
		/// </summary>
		private async void RunTimerUpdate()
		{
			CancelTimerUpdate();
			using (this.ctsUpdate = new CancellationTokenSource())
			{
				try
				{
					await Task.Delay(TimeSpan.FromMinutes(1), this.ctsUpdate.Token);
				}
				catch
				{
					return;
				}
			}

			await GetCustomerAsync();
		}

		/// <summary>
		/// Same cleanup as CancelTimerBarcode: exceptions are swallowed and the field is always
		/// left null.
		/// </summary>
		private void CancelTimerUpdate()
		{
			try
			{
				if (this.ctsUpdate != null)
					this.ctsUpdate.Cancel();

				if (this.ctsUpdate != null)
					this.ctsUpdate.Dispose();
			}
			catch
			{
				this.ctsUpdate = null;
			}
			this.ctsUpdate = null;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.LoyalityForm);

			// With a light status bar colour, SDK levels above 23 set the light-status-bar flag;
			// lower levels darken the bar colour instead.
			if (Util.IsLight(AppColor.StatusBarBG))
			{
				if ((int)Build.VERSION.SdkInt > 23)
				{
					this.Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)Android.Views.SystemUiFlags.LightStatusBar;
				}
				else
				{
					Window.SetStatusBarColor(AppColor.StatusBarBG.DarkenColor());

					// Указанный выше цвет не должен быть слишком светлым, иначе значки состояния (часы, WiFi и т.д.) будут невидимы
				}
			}

			// Registers this activity as the shared context used by Util helpers.
			Util.UtilContext = this;

			this.vMain = FindViewById<RelativeLayout>(Resource.Id.vMain);
			this.lvMain = FindViewById<ListView>(Resource.Id.lvMain);

			this.vBusy = FindViewById<RelativeLayout>(Resource.Id.vBusy);
			this.pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);

			this.vDownload = FindViewById<LinearLayout>(Resource.Id.vDownload);
			this.lblDownload = FindViewById<TextView>(Resource.Id.lblDownload);
			this.btnDownload = FindViewById<Button>(Resource.Id.btnDownload);
			this.pbDownload = FindViewById<ImageView>(Resource.Id.pbDownload);

			this.pbBusy.SetColor(AppColor.FormText);
			this.pbDownload.SetColor(AppColor.FormText);

			this.context = this.Parent;

			this.viewWidth = 0;

			// The header is inflated against the list without attaching, then added as a list
			// header, so it scrolls with the actions and adds to HeaderViewsCount.
			ViewGroup headerView = (ViewGroup)this.LayoutInflater.Inflate(Resource.Layout.LoyalityFormHeader, this.lvMain, false);

			LinearLayout vScrollContent = headerView.FindViewById<LinearLayout>(Resource.Id.vScrollContent);
			this.imgLogo = headerView.FindViewById<ImageView>(Resource.Id.imgLogo);
			this.vNoAuth = headerView.FindViewById<LinearLayout>(Resource.Id.vNoAuth);
			this.lblNoAuth = headerView.FindViewById<TextView>(Resource.Id.lblNoAuth);
			this.btnLogin = headerView.FindViewById<Button>(Resource.Id.btnLogin);
			this.vAuth = headerView.FindViewById<LinearLayout>(Resource.Id.vAuth);
			this.vWallet = headerView.FindViewById<RelativeLayout>(Resource.Id.vWallet);
			this.vBonus = headerView.FindViewById<LinearLayout>(Resource.Id.vBonus);
			this.btnBonusSum = headerView.FindViewById<Button>(Resource.Id.btnBonusSum);
			this.btnBonusRefresh = headerView.FindViewById<ImageView>(Resource.Id.btnBonusRefresh);
			this.pbBonusRefresh = headerView.FindViewById<ImageView>(Resource.Id.pbBonusRefresh);
			this.lblStatus = headerView.FindViewById<TextView>(Resource.Id.lblStatus);
			this.vBarCode = headerView.FindViewById<RelativeLayout>(Resource.Id.vBarcode);
			this.lblBarCode = headerView.FindViewById<TextView>(Resource.Id.lblBarCode);
			this.lblBarcodeExpires = headerView.FindViewById<TextView>(Resource.Id.lblBarCodeExpires);
			this.btnRefresh = headerView.FindViewById<ImageButton>(Resource.Id.btnRefresh);
			this.imgCode128 = headerView.FindViewById<ImageView>(Resource.Id.imgCode128);
			this.imgQR = headerView.FindViewById<ImageView>(Resource.Id.imgQR);

			this.vCheckin = headerView.FindViewById<LinearLayout>(Resource.Id.vCheckin);
			this.lblCheckinOrder = headerView.FindViewById<TextView>(Resource.Id.lblCheckinOrder);
			this.btnCheckinCamera = headerView.FindViewById<ImageButton>(Resource.Id.btnCheckinCamera);
			this.eCheckinCode1 = headerView.FindViewById<EditText>(Resource.Id.eCheckinCode1);
			this.eCheckinCode2 = headerView.FindViewById<EditText>(Resource.Id.eCheckinCode2);
			this.btnCheckinCodeClear = headerView.FindViewById<ImageButton>(Resource.Id.btnCheckinCodeClear);
			this.btnCheckinOrder = headerView.FindViewById<Button>(Resource.Id.btnCheckinOrder);

			this.lblActionCaption = headerView.FindViewById<TextView>(Resource.Id.lblActionCaption);

			this.lvMain.AddHeaderView(headerView);

			// Tapping empty header space hides the keyboard and clears focus from whichever field
			// has it.
			vScrollContent.Click += delegate
			{
				Util.HideKeyboard(this);
				View focus = vScrollContent.FindFocus();
				if (focus.IsNotNull())
				{
					focus.ClearFocus();
				}
			};

			this.btnBonusSum.Click += delegate
			{
				Intent intent = new Intent(this.context, typeof(BonusInfoForm));
				this.context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(this.context, Resource.Animation.activity_alpha_in, Resource.Animation.activity_alpha_out).ToBundle());
			};

			// When the database is not initialized, the download button is wired to the download
			// notification but starts hidden.
			if (!AppSettings.DbIsInit)
			{
				Util.SetTextFont(AppConfig.FontSizeSmall, this.btnDownload);
				this.btnDownload.Click += delegate
				{
					TabHostForm.ShowDownloadNotification(this);
				};
				this.btnDownload.SetHidden(true);
				this.lblDownload.SetHidden(true);
			}

			// Only requests the card number again, with the busy overlay shown.
			this.btnRefresh.Click += async delegate
			{
				StartRefresh();
				try
				{
					await BarCodeForm.UpdateCardNumber(this);
				}
				finally
				{
					StopRefresh();
				}
			};

			// Registering the touch listener means clicks reach the button only through
			// PerformClick in OnTouch.
			this.btnRefresh.SetOnTouchListener(this);

			StopRefresh();
			// Builds the screen now; AppInitFinish will call OnCreateView again later.
			OnCreateView();

			self = this;
		}
		LoyalityForm self;
		/// <summary>
		/// Returns true for every touch, so the view's own click handling never runs. For image
		/// buttons, Down dims the button to half opacity, Up restores it and fires Click through
		/// PerformClick, and Cancel only restores it.
		/// </summary>
		public bool OnTouch(View v, MotionEvent e)
		{
			if (v is ImageButton)
			{
				switch (e.Action)
				{
					case MotionEventActions.Down:
						v.Alpha = 0.5f;
						break;
					case MotionEventActions.Up:
						v.Alpha = 1.0f;
						v.PerformClick();
						break;
					case MotionEventActions.Cancel:
						v.Alpha = 1.0f;
						break;
				}
			}
			return true;
		}

		private void AuthInit()
		{
			void btnLogin_Click(object sender, EventArgs e)
			{
				Intent intent = new Intent(this.context, typeof(ProfileLoginForm));
				this.context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(this.context, Resource.Animation.activity_alpha_in, Resource.Animation.activity_alpha_out).ToBundle());
			}

			// Removing before adding keeps one handler across repeated calls, since delegates for
			// the same local function on the same instance compare equal.
			this.btnLogin.Click -= btnLogin_Click;
			this.btnLogin.Click += btnLogin_Click;
		}

		/// <summary>
		/// Wires the manual refresh without duplicating the handler and hides the refresh spinner
		/// until a fetch starts.
		/// </summary>
		private void WalletInit()
		{
			this.btnBonusRefresh.Click -= btnBonusRefresh_Click;
			this.btnBonusRefresh.Click += btnBonusRefresh_Click;

			((ImageView)this.pbBonusRefresh).SetColor(AppColor.CaptionText);
			this.pbBonusRefresh.SetHidden(true);
		}

		private async void btnBonusRefresh_Click(object sender, EventArgs e)
		{
			// The pending timer is cancelled first; GetCustomerAsync restarts it when the fetch
			// ends.
			CancelTimerUpdate();
			await GetCustomerAsync();
		}

		private void BarCodeInit()
		{
			// Sets the fonts of the number and expiry labels; BarcodeUpdate later decides whether
			// the number label is shown.
			Util.SetTextFont(this.lblBarCode, this.lblBarcodeExpires);
			this.lblBarCode.SetHidden(true);
		}

		/// <summary>
		/// Rewires every check-in handler with the remove-then-add pattern, so repeated
		/// CheckinUpdate calls leave one handler each; the clear button stays hidden until a field
		/// has text.
		/// </summary>
		private void CheckinInit()
		{
			this.btnCheckinOrder.Click -= btnCheckinOrder_Click;
			this.btnCheckinOrder.Click += btnCheckinOrder_Click;
			this.eCheckinCode1.TextChanged -= eCheckinCode1_TextChanged;
			this.eCheckinCode1.TextChanged += eCheckinCode1_TextChanged;
			this.eCheckinCode2.TextChanged -= eCheckinCode2_TextChanged;
			this.eCheckinCode2.TextChanged += eCheckinCode2_TextChanged;
			this.btnCheckinCodeClear.Click -= btnCheckinCodeClear_Click;
			this.btnCheckinCodeClear.Click += btnCheckinCodeClear_Click;
			this.btnCheckinCodeClear.SetOnTouchListener(this);
			this.btnCheckinCodeClear.SetHidden(true);

			this.btnCheckinCamera.Click -= btnCheckinCamera_Click;
			this.btnCheckinCamera.Click += btnCheckinCamera_Click;
			this.btnCheckinCamera.SetOnTouchListener(this);
		}

		/// <summary>
		/// Updates the clear button, then auto-advances. When the first field reaches 4 characters,
		/// the order is submitted if the second already has 4; otherwise focus moves to the end of
		/// the second field. Example: typing the fourth digit into the first field while the second
		/// is empty moves the cursor there.
		/// </summary>
		private void eCheckinCode1_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			if (this.shortCodeIsCamera)
				return;

			this.btnCheckinCodeClear.SetVisible(UtilShared.IsNotNull(this.eCheckinCode1.Text) || UtilShared.IsNotNull(this.eCheckinCode2.Text), false);

			if (this.eCheckinCode1.Text.Length == 4)
			{
				if (this.eCheckinCode2.Text.Length == 4)
				{
					Util.HideKeyboard(this);
					btnCheckinOrder_Click(this.btnCheckinOrder, null);
				}
				else
				{
					this.eCheckinCode2.SetFocus();
					this.eCheckinCode2.SetSelection(this.eCheckinCode2.Text.Length);
				}
			}
		}
		/// <summary>
		/// Mirror of the first field's handler: a full second field submits when the first is full,
		/// and otherwise sends focus back to the first field.
		/// </summary>
		private void eCheckinCode2_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			if (this.shortCodeIsCamera)
				return;

			this.btnCheckinCodeClear.SetVisible(UtilShared.IsNotNull(this.eCheckinCode1.Text) || UtilShared.IsNotNull(this.eCheckinCode2.Text), false);

			if (this.eCheckinCode2.Text.Length == 4)
			{
				if (this.eCheckinCode1.Text.Length == 4)
				{
					Util.HideKeyboard(this);
					btnCheckinOrder_Click(this.btnCheckinOrder, null);
				}
				else
				{
					this.eCheckinCode1.SetFocus();
					this.eCheckinCode1.SetSelection(this.eCheckinCode1.Text.Length);
				}
			}
		}

		/// <summary>
		/// Empties both fields, focuses the first field and opens the keyboard for new input.
		/// </summary>
		private void btnCheckinCodeClear_Click(object sender, EventArgs e)
		{
			this.eCheckinCode1.SetText(string.Empty);
			this.eCheckinCode2.SetText(string.Empty);
			this.eCheckinCode1.SetFocus();
			this.btnCheckinCodeClear.SetHidden(false);

			Util.ShowKeyboard(this);
		}

		/// <summary>
		/// Replaces the adapter on every load; the header view stays. The caption is shown only for
		/// a non-empty list, and the item handler is rewired without duplication.
		/// </summary>
		private void ActionInit()
		{
			this.lblActionCaption.SetVisible(this.actionList != null && this.actionList.Count > 0);

			this.lvMain.Adapter = new ActionListAdapter(this, this.actionList);

			this.lvMain.ItemClick -= this.ActionOnItemClick;
			this.lvMain.ItemClick += this.ActionOnItemClick;
		}

		private void ActionUIUpdate()
		{
		}

		/// <summary>
		/// Ignores taps for one second after a handled tap; the flag is reset from a continuation
		/// of Task.Delay. Taps on the header give a negative position and are ignored. The whole
		/// serialized list and the index are passed so ActionPageForm can show the chosen action;
		/// the Parent activity starts it when there is one.
		/// </summary>
		private void ActionOnItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (this.clickItem)
				return;

			this.clickItem = true;
			try
			{
				int position = e.Position - this.lvMain.HeaderViewsCount;

				if (position < 0)
					return;

				Intent intent = new Intent(this.context, typeof(ActionPageForm));

				intent.PutExtra("paramActionList", this.actionList.Serialized());
				intent.PutExtra("paramPosition", position);

				(base.Parent ?? context).StartActivityForResult(intent, 0, ActivityOptions.MakeCustomAnimation(this.context, Resource.Animation.activity_alpha_in, Resource.Animation.activity_alpha_out).ToBundle());
			}
			finally
			{
				Task.Delay(1000).ContinueWith(t => { this.clickItem = false; });
			}
		}

		/// <summary>
		/// Shows the full busy overlay with its spinner; StopRefresh hides both again, and each
		/// caller pairs the two in a finally block.
		/// </summary>
		private void StartRefresh()
		{
			this.vBusy.SetVisible(true, true);
			this.pbBusy.StartProgressBar();
		}

		private void StopRefresh()
		{
			this.vBusy.SetHidden(true);
			this.pbBusy.StopProgressBar();
		}

		/// <summary>
		/// Sizes the bitmap from the screen, with context cast to an ImageView. QR is a square of
		/// half the screen width; for example, 1080 px gives 540×540. Code 128 uses the full width
		/// and a height of 120 dp; at density 3 that is 360 px.
		/// </summary>
		private static async Task<Bitmap> GetBarcodeAsync(object context, string text, float viewWidth)
		{
			View g = (ImageView)context;

			float scale = g.Resources.DisplayMetrics.Density;
			int w = g.Resources.DisplayMetrics.WidthPixels;

			int height;
			if (AppConfig.External.BarCodeType == BarCodeTypeEnum.QR)
			{
				w = Convert.ToInt16(w / 2.0f);
				height = w;
			}
			else
			{
				height = Convert.ToInt16(scale * 120);
			}

			return await BarcodeInitAsync(text, w, height);
		}

		/// <summary>
		/// Encodes on a background thread through Task.Run with zero margin, choosing QR or Code
		/// 128 from the configured barcode type.
		/// </summary>
		private static async Task<Bitmap> BarcodeInitAsync(string text, int width, int height)
		{
			return await Task.Run(() =>
			{
				ZXing.BarcodeFormat? format = AppConfig.External.BarCodeType == BarCodeTypeEnum.QR ? ZXing.BarcodeFormat.QR_CODE : (ZXing.BarcodeFormat?)ZXing.BarcodeFormat.CODE_128;

				return new ZXing.Mobile.BarcodeWriter
				{
					Format = format.GetValueOrDefault(),
					Options = new ZXing.Common.EncodingOptions
					{
						Width = width,
						Height = height,
						Margin = 0
					},
					Renderer = new ZXing.Mobile.BitmapRenderer()
				}.Write(text);
			});
		}

		/// <summary>
		/// Builds a scanner with the default overlay, a custom cancel label and an empty flash
		/// button label.
		/// </summary>
		private static MobileBarcodeScanner GetZXingScanner(object context)
		{
			return new MobileBarcodeScanner
			{
				UseCustomOverlay = false,

				CancelButtonText = "Отмена",

				FlashButtonText = string.Empty
			};
		}

		/// <summary>
		/// Returns false whenever camera permission is denied. It either shows a dialog with the
		/// usage text or asks for the permission with request code 1, so the caller has to try
		/// again after the grant. When permission is granted, the scanner is initialized with the
		/// application and true is returned.
		/// </summary>
		private static async Task<bool> CheckCameraPermission(object context)
		{
			Activity g = (Activity)context;

			if (ContextCompat.CheckSelfPermission(g, Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Denied)
			{
				if (!ActivityCompat.ShouldShowRequestPermissionRationale(g, Android.Manifest.Permission.Camera))
				{
					new PopupSimpleDialog("Открыть заказ", AppConfig.NsCameraUsageDescription, "OK", null, null).Show(g);
				}
				else
				{
					ActivityCompat.RequestPermissions(g, new[] { Android.Manifest.Permission.Camera }, 1);
				}
				return false;
			}

			MobileBarcodeScanner.Initialize(g.Application);

			return true;
		}

		/// <summary>
		/// Reloads the logo, or the thumbnail of one action row. The row's child view index is its
		/// list index minus FirstVisiblePosition plus HeaderViewsCount; for example, index 5 with
		/// first visible position 3 and one header gives child 3. A row that is off screen has no
		/// child view, and the method returns.
		/// </summary>
		private void UpdateImage(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
		{
			if (kind == TabHostForm.UpdateImageProgress.KindImage.OrganizationLogo)
				LoadImage(fileName);

			if (kind == TabHostForm.UpdateImageProgress.KindImage.MarketingActionSmall)
				if (this.actionList != null && this.actionList.Count > 0)
				{
					int index = this.actionList.FindIndex(x => x.Id == id);
					if (index >= 0)
					{
						View v = this.lvMain.GetChildAt(index - this.lvMain.FirstVisiblePosition + this.lvMain.HeaderViewsCount);
						if (v == null)
							return;

						int w = -1;
						int h = -1;

						var img = v.FindViewById<ImageView>(Resource.Id.imgAction);

						ProductListAdapter.LoadImage(img, fileName, w, h);
					}
				}
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Resume and pause map onto OnResumeForm and OnStopForm, which start and stop the
			// timers and the deferred-event handling.
			OnResumeForm();
		}

		protected override void OnPause()
		{
			base.OnPause();

			OnStopForm();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Unsubscribing from the shared sender stops events from reaching this destroyed
			// activity.
			UnSubscribeEvent();
		}

		/// <summary>
		/// Leaves the screen with a fade-out transition.
		/// </summary>
		public override void OnBackPressed()
		{
			base.OnBackPressed();
			self = null;
			OverridePendingTransition(0, Resource.Animation.activity_fade_out);
		}

		/// <summary>
		/// Rebuilds the wallet strip from the stored JSON; a parse failure counts as no wallets and
		/// hides the strip. At most three entries with a non-negative sum are shown, and negative
		/// ones are skipped without counting. A divider goes before every entry but the first.
		/// Sizes are in dp; at density 2 a divider is 2×60 px with 10 px margins.
		/// </summary>
		private void UpdateWalletBalanceList()
		{
			this.vBonus.RemoveAllViews();

			List<WalletCodeInfo> walletBalanceList;
			try
			{
				walletBalanceList = JsonConvert.DeserializeObject<List<WalletCodeInfo>>(AppSettings.BonusSystem.WalletBalanceList);
			}
			catch
			{
				walletBalanceList = null;
			}

			bool is_bonusWalletCodeAvailable = AppSettings.BonusSystem.IsBonusWalletAvailable;

			this.vBonus.SetVisible(is_bonusWalletCodeAvailable && walletBalanceList != null && walletBalanceList.Any(), true);

			if (this.vBonus.IsVisible())
			{
				int index = 0;

				float scale = this.Resources.DisplayMetrics.Density;
				int wDevider = (int)(1 * scale);
				int hDevider = (int)(30 * scale);
				int margin = (int)(5 * scale);
				int topName = (int)(-2 * scale);
				int wName = (int)(180 * scale);

				foreach (WalletCodeInfo item in walletBalanceList)
				{
					if (item.Sum < 0)
						continue;

					if (index == 3)
						break;

					index++;

					if (this.vBonus.ChildCount > 0)
					{
						var vDevider = new TextView(this)
						{
							Alpha = 0.5f
						};
						vDevider.SetBackgroundColor(AppColor.CaptionText);
						var prmDevider = new LinearLayout.LayoutParams(wDevider, hDevider);
						prmDevider.SetMargins(margin, 0, margin, 0);
						prmDevider.Gravity = GravityFlags.CenterVertical;
						vDevider.LayoutParameters = prmDevider;
						vDevider.RequestLayout();
						this.vBonus.AddView(vDevider);
					}

					var vSum = new LinearLayout(this)
					{
						Orientation = Orientation.Vertical,
					};
					LinearLayout.LayoutParams prmSum = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
					prmSum.SetMargins(margin, 0, margin, 0);
					prmSum.Gravity = GravityFlags.CenterHorizontal;
					vSum.LayoutParameters = prmSum;
					vSum.RequestLayout();
					this.vBonus.AddView(vSum);

					var lblSum = new TextView(this)
					{
						Gravity = GravityFlags.CenterHorizontal
					};
					lblSum.SetLines(1);

					// Program type 2 shows a whole-number count with a unit suffix; all other
					// types show a currency amount.
					if (item.ProgramType == 2)
						lblSum.SetText(string.Format("{0} {1}", item.Sum.ToString("0"), "шт"));
					else
						lblSum.SetText(item.Sum.ToCurrencyStr(false));

					lblSum.SetIdentity(item.Code);
					prmSum = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
					{
						Gravity = GravityFlags.CenterHorizontal
					};
					lblSum.LayoutParameters = prmSum;
					lblSum.RequestLayout();
					vSum.AddView(lblSum);

					Util.SetTextFontBold(AppConfig.FontSizeMedium, lblSum);

					// Wraps the name at spaces once the running length exceeds 5. Example: "Bonus
					// points for coffee": "Bonus" gives 5 and a space (6); "points" gives 12, so a
					// line break is added and the count resets; "for" gives 3 and a space. The
					// result is "Bonus points\nfor coffee".
					string name = item.Name;

					var words = name?.Split(' ');
					if (name.IsNotNull() && words.Any())
					{
						name = string.Empty;

						int length = 0;
						int maxLength = 5;
						for (int i = 0; i < words.Length; i++)
						{
							name += words[i];
							if (i < words.Length - 1)
							{
								length += words[i].Length;
								if (length > maxLength)
								{
									name += "\n";
									length = 0;
								}
								else
								{
									name += " ";
									length++;
								}
							}
						}
					}

					var lblName = new TextView(this)
					{
						Text = name,
						Gravity = GravityFlags.CenterHorizontal
					};
					lblName.SetMaxLines(2);
					lblName.SetMaxWidth(wName);
					prmSum = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
					prmSum.SetMargins(0, topName, 0, 0);
					prmSum.Gravity = GravityFlags.CenterHorizontal;
					lblName.LayoutParameters = prmSum;
					lblName.RequestLayout();

					Util.SetTextFont(AppConfig.FontSizeListItemMod, lblName);
					Util.SetTextColor(AppColor.FormText, lblName);
					Util.SetTextColor(AppColor.Price, lblSum);

					vSum.AddView(lblName);
				}
			}

			// The bonus buttons follow the strip's visibility. The rank label is shown
			// upper-cased, with its line breaks replaced by ", ", and the wallet block is visible
			// when either part is shown.
			this.btnBonusSum.SetVisible(this.vBonus.IsVisible(), true);
			this.btnBonusRefresh.SetVisible(this.vBonus.IsVisible(), true);
			this.lblStatus.SetVisible(is_bonusWalletCodeAvailable && UtilShared.IsNotNull(AppSettings.BonusSystem.BonusRankName), true);
			this.lblStatus.SetText(AppSettings.BonusSystem.BonusRankName?.Replace("\n", ", ")?.ToUpper() ?? string.Empty);

			this.vWallet.SetVisible(this.vBonus.IsVisible() || this.lblStatus.IsVisible(), true);
		}
	}
}
