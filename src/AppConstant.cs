namespace DeliveryMobile
{
    public static class AppConstant
    {
        private const string AndroidPlatformName = "Android";
        /// <summary>
        /// Always "Android" in this build, so IsAndroid is always true and IsOs is always false.
        /// </summary>
        public static string PlatformName
        {
            get
            {
                return AppConstant.AndroidPlatformName;
            }
        }

        public static bool IsAndroid
        {
            get
            {
                return (AppConstant.PlatformName == AppConstant.AndroidPlatformName);
            }
        }

        private const string iOsPlatformName = "iOS";
        public static bool IsOs
        {
            get
            {
                return (AppConstant.PlatformName == AppConstant.iOsPlatformName);
            }
        }

        public static class Email
        {
            /// <summary>
            /// Timeouts are in milliseconds: 20000 is 20 s, and the full timeout is 60 s.
            /// </summary>
            public static int RequestTimeout
            {
                get
                {
                    return 20000;
                }
            }
            public static int RequestTimeoutFull
            {
                get
                {
                    return 60000;
                }
            }
            /// <summary>
            /// A new instance is made on each read, so callers can change it freely.
            /// </summary>
            public static ConfigExternal ConfigExternalDefault
            {
                get
                {
                    return new ConfigExternal()
                    {
                        EmailServiceExternal = "orders@mailer.example"
                    };
                }
            }
        }

        public static class Other
        {
            public static int RequestTimeout
            {
                get
                {
                    return 40000;
                }
            }
        }

        /// <summary>
        /// A version code threshold compared elsewhere to decide whether the nomenclature must be
        /// reloaded.
        /// </summary>
        public const int VersionCodeNomenclatureUpdateRequired = 504;

        // Оплата заказа
        public static class Alfabank
        {
            // Таймаут запроса
            public const int RequestTimeout = 30000;

            // Таймаут для сценария оплаты 
            public const int TimeoutPaymentFlow = 300000;
        }

        public static class Bepaid
        {
            /// <summary>
            /// Milliseconds: a request gets 30 s and the whole payment flow gets 300000, which is 5
            /// min.
            /// </summary>
            public const int RequestTimeout = 30000;

            public const int TimeoutPaymentFlow = 300000;
        }

        // Бонусы за авторизацию
        public static class Bonus
        {
            // Таймаут подтверждения регистрации
            public const int LoginConfirmTimeout = 600000;
        }

        // Оплата заказа
        public static class CloudPayments
        {
            // Таймаут запроса
            public const int RequestTimeout = 30000;

            // Таймаут для сценария оплаты 
            public const int TimeoutPaymentFlow = 300000;
        }

        //Доставка
        public static class Delivery
        {
            // Таймаут запроса по умолчанию
            public const int RequestTimeoutDefault = 60000;

            // Время жизни токена в минутах
            public const int AccessTokenLife = 30;
        }

        // Оплата заказа
        public static class Ecommpay
        {
            // Таймаут запроса
            public const int RequestTimeout = 30000;

            // Таймаут для сценария оплаты 
            public const int TimeoutPaymentFlow = 300000;
        }

        // Оплата заказа
        public static class Liqpay
        {
            // Таймаут запроса
            public const int RequestTimeout = 30000;

            // Таймаут для сценария оплаты 
            public const int TimeoutPaymentFlow = 300000;
        }


        // Оплата заказа
        public static class Paysera
        {
            // Таймаут запроса
            public const int RequestTimeout = 30000;

            // Таймаут для сценария оплаты 
            public const int TimeoutPaymentFlow = 300000;
        }

        // Оплата заказа
        public static class Rfi
        {
            // Таймаут запроса
            public const int RequestTimeout = 30000;

            // Таймаут для сценария оплаты 
            public const int TimeoutPaymentFlow = 300000;
        }

        // Оплата заказа
        public static class Sberbank
        {
            // Таймаут запроса
            public const int RequestTimeout = 30000;

            // Таймаут для сценария оплаты 
            public const int TimeoutPaymentFlow = 300000;
        }

        // Оплата заказа
        public static class Tinkoff
        {
            // Таймаут запроса
            public const int RequestTimeout = 30000;

            // Таймаут для сценария оплаты 
            public const int TimeoutPaymentFlow = 300000;
        }

        // Оплата заказа
        public static class YandexKassa
        {
            // Таймаут запроса
            public const int RequestTimeout = 30000;

            // Таймаут для сценария оплаты 
            public const int TimeoutPaymentFlow = 300000;
        }
    }
}
