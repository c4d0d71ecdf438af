/*
 * Shows saved addresses in a ListView. GetView reuses or inflates a row and builds a one-line
 * address from its parts. It adds an optional line of entrance, floor and door-phone details and
 * an optional comment, then shows or hides separator lines by position. Item ids are positions,
 * and the list is held by reference, so changes to it appear after NotifyDataSetChanged.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace DeliveryMobile
{
    public class AddressListAdapter : BaseAdapter<Address>
    {
        private readonly List<Address> items;

        private readonly Activity context;

        public AddressListAdapter(Activity context, List<Address> items)
        {
            this.context = context;
            this.items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Address this[int position]
        {
            get
            {
                return items[position];
            }
        }

        public override int Count
        {
            get
            {
                return items.Count;
            }
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Rows are recycled, so each label text and visibility below is set on every call to
            // overwrite what an earlier row left behind.
            var item = items[position];
            var view = convertView;

            if (view is null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.listitem_address, null);
            }

            TextView lblName = view.FindViewById<TextView>(Resource.Id.lblName);
            TextView lblValue = view.FindViewById<TextView>(Resource.Id.lblValue);
            TextView lblComment = view.FindViewById<TextView>(Resource.Id.lblComment);

            Util.SetTextFont(AppConfig.ProductTextBold, AppConfig.ProductTextFont, lblName);
            Util.SetTextFont(lblValue, lblComment);

            // Housing gets a short prefix and apartment a leading comma; for example city "A",
            // street "B", home "1", housing "2" and no apartment give "A, B, 1 к 2".
            var address1 = item.City + ", " + item.Street + ", " + item.Home + (!string.IsNullOrEmpty(item.Housing) ? " к " + item.Housing : string.Empty) + (!string.IsNullOrEmpty(item.Apartment) ? ", " + item.Apartment : string.Empty);

            lblName.Text = address1;

            // The details line is hidden when all three parts are empty. Otherwise each present
            // part is added with its own label, and floor and door phone are each preceded by " /
            // ".
            if (!string.IsNullOrEmpty(item.Entrance) || !string.IsNullOrEmpty(item.Floor) || !string.IsNullOrEmpty(item.Doorphone))
            {
                lblValue.Visibility = ViewStates.Visible;
                lblValue.Text = (!string.IsNullOrEmpty(item.Entrance) ? "Подъезд: " + item.Entrance : string.Empty) + (!string.IsNullOrEmpty(item.Floor) ? " / Этаж: " + item.Floor : string.Empty) + (!string.IsNullOrEmpty(item.Doorphone) ? " / Домофон: " + item.Doorphone : string.Empty);
            }
            else
            {
                lblValue.Visibility = ViewStates.Gone;
            }

            if (!string.IsNullOrEmpty(item.Comment))
            {
                lblComment.Visibility = ViewStates.Visible;
                lblComment.Text = !string.IsNullOrEmpty(item.Comment) ? item.Comment : string.Empty;
            }
            else
            {
                lblComment.Visibility = ViewStates.Gone;
            }

            var vLineEnd = view.FindViewById<TextView>(Resource.Id.vLineEnd);
            // The end line appears only under the last row, and the inserted separator above every
            // row but the first when the setting is on.
            vLineEnd.SetVisible(position == items.Count - 1);

            var vLineInsert = view.FindViewById<TextView>(Resource.Id.vLineInsert);
            vLineInsert.SetVisible(AppConfig.ListItemSeparatorShow && position > 0);

            return view;
        }
    }
}
