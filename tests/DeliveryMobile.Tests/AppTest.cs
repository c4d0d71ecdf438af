using System;
using System.IO;
using Android.App;
using Device;
using Xunit;

// One app per process: the host is static, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeliveryMobile.Tests
{
    /// <summary>The server stand-in and a freshly installed app on the device, as the README starts them.</summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly DeliveryServer.Server Server = new DeliveryServer.Server();
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "dm-test-" + Guid.NewGuid().ToString("N"));
        protected Phone Phone;

        protected AppTest(bool start = true)
        {
            Server.Start();
            if (start) StartApp();
        }

        /// <summary>Starts the app and waits for the tabs that follow the splash screen's download.</summary>
        protected void StartApp(bool reset = true)
        {
            Phone = Phone.Start(DataDir, Server.BaseUrl, reset);
            WaitScreen("TabHostForm");
        }

        protected string Screen => Phone.Screen();

        /// <summary>Waits until the screen shows the text (the app works on its own thread).</summary>
        protected string WaitScreen(string text, int timeoutMs = 20000)
        {
            string screen = null;
            AndroidHost.WaitFor(() => (screen = Phone.Screen()).Contains(text), timeoutMs);
            Assert.Contains(text, screen);
            return screen;
        }

        /// <summary>Puts the product of this row of the first menu group in the basket.</summary>
        protected void AddToBasket(int row = 0)
        {
            Phone.TapRow("tabs", 1);
            Phone.Tap("vCard");
            Phone.TapRow("lvProductList", row);
            Phone.Tap("productform_btnToBasket");
        }

        /// <summary>Opens checkout from the basket tab, for pickup at the first terminal.</summary>
        protected void CheckoutForPickup()
        {
            Phone.TapRow("tabs", 3);
            Phone.Tap("btnOrder");
            Phone.Tap("cbSelfService");
            Phone.Tap("layoutTerminal");
            Phone.TapRow("lvTerminalList", 0);
        }

        /// <summary>Logs in from the profile tab's menu with the SMS code the server sent, up to the profile form.</summary>
        protected void LogInBySms(string phone)
        {
            Phone.TapRow("tabs", 2);
            Phone.TapRow("lvMenu", 0);
            Phone.Tap("btnSms");
            Phone.Type("ePhone", phone);
            Phone.Tap("btnNext");
            Phone.Type("eCode", Server.Code(phone));
        }

        public virtual void Dispose()
        {
            Phone?.Stop();
            Server.Stop();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
