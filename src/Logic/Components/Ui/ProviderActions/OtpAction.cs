/*
 * One-time-code prompt for a remedy. It can carry a secret, barcode and URL for enrolment, and the
 * push or FIDO2 tasks it started. Its Type key is chosen from the FIDO2 and Push flags, and
 * StopTask cancels the running tasks when ActionCenter cleans up.
 */
using System.Collections.Generic;
using Shared.Client.App.Connection.DetachedApps.Types;
using Shared.Client.Logic.Components.Login.Tasks;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class OtpAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }
        /// <summary>
        /// Keeps the message as it was at construction.
        /// </summary>
        public string OriginalMessage { get; }
        public string Secret { get; set; }
        public string Barcode { get; set; }
        public string OtpUrl { get; set; }
        public string RadiusState { get; set; }
        public int Timeout { get; set; }
        public bool Push { get; set; }
        public bool FIDO2 { get; set; }
        public bool SendPassword { get; set; }
        public PushOtpTask PushTask { get; set; }
        public string ExtraErrorMessage { get; set; }
        public FIDO2OtpTask FIDO2Task { get; set; }
        public string Otp { get; set; }

        public OtpAction(string id, string message, RemedyProperties remedyProperties) : base(id, message, remedyProperties.DisplayName)
        {
            RemedyProperties = remedyProperties;
            OriginalMessage = message;
        }

        public override string ToString()
        {
            return $"Message: {Message}, RemedyProperties: {RemedyProperties}, RadiusState: {RadiusState}";
        }

        public override List<ErrorMessage> GetErrorMessages()
        {
            // Reports only the base ErrorMessage, filtered for emptiness. For example, a null
            // ErrorMessage yields an empty list. ExtraErrorMessage is not included.
            return ErrorMessage.CreateErrorMessagesList(ErrorMessage);
        }
        
        public override void RemoveErrorMessages()
        {
            base.RemoveErrorMessages();
            // Clears the extra error along with the base errors.
            ExtraErrorMessage = null;
        }

        /// <summary>
        /// Only sets the Canceled flags and does not wait for the tasks to stop. A task that is not
        /// set is skipped.
        /// </summary>
        public void StopTask()
        {
            if (PushTask != null)
            {
                PushTask.Canceled = true;
            }

            if (FIDO2Task != null)
            {
                FIDO2Task.Canceled = true;
            }
        }

        public override string Type
        {
            get
            {
                // FIDO2 takes precedence, so Push and FIDO2 both true gives mfaFido2, and neither
                // flag gives mfaCode.
                if (FIDO2)
                    return "mfaFido2";

                if (Push)
                    return "mfaPush";

                return "mfaCode";
            }
        }
    }
}
