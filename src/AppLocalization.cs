/*
 * Holds the app's Russian display texts as compile-time string constants, along with a few
 * settings-like values and a set of analytics event tokens, grouped into nested static classes
 * named after screens, popups and helpers. No code runs here: callers read a value as
 * AppLocalization.Group.Name. Because every member is a const field, the C# compiler copies each
 * value into every assembly that references it, so a changed text only takes effect once those
 * assemblies are rebuilt. Texts containing {0} or {1} are composite format strings, and
 * string.Format throws FormatException if it gets fewer arguments than the highest index needs.
 * Many texts are repeated word for word in several groups as separate constants, so editing one
 * copy leaves the others unchanged.
 */
namespace DeliveryMobile
{
    /// <summary>
    /// Pure container: it declares nothing but nested static classes, so it holds no state and is
    /// never instantiated. Since every value is const, wording cannot be swapped at run time; any
    /// change means editing this source and rebuilding.
    /// </summary>
    public static class AppLocalization
    {
        /// <summary>
        /// Texts for the about screen: section captions for contacts, additional information and
        /// pickup points, and link labels for payment, delivery, bonus, user-agreement, privacy and
        /// offer documents.
        /// </summary>
        public static class AboutForm
        {
            public const string btnMenu = "";
            /// <summary>
            /// {0} takes the version text, so formatting with a value v gives "Версия " followed by
            /// v. StartForm.lblVersion has the same pattern as its own constant, so changing one
            /// does not change the other.
            /// </summary>
            public const string lblVersion = "Версия {0}";
            /// <summary>
            /// Ends with three separate full stops, not the single ellipsis character used in
            /// TerminalListForm.btnDepartmentInfo, so the two "more details" texts are not equal as
            /// strings.
            /// </summary>
            public const string Detail = "Подробнее...";
            public const string lblContactCaption = "Контакты";
            public const string lblShareApp = "Поделиться приложением";
            public const string lblAdditionalCaption = "Дополнительно";
            /// <summary>
            /// Means "where to pick up". OrderCheckoutForm.lblTerminalCaption and
            /// TerminalListForm.btnBack hold the same words as separate constants.
            /// </summary>
            public const string lblTerminalCaption = "Где забрать";
            public const string lblCardAgreement = "Информация по оплате банковской картой";
            public const string lblDeliveryInfo = "Условия доставки заказа";
            public const string lblBonusInfo = "Условия бонусной системы";
            public const string lblUserAgreement = "Пользовательское соглашение";
            public const string lblPrivacyPolicy = "Политика конфиденциальности";
            public const string lblContractOffer = "Оферта";
            /// <summary>
            /// Short "on the map" caption. Common.btnMaps is the longer "open the place on the map"
            /// wording, so the two are not interchangeable.
            /// </summary>
            public const string btnMaps = "На карте";
        }

        /// <summary>
        /// Texts for a single promotion screen: its back caption, the result of adding an item to
        /// the basket, a link failure and the validity period line.
        /// </summary>
        public static class ActionForm
        {
            public const string btnBack = "Акция";
            public const string AddBasketError = "Не удалось добавить товар в корзину";
            /// <summary>
            /// The argument goes in front of "добавлен в корзину" (added to basket), so an item
            /// name n gives "n добавлен в корзину". ProductForm.IsBasketAdd has the identical text
            /// as a separate constant.
            /// </summary>
            public const string AddBasketOk = "{0} добавлен в корзину";
            public const string LinkOpenError = "Не удается открыть ссылку";
            /// <summary>
            /// {0} takes the whole period as one already-formatted string, e.g. a range built from
            /// Common.PeriodFromPrefix and Common.PeriodToPrefix, and the text adds nothing around
            /// it.
            /// </summary>
            public const string lblDate = "Период действия {0}";
        }

        /// <summary>
        /// Texts for the address editor: two back captions, the locality and street pickers, labels
        /// for the address parts, a comment field and the validation and save-failure messages.
        /// </summary>
        public static class AddressForm
        {
            /// <summary>
            /// Two back captions set the screen title, one for creating a new address ("Новый
            /// адрес") and one for editing an existing one ("Изменение адреса").
            /// </summary>
            public const string btnBackNew = "Новый адрес";
            public const string btnBackEdit = "Изменение адреса";
            public const string lblCityCaption = "Населенный пункт";
            public const string lblCityDetail = "Нажмите для смены населенного пункта";
            public const string lblStreetCaption = "Улица";
            /// <summary>
            /// Shown in place of a street name while none is chosen, alongside lblStreetDetail,
            /// which asks the user to tap to choose.
            /// </summary>
            public const string lblStreet = "Улица не выбрана";
            public const string lblStreetDetail = "Нажмите для выбора улицы";
            public const string lblAddressCaption = "Адрес";
            /// <summary>
            /// These six field labels run in the same order as the short forms in Common, HomeShort
            /// through DoorphoneShort, which helps when building a compact address line.
            /// </summary>
            public const string lblHome = "Дом";
            public const string lblHousing = "Корпус";
            public const string lblAppartment = "Кв./Офис";
            public const string lblEntrance = "Подъезд";
            public const string lblFloor = "Этаж";
            public const string lblDoorphone = "Домофон";
            public const string lblCommentCaption = "Дополнительная информация";
            /// <summary>
            /// Uses three full stops; BasketForm.EditHint and OrderCheckoutForm.eCommHint carry the
            /// same "enter text" wording with a single ellipsis character instead.
            /// </summary>
            public const string EditHint = "Введите текст...";
            public const string btnSave = "Сохранить";
            /// <summary>
            /// The two validation messages name the only required inputs in this group's texts: a
            /// chosen street and a house number, written with the "№" sign.
            /// </summary>
            public const string StreetIsRequired = "Необходимо выбрать улицу";
            public const string HomeIsRequired = "Необходимо ввести № дома";
            public const string AddressSaveError = "Не удалось сохранить адрес";
        }

        /// <summary>
        /// Texts for the address list screen: its list, new and map tabs, a select button, the
        /// location-services hint, geocoding failures and the empty-list message.
        /// </summary>
        public static class AddressListForm
        {
            public const string btnBack = "Адреса";
            public const string rbList = "Список";
            public const string rbNew = "Новый";
            public const string rbMaps = "Карта";
            public const string btnSelect = "Выбрать";
            public const string lblLocationSettings = "Для определения своих координат, необходимо включить определение местоположения";
            /// <summary>
            /// Identical to Geocoding.GeoCodingError but stored separately. GeoCodingCityError
            /// below covers the case where only the locality could not be found.
            /// </summary>
            public const string GeoCodingError = "Мы не смогли распознать ваш адрес. Пожалуйста введите адрес вручную";
            public const string GeoCodingCityError = "Мы не смогли определить ваш населенный пункт. Пожалуйста введите адрес вручную";
            public const string lblAddressCaption = "Адрес доставки";
            public const string lblEmptyList = "Список адресов пуст";
        }

        /// <summary>
        /// Card payment outcome texts: payment impossible, rejected, insufficient funds, expired
        /// card, bad card data, and two lines that mention an online payment by identifier.
        /// </summary>
        public static class BankHelper
        {
            public const string PaymentIsnt = "Платеж банковской картой невозможен";
            public const string OrderIikoNumber = "Номер заказа";
            public const string PaymentReject = "Платеж отклонен";
            public const string CardNoMoney = "Недостаточно средств на карте";
            public const string CardExpiried = "Истек срок действия карты";
            public const string CardNumberBad = "Проверьте правильность ввода карточных данных";
            /// <summary>
            /// {0} takes the payment identifier, giving e.g. "Онлайн-платеж 123". NotConfirmed uses
            /// the same index, so both can be formatted with the same argument.
            /// </summary>
            public const string PayOrderId = "Онлайн-платеж {0}";
            /// <summary>
            /// Upper-case "НЕ ПОДТВЕРЖДЕН" (not confirmed) and triple exclamation marks are part of
            /// the constant and come out exactly as written.
            /// </summary>
            public const string NotConfirmed = "Онлайн-платеж {0} НЕ ПОДТВЕРЖДЕН!!!";
        }

        /// <summary>
        /// Texts for the bonus card code screen: title, hint for the ready code, the failure hint,
        /// the refresh button and a validity caption.
        /// </summary>
        public static class BarCode
        {
            public const string btnMenu = "Бонусная карта";
            public const string lblDescriptionOk = "Поднесите код к сканеру";
            /// <summary>
            /// The escaped quotes put literal quote marks around "ОБНОВИТЬ", the upper-case form of
            /// btnRepeat below. The two are separate constants, so renaming the button does not
            /// update this hint.
            /// </summary>
            public const string lblDescriptionFail = "Не удалось сформировать код. Нажмите кнопку \"ОБНОВИТЬ\"";
            public const string btnRepeat = "Обновить";
            /// <summary>
            /// Has no placeholder, so the expiry value is not inserted by formatting and has to be
            /// shown next to this caption.
            /// </summary>
            public const string ExpiresTo = "Действует до";
        }

