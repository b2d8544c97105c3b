using System.Threading;
using Shared.Debug;

namespace Shared.Client.App
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Log.Info("Security client started.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
