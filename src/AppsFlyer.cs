/*
 * Wraps the AppsFlyer SDK singleton so that callers get a bool back instead of having to handle
 * exceptions. Init starts tracking with an Android Application context and user anonymization
 * turned on. NewEvent copies string parameters into Java objects and logs the event against
 * AppDelegate.Sender.
 */
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
    public static class AppsFlyer
    {
        public static bool Init(object context, string devKey)
        {
            if (context == null || devKey == null)
            {
                return false;
            }
            // The cast sits outside the try block, so a context that is not an Android Application
            // throws an InvalidCastException instead of returning false.
            var androidContext = (Android.App.Application)context;
            try
            {
                Com.Appsflyer.AppsFlyerLib.Instance.Init(devKey, null, androidContext);
                // Anonymization is switched on between Init and Start, so it is already in effect
                // when tracking starts.
                Com.Appsflyer.AppsFlyerLib.Instance.AnonymizeUser(true);
                Com.Appsflyer.AppsFlyerLib.Instance.Start(androidContext, devKey);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool NewEvent(string eventName, Dictionary<string, string> paramList)
        {
            if (eventName == null)
            {
                return false;
            }
            Dictionary<string, Java.Lang.Object> paramListDictionary = new Dictionary<string, Java.Lang.Object>();
            // Each string value is implicitly converted to a Java.Lang.Object for the SDK. Keys
            // cannot repeat because the source is also a dictionary.
            foreach (KeyValuePair<string, string> param in paramList)
                paramListDictionary.Add(param.Key, param.Value);
            try
            {
                Com.Appsflyer.AppsFlyerLib.Instance.LogEvent(AppDelegate.Sender, eventName, paramListDictionary);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
