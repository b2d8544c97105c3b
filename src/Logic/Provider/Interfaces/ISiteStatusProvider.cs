/*
 * Empty marker interface; implementing it adds no members.
 */
namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface ISiteStatusProvider
    {
    }
}
