/*
 * Edits the current customer's bonus profile, or registers a profile for a phone passed in the
 * intent, against the bonus API. OnCreate binds views and handlers, then OnCreateView styles them,
 * resolves the phone and stored customer id, and calls LoadProfile, which fetches the customer and
 * fills the fields. SetLoadSuccess switches the form between three states: a failed load whose
 * button reloads, a card search that asks for a loyalty card number, and full editing. The save
 * button routes through btnSave_Click to a reload, the card lookup in CheckCustomer, or
 * SaveProfile, which validates, sends the update and on success publishes the result and closes.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.OS;
using Android.Widget;
using Android.Content.PM;
using Android.Graphics;
using System.Threading.Tasks;


namespace DeliveryMobile
{
    [Activity(Label = "Профиль", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProfileForm : Activity
    {
        /// <summary>
        /// Phone from the intent extra. It is empty when the form edits the current owner, and
        /// non-empty when saving should make that phone the owner.
        /// </summary>
        string userPhone;
        bool isFromOrderCheckout;
        /// <summary>
        /// Set only when CheckCustomer matched an existing customer by the typed card. SaveProfile
        /// then sends that card in the saved profile, and each new card lookup resets the flag.
        /// </summary>
        bool isCustomerByCard;
        /// <summary>
        /// Order matters here: the picker index is cast straight to Customer.SexType, so positions
        /// 0, 1 and 2 must match that enum's numeric values.
        /// </summary>
        readonly List<string> sexList = new List<string>()
        {
            "Не определен",
            "Мужской",
            "Женский"
        };

        ConfigExternal config;
        /// <summary>
        /// False until LoadProfile succeeds; while it is false, the save button reloads instead of
        /// saving.
        /// </summary>
        bool IsProfileLoaded = false;
        bool shouldReceivePromoActionsInfo;
        /// <summary>
        /// Set by SetCustomer once the user chooses to create a new customer, which turns off the
        /// card-search state for the rest of the form's life.
        /// </summary>
        bool isNewCustomer;
        DateTime? dtmBirthday;

        string phone;
        string name;
        string cardNumber;
        string email;
        string bonusRankName;
        Customer.SexType sex;
        /// <summary>
        /// Null means no known customer. Guid.Empty from settings is turned into null, so HasValue
        /// checks mean a real id.
        /// </summary>
        Guid? customerId;
        decimal bonusSum;
        decimal bonusRankPercent;
        /// <summary>
        /// True only while the update request is in flight; CloseForm refuses to finish the
        /// activity during that time.
        /// </summary>
        bool isProfileSaving;

        TextView lblTitle;
        TextView lblPhone;
        TextView lblName;
        TextView lblCardNumber;
        TextView lblCardNumberDescription;
        TextView lblSex;
        TextView lblEmail;
        TextView lblBirthday;
        TextView lblPush;

        ImageButton btnClose;
        Button btnLogout;
        Button btnBirthdayChange;
        Button btnSave;

        RelativeLayout vBusy;
        ImageView pbBusy;

        EditText ePhone;
        EditText eName;
        EditText eCardNumber;
        EditText eSex;
        EditText eEmail;
        EditText eBirthday;
        ImageView chkPush;

        bool isCheckPush;

        async Task OnCreateView()
        {
            Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, lblTitle);
            Util.SetTextColor(AppColor.CaptionText, lblTitle);
            lblTitle.SetText(UtilShared.ToUpper("Профиль", AppConfig.CaptionTextUpper));

            Util.SetTextFont(AppConfig.FontSizeMedium, lblPhone, lblName, lblCardNumber, lblCardNumberDescription, lblEmail, lblSex, lblBirthday, lblPush);
            Util.SetTextColor(AppColor.FormText, lblPhone, lblName, lblCardNumber, lblCardNumberDescription, lblEmail, lblSex, lblBirthday, lblPush);
            Util.SetTextColor(AppColor.Link, btnLogout, btnBirthdayChange);

            lblPhone.SetText("Телефон");
            lblName.SetText($"{"Имя"} *");
            lblCardNumber.SetText($"{"№ карты"} *");
            lblCardNumberDescription.SetText($"Если у вас нет карт лояльности, нажмите {"Найти".ToUpper()}");
            lblEmail.SetText("Эл. адрес" + (config.UserPartsRequiredEmail ? " *" : ""));
            lblSex.SetText("Пол" + (config.UserPartsRequiredSex ? " *" : ""));
            lblBirthday.SetText("День рожд." + (config.UserPartsRequiredBirthday ? " *" : ""));
            lblPush.SetText("Получать PUSH-уведомления");
            btnBirthdayChange.SetText("Изменить");

            Util.SetTextFont(AppConfig.FontSizeLarge, ePhone);
            Util.SetTextFont(AppConfig.FontSizeMedium, eName, eCardNumber, eEmail, eSex, eBirthday);
            Util.SetTextColor(AppColor.FormText, ePhone, eName, eCardNumber, eEmail, eSex, eBirthday);
            Util.SetTextFont(AppConfig.FontSizeSmall, btnLogout, btnBirthdayChange);
            Util.SetTextFont(AppConfig.FontSizeSmall, btnSave);
            Util.SetTextColor(AppColor.ButtonText, btnSave);

            ePhone.SetHint("Телефон");
            eName.SetHint("Имя");
            eSex.SetHint("Пол");
            eEmail.SetHint("Эл. адрес");
            eBirthday.SetHint("День рожд.");
            btnLogout.SetText("Выйти");
            btnSave.SetText("Сохранить".ToUpper());

            customerId = AppSettings.BonusSystem.CustomerId;
            if (customerId == Guid.Empty)
                customerId = null;

            // With no phone extra, the form edits the stored owner, and logout is hidden only when
            // the form was opened from checkout and the config requires authorization to send an
            // order. With a phone extra, the number gets a +7 prefix and logout is hidden.
            if (userPhone.IsNull())
            {
                phone = AppSettings.OwnerPhoneFull;
                btnLogout.SetVisible(!isFromOrderCheckout || !config.OrderSendAuthorizationRequired);
            }
            else
            {
                phone = "+7" + userPhone;
                btnLogout.SetHidden();
            }

            await LoadProfile();
        }

        async Task LoadProfile()
        {
            ShowBusy();
            try
            {
                // The loaded flag and the fields are reset first, so any early return below leaves
                // the form in the failed state, with the button labelled to reload.
                IsProfileLoaded = false;
                SetLoadSuccess(false);

                eName.SetText(string.Empty);
                eEmail.SetText(string.Empty);
                eBirthday.SetText(string.Empty);
                btnBirthdayChange.SetHidden();
                SetBirthdayState(btnBirthdayChange.IsVisible());

                ePhone.SetText(phone);
                SetCheckPush(AppSettings.BonusSystem.ShouldReceivePromoActionsInfo);

                var customer = await ApiDeliveryWorker.Bonus.GetCustomer(phone, customerId);
                if (customer == null)
                {
                    // The finally block still hides the busy overlay on this early return.
                    Util.ToastShow("Не удалось загрузить личные данные");
                    SetLoadSuccess(false);
                    return;
                }

                if (customer.Id.HasValue)
                    customerId = customer.Id.Value;
                else
                    customerId = null;

                name = customer.Name?.Trim();

                // Only the first card is used. With no cards, cardNumber keeps any value typed
                // earlier in the card search.
                if (customer?.Cards != null && customer?.Cards.Count > 0)
                    cardNumber = customer.Cards?[0]?.Number;

                email = customer.Email?.Trim();

                sex = customer.Sex;
                dtmBirthday = customer.Birthday;
                // For a response without an id, the push checkbox starts from the config default
                // rather than from the response.
                shouldReceivePromoActionsInfo = customer.Id.HasValue ? customer.ShouldReceivePromoActionsInfo : AppConfig.External.UserPushNotificationDefault;
                bonusSum = UtilShared.RoundFloor(customer.Balance, config.BonusDecimalPlaces);
                bonusRankName = customer.BonusRankName;
                bonusRankPercent = customer.BonusRankPercent;

                // A name equal to the phone is cleared, so the name field shows empty and the
                // required-name check in SaveProfile makes the user type one.
                if (name == phone)
                    name = string.Empty;

                ePhone.SetText(phone);

                eName.SetText(name);
                eCardNumber.SetText(cardNumber);
                eEmail.SetText(email);
                eSex.SetText(sex == Customer.SexType.Male ? "Мужской" : sex == Customer.SexType.Women ? "Женский" : "Не определен");
                if (dtmBirthday.HasValue)
                    eBirthday.SetText(dtmBirthday.Value.ToString("dd MMMM yyyy"));
                else
                    eBirthday.SetText(string.Empty);

                // The change button appears only when no birthday is stored.
                btnBirthdayChange.SetVisible(dtmBirthday.HasValue == false);
                SetBirthdayState(btnBirthdayChange.IsVisible());

                SetCheckPush(shouldReceivePromoActionsInfo);

                btnSave.SetText("Сохранить".ToUpper());

                IsProfileLoaded = true;
                SetLoadSuccess(true);
            }
            finally
            {
                HideBusy();
            }
        }

        void SetLoadSuccess(bool isSuccess = true)
        {
            // The card-search state holds when the profile loaded, the user has not chosen to
            // create a new customer, there is no card and no customer id, and the config requires
            // a card number. Example: a response without an id or cards, with
            // UserPartsRequiredCardNumber on, shows only the card field and a Find button.
            var isSearchCardNumber = IsProfileLoaded && !isNewCustomer && cardNumber.IsNull() && !customerId.HasValue && config.UserPartsRequiredCardNumber;
            lblCardNumber.SetVisible(isSearchCardNumber);
            lblCardNumberDescription.SetVisible(lblCardNumber.IsVisible());
            eCardNumber.SetVisible(isSearchCardNumber);
            // The button label follows the state: Find in card search, Save after a successful
            // load, Refresh otherwise. btnSave_Click branches on the same state.
            btnSave.SetText((isSearchCardNumber ? "Найти" : isSuccess ? "Сохранить" : "Обновить").ToUpper());

            // The profile fields and the push checkbox show only in the full edit state.
            lblName.SetVisible(isSuccess && !isSearchCardNumber);
            lblEmail.SetVisible(isSuccess && !isSearchCardNumber);
            lblSex.SetVisible(isSuccess && !isSearchCardNumber);
            lblBirthday.SetVisible(isSuccess && !isSearchCardNumber);

            lblName.SetVisible(isSuccess && !isSearchCardNumber);
            eName.SetVisible(isSuccess && !isSearchCardNumber);
            eEmail.SetVisible(isSuccess && !isSearchCardNumber);
            eSex.SetVisible(isSuccess && !isSearchCardNumber);
            eBirthday.SetVisible(isSuccess && !isSearchCardNumber);
            btnBirthdayChange.SetVisible(isSuccess && !isSearchCardNumber && dtmBirthday.HasValue == false);
            SetBirthdayState(btnBirthdayChange.IsVisible());
            chkPush.SetVisible(isSuccess && !isSearchCardNumber);
            lblPush.SetVisible(isSuccess && !isSearchCardNumber);
        }

        async Task SaveProfile()
        {
            // Each check runs only for a visible field, so fields hidden in the search or failed
            // state never block saving. The first failing check shows a toast and returns without
            // sending a request.
            if (eName.IsVisible() && eName.Text.Trim().IsNull())
            {
                Util.ToastShow("Введите имя");
                return;
            }

            if (eSex.IsVisible() && config.UserPartsRequiredSex && sex == Customer.SexType.None)
            {
                Util.ToastShow("Укажите пол");
                return;
            }

            if (eEmail.IsVisible())
            {
                if (config.UserPartsRequiredEmail && eEmail.Text.Trim().IsNull())
                {
                    Util.ToastShow("Введите email");
                    return;
                }

                if (eEmail.Text.Trim().Length > 0)
                {
                    int indexAt = eEmail.Text.IndexOf("@");
                    int indexDot = eEmail.Text.IndexOf(".");
                    if (indexAt <= 0 || indexAt == (eEmail.Text.Length - 1) || indexDot <= 0 || indexDot == (eEmail.Text.Length - 1))
                    {
                        Util.ToastShow("Введите email");
                        return;
                    }
                }
            }

            if (eBirthday.IsVisible() && config.UserPartsRequiredBirthday && eBirthday.Text.Trim().IsNull())
            {
                Util.ToastShow("Укажите дату рождения");
                return;
            }

            ShowBusy();
            try
            {
                var isPush = GetCheckPush();
                // The flag is set before the await, so CloseForm ignores back and close taps while
                // the request runs; the finally block resets it even when the request throws.
                isProfileSaving = true;
                // When the loaded profile had an email and the field is now empty, a single space
                // is sent instead of an empty string.
                var result = await ApiDeliveryWorker.Bonus.CustomersUpdate(customerId, phone, eName.Text.Trim(),
                    email.IsNotNull() && eEmail.Text.IsNull() ? " " : eEmail.Text.Trim(), dtmBirthday, sex, isPush, cardNumber);
                isProfileSaving = false;

                // Success needs a response with a non-empty customer id. Any other result only
                // shows the failure toast and keeps the form open.
                if (result != null && result.CustomerId != Guid.Empty)
                {
                    if (dtmBirthday == null)
                        eBirthday.SetText(string.Empty);
                    btnBirthdayChange.SetVisible(dtmBirthday == null);
                    SetBirthdayState(btnBirthdayChange.IsVisible());

                    // The card is included only when CheckCustomer matched the customer by card;
                    // otherwise Cards is null.
                    var cardList = isCustomerByCard ? new List<GuestCardInfo>() { new GuestCardInfo() { Number = cardNumber } } : null;

                    // Balance and rank come from the values loaded earlier, while the wallet
                    // balances come from the update response.
                    TabHostForm.SaveProfile(new ApiDeliveryWorker.Bonus.GetCustomerResponse()
                    {
                        Name = eName.Text,
                        Email = eEmail.Text.Trim(),
                        Birthday = dtmBirthday,
                        ShouldReceivePromoActionsInfo = isPush,
                        Cards = cardList,
                        Balance = bonusSum,
                        BonusRankName = bonusRankName,
                        BonusRankPercent = bonusRankPercent,
                        WalletBalanceList = result.WalletBalanceList
                    });

                    // When the form was opened for a given phone, saving makes that phone the
                    // owner and stores the returned customer id before the app-wide change events
                    // fire.
                    if (userPhone.IsNotNull())
                    {
                        AppSettings.BonusSystem.CustomerId = result.CustomerId;
                        AppSettings.OwnerPhone = userPhone;

                        if (AppConfig.External.MetricaEventListLoginUser)
                            Metrica.EventLoginUser(AppSettings.OwnerPhoneFull);

                        AppDelegate.Sender?.DownloadArchiveAsync();
                    }

                    AppDelegate.Sender?.RaiseEventChangeAuth();
                    AppDelegate.Sender?.RaiseEventChangeProfile();
                    AppDelegate.Sender?.RaiseEventChangeBasket(null, null);

                    FirebaseShared.UpdatePushToken();
                    Util.ToastShow("Личные данные сохранены");
                    CloseForm();
                }
                else
                    Util.ToastShow("Не удалось сохранить личные данные");
            }
            finally
            {
                HideBusy();
                isProfileSaving = false;
            }
        }

        /// <summary>
        /// Each branch matches the label that SetLoadSuccess gave the button: Refresh reloads, Find
        /// looks up the card, and Save saves.
        /// </summary>
        async void btnSave_Click(object sender, EventArgs e)
        {
            if (!IsProfileLoaded)
            {
                await LoadProfile();
                return;
            }

            if (eCardNumber.IsVisible() && !customerId.HasValue)
            {
                // In the card-search branch, the typed text becomes cardNumber and any earlier
                // card match is dropped before a new lookup.
                cardNumber = eCardNumber.Text;
                isCustomerByCard = false;

                // An empty card number skips the lookup and offers to create a new customer
                // directly; declining leaves the form in card search.
                if (eCardNumber.Text.Trim().IsNull())
                {
                    var dialog = new PopupSimpleDialog("Профиль", "Пользователь с таким № карты не найден. Создать нового пользователя?", "Да", "Нет", null);
                    dialog.OkClick += () =>
                    {
                        SetCustomer(true);
                    };
                    dialog.Show(this);
                }
                else
                    CheckCustomer();
            }
            else
                await SaveProfile();
        }

        void eBirthday_Change(DateTime newDate)
        {
            // Called by the date dialog's OK. The new date is only held locally and is sent by the
            // next save.
            dtmBirthday = newDate;
            eBirthday.SetText(newDate.ToString("dd MMMM yyyy"));
        }

        private void SetBirthdayState(bool isReadOnly)
        {
        }
        void btnLogout_Click(object sender, EventArgs e)
        {
            var dialog = new PopupSimpleDialog("Личный кабинет", "Вы действительно хотите выйти из личного кабинета?", "Выйти", "Отмена", null);
            dialog.OkClick += ProfileLogout;
            dialog.Show(this);
        }

        void ProfileLogout()
        {
            // Notifies the same listeners as a successful save, so other screens refresh after
            // logout.
            AppSettings.BonusSystem.Logout();
            AppDelegate.Sender?.RaiseEventChangeAuth();
            AppDelegate.Sender?.RaiseEventChangeProfile();
            AppDelegate.Sender?.RaiseEventChangeBasket(null, null);
            CloseForm();
        }


        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Defaults to an empty string, so userPhone is never null for the checks in
            // OnCreateView and SaveProfile.
            userPhone = Intent.GetStringExtra("userPhone") ?? string.Empty;
            SetContentView(Resource.Layout.ProfileForm);

            if (Util.IsLight(AppColor.StatusBarBG))
            {
                // API levels above 23 get dark status-bar icons over the light colour; older
                // versions darken the bar colour itself instead.
                if ((int)Build.VERSION.SdkInt > 23)
                    Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
                else
                    Window.SetStatusBarColor(Util.DarkenColor(AppColor.StatusBarBG));
            }

            Util.UtilContext = this;

            config = AppConfig.External;

            btnClose = FindViewById<ImageButton>(Resource.Id.cBtnClose);
            lblTitle = FindViewById<TextView>(Resource.Id.cLblTitle);
            ScrollView svMain = FindViewById<ScrollView>(Resource.Id.Form_svMain);

            pbBusy = FindViewById<ImageView>(Resource.Id.TabOrders_pbBusy);

            var vContent = FindViewById<LinearLayout>(Resource.Id.Form_svMainContent);

            lblPhone = FindViewById<TextView>(Resource.Id.Profile_lblPhone);
            ePhone = FindViewById<EditText>(Resource.Id.Profile_ePhone);
            btnLogout = FindViewById<Button>(Resource.Id.Profile_btnLogout);

            lblName = FindViewById<TextView>(Resource.Id.Profile_lblName);
            eName = FindViewById<EditText>(Resource.Id.Profile_eName);

            lblCardNumber = FindViewById<TextView>(Resource.Id.Profile_lblCardNumber);
            lblCardNumberDescription = FindViewById<TextView>(Resource.Id.Profile_lblCardNumberDescription);
            eCardNumber = FindViewById<EditText>(Resource.Id.Profile_eCardNumber);

            lblSex = FindViewById<TextView>(Resource.Id.Profile_lblSex);
            eSex = FindViewById<EditText>(Resource.Id.Profile_eSex);

            lblEmail = FindViewById<TextView>(Resource.Id.Profile_lblEmail);
            eEmail = FindViewById<EditText>(Resource.Id.Profile_eEmail);

            lblBirthday = FindViewById<TextView>(Resource.Id.Profile_lblBirthday);
            eBirthday = FindViewById<EditText>(Resource.Id.Profile_eBirthday);
            btnBirthdayChange = FindViewById<Button>(Resource.Id.Profile_btnBirthdayChange);

            lblPush = FindViewById<TextView>(Resource.Id.Profile_lblPush);
            chkPush = FindViewById<ImageView>(Resource.Id.Profile_chkPush);

            btnSave = FindViewById<Button>(Resource.Id.btnSave);
            vBusy = FindViewById<RelativeLayout>(Resource.Id.Main_vBusy);

            pbBusy.SetColor(AppColor.FormText);

            // Read before OnCreateView, which uses it to decide whether logout is shown.
            isFromOrderCheckout = Intent.GetBooleanExtra("paramIsFromOrderCheckout", false);

            if (AppConfig.CaptionImageBG)
                FindViewById<ImageView>(Resource.Id.cCaptionBG).Visibility = ViewStates.Visible;

            vContent.Click += (o, e) =>
            {
                Util.HideKeyboard(this);
                vContent.FindFocus()?.ClearFocus();
            };

            btnClose.Click += (o, e) => { CloseForm(); };

            ePhone.FocusChange += EditBox_FocusChange;
            eName.FocusChange += EditBox_FocusChange;
            eCardNumber.FocusChange += EditBox_FocusChange;
            eEmail.FocusChange += EditBox_FocusChange;
            void EditBox_FocusChange(object sender, View.FocusChangeEventArgs e)
            {
                // A focused field waits 300 ms and then scrolls the form to its bottom; ScrollView
                // clamps the large 10000 offset to its maximum scroll.
                if ((sender as EditText).HasFocus)
                {
                    svMain.PostDelayed(() =>
                    {
                        svMain.SmoothScrollTo(0, 10000);
                    }, 300);
                }
            };

            eCardNumber.Hint = "№ карты";

            eSex.Click += (o, e) =>
            {
                // A new picker is built on every tap. The selected index sets both the text and
                // the enum, so the two stay in step.
                PopupPickerViewDialog d = new PopupPickerViewDialog("Пол", sexList);
                d.OnSelect += (index) =>
                {
                    eSex.SetText(sexList[index]);
                    sex = (Customer.SexType)index;
                };
                d.Cancelable = true;
                d.Show(this);
            };


            btnBirthdayChange.Click += (o, e) =>
            {
                // The latest allowed birthday is four years before today. The dialog opens on the
                // stored birthday or, if there is none, on that limit.
                var dtm = DateTime.Now.Date.AddYears(-4);
                PopupOrderDateDialog d = new PopupOrderDateDialog("Отмена", "Сейчас", dtmBirthday ?? dtm);
                d.MinDate = new DateTime(1900, 1, 1);
                d.MaxDate = dtm;
                d.OnOk += eBirthday_Change;
                d.Show(this);
            };

            chkPush.Click += (o, e) =>
            {
                SetCheckPush(!isCheckPush);
            };

            btnLogout.Click += btnLogout_Click;
            btnSave.Click += btnSave_Click;

            await OnCreateView();
        }

        void ShowBusy()
        {
            pbBusy.StartProgressBar();
            vBusy.SetVisible(animated: true);
        }

        void HideBusy()
        {
            vBusy.SetHidden(animated: true);
            pbBusy.StopProgressBar();
        }

        void CloseForm()
        {
            // Skipped while a save is in flight. Otherwise the form returns OK to the caller and
            // plays the exit animation; the close button and OnBackPressed also use this path.
            if (isProfileSaving)
                return;

            SetResult(Result.Ok);
            Finish();
            OverridePendingTransition(0, Resource.Animation.exit_to_upper);
        }

        void SetCheckPush(bool isCheck)
        {
            // isCheckPush alone holds the push choice. The image only mirrors it, and SaveProfile
            // reads it through GetCheckPush.
            isCheckPush = isCheck;
            chkPush.SetImage(isCheck ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);
        }

        bool GetCheckPush()
        {
            return isCheckPush;
        }

        public override void OnBackPressed()
        {
            CloseForm();
        }

        private void SetCustomer(bool isCard)
        {
            // Marking the customer as new switches off card search, so SetLoadSuccess(true) shows
            // the full edit form. When isCard is true, the typed card is kept and saved; when it
            // is false, the card is cleared because it matched a customer with another phone.
            eCardNumber.SetHidden();
            if (!isCard)
                cardNumber = string.Empty;

            isNewCustomer = true;
            SetLoadSuccess(true);
        }

        /// <summary>
        /// Looks up a customer by the typed card, with three outcomes. A response without an id
        /// offers to create a new customer with this card. A match under a different non-empty
        /// phone offers a new customer without the card. Otherwise the match is adopted and the
        /// profile is reloaded for that id.
        /// </summary>
        private async void CheckCustomer()
        {
            ShowBusy();
            // Declared outside the try so the result outlives the finally block, which hides the
            // busy overlay before any dialog or reload.
            var customer = default(ApiDeliveryWorker.Bonus.GetCustomerResponse);
            try
            {
                customer = await ApiDeliveryWorker.Bonus.GetCustomer(phone, customerId, eCardNumber.Text);
            }
            finally
            {
                HideBusy();
            }

            if (customer == null)
            {
                Util.ToastShow("Не удалось загрузить личные данные");
                // The typed card is unverified: the refresh reloads the profile and asks for it again.
                cardNumber = string.Empty;
                IsProfileLoaded = false;
                SetLoadSuccess(false);
                return;
            }

            if (!customer.Id.HasValue)
            {
                var dialog = new PopupSimpleDialog("Профиль", "Пользователь с таким № карты не найден. Создать нового пользователя?", "Да", "Нет", null);
                dialog.OkClick += () =>
                {
                    SetCustomer(true);
                };
                dialog.Show(this);
            }
            else if (customer.Phone != phone && customer.Phone.IsNotNull())
            {
                var dialog = new PopupSimpleDialog("Профиль", "Пользователь с таким № карты уже есть. Создать нового пользователя?", "Да", "Нет", null);
                dialog.OkClick += () =>
                {
                    SetCustomer(false);
                };
                dialog.Show(this);
            }
            else
            {
                // Setting the id before LoadProfile makes the reload fetch this customer, and
                // isCustomerByCard makes SaveProfile send the card.
                customerId = customer.Id;
                isCustomerByCard = true;
                await LoadProfile();
            }
        }
    }
}
