// Named by a using line of EnterPasswordCredentialsAction; the pre-logon host is not on this
// machine, so no type of its own is needed.
namespace Shared.Client.Logic.Plap
{
}
