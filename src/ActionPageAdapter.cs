/*
 * Builds one ViewPager page per marketing action. InstantiateItem inflates a card, fills in its
 * name and photo, tags its views with the action id and adds the card to the container.
 * DestroyItem removes the card again. Each page is keyed by its own view, which IsViewFromObject
 * relies on. Tapping a card's button raises OnItemClick with the action id parsed back from the
 * button tag.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    public class ActionPageAdapter : PagerAdapter
    {
        public delegate void eOnItemClick(Guid id);
        public event eOnItemClick OnItemClick;
        private readonly Context context;
        private readonly List<MarketingAction> actionList;
        /// <summary>
        /// Fraction of the pager width each page takes, returned by GetPageWidth; for example 0.8
        /// leaves a fifth of the next page visible.
        /// </summary>
        private readonly float scale;

        public int ViewPhotoWidth { get; }

        public int ViewPhotoHeight { get; }

        public ActionPageAdapter(Context context, List<MarketingAction> actionList, int viewPhotoWidth, int viewPhotoHeight, float scale)
        {
            this.context = context;
            this.actionList = actionList;
            ViewPhotoWidth = viewPhotoWidth;
            ViewPhotoHeight = viewPhotoHeight;
            this.scale = scale;
        }

        public override int Count => actionList?.Count ?? 0;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            // Positions past the end of the list give no page instead of throwing.
            if (actionList == null || actionList.Count <= position)
            {
                return null;
            }

            var action = actionList[position];

            var view = LayoutInflater.From(context).Inflate(Resource.Layout.listitem_action_cell, container, false);

            var btnView = view.FindViewById<TextView>(Resource.Id.btnView);
            // Ids are kept as strings in view tags; the click handler turns the button tag back
            // into a Guid, so the tag must hold a valid Guid string.
            btnView.Tag = action.Id.ToString();

            var vLayout = view.FindViewById<LinearLayout>(Resource.Id.vLayout);
            vLayout.Tag = action.Id.ToString();

            var lblName = view.FindViewById<TextView>(Resource.Id.lblName);
            Util.SetTextFont(lblName);
            lblName.Text = action.Name;

            var imgPhoto = view.FindViewById<ImageView>(Resource.Id.imgPhoto);
            imgPhoto.Tag = action.SmallImageId.ToString();
            // Width matches the parent (-1) and height is fixed to ViewPhotoHeight, so every card
            // photo has the same height whatever the image size.
            var layoutParams = new RelativeLayout.LayoutParams(-1, ViewPhotoHeight);
            imgPhoto.LayoutParameters = layoutParams;
            imgPhoto.RequestLayout();

            // Removing before adding keeps at most one subscription of this handler on the button.
            btnView.Click -= OnClick;
            btnView.Click += OnClick;
            void OnClick(object sender, EventArgs l) => OnItemClick?.Invoke(new Guid(((TextView)sender).Tag.ToString()));

            // A photo is loaded only when the action reports an image and the file exists locally;
            // in every other case the image is cleared.
            if (action.IsImageExist)
            {
                var fileName = DatabaseHelper.GetPhotoFileName(action.Id, action.SmallImageId);

                if (DatabaseHelper.CheckPhoto(fileName))
                {
                    GroupListCell.LoadImage(imgPhoto, fileName, ViewPhotoWidth, ViewPhotoHeight, AppConfig.ActionCellRound, "all");
                }
                else
                {
                    imgPhoto.SetImageBitmap(null);
                }
            }
            else
            {
                imgPhoto.SetImageBitmap(null);
            }

            container.AddView(view);

            return view;
        }

        [Obsolete]
        public override void DestroyItem(View container, int position, Java.Lang.Object @object)
        {
            container.JavaCast<ViewPager>().RemoveView(@object as View);
        }

        public override float GetPageWidth(int position) => scale;

        /// <summary>
        /// InstantiateItem returns the page view itself as the key, so a reference comparison is
        /// enough.
        /// </summary>
        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => view == @object;

        /// <summary>
        /// Loads a card photo from a file. When the file is missing it shows the card background
        /// drawable, whereas InstantiateItem leaves the image empty in that case.
        /// </summary>
        public static void ReloadImage(ImageView imgPhoto, string fileName, int viewPhotoWidth, int viewPhotoHeight)
        {
            if (DatabaseHelper.CheckPhoto(fileName))
            {
                GroupListCell.LoadImage(imgPhoto, fileName, viewPhotoWidth, viewPhotoHeight, AppConfig.ActionCellRound, "all");
            }
            else
            {
                imgPhoto.SetImageResource(Resource.Drawable.delivery_card_bg);
            }
        }
    }
}
