/*
 * Checks rules the app relies on below its screens. These cover renewing the API token and failing
 * without a server, signing the config request and its defaults, encrypting stored data, reloading
 * lists by revision, rounding money and time, and mapping order status texts. The constructor
 * passes start: false, so tests that need the running app call StartApp themselves; the rounding
 * and status tests run without it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DeliveryMobile.Tests
{
    /// <summary>The app's own rules the jobs rest on (issues 4 and 6, revisions, status texts).</summary>
    public class RulesTests : AppTest
    {
        public RulesTests() : base(start: false) { }

        [Fact]
        public async Task AfterAServerRestartCallsGetAFreshTokenAndWithoutTheServerTheyFail()
        {
            StartApp();
            var token = AppSettings.Delivery.AccessTokenCash;
            // A second server on the same port replaces the first, so the app keeps its base URL
            // but holds a token the new server does not know.
            var again = new DeliveryServer.Server(Server.Port);
            Server.Stop();
            again.Start();
            try
            {
                // The new server knows no token: the first answer is errorCode 9999, the resend succeeds.
                var cities = await ApiDeliveryWorker.GetCityListAsync();
                Assert.Equal(2, cities.CityList.Count);
                Assert.NotEqual(token, AppSettings.Delivery.AccessTokenCash);
                // SendError returns nothing to await, so the test polls the new server's error
                // list for up to 10 seconds.
                ApiDeliveryWorker.SendError("Проверка", "деталь");
                Assert.True(AndroidHost.WaitFor(() => again.Errors.Any(e => (string)e["subject"] == "Проверка"), 10000));
            }
            finally { again.Stop(); }

            // Once no server runs, the city list call returns null, the order list call throws
            // InvalidOperationException, and SendError must return without throwing.
            Assert.Null(await ApiDeliveryWorker.GetCityListAsync());
            await Assert.ThrowsAsync<InvalidOperationException>(() => ApiDeliveryWorker.GetOrderListAsync(Guid.Empty, "+79261234567"));
            ApiDeliveryWorker.SendError("Без сервера");
        }

        [Fact]
        public async Task TheConfigCallIsSignedAndAnEmptyConfigGivesTheDefaults()
        {
            StartApp();
            // Binding to port 0 lets the system pick a free port. The probe is stopped right away
            // so HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();

            // The call is started without await, because it only completes after the listener
            // below has answered it.
            var call = ApiDeliveryWorker.GetConfigAsync(url);
            var ctx = await listener.GetContextAsync();
            var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            var signature = ctx.Request.Headers["Signature"];
            // The answer is an empty JSON object, so every config field must fall back to its
            // default.
            var answer = Encoding.UTF8.GetBytes("{}");
            ctx.Response.OutputStream.Write(answer, 0, answer.Length);
            ctx.Response.Close();
            var config = await call;

            Assert.Equal("/api/1/config", ctx.Request.Url.AbsolutePath);
            // The expected signature is the lowercase hex HMAC-SHA256 of the raw request body,
            // keyed with the characters of Secret.Sign in reverse order.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(new string(Secret.Sign.Reverse().ToArray()))))
                Assert.Equal(Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(body))).ToLowerInvariant(), signature);
            // Keys the server leaves out: the four standard tabs, SMS login, 5 s banners, no order mail.
            Assert.Equal(new[] { "menu", "profile", "basket", "about" }, config.TabList);
            Assert.True(config.AuthorizationTypeSms);
            Assert.Equal(5, config.MarketingActionSlideInterval);
            Assert.Null(config.EmailOrderFromList);
        }

        [Fact]
        public void SavedCardDataIsEncryptedAtRestAndReadBack()
        {
            StartApp();
            // The card value must not appear in plain text in the preferences file, yet it reads
            // back unchanged; an empty string round-trips as well.
            AppSettings.CardOnlinePanLast = "411111******1111";
            Assert.DoesNotContain("411111", File.ReadAllText(Path.Combine(DataDir, "shared_prefs", "DeliveryMobile.json")));
            Assert.Equal("411111******1111", AppSettings.CardOnlinePanLast);
            AppSettings.CardOnlinePanLast = string.Empty;
            Assert.Equal(string.Empty, AppSettings.CardOnlinePanLast);

            // The exchanged format (the server encrypts the order mail settings in it): Base64 of a
            // random IV and AES-256-CBC with the SHA-256 of the key.
            var first = AesCrypt.EncryptString("секрет", "ключ");
            // Encrypting the same text twice must give different output, which would fail if the
            // IV were reused.
            Assert.NotEqual(first, AesCrypt.EncryptString("секрет", "ключ"));
            var bytes = Convert.FromBase64String(first);
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes("ключ"));
            // The first 16 bytes of the decoded Base64 are the IV, and the rest is the ciphertext.
            Assert.Equal("секрет", Encoding.UTF8.GetString(aes.DecryptCbc(bytes.Skip(16).ToArray(), bytes.Take(16).ToArray())));
            // Input that is not valid ciphertext gives null, not an exception.
            Assert.Null(AesCrypt.DecryptString("не шифр", "ключ"));
        }

        [Fact]
        public void OnlyTheListsWhoseServerRevisionGrewAreDownloadedAgain()
        {
            Server.Config["configDownloadGap"] = 0;
            StartApp();
            var data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            // Only the nomenclature revision is raised. The city is renamed too, but its revision
            // is not, so the stored city keeps its old name.
            data["revision"]["nomenclature"] = 2;
            data["nomenclature"]["productList"][0]["name"] = "Маргарита новая";
            data["cityList"][1]["name"] = "Зеленоград новый";
            var file = Path.GetTempFileName();
            File.WriteAllText(file, data.ToString());
            var again = new DeliveryServer.Server(Server.Port, file);
            Server.Stop();
            again.Start();
            try
            {
                // reset: false keeps the data stored by the first start, so only the list whose
                // revision grew is downloaded.
                StartApp(reset: false);
                Assert.Equal("Маргарита новая", DatabaseHelper.GetProduct(new Guid("a1000000-0000-0000-0000-000000000001")).Name);
                Assert.Contains(DatabaseHelper.GetCityList(), c => c.Name == "Зеленоград");
                Assert.Equal(2, AppSettings.RevisionClient.Nomenclature);
            }
            finally
            {
                again.Stop();
                File.Delete(file);
            }
        }

        [Fact]
        public void MoneyIsRoundedDownTimesUpAndSumsGroupedByThousands()
        {
            // RoundFloor cuts downward: 12.349 to 2 places gives 12.34, and 99.99 to 0 places
            // gives 99.
            Assert.Equal(12.34m, 12.349m.RoundFloor(2));
            Assert.Equal(99m, 99.99m.RoundFloor(0));
            var day = new DateTime(2026, 3, 1);
            // RoundTo5Minute rounds up to the next 5 minutes. 12:03 gives 12:05, an exact 12:05
            // stays, 12:05:30 gives 12:10, and 23:57 crosses into the next day.
            Assert.Equal(day.AddHours(12).AddMinutes(5), day.AddHours(12).AddMinutes(3).RoundTo5Minute());
            Assert.Equal(day.AddHours(12).AddMinutes(5), day.AddHours(12).AddMinutes(5).RoundTo5Minute());
            Assert.Equal(day.AddHours(12).AddMinutes(10), day.AddHours(12).AddMinutes(5).AddSeconds(30).RoundTo5Minute());
            Assert.Equal(day.AddDays(1), day.AddHours(23).AddMinutes(57).RoundTo5Minute());
            // ToCurrencyStr groups thousands with spaces and uses a decimal comma. Zero prints as
            // 0, and true appends the ruble sign.
            Assert.Equal("1 234 567,75", 1234567.75m.ToCurrencyStr());
            Assert.Equal("0", 0m.ToCurrencyStr());
            Assert.Equal("450 ₽", 450m.ToCurrencyStr(true));
        }

        [Fact]
        public void TheServersStatusTextsMapToStatusCodes()
        {
            // Russian texts and the upper-case English text each map to a code. Unknown text gives
            // Undefined, and a new History starts as NotSent.
            Assert.Equal(OrderStatusCode.New, History.GetStatusCode("Новая"));
            Assert.Equal(OrderStatusCode.Transfered, History.GetStatusCode("В пути"));
            Assert.Equal(OrderStatusCode.Delivered, History.GetStatusCode("DELIVERED"));
            Assert.Equal(OrderStatusCode.Canceled, History.GetStatusCode("отменена"));
            Assert.Equal(OrderStatusCode.Undefined, History.GetStatusCode("Потерялась"));
            Assert.Equal(OrderStatusCode.NotSent, new History().StatusCode);
        }
    }
}
