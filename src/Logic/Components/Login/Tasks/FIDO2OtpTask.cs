namespace Shared.Client.Logic.Components.Login.Tasks
{
    public class FIDO2OtpTask
    {
        public bool Canceled { get; set; }
    }
}
