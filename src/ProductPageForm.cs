/*
 * Shows products as swipeable pages in a ViewPager filled by a ProductForm adapter. It starts at
 * the "paramPosition" extra and checks an id list passed as a JSON array of Guids. Like the action
 * pager, it listens to AppDelegate.Sender.OnUpdateImage, here for product and sticker images. It
 * applies them on the UI thread while visible and holds the latest one while paused for the next
 * OnResume. CloseForm reports the final page back when it differs from the start page.
 * ShowOrderCheckoutForm opens checkout, going through ProfileLoginForm first when login is
 * required and retrying from OnActivityResult when that form returns.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using static DeliveryMobile.TabHostForm;

namespace DeliveryMobile
{
    [Activity(Label = "Продукт", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ProductPageForm : Activity
    {
        public static ProductPageForm self;
        private ViewPager vPager;
        private Int32 position;
        private bool isFormVisible = false;
        private bool isUpdateImage = false;
        private UpdateImageProgress updateImage = null;

        const int REQUEST_CODE_PROFILELOGINFORM = 1;

        private void SubscribeEvent()
        {
            UnSubscribeEvent();
            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
            // Marking the form visible before OnResume makes the first OnResumeForm after creation
            // return without replaying anything.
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
                // The held kind is passed along, because product and sticker images go through the
                // same ProductForm call.
                UpdateImage(updateImage.ItemId, updateImage.FileName, updateImage.Kind);
            }
        }

        private void OnStopForm()
        {
            isFormVisible = false;
            updateImage = null;
        }

        private void UpdateImageIfNeeded(UpdateImageProgress.KindImage kind, Guid id, String fileName)
        {
            // Both kinds share one held slot, so a product image held while paused is dropped if a
            // sticker image arrives after it.
            if (kind == UpdateImageProgress.KindImage.Product || kind == UpdateImageProgress.KindImage.Sticker)
            {
                if (isFormVisible)
                {
                    RunOnUiThread(() => UpdateImage(id, fileName, kind));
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
            // Dark status-bar icons are requested only when the empty-photo background is light
            // and the API is above 23; the bar is made transparent on every version.
            if (Util.IsLight(AppColor.ProductPhotoEmptyBG) && (Int32)Android.OS.Build.VERSION.SdkInt > 23)
            {
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LightStatusBar);
            }
            Window.SetStatusBarColor(Color.Transparent);


            position = Intent.GetIntExtra("paramPosition", 0);
            String productName = Intent.GetStringExtra("paramName") ?? null;
            String productCode = Intent.GetStringExtra("paramCode") ?? null;

            if (position < 0)
            {
                position = 0;
            }

            List<Guid> productIdList = null;
            try
            {
                // The id list is only checked here: it must parse as a JSON array of Guids and
                // contain at least one id; a missing extra is parsed from an empty string.
                productIdList = JsonConvert.DeserializeObject<List<Guid>>(Intent.GetStringExtra("paramProductIdList") ?? String.Empty);
            }
            catch
            {
                // At this point position already holds the clamped start page, so CloseForm sees
                // no change and sets no result.
                CloseForm(position);
            }

            if (productIdList == null || productIdList.Count == 0)
            {
                CloseForm(position);
            }

            vPager = FindViewById<ViewPager>(Resource.Id.vpager_ProductImage);
            // The margin setting is scaled by density and rounded through Int16, for example 8 × 3
            // = 24 pixels.
            vPager.PageMargin = (Int32)Convert.ToInt16(AppConfig.ActionCellMarginLeft * ApplicationContext.Resources.DisplayMetrics.Density);
            vPager.Adapter = new ProductForm(this, Intent);
            vPager.SetCurrentItem(position, false);

            // 1. Сами подписываемся на этот эвент
            SubscribeEvent();

            // 2. Метрика на событие о том, что пользователь открыл один из видов (карусели, списка, страницы группы) товаров, если для события есть условие отправки True
            if (AppConfig.External.MetricaEventListProductSelect)
            {
                // Sends the owner's phone number with the product name and code; name or code is
                // null when its extra is absent.
                Metrica.EventProductSelect(AppSettings.OwnerPhoneFull, productName, productCode);
            }
            self = this;
        }

        private void VPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            ProductForm.ViewHolder holder = null;
            for (Int32 i = 0; i < vPager.ChildCount; i++)
            {
                if (vPager.GetChildAt(i).Tag != null && vPager.GetChildAt(i).Tag is ProductForm.ViewHolder && ((ProductForm.ViewHolder)vPager.GetChildAt(i).Tag).Position == e.Position)
                {
                    holder = (ProductForm.ViewHolder)vPager.GetChildAt(i).Tag;
                }
            }

            if (holder == null)
            {
                return;
            }

            holder.sv.Post(() => holder.sv.ScrollTo(0, 0));
        }

        public void UpdateImage(Guid productId, String fileName, UpdateImageProgress.KindImage kind)
        {
            ProductForm.UpdateImage(vPager, productId, fileName, kind);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            this.OverridePendingTransition(0, Resource.Animation.slide_down);
        }

        /// <summary>
        /// position is the page being left; it is compared with the start page stored in OnCreate.
        /// </summary>
        public void CloseForm(Int32 position)
        {
            self = null;

            // Отправка результата назад чтобы подскроллить до правильной позиции в списке
            if (this.position != position)
            {
                Intent intent = new Intent();
                intent.PutExtra("paramPosition", position);
                SetResult(Result.Ok, intent);
            }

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

        public void ShowOrderCheckoutForm()
        {
            // Login is needed when orders require authorization and the bonus system is not
            // active; the login form's result comes back through OnActivityResult.
            if (!AppSettings.BonusSystem.IsActive && AppConfig.External.OrderSendAuthorizationRequired)
            {
                StartActivityForResult(new Intent(this, typeof(ProfileLoginForm)), REQUEST_CODE_PROFILELOGINFORM);
                return;
            }

            Intent intent = new Intent(this, typeof(OrderCheckoutForm));
            intent.PutExtra("paramIsSelfServiceMarker", false);
            // The basket total from DatabaseHelper is passed on as a double.
            intent.PutExtra("paramSum", Convert.ToDouble(DatabaseHelper.GetBasketSum()));


            // These extras are read from this form's intent and passed on to checkout.
            Product paramChangeBasketProductFirst = JsonConvert.DeserializeObject<Product>(Intent.GetStringExtra("paramChangeBasketProductFirst") ?? String.Empty);
            // Only extras that deserialize to a Product are forwarded, re-serialized under the
            // same keys.
            Product paramChangeBasketProductSecond = JsonConvert.DeserializeObject<Product>(Intent.GetStringExtra("paramChangeBasketProductSecond") ?? String.Empty);

            if (paramChangeBasketProductFirst != null)
            {
                intent.PutExtra("paramChangeBasketProductFirst", JsonConvert.SerializeObject(paramChangeBasketProductFirst));
            }
            if (paramChangeBasketProductSecond != null)
            {
                intent.PutExtra("paramChangeBasketProductSecond", JsonConvert.SerializeObject(paramChangeBasketProductSecond));
            }


            // Request code 0 does not match REQUEST_CODE_PROFILELOGINFORM, so OnActivityResult
            // takes no action on checkout's result.
            StartActivityForResult(intent, 0);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == REQUEST_CODE_PROFILELOGINFORM)
            {
                // If login did not change the condition, checkout is not retried; otherwise
                // ShowOrderCheckoutForm runs again and now skips the login step.
                if (AppConfig.External.OrderSendAuthorizationRequired && !AppSettings.BonusSystem.IsActive)
                {
                    return;
                }

                ShowOrderCheckoutForm();
            }
        }
    }
}
