using System;
using System.Threading.Tasks;

namespace Shared.Client.Logic.Components.Login.Tasks
{
    public delegate void OtpValidation(string otp, ref bool canceled);

    /// <summary>
    /// Sends a second factor that takes a while, such as a push the user approves elsewhere, in
    /// the background. Canceled tells the validation, even while it runs, that its result is no
    /// longer wanted.
    /// </summary>
    public class OtpTask
    {
        private readonly Task _task;
        private bool _canceled;

        public bool Canceled
        {
            get => _canceled;
            set => _canceled = value;
        }

        public bool IsCompleted => _task.IsCompleted;

        protected OtpTask(Func<string> otp, OtpValidation validate)
        {
            _task = Task.Run(() => validate(otp(), ref _canceled));
        }

        /// <summary>
        /// Throws what the validation threw.
        /// </summary>
        public void Result()
        {
            _task.GetAwaiter().GetResult();
        }
    }
}
