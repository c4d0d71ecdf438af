/*
 * Represents one order in the order history, holding the locally built OrderRequest and, after the
 * server replies, its OrderInfo. Most display properties pick their source by one rule: they read
 * the request while OrderInfo is null or its status maps to New, and read OrderInfo otherwise.
 * UpdateSavedProperties swaps in a new OrderInfo, carries forward the creation time, customer and
 * order id, and rebuilds the cached item and payment strings that are serialized with the request.
 * GetStatusCode and GetLocalStatus turn server status text in Russian or English into an enum
 * value and a display label.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace DeliveryMobile
{
    public class History
    {
        /// <summary>
        /// Excluded from JSON, so its value comes only from the constructors, both of which set it
        /// to Order.
        /// </summary>
        [JsonIgnore]
        public HistoryKind Kind { get; set; }

        /// <summary>
        /// The request constructor sets this from the order's ExternalId when present, otherwise
        /// from a fresh Guid.
        /// </summary>
        [JsonProperty("localId")]
        public Guid LocalId { get; set; }

        [JsonProperty("orderInfo")]
        public OrderInfo OrderInfo { get; set; }

        /// <summary>
        /// Outside the JSON round trip, the request constructor is the only place that assigns
        /// this.
        /// </summary>
        [JsonProperty("orderRequest")]
        public OrderRequest OrderRequest { get; private set; }

        /// <summary>
        /// Cached text, rebuilt by the request constructor and by UpdateSavedProperties. Because it
        /// is stored, it still reflects the state at the last rebuild even if the underlying lists
        /// change later.
        /// </summary>
        [JsonProperty("orderItemString")]
        public string OrderItemString { get; private set; }

        [JsonProperty("paymentTypeString")]
        public string PaymentTypeString { get; private set; }

        [JsonProperty("opinion")]
        public DeliveryOpinion Opinion { get; set; }

        [JsonIgnore]
        public List<OrderItem> OrderItemList
        {
            get
            {
                // While there is no server reply, or the server still reports New, items come from
                // the local request. From any later status on, the server's list is used. The same
                // rule is repeated in most of the properties below.
                if (OrderInfo == null || this.StatusCode == OrderStatusCode.New)
                {
                    return OrderRequest.Order.Items;
                }
                else
                {
                    return OrderInfo.Items;
                }
            }
        }

        [JsonIgnore]
        public List<PaymentItem> PaymentItemList
        {
            get
            {
                if (OrderInfo == null || this.StatusCode == OrderStatusCode.New)
                {
                    return OrderRequest.Order.PaymentItems;
                }
                else
                {
                    return OrderInfo.Payments;
                }
            }
        }

        /// <summary>
        /// A null orderInfo is allowed. It clears OrderInfo, so the order reads as local again, but
        /// OrderIdSaved and the rebuilt strings keep what they can.
        /// </summary>
        public void UpdateSavedProperties(OrderInfo orderInfo)
        {
            // The old customer is copied before OrderInfo is replaced, and only when the new reply
            // has no customer of its own.
            var customerInfo = orderInfo?.Customer == null ? this.OrderInfo?.Customer?.GetCopy() : null;
            // This is read before the next line overwrites OrderInfo. It prefers the previous
            // reply's CreatedTime, then the request's DateCreate. The result then replaces
            // whatever creation time the new reply carries, so the first recorded time persists
            // across updates.
            var created = OrderInfo?.CreatedTime ?? OrderRequest?.Order?.DateCreate;

            OrderInfo = orderInfo;
            // Keeps the previously saved id when the new reply is null.
            OrderIdSaved = orderInfo?.OrderId ?? OrderIdSaved;

            if (OrderInfo != null && created != null)
                OrderInfo.CreatedTime = created.Value;

            if (OrderInfo != null && customerInfo != null && orderInfo?.Customer == null)
                OrderInfo.Customer = customerInfo;

            // Both builders prefer OrderInfo, so they must run after it has been replaced.
            OrderItemString = this.GetOrderItemString();
            PaymentTypeString = this.GetPaymentTypeString();

            // Any non-null reply sets the AppSettings flag OwnerIsAccepted. A null reply leaves it
            // as it was.
            if (orderInfo != null)
            {
                AppSettings.OwnerIsAccepted = true;
            }
        }

        [JsonIgnore]
        public string Number
        {
            get
            {
                // Empty until a server reply supplies a number.
                return OrderInfo == null ? string.Empty : OrderInfo.Number;
            }
        }

        [JsonIgnore]
        public string Name
        {
            get
            {
                // Unsent orders get a fixed "new order" title. Otherwise the title is built from
                // Number.
                return OrderInfo == null ? "Новый заказ" : $"Заказ №{this.Number}";
            }
        }

        [JsonIgnore]
        public decimal SumWithDiscount
        {
            get
            {
                // Both operands follow the same source rule. For example, a Sum of 1000 and a
                // Discount of 150 give 850.
                return this.Sum - this.Discount;
            }
        }

        [JsonIgnore]
        public decimal Sum
        {
            get
            {
                return OrderInfo == null || this.StatusCode == OrderStatusCode.New ? OrderRequest.Order.FullSum : OrderInfo.Sum;
            }
        }

        [JsonIgnore]
        public DateTime DateCreate
        {
            get
            {
                // Also falls back to the request's DateCreate when the server reply has no
                // CreatedTime.
                return OrderInfo == null || this.StatusCode == OrderStatusCode.New || OrderInfo.CreatedTime == null ?
                    OrderRequest.Order.DateCreate : OrderInfo.CreatedTime.Value;
            }
        }

        [JsonIgnore]
        public string DateCreateStr
        {
            get
            {
                // DateTime.MinValue is treated as "unknown" and shown as "Не определена".
                return this.DateCreate > DateTime.MinValue ? this.DateCreate.ToString("dd.MM.yyyy HH:mm:ss") : "Не определена";
            }
        }


        [JsonIgnore]
        public DateTime DateDelivery
        {
            get
            {
                // A server delivery date wins whatever the status is. Otherwise the request's
                // Order.Date text is parsed with the current culture, and a failed parse leaves
                // DateTime.MinValue, which DateDeliveryStr shows as undefined.
                if (OrderInfo != null && OrderInfo.DeliveryDate != null)
                    return OrderInfo.DeliveryDate.Value;

                var date = DateTime.MinValue;
                DateTime.TryParse(OrderRequest.Order.Date, out date);
                return date;
            }
        }

        [JsonIgnore]
        public string DateDeliveryStr
        {
            get
            {
                return this.DateDelivery > DateTime.MinValue ? this.DateDelivery.ToString("dd.MM.yyyy HH:mm") : "Не определена";
            }
        }


        /// <summary>
        /// A plain unserialized value with no logic here; callers set and read it.
        /// </summary>
        [JsonIgnore]
        public string DeliveryInteval { get; set; }


        [JsonIgnore]
        public string Status
        {
            get
            {
                // Local orders pass the text "Не отправлен", which GetLocalStatus maps to the same
                // label.
                return History.GetLocalStatus(OrderInfo == null ? "Не отправлен" : OrderInfo.Status);
            }
        }

        [JsonIgnore]
        public string Reciepient
        {
            get
            {
                // Formatted as "Name (Phone)". On the request side a missing customer yields " ()"
                // rather than an exception.
                return OrderInfo == null || this.StatusCode == OrderStatusCode.New || OrderInfo.Customer == null
                    ? $"{OrderRequest.Customer?.Name} ({OrderRequest.Customer?.Phone})" : $"{OrderInfo.Customer.Name} ({OrderInfo.Customer.Phone})";
            }
        }

        [JsonIgnore]
        public bool IsSelfService
        {
            get
            {
                // For server data, self-service is inferred from the absence of an address.
                return OrderInfo == null || this.StatusCode == OrderStatusCode.New ? OrderRequest.Order.IsSelfService :
                    OrderInfo.Address == null;
            }
        }

        [JsonIgnore]
        public string AddressName
        {
            get
            {
                // Coordinates are included in the name. For server data with no address the result
                // is null.
                return OrderInfo == null || this.StatusCode == OrderStatusCode.New ? OrderRequest.Order.Address.GetName(withCoords: true) :
                    OrderInfo.Address?.GetName(withCoords: true);
            }
        }

        [JsonIgnore]
        public string TerminalName
        {
            get
            {
                // Also falls back to the request's restaurant name when the reply has no delivery
                // terminal.
                return OrderInfo == null || this.StatusCode == OrderStatusCode.New || OrderInfo.DeliveryTerminal == null
                    ? OrderRequest.DeliveryRestaurantName
                    : OrderInfo.DeliveryTerminal.RestaurantName;
            }
        }

        [JsonIgnore]
        public string Comment
        {
            get
            {
                // Always read from the request, even after a server reply arrives.
                return OrderRequest.Order.CommentOriginal;
            }
        }

        [JsonIgnore]
        public decimal Discount
        {
            get
            {
                return OrderInfo == null || this.StatusCode == OrderStatusCode.New ? OrderRequest.Discount :
                    OrderInfo.Discount;
            }
        }

        [JsonIgnore]
        public bool NoCall
        {
            get
            {
                // Like Comment, this always comes from the request.
                return OrderRequest.NoCall;
            }
        }

        [JsonIgnore]
        public bool IsSelfInside
        {
            get
            {
                return OrderRequest.IsSelfInside;
            }
        }

        [JsonIgnore]
        public OrderRequestCustomData.HowTimesPeriodTypeEnum HowTimesPeriodType
        {
            get
            {
                return OrderInfo == null || this.StatusCode == OrderStatusCode.New ? OrderRequest.HowTimesPeriodType :
                    OrderInfo.HowTimesPeriodType;
            }
        }

        [JsonIgnore]
        public string HowTimesPeriodTypeStr
        {
            get
            {
                // Every value other than EveryTwoDays is shown as "Ежедневно".
                return this.HowTimesPeriodType == OrderRequestCustomData.HowTimesPeriodTypeEnum.EveryTwoDays ? "Раз в два дня" : "Ежедневно";
            }
        }

        [JsonIgnore]
        public Guid? DeliveryIntervalId
        {
            get
            {
                // Prefers the server's interval id and falls back to the request's id. The result
                // is null only if neither has one.
                return OrderInfo?.DeliveryIntervalId ?? OrderRequest?.DeliveryIntervalId;
            }
        }

        [JsonIgnore]
        public int OrderCount
        {
            get
            {
                // Returns 0 when there is no request.
                return OrderRequest?.OrderCount ?? 0;
            }
        }

        [JsonIgnore]
        public int OrderDuration
        {
            get
            {
                return OrderRequest?.OrderDuration ?? 0;
            }
        }

        [JsonIgnore]
        public bool IsChildOrder
        {
            get
            {
                // Checks the server flag first, then the request flag, and defaults to false.
                return OrderInfo?.IsChildOrder ?? OrderRequest?.IsChildOrder ?? false;
            }
        }

        [JsonIgnore]
        public string ParentOrderNumber
        {
            get
            {
                return OrderRequest?.ParentOrderNumber;
            }
        }

        [JsonIgnore]
        public Guid? ParentOrderId
        {
            get
            {
                return OrderRequest?.ParentOrderId;
            }
        }


        [JsonIgnore]
        public string CustomCheckFirst
        {
            get
            {
                return OrderRequest?.CustomCheckFirst;
            }
        }
        [JsonIgnore]
        public string CustomCheckSecond
        {
            get
            {
                return OrderRequest?.CustomCheckSecond;
            }
        }

        public DateTime DateSort
        {
            get
            {
                // Prefers the server's sort date, then the request's DateSort, and finally the
                // request order's creation date.
                return OrderInfo?.DateSort ?? OrderRequest?.DateSort ?? OrderRequest.Order.DateCreate;
            }
        }

        public enum HistoryKind
        {
            Order,
            Footer
        }

        [JsonIgnore]
        public bool IsLocal
        {
            get
            {
                // True until the first non-null server reply is stored.
                return OrderInfo == null;
            }
        }

        [JsonIgnore]
        public Guid? OrderId
        {
            get
            {
                // Falls back to OrderIdSaved, so this value is never null even though the type is
                // nullable.
                return OrderInfo?.OrderId ?? OrderIdSaved;
            }
        }

        /// <summary>
        /// Serialized as "orderId" so the server id survives a restart and a later null reply.
        /// </summary>
        [JsonProperty("orderId")]
        public Guid OrderIdSaved { get; private set; }

        [JsonIgnore]
        public OrderStatusCode StatusCode
        {
            get
            {
                // A missing reply always means NotSent. Otherwise the status text is mapped by
                // GetStatusCode.
                if (OrderInfo == null)
                    return OrderStatusCode.NotSent;

                return GetStatusCode(OrderInfo.Status);
            }
        }

        /// <summary>
        /// Builds one line per item, taking server items if any exist and request items otherwise.
        /// Except when AppConfig.AppType is "befit", the first eight lines get " (N шт)" with the
        /// amount shown without decimals. On the ninth item its name is added, then "..." and the
        /// loop stops. For example, ten items give eight lines with amounts and a ninth line of
        /// name plus "...". For "befit", every name is listed with no amounts.
        /// </summary>
        string GetOrderItemString()
        {
            var value = string.Empty;

            if (OrderInfo != null && OrderInfo.Items != null && OrderInfo.Items.Count > 0)
            {
                var i = 0;
                foreach (var item in OrderInfo.Items)
                {
                    i++;

                    // The separator is added only between entries, so the text never starts with a
                    // line break.
                    if (!string.IsNullOrEmpty(value)) value += $"\r\n";
                    value += $"{item.Name}";
                    
                    if (AppConfig.AppType != "befit")
                    {
                        if (i <= 8)
                            value += $" ({item.Amount.ToString("0")} шт)";
                        else
                        {
                            value += $"...";
                            break;
                        }
                    }
                    
                }
            }
            else if (OrderRequest.Order.Items != null && OrderRequest.Order.Items.Count > 0)
            {
                var i = 0;
                foreach (var item in OrderRequest.Order.Items)
                {
                    i++;

                    if (!string.IsNullOrEmpty(value)) value += $"\r\n";
                    value += $"{item.Name}";

                    if (AppConfig.AppType != "befit")
                    {
                        if (i <= 8)
                            value += $" ({item.Amount.ToString("0")} шт)";
                        else
                        {
                            value += $"...";
                            break;
                        }
                    }
                }
            }

            return value;
        }
        /// <summary>
        /// Joins payment type names with ", ", taking server payments if any exist and request
        /// payments otherwise. An entry whose code matches AppConfig.External.OnlinePayTypeCode,
        /// ignoring case, gets one wallet suffix: the IsApplePay suffix first, or " (Google Pay)"
        /// when IsGooglePay is set instead.
        /// </summary>
        string GetPaymentTypeString()
        {
            var onlineType = AppConfig.External.OnlinePayTypeCode;

            var value = string.Empty;

            if (OrderInfo != null && OrderInfo.Payments != null && OrderInfo.Payments.Count > 0)
            {
                foreach (var item in OrderInfo.Payments)
                {
                    if (!string.IsNullOrEmpty(value)) value += $", ";
                    value += $"{item.PaymentType.Name}";


                    if (item.PaymentType?.Code?.ToLower() == onlineType?.ToLower())
                    {
                        if (OrderInfo.IsApplePay)
                        {
                            value += " (\uF8FFPay)";
                        }
                        else if (OrderInfo.IsGooglePay)
                        {
                            value += " (Google Pay)";
                        }
                    }
                }
            } 
            else if (OrderRequest != null && OrderRequest.Order.PaymentItems != null && OrderRequest.Order.PaymentItems.Count > 0)
            {
                foreach (var item in OrderRequest.Order.PaymentItems)
                {
                    if (!string.IsNullOrEmpty(value)) value += $", ";
                    value += $"{item.PaymentType.Name}";

                    if (item.PaymentType?.Code?.ToLower() == onlineType?.ToLower())
                    {
                        if (OrderRequest.IsApplePay)
                        {
                            value += " (\uF8FFPay)";
                        } 
                        else if (OrderRequest.IsGooglePay)
                        {
                            value += " (Google Pay)";
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Lowercases the text and matches both Russian and English spellings. For example, "In
        /// Progress" gives Cook, and any unlisted text gives Undefined.
        /// </summary>
        public static OrderStatusCode GetStatusCode(string status)
        {
            switch (status.ToLower())
            {
                case "не отправлен":
                    return OrderStatusCode.NotSent;

                case "не подтверждена":
                case "unconfirmed":
                case "not confirmed":
                    return OrderStatusCode.NotAccepted;
                  
                case "новая":
                case "новый":
                case "new":
                    return OrderStatusCode.New;

                case "готовится":
                case "in progress":
                    return OrderStatusCode.Cook;

                case "готово":
                case "ready":
                case "ждет отправки":
                case "waiting":
                    return OrderStatusCode.Cooked;

                case "в пути":
                case "on_way":
                case "on the way":
                    return OrderStatusCode.Transfered;

                case "доставлена":
                case "delivered":
                    return OrderStatusCode.Delivered;

                case "закрыта":
                case "closed":
                    return OrderStatusCode.Closed;

                case "отменена":
                case "cancelled":
                    return OrderStatusCode.Canceled;

                default:
                    return OrderStatusCode.Undefined;
            }
        }

        /// <summary>
        /// Leaves OrderRequest and OrderInfo unset. Newtonsoft.Json uses this public parameterless
        /// constructor when deserializing.
        /// </summary>
        public History()
        {
            Kind = HistoryKind.Order;
        }

        /// <summary>
        /// A null request returns early with only Kind set. Otherwise OrderInfo is still null, so
        /// both cached strings are built from the request.
        /// </summary>
        public History(OrderRequest orderRequest)
        {
            Kind = HistoryKind.Order;

            if (orderRequest == null)
                return;

            this.OrderRequest = orderRequest;
            LocalId = orderRequest.Order.ExternalId != null ? orderRequest.Order.ExternalId.Value : Guid.NewGuid();
            OrderItemString = this.GetOrderItemString();
            PaymentTypeString = this.GetPaymentTypeString();
        }

        /// <summary>
        /// Matches on the uppercased text and returns a Russian label. For example, "on_way" gives
        /// "В пути". Unlisted text is returned unchanged with its original casing. This list
        /// includes "AWAITING" spellings that GetStatusCode does not know.
        /// </summary>
        public static string GetLocalStatus(string status)
        {
            switch (status.ToUpper())
            {
                case "НЕ ОТПРАВЛЕН":
                    return "Не отправлен";

                case "NEW":
                case "НОВАЯ":
                case "НОВЫЙ":
                    return "Новый";

                case "WAITING":
                case "ГОТОВО":
                case "READY":
                case "ЖДЕТ ОТПРАВКИ":
                case "AWAITING":
                case "AWAITING DELIVERY":
                    return "Ждет отправки";

                case "IN PROGRESS":
                case "ГОТОВИТСЯ":
                    return "Готовится";

                case "ON_WAY":
                case "ON THE WAY":
                    return "В пути";

                case "CLOSED":
                case "ЗАКРЫТА":
                    return "Закрыт";

                case "CANCELLED":
                case "ОТМЕНЕНА":
                    return "Отменен";

                case "DELIVERED":
                case "ДОСТАВЛЕНА":
                    return "Доставлен";

                case "NOT CONFIRMED":
                case "UNCONFIRMED":
                case "НЕ ПОДТВЕРЖДЕНА":
                    return "Не подтвержден";

                default:
                    return status;
            }
        }
    }
}
