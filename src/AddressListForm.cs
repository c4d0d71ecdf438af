/*
 * Shows the user's saved delivery addresses and lets them pick one from a list, locate one on a
 * Google map, or type a new one, then returns the chosen address to the calling activity. OnCreate
 * wires the views and, when maps are allowed, starts a location listener and requests the map;
 * OnCreateView then loads the city list, fills the address list from the local database and opens
 * the starting page. The map path reverse-geocodes the map centre through the delivery API and
 * matches the result against local cities, streets and saved addresses. Every selection path can
 * optionally pass through ConfirmAddressAsync, which asks the server for a delivery terminal. The
 * result goes back to the caller in a result intent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

using static DeliveryMobile.ApiDeliveryWorker;


namespace DeliveryMobile
{
    /// <summary>
    /// Locked to portrait. Callers pass "paramInIsConfirmNeed" to require server confirmation of
    /// the address and "paramInAnimateSlideFromDown" to choose the closing animation.
    /// </summary>
    [Activity(Label = "Адреса", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AddressListForm : Activity, IOnMapReadyCallback
    {
        /// <summary>
        /// Assigned at the very end of OnCreate. OnResume checks it before pushing a location into
        /// the map.
        /// </summary>
        public static AddressListForm self;

        /// <summary>
        /// Null until OnMapReady runs, and it stays null when maps are disabled. Every map call
        /// below checks it first.
        /// </summary>
        GoogleMap mapView;
        Button btnBack;
        ToggleButton btnList;
        ToggleButton btnMaps;
        ToggleButton btnNew;
        RelativeLayout vBusy;
        ImageView pbBusy;
        LinearLayout vLocationSettings;
        TextView lblLocationSettings;
        Button btnLocationSettings;
        RelativeLayout vList;
        ListView lvAddress;
        TextView lblEmptyList;
        RelativeLayout vMaps;
        ImageView imgCitySelect;
        Button btnSelect;
        LinearLayout vNew;
        ScrollView svNew;
        RelativeLayout btnCity;
        RelativeLayout btnStreet;
        TextView lblCity;
        TextView lblCityCaption;
        TextView lblCityDetail;
        TextView lblStreet;
        TextView lblStreetCaption;
        TextView lblStreetDetail;
        TextView lblAddressCaption;
        TextView lblHome;
        TextView lblHousing;
        TextView lblAppartment;
        TextView lblEntrance;
        TextView lblFloor;
        TextView lblDoorphone;
        TextView lblCommentCaption;
        EditText eHome;
        EditText eHousing;
        EditText eAppartment;
        EditText eEntrance;
        EditText eFloor;
        EditText eDoorphone;
        EditText eComment;
        Button btnSave;

        /// <summary>
        /// Chooses the exit animation in CloseForm and OnBackPressed: slide down when true, slide
        /// right otherwise.
        /// </summary>
        bool isAnimateFromDown;
        /// <summary>
        /// Blocks a second list tap while one is being handled. listView_ItemClick resets it after
        /// a one-second delay.
        /// </summary>
        bool clickItem;

        ConfigExternal configExternal;
        /// <summary>
        /// The full, unfiltered list from the database. The adapter shows only the entries whose
        /// city is in cityList, so adapter positions must be mapped back to this list through
        /// LocalId.
        /// </summary>
        List<Address> addressList;
        /// <summary>
        /// The address being built on the New page. It is filled by city selection, street
        /// selection or map geocoding, and completed in btnSave_Click.
        /// </summary>
        Address newAddress;
        CustomLocationManager locationManager;
        /// <summary>
        /// Page indexes: the list page is always 0. With maps it is map 1 and new 2. Without maps,
        /// OnCreate moves New to 1 and sets map to -1, which matches no page.
        /// </summary>
        int currentPage;
        int PAGE_MAP = 1;
        int PAGE_NEW = 2;
        /// <summary>
        /// Zoom restored from the previous session and used when moving the camera without an
        /// explicit zoom. Any saved value below 3, or none, falls back to DEFAULT_MAP_ZOOM.
        /// </summary>
        float repairZoom;
        bool isMapsAvailable;
        bool isMapsReady;
        bool isMapsCamInit;
        /// <summary>
        /// When true, every selection first goes through ConfirmAddressAsync and is dropped if no
        /// terminal id comes back.
        /// </summary>
        bool isConfirmNeed;
        const float DEFAULT_MAP_ZOOM = 17;
        const int PAGE_LIST = 0;

        List<City> cityList;
        List<Street> streetList;
        /// <summary>
        /// The city whose streets are held in streetList. GetAddressByLocation reloads streets only
        /// when the geocoded city differs from it.
        /// </summary>
        Guid? streetListCityId;

        /// <summary>
        /// Held so that a new confirmation request can cancel one still in flight.
        /// </summary>
        CancellationTokenSource ctSource;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.addresslistform);

            // A light status bar colour needs dark icons. On API levels above 23 the
            // LightStatusBar flag gives them. On older versions the colour is darkened instead so
            // the white icons stay readable.
            if (Util.IsLight(AppColor.StatusBarBG))
            {
                if ((int)Android.OS.Build.VERSION.SdkInt > 23)
                {
                    Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)Android.Views.SystemUiFlags.LightStatusBar;
                }
                else
                {
                    Window.SetStatusBarColor(Util.DarkenColor(AppColor.StatusBarBG));
                }
            }


            Util.UtilContext = this;

            configExternal = AppConfig.External;

            // Both flags default to false when the caller does not pass them.
            isConfirmNeed = Intent.GetBooleanExtra("paramInIsConfirmNeed", false);
            isAnimateFromDown = Intent.GetBooleanExtra("paramInAnimateSlideFromDown", false);

            btnBack = FindViewById<Button>(Resource.Id.ButtonBack);
            vBusy = FindViewById<RelativeLayout>(Resource.Id.View_Busy);
            pbBusy = FindViewById<ImageView>(Resource.Id.ProgressBar_Busy);

            vLocationSettings = FindViewById<LinearLayout>(Resource.Id.Container_LocationSetting);
            lblLocationSettings = FindViewById<TextView>(Resource.Id.Label_LocationSetting);
            btnLocationSettings = FindViewById<Button>(Resource.Id.Button_LocationSetting);

            btnList = FindViewById<ToggleButton>(Resource.Id.ButtonList);
            btnMaps = FindViewById<ToggleButton>(Resource.Id.ButtonMaps);
            btnNew = FindViewById<ToggleButton>(Resource.Id.ButtonNew);

            vList = FindViewById<RelativeLayout>(Resource.Id.viewlist);
            lvAddress = FindViewById<ListView>(Resource.Id.ListView_Address);
            lblEmptyList = FindViewById<TextView>(Resource.Id.Label_EmptyList);

            vMaps = FindViewById<RelativeLayout>(Resource.Id.viewmaps);
            btnSelect = FindViewById<Button>(Resource.Id.Button_Select);

            vNew = FindViewById<LinearLayout>(Resource.Id.viewnew);
            svNew = FindViewById<ScrollView>(Resource.Id.ScrollView_New);
            var svNewContent = FindViewById<LinearLayout>(Resource.Id.Container_FormAddress);
            lblCityCaption = FindViewById<TextView>(Resource.Id.Label_CitySelectCaption);
            lblCity = FindViewById<TextView>(Resource.Id.Label_City);
            lblCityDetail = FindViewById<TextView>(Resource.Id.Label_CitySelectDetail);
            imgCitySelect = FindViewById<ImageView>(Resource.Id.Image_NextCitySelect);
            btnCity = FindViewById<RelativeLayout>(Resource.Id.Button_City);
            lblStreetCaption = FindViewById<TextView>(Resource.Id.Label_StreetSelectCaption);
            lblStreet = FindViewById<TextView>(Resource.Id.Label_Street);
            lblStreetDetail = FindViewById<TextView>(Resource.Id.Label_StreetSelectDetail);
            btnStreet = FindViewById<RelativeLayout>(Resource.Id.Button_Street);
            lblAddressCaption = FindViewById<TextView>(Resource.Id.Label_AddressCaption);
            lblHome = FindViewById<TextView>(Resource.Id.Label_Home);
            eHome = FindViewById<EditText>(Resource.Id.Edit_Home);
            lblHousing = FindViewById<TextView>(Resource.Id.Label_Housing);
            eHousing = FindViewById<EditText>(Resource.Id.Edit_Housing);

            lblAppartment = FindViewById<TextView>(Resource.Id.Label_Appartment);
            eAppartment = FindViewById<EditText>(Resource.Id.Edit_Appartment);
            lblEntrance = FindViewById<TextView>(Resource.Id.Label_Entrance);
            eEntrance = FindViewById<EditText>(Resource.Id.Edit_Entrance);
            lblFloor = FindViewById<TextView>(Resource.Id.Label_Floor);
            eFloor = FindViewById<EditText>(Resource.Id.Edit_Floor);
            lblDoorphone = FindViewById<TextView>(Resource.Id.Label_Doorphone);
            eDoorphone = FindViewById<EditText>(Resource.Id.Edit_Doorphone);
            lblCommentCaption = FindViewById<TextView>(Resource.Id.Label_CommentCaption);
            eComment = FindViewById<EditText>(Resource.Id.Edit_Comment);
            btnSave = FindViewById<Button>(Resource.Id.Button_Save);

            Util.SetTextFont(lblLocationSettings, btnLocationSettings, btnSelect);
            Util.SetTextFont(btnList, btnMaps, btnNew);
            Util.SetTextFont(AppConfig.FieldCaptionTextBold, lblCityCaption, lblStreetCaption, lblAddressCaption, lblCommentCaption);
            Util.SetTextFont(lblCityDetail, lblStreet, lblStreetDetail, lblHome, eHome, lblHousing, eHousing, lblAppartment, lblEntrance, eEntrance, lblFloor, eFloor, lblDoorphone, eDoorphone, eComment, btnSave);
            Util.SetTextFontBold(lblCity);

            pbBusy.SetColor(AppColor.FormTextListView);

            if (AppConfig.CaptionImageBG)
                FindViewById<ImageView>(Resource.Id.Image_Caption).Visibility = Android.Views.ViewStates.Visible;

            btnBack.Text = UtilShared.ToUpper("Адреса", AppConfig.CaptionTextUpper);

            // Tapping empty space in the form hides the keyboard and drops focus from the current
            // edit field.
            svNewContent.Click += (sender, e) => { Util.HideKeyboard(this); svNewContent.FindFocus()?.ClearFocus(); };

            btnBack.Click += (sender, e) => CloseForm();
            btnLocationSettings.Click += (sender, e) => StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));

            btnList.SetText("Список");
            btnMaps.SetText("Карта");
            btnNew.SetText("Новый");

            btnList.Click += btnList_Click;
            btnMaps.Click += btnMaps_Click;
            btnNew.Click += btnNew_Click;

            lvAddress.ItemClick += listView_ItemClick;
            lvAddress.ItemLongClick += listView_ItemLongClick;

            isMapsReady = false;
            isMapsCamInit = false;
            // Maps are used only when the external config does not disable them and Google Play
            // services are available. Otherwise the map tab is hidden and the page indexes shift.
            isMapsAvailable = 
                !configExternal.AddressOnMapDisable && 
                Util.CheckGooglePlayServiceAvailability(this);

            if (isMapsAvailable)
            {
                // проверяем доступ к местоположению устройства для карт
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) == (int)Android.Content.PM.Permission.Denied ||
                    ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) == (int)Android.Content.PM.Permission.Denied)
                {
                    ActivityCompat.RequestPermissions(
                        this,
                        new string[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation },
                        1);
                }

                // -1 is the default when nothing was saved, so a first run gets DEFAULT_MAP_ZOOM.
                // Example: saved 15 stays 15, while 2.5 or -1 becomes 17.
                repairZoom = (float)Util.GetSharedDouble("addressListMapsCameraPositionZoom", -1d);
                if (repairZoom < 3)
                    repairZoom = DEFAULT_MAP_ZOOM;

                locationManager = new CustomLocationManager(this);
                locationManager?.StartListener();

                var mapFragment = ((MapFragment)FragmentManager.FindFragmentById(Resource.Id.Maps_AddressViewMap));
                // The map arrives asynchronously in OnMapReady. Until then mapView is null, and
                // the Select button does nothing.
                mapFragment.GetMapAsync(this);

                btnSelect.Click += async (sender, e) =>
                {
                    if (mapView == null)
                        return;

                    // The point under the centre of the map container is converted to coordinates.
                    // This is the spot the user aimed the map at, and it is reverse-geocoded into
                    // an address.
                    var pos = mapView.Projection.FromScreenLocation(new Android.Graphics.Point(vMaps.Width / 2, vMaps.Height / 2));
                    await GetAddressByLocation(new LocationInfo
                        {
                            Longitude = pos.Longitude, Latitude = pos.Latitude
                        }
                    );
                };
            }
            else
            {
                Extension.SetHidden(btnMaps, true);
                Extension.SetHidden(vMaps, true);

                // The New page takes index 1 so that it keeps the second tab position. The -1
                // given to PAGE_MAP never equals a real page.
                PAGE_NEW = PAGE_MAP;
                PAGE_MAP = -1;
            }


            btnCity.Click += (sender, e) =>
            {
                // FindIndex gives -1 when the stored city is not in the list. That value is passed
                // to the dialog as the initial selection.
                var cityListIndex = cityList.FindIndex(x => x.Id == AppSettings.CityId);

                var popupDialog = new PopupMenuListDialog("Выберите город",
                    cityList.Select(x => x.Name).ToList(),
                    cityListIndex);

                popupDialog.OnButtonClick += (int index) =>
                {
                    // Choosing the city that is already active changes nothing, so the form keeps
                    // what was typed.
                    if (AppSettings.CityId == cityList[index].Id)
                        return;

                    // A new city drops the chosen street and house fields, because they belong to
                    // the old city. The street label shows a warning until a street is picked
                    // again.
                    lblCity.SetText(cityList[index].Name);
                    lblStreet.SetText("Улица не выбрана");
                    lblStreet.SetTextColor(AppColor.WarningText);

                    eHome.SetText(string.Empty);
                    eHousing.SetText(string.Empty);
                    eFloor.SetText(string.Empty);
                    eAppartment.SetText(string.Empty);
                    eDoorphone.SetText(string.Empty);

                    newAddress = new Address { CityId = cityList[index].Id, City = cityList[index].Name };

                    // The city is saved in the app settings. StreetListForm and OnActivityResult
                    // read the city from there.
                    AppSettings.UpdateCity(newAddress.CityId.Value, newAddress.City);

                    // The list is rebuilt so that it matches the city just chosen.
                    UpdateViewSource();
                };

                popupDialog.Show(this);
            };

            btnStreet.Click += (sender, e) =>
            {
                var intent = new Intent(this, typeof(StreetListForm));

                // Request code 0. The chosen street comes back in OnActivityResult.
                StartActivityForResult(intent, 0);
                OverridePendingTransition(Resource.Animation.AnimationSlideFromRight, Resource.Animation.AnimationNull);
            };

            btnSave.Click += btnSave_Click;

            eComment.SetVisible(!AppConfig.AddressCommentHidden, true);
            // The comment caption follows the visibility of the comment field, which the app
            // config controls.
            lblCommentCaption.SetVisible(eComment.IsVisible(), true);

            void editFocusChange(Object sender, View.FocusChangeEventArgs e)
            {
                if (!e.HasFocus)
                    return;

                // Scrolls so that the row holding the focused field sits 10 px below the top. The
                // field's parent LinearLayout is the label and edit row. If it has no such parent,
                // the scroll goes to 0 minus 10.
                ScrollGoDown((((sender as TextView)?.Parent as LinearLayout)?.Top ?? 0) - 10);
            }

            void commentFocusChange(Object sender, View.FocusChangeEventArgs e)
            {
                if (!e.HasFocus)
                    return;

                // The comment field is not inside a row layout, so its own Top is used.
                ScrollGoDown(((sender as TextView)?.Top ?? 0) - 10);
            }

            // события на поля ввода, для прорутки окна при фокусе ввода в скрытой области
            eHome.FocusChange += editFocusChange;
            eHousing.FocusChange += editFocusChange;
            eAppartment.FocusChange += editFocusChange;
            eFloor.FocusChange += editFocusChange;
            eEntrance.FocusChange += editFocusChange;
            eDoorphone.FocusChange += editFocusChange;
            eComment.FocusChange += commentFocusChange;

            // Загрузить начальные значения
            OnCreateView();

            // Set last, so OnResume sees a non-null self only once this instance has finished
            // OnCreate.
            self = this;
        }

        public void OnMapReady(GoogleMap mapView)
        {
            // Guards against a second callback, so handlers are never attached twice.
            if (isMapsReady)
                return;

            isMapsReady = true;
            this.mapView = mapView;

            mapView.MapType = GoogleMap.MapTypeNormal;
            mapView.UiSettings.ZoomControlsEnabled = true;
            mapView.UiSettings.CompassEnabled = true;
            mapView.UiSettings.MyLocationButtonEnabled = true;
            mapView.UiSettings.MapToolbarEnabled = false;

            // событие для кнопки "текущее местоположение"
            mapView.MyLocationButtonClick += (object sender, GoogleMap.MyLocationButtonClickEventArgs e) =>
            {
                // Without a location manager the button keeps its default map behaviour.
                if (locationManager == null)
                    return;

                // The listener may have been stopped by a drag gesture. Pressing the button
                // restarts it so the camera follows the device again.
                if (!locationManager.IsListener)
                    locationManager.StartListener();

                var location = locationManager?.GetLastKnownLocation;

                // The camera jumps to the last fix at the default zoom. The saved session zoom is
                // not used here.
                if (location != null)
                    MoveLocation(location.Latitude, location.Longitude, DEFAULT_MAP_ZOOM);
            };

            // событие начала перемещения камеры
            mapView.CameraMoveStarted += (sender, e) =>
            {
                // при смене позиции остановить слушателя местоположения
                if (locationManager != null && 
                    locationManager.IsListener &&
                    e.Reason == GoogleMap.OnCameraMoveStartedListener.ReasonGesture)
                {
                    locationManager.StopListener();
                }
            };


            // Positions the camera once, at the device location or the organization location.
            if (!isMapsCamInit)
                MapsCameraInit();
        }

        /// <summary>
        /// Write-only switch for the map's my-location layer. It does nothing before the map is
        /// ready or without a location manager, and any exception from setting the layer is
        /// swallowed.
        /// </summary>
        bool MyLocationButtonVisible
        {
            set
            {
                if (mapView != null && locationManager != null)
                {
                    try
                    {
                        mapView.MyLocationEnabled = value;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Zoom priority: explicit argument, then the current camera zoom, then repairZoom. Tilt is
        /// always reset to 0. The move is instant, with no animation.
        /// </summary>
        void MoveLocation(double latitude, double longitude, float? zoom = null)
        {
            if (mapView == null)
                return;

            CameraPosition.Builder builder = CameraPosition.InvokeBuilder();
            builder.Target(new LatLng(latitude, longitude))
                    .Zoom(zoom ?? mapView?.CameraPosition?.Zoom ?? repairZoom)
                    .Tilt(0);

            mapView.MoveCamera(CameraUpdateFactory.NewCameraPosition(builder.Build()));
        }

        /// <summary>
        /// Simulates a tap on the matching tab, so the button state, the fonts and the visible page
        /// are all updated. An index that matches no page, such as -1, does nothing.
        /// </summary>
        void ChangeSwitcher(int index)
        {
            if (index == PAGE_LIST)
                btnList_Click(btnList, null);

            if (index == PAGE_MAP)
                btnMaps_Click(btnMaps, null);

            if (index == PAGE_NEW)
                btnNew_Click(btnNew, null);
        }

        /// <summary>
        /// The adapter shows only saved addresses that have a city id and whose city id or city
        /// name appears in cityList. While cityList is null, the filtered list is empty and the
        /// "empty" label appears.
        /// </summary>
        public void UpdateViewSource()
        {
            // The old adapter is cleared first. If the database list is empty, no adapter is
            // created and the null check below shows the empty label.
            lvAddress.Adapter = null;

            addressList = DatabaseHelper.GetAddressList();

            if (addressList.Count > 0)
            {
                lvAddress.Adapter = new AddressListAdapter(this, addressList
                   .Where(a => cityList != null && a.CityId.HasValue && (cityList.Select(c => c.Id).Contains(a.CityId.Value) || cityList.Select(c => c.Name).Contains(a.City)))
                   .ToList());
            }

            lblEmptyList.SetVisible(lvAddress.Adapter == null || lvAddress.Adapter.Count == 0, true); 
        }

        /// <summary>
        /// Each of these three tab handlers checks only its own button, makes its text bold, and
        /// lets rbSwitcher_Change show the matching page.
        /// </summary>
        void btnList_Click(Object sender, EventArgs e)
        {
            currentPage = PAGE_LIST;

            btnList.Checked = true;
            btnMaps.Checked = false;
            btnNew.Checked = false;

            Util.SetTextFont(true, btnList);
            Util.SetTextFont(false, btnMaps, btnNew);

            rbSwitcher_Change(currentPage);
        }

        void btnMaps_Click(Object sender, EventArgs e)
        {
            currentPage = PAGE_MAP;

            btnMaps.Checked = true;
            btnList.Checked = false;
            btnNew.Checked = false;

            Util.SetTextFont(true, btnMaps);
            Util.SetTextFont(false, btnList, btnNew);

            rbSwitcher_Change(currentPage);
        }

        void btnNew_Click(Object sender, EventArgs e)
        {
            currentPage = PAGE_NEW;

            btnNew.Checked = true;
            btnMaps.Checked = false;
            btnList.Checked = false;

            Util.SetTextFont(true, btnNew);
            Util.SetTextFont(false, btnMaps, btnList);

            rbSwitcher_Change(currentPage);
        }

        async void listView_ItemClick(Object sender, AdapterView.ItemClickEventArgs e)
        {
            // Ignores taps while a previous tap is still being handled or in its cool-down.
            if (clickItem)
                return;

            clickItem = true;
            try
            {
                // The position refers to the filtered adapter list, not addressList.
                var address = ((AddressListAdapter)lvAddress.Adapter)[e.Position];

                Guid? terminalId = null;

                if (isConfirmNeed)
                {
                    terminalId = await ConfirmAddressAsync(address);

                    if (!terminalId.HasValue)
                    {
                        // A rejected address releases the flag at once, so the user can tap
                        // another entry right away. The finally block still runs the delayed
                        // reset.
                        clickItem = false;
                        return;
                    }
                }

                SelectAddress(address, terminalId);
            }
            finally
            {
                // After a successful selection the flag stays set for one more second, so a quick
                // double tap cannot select twice while the form is closing.
                await Task.Delay(1000).ContinueWith(t => clickItem = false);
            }
        }

        /// <summary>
        /// Returns the address as JSON under "paramAddress", with a "ResultFromActivity" marker.
        /// The terminal id is added only when confirmation produced one. The form then closes with
        /// Result.Ok.
        /// </summary>
        void SelectAddress(Address address, Guid? terminalId = null)
        {
            if (address == null)
                return;

            var snewActivityIntent = new Intent();
            snewActivityIntent.PutExtra("ResultFromActivity", "AddressList");

            snewActivityIntent.PutExtra("paramAddress", JsonConvert.SerializeObject(address));
            if (terminalId.HasValue)
                snewActivityIntent.PutExtra("paramTerminalId", terminalId.ToString());

            SetResult(Result.Ok, snewActivityIntent);

            CloseForm();
        }

        void listView_ItemLongClick(Object sender, AdapterView.ItemLongClickEventArgs e)
        {
            // The entry is read from the filtered adapter, then looked up and deleted in the full
            // list by LocalId.
            if (addressList == null || addressList.Count == 0)
                return;

            var localId = ((AddressListAdapter)lvAddress.Adapter)[e.Position].LocalId;

            var popupDialog = new PopupMenuDialog(
                addressList.Find(x => x.LocalId == localId).Name,
                "Удалить все");

            popupDialog.OnRemove += () =>
            {
                // Deletes every entry sharing this LocalId, then saves the whole list and rebuilds
                // the view.
                addressList.RemoveAll(x => x.LocalId == localId);

                DatabaseHelper.SaveAddressList(addressList);

                UpdateViewSource();
            };
            popupDialog.Cancelable = false;
            popupDialog.Show(this);
        }

        protected override void OnActivityResult(Int32 requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok)
            {
                // A missing or empty street id is treated as Guid.Empty, and the result is
                // ignored.
                Guid streetId = new Guid(data.GetStringExtra("paramStreetId") ?? Guid.Empty.ToString());
                string streetName = data.GetStringExtra("paramStreetName");

                if (streetId == Guid.Empty)
                    return;

                lblStreet.SetText(streetName);
                lblStreet.SetTextColor(AppColor.FormText);

                // StreetListForm may have changed the city in the app settings, so the label is
                // refreshed from there.
                lblCity.SetText(AppSettings.CityName);

                if (newAddress == null)
                    newAddress = new Address();

                // House details belong to the previous city. They are cleared when the city of the
                // address being built differs from the current setting, which includes a fresh
                // Address whose CityId is null.
                if (newAddress.CityId != AppSettings.CityId)
                {
                    eHome.SetText(string.Empty);
                    eHousing.SetText(string.Empty);
                    eFloor.SetText(string.Empty);
                    eAppartment.SetText(string.Empty);
                    eDoorphone.SetText(string.Empty);
                }

                newAddress.CityId = AppSettings.CityId;
                newAddress.City = AppSettings.CityName;
                newAddress.StreetId = streetId;
                newAddress.Street = lblStreet.Text;

                // Focus moves to the house number field, since that is the next required value.
                RunOnUiThread(() => Util.ShowKeyboard(eHome));
            }
        }

        /// <summary>
        /// Прокрутка скрола адреса заказа вниз
        /// </summary>
        void ScrollGoDown(int top)
        {
            // Scrolls after a 300 ms delay instead of at once.
            svNew.PostDelayed(() =>
            {
                svNew.SmoothScrollTo(0, top);
            }, 300);
        }

        void ShowBusy()
        {
            Extension.StartProgressBar(pbBusy);
            Extension.SetVisible(vBusy, true, true);
        }

        void HideBusy()
        {
            // ShowBusy and HideBusy are used in pairs around the geocoding and confirmation calls.
            Extension.SetHidden(vBusy, true);

            Extension.StopProgressBar(pbBusy);
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (locationManager != null)
            {
                locationManager.StartListener();
                MyLocationButtonVisible = true;

                // Pushes the latest known location to the map and refreshes the location-settings
                // banner and the my-location button after returning from settings or another
                // screen.
                if (self != null)
                    LocationChanged(locationManager.GetLastKnownLocation);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            // The listener runs only while the form is in the foreground.
            if (locationManager != null)
                locationManager.StopListener();
        }

        // освобождаем ресурс после закрытия формы
        protected override void OnDestroy()
        {
            if (locationManager != null)
            {
                locationManager.Dispose();
                locationManager = null;
            }

            if (isMapsAvailable)
            {
                // Saves the zoom and the coordinates at the map centre for the next session.
                // OnCreate reads the zoom key back as repairZoom. Nothing is saved if the map
                // never became ready.
                if (mapView?.CameraPosition != null)
                {
                    Util.SetSharedValue("addressListMapsCameraPositionZoom", (double)mapView.CameraPosition.Zoom);

                    var position = mapView.Projection.FromScreenLocation(
                        new Android.Graphics.Point(vMaps.Width / 2, vMaps.Height / 2));

                    var location = new LocationInfo
                    {
                        Longitude = position.Longitude,
                        Latitude = position.Latitude
                    };

                    Util.SetSharedValue("addressListMapsLastLocation", UtilShared.Serialized(location));
                }
            }

            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();

            OverridePendingTransition(0, isAnimateFromDown ? Resource.Animation.AnimationSlideQuickDown : Resource.Animation.AnimationSlideQuickRight);
        }

        void CloseForm()
        {
            Finish();

            OverridePendingTransition(0, isAnimateFromDown ? Resource.Animation.AnimationSlideQuickDown : Resource.Animation.AnimationSlideQuickRight);
        }

        /// <summary>
        /// Runs from OnCreate without being awaited. Texts are set at once, and the page choice
        /// waits until the city list has loaded.
        /// </summary>
        async void OnCreateView()
        {
            Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, btnBack);
            btnBack.SetText(UtilShared.ToUpper("Адреса", AppConfig.CaptionTextUpper));

            lblEmptyList.SetText("Список адресов пуст");

            Util.SetTextColor(AppColor.FormTextListView, lblLocationSettings);
            lblLocationSettings.SetText("Для определения своих координат, необходимо включить определение местоположения");

            btnLocationSettings.SetText("Включить".ToUpper());
            btnSelect.SetText("Выбрать");

            lblCityCaption.SetText("Населенный пункт".ToUpper());
            lblCityDetail.SetText("Нажмите для смены населенного пункта");

            lblStreetCaption.SetText("Улица".ToUpper());
            lblStreet.SetText("Улица не выбрана");
            lblStreetDetail.SetText("Нажмите для выбора улицы");

            lblAddressCaption.SetText("Адрес".ToUpper());
            lblHome.SetText("*Дом");
            eHome.SetHint("Введите текст...");
            lblHousing.SetText("Корпус");
            eHousing.SetHint("Введите текст...");
            lblAppartment.SetText("Кв./Офис");
            eAppartment.SetHint("Введите текст...");
            lblEntrance.SetText("Подъезд");
            eEntrance.SetHint("Введите текст...");
            lblFloor.SetText("Этаж");
            eFloor.SetHint("Введите текст...");
            lblDoorphone.SetText("Домофон");
            eDoorphone.SetHint("Введите текст...");
            lblCommentCaption.SetText("Дополнительная информация".ToUpper());
            eComment.SetHint("Введите текст...");

            btnSave.SetText("Сохранить".ToUpper());

            lblCity.SetText(AppSettings.CityName);

            Util.SetTextFont(AppConfig.FontSizeListItemDesc, lblLocationSettings);
            Util.SetTextFont(AppConfig.FontSizeButtonListCell, btnLocationSettings);

            // Загрузить список городов
            await LoadCityList();

            UpdateViewSource();

            // With the New-by-default option, users with saved addresses still start on the list.
            // Example: 3 saved addresses open the list, 0 open the New page. Without the option
            // the map opens when available, and otherwise the same list-or-new rule applies.
            if (AppConfig.AddressFormPageNewDefault)
            {
                // если переход на страницу "новый" сразу
                if (addressList != null && addressList.Count > 0)
                    currentPage = PAGE_LIST;
                else
                    currentPage = PAGE_NEW;
            }
            else if (isMapsAvailable)
            {
                currentPage = PAGE_MAP;
            }
            else
            {
                // Если нет списка, то открываем новый адрес
                if (addressList != null && addressList.Count > 0)
                    currentPage = PAGE_LIST;
                else
                    currentPage = PAGE_NEW;
            }

            ChangeSwitcher(currentPage);

            HideBusy();

            // событие на изменение координат
            if (locationManager != null)
            {
                // Unsubscribing first keeps the handler from being attached twice if this method
                // runs again.
                locationManager.LocationChanged -= LocationChanged;
                locationManager.LocationChanged += LocationChanged;
            }
        }

        private async Task LoadCityList()
        {
            cityList = await DatabaseHelper.GetCityListAsync(AppSettings.Region);

            // The city can be changed only when the region has several cities. The hint text and
            // arrow are shown only in that case.
            btnCity.SetEnabled(AppSettings.IsCityMulty);

            lblCityDetail.SetVisible(AppSettings.IsCityMulty, true);
            imgCitySelect.SetVisible(AppSettings.IsCityMulty, true);
        }

        /// <summary>
        /// Shows only the chosen page. It also shows the location-settings banner when a location
        /// manager exists but location is unavailable, and enables the my-location layer only while
        /// that banner is hidden.
        /// </summary>
        void rbSwitcher_Change(int index)
        {
            if (index == PAGE_MAP)
            {
                vMaps.SetVisible(true, true);
                vList.SetHidden(true);
                vNew.SetHidden(true);
            }
            else if (index == PAGE_LIST)
            {
                vList.SetVisible(true, true);
                vMaps.SetHidden(true);
                vNew.SetHidden(true);
            }
            else if (index == PAGE_NEW)
            {
                vNew.SetVisible(true, true);
                vMaps.SetHidden(true);
                vList.SetHidden(true);
            }

            vLocationSettings.SetVisible(locationManager != null && !locationManager.IsAvailable, true);
            MyLocationButtonVisible = !vLocationSettings.IsVisible();
        }

        void MapsCameraInit()
        {
            if (!isMapsReady)
                return;

            isMapsCamInit = true;

            // Prefers the device's last fix. Without one, it falls back to the organization's
            // stored location. If neither exists, the camera stays where it is. Both use the
            // session zoom.
            if (locationManager?.GetLastKnownLocation != null)
            {
                MoveLocation(locationManager.GetLastKnownLocation.Latitude, locationManager.GetLastKnownLocation.Longitude, repairZoom);
            }
            else
            {
                var organizationInfo = DatabaseHelper.GetOrganization();

                if (organizationInfo.Location != null)
                    MoveLocation(organizationInfo.Location.Latitude, organizationInfo.Location.Longitude, repairZoom);
            }
        }

        /// <summary>
        /// Событие на изменение координат местоположения устройства
        /// </summary>
        void LocationChanged(LocationInfo location)
        {
            // Re-evaluated on each update, because location may have been switched on or off in
            // the meantime.
            vLocationSettings.SetVisible(locationManager != null && !locationManager.IsAvailable, true);
            MyLocationButtonVisible = !vLocationSettings.IsVisible();

            if (locationManager?.GetLastKnownLocation != null)
                MoveLocation(locationManager.GetLastKnownLocation.Latitude, locationManager.GetLastKnownLocation.Longitude);
        }

        /// <summary>
        /// OK sends the user to the New page to type the address by hand. Cancel leaves the current
        /// page as it is.
        /// </summary>
        void ShowGeocodingFail(string message)
        {
            void alert_OkClick()
            {
                ChangeSwitcher(PAGE_NEW);
                rbSwitcher_Change(PAGE_NEW);
            }

            var alert = new PopupSimpleDialog(
                "Адрес доставки",
                message,
                "OK",
                "Отмена",
                null);

            alert.OkClick += alert_OkClick;
            alert.Show(this);
        }


        async Task GetAddressByLocation(LocationInfo location)
        {
            // index is reused for the city, the street and then the saved-address lookup. Its last
            // value, the saved-address match, decides what the confirmation dialog's OK does.
            int index = -1;
            Guid? newCityId = null;
            Guid? newStreetId = null;
            Address searchAddress;

            ShowBusy();
            try
            {
                string message = "Мы не смогли распознать ваш адрес. Пожалуйста введите адрес вручную";
                var result = await ApiDeliveryWorker.GetAddressByLocation(location.Longitude, location.Latitude);

                // A missing address or an error code aborts with the failure dialog. It shows the
                // server's own message when one is given, otherwise the default text.
                if (result?.Address == null || result.ErrorCode == ErrorCode.Error)
                {
                    if (result?.DisplayMessage != null && UtilShared.IsNotNull(result.DisplayMessage))
                        message = result.DisplayMessage;

                    ShowGeocodingFail(message);
                    return;
                }

                if (cityList == null)
                    cityList = await DatabaseHelper.GetCityListAsync(AppSettings.Region);

                // The city must match a local city by exact name. Example: the geocoder returns a
                // city that is not in this region's list, so index is -1, newCityId stays null and
                // the failure dialog appears.
                index = cityList.FindIndex(x => x.Name == result.Address.City);

                if (index >= 0)
                    newCityId = cityList[index].Id;

                // Without a known city or a street name the address cannot be built, and the
                // failure return skips the confirmation dialog.
                if (!newCityId.HasValue || UtilShared.IsNull(result.Address.Street))
                {
                    ShowGeocodingFail(message);
                    return;
                }


                if (streetList == null || streetListCityId != newCityId)
                {
                    streetList = await DatabaseHelper.GetStreetListByCityAsync(newCityId.Value);
                    streetListCityId = newCityId;
                }

                // An unknown street does not abort. The address keeps the street name without a
                // StreetId.
                index = streetList.FindIndex(x => x.Name == result.Address.Street);

                if (index >= 0)
                    newStreetId = streetList[index].Id;


                // Looks for a saved address with the same city id, city, street, house and
                // building. A null building and an empty one count as equal.
                index = addressList.FindIndex(x =>
                    x.CityId == newCityId &&
                    x.City == result.Address.City &&
                    x.Street == result.Address.Street &&
                    x.Home == result.Address.Home &&
                    ((x.Housing ?? string.Empty) == (result.Address.Housing ?? string.Empty)));

                if (index < 0)
                {
                    // A new, unsaved address with a fresh LocalId and the map coordinates. It is
                    // not added to addressList here.
                    searchAddress = new Address
                    {
                        LocalId = Guid.NewGuid(),
                        CityId = newCityId,
                        City = result.Address.City,
                        Street = result.Address.Street,
                        Home = result.Address.Home,
                        Housing = result.Address.Housing,
                        Location = location
                    };

                    if (newStreetId.HasValue)
                        searchAddress.StreetId = newStreetId;

                    searchAddress.InitName(true);
                }
                else
                {
                    searchAddress = addressList[index];
                }
            }
            finally
            {
                // Runs before the dialog below. On the failure paths this method has already
                // returned after showing its failure dialog.
                HideBusy();
            }

            var alert = new PopupSimpleDialog(
                "Адрес доставки",
                searchAddress.Name,
                "Да",
                "Нет",
                null);

            // Runs only if the user accepts the geocoded address. newCityId is always set here,
            // because a null one returned earlier.
            alert.OkClick += async () =>
            {
                newAddress = searchAddress;

                // Switches the active city when the geocoded address lies in another city.
                if (AppSettings.CityId != newCityId.Value)
                {
                    var res = newAddress.CityId;

                    AppSettings.UpdateCity(res.Value, newAddress.City);

                    lblCity.SetText(newAddress.City?.ToUpper());
                }

                // A new address goes to the New page with street, house and building filled in, so
                // the user can finish and save it. The floor and doorphone fields are cleared.
                if (index < 0)
                {
                    lblStreet.SetText(newAddress.Street);
                    lblStreet.SetTextColor(AppColor.FormText);

                    eHome.SetText(newAddress.Home);
                    eHousing.SetText(newAddress.Housing);

                    eFloor.SetText(string.Empty);
                    eDoorphone.SetText(string.Empty);

                    currentPage = PAGE_NEW;
                    ChangeSwitcher(currentPage);
                }
                else
                {
                    Guid? terminalId = null;

                    if (isConfirmNeed)
                    {
                        terminalId = await ConfirmAddressAsync(newAddress);

                        if (!terminalId.HasValue)
                            return;
                    }

                    // A matching saved address takes the map coordinates and is returned at once,
                    // without opening the form.
                    addressList[index].Location = location;

                    if (!AppConfig.External.SaveAddressDisable)
                    {
                        // Сохраняем, так как указывали текущий адрес на карте
                        DatabaseHelper.SaveAddressList(addressList);
                    }

                    SelectAddress(newAddress, terminalId);
                }
            };

            alert.Show(this);
        }

        async void btnSave_Click(object sender, EventArgs e)
        {
            string errorMessage = string.Empty;

            // The street is checked before the house number, so only the first missing value is
            // reported.
            if (newAddress == null || UtilShared.IsNull(newAddress.Street))
                errorMessage = "Необходимо выбрать улицу";

            else if (String.IsNullOrEmpty(eHome.Text))
                errorMessage = "Необходимо ввести № дома";

            if (!String.IsNullOrEmpty(errorMessage))
            {
                Util.ToastShow(errorMessage, ToastLength.Short, this);
                return;
            }

            // A new address gets its LocalId here. An edited or geocoded one keeps its own, so the
            // save below replaces it instead of adding a copy.
            if (newAddress.LocalId == null || newAddress.LocalId == Guid.Empty)
                newAddress.LocalId = Guid.NewGuid();

            newAddress.Home = eHome.Text;
            newAddress.Housing = eHousing.Text;
            newAddress.Apartment = eAppartment.Text;
            newAddress.Entrance = eEntrance.Text;
            newAddress.Floor = eFloor.Text;
            newAddress.Doorphone = eDoorphone.Text;
            newAddress.Comment = eComment.Text;
            // Called after every field is copied from the form.
            newAddress.InitName(true);

            Util.HideKeyboard(this);


            Guid? terminalId = null;

            if (isConfirmNeed)
            {
                terminalId = await ConfirmAddressAsync(newAddress);

                // A rejected address is neither saved nor returned. ConfirmAddressAsync has
                // already shown the reason.
                if (!terminalId.HasValue)
                    return;
            }

            // Adds the address or replaces the entry with the same LocalId, then writes the whole
            // list. With saving disabled, the address is returned but not stored.
            if (!AppConfig.External.SaveAddressDisable)
            {
                int index = addressList.FindIndex(x => x.LocalId == newAddress.LocalId);

                if (index < 0)
                    addressList.Add(newAddress);
                else
                    addressList[index] = newAddress;

                DatabaseHelper.SaveAddressList(addressList);
            }

            SelectAddress(newAddress, terminalId);
        }

        /// <summary>
        /// Подтверждение заказа
        /// </summary>
        /// <param name="address">Адрес</param>
        async Task<Guid?> ConfirmAddressAsync(Address address)
        {
            // A trial delivery order carrying only the address, sent to the server to check
            // whether delivery is possible.
            var request = new OrderRequest
            {
                Order = new Order
                {
                    OrderType = OrderType.DeliveryOrder,
                    Address = address
                }
            };

            // Any check still running is cancelled, so only the latest request counts.
            if (ctSource != null)
            {
                ctSource.Cancel();
                ctSource = null;
            }

            ctSource = new CancellationTokenSource();

            ShowBusy();

            CheckCreateOrderResult result;

            try
            {
                // Any exception, cancellation included, becomes a null result and is handled as
                // "no delivery".
                result = await ApiDeliveryWorker.CheckCreateOrderAsync(request, ctSource.Token);
            }
            catch
            {
                result = null;
            }


            HideBusy();

            ctSource = null;

            // Проверяем подходит ли адрес
            bool res = result?.DeliveryRestriction?.DeliveryTerminalId != null && UtilShared.IsNull(result.Problem);
            if (res)
            {
                // The terminal must also exist in the local terminal list for the active region
                // and department and support delivery orders. Otherwise the address is rejected.
                var terminalList = await DatabaseHelper.GetTerminalListAsync(AppSettings.Region, AppSettings.DepartmentIdActive);

                res = terminalList.Any(x =>
                    x.Id == result.DeliveryRestriction.DeliveryTerminalId &&
                    x.OrderTypeList.Any(y => y == OrderTypeEnum.Delivery));
            }

            if (!res)
            {
                // The server's problem text is shown when there is one, otherwise a generic
                // no-delivery message. Either way null is returned and callers stop.
                if (result?.Problem != null && UtilShared.IsNotNull(result.Problem))
                {
                    var alert = new PopupSimpleDialog(
                        "Адрес доставки",
                        result.Problem,
                        "OK",
                        null,
                        null);

                    alert.Show(this);
                }
                else
                {
                    var alert = new PopupSimpleDialog(
                        "Адрес доставки",
                        "Доставка по данному адресу не осуществляется",
                        "OK",
                        null,
                        null);

                    alert.Show(this);
                }

                return null;
            }

            return result?.DeliveryRestriction?.DeliveryTerminalId;
        }
    }
}
