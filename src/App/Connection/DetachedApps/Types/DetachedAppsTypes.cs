// Named by the using lines of several prompt classes; no type of its own is needed yet.
namespace Shared.Client.App.Connection.DetachedApps.Types {
}
