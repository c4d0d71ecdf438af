/*
 * Confirms a phone login, either by a code the user types or by a call the user places to a number
 * the server supplied. OnCreate picks the mode by whether the intent carries a number to call.
 * Code entry goes through CheckCode. The call path opens the dialer, and CheckCallAuthorization
 * then polls the server about once a second. Success cancels the timeout and polling sources
 * through CancelSourceTimeout and opens ProfileForm, whose result is passed back to the caller;
 * failure, the 10-minute timeout or a toolbar tap ends the screen with Canceled.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Opengl;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DeliveryMobile
{
	[Activity(Label = "Авторизация", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class ProfileLoginConfirmForm : Activity
	{
		/// <summary>
		/// Cancels the 10-minute auto-close started by FinishInTimeout; it is set to null once
		/// cancelled, so a later FinishInTimeout would create a new one.
		/// </summary>
		private CancellationTokenSource sourceTimeout;
		/// <summary>
		/// The phone as entered on the login screen, without the country code; every server call
		/// here prefixes it with +7.
		/// </summary>
		private string userPhone;

		private bool isCall;
		/// <summary>
		/// The number the user must call; a missing extra becomes an empty string, and the form
		/// then runs in SMS-code mode.
		/// </summary>
		private string phoneWaitCall;

		//элементы формы
		private RelativeLayout vBusy;
		private ImageView pbBusy;
		private EditText eCode;
		private TextView lblConfirmCaption;
		private ImageView pbWaitCall;
		private Button btnCancelCall;

		/// <summary>
		/// The dialer is started with 1 and ProfileForm with 2; only 2 is acted on in
		/// OnActivityResult.
		/// </summary>
		const int REQUESTCODE_ACTIONCALL = 1;

		//Проверка и подтверждение кода
		private async void CheckCode(string phone, string code)
		{
			Util.HideKeyboard(this);
			// Returns before ShowBusy, so the busy overlay is not shown at all when offline.
			if (!Util.IsOnline(this)) { Util.ToastShow("Отсутствует подключение", ToastLength.Short, this); return; }
			ShowBusy();
			try
			{
				// A null or Error response returns from inside try: finally still hides the
				// overlay, but ShowProfileForm below is reached only when the response is non-null
				// and not Error.
				var response = await ApiDeliveryWorker.Bonus.CheckCode("+7" + phone, code, default(CancellationToken));
				if (response == null) { eCode.SetFocus(); Util.ToastShow("Произошла ошибка на сервере", ToastLength.Short, this); return; }
				if (response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.Error) 
				{ 
					eCode.SetFocus(); 
					Util.ToastShow(UtilShared.IsNotNull(response .ErrorMessage)? response.ErrorMessage : "Произошла ошибка на сервере", ToastLength.Short, this);
					return; 
				}

				//Завершение принудительного подтверждения
				CancelSourceTimeout();
			}
			finally
			{
				HideBusy();
			}
			ShowProfileForm();
		}

		private void WaitPhoneCallback(string phone)
		{
			// Switches the button's identity to CancelCall, so the single click handler set in
			// OnCreate now closes the form instead of dialing again.
			btnCancelCall.SetIdentity(((int)ConfirmMessageType.CancelCall).ToString());
			pbWaitCall.SetVisible();
			pbWaitCall.StartProgressBar();
			btnCancelCall.SetText("Отмена".ToUpper());
			lblConfirmCaption.SetText(UtilShared.ToFormat("Ожидание бесплатного подтверждающего звонка на номер {0}", phone));
			CheckCallAuthorization();
		}

		private void CancelCheckAuthorizationCall()
		{
			
		}

		private CancellationTokenSource ctsCheckCallAuthorization;
		private async void CheckCallAuthorization()
		{
			// A new source for each call; CancelSourceTimeout cancels it, which ends the polling
			// loop below.
			ctsCheckCallAuthorization = new CancellationTokenSource();
			var token = ctsCheckCallAuthorization.Token;
			var checkCodeResponse = await Task.Run(async () =>
			{ 
				// Seeded as a waiting, not-authorized response so the loop condition holds before
				// the first request; lastDT at MinValue makes the first pass send at once.
				ApiDeliveryWorker.Bonus.CheckCodeResponse response = new ApiDeliveryWorker.Bonus.CheckCodeResponse() { IsWaitCall = true, ErrorCode = ApiDeliveryWorker.Bonus.ErrorCode.NotAuthorization};
				DateTime lastDT = DateTime.MinValue;
				do
				{
					// The loop keeps cycling and sends a request only once at least one second has
					// passed since the previous one.
					if ((DateTime.Now - lastDT).TotalSeconds>=1)
					{
						lastDT = DateTime.Now;
						// Any exception becomes null, which ends the loop; the loop also ends once
						// the server stops reporting a wait or returns Ok.
						try { response = await ApiDeliveryWorker.Bonus.CheckCode("+7" + userPhone, null, token); } catch { response = null; };
					}
				}
				while (!token.IsCancellationRequested && response != null && (response.IsWaitCall && response.ErrorCode != ApiDeliveryWorker.Bonus.ErrorCode.Ok));
				return response;
			});

			// Succeeds only on Ok with the wait flag cleared; cancellation, a null response or any
			// other end state closes the form as Canceled. For example, IsWaitCall false with
			// ErrorCode Error ends the loop and takes the else branch.
			if (checkCodeResponse != null && checkCodeResponse.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.Ok && !checkCodeResponse.IsWaitCall)
			{
				CancelSourceTimeout();
				ShowProfileForm();
			}
			else
				CloseForm(true);
		}


		private async void FinishInTimeout()
		{
			// Reuses an existing source; after CancelSourceTimeout nulls it, a new call starts a
			// fresh one.
			if (sourceTimeout == null)
				sourceTimeout = new CancellationTokenSource();

			// Cancellation makes the delay throw, and the catch returns so the form is not closed.
			try { await Task.Delay(600000, sourceTimeout.Token); } catch { return; } //Ждет ответа 10 мунут = 600000 ms
			CloseForm(true);
		}

		private void CancelSourceTimeout()
		{
			// Each source is cancelled, disposed and nulled inside its own try, so a failure on
			// the first does not stop the polling source from being cancelled.
			try { sourceTimeout?.Cancel(); sourceTimeout?.Dispose(); sourceTimeout = null; } catch { sourceTimeout = null; }
			try
			{
				ctsCheckCallAuthorization?.Cancel(); ctsCheckCallAuthorization?.Dispose(); ctsCheckCallAuthorization = null; ;
			}
			catch { ctsCheckCallAuthorization = null;}
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// A missing extra becomes an empty string.
			userPhone = Intent.GetStringExtra("userPhone") ?? string.Empty;
			
			//создание формы
			SetContentView(Resource.Layout.ProfileLoginConfirmForm);

			//статусная строка
			if (Util.IsLight(AppColor.StatusBarBG))
			{ 
				// Above API 23 the light-status-bar flag gives dark icons on the light bar;
				// otherwise the bar colour is darkened instead.
				if ((int)Android.OS.Build.VERSION.SdkInt > 23)
					Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LightStatusBar);
				else 
					Window.SetStatusBarColor(Util.DarkenColor(AppColor.StatusBarBG));
			}
			Util.UtilContext = this;

			//формирование экрана
			var lableToolbar		= FindViewById<Button>(Resource.Id.lableToolbar);
			lblConfirmCaption		= FindViewById<TextView>(Resource.Id.lblConfirmCaption);
			var lblCodeMessage		= FindViewById<TextView>(Resource.Id.lblCodeMessage);
			var vCode				= FindViewById<RelativeLayout>(Resource.Id.vCode);
			eCode					= FindViewById<EditText>(Resource.Id.eCode);
			var btnNext				= FindViewById<Button>(Resource.Id.btnNext);

			vBusy					= FindViewById<RelativeLayout>(Resource.Id.vBusy);
			pbBusy					= FindViewById<ImageView>(Resource.Id.pbBusy);
			btnCancelCall			= FindViewById<Button>(Resource.Id.btnCancelCall);
			pbWaitCall				= FindViewById<ImageView>(Resource.Id.pbWaitCall);

			var vToolbar			= FindViewById<RelativeLayout>(Resource.Id.vToolbar);

			Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, lableToolbar);
			Util.SetTextFont(lblConfirmCaption, eCode, btnNext, lblCodeMessage);
			pbWaitCall.SetColor(AppColor.FormText);

			phoneWaitCall = Intent.GetStringExtra("paramPhoneWaitCall") ?? string.Empty;
			// Call mode whenever the login screen passed a number to call.
			isCall = UtilShared.IsNotNull(phoneWaitCall);

			//bgFonImage
			if (AppConfig.CaptionImageBG)
				FindViewById<ImageView>(Resource.Id.svgBackground).Visibility = ViewStates.Visible;

			lableToolbar.SetText(UtilShared.ToUpper("Подтверждение", AppConfig.CaptionTextUpper));

			btnNext.SetText("Далее".ToUpper());

			lblCodeMessage.SetText("Для завершения авторизации, введите код из SMS и нажмите \"ДАЛЕЕ\"");

			btnCancelCall.SetText("Отмена".ToUpper());

			//События для формы
			vToolbar.Click += (sender, e) => { Util.HideKeyboard(this); vCode.FindFocus()?.ClearFocus(); };
			lableToolbar.Click += (sender, e) => { CloseForm(true); };

			//Подтверждение по СМС/ЗВ
			pbWaitCall.StopProgressBar();
			if (!isCall)
			{ 
				btnCancelCall.SetHidden();
				vCode.SetVisible();
				lblCodeMessage.SetVisible();
				btnNext.SetVisible();
				lblConfirmCaption.SetText("Для завершения авторизации, введите код из SMS и нажмите \"ДАЛЕЕ\"");
				eCode.TextChanged += (sender, e) =>
				{
					var edit = sender as EditText;
					// Four characters complete the code: the keyboard is hidden and Next is
					// clicked, which runs CheckCode.
					if (edit.Text.Length == 4) //Когда все 
					{
						Util.HideKeyboard(this);
						btnNext.PerformClick();
					}
				};
				eCode.RequestFocus();
			}
			else
			{
				vCode.SetHidden();
				lblCodeMessage.SetHidden();
				btnNext.SetHidden();
				btnCancelCall.SetVisible();
				lblConfirmCaption.SetText(string.Format("Для завершения авторизации, необходимо осуществить бесплатный подтверждающий звонок на номер {0}. Нажмите \"ПОЗВОНИТЬ\"", phoneWaitCall));
				btnCancelCall.SetText("Позвонить".ToUpper());
				// The identity records the button's current role; WaitPhoneCallback changes it to
				// CancelCall after dialing.
				btnCancelCall.SetIdentity(((int)ConfirmMessageType.Call).ToString());
				btnCancelCall.Click += (sender, e) =>
				{
					if (btnCancelCall.GetIdentity() == ((int)ConfirmMessageType.Call).ToString())
						ShowPhoneDialer();
					else 
						CloseForm(true);
				};
			}


			btnNext.Click += (sender, e) => { CheckCode(userPhone, eCode.Text); };


			// The 10-minute auto-close runs in both modes and stops only through
			// CancelSourceTimeout, on success, CloseForm or OnDestroy.
			FinishInTimeout();
			vBusy.SetHidden();
		}

		
		private void ShowPhoneDialer()
		{
			//Номера для звонка автоматически набираться не будут
			var phone = phoneWaitCall?.Trim();
			if (UtilShared.IsNotNull(phone))
			{
				string digitsPhone = string.Empty;
				Intent intentDailer = null;
				try
				{
					// Keeps a leading '+' and the digits only; for example "+1 (23) 4-5" becomes
					// "+12345".
					for (int i = 0; i < phone.Length; i++)
					{
						if (i == 0 && phone[i] == '+') digitsPhone += phone[i];
						else if (phone[i] >= '0' && phone[i] <= '9') digitsPhone += phone[i];
					}
					var uri = Android.Net.Uri.Parse("tel:" + digitsPhone);
					intentDailer = new Intent(Intent.ActionView, uri);
				}
				catch { Util.ToastShow("Не удается вызвать номер", ToastLength.Short, this); }
				// With nothing dialable, the form stays on its call prompt and does not start
				// waiting.
				if (UtilShared.IsNull(digitsPhone)) return;
				if (intentDailer != null)
				{
					try
					{
						StartActivityForResult(intentDailer, REQUESTCODE_ACTIONCALL);
					}
					catch (Exception ex) { System.Console.WriteLine(ex.Message); }
					// Runs even if the dialer failed to start, so the form still switches to
					// waiting and begins polling.
					WaitPhoneCallback(digitsPhone);
				}
			}
		}
		
		/// <summary>
		/// Every call in this form passes true, so closing here reports Canceled; an Ok reaches the
		/// caller only through OnActivityResult.
		/// </summary>
		private void CloseForm(bool isError = false)
		{
			CancelSourceTimeout();
			if (isError) SetResult(Result.Canceled);
			else SetResult(Result.Ok);
			Finish();
			OverridePendingTransition(0, Resource.Animation.slide_out_down_with_alpha);
		}
		public override void OnBackPressed()
		{
			base.OnBackPressed();
			OverridePendingTransition(0, Resource.Animation.slide_out_down_with_alpha);
		}

		const int REQUESTCODE_LOGIN_CONFIRM = 2;
		private void ShowProfileForm()
		{
			var afterIntent = new Intent(this, typeof(ProfileForm));
			afterIntent.PutExtra("userPhone", userPhone);
			StartActivityForResult(afterIntent, REQUESTCODE_LOGIN_CONFIRM, ActivityOptions.MakeCustomAnimation(this, Resource.Animation.slide_up, Resource.Animation.slide_up_with_alpha).ToBundle());
		}
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// ProfileForm's result, Ok or not, is passed on to the login screen, and this form
			// closes with it.
			if (requestCode == REQUESTCODE_LOGIN_CONFIRM)
			{
				SetResult(resultCode);
				Finish();
				OverridePendingTransition(Resource.Animation.slide_up_with_alpha, Resource.Animation.slide_up_with_alpha);
			}
		}

		protected override void OnDestroy()
		{
			// Stops the timeout and any polling so neither acts on a destroyed activity.
			CancelSourceTimeout();
			base.OnDestroy();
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
	}

}
