/*
 * Builds the menu tab's root screen and keeps it in step with the active department and order
 * type. OnCreate finds the views, wires the clicks, subscribes to image updates and calls
 * LoadDepartmentList; that method may pick the only department on its own, then calls
 * LoadGroupList and decides whether the department list opens. Choosing a department stores it,
 * raises the change event and reloads the list; closing the order-type widget refreshes the button
 * and reloads it too. LoadGroupList sets isEmptyList, which ShowDepartmentList reads.
 * FillGroupList fills cellList, which UpdateImageIfNeeded reads to reload single tile images.
 */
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
    /// Root of the menu tab (first child of GroupListActivityGroup): the groups of the active
    /// department as GroupListCell tiles, the department list when there are several, the
    /// order-type widget when the config requires an order type, and the search button. With
    /// groupListHidden the whole menu is one product list instead of tiles.
    /// </summary>
    [Activity(Label = "Меню", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class GroupListForm : Activity
    {
        private TextView lblCaption;
        private Button btnOrderType;
        private LinearLayout vDepartment;
        private ListView lvDepartment;
        private ScrollView svGroup;
        private LinearLayout vGroupList;
        private ListView lvProduct;
        private TextView lblEmptyList;
        private LinearLayout vOrderType;

        /// <summary>
        /// The parent group, or this activity when it has none; used for toasts, popups, product
        /// pages and the order-type widget.
        /// </summary>
        private Activity context;
        private ConfigExternal configExternal;
        private OrderTypForm orderTypForm;
        private List<Group> departmentList;
        /// <summary>
        /// Filled only in groupListHidden mode; lvProduct item positions index into it.
        /// </summary>
        private List<ProductEx> productList;
        /// <summary>
        /// Remembered so ShowDepartmentList can bring the empty label back when the department list
        /// closes.
        /// </summary>
        private bool isEmptyList;
        /// <summary>
        /// Group id to tile, rebuilt on every FillGroupList, so an image update can reach exactly
        /// one tile.
        /// </summary>
        private readonly Dictionary<Guid, GroupListCell> cellList = new Dictionary<Guid, GroupListCell>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.GroupListForm);

            // Screens are started from the group, so their results reach its OnActivityResult.
            context = Parent ?? this;
            // Set again in OnResume, so it points at this screen's context each time the screen
            // returns.
            Util.UtilContext = context;
            configExternal = AppConfig.External;

            lblCaption = FindViewById<TextView>(Resource.Id.lblGroupListCaption);
            btnOrderType = FindViewById<Button>(Resource.Id.btnGroupListOrderType);
            Button btnSearch = FindViewById<Button>(Resource.Id.btnGroupListSearch);
            vDepartment = FindViewById<LinearLayout>(Resource.Id.vGroupListDepartment);
            TextView lblDepartmentTitle = FindViewById<TextView>(Resource.Id.lblGroupListDepartmentTitle);
            TextView btnDepartment = FindViewById<TextView>(Resource.Id.btnGroupListDepartment);
            lvDepartment = FindViewById<ListView>(Resource.Id.lvGroupListDepartment);
            svGroup = FindViewById<ScrollView>(Resource.Id.svGroupList);
            vGroupList = FindViewById<LinearLayout>(Resource.Id.vGroupList);
            lvProduct = FindViewById<ListView>(Resource.Id.lvGroupListProduct);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblGroupListEmpty);
            vOrderType = FindViewById<LinearLayout>(Resource.Id.vGroupListOrderType);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, lblCaption);
            Util.SetTextFont(btnOrderType, btnSearch, lblDepartmentTitle, btnDepartment, lblEmptyList);

            lblDepartmentTitle.Text = AppLocalization.GroupListForm.lblDepartmentTitle;
            btnDepartment.Text = AppLocalization.GroupListForm.btnDepartment;
            btnSearch.Text = AppLocalization.TabHostForm.Search;
            lblEmptyList.Text = AppLocalization.ProductListForm.lblEmptyList;
            btnSearch.SetVisible(!configExternal.SearchButtonHidden, true);
            btnOrderType.SetVisible(configExternal.OrderTypeRequired, true);

            btnSearch.Click += (s, e) => (Parent as GroupListActivityGroup)?.StartChildActivity(typeof(ProductSearchForm).Name, new Intent(this, typeof(ProductSearchForm)));
            btnOrderType.Click += (s, e) => ShowOrderTypeForm();
            btnDepartment.Click += (s, e) => ShowDepartmentList(!lvDepartment.IsVisible());
            // The position maps straight into departmentList because the adapter was built from
            // that same list.
            lvDepartment.ItemClick += (s, e) => SelectDepartment(departmentList[e.Position]);
            lvProduct.ItemClick += (s, e) => ProductListForm.ShowProductPage(context, productList, e.Position);

            // Removed in OnDestroy, so the sender stops calling into a destroyed screen.
            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;

            LoadDepartmentList();

            // Asks for an order type at start when the config requires one and none has been
            // chosen yet.
            if (configExternal.OrderTypeRequired && AppSettings.OrderTypeActive == OrderTypeEnum.None)
            {
                ShowOrderTypeForm();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
        }

        public override void OnBackPressed()
        {
            // Back closes the widget only once a type is chosen; with no type it falls through,
            // and the widget stays open.
            if (orderTypForm != null && AppSettings.OrderTypeActive != OrderTypeEnum.None)
            {
                CloseOrderTypeForm();
                return;
            }
            // The department list closes on back only when a department is active, since otherwise
            // nothing is behind it.
            if (lvDepartment.IsVisible() && AppSettings.DepartmentIdActive != Guid.Empty)
            {
                ShowDepartmentList(false);
                return;
            }
            (Parent as GroupListActivityGroup)?.OnBackPressed();
        }

        #region Отделы

        private async void LoadDepartmentList()
        {
            departmentList = DatabaseHelper.GetDepartmentList();

            // A single department is taken without asking.
            if (AppSettings.DepartmentIdActive == Guid.Empty && departmentList.Count == 1)
            {
                await AppSettings.UpdateDepartmentAsync(departmentList[0].Id);
            }

            int width = Resources.DisplayMetrics.WidthPixels;
            // Item height is width divided by the aspect: a 1080 px screen with aspect 2.0 gives
            // 540 px rows.
            lvDepartment.Adapter = new DepartmentListAdapter(this, departmentList, width, (int)(width / configExternal.DepartmentItemWidthToHeightAspect));
            vDepartment.SetVisible(departmentList.Count > 1, true);

            LoadGroupList();
            // Opens the list at start when there are several departments and either none is active
            // or the config asks for it.
            ShowDepartmentList(departmentList.Count > 1 && (AppSettings.DepartmentIdActive == Guid.Empty || configExternal.DepartmentFullShowAtStart));
        }

        private void ShowDepartmentList(bool isShow)
        {
            // Exactly one of the tiles or the flat product list shows when the department list is
            // closed: with isShow false and GroupListHidden true, lvProduct shows and svGroup is
            // gone.
            lvDepartment.SetVisible(isShow, true);
            svGroup.SetVisible(!isShow && !configExternal.GroupListHidden, true);
            lvProduct.SetVisible(!isShow && configExternal.GroupListHidden, true);
            lblEmptyList.SetVisible(!isShow && isEmptyList, true);
        }

        /// <summary>
        /// Changing the department may empty the basket first (config clearBasketAfterChangeDepartment),
        /// after the user confirms.
        /// </summary>
        private void SelectDepartment(Group department)
        {
            // Such a department stays in the list but can't be chosen.
            if (!department.IsIncludedInMenu)
            {
                Util.ToastShow(AppLocalization.GroupListForm.departmentUnavailableByAddress, ToastLength.Short, context);
                return;
            }

            // The department is saved before the event and the reload because LoadGroupList reads
            // AppSettings.DepartmentIdActive.
            async void apply()
            {
                await AppSettings.UpdateDepartmentAsync(department.Id);
                AppDelegate.Sender?.RaiseEventChangeDepartment(department.Id);
                LoadGroupList();
                ShowDepartmentList(false);
            }

            // Asks only when switching to a different department, the config asks for it and the
            // basket isn't empty; Cancel leaves department and basket as they were.
            if (department.Id != AppSettings.DepartmentIdActive && configExternal.ClearBasketAfterChangeDepartment && DatabaseHelper.GetBasketCount() > 0)
            {
                var popup = new PopupSimpleDialog(AppLocalization.GroupListForm.lblDepartmentTitle, AppLocalization.GroupListForm.ClearBasketAfterChangeDepartment, "OK", "Отмена");
                popup.OkClick += () =>
                {
                    DatabaseHelper.ClearBasket();
                    // Announces the emptied basket with no list and no owning screen.
                    AppDelegate.Sender?.RaiseEventChangeBasket(null, null);
                    apply();
                };
                popup.Show(context);
                return;
            }
            apply();
        }

        #endregion

        #region Группы

        private async void LoadGroupList()
        {
            var departmentId = AppSettings.DepartmentIdActive;
            // Caption is the active department's name, upper-cased per config, or the btnBack text
            // when no department matches, as when none is active.
            lblCaption.Text = UtilShared.ToUpper(departmentList?.Find(x => x.Id == departmentId)?.Name ?? AppLocalization.GroupListForm.btnBack, AppConfig.CaptionTextUpper);

            if (configExternal.GroupListHidden)
            {
                // The whole department's products, limited by region and the active order type,
                // make one list.
                productList = ProductListForm.FilterProductList(await DatabaseHelper.GetProductExListByDepatmentAsync(AppSettings.Region, departmentId, AppSettings.OrderTypeActive));
                for (int i = 0; i < productList.Count; i++)
                {
                    // Marks where a run of equal ParentGroupName starts: names A, A, B give true,
                    // false, true. Only neighbours are compared, so the list order decides the
                    // headers.
                    productList[i].IsFirstInGroup = i == 0 || productList[i].Product.ParentGroupName != productList[i - 1].Product.ParentGroupName;
                }
                ProductListForm.BindProductList(context, lvProduct, productList);
                isEmptyList = productList.Count == 0;
            }
            else
            {
                var groupList = DatabaseHelper.GetGroupList().Where(x => x.ParentGroup == departmentId && x.IsIncludedInMenu).OrderBy(x => x.Order).ToList();
                FillGroupList(groupList);
                isEmptyList = groupList.Count == 0;
            }

            // The empty label shows only when the list is empty and the department list is closed.
            lblEmptyList.SetVisible(isEmptyList && !lvDepartment.IsVisible(), true);
        }

        /// <summary>
        /// Tiles go in rows of groupListColumnCount; a tile's height is the screen width divided
        /// by groupListItemHeightAspect.
        /// </summary>
        private void FillGroupList(List<Group> groupList)
        {
            vGroupList.RemoveAllViews();
            cellList.Clear();

            float density = Resources.DisplayMetrics.Density;
            int columnCount = configExternal.GroupListColumnCount;
            int marginLeft = (int)(AppConfig.ListItemGroupMarginLeft * density);
            int marginRight = (int)(AppConfig.ListItemGroupMarginRight * density);
            int screenWidth = Resources.DisplayMetrics.WidthPixels;
            // Example: a 1080 px screen, 2 columns and margins of 8 dp at density 2.5 (20 px each)
            // give 1080/2 − 20 − 20 = 500 px per tile.
            int width = screenWidth / columnCount - marginLeft - marginRight;
            int height = (int)(screenWidth / configExternal.GroupListItemHeightAspect);

            LinearLayout row = null;
            for (int i = 0; i < groupList.Count; i++)
            {
                // A new row starts every columnCount tiles; the last row may be only partly
                // filled.
                if (i % columnCount == 0)
                {
                    row = new LinearLayout(this) { Orientation = Orientation.Horizontal };
                    row.SetPadding(0, (int)(AppConfig.ListItemGroupMarginTop * density), 0, (int)(AppConfig.ListItemGroupMarginBottom * density));
                    vGroupList.AddView(row);
                }

                var cell = new GroupListCell(this);
                cell.UpdateCell(groupList[i], width, height, marginLeft, marginRight);
                cell.OnItemClick += ShowProductList;
                row.AddView(cell);
                // A repeated group id keeps only the last tile for image updates.
                cellList[groupList[i].Id] = cell;
            }
        }

        private void ShowProductList(Guid groupId)
        {
            Intent intent = new Intent(this, typeof(ProductListForm));
            intent.PutExtra("paramGroupId", groupId.ToString());
            // The name is null when the id matches no group.
            intent.PutExtra("paramGroupName", DatabaseHelper.GetGroupList().Find(x => x.Id == groupId)?.Name);
            (Parent as GroupListActivityGroup)?.StartChildActivity(typeof(ProductListForm).Name, intent);
        }

        private void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            // Updates for other image kinds, or for groups not currently tiled, are ignored; the
            // reload is posted to the UI thread because it changes a view.
            if (kind == TabHostForm.UpdateImageProgress.KindImage.Group && cellList.TryGetValue(id, out var cell))
            {
                RunOnUiThread(() => cell.ReloadImage(fileName));
            }
        }

        /// <summary>
        /// Positions the flat product list, which is filled only in groupListHidden mode.
        /// </summary>
        public void ScrollToProductPosition(int position)
        {
            ProductListForm.ScrollTo(lvProduct, position);
        }

        #endregion

        #region Тип заказа

        /// <summary>
        /// The widget opens the address and terminal pickers through the group, which hands
        /// their results back to the two callbacks below.
        /// </summary>
        private void ShowOrderTypeForm()
        {
            // Only one widget is shown at a time; a second call keeps the open one.
            if (orderTypForm != null)
            {
                return;
            }

            orderTypForm = new OrderTypForm(context);
            // The widget calls this when it closes, which removes it and refreshes the screen.
            orderTypForm.OnClose = CloseOrderTypeForm;
            vOrderType.AddView(orderTypForm);
            vOrderType.SetVisible(true, true);
            orderTypForm.InitView();
        }

        private void CloseOrderTypeForm()
        {
            // Reloading is needed because in groupListHidden mode the product query depends on the
            // active order type.
            vOrderType.RemoveAllViews();
            vOrderType.SetHidden(true);
            orderTypForm = null;
            UpdateOrderTypeButton();
            LoadGroupList();
        }

        private void UpdateOrderTypeButton()
        {
            switch (AppSettings.OrderTypeActive)
            {
                case OrderTypeEnum.Delivery:
                    // Delivery also shows the chosen address name.
                    btnOrderType.Text = $"{AppLocalization.OrderSendForm.lblTypeDelivery}: {AppSettings.AddressName}";
                    break;
                case OrderTypeEnum.SelfService:
                    btnOrderType.Text = AppLocalization.OrderSendForm.lblTypeSelfService;
                    break;
                case OrderTypeEnum.SelfInside:
                    btnOrderType.Text = configExternal.SelfServiceInsideText;
                    break;
                default:
                    btnOrderType.Text = "Тип заказа";
                    break;
            }
        }

        /// <summary>
        /// Results arriving while no widget is open are dropped.
        /// </summary>
        public void AddressListFormCallback(Intent data)
        {
            orderTypForm?.AddressListFormCallback(data);
        }

        public void TerminalListFormCallback(Intent data)
        {
            orderTypForm?.TerminalListFormCallback(data);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Util.UtilContext = context;
            // Refreshed on every resume, so a type or address changed on another screen shows
            // here.
            UpdateOrderTypeButton();
        }

        #endregion
    }
}
