/*
 * Shows marketing actions as swipeable pages in a ViewPager. It opens at the index in the
 * "paramPosition" extra, and an ActionForm adapter built from the same intent fills the pages.
 * While alive, it listens to AppDelegate.Sender.OnUpdateImage. A marketing-action image that
 * arrives while the form is visible is applied on the UI thread. One that arrives after OnPause is
 * held and applied on the next OnResume. The static self refers to this instance from the end of
 * OnCreate until CloseForm.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System;
using static DeliveryMobile.TabHostForm;

namespace DeliveryMobile
{
    [Activity(Label = "Акция", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ActionPageForm : Activity
    {
        public static ActionPageForm self;
        private Int32 position;
        private ViewPager vPager;
        /// <summary>
        /// True from subscription or resume until pause; it decides whether an incoming image is
        /// applied now or held for later.
        /// </summary>
        private bool isFormVisible = false;
        private bool isUpdateImage = false;
        /// <summary>
        /// Holds only the latest image that arrived while paused; each new one replaces the
        /// previous one, and pausing clears it.
        /// </summary>
        private UpdateImageProgress updateImage = null;

        private void SubscribeEvent()
        {
            // Removing the handler first keeps a second call from attaching it twice, which would
            // run every update twice.
            UnSubscribeEvent();
            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
            // Marking the form visible here makes the OnResume right after creation return early
            // from OnResumeForm, with nothing to replay.
            isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
        }

        private void OnResumeForm()
        {
            if (isFormVisible)
            {
                return;
            }

            isFormVisible = true;
            if (isUpdateImage && updateImage != null)
            {
                UpdateImage(updateImage.ItemId, updateImage.FileName);
            }
        }

        private void OnStopForm()
        {
            isFormVisible = false;
            updateImage = null;
        }

        private void UpdateImageIfNeeded(UpdateImageProgress.KindImage kind, Guid id, String fileName)
        {
            if (kind == UpdateImageProgress.KindImage.MarketingAction)
            {
                if (isFormVisible)
                {
                    RunOnUiThread(() => UpdateImage(id, fileName));
                }
                else
                {
                    updateImage = new UpdateImageProgress(kind, id, fileName);
                }

                isUpdateImage = !isFormVisible;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.view_pager);

            Window.AddFlags(WindowManagerFlags.TranslucentStatus);
            if (Util.IsLight(AppColor.ProductPhotoEmptyBG))
            {
                // Dark status-bar icons are requested only above API 23; on older versions the
                // status bar colour is darkened instead.
                if ((Int32)Android.OS.Build.VERSION.SdkInt > 23)
                {
                    Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LightStatusBar);
                }
                else
                {
                    Window.SetStatusBarColor(Util.DarkenColor(AppColor.StatusBarBG));
                }
            }

            // A missing extra reads as 0, and a negative value is clamped to 0.
            position = Intent.GetIntExtra("paramPosition", 0);
            if (position < 0)
            {
                position = 0;
            }

            vPager = FindViewById<ViewPager>(Resource.Id.vpager_ProductImage);
            // The margin setting is scaled by screen density and rounded through Int16, for
            // example 8 × 2.5 = 20 pixels.
            vPager.PageMargin = (Int32)Convert.ToInt16(AppConfig.ActionCellMarginLeft * ApplicationContext.Resources.DisplayMetrics.Density);
            vPager.Adapter = new ActionForm(this, Intent);
            vPager.SetCurrentItem(position, false);

            // 1. Сами подписываемся на этот эвент
            SubscribeEvent();
            self = this;
        }

        public void UpdateImage(Guid actionId, String fileName)
        {
            // ActionForm.UpdateImage finds the page for actionId inside the pager.
            ActionForm.UpdateImage(vPager, actionId, fileName);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            this.OverridePendingTransition(0, Resource.Animation.slide_down);
        }

        public void CloseForm()
        {
            self = null;
            Finish();
            OverridePendingTransition(0, Resource.Animation.slide_down);
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                vPager?.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override void OnResume()
        {
            base.OnResume();
            OnResumeForm();
        }

        protected override void OnPause()
        {
            base.OnPause();
            OnStopForm();
        }

        protected override void OnDestroy()
        {
            // Unsubscribing keeps the shared event source from calling into this destroyed
            // activity.
            UnSubscribeEvent();
            base.OnDestroy();
        }
    }
}
