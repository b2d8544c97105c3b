namespace Shared.Utility.Thread
{
    /// <summary>
    /// Handle to a thread started by <see cref="LongThread.Run"/>.
    /// </summary>
    public class LongThreadHandle
    {
        private readonly System.Threading.Thread _thread;

        internal LongThreadHandle(System.Threading.Thread thread)
        {
            _thread = thread;
        }

        /// <summary>
        /// Blocks until the thread has ended. Returns at once when called from the thread itself.
        /// </summary>
        public void Wait()
        {
            if (_thread == System.Threading.Thread.CurrentThread)
            {
                return;
            }
            _thread.Join();
        }
    }
}
