/*
 * A bottom-anchored action menu with edit, remove, clear-all and cancel buttons. Edit and
 * clear-all, with their divider lines, are shown only if OnEdit or OnClear has a subscriber when
 * the view is created, so handlers must be attached before Show. Remove is always shown. Each
 * action button dismisses the dialog and then raises its event, and cancel only dismisses.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class PopupMenuDialog : DialogFragment
    {
        public delegate void eOnEdit();
        public event eOnEdit OnEdit;

        public delegate void eOnRemove();
        public event eOnRemove OnRemove;

        public delegate void eOnClear();
        public event eOnClear OnClear;

        private readonly string title;
        /// <summary>
        /// Label for the clear-all button, with a default text when the caller gives none.
        /// </summary>
        private readonly string btnOkText;

        public PopupMenuDialog(string title, string btnOkText = "Удалить все")
        {
            this.title = title;
            this.btnOkText = btnOkText;
        }

        public void Show(Activity context)
        {
            // Commits through a new fragment transaction with an empty tag.
            Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.popup_menu_dialog, container, false);

            var lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);

            var btnEdit = view.FindViewById<Button>(Resource.Id.btnEdit);
            var lblEditLine = view.FindViewById<TextView>(Resource.Id.lblEditLine);

            var btnRemove = view.FindViewById<Button>(Resource.Id.btnRemove);
            var btnRemoveAll = view.FindViewById<Button>(Resource.Id.btnRemoveAll);
            var lblRemoveAllLine = view.FindViewById<TextView>(Resource.Id.lblRemoveAllLine);

            var btnClose = view.FindViewById<Button>(Resource.Id.btnClose);

            btnEdit.Text = "Изменить";
            btnRemove.Text = "Удалить";
            btnRemoveAll.Text = btnOkText;
            btnClose.Text = "Отмена";

            // Subscriptions are read once here; attaching a handler after the view exists does not
            // reveal the button.
            if (OnEdit != null)
            {
                lblEditLine.Visibility = ViewStates.Visible;
                btnEdit.Visibility = ViewStates.Visible;
            }
            else
            {
                lblEditLine.Visibility = ViewStates.Gone;
                btnEdit.Visibility = ViewStates.Gone;
            }

            if (OnClear != null)
            {
                lblRemoveAllLine.Visibility = ViewStates.Visible;
                btnRemoveAll.Visibility = ViewStates.Visible;
            }
            else
            {
                lblRemoveAllLine.Visibility = ViewStates.Gone;
                btnRemoveAll.Visibility = ViewStates.Gone;
            }

            Util.SetTextFontBold(btnClose, lblTitle, btnEdit, btnRemove, btnRemoveAll);

            lblTitle.Text = title;

            btnEdit.Click += (sender, e) =>
            {
                // Dismissal is requested before the handler runs.
                Dismiss();
                if (OnEdit != null)
                {
                    OnEdit.Invoke();
                }
            };

            btnRemove.Click += (sender, e) =>
            {
                Dismiss();
                if (OnRemove != null)
                {
                    OnRemove.Invoke();
                }
            };

            btnRemoveAll.Click += (sender, e) =>
            {
                Dismiss();
                if (OnClear != null)
                {
                    OnClear.Invoke();
                }
            };

            btnClose.Click += (sender, e) =>
            {
                Dismiss();
            };

            return view;
        }

        public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
        {
            // The title feature must be requested before the base call installs the dialog's
            // content view; Android rejects RequestFeature after content is set.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Bottom);
            // Touching outside closes the menu without raising any event.
            Dialog.SetCanceledOnTouchOutside(true);

            // A transparent window background lets only the layout's own background show.
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();

            // Sizing is applied after base.OnStart has shown the dialog; the menu spans the full
            // width and wraps its height.
            Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }
    }
}
