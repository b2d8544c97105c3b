namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    /// <summary>
    /// Something to show the user once signed in, such as the message of the day.
    /// </summary>
    public interface IConsumable
    {
    }
}
