using System;
using System.Collections.Generic;
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Turns consumables into prompts and shows them one after the other while signed in.
    /// </summary>
    public class UserActionLifeCycleLogic
    {
        public void Consume(List<IConsumable> consumables)
        {
            throw new NotImplementedException();
        }

        public void Consume(IConsumable consumable)
        {
            throw new NotImplementedException();
        }

        public void Process()
        {
            throw new NotImplementedException();
        }
    }
}
