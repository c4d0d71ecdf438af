/*
 * Keeps the device's push token and topic subscription in line with the bonus-system settings.
 * When promo notifications are wanted, it subscribes to the topic and sends the token to the
 * server if it differs from the one stored as registered. Otherwise it unsubscribes and deletes
 * the registered token. AppSettings.PushTokenServer changes only after the server call succeeds,
 * so a failed call leaves the old value in place and is retried on the next run.
 */
using System;

namespace DeliveryMobile
{
    public static class FirebaseShared
    {
        /// <summary>
        /// Declared async void, so callers cannot await it and its exceptions do not reach them.
        /// </summary>
        public static async void UpdatePushToken()
        {
            var pushToken = await FirebaseHelper.GetTokenAsync();
            if (UtilShared.IsNull(pushToken))
            {
                return;
            }

            bool isOk;

            //проверка список тем для подписки
            if (AppSettings.BonusSystem.IsActive && AppSettings.BonusSystem.ShouldReceivePromoActionsInfo)
            {
                SubscribeToTopic();

                #region Обновление токена

                isOk = pushToken != AppSettings.PushTokenServer;
                if (isOk)
                {
                    // The owner phone is sent without its plus sign, and the previously registered
                    // token is sent along with the new one.
                    isOk = await DeliveryHelper.UpdatePushTokenAsync(AppSettings.OwnerPhoneFull?.Replace("+", ""), pushToken, AppSettings.PushTokenServer);
                }
                if (isOk)
                {
                    AppSettings.PushTokenServer = pushToken;
                }

                #endregion
            }
            else
            {
                UnsubscribeFromTopic();

                #region Удаление токена

                isOk = UtilShared.IsNotNull(AppSettings.PushTokenServer);
                if (isOk)
                {
                    isOk = await DeliveryHelper.DeletePushTokenAsync(AppSettings.PushTokenServer);
                }
                if (isOk)
                {
                    AppSettings.PushTokenServer = string.Empty;
                }

                #endregion
            }
        }

        private static void SubscribeToTopic()
        {
            FirebaseHelper.SubscribeToTopic(GetNotificationSubscribeTopic());
        }
        private static void UnsubscribeFromTopic()
        {
            FirebaseHelper.UnsubscribeFromTopic(GetNotificationSubscribeTopic());
        }
        private static string GetNotificationSubscribeTopic()
        {
            // Uses the configured topic, or a fixed built-in name when UtilShared.IsNotNull
            // rejects the configured one.
            return UtilShared.IsNotNull(AppConfig.NotificationSubscribeTopic) ? AppConfig.NotificationSubscribeTopic : "com.melvanor.deliverymobile";
        }
    }
}
