/*
 * System information action that carries the OTP seed (secret, barcode and auth URL) next to its
 * message. All values are fixed at construction.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class OtpSeedInformationAction : SystemInformationAction
    {
        public OtpSeedInformationAction(string message, string secret, string barcode, string otpAuthUrl) : base(message)
        {
            Secret = secret;
            Barcode = barcode;
            OtpAuthUrl = otpAuthUrl;
        }

        public string Secret { get; }
        public string Barcode { get; }
        public string OtpAuthUrl { get; }

    }
}