        /// <summary>
        /// Texts for the basket: promo code entry and result, the order button, footer totals,
        /// bonus captions, per-item availability notes, recommendation and gift section titles, the
        /// empty state and the clear-all menu item.
        /// </summary>
        public static class BasketForm
        {
            public const string btnBack = "Корзина";
            public const string btnPromoCode = "Промокод";
            /// <summary>
            /// Uses the single ellipsis character U+2026, unlike AddressForm.EditHint, which uses
            /// three full stops.
            /// </summary>
            public const string EditHint = "Введите текст…";
            public const string PromoCodeNotFound = "Промокод не найден";
            public const string PromoCodeApply = "Применен";
            public const string btnOrder = "Оформить заказ";
            /// <summary>
            /// The footer titles run from item count and order sum through discount, promo code
            /// discount and delivery cost to the final amount payable.
            /// </summary>
            public const string lblCountFooterTitle = "Всего позиций";
            public const string lblSumFooterTitle = "Сумма заказа";
            public const string lblDiscountFooterTitle = "Скидка";
            /// <summary>
            /// Same word as btnPromoCode above, kept as its own constant, so the footer title and
            /// the button can be reworded separately.
            /// </summary>
            public const string lblDiscountByPromoCodeFooterTitle = "Промокод";
            public const string lblSumDeliveryFooterTitle = "Стоимость доставки";
            public const string lblPayFooterTitle = "Итого к оплате";
            public const string lblBonusReg = "Проверить бонусы";
            public const string lblBonusRefresh = "Обновить";
            /// <summary>
            /// Three messages for an item that cannot be ordered, narrowing from region to city to
            /// the current establishment, each a fixed sentence without a placeholder.
            /// </summary>
            public const string lblIsSaleByTerminalPart = "Блюдо недоступно для заказа в текущем заведении";
            public const string lblIsSaleByTerminalCity = "Блюдо недоступно для заказа в текущем городе";
            public const string lblIsSaleByTerminalRegion = "Блюдо недоступно для заказа в текущем регионе";
            public const string lblNameBonusUpdate = "Скидки и бонусы";
            public const string lblNameBonusComplete = "Можно оплатить";
            public const string lblEmptyList = "Корзина пуста";
            public const string lblUpSaleCategory = "Рекомендуем";
            public const string lblFreeProductCategory = "Добавь подарок в корзину";
            public const string PopupMenuRemoveAll = "Очистить корзину";
        }

        /// <summary>
        /// Texts for the bonus screen: title, operations and information tabs, period caption,
        /// empty-list text, accrued and spent column headers, a label for each kind of operation,
        /// and the rank explanation.
        /// </summary>
        public static class BonusInfoForm
        {
            public const string lblTitle = "Бонусы";
            public const string rbTransaction = "Операции";
            public const string lblTransactionPeriodTitle = "Операции за";
            public const string lblEmptyTransactionList = "Список операций пуст";
            /// <summary>
            /// Column headers for credited ("Начислено") and debited ("Списано") amounts in the
            /// operation list.
            /// </summary>
            public const string lblTransactionHeaderSumInc = "Начислено";
            public const string lblTransactionHeaderSumDec = "Списано";
            /// <summary>
            /// From here to ChangeGuestCategory each constant is one fixed operation label. Several
            /// come in pairs for money in and money out, for a top-up and its cancellation, or for
            /// a top-up that expired.
            /// </summary>
            public const string RefillWalletInc = "Пополнение счёта";
            public const string RefillWalletDec = "Списание со счёта";
            public const string ResetRefillWallet = "Сгорание пополнения счёта";
            public const string PayFromWallet = "Оплата заказа со счёта";
            public const string CancelPayFromWallet = "Отмена оплаты заказа со счёта";
            public const string RefillWalletFromOrder = "Пополнение счёта из заказа";
            public const string CancelRefillWalletFromOrder = "Отмена пополнения баланса из заказа";
            public const string AutomaticRefillWalletInc = "Автоматическое пополнение счёта";
            public const string AutomaticRefillWalletDec = "Автоматическое списание со счёта";
            public const string ResetAutomaticRefillWallet = "Сгорание периодического пополнения счёта";
            public const string AbortOrder = "Отмена заказа";
            public const string ChangeGuestCategory = "Изменение категории";
            public const string Order = "Заказ";
            public const string rbBonusInfo = "Информация";
            /// <summary>
            /// Explains the rank as the percentage of bonuses earned on each order; the percentage
            /// itself is not part of the text.
            /// </summary>
            public const string lblRankDescription = "Процент бонусов, который Вы получаете с каждого заказа";
        }

        /// <summary>
        /// Texts for the table booking form: title, place picker, name and phone labels, date,
        /// time, party size, table number and comment captions, the submit button, validation
        /// messages, outcome messages and an e-mail subject.
        /// </summary>
        public static class BookTableForm
        {
            public const string lblTitle = "Забронировать стол";
            public const string lblTerminalCaption = "Где";
            public const string lblTerminalName = "Место не выбрано";
            public const string lblTerminalDetail = "Нажмите для выбора места";
            public const string lblName = "Имя";
            public const string lblPhone = "Телефон";
            public const string lblDateTimeCaption = "Когда";
            /// <summary>
            /// Default date button caption "Сегодня" (today); OrderCheckoutForm.btnDate holds the
            /// same word separately.
            /// </summary>
            public const string btnDate = "Сегодня";
            public const string lblPersonCaption = "Сколько вас";
            public const string lblTableCaption = "№ стола";
            public const string lblCommentCaption = "Комментарий";
            public const string btnBook = "Забронировать";
            /// <summary>
            /// The validation texts cover a missing name, phone, restaurant or table number and an
            /// incorrect time; none takes a placeholder.
            /// </summary>
            public const string NameIsNull = "Необходимо ввести имя";
            public const string PhoneIsNull = "Необходимо ввести телефон";
            public const string TerminalIsNull = "Необходимо выбрать ресторан";
            public const string TimeErrorLess = "Указано некорректное время";
            public const string TableIsNull = "Необходимо указать № стола";
            public const string Error = "Не удалось забронировать стол. Попробуйте повторить позднее";
            public const string Complete = "Спасибо! Ваша заявка на бронь стола принята";
            /// <summary>
            /// Subject line "new table booking", a fixed phrase with no place for the booking
            /// details.
            /// </summary>
            public const string EmailSubject = "Новая бронь стола";
        }

        /// <summary>
        /// Order rejection texts. Only the minimum sum, delivery zone and technical break texts
        /// have wording.
        /// </summary>
        public static class CheckCreateOrder
        {
            /// <summary>
            /// {0} takes the minimum sum already formatted, e.g. "500 ₽" gives "Минимальная сумма
            /// заказа 500 ₽"; the text does not add the currency itself.
            /// </summary>
            public const string RejectMinSum1 = "Минимальная сумма заказа {0}";
            public const string RejectWorkTime2 = "";
            public const string RejectByZone3 = "Заказ не может быть доставлен по указанному адресу. Обратите внимание на условия доставки.";
            public const string RejectStopList4 = "";
            public const string RejectPriceList5 = "";
            /// <summary>
            /// The delivery and self-service break texts are identical and match
            /// TerminalListForm.NotAvailableWorkBreak. The \n escape splits each into an apology
            /// line and a reason line.
            /// </summary>
            public const string RejectWorkBreakDelivery = "Приносим свои извинения!\nКафе закрыто на технический перерыв.";
            public const string RejectWorkBreakSelfService = "Приносим свои извинения!\nКафе закрыто на технический перерыв.";
        }

        /// <summary>
        /// Fixed texts for the ways opening an order by code can fail: a general access error,
        /// wrong or ambiguous code, POS server error, lock not obtained, register timeout and a
        /// closed order.
        /// </summary>
        public static class Checkin
        {
            public const string ErrorDefault = "Не удается получить доступ к заказу";
            public const string CannotFindOrderByCode = "Неверный код. Попробуйте ещё раз";
            public const string AmbiguousOrderByCode = "Найдено несколько заказов";
            public const string ExceptionWhileCallingToPos = "Ошибка POS-сервера";
            public const string CannotGetLockForOrder = "Обратитесь за помощью к сотруднику заведения";
            public const string IikoFrontTimeout = "Таймаут кассы";
            public const string InvalidOrderStatusForCheckin = "Заказ закрыт";
        }

