using System;

namespace Shared.Utility.Thread
{
    /// <summary>
    /// Runs long-lived work on its own named background thread.
    /// </summary>
    public static class LongThread
    {
        public static LongThreadHandle Run(Action action, string name)
        {
            var thread = new System.Threading.Thread(() => action()) { Name = name, IsBackground = true };
            thread.Start();
            return new LongThreadHandle(thread);
        }
    }
}
