/*
 * Shows a 24-hour time picker in a borderless dialog and returns, through OnOk, the constructor's
 * date combined with the picked hour and minute. OnClear and cancel work as in the date dialog.
 * Dialog access is null-conditional throughout, so a missing window is skipped rather than
 * throwing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Views;

namespace DeliveryMobile
{
    public class PopupOrderTimeDialog : DialogFragment
    {
		string cancelText;
		string clearText;
		DateTime dateTime;

		public delegate void eOnOk(DateTime dateTime);
		public event eOnOk OnOk;
		public delegate void eOnClear();
		public event eOnClear OnClear;


		public PopupOrderTimeDialog(string cancelText, string clearText, DateTime dateTime)
		{
			this.cancelText = cancelText;
			this.clearText = clearText;
			this.dateTime = dateTime;
		}

		public void Show(Activity context)
		{
			Show(context?.FragmentManager?.BeginTransaction(), String.Empty);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			View view = inflater.Inflate(Resource.Layout.ctlPopupOrderTimeDialog, container, false);

			var timePicker = view.FindViewById<TimePicker>(Resource.Id.pickerTime);

			var btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);
			var btnOK = view.FindViewById<Button>(Resource.Id.btnOk);
			var btnClear = view.FindViewById<Button>(Resource.Id.btnClear);

			// OnClear must be subscribed before the view is created, or the clear button stays
			// hidden.
			btnClear.SetVisible(UtilShared.IsNotNull(clearText) && (OnClear != null));

			timePicker.SetIs24HourView(Java.Lang.Boolean.True);

			Util.SetTextFont(btnOK, btnCancel, btnClear);

			// cancelText must be non-null; clearText may be null.
			btnCancel.Text = cancelText.ToUpper();
			btnClear.Text = clearText?.ToUpper();

			// The picker starts from dateTime after RoundTo5Minute, not from dateTime itself.
			var time = dateTime.RoundTo5Minute();

			timePicker.CurrentHour = Java.Lang.Integer.ValueOf(time.Hour);
			timePicker.CurrentMinute = Java.Lang.Integer.ValueOf(time.Minute);

			btnOK.Click += (sender, e) =>
			{
				// The date is kept from the constructor and the time is taken from the picker. A
				// dateTime at 09:12 with the picker at 18:45 gives the same day at 18:45, and
				// seconds are dropped.
				DateTime value = dateTime.Date.AddHours((int)timePicker.CurrentHour).AddMinutes((int)timePicker.CurrentMinute);

				OnOk?.Invoke(value);

				Dismiss();
			};

			btnCancel.Click += (sender, e) =>
			{
				Dismiss();
			};

			btnClear.Click += (sender, e) =>
			{
				OnClear?.Invoke();

				Dismiss();
			};

			return view;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			Dialog?.Window?.RequestFeature(WindowFeatures.NoTitle);
			Dialog?.SetCanceledOnTouchOutside(true);
			Dialog?.Window?.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
			base.OnActivityCreated(savedInstanceState);
		}

		public override void OnStart()
		{
			base.OnStart();

			Dialog?.Window?.SetLayout(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetStyle(DialogFragmentStyle.Normal, AppConfig.AppThemeLight ? Resource.Style.CustomDialogThemeLight : Resource.Style.CustomDialogTheme);
		}
	}
}
