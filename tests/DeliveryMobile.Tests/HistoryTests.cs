using System.Collections.Generic;
using System.Linq;
using Android.App;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class HistoryTests : AppTest
    {
        // The server's config makes an opened order ask for its status, so a status changed there reaches the screen.
        public HistoryTests() : base(start: false)
        {
            Server.Config["orderStatusUpdateAfterOpenForm"] = true;
            StartApp();
        }

        /// <summary>
        /// Single fails unless the server holds exactly one order, so a test can call this only
        /// once. Because each test gets a fresh server, that order is the one just sent.
        /// </summary>
        DeliveryServer.KeptOrder SendOrder()
        {
            AddToBasket();
            CheckoutForPickup();
            Phone.Type("eName", "Иван");
            Phone.Type("ePhone", "9261234567");
            Phone.Tap("btnNext");
            Phone.Tap("vCash");
            Phone.Tap("btnSendOrder");
            WaitScreen("Ваш заказ успешно принят");
            Phone.Tap("btnOrderSendMain");
            return Server.Orders.Single();
        }

        /// <summary>
        /// Menu row 1 is the history list, as AboutTests also checks, and row 0 is the only order
        /// sent.
        /// </summary>
        void OpenOrder()
        {
            Phone.TapRow("tabs", 2);
            Phone.TapRow("lvMenu", 1);
            Phone.TapRow("lvHistoryList", 0);
        }

        /// <summary>
        /// Builds the data of a push; tests add keys such as orderId, orderStatus or url before
        /// Phone.Push.
        /// </summary>
        static Dictionary<string, string> Push(string type, string title, string body) =>
            new Dictionary<string, string> { ["type"] = type, ["title"] = title, ["body"] = body };

        [Fact]
        public void SentOrderIsListedRefreshedFromTheServerAndRepeatedIntoTheBasket()
        {
            var order = SendOrder();
            // The status request of the opened order reads back this change to the server's kept
            // order, as the WaitScreen below shows.
            order.Status = "Готовится";
            Phone.TapRow("tabs", 2);
            Phone.TapRow("lvMenu", 1);
            Assert.Contains($"Заказ №{order.Number}", Screen);
            Phone.TapRow("lvHistoryList", 0);
            var screen = WaitScreen("lbHistoryFormStatus \"Готовится\"");
            Assert.Contains("== TabHostForm [tab MenuActivityGroup] > MenuActivityGroup > HistoryForm", screen);
            Assert.Contains("№ " + order.Number, screen);
            Assert.Contains("Маргарита | x 1 | 450 ₽", screen);
            Assert.Contains("lbHistoryFormSum \"450\"", screen);
            Assert.Contains("lbHistoryFormAddress \"Пиццерия на Тверской\"", screen);

            order.Status = "В пути";
            Phone.Tap("btnHistoryFormRefresh");
            screen = WaitScreen("lbHistoryFormStatus \"В пути\"");
            Assert.Contains($"Статус заказа  № {order.Number} обновлен", screen);

            Phone.Tap("btnHistoryFormRepeat");
            screen = Screen;
            Assert.Contains("[tab BasketForm] > BasketForm", screen);
            Assert.Contains("Маргарита", screen);
            // Repeat switches to the basket tab and leaves exactly one basket entry, counted in
            // the app's local database.
            Assert.Equal(1, DatabaseHelper.GetBasketCount());
        }

        [Fact]
        public void RefreshThatTheServerCannotAnswerKeepsTheShownStatus()
        {
            var order = SendOrder();
            order.Status = "Готовится";
            OpenOrder();
            WaitScreen("lbHistoryFormStatus \"Готовится\"");
            // With no orders left the server cannot answer the status request. The refresh
            // therefore reports failure and the label keeps the earlier status.
            Server.Orders.Clear();
            Phone.Tap("btnHistoryFormRefresh");
            var screen = Screen;
            Assert.Contains($"Не удалось обновить статус заказа № {order.Number}", screen);
            Assert.Contains("lbHistoryFormStatus \"Готовится\"", screen);
        }

        [Fact]
        public void ClosedOrderTakesOneOpinionThatTheServerKeeps()
        {
            var order = SendOrder();
            order.Status = "Закрыта";
            OpenOrder();
            Phone.Tap("btnHistoryFormOpinion");
            // Sending with no rating and no comment is refused on screen, and nothing reaches the
            // server.
            Phone.Tap("btnOpinionSend");
            var screen = Screen;
            Assert.Contains("Необходимо ответить на один из вопросов", screen);
            Assert.Contains("== OpinionForm", screen);
            Assert.Empty(Server.Opinions);

            Phone.Tap("btnOpinionRate4");
            Phone.Type("eOpinionComment", "Вкусно");
            Phone.Tap("btnOpinionSend");
            var opinion = Server.Opinions.Single();
            Assert.Equal(order.OrderId.ToString(), (string)opinion["orderId"]);
            // A rating of 4 is stored under the common survey mark, and orderId arrives as the
            // order's id string.
            Assert.Equal(4, (int)opinion["marks"][SurveyItemType.Common]);
            Assert.Equal("Вкусно", (string)opinion["comment"]);
            Assert.Contains("Спасибо за отзыв!", Screen);

            // The order no longer offers an opinion, also when it is opened again.
            Phone.Back();
            Phone.TapRow("lvHistoryList", 0);
            screen = Screen;
            Assert.Contains("HistoryForm", screen);
            Assert.DoesNotContain("btnHistoryFormOpinion", screen);
        }

        [Fact]
        public void OrderPushOpensTheOrderOrShowsTheMessageOnTheListForAnUnknownOrder()
        {
            var order = SendOrder();
            var push = Push("order", "Заказ", "Статус изменён");
            // A random id matches no order, so the app opens the history list and shows the push
            // body as a message.
            push["orderId"] = System.Guid.NewGuid().ToString();
            Phone.Push(push);
            var screen = Screen;
            Assert.Contains("> HistoryListForm", screen);
            Assert.Contains("popup_dialog_message \"Статус изменён\"", screen);

            // A tap on the notification while the app is closed.
            Phone.Stop();
            order.Status = "В пути";
            // This time the id belongs to the sent order and the push also carries the new status.
            // The app starts from the push and opens that order.
            push["orderId"] = order.OrderId.ToString();
            push["orderStatus"] = "В пути";
            Phone.Push(push);
            screen = WaitScreen("lbHistoryFormNumber \"№ " + order.Number + "\"");
            Assert.Contains("lbHistoryFormStatus \"В пути\"", screen);
        }

        [Fact]
        public void NewsPushIsKeptInTheMessageListAndOffersItsLink()
        {
            var push = Push("news", "Акция", "Две пиццы по цене одной");
            // With a url the message offers "Перейти", and OK opens the link outside the app.
            push["url"] = "http://pizza.example/action";
            Phone.Push(push);
            var screen = Screen;
            Assert.Contains("> MessageListForm", screen);
            Assert.Contains("button_ok \"Перейти\"", screen);
            Phone.Tap("button_ok");
            screen = Screen;
            Assert.Contains("Акция / Две пиццы по цене одной", screen);
            Assert.Contains("outside VIEW http://pizza.example/action", screen);
        }

        [Fact]
        public void LoggedInDeviceKeepsItsPushTokenOnTheServerUntilLogoutAndABalancePushRefreshesTheBonuses()
        {
            LogInBySms("9990000001");
            Phone.Tap("btnSave");
            // The token is registered after Save on the app's own thread, so the test polls for up
            // to ten seconds. If WaitFor returns false, the assertion fails.
            Assert.True(AndroidHost.WaitFor(() => Server.PushTokens.ContainsKey("9990000001"), 10000));
            Assert.Equal(AppSettings.PushTokenLocal, Server.PushTokens["9990000001"]);

            // The new balance is set on the server's first customer record. The balance push opens
            // BonusInfoForm, and the app's bonus sum then equals this value.
            Server.Customers[0]["balance"] = 777;
            Phone.Push(Push("balance", "Бонусы", "Начислены бонусы"));
            Assert.Contains("== BonusInfoForm", Screen);
            Assert.Equal(777, AppSettings.BonusSystem.BonusSum);

            // A logout takes the token back from the server.
            Phone.Back();
            Phone.TapRow("lvMenu", 0);
            Phone.Tap("Profile_btnLogout");
            Phone.Tap("button_ok");
            // Logout removes the token on the server asynchronously, so this is polled the same
            // way.
            Assert.True(AndroidHost.WaitFor(() => Server.PushTokens.Count == 0, 10000));
        }
    }
}
