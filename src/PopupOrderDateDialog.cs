/*
 * Shows a date-only picker in a borderless dialog and reports the outcome through events. OnOk
 * receives the picked day carrying the hour and minute of the constructor's dateTime; OnClear
 * fires from an optional clear button; cancel just dismisses. MinDate and MaxDate are read only in
 * OnCreateView, so they must be set before the dialog is shown. Left at their sentinel defaults
 * they impose no limit.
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
    public class PopupOrderDateDialog : DialogFragment
    {
		string cancelText;
		string clearText;
		DateTime dateTime;
		DateTime minDate = DateTime.MinValue;
		DateTime maxDate = DateTime.MaxValue;

		public delegate void eOnOk(DateTime dateTime);
		public event eOnOk OnOk;
		public delegate void eOnClear();
		public event eOnClear OnClear;


		public DateTime MinDate
		{
			set { minDate = value; }
			get { return minDate; }
		}

		public DateTime MaxDate
		{
			set { maxDate = value; }
			get { return maxDate; }
		}

		public PopupOrderDateDialog(string cancelText, string clearText, DateTime dateTime)
		{
			this.cancelText = cancelText;
			this.clearText = clearText;
			this.dateTime = dateTime;
		}

		public void Show(Activity context)
		{
			Show(context.FragmentManager.BeginTransaction(), String.Empty);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			View view = inflater.Inflate(Resource.Layout.ctlPopupOrderDateDialog, container, false);

			var datePicker = view.FindViewById<DatePicker>(Resource.Id.pickerDate);

			var btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);
			var btnOK = view.FindViewById<Button>(Resource.Id.btnOk);
			var btnClear = view.FindViewById<Button>(Resource.Id.btnClear);

			// The clear button shows only when clearText passes UtilShared.IsNotNull and an
			// OnClear handler is already attached when the view is built. Subscribing later leaves
			// the button hidden.
			btnClear.SetVisible(UtilShared.IsNotNull(clearText) && (OnClear != null));

			Util.SetTextFont(btnOK, btnCancel, btnClear);

			// cancelText is used without a null check, so it must be supplied; clearText may be
			// null.
			btnCancel.Text = cancelText.ToUpper();
			btnClear.Text = clearText?.ToUpper();

			datePicker.DateTime = dateTime;

			// DatePicker limits are milliseconds since this base. For example, a minDate one day
			// after the base becomes 86,400,000.
			DateTime baseDateTime = new DateTime(1970, 1, 1);

			if (minDate > DateTime.MinValue)
			{
				long minDateMilliseconds = Convert.ToInt64((minDate - baseDateTime).TotalMilliseconds);
				datePicker.MinDate = minDateMilliseconds;
			}

			if (maxDate < DateTime.MaxValue)
			{
				long maxDateMilliseconds = Convert.ToInt64((maxDate - baseDateTime).TotalMilliseconds);
				datePicker.MaxDate = maxDateMilliseconds;
			}

			btnOK.Click += (sender, e) =>
			{
				// Only the day comes from the picker; hour and minute are copied from the
				// constructor's dateTime. A picked day with dateTime at 14:30 yields that day at
				// 14:30, and seconds are dropped.
				var time = datePicker.DateTime.Date.AddHours(dateTime.Hour).AddMinutes(dateTime.Minute);
				OnOk?.Invoke(time);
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
			Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
			Dialog.SetCanceledOnTouchOutside(true);
			Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
			base.OnActivityCreated(savedInstanceState);
		}

		public override void OnStart()
		{
			base.OnStart();

			Dialog.Window.SetLayout(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetStyle(DialogFragmentStyle.Normal, AppConfig.AppThemeLight? Resource.Style.CustomDialogThemeLight : Resource.Style.CustomDialogTheme);
		}
	}
}