        /// <summary>
        /// Shared values: locale and currency codes, phone number format settings, unit and address
        /// abbreviations, common buttons and link or call errors, weekday and period prefixes, sex
        /// options and store names.
        /// </summary>
        public static class Common
        {
            public const string LocaleCode = "RU";
            /// <summary>
            /// "RUB" is the ISO 4217 code for the Russian ruble. CurrencyStr and CurrencyShortStr
            /// further down hold the ruble sign used in display text.
            /// </summary>
            public const string CurrencyCode = "RUB";
            public const string DateFormat = "d.m.Y";
            /// <summary>
            /// The phone settings are all strings. Joining PhonePrefix and PhoneExample gives
            /// "+79261234567", twelve characters. The length limits must be parsed first, e.g.
            /// int.Parse("10") gives 10, and since minimum and maximum are equal they describe
            /// exactly ten digits after the prefix.
            /// </summary>
            public const string PhonePrefix = "+7";
            public const string PhoneExample = "9261234567";
            public const string PhoneMinLength = "10";
            public const string PhoneMaxLength = "10";
            /// <summary>
            /// Unit abbreviations carry no trailing full stop, so any dot or space between a number
            /// and its unit has to come from the caller.
            /// </summary>
            public const string CountShortStr = "шт";
            public const string GrammShortStr = "г";
            public const string KilogrammShortStr = "кг";
            public const string MinuteShortStr = "мин";
            public const string HourShortStr = "ч";
            public const string MonthSortStr = "мес";
            /// <summary>
            /// Both currency texts hold the same ruble sign as separate constants, so a different
            /// symbol means editing both.
            /// </summary>
            public const string CurrencyStr = "₽";
            public const string CurrencyShortStr = "₽";
            public const string Number = "№";
            /// <summary>
            /// Generic dialog button captions; btnOk is Latin "OK" and matches the quoted "OK" in
            /// StartForm.DownloadNotification.
            /// </summary>
            public const string btnYes = "Да";
            public const string btnNo = "Нет";
            public const string btnOk = "OK";
            public const string btnCall = "Позвонить";
            public const string btnNotNow = "Не сейчас";
            public const string btnCancel = "Отмена";
            /// <summary>
            /// The link actions come in pairs of a button caption and a failure message, for maps,
            /// phone, e-mail and web links.
            /// </summary>
            public const string btnMaps = "Открыть место на карте";
            public const string MapsOpenError = "Не удается отобразить место на карте";
            public const string btnPhone = "Осуществить вызов";
            public const string PhoneOpenError = "Не удается вызвать номер";
            public const string btnEmail = "Написать письмо";
            public const string EmailOpenError = "Не удается отправить письмо";
            public const string btnWww = "Открыть ссылку";
            public const string WwwOpenError = "Не удается открыть ссылку";
            /// <summary>
            /// IsOffline says "no connection"; StartForm.NoConnection uses a different wording
            /// about internet access, so the two are not interchangeable.
            /// </summary>
            public const string IsOffline = "Отсутствует подключение";
            public const string ServerError = "Произошла ошибка на сервере";
            /// <summary>
            /// Seven two-letter weekday abbreviations in order from Monday to Sunday; putting them
            /// in an array in declaration order gives Monday at index 0.
            /// </summary>
            public const string MondayShort = "Пн";
            public const string TuesdayShort = "Вт";
            public const string WednesdayShort = "Ср";
            public const string ThursdayShort = "Чт";
            public const string FridayShort = "Пт";
            public const string SaturdayShort = "Сб";
            public const string SundayShort = "Вс";
            /// <summary>
            /// Short forms for the address parts, with no trailing dots, running from street
            /// through house, building, apartment, entrance, floor and door phone to additional
            /// info.
            /// </summary>
            public const string StreetShort = "ул";
            public const string HomeShort = "д";
            public const string HousingShort = "кор";
            public const string AppartmentShort = "кв";
            public const string EntranceShort = "под";
            public const string FloorShort = "эт";
            public const string DoorphoneShort = "домоф";
            public const string AdditionalShort = "доп";
            /// <summary>
            /// "с" and "по" mean "from" and "to" for periods; "от" is the "from" used before a
            /// price, as in "от 300 ₽".
            /// </summary>
            public const string PeriodFromPrefix = "с";
            public const string PeriodToPrefix = "по";
            public const string PeriodFromCurrencyPrefix = "от";
            /// <summary>
            /// Three sex options, with "not determined" listed first.
            /// </summary>
            public const string SexNotSpecified = "Не определен";
            public const string SexMale = "Мужской";
            public const string SexWomen = "Женский";
            public const string NotificationChannel = "Уведомления";
            /// <summary>
            /// Store names kept as plain text, the same in every language;
            /// OrderSendForm.lblFeedbackMarketDescription has a {0} slot where a store name fits.
            /// </summary>
            public const string AppStore = "App Store";
            public const string GooglePlay = "Google Play";
        }

        /// <summary>
        /// Holds only the default text shown while the app is locked for maintenance; the name
        /// suggests other lock texts may replace it.
        /// </summary>
        public static class Config
        {
            public const string LockAppTextDefault = "Приложение временно закрыто на технические работы. Приносим свои извинения за причиненные неудобства.";
        }

        /// <summary>
        /// Order result messages after creation, and an update notice identical to
        /// StartForm.UpdateNotification.
        /// </summary>
        public static class ConfigExternal
        {
            /// <summary>
            /// The phone variant and the plain not-confirmed variant are word for word the same,
            /// each with a \n line break and a fixed ten-minute wait written into the text.
            /// </summary>
            public const string CreateOrderResultNotConfirmedMessagePhone = "Ваш заказ принят!\nПроверьте статус заказа через 10 минут";
            public const string CreateOrderResultNotConfirmedMessage = "Ваш заказ принят!\nПроверьте статус заказа через 10 минут";
            /// <summary>
            /// {Time} is a named token, not a composite-format index, so string.Format would throw
            /// FormatException on this text; the value has to be put in by text replacement, e.g.
            /// Replace("{Time}", "40 мин").
            /// </summary>
            public const string CreateOrderResultConfirmedMessage = "Ваш заказ принят!\nОжидайте курьера в течение {Time}";
            public const string CreateOrderResultSelfServiceConfirmedMessage = "Ваш заказ принят!";
            public const string UpdateNotification = "Ваша версия устарела,\nтребуется обновление приложения";
        }

        /// <summary>
        /// Title and empty-list text for the contacts list.
        /// </summary>
        public static class ContactListForm
        {
            public const string btnMenu = "Контакты";
            public const string lblEmptyList = "Список контактов пуст";
        }

        /// <summary>
        /// Order creation outcome texts; EmailHelper.SubjectOrderNew and SubjectOrderError hold the
        /// same two phrases as separate constants.
        /// </summary>
        public static class CreateOrder
        {
            public const string NewOrderSuccess = "Новый заказ доставки";
            public const string NewOrderFail = "Не удалось создать заказ";
        }

        public static class EmailHelper
        {
            public const string SubjectOrderNew = "Новый заказ доставки";
            public const string SubjectOrderError = "Не удалось создать заказ";
        }

        /// <summary>
        /// One geocoding failure message, the same as AddressListForm.GeoCodingError.
        /// </summary>
        public static class Geocoding
        {
            public const string GeoCodingError = "Мы не смогли распознать ваш адрес. Пожалуйста введите адрес вручную";
        }

        /// <summary>
        /// Texts for the menu group list: back caption, promotions caption, order status update
        /// results, an exit hint, basket-clearing confirmations, the restaurant section and
        /// availability notes.
        /// </summary>
        public static class GroupListForm
        {
            public const string btnBack = "Меню";
            public const string ActionListCaption = "Акции";
            public const string StatusAllUpdateComplete = "Обновление статусов завершено";
            public const string StatusUpdateError = "Не удалось обновить статус заказа";
            /// <summary>
            /// {0} takes the order number in both status messages; one says the status changed, the
            /// other that it stayed the same.
            /// </summary>
            public const string StatusUpdateIsChange = "Статус заказа {0} обновлен";
            public const string StatusUpdateIsntChange = "Статус заказа {0} не изменился";
            /// <summary>
            /// Asks the user to press again to exit, which implies a second press is expected after
            /// this message.
            /// </summary>
            public const string ExitMessage = "Нажмите ещё раз для выхода";
            /// <summary>
            /// Both confirmations are yes/no questions that warn the basket will be emptied, one
            /// for a change of establishment, the other for a change of order type or address.
            /// </summary>
            public const string ClearBasketAfterChangeDepartment = "При смене заведения корзина будет очищена. Вы хотите продолжить?";
            public const string ClearBasketAfterChangeOrderType = "При смене типа заказа или изменении адреса корзина будет очищена. Вы хотите продолжить?";
            public const string lblDepartmentTitle = "Рестораны";
            /// <summary>
            /// The "&gt;" in "все &gt;" is literal text serving as an arrow, not markup.
            /// </summary>
            public const string btnDepartment = "все >";
            public const string departmentUnavailableByAddress = "Недоступно для выбранного адреса";
            public const string departmentUnavailableByDeliveryTerminal = "Недоступно для выбранной точки";
        }

