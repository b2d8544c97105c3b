/*
 * Declares whether the client should keep running, plus a write-only pause switch.
 */
namespace Shared.Client.App.Interfaces {
    public interface IPlatformTools {
        bool ShouldIBeRunning { get; }
        bool Pause { set; }
    }
}
