/*
 * Covers the app's start in three cases. With the test server running, the first start downloads
 * data and opens the tabs. Without a server, the start screen offers a retry. With several
 * regions, the app asks for one. The constructor passes start: false, so each test starts the app
 * itself through StartApp or Phone.Start, giving a data directory and a server URL.
 */
using System.Linq;
using Android.App;
using Device;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class StartTests : AppTest
    {
        public StartTests() : base(start: false) { }

        [Fact]
        public void FirstStartDownloadsTheDataAndOpensTheTabs()
        {
            StartApp();
            var screen = Screen;
            Assert.Contains("Меню", screen);
            Assert.Contains("Корзина", screen);
            Assert.True(AppSettings.DbIsInit);
            Assert.NotEmpty(DatabaseHelper.GetCityList());
            Assert.Null(AndroidHost.LastError);

            // The second start keeps the stored menu (same revisions), so the basket survives it.
            var product = DatabaseHelper.GetProductListByDepatmentAsync().Result.First();
            DatabaseHelper.SaveBasket(new System.Collections.Generic.List<Basket> { new Basket { Id = System.Guid.NewGuid(), Product = product, Count = 1 } });
            // reset: false keeps the data directory, so the basket saved just above must still be
            // there.
            StartApp(reset: false);
            Assert.Single(DatabaseHelper.GetBasketList());
        }

        [Fact]
        public void WithoutTheServerTheStartOffersRetry()
        {
            // The server is stopped before the phone starts, so the first download cannot succeed.
            Server.Stop();
            Phone = Phone.Start(DataDir, Server.BaseUrl);
            var screen = WaitScreen("Проверьте подключение к интернету");
            Assert.Contains("StartForm", screen);
            Assert.Contains("\"Повторить\"", screen);

            // Cancel on the retry dialog does not get past the start: the connection message stays
            // and the tabs never open.
            Phone.Tap("button_cancel");
            screen = WaitScreen("Проверьте подключение к интернету");
            Assert.DoesNotContain("TabHostForm", screen);
        }
    
        [Fact]
        public void WithSeveralRegionsTheStartAsksForOne()
        {
            // Moves Зеленоград into a region of its own so the data has two regions. The replace
            // only matches the exact JSON layout, with a newline and three spaces.
            var data = System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "data.json"))
                .Replace("\"name\": \"Зеленоград\",\n   \"region\": \"Москва\"", "\"name\": \"Зеленоград\",\n   \"region\": \"Зеленоград\"");
            var file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(file, data);
            // Port 0 is passed instead of Server.Port, the default server is left running, and the
            // phone is pointed at this server's BaseUrl.
            var server = new DeliveryServer.Server(0, file);
            server.Start();
            try
            {
                Phone = Phone.Start(DataDir, server.BaseUrl);
                var screen = WaitScreen("Выберите регион");
                Assert.Contains("Зеленоград", screen);
                Phone.TapRow("llPopupMenuList", 5); // after the template line and button: a divider and a button per region
                WaitScreen("TabHostForm");
                // Choosing the region's row stores it in AppSettings.Region.
                Assert.Equal("Зеленоград", AppSettings.Region);
            }
            finally { server.Stop(); System.IO.File.Delete(file); }
        }
    }
}