        /// <summary>
        /// Texts for a single order's detail screen: field captions, action buttons, repeat-order
        /// errors, delivery type words, loading and courier tracking errors, local status names and
        /// fallbacks.
        /// </summary>
        public static class HistoryForm
        {
            public const string btnBack = "Заказ";
            public const string lblStatusCaption = "Статус";
            public const string lblDeliveryTypeCaption = "Вид доставки";
            public const string lblHowTimesCaption = "Регулярность";
            /// <summary>
            /// The caption abbreviates "duration (weeks)"; lblDurationCaption below reads "number
            /// of days", so each label names its own unit.
            /// </summary>
            public const string lblOrderCountCaption = "Длител. (недель)";
            public const string lblDurationCaption = "Количество дней";
            /// <summary>
            /// Same two checkbox texts as OrderCheckoutForm.lblCustomCheckFirst and
            /// lblCustomCheckSecond, kept separately, so a wording change has to be made in both
            /// groups.
            /// </summary>
            public const string lblCustomCheckFirst = "NutriBox мне порекомендовал друг";
            public const string lblCustomCheckSecond = "Мне нужен комплект столовых приборов";
            public const string lblPayCaption = "Способ оплаты";
            public const string lblDeliverySumCaption = "Сумма доставки";
            public const string lblSumCaption = "Итого";
            public const string lblSumWithDiscountCaption = "Итого (со скидкой)";
            public const string lblRecipientCaption = "Получатель";
            public const string lblCommCaption = "Комментарий";
            public const string lblOrderCaption = "Блюда в заказе";
            public const string btnLocationCourier = "Отследить курьера";
            public const string btnCall = "Позвонить";
            public const string btnRepeat = "Повторить";
            public const string btnOpinion = "Оставить отзыв";
            /// <summary>
            /// Three repeat-order failures: a general one, a partial one where some items are
            /// unavailable, and one where no item can be ordered at all.
            /// </summary>
            public const string RepeatOrderException = "Заказ не может быть продублирован";
            public const string RepeatOrderItemError = "Заказ изменен, некоторые позиции на данный момент недоступны для заказа";
            public const string RepeatOrderError = "Данный заказ не может быть продублирован. Ни один из товаров недоступен для заказа";
            public const string NoNumber = "Без номера";
            /// <summary>
            /// "С собой" (take away) and "Доставка" (delivery) also appear in OrderCheckoutForm and
            /// OrderSendForm as separate constants.
            /// </summary>
            public const string SelfService = "С собой";
            public const string Delivery = "Доставка";
            public const string OrderLoadError = "Информация о заказе недоступна";
            public const string CourierLocationError = "Не удается отследить курьера. Попробуйте повторить позднее";
            /// <summary>
            /// Nine local status names, from not sent through new, waiting, on the way, cooking,
            /// closed, cancelled and delivered to unconfirmed.
            /// </summary>
            public const string LocalStatusNotSent = "Не отправлен";
            public const string LocalStatusNew = "Новый";
            public const string LocalStatusWait = "Ждет отправки";
            public const string LocalStatusOnWay = "В пути";
            public const string LocalStatusInProgress = "Готовится";
            public const string LocalStatusClose = "Закрыт";
            public const string LocalStatusCancel = "Отменен";
            public const string LocalStatusDelivery = "Доставлен";
            public const string LocalStatusUnconfirm = "Не подтвержден";
            public const string NewOrder = "Новый заказ";
            public const string Undefined = "Не определена";
            public const string Bonus = "Бонусы";
        }

        /// <summary>
        /// Texts for the order history list: back caption, empty state, new-order action, a
        /// sync-blocked removal error, program expiry notes and a repeat button.
        /// </summary>
        public static class HistoryListForm
        {
            public const string btnBack = "Мои заказы";
            public const string lblEmptyList = "Список заказов пуст";
            public const string NewOrder = "Новый заказ";
            public const string RemoveError = "Нельзя удалить заказ пока выполняется синхронизация";
            /// <summary>
            /// {0} takes the number of days left, e.g. 3 gives "До завершения программы осталось 3
            /// дн."; OrderExpiredDesc is shown instead once the program has ended.
            /// </summary>
            public const string OrderExpiredDayDesc = "До завершения программы осталось {0} дн.";
            public const string OrderExpiredDesc = "Программа завершена";
            public const string btnRepeat = "Повторить";
        }

        /// <summary>
        /// Texts for a data download prompt: button, explanation and confirmation dialog.
        /// </summary>
        public static class LoylityForm
        {
            public const string btnDownload = "Загрузить";
            /// <summary>
            /// Two placeholders: {0} for the button name and {1} for the data name, both set in
            /// quotes by the escaped quote marks and split by \n. A single argument would leave {1}
            /// unfilled and string.Format would throw.
            /// </summary>
            public const string lblDescription = "Для продолжения нажмите кнопку \"{0}\", мы загрузим все необходимые данные\n\"{1}\"";
            public const string downloadTitle = "Загрузка";
            /// <summary>
            /// {0} takes the data name; the size "~10Mb" is fixed in the text, as in
            /// StartForm.DownloadNotification.
            /// </summary>
            public const string downloadMessage = "Сейчас будут загружены данные \"{0}\" (~10Mb).\nВы согласны?";
        }

        /// <summary>
        /// Two texts addressed to staff rather than customers: a referral to technical support and
        /// a notice that delivery address calculation is unavailable.
        /// </summary>
        public static class ManagerNotification
        {
            public const string SupportRequired = "Вам необходимо обратиться в вашу службу технической поддержки";
            public const string AllProductProhibitedToSale = "iiko. Нет продуктов доступных на всех точках, расчет адреса доставки недоступен";
        }

        /// <summary>
        /// Texts for the profile menu: title, rank caption, refresh, then pairs of a caption and a
        /// one-sentence description for each entry.
        /// </summary>
        public static class MenuForm
        {
            public const string lblTitle = "Профиль";
            public const string lblRankCaption = "Статус";
            public const string lblBonusRefresh = "Обновить";
            public const string lblHistory = "Мои заказы";
            public const string lblHistoryDescription = "Информация и статус заказов, оформленных ранее";
            public const string lblMessage = "Уведомления";
            /// <summary>
            /// Describes notifications as news, promotions and order status changes sent as push
            /// notifications.
            /// </summary>
            public const string lblMessageDescription = "Новости, акции, информация об изменении статуса заказов в виде push-уведомлений";
            public const string lblBarCode = "Бонусная карта";
            public const string lblBarCodeDescription = "Ваша бонусная карта. Для использования бонусной карты покажите код на кассе";
            public const string lblBookTable = "Забронировать стол";
            public const string lblBookTableDescription = "Бесплатный и быстрый способ зарезервировать стол в нашем заведении";
            public const string lblFreeProduct = "Мои подарки";
            public const string lblFreeProductDescription = "Информация о подарочных блюдах, которые доступны для заказа";
            public const string lblNews = "Новости";
            public const string lblNewsDescription = "Новости и акции";
            public const string lblReviewList = "Отзывы";
            public const string lblReviewListDescription = "Отзывы о нашей работе";
            public const string lblFeedback = "Оставить отзыв";
            public const string lblFeedbackDescription = "Оставьте свой отзыв о нашей работе";
            public const string lblExternalUrl = "Внешняя ссылка";
            public const string lblExternalUrlDescription = "Дополнительная информация по ссылке";
        }

        /// <summary>
        /// Texts for the notifications list: title, empty state, news and messages tabs, a go-to
        /// button and the order status change title.
        /// </summary>
        public static class MessageListForm
        {
            public const string btnBack = "Уведомления";
            public const string lblEmptyList = "Список пуст";
            public const string btnNews = "Новости";
            public const string btnNotification = "Сообщения";
            public const string btnOk = "Перейти";
            public const string lblOrderTitle = "Изменился статус заказа";
        }

