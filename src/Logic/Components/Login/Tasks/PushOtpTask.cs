namespace Shared.Client.Logic.Components.Login.Tasks
{
    /// <summary>
    /// Waits for the user to approve a push; no code is sent.
    /// </summary>
    public class PushOtpTask : OtpTask
    {
        public PushOtpTask(OtpValidation validate) : base(() => null, validate)
        {
        }
    }
}
