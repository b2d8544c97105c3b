/*
 * An action with an id that can be switched on and off.
 */
namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public interface IUserAction
    {
        string Id { get; }
        void Activate();
        void Deactivate();
    }
}
