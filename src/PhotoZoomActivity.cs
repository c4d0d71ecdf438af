/*
 * Shows one stored photo full screen with pinch-zoom, using the file name passed in the
 * paramPhotoFileName extra. The close button finishes the activity with a fade-out animation. If
 * the extra is missing or the photo cannot be loaded, the screen stays open with no image.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using ImageViews.Photo;
using System;

namespace DeliveryMobile
{
    [Activity(Label = "Photo", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PhotoZoomActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            void btnClose_Click(object sender, EventArgs g)
            {
                Finish();
                OverridePendingTransition(0, Resource.Animation.FormShadowOut);
            }

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.PhotoZoom);

            Window.AddFlags(WindowManagerFlags.TranslucentStatus);
            // The light status bar flag is set only when the photo background is not light and the
            // device's API level is above 23.
            if (!Util.IsLight(AppColor.PhotoFullscreenBG))
            {
                if ((int)Android.OS.Build.VERSION.SdkInt > 23)
                {
                    Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
                }
            }

            Button btnClose = FindViewById<Button>(Resource.Id.btnClose);
            PhotoView imageView = FindViewById<PhotoView>(Resource.Id.imageView);

            btnClose.Click -= btnClose_Click;
            btnClose.Click += btnClose_Click;

            String photoFileName = Intent.GetStringExtra("paramPhotoFileName") ?? null;
            if (photoFileName == null)
            {
                return;
            }

            // The photo is loaded at the app's full image size setting. A null bitmap leaves the
            // view empty.
            Android.Graphics.Bitmap bitmap = DatabaseHelper.GetPhoto(photoFileName, AppSettings.ImageSizeFull);
            if (bitmap == null)
            {
                return;
            }

            imageView.SetImageBitmap(bitmap);
            // Zoom is limited to the range from the original size up to four times that size.
            imageView.MinimumScale = 1;
            imageView.MaximumScale = 4;
        }
    }
}
