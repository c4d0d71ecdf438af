// Stand-in of the card gateways behind the delivery server (billing): register / finishAuthorize /
// orderStatus of each gateway in the shapes its worker in src/ parses, and the payment page it hands
// out, which redirects to failUrlDM unless the payment was marked paid (Server.MarkPaid). A test may
// set fields of the next answer to a call (Server.NextAnswer), e.g. a declined card's actionCode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeliveryServer
{
    public partial class Server
    {
        /// <summary>Per gateway: the name of the card token its orderStatus returns (null: none).</summary>
        private static readonly Dictionary<string, string> Gateways = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["sberbank"] = "bindingId", ["tinkoff"] = "rebillId", ["alfabank"] = null, ["yandexKassa"] = "rebillId",
            ["liqpay"] = "recurrentToken", ["bepaid"] = "recurrentToken", ["cloudpayments"] = null,
            ["ecommpay"] = "recurringId", ["paysera"] = "rebillId", ["rfi"] = null
        };

        private readonly Dictionary<string, JObject> nextAnswers = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Payment id → the form its page must be posted (Liqpay, CloudPayments, Paysera, RFI).</summary>
        private readonly Dictionary<string, string> pageForms = new Dictionary<string, string>();

        /// <summary>
        /// Fields the next answer to a gateway call ("register", "orderStatus", "finishAuthorize")
        /// takes over its own, e.g. NextAnswer("orderStatus", new { actionCode = 2 }) for a card
        /// without money, or new { uid = (string)null }.
        /// </summary>
        public void NextAnswer(string action, object fields)
        {
            lock (sync) nextAnswers[action] = JObject.FromObject(fields);
        }

        private object Billing(string gateway, string action, JObject r, string baseUrl)
        {
            var answer = Answer(gateway, action, r, baseUrl);
            if (answer == null || !nextAnswers.Remove(action, out var next)) return answer;
            var a = JObject.FromObject(answer);
            foreach (var f in next) a[f.Key] = f.Value;
            return a;
        }

        private static string Form(params (string Key, string Value)[] fields) =>
            new System.Net.Http.FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value))).ReadAsStringAsync().Result;

        private object Answer(string gateway, string action, JObject r, string baseUrl)
        {
            gateway = Gateways.Keys.First(k => k.Equals(gateway, StringComparison.OrdinalIgnoreCase));
            var config = new JObject
            {
                ["checkPaymentUrlList"] = new JArray(baseUrl + "/pay/return"),
                ["hiddenUrlList"] = new JArray(baseUrl + "/pay/return", baseUrl + "/pay/fail"),
                ["returnUrlDM"] = baseUrl + "/pay/return",
                ["failUrlDM"] = baseUrl + "/pay/fail",
                ["forwardUrlDM"] = baseUrl + "/pay/forward",
                ["timeoutPaymentFlow"] = 120,
                ["timeoutRequest"] = 30
            };
            if (action.Equals("orderStatus", StringComparison.OrdinalIgnoreCase)) return OrderStatus(gateway, r);
            var isFinish = action.Equals("finishAuthorize", StringComparison.OrdinalIgnoreCase);
            if (!isFinish && !action.Equals("register", StringComparison.OrdinalIgnoreCase)) return null;

            var orderRequest = r["orderRequest"] ?? r["order"];
            var order = At(orderRequest, "order");
            // What the app asks to pay by card: its payment item of the online pay type.
            var online = (At(order, "paymentItems") as JArray)?.FirstOrDefault(i => Str(At(i, "paymentType"), "code") == Str(Config, "onlinePayTypeCode"));
            var p = new Payment
            {
                Gateway = gateway,
                Id = Guid.NewGuid().ToString(),
                OrderExId = Norm(Str(order, "externalId") ?? Str(r, "orderNumber")),
                Sum = r["sum"] != null ? Dec(r, "sum") : r["amount"] != null ? Dec(r, "amount") : online != null ? Dec(online, "sum") : Dec(order, "fullSum")
            };
            if (gateway == "rfi" && string.IsNullOrEmpty(Str(r, "cardHashEncrypt")))
                return new { errorCode = 2, errorMessage = "Проверьте данные карты" };
            p.Paid = IsPaid(p);
            Payments.Add(p);
            var a = new JObject { ["errorCode"] = 0, ["config"] = config };
            if (isFinish)
            {
                // A wallet token has no page: it is paid only if the test marked it so beforehand.
                if (!p.Paid) return new { errorCode = 1, errorMessage = "Платеж отклонен" };
                a[gateway == "cloudpayments" ? "invoiceId" : "paymentId"] = p.Id;
                return a;
            }
            var url = $"{baseUrl}/pay/page/{p.Id}";
            switch (gateway)
            {
                case "alfabank": a["orderId"] = p.Id; a["formUrl"] = url; break;
                case "cloudpayments": a["invoiceId"] = p.Id; a["formUrl"] = url; a["postData"] = pageForms[p.Id] = new JObject { ["invoiceId"] = p.Id, ["amount"] = p.Sum }.ToString(Formatting.None); break;
                case "bepaid": a["token"] = p.Id; a["uid"] = null; a["paymentUrl"] = url; break;
                case "rfi": a["tid"] = p.Id; a["ACSUrl"] = url; a["MD"] = p.Id; a["PaReq"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(p.Id)); a["TermUrl"] = baseUrl + "/pay/return";
                    pageForms[p.Id] = Form(("PaReq", (string)a["PaReq"]), ("MD", p.Id), ("TermUrl", (string)a["TermUrl"]));
                    break;
                case "liqpay":
                    var d = Convert.ToBase64String(Encoding.UTF8.GetBytes(new JObject { ["order_id"] = p.OrderExId, ["amount"] = p.Sum }.ToString(Formatting.None)));
                    a["paymentId"] = p.Id; a["paymentUrl"] = url; a["data"] = d;
                    a["signature"] = Convert.ToBase64String(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(d)));
                    pageForms[p.Id] = Form(("data", d), ("signature", (string)a["signature"]));
                    break;
                case "paysera": a["paymentId"] = p.Id; a["paymentUrl"] = url; a["postData"] = pageForms[p.Id] = new JObject { ["paymentId"] = p.Id, ["amount"] = p.Sum }.ToString(Formatting.None); break;
                default: a["paymentId"] = p.Id; a["paymentUrl"] = url; break;
            }
            return a;
        }

        private object OrderStatus(string gateway, JObject r)
        {
            var ids = new[] { "paymentId", "orderId", "orderExId", "paytoken", "trackingId", "tid" }.Select(k => Str(r, k)).Where(x => x != null).Select(Norm).ToList();
            var p = Payments.LastOrDefault(x => x.Gateway == gateway && ids.Contains(x.Id))
                ?? Payments.LastOrDefault(x => x.Gateway == gateway && ids.Contains(x.OrderExId));
            if (p == null || !p.Paid) return new { errorCode = 1, actionCode = 1, errorMessage = "Платеж не оплачен" };
            var a = new JObject { ["errorCode"] = 0, ["actionCode"] = 0, ["pan"] = "411111******1111" };
            if (Gateways[gateway] != null) a[Gateways[gateway]] = "card-" + p.Id.Substring(0, 8);
            if (gateway == "bepaid") a["uid"] = p.Id;
            if (gateway == "cloudpayments") a["transactionId"] = p.Id;
            return a;
        }

        /// <summary>
        /// /pay/page/{id} (GET, or POST of the gateway's form data) redirects to the return or fail
        /// address, a page without its form answers 400; /pay/return, /pay/fail and /pay/forward
        /// answer a small page.
        /// </summary>
        private void PayPage(HttpListenerContext ctx, string baseUrl, string rest)
        {
            if (rest.StartsWith("page/"))
            {
                Payment p;
                string form;
                lock (sync) { p = Payments.FirstOrDefault(x => x.Id == rest.Substring(5)); pageForms.TryGetValue(rest.Substring(5), out form); }
                // The body itself is read before this; its length tells whether the form came whole.
                if (form != null && (ctx.Request.HttpMethod != "POST" || ctx.Request.ContentLength64 != Encoding.UTF8.GetByteCount(form)))
                {
                    Write(ctx, 400, "text/html; charset=utf-8", Encoding.UTF8.GetBytes("<html><body>Нет данных платежа</body></html>"));
                    return;
                }
                ctx.Response.Redirect($"{baseUrl}/pay/{(p != null && p.Paid ? "return" : "fail")}?paymentId={p?.Id}");
                ctx.Response.OutputStream.Close();
                return;
            }
            var html = $"<html><body>{(rest == "return" ? "Оплата прошла" : "Оплата не прошла")}</body></html>";
            Write(ctx, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));
        }
    }
}
