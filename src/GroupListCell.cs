/*
 * Renders one product group as a tappable photo card with a caption. UpdateCell sizes the card and
 * tags it with the group id. It then stores size and rounding in a ViewHolder on the image, starts
 * the photo load and styles the caption from AppConfig settings. LoadImage is the shared Picasso
 * loader, also used by ActionPageAdapter; on success or failure it sets scale type, background and
 * caption visibility. ReloadImage reads the ViewHolder back, so a later reload reuses the sizes
 * UpdateCell chose.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Square.Picasso;
using System;
using System.IO;
using static Android.Widget.RelativeLayout;

namespace DeliveryMobile
{
    public class GroupListCell : LinearLayout
    {
        public delegate void eOnItemClick(Guid id);
        public event eOnItemClick OnItemClick;
        private readonly Activity context;

        /// <summary>
        /// The layout is inflated once here; UpdateCell only looks up and restyles its children, so
        /// one cell can be updated for another group.
        /// </summary>
        public GroupListCell(Activity context) : base(context)
        {
            this.context = context;
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.listitem_group_cell, null);
            AddView(view);
        }

        /// <summary>
        /// Per-image state stored in the image tag; it derives from Java.Lang.Object because view
        /// tags hold Java objects. ReloadImage reads the sizes, round and roundType from it.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public Guid id;

            public int viewPhotoWidth;

            public int viewPhotoHeight;

            public int marginLeft;

            public int marginRight;

            public float round;

            public string roundType;
        }

        public void UpdateCell(Group group, int viewPhotoWidth, int viewPhotoHeight, int marginLeft, int marginRight)
        {
            // Raises OnItemClick with the id parsed from the card tag set below, so that tag must
            // always hold a Guid string.
            void vCard_Click(object sender, EventArgs v) => OnItemClick?.Invoke(new Guid(((RelativeLayout)sender).Tag.ToString()));

            SetGravity(GravityFlags.CenterHorizontal);

            // The cell wraps its content in both directions (-2); the card inside sets the real
            // size.
            var layoutParams = new LayoutParams(-2, -2);
            this.LayoutParameters = layoutParams;
            this.RequestLayout();

            var vCard = FindViewById<RelativeLayout>(Resource.Id.vCard);

            // The card gets exactly the photo size plus side margins; for example 300 by 200 with
            // 8 on each side takes 316 pixels of width.
            var layoutParams1 = new LinearLayout.LayoutParams(viewPhotoWidth, viewPhotoHeight);
            layoutParams1.SetMargins(marginLeft, 0, marginRight, 0);
            vCard.LayoutParameters = layoutParams1;
            vCard.RequestLayout();

            vCard.Tag = group.Id.ToString();
            // Removing first keeps at most one subscription when the same cell is updated again.
            vCard.Click -= vCard_Click;
            vCard.Click += vCard_Click;

            var lblName = FindViewById<TextView>(Resource.Id.lblName);

            var imgPhoto = FindViewById<ImageView>(Resource.Id.imgPhoto);
            imgPhoto.Tag = new ViewHolder()
            {
                id = group.Id,
                viewPhotoWidth = viewPhotoWidth,
                viewPhotoHeight = viewPhotoHeight,
                marginLeft = marginLeft,
                marginRight = marginRight,
                round = AppConfig.ListItemGroupPhotoRound,
                roundType = AppConfig.ListItemGroupPhotoRoundType
            };

            // Set when the file exists and a load has started, not when the load succeeded;
            // Picasso finishes later.
            var photoLoaded = false;

            if (group.IsImageExist)
            {
                var fileName = DatabaseHelper.GetPhotoFileName(group.Id, group.ImageId);

                if (DatabaseHelper.CheckPhoto(fileName))
                {
                    LoadImage(imgPhoto, fileName, viewPhotoWidth, viewPhotoHeight, AppConfig.ListItemGroupPhotoRound, AppConfig.ListItemGroupPhotoRoundType, lblName);
                    photoLoaded = true;
                }
                else
                {
                    // With center crop on, the placeholder is fitted instead so it is not cropped;
                    // LoadImage switches back to cropping on success.
                    if (AppConfig.ListItemGroupPhotoCenterCrop)
                    {
                        imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
                    }

                    imgPhoto.SetImageResource(Resource.Drawable.no_photo);
                }
            }
            else
            {
                // Cancels any Picasso load still pending into this view from an earlier group, so
                // it cannot land on top of the placeholder.
                Picasso.Get().CancelRequest(imgPhoto);

                if (AppConfig.ListItemGroupPhotoCenterCrop)
                {
                    imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
                }

                imgPhoto.SetImageResource(Resource.Drawable.no_photo);
            }

            // The early return also skips all caption styling below. If the started load later
            // fails, LoadImage's error callback shows the label again without that styling.
            if (AppConfig.External.GroupNameHidden && group.IsImageExist && photoLoaded)
            {
                lblName.SetHidden(true);
                return;
            }

            // Rules are added to the label's current layout params: "bottom" aligns the caption's
            // bottom with the photo and "center" centers it vertically. The horizontal setting
            // works the same way with right and center, and other values keep the layout's
            // placement.
            if (AppConfig.ListItemCaptionVerticalAlign == "bottom")
            {
                var layoutParams2 = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                layoutParams2.AddRule(LayoutRules.AlignBottom, imgPhoto.Id);
                lblName.LayoutParameters = layoutParams2;
            }
            else if (AppConfig.ListItemCaptionVerticalAlign == "center")
            {
                var layoutParams2 = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                layoutParams2.AddRule(LayoutRules.CenterVertical);
                lblName.LayoutParameters = layoutParams2;
            }

            if (AppConfig.ListItemCaptionHorizontalAlign == "right")
            {
                var layoutParams2 = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                layoutParams2.AddRule(LayoutRules.AlignRight, imgPhoto.Id);
                lblName.LayoutParameters = layoutParams2;
            }
            else if (AppConfig.ListItemCaptionHorizontalAlign == "center")
            {
                var layoutParams2 = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                layoutParams2.AddRule(LayoutRules.CenterHorizontal);
                lblName.LayoutParameters = layoutParams2;
            }

            // -1 stretches the caption to the parent width and -2 wraps its text; any other value
            // leaves the width from the layout.
            if (AppConfig.ListItemCaptionWidth.Equals(-1f))
            {
                var layoutParams2 = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                layoutParams2.Width = -1;
                lblName.LayoutParameters = layoutParams2;
            }
            else if (AppConfig.ListItemCaptionWidth.Equals(-2f))
            {
                var layoutParams2 = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                layoutParams2.Width = -2;
                lblName.LayoutParameters = layoutParams2;
            }

            lblName.RequestLayout();

            Util.SetTextFont(AppConfig.ListItemCaptionTextFont, AppConfig.FontSizeListItemCaptionText, AppConfig.ListItemCaptionTextBold, lblName);

            // The comparison ignores case, and any value other than center or right gives left
            // alignment.
            if (AppConfig.ListItemCaptionTextAlign.ToLower() == "center")
            {
                lblName.Gravity = GravityFlags.CenterHorizontal;
            }
            else if (AppConfig.ListItemCaptionTextAlign.ToLower() == "right")
            {
                lblName.Gravity = GravityFlags.Right;
            }
            else
            {
                lblName.Gravity = GravityFlags.Left;
            }

            // A null name stays null; otherwise the name goes through UtilShared.ToUpper with the
            // CategoryTextUpper setting.
            lblName.Text = group.Name is null ? null : UtilShared.ToUpper(group.Name, AppConfig.CategoryTextUpper);

            // A caption background is drawn only for a positive radius. The setting is scaled by
            // screen density, so 8 on a density-2 screen gives 16 pixels.
            if (AppConfig.ListItemCaptionRound > 0f)
            {
                var rounded = AppConfig.ListItemCaptionRound * Resources.DisplayMetrics.Density;

                var cornerRadii = new PaintDrawable(AppColor.ListItemCaptionBG);

                // SetCornerRadii takes x and y pairs for top-left, top-right, bottom-right and
                // bottom-left, so "left" rounds top-left and bottom-left and "right" the middle
                // two corners. Any other type rounds all four corners.
                switch (AppConfig.ListItemCaptionRoundType)
                {
                    case "top":
                        cornerRadii.SetCornerRadii(new float[] { rounded, rounded, rounded, rounded, 0, 0, 0, 0 });
                        break;
                    case "bottom":
                        cornerRadii.SetCornerRadii(new float[] { 0, 0, 0, 0, rounded, rounded, rounded, rounded });
                        break;
                    case "left":
                        cornerRadii.SetCornerRadii(new float[] { rounded, rounded, 0, 0, 0, 0, rounded, rounded });
                        break;
                    case "right":
                        cornerRadii.SetCornerRadii(new float[] { 0, 0, rounded, rounded, rounded, rounded, 0, 0 });
                        break;
                    default:
                        cornerRadii.SetCornerRadius(rounded);
                        break;
                }

                lblName.Background = cornerRadii;
            }

            // Set explicitly because an earlier update of this cell may have hidden the label.
            lblName.SetVisible(true);
            lblName.RequestLayout();
        }

        /// <summary>
        /// Loads a local photo file through Picasso, resized to width by height and center-cropped
        /// or fitted inside depending on ListItemGroupPhotoCenterCrop. Whether the rounding
        /// transform runs depends on the global ListItemGroupPhotoRound being positive; round and
        /// roundType only set its radius and corners. A null view returns at once.
        /// </summary>
        public static void LoadImage(ImageView imageView, string fileName, int width, int height, float round, string roundType, TextView lblName = null)
        {
            if (imageView is null)
            {
                return;
            }

            try
            {
                if (AppConfig.ListItemGroupPhotoRound > 0f)
                {
                    if (AppConfig.ListItemGroupPhotoCenterCrop)
                    {
                        // On success the view switches to center-crop scaling when enabled, drops
                        // its background and shows the caption unless group names are hidden. On
                        // error it shows a fitted placeholder over the card background and always
                        // shows the caption.
                        Picasso.Get().Load(new Java.IO.File(fileName)).Resize(width, height).CenterCrop()
                            .Transform(new RoundTransform(round, roundType))
                            .Into(imageView, new Action(() =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                                }

                                imageView.SetBackgroundResource(Android.Resource.Color.Transparent);
                                lblName?.SetVisible(!AppConfig.External.GroupNameHidden);
                            }), new Action<Java.Lang.Exception>((exception) =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                                }

                                imageView.SetBackgroundResource(Resource.Drawable.delivery_card_bg);
                                imageView.SetImage(Resource.Drawable.no_photo);
                                lblName?.SetVisible(true);
                            }));
                    }
                    else
                    {
                        // Same callbacks as the cropped branch; only the resize mode differs.
                        Picasso.Get().Load(new Java.IO.File(fileName)).Resize(width, height).CenterInside()
                            .Transform(new RoundTransform(round, roundType))
                            .Into(imageView, new Action(() =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                                }

                                imageView.SetBackgroundResource(Android.Resource.Color.Transparent);
                                lblName?.SetVisible(!AppConfig.External.GroupNameHidden);
                            }), new Action<Java.Lang.Exception>((exception) =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                                }

                                imageView.SetBackgroundResource(Resource.Drawable.delivery_card_bg);
                                imageView.SetImage(Resource.Drawable.no_photo);
                                lblName?.SetVisible(true);
                            }));
                    }
                }
                else
                {
                    // Without rounding, the same crop-or-fit choice is made with no Transform
                    // step.
                    if (AppConfig.ListItemGroupPhotoCenterCrop)
                    {
                        Picasso.Get().Load(new Java.IO.File(fileName)).Resize(width, height).CenterCrop()
                            .Into(imageView, new Action(() =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                                }

                                imageView.SetBackgroundResource(Android.Resource.Color.Transparent);
                                lblName?.SetVisible(!AppConfig.External.GroupNameHidden);
                            }), new Action<Java.Lang.Exception>((exception) =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                                }

                                imageView.SetBackgroundResource(Resource.Drawable.delivery_card_bg);
                                imageView.SetImage(Resource.Drawable.no_photo);
                                lblName?.SetVisible(true);
                            }));
                    }
                    else
                    {
                        Picasso.Get().Load(new Java.IO.File(fileName)).Resize(width, height).CenterInside()
                            .Into(imageView, new Action(() =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                                }

                                imageView.SetBackgroundResource(Android.Resource.Color.Transparent);
                                lblName?.SetVisible(!AppConfig.External.GroupNameHidden);
                            }), new Action<Java.Lang.Exception>((exception) =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                                }

                                imageView.SetBackgroundResource(Resource.Drawable.delivery_card_bg);
                                imageView.SetImage(Resource.Drawable.no_photo);
                                lblName?.SetVisible(true);
                            }));
                    }
                }
            }
            catch
            {
                // Exceptions thrown while building or starting the request get the same
                // placeholder handling as the asynchronous error callback.
                if (AppConfig.ListItemGroupPhotoCenterCrop)
                {
                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                }

                imageView.SetBackgroundResource(Resource.Drawable.delivery_card_bg);
                imageView.SetImage(Resource.Drawable.no_photo);
                lblName?.SetVisible(true);
            }
        }

        /// <summary>
        /// Repeats this cell's load with the given file, using the size and rounding UpdateCell
        /// saved. It does nothing when the image view or its ViewHolder is missing, so it only has
        /// an effect after UpdateCell.
        /// </summary>
        public void ReloadImage(string fileName)
        {
            var imgPhoto = FindViewById<ImageView>(Resource.Id.imgPhoto);

            if (imgPhoto is null)
            {
                return;
            }

            var viewHolder = (ViewHolder)imgPhoto.Tag;

            if (viewHolder is null)
            {
                return;
            }

            LoadImage(imgPhoto, fileName, viewHolder.viewPhotoWidth, viewHolder.viewPhotoHeight, viewHolder.round, viewHolder.roundType, FindViewById<TextView>(Resource.Id.lblName));
        }
    }
}
