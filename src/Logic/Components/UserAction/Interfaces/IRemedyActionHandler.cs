/*
 * Checks a user's answer to a remedy against an identity provider. It prepares the second-factor
 * seed, validates a one-time code, and validates a re-entered password, reporting a wrong password
 * through the returned error message.
 */
using System;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    /// <summary>
    /// Gets a new claims token for a remedy the user answered.
    /// </summary>
    public interface IRemedyActionHandler
    {
        /// <summary>
        /// UserActionLifeCycleLogic ignores the bool and reads only the seed's type.
        /// </summary>
        bool InitializeOtpSeed(IdentityProvider identityProvider, Guid providerId, out IOtpSeed otpSeed);
        /// <summary>
        /// Returns nothing. UserActionLifeCycleLogic treats a thrown ErrorMessageException as a
        /// wrong code and a RadiusReinitializeException as a call to restart the prompt.
        /// </summary>
        void ValidateOtp(IdentityProvider identityProvider, OtpRequestInformation info, ref bool canceled);
        bool ValidateEnterPassword(EnterPasswordInfo info, out ErrorMessage errorMessage);
    }
}
