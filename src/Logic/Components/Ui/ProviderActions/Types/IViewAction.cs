namespace Shared.Client.Logic.Components.Ui.ProviderActions.Types
{
    /// <summary>
    /// Marks a prompt that takes over the whole view of the UI.
    /// </summary>
    public interface IViewAction
    {
    }
}
