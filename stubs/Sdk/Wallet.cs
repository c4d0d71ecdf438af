// Stand-in for Android.Gms.Wallet (Google Pay): a billing service that answers it cannot pay.
using System.Threading.Tasks;
using Android.App;

namespace Android.Gms.Wallet
{
    public sealed class WalletConstants
    {
        public const int EnvironmentTest = 3;
        public const int PaymentMethodCard = 1;
        public const int PaymentMethodTokenizedCard = 2;
    }

    public sealed class IsReadyToPayRequest
    {
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder
        {
            public Builder AddAllowedPaymentMethod(int method) => this;
            public IsReadyToPayRequest Build() => new IsReadyToPayRequest();
        }
    }

    public class PaymentsClient
    {
        /// <summary>Google Pay is not available on this device.</summary>
        public Task<Java.Lang.Boolean> IsReadyToPayAsync(IsReadyToPayRequest request) => Task.FromResult(new Java.Lang.Boolean(false));
    }

    public sealed class WalletClass
    {
        /// <summary>
        /// The activity, the options and every builder setting are ignored here, unlike in the
        /// Wallet API, so every environment gets the same client.
        /// </summary>
        public static PaymentsClient GetPaymentsClient(Activity activity, WalletOptions options) => new PaymentsClient();

        public sealed class WalletOptions
        {
            public sealed class Builder
            {
                public Builder SetEnvironment(int environment) => this;
                public WalletOptions Build() => new WalletOptions();
            }
        }
    }
}
