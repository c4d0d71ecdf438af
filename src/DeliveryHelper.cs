/*
 * Forwards push-token updates to ApiDeliveryWorker.UpdatePushTokenAsync, returning false without a
 * call while AppConfig.External is not loaded.
 */
using System;
using System.Threading.Tasks;

namespace DeliveryMobile
{
	public class DeliveryHelper
	{
		private const string className = "DeliveryHelper";

		#region methods

		public static async Task<bool> UpdatePushTokenAsync(string phone, string addToken, string removeToken = null)
		{
			if (AppConfig.External == null)
				return false;

			return await ApiDeliveryWorker.UpdatePushTokenAsync(phone, addToken, removeToken);
		}

		public static async Task<bool> DeletePushTokenAsync(string removeToken)
		{
			if (AppConfig.External == null)
				return false;

			// Passing null for phone and addToken makes this call a removal only.
			return await ApiDeliveryWorker.UpdatePushTokenAsync(null, null, removeToken);
		}

		#endregion
	}
}
