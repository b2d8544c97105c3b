using System;

namespace Shared.Base.Types
{
    /// <summary>
    /// A retry wait with backoff, checked by the logic loop on each tick.
    /// Inactive means "run at once": HasTimedOut is true. ActivateTimeout(now, Normal) arms a wait;
    /// the first activation after Inactive waits the start delay, and each further activation while
    /// still Normal (the previous attempt failed) doubles the delay up to the maximum. Reset() or
    /// setting Inactive (a good pass) runs at once again and restarts the backoff.
    /// </summary>
    public class Timeout
    {
        public enum Behavior
        {
            Normal,
            Inactive
        }

        private const double DefaultStartSeconds = 1;
        private const double DefaultMaxSeconds = 60;

        private readonly object _lock = new object();
        private readonly double _startSeconds;
        private readonly double _maxSeconds;
        private double _delaySeconds;
        private double _deadlineSeconds;
        private Behavior _behavior;
        // True from a Normal activation until the next good pass (Inactive or Reset).
        private bool _armed;

        public Timeout()
            : this((TimePassed) DefaultStartSeconds, (TimePassed) DefaultMaxSeconds, Behavior.Inactive)
        {
        }

        public Timeout(TimePassed start, TimePassed max, Behavior behavior)
        {
            _startSeconds = Math.Max(0, start.Seconds);
            _maxSeconds = Math.Max(_startSeconds, max.Seconds);
            _delaySeconds = _startSeconds;
            _behavior = behavior;
        }

        /// <summary>
        /// Inactive makes HasTimedOut true and restarts the backoff. Normal makes the last armed
        /// wait count again.
        /// </summary>
        public Behavior TimeoutBehavior
        {
            get
            {
                lock (_lock)
                {
                    return _behavior;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (value == Behavior.Inactive)
                    {
                        Restart();
                    }
                    _behavior = value;
                }
            }
        }

        public bool HasTimedOut(Time currentTime)
        {
            lock (_lock)
            {
                return _behavior == Behavior.Inactive || currentTime.Seconds >= _deadlineSeconds;
            }
        }

        public void ActivateTimeout(Time currentTime, Behavior behavior)
        {
            lock (_lock)
            {
                if (behavior == Behavior.Inactive)
                {
                    Restart();
                    _behavior = Behavior.Inactive;
                    return;
                }

                // Activated again without a good pass in between: the last attempt failed.
                if (_armed)
                {
                    _delaySeconds = Math.Min(_delaySeconds * 2, _maxSeconds);
                }
                _armed = true;
                _behavior = Behavior.Normal;
                _deadlineSeconds = currentTime.Seconds + _delaySeconds;
            }
        }

        public void Reset()
        {
            lock (_lock)
            {
                Restart();
                _behavior = Behavior.Inactive;
            }
        }

        /// <summary>
        /// Lengthens the current wait. When nothing is armed (Inactive) the wait starts now.
        /// </summary>
        public void AddTimeoutBuffer(int seconds)
        {
            lock (_lock)
            {
                if (_behavior == Behavior.Inactive)
                {
                    _behavior = Behavior.Normal;
                    _deadlineSeconds = Time.GetTimeInSecondsSinceStart().Seconds + seconds;
                    return;
                }
                _deadlineSeconds += seconds;
            }
        }

        private void Restart()
        {
            _delaySeconds = _startSeconds;
            _armed = false;
        }
    }
}
