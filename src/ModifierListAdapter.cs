/*
 * Binds a list of ModifierEx items to reusable row views and turns taps into changes on those same
 * items. GetView builds each row once, keeps a ViewHolder in the view's Tag and reuses it when the
 * row is recycled. The click handlers read the holder's current position, so a recycled row always
 * acts on the item it shows now. OnItemClick and ChangeCount change IsChecked and Count directly
 * on the list the caller passed in. Both end in UpdateModifierSum, which redraws the list and then
 * raises the event so the owner can read the new state.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    /// <summary>
    /// Adapter for the modifiers of the product card (switchers are drawn by ProductForm itself).
    /// Count modifiers get minus and plus within MinAmount..MaxAmount (0 = no limit), radio
    /// modifiers keep one choice per group, check modifiers toggle. Every change raises
    /// OnUpdateModifierSum so the card recalculates its sum.
    /// </summary>
    public class ModifierListAdapter : BaseAdapter<ModifierEx>
    {
        public delegate void eOnUpdateModifierSum();
        public event eOnUpdateModifierSum OnUpdateModifierSum;

        /// <summary>
        /// This is the caller's own list, or an empty one for null, so every change made by a tap
        /// lands in the list the owner holds.
        /// </summary>
        private readonly List<ModifierEx> items;
        private readonly Activity context;
        /// <summary>
        /// Scales each modifier's terminal price for display only. For example, a price of 40 with
        /// weightScale 0.5 shows "+20".
        /// </summary>
        private readonly decimal weightScale;

        public ModifierListAdapter(Activity context, List<ModifierEx> items, decimal weightScale) : base()
        {
            this.context = context;
            this.items = items ?? new List<ModifierEx>();
            this.weightScale = weightScale;
        }

        public override long GetItemId(int position) => position;

        public override ModifierEx this[int position] => items[position];

        public override int Count => items.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.ModifierListAdapter, null);
                holder = new ViewHolder
                {
                    lblGroup = convertView.FindViewById<TextView>(Resource.Id.lblModifierGroup),
                    vModifier = convertView.FindViewById<LinearLayout>(Resource.Id.vModifier),
                    chkModifier = convertView.FindViewById<ImageView>(Resource.Id.chkModifier),
                    lblName = convertView.FindViewById<TextView>(Resource.Id.lblModifierName),
                    lblPrice = convertView.FindViewById<TextView>(Resource.Id.lblModifierPrice),
                    btnMinus = convertView.FindViewById<Button>(Resource.Id.btnModifierMinus),
                    lblCount = convertView.FindViewById<TextView>(Resource.Id.lblModifierCount),
                    btnPlus = convertView.FindViewById<Button>(Resource.Id.btnModifierPlus)
                };
                Util.SetTextFontBold(holder.lblGroup);
                Util.SetTextFont(AppConfig.FontSizeListItemMod, holder.lblName, holder.lblPrice, holder.lblCount, holder.btnMinus, holder.btnPlus);
                holder.lblGroup.SetTextColor(AppColor.ProductCategoryText);
                holder.lblName.SetTextColor(AppColor.ModifierText);
                holder.lblPrice.SetTextColor(AppColor.Price);
                holder.lblCount.SetTextColor(AppColor.Count);
                holder.btnMinus.Text = "-";
                holder.btnPlus.Text = "+";

                // The holder is captured, not the position argument. The handlers are added only
                // once, at inflation, but they follow the row as it is recycled because h.position
                // is refreshed on every GetView call below.
                var h = holder;
                holder.vModifier.Click += (s, e) => OnItemClick(items[h.position]);
                holder.btnMinus.Click += (s, e) => ChangeCount(items[h.position], -1);
                holder.btnPlus.Click += (s, e) => ChangeCount(items[h.position], +1);
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            holder.position = position;
            var item = items[position];
            bool isCount = item.Type == ModifierType.Count;
            // A row without a Modifier counts as available. Only a Modifier marked Unavailable
            // greys the row and disables its buttons.
            bool isAvailable = item.Modifier == null || !item.Modifier.Unavailable;

            holder.lblGroup.Text = item.GroupName;
            // The group caption shows only on the first row of a group, only when the group has a
            // name, and only when the config does not hide group captions.
            holder.lblGroup.SetVisible(item.IsFirstInGroup && UtilShared.IsNotNull(item.GroupName) && !AppConfig.ProductModifierGroupHidden, true);

            holder.lblName.Text = item.Name ?? item.Modifier?.Name;
            decimal price = (item.Modifier?.GetPriceByTerminal() ?? 0) * weightScale;
            // A zero or negative price shows no text and hides the label, rather than showing
            // "+0".
            holder.lblPrice.Text = price > 0 ? "+" + UtilShared.ToCurrencyStr(price, true) : string.Empty;
            holder.lblPrice.SetVisible(price > 0, true);

            holder.chkModifier.SetVisible(!isCount, true);
            holder.chkModifier.SetImage(item.IsChecked ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);
            holder.btnMinus.SetVisible(isCount, true);
            holder.lblCount.SetVisible(isCount, true);
            holder.btnPlus.SetVisible(isCount, true);
            holder.lblCount.Text = item.Count.ToString("0");
            // Minus stops at MinAmount: with MinAmount 1 and Count 1 it is disabled. Plus has no
            // upper stop when MaxAmount is 0 or less; with MaxAmount 3 it is disabled at Count 3.
            holder.btnMinus.Enabled = isAvailable && item.Count > item.MinAmount;
            holder.btnPlus.Enabled = isAvailable && (item.MaxAmount <= 0 || item.Count < item.MaxAmount);

            holder.vModifier.Enabled = isAvailable;
            holder.vModifier.Alpha = isAvailable ? 1f : 0.5f;

            return convertView;
        }

        private void OnItemClick(ModifierEx item)
        {
            // Count rows change only through their minus and plus buttons, and a tap on an
            // unavailable row does nothing.
            if (item.Modifier?.Unavailable == true || item.Type == ModifierType.Count)
            {
                return;
            }

            if (item.Type == ModifierType.Radio)
            {
                // A required choice cannot be taken back, only moved to another option.
                if (item.IsChecked && item.Required)
                {
                    return;
                }
                // The new state is taken before the loop clears the whole group, because the loop
                // also clears this item.
                bool isChecked = !item.IsChecked;
                // Clearing the group leaves at most one checked radio per GroupId. Tapping a
                // checked radio that is not required therefore leaves its group with no choice.
                foreach (var other in items.Where(x => x.Type == ModifierType.Radio && x.GroupId == item.GroupId))
                {
                    other.IsChecked = false;
                    other.Count = 0;
                }
                item.IsChecked = isChecked;
            }
            else
            {
                item.IsChecked = !item.IsChecked;
            }
            // Keeps Count in step with IsChecked for radio and check rows: 1 when chosen, 0 when
            // not.
            item.Count = item.IsChecked ? 1 : 0;

            UpdateModifierSum();
        }

        private void ChangeCount(ModifierEx item, int delta)
        {
            // The step is refused, with no redraw and no event, if it would go below MinAmount or
            // below zero, or above a positive MaxAmount. For example, with MaxAmount 2 and Count
            // 2, plus does nothing.
            decimal count = item.Count + delta;
            if (count < item.MinAmount || count < 0 || (delta > 0 && item.MaxAmount > 0 && count > item.MaxAmount))
            {
                return;
            }
            item.Count = count;
            // A count row counts as chosen whenever its count is above zero.
            item.IsChecked = count > 0;

            UpdateModifierSum();
        }

        private void UpdateModifierSum()
        {
            // Redraws every row, since a radio tap also changes the other rows of its group, and
            // then tells the listener.
            NotifyDataSetChanged();
            OnUpdateModifierSum?.Invoke();
        }

        /// <summary>
        /// Derives from Java.Lang.Object so that it can be stored in the Android view's Tag.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            /// <summary>
            /// The index of the item this row shows now; it is set on every GetView and read by the
            /// click handlers.
            /// </summary>
            public int position;
            public TextView lblGroup;
            public LinearLayout vModifier;
            public ImageView chkModifier;
            public TextView lblName;
            public TextView lblPrice;
            public Button btnMinus;
            public TextView lblCount;
            public Button btnPlus;
        }
    }
}
