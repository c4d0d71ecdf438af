/*
 * Pickup orders paid by card online are driven through the phone UI for each gateway, and the
 * server's recorded payments and orders are checked. PayOnline sets the gateway, then starts the
 * app and walks to order sending. EnterCard covers RFI's extra card screen. Server.MarkPaid and
 * Server.NextAnswer must be called before the step they affect, because they decide how the next
 * payment check or register call answers.
 */
using System.Linq;
using Xunit;

namespace DeliveryMobile.Tests
{
    /// <summary>Online card payment of a pickup order through each gateway's helper, worker and page at the billing stand-in.</summary>
    public class PaymentTests : AppTest
    {
        public PaymentTests() : base(false) { }

        /// <summary>Starts the app with the gateway, puts a pizza (450 ₽) in the basket and sends it for pickup paid by card online.</summary>
        void PayOnline(string gateway, bool login = false)
        {
            // Set before StartApp, so the app is started with this gateway already chosen.
            Server.OnlinePayType = gateway;
            StartApp();
            if (login)
            {
                Phone.TapRow("tabs", 0);
                Phone.Tap("btnLogin");
                Phone.Tap("btnSms");
                Phone.Type("ePhone", "9990000001");
                Phone.Tap("btnNext");
                // The SMS code is read from the server for the same phone number typed above.
                Phone.Type("eCode", Server.Code("9990000001"));
                Phone.Tap("btnSave");
                WaitScreen("TabHostForm");
            }
            AddToBasket();
            CheckoutForPickup();
            // Only a guest types a name and phone; the logged-in path goes straight on.
            if (!login) { Phone.Type("eName", "Иван"); Phone.Type("ePhone", "9261234567"); }
            Phone.Tap("btnNext");
            Phone.Tap("vCard");
            Phone.Tap("btnSendOrder");
        }

        /// <summary>RFI takes the card in the app before it registers the payment.</summary>
        void EnterCard()
        {
            WaitScreen("lblOrderSendCardTitle");
            Phone.Type("eOrderSendCardNumber", "4111111111111111");
            Phone.Type("eOrderSendCardMonth", "12");
            Phone.Type("eOrderSendCardYear", "30");
            Phone.Type("eOrderSendCardHolder", "IVAN PETROV");
            Phone.Tap("btnOrderSendCardPay");
        }

        // The pages of Liqpay (data + signature), CloudPayments and Paysera (postData) and RFI (PaReq, MD,
        // TermUrl) open only with the whole form posted, so those rows also prove the helpers' POST.
        [Theory]
        [InlineData("sberbank")] [InlineData("tinkoff")] [InlineData("alfabank")] [InlineData("yandexkassa")] [InlineData("liqpay")]
        [InlineData("bepaid")] [InlineData("cloudpayments")] [InlineData("ecommpay")] [InlineData("paysera")] [InlineData("rfi")]
        public void ADeclinedPaymentReturnsToPaymentAndAPaidRetrySendsTheOrder(string gateway)
        {
            // MarkPaid has not been called yet, so this first payment comes back declined.
            PayOnline(gateway);
            if (gateway == "rfi") EnterCard();
            Assert.Contains("== OrderCheckoutPayForm", WaitScreen("Платеж отклонен"));
            // Exactly one payment was registered on the decline, and its gateway matches
            // regardless of case.
            Assert.Equal(gateway, Server.Payments.Single().Gateway, ignoreCase: true);
            Assert.Empty(Server.Orders);
            Phone.Tap("button_ok");

            // Marking paid before tapping again makes the retry's payment succeed.
            Server.MarkPaid();
            Phone.Tap("btnSendOrder");
            // RFI asks for the card again on every attempt, not only the first.
            if (gateway == "rfi") EnterCard();
            WaitScreen("Ваш заказ успешно принят");
            var request = Server.Orders.Single().Request;
            Assert.True((bool)request["isOnlinePayConfirmed"]);
            // The order carries the id of the last payment, the successful retry, not the declined
            // one.
            Assert.Equal(Server.Payments.Last().Id, (string)request["onlinePayOrderId"]);
            // A sent order empties the basket.
            Assert.Equal(0, DatabaseHelper.GetBasketCount());
        }

