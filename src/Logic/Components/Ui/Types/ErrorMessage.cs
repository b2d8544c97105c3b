/*
 * Error text wrapper with helpers that treat a null wrapper or an empty message as no error, and
 * filter lists down to real errors.
 */
using System.Collections.Generic;
using System.Linq;

namespace Shared.Client.Logic.Components.Ui.Types
{
    public class ErrorMessage
    {
        public ErrorMessage(string message = "")
        {
            Message = message;
        }

        public string Message { get; }

        public static bool HasError(ErrorMessage errorMessage)
        {
            // For example, null, new ErrorMessage() and new ErrorMessage("") all return false.
            return !string.IsNullOrEmpty(errorMessage?.Message);
        }

        public static List<ErrorMessage> CreateErrorMessagesList(params ErrorMessage[] errorMessages)
        {
            // A single null argument becomes a one-element array whose null entry is filtered out,
            // giving an empty list.
            return CreateErrorMessagesList(errorMessages.ToList());
        }

        public static List<ErrorMessage> CreateErrorMessagesList(List<ErrorMessage> errors)
        {
            // A null list gives null rather than an empty list.
            if (errors == null)
                return null;

            return errors.Where(HasError).ToList();
        }
        
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Message))
            {
                return Message;
            }

            return "";
        }
    }
}
