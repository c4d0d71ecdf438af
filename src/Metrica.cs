/*
 * Sends the app's analytics events to up to three tracking modules, YandexAppMetrica, FacebookSdk
 * and AppsFlyer, and each module is switched on by whether its key passes UtilShared.IsNotNull.
 * Init connects each configured module with the platform context and reports the outcome through
 * ApiDeliveryWorker.SendError. Each Event method fills a fresh string dictionary through
 * UtilShared.AddParameter and hands it, with a fixed event name, to CallEvent. CallEvent stamps
 * the time and forwards that same dictionary to every configured module. CallEvent picks modules
 * from the keys alone, not from whether Init succeeded, and both methods do nothing when
 * AppConfig.External is null.
 */
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    /// <summary>
    /// The class holds no fields, so every call re-reads the configuration from AppConfig.
    /// </summary>
    public static class Metrica
    {
        /// <summary>
        /// Инициализация аналитических модулей
        /// </summary>
        /// <param name="context">Контекст приложения UIApplication или Android.Content.Context</param>
        public static void Init(object context)
        {
            // A null external config stops all three modules, including FacebookSdk, even though
            // its id is read from AppConfig rather than from this config.
            ConfigExternal config = AppConfig.External;
            if (config == null)
                return;

            // Подключение YandexAppMetrica
            if (UtilShared.IsNotNull(config.YandexAppMetricaApiKey))
            {
                // A failed Init is only reported, and the module's key stays set, so CallEvent
                // still sends that module events later; any of those that fail are then reported
                // one by one. Successful connections go through the same SendError call, but only
                // when LoggingFullEnable is on.
                if (!YandexAppMetrica.Init(context, config.YandexAppMetricaApiKey))
                    ApiDeliveryWorker.SendError("Не удалось подключить модуль Yandex.AppMetrica", new[] { config.YandexAppMetricaApiKey });
                else if (config.LoggingFullEnable)
                    ApiDeliveryWorker.SendError("Модуль Yandex.AppMetrica успешно подключен", new[] { config.YandexAppMetricaApiKey });
            }
            // Подключение FacebookSdk
            if (UtilShared.IsNotNull(AppConfig.FacebookAppId))
            {
                // Same pattern as above, but the id comes from AppConfig.FacebookAppId, so it can
                // be set apart from the keys in the external config.
                if (!FacebookSdk.Init(context, AppConfig.FacebookAppId))
                    ApiDeliveryWorker.SendError("Не удалось подключить модуль FacebookSdk", new[] { AppConfig.FacebookAppId });
                else if (config.LoggingFullEnable)
                    ApiDeliveryWorker.SendError("Модуль FacebookSdk успешно подключен", new[] { AppConfig.FacebookAppId });
            }
            // Подключение AppsFlyer
            if (UtilShared.IsNotNull(config.AppsFlyerDevKey))
            {
                // Same pattern for AppsFlyer with its dev key; the three blocks are independent,
                // so one failing does not skip the others.
                if (!AppsFlyer.Init(context, config.AppsFlyerDevKey))
                    ApiDeliveryWorker.SendError("Не удалось подключить модуль AppsFlyer", new[] { config.AppsFlyerDevKey });
                else if (config.LoggingFullEnable)
                    ApiDeliveryWorker.SendError("Модуль AppsFlyer успешно подключен", new[] { config.AppsFlyerDevKey });
            }
        }

        /// <summary>
        /// Событие - Инициализация приложения
        /// </summary>
        public static void EventInitApp()
        {
            // No parameters are passed, so CallEvent builds a dictionary whose only entry is the
            // dateTime stamp.
            CallEvent("dmEventInitApp");
        }

        /// <summary>
        /// Событие - Запуск приложения
        /// </summary>
        public static void EventStartApp()
        {
            CallEvent("dmEventStartApp");
        }

        /// <summary>
        /// Событие - Вход в учетную запись
        /// </summary>
        public static void EventLoginUser(string phoneNumber)
        {
            // Each event builds its own dictionary, so parameters from one call never reach
            // another; CallEvent then adds dateTime to this same instance.
            Dictionary<string, string> param = new Dictionary<string, string>();
            UtilShared.AddParameter(param, "phoneNumber", phoneNumber);
            CallEvent("dmEventLoginUser", param);
        }

        /// <summary>
        /// Событие - Нажати на группу товаров в списке групп
        /// </summary>
        /// <param name="phoneNumber">Телефон пользователя</param>
        public static void EventGroupSelect(string phoneNumber, string groupName, string groupCode)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            UtilShared.AddParameter(param, "phoneNumber", phoneNumber);
            UtilShared.AddParameter(param, "groupName", groupName);
            UtilShared.AddParameter(param, "groupCode", groupCode);
            CallEvent("dmEventGroupSelect", param);
        }

        /// <summary>
        /// Событие - Нажати на группу товаров на первом экране
        /// </summary>
        /// <param name="phoneNumber">Телефон пользователя</param>
        public static void EventActionSelect(string phoneNumber, string actionName)
        {
            // Only the phone number and the action name are sent; unlike EventGroupSelect there is
            // no code entry.
            Dictionary<string, string> param = new Dictionary<string, string>();
            UtilShared.AddParameter(param, "phoneNumber", phoneNumber);
            UtilShared.AddParameter(param, "actionName", actionName);
            CallEvent("dmEventActionSelect", param);
        }

        /// <summary>
        /// Событие - Нажатии на товар в списке товаров
        /// </summary>
        /// <param name="phoneNumber">Телефон пользователя</param>
        /// <param name="productName">Наименование товара</param>
        /// <param name="productCode">Код товара</param>
        public static void EventProductSelect(string phoneNumber, string productName, string productCode)
        {
            // Same shape as EventGroupSelect, with the product's name and code in place of the
            // group's.
            Dictionary<string, string> param = new Dictionary<string, string>();
            UtilShared.AddParameter(param, "phoneNumber", phoneNumber);
            UtilShared.AddParameter(param, "productName", productName);
            UtilShared.AddParameter(param, "productCode", productCode);
            CallEvent("dmEventProductSelect", param);
        }

        /// <summary>
        /// Событие - Добавление товара в корзину
        /// </summary>
        /// <param name="phoneNumber">Телефон пользователя</param>
        /// <param name="productName">Наименование товара</param>
        /// <param name="productPrice">Цена товара</param>
        public static void EventAddBasket(string phoneNumber, string productName, decimal productPrice)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            UtilShared.AddParameter(param, "phoneNumber", phoneNumber);
            UtilShared.AddParameter(param, "productName", productName);
            // The price is turned into text with ToCurrencyShortStr(productPrice, true) before it
            // is added. EventCheckoutOrder and the order events instead pass their decimal sums to
            // AddParameter as they are, so the two routes may format amounts differently.
            UtilShared.AddParameter(param, "productPrice", UtilShared.ToCurrencyShortStr(productPrice, true));
            CallEvent("dmEventAddBasket", param);
        }

        /// <summary>
        /// Событие - Переход к оформлению заказа
        /// </summary>
        /// <param name="phoneNumber">Телефон пользователя</param>
        /// <param name="orderFullSum">Сумма заказа</param>
        public static void EventCheckoutOrder(string phoneNumber, decimal orderFullSum)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            UtilShared.AddParameter(param, "phoneNumber", phoneNumber);
            // The sum goes in as a decimal, and its conversion to the dictionary's string value is
            // left to AddParameter.
            UtilShared.AddParameter(param, "orderFullSum", orderFullSum);
            CallEvent("dmEventCheckoutOrder", param);
        }

        /// <summary>
        /// Событие - Попытка отправки заказа
        /// </summary>
        /// <param name="phoneNumber">Телефон пользователя</param>
        /// <param name="orderNumber">Номер заказа</param>
        /// <param name="orderFullSum">Полная стоимость заказа</param>
        /// <param name="orderDiscountSum">Стоимость заказа со скидкой</param>
        /// <param name="orderBonusSum">Стоимость заказа с бонусной скидкой</param>
        /// <param name="isSelfService">Есть ли доставка (Самовывоз)</param>
        /// <param name="paymentTypeCode">Тип платежа заказа</param>
        /// <param name="isBonus">Оплата бонусными баллами</param>
        public static void EventSendOrderPrepare(string phoneNumber, string orderNumber, decimal orderFullSum, decimal orderDiscountSum, decimal orderBonusSum, bool isSelfService, string paymentTypeCode, bool isBonus)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            UtilShared.AddParameter(param, "phoneNumber", phoneNumber);
            UtilShared.AddParameter(param, "orderNumber", orderNumber);
            // The full, discount and bonus sums are three separate entries, so each keeps its own
            // key in the event.
            UtilShared.AddParameter(param, "orderFullSum", orderFullSum);
            UtilShared.AddParameter(param, "orderDiscountSum", orderDiscountSum);
            UtilShared.AddParameter(param, "orderBonusSum", orderBonusSum);
            // The two booleans are passed as bool and converted by AddParameter, like the decimal
            // sums.
            UtilShared.AddParameter(param, "isSelfService", isSelfService);
            UtilShared.AddParameter(param, "paymentTypeCode", paymentTypeCode);
            UtilShared.AddParameter(param, "isBonus", isBonus);
            CallEvent("dmEventSendOrderPrepare", param);
        }

        /// <summary>
        /// Событие - Успешная отправка заказа
        /// </summary>
        /// <param name="phoneNumber">Телефон пользователя</param>
        /// <param name="orderNumber">Номер заказа</param>
        /// <param name="orderFullSum">Полная стоимость заказа</param>
        /// <param name="orderDiscountSum">Стоимость заказа со скидкой</param>
        /// <param name="orderBonusSum">Стоимость заказа с бонусной скидкой</param>
        /// <param name="isSelfService">Есть ли доставка (Самовывоз)</param>
        /// <param name="paymentTypeCode">Тип платежа заказа</param>
        /// <param name="isBonus">Оплата бонусными баллами</param>
        public static void EventSendOrder(string phoneNumber, string orderNumber, decimal orderFullSum, decimal orderDiscountSum, decimal orderBonusSum, bool isSelfService, string paymentTypeCode, bool isBonus)
        {
            // Builds exactly the same eight entries as EventSendOrderPrepare; the two events
            // differ only in the name given to CallEvent.
            Dictionary<string, string> param = new Dictionary<string, string>();
            UtilShared.AddParameter(param, "phoneNumber", phoneNumber);
            UtilShared.AddParameter(param, "orderNumber", orderNumber);
            UtilShared.AddParameter(param, "orderFullSum", orderFullSum);
            UtilShared.AddParameter(param, "orderDiscountSum", orderDiscountSum);
            UtilShared.AddParameter(param, "orderBonusSum", orderBonusSum);
            UtilShared.AddParameter(param, "isSelfService", isSelfService);
            UtilShared.AddParameter(param, "paymentTypeCode", paymentTypeCode);
            UtilShared.AddParameter(param, "isBonus", isBonus);
            CallEvent("dmEventSendOrder", param);
        }

        /// <summary>
        /// Генерация события
        /// </summary>
        /// <param name="eventName" >Имя события</param>
        /// <param name="param">Параметры события</param>
        private static void CallEvent(string eventName, Dictionary<string, string> param = null)
        {
            // Re-read on every event; a null config drops the event without any report.
            ConfigExternal config = AppConfig.External;
            if (config == null)
                return;
            // Модули
            bool isYandex = UtilShared.IsNotNull(config.YandexAppMetricaApiKey);
            bool isFacebook = UtilShared.IsNotNull(AppConfig.FacebookAppId);
            bool isAppsFlyer = UtilShared.IsNotNull(config.AppsFlyerDevKey);
            // With no module configured the method returns before touching the dictionary, so no
            // dateTime is added.
            if (!isYandex && !isFacebook && !isAppsFlyer)
                return;

            // Events without parameters pass null, which is replaced here so the timestamp can
            // still be added.
            if (param == null)
                param = new Dictionary<string, string>();
            // This writes into the caller's dictionary; the value is local time as day.month.year
            // hour:minute:second on a 24-hour clock.
            UtilShared.AddParameter(param, "dateTime", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
            // The flattened log is built only when full logging is on; otherwise an empty string
            // goes along with any failure report.
            string log = string.Empty;
            if (config.LoggingFullEnable)
                foreach (KeyValuePair<string, string> item in param)
                {
                    // The separator is written before every entry except the first, so entries a=1
                    // and b=2 give a:1, b:2.
                    if (UtilShared.IsNotNull(log))
                        log += ", ";
                    log += $"{item.Key}:{item.Value}";
                }
            // Yandex
            if (isYandex)
            {
                // The same dictionary, now holding dateTime, goes to each module in turn. A
                // failure from one module is reported and the next module still gets the event;
                // each report carries the module key and the log string.
                if (!YandexAppMetrica.NewEvent(eventName, param))
                    ApiDeliveryWorker.SendError($"Не удалось сгенерировать событие '{eventName}' YandexAppMetrica", new[] { AppConfig.External.YandexAppMetricaApiKey, log });
                else if (config.LoggingFullEnable)
                    ApiDeliveryWorker.SendError($"Событие YandexAppMetrica '{eventName}'", new[] { AppConfig.External.YandexAppMetricaApiKey, log });
            }
            // FacebookSdk
            if (isFacebook)
            {
                if (!FacebookSdk.NewEvent(eventName, param))
                    ApiDeliveryWorker.SendError($"Не удалось сгенерировать событие '{eventName}' FacebookSdk", new[] { AppConfig.FacebookAppId, log });
                else if (config.LoggingFullEnable)
                    ApiDeliveryWorker.SendError($"Событие FacebookSdk '{eventName}'", new[] { AppConfig.FacebookAppId, log });
            }
            // AppsFlyer
            if (isAppsFlyer)
            {
                if (!AppsFlyer.NewEvent(eventName, param))
                    ApiDeliveryWorker.SendError($"Не удалось сгенерировать событие '{eventName}' AppsFlyer", new[] { AppConfig.External.AppsFlyerDevKey, log });
                else if (config.LoggingFullEnable)
                    ApiDeliveryWorker.SendError($"Событие AppsFlyer '{eventName}'", new[] { AppConfig.External.AppsFlyerDevKey, log });
            }
        }
    }
}
