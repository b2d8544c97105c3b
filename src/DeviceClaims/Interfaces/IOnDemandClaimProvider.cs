namespace Shared.Client.DeviceClaims.Interfaces
{
    /// <summary>
    /// Answers the questions about the device that the controller may ask for at sign-in.
    /// </summary>
    public interface IOnDemandClaimProvider
    {
        object FileExists(string path);
        object FileSize(string path);
        object FileCreated(string path);
        object FileUpdated(string path);
        object FileVersion(string path);
        object FileSHA512(string path);
        object ProcessRunning(string name);
        object ProcessList();
        object ServiceRunning(string name);
        object ServiceList();
        object RegExists(string path);
        object RegQuery(string path);
    }
}
