using Shared.Base.Types;

namespace Shared.Client.Logic.Components.ClientIdle
{
    /// <summary>
    /// When the user last did something: this machine has no desktop idle time to ask, so the
    /// clock is the UI's requests.
    /// </summary>
    public static class UserActivity
    {
        public static Time Last { get; private set; } = Time.GetTimeInSecondsSinceStart();

        public static void Touch()
        {
            Last = Time.GetTimeInSecondsSinceStart();
        }
    }
}
