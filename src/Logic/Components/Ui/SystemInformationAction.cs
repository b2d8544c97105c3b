namespace Shared.Client.Logic.Components.Ui
{
    /// <summary>
    /// A prompt that only informs; it carries a message and needs no answer from the user.
    /// </summary>
    public abstract class SystemInformationAction : Action
    {
        public string Message { get; }

        protected SystemInformationAction(string message)
        {
            Message = message;
        }
    }
}
