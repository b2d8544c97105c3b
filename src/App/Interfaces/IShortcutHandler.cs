namespace Shared.Client.App.Interfaces {
    public interface IShortcutHandler {
        /// <summary>
        /// Opens the URL and tells whether it could be opened.
        /// </summary>
        bool HandleUrl(string url);
    }
}
