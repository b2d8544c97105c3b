using System.Collections.Generic;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui
{
    /// <summary>
    /// Base of every prompt: it waits for input, is submitted, and ends as done or cancelled.
    /// Each change of state is announced through OnStateChange.
    /// </summary>
    public abstract class Action : IAction
    {
        public event ActionStateChangedDelegate OnStateChange;
        public event ActionCancelDelegate OnCancel;
        public event ActionUserInputDelegate OnUserInput;

        public ActionState State { get; private set; } = ActionState.Created;

        public ErrorMessage ErrorMessage { get; set; }

        public void WaitForUserInput()
        {
            SetState(ActionState.WaitingForInput);
        }

        /// <summary>
        /// The state is Submitted before the input handlers run, so a handler can finish or
        /// re-request the prompt.
        /// </summary>
        public void Submit()
        {
            SetState(ActionState.Submitted);
            OnUserInput?.Invoke();
        }

        public void Finish()
        {
            SetState(ActionState.Done);
        }

        public void Cancel()
        {
            SetState(ActionState.Cancelled);
            OnCancel?.Invoke();
        }

        public virtual List<ErrorMessage> GetErrorMessages()
        {
            return ErrorMessage.CreateErrorMessagesList(ErrorMessage);
        }

        public virtual void RemoveErrorMessages()
        {
            ErrorMessage = null;
        }

        private void SetState(ActionState state)
        {
            State = state;
            OnStateChange?.Invoke(state);
        }
    }
}
