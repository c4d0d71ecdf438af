/*
 * Checks pickup checkout. A basket built with AddToBasket passes through the checkout form with a
 * recipient name and phone. It then either becomes an order on the test server or is refused on
 * the form.
 */
using System.Linq;
using Android.App;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class OrderTests : AppTest
    {
        /// <summary>
        /// Reuses the parameterless CheckoutForPickup to reach the form, then fills in the
        /// recipient and presses next.
        /// </summary>
        void CheckoutForPickup(string name, string phone)
        {
            CheckoutForPickup();
            Phone.Type("eName", name);
            Phone.Type("ePhone", phone);
            Phone.Tap("btnNext");
        }

        [Fact]
        public void BasketGoesToACreatedOrderPaidInCash()
        {
            AddToBasket(0);
            Phone.TapRow("tabs", 1);
            AddToBasket(1);
            Phone.TapRow("tabs", 3);
            Assert.Contains("Пепперони", Screen);
            // Plus on a basket line raises that line's count, so two products give a count of 3
            // while the order still sends 2 items.
            Phone.Tap("btnBasketPlus");
            Assert.Equal(3, DatabaseHelper.GetBasketCount());

            CheckoutForPickup("Иван", "9261234567");
            Phone.Tap("vCash");
            Phone.Tap("btnSendOrder");

            var screen = WaitScreen("Ваш заказ успешно принят");
            var order = Server.Orders.Single();
            Assert.Contains("Номер заказа: " + order.Number, screen);
            var items = order.Request["order"]["items"];
            Assert.Equal(2, items.Count());
            // The ten digits typed on the form are sent with +7 in front.
            Assert.Equal("+79261234567", (string)order.Request["order"]["phone"]);
            Assert.Equal(0, DatabaseHelper.GetBasketCount());
            Assert.Contains(DatabaseHelper.GetHistoryList(), h => h.OrderId == order.OrderId);
            // The mail is polled for up to 20 seconds rather than read at once.
            Assert.True(AndroidHost.WaitFor(() => Server.Mails.Count == 1, 20000));
            Assert.Contains(order.Number, Server.Mails[0].Body);

            Phone.Tap("btnOrderSendMain");
            Phone.TapRow("tabs", 3);
            Assert.DoesNotContain("Пепперони", WaitScreen("Корзина пуста"));
        }

        [Fact]
        public void CheckoutWithoutANameOrWithAShortPhoneIsRefused()
        {
            AddToBasket(0);
            CheckoutForPickup("", "9261234567");
            Assert.Contains("Необходимо ввести имя получателя", Screen);
            Phone.Type("eName", "Иван");
            // Five digits are too short, so the form stays open and no order reaches the server.
            Phone.Type("ePhone", "92612");
            Phone.Tap("btnNext");
            var screen = Screen;
            Assert.Contains("Неверно введен номер телефона получателя", screen);
            Assert.Contains("== OrderCheckoutForm", screen);
            Assert.Empty(Server.Orders);
        }
    }
}
