/*
 * Acts as the Android application object: it keeps a static handle to the running instance, hosts
 * app-wide events that screens subscribe to, and runs the long workflows that raise them. Order
 * refresh, for one order or for the whole history, fetches server order info, detects changes,
 * merges them while keeping the previous courier location, and writes the history list back
 * through DatabaseHelper. Archive download merges server orders into the history and can add their
 * addresses to the saved address list. Loyalty calculation builds an order request from the basket
 * and settings, calls the bonus and order-check APIs, and cancels any earlier run still in flight.
 * Status fields act as reentrancy guards and tell subscribers what is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Android.App;
using Android.Runtime;
using Android.Util;
using Java.Net;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// Registers this class as the Android application for the package and marks it as not
    /// debuggable in the generated manifest.
    /// </summary>
    [Application(Debuggable = false)]
    public class AppDelegate : Application
    {
        #region Свойства

        /// <summary>
        /// Static access to the running application, filled by the constructor; it is null until
        /// Android creates the application object.
        /// </summary>
        public static AppDelegate Sender
        {
            get { return AppDelegate.sender; }
        }
        private static AppDelegate sender = null;

        /// <summary>
        /// Xamarin.Android needs this JNI-handle constructor for a subclass of a Java type. It
        /// stores the instance before OnCreate runs, so Sender is already usable during OnCreate.
        /// </summary>
        public AppDelegate(IntPtr javaReference, JniHandleOwnership transfer)
          : base(javaReference, transfer)
        {
            AppDelegate.sender = this;
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // ServicePointManager is process-wide, so this handler applies to every HTTPS request
            // made through that stack. It accepts a server certificate only when there are no SSL
            // policy errors. An untrusted chain, a name mismatch or a missing certificate makes
            // the connection fail.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
        }

        #region Access

        public string AccessToken;
        public int AccessTokenVersion;
        public DateTime AccessTokenExpired;
        public List<DateTime> ActivationList;

        #endregion

        #endregion

        #region Общие события

        public delegate void EventUpdateImage(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName);
        /// <summary>
        /// Every Raise method in this class works the same way. It invokes its event only when a
        /// handler is attached, and handlers run synchronously on the caller's thread, so an
        /// exception in a handler reaches the code that raised the event.
        /// </summary>
        public event EventUpdateImage OnUpdateImage;

        /// <summary>
        /// Основное событие изменяет изображение
        /// </summary>
        public void RaiseEventUpdateImage(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            // Событие: изменяет изображения
            if (OnUpdateImage != null) OnUpdateImage(kind, id, fileName);
        }

        // --

        public delegate void EventChangeAuth();
        public event EventChangeAuth OnChangeAuth;

        /// <summary>
        /// Основное событие изменения аутентификации (Изменения вида управления сбросом)
        /// </summary>
        public void RaiseEventChangeAuth()
        {
            // событие: разрешен/запрещен вход
            if (OnChangeAuth != null) OnChangeAuth();
        }

        // --

        public delegate void EventChangeProfile();
        public event EventChangeProfile OnChangeProfile;

        /// <summary>
        /// Основное событие изменения профиля
        /// </summary>
        public void RaiseEventChangeProfile()
        {
            // событие: произошли изменения (вход/выход/смена профиля)
            if (OnChangeProfile != null) OnChangeProfile();
        }

        // --

        public delegate void EventChangeBasket(Type owner = null);
        /// <summary>
        /// RaiseEventChangeBasket first starts CalculateOrderLoyality and then raises this event.
        /// When online, CalculateOrderLoyality sets the Processing status and raises
        /// OnChangeOrderLoyality before its first await, so loyalty subscribers are notified before
        /// basket subscribers. The owner Type from the caller is passed through unchanged and is
        /// null by default.
        /// </summary>
        public event EventChangeBasket OnChangeBasket;

        /// <summary>
        /// Основное событие изменения корзины
        /// </summary>
        public void RaiseEventChangeBasket(List<Basket> basketList = null, Type owner = null)
        {
            // Событие: расчет расходов по заказу
            CalculateOrderLoyality(RequestSourceEnum.Basket, basketList);
            // Событие: произошли изменения в корзине
            if (OnChangeBasket != null) OnChangeBasket(owner);
        }

        // --

        public delegate void EventChangeOrder(History history, AppProcessStatusType status);
        /// <summary>
        /// Raised with Processing before an order is fetched and with Success once handling ends,
        /// whether or not the order changed.
        /// </summary>
        public event EventChangeOrder OnChangeOrder;

        /// <summary>
        /// The last order status and id reported through RaiseEventChangeOrder. The public
        /// properties below expose them, so a screen created later can read the current state
        /// without having received the event.
        /// </summary>
        private AppProcessStatusType changeOrderStatus;
        private Guid changeOrderId;


        /// <summary>
        /// Основное событие изменения заказа
        /// </summary>
        public void RaiseEventChangeOrder(History history, AppProcessStatusType status)
        {
            // The fields are set before handlers run, so a handler that reads ChangeOrderId or
            // ChangeOrderStatus already sees the new values.
            changeOrderId = history.LocalId;
            changeOrderStatus = status;

            if (OnChangeOrder != null) OnChangeOrder(history, status);
        }

        /// <summary>
        /// Статус загрузки заказа
        /// </summary>
        public AppProcessStatusType ChangeOrderStatus
        {
            get { return changeOrderStatus; }
            set { changeOrderStatus = value; }
        }

        /// <summary>
        /// Id загружаемого заказа
        /// </summary>
        public Guid ChangeOrderId
        {
            get { return changeOrderId; }
            set { changeOrderId = value; }
        }

        // --
		
		public delegate void EventAppInitStart();
        /// <summary>
        /// Only the public RaiseEventAppInitStart and RaiseEventAppInitFinish can fire these two
        /// events, because C# allows an event to be invoked only from inside its declaring class.
        /// </summary>
        public event EventAppInitStart OnAppInitStart; // событие: начало загрузка метаданных

        /// <summary>
        /// Основное событие начала загрузка метаданных
        /// </summary>
        public void RaiseEventAppInitStart()
        {
            // событие: начало загрузка метаданных
            if (OnAppInitStart != null) OnAppInitStart();
        }

        // --

        public delegate void EventAppInitFinish();
        public event EventAppInitFinish OnAppInitFinish; // событие: завершение загрузка метаданных

        /// <summary>
        /// Основное событие завершения загрузка метаданных
        /// </summary>
        public void RaiseEventAppInitFinish()
        {
            // событие: завершении загрузка метаданных
            if (OnAppInitFinish != null) OnAppInitFinish();
        }

        // --

        public delegate void EventChangeOrderType();
        public event EventChangeOrderType OnChangeOrderType;


        /// <summary>
        /// Основное событие изменяет тип заказа
        /// </summary>
        public void RaiseEventChangeOrderType()
        {
            // Событие: изменяет тип заказа
            if (OnChangeOrderType != null) OnChangeOrderType();
        }

        // --

        public delegate void EventRegionChanged();
        /// <summary>
        /// Takes no arguments; subscribers read the new region from wherever it is stored.
        /// </summary>
        public event EventRegionChanged OnRegionChanged; // событие: город изменился

        /// <summary>
        /// Основное событие город изменился
        /// </summary>
        public void RaiseEventRegionChanged()
        {
            // событие: город изменился
            if (OnRegionChanged != null) OnRegionChanged();
        }

        // --
		
		public delegate void EventChangeDepartment(Guid departmentId);
        /// <summary>
        /// Passes the selected department id through to subscribers as it was given.
        /// </summary>
        public event EventChangeDepartment OnChangeDepartment;

        /// <summary>
        /// Основное событие изменяет департамент
        /// </summary>
        public void RaiseEventChangeDepartment(Guid departmentId)
        {
            // Событие: изменяет департамент
            if (OnChangeDepartment != null) OnChangeDepartment(departmentId);
        }

        // --

        #region Методы

        /// <summary>
        /// обновление статуса заказа
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateOrderInfoAsync(History history, bool isShowNotification = true)
        {
            // A null history returns false before the try, so no order events are raised at all.
            if (history == null)
                return false;

            // Declared outside the try because the finally block reads it to decide whether to
            // show the success toast.
            bool isChange = false;

            // Every exit after this point runs the finally block, including the early returns and
            // exceptions. The order therefore always gets a Success event, even when it was
            // skipped without a Processing event.
            try
            {
                #region Проверки

                // Stores the server order id in changeOrderId. RaiseEventChangeOrder below
                // replaces it with history.LocalId.
                changeOrderId = history.OrderId.Value;
                // Orders without a server id, or with status Closed, Canceled or None, are not
                // refreshed. The method returns false and the finally block still raises Success.
                if (history.OrderId == Guid.Empty || history.StatusCode == OrderStatusCode.Closed || history.StatusCode == OrderStatusCode.Canceled || history.StatusCode == OrderStatusCode.None)
                    return false;

                #endregion

                #region Обновление

                // Raised before the network call, so subscribers see the order as loading for as
                // long as the request takes.
                RaiseEventChangeOrder(history, AppProcessStatusType.Processing);

                OrderInfo info = await ApiDeliveryWorker.GetOrderInfoAsync(history.OrderId.Value, history.IsChildOrder);

                // A null info means nothing usable came back. If notifications are on, a toast
                // shows the failure, with the order number appended when there is one. The method
                // then returns false.
                if (info == null)
                {
                    if (isShowNotification)
                        Util.ToastShow("Не удалось обновить статус заказа" + (string.IsNullOrEmpty(history.Number) ? "" : string.Format(" {0} {1}", "№", history.Number)), 0, this);
                    return false;
                }

                // The order counts as changed when any of these differ: the server status mapped
                // through History.GetLocalStatus, the number, the sum or the discount. Items and
                // payments are compared by their JSON text, so a different field value or a
                // different item order also counts. Courier data counts as changed when the server
                // adds courier info or its Location differs from the stored one.
                if (History.GetLocalStatus(info.Status) != history.Status || info.Number != history.Number || info.Sum != history.Sum || info.Discount != history.Discount
                    || JsonConvert.SerializeObject(info.Items) != JsonConvert.SerializeObject(history.OrderItemList)
                    || JsonConvert.SerializeObject(info.Payments) != JsonConvert.SerializeObject(history.PaymentItemList)
                    || (info.CourierInfo != null && history.OrderInfo.CourierInfo == null) || (info.CourierInfo != null && history.OrderInfo.CourierInfo != null && info.CourierInfo.Location != history.OrderInfo.CourierInfo.Location))
                {
                    #region Сохранить текущие данные

                    // Copies the current courier location field by field before
                    // UpdateSavedProperties runs, because that call may replace or clear the
                    // stored courier info.
                    LocationInfo locationInfoCurrent = null;
                    if (history.OrderInfo.CourierInfo != null && history.OrderInfo.CourierInfo.Location != null)
                    {
                        locationInfoCurrent = new LocationInfo
                        {
                            Latitude = history.OrderInfo.CourierInfo.Location.Latitude,
                            Longitude = history.OrderInfo.CourierInfo.Location.Longitude,
                            Accuracy = history.OrderInfo.CourierInfo.Location.Accuracy,
                            Date = history.OrderInfo.CourierInfo.Location.Date
                        };
                    }

                    #endregion

                    history.UpdateSavedProperties(info);

                    #region Перенос данных

                    // After the merge, the old location is restored when courier info or Location
                    // is missing, or when the new Location sits at (0,0). Only a null Location is
                    // replaced, however. A Location at (0,0) passes this test but is kept because
                    // of the check further down.
                    if (locationInfoCurrent != null)
                    {
                        if (history.OrderInfo.CourierInfo == null || history.OrderInfo.CourierInfo.Location == null
                            || (history.OrderInfo.CourierInfo.Location.Latitude.Equals(0) && history.OrderInfo.CourierInfo.Location.Longitude.Equals(0)))
                        {
                            // перенос данных
                            if (history.OrderInfo.CourierInfo == null)
                                history.OrderInfo.CourierInfo = new OrderCourierInfo();
                            if (history.OrderInfo.CourierInfo.Location == null)
                                history.OrderInfo.CourierInfo.Location = locationInfoCurrent;
                        }
                    }

                    #endregion


                    #region Сохранить

                    // Reloads the stored list and updates the entry with the same LocalId from
                    // this history's OrderInfo, then saves the whole list. If no entry matches,
                    // the list is saved unchanged.
                    var historyList = DatabaseHelper.GetHistoryList();

                    int index = historyList.FindIndex(x => x.LocalId == history.LocalId);
                    if (index >= 0)
                    {
                        historyList[index].UpdateSavedProperties(history.OrderInfo);
                    }

                    DatabaseHelper.SaveHistoryList(historyList);

                    #endregion

                    // Set only after a detected change has been merged and saved; this decides
                    // both the return value and the toast.
                    isChange = true;
                }

                #endregion

                return isChange;
            }
            finally
            {
                // The success toast appears only for a real change and includes the order number
                // when there is one.
                if (isShowNotification && isChange)
                    Util.ToastShow(string.Format("Статус заказа {0} обновлен".Replace("  ", " "), (string.IsNullOrEmpty(history.Number) ? "" : string.Format(" {0} {1}", "№", history.Number))), 0, this);

                // Always the last event for this order, even after an exception.
                RaiseEventChangeOrder(history, AppProcessStatusType.Success);

            }

        }

        #endregion

        // --

        public delegate void EventHistoryUpdatingStart();
        public event EventHistoryUpdatingStart OnHistoryUpdatingStart;

        public delegate void EventHistoryUpdatingComplete();
        public event EventHistoryUpdatingComplete OnHistoryUpdatingComplete;


        /// <summary>
        /// Guard for UpdateAllOrderAsync: it is Processing while a run is active and Success after
        /// the run ends. Only the Raise methods and the public setter change it.
        /// </summary>
        private AppProcessStatusType changeHistoryUpdatingStatus;

        /// <summary>
        /// Основное событие начала обновления истории
        /// </summary>
        private void RaiseEventHistoryUpdatingStart()
        {
            // Set before handlers run, so a handler that reads ChangeHistoryUpdatingStatus sees
            // Processing.
            changeHistoryUpdatingStatus = AppProcessStatusType.Processing;            
            // событие: начало обновления истории
            if (OnHistoryUpdatingStart != null) OnHistoryUpdatingStart();
        }

        /// <summary>
        /// Основное событие завершения обновления истории
        /// </summary>
        private void RaiseEventHistoryUpdatingComplete(Type owner = null)
        {
            // The owner argument is not passed on; subscribers get the event without arguments.
            changeHistoryUpdatingStatus = AppProcessStatusType.Success;
            // событие: завершения обновления истории (событие запускается после завершения обновления истории)
            if (OnHistoryUpdatingComplete != null) OnHistoryUpdatingComplete();
        }

        /// <summary>
        /// В процессе обновелния истории заказов
        /// </summary>
        public AppProcessStatusType ChangeHistoryUpdatingStatus
        {
            get { return changeHistoryUpdatingStatus; }
            set { changeHistoryUpdatingStatus = value; }
        }

        #region Методы

        /// <summary>
        /// Обновление статуса всех заказов
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateAllOrderAsync(bool isShowMessage = true)
        {
            // A call made while an update is running returns false at once instead of starting a
            // second pass.
            if (changeHistoryUpdatingStatus == AppProcessStatusType.Processing)
                return false;

            // With no stored history, the method returns false without raising the start or
            // complete events.
            var historyList = DatabaseHelper.GetHistoryList();
            if (historyList == null || historyList.Count == 0)
                return false;

            #region Обновление

            // Raised only after both early checks pass, so a start event always has a matching
            // complete event from the finally block below.
            RaiseEventHistoryUpdatingStart();

            try
            {
                // Loops over the snapshot loaded above. The inner try has no catch, so an
                // exception for one order ends the loop and skips the remaining orders. The outer
                // finally still raises completion, and the exception then reaches the caller.
                for (int i = 0; i < historyList.Count; i++)
                {
                    #region Проверки

                    // Same skip rule as UpdateOrderInfoAsync: no server id, or status Closed,
                    // Canceled or None.
                    if (historyList[i].OrderId == Guid.Empty || historyList[i].StatusCode == OrderStatusCode.Closed || historyList[i].StatusCode == OrderStatusCode.Canceled || historyList[i].StatusCode == OrderStatusCode.None)
                        continue;

                    #endregion

                    #region Обновление статуса

                    RaiseEventChangeOrder(historyList[i], AppProcessStatusType.Processing);

                    try
                    {
                        // A null info leaves this order unchanged; the loop moves on to the next
                        // one after raising Success.
                        OrderInfo info = await ApiDeliveryWorker.GetOrderInfoAsync(historyList[i].OrderId.Value, historyList[i].IsChildOrder);

                        if (info != null)
                        {
                            // Same change test as the single-order refresh, except that
                            // info.Status is compared directly with the stored Status.
                            if (info.Status != historyList[i].Status || info.Number != historyList[i].Number || info.Sum != historyList[i].Sum || info.Discount != historyList[i].Discount
                                    || JsonConvert.SerializeObject(info.Items) != JsonConvert.SerializeObject(historyList[i].OrderItemList)
                                    || JsonConvert.SerializeObject(info.Payments) != JsonConvert.SerializeObject(historyList[i].PaymentItemList)
                                    || (info.CourierInfo != null && historyList[i].OrderInfo.CourierInfo == null) || (info.CourierInfo != null && historyList[i].OrderInfo.CourierInfo != null && info.CourierInfo.Location != historyList[i].OrderInfo.CourierInfo.Location))
                            {
                                #region Сохранить текущие данные

                                // Copies the courier location before the merge so it can be
                                // restored below.
                                LocationInfo locationInfoCurrent = null;
                                if (historyList[i].OrderInfo.CourierInfo != null && historyList[i].OrderInfo.CourierInfo.Location != null)
                                {
                                    locationInfoCurrent = new LocationInfo
                                    {
                                        Latitude = historyList[i].OrderInfo.CourierInfo.Location.Latitude,
                                        Longitude = historyList[i].OrderInfo.CourierInfo.Location.Longitude,
                                        Accuracy = historyList[i].OrderInfo.CourierInfo.Location.Accuracy,
                                        Date = historyList[i].OrderInfo.CourierInfo.Location.Date
                                    };
                                }

                                #endregion

                                // Merges the server info into the snapshot entry.
                                historyList[i].UpdateSavedProperties(info);

                                #region Перенос данных

                                // Restores the previous location under the same conditions as the
                                // single-order refresh: only a missing CourierInfo or a null
                                // Location is filled.
                                if (locationInfoCurrent != null)
                                {
                                    if (historyList[i].OrderInfo.CourierInfo == null || historyList[i].OrderInfo.CourierInfo.Location == null
                                        || (historyList[i].OrderInfo.CourierInfo.Location.Latitude.Equals(0) && historyList[i].OrderInfo.CourierInfo.Location.Longitude.Equals(0)))
                                    {
                                        // перенос данных
                                        if (historyList[i].OrderInfo.CourierInfo == null)
                                            historyList[i].OrderInfo.CourierInfo = new OrderCourierInfo();
                                        if (historyList[i].OrderInfo.CourierInfo.Location == null)
                                            historyList[i].OrderInfo.CourierInfo.Location = locationInfoCurrent;
                                    }
                                }

                                #endregion

                                #region Сохранить

                                // Each changed order reloads the stored list, updates the entry
                                // with the matching LocalId and saves it. The snapshot list itself
                                // is never saved.
                                var hList = DatabaseHelper.GetHistoryList();

                                int index = hList.FindIndex(x => x.LocalId == historyList[i].LocalId);
                                if (index >= 0)
                                {
                                    hList[index].UpdateSavedProperties(historyList[i].OrderInfo);
                                }
                                DatabaseHelper.SaveHistoryList(hList);

                                #endregion
                            }
                        }
                    }
                    finally
                    {
                        // Runs even if the fetch or the save threw, so every attempted order gets
                        // Processing followed by Success.
                        RaiseEventChangeOrder(historyList[i], AppProcessStatusType.Success);
                    }

                    #endregion
                }
            }
            finally
            {
                // Sets the single-order status field to Success and stores the time of the last
                // full update before completion is raised.
                changeOrderStatus = AppProcessStatusType.Success;
                // сохранить метку
                AppSettings.OrderListStatusLastUpdate = DateTime.Now;

                // событие код после обновления всех статусов
                RaiseEventHistoryUpdatingComplete();

                if (isShowMessage)
                    Util.ToastShow("Обновление статусов завершено", 0, this);
            }

            #endregion

            // Returns true after a finished pass, whether or not any order changed.
            return true;
        }

        #endregion

        // --

        public delegate void EventArchiveLoadingStart();
        public event EventArchiveLoadingStart OnArchiveLoadingStart;

        public delegate void EventArchiveLoadingComplete();
        public event EventArchiveLoadingComplete OnArchiveLoadingComplete;

        /// <summary>
        /// Guard for DownloadArchiveAsync, changed by the two Raise methods and the public setter.
        /// </summary>
        private AppProcessStatusType archiveLoadingStatus;

        /// <summary>
        /// Основное событие начала загрузки архива
        /// </summary>
        public void RaiseEventArchiveLoadingStart()
        {
            // Set before handlers run, so a handler that reads ArchiveLoadingStatus sees
            // Processing.
            archiveLoadingStatus = AppProcessStatusType.Processing;

            // событие: начало загрузки архива
            if (OnArchiveLoadingStart != null) OnArchiveLoadingStart();
        }

        /// <summary>
        /// Основное событие завершения загрузки архива
        /// </summary>
        public void RaiseEventArchiveLoadingComplete()
        {
            archiveLoadingStatus = AppProcessStatusType.Success;

            // событие: завершение загрузки архива
            if (OnArchiveLoadingComplete != null) OnArchiveLoadingComplete();
        }


        /// <summary>
        /// Статус загрузки архива заказов
        /// </summary>
        public AppProcessStatusType ArchiveLoadingStatus
        {
            get { return archiveLoadingStatus; }
            set { archiveLoadingStatus = value; }
        }

        #region Методы

        /// <summary>
        /// обновление архива заказов с сервера
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DownloadArchiveAsync()
        {
            #region Проверки

            // A call made while a download is running returns false without raising any event.
            if (archiveLoadingStatus == AppProcessStatusType.Processing)
                return false;

            #endregion

            RaiseEventArchiveLoadingStart();

            // The finally block raises completion on every path after the start event, including
            // the false return when the fetch fails.
            try
            {
                #region Получить архив

                List<OrderInfo> orderInfoList = null;

                try
                {
                    // Any exception while fetching the archive is swallowed and the method returns
                    // false. The history is left untouched.
                    orderInfoList = await ApiDeliveryWorker.GetOrderListAsync(AppSettings.BonusSystem.CustomerId, AppSettings.OwnerPhoneFull);
                }
                catch
                {
                    return false;
                }
                

                // A null list saves nothing and leaves ArchiveIsload unset, yet the method still
                // returns true.
                if (orderInfoList != null)
                {
                    var historyList = DatabaseHelper.GetHistoryList();

                    foreach (var orderInfo in orderInfoList)
                    {
                        #region Проверить наличие

                        // Matches orders by server OrderId. A matching entry only has its
                        // OrderInfo replaced. New entries are added to the same list, so a
                        // repeated OrderId in one response updates the entry added earlier instead
                        // of adding a duplicate.
                        int existsIndex = historyList.FindIndex(x => x.OrderId == orderInfo.OrderId);
                        if (existsIndex >= 0)
                        {
                            historyList[existsIndex].OrderInfo = orderInfo;
                            continue;
                        }

                        // данные по доставке
                        var orderRequest = new OrderRequest
                        {
                            RestaurantId = orderInfo.Organization,
                            DeliveryTerminalId = orderInfo.DeliveryTerminal?.DeliveryTerminalId,
                            DeliveryRestaurantName = orderInfo.DeliveryTerminal?.RestaurantName,
                            Customer = orderInfo.Customer,
                            Discount = orderInfo.Discount,
                            CustomCheckFirst = orderInfo.CustomCheckFirst,
                            CustomCheckSecond = orderInfo.CustomCheckSecond,
                            DeliveryIntervalId = orderInfo.DeliveryIntervalId,
                            HowTimesPeriodType = orderInfo.HowTimesPeriodType,
                            NoCall = orderInfo.NoCall,
                            IsSelfInside = orderInfo.IsSelfInside,
                            OrderCount = orderInfo.OrderCount,
                            OrderDuration = orderInfo.OrderDuration,
                            IsChildOrder = orderInfo.IsChildOrder,
                            ParentOrderNumber = orderInfo.ParentOrderNumber,
                            ParentOrderId = orderInfo.ParentOrderId,
                            IsApplePay = orderInfo.IsApplePay,
                            IsGooglePay = orderInfo.IsGooglePay
                        };

                        // данные по заказу
                        orderRequest.Order = new Order
                        {
                            FullSum = orderInfo.Sum,
                            Phone = orderInfo.Customer?.Phone,
                            Date = orderInfo.DeliveryDate.HasValue ? orderInfo.DeliveryDate.Value.ToString("dd.MM.yyyy HH:mm:ss") : string.Empty,
                            DateCreate = orderInfo.CreatedTime ?? DateTime.Now,
                            Items = orderInfo.Items,
                            IsSelfService = orderInfo.Address == null,
                            OrderType = orderInfo.Address == null ? OrderType.SelfServiceOrder : OrderType.DeliveryOrder,
                            Address = orderInfo.Address,
                            AddressTemp = orderInfo.Address,
                            PaymentItems = orderInfo.Payments
                        };

                        // Creates a History from the rebuilt request and attaches the server info.
                        // In the rebuilt Order, a missing address makes it a self-service order, a
                        // missing delivery date gives an empty Date string, and a missing creation
                        // time falls back to the current time.
                        var history = new History(orderRequest)
                        {
                            OrderInfo = orderInfo
                        };
                        historyList.Add(history);
                        #endregion
                    }

                    // Saves the whole merged list in one write and then marks the archive as
                    // loaded.
                    DatabaseHelper.SaveHistoryList(historyList);

                    AppSettings.ArchiveIsload = true;

                    #region Сохранение адрес заказов из архива

                    // Collects delivery addresses from the whole history, not only from the newly
                    // added orders, unless the external configuration turns this off.
                    if (!AppConfig.External.SaveAddressDisable)
                    {
                        var newAddressList = new List<Address>();
                        foreach (var history in historyList)
                        {
                            if (history.OrderRequest != null && history.OrderRequest.Order != null && history.OrderRequest.Order.Address != null)
                            {
                                #region Проверка правильности собранного адреса {Улица, Дом} {Город, Улица, Дом} в адресе обязательно - Город+Улица или GUID Нулевой

                                // An address must have a city and a street, each given either as a
                                // non-empty id or as a name. For example, an address with an empty
                                // CityId and no City name is skipped.
                                var newAddress = history.OrderRequest.Order.Address;

                                if ((!newAddress.CityId.HasValue || newAddress.CityId == Guid.Empty) && UtilShared.IsNull(newAddress.City))
                                    continue;
                                if ((!newAddress.StreetId.HasValue || newAddress.StreetId == Guid.Empty) && UtilShared.IsNull(newAddress.Street))
                                    continue;

                                #endregion

                                // Addresses without a house are not collected.
                                if (!UtilShared.IsNull(newAddress.Home))
                                {
                                    // Duplicates are removed with UtilShared.Compare, and the
                                    // first occurrence wins. Each kept address gets a new LocalId
                                    // set on the object itself, and that object is shared with its
                                    // history entry.
                                    if (!newAddressList.Any() || !newAddressList.Exists(a => UtilShared.Compare(a, newAddress)))
                                    {
                                        newAddress.LocalId = Guid.NewGuid();
                                        newAddressList.Add(newAddress);
                                    }
                                }
                            }
                        }

                        //Новый список собранных адресов
                        if (newAddressList.Any())
                        {
                            //очистка адресов
                            newAddressList = await TabHostForm.CleanAddressListAsync(newAddressList);

                            // If cleaning returns null, the stored address list is left alone.
                            if (newAddressList != null)
                            {
                                bool isChange = false;

                                // A null stored list becomes an empty one before cleaning, so the
                                // merge below always works on a cleaned list.
                                var addressList = await TabHostForm.CleanAddressListAsync(await DatabaseHelper.GetAddressListAsync() ?? new List<Address>());

                                // With no stored addresses, all collected ones are added.
                                // Otherwise only those that Compare does not match against a
                                // stored address are appended. The list is saved only when
                                // something was added.
                                if (!addressList.Any())
                                {
                                    addressList.AddRange(newAddressList);
                                    isChange = true;
                                }
                                else
                                {
                                    foreach (var newAddress in newAddressList)
                                    {
                                        if (!addressList.Exists(a => UtilShared.Compare(a, newAddress)))
                                        {
                                            addressList.Add(newAddress);
                                            isChange = true;
                                        }
                                    }
                                }

                                if (isChange)
                                    DatabaseHelper.SaveAddressList(addressList);
                            }
                        }
                    }

                    #endregion
                }

                #endregion
            }
            finally
            {
                // Raised on every path, so ArchiveLoadingStatus never stays at Processing after
                // this method ends.
                RaiseEventArchiveLoadingComplete();
            }

            return true;
        }

        #endregion

        // --

        public delegate void EventChangeOrderLoyality(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality);
        /// <summary>
        /// Handlers receive the calculation result, or null when the calculation is starting, has
        /// failed or was skipped while offline.
        /// </summary>
        public event EventChangeOrderLoyality OnChangeOrderLoyality;

        /// <summary>
        /// Read-only status of the last loyalty calculation. Only the two private Raise overloads
        /// and the result line of CalculateOrderLoyality change it.
        /// </summary>
        public AppProcessStatusType CalculateOrderLoyalityStatus
        {
            get { return calculateOrderLoyalityStatus; }
        }


        /// <summary>
        /// Основное событие изменения расходов по заказу
        /// </summary>
        public void RaiseEventChangeOrderLoyality()
        {
            // событие: расчет расходов по заказу
            if (OnChangeOrderLoyality != null) OnChangeOrderLoyality(null);
        }

        /// <summary>
        /// Основное событие изменения расходов по заказу
        /// </summary>
        private void RaiseEventChangeOrderLoyality(AppProcessStatusType status)
        {
            // Updates the status before notifying subscribers and always passes a null result.
            calculateOrderLoyalityStatus = status;
            // событие: расчет расходов по заказу
            if (OnChangeOrderLoyality != null) OnChangeOrderLoyality(null);
        }

        /// <summary>
        /// Основное событие изменения расходов по заказу
        /// </summary>
        private void RaiseEventChangeOrderLoyality(AppProcessStatusType status, ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality)
        {
            // Updates the status and passes the result on, which may be null.
            calculateOrderLoyalityStatus = status;
            // событие: расчет расходов по заказу
            if (OnChangeOrderLoyality != null) OnChangeOrderLoyality(loyality);
        }

        private AppProcessStatusType calculateOrderLoyalityStatus;
        /// <summary>
        /// Token of the calculation currently running. Starting a new calculation cancels it, and a
        /// run clears it when it finishes or fails.
        /// </summary>
        private System.Threading.CancellationTokenSource tokenOrderLoyality;

        /// <summary>
        /// Расчет расходов по заказу
        /// </summary>
        public async void CalculateOrderLoyality(
                                            RequestSourceEnum requestSource = RequestSourceEnum.Basket,
                                            List<Basket> basketList = null,
                                            OrderTypeEnum orderType = OrderTypeEnum.None,
                                            Address address = null,
                                            Guid? terminalId = null,
                                            DateTime? orderTime = null,
                                            string deliveryGroupName = null)
        {
            #region Проверки

            // Offline, subscribers get a null result without a status change. Any calculation
            // already running is not cancelled.
            if (!Util.IsOnline(this))
            {
                RaiseEventChangeOrderLoyality();
                return;
            }

            #endregion

            #region Проверить процесс

            // отменить предыдущий расчет
            if (tokenOrderLoyality != null)
            {
                // Cancels the previous run. Its pending call ends in the catch below and reports
                // nothing, because its own token is cancelled.
                tokenOrderLoyality.Cancel();
                tokenOrderLoyality = null;
            }

            // старт
            RaiseEventChangeOrderLoyality(AppProcessStatusType.Processing);

            #endregion

            // Kept in a local variable because tokenOrderLoyality may be replaced by a newer run
            // while this one awaits. The catch needs this run's own token.
            var tokenSource = new System.Threading.CancellationTokenSource();
            tokenOrderLoyality = tokenSource;

            #region Расчет

            ApiDeliveryWorker.CheckinAndCheckCreateOrderResult result = null;
            try
            {
                // The method is async void, so callers cannot await it. The result reaches them
                // only through OnChangeOrderLoyality.
                result = await CalculateOrderLoyalityAsync(requestSource, basketList, tokenOrderLoyality.Token, orderType, address, terminalId, orderTime, deliveryGroupName);
            }
            catch
            {
                // Cancellation by a newer run ends quietly. Any other failure reports Error.
                if (!tokenSource.IsCancellationRequested)
                {
                    // Only a failure that was not caused by cancellation reports Error and clears
                    // the token. A cancelled run leaves the field to the run that replaced it.
                    RaiseEventChangeOrderLoyality(AppProcessStatusType.Error, null);
                    tokenOrderLoyality = null;
                }
                return;
            }

            // сообщение после расчета
            RaiseEventChangeOrderLoyality(((result != null && (!AppSettings.BonusSystem.IsActive || result.CheckinResult != null) && result.CheckCreateOrderResult != null) ? (calculateOrderLoyalityStatus = AppProcessStatusType.None) : AppProcessStatusType.Error), result);

            // завершен
            tokenOrderLoyality = null;


            #endregion
        }

        /// <summary>
        /// Метод расчета расхода по заказу
        /// </summary>
        private async System.Threading.Tasks.Task<ApiDeliveryWorker.CheckinAndCheckCreateOrderResult> CalculateOrderLoyalityAsync(
                                                                                                                        RequestSourceEnum requestSource,
                                                                                                                        List<Basket> basketList,
                                                                                                                        System.Threading.CancellationToken ct,
                                                                                                                        OrderTypeEnum orderType = OrderTypeEnum.None,
                                                                                                                        Address address = null,
                                                                                                                        Guid? terminalId = null,
                                                                                                                        DateTime? orderTime = null,
                                                                                                                        string deliveryGroupName = null)
        {
            #region Подготовка

            // A null basket is loaded from the database. An empty list passed by the caller is
            // used as it is.
            if (basketList == null)
                basketList = DatabaseHelper.GetBasketList();

            // Loaded at most once per call, either here or in the delivery-group step below.
            List<DeliveryTerminal> deliveryTerminalList = null;

            Guid? terminalIdDef = terminalId;
            // When no type is given, the active order type is used if the configuration requires
            // one and it is set; otherwise the type is Delivery.
            if (orderType == OrderTypeEnum.None)
                orderType = AppConfig.External.OrderTypeRequired && AppSettings.OrderTypeActive != OrderTypeEnum.None ? AppSettings.OrderTypeActive : OrderTypeEnum.Delivery;
            // With exactly one active terminal and no terminal given, that terminal becomes the
            // default and its group name replaces the deliveryGroupName argument. A null terminal
            // list skips this step.
            if (!terminalId.HasValue && AppSettings.TerminalIdActiveList?.Count == 1)
            {
                terminalIdDef = AppSettings.TerminalIdActiveList.First();
                deliveryTerminalList = await DatabaseHelper.GetTerminalListAsync();
                deliveryGroupName = deliveryTerminalList?.Find(x => x.Id == terminalIdDef.Value)?.DeliveryGroupName;
            }


            // Блюда заказа
            decimal orderPrice = 0;
            // Only Product basket items become order items.
            var itemList = new List<OrderItem>();
            if (basketList != null)
            {
                foreach (var product in basketList.Where(x => x.ItemType == BasketItemType.Product).ToList())
                {
                    // FullSum adds up the basket's own Sum, not the items' terminal-price sums.
                    itemList.Add(OrderItem.FromBasket(product));
                    orderPrice += product.Sum;
                }
            }


            // заказ
            var order = new Order
            {
                FullSum = orderPrice,
                Phone = AppSettings.BonusSystem.IsActive ? AppSettings.OwnerPhoneFull : null,
                Items = itemList,
                IsSelfService = orderType != OrderTypeEnum.Delivery,
                OrderType = OrderType.DeliveryOrder
            };
            // Formats the time with its UTC offset, for example ending in +03:00.
            if (orderTime.HasValue)
                order.Date = string.Format("{0:yyyy-MM-dd HH:mm:ss zzz}", orderTime);

            // данные по доставке
            if (orderType == OrderTypeEnum.Delivery)
            {
                // Only delivery orders carry an address. If none is passed and a saved address id
                // exists, that address is loaded. If the load fails, an address with just the city
                // name is used, and a missing Name becomes an empty string. Without a saved id the
                // address stays null.
                if (address == null && AppSettings.AddressId != Guid.Empty)
                {
                    address = DatabaseHelper.GetAddress(AppSettings.AddressId);

                    if (address == null)
                        address = new Address { City = AppSettings.CityName };

                    if (UtilShared.IsNull(address.Name))
                        address.Name = string.Empty;
                }
                order.Address = address;
            }

            // клиенты
            var customer = new Customer
            {
                Phone = AppSettings.BonusSystem.IsActive ? AppSettings.OwnerPhoneFull : null,
                Name = AppSettings.OwnerName,
                Id = AppSettings.BonusSystem.CustomerId
            };

            // данные для запроса
            var orderRequest = new OrderRequest
            {
                Customer = customer,
                Order = order,
                IsSelfInside = orderType == OrderTypeEnum.SelfInside,
                TerminalAvailableList = AppSettings.TerminalIdActiveList,
                RequestSource = Enum.GetName(typeof(RequestSourceEnum), requestSource)
            };

            // промо код
            if (AppConfig.External.PromoCodeAvailable && UtilShared.IsNotNull(AppSettings.PromoCode))
            {
                // The promo code is sent only when the configuration allows promo codes and one is
                // stored.
                orderRequest.PromoCode = AppSettings.PromoCode;
            }

            // ресторан доставки (приоритет терминал)
            if (terminalIdDef.HasValue)
            {
                // The terminal is sent for self-service and dine-in orders. For delivery it is
                // sent only when the configuration always shows the delivery terminal.
                if (orderType == OrderTypeEnum.SelfService || orderType == OrderTypeEnum.SelfInside || (orderType == OrderTypeEnum.Delivery && AppConfig.External.CheckoutOrderShowAlwaysDeliveryTerminal))
                    orderRequest.DeliveryTerminalId = terminalIdDef;

            }

            // группа терминала доставки
            if (UtilShared.IsNotNull(deliveryGroupName))
                orderRequest.Order.PointOfSaleGroupName = deliveryGroupName;

            #endregion

            #region Расчет лояльности

            // Loyalty is calculated only while the bonus system is active. Otherwise the result
            // keeps a null checkin, which the caller accepts.
            ApiDeliveryWorker.Bonus.CheckinResult checkinResult = null;
            if (AppSettings.BonusSystem.IsActive)
            {
                // расчет лояльности
                checkinResult = await ApiDeliveryWorker.Bonus.CalculateCheckinResultAsync(orderRequest, true, ct);

                // A plain exception is thrown after cancellation. The caller's catch tells it
                // apart from a real failure by checking IsCancellationRequested on its own token.
                if (ct.IsCancellationRequested)
                    throw new Exception();
            }

            #endregion

            CheckCreateOrderResult checkCreateOrderResult = null;
            // The order check is skipped for an empty item list, which leaves
            // CheckCreateOrderResult null. The discount sent is the bonus discount, or 0 when
            // there is none.
            if (orderRequest.Order.Items.Any())
            {
                #region Проверить заказ

                orderRequest.Discount = checkinResult?.DiscountSum ?? 0;

                checkCreateOrderResult = await ApiDeliveryWorker.CheckCreateOrderAsync(orderRequest, ct);

                #endregion
            }

            // Checked again after the order check, so a cancelled run never saves its result.
            if (ct.IsCancellationRequested)
                throw new Exception();

            #region Получить группу адреса доставки

            // Runs when no group name was known, the order is a delivery, the server named a
            // delivery terminal and the bonus system is active. If that terminal's group differs
            // from the group in the stored request, the group is set and loyalty is recalculated.
            // Otherwise the stored group is copied. The order check is not repeated.
            if (UtilShared.IsNull(deliveryGroupName) && orderType == OrderTypeEnum.Delivery && checkCreateOrderResult?.DeliveryRestriction?.DeliveryTerminalId != null
                && AppSettings.BonusSystem.IsActive)
            {
                var lastOrderRequest = DatabaseHelper.GetOrderLoyality()?.Request;
                if (lastOrderRequest?.Order != null)
                {
                    if (deliveryTerminalList == null)
                        deliveryTerminalList = await DatabaseHelper.GetTerminalListAsync();

                    var deliveryGroupNameResponse = deliveryTerminalList?.Find(x => x.Id == checkCreateOrderResult.DeliveryRestriction.DeliveryTerminalId)?.DeliveryGroupName;
                    if (lastOrderRequest.Order.PointOfSaleGroupName != deliveryGroupNameResponse)
                    {
                        orderRequest.Order.PointOfSaleGroupName = deliveryGroupNameResponse;

                        // расчет лояльности
                        checkinResult = await ApiDeliveryWorker.Bonus.CalculateCheckinResultAsync(orderRequest, true, ct);

                        if (ct.IsCancellationRequested)
                            throw new Exception();
                    }
                    else
                        orderRequest.Order.PointOfSaleGroupName = lastOrderRequest?.Order?.PointOfSaleGroupName;
                }
            }

            #endregion

            var orderLoyality = new ApiDeliveryWorker.CheckinAndCheckCreateOrderResult()
            {
                CheckinResult = checkinResult,
                CheckCreateOrderResult = checkCreateOrderResult
            };

            // Stores the final request together with its results. The delivery-group step of later
            // runs reads the stored request back.
            DatabaseHelper.SaveOrderLoyality(orderRequest, orderLoyality);

            return orderLoyality;
        }

        #endregion
    }
}
