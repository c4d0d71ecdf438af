using Newtonsoft.Json.Linq;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class AboutTests : AppTest
    {
        public AboutTests() : base(start: false) { }

        [Fact]
        public void AboutTabShowsTheOrganisationAndHandsItsContactsToTheDevice()
        {
            // This link becomes the text shared from vShare, which is checked at the end of the
            // contact taps.
            Server.Config["updateLinkAndroid"] = "https://pizza.example/app";
            StartApp();
            Phone.TapRow("tabs", 4);
            var screen = Screen;
            Assert.Contains("AboutActivityGroup > AboutForm", screen);
            Assert.Contains("image imgLogo (photo", screen);
            Assert.Contains("lblEmail \"info@pizza.example, orders@pizza.example\"", screen);
            Assert.Contains("lblAddress \"Москва, Тверская улица, 12\"", screen);
            Assert.Contains("lblDescription \"Пиццерия: доставка и самовывоз\"", screen);

            // Two phones and two addresses are offered in a list; the one picked leaves the app.
            Phone.Tap("vPhone");
            Phone.TapRow("llPopupMenuList", 5);
            Assert.Contains("outside VIEW tel:+74997654321", Screen);
            Phone.Tap("vEmail");
            Phone.TapRow("llPopupMenuList", 3);
            Assert.Contains("outside VIEW mailto:info@pizza.example", Screen);
            Phone.Tap("vWww");
            Assert.Contains("outside VIEW https://pizza.example", Screen);
            Phone.Tap("vDeliveryInfo");
            Assert.Contains("outside VIEW https://pizza.example/delivery", Screen);
            Phone.Tap("vShare");
            Assert.Contains("outside chooser: SEND TEXT=\"https://pizza.example/app\"", Screen);

            // btnMaps opens the terminal list inside the About group, so Back returns to AboutForm
            // instead of leaving the tab.
            Phone.Tap("btnMaps");
            screen = Screen;
            Assert.Contains("AboutActivityGroup > TerminalListForm", screen);
            Assert.Contains("Пиццерия на Тверской", screen);
            Phone.Back();
            Assert.Contains("AboutActivityGroup > AboutForm", Screen);
        }

        [Fact]
        public void ProfileMenuShowsTheItemsTheConfigTurnsOnAndEachOpensItsScreen()
        {
            // Table booking is turned off and the feedback and external links are turned on. This
            // gives the six rows checked below, with the external one last under its configured
            // title.
            Server.Config["menuBookTableVisible"] = false;
            Server.Config["menuFeedbackUrl"] = "https://pizza.example/feedback";
            Server.Config["menuExternalUrl"] = "https://pizza.example/news";
            Server.Config["menuExternalTitle"] = "Новости";
            StartApp();
            Phone.TapRow("tabs", 2);
            var screen = Screen;
            Assert.Contains("list lvMenu (6 rows)", screen);
            Assert.DoesNotContain("Забронировать стол", screen);
            Assert.Contains("[5] Новости / Дополнительная информация по ссылке", screen);

            var opened = new[] { "== ProfileLoginForm", "MenuActivityGroup > HistoryListForm", "MenuActivityGroup > MessageListForm",
                "== BarCodeForm", "outside VIEW https://pizza.example/feedback", "outside VIEW https://pizza.example/news" };
            for (int i = 0; i < opened.Length; i++)
            {
                Phone.TapRow("lvMenu", i);
                Assert.Contains(opened[i], Screen);
                // The first four rows open app screens and need Back. The last two only send a
                // VIEW out of the app, so MenuForm is still the screen, as the next line checks
                // for every row.
                if (i < 4) Phone.Back();
                Assert.Contains("MenuActivityGroup > MenuForm", Screen);
            }
        }

        [Fact]
        public void AboutWebTabShowsTheConfiguredPage()
        {
            var url = Server.BaseUrl + "/images/about.png";
            // With only two tabs the web About tab is index 1 and there is no basket tab, which
            // the last assertion checks.
            Server.Config["tabList"] = new JArray("menu", "aboutweb");
            Server.Config["aboutFormUrl"] = url;
            StartApp();
            Phone.TapRow("tabs", 1);
            var screen = Screen;
            Assert.Contains("[tab AboutWebForm] > AboutWebForm", screen);
            Assert.Contains("web wvAboutWeb " + url, screen);
            Assert.DoesNotContain("Корзина", screen);
        }
    }
}