        /// <summary>
        /// Unlike the Russian texts, these values are Latin camel-case tokens that all start with
        /// "dmEvent". Because they are const, renaming one changes the value at every site that
        /// references it once rebuilt.
        /// </summary>
        public static class Metrica
        {
            public const string AppMetricaInitApp = "dmEventInitApp";
            public const string AppMetricaStartApp = "dmEventStartApp";
            public const string AppMetricaLoginUser = "dmEventLoginUser";
            public const string AppMetricaGroupSelect = "dmEventGroupSelect";
            public const string AppMetricaActionSelect = "dmEventActionSelect";
            public const string AppMetricaProductSelect = "dmEventProductSelect";
            public const string AppMetricaAddBasket = "dmEventAddBasket";
            public const string AppMetricaCheckoutOrder = "dmEventCheckoutOrder";
            public const string AppMetricaSendOrderPrepare = "dmEventSendOrderPrepare";
            public const string AppMetricaSendOrder = "dmEventSendOrder";
            public const string AppMetricaPushAlert = "dmEventPushAlert";
            public const string AppMetricaPushEnabled = "dmEventPushEnabled";
            public const string AppMetricaPushDisabled = "dmEventPushDisabled";
        }

        /// <summary>
        /// Title and empty-list text for the news list.
        /// </summary>
        public static class NewsListForm
        {
            public const string btnMenu = "Новости";
            public const string lblEmptyList = "Список новостей пуст";
        }

        /// <summary>
        /// Texts for the feedback form: back caption, rating label, comment hint, send button, four
        /// category names and a check message.
        /// </summary>
        public static class OpinionForm
        {
            public const string btnBack = "Оставить отзыв";
            public const string lblRate = "Общая оценка";
            public const string eCommentHint = "Комментарий…";
            public const string btnSend = "Отправить";
            /// <summary>
            /// Category names: general, courier, operator and kitchen.
            /// </summary>
            public const string TypeCommon = "Общие";
            public const string TypeCourier = "Курьер";
            public const string TypeDeliveryOperator = "Оператор";
            public const string TypeDeliveryFood = "Кухня";
            /// <summary>
            /// Says at least one of the questions must be answered; the text does not say which
            /// ones.
            /// </summary>
            public const string SaveCheck = "Необходимо ответить на один из вопросов";
        }

        /// <summary>
        /// Texts for the checkout form: recipient, order type, address and pickup pickers, delivery
        /// schedule choices, contactless delivery, payment and change options, comment,
        /// validations, time selection errors and preorder notices.
        /// </summary>
        public static class OrderCheckoutForm
        {
            public const string btnBack = "Оформление";
            public const string btnSendOrder = "Далее";
            public const string lblRecipientCaption = "Получатель";
            public const string eNameHint = "Имя";
            public const string ePhoneHint = "Телефон";
            public const string lblTypeCaption = "Тип заказа";
            public const string lblDelivery = "Доставка";
            public const string lblSelfService = "С собой";
            public const string lblAddressCaption = "Адрес доставки";
            public const string btnDeliveryInfo = "Информация о доставке";
            public const string lblAddressName = "Адрес не выбран";
            public const string lblAddressDetail = "Нажмите для выбора адреса";
            /// <summary>
            /// The plain set reads "where to pick up"; the set marked 2 reads "where to bring from"
            /// and "place of preparation". The two sets are independent, each with its own caption,
            /// empty name and tap hint.
            /// </summary>
            public const string lblTerminalCaption = "Где забрать";
            public const string lblTerminalName = "Точка самовывоза не выбрана";
            public const string lblTerminalDetail = "Нажмите для выбора точки самовывоза";
            public const string lblTerminalCaption2 = "Откуда привезти";
            public const string lblTerminalName2 = "Место приготовления не выбрано";
            public const string lblTerminalDetail2 = "Нажмите для выбора места приготовления";
            public const string lblChangeBasketProductCaption = "Количество дней в курсе";
            public const string lblHowTimesCaption = "Регулярность доставки";
            /// <summary>
            /// Delivery regularity choices: daily or every other day.
            /// </summary>
            public const string btnHowTimesPeriodFirst = "Ежедневно";
            public const string btnHowTimesPeriodSecond = "Раз в два дня";
            public const string lblHowTimesPeriodCaption = "Время доставки";
            public const string lblOrderCount = "Продолжительность (недель)";
            public const string lblCustomCheckFirst = "NutriBox мне порекомендовал друг";
            public const string lblCustomCheckSecond = "Мне нужен комплект столовых приборов";
            public const string lblContactless = "Бесконтактная доставка";
            public const string lblContactlessHint = "Укажите где оставить (не обязательно)";
            public const string lblPaymentCaption = "Оплата";
            public const string lblCardAgreement = "Соглашение об оплате";
            public const string lblCash = "Наличные";
            /// <summary>
            /// Change-from choices: four fixed notes, a custom option and a hint for typing the
            /// amount.
            /// </summary>
            public const string lblDeposit = "Сдача с...";
            /// <summary>
            /// {0} follows the digits with no space; formatting with "₽" gives "500₽". The
            /// Deposit500 family further down puts a space before {0}.
            /// </summary>
            public const string lbl500 = "500{0}";
            public const string lbl1000 = "1000{0}";
            public const string lbl2000 = "2000{0}";
            public const string lbl5000 = "5000{0}";
            public const string lblDepositCustom = "Другое";
            public const string lblDepositCustomHint = "Введите сумму";
            /// <summary>
            /// A string, not a number; parsed as 4 and used as a digit limit it allows amounts up
            /// to 9999.
            /// </summary>
            public const string DepositCustomMaxDigits = "4";
            public const string lblCard = "Карта онлайн";
            public const string lblCardApplePay = "Apple Pay";
            public const string lblCardApplePayLogo = "\uF8FFPay";
            public const string lblCardGooglePay = "Google Pay";
            /// <summary>
            /// Says delivery is paid in cash separately, as a fixed sentence.
            /// </summary>
            public const string lblCardDesc = "Доставка оплачивается наличными отдельно";
            public const string lblCardCourier = "Карта курьеру";
            public const string lblRoom = "Списать на номер";
            /// <summary>
            /// {0} takes the bonus amount, e.g. "150" gives "Оплатить бонусами 150".
            /// </summary>
            public const string lblChkBonus = "Оплатить бонусами {0}";
            public const string lblPersonCaption = "Сколько вас";
            public const string lblCommentCaption = "Комментарий";
            public const string eCommHint = "Введите текст…";
            /// <summary>
            /// Comment text "Test order. Do not cook", a fixed phrase.
            /// </summary>
            public const string eCommTextTest = "Тестовый заказ. Не готовить";
            /// <summary>
            /// The validations cover a missing recipient name or phone, a bad phone, missing
            /// address, no payment types, missing pickup point or preparation place, an unfilled
            /// referral phone, and a bad change amount.
            /// </summary>
            public const string NameIsNull = "Необходимо ввести имя получателя";
            public const string PhoneIsNull = "Необходимо ввести телефон получателя";
            public const string PhoneBad = "Неверно введен номер телефона получателя";
            public const string AddressIsNull = "Необходимо ввести адрес доставки";
            public const string PaymentNotAvailable = "Отсутствуют доступные типы оплаты. Выберите другой тип заказа";
            public const string TerminalIsNull = "Необходимо выбрать точку для самовывоза";
            public const string TerminalIsNull2 = "Необходимо выбрать место приготовления";
            public const string CustomCheckFirstNull = "Необходимо заполнить номер телефона друга, порекомендовавшего Вам NutriBox";
            public const string DepositBad = "Сумма сдачи указана некорректно";
            /// <summary>
            /// {0} takes the currency, e.g. "₽" gives "Подготовить сдачу с 500 ₽".
            /// </summary>
            public const string Deposit500 = "Подготовить сдачу с 500 {0}";
            public const string Deposit1000 = "Подготовить сдачу с 1000 {0}";
            public const string Deposit2000 = "Подготовить сдачу с 2000 {0}";
            public const string Deposit5000 = "Подготовить сдачу с 5000 {0}";
            /// <summary>
            /// Two placeholders: amount then currency. Formatting with 750 and "₽" gives
            /// "Подготовить сдачу с 750 ₽"; passing only the amount makes string.Format throw.
            /// </summary>
            public const string DepositCustom = "Подготовить сдачу с {0} {1}";
            public const string AddressSelectError = "Не удалось выбрать адрес";
            public const string TerminalSelectError = "Не удалось выбрать точку самовывоза";
            public const string OrderSendError = "Отправка заказа";
            public const string PhoneOpen = "Позвонить";
            /// <summary>
            /// Time choice captions: "now" or "at a set time"; btnTime repeats "Сейчас" as its own
            /// constant.
            /// </summary>
            public const string rbTimeNow = "Сейчас";
            public const string rbTimeManual = "Ко времени";
            public const string btnTime = "Сейчас";
            public const string btnDate = "Сегодня";
            /// <summary>
            /// {0} takes the minimum time text, and the sentence ends as a question offering to set
            /// that minimum; the self-service variant leaves out delivery.
            /// </summary>
            public const string MinDeliveryTimeError = "Минимальное время приготовления и доставки {0}. Установить минимальное время?";
            public const string MinSelfServiceTimeError = "Минимальное время приготовления {0}. Установить минимальное время?";
            /// <summary>
            /// {0} is a count of days, e.g. 7 gives "Заказ можно оформить максимум за 7 дн от
            /// текущей даты".
            /// </summary>
            public const string TimeError = "Заказ можно оформить максимум за {0} дн от текущей даты";
            public const string WorkTimeError = "К сожалению в указанное время заведение не работает";
            public const string lblTimeCaption = "Когда";
            public const string lblIsSelfServiceOnlyMarker = "Доставка недоступна для некоторых позиций в заказе";
            public const string lblDeliverySumTitle = "Сумма доставки";
            public const string lblDeliveryDurationTitle = "Время доставки";
            public const string lblNoCall = "Не перезванивать";
            /// <summary>
            /// Preorder and date notices: the nearest available time, an unavailable chosen time,
            /// and a warning that the order date has changed.
            /// </summary>
            public const string preorderAvailableDateTime = "Ближайшее время на которое доступен предзаказ";
            public const string preorderNotAvailableDateTime = "Предзаказ на выбранное время недоступен";
            public const string dateChangeWarning = "Внимание! Изменилась дата вашего заказа";
        }

