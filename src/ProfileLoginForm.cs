/*
 * Collects a ten-character phone number, starts login by call or SMS, and then hands the number to
 * ProfileLoginConfirmForm. The external configuration decides which methods are offered:
 * InitAuthorizationType picks the default, and isCall records the choice. Next runs AuthSendSms,
 * which validates the number, enforces a request limit kept encrypted in shared storage and asks
 * the server for activation. On Ok the confirm form opens, given a number to call when the server
 * returns one. The have-code link opens the confirm form without a server request, and an Ok
 * result from that form closes this screen with Ok.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DeliveryMobile;
using static Android.App.ActionBar;
using static Android.Widget.TabHost;
using Newtonsoft.Json;

namespace DeliveryMobile
{
	[Activity(Label = "Авторизация", ScreenOrientation = ScreenOrientation.Portrait)]
	public class ProfileLoginForm : Activity
	{
		//элементы формы
		private RelativeLayout vBusy;
		private ImageView pbBusy;
		private LinearLayout vAuthorizationType;
		private EditText ePhone;
		private ToggleButton btnCall;
		private ToggleButton btnSms;
		private TextView btnHaveCode;

		//requestCode
		private const int REQUESTCODE_PROFILE_LOGIN_CONFIRM = 1;

		//данные формы
		private bool   isCloseable;
		private CancellationTokenSource timerCloseApp = null;

		private ConfigExternal configExternal; //Конфигурация авторизации из API

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.ProfileLoginForm);
			Util.UtilContext = this;
			// Read once here for InitAuthorizationType and the agreement labels, while
			// ShowAgreementActivity reads AppConfig.External again when tapped.
			configExternal = AppConfig.External;

			vBusy = FindViewById<RelativeLayout>(Resource.Id.vBusy);
			pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);
			vAuthorizationType = FindViewById<LinearLayout>(Resource.Id.vAuthorizationType);
			ePhone = FindViewById<EditText>(Resource.Id.ePhone);
			btnCall = FindViewById<ToggleButton>(Resource.Id.btnCall);
			btnSms = FindViewById<ToggleButton>(Resource.Id.btnSms);
			btnHaveCode = FindViewById<TextView>(Resource.Id.btnHaveCode);
			var btnBack = FindViewById<Button>(Resource.Id.btnLoginBack);
			var lblPhoneCaption = FindViewById<TextView>(Resource.Id.lblPhoneCaption);
			var lblPhonePrefix = FindViewById<TextView>(Resource.Id.lblPhonePrefix);
			var btnNext = FindViewById<Button>(Resource.Id.btnNext);
			var lblAgreementCaption = FindViewById<TextView>(Resource.Id.lblAgreementCaption);
			var lblAgreement = FindViewById<TextView>(Resource.Id.lblAgreement);

			Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
			Util.SetTextFont(lblPhoneCaption, lblPhonePrefix, ePhone, btnCall, btnSms, btnHaveCode, btnNext, lblAgreementCaption, lblAgreement);

			btnBack.Text = UtilShared.ToUpper(AppLocalization.ProfileLoginForm.btnBack, AppConfig.CaptionTextUpper);
			lblPhonePrefix.Text = AppLocalization.Common.PhonePrefix;
			ePhone.Hint = AppLocalization.Common.PhoneExample;
			btnCall.TextOn = btnCall.TextOff = AppLocalization.ProfileLoginForm.btnAuthorizationCall;
			btnSms.TextOn = btnSms.TextOff = AppLocalization.ProfileLoginForm.btnAuthorizationSms;
			btnHaveCode.Text = AppLocalization.ProfileLoginForm.btnHaveCode;
			btnNext.Text = AppLocalization.ProfileLoginForm.btnNext.ToUpper();
			lblAgreementCaption.Text = AppLocalization.ProfileLoginForm.lblAgreementCaption;
			lblAgreement.Text = AppLocalization.ProfileLoginForm.lblAgreement;
			// The agreement is offered only when the config has its address.
			lblAgreementCaption.SetVisible(UtilShared.IsNotNull(configExternal.PlatiusAgreementUrl));
			lblAgreement.SetVisible(lblAgreementCaption.IsVisible());

			btnBack.Click += (s, e) => OnBackPressed();
			btnCall.Click += btnCall_Click;
			btnSms.Click += btnSms_Click;
			// Opens the confirm form directly, with no server request and no number to call, so it
			// opens in code-entry mode.
			btnHaveCode.Click += (s, e) => ShowLoginConfirmActivity(null);
			// AuthSendSms sends the request in whichever mode isCall holds.
			btnNext.Click += (s, e) => AuthSendSms(ePhone.Text);
			lblAgreement.Click += ShowAgreementActivity;

			HideBusy();
			InitAuthorizationType();
			// The caption depends on whether the switcher is shown, so it must be set after
			// InitAuthorizationType.
			lblPhoneCaption.Text = vAuthorizationType.IsVisible() ? AppLocalization.ProfileLoginForm.lblPhoneCaptionSwitch : AppLocalization.ProfileLoginForm.lblPhoneCaption;
		}


		/// <summary>
		/// Selecting one method deselects the other with false, which does not call back; a hidden
		/// button ignores the call entirely.
		/// </summary>
		private void btnCallSelected(bool isSelected = true)
		{
			if (!btnCall.IsVisible()) return;
			btnCall.Checked = isSelected;
			Util.SetTextFont(isSelected, btnCall);
			if (isSelected) btnSmsSelected(false);
			// The have-code link applies only to SMS, so choosing call hides it.
			if (isSelected) btnHaveCode.SetHidden();
		}
		private void btnSmsSelected(bool isSelected = true)
		{
			if (!btnSms.IsVisible()) return;
			btnSms.Checked = isSelected;
			Util.SetTextFont(isSelected, btnSms);
			if (isSelected) btnCallSelected(false);
			// Shows the have-code link exactly when SMS is selected.
			btnHaveCode.SetVisible(isSelected);
		}

		private void ShowAgreementActivity(object sender, EventArgs e)
		{
			//Открытие пользовательского соглашения для Platius
			if (AppConfig.External.PlatiusAgreementUrl!=null && AppConfig.External.PlatiusAgreementUrl!="")
			{ 
				// A failed parse or a missing handler for the link ends in a toast instead of an
				// unhandled exception.
				try
				{
					var uri     = Android.Net.Uri.Parse(AppConfig.External.PlatiusAgreementUrl);
					var intent  = new Intent(Intent.ActionView, uri);
					StartActivity(intent);
				}
				catch { Util.ToastShow("Не удается открыть ссылку", ToastLength.Short, this); }
			}
		}

		private void ShowLoginConfirmActivity(string phoneWaitCall)
		{
			//Проверяет и запускает форму проверки кода ав-ии
			if (!CheckForm(ePhone.Text)) return;
			//Отправляет данные в ProfileLoginConfirmForm
			var afterIntent = new Intent(this, typeof(ProfileLoginConfirmForm));
			// Passes the phone as typed; the confirm form adds the +7 prefix itself.
			afterIntent.PutExtra("userPhone", ePhone.Text);
			// Added only when present, because the confirm form enters call mode whenever this
			// extra is non-empty.
			if (UtilShared.IsNotNull(phoneWaitCall))
				afterIntent.PutExtra("paramPhoneWaitCall", phoneWaitCall);

			StartActivityForResult(afterIntent, REQUESTCODE_PROFILE_LOGIN_CONFIRM);
			OverridePendingTransition(Resource.Animation.slide_up, Resource.Animation.slide_up_with_alpha);
		}
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// A cancelled confirmation leaves this screen open so the user can try again.
			if (requestCode == REQUESTCODE_PROFILE_LOGIN_CONFIRM && resultCode == Result.Ok)
			{
				SetResult(Result.Ok);
				Finish();
			}
		}
		

		//Обработчик нажатия клавиши Back
		private bool CheckRequiredForm()
		{
			return false;
		}
		private async void RunTimerCloaseApp()
		{
			if (timerCloseApp == null)
				timerCloseApp = new CancellationTokenSource();

			// Clears the pending-exit flag after 3 seconds; cancellation skips the reset.
			try { await Task.Delay(3000, timerCloseApp.Token); } catch { return;}
			isCloseable = false;
		}
		public override void OnBackPressed()
		{
			if (!CheckRequiredForm())
			{
				base.OnBackPressed();
				OverridePendingTransition(0, Resource.Animation.slide_out_down);
				return;
			}
			else
			{
				if (!isCloseable)
				{
					isCloseable = true;
					Util.ToastShow("Нажмите ещё раз для выхода", ToastLength.Short, this);
					RunTimerCloaseApp();
					return;
				}
			}
			SetResult(Result.Canceled);
			base.OnBackPressed();
			OverridePendingTransition(0, Resource.Animation.slide_out_down);
		}


		//Busy
		private void ShowBusy()
		{
			vBusy.SetVisible();
			pbBusy.StartProgressBar();
		}
		private void HideBusy()
		{
			vBusy.SetHidden();
			pbBusy.StopProgressBar();
		}

		private void CloseForm()
		{
			Finish();
			OverridePendingTransition(0, Resource.Animation.slide_out_down);
		}

		private bool CheckForm(string phone)
		{
			// Only the length is checked, and it must be exactly 10 characters; there is no digit
			// check, and the parsed "10" is simply 10.
			if (string.IsNullOrEmpty(phone) || phone.Length < Convert.ToInt16("10") || phone.Length > Convert.ToInt16("10"))
			{
				Util.ToastShow("Неверный формат телефонного номера", ToastLength.Short, this);
				ePhone.SetFocus();
				return false;
			}
			return true;
		}

		private async void AuthSendSms(string phone)
		{
			Util.HideKeyboard(this);
			if (!CheckForm(phone)) return;

			// The limit is checked, and an allowed attempt recorded, before the online check, so
			// attempts made while offline still count.
			if (!CheckActivationAllow())
			{
				Util.ToastShow(UtilShared.ToFormat("Превышено количество запросов. Попробуйте повторить через {0} минут", 5), ToastLength.Short, this);
				return;
			}

			ShowBusy();
			try
			{
				// Inside try, so finally hides the overlay that ShowBusy just showed.
				if (!Util.IsOnline(this)) { Util.ToastShow("Отсутствует подключение", ToastLength.Short, this); return; }
				// isCall selects call or SMS activation; the number is sent with +7 prepended.
				var response = await ApiDeliveryWorker.Bonus.Activation("+7" + phone, isCall);
				if (response !=null && response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.Ok)
				{
					// A non-empty PhoneWaitCall is forwarded and puts the confirm form into call
					// mode; otherwise it opens for code entry.
					ShowLoginConfirmActivity(response.PhoneWaitCall);
				}
				else if (response != null && UtilShared.IsNotNull(response.DisplayMessage))
					Util.ToastShow(response.DisplayMessage, ToastLength.Short, this);
				else
					Util.ToastShow("Произошла ошибка на сервере", ToastLength.Short, this);
			}
			finally
			{
				HideBusy();
			}
		}

		#region [AuthorizationType: Call and Sms]
		private void InitAuthorizationType()
		{
			// The switcher appears only when both methods are enabled. Call wins whenever it is
			// available, SMS is chosen when it is the only one, and with neither nothing is
			// selected and isCall stays false.
			vAuthorizationType.SetVisible(configExternal.AuthorizationTypeSms && configExternal.AuthorizationTypeCall);
			if (vAuthorizationType.IsVisible() || configExternal.AuthorizationTypeCall)
				btnCall_Click(null, null);
			else if (configExternal.AuthorizationTypeSms)
				btnSms_Click(null, null);
		}
		/// <summary>
		/// True requests a call activation, false an SMS one; only the two click handlers set it.
		/// </summary>
		private bool isCall;
		private void btnCall_Click(object sender, EventArgs e)
		{
			isCall = true;
			btnCallSelected();
			btnSmsSelected(false);
		}

		private void btnSms_Click(object sender, EventArgs e)
		{
			isCall = false;
			btnSmsSelected();
			btnCallSelected(false);
		}
		#endregion

		
		#region [Restriction Activation Allow]
		/// <summary>
		/// Records one timestamp per activation request and allows at most 5 within 60 seconds. The
		/// 5th allowed request leaves 5 entries, so the next one is refused. On first refusal the list is
		/// replaced by 5 entries dated 4 minutes ahead. They only expire once now passes stamp+60s,
		/// about 5 minutes later, which matches the "5 minutes" toast.
		/// </summary>
		private bool CheckActivationAllow()
		{
			//сохранятет информацию о попытках ввода телефонного номера
			//при превышению Х попыток в течении Y минут, происходит ожидание Z минут

			DateTime dt = DateTime.Now;
			// A missing or unreadable stored list starts as a fresh, empty one.
			List<DateTime> list = GetActivationList() ?? new List<DateTime>();
			try
			{
				//Удаляет устаревшие
				for (int i = list.Count - 1; i >= 0; i--)
				{
					// Walks backward so RemoveAt does not shift entries not yet visited; an entry
					// counts for 60 seconds after its stamp.
					if (list[i].AddSeconds(60d) < dt)
						list.RemoveAt(i);
				}
				//Проверка количества
				if (list.Count >= 5)
				{
					// Five identical stamps mark a penalty already in place, so refused attempts
					// return without extending it.
					if (list.TrueForAll(x => x == list[0])) return false;
					list.Clear();
					list.Add(dt.AddSeconds(4 * 60));
					list.Add(dt.AddSeconds(4 * 60));
					list.Add(dt.AddSeconds(4 * 60));
					list.Add(dt.AddSeconds(4 * 60));
					list.Add(dt.AddSeconds(4 * 60));
					return false;
				}
				// Only allowed requests are recorded.
				list.Add(dt);
			}
			finally
			{
				// Persists the list on every path, including both refusals.
				SetActivationList(list);
			}
			return true;
		}

		private List<DateTime> GetActivationList()
		{
			//читает с локального хранилища
			var val = Util.GetSharedString("al", null);
			// Empty storage, failed decryption or bad JSON all return null, which
			// CheckActivationAllow treats as no history.
			if (UtilShared.IsNull(val)) return null;
			val = AesCrypt.DecryptString(val, UtilShared.ReverseString("ACTIVATION_LIST_KEY_PLACEHOLDER"));
			if (UtilShared.IsNull(val)) return null;
			try { return JsonConvert.DeserializeObject<List<DateTime>>(val); } catch { return null; }
		}
		/// <summary>
		/// Must use the same key derivation as GetActivationList; if the two differ, stored history
		/// cannot be read and the limit starts over.
		/// </summary>
		private void SetActivationList(List<DateTime> list)
		{
			//записывает в локальное хранилище
			Util.SetSharedValue("al", AesCrypt.EncryptString(JsonConvert.SerializeObject(list), UtilShared.ReverseString("ACTIVATION_LIST_KEY_PLACEHOLDER")));
		}

		#endregion


	}
}
