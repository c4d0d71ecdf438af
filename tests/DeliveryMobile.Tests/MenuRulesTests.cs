/*
 * Drives the app through its menu screens with StartApp, Phone taps and typing, then checks the
 * rendered Screen text, the stored basket and addresses, and AppSettings. The constructor passes
 * start: false, so each test starts the app itself, which lets NewAddress change Server.Config
 * before the start. The tests cover product search, a promotion page with photo zoom, the basket's
 * maximum count, confirming a delivery address against the server, and promo codes.
 */
using System;
using System.Linq;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class MenuRulesTests : AppTest
    {
        /// <summary>
        /// With start: false the app is not running yet, so every test here must call StartApp,
        /// either directly or through NewAddress.
        /// </summary>
        public MenuRulesTests() : base(start: false) { }

        [Fact]
        public void SearchNeedsTwoLettersAndAddsTheFoundProduct()
        {
            StartApp();
            Phone.TapRow("tabs", 1);
            Phone.Tap("btnGroupListSearch");
            // A single letter is too short to search, so the list shows the prompt to define
            // search conditions instead of results.
            Phone.Type("eSearch", "с");
            Assert.Contains("productSearchEmptyList \"Определите условия поиска\"", Screen);
            // Two letters are enough to search, but this query matches nothing, so the empty-list
            // text appears instead.
            Phone.Type("eSearch", "щи");
            Assert.Contains("productSearchEmptyList \"Список блюд пуст\"", Screen);
            Phone.Type("eSearch", "сок");
            var screen = Screen;
            Assert.Contains("list lvProductSearch (1 rows)", screen);
            Assert.Contains("Апельсиновый сок", screen);

            // The add is checked both in the confirmation text and in the database, so the tap
            // must store a line, not only show a message.
            Phone.Tap("btnProductBasket");
            Assert.Contains("Апельсиновый сок добавлен в корзину", Screen);
            Assert.Equal("Апельсиновый сок", DatabaseHelper.GetBasketList().Single().Product.Name);
        }

        [Fact]
        public void PromotionOpensItsPageAndItsPhotoZooms()
        {
            StartApp();
            Phone.TapRow("lvMain", 1);
            var screen = Screen;
            Assert.Contains("== ActionPageForm", screen);
            Assert.Contains("lblName \"Вторая пицца за полцены\"", screen);
            Assert.Contains("Период действия с 01.01.2020 по 31.12.2099", screen);
            Phone.Tap("imgPhoto");
            Assert.Contains("== PhotoZoomActivity", Screen);
            Phone.Back();
            Assert.Contains("== ActionPageForm", Screen);
        }

        [Fact]
        public void ProductCardRefusesMoreThanTheMaximumCount()
        {
            StartApp();
            Phone.TapRow("tabs", 1);
            Phone.Tap("vCard");
            Phone.TapRow("lvProductList", 0);
            // The count starts at 1, so ten taps on plus make 11, which is over the maximum of 10;
            // the add is refused and the basket stays empty.
            for (int i = 0; i < 10; i++) Phone.Tap("productform_btnPlus");
            Phone.Tap("productform_btnToBasket");
            Assert.Contains("toast \"Максимальное количество 10 шт\"", Screen);
            Assert.Equal(0, DatabaseHelper.GetBasketCount());

            // One minus brings 11 back to 10, which is accepted and stored as a single line.
            Phone.Tap("productform_btnMinus");
            Phone.Tap("productform_btnToBasket");
            Assert.Equal(10, DatabaseHelper.GetBasketList().Single().Count);
        }

        /// <summary>
        /// Sets orderTypeRequired on the server before StartApp, so the app starts with it. It then
        /// fills a new delivery address up to the house number. city is the row index in the city
        /// popup, and the first street row is always picked.
        /// </summary>
        void NewAddress(int city, string home)
        {
            Server.Config["orderTypeRequired"] = true;
            StartApp();
            Phone.TapRow("tabs", 1);
            Phone.Tap("btnDelivery");
            Phone.Tap("ButtonNew");
            Phone.Tap("Button_City");
            Phone.TapRow("llPopupMenuList", city);
            Phone.Tap("Button_Street");
            Phone.TapRow("lvStreetList", 0);
            Phone.Type("Edit_Home", home);
        }

        [Fact]
        public void NewDeliveryAddressIsConfirmedForTheTerminalOfItsZone()
        {
            // City row 5 with house 7 and flat 12 must be accepted. The save switches the order
            // type to delivery and leaves exactly one active terminal, the one checked below.
            NewAddress(5, "7");
            Phone.Type("Edit_Appartment", "12");
            Phone.Tap("Button_Save");
            var screen = WaitScreen("btnGroupListOrderType \"Доставка: Зеленоград, ул. Панфиловский проспект, д. 7, кв. 12\"");
            Assert.Contains("GroupListActivityGroup > GroupListForm", screen);
            Assert.Equal(OrderTypeEnum.Delivery, AppSettings.OrderTypeActive);
            Assert.Equal(Guid.Parse("71000000-0000-0000-0000-000000000002"), AppSettings.TerminalIdActiveList.Single());
            Assert.Equal("Панфиловский проспект", DatabaseHelper.GetAddressList().Single().Street);
        }

        [Fact]
        public void NewDeliveryAddressIsRefusedWithoutStreetHouseOrServerConfirmation()
        {
            NewAddress(3, "");
            Phone.Tap("Button_Save");
            Assert.Contains("Необходимо ввести № дома", Screen);
            Phone.Type("Edit_Home", "5");
            // With the house now filled in, stopping the server leaves the address unconfirmed.
            // The save is refused, no order type is set and no address is stored.
            Server.Stop();
            Phone.Tap("Button_Save");
            var screen = WaitScreen("Доставка по данному адресу не осуществляется");
            Assert.Contains("== AddressListForm", screen);
            Assert.Equal(OrderTypeEnum.None, AppSettings.OrderTypeActive);
            Assert.Empty(DatabaseHelper.GetAddressList());
        }

        [Fact]
        public void PromoCodeInTheBasketGivesItsDiscount()
        {
            StartApp();
            AddToBasket();
            // The promo code is offered to a signed-in customer only.
            LogInBySms("9990000001");
            Phone.Tap("btnSave");

            Phone.TapRow("tabs", 3);
            Phone.Tap("btnPromoCode");
            Phone.Type("popup_promocode_value", "PIZZA99");
            Phone.Tap("popup_promocode_ok");
            // An unknown code leaves the total unchanged at 450.
            var screen = WaitScreen("Промокод PIZZA99 не найден");
            Assert.Contains("Итого к оплате: 450 ₽", screen);

            Phone.Tap("btnPromoCode");
            Phone.Type("popup_promocode_value", "PIZZA15");
            Phone.Tap("popup_promocode_ok");
            // A valid code takes 67 off, so 450 − 67 = 383, and the button then shows the applied
            // code.
            screen = WaitScreen("Промокод: 67 ₽");
            Assert.Contains("Итого к оплате: 383 ₽", screen);
            Assert.Contains("btnPromoCode \"PIZZA15\"", screen);
        }
    }
}
