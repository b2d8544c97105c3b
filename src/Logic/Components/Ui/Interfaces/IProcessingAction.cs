/*
 * Marker interface with no members, telling one kind of action apart by type.
 */
namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public interface IProcessingAction
    {
    }
}