        /// <summary>
        /// Texts for the payment step: title, amount and method captions, send and next buttons,
        /// saved card handling, the agreement line with its document buttons.
        /// </summary>
        public static class OrderCheckoutPayForm
        {
            public const string btnBack = "Оплата";
            public const string lblSumPayTitle = "К оплате";
            public const string lblPaymentTypeTitle = "Выберите способ оплаты";
            public const string btnSendOrder = "Отправить";
            public const string btnSendOrderNext = "Далее";
            public const string CardOnlineNew = "Новая карта";
            public const string CardOnlineRemoveTitle = "Удаление карты";
            /// <summary>
            /// The \n breaks "save card" onto two lines.
            /// </summary>
            public const string lblSaveCardOnline1 = "Сохранить\nкарту";
            public const string CardOnlineRemoveMessage = "Вы уверены что хотите удалить данные банковской карты?";
            /// <summary>
            /// The quoted "ОТПРАВИТЬ" is the upper-case form of btnSendOrder above, kept as
            /// separate text.
            /// </summary>
            public const string lblAgreementTitle = "Нажимая \"ОТПРАВИТЬ\" вы принимаете";
            public const string btnPrivacyPolicy = "Политика конфиденциальности";
            public const string btnContractOffer = "Договор оферты";
            public const string StartAppWithoutInternet = "";
        }

        /// <summary>
        /// Texts for sending an order and showing the result: progress and success lines, failure
        /// and refund messages, order summary captions, card entry labels, rating prompts and
        /// receipt-like field names.
        /// </summary>
        public static class OrderSendForm
        {
            public const string btnBack = "Обработка";
            public const string lblCaption = "Оплата заказа";
            public const string btnBackComplete = "Заказ отправлен";
            public const string lblDescription = "Подождите, идет обработка заказа…";
            public const string lblDescription1 = "Ваш заказ успешно принят";
            public const string lblDescription2 = "Номер заказа";
            public const string lblSumTitle = "Сумма заказа";
            public const string lblCommTitle = "Комментарий";
            public const string btnMain = "На главную";
            public const string btnGoOrder = "Заказы";
            public const string OrderSendError = "Не удалось отправить заказ. Попробуйте повторить позднее";
            /// <summary>
            /// The two refund messages differ: one tells the user to contact an operator to cancel
            /// the payment, the other says the money will be returned to the card.
            /// </summary>
            public const string OrderSendErrorRefundCall = "Не удалось отправить заказ. Для отмены платежа и возврата денежных средств необходимо связаться с оператором";
            public const string OrderSendErrorRefund = "Не удалось отправить заказ. Денежные средства будут возвращены на карту";
            public const string PayBonusError = "Не удается оплатить заказ бонусами";
            public const string RestIsClosed = "К сожалению заведение уже закрыто. Доставка невозможна";
            /// <summary>
            /// Same sentence as BankHelper.PaymentIsnt, stored separately.
            /// </summary>
            public const string RejectByMCard = "Платеж банковской картой невозможен";
            public const string DeliveryAddressIsntComplete = "Заказ не может быть доставлен по указанному адресу";
            public const string lblTypeDelivery = "Доставка";
            public const string lblTypeSelfService = "С собой";
            public const string lblAddressTitle = "Адрес";
            public const string lblTerminalTitle = "Точка";
            public const string lblSumBonusTitle = "Оплачено бонусами";
            public const string lblSumCardTitle = "Оплачено картой";
            public const string lblSumCashTitle = "К оплате";
            public const string lblPayed = "Заказ оплачен";
            public const string lblOrderIsChanged = "В заказе произошли изменения. Для просмотра изменений пройдите в карточку заказа";
            /// <summary>
            /// {0} takes the amount due, e.g. "1200 ₽" gives "К оплате 1200 ₽".
            /// </summary>
            public const string lblCardTitle = "К оплате {0}";
            public const string lblCardNumber = "Номер карты";
            public const string lblCardMonth = "Месяц";
            public const string lblCardYear = "Год";
            public const string lblCardHolder = "Владелец карты";
            public const string chkCardSave = "Сохранить данные карты";
            public const string btnCardSend = "Оплатить";
            public const string CustomerCardNotFound = "Карта гостя не зарегистрирована";
            public const string lblBasketTitle = "Состав";
            /// <summary>
            /// Rating flow texts: a first prompt with rate, later and decline buttons, then a store
            /// review prompt.
            /// </summary>
            public const string lblFeedbackTitle = "Оценить приложение";
            public const string lblFeedbackDescription = "Оцените наше приложение. Нам важно ваше мнение";
            public const string btnFeedbackOk = "Оценить";
            public const string btnFeedbackNotNow = "Напомнить позже";
            public const string btnFeedbackCancel = "Нет, спасибо";
            public const string lblFeedbackMarketTitle = "Оставить отзыв";
            /// <summary>
            /// {0} takes a store name, e.g. Common.AppStore gives "Благодарим за вашу оценку!
            /// Оставьте отзыв в App Store".
            /// </summary>
            public const string lblFeedbackMarketDescription = "Благодарим за вашу оценку! Оставьте отзыв в {0}";
            public const string btnFeedbackMarketOk = "Оставить отзыв";
            /// <summary>
            /// Caption words laid out like a receipt: order info, delivery date and time, persons,
            /// product name, sum, paid, unconfirmed payment and error description.
            /// </summary>
            public const string OrderInfo = "Информация о заказе";
            public const string OrderDateTimeDelivery = "Дата и время доставки";
            public const string PersonCount = "Количество персон";
            public const string NameProduct = "Название";
            public const string Sum = "Сумма";
            public const string Payed = "Оплачено";
            public const string PayNotConfirmed = "Платеж не подтвержден";
            public const string ErrorDescription = "Описание ошибки";
        }

        /// <summary>
        /// Texts for the name change popup: title, cancel and a failure message.
        /// </summary>
        public static class PopupChangeName
        {
            public const string lblTitle = "Введите имя";
            public const string btnCancel = "Отмена";
            public const string ChangeNameError = "Не удалось изменить имя. Повторите позже";
        }

        /// <summary>
        /// City change popup; PopupRegionChange below has the same layout with "region" in place of
        /// "city".
        /// </summary>
        public static class PopupCityChange
        {
            public const string lblTitle = "Выберите город";
            public const string lblTitleDesc = "При смене города корзина будет очищена. Вы хотите продолжить?";
            public const string btnCancel = "Отмена";
        }

        public static class PopupMenu
        {
            public const string btnEdit = "Изменить";
            public const string btnRemove = "Удалить";
            /// <summary>
            /// Despite the name, the text is "Удалить все" (delete all), not an OK caption.
            /// </summary>
            public const string btnOk = "Удалить все";
        }

        /// <summary>
        /// Logout confirmation popup: title, question, logout and cancel buttons.
        /// </summary>
        public static class PopupProfileLogout
        {
            public const string lblTitle = "Личный кабинет";
            public const string lblMessage = "Вы действительно хотите выйти из личного кабинета?";
            public const string btnLogout = "Выйти";
            public const string btnCancel = "Отмена";
        }

