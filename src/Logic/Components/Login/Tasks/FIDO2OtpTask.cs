using Shared.Fido2;

namespace Shared.Client.Logic.Components.Login.Tasks
{
    /// <summary>
    /// Has the security key answer the challenge and sends the answer.
    /// </summary>
    public class FIDO2OtpTask : OtpTask
    {
        public FIDO2OtpTask(string challenge, OtpValidation validate) : base(() => Fido2Authenticator.GetAssertion(challenge), validate)
        {
        }
    }
}
