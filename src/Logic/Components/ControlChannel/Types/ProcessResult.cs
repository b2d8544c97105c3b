/*
 * The four outcomes that one processing step can report to its caller.
 */
namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public enum ProcessResult
    {
        Success,
        Continue,
        Aborted,
        Failed
    }
}
