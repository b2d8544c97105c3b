/*
 * Lifecycle states of an action, plus callback signatures for state changes, cancellation and user
 * input.
 */
namespace Shared.Client.Logic.Components.Ui
{
    public enum ActionState
    {
        Created,
        WaitingForInput,
        Submitted,
        Done,
        Cancelled
    }

    public delegate void ActionStateChangedDelegate(ActionState state);

    public delegate void ActionCancelDelegate();

    public delegate void ActionUserInputDelegate();
}
