/*
 * Owns a BusinessLogic made by a LogicFactory and runs it on a dedicated long-lived thread.
 * StartBusinessLogic first routes the OpenSSL shim's log output into the application log and then
 * launches the thread, which calls Start and disposes the logic once Start returns. Derived
 * classes call ShutdownBusinessLogic to end the logic and WaitForBusinessLogicThread to join the
 * thread. The join needs StartBusinessLogic to have run first.
 */
using System;
using System.Threading;
using Shared.Client.Logic;
using Shared.Debug;
using Shared.Openssl;
using Shared.Utility.Thread;
using Environment = System.Environment;

namespace Shared.Client.App {
    public class ApplicationContext : IDisposable {
        private BusinessLogic _businessLogic;
        private LongThreadHandle _businessLogicThread;
        /// <summary>
        /// The delegate is held in a static field so it stays referenced for as long as native code
        /// may call it.
        /// </summary>
        private static readonly OpenSslWrapper.LogCallback LogCallback = LogFunction;

        protected ApplicationContext(LogicFactory logicFactory, bool waitForReady = true, bool isPlap = false) : this(logicFactory.CreateBusinessLogic(waitForReady, isPlap)) {
        }

        private ApplicationContext(BusinessLogic businessLogic) {
            _businessLogic = businessLogic;
        }
        
        public virtual void Dispose() {
            if (_businessLogic == null) {
                return;
            }

            _businessLogic?.Shutdown();
            _businessLogic?.Dispose();
            _businessLogic = null;
        }

        protected void ShutdownBusinessLogic() {
            Log.Debug("Shutdown business logic");
            _businessLogic?.Shutdown();
        }

        protected void StartBusinessLogic() {
            Log.Info($"Running as user '{Environment.UserName}'.");
            SetShimLogging();
            _businessLogicThread = LongThread.Run(() => {
                _businessLogic.Start();
                _businessLogic?.Dispose();

                Log.Debug("BusinessLogic Thread ended");
            }, "Business Logic");
        }

        private static void SetShimLogging() {
            // Levels ordered below Warn map to shim Debug. For example, Info gives shim debug
            // output, while Warn and above give only shim warnings.
            var shimLogLevel = Log.Level < LogLevel.Warn ? OpenSslWrapper.ShimLogLevel.Debug : OpenSslWrapper.ShimLogLevel.Warn;
            OpenSslWrapper.set_log_callback(LogCallback, shimLogLevel);
        }

        private static void LogFunction(string text) {
            Log.Debug($"SHIM: '{text}'");
        }

        protected void WaitForBusinessLogicThread() {
            Log.Debug("Waiting for logic thread to end");
            // The handle is set only in StartBusinessLogic, so calling this method before
            // StartBusinessLogic throws.
            _businessLogicThread.Wait();
            Log.Debug("Logic thread ended");
        }
    }
}
