/*
 * UI tests for the loyalty features, driven through the shared AppTest helpers: SMS login and
 * profile saving, the card lookup when the server is down, the limit on code requests, the home
 * card with its QR code and check-ins, the bar-code form, and table booking. Each test taps and
 * types on Phone, reads the rendered Screen text, then checks both the app's AppSettings and the
 * records the test Server kept. QrText decodes the drawn QR bitmap with ZXing so the card number
 * can be compared.
 */
using System;
using System.Linq;
using Android.App;
using Android.Widget;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class LoyaltyTests : AppTest
    {
        /// <summary>Logs in by SMS code from the profile tab's menu and saves the profile with that name.</summary>
        void Login(string phone, string name)
        {
            LogInBySms(phone);
            Phone.Type("Profile_eName", name);
            Phone.Tap("btnSave");
            WaitScreen("Личные данные сохранены");
        }

        /// <summary>The text of the QR code drawn in the current screen's image view.</summary>
        static string QrText(Func<Activity, Activity> screen, int imageId)
        {
            // The bitmap is taken inside AndroidHost.Invoke, and its pixels are read afterwards in
            // this method.
            Android.Graphics.Bitmap b = null;
            AndroidHost.Invoke(() => b = screen(AndroidHost.TopActivity).FindViewById<ImageView>(imageId).Bitmap);
            // One byte per pixel, row by row: for a 200-pixel-wide bitmap, i = 450 maps to x = 50,
            // y = 2.
            var gray = new byte[b.Width * b.Height];
            // Casting the ARGB int to byte keeps only its lowest 8 bits, the blue channel, which
            // is enough for a black-and-white code.
            for (int i = 0; i < gray.Length; i++) gray[i] = (byte)b.GetPixel(i % b.Width, i / b.Width);
            // Decode returns null when no code is found, so this yields null instead of throwing.
            return new ZXing.BarcodeReaderGeneric().Decode(new ZXing.RGBLuminanceSource(gray, b.Width, b.Height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8))?.Text;
        }

        [Fact]
        public void LoginByCodeSavesTheProfileAndLogoutClearsIt()
        {
            Phone.TapRow("tabs", 2);
            Assert.Contains("[0] Авторизация", Screen);
            Phone.TapRow("lvMenu", 0);
            Phone.Tap("btnSms");
            Phone.Type("ePhone", "9261234567");
            Phone.Tap("btnNext");
            var code = Server.Code("9261234567");
            // The typed code always differs from the issued one: if the server issued "1111" the
            // test types "2222", otherwise "1111".
            Phone.Type("eCode", code == "1111" ? "2222" : "1111");
            var screen = Screen;
            Assert.Contains("toast \"Неверный код\"", screen);
            Assert.Contains("== ProfileLoginConfirmForm", screen);

            Phone.Type("eCode", code);
            WaitScreen("== ProfileForm");
            Phone.Type("Profile_eName", "Анна");
            Phone.Type("Profile_eEmail", "anna@mail.example");
            Phone.Tap("Profile_eSex");
            Phone.TapRow("cPopupPickerViewGroup", 2);
            Phone.Tap("Profile_btnBirthdayChange");
            // The birthday picker is confirmed unchanged, so the saved date is its default,
            // checked below as today minus four years.
            Phone.Tap("btnOk");
            Phone.Tap("btnSave");
            screen = WaitScreen("Личные данные сохранены");
            Assert.Contains("[0] Профиль / +79261234567", screen);
            var customer = Server.Customers.Single(c => (string)c["phone"] == "+79261234567");
            Assert.Equal("Анна", (string)customer["name"]);
            Assert.Equal("anna@mail.example", (string)customer["email"]);
            Assert.Equal(2, (int)customer["sex"]);
            // Only the yyyy-MM-dd prefix is compared, so any time part the server stores is
            // ignored.
            Assert.StartsWith(DateTime.Today.AddYears(-4).ToString("yyyy-MM-dd"), (string)customer["birthday"]);
            Assert.Equal((Guid)customer["id"], AppSettings.BonusSystem.CustomerId);
            Assert.Equal("anna@mail.example", AppSettings.BonusSystem.Email);

            Phone.TapRow("lvMenu", 0);
            Assert.Contains("Profile_eName \"Анна\"", Screen);
            Phone.Tap("Profile_btnLogout");
            Phone.Tap("button_ok");
            Assert.Contains("[0] Авторизация", Screen);
            Assert.False(AppSettings.BonusSystem.IsActive);
            // String concatenation treats null as empty, so this passes only when all three values
            // are null or empty.
            Assert.Equal("", AppSettings.OwnerPhone + AppSettings.OwnerName + AppSettings.BonusSystem.Email);
        }

        [Fact]
        public void ACardLookupWithoutTheServerIsRetriedByRefreshNotSaved()
        {
            // Making cardNumber a required user part puts the profile form into card-lookup mode,
            // shown by the НАЙТИ button.
            Server.Config["userPartsRequired"] = new JArray("cardNumber");
            StartApp();
            LogInBySms("9261234567");
            WaitScreen("btnSave \"НАЙТИ\"");
            Phone.Type("Profile_eCardNumber", "5550001");
            // The server is stopped before the lookup, so the request fails and the button
            // switches to ОБНОВИТЬ, the retry.
            Server.Stop();
            Phone.Tap("btnSave");
            var screen = WaitScreen("Не удалось загрузить личные данные");
            Assert.Contains("btnSave \"ОБНОВИТЬ\"", screen);

            Server.Start();
            Phone.Tap("btnSave");
            WaitScreen("btnSave \"НАЙТИ\"");
            // Even after the retry succeeds, no customer record exists for this phone.
            Assert.DoesNotContain(Server.Customers, c => (string)c["phone"] == "+79261234567");
        }

        [Fact]
        public void SixthCodeRequestWithinAMinuteIsRefused()
        {
            Phone.TapRow("tabs", 2);
            Phone.TapRow("lvMenu", 0);
            Phone.Tap("btnSms");
            // Six different numbers, 9260000001 to 9260000006. Back returns to the phone form
            // after each of the first five, and the sixth request is refused.
            for (int i = 1; i <= 6; i++)
            {
                Phone.Type("ePhone", "926000000" + i);
                Phone.Tap("btnNext");
                if (i < 6) Phone.Back();
            }
            var screen = Screen;
            Assert.Contains("Превышено количество запросов", screen);
            Assert.Contains("== ProfileLoginForm", screen);
            // Only the five accepted requests produced a code.
            Assert.Equal(5, Server.IssuedCodes.Count);
        }

        [Fact]
        public void HomeShowsTheCardAsQrAndTheBalanceAndACheckinReachesTheHistory()
        {
            Login("9990000001", "Иван Петров");
            Phone.TapRow("tabs", 0);
            var screen = Screen;
            // This customer starts with 300 bonuses, and the QR code must encode the same card
            // number shown as text.
            Assert.Contains("[0] 300 | Бонусы | btnBonusSum \"История\" | БАЗОВЫЙ | 7000000001", screen);
            Assert.Equal("7000000001", QrText(a => ((TabActivity)a).LocalActivityManager.CurrentActivity, Resource.Id.imgQR));

            Phone.Type("eCheckinCode1", "1234");
            Phone.Type("eCheckinCode2", "5678");
            Assert.Contains("Чек №Ч-501 привязан, начислено бонусов: 60", Screen);
            Phone.Tap("button_ok");
            Phone.Tap("btnBonusRefresh");
            // The 60 bonuses from the first check-in raise the balance to 360 only after a
            // refresh.
            Assert.Contains("[0] 360 | Бонусы", Screen);
            Phone.Type("eCheckinCode1", "8765");
            Phone.Type("eCheckinCode2", "4321");
            Phone.Tap("button_ok");
            Phone.Tap("btnBonusSum");
            screen = WaitScreen("== BonusInfoForm");
            // The history total is 100 from the two check-ins, 60 + 40, with the newest listed
            // first.
            Assert.Contains("[0] БОНУСЫ | НАЧИСЛЕНО | +100 бонусов | Начисление | Чек №Ч-502 | +40 бонусов", screen);
            Assert.Contains("[1] Начисление | Чек №Ч-501 | +60 бонусов", screen);
            Assert.Null(AndroidHost.LastError);
        }

        [Fact]
        public void BarCodeFormAddsACardAndChecksInAScannedCode()
        {
            Login("9261234567", "Анна");
            var customer = Server.Customers.Single(c => (string)c["phone"] == "+79261234567");
            // The same customer object is read again at 206, so the card the server adds when the
            // form opens must appear in it.
            Assert.Empty(customer["cards"]);
            Phone.TapRow("lvMenu", 3);
            WaitScreen("== BarCodeForm");
            var card = (string)customer["cards"].Single()["number"];
            Assert.Equal(card, AppSettings.BonusSystem.UserCardNumber);
            Assert.Equal(card, QrText(a => a, Resource.Id.imgQR));
            Assert.Contains("lblDescription \"Поднесите код к сканеру\"", Screen);

            Phone.Camera("8765-4321");
            Phone.Tap("btnCamera");
            var screen = Screen;
            Assert.Contains("Заказ №Ч-502", screen);
            Assert.Contains("начислено бонусов: 40", screen);
            Assert.Equal(140, (decimal)customer["balance"]);
            Phone.Tap("button_ok");
            // Tapping again without a new Camera value makes the test expect the failure message
            // for the already used code.
            Phone.Tap("btnCamera");
            Assert.Contains("Не удалось открыть заказ", Screen);
            Phone.Tap("button_ok");
            // The same digits without the dash are expected to be rejected as an invalid code.
            Phone.Camera("87654321");
            Phone.Tap("btnCamera");
            Assert.Contains("Ваш код неверный", Screen);
            Assert.Null(AndroidHost.LastError);
        }

        [Fact]
        public void BookingWithoutANameIsRefusedThenKeptByTheServerWithTheTypedContact()
        {
            // The owner's saved contact is set first, to show that the booking uses the typed
            // contact instead.
            AppSettings.OwnerName = "Анна";
            AppSettings.OwnerPhone = "9261234567";
            Phone.TapRow("tabs", 2);
            Phone.TapRow("lvMenu", 4);
            Phone.Type("eName", "");
            Phone.Tap("btnBook");
            var screen = Screen;
            Assert.Contains("Необходимо ввести имя получателя", screen);
            Assert.Empty(Server.Bookings);

            Phone.Type("eName", "Мария");
            Phone.Type("ePhone", "9031112233");
            Phone.Tap("btnDate");
            var day = DateTime.Today.AddDays(1);
            // The date is set directly on the dialog's DatePicker, inside AndroidHost.Invoke, to
            // tomorrow.
            AndroidHost.Invoke(() => AndroidHost.TopDialog.View.FindViewById<DatePicker>(Resource.Id.pickerDate).DateTime = day);
            Phone.Tap("btnOk");
            Phone.Tap("btnPlus");
            Phone.Tap("btnBook");
            Assert.Contains("забронирован", Screen);
            var booking = Server.Bookings.Single();
            Assert.Equal("Мария", (string)booking["name"]);
            Assert.Equal("+79031112233", (string)booking["phone"]);
            Assert.Equal("71000000-0000-0000-0000-000000000001", (string)booking["terminalId"]);
            // A single btnPlus tap leads to two persons.
            Assert.Equal(2, (int)booking["persons"]);
            // Only the calendar date is compared, after parsing the server's date string with its
            // offset.
            Assert.Equal(day, DateTimeOffset.Parse((string)booking["date"]).Date);
            Phone.Tap("button_ok");
            Assert.Contains("MenuForm", Screen);
        }
    }
}
