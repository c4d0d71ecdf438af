/*
 * Binds a list of marketing actions to rows of an Android list view. Each inflated row keeps a
 * ViewHolder in its Tag, so a recycled row skips the view lookups and only gets its per-item
 * content refreshed. The constructor works out the card height once, from the display density and
 * the optional image size. GetView applies that height and the fonts only when a row is first
 * inflated. Photos go through the static LoadImage, which sizes the image, crops or fits it, and
 * may round it through Picasso before it lands in the ImageView.
 */
using System;
using System.Collections.Generic;
using Square.Picasso;
using Java.IO;
using Android.App;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class ActionListAdapter : BaseAdapter<MarketingAction>
    {
        /// <summary>
        /// This is the same list instance the caller passed in. Count and the indexer read it live,
        /// so the caller must call NotifyDataSetChanged after changing it.
        /// </summary>
        List<MarketingAction> items;
        readonly Activity context;
        /// <summary>
        /// A width or height of -1 makes LoadImage fall back to the list-item dimension resources.
        /// cardHeight is in pixels.
        /// </summary>
        readonly int imageWidth, imageHeight, cardHeight;

        /// <summary>
        /// With imageHeight -1, the card height is the configured photo height plus top and bottom
        /// margins, all scaled by density. Otherwise imageHeight counts as pixels already, and only
        /// the margins are scaled. Example: density 2, photo 100, margins 8 and 8 gives (100+8+8)*2
        /// = 232 px; imageHeight 300 gives 300 + (8+8)*2 = 332 px.
        /// </summary>
        public ActionListAdapter(Activity context, List<MarketingAction> items, int imageWidth = -1, int imageHeight = -1) : base()
        {
            this.context = context;
            this.items = items;
            this.imageWidth = imageWidth;
            this.imageHeight = imageHeight;
            var density = context.Resources.DisplayMetrics.Density;
            if (imageHeight == -1)
            {
                cardHeight = (int)((AppConfig.ListItemPhotoHeight + AppConfig.ListItemPhotoMarginTop + AppConfig.ListItemPhotoMarginBottom) * density);
            }
            else
            {
                cardHeight = imageHeight + (int)((AppConfig.ListItemPhotoMarginTop + AppConfig.ListItemPhotoMarginBottom) * density);
            }
        }

        /// <summary>
        /// The row id is just the position, so ids change when items are inserted or reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override MarketingAction this[int position] => items[position];

        public override int Count => items.Count;

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        /// <summary>
        /// Styling and card height are set only when a new row is inflated. Every per-item field
        /// below is reassigned on each call, because a recycled row still shows the previous item's
        /// values.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.action_list_item, null);
                holder = new ViewHolder
                {
                    vCard = convertView.FindViewById<RelativeLayout>(Resource.Id.vCard),
                    imgPhoto = convertView.FindViewById<ImageView>(Resource.Id.imgPhoto),
                    lblDate = convertView.FindViewById<TextView>(Resource.Id.lblDate),
                    lblName = convertView.FindViewById<TextView>(Resource.Id.lblName),
                    lblPrice = convertView.FindViewById<TextView>(Resource.Id.lblPrice),
                    lblCurrency = convertView.FindViewById<TextView>(Resource.Id.lblCurrency),
                    lblSelector = convertView.FindViewById<TextView>(Resource.Id.lblSelector),
                    vPaddingBottom = convertView.FindViewById<TextView>(Resource.Id.vPaddingBottom),
                    separator = convertView.FindViewById<TextView>(Resource.Id.separator)
                };

                if (AppConfig.ListItemPhotoCenterCrop)
                    holder.imgPhoto.SetScaleType(ImageView.ScaleType.CenterCrop);

                Util.SetTextFont(holder.lblDate);
                holder.lblDate.SetTextColor(AppColor.DescriptionText);

                Util.SetTextFont(AppConfig.ProductTextBold, AppConfig.ProductTextFont, holder.lblName);
                Util.SetTextFont(AppConfig.PriceTextBold, AppConfig.PriceTextFont, holder.lblPrice);
                holder.lblPrice.SetTextColor(AppColor.Price);

                Util.SetTextFont(AppConfig.PriceTextFont, holder.lblCurrency);
                holder.lblCurrency.SetTextColor(AppColor.Price);
                holder.lblCurrency.Text = "₽".ToUpper();

                // vCard gets LinearLayout params and the selector gets RelativeLayout params,
                // matching the parent types these assignments assume. Both use the height fixed in
                // the constructor, so all rows come out equally tall.
                holder.vCard.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, cardHeight);
                holder.lblSelector.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, cardHeight);
                holder.lblSelector.RequestLayout();
                holder.imgPhoto.RequestLayout();
                holder.vCard.RequestLayout();
                holder.lblSelector.RequestLayout();

                // Recycled rows take the holder back from Tag in the else branch and skip all
                // FindViewById calls.
                convertView.Tag = holder;
            }
            else
                holder = (ViewHolder)convertView.Tag;

            var action = items[position];

            holder.vCard.Visibility = ViewStates.Visible;
            holder.vCard.SetIdentity(action.Id);

            holder = (ViewHolder)convertView.Tag;
            holder.imgPhoto.Tag = action.Name;
            // When IsImageExist is false any pending load is cancelled and the photo is cleared, so a
            // recycled row does not keep the previous item's photo.
            if (action.IsImageExist)
            {
                // The photo file name comes from the item Id and its small image id. Only a photo
                // that CheckPhoto finds is loaded; otherwise a placeholder drawable is shown.
                var imageFile = DatabaseHelper.GetPhotoFileName(action.Id, action.SmallImageId, 0);
                if (DatabaseHelper.CheckPhoto(imageFile))
                {
                    LoadImage(holder.imgPhoto, imageFile, imageWidth, imageHeight);
                }
                else
                {
                    // The placeholder is fitted rather than cropped. LoadImage switches the scale
                    // type back to CenterCrop when a real photo later goes into this recycled
                    // view.
                    if (AppConfig.ListItemPhotoCenterCrop)
                        holder.imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
                    holder.imgPhoto.SetImageResource(Resource.Drawable.ic_noimage);
                }
            }
            else
            {
                Picasso.Get().CancelRequest(holder.imgPhoto);
                holder.imgPhoto.SetImageDrawable(null);
            }

            // Builds the date text. A start date alone gives "dd.MM.yyyy", an end date alone gives
            // the same format, and both give "<from> - <to>". With neither date the string stays
            // empty and the label is hidden.
            var periodStr = string.Empty;
            if (action.PeriodFrom != null)
                periodStr += ((DateTime)action.PeriodFrom).ToString("dd.MM.yyyy");
            if (action.PeriodTo != null)
                periodStr = string.Format("{0}{1}", UtilShared.IsNotNull(periodStr) ? periodStr + " - " : string.Empty, ((DateTime)action.PeriodTo).ToString("dd.MM.yyyy"));
            holder.lblDate.SetVisible(UtilShared.IsNotNull(periodStr), true);
            holder.lblDate.SetText(periodStr);

            // Price and currency are shown only for a positive price. Zero or a negative price
            // hides both, and the currency follows the price label's visibility.
            holder.lblPrice.SetVisible((action.Price > 0), true);
            holder.lblCurrency.SetVisible(holder.lblPrice.IsVisible(), true);
            if (holder.lblPrice.IsVisible())
                holder.lblPrice.SetText(UtilShared.ToCurrencyStr(action.Price, false));
            holder.lblName.SetText(AppConfig.ProductTextUpper ? action.Name?.ToUpper() : action.Name);
            // Extra bottom padding goes only on the last row. The separator never shows above the
            // first row, and only when the config enables separators.
            holder.vPaddingBottom.SetVisible(position == items.Count - 1, true);
            holder.separator.SetVisible(AppConfig.ListItemSeparatorShow && position > 0, true);
            
            return convertView;
        }

        /// <summary>
        /// Public and static so other code can load list photos the same way. A null view returns
        /// at once. Each -1 dimension is replaced by its dimension resource, which GetDimension
        /// returns in pixels and the cast truncates. The image is resized to width x height with
        /// CenterCrop or CenterInside. A RoundTransform is added when the configured round value is
        /// positive.
        /// </summary>
        public static void LoadImage(ImageView imageView, string fileName, int width = -1, int height = -1)
        {
            if (imageView == null)
                return;

            if (width == -1)
                width = (int)imageView.Context.Resources.GetDimension(Resource.Dimension.list_item_photo_width);
            if (height == -1)
                height = (int)imageView.Context.Resources.GetDimension(Resource.Dimension.list_item_photo_height);

            // The scale type is set again here because this view may have been switched to
            // FitCenter for the placeholder.
            if (AppConfig.ListItemPhotoCenterCrop)
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
            if (AppConfig.ListItemPhotoRound > 0)
            {
                if (AppConfig.ListItemPhotoCenterCrop)
                    Picasso.Get().Load(new File(fileName)).CenterCrop().Resize(width, height).Transform(new RoundTransform(AppConfig.ListItemPhotoRound, AppConfig.ListItemPhotoRoundType)).Into(imageView);
                else
                    Picasso.Get().Load(new File(fileName)).CenterInside().Resize(width, height).Transform(new RoundTransform(AppConfig.ListItemPhotoRound, AppConfig.ListItemPhotoRoundType)).Into(imageView);
            }
            else
            {
                if (AppConfig.ListItemPhotoCenterCrop)
                    Picasso.Get().Load(new File(fileName)).CenterCrop().Resize(width, height).Into(imageView);
                else
                    Picasso.Get().Load(new File(fileName)).CenterInside().Resize(width, height).Into(imageView);
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in the Java-side View.Tag of the row.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public RelativeLayout vCard;
            public ImageView imgPhoto;
            public TextView lblDate;
            public TextView lblName;
            public TextView lblPrice;
            public TextView lblCurrency;
            public TextView lblSelector;
            public TextView vPaddingBottom;
            public TextView separator;
        }
    }
}
