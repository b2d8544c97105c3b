/*
 * Wraps seconds and is built only by explicit cast from double, which accepts any value; the
 * default is zero seconds.
 */
namespace Shared.Base.Types
{
    /// <summary>
    /// A duration in seconds.
    /// </summary>
    public struct TimePassed
    {
        public double Seconds { get; }

        private TimePassed(double seconds)
        {
            Seconds = seconds;
        }

        public static explicit operator TimePassed(double seconds)
        {
            return new TimePassed(seconds);
        }
    }
}
