/*
 * Shows a list of strings in a centered, title-less dialog and reports the tapped row's index. The
 * constructor only stores the title and items. OnCreateView inflates the layout, binds a
 * PickerViewAdapter over the same list and hooks row clicks; a click raises OnSelect and then
 * dismisses the dialog. Window styling is applied in OnActivityCreated and sizing in OnStart, so
 * the steps run in the order of the fragment lifecycle.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace DeliveryMobile
{
    public class PopupPickerViewDialog : DialogFragment
    {
        readonly List<string> items;
        readonly string title;
        ListView lvPickerView;

        public event eOnSelect OnSelect;
        public delegate void eOnSelect(int index);

        public PopupPickerViewDialog(string title, List<string> items)
        {
            this.title = title;
            this.items = items;
        }

        public void Show(Activity context)
        {
            Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.PopupPickerView, container, false);

            lvPickerView = view.FindViewById<ListView>(Resource.Id.cPopupPickerViewGroup);

            var lblTitle = view.FindViewById<TextView>(Resource.Id.cLblTitle);
            Util.SetTextFontBold(lblTitle);
            lblTitle.Text = title;

            lvPickerView.Adapter = new PickerViewAdapter(inflater, items);

            // Removing the handler before adding it keeps a single subscription if the view is
            // created again for the same fragment, so one tap never raises OnSelect twice.
            lvPickerView.ItemClick -= OnItemClick;
            lvPickerView.ItemClick += OnItemClick;

            return view;
        }

        protected void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // With no subscriber the tap is ignored and the dialog stays open.
            if (OnSelect != null)
            {
                OnSelect(e.Position);
                Dismiss();
            }
        }

        public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
        {
            // The no-title feature is requested before the base call, which attaches the content
            // view to the dialog; Android rejects feature requests made after content is set.
            this.Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            this.Dialog.Window.SetGravity(GravityFlags.Center);
            this.Dialog.SetCanceledOnTouchOutside(true);
            this.Dialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent));
            base.OnActivityCreated(savedInstanceState);
        }


        public override void OnStart()
        {
            base.OnStart();
            // Runs after base.OnStart has shown the dialog, so the window is sized to wrap its
            // content.
            this.Dialog.Window.SetLayout(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            this.Dialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);
        }
    }

    public class PickerViewAdapter : BaseAdapter<string>
    {
        readonly List<string> items;
        readonly LayoutInflater inflater;

        public PickerViewAdapter(LayoutInflater inflater, List<string> items) : base()
        {
            this.inflater = inflater;
            this.items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override string this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused when the list passes one, and a new row is inflated only
            // when it is null. Font, size and text are reset every time because a reused row still
            // holds the previous item.
            View view = convertView;
            string item = items[position];

            if (view == null) // otherwise create a new one
            {
                view = inflater.Inflate(Resource.Layout.PopupPickerViewItem, null);
            }

            var lblName = view.FindViewById<TextView>(Resource.Id.cLblName);
            Util.SetTextFont(lblName);

            lblName.TextSize = 16;
            lblName.Text = item;

            var vLine = view.FindViewById<TextView>(Resource.Id.vLine);
            // The divider shows under every row except the last: with three items, rows 0 and 1
            // show it and row 2 hides it.
            vLine.SetVisible(position < items.Count - 1);

            return view;
        }
    }
}
