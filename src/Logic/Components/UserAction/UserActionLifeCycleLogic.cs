using System.Collections.Generic;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Turns what sign-in hands on into prompts and shows them one after the other: the next one
    /// once the user has answered the one shown.
    /// </summary>
    public class UserActionLifeCycleLogic : IRemedyConsumer
    {
        private readonly ActionCenter _actionCenter;
        private readonly Queue<Ui.Action> _waiting = new Queue<Ui.Action>();
        private Ui.Action _shown;

        public UserActionLifeCycleLogic(ActionCenter actionCenter)
        {
            _actionCenter = actionCenter;
        }

        public void Consume(List<IConsumable> consumables)
        {
            foreach (var consumable in consumables ?? new List<IConsumable>())
            {
                Consume(consumable);
            }
        }

        public void Consume(IConsumable consumable)
        {
            Ui.Action action;
            switch (consumable)
            {
                case MotdConsumable motd:
                    action = new MessageOfTheDayAction(motd.Message);
                    break;
                case PasswordWarningConsumable passwordWarning:
                    action = new PasswordExpirationAction(passwordWarning.Message, passwordWarning.Expires);
                    break;
                default:
                    return;
            }

            lock (_waiting)
            {
                _waiting.Enqueue(action);
            }
        }

        /// <summary>
        /// Nothing is shown while the UI is not being told, so that no prompt goes unseen.
        /// </summary>
        public void Process()
        {
            lock (_waiting)
            {
                if (_shown != null || _waiting.Count == 0 || !_actionCenter.ShouldNotifyConsumer)
                {
                    return;
                }

                var action = _waiting.Dequeue();
                action.OnUserInput += () => Answered(action);
                _shown = action;
            }
            _actionCenter.RequestNewInput(_shown);
        }

        private void Answered(Ui.Action action)
        {
            _actionCenter.RemoveRequest(action);
            lock (_waiting)
            {
                _shown = null;
            }
        }
    }
}
