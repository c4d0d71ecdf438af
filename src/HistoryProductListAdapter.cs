/*
 * Binds the lines of one past order to the rows of a list view. GetView inflates a row only when
 * no recycled view is passed in, caching its three labels in a ViewHolder kept in the view's Tag.
 * It then fills those labels from the Basket at that position.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    /// <summary>
    /// Adapter for the lines of one past order: name, amount and sum. Product.Weight above zero is
    /// a weighed amount shown as is; otherwise the whole Count is shown.
    /// </summary>
    public class HistoryProductListAdapter : BaseAdapter<Basket>
    {
        private readonly List<Basket> items;
        private readonly Activity context;

        public HistoryProductListAdapter(Activity context, List<Basket> items) : base()
        {
            this.context = context;
            // A null list is treated as empty, so Count is 0 and no rows are drawn.
            this.items = items ?? new List<Basket>();
        }

        public override long GetItemId(int position) => position;

        public override Basket this[int position] => items[position];

        public override int Count => items.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.HistoryProductListAdapter, null);
                holder = new ViewHolder
                {
                    lblName = convertView.FindViewById<TextView>(Resource.Id.lblHistoryProductName),
                    lblCount = convertView.FindViewById<TextView>(Resource.Id.lblHistoryProductCount),
                    lblSum = convertView.FindViewById<TextView>(Resource.Id.lblHistoryProductSum)
                };
                // Fonts and colours are set only when a row is inflated; a recycled row keeps
                // them.
                Util.SetTextFont(AppConfig.FontSizeSmall, holder.lblName, holder.lblCount, holder.lblSum);
                holder.lblName.SetTextColor(AppColor.FormText);
                holder.lblCount.SetTextColor(AppColor.DescriptionText);
                holder.lblSum.SetTextColor(AppColor.Price);
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            var item = items[position];
            holder.lblName.Text = item.Product?.Name;
            // Weight 1.25 shows as 1.25 and 0.1234 shows as 0.123, with at most three decimals and
            // the culture's separator. With Weight 0, or with no Product, a Count of 3 shows as x
            // 3.
            holder.lblCount.Text = item.Product != null && item.Product.Weight > 0 ? $"{item.Product.Weight:0.###}" : $"x {item.Count}";
            holder.lblSum.Text = UtilShared.ToCurrencyStr(item.Sum, true);

            return convertView;
        }

        /// <summary>
        /// Derives from Java.Lang.Object because a view's Tag holds a Java object.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public TextView lblName;
            public TextView lblCount;
            public TextView lblSum;
        }
    }
}
