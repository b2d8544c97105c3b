/*
 * Holds a global and a local error plus extra text, and picks one of the two errors by priority.
 */
namespace Shared.Client.Logic.Components.Ui.Types
{
    public class UiError
    {
        public ErrorMessage GlobalError { get; set; }
        public ErrorMessage LocalError { get; set; }
        public string ExtraMessage { get; set; }

        public ErrorMessage IfLocalOtherwiseGlobalError()
        {
            // Returns the local error only when it has text. For example, a local error with ""
            // and a global error with "Timeout" return the global one.
            return ErrorMessage.HasError(LocalError)
                  ? LocalError
                  : GlobalError;
        }

        public ErrorMessage IfGlobalOtherwiseLocalError()
        {
            // Mirror of the method above; the global error wins when it has text.
            return ErrorMessage.HasError(GlobalError)
                  ? GlobalError
                  : LocalError;
        }
    }
}
