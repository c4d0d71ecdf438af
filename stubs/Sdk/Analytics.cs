// Stand-ins for the analytics SDKs (Yandex AppMetrica, AppsFlyer, Facebook App Events): each takes
// the events the app reports and keeps them in its Events list. Also the namespaces that src/ only
// names in usings (Yandex.Metrica, AppsFlyerXamarin, ModernHttpClient, System.Json).
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace YandexMetricaPCL
{
    public interface IYandexMetrica
    {
        void ReportEvent(string message, IDictionary<string, string> parameters);
    }

    public static class YandexMetrica
    {
        /// <summary>Set by YandexMetricaImplementation.Activate.</summary>
        public static IYandexMetrica Implementation { get; set; }
    }

    public class YandexMetricaConfig
    {
        public YandexMetricaConfig(string apiKey) { }
    }
}

namespace YandexMetricaAndroid
{
    public static class YandexMetricaImplementation
    {
        public static readonly List<(string Name, IDictionary<string, string> Params)> Events = new();

        public static void Activate(Context context, YandexMetricaPCL.YandexMetricaConfig config, Application app)
            => YandexMetricaPCL.YandexMetrica.Implementation = new Reporter();

        class Reporter : YandexMetricaPCL.IYandexMetrica
        {
            public void ReportEvent(string message, IDictionary<string, string> parameters)
            {
                // AppMetrica sends each event to its service, but this stub only appends it to
                // Events under a lock. It copies the parameters, so later changes by the caller
                // don't show.
                lock (Events) Events.Add((message, parameters == null ? null : new Dictionary<string, string>(parameters)));
            }
        }
    }
}

namespace Com.Appsflyer
{
    public interface IAppsFlyerConversionListener : Android.Runtime.IJavaObject { }

    public class AppsFlyerLib
    {
        public static AppsFlyerLib Instance { get; } = new AppsFlyerLib();

        public readonly List<(string Name, IDictionary<string, string> Params)> Events = new();

        /// <summary>
        /// Init, AnonymizeUser and Start do nothing here, unlike in the AppsFlyer SDK.
        /// </summary>
        public virtual AppsFlyerLib Init(string devKey, IAppsFlyerConversionListener listener, Context context) => this;

        public virtual void AnonymizeUser(bool anonymize) { }
        public virtual void Start(Context context, string devKey) { }

        public virtual void LogEvent(Context context, string eventName, IDictionary<string, Java.Lang.Object> eventValues)
        {
            lock (Events) Events.Add((eventName, eventValues?.ToDictionary(p => p.Key, p => p.Value?.ToString())));
        }
    }
}

namespace Xamarin.Facebook.AppEvents
{
    public class AppEventsLogger
    {
        public static readonly List<(string Name, Bundle Params)> Events = new();

        public static void ActivateApp(Application app, string applicationId) { }

        public static AppEventsLogger NewLogger(Context context) => new AppEventsLogger();

        public void LogEvent(string eventName, Bundle parameters)
        {
            lock (Events) Events.Add((eventName, parameters));
        }
    }
}

// Named only in usings of src/ (BasketForm.cs, TabHostForm.cs); a namespace exists only through a type.
namespace Yandex.Metrica { internal static class NamedOnly { } }
namespace AppsFlyerXamarin { internal static class NamedOnly { } }
namespace ModernHttpClient { internal static class NamedOnly { } }
namespace System.Json { internal static class NamedOnly { } }
