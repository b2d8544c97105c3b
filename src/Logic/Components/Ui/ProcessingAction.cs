/*
 * Adds a Processing flag to an action. SubmitWithProcessing sets it before calling Submit, and the
 * flag is cleared when the action's state becomes Done or Cancelled, which raises
 * OnProcessingDone.
 */
using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.Logic.Components.Ui
{
    public abstract class ProcessingAction : Action, IProcessingAction
    {
        public event ProcessingDoneDelegate OnProcessingDone;

        /// <summary>
        /// Every assignment of false raises OnProcessingDone, even when the flag was already false.
        /// </summary>
        public bool Processing
        {
            get => _processing;
            set
            {
                _processing = value;
                if (!_processing)
                {
                    OnProcessingDone?.Invoke();
                }
            }
        }

        private bool _processing;

        protected ProcessingAction()
        {
            // Subscribing in the constructor ties the flag to the base state changes for the
            // action's whole lifetime.
            OnStateChange += HandleStateChanged;
        }

        private void HandleStateChanged(ActionState state)
        {
            if (state == ActionState.Done || state == ActionState.Cancelled)
            {
                Processing = false;
            }
        }

        protected void SubmitWithProcessing()
        {
            Processing = true;
            Submit();
        }
    }
}
