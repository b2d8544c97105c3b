namespace Shared.Client.DeviceClaims
{
    /// <summary>
    /// The kind of client; Headless, Sso and Iot run as a service without a user.
    /// </summary>
    public enum ClientType
    {
        Desktop,
        Headless,
        Sso,
        Iot
    }
}
