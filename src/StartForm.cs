/*
 * Drives the app's launch screen: it shows a splash image, then syncs configuration and reference
 * data off the UI thread and decides whether to show an error, ask for an update or open the main
 * tabbed screen. OnCreate prepares the views and display sizes and calls LoadBackgroundData.
 * LoadBackgroundData runs the static LoadBackgroundDataAsync on a worker task and turns its
 * LoadResult into a UI action. LoadBackgroundDataAsync runs the Download*Async helpers in a fixed
 * order, each keyed on a stored revision, and shares state with them through AppSettings and
 * AppConfig. Retry dialogs and the "not now" choice loop back into LoadBackgroundData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Security;

namespace DeliveryMobile
{
    [Activity(Label = "@string/applicationName", MainLauncher = true, Theme = "@android:style/Theme.Wallpaper.NoTitleBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class StartForm : Activity
    {
        /// <summary>
        /// Preloader image that ProgressStatus rotates while loading runs.
        /// </summary>
        ImageView pbPreloader;
        TextView lblDescription;
        TextView lblVersion;
        TextView lblLicense;
        string className = string.Empty;
        /// <summary>
        /// Starts true for each new activity instance; the "not now" button in a recommended-update
        /// dialog clears it, so reloads started from that dialog skip the recommended-build check
        /// but still enforce the minimum build.
        /// </summary>
        bool IsCheckRecommendedUpdate = true;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var nat = new System.Security.Cryptography.AesCryptoServiceProvider();
            SetContentView(Resource.Layout.StartForm);
            this.FindViewById<TextView>(Resource.Id.lblApplicationName).Visibility = ViewStates.Visible;

            this.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            // The light status bar flag is set only when the version text color is not light, and
            // only on SDK levels above 23.
            if (!Util.IsLight(AppColor.StartActivityTextVersion) && (int)Android.OS.Build.VERSION.SdkInt > 23)
            {
                this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
            }
            className = GetType().Name;
            // Stored in the shared Util context before any loading starts.
            Util.UtilContext = this;

            lblDescription = FindViewById<TextView>(Resource.Id.lblDescription);
            lblVersion = FindViewById<TextView>(Resource.Id.lblVersion);
            lblLicense = FindViewById<TextView>(Resource.Id.lblLicense);
            ImageView imgSplashScreen = FindViewById<ImageView>(Resource.Id.imgSplashScreen);
            pbPreloader = FindViewById<ImageView>(Resource.Id.pbPreloader);

            float density = ApplicationContext.Resources.DisplayMetrics.Density;
            AppSettings.ImageSizeFull = ApplicationContext.Resources.DisplayMetrics.WidthPixels;
            // Converts the list photo width from dp to pixels; for example, a width of 100 at
            // density 2.625 gives 262.5, which Math.Round rounds to the even value 262.
            AppSettings.ImageSizeSmall = Convert.ToInt16(Math.Round(AppConfig.ListItemPhotoWidth * density));

            // A splash image cached in the database is used only after a first full load has set
            // DbIsInit and the external config names a splash URL; otherwise the layout's image
            // stays.
            if (AppSettings.DbIsInit && AppConfig.External != null && UtilShared.IsNotNull(AppConfig.External.SplashScreenUrl))
            {
                OrganizationInfo org = DatabaseHelper.GetOrganization();
                Bitmap image = DatabaseHelper.GetPhoto(DatabaseHelper.GetPhotoFileName("splashScreen", org.Id, 0), AppSettings.ImageSizeFull);
                if (image != null)
                {
                    imgSplashScreen.SetImageBitmap(image);
                }
            }
            // The aspect setting is compared case-insensitively; any value other than centerCrop
            // or center falls back to FitCenter.
            if (AppConfig.StartActivityImageAspect.ToLower() == "centerCrop".ToLower())
            {
                imgSplashScreen.SetScaleType(ImageView.ScaleType.CenterCrop);
            }
            else if (AppConfig.StartActivityImageAspect.ToLower() == "center".ToLower())
            {
                imgSplashScreen.SetScaleType(ImageView.ScaleType.Center);
            }
            else
            {
                imgSplashScreen.SetScaleType(ImageView.ScaleType.FitCenter);
                imgSplashScreen.SetAdjustViewBounds(false);
            }
            
            imgSplashScreen.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.popup_show_animation));

            // Receives the stored version code; any code below 504 resets the nomenclature
            // revision to 0, so the menu is downloaded again on the next load.
            CheckDatabaseRebuild(AppSettings.VersionCode);

            // This must run before LoadBackgroundData, which shows the version name and parses the
            // build number from it.
            AppSettings.Version = PackageManager.GetPackageInfo(PackageName, 0).VersionName;

            lblVersion.Visibility = ViewStates.Visible;
            // The license notice is shown only when AppConfig.License is false.
            if (AppConfig.License)
            {
                lblLicense.Visibility = ViewStates.Gone;
            }
            else
            {
                lblLicense.Visibility = ViewStates.Visible;
            }
            LoadBackgroundData();
        }

        /// <summary>
        /// Shows or hides the preloader and the status text together; the rotation animation runs
        /// only while they are visible.
        /// </summary>
        void ProgressStatus(bool isVisible)
        {
            pbPreloader.SetVisible(isVisible, true);
            lblDescription.SetVisible(isVisible, false);

            if (isVisible)
            {
                pbPreloader.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.preloader_rotation_animation));
            }
            else
            {
                pbPreloader.ClearAnimation();
            }
        }

        /// <summary>
        /// Parameterless handler for dialog buttons; it retries the whole startup load.
        /// </summary>
        void ForceClose()
        {
            LoadBackgroundData();
        }

        /// <summary>
        /// Shows a non-cancelable error dialog whose only way out is the retry button; both OK and
        /// Cancel re-enter LoadBackgroundData.
        /// </summary>
        void ForceClose(string message)
        {
            var fr_transaction = FragmentManager.BeginTransaction();
            var dialog = new PopupSimpleDialog("Запуск приложения", message, null, "Повторить", null);
            // Detaching before attaching keeps the handler subscribed once.
            dialog.OkClick -= ForceClose;
            dialog.OkClick += ForceClose;
            dialog.CancelClick += ForceClose;
            dialog.Cancelable = false;
            dialog.Show(fr_transaction, "");
        }


        /// <summary>
        /// A mandatory update (isRecommended false) offers only the update button, so startup
        /// cannot continue past it; a recommended update also gets a "not now" button that
        /// continues startup.
        /// </summary>
        void ShowUpdateNotification(string message, bool isRecommended)
        {
            var fr_transaction = FragmentManager.BeginTransaction();
            var dialog = new PopupSimpleDialog("Обновление", message, "Обновить", null, isRecommended ? "Не сейчас" : null);
            dialog.OtherClick -= dialog_OtherClick;
            dialog.OtherClick += dialog_OtherClick;
            dialog.OkClick -= dialog_OkClick;
            dialog.OkClick += dialog_OkClick;
            dialog.Show(fr_transaction, "");

            // Clears the recommended-update check before reloading, so the same prompt does not
            // come back in this activity instance.
            void dialog_OtherClick()
            {
                IsCheckRecommendedUpdate = false;
                ForceClose();
            }

            // Opens UpdateLink with a view intent; if starting it throws, a toast is shown
            // instead.
            void dialog_OkClick()
            {
                try
                {
                    StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(AppConfig.External.UpdateLink)));
                }
                catch
                {
                    Util.ToastShow("Не удается обновить приложение. Попробуйте удалить приложение и установить его заново", ToastLength.Short, this);
                }
            }
        }


        /// <summary>
        /// Builds the distinct region list from the cached cities and asks the user to pick one; an
        /// empty or null list shows the retry dialog instead.
        /// </summary>
        async void ShowRegionList()
        {
            var regionList = (await DatabaseHelper.GetCityListAsync())?.Select(x => x.Region).Distinct().ToList();
            if (regionList == null || regionList.Count == 0)
            {
                ForceClose("Ошибка обновления регионов. Проверьте подключение к интернету");
                return;
            }

            // Index -1 means no item is preselected, and hiding Cancel forces a choice.
            PopupMenuListDialog popup = new PopupMenuListDialog("Выберите регион", regionList, -1)
            {
                ShowCancel = false
            };
            popup.OnButtonClick -= PopupMenuListDialog_OkClick;
            popup.OnButtonClick += PopupMenuListDialog_OkClick;
            // Saves the chosen region, then calls ShowTabHostForm again, which now passes its
            // region check.
            async void PopupMenuListDialog_OkClick(int index)
            {
                await AppSettings.UpdateRegion(regionList[index]);
                ShowTabHostForm();
            }
            // The popup is shown through RunOnUiThread because this code runs after an await.
            RunOnUiThread(() => { popup.Show(this); });
        }

        /// <summary>
        /// Opens the tabbed main screen only when a region is set; otherwise it shows the region
        /// picker, which calls back here after a choice.
        /// </summary>
        void ShowTabHostForm()
        {
            if (UtilShared.IsNull(AppSettings.Region))
            {
                ShowRegionList();
                return;
            }

            if (AppConfig.External.MetricaEventListStartApp)
            {
                Metrica.EventStartApp();
            }
            // ClearTop with SingleTop reuses a running TabHostForm instead of stacking a new one.
            Intent intent = new Intent(this, typeof(TabHostForm)).AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            // Launch extras are forwarded, with reload set to true, only when they parse into a
            // push message with both a title and a body.
            if (Intent.Extras != null)
            {
                Message msg = MyFirebaseMessagingService.GetMessageExtras(Intent.Extras);
                if (msg != null && UtilShared.IsNotNull(msg.Title) && UtilShared.IsNotNull(msg.Body))
                {
                    intent.PutExtras(Intent.Extras).PutExtra("reload", true);
                }
            }
            StartActivity(intent);
            // Finishing removes the start screen from the back stack.
            Finish();
        }

        void CheckDatabaseRebuild(int previosVersionCode)
        {
            if (previosVersionCode < 504)
            {
                AppSettings.Update(AppSettings.RevisionClient, RevisionType.Nomenclature, 0);
            }
        }

        /// <summary>
        /// Resets the labels and progress, then runs the load on a worker task; it is the single
        /// entry point for both the first load and every retry.
        /// </summary>
        void LoadBackgroundData()
        {
            lblVersion.Text = string.Format("Версия {0}", AppSettings.Version);
            lblLicense.Text = "Не для коммерческого использования. Демонстрационная версия";
            lblDescription.Text = "Загрузка меню";
            new TextView[] { lblVersion, lblDescription, lblLicense }.SetTextFont();
            Util.SetTextColor(AppColor.StartActivityTextVersion, new TextView[] { lblVersion });
            Util.SetTextColor(AppColor.StartActivityText, new TextView[] { lblDescription, lblLicense });
            ProgressStatus(true);
            // Work is done off the UI thread, and each outcome is marshalled back with
            // RunOnUiThread.
            Task.Run(async () =>
            {
                LoadResult result;
                try
                {
                    result = await LoadBackgroundDataAsync(this, IsCheckRecommendedUpdate);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    result = new LoadResult { Status = LoadStatus.Error, Message = "Сервер недоступен. Попробуйте повторить позднее" };
                }
                switch (result.Status)
                {
                    case LoadStatus.Error:
                        RunOnUiThread(() => { ForceClose(result.Message); });
                        break;
                    case LoadStatus.Update:
                        RunOnUiThread(() => { ShowUpdateNotification(result.Message, result.IsExtended); });
                        break;
                    case LoadStatus.Start:
                        RunOnUiThread(ShowTabHostForm);
                        break;
                }
            });
        }

        /// <summary>
        /// Returns Error, Update or Start. When online it refreshes the config and then each data
        /// set whose revision is stale, or all of them if the database was never initialised. The
        /// first failed step returns Error and leaves DbIsInit unchanged, so the next attempt
        /// downloads again. When offline it only needs a config cached earlier.
        /// </summary>
        public static async Task<LoadResult> LoadBackgroundDataAsync(object sender, bool isCheckRecommendedUpdate)
        {
            // Captured before the downloads, because DbIsInit is set to true further down; the
            // first-launch analytics event depends on this earlier value.
            bool isDbInit = AppSettings.DbIsInit;

            List<City> cityList;
            if (Util.IsOnline(sender))
            {
                if (!await DownloadConfigAsync() || AppConfig.External == null)
                {
                    return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка настройки приложения. Проверьте подключение к интернету" };
                }

                // A lock switch in the remote config stops startup and shows the config's own lock
                // text as the error.
                if (AppConfig.External.IsLockAppTask)
                {
                    return new LoadResult { Status = LoadStatus.Error, Message = AppConfig.External.LockAppText };
                }

                if (AppSettings.DbIsInit && AppConfig.External.IsDeleteAllPhotoTask)
                {
                    DatabaseHelper.DeleteAllPhoto();
                    AppSettings.IsRefreshImage = true;
                }

                // Takes the part of the version name after the last dot; for example, "2.1.345"
                // gives 345. Convert.ToInt16 throws on values above 32767.
                int appBuildNumber = Convert.ToInt16(AppSettings.Version.Substring(AppSettings.Version.LastIndexOf('.') + 1));
                if (!UtilShared.IsNull(AppConfig.External.UpdateLink))
                {
                    // The mandatory check comes first, so when a build is below both thresholds
                    // the non-skippable prompt wins.
                    if (AppConfig.External.UpdateMinBuild > appBuildNumber)
                    {
                        return new LoadResult { Status = LoadStatus.Update, Message = AppConfig.External.UpdateNotification, IsExtended = false };
                    }

                    if (isCheckRecommendedUpdate && AppConfig.External.UpdateMinBuildRecommended > appBuildNumber)
                    {
                        return new LoadResult { Status = LoadStatus.Update, Message = AppConfig.External.UpdateNotification, IsExtended = true };
                    }
                }

                if (AppSettings.DbIsInit && AppConfig.External.IsDeleteAllAddressTask)
                {
                    DatabaseHelper.SaveAddressList(new List<Address>());
                }

                // Cities are also fetched when no region is chosen yet, so the region picker has
                // fresh data.
                if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.CityList) || UtilShared.IsNull(AppSettings.Region))
                {
                    bool isDownload = await DownloadCityListAsync();
                    if (!isDownload)
                    {
                        return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка обновления регионов. Проверьте подключение к интернету" };
                    }
                }

                if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.Nomenclature) || AppConfig.External.IsUpdateNomenclatureTask)
                {
                    bool isDownload = await DownloadNomenclatureAsync();
                    if (!isDownload)
                    {
                        return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка обновления меню. Проверьте подключение к интернету" };
                    }
                }

                if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.TerminalList))
                {
                    bool isDownload = await DownloadTerminalListAsync();
                    if (!isDownload)
                    {
                        return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка обновления данных организации. Проверьте подключение к интернету" };
                    }
                }

                // Action lists are synced only when marketing actions are enabled in the remote
                // config.
                if (AppConfig.External.MarketingActionVisible)
                {
                    if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.ActionList))
                    {
                        bool isDownload = await DownloadActionListAsync();
                        if (!isDownload)
                        {
                            return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка обновления данных организации. Проверьте подключение к интернету" };
                        }
                    }
                }

                if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.OrganizationInfo))
                {
                    bool isDownload = await DownloadOrganizationInfoAsync();
                    if (!isDownload)
                    {
                        return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка обновления данных организации. Проверьте подключение к интернету" };
                    }
                }

                // Delivery intervals are synced only for the "befit" app type.
                if (AppConfig.AppType == "befit")
                {
                    if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.DeliveryIntervalList))
                    {
                        bool isDownload = await DownloadDeliveryIntervalListAsync();
                        if (!isDownload)
                        {
                            return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка обновления данных организации. Проверьте подключение к интернету" };
                        }
                    }
                }

                // Reached only when every required download succeeded.
                AppSettings.DbIsInit = true;
                AppSettings.StartAppWithoutInternet = false;
            }
            else
            {
                // Without internet, startup can continue only if a remote config was stored by an
                // earlier online run.
                if (AppConfig.External == null)
                {
                    return new LoadResult { Status = LoadStatus.Error, Message = "Отсутствует доступ к интернету" };
                }
                AppSettings.StartAppWithoutInternet = true;
            }

            //нужно проверять даже в оффлайне
            cityList = DatabaseHelper.GetCityList();
            // With no region set and no cached cities, the region picker would be empty, so the
            // error is reported to the server and startup fails. A saved region that is missing
            // from the cached cities is cleared, which makes ShowTabHostForm open the picker.
            if (UtilShared.IsNull(AppSettings.Region))
            {
                if (cityList == null || cityList.Count == 0)
                {
                    ApiDeliveryWorker.SendError("Ошибка. Пустой Region из настроек", new string[] { typeof(StartForm).GetType().ToString(), "LoadBackgroundAsync" });
                    return new LoadResult { Status = LoadStatus.Error, Message = "Сервер недоступен. Попробуйте повторить позднее" };
                }
            }
            else if (!cityList.Any(x => x.Region == AppSettings.Region))
            { 
                await AppSettings.UpdateRegion(string.Empty);
            }

            // Analytics starts when any of the Facebook, AppMetrica or AppsFlyer keys is present.
            if (UtilShared.IsNotNull(AppConfig.FacebookAppId) || UtilShared.IsNotNull(AppConfig.External.YandexAppMetricaApiKey) || UtilShared.IsNotNull(AppConfig.External.AppsFlyerDevKey))
            {
                Metrica.Init(AppDelegate.Sender);
            }

            if (!isDbInit && AppConfig.External.MetricaEventListInitApp)
            {
                Metrica.EventInitApp();
            }

            Maps.Init(AppConfig.External.GoogleMapsApiKey);
            // When the config requires an order type, the active type is reset to None on each
            // start, so the user has to pick one again.
            if (AppConfig.External.OrderTypeRequired)
            {
                AppSettings.OrderTypeActive = OrderTypeEnum.None;
            }
            AppSettings.OrderComment = string.Empty;

            return new LoadResult { Status = LoadStatus.Start };
        }

        /// <summary>
        /// Returns false only when no config exists yet and the first fetch fails. With a config
        /// already present it returns true, falling back to the cached config, a second host or a
        /// default host.
        /// </summary>
        public static async Task<bool> DownloadConfigAsync()
        {
            if (AppConfig.External != null)
            {
                // A config fetched within ConfigDownloadGap minutes is reused; for example, with a
                // gap of 10, a fetch 3 minutes ago skips the request. A last-update time in the
                // future fails the second test, so a fresh download is forced.
                if (DateTime.Now - AppSettings.ConfigExternalLastUpdate <= TimeSpan.FromMinutes(AppConfig.External.ConfigDownloadGap) && DateTime.Now > AppSettings.ConfigExternalLastUpdate)
                {
                    return true;
                }
            }
            // Uses the configured ApiUrl when one is known; otherwise it uses a built-in default
            // host.
            ConfigExternal configExternal = await ApiDeliveryWorker.GetConfigAsync(AppConfig.External != null && UtilShared.IsNotNull(AppConfig.External.ApiUrl) ? AppConfig.External.ApiUrl : "https://api-host.example");
            if (configExternal != null)
            {
                AppSettings.UpdateConfigExternal(configExternal);
                return true;
            }
            if (AppConfig.External == null)
            {
                return false;
            }
            // Failed fetches are counted. While the count is at or below DownloadFailMax, the
            // cached config keeps being used; for example, with a maximum of 3, failures 1 to 3
            // return true and the fourth tries the second host.
            AppSettings.ConfigDownloadFailCount++;
            if (AppSettings.ConfigDownloadFailCount <= AppConfig.External.DownloadFailMax)
            {
                return true;
            }

            // The second host is tried only when it differs from the first; otherwise
            // configExternal stays null and the default-host fallback below applies.
            if (AppConfig.External.ApiUrl2 != AppConfig.External.ApiUrl)
            {
                configExternal = await ApiDeliveryWorker.GetConfigAsync(UtilShared.IsNotNull(AppConfig.External.ApiUrl2) ? AppConfig.External.ApiUrl2 : "https://api-host.example");
            }
            if (configExternal != null)
            {
                AppSettings.UpdateConfigExternal(configExternal);
                return true;
            }
            // As a last resort, the cached config is kept but pointed at the default host, and the
            // failure is reported.
            configExternal = AppConfig.External;
            configExternal.ApiUrl = "https://api-host.example";
            AppSettings.UpdateConfigExternal(configExternal);
            ApiDeliveryWorker.SendError("Не удалось инициализировать настройки ни с одного хоста. ApiUrl установлены по умолчанию", new string[] { nameof(DownloadConfigAsync) });
            return true;
        }

        /// <summary>
        /// Saves the city list and derives the region state from it. A stale region is cleared, a
        /// single region is chosen automatically, and a saved city overrides both with its own
        /// region. Any failure returns false before the revision is stored.
        /// </summary>
        public static async Task<bool> DownloadCityListAsync()
        {
            ApiDeliveryWorker.GetCityListResponse response = await ApiDeliveryWorker.GetCityListAsync();
            if (response == null || !DatabaseHelper.SaveCityList(response.CityList))
            {
                return false;
            }


            List<string> regionList = response.CityList.Where(x => UtilShared.IsNotNull(x.Region)).Select(x => x.Region).Distinct().ToList();
            if (regionList == null || regionList.Count == 0)
            {
                return false;
            }
            //если регион больше не дейсвителен, сбросить
            if (UtilShared.IsNotNull(AppSettings.Region))
            {
                if (!regionList.Any(x => x == AppSettings.Region))
                { 
                    await AppSettings.UpdateRegion(string.Empty);
                }
            }
            // Tells the rest of the app whether a choice between regions exists.
            AppSettings.IsRegionMulty = regionList.Count > 1;
            if (UtilShared.IsNull(AppSettings.Region) && regionList.Count == 1)
            {
                await AppSettings.UpdateRegion(regionList.First());
            }

            // Runs after the single-region auto-pick, so a saved city whose region is set takes
            // precedence. If the saved city is gone, the first city in the response becomes the
            // current city.
            var cityList = response.CityList.Where(x => x.Id == AppSettings.CityId);
            if (cityList != null && cityList.Any())
            {
                string region = cityList.First()?.Region;
                if (UtilShared.IsNotNull(region))
                {
                    await AppSettings.UpdateRegion(region);
                }
            }
            else if(response.CityList != null && response.CityList.Any())
            { 
                AppSettings.UpdateCity(response.CityList.First().Id, response.CityList.First().Name);
            }

            // The city selector is treated as multiple only when more than one city shares the
            // current region.
            AppSettings.IsCityMulty = response.CityList.Count(x => UtilShared.IsNotNull(x.Region) && x.Region == AppSettings.Region) > 1;

            // The revision is stored only after success, so a failed sync is retried on the next
            // start.
            AppSettings.Update(AppSettings.RevisionClient, RevisionType.CityList, response.Revision);
            return true;
        }

        /// <summary>
        /// Department, group and product lists are saved in that order, and the first failed save
        /// stops the sync.
        /// </summary>
        static async Task<bool> DownloadNomenclatureAsync()
        {
            ApiDeliveryWorker.GetNomenclatureResponse response = await ApiDeliveryWorker.GetNomenclatureAsync();

            // An exception while saving is written to the console and the download counts as
            // failed.
            try
            {
                if (response == null)
                {
                    return false;
                }

                if (!await DatabaseHelper.SaveDepartmentListAsync(response.Nomenclature.DepartmentList))
                {
                    return false;
                }
                AppSettings.IsDepartmentMulty = response.Nomenclature?.DepartmentList?.Count > 1;

                if (!await DatabaseHelper.SaveGroupListAsync(response.Nomenclature.GroupList))
                {
                    return false;
                }

                if (!await DatabaseHelper.SaveProductAsync(response.Nomenclature.ProductList))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }

            // After a successful sync, images are marked for refresh and the basket is emptied.
            AppSettings.IsRefreshImage = true;
            DatabaseHelper.ClearBasket();

            //сброс настройки, если отдел больше не существует
            if (AppSettings.DepartmentIdActive != Guid.Empty)
            {
                if (response.Nomenclature.DepartmentList.FindIndex(x => x.Id == AppSettings.DepartmentIdActive) < 0)
                {
                    await AppSettings.UpdateDepartmentAsync(Guid.Empty);
                }
            }

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.Nomenclature, response.Revision);
            return true;
        }

        /// <summary>
        /// Saves terminals and, only after a successful save, calls UpdateRegion again with the
        /// current region. The revision is stored last.
        /// </summary>
        public static async Task<bool> DownloadTerminalListAsync()
        {
            ApiDeliveryWorker.GetTerminalListResponse response = await ApiDeliveryWorker.GetTerminalListAsync();
            if (response == null || !DatabaseHelper.SaveTerminalList(response.TerminalList))
            {
                return false;
            }

            if (UtilShared.IsNotNull(AppSettings.Region))
            {
                await AppSettings.UpdateRegion(AppSettings.Region);
            }

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.TerminalList, response.Revision);
            return true;
        }

        public static async Task<bool> DownloadActionListAsync()
        {
            ApiDeliveryWorker.GetActionListResponse response = await ApiDeliveryWorker.GetActionListAsync();
            if (response == null || !DatabaseHelper.SaveActionList(response.ActionList))
            {
                return false;
            }

            // Action images are marked for refresh because new actions may bring new pictures.
            AppSettings.IsRefreshImage = true;

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.ActionList, response.Revision);
            return true;
        }

        /// <summary>
        /// Saves the organization record and copies its phone into AppSettings before storing the
        /// revision.
        /// </summary>
        public static async Task<bool> DownloadOrganizationInfoAsync()
        {
            ApiDeliveryWorker.GetOrganizationInfoResponse response = await ApiDeliveryWorker.GetOrganizationInfoAsync();
            if (response == null || !DatabaseHelper.SaveOrganization(response.OrganizationInfo))
            {
                return false;
            }

            AppSettings.OrganizationPhone = response.OrganizationInfo.Phone;

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.OrganizationInfo, response.Revision);
            return true;
        }

        /// <summary>
        /// Used only for the "befit" app type; it stores the revision after a successful save.
        /// </summary>
        public static async Task<bool> DownloadDeliveryIntervalListAsync()
        {
            ApiDeliveryWorker.GetDeliveryIntervalListListResponse response = await ApiDeliveryWorker.GetDeliveryIntervalListAsync();
            if (response == null || !DatabaseHelper.SaveDeliveryIntervalList(response.DeliveryIntervalList))
            {
                return false;
            }

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.DeliveryIntervalList, response.Revision);
            return true;
        }

        /// <summary>
        /// Result handed from LoadBackgroundDataAsync to the UI. Message holds the text for the
        /// error or update dialog. IsExtended is used only for Update and marks a recommended,
        /// skippable update rather than a mandatory one.
        /// </summary>
        public class LoadResult
        {
            public LoadStatus Status { get; set; }
            public string Message { get; set; }
            public bool IsExtended { get; set; }
        }
        /// <summary>
        /// LoadBackgroundData maps each value to the retry dialog, the update dialog or the main
        /// screen.
        /// </summary>
        public enum LoadStatus
        {
            Error,
            Update,
            Start
        }
    }
}