        public static class PopupRegionChange
        {
            public const string lblTitle = "Выберите регион";
            public const string lblTitleDesc = "При смене региона корзина будет очищена. Вы хотите продолжить?";
            public const string btnCancel = "Отмена";
        }

        /// <summary>
        /// Start failure popup: title and retry button.
        /// </summary>
        public static class PopupStartFail
        {
            public const string lblTitle = "Запуск приложения";
            public const string btnRepeat = "Повторить";
        }

        /// <summary>
        /// Agreement popup: title and accept button.
        /// </summary>
        public static class PopupUserAgreement
        {
            public const string lblTitle = "Соглашение";
            public const string btnAccept = "Согласен";
        }

        /// <summary>
        /// Texts for the product card: basket, remove and save buttons, description and nutrition
        /// captions, basket result messages, a fallback group name and an order limit.
        /// </summary>
        public static class ProductForm
        {
            public const string btnToBasket = "В корзину";
            public const string btnRemove = "Удалить";
            public const string btnSave = "Сохранить";
            public const string lblDescriptionCaption = "Описание блюда";
            public const string lblWeight = "Вес";
            public const string lblFoodCaption = "Пищевая ценность";
            /// <summary>
            /// Nutrition captions for protein, fat, carbohydrates and kilocalories, plus "portion"
            /// and "100g" columns.
            /// </summary>
            public const string lblFoodBelkiCaption = "Белки";
            public const string lblFoodJiryCaption = "Жиры";
            public const string lblFoodUglevodyCaption = "Углеводы";
            public const string lblFoodKKalCaption = "кКал";
            public const string lblFood = "Порция";
            /// <summary>
            /// "100г" has no space before the unit, while Common.GrammShortStr is just "г", so the
            /// two are separate texts.
            /// </summary>
            public const string lblFood100 = "100г";
            /// <summary>
            /// {0} takes the item name in the removed, in-basket and added messages, e.g. "Суп"
            /// gives "Суп удален из корзины".
            /// </summary>
            public const string Remove = "{0} удален из корзины";
            public const string ToBasketError = "Не удалось добавить товар в корзину";
            public const string IsSave = "Изменения сохранены";
            public const string IsBasket = "{0} в корзине";
            public const string IsBasketAdd = "{0} добавлен в корзину";
            public const string OtherGroupName = "Прочее";
            /// <summary>
            /// {0} takes the maximum count and "шт" is written into the text, so 5 gives
            /// "Максимальное количество 5 шт"; Common.CountShortStr is not used here.
            /// </summary>
            public const string MaxOrderCountLimit = "Максимальное количество {0} шт";
        }

        /// <summary>
        /// Texts for product list cells and empty states: basket and choose buttons, unavailable
        /// and take-away-only marks, a per-day footer title.
        /// </summary>
        public static class ProductListForm
        {
            public const string btnPrice = "В корзину";
            public const string lblUnavailable = "Нет в наличии";
            public const string btnPriceWithModifierSwitcher = "Выбрать";
            public const string lblIsSelfServiceOnly = "Только с собой";
            public const string lblFooterByCategoryFoodTitle = "За день";
            public const string lblEmptyList = "Список блюд пуст";
            public const string lblEmptyFreeProductList = "Список подарков пуст";
        }

        /// <summary>
        /// Search screen texts: hint, empty result and a prompt to set search conditions.
        /// </summary>
        public static class ProductSearch
        {
            public const string eSearchHint = "Поиск...";
            public const string lblEmptyList = "Список блюд пуст";
            public const string lblSearchDescription = "Определите условия поиска";
        }

        /// <summary>
        /// Texts for the profile form: field captions, buttons, validation messages, load and save
        /// results, and the receipt-code check-in flow.
        /// </summary>
        public static class ProfileForm
        {
            public const string lblBack = "Профиль";
            public const string lblPhone = "Телефон";
            public const string btnLogout = "Выйти";
            public const string lblName = "Имя";
            public const string lblCardNumber = "№ карты";
            /// <summary>
            /// {0} takes the text of the button to press, inserted right after "нажмите".
            /// </summary>
            public const string lblCardNumberDescription = "Если у вас нет карт лояльности, нажмите {0}";
            public const string lblEmail = "Эл. адрес";
            public const string lblSex = "Пол";
            public const string lblBirthday = "День рожд.";
            public const string btnBirthdayChange = "Изменить";
            public const string BirthdayNotDetermined = "Не задан";
            public const string lblPush = "Получать PUSH-уведомления";
            public const string btnSave = "Сохранить";
            public const string btnRefresh = "Обновить";
            public const string btnFind = "Найти";
            public const string eNameIsEmpty = "Введите имя";
            /// <summary>
            /// Despite the name, the text says a user with this card number already exists and asks
            /// whether to create a new one; the next constant asks the same when no user is found.
            /// </summary>
            public const string eCardNumberIsEmpty = "Пользователь с таким № карты уже есть. Создать нового пользователя?";
            public const string CustomerNotFoundByCardNumber = "Пользователь с таким № карты не найден. Создать нового пользователя?";
            public const string eSexIsEmpty = "Укажите пол";
            /// <summary>
            /// Separate messages for a missing e-mail and an invalid one.
            /// </summary>
            public const string eEmailIsEmpty = "Введите email";
            public const string eEmailIsBad = "Неверный email";
            public const string eBirthdayIsEmpty = "Укажите дату рождения";
            public const string LoadFail = "Не удалось загрузить личные данные";
            public const string SaveFail = "Не удалось сохранить личные данные";
            public const string SaveSuccess = "Личные данные сохранены";
            /// <summary>
            /// Check-in flow: a prompt for the receipt code, an open-order button, a wrong-code
            /// message, a result title and default success and failure texts.
            /// </summary>
            public const string lblCheckinOrder = "Введите код с вашего чека";
            public const string btnCheckinOrder = "Открыть заказ";
            public const string ShortCodeFail = "Ваш код неверный";
            public const string CheckinResultTitle = "Заказ";
            public const string CheckinResultDefaultSuccess = "Вы успешно авторизовались в заказе";
            public const string CheckinResultDefaultFail = "Не удалось открыть заказ";
        }

        /// <summary>
        /// Texts for confirming login by SMS code or by a call, including waiting and failure
        /// variants, a default customer name and error messages.
        /// </summary>
        public static class ProfileLoginConfirmForm
        {
            public const string btnBack = "Подтверждение";
            public const string btnNext = "Далее";
            /// <summary>
            /// {0} takes the phone number the SMS went to, e.g. "+79261234567".
            /// </summary>
            public const string lblPhone = "Мы отправили смс на номер {0}";
            /// <summary>
            /// The quoted "ДАЛЕЕ" is the upper-case form of btnNext above.
            /// </summary>
            public const string lblCodeCaption = "Для завершения авторизации, введите код из SMS и нажмите \"ДАЛЕЕ\"";
            /// <summary>
            /// The ten-minute resend wait is written into the text with a \n break and takes no
            /// placeholder.
            /// </summary>
            public const string lblCodeFooter = "Если смс не пришло, запросите пароль повторно.\nЭто можно будет сделать через 10 мин";
            public const string LoadCustomerError = "Не удалось загрузить информацию о пользователе";
            public const string CustomerDefaultName = "Гость";
            public const string btnAuthorizationSms = "По SMS";
            /// <summary>
            /// Each call text takes the number to call in {0}. The last also names "SMS", matching
            /// btnAuthorizationSms, which reads "По SMS".
            /// </summary>
            public const string lblCallCaption = "Для завершения авторизации, необходимо осуществить бесплатный подтверждающий звонок на номер {0}. Нажмите \"ПОЗВОНИТЬ\"";
            public const string lblCallCaptionWait = "Ожидание бесплатного подтверждающего звонка на номер {0}";
            public const string lblCallCaptionFail = "Не удалось завершить авторизацию, попробуйте повторить бесплатный подтверждающий звонок на номер {0}. Нажмите \"ПОЗВОНИТЬ\"";
            public const string lblCallCaptionFailSwitch = "Не удалось завершить авторизацию, попробуйте повторить бесплатный подтверждающий звонок на номер {0} либо получите код по SMS. Нажмите \"ПОЗВОНИТЬ\" или \"SMS\"";
            public const string btnCancel = "Отмена";
            public const string btnCall = "Позвонить";
            public const string IncorrectCode = "Неверный код авторизации";
            public const string AuthorizationUnavalable = "Авторизация на данный момент недоступна";
        }

