// Stand-in of the delivery server: the ordering and loyalty calls (POST /api/1/<path>), one handler
// per path, each computed from the request, data.json and what the server has kept.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DeliveryServer
{
    public partial class Server
    {
        private readonly HashSet<string> verifiedPhones = new HashSet<string>();
        private readonly HashSet<string> usedCheckinCodes = new HashSet<string>();
        private readonly Random random = new Random();

        private const int BonusOk = 0, BonusSuccess = 1, BonusError = 2, BonusNotAuthorization = 3;

        private Dictionary<string, Func<string, JObject, object>> DeliveryApi()
        {
            var t = new Dictionary<string, Func<string, JObject, object>>(StringComparer.OrdinalIgnoreCase);
            t["config"] = (b, r) => ConfigAnswer(b);
            t["token"] = (b, r) =>
            {
                var token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                return new { errorCode = 0, accessToken = token, lifeTime = 30 };
            };
            t["error"] = (b, r) =>
            {
                Errors.Add(r);
                Console.WriteLine($"[error report] {Str(r, "subject")} {Str(r, "message")}");
                return new { errorCode = 0 };
            };
            foreach (var list in new[] { "cityList", "streetList", "nomenclature", "terminalList", "actionList", "organizationInfo", "deliveryIntervalList", "stopList", "paymentTypeList" })
                t[list] = (b, r) => new JObject { ["errorCode"] = 0, ["revision"] = data["revision"][list], [list] = data[list].DeepClone() };
            t["workBreakList"] = (b, r) => new JObject
            {
                ["errorCode"] = 0,
                ["revision"] = data["revision"]["workBreakList"],
                ["serverTime"] = DateTime.Now,
                ["workBreakList"] = new JArray(data["workBreakList"].Select(w => new JObject
                {
                    ["terminalId"] = w["terminalId"],
                    ["serverBreakStart"] = DateTime.Today.AddMinutes((int)w["startMinute"]),
                    ["pause"] = w["pause"]
                }))
            };

            t["order/checkCreate"] = (b, r) => { var c = Check(r, out _, out _); c["errorCode"] = 0; return c; };
            t["order/create"] = t["order/createBiz"] = (b, r) => CreateOrder(r);
            t["order/info"] = (b, r) =>
            {
                var o = Orders.FirstOrDefault(x => x.OrderId == Id(r, "orderId"));
                return o == null ? (object)new { errorCode = 1, displayMessage = "Заказ не найден" } : new { errorCode = 0, orderInfo = o.Info };
            };
            t["order/list"] = (b, r) =>
            {
                var id = Id(r, "customerId");
                var phone = Phone10(Str(r, "phone"));
                var list = Orders.Where(o => (id != null && Id(o.Info["customer"], "id") == id)
                    || (phone.Length == 10 && Phone10(Str(o.Info["customer"], "phone")) == phone)).Select(o => o.Info);
                return new { errorCode = 0, orderList = list.ToList() };
            };
            t["order/opinion"] = (b, r) =>
            {
                var orderId = Id(r, "orderId");
                if (orderId != null && Orders.All(o => o.OrderId != orderId)) return new { errorCode = 1, displayMessage = "Заказ не найден" };
                r["isSend"] = true;
                Opinions.Add(r);
                return new { errorCode = 0, displayMessage = "Спасибо за отзыв!" };
            };
            t["address/check"] = (b, r) =>
            {
                var zone = Zone(r["address"]);
                return new { errorCode = 0, checkResult = zone != null, displayMessage = zone == null ? "Доставка по данному адресу не осуществляется" : null };
            };
            t["address/byLocation"] = (b, r) => AddressByLocation((double)Dec(r, "latitude"), (double)Dec(r, "longitude"));
            t["bookTable"] = (b, r) => BookTable(r);
            t["pushToken"] = (b, r) =>
            {
                foreach (var k in PushTokens.Where(x => x.Value == Str(r, "removeToken")).Select(x => x.Key).ToList()) PushTokens.Remove(k);
                if (Str(r, "addToken") != null) PushTokens[Phone10(Str(r, "phone"))] = Str(r, "addToken");
                return new { errorCode = 0 };
            };

            t["bonus/activation"] = (b, r) => Activation(r);
            t["bonus/checkCode"] = (b, r) => CheckCode(r);
            t["bonus/customer"] = (b, r) => GetCustomer(r);
            t["bonus/customerUpdate"] = (b, r) => CustomerUpdate(r);
            t["bonus/addCard"] = (b, r) =>
            {
                var c = Customer(Id(r, "customerId"), null);
                var track = Str(r, "track");
                if (c == null) return new { errorCode = BonusError, problem = "Клиент не найден" };
                if (string.IsNullOrEmpty(track) || track.Length > 20) return new { errorCode = BonusError, problem = "Неверный номер карты" };
                if (CardOwner(track) is JObject other && other != c) return new { errorCode = BonusError, problem = "Карта уже привязана к другому клиенту" };
                if (CardOwner(track) == null) ((JArray)c["cards"]).Add(new JObject { ["number"] = track, ["track"] = track });
                return new { errorCode = BonusSuccess, problem = (string)null };
            };
            t["bonus/checkinOrder"] = (b, r) =>
            {
                var c = Customer(null, Str(r, "phone"));
                if (c == null) return new { errorCode = BonusNotAuthorization, number = (string)null, displayMessage = "Войдите в профиль" };
                var code = new string((Str(r, "shortCode") ?? "").Where(char.IsLetterOrDigit).ToArray()).ToUpper();
                var receipt = data["checkinCodeList"].FirstOrDefault(x => new string(((string)x["shortCode"]).Where(char.IsLetterOrDigit).ToArray()).ToUpper() == code);
                if (receipt == null) return new { errorCode = BonusError, number = (string)null, displayMessage = "Код не найден" };
                if (!usedCheckinCodes.Add(code)) return new { errorCode = BonusError, number = (string)null, displayMessage = "Код уже использован" };
                var bonus = Math.Floor(Dec(receipt, "sum") * Dec(Rank(c), "percent") / 100);
                AddBonus(c, bonus, "Начисление", $"Чек №{receipt["number"]}");
                return new { errorCode = BonusSuccess, number = (string)receipt["number"], displayMessage = $"Чек №{receipt["number"]} привязан, начислено бонусов: {bonus}" };
            };
            t["bonus/checkin"] = (b, r) => { var l = Loyalty(r["orderRequest"] as JObject ?? r); l["errorCode"] = BonusSuccess; return l; };
            t["bonus/transactions"] = (b, r) =>
            {
                var id = Id(r, "customerId");
                if (Customer(id, null) == null) return new { errorCode = BonusNotAuthorization, transactionList = new JObject[0] };
                return new { errorCode = BonusSuccess, transactionList = Transactions.Where(x => Id(x, "customerId") == id).Reverse().ToList() };
            };
            return t;
        }

        #region Config

        private JObject ConfigAnswer(string baseUrl)
        {
            var c = (JObject)Config.DeepClone();
            c["apiUrl"] = baseUrl;
            c["revisionServer"] = data["revision"].DeepClone();
            c["onlinePayType"] = OnlinePayType;
            c["emailOrderFromEncrypt"] = EmailOrderFromEncrypt();
            return c;
        }

        #endregion

        #region Orders

        private JToken Terminal(Guid? id) => data["terminalList"].FirstOrDefault(x => Id(x, "id") == id && id != null);

        private JToken City(JToken address) => address == null || address.Type == JTokenType.Null ? null
            : data["cityList"].FirstOrDefault(c => (Id(address, "cityId") != null && Id(c, "id") == Id(address, "cityId"))
                || string.Equals((string)c["name"], Str(address, "city"), StringComparison.OrdinalIgnoreCase));

        /// <summary>The delivery zone (terminal, sums, duration) of an address whose city and street are known, or null.</summary>
        private JToken Zone(JToken address)
        {
            var city = City(address);
            if (city == null) return null;
            var streets = data["streetList"].Where(s => Id(s, "cityId") == Id(city, "id")).SelectMany(s => s["streetList"]);
            var known = streets.Any(s => (Id(address, "streetId") != null && Id(s, "id") == Id(address, "streetId"))
                || string.Equals((string)s["name"], Str(address, "street"), StringComparison.OrdinalIgnoreCase));
            return known ? data["deliveryZoneList"].FirstOrDefault(z => Id(z, "cityId") == Id(city, "id")) : null;
        }

        private static decimal OrderSum(JToken order)
        {
            var full = Dec(order, "fullSum");
            if (full > 0) return full;
            return (At(order, "items") as JArray ?? new JArray()).Sum(i => Dec(i, "sum") + (At(i, "modifiers") as JArray ?? new JArray()).Sum(m => Dec(m, "sum")));
        }

        /// <summary>CheckCreateOrderResult: the terminal that serves the order, the delivery fee and the problems that block it.</summary>
        private JObject Check(JObject r, out JToken zone, out JToken terminal)
        {
            var order = r["order"];
            var selfService = Flag(order, "isSelfService");
            var sum = OrderSum(order);
            var problems = new List<string>();
            var address = At(order, "address");
            zone = selfService ? null : Zone(address);
            var terminalId = selfService
                ? Id(r, "deliveryTerminalId") ?? (r["terminalAvailableList"] as JArray)?.Select(G).FirstOrDefault(x => x != null)
                : Id(zone, "terminalId") ?? Id(r, "deliveryTerminalId");
            var term = Terminal(terminalId);
            terminal = term;
            if (!selfService && zone == null && (Str(address, "street") != null || Id(address, "streetId") != null))
                problems.Add("Доставка по данному адресу не осуществляется");
            if (term != null && Flag(term, "isOrderProhibited"))
                problems.Add($"Ресторан «{term["name"]}» сейчас не принимает заказы");
            if (term != null)
            {
                var stopped = data["stopList"].Where(s => Id(s, "terminalId") == Id(term, "id") && Dec(s, "balance") <= 0).Select(s => Id(s, "productId")).ToList();
                foreach (var item in (At(order, "items") as JArray ?? new JArray()).SelectMany(i => new[] { i }.Concat(At(i, "modifiers") as JArray ?? new JArray())))
                    if (stopped.Contains(Id(item, "id")))
                        problems.Add($"«{item["name"]}» закончился в ресторане «{term["name"]}»");
            }
            if (zone != null && sum > 0 && sum < Dec(zone, "minSum"))
                problems.Add($"Минимальная сумма заказа для доставки {Dec(zone, "minSum"):0} ₽");
            var fee = zone != null && sum < Dec(zone, "freeDeliverySum") ? Dec(zone, "deliverySum") : 0;
            return new JObject
            {
                ["problem"] = problems.Count > 0 ? string.Join("\n", problems) : null,
                ["deliveryRestriction"] = new JObject
                {
                    ["deliveryTerminalId"] = Id(term, "id"),
                    ["deliveryDurationInMinutes"] = zone != null ? (int)zone["durationInMinutes"] : (int?)term?["selfServiceDurationInMinutes"] ?? 0
                },
                ["deliveryServiceProductInfo"] = fee > 0 ? new JObject { ["productSum"] = fee } : null,
                ["googlePayGateway"] = OnlinePayType == "" ? null : OnlinePayType,
                ["googlePayMerchantId"] = OnlinePayType == "" ? null : data["googlePayMerchantId"]
            };
        }

        private object CreateOrder(JObject r)
        {
            var check = Check(r, out var zone, out var terminal);
            var order = r["order"];
            var selfService = Flag(order, "isSelfService");
            string problem = (string)check["problem"];
            if (problem == null && !(At(order, "items") is JArray items && items.Count > 0)) problem = "Корзина пуста";
            if (problem == null && !selfService && zone == null) problem = "Укажите адрес, по которому мы доставляем";
            if (problem == null && terminal == null) problem = "Выберите ресторан";
            var payments = At(order, "paymentItems") as JArray ?? new JArray();
            var payId = Norm(Str(r, "onlinePayOrderId"));
            var payment = payId == null ? null : Payments.FirstOrDefault(p => p.Id == payId || p.OrderExId == payId);
            if (problem == null && Flag(r, "isOnlinePayConfirmed") && payment != null && !payment.Paid) problem = "Оплата заказа не подтверждена";
            var customer = Customer(Id(r["customer"], "id"), Str(r["customer"], "phone") ?? Str(order, "phone"));
            var walletCode = (string)data["loyalty"]["walletCode"];
            var bonusUsed = payments.Where(p => Str(p["paymentType"], "code") == walletCode).Sum(p => Dec(p, "sum"));
            if (bonusUsed == 0 && Flag(r, "isBonus")) bonusUsed = Dec(r, "bonus");
            if (problem == null && bonusUsed > 0 && (customer == null || Dec(customer, "balance") < bonusUsed)) problem = "Недостаточно бонусов для оплаты";
            if (problem != null) return new { errorCode = 1, displayMessage = problem, orderInfo = (JObject)null };

            foreach (var p in payments)
                if (p["paymentType"] is JObject pt && Str(pt, "name") == null)
                    pt["name"] = data["paymentTypeList"].FirstOrDefault(x => (string)x["code"] == Str(pt, "code"))?["name"];
            var loyalty = Loyalty(r);
            var fee = Dec(check["deliveryServiceProductInfo"], "productSum");
            var discount = Dec(r, "discount") + Dec(loyalty, "discountSumByPromoCode");
            var sum = OrderSum(order) + fee - discount;
            DateTimeOffset.TryParse(Str(order, "date"), out var date);
            var duration = (int)check["deliveryRestriction"]["deliveryDurationInMinutes"];
            var info = new JObject
            {
                ["orderId"] = Guid.NewGuid(),
                ["number"] = ((int)data["firstOrderNumber"] + Orders.Count).ToString(),
                ["status"] = "Новая",
                ["sum"] = sum,
                ["discount"] = discount,
                ["organization"] = data["organizationInfo"]["id"],
                ["deliveryTerminal"] = new JObject { ["deliveryTerminalId"] = terminal["id"], ["restaurantName"] = terminal["name"] },
                ["customer"] = new JObject { ["id"] = customer?["id"], ["name"] = Str(r["customer"], "name") ?? customer?["name"], ["phone"] = Str(r["customer"], "phone") ?? Str(order, "phone") },
                ["address"] = selfService ? null : order["address"],
                ["items"] = order["items"],
                ["payments"] = payments,
                ["createdTime"] = DateTime.Now,
                ["deliveryDate"] = date != default ? date.LocalDateTime : DateTime.Now.AddMinutes(duration),
                ["isSelfInside"] = Flag(r, "isSelfInside"),
                ["noCall"] = Flag(r, "noCall"),
                ["isApplePay"] = Flag(r, "isApplePay"),
                ["isGooglePay"] = Flag(r, "isGooglePay"),
                ["customCheckFirst"] = r["customCheckFirst"],
                ["customCheckSecond"] = r["customCheckSecond"],
                ["deliveryIntervalId"] = r["deliveryIntervalId"],
                ["howTimesPeriodType"] = (int)Dec(r, "howTimesPeriodType"),
                ["orderCount"] = (int)Dec(r, "orderCount"),
                ["orderDuration"] = (int)Dec(r, "orderDuration"),
                ["isChildOrder"] = false
            };
            Orders.Add(new KeptOrder { Request = r, Info = info });
            if (customer != null)
            {
                if (bonusUsed > 0) AddBonus(customer, -bonusUsed, "Списание", $"Оплата заказа №{info["number"]}");
                var accrual = Math.Floor((sum - bonusUsed) * Dec(Rank(customer), "percent") / 100);
                if (accrual > 0) AddBonus(customer, accrual, "Начисление", $"Заказ №{info["number"]}");
            }
            Console.WriteLine($"[order] №{info["number"]} {sum} ₽, {terminal["name"]}");
            return new { errorCode = 0, displayMessage = (string)null, orderInfo = info };
        }

        private object AddressByLocation(double lat, double lon)
        {
            double Km(JToken a) => 6371 * 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin(((double)a["latitude"] - lat) * Math.PI / 360), 2)
                + Math.Cos(lat * Math.PI / 180) * Math.Cos((double)a["latitude"] * Math.PI / 180) * Math.Pow(Math.Sin(((double)a["longitude"] - lon) * Math.PI / 360), 2)));
            var near = data["addressList"].OrderBy(Km).FirstOrDefault();
            if (near == null || Km(near) > (double)data["addressSearchRadiusKm"])
                return new { errorCode = 1, displayMessage = "Адрес не найден", address = (JObject)null };
            var city = data["cityList"].First(c => Id(c, "id") == Id(near, "cityId"));
            var street = data["streetList"].SelectMany(s => s["streetList"]).First(s => Id(s, "id") == Id(near, "streetId"));
            return new
            {
                errorCode = 0,
                displayMessage = (string)null,
                address = new JObject
                {
                    ["cityId"] = city["id"], ["city"] = city["name"], ["streetId"] = street["id"], ["street"] = street["name"],
                    ["home"] = near["home"], ["housing"] = near["housing"],
                    ["location"] = new JObject { ["latitude"] = near["latitude"], ["longitude"] = near["longitude"] }
                }
            };
        }

        private object BookTable(JObject r)
        {
            var terminal = Terminal(Id(r, "terminalId"));
            var persons = (int)Dec(r, "persons");
            if (terminal == null || Flag(terminal, "isBookProhibited")) return new { errorCode = 1, displayMessage = "В этом ресторане нельзя забронировать стол" };
            if (persons < 1 || persons > 30) return new { errorCode = 1, displayMessage = "Укажите количество гостей от 1 до 30" };
            if (!DateTimeOffset.TryParse(Str(r, "date"), out var date) || date < DateTimeOffset.Now) return new { errorCode = 1, displayMessage = "Выберите время в будущем" };
            r["id"] = Guid.NewGuid();
            Bookings.Add(r);
            return new { errorCode = 0, displayMessage = $"Стол на {persons} чел. забронирован на {date:dd.MM.yyyy HH:mm} в ресторане «{terminal["name"]}»" };
        }

        #endregion

        #region Loyalty

        private JObject Customer(Guid? id, string phone) => id != null ? Customers.FirstOrDefault(c => Id(c, "id") == id)
            : Phone10(phone).Length == 10 ? Customers.FirstOrDefault(c => Phone10((string)c["phone"]) == Phone10(phone)) : null;

        private JObject CardOwner(string number) => Customers.FirstOrDefault(c => c["cards"].Any(x => (string)x["number"] == number || (string)x["track"] == number));

        private void AddBonus(JObject customer, decimal sum, string name, string description)
        {
            customer["balance"] = Dec(customer, "balance") + sum;
            Transactions.Add(new JObject
            {
                ["customerId"] = customer["id"], ["name"] = name, ["description"] = description, ["sum"] = sum,
                ["measure"] = "бонусов", ["date"] = DateTime.Now, ["walletName"] = data["loyalty"]["walletName"]
            });
        }

        /// <summary>GetCustomerResponse of a kept customer: its wallet and its rank by the sum of its orders.</summary>
        private JObject CustomerAnswer(JObject c)
        {
            var a = (JObject)c.DeepClone();
            var rank = Rank(c);
            a["errorCode"] = BonusSuccess;
            a["bonusRankName"] = rank["name"];
            a["bonusRankPercent"] = rank["percent"];
            a["walletBalanceList"] = Wallets(c);
            return a;
        }

        /// <summary>The customer's rank (name, percent of accrual) by the sum of its orders.</summary>
        private JToken Rank(JObject c)
        {
            var spent = Orders.Where(o => Id(o.Info["customer"], "id") == Id(c, "id")).Sum(o => Dec(o.Info, "sum"));
            return data["loyalty"]["rankList"].Last(x => spent >= Dec(x, "fromSum"));
        }

        private JArray Wallets(JObject c) => new JArray(new JObject
        {
            ["code"] = data["loyalty"]["walletCode"], ["name"] = data["loyalty"]["walletName"], ["sum"] = Dec(c, "balance"), ["programType"] = 1
        });

        private object GetCustomer(JObject r)
        {
            var id = Id(r, "customerId");
            var card = Str(r, "cardNumber");
            var c = Customer(id, null);
            if (id != null && c == null) return new { errorCode = BonusNotAuthorization, errorMessage = "Клиент не найден" };
            if (c == null && !string.IsNullOrEmpty(card))
            {
                c = CardOwner(card);
                if (c == null) return new { errorCode = BonusError, errorMessage = "Карта не найдена", displayMessage = "Карта не найдена" };
            }
            c ??= Customer(null, Str(r, "phone"));
            if (c == null) return new { errorCode = BonusSuccess, phone = Str(r, "phone") };
            return CustomerAnswer(c);
        }

        private object CustomerUpdate(JObject r)
        {
            var phone = Str(r, "phone");
            var c = Customer(Id(r, "id"), null) ?? Customer(null, phone);
            if (c == null)
            {
                if (!verifiedPhones.Contains(Phone10(phone))) return new { errorCode = BonusNotAuthorization, customerId = Guid.Empty, errorMessage = "Телефон не подтвержден" };
                c = new JObject { ["id"] = Guid.NewGuid(), ["phone"] = "+7" + Phone10(phone), ["balance"] = 0, ["cards"] = new JArray() };
                Customers.Add(c);
                AddBonus(c, Dec(data["loyalty"], "welcomeBonus"), "Начисление", "Приветственные бонусы");
            }
            var card = Str(r, "cardNumber");
            if (!string.IsNullOrEmpty(card) && CardOwner(card) is JObject owner && owner != c)
                return new { errorCode = BonusError, customerId = Guid.Empty, errorMessage = "Карта уже привязана к другому клиенту" };
            foreach (var key in new[] { "name", "email", "birthday", "sex", "shouldReceivePromoActionsInfo" }) c[key] = r[key];
            if (!string.IsNullOrEmpty(card) && CardOwner(card) == null) ((JArray)c["cards"]).Add(new JObject { ["number"] = card, ["track"] = card });
            return new { errorCode = BonusSuccess, customerId = (Guid)c["id"], walletBalanceList = Wallets(c) };
        }

        private object Activation(JObject r)
        {
            var phone = Phone10(Str(r, "phone"));
            if (phone.Length != 10) return new { errorCode = BonusError, displayMessage = "Неверный номер телефона" };
            var code = random.Next(1000, 10000).ToString();
            IssuedCodes[phone] = code;
            var isCall = Flag(r, "isCall");
            // The stand-in's telephony: an SMS is printed; a confirmation call counts as made at once.
            if (isCall) verifiedPhones.Add(phone);
            else Console.WriteLine($"[sms] +7{phone}: код подтверждения {code}");
            return new
            {
                errorCode = BonusOk,
                phoneWaitCall = isCall ? (string)data["organizationInfo"]["phone"] : null,
                displayMessage = isCall ? "Позвоните на указанный номер" : "Код отправлен в SMS"
            };
        }

        private object CheckCode(JObject r)
        {
            var phone = Phone10(Str(r, "phone"));
            var code = Str(r, "code");
            if (!IssuedCodes.ContainsKey(phone)) return new { errorCode = BonusError, errorMessage = "Запросите код ещё раз", isWaitCall = false };
            if (code == null) return verifiedPhones.Contains(phone)
                ? new { errorCode = BonusOk, errorMessage = (string)null, isWaitCall = false }
                : new { errorCode = BonusNotAuthorization, errorMessage = (string)null, isWaitCall = true };
            if (IssuedCodes[phone] != code) return new { errorCode = BonusError, errorMessage = "Неверный код", isWaitCall = false };
            verifiedPhones.Add(phone);
            return new { errorCode = BonusOk, errorMessage = (string)null, isWaitCall = false };
        }

        /// <summary>CheckinResult by the rules of data.json "loyalty": discount from a sum, promo codes, bonus wallet, free product, upsale.</summary>
        private JObject Loyalty(JObject r)
        {
            var l = data["loyalty"];
            var order = r["order"];
            var sum = OrderSum(order);
            var hints = new JArray();
            var discount = sum >= Dec(l, "discountFromSum") ? Math.Round(sum * Dec(l, "discountPercent") / 100, 2) : 0;
            if (discount == 0 && sum > 0) hints.Add($"Добавьте товаров на {Dec(l, "discountFromSum") - sum:0.##} ₽ и получите скидку {Dec(l, "discountPercent"):0}%");
            var code = Str(r, "promoCode");
            var promo = l["promoCodeList"].FirstOrDefault(p => string.Equals((string)p["code"], code, StringComparison.OrdinalIgnoreCase));
            if (code != null && promo == null) hints.Add($"Промокод {code} не найден");
            var promoDiscount = promo != null ? Math.Round(sum * Dec(promo, "percent") / 100, 2) : 0;
            var customer = Customer(Id(r["customer"], "id"), Str(r["customer"], "phone") ?? Str(order, "phone"));
            var payable = Math.Floor((sum - discount - promoDiscount) * Dec(l, "maxPayPercent") / 100);
            var wallet = Math.Min(Dec(customer, "balance"), payable);
            var codes = (At(order, "items") as JArray ?? new JArray()).Select(i => Str(i, "code")).ToList();
            var upsaleCodes = data["nomenclature"]["productList"].Where(p => Id(p, "groupId") == Id(l, "upsaleGroupId")).Select(p => (string)p["code"]).ToList();
            var action = l["actionId"];
            return new JObject
            {
                ["discountSum"] = discount,
                ["discountSumByPromoCode"] = promoDiscount,
                ["promoCode"] = promo != null ? code : null,
                ["availablePaymentList"] = wallet > 0 ? new JArray(new JObject { ["code"] = l["walletCode"], ["name"] = l["walletName"], ["sum"] = wallet, ["programType"] = 1 }) : new JArray(),
                ["hintList"] = hints,
                ["loyaltyResult"] = new JObject
                {
                    ["programResults"] = new JArray(new JObject
                    {
                        ["programId"] = l["programId"],
                        ["freeProducts"] = sum >= Dec(l, "freeProductFromSum") ? new JArray(new JObject { ["productCodes"] = new JArray(l["freeProductCode"]), ["sourceActionId"] = action }) : new JArray(),
                        ["upsales"] = codes.Count > 0 && !codes.Intersect(upsaleCodes).Any() ? new JArray(new JObject { ["productCodes"] = new JArray(upsaleCodes), ["sourceActionId"] = action }) : new JArray()
                    })
                }
            };
        }

        #endregion
    }
}
