using System;
using Android.App;
using Android.OS;
using Android.Webkit;

namespace DeliveryMobile
{
    /// <summary>
    /// The "aboutweb" tab: the page of the config's aboutFormUrl in a WebView.
    /// </summary>
    [Activity(Label = "Контакты", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AboutWebForm : Activity
    {
        private WebView wvAbout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AboutWebForm);
            Util.UtilContext = Parent ?? this;

            wvAbout = FindViewById<WebView>(Resource.Id.wvAboutWeb);
            wvAbout.Settings.JavaScriptEnabled = true;
            wvAbout.Settings.DomStorageEnabled = true;
            wvAbout.SetWebViewClient(new WebViewClient());

            if (UtilShared.IsNotNull(AppConfig.External.AboutFormUrl))
            {
                wvAbout.LoadUrl(AppConfig.External.AboutFormUrl);
            }
        }

        /// <summary>
        /// Back goes through the pages opened in the view first, then to the enclosing TabHostForm.
        /// </summary>
        public override void OnBackPressed()
        {
            if (wvAbout.CanGoBack())
            {
                wvAbout.GoBack();
                return;
            }
            (Parent as TabHostForm)?.OnBackPressed();
        }
    }
}
