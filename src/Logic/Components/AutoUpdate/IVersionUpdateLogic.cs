/*
 * Declares one call that triggers a version update for a URL.
 */
namespace Shared.Client.Logic.Components.AutoUpdate
{
    public interface IVersionUpdateLogic
    {
        bool TriggerVersionUpdate(string url);
    }
}
