namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// The user's answer to a one-time password remedy. State is set while a RADIUS challenge
    /// runs.
    /// </summary>
    public class OtpRequestInformation
    {
        public RemedyProperties RemedyProperties { get; set; }
        public bool SendPassword { get; set; }
        public string Otp { get; set; }
        public string State { get; set; }
        public bool Push { get; set; }
        public bool FIDO2 { get; set; }

        public override string ToString()
        {
            return $"RemedyProperties: {RemedyProperties}, Push: {Push}, FIDO2: {FIDO2}, State: {State}";
        }
    }
}
