// Stand-in for ImageViews.Photo.PhotoView (zoomable image view): an ImageView that keeps its zoom limits.
using System;
using Android.Content;
using Android.Runtime;
using Android.Widget;

namespace ImageViews.Photo
{
    [Register("imageviews.photo.PhotoView")]
    public class PhotoView : ImageView
    {
        public PhotoView(Context context) : base(context) { }

        public float MinimumScale { get; set; } = 1;
        public float MaximumScale { get; set; } = 3;
    }
}
