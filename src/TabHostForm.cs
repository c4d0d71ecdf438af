/*
 * Runs the app's main tabbed screen: it builds one tab per entry in AppConfig.External.TabList,
 * opens forms for push messages, and drives the startup and background-refresh cycle through
 * events on AppDelegate.Sender. When an event arrives while the form is paused, its flag is set
 * instead, and OnResumeForm replays it once the form is visible again. AppInitStart runs
 * StartForm.LoadBackgroundDataAsync on a worker thread and, depending on the result, shows an
 * error dialog, an update prompt or the region picker, or raises AppInitFinish. AppInitFinish
 * rebuilds the tabs, may show the user agreement and then starts LoadBackgroundData, which
 * refreshes reference data and images and reports new images back to the UI thread through
 * IProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Json;
using ModernHttpClient;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Java.Util;
using Java.Util.Zip;
using Org.Json;
using Newtonsoft.Json;
using static Android.Content.PM.ActivityInfo;

namespace DeliveryMobile
{
    /// <summary>
    /// With SingleTop launch mode, an intent aimed at an instance already on top of the stack goes
    /// to OnNewIntent instead of creating a second tab screen. That is how push taps and
    /// paramShowActivity requests reach a running instance.
    /// </summary>
    [Activity(Label="Главный экран", Name="com.melvanor.deliverymobile.TabHostForm", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]

    [IntentFilter(new string[] { "GroupListForm" }, Categories = new string[] { "android.intent.category.DEFAULT" })]

    [Obsolete]
    public class TabHostForm : TabActivity
    {
        #region Явление

        // Request code passed to StartActivityForResult for the login form; OnActivityResult acts
        // only on results that carry this code.
        private const int REQUESTCODE_PROFILE_LOGIN = 1;

        // Assigned in OnCreate before UpdateTabList runs. The tab methods and event handlers use
        // it, so none of them may run before OnCreate.
        private TabHost host;

        #endregion

        #region Членя

        //открыть форму авторизации
        public void ShowProfileLoginForm()
        {
            // Opens the login form for a result, using the slide-up and slide-down animations. The
            // matching OnActivityResult closes this whole screen if the login form comes back
            // Canceled.
            this.StartActivityForResult(new Intent(this, typeof(ProfileLoginForm)), REQUESTCODE_PROFILE_LOGIN, ActivityOptions.MakeCustomAnimation(this, Resource.Animation.anm_slide_up, Resource.Animation.anm_slide_down).ToBundle());
        }

        //закрыть форму авторизации
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only a Canceled result for the login request code finishes the tab screen. Results
            // for any other request code, or any other result for this one, leave it open.
            if (requestCode == REQUESTCODE_PROFILE_LOGIN && resultCode == Result.Canceled)
            {
                this.Finish();
            }
        }

        //создать форму
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // isPush and messageEx carry a push message out of the extras check, so it can be
            // shown once startup has finished at the end of OnCreate.
            bool isPush = false;
            Message messageEx = null;

            if (this.Intent.Extras != null)
            {
                messageEx = MyFirebaseMessagingService.GetMessageExtras(this.Intent.Extras);

                // Title and Body must both be present for the extras to count as a push message.
                // Otherwise the launch goes on as a normal start.
                if (messageEx != null && messageEx.Title.IsNotNull() && messageEx.Body.IsNotNull())
                {
                    //если не перезагрузка, то  показать форму запуска
                    if (!this.Intent.GetBooleanExtra("reload", false))
                    {
                        // This instance finishes, and StartForm is started with the same extras,
                        // using ClearTop and SingleTop. The early return skips layout setup and
                        // event subscription here, so only an intent whose "reload" extra is true
                        // goes on to show the push from this instance.
                        this.Finish();

                        this.StartActivity(new Intent(this, typeof(StartForm)).AddFlags(ActivityFlags.ClearTop|ActivityFlags.SingleTop).PutExtras(this.Intent.Extras));

                        return;
                    }
                    //иначе для перезагрузки отображать пуш после старта
                    else
                    {
                        // The push is not shown yet. It is opened only on the branch where the
                        // database is initialised, after AppInitFinish and the basket badge
                        // update.
                        isPush = true;
                    }
                }
            }

            SetContentView(Resource.Layout.frm_tabhost);

            // Handles only a light status bar colour. On API levels above 23 it sets extra system
            // UI visibility flags on the decor view. On 23 and below it uses a darkened copy of
            // the colour as the status bar colour instead.
            if (Util.IsLight(AppColor.StatusBarBG))
            {
                if ((int)Build.VERSION.SdkInt > 23)
                {
                    Window.DecorView.SystemUiVisibility = StatusBarVisibility.Visible | (StatusBarVisibility)8192;
                }
                else
                {
                    Window.SetStatusBarColor(Util.DarkenColor(AppColor.StatusBarBG));
                }
            }

            host = (TabHost)this.FindViewById(Android.Resource.Id.Tabhost);
            // Setup with the LocalActivityManager has to happen before any tab is added, because
            // every tab's content is an Intent that starts an embedded activity.
            host.Setup(LocalActivityManager);
            // Removing the handler before adding it keeps TabChanged from being handled twice if
            // this code runs again for the same host.
            host.TabChanged -= host_TabChanged;
            host.TabChanged += host_TabChanged;

            UpdateTabList();

            // SubscribeEvent below already marks the form visible, so the first OnResumeForm
            // returns early. This flag is therefore replayed only on a later resume. On the
            // initialised path, the direct UpdateBasketCount call below covers the first display.
            isUpdateBasketCount = true;

            SubscribeEvent();

            // On a first run with no local database, the user is asked to download data. That path
            // reaches AppInitFinish later through the AppInitStart and AppInitFinish events.
            // Otherwise initialisation finishes at once.
            if (AppSettings.DbIsInit == false)
            {
                //спросить о загрузке данных
                ShowDownloadNotification(this);
            }
            else
            {
                AppInitFinish();

                UpdateBasketCount();

                if (isPush && messageEx != null)
                {
                    PushForm(messageEx);
                }
            }
        }

        // Recolours every tab indicator: the one whose index equals host.CurrentTab is drawn as
        // selected and all others as unselected. It is also called directly, with null event
        // arguments, from tabIndicator_Click and UpdateTabList.
        void host_TabChanged(object sender, TabHost.TabChangeEventArgs e)
        {
            for (int i = 0; i < host.TabWidget.TabCount; i++)
            {
                TabIndicatorSelect(host.TabWidget.GetChildAt(i), i == host.CurrentTab);
            }
        }

        //выбрали вкладку
        void tabIndicator_Click(object sender, EventArgs e)
        {
            // The tag is the class name that GetTabIndicatorView stored on the indicator view,
            // such as "GroupListActivityGroup" for the menu tab. A tag with no matching tab gives
            // -1 and the click is ignored.
            string tag = (sender as View).GetIdentity();

            int index = host.GetTabIndexByTag(tag);

            if (index == -1) return;

            // Clicking a different tab switches to it and recolours the indicators directly.
            // Clicking the tab that is already current passes its tag to FinishAllActivityByTabs,
            // which resets that tab's stack of child forms.
            if (host.CurrentTab != index)
            {
                host.CurrentTab = index;

                host_TabChanged(sender, null);
            }
            else
            {
                //повторное выбор вкладки закрыть все открытые формы по вкладкам
                FinishAllActivityByTabs(tag);
            }
        }

        //Заполнить и обновить список вкладок
        private void UpdateTabList()
        {
            // Clearing first turns the method into a full rebuild. It runs from both OnCreate and
            // AppInitFinish, and without this step the tabs would be added a second time.
            host.ClearAllTabs();

            // Tabs appear in the order of TabList, and unknown strings add nothing. Each tab is
            // tagged with its content class's name. For example, the list ["menu", "basket"] gives
            // tags "GroupListActivityGroup" and "BasketForm", so the menu tab is tab 0.
            foreach (string tab in AppConfig.External.TabList)
            {
                switch (tab)
                {
                    case "loyality":
                        Type classLoyality = typeof(LoyalityForm);

                        TabHost.TabSpec tabLoyality = host.NewTabSpec(classLoyality.Name);
                        tabLoyality.SetIndicator(GetTabIndicatorView(host.Context, classLoyality.Name, "Домой", Resource.Drawable.img_tabbar_info));
                        tabLoyality.SetContent(new Intent().SetClass(this, classLoyality));
                        host.AddTab(tabLoyality);
                        // The newly added indicator is always the last child of the TabWidget, at
                        // TabCount - 1. The click handler is removed before it is added so that it
                        // is attached only once.
                        host.TabWidget.GetChildAt(host.TabWidget.TabCount - 1).Click -= tabIndicator_Click;
                        host.TabWidget.GetChildAt(host.TabWidget.TabCount - 1).Click += tabIndicator_Click;
                        break;

                    case "menu":
                        Type classMenu = typeof(GroupListActivityGroup);

                        TabHost.TabSpec tabMenu = host.NewTabSpec(classMenu.Name);
                        tabMenu.SetIndicator(GetTabIndicatorView(host.Context, classMenu.Name, "Меню", Resource.Drawable.img_tabbar_menu));
                        tabMenu.SetContent(new Intent().SetClass(this, classMenu));
                        host.AddTab(tabMenu);
                        host.TabWidget.GetChildAt(host.TabWidget.TabCount - 1).Click -= tabIndicator_Click;
                        host.TabWidget.GetChildAt(host.TabWidget.TabCount - 1).Click += tabIndicator_Click;
                        break;

                    case "profile":
                        Type classProfile = typeof(MenuActivityGroup);

                        TabHost.TabSpec tabProfile = host.NewTabSpec(classProfile.Name);
                        tabProfile.SetIndicator(GetTabIndicatorView(host.Context, classProfile.Name, "Профиль", Resource.Drawable.img_tabbar_profile));
                        tabProfile.SetContent(new Intent().SetClass(this, classProfile));
                        host.AddTab(tabProfile);

                        host.TabWidget.GetChildAt(host.TabWidget.TabCount - 1).Click -= tabIndicator_Click;
                        host.TabWidget.GetChildAt(host.TabWidget.TabCount - 1).Click += tabIndicator_Click;
                        break;

                    // The basket case does not attach tabIndicator_Click to its indicator. So
                    // clicking the basket tab again never goes through FinishAllActivityByTabs,
                    // and UpdateBasketBadget finds this tab by its "BasketForm" tag.
                    case "basket":
                        Type classBasket = typeof(BasketForm);

                        TabHost.TabSpec tabBasket = host.NewTabSpec(classBasket.Name);
                        tabBasket.SetIndicator(GetTabIndicatorView(host.Context, classBasket.Name, "Корзина", Resource.Drawable.img_tabbar_basket));
                        tabBasket.SetContent(new Intent().SetClass(this, classBasket));
                        host.AddTab(tabBasket);
                        break;

                    case "about":
                        Type classAbout = typeof(AboutActivityGroup);

                        TabHost.TabSpec tabAbout = host.NewTabSpec(classAbout.Name);
                        tabAbout.SetIndicator(GetTabIndicatorView(host.Context, classAbout.Name, "Контакты", Resource.Drawable.img_tabbar_about));
                        tabAbout.SetContent(new Intent().SetClass(this, classAbout));
                        host.AddTab(tabAbout);
                        host.TabWidget.GetChildAt(host.TabWidget.TabCount - 1).Click -= tabIndicator_Click;
                        host.TabWidget.GetChildAt(host.TabWidget.TabCount - 1).Click += tabIndicator_Click;
                        break;
                    // Uses the same caption and icon as "about", but its content is AboutWebForm.
                    // Its tag, "AboutWebForm", matches no group in FinishAllActivityByTabs, so
                    // clicking it again resets nothing.
                    case "aboutweb":
                        Type classAboutWeb = typeof(AboutWebForm);

                        TabHost.TabSpec tabAboutWeb = host.NewTabSpec(classAboutWeb.Name);
                        tabAboutWeb.SetIndicator(GetTabIndicatorView(host.Context, classAboutWeb.Name, "Контакты", Resource.Drawable.img_tabbar_about));
                        tabAboutWeb.SetContent(new Intent().SetClass(this, classAboutWeb));
                        host.AddTab(tabAboutWeb);
                        host.TabWidget.GetChildAt(host.TabWidget.TabCount - 1).Click -= tabIndicator_Click;
                        host.TabWidget.GetChildAt(host.TabWidget.TabCount - 1).Click += tabIndicator_Click;
                        break;
                }
            }

            //выделить первую вкладку
            host.SetCurrentTabByTag(host.TabWidget.GetChildAt(0).GetIdentity());

            // After the first tab is selected by its tag, the indicators are recoloured directly.
            // This way the colours are right after a rebuild whether or not TabChanged fired.
            host_TabChanged(host, null);
        }

        //сообщение об ошибке и принудительное закрытие
        private void ForceClose(string message = null)
        {
            // Shows a dialog titled "Запуск приложения" with the given message and one "Повторить"
            // button. No click handler is attached here.
            PopupSimpleDialog popup = new PopupSimpleDialog("Запуск приложения", message, null, "Повторить", null);
            popup.Show(this);
        }

        ////показать пользовательское соглашение
        private void ShowUserAgreement(Action callback)
        {
            // Once the user accepts, the current agreement text is stored in
            // AppSettings.UserAgreement. ShowPopupDialog compares against that text, so the dialog
            // appears again only after the configured text changes. Cancelable is false, so the
            // dialog cannot be dismissed by tapping outside it.
            PopupUserAgreementDialog popup = new PopupUserAgreementDialog("Соглашение", AppConfig.External.UserAgreement, "Согласен");
            popup.OnAccept += delegate
            {
                AppSettings.UserAgreement = AppConfig.External.UserAgreement;
                callback?.Invoke();
            };
            popup.Cancelable = false;
            popup.Show(this);
        }

        //показать форму обновления
        private void ShowUpdateNotification(string message, bool isRecommended)
        {
            // "Не сейчас"
            void dialog_OtherClick()
            {
                // Choosing "not now" clears IsCheckRecommendedUpdate before startup is restarted.
                // The next AppInitStart therefore passes false to
                // StartForm.LoadBackgroundDataAsync.
                IsCheckRecommendedUpdate = false;

                AppDelegate.Sender?.RaiseEventAppInitStart();
            }

            // перейти по ссылке для обновления
            void dialog_OkClick()
            {
                // Opens AppConfig.External.UpdateLink in an external viewer; if that throws, a
                // toast is shown. In either case AppInitFinish is raised afterwards, so startup
                // goes on.
                try
                {
                    //перейти по ссылке на обновление
                    this.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(AppConfig.External.UpdateLink)));
                }
                catch
                {
                    Util.ToastShow("Не удается обновить приложение. Попробуйте удалить приложение и установить его заново", ToastLength.Short, this);
                }

                AppDelegate.Sender?.RaiseEventAppInitFinish();
            }

            // The "Не сейчас" button is offered only for a recommended update. Without it, the
            // only way out is "Обновить", which opens the link and then finishes startup.
            PopupSimpleDialog popup = new PopupSimpleDialog("Обновление", message, "Обновить", null, isRecommended ? "Не сейчас" : null);
            popup.OtherClick += dialog_OtherClick;
            popup.OkClick += dialog_OkClick;
            popup.Show(this);
        }

        //иконка и заементем для каждой вкладки
        private View GetTabIndicatorView(Context context, string tag, string title, int icon)
        {
            // The view is inflated with no parent. The tag stored as its identity is what
            // tabIndicator_Click, UpdateBasketBadget and UpdateTabList later read back. The badge
            // starts hidden, and a transparent TabBarBG is replaced by ListViewBG as the
            // background.
            View view = LayoutInflater.From(context).Inflate(Resource.Layout.tabhost_indicator, null);
            view.SetIdentity(tag);
            ((ImageView)view.FindViewById(Resource.Id.tabIndicatorImg)).SetImageResource(icon);
            TextView tabIndicatorCaption = (TextView)view.FindViewById(Resource.Id.tabIndicatorCaption);
            tabIndicatorCaption.Text = title;
            Util.SetTextFontBold(tabIndicatorCaption);

            // счётчик
            ((TextView)view.FindViewById(Resource.Id.tabIndicatorBadget)).Visibility = ViewStates.Gone;

            ((RelativeLayout)view.FindViewById(Resource.Id.tabIndicatorView)).SetBackgroundColor(Util.IsTransparent(AppColor.TabBarBG) ? AppColor.ListViewBG : AppColor.TabBarBG);

            return view;
        }

        //изменится иконка и заемет вкладки
        private void TabIndicatorSelect(View view, bool isSelected)
        {
            // The selected tab uses TabBarItemSelect (ButtonSelectBG when that is transparent) at
            // full opacity. Unselected tabs use TabBarItem (FormTextListView when that is
            // transparent) at 0.4 opacity. The icon tint and the caption colour always match.
            ImageView imgIndicator = (ImageView)view.FindViewById(Resource.Id.tabIndicatorImg);

            TextView tabIndicatorCaption = (TextView)view.FindViewById(Resource.Id.tabIndicatorCaption);

            Android.Graphics.Color color;

            if (isSelected == true)
            {
                color = (Util.IsTransparent(AppColor.TabBarItemSelect) ? AppColor.ButtonSelectBG : AppColor.TabBarItemSelect);
                imgIndicator.SetColorFilter(color);
                imgIndicator.Alpha = 1;
                tabIndicatorCaption.SetTextColor(color);
                tabIndicatorCaption.Alpha = 1;
            }
            else
            {
                color = (Util.IsTransparent(AppColor.TabBarItem) ? AppColor.FormTextListView : AppColor.TabBarItem);
                imgIndicator.SetColorFilter(color);
                imgIndicator.Alpha = 0.4f;
                tabIndicatorCaption.SetTextColor(color);
                tabIndicatorCaption.Alpha = 0.4f;
            }
        }

        //сбросить кэг форм открытых из закладок
        public void FinishAllActivityByTabs(string tag = null)
        {
            Activity activity;
            // A null tag resets all three activity groups. A tag resets only the group whose class
            // name it equals. Tags such as "BasketForm" or "LoyalityForm" match none of them, so
            // nothing happens. GetActivity returns null for a tab whose activity hasn't been
            // created, which is why each group is checked first.
            if (tag == null || tag == typeof(GroupListActivityGroup).Name)
            {
                //GroupListActivityGroup
                activity = LocalActivityManager.GetActivity(typeof(GroupListActivityGroup).Name);
                if (activity != null)
                {
                    (activity as GroupListActivityGroup).FinishChildActivity();
                }
            }

            if (tag == null || tag == typeof(MenuActivityGroup).Name)
            {
                //MenuActivityGroup
                activity = LocalActivityManager.GetActivity(typeof(MenuActivityGroup).Name);
                if (activity != null)
                {
                    (activity as MenuActivityGroup).FinishChildActivity();
                }
            }

            if (tag == null || tag == typeof(AboutActivityGroup).Name)
            {
                //AboutActivityGroup
                activity = LocalActivityManager.GetActivity(typeof(AboutActivityGroup).Name);
                if (activity != null)
                {
                    (activity as AboutActivityGroup).FinishChildActivity();
                }
            }
        }

        //обновление счётчика товаров в корзине
        private void UpdateBasketCount()
        {
            // Reads the item count from the local database and passes it on. It is called directly
            // from OnCreate, or on the UI thread through UpdateBasketCountIfNeeded.
            int count = DatabaseHelper.GetBasketCount();

            UpdateBasketBadget(count);
        }

        //обновление значка количества товаров в корзине
        private void UpdateBasketBadget(int count)
        {
            // Looks the TabHost up again instead of using the field; this local variable hides the
            // field inside this method.
            TabHost host = (TabHost)this.FindViewById(Android.Resource.Id.Tabhost);

            View view = null;

            //для каждой вкладки
            for (int i = 0; i < host.TabWidget.TabCount; i++)
            {
                //если корзина
                if (host.TabWidget.GetChildAt(i).GetIdentity() == typeof(BasketForm).Name)
                {
                    //найти
                    view = host.TabWidget.GetChildAt(i);
                }
            }

            //если не нашли - выход
            if (view == null) return;

            // A count of 0 hides the badge. Any other count shows it, with the number as text; for
            // example, 3 shows "3".
            if (count == 0)
            {
                //скрыть значок
                ((TextView)view.FindViewById(Resource.Id.tabIndicatorBadget)).Visibility = ViewStates.Gone;
            }
            else
            {
                //обновить значок
                ((TextView)view.FindViewById(Resource.Id.tabIndicatorBadget)).Visibility = ViewStates.Visible;
                ((TextView)view.FindViewById(Resource.Id.tabIndicatorBadget)).Text = count.ToString();
            }
        }

        // Handles intents delivered to the running instance. A known paramShowActivity value
        // selects a tab and returns before any push extras are looked at. An unknown value falls
        // through to the push check.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            //показать нужную вкладку или окно если приложение запущено
            string paramShowActivity = intent.GetStringExtra("paramShowActivity");

            if (paramShowActivity != null)
            {
                //главная - вкладка Отделы
                if (paramShowActivity == typeof(GroupListActivityGroup).Name)
                {
                    this.FindViewById<TabHost>(Android.Resource.Id.Tabhost).SelectTabByTag(paramShowActivity);
                    return;
                }

                //заказ - вкладка Профиль/Мои заказы
                if (paramShowActivity == typeof(HistoryListForm).Name)
                {
                    // For order history, the profile tab is selected first. If its group activity
                    // exists, the history list is opened inside that tab.
                    this.FindViewById<TabHost>(Android.Resource.Id.Tabhost).SelectTabByTag(typeof(MenuActivityGroup).Name);
                    Activity activity = LocalActivityManager.GetActivity(typeof(MenuActivityGroup).Name);
                    if (activity != null)
                    {
                        (activity as MenuActivityGroup).ShowHistoryList();
                    }
                    return;
                }

                //корзина - вкладка Корзина
                if (paramShowActivity == typeof(BasketForm).Name)
                {
                    this.FindViewById<TabHost>(Android.Resource.Id.Tabhost).SelectTabByTag(paramShowActivity);
                    return;
                }
            }

            // Same push test as in OnCreate. Because the screen is already running, the push form
            // opens at once with no restart through StartForm.
            if (intent.Extras != null)
            {
                Message messageEx = MyFirebaseMessagingService.GetMessageExtras(intent.Extras);

                if (messageEx != null && messageEx.Title.IsNotNull() && messageEx.Body.IsNotNull())
                {
                    PushForm(messageEx);
                }
            }
        }

        // The method is async void, so callers neither wait for it nor see its exceptions. A
        // "balance" push first refreshes the customer data from the server. After that, every push
        // switches to the profile tab. groupMenu is null when that tab's activity doesn't exist,
        // which is why each call below uses the null-conditional operator.
        private async void PushForm(Message message)
        {
            if (message.Type == "balance")
            {
                //запросить данные о бонусах
                await UpdateCustomer();
            }

            this.FindViewById<TabHost>(Android.Resource.Id.Tabhost).SelectTabByTag(typeof(MenuActivityGroup).Name);

            MenuActivityGroup groupMenu = LocalActivityManager.GetActivity(typeof(MenuActivityGroup).Name) as MenuActivityGroup;

            switch (message.Type)
            {
                case "order":
                    History history = null;
                    // A null or empty OrderId skips the database lookup. In that case history
                    // stays null, and the message is passed to the history list instead.
                    if (message.OrderId != null && message.OrderId != Guid.Empty)
                    {
                        //запросить статус заказа
                        history = await DatabaseHelper.GetHistoryAsync((Guid)message.OrderId);
                    }
                    //показать список заказов
                    groupMenu?.ShowHistoryList(history == null ? message : null);
                    //показать заказ
                    if (history != null)
                    {
                        // When the order is found, the title is extended with the order number and
                        // the local status. For example, with title "T", number 125 and local
                        // status "S", it becomes "T №125 - S". The message with that title is then
                        // shown with the order.
                        message.OrderStatus = History.GetLocalStatus(message.OrderStatus);

                        message.Title = $"{message.Title} {"№"}{history.Number} - {message.OrderStatus}";

                        groupMenu?.ShowHistory(history, message);
                    }
                    break;
                case "balance":
                    // The bonus info form is opened only when bonus history is not disabled in the
                    // external configuration; otherwise this push only switches tabs.
                    if (!AppConfig.External.BonusHistoryDisable)
                    {
                        //показать форму информации о бонусах
                        groupMenu?.ShowBonusInfo();
                    }
                    break;
                case "news":
                    //прочитанное сообщение
                    groupMenu?.ShowMessageList(message);
                    break;
            }
        }

        // The bonus-customer request here is used to fetch current bonus and sign-in data. A null
        // response, or one with an empty Id, changes nothing. Otherwise the profile is saved and
        // the profile and basket events are raised.
        private static async Task UpdateCustomer()
        {
            //запрос на снятие бонусов приспособим для полчения актуальных бонусной инф. и параметров аут-ции
            ApiDeliveryWorker.Bonus.GetCustomerResponse response = await ApiDeliveryWorker.Bonus.GetCustomer(AppSettings.OwnerPhoneFull,AppSettings.BonusSystem.CustomerId);
            if (response != null)
            {
                if (response.Id != Guid.Empty)
                {
                    //обновить профиль новыми данными
                    SaveProfile(response);

                    AppDelegate.Sender?.RaiseEventChangeProfile();

                    //обновить корзину
                    AppDelegate.Sender?.RaiseEventChangeBasket();
                }
            }
        }

        //запуск таймера закрытия
        private CancellationTokenSource timerCloseApp;
        // The CancellationTokenSource is created once and reused across back presses. After a 2000
        // ms wait isCloseable goes back to false, so a second Back must come within two seconds.
        // If OnDestroy cancels the token, Task.Delay throws, and the catch returns without
        // touching the flag.
        private async void RunTimerCloaseApp()
        {
            if (timerCloseApp == null)
            {
                timerCloseApp = new CancellationTokenSource();
            }

            try
            {
                await Task.Delay(2000, timerCloseApp.Token);
            }
            catch
            {
                return;
            }

            isCloseable = false;
        }

        //выход по нажатию кнопки назад
        //обработчик нажатия на кнопку BACK
        private bool isCloseable;
        // The first Back press only shows a toast and starts the two-second timer. A second press
        // while isCloseable is still true runs the default handling, which closes the screen.
        public override void OnBackPressed()
        {
            if (!isCloseable)
            {
                isCloseable = true;
                Util.ToastShow("Нажмите ещё раз для выхода", ToastLength.Short, this);
                RunTimerCloaseApp();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        //выход
        protected override void OnDestroy()
        {
            // Cancelling the timer first ends any pending delay through its catch. Unsubscribing
            // removes this instance's handlers from the AppDelegate.Sender events.
            if (this.timerCloseApp != null)
            {
                this.timerCloseApp.Cancel();
                this.timerCloseApp.Dispose();
                this.timerCloseApp = null;
            }
            this.UnSubscribeEvent();
            base.OnDestroy();
        }

        #endregion

        #region События

        // Removing the handlers before adding them means repeated calls don't leave duplicates.
        // The form is also marked visible here, so events that come right after OnCreate run at
        // once instead of waiting for a resume.
        private void SubscribeEvent()
        {
            UnSubscribeEvent();

            AppDelegate.Sender.OnAppInitStart += AppInitStartIfNeeded;
            AppDelegate.Sender.OnAppInitFinish += AppInitFinishIfNeeded;
            AppDelegate.Sender.OnChangeAuth += UpdateAuthIfNeeded;
            AppDelegate.Sender.OnChangeBasket += UpdateBasketCountIfNeeded;
            AppDelegate.Sender.OnChangeOrderType += ChangeOrderTypeIfNeeded;

            isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnAppInitStart -= AppInitStartIfNeeded;
            AppDelegate.Sender.OnAppInitFinish -= AppInitFinishIfNeeded;
            AppDelegate.Sender.OnChangeAuth -= UpdateAuthIfNeeded;
            AppDelegate.Sender.OnChangeBasket -= UpdateBasketCountIfNeeded;
            AppDelegate.Sender.OnChangeOrderType -= ChangeOrderTypeIfNeeded;
        }

        // This pattern is shared by all five "IfNeeded" handlers. When the form is visible, the
        // work is posted to the UI thread and the pending flag is cleared. When it isn't, nothing
        // runs and the flag is set, so OnResumeForm can replay the event later.
        private void AppInitStartIfNeeded()
        {
            if ((isFormVisible == true))
            {
                RunOnUiThread(AppInitStart);
            }
            isAppInitStart = !(isFormVisible == true);
        }

        private void AppInitFinishIfNeeded()
        {
            if ((isFormVisible == true))
            {
                RunOnUiThread(AppInitFinish);
            }
            isAppInitFinish = !(isFormVisible == true);
        }

        private void UpdateAuthIfNeeded()
        {
            if ((isFormVisible == true))
            {
                RunOnUiThread(UpdateAuth);
            }
            isUpdateAuth = !(isFormVisible == true);
        }

        // The owner argument is ignored; every basket change leads to a fresh count from the
        // database.
        private void UpdateBasketCountIfNeeded(Type owner = null)
        {
            if ((isFormVisible == true))
            {
                RunOnUiThread(UpdateBasketCount);
            }
            isUpdateBasketCount = !(isFormVisible == true);
        }

        private void ChangeOrderTypeIfNeeded()
        {
            if ((isFormVisible == true))
            {
                RunOnUiThread(ChangeOrderType);
            }
            isChangeOrderType = !(isFormVisible == true);
        }

        // Признак того что форма видима
        private bool isFormVisible = false;
        // После того как не была видима запущено обновление
        private bool isAppInitStart = false;
        // После того как не была видима завершено обновление
        private bool isAppInitFinish = false;
        // После того как не была видима обновлялась авторизация
        private bool isUpdateAuth = false;
        // После того как не была видима обновлялась корзина
        private bool isUpdateBasketCount = false;
        // После того как форм не была видима обновлялся тип заказа
        private bool isChangeOrderType = false;
        //признак что выполняется обновление данных форма
        private bool isLoadBackgroundProcessing = false;

        protected override void OnResume()
        {
            base.OnResume();

            OnResumeForm();
        }

        // Visibility is cleared on pause, not on stop, so events that come while another activity
        // is in front wait for the next OnResume.
        protected override void OnPause()
        {
            base.OnPause();

            OnStopForm();
        }

        // Passed to StartForm.LoadBackgroundDataAsync on each AppInitStart. It starts true and is
        // set to false only when the user chooses "not now" on the update prompt.
        private bool IsCheckRecommendedUpdate = true;

        // Returns at once if the form is already marked visible, so a pending flag is not replayed
        // twice. Otherwise the postponed events are replayed in a fixed order: init start, init
        // finish, auth, basket, order type. Each one is posted to the UI thread, and its flag is
        // cleared because the form is now visible.
        private void OnResumeForm()
        {
            if ((isFormVisible == true))
            {
                return;
            }
            isFormVisible = true;

            //проверка
            if ((isAppInitStart == true))
            {
                AppInitStartIfNeeded();
            }

            if ((isAppInitFinish == true))
            {
                AppInitFinishIfNeeded();
            }

            if ((isUpdateAuth == true))
            {
                UpdateAuthIfNeeded();
            }

            if ((isUpdateBasketCount == true))
            {
                UpdateBasketCountIfNeeded();
            }

            if ((isChangeOrderType == true))
            {
                ChangeOrderTypeIfNeeded();
            }
        }

        private void OnStopForm()
        {
            isFormVisible = false;
        }

        //обновление и загрузка новых данных запущены
        private void AppInitStart()
        {
            // The load runs on a thread-pool thread. An exception is turned into an Error result
            // with a fixed message, so every failure ends in the error dialog. All UI work is
            // posted back with RunOnUiThread.
            Task.Run(async () =>
            {
                StartForm.LoadResult result;
                try
                {
                    result = await StartForm.LoadBackgroundDataAsync(this, IsCheckRecommendedUpdate);
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    result = new StartForm.LoadResult { Status = StartForm.LoadStatus.Error, Message = "Сервер недоступен. Попробуйте повторить позднее" };
                }
                //если ошибка - выход
                if (result.Status == StartForm.LoadStatus.Error)
                {
                    // Error leads to the error dialog, and Update leads to the update prompt.
                    // IsExtended decides whether "not now" is offered. Any status other than
                    // Error, Update or Start does nothing.
                    this.RunOnUiThread(() => ForceClose(result.Message));
                }
                //иначе если есть обновление - винести сообщение об обновлении
                else if (result.Status == StartForm.LoadStatus.Update)
                {
                    //показать предупреждение
                    this.RunOnUiThread(() => ShowUpdateNotification(result.Message, result.IsExtended));
                }
                //иначе если запуск успешный - перейти на основную форму
                else if (result.Status == StartForm.LoadStatus.Start)
                {
                    //запросить выбор региона необходимость обновить данные
                    if (UtilShared.IsNull(AppSettings.Region))
                    {
                        // If no region is chosen yet, the region picker opens. Otherwise
                        // AppInitFinish is raised, and AppInitFinishIfNeeded runs it on the UI
                        // thread, or postpones it while the form is paused.
                        RunOnUiThread(ShowRegionList);
                    }
                    else
                    {
                        AppDelegate.Sender?.RaiseEventAppInitFinish();
                    }
                }
            });
        }

        //загрузкка завершена
        private void AppInitFinish()
        {
            // Does nothing until the local database has been initialised. After that, the tab list
            // is rebuilt each time, so configuration changes loaded during startup are shown.
            if (AppSettings.DbIsInit == false) return;

            UpdateTabList();

            //запросить выбор региона необходимость обновить данные
            if (UtilShared.IsNull(AppSettings.Region))
            {
                ShowRegionList();
            }
            else
            {
                // The successful start time is recorded only when a region is already set.
                // Choosing a region raises AppInitFinish again, so that later call records the
                // time and starts the background load.
                AppSettings.StartSuccessLastDateTime = DateTime.Now;

                ShowPopupDialog();

                //Обновление данных в отдельном потоке
                if (isLoadBackgroundProcessing == false)
                {
                    // isLoadBackgroundProcessing is set at the start of LoadBackgroundData and
                    // cleared in its finally block. This keeps two background refreshes from
                    // running at the same time.
                    LoadBackgroundDataAsync();
                }
            }
        }

        private void ChangeOrderType()
        {
        }

        public void ShowPopupDialog()
        {
            ConfigExternal external = AppConfig.External;
            // The agreement is shown only when the configuration has agreement text and it differs
            // from the text the user last accepted. The null callback means accepting it only
            // stores the text.
            if (external.UserAgreement.IsNotNull() && external.UserAgreement != AppSettings.UserAgreement)
            {
                ShowUserAgreement(null);
            }

        }

        // Once the user has agreed to the download on an earlier run, startup begins without
        // asking. Otherwise a confirmation dialog is shown. Only OK stores the consent and raises
        // AppInitStart; no handler is attached to "Отмена" here.
        public static void ShowDownloadNotification(object sender)
        {
            if (AppSettings.IsDownloadNotification)
            {
                AppDelegate.Sender?.RaiseEventAppInitStart();
                return;
            }

            PopupSimpleDialog popup = new PopupSimpleDialog("Загрузка", string.Format("Сейчас будут загружены данные \"{0}\" (~10Mb).\nВы согласны?", "Delivery Mobile"), "OK", "Отмена", null);
            popup.OkClick += delegate
            {
                AppSettings.IsDownloadNotification = true;
                AppDelegate.Sender?.RaiseEventAppInitStart();
            };
            popup.Show(sender);
        }

        //выбрать регион для обновления данных
        private async void ShowRegionList()
        {
            // The region list is the distinct Region values of the cities in the local database.
            // If that query returns null, the null-conditional chain gives a null list.
            List<string> regionList = (await DatabaseHelper.GetCityListAsync())?.Select(x => x.Region)?.Distinct().ToList();

            // A missing or empty region list shows the error dialog and returns, so the picker
            // never opens with nothing to choose from.
            if (regionList == null || regionList.Count == 0)
            {
                //сообщение об ошибке подключения к серверу
                ForceClose("Ошибка обновления регионов. Проверьте подключение к интернету");
                return;
            }

            //показать форму выбора региона
            PopupMenuListDialog popup = new PopupMenuListDialog("Выберите регион", regionList, -1)
            {
                ShowCancel = false
            };

            // Choosing the region that is already set does nothing. Otherwise the region is stored
            // and its data updated, and AppInitFinish and RegionChanged are raised only after that
            // await completes.
            popup.OnButtonClick += async delegate (int index)
            {
                //если регионы не отличаються - выйти
                if (regionList[index] == AppSettings.Region) return;

                //скинуть можно ли делать дозагрузку путем проверок что есть улицы и товары
                await AppSettings.UpdateRegion(regionList[index]);

                AppDelegate.Sender?.RaiseEventAppInitFinish();
                AppDelegate.Sender?.RaiseEventRegionChanged();
            };

            // Showing the popup is posted to the UI thread, because this method continues after an
            // await.
            RunOnUiThread(() => popup.Show(this));
        }

        private void UpdateAuth()
        {
        }

        // Payload reported for each saved image. DownloadImageProgress turns it into
        // RaiseEventUpdateImage with the image kind, the owning item's Id, and the local file
        // name.
        public class UpdateImageProgress
        {
            public UpdateImageProgress(KindImage kind, Guid itemId, string fileName)
            {
                this.Kind = kind;
                this.ItemId = itemId;
                this.FileName = fileName;
            }

            public enum KindImage
            {
                Department,
                MarketingActionSmall,
                MarketingAction,
                Group,
                Product,
                OrganizationLogo,
                PaymentPromo,
                Sticker
            }
            public KindImage Kind { get; set; }
            public Guid ItemId { get; set; }
            public string FileName { get; set; }
        }

        //загрузка данных для фоновой работы
        private async Task LoadBackgroundData(IProgress<UpdateImageProgress> progressUpdateImage, IProgress<bool> progressUpdateProfile)
        {
            // Sets the busy flag that AppInitFinish checks; the finally block clears it on every
            // exit, including the early offline return. The image download starts first without an
            // await and runs alongside the data downloads. Each data set is downloaded only when
            // AppSettings.IsNeedUpdate reports its revision as out of date.
            isLoadBackgroundProcessing = true;

            try
            {
                //если нет подключения к интернету - загружать не нужно
                if (!Util.IsOnline(this))
                {
                    return;
                }

                //логотип
                Task tskImage = null;
                try
                {
                    tskImage = DownloadImageAsync(progressUpdateImage);
                }
                catch
                {
                    tskImage = null;
                }

                //Доступные способы оплаты
                if (AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.PaymentTypeList))
                {
                    await DownloadPaymentTypeListAsync(progressUpdateProfile);
                }

                //данные о профиле
                if (AppSettings.BonusSystem.IsActive)
                {
                    // LoadProfileInfoAsync is async void, so the profile request runs alongside
                    // the rest of this method and is not waited for.
                    LoadProfileInfoAsync();
                }

                //данные о заказе
                AppDelegate.Sender.CalculateOrderLoyality(RequestSourceEnum.Basket);

                //обновление PUSH-токена
                FirebaseShared.UpdatePushToken();

                //стоп-лист
                if (AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.StopList))
                {
                    await DownloadStopListAsync();
                }

                //информация об организации
                if (AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.OrganizationInfo))
                {
                    await StartForm.DownloadOrganizationInfoAsync();
                }

                //список улиц
                if (AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.StreetList))
                {
                    await DownloadStreetListAsync();
                }

                //если вкл. расписание работы
                if (AppConfig.External.WorkBreakPluginEnable)
                {
                    if (AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.WorkBreakList))
                    {
                        await DownloadWorkBreakListAsync();
                    }
                }

                //если бонусная система включена и загрузка архива не была выполнена раньше
                if (AppSettings.BonusSystem.IsActive && !AppSettings.ArchiveIsload)
                {
                    //начать загрузку
                    AppDelegate.Sender?.DownloadArchiveAsync();
                }

                // The two bonus checks read ArchiveIsload separately. The archive download is
                // started only when it hasn't been loaded yet, and UpdateAllOrderAsync only when
                // it has been loaded.
                if (AppSettings.BonusSystem.IsActive && AppSettings.ArchiveIsload)
                {
                    //доробатываем
                    AppDelegate.Sender?.UpdateAllOrderAsync();
                }

                //если выполнялась загрузка - дождаться
                tskImage?.Wait();
            }
            finally
            {
                // Cleared even when a download throws, so a later AppInitFinish can start a new
                // background load.
                isLoadBackgroundProcessing = false;
            }
        }

        private void LoadBackgroundDataAsync()
        {
            // Both Progress objects are created on the calling thread. When they are built on the
            // UI thread, their callbacks run there even though LoadBackgroundData reports from a
            // worker thread. Changing the payment types raises the profile event through the
            // second one.
            Progress<UpdateImageProgress> progressUpdateImage = new Progress<UpdateImageProgress>(DownloadImageProgress);
            Progress<bool> progressUpdateProfile = new Progress<bool>(obj => { AppDelegate.Sender.RaiseEventChangeProfile(); });

            // Task.Run keeps the downloads and the blocking image Wait off the UI thread. The
            // returned task is not observed.
            Task.Run(() => LoadBackgroundData(progressUpdateImage, progressUpdateProfile));
        }

        //запросить данные о профиле полтзователя и сохранить
        // Вызов долгый - 3-4 с
        private async void LoadProfileInfoAsync()
        {
            // The customer is requested with an empty phone and the stored bonus CustomerId.
            // NotAuthorization signs the bonus user out. Success saves the profile and raises
            // auth, profile and basket events, in that order. A null response or any other error
            // code changes nothing.
            ApiDeliveryWorker.Bonus.GetCustomerResponse customer = await ApiDeliveryWorker.Bonus.GetCustomer(string.Empty, AppSettings.BonusSystem.CustomerId);

            //если владелец не авторизован - требуется чтобы бонусная система указала новый телефон или сбросить данные об авторизации
            if (customer != null && customer.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.NotAuthorization)
            {
                AppSettings.BonusSystem.Logout();
            }

            if (customer != null && customer.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.Success)
            {
                //сохранить данные об авторизованном пользоавтеле
                TabHostForm.SaveProfile(customer);

                //уведомить всех о обновлении авторизации
                AppDelegate.Sender?.RaiseEventChangeAuth();

                //обновить дынные о профиле
                AppDelegate.Sender?.RaiseEventChangeProfile();

                //обновить данные о корзине
                AppDelegate.Sender?.RaiseEventChangeBasket();
            }
        }

        //загрузить стоп-лист
        private static async Task<bool> DownloadStopListAsync()
        {
            // A null response or a failed save returns false without updating the revision. The
            // stop list is then still out of date and is downloaded again on the next background
            // load.
            ApiDeliveryWorker.GetStopListResponse response = await ApiDeliveryWorker.GetStopListAsync();
            if (response == null) return false;

            if (!DatabaseHelper.SaveStopList(response.StopList)) return false;

            // The stored revision comes from the server response, so it reflects the version that
            // was actually saved.
            AppSettings.Update(AppSettings.RevisionClient, RevisionType.StopList, response.Revision);

            return true;
        }

        //загрузить список улиц
        private async Task<bool> DownloadStreetListAsync()
        {
            // After the new streets are saved, the saved addresses are re-checked against them,
            // but only while the archive loading is not in progress. Like the other downloads, a
            // failure leaves the revision unchanged so the download is tried again.
            ApiDeliveryWorker.GetStreetListResponse response = await ApiDeliveryWorker.GetStreetListAsync();
            if (response == null) return false;

            if (!DatabaseHelper.SaveStreetList(response.StreetList)) return false;

            //если обработка адресов из архива не выполняется - то проверяем адреса
            if (AppDelegate.Sender.ArchiveLoadingStatus != AppProcessStatusType.Processing)
            {
                //получить адрессы из архива
                List<Address> addressList = await DatabaseHelper.GetAddressListAsync();

                //очистить адреса
                addressList = await CleanAddressListAsync(addressList);

                // сохранить в базу
                DatabaseHelper.SaveAddressList(addressList);
            }

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.StreetList, response.Revision);

            return true;
        }

        // Keeps only addresses whose city still exists, and rewrites city and street names from
        // the reference data. A null city list empties the list. Sorting by CityId groups
        // addresses from the same city, so each city's streets are loaded once. The backward loop
        // lets RemoveAt drop items without skipping the next one.
        public static async Task<List<Address>> CleanAddressListAsync(List<Address> addressList)
        {
            addressList = addressList.OrderBy(a => a.CityId).ToList();

            List<City> cityList = await DatabaseHelper.GetCityListAsync();

            if (cityList == null)
            {
                addressList.Clear();
            }

            if (addressList != null && addressList.Any())
            {
                Guid cityIdPrev = Guid.Empty;
                List<Street> streetList = null;

                // Trace with sorted [A(city1), B(city1), C(city2)]: i=2 loads city2 streets for C;
                // i=1 loads city1 streets for B because the city changed; i=0 reuses city1 streets
                // for A.
                for (int i = addressList.Count - 1; i >= 0; i--)
                {
                    City city = null;
                    if (addressList[i].CityId != null)
                    {
                        city = cityList?.Find(c => c.Id == addressList[i].CityId);
                    }

                    //если не нашли, то искать по имени с учётом внешнего id, т.к. имя может совпасть, а id может отличаться
                    if (city == null)
                    {
                        // Falls back to a name match when there is no city Id or the Id is not
                        // found. The match ignores case and surrounding spaces, so " Moscow"
                        // matches "moscow".
                        city = cityList?.Find(c => c.Name.IsNotNull() && addressList[i].City.IsNotNull() && c.Name.ToLower().Trim() == addressList[i].City.ToLower().Trim());
                    }

                    //если не нашли, то удалять
                    if (city == null)
                    {
                        // An address whose city matches neither by Id nor by name is dropped, and
                        // the rest of the loop is skipped for it.
                        addressList.RemoveAt(i);
                        continue;
                    }
                    else
                    {
                        //если нашли, то заменить имя, т.к. могло наименование измениться
                        addressList[i].CityId = city.Id;
                        // The stored Id and name are replaced with the reference city's, so an
                        // address matched by name gets the current Id and a renamed city gets the
                        // new name.
                        addressList[i].City = city.Name;
                    }

                    //если требуется заново получить
                    if (cityIdPrev != city.Id || streetList == null)
                    {
                        //получить список улиц
                        streetList = await DatabaseHelper.GetStreetListByCityAsync(city.Id);

                        //запомнить id региона
                        cityIdPrev = city.Id;
                    }

                    Street street = null;
                    if (addressList[i].StreetId != null)
                    {
                        street = streetList?.Find(s => s.Id == addressList[i].StreetId);
                    }

                    //если не нашли, то искать по имени
                    if (street == null)
                    {
                        // Street lookup works the same way: by Id first, then by a
                        // case-insensitive, trimmed name.
                        street = streetList?.Find(s => s.Name.IsNotNull() && addressList[i].Street.IsNotNull() && s.Name.ToLower().Trim() == addressList[i].Street.ToLower().Trim());
                    }

                    //если нашли, то заменить имя, т.к. могло наименование измениться
                    if (street != null)
                    {
                        addressList[i].StreetId = street.Id;
                        addressList[i].Street = street.Name;
                    }
                    //если не нашли, но основная улица

                    else if (addressList[i].StreetId != null)
                    {
                        // An address that names a StreetId that no longer exists is removed. An
                        // address with no StreetId and an unmatched street name is kept as it is.
                        addressList.RemoveAt(i);
                        continue;
                    }

                    // синхронизация имени, т.к. если улица удалилась из списка, то надо обновить имя
                    addressList[i].InitName(true);
                }
            }

            return addressList;
        }

        //загрузить список типом способов оплаты
        private static async Task<bool> DownloadPaymentTypeListAsync(IProgress<bool> progress)
        {
            // Saves the payment types, then works out whether any of them is a bonus wallet. A
            // null or failed response returns false and leaves both the flag and the revision
            // unchanged.
            ApiDeliveryWorker.GetPaymentTypeListResponse response = await ApiDeliveryWorker.GetPaymentTypeListAsync();
            if (response == null) return false;

            if (!DatabaseHelper.SavePaymentTypeList(response.PaymentTypeList)) return false;

            //признак доступности списания бонусов
            bool valueOld = AppSettings.BonusSystem.IsBonusWalletAvailable;
            AppSettings.BonusSystem.IsBonusWalletAvailable = response.PaymentTypeList != null && response.PaymentTypeList.Any(x => x.IsBonusWallet == true);

            //если состояние бонусов отличается - обновить профиль
            if (AppSettings.BonusSystem.IsBonusWalletAvailable != valueOld)
            {
                // The profile is reported only when bonus-wallet availability actually changed,
                // for example from false to true. The Progress callback then raises
                // RaiseEventChangeProfile on the thread where it was created.
                progress.Report(true);
            }

            // Unlike the stop list and streets, this revision is taken from the configured server
            // revisions, not from the response.
            AppSettings.Update(AppSettings.RevisionClient, RevisionType.PaymentTypeList, AppConfig.External.RevisionServer.PaymentTypeList);

            return true;
        }

        //загрузить список расписаний работ терминалов
        private static async Task<bool> DownloadWorkBreakListAsync()
        {
            // Sets or clears a break-expiry time on each terminal in the local database from the
            // server's list of breaks. Terminals with no entry, or whose break has already ended,
            // get null. The terminal list is saved only if some value changed, and the revision is
            // updated only if that save, when needed, succeeds.
            ApiDeliveryWorker.GetWorkBreakListResponse response = await ApiDeliveryWorker.GetWorkBreakListAsync();
            if (response == null) return false;

            List<DeliveryTerminal> terminalList = DatabaseHelper.GetTerminalList();
            bool isTerminalChanged = false;
            double diffMinutes = 0;

            if (response != null)
            {
                // diffMinutes is the local clock minus the server clock. With local 12:05 and
                // server 12:00 it is 5. That offset turns the server's break start into local
                // time.
                diffMinutes = (DateTime.Now - response.ServerTime).TotalMinutes;
            }

            foreach (DeliveryTerminal terminal in terminalList)
            {
                int index = -1;

                if (response.WorkBreakList != null && response.WorkBreakList.Count > 0)
                {
                    index = response.WorkBreakList.FindIndex(x => x.TerminalId == terminal.Id);
                }

                DateTime? workBreakExpired = null;

                if (index >= 0)
                {
                    // Example: server break start 11:50, offset 5, pause 30, giving an expiry of
                    // 12:25 local time. If that is already before now, the break is treated as
                    // over and set to null.
                    workBreakExpired = response.WorkBreakList[index].ServerBreakStart.AddMinutes(diffMinutes).AddMinutes(response.WorkBreakList[index].Pause);
                    //если запуск паузы диапазоном неудачный, то от текущего момента (ожидается что сервер в одном часовом поясе)
                    if (workBreakExpired < DateTime.Now)
                    {
                        workBreakExpired = null;
                    }
                }

                if (terminal.WorkBreakExpired != workBreakExpired)
                {
                    terminal.WorkBreakExpired = workBreakExpired;
                    isTerminalChanged = true;
                }
            }

            if (isTerminalChanged)
            {
                if (!DatabaseHelper.SaveTerminalList(terminalList)) return false;
            }

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.WorkBreakList, AppConfig.External.RevisionServer.WorkBreakList);

            return true;
        }

        //Загрузить изображения
        public void DownloadImageProgress(UpdateImageProgress progress)
        {
            // Forwards one image result from LoadBackgroundData's Progress callback to the
            // app-wide image-updated event; a null report is ignored.
            if (progress == null) return;

            AppDelegate.Sender.RaiseEventUpdateImage(progress.Kind, progress.ItemId, progress.FileName);
        }

        // The organization logo is checked every time. Department, banner, group, product and
        // sticker images are checked only while AppSettings.IsRefreshImage is set. The splash and
        // payment promo images are downloaded only when their configured URL differs from the
        // stored one. Every failed download sets isError, and the last line stores it in
        // IsRefreshImage, so the full image pass runs again only after a failure.
        private async Task DownloadImageAsync(IProgress<UpdateImageProgress> progress)
        {
            // An empty LogoUrl skips the download and stores the empty URL. A non-empty one is
            // downloaded again when it differs from the last saved logo URL or when the local
            // photo is missing.
            bool isError = false;

            //получить информацию об организации
            OrganizationInfo organization = DatabaseHelper.GetOrganization();

            //Логотип организации
            if (!string.IsNullOrEmpty(organization.LogoUrl))
            {
                //если ссылка отличается от текущей или не наден файл изображения
                if (organization.LogoUrl != AppSettings.OrganizationLogoUrl || !DatabaseHelper.CheckPhoto(organization.Id.ToString(), organization.Id))
                {
                    //скачать
                    byte[] img = null;
                    try
                    {
                        img = await UtilShared.GetImage(organization.LogoUrl, "Логотип");
                    }
                    catch
                    {
                        img = null;
                        isError = true;
                    }

                    //сохранить
                    if (img != null)
                    {
                        DatabaseHelper.AddImage(organization.Id.ToString(), organization.Id, organization.LogoUrl, string.Empty, img, AppSettings.ImageSizeFull, true);

                        // получить путь к файлу
                        string fileName = DatabaseHelper.GetPhotoFileName(organization.Id.ToString(), organization.Id);

                        progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.OrganizationLogo, organization.Id, fileName));

                        //запомнить какой логотип загружен
                        AppSettings.OrganizationLogoUrl = organization.LogoUrl;
                    }
                }
            }
            else
            {
                // Stores the empty URL, so a logo URL added later differs from the stored one and
                // triggers a download.
                AppSettings.OrganizationLogoUrl = organization.LogoUrl;
            }

            //если требуется обновление - обновить все логотипые изображения запросив новую информацию
            if (AppSettings.IsRefreshImage)
            {
                //Список картинок отделов
                if (AppConfig.External.TabList.Any(t => t == "menu"))
                {
                    // Department images are handled only when the "menu" tab is configured. Items
                    // with an empty ImageId are skipped, and existing photos are left alone
                    // according to CheckPhoto.
                    List<Group> departmentList = DatabaseHelper.GetDepartmentList();
                    foreach (var depart in departmentList)
                    {
                        if (depart.ImageId != Guid.Empty)
                        {
                            //если изображения нет или требуется заменить то скачать и сохранить
                            if (!DatabaseHelper.CheckPhoto(depart.Id.ToString(), depart.ImageId))
                            {
                                //скачать
                                byte[] img = null;
                                try
                                {
                                    img = await UtilShared.GetImage(depart.ImageUrl, depart.Name);
                                }
                                catch
                                {
                                    img = null;
                                    isError = true;
                                }

                                //сохранить
                                if (img != null)
                                {
                                    DatabaseHelper.AddImage(depart.Id.ToString(), depart.ImageId, depart.ImageUrl, depart.UploadDate, img, AppSettings.ImageSizeFull, true);

                                    string fileName = DatabaseHelper.GetPhotoFileName(depart.Id, depart.ImageId);

                                    progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.Department, depart.Id, fileName));
                                }
                            }
                        }
                    }
                }

                // картинки маркетинговых акций
                if (AppConfig.External.MarketingActionVisible == true)
                {
                    // Each marketing action has two images, small and full-size, checked and
                    // downloaded separately. A failure on one does not stop the other.
                    List<MarketingAction> actionList = DatabaseHelper.GetActionList();
                    foreach (var act in actionList)
                    {
                        //маленькие баннеры
                        // если изображения нет или требуется заменить то скачать и сохранить
                        if (!DatabaseHelper.CheckPhoto(act.Id.ToString(), act.SmallImageId))
                        {
                            //скачать
                            byte[] img = null;
                            try
                            {
                                img = await UtilShared.GetImage(act.SmallImageUrl, act.Name);
                            }
                            catch
                            {
                                img = null;
                                isError = true;
                            }

                            //сохранить
                            if (img != null)
                            {
                                DatabaseHelper.AddImage(act.Id.ToString(), act.SmallImageId, act.SmallImageUrl, act.UploadDate, img, AppSettings.ImageSizeFull, true);

                                string fileName = DatabaseHelper.GetPhotoFileName(act.Id, act.SmallImageId);
                                progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.MarketingActionSmall, act.Id, fileName));
                            }
                        }

                        //полноразмерные баннеры
                        // если изображения нет или требуется заменить то скачать и сохранить
                        if (!DatabaseHelper.CheckPhoto(act.Id.ToString(), act.ImageId))
                        {
                            //скачать
                            byte[] img = null;
                            try
                            {
                                img = await UtilShared.GetImage(act.ImageUrl, act.Name);
                            }
                            catch
                            {
                                img = null;
                                isError = true;
                            }

                            //сохранить
                            if (img != null)
                            {
                                DatabaseHelper.AddImage(act.Id.ToString(), act.ImageId, act.ImageUrl, act.UploadDate, img, AppSettings.ImageSizeFull, false);

                                string fileName = DatabaseHelper.GetPhotoFileName(act.Id, act.ImageId);
                                progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.MarketingAction, act.Id, fileName));
                            }
                        }
                    }
                }

                // группы
                if (AppConfig.External.TabList.Any(t => t == "menu"))
                {
                    List<Group> grList = DatabaseHelper.GetGroupList();
                    if (grList != null)
                    {
                        // Groups whose ParentGroup is the active department sort first, with key
                        // -1 against 0, and then by Order. Images for the department the user has
                        // open are therefore fetched first.
                        grList = grList.OrderBy(x => (x.ParentGroup == AppSettings.DepartmentIdActive) ? -1 : 0).ThenBy(x => x.Order).ToList();

                        // GroupListHidden skips only the group images. Product and sticker images
                        // below are still handled for every group.
                        if (AppConfig.External.GroupListHidden == false)
                        {
                            foreach (var depart in grList)
                            {
                                if (depart.ImageId != Guid.Empty)
                                {
                                    //если изображения нет или требуется заменить то скачать и сохранить
                                    if (!DatabaseHelper.CheckPhoto(depart.Id.ToString(), depart.ImageId))
                                    {
                                        //скачать
                                        byte[] img = null;
                                        try
                                        {
                                            img = await UtilShared.GetImage(depart.ImageUrl, depart.Name);
                                        }
                                        catch
                                        {
                                            img = null;
                                            isError = true;
                                        }

                                        //сохранить
                                        if (img != null)
                                        {
                                            DatabaseHelper.AddImage(depart.Id.ToString(), depart.ImageId, depart.ImageUrl, depart.UploadDate, img, AppSettings.ImageSizeFull, true);

                                            string fileName = DatabaseHelper.GetPhotoFileName(depart.Id, depart.ImageId);
                                            progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.Group, depart.Id, fileName));
                                        }
                                    }
                                }
                            }
                        }

                        // товары
                        List<Product> productAllList = new List<Product>();
                        // Products are loaded group by group, and images are fetched for those
                        // with a non-empty ImageId. All loaded products are collected so
                        // DeleteOldPhoto can compare stored photos against the full product list.
                        foreach (var grDep in grList)
                        {
                            List<Product> productList = DatabaseHelper.GetProductListByGroup(grDep.Id);
                            if (productList != null)
                            {
                                //проверка
                                foreach (var product in productList)
                                {
                                    if (product.ImageId != Guid.Empty)
                                    {
                                        //если изображения нет или требуется заменить то скачать и сохранить
                                        if (!DatabaseHelper.CheckPhoto(product.Id.ToString(), product.ImageId))
                                        {
                                            //скачать
                                            byte[] img = null;
                                            try
                                            {
                                                img = await UtilShared.GetImage(product.ImageUrl, product.Name);
                                            }
                                            catch
                                            {
                                                img = null;
                                                isError = true;
                                            }
                                            //сохранить
                                            if (img != null)
                                            {
                                                DatabaseHelper.AddImage(product.Id.ToString(), product.ImageId, product.ImageUrl, product.UploadDate, img, 0, false);

                                                string fileName = DatabaseHelper.GetPhotoFileName(product.Id, product.ImageId);
                                                progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.Product, product.Id, fileName));
                                            }
                                        }
                                    }

                                    //скачать стикер
                                    if (product.StickerImageId != Guid.Empty && !DatabaseHelper.CheckPhoto("stickerList", product.StickerImageId))
                                    {
                                        //скачать
                                        byte[] img = null;
                                        try
                                        {
                                            img = await UtilShared.GetImage(product.StickerImageUrl, product.Name);
                                        }
                                        catch
                                        {
                                            img = null;
                                            isError = true;
                                        }
                                        //сохранить
                                        if (img != null)
                                        {
                                            // Stickers are stored under the shared key
                                            // "stickerList" and identified by StickerImageId. A
                                            // sticker used by many products is downloaded only
                                            // once, since CheckPhoto finds it after the first
                                            // save. The size passed is three times
                                            // AppConfig.ListItemStickerSize.
                                            DatabaseHelper.AddImage("stickerList", product.StickerImageId, product.StickerImageUrl, product.StickerImageUploadDate, img, 0, false, (int)AppConfig.ListItemStickerSize * 3);

                                            string fileName = DatabaseHelper.GetPhotoFileName("stickerList", product.StickerImageId);

                                            progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.Sticker, product.Id, fileName));
                                        }
                                    }
                                }
                                productAllList.AddRange(productList);
                            }
                        }
                        //удалить старые
                        DatabaseHelper.DeleteOldPhoto(productAllList);
                    }
                }
            }

            string url;

            //заставка Splash Screen
            url = AppConfig.External.SplashScreenUrl;
            // Runs only when the configured splash URL differs from the stored one. A failed
            // download sets url to null, so the photo is deleted and null is stored. The next run
            // then sees a difference again and retries. An empty configured URL also deletes the
            // stored image.
            if (url != AppSettings.SplashScreenUrl)
            {
                if (url.IsNotNull())
                {
                    //если изменилось то скачать и сохранить
                    if (organization == null)
                    {
                        organization = DatabaseHelper.GetOrganization();
                    }

                    //скачать
                    byte[] img = null;
                    try
                    {
                        img = await UtilShared.GetImage(url, "splashScreen");
                    }
                    catch
                    {
                        img = null;
                        isError = true;
                        url = null;
                    }

                    //сохранить
                    if (img != null)
                    {
                        DatabaseHelper.AddImage("splashScreen", organization.Id, url, DateTime.Now.ToString(), img, AppSettings.ImageSizeFull, true);
                    }
                }

                if (UtilShared.IsNull(url))
                {
                    DatabaseHelper.DeletePhoto("splashScreen");
                }

                AppSettings.SplashScreenUrl = url;
            }

            //баннер при расчете при оплаты наличной
            url = AppConfig.External.PaymentCashPromoImageUrl;
            // The cash payment banner follows the same change-detect, download, delete-on-failure
            // steps as the splash screen, and also reports the saved file as a PaymentPromo image.
            if (url != AppSettings.PaymentCashPromoImageUrl)
            {
                if (url.IsNotNull())
                {
                    //если изменилось то скачать и сохранить
                    if (organization == null)
                    {
                        organization = DatabaseHelper.GetOrganization();
                    }

                    //скачать
                    byte[] img = null;
                    try
                    {
                        img = await UtilShared.GetImage(url, "paymentCashPromoImageUrl");
                    }
                    catch
                    {
                        img = null;
                        isError = true;
                        url = null;
                    }

                    //сохранить
                    if (img != null)
                    {
                        DatabaseHelper.AddImage("paymentCashPromoImageUrl", organization.Id, url, DateTime.Now.ToString(), img, AppSettings.ImageSizeFull, true);

                        string fileName = DatabaseHelper.GetPhotoFileName("paymentCashPromoImageUrl", organization.Id);
                        progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.PaymentPromo, organization.Id, fileName));
                    }
                }
                if (UtilShared.IsNull(url))
                {
                    DatabaseHelper.DeletePhoto("paymentCashPromoImageUrl");
                }
                AppSettings.PaymentCashPromoImageUrl = url;
            }

            //баннер при расчете при оплаты банковской картой из приложения при доставке на адрес курьером
            url = AppConfig.External.PaymentCardCourierPromoImageUrl;
            // The courier card payment banner uses the same steps and the same PaymentPromo kind;
            // its images are told apart by the storage key "paymentCardCourierPromoImageUrl".
            if (url != AppSettings.PaymentCardCourierPromoImageUrl)
            {
                if (url.IsNotNull())
                {
                    //если изменилось то скачать и сохранить
                    if (organization == null)
                    {
                        organization = DatabaseHelper.GetOrganization();
                    }

                    //скачать
                    byte[] img = null;
                    try
                    {
                        img = await UtilShared.GetImage(url, "paymentCardCourierPromoImageUrl");
                    }
                    catch
                    {
                        img = null;
                        isError = true;
                        url = null;
                    }

                    //сохранить
                    if (img != null)
                    {
                        DatabaseHelper.AddImage("paymentCardCourierPromoImageUrl", organization.Id, url, DateTime.Now.ToString(), img, AppSettings.ImageSizeFull, true);

                        string fileName = DatabaseHelper.GetPhotoFileName("paymentCardCourierPromoImageUrl", organization.Id);
                        progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.PaymentPromo, organization.Id, fileName));
                    }
                }

                if (UtilShared.IsNull(url))
                {
                    DatabaseHelper.DeletePhoto("paymentCardCourierPromoImageUrl");
                }

                AppSettings.PaymentCardCourierPromoImageUrl = url;
            }

            //баннер при расчете при оплаты банковской картой из приложения при самовывозе (на кассе)
            url = AppConfig.External.PaymentCardOnlinePromoImageUrl;
            // The online card payment banner uses the same steps, stored under
            // "paymentCardOnlinePromoImageUrl" and reported as PaymentPromo.
            if (url != AppSettings.PaymentCardOnlinePromoImageUrl)
            {
                if (url.IsNotNull())
                {
                    //если изменилось то скачать и сохранить
                    if (organization == null)
                    {
                        organization = DatabaseHelper.GetOrganization();
                    }

                    //скачать
                    byte[] img = null;
                    try
                    {
                        img = await UtilShared.GetImage(url, "paymentCardOnlinePromoImageUrl");
                    }
                    catch
                    {
                        img = null;
                        isError = true;
                        url = null;
                    }

                    //сохранить
                    if (img != null)
                    {
                        DatabaseHelper.AddImage("paymentCardOnlinePromoImageUrl", organization.Id, url, DateTime.Now.ToString(), img, AppSettings.ImageSizeFull, true);

                        string fileName = DatabaseHelper.GetPhotoFileName("paymentCardOnlinePromoImageUrl", organization.Id);
                        progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.PaymentPromo, organization.Id, fileName));
                    }
                }
                if (UtilShared.IsNull(url))
                {
                    DatabaseHelper.DeletePhoto("paymentCardOnlinePromoImageUrl");
                }
                AppSettings.PaymentCardOnlinePromoImageUrl = url;
            }

            // Clears the refresh request only when every attempted download in this pass
            // succeeded; any failure keeps it set for the next background load.
            AppSettings.IsRefreshImage = isError;
        }

        //сохранение данных о пользователе в БД
        public static void SaveProfile(ApiDeliveryWorker.Bonus.GetCustomerResponse customer)
        {
            // Copies the customer's profile into AppSettings; a null customer changes nothing.
            // Name, email, birthday and promo consent are always overwritten, even with null
            // values.
            if (customer == null) return;

            //ФИО владельца клиента
            AppSettings.OwnerName = customer.Name;
            AppSettings.BonusSystem.Email = customer.Email;
            AppSettings.BonusSystem.Birthday = customer.Birthday;
            AppSettings.BonusSystem.ShouldReceivePromoActionsInfo = customer.ShouldReceivePromoActionsInfo;

            //карта клиента
            if (customer?.Cards != null && customer.Cards.Any())
            {
                // The card number is taken from the first card, and only when the customer has at
                // least one card. With no cards, the previously stored number is kept.
                AppSettings.BonusSystem.UserCardNumber = customer.Cards?.FirstOrDefault()?.Number;
            }

            //бонусы
            AppSettings.BonusSystem.BonusSum = customer.Balance.RoundFloor(AppConfig.External.BonusDecimalPlaces);
            //ранг карты и %
            AppSettings.BonusSystem.BonusRankName = customer.BonusRankName;
            // The balance is rounded down to BonusDecimalPlaces before it is stored. Rank name and
            // percent are copied as received.
            AppSettings.BonusSystem.BonusRankPercent = customer.BonusRankPercent;

            //подарочные баллы
            if (customer.WalletBalanceList !=null)
            {
                // Wallet balances are stored as a JSON string made with Newtonsoft.Json. A null
                // list stores null, which clears any earlier value.
                AppSettings.BonusSystem.WalletBalanceList = Newtonsoft.Json.JsonConvert.SerializeObject(customer.WalletBalanceList);
            }
            else
            {
                AppSettings.BonusSystem.WalletBalanceList = null;
            }
        }
        #endregion
    }
}
