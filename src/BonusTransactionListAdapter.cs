/*
 * Binds a list of bonus transactions to rows of the BonusTransactionCell layout. The adapter reads
 * from the caller's list and never copies it, so changes to that list appear after
 * NotifyDataSetChanged. Rows are recycled through a ViewHolder kept in the view's Tag. Fonts and
 * fixed captions are set once when a row is inflated, while the values for each item are rebound
 * on every GetView call. An item with a WalletName also shows a wallet header with its incoming
 * and outgoing totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class BonusTransactionListAdapter : BaseAdapter<BonusTransaction>
    {
        /// <summary>
        /// Caches the row's child views so that FindViewById runs only when a row is first
        /// inflated, not each time it is recycled.
        /// </summary>
        public class ViewHolder : Java.Lang.Object 
        {
            public LinearLayout vHeader;
            public TextView lblWallet;
            public TextView lblHeaderIncTitle;
            public TextView lblHeaderInc;
            public TextView lblHeaderDecTitle;
            public TextView lblHeaderDec;
            public TextView lblName;
            public TextView lblDescription;
            public TextView lblSum;
            public TextView lblDate;
            public TextView vPaddingBottom;
        }

        private readonly List<BonusTransaction> items;
        private readonly Activity context;

        public BonusTransactionListAdapter(Activity context, List<BonusTransaction> items) : base() 
        {
            this.context = context;
            this.items = items;
        }

        public override long GetItemId(int position)
        {
            // The position doubles as the id, so ids are only stable while the list order stays
            // the same.
            return position;
        }

        public override BonusTransaction this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder = null;
            BonusTransaction item = items[position];

            // When convertView is null, a new row is inflated and its views are looked up.
            // Otherwise the holder stored in Tag is reused.
            if (convertView == null) 
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.BonusTransactionCell, null);
                holder = new ViewHolder();

                holder.vHeader = convertView.FindViewById<LinearLayout>(Resource.Id.vHeader);
                holder.lblWallet = convertView.FindViewById<TextView>(Resource.Id.lblWallet);
                holder.lblHeaderIncTitle = convertView.FindViewById<TextView>(Resource.Id.lblHeaderIncTitle);
                holder.lblHeaderInc = convertView.FindViewById<TextView>(Resource.Id.lblHeaderInc);
                holder.lblHeaderDecTitle = convertView.FindViewById<TextView>(Resource.Id.lblHeaderDecTitle);
                holder.lblHeaderDec = convertView.FindViewById<TextView>(Resource.Id.lblHeaderDec);
                holder.lblName = convertView.FindViewById<TextView>(Resource.Id.lblName);
                holder.lblDescription = convertView.FindViewById<TextView>(Resource.Id.lblDescription);
                holder.lblSum = convertView.FindViewById<TextView>(Resource.Id.lblSum);
                holder.lblDate = convertView.FindViewById<TextView>(Resource.Id.lblDate);
                holder.vPaddingBottom = convertView.FindViewById<TextView>(Resource.Id.vPaddingBottom);

                // Fonts and the two header titles never change between items, so they are set only
                // here, on inflation, and recycled rows keep them.
                Util.SetTextFontBold(new TextView[] { holder.lblWallet, holder.lblHeaderIncTitle, holder.lblHeaderDecTitle, holder.lblHeaderInc, holder.lblHeaderDec });
                Util.SetTextFont(new TextView[] { holder.lblName, holder.lblDescription, holder.lblDate });
                Util.SetTextFont(AppConfig.PriceTextBold, new TextView[] { holder.lblSum });

                holder.lblHeaderIncTitle.SetText("Начислено".ToUpper());
                holder.lblHeaderDecTitle.SetText("Списано".ToUpper());

                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            // The header is shown only when WalletName is set. Otherwise it is hidden, so a
            // recycled row does not keep an earlier item's header.
            if (item.WalletName.IsNotNull())
            {
                holder.lblWallet.SetText(item.WalletName.ToUpper());
                // Trim drops the trailing space when Measure is empty. For example, a FooterSumInc
                // of 150 with an empty Measure gives "+" followed by the currency text and no
                // trailing space.
                holder.lblHeaderInc.SetText($"+{UtilShared.ToCurrencyStr(item.FooterSumInc, false)} {item.Measure}".Trim());
                // The income total shows only when it is above zero, and the spent total only when
                // it is below zero. Each title follows the visibility of its value label.
                holder.lblHeaderInc.SetVisible(item.FooterSumInc > 0, true);
                holder.lblHeaderIncTitle.SetVisible(holder.lblHeaderInc.IsVisible(), true);
                holder.lblHeaderDec.SetText($"{UtilShared.ToCurrencyStr(item.FooterSumDec, false)} {item.Measure}".Trim());
                holder.lblHeaderDec.SetVisible(item.FooterSumDec < 0, true);
                holder.lblHeaderDecTitle.SetVisible(holder.lblHeaderDec.IsVisible(), true);
                holder.vHeader.SetVisible(true, true);
            } 
            else 
            {
                holder.vHeader.SetHidden(true);
            }

            holder.lblName.SetText(item.Name);
            holder.lblDescription.SetText(item.Description);
            // The plus sign is added only for positive sums. A zero sum gets no sign, and any sign
            // on a negative sum comes from ToCurrencyStr.
            holder.lblSum.SetText($"{(item.Sum > 0 ? "+" : "")}{UtilShared.ToCurrencyStr(item.Sum, false)} {item.Measure}"?.Trim());
            // Negative sums use the warning color, positive sums the bonus color, and zero the
            // normal form text color.
            holder.lblSum.SetTextColor(item.Sum < 0 ? AppColor.WarningText : item.Sum > 0 ? AppColor.Bonus : AppColor.FormText);
            if (item.Date.HasValue)
            {
                holder.lblDate.SetText(item.Date.Value.ToString("dd.MM.yyyy HH:mm"));
                holder.lblDate.SetVisible(true, true);
            }
                
            else
                holder.lblDate.SetHidden(true);
            // This repeats the visibility chosen in the if/else above, so the date is visible
            // exactly when Date has a value.
            holder.lblDate.SetVisible(item.Date.HasValue, true);

            // The bottom padding view is shown only on the last row. Every other row hides it,
            // which matters because rows are recycled.
            holder.vPaddingBottom.SetVisible(position == items.Count - 1, true);

            return convertView;
        }
    }
}