        [Fact]
        public void APaidOrderOfALoggedInCustomerSavesTheCardForTheNextOrderUntilLogout()
        {
            // Marked paid before checkout, so the very first payment succeeds.
            Server.MarkPaid();
            PayOnline("bepaid", login: true); // 'Сохранить карту' is ticked: Bepaid keeps the card only then
            WaitScreen("Ваш заказ успешно принят");
            // The rebill id is "card-" plus the first 8 characters of the payment id, e.g. id
            // "abcdef12-34..." gives "card-abcdef12".
            Assert.Equal("card-" + Server.Payments.Single().Id.Substring(0, 8), AppSettings.CardOnlineRebillIdLast);
            Assert.Equal("411111******1111", AppSettings.CardOnlinePanLast);
            Assert.Equal(OnlinePayType.Bepaid, AppSettings.CardOnlineBankLast);

            Phone.Tap("btnOrderSendMain");
            AddToBasket();
            CheckoutForPickup();
            // Logged in, so no name or phone is typed for the second order.
            Phone.Tap("btnNext");
            Phone.Tap("vCard");
            // Choosing card payment now shows the masked card saved from the first order.
            Assert.Contains("lblCardOnlinePan \"411111******1111\"", Screen);

            // Two backs leave checkout; tab 2, then menu row 0, lead to the profile's logout.
            Phone.Back();
            Phone.Back();
            Phone.TapRow("tabs", 2);
            Phone.TapRow("lvMenu", 0);
            Phone.Tap("Profile_btnLogout");
            Phone.Tap("button_ok");
            // Joining both settings gives an empty string only when both were cleared on logout.
            Assert.Equal("", AppSettings.CardOnlinePanLast + AppSettings.CardOnlineRebillIdLast);
        }

        [Theory]
        [InlineData(2, "Недостаточно средств на карте")]
        [InlineData(3, "Истек срок действия карты")]
        [InlineData(4, "Проверьте правильность ввода карточных данных")]
        public void AlfabankNamesWhyTheCardWasDeclined(int actionCode, string text)
        {
            // The queued orderStatus answer carries this actionCode, and each code must show its
            // own decline text.
            Server.NextAnswer("orderStatus", new { actionCode });
            PayOnline("alfabank");
            Assert.Contains("== OrderCheckoutPayForm", WaitScreen(text));
            Assert.Empty(Server.Orders);
        }

        [Fact]
        public void BepaidPaidWithoutAUidSendsAnUnconfirmedOrder()
        {
            Server.MarkPaid();
            // Paid, but the status has no uid, so the order is still sent, marked unconfirmed and
            // with no payment id.
            Server.NextAnswer("orderStatus", new { uid = (string)null });
            PayOnline("bepaid");
            WaitScreen("Платеж не подтвержден");
            var request = Server.Orders.Single().Request;
            Assert.False((bool)request["isOnlinePayConfirmed"]);
            Assert.Null((string)request["onlinePayOrderId"]);
        }

        [Fact]
        public void RfiAsksForTheCardFirstAndAgainWhenTheBankRefusesIt()
        {
            PayOnline("rfi");
            Assert.Contains("К оплате 450 ₽", WaitScreen("lblOrderSendCardTitle"));
            // The card screen already shows the 450 ₽ total before any payment is registered.
            Assert.Empty(Server.Payments);
            // The register call is answered with errorCode 2, so after the card is entered the app
            // stays on the card form with the error and sends no order.
            Server.NextAnswer("register", new { errorCode = 2 });
            EnterCard();
            var screen = WaitScreen("Проверьте правильность ввода карточных данных");
            Assert.Contains("vOrderSendCard", screen);
            Assert.Empty(Server.Orders);
        }
    }
}
