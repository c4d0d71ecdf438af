using System.Collections.Generic;

#if __ANDROID__
using Android.OS;
using Xamarin.Facebook.AppEvents;
#endif

namespace DeliveryMobile
{
    public static class FacebookSdk
    {
        public static bool Init(object context, string apiKey)
        {
            if (context == null || apiKey == null)
                return false;

#if __ANDROID__
            var app = (Android.App.Application)context;
            try
            {
                AppEventsLogger.ActivateApp(app, apiKey);
            }
            catch
            {
                return false;
            }
#endif
            return true;
        }

        public static bool NewEvent(string eventName, IDictionary<string, string> paramList = null)
        {
            if (eventName == null)
                return false;

#if __ANDROID__
            var b = new Bundle();
            if (paramList != null)
                foreach (var v in paramList)
                    b.PutString(v.Key, v.Value);

            try
            {
                AppEventsLogger.NewLogger(AppDelegate.Sender).LogEvent(eventName, b);
            }
            catch
            {
                return false;
            }
#endif
            return true;
        }
    }
}
