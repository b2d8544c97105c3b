/*
 * Hosts the client's business logic together with a service listener made by an injected factory.
 * The base class builds the logic. Run starts the logic on its own thread, then starts a new
 * listener and returns. RunUntilExit does the same, but it blocks until the logic thread ends and
 * then disposes the listener.
 */
using System;
using Shared.Client.Logic;
using Shared.Client.Service;
using Debug = Shared.Debug;

namespace Shared.Client.App {
    public class App : ApplicationContext {
        private const bool _isDebug = false;
        public const bool DefaultQuitOnConnectionLost = true;
        private readonly IServiceListenerFactory _serviceListenerFactory;
        private IServiceListener _serviceListener;

        public App(LogicFactory logicFactory, IServiceListenerFactory serviceListenerFactory) : base(logicFactory, true, false) {
            _serviceListenerFactory = serviceListenerFactory;

            // Each App instance adds a handler that logs unhandled exceptions from any thread as
            // fatal. The handler only logs and does not stop the process from terminating.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => {
                var ex = (Exception) args.ExceptionObject;
                Debug.Log.Fatal($"[App: Unhandled exception '{ex}']");
            };
        }

        public static TReturnType EvaluateIfRelease<TReturnType>(Func<TReturnType> func) {
            return func.Invoke();
        }

        public override void Dispose() {
            _serviceListener?.Dispose();

            base.Dispose();
        }

        public void RestartServiceListener() {
            // The previous listener is disposed before it is replaced, so at most one listener
            // from this App is ever running.
            _serviceListener?.Dispose();
            _serviceListener = _serviceListenerFactory.CreateServiceListener();
            _serviceListener.Start();
        }

        public void RunUntilExit() {
            RunLogic();
        }

        public void Run() {
            StartBusinessLogic();
            RestartServiceListener();
        }

        private void RunLogic() {
            StartBusinessLogic();
            RestartServiceListener();
            WaitForBusinessLogicThread();
            _serviceListener?.Dispose();
        }
    }
}
