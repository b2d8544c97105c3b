namespace Shared.Base.Types
{
    /// <summary>
    /// Timing of the logic loop.
    /// </summary>
    public class TimeoutSettings
    {
        /// <summary>
        /// Milliseconds the logic loop sleeps between two ticks.
        /// </summary>
        public int LogicTimeout { get; } = 200;

        /// <summary>
        /// Seconds the UI shows "connecting" before it tells how many sites are connected.
        /// </summary>
        public int ConnectingStatusTimeout { get; }

        public TimeoutSettings(int connectingStatusTimeout = 30)
        {
            ConnectingStatusTimeout = connectingStatusTimeout;
        }

        /// <summary>
        /// A new backoff timeout (1 s doubling up to 60 s) that starts timed out, so the first
        /// Process call runs.
        /// </summary>
        public static Timeout CreateBackoffTimeout()
        {
            return new Timeout();
        }
    }
}
