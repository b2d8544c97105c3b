using System;
using Shared.Debug;

namespace Shared.Utility.Thread
{
    /// <summary>
    /// Runs long-lived work on its own named background thread.
    /// </summary>
    public static class LongThread
    {
        public static LongThreadHandle Run(Action action, string name)
        {
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    // Logged before the exception ends the process as any unhandled one would.
                    Log.Fatal($"Thread '{name}' failed: {exception}");
                    throw;
                }
            });
            thread.Name = name;
            thread.IsBackground = true;
            thread.Start();
            return new LongThreadHandle(thread);
        }
    }
}
