using System;

namespace Shared.Client.Logic
{
    /// <summary>
    /// The one place that creates the logic classes and wires them together.
    /// </summary>
    public class LogicFactory
    {
        public BusinessLogic CreateBusinessLogic(bool waitForReady, bool isPlap)
        {
            throw new NotImplementedException();
        }
    }
}
