/*
 * A site tunnel's state as the client sees it: down or up.
 */
namespace Shared.Client.Logic.Components.Sites.Types
{
    public enum SiteState
    {
        Down,
        Up
    }
}