        /// <summary>
        /// Texts for the login form: buttons, phone and agreement captions, login method choice,
        /// errors and an SMS text.
        /// </summary>
        public static class ProfileLoginForm
        {
            public const string btnBack = "Авторизация";
            public const string btnNext = "Далее";
            public const string btnHaveCode = "У меня уже есть код";
            public const string lblPhoneCaption = "Укажите номер телефона, чтобы воспользоваться бонусами и видеть историю заказов";
            /// <summary>
            /// The quoted "ДАЛЕЕ" here and in lblAgreementCaption is the upper-case form of
            /// btnNext.
            /// </summary>
            public const string lblPhoneCaptionSwitch = "Для авторизации в личном кабинете выберите подходящий вариант, введите ваш номер телефона и нажмите \"ДАЛЕЕ\"";
            public const string lblAgreementCaption = "Нажимая на кнопку \"ДАЛЕЕ\" вы принимаете";
            public const string lblAgreement = "Ограничение ответственности и условия представления услуги";
            public const string PhoneIsBad = "Неверный формат телефонного номера";
            public const string btnAuthorizationCall = "По звонку";
            public const string btnAuthorizationSms = "По SMS";
            public const string ServiceUnavailable = "Сервис временно недоступен";
            /// <summary>
            /// {0} takes the wait in minutes, e.g. 10 gives "Превышено количество запросов.
            /// Попробуйте повторить через 10 минут".
            /// </summary>
            public const string LimitBlock = "Превышено количество запросов. Попробуйте повторить через {0} минут";
            /// <summary>
            /// {0} takes the code itself, e.g. "1234" gives "SMS-код авторизации 1234".
            /// </summary>
            public const string SmsCode = "SMS-код авторизации {0}";
        }

        /// <summary>
        /// Texts for the reviews list and review form: titles, empty state, product rating caption,
        /// outcome and validation messages, rating and text captions.
        /// </summary>
        public static class ReviewForm
        {
            public const string btnMenu = "Отзывы";
            public const string lblEmptyList = "Список отзывов пуст";
            public const string btnNew = "Оставить отзыв";
            public const string lblReviewProduct = "Оценить блюдо";
            public const string Complete = "Ваш отзыв принят. Спасибо";
            public const string Error = "Не удалось отправить отзыв. Попробуйте повторить позднее";
            public const string TextIsNull = "Необходимо ввести текст отзыва";
            public const string lblRate = "Оценка";
            public const string lblTextCaption = "Текст отзыва";
            public const string eTextHint = "Текст...";
            public const string btnOk = "Отправить";
        }

        /// <summary>
        /// Side menu texts: login prompt, bonus caption, one caption per menu entry and the city
        /// change hint.
        /// </summary>
        public static class SlidingMenu
        {
            /// <summary>
            /// The quoted "ВОЙТИ" is the upper-case form of btnLogin at the end of this group.
            /// </summary>
            public const string lblNoProfile = "Для доступа к профилю и бонусам необходима авторизация. Нажмите кнопку \"ВОЙТИ\".";
            public const string lblBonusCaption = "Бонусы";
            public const string btnGroupList = "Меню";
            public const string btnAction = "Акции";
            public const string btnBasket = "Корзина";
            public const string btnHistory = "Мои заказы";
            public const string btnReview = "Отзывы";
            public const string btnNews = "Новости";
            public const string btnAbout = "О компании";
            public const string lblCityTitle = "Нажмите для смены города";
            public const string btnMessage = "Уведомления";
            public const string btnBarCode = "Бонусная карта";
            public const string btnFreeProduct = "Мои подарки";
            public const string btnFeedbackUrl = "Оставить отзыв";
            public const string btnLogin = "Войти";
        }

        /// <summary>
        /// Start screen texts: version, license note, loading caption, update dialog, city and
        /// region errors, connection and server errors, a download prompt and per-data loading
        /// errors.
        /// </summary>
        public static class StartForm
        {
            public const string lblVersion = "Версия {0}";
            public const string lblLicense = "Не для коммерческого использования. Демонстрационная версия";
            public const string lblDescription = "Загрузка меню";
            public const string UpdateDialogTitle = "Обновить";
            public const string UpdateNotNow = "Не сейчас";
            public const string UpdateTitle = "Обновление";
            public const string UpdateDialogError = "Не удается обновить приложение. Попробуйте удалить приложение и установить его заново";
            /// <summary>
            /// Same text as ConfigExternal.UpdateNotification, including the \n break, kept
            /// separately.
            /// </summary>
            public const string UpdateNotification = "Ваша версия устарела,\nтребуется обновление приложения";
            public const string CityDialogError = "Город не выбран";
            public const string RegionDialogError = "Регион не выбран";
            public const string NoConnection = "Отсутствует доступ к интернету";
            public const string ServerNotAvailable = "Сервер недоступен. Попробуйте повторить позднее";
            public const string SettingsError = "Ошибка настройки приложения. Проверьте подключение к интернету";
            /// <summary>
            /// The quoted "OK" matches Common.btnOk, and "~10Mb" is fixed text as in
            /// LoylityForm.downloadMessage.
            /// </summary>
            public const string DownloadNotification = "Приложению необходимо загрузить актуальную информацию о нас (~10Mb). Нажмите \"OK\" для продолжения";
            /// <summary>
            /// Loading errors for menu, organization, cities, regions and points of sale, each
            /// ending with the same advice to check the internet connection.
            /// </summary>
            public const string LoadMenuError = "Ошибка обновления меню. Проверьте подключение к интернету";
            public const string LoadOrgError = "Ошибка обновления данных организации. Проверьте подключение к интернету";
            public const string LoadCityError = "Ошибка обновления городов. Проверьте подключение к интернету";
            public const string LoadRegionError = "Ошибка обновления регионов. Проверьте подключение к интернету";
            public const string LoadTerminalError = "Ошибка обновления точек продаж. Проверьте подключение к интернету";
            public const string CustomerIsNotFound = "Пользователь не найден";
        }

        /// <summary>
        /// Street list texts: refresh, empty state and search hint.
        /// </summary>
        public static class StreetListForm
        {
            public const string btnRefresh = "Обновить";
            public const string lblEmptyList = "Список улиц пуст";
            public const string eSearchHint = "Поиск...";
        }

        /// <summary>
        /// Tab captions; the names do not always match the words, e.g. Loyality reads "Домой"
        /// (home) and About reads "Контакты" (contacts).
        /// </summary>
        public static class TabHostForm
        {
            public const string Loyality = "Домой";
            public const string Menu = "Меню";
            public const string Profile = "Профиль";
            public const string Search = "Поиск";
            public const string Basket = "Корзина";
            public const string About = "Контакты";
        }

        /// <summary>
        /// Texts for the pickup point list: back caption, details, opening state words, location
        /// hint, reasons a point is unavailable, a geocoding error and confirmation questions.
        /// </summary>
        public static class TerminalListForm
        {
            public const string btnBack = "Где забрать";
            /// <summary>
            /// Uses the single ellipsis character, while AboutForm.Detail uses three full stops.
            /// </summary>
            public const string btnDepartmentInfo = "Подробнее…";
            public const string Closed = "Закрыто";
            public const string AllDay = "Круглосуточно";
            public const string DeliveryTime = "Время доставки/самовывоза";
            public const string lblemptyList = "Список точек пуст";
            public const string lblLocationSettings = "Для отображения доступности точек, необходимо включить определение местоположения";
            public const string btnLocationSettings = "Включить";
            public const string NotAvailableTitle = "Недоступно!";
            /// <summary>
            /// Unavailability reasons all start with the same apology line followed by \n.
            /// </summary>
            public const string NotAvailableOrderType = "Приносим свои извинения!\nКафе недоступно для выбранного типа заказа.";
            /// <summary>
            /// {0} takes the list of unavailable items as one string, e.g. "соус, сыр".
            /// </summary>
            public const string NotAvailableProduct = "Приносим свои извинения!\nНекоторые позиции (добавки) недоступны в данном кафе: {0}";
            /// <summary>
            /// {0} takes the distance with its unit already attached, e.g. "5 км".
            /// </summary>
            public const string NotAvailableDistance = "Приносим свои извинения!\nЗаказ можно сделать в ближайшем кафе, не более {0} от Вашего местоположения.";
            public const string NotAvailableWorkBreak = "Приносим свои извинения!\nКафе закрыто на технический перерыв.";
            public const string NotAvailableUndefined = "Закрыто сейчаc";
            public const string GeoCodingError = "Доставка по данному адресу не осуществляется";
            public const string WorkBreak = "Технический перерыв";
            /// <summary>
            /// {0} takes the point name; the booking variant below asks the same about reserving a
            /// table there.
            /// </summary>
            public const string ConfirmTerminal = "Вы хотите забрать заказ на точке {0}?";
            public const string ConfirmTerminalBook = "Вы хотите забронировать стол на точке {0}?";
            public const string btnSelect = "Выбрать";
        }
    }
}
