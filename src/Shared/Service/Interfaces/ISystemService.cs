namespace Shared.Service.Interfaces
{
    /// <summary>
    /// A program that runs as a system service.
    /// </summary>
    public interface ISystemService
    {
        void StartService(bool blocking = false);
        void Stopping();
    }
}
