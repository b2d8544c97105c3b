/*
 * Compares the time since the last user activity with a timeout fetched on every call. The caller
 * drives it by calling Process regularly, and the event fires at most once per instance.
 */
using System;
using Shared.Base.Types;

namespace Shared.Client.Logic.Components.ClientIdle
{
    /// <summary>
    /// Raises OnTrigger once when the user did nothing for the controller's inactivity timeout
    /// (minutes; 0 means none).
    /// </summary>
    public class ClientIdleLogic : IClientIdleLogic
    {
        private readonly Func<int> _timeoutMinutes;
        private readonly Func<Time> _lastActivity;
        private bool _triggered;

        public event ClientIdleTriggerDelegate OnTrigger;

        public ClientIdleLogic(Func<int> timeoutMinutes, Func<Time> lastActivity)
        {
            _timeoutMinutes = timeoutMinutes;
            _lastActivity = lastActivity;
        }

        public void Process(Time currentTime)
        {
            var timeout = _timeoutMinutes();
            // With a timeout of 15 the limit is 900 seconds. With last activity at 1000 and now at
            // 1899 the gap is 899, so nothing happens; at 1900 the event fires.
            if (_triggered || timeout <= 0 || currentTime.Seconds - _lastActivity().Seconds < timeout * 60)
            {
                return;
            }

            _triggered = true;
            OnTrigger?.Invoke();
        }
    }
}
