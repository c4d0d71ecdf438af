/*
 * A centered dialog showing a title, a message and one accept button with an uppercased label.
 * Pressing the button dismisses the dialog and then raises OnAccept. Touching outside dismisses it
 * without raising anything, so dismissal alone does not signal acceptance.
 */
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class PopupUserAgreementDialog : DialogFragment
    {
        public delegate void eOnAccept();
        public event eOnAccept OnAccept;

        private readonly string title;
        private readonly string message;
        private readonly string accept;

        public PopupUserAgreementDialog(string title, string message, string accept)
        {
            this.title = title;
            this.message = message;
            this.accept = accept;
        }

        public void Show(Activity context)
        {
            Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.popup_user_agreement_dialog, container, false);

            var lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);
            var lblContent = view.FindViewById<TextView>(Resource.Id.lblContent);
            var btnAccept = view.FindViewById<Button>(Resource.Id.btnAccept);

            Util.SetTextFontBold(lblTitle);
            Util.SetTextFont(lblContent, btnAccept);

            lblTitle.Text = title;

            lblContent.Text = message;

            // ToUpper without arguments uses the current culture's casing rules.
            btnAccept.Text = accept.ToUpper();

            btnAccept.Click += (object sender, System.EventArgs e) =>
            {
                Dismiss();
                OnAccept?.Invoke();
            };

            return view;
        }

        public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
        {
            // Requested before the base call, which installs the content view, as Android
            // requires.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Center);
            Dialog.SetCanceledOnTouchOutside(true);

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();

            // Both dimensions wrap content, so the dialog is only as large as its layout needs.
            Dialog.Window.SetLayout(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
        }
    }
}
