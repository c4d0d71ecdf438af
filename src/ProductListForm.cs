using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    /// <summary>
    /// Products of one group (extras paramGroupId, paramGroupName), shown as a child of
    /// GroupListActivityGroup. The static helpers are shared with GroupListForm, which shows the
    /// whole menu as one product list when the group list is hidden.
    /// </summary>
    [Activity(Label = "Блюда", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ProductListForm : Activity
    {
        private ListView lvProduct;
        private TextView lblEmptyList;
        private Button btnOrder;
        private List<ProductEx> productList;
        private Activity context;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ProductListForm);

            // Inside the group, other screens are started from the parent so that their results
            // come back to GroupListActivityGroup.OnActivityResult.
            context = Parent ?? this;
            Util.UtilContext = context;

            Button btnBack = FindViewById<Button>(Resource.Id.btnProductListBack);
            lvProduct = FindViewById<ListView>(Resource.Id.lvProductList);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblProductListEmpty);
            btnOrder = FindViewById<Button>(Resource.Id.btnProductListOrder);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(lblEmptyList, btnOrder);

            btnBack.Text = UtilShared.ToUpper(Intent.GetStringExtra("paramGroupName") ?? AppLocalization.GroupListForm.btnBack, AppConfig.CaptionTextUpper);
            lblEmptyList.Text = AppLocalization.ProductListForm.lblEmptyList;
            btnOrder.Text = AppLocalization.BasketForm.btnOrder.ToUpper();

            btnBack.Click += (s, e) => OnBackPressed();
            btnOrder.Click += ShowOrderCheckoutActivity;
            lvProduct.ItemClick += (s, e) => ShowProductPage(context, productList, e.Position);

            var groupId = new Guid(Intent.GetStringExtra("paramGroupId") ?? Guid.Empty.ToString());
            productList = FilterProductList(DatabaseHelper.GetProductListByGroup(groupId).Select(p => new ProductEx(p, null)).ToList());
            BindProductList(context, lvProduct, productList);
            lblEmptyList.SetVisible(productList.Count == 0, true);

            AppDelegate.Sender.OnChangeBasket += ChangeBasketIfNeeded;
            UpdateOrderButton();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            AppDelegate.Sender.OnChangeBasket -= ChangeBasketIfNeeded;
        }

        public override void OnBackPressed()
        {
            if (Parent is GroupListActivityGroup group)
            {
                group.OnBackPressed();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        private void ChangeBasketIfNeeded(Type owner)
        {
            RunOnUiThread(UpdateOrderButton);
        }

        private void UpdateOrderButton()
        {
            btnOrder.SetVisible(DatabaseHelper.GetBasketCount() > 0, true);
        }

        public void ScrollToProductPosition(int position)
        {
            ScrollTo(lvProduct, position);
        }

        /// <summary>
        /// Same rule as the basket: login first when the order needs it (the group calls this
        /// again after the login), otherwise checkout with the basket's product sum.
        /// </summary>
        public void ShowOrderCheckoutActivity(object sender, EventArgs e)
        {
            if (!AppSettings.BonusSystem.IsActive && AppConfig.External.OrderSendAuthorizationRequired)
            {
                context.StartActivityForResult(new Intent(context, typeof(ProfileLoginForm)), GroupListActivityGroup.REQUEST_CODE_PROFILELOGINFORM);
                return;
            }

            var basketList = DatabaseHelper.GetBasketList().Where(x => x.ItemType == BasketItemType.Product).ToList();
            Intent intent = new Intent(context, typeof(OrderCheckoutForm));
            intent.PutExtra("paramIsSelfServiceMarker", basketList.Exists(x => x.Product.IsSelfServiceOnly));
            intent.PutExtra("paramSum", Convert.ToDouble(basketList.Sum(x => x.Sum)));
            context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.anim_alpha_in, Resource.Animation.anim_alpha_out).ToBundle());
        }

        #region Общие функции списка блюд

        /// <summary>
        /// Keeps products in the menu that are neither prohibited nor stopped at every active
        /// terminal (as the search does) and refreshes their terminal prices.
        /// </summary>
        public static List<ProductEx> FilterProductList(List<ProductEx> list)
        {
            var terminalIdList = AppSettings.TerminalIdActiveList;
            var stopList = DatabaseHelper.GetStopListByTerminal(terminalIdList).Where(s => s.Balance <= 0).Select(s => s.ProductId).ToList();

            list = list.Where(p => p.Product.IsIncludedInMenu
                && (terminalIdList == null || p.Product.ProhibitedToSaleOn == null || terminalIdList.Except(p.Product.ProhibitedToSaleOn.Select(pt => pt.TerminalId)).Any())
                && (terminalIdList == null || stopList.Count(s => s == p.Product.Id) < terminalIdList.Count)).ToList();
            list.ForEach(p =>
            {
                p.Product.PriceByTerminalUpdate();
                p.Product.ModifierDefaultSumByTerminalUpdate();
            });
            return list;
        }

        /// <summary>
        /// Sets a ProductListAdapter on the list; its basket button adds the product at once.
        /// </summary>
        public static void BindProductList(Activity context, ListView listView, List<ProductEx> list)
        {
            int width = -1, height = -1;
            if (AppConfig.ListItemPhotoWidthFullScreen)
            {
                float density = context.Resources.DisplayMetrics.Density;
                width = (int)(context.Resources.DisplayMetrics.WidthPixels - (AppConfig.ListItemMarginLeft + AppConfig.ListItemMarginRight) * density);
                height = (int)(width / AppConfig.ListItemPhotoAspect);
            }

            var adapter = new ProductListAdapter(context, list, AppConfig.AppType == "befit", false, false, width, height);
            adapter.OnBasketClick += (product, position) => AddBasket(context, list, position);
            listView.Adapter = adapter;
        }

        /// <summary>
        /// Opens the product card over the whole list (so the user can page through it); the
        /// position the card ends on comes back with request code REQUEST_CODE_PRODUCT_FORM.
        /// </summary>
        public static void ShowProductPage(Activity context, List<ProductEx> list, int position)
        {
            if (list == null || position < 0 || position >= list.Count)
            {
                return;
            }

            Intent intent = new Intent(context, typeof(ProductPageForm));
            intent.PutExtra("paramProductIdList", UtilShared.Serialized(list.Select(x => x.Product.Id)));
            intent.PutExtra("paramPosition", position);
            intent.PutExtra("paramProductId", list[position].Product.Id.ToString());
            intent.PutExtra("paramIsFromBasket", false);
            intent.PutExtra("paramCount", 1);
            context.StartActivityForResult(intent, GroupListActivityGroup.REQUEST_CODE_PRODUCT_FORM, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.up_from_bottom, Resource.Animation.hold).ToBundle());
        }

        /// <summary>
        /// Products that need a choice first open their card; the others go to the basket with
        /// their default modifiers.
        /// </summary>
        private static async void AddBasket(Activity context, List<ProductEx> list, int position)
        {
            var product = list[position].Product;
            if (product.WithModifierSwitcher || product.OpenCardBeforeBasket)
            {
                ShowProductPage(context, list, position);
                return;
            }

            try
            {
                await BasketForm.AddBasketAsync(product);
            }
            catch (Exception ex)
            {
                Util.ToastShow(ex.InnerException?.Message ?? "Не удалось добавить товар в корзину", ToastLength.Long, context);
                return;
            }

            context.RaiseEventChangeBasket(null);
            Util.ToastShow(string.Format("{0} добавлен в корзину", product.Name), ToastLength.Short, context);
        }

        public static void ScrollTo(ListView listView, int position)
        {
            if (listView?.Adapter == null || position < 0 || position >= listView.Adapter.Count)
            {
                return;
            }

            // The list item margin in pixels, minus 1, as in the search.
            int topPix = (int)Math.Truncate(AppConfig.ListItemMarginTop * listView.Context.Resources.DisplayMetrics.Density) - 1;
            DeterminedScrollTo(listView, position, topPix);
        }

        public static void DeterminedScrollTo(ListView listView, int position, int topPix)
        {
            listView?.SetSelectionFromTop(position, topPix);
        }

        #endregion
    }
}
