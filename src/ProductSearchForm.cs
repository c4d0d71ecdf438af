/*
 * Searches the menu of the active department by product name and description as the user types.
 * OnCreate starts an async load that keeps only products sold on at least one active terminal and
 * not stopped on all of them. Each text change rebuilds searchList and a new ProductListAdapter,
 * and ListAnalise then switches between the list and the empty label. Tapping a row opens
 * ProductPageForm, and its result scrolls the list back. The adapter's basket button merges the
 * product into the stored basket. Image-update events are applied at once while the form is
 * visible, and are queued and replayed after a pause.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;

namespace DeliveryMobile
{
    [Activity(Label = "Поиск блюд", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ProductSearchForm : Activity
    {
        /// <summary>
        /// productList holds the filtered menu and stays null until LoadProductListAsync finishes.
        /// searchList holds the current matches, or null when the query is shorter than two
        /// characters.
        /// </summary>
        private List<ProductEx> productList;
        private List<ProductEx> searchList;

        private ListView lvProduct;
        private TextView lblEmptyList;
        private EditText eSearch;
        private ImageView pbRefresh;
        private ImageView btnClear;
        private EventHandler btnBack_Click;
        private EventHandler btnClear_Click;
        
        private Activity context;

        /// <summary>
        /// This flag blocks item clicks while a product page is being opened, and for one second
        /// afterwards.
        /// </summary>
        private bool clickItem = false;

        /// <summary>
        /// Points to the live instance from the end of OnCreate until CloseForm.
        /// </summary>
        public static ProductSearchForm self = null;
        /// <summary>
        /// isFormVisible is set by SubscribeEvent and OnResume and cleared by OnPause.
        /// isUpdateImage records that a product image event arrived while the form was hidden.
        /// </summary>
        private bool isFormVisible = false;
        private bool isUpdateImage = false;

        private List<TabHostForm.UpdateImageProgress> updateImageList = new List<TabHostForm.UpdateImageProgress>();

        private ConfigExternal configExternal;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.listbox_search);

            // For a light status bar colour, API 24 and above switch to dark status icons. Older
            // versions darken the bar colour instead so that light icons stay readable.
            if (Util.IsLight(AppColor.StatusBarBG))
            {
                if ((int)Android.OS.Build.VERSION.SdkInt > 23)
                {
                    Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
                }
                else
                {
                    Window.SetStatusBarColor(Util.DarkenColor(AppColor.StatusBarBG));
                }
            }

            // When the activity is hosted inside an activity group, Parent is used as the context
            // for the product page intent and its animation.
            context = Parent ?? this;
            Util.UtilContext = this;
            configExternal = AppConfig.External;

            ImageView btnBack = FindViewById<ImageView>(Resource.Id.btnBack);
            RelativeLayout llMain = FindViewById<RelativeLayout>(Resource.Id.llPopupSearch);
            eSearch = FindViewById<EditText>(Resource.Id.eSearch);
            lvProduct = FindViewById<ListView>(Resource.Id.lvProductSearch);
            pbRefresh = FindViewById<ImageView>(Resource.Id.img_loader_productsearch);
            lblEmptyList = FindViewById<TextView>(Resource.Id.productSearchEmptyList);
            btnClear = FindViewById<ImageView>(Resource.Id.btnClear);

            Extension.SetColor(pbRefresh, AppColor.FormTextListView);

            Util.SetTextFont(eSearch, lblEmptyList);

            if (AppConfig.CaptionImageBG)
                FindViewById<ImageView>(Resource.Id.imgProductSearchBG).Visibility = ViewStates.Visible;

            llMain.Click -= HideKeyboard;
            llMain.Click += HideKeyboard;

            eSearch.Hint = "Поиск...";
            lblEmptyList.Text = "Список блюд пуст";
            float density = this.ApplicationContext.Resources.DisplayMetrics.Density;
            LoadProductListAsync();

            // The lambdas are cached in fields so that each -= below removes the same delegate
            // instance that an earlier += added. A freshly created lambda would not match.
            if (btnBack_Click == null) btnBack_Click = (object sender, EventArgs e) =>
            {
                CloseForm();
            };

            btnBack.Click -= btnBack_Click;
            btnBack.Click += btnBack_Click;

            eSearch.TextChanged -= eSearch_TextChanged;
            eSearch.TextChanged += eSearch_TextChanged;

            if (btnClear_Click == null) btnClear_Click = (object sender, EventArgs e) =>
            {
                eSearch.Text = string.Empty;
            };
            
            btnClear.Click -= btnClear_Click;
            btnClear.Click += btnClear_Click;

            SubscribeEvent();
            self = this;
        }

        private void HideKeyboard(object sender, EventArgs e)
        {
            Util.HideKeyboard(this);
        }

        private void eSearch_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Queries of fewer than two characters clear the results instead of searching.
            if(string.IsNullOrEmpty(eSearch.Text) || eSearch.Text.Length < 2)
            {
                searchList = null;
                ListAnalise();
                return;
            }

            // Text typed before the load finishes leaves the results untouched.
            if (productList == null) return;

            // Matching is case-insensitive. Name matches come first, then description matches, and
            // Union drops the repeats, so a product matching in both fields appears once, in the
            // name position.
            searchList = productList.Where(x => UtilShared.IsNotNull(x.Product.Name) && x.Product.Name.ToLower().Contains(eSearch.Text.ToLower())).Union(productList.Where(x => UtilShared.IsNotNull(x.Product.Description) && x.Product.Description.ToLower().Contains(eSearch.Text.ToLower()))).ToList();

            string groupParentName = "string.Empty";
            foreach (ProductEx productEx in searchList)
            {
                if (productEx.Product.ParentGroupName != groupParentName) productEx.IsFirstInGroup = true;
                else productEx.IsFirstInGroup = false;
                groupParentName = productEx.Product.ParentGroupName;
            }
                        
            // The old adapter's basket handler is detached before the adapter is replaced, so it
            // stops calling AddBasket.
            if (lvProduct.Adapter != null)
            {
                ((ProductListAdapter)lvProduct.Adapter).OnBasketClick -= AddBasket;
                lvProduct.Adapter = null;
            }
            
            // Both sizes stay -1 unless full-screen photos are configured. Example: a 1080 px
            // screen, 8 + 8 margin and density 3 give width 1080 - 48 = 1032, and an aspect of 1.5
            // gives height 688.
            int width = -1;
            int height = -1;
            if (AppConfig.ListItemPhotoWidthFullScreen)
            {
                float density = Resources.DisplayMetrics.Density;
                width = (int)((Resources.DisplayMetrics.WidthPixels - (AppConfig.ListItemMarginLeft + AppConfig.ListItemMarginRight) * density));
                height = (int)(width / AppConfig.ListItemPhotoAspect);
            }


            lvProduct.Adapter = new ProductListAdapter(this, searchList, AppConfig.AppType == "befit", false, false, width, height);
            ((ProductListAdapter)lvProduct.Adapter).OnBasketClick += AddBasket;

            ListAnalise();
            eSearch.RequestFocus();
        }

        /// <summary>
        /// This method is async void, so OnCreate continues while the data loads. The progress
        /// image spins and the list and empty label stay hidden until the load completes.
        /// </summary>
        private async void LoadProductListAsync()
        {
            Extension.StartProgressBar(pbRefresh);
            lblEmptyList.Visibility = ViewStates.Gone;
            lvProduct.Visibility = ViewStates.Gone;
            eSearch.Text = string.Empty;
            btnClear.Visibility = ViewStates.Gone;

            productList = await DatabaseHelper.GetProductExListByDepatmentAsync(AppSettings.Region, AppSettings.DepartmentIdActive, AppSettings.OrderTypeActive);

            var terminalIdList = AppSettings.TerminalIdActiveList;

            // The result is a list of product ids with a balance of zero or less, one entry per
            // matching stop-list row.
            var stopList = DatabaseHelper.GetStopListByTerminal(terminalIdList).Where(s => s.Balance <= 0).Select(s => s.ProductId).ToList();
            
            // A product is kept when it is in the menu, when at least one active terminal is
            // missing from its ProhibitedToSaleOn list, and when its stop-list entries number
            // fewer than the active terminals. Example: with two terminals, a product stopped on
            // one gives 1 < 2 and is kept, while one stopped on both gives 2 and is dropped. A
            // null terminal list skips both terminal checks.
            productList = productList.Where(p => p.Product.IsIncludedInMenu && (terminalIdList == null || p.Product.ProhibitedToSaleOn == null || terminalIdList.Except(p.Product.ProhibitedToSaleOn.Select(pt => pt.TerminalId)).Any()) && (terminalIdList == null || stopList == null || stopList.Count == 0 || stopList.Count(s => s == p.Product.Id) < terminalIdList.Count)).ToList();
            // Prices and default modifier sums are refreshed per terminal before anything reads
            // GetPriceByTerminal in AddBasketAsync.
            productList.ForEach(productEx =>
            {
                productEx.Product.PriceByTerminalUpdate();
                productEx.Product.ModifierDefaultSumByTerminalUpdate();
            });

            lvProduct.ItemClick -= listView_ItemClick;
            lvProduct.ItemClick += listView_ItemClick;

            Extension.StopProgressBar(pbRefresh);
            eSearch.RequestFocus();
            Util.ShowKeyboard(this);
            ListAnalise();
        }
        private void ListAnalise()
        {
            // The empty label shows when there are no matches or the query is under two
            // characters. The clear button shows only for a query of at least two characters, and
            // the label text then tells which of the two cases applies.
            if ((searchList == null || searchList.Count == 0) || UtilShared.IsNull(eSearch.Text) || eSearch.Text.Length < 2)
            {
                lblEmptyList.Visibility = ViewStates.Visible;
                lvProduct.Visibility = ViewStates.Gone;
            }
            else
            {
                lblEmptyList.Visibility = ViewStates.Gone;
                lvProduct.Visibility = ViewStates.Visible;
            }

            btnClear.Visibility = string.IsNullOrEmpty(eSearch.Text) || eSearch.Text.Length < 2 ? ViewStates.Gone : ViewStates.Visible;
            lblEmptyList.Text = btnClear.Visibility == ViewStates.Gone ? "Определите условия поиска" : "Список блюд пуст";
        }
        protected void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (clickItem) return;
            clickItem = true;
            try
            {
                if (((ProductListAdapter)lvProduct.Adapter) == null || ((ProductListAdapter)lvProduct.Adapter).Count == 0) return;

                ShowProductForm(e.Position);
            }
            finally
            {
                // The finally block also runs after the early return above, so the guard always
                // resets after one second.
                Task.Delay(1000).ContinueWith(t => clickItem = false);
            }
        }
        private void ShowProductForm(int position)
        {
            Util.HideKeyboard(this);

            // The position is checked again against searchList because the list may have changed
            // since the adapter reported the click.
            if (searchList == null || searchList.Count == 0 || position >= searchList.Count) return;

            Intent intent = new Intent(context, typeof(ProductPageForm));
            var productListIdList = searchList.Select(x => x.Product.Id);
            // The ids of all current matches are serialized together with the tapped position.
            // OnActivityResult reads paramPosition from the returned data to restore the scroll.
            intent.PutExtra("paramProductIdList", UtilShared.Serialized(productListIdList));

            intent.PutExtra("paramPosition", position);
            intent.PutExtra("paramProductId", searchList[position].Product.Id.ToString());
            intent.PutExtra("paramIsFromBasket", false);
            intent.PutExtra("paramCount", 1);

            StartActivityForResult(intent, 1, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.up_from_bottom, 2130771968).ToBundle());
        }
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Request code 1 matches the code passed to StartActivityForResult in ShowProductForm.
            if (requestCode == 1)
            {
                if (data == null) return;
                int position = data.GetIntExtra("paramPosition", -1);
                if (position < 0) return;
                if (lvProduct == null || lvProduct.Adapter == null || searchList == null || position < 0 || searchList.Count < position) return;

                int topItemNumber = position;
                int numberScroll = -1;
                // A target more than 10 rows away is first jumped to 10 rows short of it, so the
                // final scroll is short. Example: with the first visible row at 3 and position 40,
                // SetSelection(30) runs before DeterminedScrollTo.
                if (topItemNumber - lvProduct.FirstVisiblePosition > 10)
                    numberScroll = topItemNumber - 10;
                else
                if (lvProduct.FirstVisiblePosition - topItemNumber > 10)
                    numberScroll = topItemNumber + 10;
                
                if (numberScroll >= 0) lvProduct.SetSelection(numberScroll);

                // The offset is the top margin in pixels, truncated, minus one. Example: margin 8
                // at density 2.75 gives 22 - 1 = 21.
                int topPix = (Convert.ToInt16(Math.Truncate((AppConfig.ListItemMarginTop * this.ApplicationContext.Resources.DisplayMetrics.Density)))) - 1;
                ProductListForm.DeterminedScrollTo(lvProduct, topItemNumber, topPix);
            }
        }
        private void AddBasket(Product product, int position)
        {
            // The returned task is not awaited, so the basket click handler returns at once.
            AddBasketAsync(product);
        }
        private async Task AddBasketAsync(Product product)
        {
            List<OrderItemModifier> orderItemModifierList = null;
            // Only checked modifiers become order modifiers. The list stays null when none are
            // checked, and a null list is what the basket lookup below relies on.
            product.ModifierExList = await DatabaseHelper.GetModifierExListAsync(product.Id);

            if (product.ModifierExList != null && product.ModifierExList.Count > 0)
            {
                foreach (ModifierEx modifierEx in product.ModifierExList)
                {
                    if (modifierEx.IsChecked)
                    {
                        OrderItemModifier orderItemModifier = new OrderItemModifier()
                        {
                            Id = modifierEx.Modifier.Id,
                            Name = modifierEx.Modifier.Name,
                            Category = modifierEx.Modifier.Category,
                            Code = modifierEx.Modifier.Code
                        };
                        double countValue = Convert.ToDouble(modifierEx.Count);
                        orderItemModifier.Amount = Convert.ToDecimal(countValue);
                        if (modifierEx.IsGroup)
                        {
                            // The group id is rebuilt by parsing its string form into a Guid.
                            orderItemModifier.GroupId = new Guid(modifierEx.Modifier.GroupId.ToString());
                            orderItemModifier.GroupName = modifierEx.GroupName;
                        }
                        if (orderItemModifierList == null) orderItemModifierList = new List<OrderItemModifier>();
                        orderItemModifierList.Add(orderItemModifier);
                    }
                }
            }
            var basketList = DatabaseHelper.GetBasketList();
            int indexBasket = -1;
            if(orderItemModifierList == null)
            {
                // Without modifiers, the product merges only with a basket line that also has no
                // modifier list.
                indexBasket = basketList.FindIndex(x => x.Product.Id == product.Id && x.ModifierList == null);
            }
            else
            {
                foreach (Basket basket in basketList.FindAll(x => x.Product.Id == product.Id && x.ModifierList != null && x.ModifierList.Count == orderItemModifierList.Count))
                {
                    bool equalModifier = true;
                    // The comparison is positional: lines match only when their modifiers appear
                    // in the same order with equal Amount, GroupId, GroupName, Id and Name. Code
                    // and Category are not compared.
                    for (int i = 0; i <= basket.ModifierList.Count - 1; i++)
                    {
                        if (basket.ModifierList[i].Amount != orderItemModifierList[i].Amount || basket.ModifierList[i].GroupId != orderItemModifierList[i].GroupId || basket.ModifierList[i].GroupName != orderItemModifierList[i].GroupName || basket.ModifierList[i].Id != orderItemModifierList[i].Id || basket.ModifierList[i].Name != orderItemModifierList[i].Name)
                        {
                            equalModifier = false;
                            break;
                        }
                    }
                    if (equalModifier)
                    {
                        indexBasket = basketList.FindIndex(x => x.Id == basket.Id);
                        break;
                    }
                }
            }
            // The unit sum is the terminal price, plus the default modifier sum when
            // IsPriceModifier is set, times WeightScale. Example: 300 + 50 at scale 1 gives 350.
            var sum = (product.GetPriceByTerminal() + (product.IsPriceModifier ? product.GetModifierDefaultSumByTerminal() : 0)) * product.WeightScale;
            if (indexBasket < 0)
            {
                // A new line gets Order equal to the count of lines before it and a quantity of 1.
                basketList.Add(new Basket() { Order = basketList.Count, Product = product, Count = 1, Sum = sum, ModifierList = orderItemModifierList });
            }
            else
            {
                basketList[indexBasket].Count++;
                // A merged line's Sum is recomputed from the current unit sum. Example: 350 at
                // count 3 gives 1050.
                basketList[indexBasket].Sum = sum * basketList[indexBasket].Count;
                basketList[indexBasket].ModifierList = orderItemModifierList;
            }
            var maxCount = product.MaxCountInOrder;
            if (maxCount > 0)
            {
                // The limit counts every basket line of this product, including the one just
                // changed. When it is exceeded, the method returns before SaveBasket and before
                // the change event.
                var c = basketList?.Where(b => b.Product != null && b.Product.Id == product.Id)?.Sum(b => b.Count);
                if (c > maxCount)
                {
                    Util.ToastShow(UtilShared.ToFormat("Максимальное количество {0} шт", maxCount.ToString()), 0, context);
                    return;
                }
            }
            if (AppConfig.External.MetricaEventListAddBasket)
            {
                Metrica.EventAddBasket(AppSettings.OwnerPhoneFull, product.Name, sum);
            }
            // On success, a toast confirms the addition and the change event carries the updated
            // list.
            if (!DatabaseHelper.SaveBasket(basketList))
                Util.ToastShow("Не удалось добавить товар в корзину", 1, this);
            else
            {
                Util.ToastShow(string.Format("{0} добавлен в корзину", product.Name), 0, this);
                Extension.RaiseEventChangeBasket(this, basketList);
            }
        }
        
        public void UpdateImage(Guid productId, string fileName, TabHostForm.UpdateImageProgress.KindImage kind)
        {
            if(searchList != null && searchList.Count > 0)
            {
                // Only products present in searchList are updated. The row view exists only while
                // the row is on screen.
                var productPos = searchList.FindIndex(x => x.Product != null && x.Product.Id == productId);
                if (productPos >= 0)
                {
                    // The variable holds the child index relative to the first visible row.
                    // Example: product 12 with first visible row 9 gives child 3. GetChildAt
                    // returns null for rows that are off screen.
                    int lastVisiblePosition = productPos - lvProduct.FirstVisiblePosition;
                    var itemView = ((ViewGroup)lvProduct).GetChildAt(lastVisiblePosition);
                    if(itemView != null)
                    {
                        // A sticker event reloads only the sticker. A photo event reloads the
                        // photo, and the sticker as well when the product has one.
                        if(kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
                        {
                            ImageView product_sticker = itemView.FindViewById<ImageView>(Resource.Id.list_product_sticker);
                            ProductListAdapter.LoadSticker(product_sticker, DatabaseHelper.GetPhotoFileName("stickerList", searchList[productPos].Product.StickerImageId));
                        }
                        else
                        {
                            ImageView iv = itemView.FindViewById<ImageView>(Resource.Id.list_product_photo);
                            ProductListAdapter.LoadImage(iv, fileName);

                            if (searchList[productPos].Product.IsStickerImageExist)
                            {
                                ImageView product_sticker = itemView.FindViewById<ImageView>(Resource.Id.list_product_sticker);
                                ProductListAdapter.LoadSticker(product_sticker, DatabaseHelper.GetPhotoFileName("stickerList", searchList[productPos].Product.StickerImageId));
                            }
                        }
                    }
                }
            }
        }
        protected override void OnResume()
        {
            base.OnResume();
            OnResumeForm();
        }

        private void ShowGroupListForm()
        {
            Intent intent = new Intent(this, typeof(TabHostForm));
            intent.PutExtra("paramShowActivity", typeof(GroupListActivityGroup).Name);
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }

        protected override void OnPause()
        {
            base.OnPause();
            OnStopForm();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The handler is removed from AppDelegate.Sender so the event no longer references
            // this activity after it is destroyed.
            UnSubscribeEvent();
        }

        public override void OnBackPressed()
        {
            CloseForm();
        }
        private void CloseForm()
        {
            eSearch.ClearFocus();
            // Clearing self marks the form as closed. Actual back navigation is delegated to the
            // parent GroupListActivityGroup when there is one.
            self = null;
            (Parent as GroupListActivityGroup)?.OnBackPressed();
            OverridePendingTransition(0, Resource.Animation.up_to_bottom);
        }
        private void SubscribeEvent()
        {
            // Unsubscribing first prevents a double subscription if OnCreate runs again.
            UnSubscribeEvent();
            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
            isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
        }

        private void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            // Only product photo events are handled here. While hidden, they are queued with their
            // kind, id and file name.
            if (kind == TabHostForm.UpdateImageProgress.KindImage.Product)
            {
                if (isFormVisible)
                    this.RunOnUiThread(() => { UpdateImage(id, fileName, kind); });
                else
                    updateImageList.Add(new TabHostForm.UpdateImageProgress(kind, id, fileName));

                // The flag is true only when the latest product event arrived while the form was
                // hidden.
                isUpdateImage = !isFormVisible;
            }
        }

        private void OnResumeForm()
        {
            // The first OnResume after OnCreate returns here, because SubscribeEvent already set
            // isFormVisible.
            if (isFormVisible) return;

            isFormVisible = true;
            if (isUpdateImage)
            {
                UpdateResumeImageList();
            }
        }

        private void OnStopForm()
        {
            isFormVisible = false;
            // The queue is emptied on pause, so only events that arrive after this pause are
            // replayed on resume.
            updateImageList.Clear();
        }

        private void UpdateResumeImageList()
        {
            if (updateImageList == null) return;

            // The queue is drained from the last entry to the first, so the newest update is
            // applied first, and RemoveAt on the last index shifts nothing.
            int pos = updateImageList.Count - 1;
            while (updateImageList.Count > 0)
            {
                UpdateImage(updateImageList[pos].ItemId, updateImageList[pos].FileName, updateImageList[pos].Kind);
                updateImageList.RemoveAt(pos);
                pos--;
            }
        }

    }
}
