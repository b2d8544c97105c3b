namespace Shared.Client.Logic.Components.ClientApps.Types
{
    /// <summary>
    /// An app as the UI shows it.
    /// </summary>
    public class AppShortcut
    {
    }
}
