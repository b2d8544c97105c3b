/*
 * Marker interface with no members, telling an action apart by type.
 */
namespace Shared.Client.Logic.Components.Ui.Types
{
    public interface IAuthenticationsAction
    {
    }
}
