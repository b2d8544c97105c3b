using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// A shortcut whose URL this machine could not open.
    /// </summary>
    public class UnsupportedShortcutConsumable : IConsumable
    {
        public string Source { get; }

        public UnsupportedShortcutConsumable(string source)
        {
            Source = source;
        }
    }
}
