/*
 * Tests ActionCenter's list of pending consumer actions on its own, with no client running. Each
 * test works on the center built in the field initializer, whose update notices the constructor
 * counts in _notices, and then checks the pending list, the UserActionToId lookup and the states
 * of actions. xUnit builds a new instance for every test, so neither the center nor the count
 * carries over from one test to the next.
 */
using System.Collections.Generic;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Xunit;

namespace Security.Tests
{
    public class ActionCenterTests
    {
        /// <summary>
        /// Reports every URL as not handled, so nothing the center tries to open has any effect.
        /// </summary>
        private class NoShortcuts : IShortcutHandler
        {
            public bool HandleUrl(string url)
            {
                return false;
            }
        }

        private readonly ActionCenter _actionCenter = new ActionCenter(new NoShortcuts(), ClientType.Desktop);
        private int _notices;

        public ActionCenterTests()
        {
            // Counting starts with the first request, so a test that wants only later notices
            // resets _notices first.
            _actionCenter.OnPendingConsumerActionsUpdated += () => _notices++;
        }

        [Fact]
        public void OnlyTheNewestUpdateNoticeIsPending()
        {
            var first = new NewClientUpdateAction();
            var second = new NewClientUpdateAction();

            _actionCenter.RequestNewInput(first);
            // Two different update prompts that share one id; the test expects the second to
            // replace the first, not to be queued beside it.
            _actionCenter.RequestNewInput(second);

            Assert.Equal(new List<IAction> { second }, _actionCenter.GetPendingConsumerActions());
            // The id lookup must give the second action too, so the replaced one can no longer be
            // reached by id.
            _actionCenter.UserActionToId.GetObjectFromId("new-client-update", out IUserAction byId);
            Assert.Same(second, byId);
            Assert.Equal(ActionState.WaitingForInput, second.State);
        }

        [Fact]
        public void RequestingAPendingPromptAgainKeepsOneAndNotifiesAgain()
        {
            var message = new DisplayMessageAction("m1", "hello");

            _actionCenter.RequestNewInput(message);
            // The same instance again: it is listed once, but each request still raises a notice,
            // which gives 2.
            _actionCenter.RequestNewInput(message);

            Assert.Single(_actionCenter.GetPendingConsumerActions());
            Assert.Equal(2, _notices);
        }

        [Fact]
        public void SilentRemovalFinishesWithoutNotice()
        {
            var message = new DisplayMessageAction("m1", "hello");
            _actionCenter.RequestNewInput(message);
            _notices = 0;

            // The silent removal marks the action Done without a notice, and the second, ordinary
            // removal of an action that is no longer pending raises none either.
            _actionCenter.RemoveRequest(message, true);
            _actionCenter.RemoveRequest(message);

            Assert.Empty(_actionCenter.GetPendingConsumerActions());
            Assert.Equal(ActionState.Done, message.State);
            Assert.Equal(0, _notices);
        }

        [Fact]
        public void RemovedRenewalIsNoLongerFoundByIdButOtherPromptsAre()
        {
            var renew = new RenewCredentialsAction("local");
            var message = new DisplayMessageAction("m1", "hello");
            _actionCenter.RequestNewInput(renew);
            _actionCenter.RequestNewInput(message);

            _actionCenter.RemoveRequest(renew);
            _actionCenter.RemoveRequest(message);

            _actionCenter.UserActionToId.GetObjectFromId("renew-credentials", out IUserAction renewById);
            _actionCenter.UserActionToId.GetObjectFromId("m1", out IUserAction messageById);
            // Removal drops the renewal's id, while the message, though no longer pending, can
            // still be found by "m1".
            Assert.Null(renewById);
            Assert.Same(message, messageById);
        }

        [Fact]
        public void MutedConsumerHearsNoPromptsButStillGetsTheFullState()
        {
            var states = 0;
            _actionCenter.OnSendCurrentState += () => states++;
            // While muted, the center raises no pending-action notice, yet an explicit
            // SendCurrentState still fires OnSendCurrentState once.
            _actionCenter.ShouldNotifyConsumer = false;

            _actionCenter.RequestNewInput(new DisplayMessageAction("m1", "hello"));
            _actionCenter.SendCurrentState();

            Assert.Equal(0, _notices);
            Assert.Equal(1, states);
        }
    }
}
