/*
 * Holds the device id, fixed at construction and sent in sign-in bodies.
 */
namespace Shared.Client.DeviceClaims.Interfaces
{
    public class DeviceInfo
    {
        public string DeviceId { get; }

        public DeviceInfo(string deviceId)
        {
            DeviceId = deviceId;
        }
    }
}
