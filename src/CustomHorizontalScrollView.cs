/*
 * A horizontal scroll view that calls the optional OnCustomScrollChanged callback after each
 * scroll position change, once the base class has updated its state; no offsets are passed.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Widget;
using Java.Util;
using System.Net.Http;

namespace DeliveryMobile
{
    public class CustomHorizontalScrollView : HorizontalScrollView
    {
        public CustomHorizontalScrollView(Context context) : base(context)
        {
        }

        public delegate void EventOnCustomScrollChanged();
        /// <summary>
        /// A plain delegate field rather than an event, so assigning it replaces any earlier
        /// listener.
        /// </summary>
        public EventOnCustomScrollChanged OnCustomScrollChanged;

        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            base.OnScrollChanged(l, t, oldl, oldt);
            OnCustomScrollChanged?.Invoke();
        }
    }
}
