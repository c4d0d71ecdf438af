/*
 * Shows a centered popup with an optional title, an optional message and up to three buttons, and
 * reports the chosen button through the OkClick, CancelClick and OtherClick events. The
 * constructor only stores the texts. OnCreateView picks the two-button row when otherText is
 * missing and the three-button row otherwise, then hides any button whose text is missing. Each
 * button handler dismisses the dialog before raising its event. Window styling is applied in
 * OnActivityCreated, and the window is sized in OnStart.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace DeliveryMobile
{
    public class PopupSimpleDialog : DialogFragment
    {
        private string title;
        private string message;
        private string otherText;
        private string cancelText;
        private string okText;

        /// <summary>
        /// Every text defaults to null. OnCreateView hides the title, message or button whose text
        /// UtilShared.IsNull reports as missing.
        /// </summary>
        public PopupSimpleDialog(string title = null, string message = null, string okText = null, string cancelText = null, string otherText = null)
        {
            this.title = title;
            this.message = message;
            this.okText = okText;
            this.cancelText = cancelText;
            this.otherText = otherText;
        }
        /// <summary>
        /// The argument is cast to Activity, so passing any other type throws. A null context, or
        /// an activity without a FragmentManager, shows nothing.
        /// </summary>
        public void Show(object context)
        {
            if(((Activity)context)?.FragmentManager != null)
                Show(((Activity)context).FragmentManager.BeginTransaction(), string.Empty);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var ret = inflater.Inflate(Resource.Layout.popup_dialog, container, false);

            TextView textTitle = ret.FindViewById<TextView>(Resource.Id.popup_dialog_title);
            TextView textMessage = ret.FindViewById<TextView>(Resource.Id.popup_dialog_message);

            LinearLayout lo = ret.FindViewById<LinearLayout>(Resource.Id.llTwoButtonOkCancel);

            Button btnNo = ret.FindViewById<Button>(Resource.Id.button_cancel);
            Button btnYes = ret.FindViewById<Button>(Resource.Id.button_ok);

            LinearLayout lo2 = ret.FindViewById<LinearLayout>(Resource.Id.llThreeButton);

            TextView lblOr1 = ret.FindViewById<TextView>(Resource.Id.lblOr1);
            Button btnOk3 = ret.FindViewById<Button>(Resource.Id.btnOk3);
            TextView lblOr2 = ret.FindViewById<TextView>(Resource.Id.lblOr2);
            Button btnCancel3 = ret.FindViewById<Button>(Resource.Id.btnCancel3);
            Button btnOther3 = ret.FindViewById<Button>(Resource.Id.btnOther3);
            TextView lblOr3 = ret.FindViewById<TextView>(Resource.Id.lblOr3);


            Util.SetTextFontBold(textTitle);
            Util.SetTextFont(textMessage, btnNo, btnYes, btnOk3, btnCancel3, btnOther3);

            textTitle.Text = title;
            textMessage.Text = message;

            textTitle.SetVisible(!UtilShared.IsNull(title));
            textMessage.SetVisible(!UtilShared.IsNull(message));

            // Whether otherText is present decides the layout. With it, the three-button row
            // llThreeButton is used. Without it, the Ok/Cancel row llTwoButtonOkCancel is used and
            // the other row is hidden.
            if (UtilShared.IsNull(otherText))
            {
                lo.SetVisible();
                lo2.SetHidden();
                
                btnNo.Text = cancelText;
                btnYes.Text = okText;

                // Removing the handler before adding it keeps exactly one subscription even if the
                // view is inflated again for the same buttons.
                btnNo.Click -= btnCancel_Click;
                btnNo.Click += btnCancel_Click;

                btnYes.Click -= btnOk_Click;
                btnYes.Click += btnOk_Click;

                btnYes.SetVisible(UtilShared.IsNotNull(okText));
                btnNo.SetVisible(UtilShared.IsNotNull(cancelText));
            }
            else
            {
                lo2.SetVisible();
                lo.SetHidden();

                // The labels are crossed over here: btnOk3 shows otherText and raises OtherClick,
                // while btnOther3 shows okText and raises OkClick. The click wiring below follows
                // the same mapping.
                btnOk3.Text = otherText;
                btnCancel3.Text = cancelText;
                btnOther3.Text = okText;

                btnOk3.SetVisible(!UtilShared.IsNull(otherText));
                // Each "or" label follows the visibility of its own button, so a hidden button
                // also hides its separator.
                lblOr1.SetVisible(btnOk3.IsVisible());

                btnCancel3.SetVisible(!UtilShared.IsNull(cancelText));
                lblOr2.SetVisible(btnCancel3.IsVisible());

                btnOther3.SetVisible(!UtilShared.IsNull(okText));
                lblOr3.SetVisible(btnOther3.IsVisible());

                btnCancel3.Click -= btnCancel_Click;
                btnCancel3.Click += btnCancel_Click;

                btnOther3.Click -= btnOk_Click;
                btnOther3.Click += btnOk_Click;

                btnOk3.Click -= btnOther_Click;
                btnOk3.Click += btnOther_Click;
            }

            return ret;
        }
        /// <summary>
        /// All three handlers dismiss the dialog first, so subscribers run after it is closing.
        /// Raising an event with no subscriber is harmless because of ?.Invoke.
        /// </summary>
        void btnOther_Click(object sender, EventArgs e)
        {
            this.Dismiss();
            OtherClick?.Invoke();

        }
        void btnCancel_Click(object sender, EventArgs e)
        {
            this.Dismiss();
            CancelClick?.Invoke();
        }
        void btnOk_Click(object sender, EventArgs e)
        {
            this.Dismiss();
            OkClick?.Invoke();
        }

        public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
        {
            // Window features must be requested before the dialog's content is set, so this runs
            // before base.OnActivityCreated. The transparent background lets the inflated layout
            // draw its own shape.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Center);
            Dialog.SetCanceledOnTouchOutside(true);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            base.OnActivityCreated(savedInstanceState);
        }
        public override void OnStart()
        {
            base.OnStart();
            // The size is set after base.OnStart, once the dialog window exists, so the popup
            // wraps its content instead of filling the screen.
            Dialog.Window.SetLayout(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
        }
        public event eOnOther OtherClick;
        public event eOnCancel CancelClick;
        public event eOnOk OkClick;
        public delegate void eOnOther();
        public delegate void eOnCancel();
        public delegate void eOnOk();
    }
}
