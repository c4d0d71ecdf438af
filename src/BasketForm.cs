/*
 * Displays the shopping basket inside a tab host parent and keeps it in step with basket, loyalty
 * and image events from AppDelegate.Sender. Product lines come from DatabaseHelper into
 * basketList, and UpdateBasketLoyalty then appends derived rows to the same list: hints, a footer
 * with totals and loyalty results, and free-product and upsale rows. The adapter, click handlers
 * and checkout all index or filter that shared list. Events that arrive while the form is paused
 * are recorded in flags or a queue and replayed by OnResumeForm. The static AddBasket and
 * AddBasketAsync add a product from anywhere, merging it into a line with the same product and
 * modifiers, enforcing the maximum count and saving the result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json.Linq;
using Square.Picasso;
using Yandex.Metrica;
using AppsFlyerXamarin;

namespace DeliveryMobile
{
    /// <summary>
    /// Locked to portrait. The label is the title Android uses for this activity.
    /// </summary>
    [Activity(Label = "Корзина", ScreenOrientation = ScreenOrientation.Portrait)]
    public class BasketForm : Activity
    {
        /// <summary>
        /// View references bound once in OnCreate and used by every later method, so none of those
        /// methods may run before SetContentView.
        /// </summary>
        private ListView lvBasket;
        private Button btnOrder;
        private Button btnPromoCode;
        private LinearLayout llBottom;
        private LinearLayout llBottomBG;
        private ImageView pbRefresh;
        private ImageView imgDeliveryDuration;
        private TextView lblEmptyList;
        private TextView lblDeliveryDuration;

        /// <summary>
        /// Shared list behind the adapter. It holds Product rows from the database, followed by
        /// derived Hint, Footer, FreeProduct and UpSale rows added by UpdateBasketLoyalty. List
        /// positions from clicks index straight into it, so its order must match the rows shown.
        /// </summary>
        private List<Basket> basketList;

        /// <summary>
        /// The parent TabHostForm, or null when the parent is another type. Child activities are
        /// started through it.
        /// </summary>
        private Activity context;
        /// <summary>
        /// Debounce flag for row taps. It is reset one second after a tap.
        /// </summary>
        private bool clickItem = false;

        /// <summary>
        /// Request code for the login form, matched in OnActivityResult.
        /// </summary>
        const int REQUEST_CODE_PROFILELOGINFORM = 1;

        /// <summary>
        /// Static handle to the most recently created instance, set at the end of OnCreateActivity.
        /// </summary>
        public static BasketForm self;

        /// <summary>
        /// Pending-work flags for events that arrive while the form is hidden. isUpdateBasketOwner
        /// keeps the owner of the latest missed basket change, so OnResumeForm can replay it the
        /// same way.
        /// </summary>
        private bool isUpdateBasket;
        private Type isUpdateBasketOwner;
        private bool isUpdateBasketLoyality;

        /// <summary>
        /// True from SubscribeEvent or OnResumeForm until OnPause calls OnStopForm. The event
        /// handlers use it to choose between applying an update now and deferring it.
        /// </summary>
        private bool isFormVisible;
        /// <summary>
        /// Image updates received while hidden. OnStopForm empties it on each pause, and
        /// UpdateResumeImageList drains it on resume.
        /// </summary>
        private readonly List<TabHostForm.UpdateImageProgress> updateImageList = new List<TabHostForm.UpdateImageProgress>();
        /// <summary>
        /// Read once in OnCreate from the external config. The promo button can appear only when
        /// this is true.
        /// </summary>
        private bool isPromocodeAvailable;
        private bool isUpdateImage;
        /// <summary>
        /// Current promo code, kept non-null (an empty string when none) so the equality check in
        /// UpdatePromoCode and the empty test in SetPromoCodeButton behave predictably.
        /// </summary>
        private string promoCode;
        /// <summary>
        /// Copy of AppConfig.External taken in OnCreateActivity. It gates whether free products are
        /// listed.
        /// </summary>
        private ConfigExternal configExternal;

        /// <summary>
        /// Lazily loaded terminal list, used only to estimate delivery time when the loyalty result
        /// gives none.
        /// </summary>
        private List<DeliveryTerminal> terminalList;

        /// <summary>
        /// Lazily loaded product catalogue for turning free-product and upsale codes into products.
        /// The shown code only assigns it while it is null, so it is loaded at most once per
        /// instance.
        /// </summary>
        private List<Product> productAllList;

        /// <summary>
        /// Binds and styles the views and wires the handlers, then hands off to OnCreateActivity
        /// for loading data and subscribing to events.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Util keeps the tab host as its context, so later Util calls act on the parent rather
            // than on this embedded activity.
            context = Parent as TabHostForm;
            Util.UtilContext = context;

            SetContentView(Resource.Layout.BasketForm);

            // A light status bar background needs dark icons. On SDK levels above 23 the
            // light-status-bar flag is set; on older ones the bar colour is darkened so the
            // default light icons stay readable.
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

            TextView lblCaption = FindViewById<TextView>(Resource.Id.lblCaption);

            btnPromoCode = FindViewById<Button>(Resource.Id.btnPromoCode);

            lblDeliveryDuration = FindViewById<TextView>(Resource.Id.lblDeliveryDuration);
            imgDeliveryDuration = FindViewById<ImageView>(Resource.Id.imgDeliveryDuration);

            btnOrder = FindViewById<Button>(Resource.Id.btnOrder);

            lvBasket = FindViewById<ListView>(Resource.Id.lvBasket);

            llBottom = FindViewById<LinearLayout>(Resource.Id.llBottom);
            llBottomBG = FindViewById<LinearLayout>(Resource.Id.llBottomBG);

            pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);

            #region Установка свойств

            pbRefresh.SetColor(AppColor.FormTextListView);
            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, lblCaption);
            Util.SetTextFont(btnOrder, lblEmptyList);
            Util.SetTextFont(AppConfig.CaptionTextFont, true, lblDeliveryDuration);

            imgDeliveryDuration.SetColor(AppColor.CaptionText);

            if (AppConfig.CaptionImageBG)
            {
                FindViewById<ImageView>(Resource.Id.imgCaptionBG).Visibility = ViewStates.Visible;
            }

            // With a transparent list background, the bottom panel also drops its own background
            // so the two match.
            if (Util.IsTransparent(AppColor.ListViewBG))
            {
                llBottomBG.Background = null;
            }

            lblCaption.Text = "Корзина".ToUpper(AppConfig.CaptionTextUpper);
            btnOrder.Text = "Оформить заказ".ToUpper();
            lblEmptyList.Text = "Корзина пуста";

            isPromocodeAvailable = AppConfig.External.PromoCodeAvailable;
            // A null stored code becomes an empty string to keep the promoCode invariant.
            promoCode = AppSettings.PromoCode ?? string.Empty;

            // Removing a handler before adding it leaves exactly one subscription, even if this
            // wiring runs twice on the same view.
            btnPromoCode.Click -= btnPromoCode_Click;
            btnPromoCode.Click += btnPromoCode_Click;
            // Kept hidden until CheckSource or SetPromoCodeButton decides whether it belongs on
            // screen.
            btnPromoCode.SetHidden();

            btnOrder.Click -= ShowOrderCheckoutActivity;
            btnOrder.Click += ShowOrderCheckoutActivity;

            // Stretches the order button to the width of its LinearLayout parent. RequestLayout
            // makes the new width take effect.
            if (AppConfig.ButtonFullWidth)
            {
                LinearLayout.LayoutParams layoutParams = (LinearLayout.LayoutParams)btnOrder.LayoutParameters;
                layoutParams.Width = ViewGroup.LayoutParams.MatchParent;
                btnOrder.LayoutParameters = layoutParams;
                btnOrder.RequestLayout();
            }

            lvBasket.ItemClick -= new EventHandler<AdapterView.ItemClickEventArgs>(listView_ItemClick);
            lvBasket.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(listView_ItemClick);

            lvBasket.ItemLongClick -= new EventHandler<AdapterView.ItemLongClickEventArgs>(listView_ItemLongClick);
            lvBasket.ItemLongClick += new EventHandler<AdapterView.ItemLongClickEventArgs>(listView_ItemLongClick);

            #endregion

            // Loading, event subscription and setting self happen there, after all views exist.
            OnCreateActivity();
        }

        /// <summary>
        /// Fills the list. With isReloadBasket true it reads the basket from the database;
        /// otherwise it reuses the current basketList. The spinner is shown only when no adapter
        /// exists yet, so refreshing a filled list does not flash it.
        /// </summary>
        private async void LoadBasketAsync(bool isReloadBasket = false)
        {
            lblEmptyList.SetHidden();

            if (lvBasket.Adapter == null)
            {
                pbRefresh.StartProgressBar();
            }

            try
            {
                if (isReloadBasket)
                {
                    basketList = await DatabaseHelper.GetBasketListAsync();
                }

                if (basketList.Count > 0)
                {
                    // Runs before the adapter is created, so the footer and other derived rows are
                    // normally already in the list when it is handed to the adapter. ReloadFooter
                    // inside that call returns early while the adapter is still null.
                    UpdateBasketLoyalty(isReload: true);

                    // A value of -1 means no fixed photo size. For full-width photos the width is
                    // screen width minus density-scaled margins: at density 2, width 1080 and
                    // margins 8 + 8, sizeX = 1080 − 32 = 1048, and a photo height of 100 gives
                    // sizeY = 200.
                    int sizeX = -1;
                    int sizeY = -1;

                    if (AppConfig.ListItemPhotoWidthFullScreen)
                    {
                        var scale = Resources.DisplayMetrics.Density;
                        sizeX = (int)(Resources.DisplayMetrics.WidthPixels - ((AppConfig.ListItemMarginLeft + AppConfig.ListItemMarginRight) * scale));
                        sizeY = (int)(AppConfig.ListItemPhotoHeight * scale);
                    }

                    // A new adapter is built on each load, so the count-change and add-click
                    // handlers are hooked again on it.
                    lvBasket.Adapter = new BasketListAdapter(this, basketList, sizeX, sizeY);
                    ((BasketListAdapter)lvBasket.Adapter).OnChangeCount -= OnChangeCount;
                    ((BasketListAdapter)lvBasket.Adapter).OnChangeCount += OnChangeCount;
                    ((BasketListAdapter)lvBasket.Adapter).OnAddBasketClick -= OnAddBasketClick;
                    ((BasketListAdapter)lvBasket.Adapter).OnAddBasketClick += OnAddBasketClick;
                }
                else
                {
                    // Removing the adapter lets CheckSource show the empty label instead of an
                    // empty list.
                    lvBasket.Adapter = null;
                }

                CheckSource();
            }
            finally
            {
                // Runs even if loading throws, so the spinner never stays on.
                pbRefresh.StopProgressBar();
            }
        }

        /// <summary>
        /// Syncs the footer area with the list. The bottom panel and its background show only for a
        /// non-empty basketList, and the empty label shows only when they are hidden. The promo
        /// button also needs promo codes enabled and an active bonus system.
        /// </summary>
        private void CheckSource()
        {
            if (basketList != null && basketList != null && basketList.Count > 0)
            {
                llBottom.SetVisible();
            }
            else
            {
                llBottom.SetVisible(false);
            }

            llBottomBG.SetVisible(llBottom.GetVisible());
            lblEmptyList.SetVisible(!llBottom.GetVisible());

            btnPromoCode.SetVisible(isPromocodeAvailable && AppSettings.BonusSystem.IsActive && llBottom.GetVisible());
        }

        /// <summary>
        /// After the login form returns, whatever its result code, checkout is tried again unless
        /// authorisation is required and the bonus system is still inactive. This stops the login
        /// screen from looping.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                case REQUEST_CODE_PROFILELOGINFORM:
                    if (AppConfig.External.OrderSendAuthorizationRequired && !AppSettings.BonusSystem.IsActive)
                    {
                        return;
                    }

                    ShowOrderCheckoutActivity(null, null);
                    break;
                default:
                    break;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnSubscribeEvent();
        }

        /// <summary>
        /// A second tap within one second of the first is ignored. The flag is cleared by a
        /// thread-pool continuation, not on the UI thread.
        /// </summary>
        protected void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (clickItem)
            {
                return;
            }

            clickItem = true;

            // e.Position is used directly as an index into basketList, which relies on adapter
            // rows following list order.
            ShowProductForm(basketList[e.Position]);

            Task.Delay(1000).ContinueWith(t => { clickItem = false; }); // защита от многократного нажатия (до 1 сек)
        }

        /// <summary>
        /// Opens the product page for product, upsale and free-product rows whose product is sold
        /// by the terminal. Footer and hint rows do nothing. A single-item id list with position 0
        /// makes the page show just this product.
        /// </summary>
        private void ShowProductForm(Basket basket)
        {
            if (!basket.IsSaleByTerminal)
            {
                return;
            }

            if (basket.ItemType != BasketItemType.Product &&
                    basket.ItemType != BasketItemType.UpSale &&
                    basket.ItemType != BasketItemType.FreeProduct)
            {
                return;
            }

            Intent intent = new Intent(context, typeof(ProductPageForm));

            List<Guid> productIdList = new List<Guid>() { basket.Product.Id };
            intent.PutExtra("paramProductIdList", productIdList.Serialized());
            intent.PutExtra("paramPosition", 0);
            intent.PutExtra("paramModifierExList", Newtonsoft.Json.JsonConvert.SerializeObject(basket.Product.ModifierExList));
            intent.PutExtra("paramProductId", basket.Product.Id.ToString());

            // A product line passes its basket id, count and the from-basket flag so the page
            // edits that line. Free and upsale rows open with count 1, like a fresh item.
            if (basket.ItemType == BasketItemType.Product)
            {
                intent.PutExtra("paramBasketId", basket.Id.ToString());
                intent.PutExtra("paramModifierExList", Newtonsoft.Json.JsonConvert.SerializeObject(basket.Product.ModifierExList));
                intent.PutExtra("paramCount", basket.Count);
                intent.PutExtra("paramIsFromBasket", true);
            }
            else
            {
                intent.PutExtra("paramCount", 1);
            }

            context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.anim_alpha_in, Resource.Animation.anim_alpha_out).ToBundle());
        }

        /// <summary>
        /// Long press works only on real product lines. The popup offers removing this line or
        /// clearing the whole basket.
        /// </summary>
        protected void listView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            Basket basket = basketList[e.Position];
            if (basket.ItemType != BasketItemType.Product)
            {
                return;
            }

            PopupMenuDialog popupMenuDialog = new PopupMenuDialog(basket.Product.Name, "Очистить корзину");

            popupMenuDialog.OnRemove -= () => RemoveBasketItem(basket.Id);
            popupMenuDialog.OnRemove += () => RemoveBasketItem(basket.Id);

            popupMenuDialog.OnClear -= RemoveAllBasketItem;
            popupMenuDialog.OnClear += RemoveAllBasketItem;

            // Not cancelable, so the dialog closes only through one of its actions.
            popupMenuDialog.Cancelable = false;
            popupMenuDialog.Show(context);
        }

        /// <summary>
        /// When orders require authorisation and the bonus system is not active, it opens the login
        /// form for a result, and OnActivityResult retries. Otherwise it opens checkout.
        /// </summary>
        private void ShowOrderCheckoutActivity(object sender, EventArgs e)
        {
            if (!AppSettings.BonusSystem.IsActive && AppConfig.External.OrderSendAuthorizationRequired)
            {
                Intent intentProfileLoginForm = new Intent(context, typeof(ProfileLoginForm));
                StartActivityForResult(intentProfileLoginForm, REQUEST_CODE_PROFILELOGINFORM, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.anim_alpha_in, Resource.Animation.anim_alpha_out).ToBundle());
            }
            else
            {
                Intent intent = new Intent(context, typeof(OrderCheckoutForm));
                // Only Product rows count toward the self-service flag and the sum, so footer,
                // free and upsale rows are excluded. For lines with sums 150 and 250, paramSum is
                // 400.0.
                intent.PutExtra("paramIsSelfServiceMarker", basketList.Exists(x => x.ItemType == BasketItemType.Product && x.Product.IsSelfServiceOnly));
                intent.PutExtra("paramSum", Convert.ToDouble(basketList.Where(x => x.ItemType == BasketItemType.Product).Sum(x => x.Sum)));
                context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.anim_alpha_in, Resource.Animation.anim_alpha_out).ToBundle());
            }
        }

        /// <summary>
        /// Refreshes the photo or sticker of the first row showing the given product. The list
        /// index is mapped to an on-screen child through FirstVisiblePosition: index 7 with first
        /// visible 5 gives child 2. Rows off screen have no child view, so nothing is done for
        /// them.
        /// </summary>
        private void UpdateImage(Guid productId, string fileName, TabHostForm.UpdateImageProgress.KindImage kind)
        {
            if (basketList != null && basketList.Count > 0)
            {
                int index = basketList.FindIndex(x => x.Product != null && x.Product.Id == productId);
                if (index >= 0)
                {
                    View view;

                    view = lvBasket.GetChildAt(index - lvBasket.FirstVisiblePosition);

                    if (view == null)
                    {
                        return;
                    }

                    // A sticker update reloads only the sticker. A product update reloads the
                    // photo and then the sticker, if the product has one and its file is present.
                    if (kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
                    {
                        ProductListAdapter.LoadSticker(view.FindViewById<ImageView>(Resource.Id.imgProductSticker), DatabaseHelper.GetPhotoFileName("stickerList", basketList[index].Product.StickerImageId));
                    }
                    else
                    {
                        int sizeX = -1;
                        int sizeY = -1;

                        // Here the height follows the configured aspect ratio rather than a fixed
                        // height. For example, a width of 1048 and an aspect of 1.5 give a height
                        // of 698 after truncation.
                        if (AppConfig.ListItemPhotoWidthFullScreen)
                        {
                            var scale = Resources.DisplayMetrics.Density;
                            sizeX = (int)(Resources.DisplayMetrics.WidthPixels - ((AppConfig.ListItemMarginLeft + AppConfig.ListItemMarginRight) * scale));
                            sizeY = (int)(sizeX / AppConfig.ListItemPhotoAspect);
                        }

                        ProductListAdapter.LoadImage(view.FindViewById<ImageView>(Resource.Id.imgProductItem), fileName, sizeX, sizeY);

                        if (basketList[index].Product.IsStickerImageExist)
                        {
                            string stickerFileName = DatabaseHelper.GetPhotoFileName("stickerList", basketList[index].Product.StickerImageId);

                            if (DatabaseHelper.CheckPhoto(stickerFileName))
                            {
                                ProductListAdapter.LoadSticker(view.FindViewById<ImageView>(Resource.Id.imgProductSticker), stickerFileName);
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

        /// <summary>
        /// Pausing marks the form hidden, so events from now on are deferred until the next resume.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            OnStopForm();
        }

        /// <summary>
        /// Refreshes rows in place without moving the scroll position. The first visible position
        /// and the top child's pixel offset are saved, the adapter is notified, and then both are
        /// restored. Row 3 at offset −40 comes back as row 3 at −40.
        /// </summary>
        private void ReloadFooter()
        {
            if ((BasketListAdapter)lvBasket.Adapter == null)
            {
                return;
            }

            int currentPosition = lvBasket.FirstVisiblePosition;

            View topView = lvBasket.GetChildAt(0);
            int currentTopOffset = topView == null ? 0 : topView.Top;

            ((BasketListAdapter)lvBasket.Adapter)?.NotifyDataSetChanged();

            lvBasket.SetSelectionFromTop(currentPosition, currentTopOffset);
        }

        /// <summary>
        /// Opens the promo code dialog with the current code. Text confirmed with OK is trimmed
        /// before use.
        /// </summary>
        private void btnPromoCode_Click(object sender, EventArgs e)
        {
            FragmentTransaction transaction = FragmentManager.BeginTransaction();
            PopupPromoCodeDialog popupPromoCodeDialog = new PopupPromoCodeDialog("Промокод", promoCode, "Отмена");
            popupPromoCodeDialog.OnOk += (text) => { UpdatePromoCode(text.Trim()); };
            popupPromoCodeDialog.Cancelable = false;
            popupPromoCodeDialog.Show(transaction, "dialog fragment");
        }

        /// <summary>
        /// Ignores unchanged text. Otherwise it stores the code in memory and settings, updates the
        /// button, and raises a basket change so listeners react to the new code.
        /// </summary>
        private void UpdatePromoCode(string text)
        {
            if (text == promoCode)
            {
                return;
            }

            promoCode = text;

            SetPromoCodeButton(text);

            AppSettings.PromoCode = promoCode;

            Extension.RaiseEventChangeBasket(this, null);
        }

        /// <summary>
        /// Posted to the UI thread because it can be reached from event callbacks. An empty code
        /// shows the default caption; any other code is shown as the button text.
        /// </summary>
        private void SetPromoCodeButton(string text)
        {
            RunOnUiThread(() =>
            {
                if (!AppSettings.BonusSystem.IsActive || !isPromocodeAvailable)
                {
                    btnPromoCode.SetHidden();
                }
                else
                {
                    btnPromoCode.SetVisible(isPromocodeAvailable && AppSettings.BonusSystem.IsActive);
                    btnPromoCode.SetText(text == string.Empty ? "Промокод".ToUpper() : text);
                }
            });
        }

        /// <summary>
        /// Back is handled by the tab host. If the parent is not a TabHostForm, back does nothing
        /// here.
        /// </summary>
        public override void OnBackPressed()
        {
            (Parent as TabHostForm)?.OnBackPressed();
        }

        #region Обновление

        /// <summary>
        /// Unsubscribes first so repeated calls never attach a handler twice. Subscribing also
        /// marks the form visible, which makes the first OnResume after creation a no-op in
        /// OnResumeForm.
        /// </summary>
        private void SubscribeEvent()
        {
            UnSubscribeEvent();
            AppDelegate.Sender.OnChangeBasket += UpdateBasketIfNeeded;
            AppDelegate.Sender.OnChangeOrderLoyality += UpdateBasketLoyalityIfNeeded;
            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
            isFormVisible = true;
        }

        /// <summary>
        /// Also called from OnDestroy so the long-lived sender keeps no handlers pointing at a
        /// destroyed activity.
        /// </summary>
        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnChangeBasket -= UpdateBasketIfNeeded;
            AppDelegate.Sender.OnChangeOrderLoyality -= UpdateBasketLoyalityIfNeeded;
            AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
        }

        /// <summary>
        /// When visible, a change with no owner or from this form's own type only refreshes rows,
        /// since the list here is already current. A change from another owner reloads the basket
        /// from the database and drops any pending loyalty replay, because the reload rebuilds
        /// loyalty rows anyway.
        /// </summary>
        private void UpdateBasketIfNeeded(Type owner = null)
        {
            if (isFormVisible)
            {
                if (owner == null || (owner != null && owner == GetType()))
                {
                    RunOnUiThread(ReloadFooter);
                    return;
                }

                isUpdateBasketLoyality = false;

                RunOnUiThread(() =>
                {
                    LoadBasketAsync(true);
                });
            }

            // Runs in both states. When hidden it records that a reload is owed and by whom; when
            // visible it clears that record.
            isUpdateBasket = !isFormVisible;

            if (isUpdateBasket)
            {
                isUpdateBasketOwner = owner;
            }
        }

        /// <summary>
        /// Applies a new loyalty result at once when visible, otherwise only flags it. On resume
        /// the replay passes null, so UpdateBasketLoyalty reads the stored result from the database
        /// instead.
        /// </summary>
        private void UpdateBasketLoyalityIfNeeded(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality)
        {
            if (isFormVisible)
            {
                RunOnUiThread(() => { UpdateBasketLoyalty(loyality); });
            }

            isUpdateBasketLoyality = !isFormVisible;
        }

        /// <summary>
        /// Only product and sticker images matter here. Updates are applied now when visible and
        /// queued when hidden.
        /// </summary>
        private void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            if (kind == TabHostForm.UpdateImageProgress.KindImage.Product || kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
            {
                if (isFormVisible)
                {
                    RunOnUiThread(() =>
                    {
                        UpdateImage(id, fileName, kind);
                    });
                }
                else
                {
                    updateImageList.Add(new TabHostForm.UpdateImageProgress(kind, id, fileName));
                }

                isUpdateImage = !isFormVisible;
            }
        }

        /// <summary>
        /// Drains the queue from the newest entry to the oldest, removing each entry after applying
        /// it.
        /// </summary>
        private void UpdateResumeImageList()
        {
            if (updateImageList == null)
            {
                return;
            }

            int index = updateImageList.Count - 1;
            while (updateImageList.Count > 0)
            {
                UpdateImage(updateImageList[index].ItemId, updateImageList[index].FileName, updateImageList[index].Kind);
                updateImageList.RemoveAt(index);
                index--;
            }
        }

        /// <summary>
        /// Does nothing if the form is already visible. Otherwise it replays deferred work in a
        /// fixed order: basket reload, then loyalty, then images, so images are applied to the rows
        /// the reload produced.
        /// </summary>
        private void OnResumeForm()
        {
            if (isFormVisible)
                return;

            isFormVisible = true;

            if (isUpdateBasket)
            {
                UpdateBasketIfNeeded(isUpdateBasketOwner);
            }

            if (isUpdateBasketLoyality)
            {
                UpdateBasketLoyalityIfNeeded(null);
            }

            if (isUpdateImage)
            {
                UpdateResumeImageList();
            }
        }

        /// <summary>
        /// Queued images are dropped on pause, so the queue only ever holds updates received since
        /// the latest pause.
        /// </summary>
        private void OnStopForm()
        {
            isFormVisible = false;
            updateImageList.Clear();
        }

        #endregion

        /// <summary>
        /// Order matters. CheckSource runs while basketList is still null, so the empty state shows
        /// until the load finishes. Loading starts before the subscription, and self is set last.
        /// </summary>
        private void OnCreateActivity()
        {
            Util.SetTextFont(AppConfig.FontSizeButtonListCell, btnPromoCode);
            btnPromoCode.SetText("Промокод".ToUpper());

            // The delivery-time label stays hidden until a loyalty result supplies a duration.
            lblDeliveryDuration.SetHidden();
            imgDeliveryDuration.SetHidden();

            configExternal = AppConfig.External;

            CheckSource();

            LoadBasketAsync(true);

            SubscribeEvent();

            self = this;
        }

        #region Функции корзины

        /// <summary>
        /// Rebuilds the derived rows. It removes every non-Product row, totals the products into a
        /// new footer, and appends hints, the footer, free products and upsales in that order. The
        /// problem markers on the footer are cleared to null only when the matching result part is
        /// present.
        /// </summary>
        private async void UpdateBasketLoyalty(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality = null, bool isReload = true)
        {
            lblDeliveryDuration.SetHidden();
            imgDeliveryDuration.SetHidden();

            if (basketList != null && basketList.Count > 0)
            {
                int basketListCount = 0;
                decimal basketListSum = 0;

                // Derived rows from an earlier pass are removed first, so repeated calls never
                // duplicate hints, footers or offers.
                basketList.RemoveAll(x => x.ItemType != BasketItemType.Product);

                // Totals cover Product rows only. For lines with count 2, sum 300 and count 1, sum
                // 120, the footer gets count 3 and sum 420.
                foreach (var item in basketList)
                {
                    basketListCount += item.Count;
                    basketListSum += item.Sum;
                }

                Basket newBasket = new Basket()
                {
                    ItemType = BasketItemType.Footer,
                    Product = null,
                    Count = basketListCount,
                    Sum = basketListSum,
                    BonusAvailableList = null,
                    DiscountByPromoCode = new decimal? (decimal.Zero),
                    Discount = decimal.Zero,
                    DeliverySum = decimal.Zero,
                    CheckinResultProblem = "error",
                    CheckCreateOrderProblem = "error"
                };

                promoCode = AppSettings.PromoCode ?? string.Empty;
                btnPromoCode.SetHidden();

                // While the loyalty calculation is still running, only the footer is added, with
                // its zero discounts and both problem markers set.
                if (AppDelegate.Sender.CalculateOrderLoyalityStatus == AppProcessStatusType.Processing)
                {
                    basketList.Add(newBasket);
                }
                else
                {
                    if (loyality == null)
                    {
                        loyality = DatabaseHelper.GetOrderLoyality()?.Response;
                    }

                    if (loyality != null && (loyality.CheckinResult != null || loyality.CheckCreateOrderResult != null))
                    {
                        if (loyality.CheckinResult != null)
                        {
                            newBasket.CheckinResultProblem = null;

                            // Discounts are passed through RoundFloor with the configured number
                            // of bonus decimal places. The promo discount is set only when the
                            // result carries a promo code; otherwise it is null, not zero.
                            int bonusDecimalPlaces = AppConfig.External.BonusDecimalPlaces;

                            newBasket.BonusAvailableList = loyality.CheckinResult.AvailablePaymentList;
                            newBasket.Discount = UtilShared.RoundFloor(loyality.CheckinResult.DiscountSum, bonusDecimalPlaces);
                            if (UtilShared.IsNotNull(loyality.CheckinResult.PromoCode))
                            {
                                newBasket.DiscountByPromoCode = UtilShared.RoundFloor(loyality.CheckinResult.DiscountSumByPromoCode, bonusDecimalPlaces);
                            }
                            else
                            {
                                newBasket.DiscountByPromoCode = null;
                            }
                        }

                        // Delivery cost is taken only when it is positive. Otherwise DeliverySum
                        // stays 0 and the order-check problem marker stays set.
                        if (loyality.CheckCreateOrderResult != null
                            && loyality.CheckCreateOrderResult.DeliveryServiceProductInfo != null
                            && loyality.CheckCreateOrderResult.DeliveryServiceProductInfo.ProductSum > 0)
                        {
                            newBasket.DeliverySum = loyality.CheckCreateOrderResult.DeliveryServiceProductInfo.ProductSum;
                            newBasket.CheckCreateOrderProblem = null;
                        }

                        // When the result gives no duration, it is estimated from the active
                        // terminals. A null active-id list counts every terminal as active.
                        int durationMin = loyality?.CheckCreateOrderResult?.DeliveryRestriction?.DeliveryDurationInMinutes ?? 0;
                        int durationMax = durationMin;

                        if (durationMin <= 0)
                        {
                            // Если время мин и макс не указаны

                            if (terminalList == null)
                            {
                                terminalList = DatabaseHelper.GetTerminalList();
                            }

                            List<DeliveryTerminal> _terminalList = terminalList.Where(t => AppSettings.TerminalIdActiveList?.Contains(t.Id) ?? true).ToList();

                            if (_terminalList != null && _terminalList.Any())
                            {
                                if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfService || AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside)
                                {
                                    // For self-service order types both ends use the smallest
                                    // self-service time among the active terminals.
                                    durationMin = durationMax = _terminalList.Min(t => t.SelfServiceDurationInMinutes);
                                }
                                else
                                {
                                    // Terminals without opening hours are left out; with none left
                                    // both stay 0.
                                    durationMin = _terminalList.Where(t => t.OpeningHours != null && t.OpeningHours.Any()).Select(t => t.OpeningHours.Min((o) => o.DeliveryDurationInMinutes)).DefaultIfEmpty().Min();
                                    // For delivery, the range spans the smallest and largest
                                    // per-terminal opening-hour durations. Terminal A with 30 and
                                    // 45 and terminal B with 40 and 60 give 30 to 60.
                                    durationMax = _terminalList.Where(t => t.OpeningHours != null && t.OpeningHours.Any()).Select(t => t.OpeningHours.Max((c) => c.DeliveryDurationInMinutes)).DefaultIfEmpty().Max();
                                }
                            }
                        }

                        if (durationMin > 0 || durationMax > 0)
                        {
                            // Unequal ends give a range such as "~30-60" and equal ends give a
                            // single number, each followed by the minutes unit.
                            string durationDeliveryDescription = durationMin != durationMax ? $"{durationMin}-{durationMax}" : durationMin.ToString();
                            lblDeliveryDuration.SetText($"~{durationDeliveryDescription} {"мин"}");
                            lblDeliveryDuration.SetVisible();
                        }
                        else
                        {
                            lblDeliveryDuration.SetHidden();
                        }

                        imgDeliveryDuration.SetVisible(lblDeliveryDuration.IsVisible());

                        // Blank hints are skipped. Hints go before the footer, while free products
                        // and upsales go after it.
                        if (loyality?.CheckinResult?.HintList?.Any() == true)
                        {
                            foreach (string hint in loyality.CheckinResult.HintList)
                            {
                                if (UtilShared.IsNotNull(hint))
                                {
                                    basketList.Add(new Basket()
                                    {
                                        ItemType = BasketItemType.Hint,
                                        Hint = hint
                                    });
                                }
                            }
                        }

                        basketList.Add(newBasket);

                        // Бесплатные товары
                        if (loyality.CheckinResult?.LoyaltyResult?.ProgramResults != null
                                && loyality.CheckinResult?.LoyaltyResult?.ProgramResults != null)
                        {
                            // Free products are listed only when the config allows it, but upsales
                            // below are always listed. Codes not found in the catalogue are
                            // skipped.
                            if (configExternal.MenuFreeProductVisible)
                            {
                                foreach (var programResult in loyality.CheckinResult.LoyaltyResult.ProgramResults)
                                {
                                    if (programResult.FreeProducts != null && programResult.FreeProducts.Count > 0)
                                    {
                                        foreach (var freeProductsGroup in programResult.FreeProducts)
                                        {
                                            foreach (var code in freeProductsGroup.ProductCodes)
                                            {
                                                if (productAllList == null)
                                                {
                                                    // Loading the catalogue is the only await here. When
                                                    // it happens, the remaining rows and the
                                                    // ReloadFooter call run after this method has
                                                    // already returned to its caller.
                                                    productAllList = await DatabaseHelper.GetProductListByDepatmentAsync(defaultIgnoreStopList: false);
                                                }

                                                int index = productAllList.FindIndex(x => x.Code == code);
                                                if (index >= 0)
                                                {
                                                    basketList.Add(new Basket()
                                                    {
                                                        Product = productAllList[index],
                                                        ItemType = BasketItemType.FreeProduct,
                                                        ProgramId = programResult.ProgramId,
                                                        SourceActionId = freeProductsGroup.SourceActionId
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            foreach (var programResult in loyality.CheckinResult.LoyaltyResult.ProgramResults)
                            {
                                if (programResult.Upsales != null && programResult.Upsales.Count > 0)
                                {
                                    foreach (var upsale in programResult.Upsales)
                                    {
                                        foreach (var code in upsale.ProductCodes)
                                        {
                                            if (productAllList == null)
                                            {
                                                productAllList = await DatabaseHelper.GetProductListByDepatmentAsync(defaultIgnoreStopList: false);
                                            }

                                            int index = productAllList.FindIndex(x => x.Code == code);
                                            if (index >= 0)
                                            {
                                                basketList.Add(new Basket()
                                                {
                                                    Product = productAllList[index],
                                                    ItemType = BasketItemType.UpSale,
                                                    ProgramId = programResult.ProgramId,
                                                    SourceActionId = upsale.SourceActionId
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        basketList.Add(newBasket);
                    }
                }

                // Reloading refreshes the rows in place. It has no effect before an adapter
                // exists.
                if (isReload)
                {
                    ReloadFooter();
                }

                isUpdateBasketLoyality = false;
                SetPromoCodeButton(promoCode);
            }
        }

        /// <summary>
        /// Removes only real product lines. Unknown ids and derived rows are ignored. The list is
        /// saved and a basket change raised before the footer visibility is rechecked.
        /// </summary>
        private void RemoveBasketItem(Guid id)
        {
            int index = basketList.FindIndex(x => x.Id == id);

            if (index < 0 || basketList[index].ItemType != BasketItemType.Product)
            {
                return;
            }

            basketList.RemoveAt(index);
            DatabaseHelper.SaveBasket(basketList);
            Extension.RaiseEventChangeBasket(this, basketList);

            CheckSource();
        }

        /// <summary>
        /// Empties both the list in memory and the stored basket, then raises a basket change with
        /// a null list.
        /// </summary>
        private void RemoveAllBasketItem()
        {
            basketList.Clear();
            DatabaseHelper.ClearBasket();
            Extension.RaiseEventChangeBasket(this, null);

            CheckSource();
        }

        /// <summary>
        /// Changes a line's count by one and recomputes its sum from the unit price implied by the
        /// old values. Sum 300 with count 2 gives 150; a plus makes count 3 and sum 450. A minus
        /// that reaches 0 removes the line.
        /// </summary>
        public void OnChangeCount(Guid id, bool isMinus)
        {
            int index = basketList.FindIndex(x => x.Id == id);

            if (index < 0)
                return;

            decimal pricePos = basketList[index].Sum / basketList[index].Count;

            basketList[index].Count = basketList[index].Count + (isMinus ? -1 : +1);

            if (basketList[index].Count > 0)
            {
                basketList[index].Count = basketList[index].Count;
                basketList[index].Sum = pricePos * basketList[index].Count;
                DatabaseHelper.SaveBasket(basketList);

                Extension.RaiseEventChangeBasket(this, basketList);
            }
            else
            {
                RemoveBasketItem(id);
            }
        }

        /// <summary>
        /// Handles the add button on rows. Products that need options or their card shown first
        /// open the product page; any other product is added with count 1 and confirmed by a toast.
        /// </summary>
        private void OnAddBasketClick(Guid id)
        {
            int index = basketList.FindIndex(x => x.Id == id);

            // With a valid index and a null Product on a free or upsale row, this check falls
            // through and the Product access below throws. An index of -1 returns at once.
            if (index < 0)
            {
                return;
            }

            if (basketList[index].Product == null)
            {
                if (basketList[index].ItemType != BasketItemType.FreeProduct && basketList[index].ItemType != BasketItemType.UpSale)
                {
                    return;
                }
            }

            if (basketList[index].Product.WithModifierSwitcher || basketList[index].Product.OpenCardBeforeBasket)
            {
                ShowProductForm(basketList[index]);
                return;
            }

            string productName = basketList[index].Product.Name;

            try
            {
                // The displayed list is passed by reference, so a new product line is appended to
                // the same list the adapter shows.
                BasketForm.AddBasket(ref basketList, basketList[index].Product);
            }
            catch (Exception ex)
            {
                // AddBasket reports failures as an exception whose inner exception carries the
                // message. A generic message is used when there is none.
                Util.ToastShow(ex.InnerException?.Message ?? "Не удалось добавить товар в корзину", ToastLength.Long, this);
                return;
            }

            Extension.RaiseEventChangeBasket(this, basketList);

            Util.ToastShow(string.Format("{0} добавлен в корзину", productName), ToastLength.Short, this);
        }

        /// <summary>
        /// Adds count units of a product. When the list is null it loads the basket from the
        /// database first. The product is merged into the line with identical modifiers, or
        /// appended as a new line, and the list is then saved.
        /// </summary>
        private static void AddBasket(ref List<Basket> basketList, Product product, int count = 1)
        {
            if (basketList == null)
            {
                basketList = DatabaseHelper.GetBasketList();
            }

            List<OrderItemModifier> orderItemModifierList = BasketForm.GetOrderItemModifierList(product.Id);

            product.ModifierExList = DatabaseHelper.GetModifierExList(product.Id);

            int index = FindIndexInBasket(basketList, product.Id, orderItemModifierList);

            // Unit price is the terminal price plus the default modifier sum for price modifiers,
            // times the weight scale. A price of 200 with a modifier of 50 and a scale of 1 gives
            // 250; two units give 500.
            decimal sumPos = (product.GetPriceByTerminal()
                + (product.IsPriceModifier ? product.GetModifierDefaultSumByTerminal() : 0)) * product.WeightScale;

            // The previous count, sum and modifiers are kept so a failed max-count check can
            // restore the line exactly.
            int prevCount = index < 0 ? 0 : basketList[index].Count;
            decimal prevSum = index < 0 ? 0 : basketList[index].Sum;
            List<OrderItemModifier> prevModifierList = index < 0 ? null : basketList[index].ModifierList;

            if (index < 0)
            {
                Basket basket = new Basket()
                {
                    Order = basketList.Count,
                    Product = product,
                    Count = count,
                    Sum = sumPos * count,
                    ModifierList = orderItemModifierList
                };

                basketList.Add(basket);
            }
            else
            {
                basketList[index].Count = basketList[index].Count + count;
                // A merged line's whole sum is recomputed at the current unit price, not added to
                // the old sum.
                basketList[index].Sum = sumPos * basketList[index].Count;
                basketList[index].ModifierList = orderItemModifierList;
            }

            // The max-count check runs after the line is changed but before saving. When it fails,
            // the change is undone in the list in memory, and the database keeps the old basket.
            if (count > 0)
            {
                int maxValue = product.MaxCountInOrder;

                if (maxValue > 0 && basketList?.Where(b => b.Product != null && b.Product.Id == product.Id)?.Sum(b => b.Count) > maxValue)
                {
                    if (index < 0)
                    {
                        basketList.RemoveAt(basketList.Count - 1);
                    }
                    else
                    {
                        basketList[index].Count = prevCount;
                        basketList[index].Sum = prevSum;
                        basketList[index].ModifierList = prevModifierList;
                    }

                    throw new Exception(null, new Exception("Максимальное количество {0} шт".ToFormat(maxValue.ToString())));
                }
            }

            if (AppConfig.External.MetricaEventListAddBasket)
            {
                Metrica.EventAddBasket(AppSettings.OwnerPhoneFull, product.Name, sumPos);
            }

            // A failed save is reported as an exception. The list in memory still keeps the added
            // line.
            if (!DatabaseHelper.SaveBasket(basketList))
            {
                throw new Exception(null, new Exception("Не удалось добавить товар в корзину"));
            }
        }

        /// <summary>
        /// Returns the index of a Product line for this product with the same modifiers, or −1. A
        /// null modifier list matches only lines without modifiers. Otherwise modifiers are
        /// compared by position on amount, sum, group and identity fields; the freshly generated
        /// OrderItemId is left out, so identical selections still match.
        /// </summary>
        private static int FindIndexInBasket(List<Basket> basketList, Guid productId, List<OrderItemModifier> orderItemModifierList)
        {
            int index = -1;

            if (orderItemModifierList == null)
            {
                index = basketList.FindIndex(x => x.ItemType == BasketItemType.Product && x.Product.Id == productId && x.ModifierList == null);
            }
            else
            {
                List<Basket> fItemList = basketList.FindAll(x => x.ItemType == BasketItemType.Product && x.Product.Id == productId && x.ModifierList != null && x.ModifierList.Count == orderItemModifierList.Count);
                foreach (Basket fItem in fItemList)
                {
                    bool isSameModifier = true;
                    for (int i = 0; i <= fItem.ModifierList.Count - 1; i++)
                    {
                        if (fItem.ModifierList[i].Amount != orderItemModifierList[i].Amount
                            || fItem.ModifierList[i].Sum != orderItemModifierList[i].Sum
                            || fItem.ModifierList[i].GroupId != orderItemModifierList[i].GroupId
                            || fItem.ModifierList[i].GroupName != orderItemModifierList[i].GroupName
                            || fItem.ModifierList[i].Id != orderItemModifierList[i].Id
                            || fItem.ModifierList[i].Name != orderItemModifierList[i].Name)
                        {
                            isSameModifier = false;
                            break;
                        }
                    }

                    if (isSameModifier)
                    {
                        index = basketList.FindIndex(x => x.Id == fItem.Id);
                        break;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Builds order modifiers from the checked modifiers stored for the product. It returns
        /// null rather than an empty list when none are checked, which sends FindIndexInBasket down
        /// its null branch.
        /// </summary>
        private static List<OrderItemModifier> GetOrderItemModifierList(Guid productId)
        {
            List<OrderItemModifier> orderItemModifierList = null;

            List<ModifierEx> modifierExList = DatabaseHelper.GetModifierExList(productId);
            if (modifierExList != null && modifierExList.Count > 0)
            {
                foreach (ModifierEx modifierEx in modifierExList)
                {
                    if (modifierEx.IsChecked)
                    {
                        OrderItemModifier orderItemModifier = new OrderItemModifier()
                        {
                            Id = modifierEx.Modifier.Id,
                            Name = modifierEx.Modifier.Name,
                            Code = modifierEx.Modifier.Code,
                            Category = modifierEx.Modifier.Category,
                            OrderItemId = Guid.NewGuid()
                        };

                        double modifierCount = Convert.ToDouble(modifierEx.Count);
                        orderItemModifier.Amount = Convert.ToDecimal(modifierCount);

                        decimal sum = modifierEx.Modifier.GetPriceByTerminal();
                        // Sum and VAT code are set only for priced modifiers. A price of 30 with
                        // amount 2 gives 60.
                        if (sum != 0)
                        {
                            orderItemModifier.Sum = sum * orderItemModifier.Amount;
                            if (modifierEx.Modifier?.VatCode != null)
                            {
                                orderItemModifier.VatCode = modifierEx.Modifier.VatCode;
                            }
                        }

                        if (modifierEx.IsGroup)
                        {
                            // For group modifiers the group id is copied through its string form,
                            // and the group name is added.
                            orderItemModifier.GroupId = new Guid(modifierEx.Modifier.GroupId.ToString());
                            orderItemModifier.GroupName = modifierEx.GroupName;
                        }

                        if (orderItemModifierList == null)
                        {
                            orderItemModifierList = new List<OrderItemModifier>();
                        }

                        orderItemModifierList.Add(orderItemModifier);
                    }
                }
            }

            return orderItemModifierList;
        }

        /// <summary>
        /// Adds a product from outside the form, running AddBasket on a worker thread. Starting
        /// with a null list makes AddBasket load the basket from the database, and any exception
        /// reaches the awaiting caller.
        /// </summary>
        public async static Task AddBasketAsync(Product product, int count = 1)
        {
            List<Basket> basketList = null;

            await Task.Run(() => { BasketForm.AddBasket(ref basketList, product, count); });
        }

        #endregion
    }
}
