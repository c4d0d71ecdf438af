/*
 * Bottom-anchored dialog fragment that lists text options as full-width buttons, each preceded by
 * a thin divider line. OnCreateView builds the rows by copying layout params from sample views in
 * the layout. When ShowCancel is true it appends a cancel item that raises no event. Tapping a row
 * dismisses the dialog and raises OnButtonClick with that row's index. OnActivityCreated and
 * OnStart set up the window: no title, bottom gravity, transparent background and full width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class PopupMenuListDialog : DialogFragment
    {
        string title;
        List<string> menuList;
        int selectIndex;
        /// <summary>
        /// Defaults to true in both constructors. It must be changed before the view is created to
        /// take effect.
        /// </summary>
        public bool ShowCancel { get; set; }
        public delegate void eOnButtonClick(int index);
        public event eOnButtonClick OnButtonClick;

        public PopupMenuListDialog(string title, string menu, int selectIndex = -1)
        {
            this.title = title;
            menuList = new List<string> { menu };
            this.selectIndex = selectIndex;
            ShowCancel = true;
        }

        /// <summary>
        /// The list is kept by reference, so the cancel caption appended in OnCreateView is added
        /// to the caller's list too.
        /// </summary>
        public PopupMenuListDialog(string title, List<string> menuList, int selectIndex = -1)
        {
            this.title = title;
            this.menuList = menuList;
            this.selectIndex = selectIndex;
            ShowCancel = true;
        }

        public void Show(Activity context)
        {
            Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Use this to return your custom view for this Fragment
            var view = inflater.Inflate(Resource.Layout.popupmenulist, container, false);

            var lblTitle = view.FindViewById<TextView>(Resource.Id.lblPopupMenuListTitle);
            var llPopupMenuList = view.FindViewById<LinearLayout>(Resource.Id.llPopupMenuList);
            var btnExemple = view.FindViewById<Button>(Resource.Id.btnPopupMenuListItemFirst);
            var lineExemple = view.FindViewById<TextView>(Resource.Id.lineExemple);

            Util.SetTextFont(lblTitle);
            lblTitle.SetText(title);

            // Cancelable is set to the inverse of ShowCancel.
            Cancelable = !ShowCancel;
            if (ShowCancel)
            {
                // The cancel caption is added only when absent, so a second view creation does not
                // duplicate it.
                if (!menuList.Any(x => x == "Отмена"))
                    menuList.Add("Отмена");
            }

            // Each item adds a divider built with the sample line's params and margins, then a
            // button with the sample button's params. The item at selectIndex is drawn bold. With
            // ShowCancel the last item is the cancel entry, drawn in the warning color with
            // identity -1.
            for (var i = 0; i < menuList.Count; i++)
            {
                var lineView = new TextView(view.Context);
                lineView.SetBackgroundResource(Resource.Color.popupLine);
                lineView.Alpha = 0.2f;

                var lp = (LinearLayout.LayoutParams)lineExemple.LayoutParameters;
                lineView.LayoutParameters = new LinearLayout.LayoutParams(lp) { LeftMargin = lp.LeftMargin, RightMargin = lp.RightMargin };
                lineView.RequestLayout();
                llPopupMenuList.AddView(lineView);

                var btnNew = new Button(view.Context);
                Util.SetTextFont(18f, selectIndex == i, btnNew);
                btnNew.SetTextColor(ShowCancel && i == menuList.Count - 1 ? AppColor.WarningText : AppColor.Link);
                btnNew.Background = view.Context.Resources.GetDrawable(Resource.Drawable.selectable_item_bg, null);
                btnNew.Gravity = GravityFlags.Center;
                btnNew.LayoutParameters = new LinearLayout.LayoutParams(btnExemple.LayoutParameters);
                btnNew.RequestLayout();
                btnNew.SetSingleLine();
                btnNew.SetText(menuList[i]);
                // Identity is the item index, or -1 for the cancel entry. Example: two phones plus
                // cancel give identities 0, 1 and -1.
                btnNew.SetIdentity(ShowCancel && i == menuList.Count - 1 ? -1 : i);
                btnNew.Click -= btnNew_Click;
                btnNew.Click += btnNew_Click;
                llPopupMenuList.AddView(btnNew);
            }
            return view;
        }

        /// <summary>
        /// The dialog is dismissed on every tap. The event is raised only for a non-negative
        /// identity, so the cancel entry just closes the dialog.
        /// </summary>
        private void btnNew_Click(object sender, EventArgs e)
        {
            Dismiss();
            var index = Convert.ToInt16((sender as Button).GetIdentity());
            if (index >= 0)
                OnButtonClick?.Invoke(index);
        }

        /// <summary>
        /// The feature is requested before the base call because the base call puts the view into
        /// the dialog, and window features must be requested before content is set.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(Android.Views.GravityFlags.Bottom);
            Dialog.SetCanceledOnTouchOutside(true);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            base.OnActivityCreated(savedInstanceState);
        }

        /// <summary>
        /// The width is set in OnStart, once the dialog window exists, so the list spans the screen
        /// width and wraps its height.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }
    }
}
