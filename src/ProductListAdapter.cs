/*
 * Binds a list of products to the product list rows and loads their photos and stickers. GetView
 * inflates a row only when Android passes no view to reuse, and keeps its widgets in a ViewHolder
 * stored in the row's Tag, so a reused row only gets its texts and visibility set again. The
 * holder's position field is rewritten on every bind, and the basket button's handler reads it at
 * click time, so OnBasketClick always names the product currently shown in that row. LoadPhoto,
 * LoadImage and LoadSticker are static so other lists can load product images the same way.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Square.Picasso;
using Java.IO;

namespace DeliveryMobile
{
    /// <summary>
    /// Adapter for product rows: photo with sticker, name, description, weight, price and the
    /// quick "to basket" button. A row whose product starts a new parent group shows the group
    /// name above it (ProductEx.IsFirstInGroup).
    /// </summary>
    public class ProductListAdapter : BaseAdapter<ProductEx>
    {
        /// <summary>
        /// Handlers get the tapped row's Product and its position in the list given to the
        /// constructor.
        /// </summary>
        public delegate void eOnBasketClick(Product product, int position);
        public event eOnBasketClick OnBasketClick;

        /// <summary>
        /// The caller's list is kept, not copied, so changes to it appear once the list view asks
        /// for the rows again.
        /// </summary>
        private readonly List<ProductEx> items;
        private readonly Activity context;
        private readonly bool isBefit;
        private readonly bool isFreeProduct;
        private readonly bool isBasketHidden;
        private readonly int imageWidth, imageHeight;

        /// <summary>
        /// isBefit: day rations, whose weight is not shown; isFreeProduct: gifts, shown without
        /// price; isBasketHidden: no quick-add button. A size of -1 uses the layout dimension.
        /// </summary>
        public ProductListAdapter(Activity context, List<ProductEx> items, bool isBefit, bool isFreeProduct, bool isBasketHidden, int imageWidth = -1, int imageHeight = -1) : base()
        {
            this.context = context;
            // A null list becomes an empty one, so Count and the indexer never see null.
            this.items = items ?? new List<ProductEx>();
            this.isBefit = isBefit;
            this.isFreeProduct = isFreeProduct;
            // The app-wide config can hide the quick-add button for every list, whatever the
            // caller passes.
            this.isBasketHidden = isBasketHidden || AppConfig.External.ButtonProductListToBasketHidden;
            this.imageWidth = imageWidth;
            this.imageHeight = imageHeight;
        }

        /// <summary>
        /// The id is just the position, so it names no product once the list changes.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override ProductEx this[int position] => items[position];

        public override int Count => items.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            if (convertView == null)
            {
                // Fonts, colours and the click handler are set up only here, once per inflated
                // row, because recycled rows keep them.
                convertView = context.LayoutInflater.Inflate(Resource.Layout.ProductListAdapter, null);
                holder = new ViewHolder
                {
                    lblCategory = convertView.FindViewById<TextView>(Resource.Id.lblProductCategory),
                    imgPhoto = convertView.FindViewById<ImageView>(Resource.Id.list_product_photo),
                    imgSticker = convertView.FindViewById<ImageView>(Resource.Id.list_product_sticker),
                    lblName = convertView.FindViewById<TextView>(Resource.Id.lblProductName),
                    lblDescription = convertView.FindViewById<TextView>(Resource.Id.lblProductDescription),
                    lblWeight = convertView.FindViewById<TextView>(Resource.Id.lblProductWeight),
                    lblStatus = convertView.FindViewById<TextView>(Resource.Id.lblProductStatus),
                    lblPrice = convertView.FindViewById<TextView>(Resource.Id.lblProductPrice),
                    btnBasket = convertView.FindViewById<Button>(Resource.Id.btnProductBasket)
                };
                Util.SetTextFont(AppConfig.ProductCategoryTextFont, AppConfig.ProductCategoryTextBold, holder.lblCategory);
                Util.SetTextFont(AppConfig.ProductTextBold, AppConfig.ProductTextFont, holder.lblName);
                Util.SetTextFont(AppConfig.FontSizeListItemDesc, holder.lblDescription, holder.lblWeight, holder.lblStatus);
                Util.SetTextFont(AppConfig.PriceTextBold, AppConfig.PriceTextFont, holder.lblPrice);
                Util.SetTextFont(AppConfig.ButtonListCellTextBold, holder.btnBasket);
                holder.lblCategory.SetTextColor(AppColor.ProductCategoryText);
                holder.lblName.SetTextColor(AppColor.ProductText);
                holder.lblDescription.SetTextColor(AppColor.DescriptionText);
                holder.lblWeight.SetTextColor(AppColor.Weight);
                holder.lblStatus.SetTextColor(AppColor.WarningText);
                holder.lblPrice.SetTextColor(AppColor.Price);
                holder.btnBasket.SetTextColor(AppColor.ButtonListCellText);

                // The lambda captures the holder, not the position: the position is read from h
                // when the button is clicked, after later binds of the recycled row have updated
                // it.
                var h = holder;
                holder.btnBasket.Click += (s, e) => OnBasketClick?.Invoke(items[h.position].Product, h.position);
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            // Must be set on every bind, new or recycled, for the button handler to report the
            // right row.
            holder.position = position;
            var product = items[position].Product;

            holder.lblCategory.Text = UtilShared.ToUpper(product.ParentGroupName ?? string.Empty, AppConfig.ProductCategoryTextUpper);
            // The group header shows only on the first row of a group, and only if the group has a
            // name.
            holder.lblCategory.SetVisible(items[position].IsFirstInGroup && UtilShared.IsNotNull(product.ParentGroupName), true);

            LoadPhoto(holder.imgPhoto, holder.imgSticker, product, imageWidth, imageHeight);

            holder.lblName.Text = UtilShared.ToUpper(product.Name ?? string.Empty, AppConfig.ProductTextUpper);
            holder.lblDescription.Text = product.Description;
            holder.lblDescription.SetVisible(UtilShared.IsNotNull(product.Description), true);
            // Weight is in kg, shown as in the product card: grams below 1 kg.
            decimal weight = product.Weight * product.WeightScale;
            // Example: Weight 0.25 and WeightScale 1 give 0.25, below 1, shown as "250 г"; 1.5
            // gives "1.5 кг", and Replace turns a culture comma into a dot.
            holder.lblWeight.Text = weight >= 1 ? $"{weight:0.###} кг".Replace(',', '.') : $"{weight * 1000:0} г";
            // The visibility test uses the unscaled Weight, so a zero weight is never shown as "0
            // г".
            holder.lblWeight.SetVisible(!isBefit && AppConfig.WeightVisible && product.Weight > 0, true);

            // Unavailable takes priority: a product that is both unavailable and self-service only
            // shows only the unavailable text.
            holder.lblStatus.Text = product.Unavailable ? AppLocalization.ProductListForm.lblUnavailable : AppLocalization.ProductListForm.lblIsSelfServiceOnly;
            holder.lblStatus.SetVisible(product.Unavailable || product.IsSelfServiceOnly, true);

            // Example: a terminal price of 200, a default modifier sum of 50 on a price-modifier
            // product and WeightScale 2 give (200 + 50) × 2 = 500.
            var price = (product.GetPriceByTerminal() + (product.IsPriceModifier ? product.GetModifierDefaultSumByTerminal() : 0)) * product.WeightScale;
            holder.lblPrice.Text = UtilShared.ToCurrencyStr(price, true);
            holder.lblPrice.SetVisible(!isFreeProduct, true);

            holder.btnBasket.Text = (product.WithModifierSwitcher ? AppLocalization.ProductListForm.btnPriceWithModifierSwitcher : AppLocalization.ProductListForm.btnPrice).ToUpper();
            // Unavailable products never get the quick-add button, even when the list allows it.
            holder.btnBasket.SetVisible(!isBasketHidden && !product.Unavailable, true);

            return convertView;
        }

        /// <summary>
        /// The product's photo (or the no-image picture) and its sticker, as list rows show them
        /// (also the basket rows).
        /// </summary>
        public static void LoadPhoto(ImageView imgPhoto, ImageView imgSticker, Product product, int width, int height)
        {
            // The file name is built before the checks, and the same name is used for both the
            // existence check and the load.
            var fileName = DatabaseHelper.GetPhotoFileName(product.Id, product.ImageId);
            if (product.IsImageExist && DatabaseHelper.CheckPhoto(fileName))
            {
                LoadImage(imgPhoto, fileName, width, height);
            }
            else
            {
                // Cancels any Picasso load still pending for this view, which on a recycled row
                // could otherwise replace the no-image picture with an older product's photo.
                Picasso.Get().CancelRequest(imgPhoto);
                imgPhoto.SetImageResource(Resource.Drawable.ic_noimage);
            }
            if (product.IsStickerImageExist)
            {
                LoadSticker(imgSticker, DatabaseHelper.GetPhotoFileName("stickerList", product.StickerImageId));
            }
            else
            {
                imgSticker.SetHidden();
            }
        }

        /// <summary>
        /// Product photos follow the same list rules as promotion photos.
        /// </summary>
        public static void LoadImage(ImageView imageView, string fileName, int width = -1, int height = -1)
        {
            ActionListAdapter.LoadImage(imageView, fileName, width, height);
        }

        /// <summary>
        /// Loads a sticker at AppConfig.ListItemStickerSize (dp); a missing file hides it.
        /// </summary>
        public static void LoadSticker(ImageView imageView, string fileName)
        {
            if (imageView == null)
            {
                return;
            }
            if (!DatabaseHelper.CheckPhoto(fileName))
            {
                imageView.SetHidden();
                return;
            }

            // The config size is in dp and is turned into pixels. Example: 24 at density 2 gives
            // 48 px.
            int size = (int)(AppConfig.ListItemStickerSize * imageView.Context.Resources.DisplayMetrics.Density);
            // CenterInside keeps the sticker's aspect ratio inside the square of that size.
            Picasso.Get().Load(new File(fileName)).Resize(size, size).CenterInside().Into(imageView);
            imageView.SetVisible();
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public int position;
            public TextView lblCategory;
            public ImageView imgPhoto;
            public ImageView imgSticker;
            public TextView lblName;
            public TextView lblDescription;
            public TextView lblWeight;
            public TextView lblStatus;
            public TextView lblPrice;
            public Button btnBasket;
        }
    }
}
