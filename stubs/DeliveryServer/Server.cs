// Stand-in of the delivery server (with its billing stand-in and mail server): serves on 127.0.0.1
// every call the app makes to AppConfig.External.ApiUrl, from the data in data.json beside it, and
// keeps in memory what it is sent. This file: listener, data, tokens, images, mail, in-process API.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeliveryServer
{
    /// <summary>An order the server accepted: the request as sent and the OrderInfo it answers with.</summary>
    public class KeptOrder
    {
        public JObject Request { get; set; }
        public JObject Info { get; set; }
        public Guid OrderId => (Guid)Info["orderId"];
        public string Number => (string)Info["number"];
        /// <summary>Status text as order/info answers it (e.g. "Новая", "В пути", "Доставлена").</summary>
        public string Status { get => (string)Info["status"]; set => Info["status"] = value; }
    }

    /// <summary>A payment registered at one of the gateways of the billing stand-in.</summary>
    public class Payment
    {
        public string Gateway { get; set; }
        public string Id { get; set; }
        /// <summary>The order's external id (or order number) the app registered it for.</summary>
        public string OrderExId { get; set; }
        public decimal Sum { get; set; }
        public bool Paid { get; set; }
    }

    /// <summary>An e-mail received by the mail server.</summary>
    public class Mail
    {
        public string From { get; set; }
        public List<string> To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public partial class Server
    {
        private readonly object sync = new object();
        private readonly JObject data;
        private HttpListener listener;
        private netDumbster.smtp.SimpleSmtpServer smtp;
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly Dictionary<string, Func<string, JObject, object>> api;
        private bool paidAll;
        private readonly HashSet<string> paidIds = new HashSet<string>();

        public int Port { get; private set; }
        public int SmtpPort { get; private set; }
        public string BaseUrl => $"http://127.0.0.1:{Port}";

        /// <summary>Config's onlinePayType: "" (none: cash and card only) or a gateway name (sberbank, tinkoff, ...).</summary>
        public string OnlinePayType { get; set; } = "";
        /// <summary>The static part of the config answer (data.json "config"); keys set here override it.</summary>
        public JObject Config => (JObject)data["config"];

        public List<KeptOrder> Orders { get; } = new List<KeptOrder>();
        public List<JObject> Bookings { get; } = new List<JObject>();
        public List<JObject> Opinions { get; } = new List<JObject>();
        /// <summary>Customers in the shape bonus/customer answers (id, phone, name, email, cards, balance, ...).</summary>
        public List<JObject> Customers { get; } = new List<JObject>();
        public List<JObject> Transactions { get; } = new List<JObject>();
        public List<JObject> Errors { get; } = new List<JObject>();
        /// <summary>Push tokens by phone digits.</summary>
        public Dictionary<string, string> PushTokens { get; } = new Dictionary<string, string>();
        /// <summary>Confirmation codes sent "by SMS", by the phone's last 10 digits.</summary>
        public Dictionary<string, string> IssuedCodes { get; } = new Dictionary<string, string>();
        public List<Payment> Payments { get; } = new List<Payment>();
        public List<Mail> Mails { get; } = new List<Mail>();

        public Server(int port = 0, string dataFile = null)
        {
            Port = port;
            data = Parse(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json")));
            foreach (JObject c in data["customerList"]) Customers.Add((JObject)c.DeepClone());
            api = DeliveryApi();
        }

        /// <summary>The code last sent to this phone (any format; its last 10 digits are used), or null.</summary>
        public string Code(string phone) => IssuedCodes.TryGetValue(Phone10(phone), out var c) ? c : null;

        /// <summary>
        /// Marks a payment paid, by its payment id or its order's external id; an id not yet registered
        /// is applied when it is. Without an id every payment, also those registered later, is paid.
        /// </summary>
        public void MarkPaid(string id = null)
        {
            lock (sync)
            {
                if (id == null) paidAll = true; else paidIds.Add(Norm(id));
                foreach (var p in Payments) p.Paid |= IsPaid(p);
            }
        }

        /// <summary>Sets the status of the kept order with this number, as the restaurant's staff do; false if there is none.</summary>
        public bool SetStatus(string number, string status)
        {
            lock (sync)
            {
                var order = Orders.FirstOrDefault(o => o.Number == number);
                if (order != null) order.Status = status;
                return order != null;
            }
        }

        private bool IsPaid(Payment p) => paidAll || paidIds.Contains(p.Id) || (p.OrderExId != null && paidIds.Contains(p.OrderExId));

        public void Start()
        {
            if (Port == 0) Port = FreePort();
            SmtpPort = FreePort();
            smtp = netDumbster.smtp.SimpleSmtpServer.Start(SmtpPort);
            smtp.MessageReceived += (s, e) => OnMail(e.Message);
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { break; }
                    _ = Task.Run(() => Handle(ctx));
                }
            });
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch { }
            try { smtp?.Stop(); } catch { }
        }

        #region HTTP

        private void Handle(HttpListenerContext ctx)
        {
            var path = ctx.Request.Url.AbsolutePath;
            var baseUrl = "http://" + (ctx.Request.Headers["Host"] ?? $"127.0.0.1:{Port}");
            try
            {
                string body;
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                if (path.StartsWith("/images/"))
                {
                    Write(ctx, 200, "image/png", Png(path));
                    return;
                }
                if (path.StartsWith("/pay/"))
                {
                    PayPage(ctx, baseUrl, path.Substring(5));
                    return;
                }
                string json;
                lock (sync)
                {
                    var answer = Api(path.StartsWith("/api/1/") ? path.Substring(7) : path, body, baseUrl, ctx.Request.Headers["Authorization"]);
                    if (answer == null)
                    {
                        Console.Error.WriteLine($"[server] unknown call {path}");
                        answer = new { errorCode = 1, displayMessage = "Неизвестный метод" };
                    }
                    json = Absolute(JToken.FromObject(answer), baseUrl).ToString(Formatting.None);
                }
                Write(ctx, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[server] {path}: {ex}");
                try { Write(ctx, 200, "application/json", Encoding.UTF8.GetBytes("{\"errorCode\":1,\"displayMessage\":\"Ошибка сервера\"}")); } catch { }
            }
        }

        private object Api(string name, string body, string baseUrl, string authorization)
        {
            var req = body.Trim().Length == 0 ? new JObject() : Parse(body);
            var slash = name.IndexOf('/');
            var gateway = slash > 0 ? name.Substring(0, slash) : null;
            var isGateway = gateway != null && Gateways.ContainsKey(gateway);
            if (!isGateway && !api.ContainsKey(name)) return null;
            if (name != "config" && name != "token" && name != "error"
                && (authorization == null || !tokens.Contains(authorization.Replace("Bearer ", "").Trim())))
                return new { errorCode = 9999, displayMessage = "Требуется авторизация" };
            return isGateway ? Billing(gateway, name.Substring(slash + 1), req, baseUrl) : api[name](baseUrl, req);
        }

        private static void Write(HttpListenerContext ctx, int status, string type, byte[] bytes)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }

        /// <summary>Data keeps image and page addresses as "/images/..."; answers carry them absolute.</summary>
        private static JToken Absolute(JToken t, string baseUrl)
        {
            foreach (var v in t.SelectTokens("..*").OfType<JValue>().Where(v => v.Type == JTokenType.String && ((string)v).StartsWith("/images/")).ToList())
                v.Value = baseUrl + (string)v;
            return t;
        }

        #endregion

        #region Helpers

        private static JObject Parse(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JObject.Load(reader);
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static JToken At(JToken t, string key) => (t as JObject)?[key];
        private static string Str(JToken t, string key) => At(t, key) == null || At(t, key).Type == JTokenType.Null ? null : At(t, key).ToString();
        private static decimal Dec(JToken t, string key) => decimal.TryParse(Str(t, key), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0;
        private static Guid? G(JToken v) => Guid.TryParse(v == null || v.Type == JTokenType.Null ? null : v.ToString(), out var g) && g != Guid.Empty ? g : (Guid?)null;
        private static Guid? Id(JToken t, string key) => G(At(t, key));
        private static bool Flag(JToken t, string key) => At(t, key)?.Type == JTokenType.Boolean && (bool)At(t, key);
        private static string Phone10(string phone)
        {
            var digits = new string((phone ?? "").Where(char.IsDigit).ToArray());
            return digits.Length > 10 ? digits.Substring(digits.Length - 10) : digits;
        }

        /// <summary>The app's AesCrypt format: AES-256-CBC, PKCS7, key = SHA-256 of the key string, IV before the cipher, Base64.</summary>
        private static string Encrypt(string plain, string key)
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            aes.GenerateIV();
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV, PaddingMode.PKCS7);
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }

        /// <summary>Order ids arrive as Guids in either format ("D" or "N"); they are compared in one.</summary>
        private static string Norm(string id) => Guid.TryParse(id, out var g) ? g.ToString() : id;

        private static string Reverse(string s) => new string(s.Reverse().ToArray());

        /// <summary>A tiny 8x8 PNG whose colour comes from the file name.</summary>
        private static byte[] Png(string name)
        {
            var h = (uint)name.Aggregate(17, (a, c) => a * 31 + c);
            var raw = new List<byte>();
            for (int y = 0; y < 8; y++)
            {
                raw.Add(0);
                for (int x = 0; x < 8; x++) raw.AddRange(new[] { (byte)h, (byte)(h >> 8), (byte)(h >> 16) });
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw.ToArray());
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            void Chunk(string type, byte[] d)
            {
                var td = Encoding.ASCII.GetBytes(type).Concat(d).ToArray();
                png.Write(BitConverter.GetBytes(d.Length).Reverse().ToArray());
                png.Write(td);
                png.Write(BitConverter.GetBytes(Crc(td)).Reverse().ToArray());
            }
            Chunk("IHDR", new byte[] { 0, 0, 0, 8, 0, 0, 0, 8, 8, 2, 0, 0, 0 });
            Chunk("IDAT", z.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }

        private static uint Crc(byte[] bytes)
        {
            uint c = 0xFFFFFFFF;
            foreach (var b in bytes)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return ~c;
        }

        #endregion

        #region Mail

        /// <summary>The SMTP account list of the config (emailOrderFromEncrypt), pointing at the mail server.</summary>
        private string EmailOrderFromEncrypt()
        {
            var account = (JObject)data["smtp"].DeepClone();
            account["host"] = "127.0.0.1";
            account["port"] = SmtpPort;
            account["ssl"] = false;
            var list = new JArray(account).ToString(Formatting.None);
            return Encrypt(Convert.ToBase64String(Encoding.UTF8.GetBytes(list)), Reverse("EMAIL_ORDER_AES_KEY_PLACEHOLDER"));
        }

        private void OnMail(netDumbster.smtp.SmtpMessage message)
        {
            var m = MimeKit.MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(message.Data)));
            var mail = new Mail
            {
                From = message.FromAddress?.Address,
                To = m.To.Mailboxes.Select(x => x.Address).ToList(),
                Subject = m.Subject,
                Body = m.HtmlBody ?? m.TextBody
            };
            lock (sync) Mails.Add(mail);
            Console.WriteLine($"[mail] {mail.From} -> {string.Join(", ", mail.To)}: {mail.Subject}");
        }

        #endregion
    }
}
