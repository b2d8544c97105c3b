namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    /// <summary>
    /// Gets a new claims token for a remedy the user answered.
    /// </summary>
    public interface IRemedyActionHandler
    {
    }
}
