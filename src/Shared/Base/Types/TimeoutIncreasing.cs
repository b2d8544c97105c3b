namespace Shared.Base.Types
{
    /// <summary>
    /// A <see cref="Timeout"/> whose delay grows (doubling) from start to max with each failed
    /// attempt.
    /// </summary>
    public class TimeoutIncreasing : Timeout
    {
        public TimeoutIncreasing(TimePassed start, TimePassed max, Timeout.Behavior behavior)
            : base(start, max, behavior)
        {
        }
    }
}
