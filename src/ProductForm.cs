/*
 * Shows a swipeable set of product pages, each with photo, sticker, price, weight, nutrition
 * values and modifier choices, and writes the chosen product, quantity and modifiers into the
 * stored basket. The constructor reads the product ids and any basket-editing context from the
 * launching Intent. InstantiateItem inflates and wires one page per id and tags it with a
 * ViewHolder, while SetPrimaryItem finds the page that became current, copies its holder into the
 * adapter's fields, resets the quantity and loads its modifiers. Because count, sum, productEx and
 * the view fields are single adapter-wide fields, UpdateSumAndCount, the switcher handlers and
 * BtnToBasket_Click act on whichever holder UpdateHolder copied last. The static LoadImage and
 * UpdateImage let callers refresh photos on pages that already exist.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Square.Picasso;
using Android.Content.PM;
using System.Runtime.CompilerServices;

namespace DeliveryMobile
{
    /// <summary>
    /// Pager adapter whose pages are product cards; per-page views live in ViewHolder objects, but
    /// quantity, sum and the active views are held once for the whole adapter.
    /// </summary>
    public class ProductForm : PagerAdapter
    {
        /// <summary>
        /// Host activity; CloseForm and ShowOrderCheckoutForm cast it to ProductPageForm, so it has
        /// to be that type.
        /// </summary>
        private readonly Activity context;
        /// <summary>
        /// One page per id; Count treats a null list as zero pages.
        /// </summary>
        private readonly List<Guid> productIdList;
        /// <summary>
        /// True when an existing basket line is being edited; this changes the button text, lets
        /// minus delete the line at quantity 1, and makes saving overwrite the line's count instead
        /// of adding to it.
        /// </summary>
        private readonly bool isFromBasket;
        /// <summary>
        /// Id of the basket line being edited; Guid.Empty when the Intent carries no id.
        /// </summary>
        private readonly Guid basketId;
        private readonly string modifierExListStr;
        /// <summary>
        /// Pager index of the current page, -1 until SetPrimaryItem first accepts a page; CloseForm
        /// passes it on to the host.
        /// </summary>
        private int position = -1;
        /// <summary>
        /// ProductEx of the page whose holder was copied last; every price and basket calculation
        /// reads this one.
        /// </summary>
        private ProductEx productEx;
        /// <summary>
        /// Quantity on the current page; reset to initCount whenever another page becomes current.
        /// </summary>
        private int count;
        private readonly int initCount;
        /// <summary>
        /// Total for the current quantity including checked modifiers, recomputed by
        /// UpdateSumAndCount and stored into the basket line on save.
        /// </summary>
        private decimal sum;
        /// <summary>
        /// These view fields mirror the ViewHolder last passed to UpdateHolder, so they always
        /// point at a single page's widgets.
        /// </summary>
        private Button btnToBasket;
        private Button btnTemplate;
        private Button btnFoodInfo;
        private TextView lblCount;
        private TextView lblSumDetail;
        private TextView lblSum;
        private TextView lblSumCurrency;
        private TextView lblWeight;
        private TextView lblFoodBelki;
        private TextView lblFoodJiry;
        private TextView lblFoodUglevody;
        private TextView lblFoodKKal;
        private TextView lblFoodBelki100;
        private TextView lblFoodJiry100;
        private TextView lblFoodUglevody100;
        private TextView lblFoodKKal100;
        private ImageView imgPhoto;
        private ImageView imgSticker;
        private Button btnPlus;
        private Button btnMinus;
        private ListView lvModifier;
        private LinearLayout llFood;
        private LinearLayout llModifier;
        private LinearLayout vSwitcherList;
        private Android.Support.V4.Widget.NestedScrollView sv;
        /// <summary>
        /// Modifiers saved with the edited basket line; when set, LoadModifierAsync uses them in
        /// place of the database list for whichever page is current.
        /// </summary>
        private List<ModifierEx> basketModifierExList;
        /// <summary>
        /// The two change products only matter for the befit app type: the basket button is shown
        /// there only when both are present, and BtnToBasket_Click adds the first.
        /// </summary>
        private Product changeBasketProductFirst;
        private Product changeBasketProductSecond;

        /// <summary>
        /// Reads all page parameters from the Intent extras; JSON extras are deserialized with
        /// Newtonsoft.
        /// </summary>
        public ProductForm(Activity context, Intent intent)
        {
            this.context = context;

            try
            {
                productIdList = JsonConvert.DeserializeObject<List<Guid>>(intent.GetStringExtra("paramProductIdList") ?? string.Empty);
            }
            catch
            {
                // If the id list cannot be parsed the host is asked to close; position is still -1
                // at this point.
                CloseForm();
            }

            changeBasketProductFirst = JsonConvert.DeserializeObject<Product>(intent.GetStringExtra("paramChangeBasketProductFirst") ?? string.Empty);
            changeBasketProductSecond = JsonConvert.DeserializeObject<Product>(intent.GetStringExtra("paramChangeBasketProductSecond") ?? string.Empty);
            // count and initCount come from the same extra; initCount is kept so SetPrimaryItem
            // can restore the starting quantity after a swipe.
            count = intent.GetIntExtra("paramCount", 0);
            initCount = intent.GetIntExtra("paramCount", 0);
            isFromBasket = intent.GetBooleanExtra("paramIsFromBasket", false);
            // A missing id extra becomes Guid.Empty, so later FindIndex calls by basketId only
            // match a line whose Id is empty.
            basketId = new Guid(intent.GetStringExtra("paramBasketId") ?? Guid.Empty.ToString());

            // Saved modifiers are read only in basket-editing mode; otherwise basketModifierExList
            // stays null and each page loads its own modifiers.
            if (isFromBasket)
            {
                modifierExListStr = intent.GetStringExtra("paramModifierExList") ?? string.Empty;

                if (!string.IsNullOrEmpty(modifierExListStr))
                {
                    try
                    {
                        basketModifierExList = JsonConvert.DeserializeObject<List<ModifierEx>>(modifierExListStr);
                    }
                    catch (JsonSerializationException je)
                    {
                        // A parse failure is reported with the raw JSON and the exception message
                        // before the form is closed.
                        ApiDeliveryWorker.SendError("Ошибка десереализации List<ModifierEx>", "OnCreate", modifierExListStr, je.Message);

                        CloseForm();
                    }
                }
            }
        }

        public override int Count
        {
            get
            {
                return productIdList?.Count ?? 0;
            }
        }

        /// <summary>
        /// Builds one page: inflates the layout, collects its widgets into a new ViewHolder, loads
        /// the product, sets fonts, texts, visibility, photo and sticker, wires the buttons, then
        /// tags the view with the holder and adds it to the pager.
        /// </summary>
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var holder = new ViewHolder { Position = position };

            // The product is looked up by the id at this pager index; DatabaseHelper.GetProductEx
            // below loads the extended data by its key and id.
            var product = DatabaseHelper.GetProduct(productIdList[position]);
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.ProductForm, container, false);
            Util.UtilContext = context;
            var lblTitle = view.FindViewById<Button>(Resource.Id.productform_btnCaption);
            var lblProductName = view.FindViewById<TextView>(Resource.Id.productform_lblProductName);
            var lblProductPartner = view.FindViewById<TextView>(Resource.Id.productform_lblProductPartner);
            holder.lblSumDetail = view.FindViewById<TextView>(Resource.Id.productform_lblSumDetail);
            holder.btnMinus = view.FindViewById<Button>(Resource.Id.productform_btnMinus);
            holder.btnPlus = view.FindViewById<Button>(Resource.Id.productform_btnPlus);
            holder.lblCount = view.FindViewById<TextView>(Resource.Id.productform_lblCount);
            var lblProductJiry = view.FindViewById<TextView>(Resource.Id.productform_lblProductJiry);
            holder.lblSum = view.FindViewById<TextView>(Resource.Id.productform_lblSum);
            holder.lblSumCurrency = view.FindViewById<TextView>(Resource.Id.productform_lblSumCurrency);
            var lblProductDescription = view.FindViewById<TextView>(Resource.Id.productform_lblProductDescription);
            holder.lblWeight = view.FindViewById<TextView>(Resource.Id.productform_lblWeight);
            holder.btnFoodInfo = view.FindViewById<Button>(Resource.Id.productform_btnFoodInfo);
            var lblFoodBelkiTitle = view.FindViewById<TextView>(Resource.Id.productform_lblFoodBelki_Title);
            var lblFoodJiryTitle = view.FindViewById<TextView>(Resource.Id.productform_lblFoodJiry_Title);
            var lblFoodUglevodyTitle = view.FindViewById<TextView>(Resource.Id.productform_lblFoodUglevody_Title);
            var lblFoodKKalTitle = view.FindViewById<TextView>(Resource.Id.productform_lblFoodKKal_Title);
            holder.lblFoodBelki = view.FindViewById<TextView>(Resource.Id.productform_lblFoodBelki);
            holder.lblFoodJiry = view.FindViewById<TextView>(Resource.Id.productform_lblFoodJiry);
            holder.lblFoodUglevody = view.FindViewById<TextView>(Resource.Id.productform_lblFoodUglevody);
            holder.lblFoodKKal = view.FindViewById<TextView>(Resource.Id.productform_lblFoodKKal);
            var lblFood100Title = view.FindViewById<TextView>(Resource.Id.productform_lblFood100_Title);
            holder.lblFoodBelki100 = view.FindViewById<TextView>(Resource.Id.productform_lblFoodBelki100);
            holder.lblFoodJiry100 = view.FindViewById<TextView>(Resource.Id.productform_lblFoodJiry100);
            holder.lblFoodUglevody100 = view.FindViewById<TextView>(Resource.Id.productform_lblFoodUglevody100);
            holder.lblFoodKKal100 = view.FindViewById<TextView>(Resource.Id.productform_lblFoodKKal100);
            var lblFood100gTitle = view.FindViewById<TextView>(Resource.Id.productform_lblFood100g_Title);
            holder.btnToBasket = view.FindViewById<Button>(Resource.Id.productform_btnToBasket);
            holder.imgPhoto = view.FindViewById<ImageView>(Resource.Id.productform_imgPhoto);
            holder.imgSticker = view.FindViewById<ImageView>(Resource.Id.productform_imgSticker);
            holder.llFood = view.FindViewById<LinearLayout>(Resource.Id.productform_llFood);
            holder.lvModifier = view.FindViewById<ListView>(Resource.Id.productform_lvModifier);
            holder.sv = view.FindViewById<Android.Support.V4.Widget.NestedScrollView>(Resource.Id.productform_sv);
            holder.sv.Tag = product.Name;
            holder.llModifier = view.FindViewById<LinearLayout>(Resource.Id.productform_llModifier);
            holder.vSwitcherList = view.FindViewById<LinearLayout>(Resource.Id.productform_vSwitcherList);
            var vAddToCard = view.FindViewById<RelativeLayout>(Resource.Id.productform_vAddToCard);
            holder.btnTemplate = view.FindViewById<ToggleButton>(Resource.Id.productform_btnTemplate);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, lblTitle);
            Util.SetTextFont(AppConfig.ProductTextFont, AppConfig.ProductOnCardTextBold, lblProductName);
            Util.SetTextFont(AppConfig.WeightOnCardTextBold, holder.lblWeight);
            Util.SetTextFont(holder.lblCount, lblProductJiry, lblProductDescription, lblFoodBelkiTitle, lblFoodJiryTitle, lblFoodUglevodyTitle, lblFoodKKalTitle, holder.lblFoodBelki, holder.lblFoodJiry, holder.lblFoodUglevody, holder.lblFoodKKal, lblFood100Title, holder.lblFoodBelki100, holder.lblFoodJiry100, holder.lblFoodUglevody100, holder.lblFoodKKal100, lblFood100gTitle, holder.btnToBasket);
            Util.SetTextFont(holder.btnFoodInfo);
            Util.SetTextFontBold(lblProductPartner);
            Util.SetTextFont(AppConfig.PriceTextFont, AppConfig.PriceTextBold, holder.lblSum, holder.lblSumDetail);

            holder.productEx = DatabaseHelper.GetProductEx(product.Key, product.Id);

            // Without ProductEx the page cannot be shown, so the form is closed and no view is
            // added for this position.
            if (holder.productEx == null)
            {
                CloseForm();

                return null;
            }

            // Points the shared fields at this new page so that UpdateSumAndCount at the end can
            // fill its labels; SetPrimaryItem later re-points them at the page actually on screen.
            UpdateHolder(holder);

            if (AppConfig.CaptionImageBG)
            {
                view.FindViewById<ImageView>(Resource.Id.productform_captionLeft).Visibility = ViewStates.Visible;
            }

            // The weight label only gets placeholder text here; UpdateSumAndCount overwrites or
            // hides it.
            holder.lblWeight.Text = "Вес".ToUpper();
            lblFoodBelkiTitle.Text = "Белки";
            lblFoodJiryTitle.Text = "Жиры";
            lblFoodUglevodyTitle.Text = "Углеводы";
            lblFoodKKalTitle.Text = "кКал";
            lblFood100Title.Text = "Порция";
            lblFood100gTitle.Text = "100г";
            
            lblTitle.Click += delegate
            {
                CloseForm();
            };

            // The button's identity string is a flag: "0" shows the nutrition panel and "1" hides
            // it, and each click flips it.
            holder.btnFoodInfo.Click += delegate
            {
                holder.btnFoodInfo.SetIdentity(holder.btnFoodInfo.GetIdentity() == "1" ? "0" : "1");

                holder.llFood.SetVisible(holder.btnFoodInfo.GetIdentity() == "0", true);
            };
            // With ViewFoodIsHidden the button is shown and the panel starts collapsed ("1");
            // otherwise the button is hidden and the panel starts expanded ("0").
            holder.btnFoodInfo.SetVisible(AppConfig.ViewFoodIsHidden, true);
            holder.btnFoodInfo.SetIdentity(AppConfig.ViewFoodIsHidden ? "1" : "0");

            // && binds tighter than ||: outside befit the button needs a "basket" tab; in befit it
            // needs both change products.
            holder.btnToBasket.SetVisible(AppConfig.External.TabList.Any(t => t == "basket") && AppConfig.AppType != "befit" || AppConfig.AppType == "befit" && changeBasketProductFirst != null && changeBasketProductSecond != null, true);
            // The quantity block is hidden for befit, and minus, plus and the count label are
            // shown only when both this block and the basket button are visible.
            vAddToCard.SetVisible(AppConfig.AppType != "befit", true);
            holder.btnMinus.SetVisible(vAddToCard.IsVisible() && holder.btnToBasket.IsVisible(), true);
            holder.btnPlus.SetVisible(vAddToCard.IsVisible() && holder.btnToBasket.IsVisible(), true);
            holder.lblCount.SetVisible(vAddToCard.IsVisible() && holder.btnToBasket.IsVisible(), true);

            // With no quantity block beside it, the basket button is moved from the right edge to
            // the horizontal centre.
            if (!vAddToCard.IsVisible())
            {
                var param = (RelativeLayout.LayoutParams)holder.btnToBasket.LayoutParameters;
                param.RemoveRule(LayoutRules.AlignParentRight);
                param.AddRule(LayoutRules.CenterHorizontal);
            }

            // The per-100 g column and its title follow the quantity block's visibility.
            lblFood100gTitle.SetVisible(vAddToCard.IsVisible(), true);
            holder.lblFoodJiry100.SetVisible(vAddToCard.IsVisible(), true);
            holder.lblFoodKKal100.SetVisible(vAddToCard.IsVisible(), true);
            holder.lblFoodBelki100.SetVisible(vAddToCard.IsVisible(), true);
            holder.lblFoodUglevody100.SetVisible(vAddToCard.IsVisible(), true);
            lblFood100Title.SetVisible(vAddToCard.IsVisible(), true);

            holder.imgPhoto.Click += new EventHandler(imgPhoto_Click);
            
            // The full-size file name is stored as the photo's identity so imgPhoto_Click can pass
            // it to the zoom screen.
            var photoFileNameZoom = DatabaseHelper.GetPhotoFileName(holder.productEx.Product.Id, holder.productEx.Product.ImageId, AppSettings.ImageSizeFull);
            holder.imgPhoto.SetIdentity(photoFileNameZoom);
            LoadImage(holder.imgPhoto, photoFileNameZoom);

            // The sticker file lives under the "stickerList" key with size 0; products without a
            // sticker hide the view.
            if (holder.productEx.Product.IsStickerImageExist)
                LoadSticker(holder.imgSticker, DatabaseHelper.GetPhotoFileName("stickerList", holder.productEx.Product.StickerImageId, 0));
            else
                holder.imgSticker.SetHidden(true);

            lblProductDescription.Text = holder.productEx.Product.Description;
            lblProductDescription.SetVisible(holder.productEx.Product.Description.IsNotNull(), true);
            lblProductName.Text = (holder.productEx.Product.Name ?? string.Empty).Trim().ToUpper(AppConfig.ProductTextUpper);
            lblProductPartner.SetVisible(holder.productEx.Product.IsSelfServiceOnly, true);

            // The same button adds to the basket or saves an edited line, so its label follows
            // isFromBasket.
            if (!isFromBasket)
            {
                holder.btnToBasket.Text = "В корзину".ToUpper();
            }
            else
            {
                holder.btnToBasket.Text = "Сохранить".ToUpper();
            }

            holder.lblSumCurrency.SetHidden(true);
            // Fills price, weight and nutrition for the starting quantity before any modifiers are
            // loaded.
            UpdateSumAndCount();

            // Plus checks Enabled because UpdateSumAndCount disables it once count reaches 99.
            holder.btnPlus.Click += delegate
            {
                if (holder.btnPlus.Enabled)
                {
                    count++;

                    UpdateSumAndCount();
                }
            };

            // Above 1 minus just decrements; at 1 outside basket mode nothing happens, and at 1 in
            // basket mode the edited line is deleted from the stored basket.
            holder.btnMinus.Click += delegate
            {
                if (count > 1)
                {
                    count--;

                    UpdateSumAndCount();
                }
                else if (isFromBasket)
                {
                    var basketList = DatabaseHelper.GetBasketList();
                    var index = basketList.FindIndex(x => x.Id == basketId);
                    basketList.RemoveAt(index);

                    // The shortened list is saved, listeners are told, and the caller receives
                    // Result.Ok with "Product" in ResultFromActivity before the form closes.
                    DatabaseHelper.SaveBasket(basketList, false);
                    context.RaiseEventChangeBasket(basketList);

                    context.SetResult(Result.Ok, new Intent().PutExtra("ResultFromActivity", "Product"));

                    CloseForm();

                    Util.ToastShow($"{holder.productEx.Product.Name} удален из корзины", ToastLength.Short, this);
                }
            };
            
            // Saving goes through BtnToBasket_Click, which reads the shared fields and therefore
            // works on the page made current last.
            holder.btnToBasket.Click += BtnToBasket_Click;

            // befit with ButtonFullWidth stretches the basket button across the row.
            if (AppConfig.AppType == "befit" && AppConfig.ButtonFullWidth)
            {
                var param = (RelativeLayout.LayoutParams)holder.btnToBasket.LayoutParameters;
                param.Width = ViewGroup.LayoutParams.MatchParent;
                holder.btnToBasket.LayoutParameters = param;
                holder.btnToBasket.RequestLayout();
            }

            // Stops children such as the modifier ListView from taking focus inside the scroll
            // view.
            holder.sv.DescendantFocusability = DescendantFocusability.BlockDescendants;

            // The holder is stored as the view's Tag so SetPrimaryItem can find a page by Position
            // and UpdateImage by product id; the view itself is the key object returned to the
            // pager.
            view.Tag = holder;
            (container.JavaCast<ViewPager>()).AddView(view);

            return view;
        }

        /// <summary>
        /// The existence check reads the shared productEx, while the file name comes from the
        /// identity of the clicked ImageView.
        /// </summary>
        private void imgPhoto_Click(object sender, EventArgs e)
        {
            if (productEx.Product.IsImageExist && DatabaseHelper.CheckPhoto(productEx.Product.Id.ToString(), productEx.Product.ImageId))
            {
                var photoFileNameZoom = (sender as ImageView)?.GetIdentity();

                if (photoFileNameZoom != null)
                {
                    var intent = new Intent(context, typeof(PhotoZoomActivity));
                    intent.PutExtra("paramPhotoFileName", photoFileNameZoom);
                    // Opens PhotoZoomActivity with the image_in and image_out animations.
                    context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.image_in, Resource.Animation.image_out).ToBundle());
                }
            }
        }

        /// <summary>
        /// Copies every widget reference and the ProductEx from a holder into the adapter fields,
        /// which the sum, switcher and photo handlers read instead of a holder.
        /// </summary>
        private void UpdateHolder(ViewHolder holder)
        {
            productEx = holder.productEx;
            btnToBasket = holder.btnToBasket;
            btnTemplate = holder.btnTemplate;
            btnFoodInfo = holder.btnFoodInfo;
            lblCount = holder.lblCount;
            lblSumDetail = holder.lblSumDetail;
            lblSum = holder.lblSum;
            lblSumCurrency = holder.lblSumCurrency;
            lblWeight = holder.lblWeight;
            lblFoodBelki = holder.lblFoodBelki;
            lblFoodJiry = holder.lblFoodJiry;
            lblFoodUglevody = holder.lblFoodUglevody;
            lblFoodKKal = holder.lblFoodKKal;
            lblFoodBelki100 = holder.lblFoodBelki100;
            lblFoodJiry100 = holder.lblFoodJiry100;
            lblFoodUglevody100 = holder.lblFoodUglevody100;
            lblFoodKKal100 = holder.lblFoodKKal100;
            imgPhoto = holder.imgPhoto;
            imgSticker = holder.imgSticker;
            btnPlus = holder.btnPlus;
            btnMinus = holder.btnMinus;
            lvModifier = holder.lvModifier;
            llFood = holder.llFood;
            llModifier = holder.llModifier;
            vSwitcherList = holder.vSwitcherList;
            sv = holder.sv;
        }

        /// <summary>
        /// ViewPager calls this for the current page repeatedly, including during layout, so work
        /// is done only when the index actually changes.
        /// </summary>
        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            base.SetPrimaryItem(container, position, @object);

            // Returning early here keeps the user's quantity and modifier choices from being reset
            // on every repeated call.
            if (this.position == position)
            {
                return;
            }

            if (position > productIdList.Count)
            {
                return;
            }

            ViewHolder holder = null;

            // Searches the pager's children for the view whose holder has this Position; the last
            // match wins.
            for (var i = 0; i < container.ChildCount; i++)
            {
                if (container.GetChildAt(i).Tag is ViewHolder viewHolder && viewHolder.Position == position)
                {
                    holder = viewHolder;
                }
            }

            // If the page is not attached yet, position is left unchanged so a later call can
            // retry.
            if (holder == null)
            {
                return;
            }

            this.position = position;

            UpdateHolder(holder);

            // Each newly current page starts from the Intent quantity: with initCount 2, raising
            // it to 5 on one page and swiping gives 2 on the next.
            count = initCount;

            LoadModifierAsync(holder);
        }

        /// <summary>
        /// Runs synchronously: hides the modifier block, clears old switcher rows, chooses and
        /// filters the modifier list, builds toggle rows for switchers and a list for the rest,
        /// then recalculates totals.
        /// </summary>
        private void LoadModifierAsync(ViewHolder holder)
        {
            holder.llModifier.SetHidden(true);
            holder.vSwitcherList.RemoveAllViews();

            List<ModifierEx> modifierExList;

            // In basket mode the saved modifiers, with their checked states and counts, are shown
            // instead of the database defaults.
            if (basketModifierExList != null)
            {
                modifierExList = basketModifierExList;
            }
            else
            {
                modifierExList = DatabaseHelper.GetModifierExList(holder.productEx.Product.Id);
            }

            if (modifierExList != null)
            {
                // Изменить список модификаторов в соответствии с настройками стоп листа
                List<Guid> terminalIdList = AppSettings.TerminalIdActiveList;

                // Ids of stop-list entries with no balance left on the active terminals; an id can
                // appear once per terminal.
                List<Guid> stopList = DatabaseHelper.GetStopListByTerminal(terminalIdList).Where(s => s.Balance <= 0).Select(s => s.ProductId).ToList();

                // A modifier is kept if there is no terminal list, it has no sale restriction, or
                // at least one active terminal is not in ProhibitedToSaleOn; with active {A,B},
                // prohibited {A} keeps it and prohibited {A,B} drops it.
                modifierExList = modifierExList?.Where(p => terminalIdList == null || p.Modifier.ProhibitedToSaleOn == null || (terminalIdList.Except(p.Modifier.ProhibitedToSaleOn.Select(pt => pt.TerminalId)).Any())).ToList();

                // The stop list is applied only when both it and the active terminal list contain
                // entries.
                if (stopList != null && stopList.Any() && terminalIdList != null && terminalIdList.Any())
                {
                    if (AppConfig.External.ProductInStopListVisible)
                    {
                        modifierExList.ForEach(delegate (ModifierEx modifierEx)
                        {
                            if (modifierEx?.Modifier != null)
                            {
                                // A modifier is marked unavailable when its id occurs at least as
                                // many times as there are active terminals: with 2 terminals, two
                                // occurrences mark it and one does not.
                                if (stopList.Count(s => s == modifierEx.Modifier.Id) >= terminalIdList.Count())
                                {
                                    modifierEx.Modifier.Unavailable = true;
                                }
                            }
                        });
                    }
                    else
                    {
                        // With ProductInStopListVisible off, the same modifiers are removed
                        // instead of being marked.
                        modifierExList = modifierExList?.Where(p => stopList.Count(s => s == p.Modifier.Id) < terminalIdList.Count()).ToList();
                    }
                }
            }

            // На первой стадии нужно получить список всех модификаторов без вложенности, 
            // чтобы определить продукты, состоящие в одной группе. Так как у продукта может одновременно быть два и более групп (переключателя)
            holder.productEx.Product.ModifierExList = modifierExList;
            // Modifier UI is built only when a non-empty list survives the filtering; otherwise
            // the modifier block stays hidden.
            if (holder.productEx.Product.ModifierExList != null && holder.productEx.Product.ModifierExList.Count > 0)
            {
                holder.productEx.Product.ModifierExList.ForEach(x => x.Modifier.ModifierDefaultSumByTerminalUpdate());

                // Получить список модификаторов типа - переключатель
                var productListSwitcher = holder.productEx.Product.ModifierExList.Where(x => x.Type == ModifierType.Switcher).ToList();

                // Если есть модификаторы, наполнить список групп контролами
                if (productListSwitcher.Count > 0)
                {
                    // Density converts dp settings to pixels.
                    var scale = context.ApplicationContext.Resources.DisplayMetrics.Density;
                    LinearLayout llGroup = null;
                    LinearLayout.LayoutParams param;
                    Guid currentGroupId = Guid.Empty;
                    // Row height in pixels is the configured height times density, for example 40
                    // × 2.0 = 80.
                    short btnSwitcherHeight = Convert.ToInt16(AppConfig.ButtonSwitcherHeight * scale);
                    var switcherModifierPriceHidden = AppConfig.External.SwitcherModifierPriceHidden;

                    for (var i = 0; i < productListSwitcher.Count; i++)
                    {
                        // A new horizontal row starts whenever GroupId differs from the previous
                        // switcher, so one group forms one row only if its switchers are adjacent
                        // in the list.
                        if (currentGroupId != productListSwitcher[i].GroupId || llGroup == null)
                        {
                            llGroup = new LinearLayout(context)
                            {
                                Orientation = Orientation.Horizontal
                            };

                            param = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)btnSwitcherHeight);
                            // The bottom margin uses the configured value itself, not multiplied
                            // by density.
                            param.SetMargins(0, 0, 0, Convert.ToInt16(AppConfig.ButtonSwitcherHeight));

                            llGroup.LayoutParameters = param;
                            llGroup.RequestLayout();

                            holder.vSwitcherList.AddView(llGroup);

                            currentGroupId = productListSwitcher[i].GroupId;
                        }

                        var btnToggle = new ToggleButton(context);

                        // Weight 1 on every button shares the row's width equally among its
                        // switchers.
                        param = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                        {
                            Weight = 1
                        };

                        if (llGroup.ChildCount > 0)
                        {
                            // Buttons after the first get a -1 dp left margin so neighbouring
                            // borders overlap.
                            param.SetMargins(Convert.ToInt16(-1 * scale), 0, 0, 0);
                        }

                        btnToggle.LayoutParameters = param;
                        btnToggle.RequestLayout();

                        Util.SetTextFont(AppConfig.FontSizeSmall, btnToggle);
                        // Text colours come from the hidden template toggle in the layout.
                        btnToggle.SetTextColor(holder.btnTemplate.TextColors);
                        btnToggle.SetLines(1);

                        btnToggle.Click += new EventHandler(btnSwitch_Click);
                        // The modifier id is stored as identity; btnSwitch_Click and
                        // RefreshSwitcherList map buttons back to modifiers through it.
                        btnToggle.SetIdentity(productListSwitcher[i].Modifier.Id.ToString());

                        var title = productListSwitcher[i].Name ?? string.Empty;
                        if (AppConfig.ModifierSumVisible && !switcherModifierPriceHidden)
                        {
                            // Price × WeightScale is appended only when positive, so a free option
                            // shows just its name; the shared productEx is this page's because
                            // SetPrimaryItem calls UpdateHolder first.
                            var sum = productListSwitcher[i].Modifier.GetPriceByTerminal() * productEx.Product.WeightScale;
                            if (sum > 0) title = $"{title} - {sum.ToCurrencyStr(false)} {"₽".ToUpper()}";
                        }

                        // Equal on and off texts keep the label unchanged when the button toggles.
                        btnToggle.TextOn = title;
                        btnToggle.TextOff = title;
                        llGroup.AddView(btnToggle);
                    }

                    holder.vSwitcherList.RequestLayout();
                    // Applies checked states and backgrounds to the new buttons; it reads the
                    // shared vSwitcherList, which UpdateHolder set to this page's.
                    RefreshSwitcherList();
                    holder.vSwitcherList.SetVisible(true, true);
                }
                else
                {
                    holder.vSwitcherList.SetHidden(true);
                }

                // Вытаскиваем из списка модификаторов только простые модификаторы (не переключатели)
                holder.lvModifier.Adapter = new ModifierListAdapter(context, holder.productEx.Product.ModifierExList.Where(x => x.Type != ModifierType.Switcher).ToList(), holder.productEx.Product.WeightScale);

                ((ModifierListAdapter)holder.lvModifier.Adapter).OnUpdateModifierSum -= UpdateSumAndCount;
                ((ModifierListAdapter)holder.lvModifier.Adapter).OnUpdateModifierSum += UpdateSumAndCount;

                holder.lvModifier.SetListViewHeightBasedOnChildren();

                holder.llModifier.SetVisible(true, true);
            }

            // Totals are recalculated even when no modifiers were found.
            UpdateSumAndCount();
        }

        /// <summary>
        /// Switchers act as a radio group: the clicked modifier is set to checked with Count 1 and
        /// every other modifier of the same GroupId to unchecked with Count 0.
        /// </summary>
        private void btnSwitch_Click(object sender, EventArgs e)
        {
            if ((sender as ToggleButton).Selected)
            {
                return;
            }

            // The click handler looks up the modifier in the current page's switcher list by the
            // button's identity string.
            var productListSwitcher = productEx.Product.ModifierExList.Where(x => x.Type == ModifierType.Switcher).ToList();
            var itemList = productListSwitcher.Find(x => x.Modifier.Id.ToString() == (sender as ToggleButton)?.GetIdentity());

            // Clicking an already checked switcher sets it checked again, so a group cannot be
            // left with nothing chosen by clicking.
            foreach (var modifierEx in productListSwitcher.Where(x => x.GroupId == itemList.GroupId))
            {
                modifierEx.IsChecked = modifierEx.Modifier.Id.ToString() == (sender as ToggleButton)?.GetIdentity();
                modifierEx.Count = modifierEx.IsChecked ? 1 : 0;
            }

            RefreshSwitcherList();
        }

        /// <summary>
        /// Redraws every switcher row from the model: Checked follows IsChecked, the background
        /// follows the button's place in its row, the font follows the checked state, and totals
        /// are recalculated.
        /// </summary>
        private void RefreshSwitcherList()
        {
            var productListSwitcher = productEx.Product.ModifierExList.Where(x => x.Type == ModifierType.Switcher).ToList();

            for (var i = 0; i < vSwitcherList.ChildCount; i++)
            {
                LinearLayout view = (LinearLayout)vSwitcherList.GetChildAt(i);

                for (var j = 0; j < view.ChildCount; j++)
                {
                    if (view.GetChildAt(j) is ToggleButton)
                    {
                        var item = productListSwitcher.Find(x => x.Modifier.Id.ToString() == (view.GetChildAt(j) as ToggleButton)?.GetIdentity());
                        (view.GetChildAt(j) as ToggleButton).Checked = item.IsChecked;

                        bool first = j == 0;
                        bool last = j == view.ChildCount - 1;

                        // In a row of three buttons the backgrounds are left, centre, right; a
                        // single button in its row gets the centre background.
                        view.GetChildAt(j).Background = first && !last ? context.Resources.GetDrawable(Resource.Drawable.GreenToggleLeftButton) :
                                                        last && !first ? context.Resources.GetDrawable(Resource.Drawable.GreenToggleRightButton) :
                                                        context.Resources.GetDrawable(Resource.Drawable.GreenToggleCenterButton);
                        Util.SetTextFont(item.IsChecked, view.GetChildAt(j) as ToggleButton);
                    }
                }
            }

            UpdateSumAndCount();
        }

        /// <summary>
        /// Sizes the ImageView's height from the bitmap's shape, then loads the file with Picasso,
        /// falling back to an empty-photo background when the file or load is missing.
        /// </summary>
        public static void LoadImage(ImageView imageView, string fileName)
        {
            var aspect = 0f;

            // heightMax caps the photo height: ImageSizeFull 1000 with aspect setting 2 gives 500.
            var heightMax = AppSettings.ImageSizeFull / AppConfig.ProductFullImageMaxHeightAspect;
            var btm = DatabaseHelper.GetPhoto(fileName, AppSettings.ImageSizeFull);

            if (btm != null && btm.Width > 0 && btm.Height > 0)
            {
                float width = btm.Width;
                float height = btm.Height;

                // Portrait images take the full cap; wider images take ImageSizeFull divided by
                // width/height, still capped: 1200×800 gives 666.7, capped to 500, and 2000×500
                // gives 250.
                if (height > width)
                {
                    aspect = heightMax;
                }
                else
                {
                    float btmAspect = width / height;

                    aspect = AppSettings.ImageSizeFull / btmAspect;

                    if (aspect > heightMax)
                    {
                        aspect = heightMax;
                    }
                }
            }
            else
            {
                // An unreadable or empty bitmap also uses the cap.
                aspect = heightMax;
            }

            // установить размер фото
            var lp = imageView.LayoutParameters;
            lp.Height = (int)Math.Round(aspect);
            imageView.LayoutParameters = lp;
            imageView.RequestLayout();

            if (AppConfig.ProductPhotoCenterCrop)
            {
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
            }

            // установить не загруженное фото
            if (!DatabaseHelper.CheckPhoto(fileName))
            {
                Exception_Callback(null);
                return;
            }

            try
            {
                using (var file = new Java.IO.File(fileName))
                {
                    // Picasso scales into the full width and computed height without cropping; on
                    // success the placeholder background is cleared, on error the fallback runs.
                    Picasso.Get().Load(file).Resize(AppSettings.ImageSizeFull, lp.Height).CenterInside().Into(imageView,
                        delegate ()
                        {
                            imageView.SetBackgroundResource(Android.Resource.Color.Transparent);
                        },
                        Exception_Callback);
                }
            }
            catch
            {
                Exception_Callback(null);
            }
            
            // The fallback colours the view and resets its height to heightMax, building
            // LayoutParams of the parent's type because Android expects layout params matching the
            // parent layout class.
            void Exception_Callback(Java.Lang.Exception exception)
            {
                imageView.SetBackgroundColor(AppColor.ProductPhotoEmptyBG);

                if (imageView.Parent is LinearLayout)
                {
                    imageView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)heightMax);
                }
                else
                {
                    imageView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)heightMax);
                }

                imageView.RequestLayout();
            };
        }

        /// <summary>
        /// Loads the sticker cropped to 60×60 pixels; a null view is ignored.
        /// </summary>
        private static void LoadSticker(ImageView imageView, string fileName)
        {
            if (imageView == null) return;

            var file = new Java.IO.File(fileName);
            Picasso.Get().Load(file).CenterCrop().Resize(60, 60).Into(imageView);
        }

        /// <summary>
        /// Refreshes a photo or sticker on every existing page showing the given product, so a
        /// download finished elsewhere appears without rebuilding the pager.
        /// </summary>
        public static void UpdateImage(ViewGroup vPager, Guid productId, string fileName, TabHostForm.UpdateImageProgress.KindImage kind)
        {
            for (var i = 0; i < vPager.ChildCount; i++)
            {
                // Only children tagged with a ViewHolder are product pages; others are skipped.
                if (vPager.GetChildAt(i).Tag != null && vPager.GetChildAt(i).Tag is ViewHolder)
                {
                    if (((ViewHolder)vPager.GetChildAt(i)?.Tag)?.productEx?.Product?.Id == productId)
                    {
                        if (kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
                        {
                            LoadSticker(vPager.GetChildAt(i).FindViewById<ImageView>(Resource.Id.productform_imgSticker), DatabaseHelper.GetPhotoFileName("stickerList", ((ViewHolder)vPager.GetChildAt(i).Tag).productEx.Product.StickerImageId, 0));
                        }
                        else
                        {
                            var imgPhoto = vPager.GetChildAt(i).FindViewById<ImageView>(Resource.Id.productform_imgPhoto);
                            // The photo's params are reset to full width and wrap content before
                            // LoadImage recomputes its height.
                            imgPhoto.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                            imgPhoto.RequestLayout();

                            LoadImage(imgPhoto, fileName);

                            // After a photo refresh the sticker is reloaded too, if the product
                            // has one and its file exists.
                            if (((ViewHolder)vPager.GetChildAt(i).Tag).productEx.Product.IsStickerImageExist)
                            {
                                var stickerFileName = DatabaseHelper.GetPhotoFileName("stickerList", ((ViewHolder)vPager.GetChildAt(i).Tag).productEx.Product.StickerImageId, 0);

                                if (DatabaseHelper.CheckPhoto(stickerFileName))
                                {
                                    ProductListAdapter.LoadSticker(vPager.GetChildAt(i).FindViewById<ImageView>(Resource.Id.productform_imgSticker), stickerFileName);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After a successful save the form closes only if configured to or when an existing line
        /// was edited.
        /// </summary>
        private void ToBasketCompleate()
        {
            if (AppConfig.ProductFormCloseAfterToBasket || isFromBasket)
            {
                CloseForm();
            }
        }

        private void ShowOrderCheckoutForm()
        {
            ((ProductPageForm)context).ShowOrderCheckoutForm();
        }

        /// <summary>
        /// Passes the current pager index to the host; it is -1 if no page has been made current
        /// yet.
        /// </summary>
        private void CloseForm()
        {
            ((ProductPageForm)context).CloseForm(position);
        }

        /// <summary>
        /// Extends Java.Lang.Object so it can be stored in View.Tag; Position is the pager index of
        /// the page it belongs to.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public int Position;
            public ProductEx productEx;
            public Button btnToBasket;
            public Button btnTemplate;
            public Button btnFoodInfo;
            public TextView lblCount;
            public TextView lblSumDetail;
            public TextView lblSum;
            public TextView lblSumCurrency;
            public TextView lblWeight;
            public TextView lblFoodBelki;
            public TextView lblFoodJiry;
            public TextView lblFoodUglevody;
            public TextView lblFoodKKal;
            public TextView lblFoodBelki100;
            public TextView lblFoodJiry100;
            public TextView lblFoodUglevody100;
            public TextView lblFoodKKal100;
            public ImageView imgPhoto;
            public ImageView imgSticker;
            public Button btnPlus;
            public Button btnMinus;
            public ListView lvModifier;
            public LinearLayout llFood;
            public LinearLayout llModifier;
            public LinearLayout vSwitcherList;
            public Android.Support.V4.Widget.NestedScrollView sv;
        }

        /// <summary>
        /// Removing the view also drops its holder, since the holder lives only in the view's Tag.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            container.JavaCast<ViewPager>().RemoveView(@object as View);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            // InstantiateItem returns the page view itself as the key, so identity comparison is
            // enough.
            return view == @object;
        }

        /// <summary>
        /// Adds one unit of the product through BasketForm; on failure it shows the inner message
        /// or a default text and skips the change event.
        /// </summary>
        private async Task AddBasketAsync(Product product)
        {
            // Добавить продукт в список корзину
            try
            {
                await BasketForm.AddBasketAsync(product, 1);
            }
            catch (Exception ex)
            {
                Util.ToastShow(ex.InnerException?.Message ?? "Не удалось добавить товар в корзину", ToastLength.Long, AppDelegate.Sender);
                return;
            }

            context.RaiseEventChangeBasket(null);
        }

        /// <summary>
        /// Builds the modifier list from checked modifiers, finds or creates the matching basket
        /// line, applies count and sum, checks the per-order limit, then saves and notifies.
        /// </summary>
        private async void BtnToBasket_Click(object sender, EventArgs e)
        {
            // For befit the basket is cleared, only the first change product is added, and
            // checkout opens; none of the quantity logic below runs.
            if (AppConfig.AppType == "befit")
            {
                DatabaseHelper.ClearBasket();

                if (changeBasketProductFirst != null)
                {
                    await AddBasketAsync(changeBasketProductFirst);
                }
                
                ShowOrderCheckoutForm();

                return;
            }

            // Stays null when nothing is checked, which is how a plain product is matched against
            // lines without modifiers.
            List<OrderItemModifier> orderItemModifierList = null;
            
            if (productEx.Product.ModifierExList != null && productEx.Product.ModifierExList.Count > 0)
            {
                // Расчет суммы for Each
                foreach (var modifierEx in productEx.Product.ModifierExList)
                {
                    if (modifierEx.IsChecked)
                    {
                        var orderItemModifier = new OrderItemModifier
                        {
                            Id = modifierEx.Modifier.Id,
                            Name = modifierEx.Modifier.Name,
                            Code = modifierEx.Modifier.Code,
                            Category = modifierEx.Modifier.Category,
                            OrderItemId = Guid.NewGuid()
                        };

                        // The modifier's Count becomes the order Amount; Sum and VatCode are set
                        // only for a non-zero price, so a free modifier keeps its default Sum.
                        var amount = Convert.ToDouble(modifierEx.Count);

                        orderItemModifier.Amount = Convert.ToDecimal(amount);

                        var modifPrice = modifierEx.Modifier.GetPriceByTerminal();

                        if (modifPrice != 0)
                        {
                            orderItemModifier.Sum = modifPrice * orderItemModifier.Amount;

                            if (modifierEx.Modifier != null && modifierEx.Modifier.VatCode != null)
                            {
                                orderItemModifier.VatCode = modifierEx.Modifier.VatCode;
                            }
                        }

                        if (modifierEx.IsGroup)
                        {
                            // Group modifiers carry their group id and name so they can be told
                            // apart by group when lines are compared.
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

            var basketList = DatabaseHelper.GetBasketList();
            var pi = -1;
            var productIndexFull = -1;
            var productIndexAmountSum = -1;

            if (isFromBasket)
            {
                // In edit mode this is the index of the line being edited, used when no other line
                // matches.
                productIndexFull = basketList.FindIndex(x => x.Id == basketId);
            }

            // Продукт без модификаторов
            if (orderItemModifierList == null)
            {
                // A plain product matches the first line of the same product with no modifier
                // list.
                pi = basketList.FindIndex(x => x.Product.Id == productEx.Product.Id && x.ModifierList == null);
            }
            else
            {
                // Candidates need the same product and the same number of modifiers; they are then
                // compared in order, so two lists holding the same modifiers in a different order
                // do not match.
                var productIndexAmount = basketList.FindAll(x => x.Product.Id == productEx.Product.Id && x.ModifierList != null && x.ModifierList.Count == orderItemModifierList.Count);

                foreach (var basket in productIndexAmount)
                {
                    var isEqual = true;

                    for (var j = 0; j <= basket.ModifierList.Count - 1; j++)
                    {
                        if (basket.ModifierList[j].Amount != orderItemModifierList[j].Amount
                            || basket.ModifierList[j].Sum != orderItemModifierList[j].Sum
                            || basket.ModifierList[j].GroupId != orderItemModifierList[j].GroupId
                            || basket.ModifierList[j].GroupName != orderItemModifierList[j].GroupName
                            || basket.ModifierList[j].Id != orderItemModifierList[j].Id
                            || basket.ModifierList[j].Name != orderItemModifierList[j].Name)
                        {
                            isEqual = false;

                            break;
                        }
                    }

                    if (isEqual)
                    {
                        // The first fully equal candidate becomes the target line.
                        pi = basketList.FindIndex(x => x.Id == basket.Id);
                        break;
                    }
                }
            }

            // Editing line X into a configuration already stored as line Y merges them: Y's count
            // and sum are added to the form's values, and X is removed.
            if (pi >= 0 && isFromBasket && basketList[pi].Id != basketId)
            {
                count += basketList[pi].Count;
                sum += basketList[pi].Sum;

                var index = basketList.FindIndex(x => x.Id == basketId);
                basketList.RemoveAt(index);

                // Removing X shifts later lines down: with X at 1 and Y at 3, Y's index becomes 2.
                if (pi > index)
                {
                    pi--;
                }
            }

            // In edit mode with no match, the edited line itself is updated.
            if (pi == -1 && productIndexFull >= 0)
            {
                pi = productIndexFull;
            }

            if (pi < 0)
            {
                // A new line is appended, and its Order is the number of lines before it.
                var basket = new Basket { Order = basketList.Count, Product = productEx.Product, Count = count, Sum = sum };

                if (orderItemModifierList != null)
                {
                    basket.ModifierList = orderItemModifierList;
                }

                basketList.Add(basket);
            }
            else
            {
                // Adding sums into the matched line, while editing replaces its count and sum, so
                // a merged edit of 2 into a line of 3 stores 5; a count of 0 removes the line.
                if (count > 0)
                {
                    if (!isFromBasket)
                    {
                        basketList[pi].Count += count;
                        basketList[pi].Sum += sum;
                    }
                    else
                    {
                        basketList[pi].Count = count;
                        basketList[pi].Sum = sum;
                    }

                    basketList[pi].Product = productEx.Product;
                    basketList[pi].ModifierList = orderItemModifierList;
                }
                else
                {
                    basketList.RemoveAt(pi);
                }
            }

            if (count > 0)
            {
                // After the change, the quantities of this product across all lines are totalled;
                // above a positive MaxCountInOrder the save is abandoned with a toast.
                var maxCount = productEx.Product.MaxCountInOrder;

                if (maxCount > 0 && basketList?.Where(b => b.Product != null && b.Product.Id == productEx.Product.Id)?.Sum(b => b.Count) > maxCount)
                {
                    Util.ToastShow($"Максимальное количество {maxCount.ToString()} шт", ToastLength.Short, context);
                    return;
                }
            }

            if (AppConfig.External.MetricaEventListAddBasket)
            {
                // With MetricaEventListAddBasket on, an add-to-basket event is sent with the owner
                // phone, product name and sum.
                Metrica.EventAddBasket(AppSettings.OwnerPhoneFull, productEx.Product.Name, sum);
            }

            // Listeners and the toast run only after a successful save; the toast text depends on
            // edit mode and on whether the line was kept or removed.
            if (DatabaseHelper.SaveBasket(basketList, false))
            {
                context.RaiseEventChangeBasket(basketList);

                if (isFromBasket)
                {
                    Util.ToastShow("Изменения сохранены", ToastLength.Short, this);
                }
                else
                {
                    if (count > 0)
                    {
                        Util.ToastShow($"{productEx.Product.Name} в корзине", ToastLength.Short, this);
                    }
                    else
                    {
                        Util.ToastShow($"{productEx.Product.Name} удален из корзины", ToastLength.Short, this);
                    }
                }

                ToBasketCompleate();
            }
            else
            {
                Util.ToastShow("Не удалось добавить товар в корзину", ToastLength.Long, this);
                return;
            }
        }

        /// <summary>
        /// Recomputes price, weight and nutrition for the current quantity and checked modifiers
        /// and writes them into the current page's labels and buttons.
        /// </summary>
        private void UpdateSumAndCount()
        {
            // Base price is unit price × count × WeightScale, before modifiers.
            sum = productEx.Product.GetPriceByTerminal() * count * productEx.Product.WeightScale;

            decimal weight = productEx.Product.Weight * productEx.Product.WeightScale * count;
            // Each nutrition value per portion is rounded to one decimal before multiplying by
            // count.
            decimal fiber = Math.Round(productEx.Product.FiberFullAmount * productEx.Product.WeightScale, 1) * count;
            decimal fat = Math.Round(productEx.Product.FatFullAmount * productEx.Product.WeightScale, 1) * count;
            decimal carbohydrate = Math.Round(productEx.Product.CarbohydrateFullAmount * productEx.Product.WeightScale, 1) * count;
            decimal energy = Math.Round(productEx.Product.EnergyFullAmount * productEx.Product.WeightScale, 1) * count;

            // Weight is in kilograms (the label code below shows kg or g), so value / weight / 10
            // gives the amount per 100 g: weight 0.3 kg and fat 12.3 at count 2 give 24.6 / 0.6 /
            // 10 = 4.1, and count cancels out.
            decimal fiber100 = fiber == 0 || weight == 0 ? 0 : Math.Round(fiber / weight / 10, 1);
            decimal fat100 = fat == 0 || weight == 0 ? 0 : Math.Round(fat / weight / 10, 1);
            decimal carbohydrate100 = carbohydrate == 0 || weight == 0 ? 0 : Math.Round(carbohydrate / weight / 10, 1);
            decimal energy100 = energy == 0 || weight == 0 ? 0 : Math.Round(energy / weight / 10, 1);

            // + Модификаторы
            decimal sumBase = sum;

            if (productEx.Product.ModifierExList != null && productEx.Product.ModifierExList.Count > 0)
            {
                foreach (var modifierEx in productEx.Product.ModifierExList)
                {
                    if (modifierEx.IsChecked)
                    {
                        // A checked modifier adds Count × price × WeightScale × count: price 30,
                        // Count 2, quantity 3 and WeightScale 1 add 180.
                        var modSum = modifierEx.Count * modifierEx.Modifier.GetPriceByTerminal() * productEx.Product.WeightScale * count;
                        var modWeight = Math.Round(modifierEx.Modifier.Weight * productEx.Product.WeightScale, 3) * modifierEx.Count * count;
                        var modFiber = Math.Round(modifierEx.Modifier.FiberFullAmount * productEx.Product.WeightScale, 1) * modifierEx.Count * count;
                        var modFat = Math.Round(modifierEx.Modifier.FatFullAmount * productEx.Product.WeightScale, 1) * modifierEx.Count * count;
                        var modCarbohydrate = Math.Round(modifierEx.Modifier.CarbohydrateFullAmount * productEx.Product.WeightScale, 1) * modifierEx.Count * count;
                        var modEnergy = Math.Round(modifierEx.Modifier.EnergyFullAmount * productEx.Product.WeightScale, 1) * modifierEx.Count * count;

                        // Each modifier's per-100 g figures are computed from its own weight and
                        // added onto the product's per-100 g figures.
                        var modFiber100 = modFiber == 0 || modWeight == 0 ? 0 : Math.Round(modFiber / modWeight / 10, 1);
                        var modFat100 = modFat == 0 || modWeight == 0 ? 0 : Math.Round(modFat / modWeight / 10, 1);
                        var modCarbohydrate100 = modCarbohydrate == 0 || modWeight == 0 ? 0 : Math.Round(modCarbohydrate / modWeight / 10, 1);
                        var modEnergy100 = modEnergy == 0 || modWeight == 0 ? 0 : Math.Round(modEnergy / modWeight / 10, 1);

                        sum = sum + modSum;

                        weight = weight + modWeight;
                        fiber = fiber + modFiber;
                        fat = fat + modFat;
                        carbohydrate = carbohydrate + modCarbohydrate;
                        energy = energy + modEnergy;

                        fiber100 = fiber100 + modFiber100;
                        fat100 = fat100 + modFat100;
                        carbohydrate100 = carbohydrate100 + modCarbohydrate100;
                        energy100 = energy100 + modEnergy100;
                    }
                }
            }

            lblCount.SetText(count.ToString("0"));
            lblSum.SetText(sum.ToCurrencyStr(true));

            // The detail part is the total minus the base price, so base 300 with modifiers 180
            // shows "300 + 180".
            var sumDetail = sum - productEx.Product.GetPriceByTerminal() * count * productEx.Product.WeightScale;

            if (productEx.Product.GetPriceByTerminal() != 0 && sumDetail != 0)
            {
                lblSumDetail.SetVisible(true, true);
                lblSumDetail.SetText($"{sumBase.ToCurrencyStr(false)} + {sumDetail.ToCurrencyStr(false)}");
            }
            else
            {
                lblSumDetail.SetHidden(false);
            }

            // Quantity is limited to 99; minus stays enabled at 1 in edit mode because pressing it
            // there deletes the line.
            btnPlus.SetEnabled(count < 99);
            btnMinus.SetEnabled(count > 1 || isFromBasket);

            if (weight != 0)
            {
                lblWeight.SetVisible(true, true);

                // From 1 kg up, weight is shown in kg with up to three decimals and trailing zeros
                // and separator trimmed (1.250 becomes "1.25", 2.000 becomes "2"); below that it
                // is shown in grams (0.35 becomes "350").
                if (weight >= 1)
                {
                    lblWeight.SetText("Вес " + Math.Round(weight, 3).ToString("0.000").TrimEnd('0').TrimEnd('0').TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.') + " кг");
                }
                else
                {
                    lblWeight.SetText("Вес " + Math.Round(weight * 1000).ToString("0") + " г");
                }
            }
            else
            {
                lblWeight.SetHidden(true);
            }

            // When all four per-100 g values are zero the nutrition panel and its button are
            // hidden; otherwise the panel follows the button's "0"/"1" flag.
            if (fiber100 == 0 && fat100 == 0 && carbohydrate100 == 0 && energy100 == 0)
            {
                llFood.SetHidden(true);
                btnFoodInfo.SetHidden(true);
            }
            else
            {
                llFood.SetVisible(btnFoodInfo.GetIdentity() == "0", true);
                btnFoodInfo.SetVisible(AppConfig.ViewFoodIsHidden, true);
                // One decimal with a trailing zero removed: 4.0 shows "4" and 4.1 shows "4.1"; a
                // comma separator is turned into a dot.
                lblFoodBelki100.SetText(fiber100.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                lblFoodJiry100.SetText(fat100.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                lblFoodUglevody100.SetText(carbohydrate100.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                lblFoodKKal100.SetText(energy100.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));

                // Per-portion labels are updated only for positive values, so a zero leaves the
                // earlier text in place.
                if (fiber > 0)
                {
                    lblFoodBelki.SetText(fiber.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                }

                if (fat > 0)
                {
                    lblFoodJiry.SetText(fat.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                }

                if (carbohydrate > 0)
                {
                    lblFoodUglevody.SetText(carbohydrate.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                }

                if (energy > 0)
                {
                    lblFoodKKal.SetText(energy.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                }
            }
        }
    }
}
