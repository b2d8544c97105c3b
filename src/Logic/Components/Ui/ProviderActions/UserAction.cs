using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// A prompt the UI shows and refers to by its id. Type tells the UI how to render it.
    /// </summary>
    public abstract class UserAction : ProcessingAction, IUserAction
    {
        public string Id { get; }
        public string Message { get; }
        public string Source { get; }
        public abstract string Type { get; }

        /// <summary>
        /// True once the user chose to override the prompt: it goes without its answer.
        /// </summary>
        public bool Activated { get; private set; }

        protected UserAction(string id, string message = null, string source = null)
        {
            Id = id;
            Message = message;
            Source = source;
        }

        public void Activate()
        {
            Activated = true;
            Submit();
        }

        /// <summary>
        /// Resets the prompt: its errors go and it is canceled, which asks it again.
        /// </summary>
        public void Deactivate()
        {
            Activated = false;
            RemoveErrorMessages();
            Cancel();
        }
    }
}
