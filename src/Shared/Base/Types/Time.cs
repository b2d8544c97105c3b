using System.Diagnostics;

namespace Shared.Base.Types
{
    /// <summary>
    /// A point in time, as seconds since the process started (monotonic).
    /// </summary>
    public class Time
    {
        private static readonly Stopwatch SinceStart = Stopwatch.StartNew();

        public double Seconds { get; }

        public Time(double seconds)
        {
            Seconds = seconds;
        }

        public static Time GetTimeInSecondsSinceStart()
        {
            return new Time(SinceStart.Elapsed.TotalSeconds);
        }
    }
}
