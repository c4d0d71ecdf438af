/*
 * A ViewPager whose swiping can be switched off. While paging is disabled, both touch handlers
 * return false, so the pager neither intercepts nor consumes gestures and they stay with its
 * children.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Util;

namespace DeliveryMobile
{
    /// <summary>
    /// The registered Java name lets layout files refer to this class by that name.
    /// </summary>
    [Register("com.deliverymobile.views.CustomViewPager")]
    public class CustomViewPager : ViewPager
    {
        private bool enabled;

        public CustomViewPager(Context context, IAttributeSet attribute)
            : base(context, attribute)
        {
            enabled = true;
        }

        public CustomViewPager(Context context)
            : base(context)
        {
            enabled = true;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (enabled)
            {
                return base.OnTouchEvent(e);
            }

            return false;
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (enabled)
            {
                return base.OnInterceptTouchEvent(ev);
            }

            return false;
        }

        /// <summary>
        /// Only touch handling is gated, so pages can still be changed from code.
        /// </summary>
        public void SetPagingEnabled(bool enabled)
        {
            this.enabled = enabled;
        }
    }
}
