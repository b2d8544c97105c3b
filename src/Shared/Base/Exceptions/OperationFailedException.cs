using System;

namespace Shared.Base.Exceptions
{
    /// <summary>
    /// An operation could not be carried out. Deliberately not an IOException.
    /// </summary>
    public class OperationFailedException : Exception
    {
        public OperationFailedException()
        {
        }

        public OperationFailedException(string message)
            : base(message)
        {
        }
    }
}
