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
            Phone = Phone.Start(DataDir, Server.BaseUrl);
            var screen = WaitScreen("TabHostForm");
            Assert.Contains("Меню", screen);
            Assert.Contains("Корзина", screen);
            Assert.True(AppSettings.DbIsInit);
            Assert.NotEmpty(DatabaseHelper.GetCityList());
            Assert.Null(AndroidHost.LastError);
        }

        [Fact]
        public void WithoutTheServerTheStartOffersRetry()
        {
            Server.Stop();
            Phone = Phone.Start(DataDir, Server.BaseUrl);
            var screen = WaitScreen("Проверьте подключение к интернету");
            Assert.Contains("StartForm", screen);
            Assert.Contains("\"Повторить\"", screen);

            Phone.Tap("button_cancel");
            screen = WaitScreen("Проверьте подключение к интернету");
            Assert.DoesNotContain("TabHostForm", screen);
        }
    }
}
