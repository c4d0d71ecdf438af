/*
 * Binds basket rows to one row layout. GetView inflates and styles a row view only when none is
 * recycled and keeps its widgets in a ViewHolder stored in the view's Tag. It then shows the
 * product, hint or footer section by ItemType and fills it through UpdateProduct or UpdateFooter.
 * Taps on minus, plus and add become OnChangeCount and OnAddBasketClick events carrying the row's
 * basket Id; the adapter only reads its list and leaves any change to the subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    /// <summary>
    /// Adapter for the basket list. One row layout serves every BasketItemType: product lines
    /// with minus and plus, the totals footer, loyalty hints, and free-product and upsale offers
    /// with an add button. The first offer of each kind carries its caption.
    /// </summary>
    public class BasketListAdapter : BaseAdapter<Basket>
    {
        /// <summary>
        /// isMinus is true for the minus button and false for plus; the adapter only reports the
        /// tap.
        /// </summary>
        public delegate void eOnChangeCount(Guid id, bool isMinus);
        public event eOnChangeCount OnChangeCount;
        public delegate void eOnAddBasketClick(Guid id);
        public event eOnAddBasketClick OnAddBasketClick;

        /// <summary>
        /// Kept by reference, not copied; GetView and the click handlers index it by position each
        /// time.
        /// </summary>
        private readonly List<Basket> items;
        private readonly Activity context;
        /// <summary>
        /// Passed to ProductListAdapter.LoadPhoto for every product photo.
        /// </summary>
        private readonly int sizeX, sizeY;

        public BasketListAdapter(Activity context, List<Basket> items, int sizeX, int sizeY) : base()
        {
            this.context = context;
            this.items = items;
            this.sizeX = sizeX;
            this.sizeY = sizeY;
        }

        /// <summary>
        /// The id is just the position; the events carry the basket Id instead.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override Basket this[int position] => items[position];

        public override int Count => items.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            // A null convertView means no recycled view, so the layout is inflated, styled and
            // wired once here; a recycled view brings all of that in its Tag.
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.BasketListAdapter, null);
                holder = new ViewHolder
                {
                    vProduct = convertView.FindViewById<LinearLayout>(Resource.Id.vBasketProduct),
                    lblCategory = convertView.FindViewById<TextView>(Resource.Id.lblBasketCategory),
                    imgPhoto = convertView.FindViewById<ImageView>(Resource.Id.imgProductItem),
                    imgSticker = convertView.FindViewById<ImageView>(Resource.Id.imgProductSticker),
                    lblName = convertView.FindViewById<TextView>(Resource.Id.lblBasketName),
                    lblModifier = convertView.FindViewById<TextView>(Resource.Id.lblBasketModifier),
                    lblWarning = convertView.FindViewById<TextView>(Resource.Id.lblBasketWarning),
                    lblSum = convertView.FindViewById<TextView>(Resource.Id.lblBasketSum),
                    btnMinus = convertView.FindViewById<Button>(Resource.Id.btnBasketMinus),
                    lblCount = convertView.FindViewById<TextView>(Resource.Id.lblBasketCount),
                    btnPlus = convertView.FindViewById<Button>(Resource.Id.btnBasketPlus),
                    btnAdd = convertView.FindViewById<Button>(Resource.Id.btnBasketAdd),
                    lblHint = convertView.FindViewById<TextView>(Resource.Id.lblBasketHint),
                    vFooter = convertView.FindViewById<LinearLayout>(Resource.Id.vBasketFooter),
                    lblFooterCount = convertView.FindViewById<TextView>(Resource.Id.lblFooterCount),
                    lblFooterSum = convertView.FindViewById<TextView>(Resource.Id.lblFooterSum),
                    lblFooterDiscount = convertView.FindViewById<TextView>(Resource.Id.lblFooterDiscount),
                    lblFooterPromoCode = convertView.FindViewById<TextView>(Resource.Id.lblFooterPromoCode),
                    lblFooterDelivery = convertView.FindViewById<TextView>(Resource.Id.lblFooterDelivery),
                    lblFooterPay = convertView.FindViewById<TextView>(Resource.Id.lblFooterPay),
                    lblFooterBonus = convertView.FindViewById<TextView>(Resource.Id.lblFooterBonus)
                };
                Util.SetTextFont(AppConfig.ProductCategoryTextFont, AppConfig.ProductCategoryTextBold, holder.lblCategory);
                Util.SetTextFont(AppConfig.ProductTextBold, AppConfig.ProductTextFont, holder.lblName);
                Util.SetTextFont(AppConfig.FontSizeListItemDesc, holder.lblModifier, holder.lblWarning, holder.lblHint);
                Util.SetTextFont(AppConfig.PriceTextBold, AppConfig.PriceTextFont, holder.lblSum);
                Util.SetTextFont(holder.btnMinus, holder.lblCount, holder.btnPlus, holder.btnAdd, holder.lblFooterCount, holder.lblFooterSum,
                    holder.lblFooterDiscount, holder.lblFooterPromoCode, holder.lblFooterDelivery, holder.lblFooterBonus);
                Util.SetTextFontBold(holder.lblFooterPay);
                holder.lblCategory.SetTextColor(AppColor.ProductCategoryText);
                holder.lblName.SetTextColor(AppColor.ProductText);
                holder.lblModifier.SetTextColor(AppColor.ModifierText);
                holder.lblWarning.SetTextColor(AppColor.WarningText);
                holder.lblHint.SetTextColor(AppColor.DescriptionText);
                holder.lblSum.SetTextColor(AppColor.Price);
                holder.lblCount.SetTextColor(AppColor.Count);
                holder.lblFooterDiscount.SetTextColor(AppColor.DiscountListView);
                holder.lblFooterPromoCode.SetTextColor(AppColor.DiscountByPromocodeListView);
                holder.lblFooterBonus.SetTextColor(AppColor.BonusListView);
                holder.btnMinus.Text = "-";
                holder.btnPlus.Text = "+";
                holder.btnAdd.Text = "+";

                // Handlers are attached once per inflated view and read h.position at tap time, so
                // a recycled view reports the row it shows now, not the row it was built for.
                var h = holder;
                holder.btnMinus.Click += (s, e) => OnChangeCount?.Invoke(items[h.position].Id, true);
                holder.btnPlus.Click += (s, e) => OnChangeCount?.Invoke(items[h.position].Id, false);
                holder.btnAdd.Click += (s, e) => OnAddBasketClick?.Invoke(items[h.position].Id);
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            // Set on every bind, because the click handlers look up the row through it.
            holder.position = position;
            var item = items[position];

            // At most one section shows per row: product and offer rows with a product, hint rows,
            // or the footer. A non-footer, non-hint row with a null Product shows none.
            holder.vProduct.SetVisible(item.Product != null && item.ItemType != BasketItemType.Footer && item.ItemType != BasketItemType.Hint, true);
            holder.lblHint.SetVisible(item.ItemType == BasketItemType.Hint, true);
            holder.vFooter.SetVisible(item.ItemType == BasketItemType.Footer, true);

            switch (item.ItemType)
            {
                case BasketItemType.Hint:
                    holder.lblHint.Text = item.Hint;
                    break;
                case BasketItemType.Footer:
                    UpdateFooter(holder, item);
                    break;
                // Every type other than Hint and Footer lands here; without a product the row
                // stays empty.
                default:
                    if (item.Product != null)
                    {
                        UpdateProduct(holder, item, position);
                    }
                    break;
            }

            return convertView;
        }

        /// <summary>
        /// Every view property is set on each call, because a recycled view may still hold another
        /// row type's state.
        /// </summary>
        private void UpdateProduct(ViewHolder holder, Basket item, int position)
        {
            bool isProduct = item.ItemType == BasketItemType.Product;
            bool isOffer = item.ItemType == BasketItemType.FreeProduct || item.ItemType == BasketItemType.UpSale;
            var product = item.Product;

            // The caption opens each run of free products or upsales.
            holder.lblCategory.Text = item.ItemType == BasketItemType.FreeProduct ? AppLocalization.BasketForm.lblFreeProductCategory : AppLocalization.BasketForm.lblUpSaleCategory;
            // Rows [Product, FreeProduct, FreeProduct, UpSale] show the caption at positions 1 and
            // 3 only.
            holder.lblCategory.SetVisible(isOffer && (position == 0 || items[position - 1].ItemType != item.ItemType), true);

            ProductListAdapter.LoadPhoto(holder.imgPhoto, holder.imgSticker, product, sizeX, sizeY);

            holder.lblName.Text = UtilShared.ToUpper(product.Name ?? string.Empty, AppConfig.ProductTextUpper);
            holder.lblModifier.Text = OrderItemModifier.GetModifierStr(item.ModifierList, true);
            // Shown only when UtilShared.IsNotNull accepts the built modifier text.
            holder.lblModifier.SetVisible(UtilShared.IsNotNull(holder.lblModifier.Text), true);
            holder.lblWarning.Text = AppLocalization.BasketForm.lblIsSaleByTerminalPart;
            // Only real product lines can show the warning; offers never do.
            holder.lblWarning.SetVisible(isProduct && !item.IsSaleByTerminal, true);

            // A product line shows its stored Sum; an offer shows the terminal price times
            // WeightScale, so 200 with a scale of 0.5 shows 100.
            decimal sum = isProduct ? item.Sum : product.GetPriceByTerminal() * product.WeightScale;
            holder.lblSum.Text = UtilShared.ToCurrencyStr(sum, true);
            // Free products show no price.
            holder.lblSum.SetVisible(item.ItemType != BasketItemType.FreeProduct, true);
            holder.lblCount.Text = item.Count.ToString();

            // Count controls belong to product lines only; offers get the add button instead.
            holder.btnMinus.SetVisible(isProduct, true);
            holder.lblCount.SetVisible(isProduct, true);
            holder.btnPlus.SetVisible(isProduct, true);
            holder.btnAdd.SetVisible(isOffer, true);
            // An unsaleable product line is drawn at half opacity; offers are always fully opaque.
            holder.vProduct.Alpha = !isProduct || item.IsSaleByTerminal ? 1f : 0.5f;
        }

        /// <summary>
        /// Reads only the footer row's own fields; the rows above it are not summed here.
        /// </summary>
        private void UpdateFooter(ViewHolder holder, Basket item)
        {
            holder.lblFooterCount.Text = $"{AppLocalization.BasketForm.lblCountFooterTitle}: {item.Count}";
            holder.lblFooterCount.SetVisible(AppConfig.BasketCountFooterVisible, true);
            holder.lblFooterSum.Text = $"{AppLocalization.BasketForm.lblSumFooterTitle}: {UtilShared.ToCurrencyStr(item.Sum, true)}";

            holder.lblFooterDiscount.Text = $"{AppLocalization.BasketForm.lblDiscountFooterTitle}: {UtilShared.ToCurrencyStr(item.Discount, true)}";
            // Shown only when the check-in reported no problem and there is a positive discount.
            holder.lblFooterDiscount.SetVisible(item.CheckinResultProblem == null && item.Discount > 0, true);

            holder.lblFooterPromoCode.Text = $"{AppLocalization.BasketForm.lblDiscountByPromoCodeFooterTitle}: {UtilShared.ToCurrencyStr(item.DiscountByPromoCode ?? 0, true)}";
            // Shown whenever a promo value exists, even 0, unless the check-in reported a problem.
            holder.lblFooterPromoCode.SetVisible(item.CheckinResultProblem == null && item.DiscountByPromoCode.HasValue, true);

            holder.lblFooterDelivery.Text = $"{AppLocalization.BasketForm.lblSumDeliveryFooterTitle}: {UtilShared.ToCurrencyStr(item.DeliverySum, true)}";
            // Hidden when the order check reported a problem or the config hides delivery.
            holder.lblFooterDelivery.SetVisible(item.CheckCreateOrderProblem == null && !AppConfig.External.DeliveryServiceOnBasketHidden, true);

            // Sum 1000, discount 100, promo 50 and delivery 150 give 1000 to pay; with delivery
            // hidden by config the result is 850.
            decimal pay = item.Sum - item.Discount - (item.DiscountByPromoCode ?? 0) + (AppConfig.External.DeliveryServiceOnBasketHidden ? 0 : item.DeliverySum);
            holder.lblFooterPay.Text = $"{AppLocalization.BasketForm.lblPayFooterTitle}: {UtilShared.ToCurrencyStr(pay, true)}";

            // Only wallets with a positive Sum are listed, as "name amount" joined by commas; a
            // null list or no positive entries hides the row.
            var bonusList = item.BonusAvailableList?.Where(b => b.Sum > 0).ToList();
            holder.lblFooterBonus.Text = bonusList?.Any() == true
                ? AppLocalization.BasketForm.lblNameBonusComplete + ": " + string.Join(", ", bonusList.Select(b => $"{b.Name} {UtilShared.ToCurrencyStr(b.Sum)}"))
                : string.Empty;
            holder.lblFooterBonus.SetVisible(bonusList?.Any() == true, true);
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            /// <summary>
            /// The row last bound to this view, updated on every GetView.
            /// </summary>
            public int position;
            public LinearLayout vProduct;
            public TextView lblCategory;
            public ImageView imgPhoto;
            public ImageView imgSticker;
            public TextView lblName;
            public TextView lblModifier;
            public TextView lblWarning;
            public TextView lblSum;
            public Button btnMinus;
            public TextView lblCount;
            public Button btnPlus;
            public Button btnAdd;
            public TextView lblHint;
            public LinearLayout vFooter;
            public TextView lblFooterCount;
            public TextView lblFooterSum;
            public TextView lblFooterDiscount;
            public TextView lblFooterPromoCode;
            public TextView lblFooterDelivery;
            public TextView lblFooterPay;
            public TextView lblFooterBonus;
        }
    }
}
