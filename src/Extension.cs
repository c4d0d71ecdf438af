using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    /// <summary>
    /// The app's extension methods on views and screens.
    /// </summary>
    public static class Extension
    {
        private const long animationDuration = 300;

        #region text

        public static void SetText(this TextView view, string text)
        {
            view.Text = text;
        }

        public static string GetText(this TextView view)
        {
            return view.Text;
        }

        public static void SetHint(this TextView view, string hint)
        {
            view.Hint = hint;
        }

        public static void SetTextFont(this TextView[] views)
        {
            Util.SetTextFont(views);
        }

        /// <summary>
        /// Focuses the field with the cursor at the end and shows the keyboard.
        /// </summary>
        public static void SetFocus(this EditText view)
        {
            view.SetSelection(view.Text?.Length ?? 0);
            Util.ShowKeyboard(view);
        }

        #endregion

        #region state

        /// <summary>
        /// Shows (or, with false, removes from the layout) the view; animated fades it.
        /// </summary>
        public static void SetVisible(this View view, bool isVisible = true, bool animated = false)
        {
            var visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
            if (animated && view.Visibility != visibility)
                view.StartAnimation(new AlphaAnimation(isVisible ? 0 : 1, isVisible ? 1 : 0) { Duration = animationDuration });
            view.Visibility = visibility;
        }

        public static void SetHidden(this View view, bool animated = false)
        {
            view.SetVisible(false, animated);
        }

        public static bool IsVisible(this View view)
        {
            return view.Visibility == ViewStates.Visible;
        }

        public static bool GetVisible(this View view)
        {
            return view.IsVisible();
        }

        public static void SetEnabled(this View view, bool isEnabled)
        {
            view.Enabled = isEnabled;
        }

        public static bool IsEnabled(this View view)
        {
            return view.Enabled;
        }

        public static bool IsSelected(this View view)
        {
            return view.Selected;
        }

        /// <summary>
        /// Keeps an identity (id, code, tab name) in the view's Tag as text.
        /// </summary>
        public static void SetIdentity(this View view, object identity)
        {
            view.Tag = identity?.ToString();
        }

        public static string GetIdentity(this View view)
        {
            return view.Tag?.ToString();
        }

        #endregion

        #region images and colors

        public static void SetImage(this ImageView view, int resourceId)
        {
            view.SetImageResource(resourceId);
        }

        public static void SetImage(this ImageView view, Bitmap bitmap)
        {
            view.SetImageBitmap(bitmap);
        }

        public static void SetColor(this ImageView view, Color color)
        {
            view.SetColorFilter(color);
        }

        public static void SetBGColor(this View view, Color color)
        {
            view.SetBackgroundColor(color);
        }

        /// <summary>
        /// The pb* ImageViews are spinners: shown and turned by the preloader rotation.
        /// </summary>
        public static void StartProgressBar(this ImageView view)
        {
            view.SetVisible();
            view.StartAnimation(AnimationUtils.LoadAnimation(view.Context, Resource.Animation.preloader_rotation_animation));
        }

        public static void StopProgressBar(this ImageView view)
        {
            view.ClearAnimation();
            view.SetHidden();
        }

        #endregion

        #region tabs

        /// <summary>
        /// Index of the tab whose indicator carries the tag as identity, or -1.
        /// </summary>
        public static int GetTabIndexByTag(this TabHost host, string tag)
        {
            for (int i = 0; i < host.TabWidget.TabCount; i++)
            {
                if (host.TabWidget.GetChildAt(i).GetIdentity() == tag) return i;
            }
            return -1;
        }

        public static void SelectTabByTag(this TabHost host, string tag)
        {
            int index = host.GetTabIndexByTag(tag);
            if (index >= 0) host.CurrentTab = index;
        }

        #endregion

        /// <summary>
        /// The basket changed on this screen: recalculates the order's loyalty and tells the other
        /// screens (tab badge, basket), naming this screen as the owner.
        /// </summary>
        public static void RaiseEventChangeBasket(this Activity context, List<Basket> basketList)
        {
            AppDelegate.Sender?.RaiseEventChangeBasket(basketList, context?.GetType());
        }
    }
}
