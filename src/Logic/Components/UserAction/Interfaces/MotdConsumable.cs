/*
 * A message of the day queued for the user-action logic, shown either normally or full screen.
 */
namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    /// <summary>
    /// The message of the day.
    /// </summary>
    public class MotdConsumable : IConsumable
    {
        public string Message { get; }
        public bool FullScreen { get; }

        /// <summary>
        /// The public constructor always gives FullScreen false.
        /// </summary>
        public MotdConsumable(string message) : this(message, false)
        {
        }

        private MotdConsumable(string message, bool fullScreen)
        {
            Message = message;
            FullScreen = fullScreen;
        }

        /// <summary>
        /// The only way to get a full-screen message, since the two-argument constructor is
        /// private.
        /// </summary>
        public static MotdConsumable GetFullScreen(string message)
        {
            return new MotdConsumable(message, true);
        }
    }
}
