/*
 * Activates Yandex AppMetrica for an Android application and reports named events through it. Both
 * methods catch every exception and return false, so callers check the bool instead of handling
 * errors.
 */
using System;
using System.Collections.Generic;

namespace DeliveryMobile
{
	public static class YandexAppMetrica
	{
		public static bool Init(object context, string apiKey)
		{
			if (context == null || apiKey == null)
			{
				return false;
			}
			// The cast runs outside the try, so a non-Application context throws instead of
			// returning false.
			Android.App.Application app = (Android.App.Application)context;
			try
			{
				YandexMetricaAndroid.YandexMetricaImplementation.Activate(app.ApplicationContext, new YandexMetricaPCL.YandexMetricaConfig(apiKey), app);
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		public static bool NewEvent(string eventName, Dictionary<string, string> paramList)
		{
			try
			{
				YandexMetricaPCL.YandexMetrica.Implementation.ReportEvent(eventName, paramList);
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}
	}
}
