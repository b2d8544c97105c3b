using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.Controller
{
    public static class ControllerOtp
    {
        /// <summary>
        /// The text for a rejected second factor. Only a rejection of the user's input names the
        /// factor; any other failure is an internal error.
        /// </summary>
        public static string GetOtpErrorMessage(bool push, bool fido2, bool isInvalidInput)
        {
            if (!isInvalidInput)
            {
                return DisplayMessages.InternalError;
            }

            if (push)
            {
                return DisplayMessages.PushRejected;
            }

            return fido2 ? DisplayMessages.Fido2Rejected : DisplayMessages.OtpInvalid;
        }
    }
}
