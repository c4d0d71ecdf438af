/*
 * Shows a promo code input dialog that is centered, has no title bar and has a transparent
 * background. The caller builds it with a title, the current code and a cancel caption, subscribes
 * to OnOk and shows it. OnCreateView fills the field and wires the buttons. OnActivityCreated sets
 * up the window before the base call, and OnStart widens the window to the screen. OK closes the
 * dialog and then passes on the field's text.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace DeliveryMobile
{
    /// <summary>
    /// Dialog fragment with one field for a promo code. OK hands the typed text (an empty text
    /// removes the code) to OnOk; the cancel button only closes the dialog.
    /// </summary>
    public class PopupPromoCodeDialog : DialogFragment
    {
        private readonly string title;
        private readonly string value;
        private readonly string cancelText;
        private EditText eValue;

        public PopupPromoCodeDialog(string title, string value, string cancelText)
        {
            this.title = title;
            this.value = value;
            this.cancelText = cancelText;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var ret = inflater.Inflate(Resource.Layout.PopupPromoCodeDialog, container, false);

            TextView lblTitle = ret.FindViewById<TextView>(Resource.Id.popup_promocode_title);
            eValue = ret.FindViewById<EditText>(Resource.Id.popup_promocode_value);
            Button btnOk = ret.FindViewById<Button>(Resource.Id.popup_promocode_ok);
            Button btnCancel = ret.FindViewById<Button>(Resource.Id.popup_promocode_cancel);

            Util.SetTextFontBold(lblTitle);
            Util.SetTextFont(eValue, btnOk, btnCancel);

            lblTitle.Text = title;
            // The title and the cancel button are hidden when UtilShared.IsNotNull rejects their
            // text, so a null cancel caption leaves only OK.
            lblTitle.SetVisible(UtilShared.IsNotNull(title));
            eValue.Hint = AppLocalization.BasketForm.EditHint;
            eValue.Text = value ?? string.Empty;
            btnOk.Text = "OK";
            btnCancel.Text = cancelText;
            btnCancel.SetVisible(UtilShared.IsNotNull(cancelText));

            // Removing each handler before adding it keeps at most one handler per button if this
            // runs again on the same view.
            btnOk.Click -= btnOk_Click;
            btnOk.Click += btnOk_Click;
            btnCancel.Click -= btnCancel_Click;
            btnCancel.Click += btnCancel_Click;

            return ret;
        }

        void btnOk_Click(object sender, EventArgs e)
        {
            this.Dismiss();
            // The fragment keeps eValue, so its text is still readable after Dismiss; the null
            // check means subscribers always get a string.
            OnOk?.Invoke(eValue.Text ?? string.Empty);
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            this.Dismiss();
        }

        public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
        {
            // RequestFeature must come before the dialog's content is set, which DialogFragment
            // does in base.OnActivityCreated; calling it after the base call would throw.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Center);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Window size is applied once the dialog is shown, so it is set here: full screen
            // width, with height fitting the content.
            Dialog.Window.SetLayout(WindowManagerLayoutParams.MatchParent, WindowManagerLayoutParams.WrapContent);
        }

        public event eOnOk OnOk;
        public delegate void eOnOk(string value);
    }
}
