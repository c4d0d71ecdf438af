/*
 * Shows menu groups as cards with a photo, a name and a description, reusing rows through a
 * ViewHolder. A photo is loaded through Picasso only when the group has one and its file exists
 * locally; otherwise the placeholder is shown. Groups not included in the menu are drawn in
 * grayscale at half opacity. The first card is padded down by the status bar height, which is
 * measured once in the constructor.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Square.Picasso;
using Java.IO;

namespace DeliveryMobile
{
    public class DepartmentListAdapter : BaseAdapter<Group>
    {
        public class ViewHolder : Java.Lang.Object
        {
            public LinearLayout vCard;
            public ImageView imgPhoto;
            public TextView lblName;
            public TextView lblDescription;
        }

        private readonly List<Group> items;
        /// <summary>
        /// Stays 0 unless the platform's status_bar_height dimension is found and is positive.
        /// </summary>
        private readonly int vTopPadding = 0;
        public int imageWidth;
        public int imageHeight;

        public DepartmentListAdapter(Activity context, List<Group> items, int imageWidth, int imageHeight) : base()
        {
            this.items = items;
            this.imageWidth = imageWidth;
            this.imageHeight = imageHeight;
            // GetIdentifier returns 0 when the resource does not exist, so the check below keeps
            // the padding at 0 in that case.
            int statusBarHeightID = context.Resources.GetIdentifier("status_bar_height", "dimen", "android");
            if (statusBarHeightID > 0)
            {
                int statusBarHeight = context.Resources.GetDimensionPixelSize(statusBarHeightID);
                if (statusBarHeight > 0)
                {
                    vTopPadding = statusBarHeight;
                }
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Group this[int position]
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
            ViewHolder holder;
            if (convertView == null) 
            {
                holder = new ViewHolder();
                convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.MenuPickerCell, null);
                holder.vCard = convertView.FindViewById<LinearLayout>(Resource.Id.vCard);
                holder.imgPhoto = convertView.FindViewById<ImageView>(Resource.Id.imgPhoto);
                holder.lblName = convertView.FindViewById<TextView>(Resource.Id.lblName);
                holder.lblDescription = convertView.FindViewById<TextView>(Resource.Id.lblDescription);
                // Copies the existing layout params and changes only the height, so the photo
                // keeps the XML's width and margins and takes the height the caller passed in.
                holder.imgPhoto.LayoutParameters = new LinearLayout.LayoutParams(holder.imgPhoto.LayoutParameters) { Height = imageHeight };
                holder.imgPhoto.RequestLayout();
                Util.SetTextFont(AppConfig.CaptionTextFont, true, new TextView[] { holder.lblName });
                Util.SetTextFont(new TextView[] { holder.lblDescription });
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            Group group = items[position];
            bool isLoadedImage = false;
            if (group.IsImageExist)
            {
                // The third argument is passed as 0. CheckPhoto then confirms the file is present
                // before Picasso is asked to load it.
                var fileName = DatabaseHelper.GetPhotoFileName(group.Id, group.ImageId, 0);
                if (fileName != null && DatabaseHelper.CheckPhoto(fileName))
                {
                    LoadImage(holder.imgPhoto, fileName, imageWidth, imageHeight);
                    isLoadedImage = true;
                }
            }
            if (!isLoadedImage)
            {
                // A pending Picasso load is cancelled first; otherwise a recycled row could later
                // receive the image of a row it showed before.
                Picasso.Get().CancelRequest(holder.imgPhoto);
                holder.imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
                holder.imgPhoto.SetImageResource(Resource.Drawable.placeholder);
            }

            holder.lblName.Text = group.Name;
            holder.lblDescription.Text = group.Description;

            // Grayscale is set on or off for every row, so a recycled view does not keep the
            // effect from an earlier group.
            Util.SetGrayscale(holder.imgPhoto, !group.IsIncludedInMenu);
            holder.vCard.Alpha = !group.IsIncludedInMenu ? 0.5f : 1f;

            // The top padding is reset to 0 for all rows except the first, again because views are
            // recycled.
            holder.vCard.SetPadding(0, position == 0 ? vTopPadding : 0, 0, 0);

            return convertView;
        }

        /// <summary>
        /// A width or height of -1 falls back to the ActionCellWidth or ActionCellHeight dimension
        /// resource. For example, calling this with only a file name uses both resource sizes.
        /// Picasso then crops the image to that size and rounds its corners before placing it in
        /// the view.
        /// </summary>
        public static void LoadImage(ImageView imageView, string fileName, int width = -1, int height = -1)
        {
            if (imageView == null)
            {
                return;
            }

            if (width == -1)
            {
                width = (int)imageView.Context.Resources.GetDimension(Resource.Dimension.ActionCellWidth);
            }

            if (height == -1)
            {
                height = (int)imageView.Context.Resources.GetDimension(Resource.Dimension.ActionCellHeight);
            }

            imageView.SetScaleType(ImageView.ScaleType.CenterCrop); // Для CenterCrop ширину і висоту потрібно вказати
            Picasso
                .Get()
                .Load(new File(fileName))
                .CenterCrop()
                .Resize(width, height)
                .Transform(new RoundTransform(AppConfig.ActionCellRound, "all"))
                .Into(imageView);
        }
    }
}
