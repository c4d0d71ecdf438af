using System;
using System.Threading.Tasks;

namespace DeliveryMobile
{
    /// <summary>
    /// Stand-in for the Firebase push token and topics: Firebase cannot be reached here, so the
    /// token is a plain local one, made once and kept in the preference pushTokenLocal, and topic
    /// subscriptions have nowhere to go.
    /// </summary>
    public static class FirebaseHelper
    {
        public static Task<string> GetTokenAsync()
        {
            if (UtilShared.IsNull(AppSettings.PushTokenLocal))
            {
                AppSettings.PushTokenLocal = Guid.NewGuid().ToString("N");
            }
            return Task.FromResult(AppSettings.PushTokenLocal);
        }

        public static void SubscribeToTopic(string topic)
        {
        }

        public static void UnsubscribeFromTopic(string topic)
        {
        }
    }
}
