/*
 * An IPlatformTools that always reports it should run and ignores pause requests.
 */
namespace Shared.Client.App.Interfaces {
    public class NullPlatformTools : IPlatformTools {
        public bool ShouldIBeRunning => true;
        public bool Pause { set { } }
    }
}
