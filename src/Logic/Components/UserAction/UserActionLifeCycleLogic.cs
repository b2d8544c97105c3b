/*
 * Consume may be called from any thread and only queues. Each Process call, on the logic thread,
 * does one step: it shows the next item as a prompt, picks up a finished push or security-key
 * check, or handles an answer. Input events only set a volatile flag, so every check starts from
 * Process and not from the handler. Done clears the shown prompt, which lets the next queued item
 * in on a later call.
 */
using System;
using System.Collections.Generic;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Login.Tasks;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Turns what sign-in and the gateways hand on into prompts and shows them one after the
    /// other, each once the one before is answered. A remedy's answer is checked on the logic
    /// thread: a second factor or the password again at the controller (a new claims token), a
    /// reason into the device claims. A wrong answer is shown on its prompt, which asks again. An
    /// activated prompt is let go without its answer; a deactivated one asks again.
    /// </summary>
    public class UserActionLifeCycleLogic : IRemedyConsumer
    {
        /// <summary>
        /// Id of the message prompt built for an UnsupportedShortcutConsumable.
        /// </summary>
        public const string UnsupportedShortcutId = "unsupported-shortcut";

        private readonly ActionCenter _actionCenter;
        private readonly IRemedyActionHandler _remedyActionHandler;
        private readonly UntrustedClaimsHandler _untrustedClaimsHandler;
        private readonly IShortcutHandler _shortcutHandler;
        private readonly IdentityProvider _identityProvider;
        /// <summary>
        /// Locked on every access, because Consume and ShowNext may run on different threads.
        /// </summary>
        private readonly Queue<IConsumable> _waiting = new Queue<IConsumable>();
        /// <summary>
        /// The one prompt on show. Null means the next consumable may be shown.
        /// </summary>
        private Ui.Action _shown;
        /// <summary>
        /// The last remedy made into a prompt, kept so that a RADIUS reinitialisation can build a
        /// fresh second-factor prompt for it.
        /// </summary>
        private RemedyConsumable _remedy;
        /// <summary>
        /// Set by CreateOtpAction for a security-key seed and null otherwise. It is handed to the
        /// FIDO2 task when the user answers.
        /// </summary>
        private string _fido2Challenge;
        /// <summary>
        /// Set by the shown prompt's input event, possibly on another thread, and read and cleared
        /// by Process; volatile so that Process sees the write.
        /// </summary>
        private volatile bool _answered;

        public UserActionLifeCycleLogic(ActionCenter actionCenter, IRemedyActionHandler remedyActionHandler, UntrustedClaimsHandler untrustedClaimsHandler,
            IShortcutHandler shortcutHandler, IdentityProvider identityProvider)
        {
            _actionCenter = actionCenter;
            _remedyActionHandler = remedyActionHandler;
            _untrustedClaimsHandler = untrustedClaimsHandler;
            _shortcutHandler = shortcutHandler;
            _identityProvider = identityProvider;
        }

        public void Consume(List<IConsumable> consumables)
        {
            // A null list counts as empty.
            foreach (var consumable in consumables ?? new List<IConsumable>())
            {
                Consume(consumable);
            }
        }

        /// <summary>
        /// Only queues; nothing is shown until Process takes it.
        /// </summary>
        public void Consume(IConsumable consumable)
        {
            lock (_waiting)
            {
                _waiting.Enqueue(consumable);
            }
        }

        /// <summary>
        /// Nothing is shown while the UI is not being told, so that no prompt goes unseen.
        /// </summary>
        public void Process()
        {
            // Exactly one branch runs per call, so showing a prompt and checking its answer happen
            // on separate calls.
            if (_shown == null)
            {
                ShowNext();
            }
            else if (_shown is OtpAction otp && ((OtpTask) otp.PushTask ?? otp.FIDO2Task)?.IsCompleted == true)
            {
                // The finished task's result is itself the check to run. Both tasks are cleared
                // first so the same result is never validated twice.
                var task = (OtpTask) otp.PushTask ?? otp.FIDO2Task;
                otp.PushTask = null;
                otp.FIDO2Task = null;
                Validated(otp, task.Result);
            }
            else if (_answered)
            {
                // Cleared before answering, so input that arrives while the answer is checked
                // counts as a new answer on a later call.
                _answered = false;
                Answer(_shown);
            }
        }

        private void ShowNext()
        {
            IConsumable next;
            lock (_waiting)
            {
                // Leaving the item in the queue, rather than taking it, keeps it for a later call
                // once the UI is told again.
                if (_waiting.Count == 0 || !_actionCenter.ShouldNotifyConsumer)
                {
                    return;
                }
                next = _waiting.Dequeue();
            }

            // Built outside the lock, because building a second-factor prompt calls the remedy
            // handler.
            var action = Create(next);
            // Unknown consumable types give no prompt and are dropped. _shown stays null, so the
            // next call tries the next item.
            if (action != null)
            {
                Show(action);
            }
        }

        private Ui.Action Create(IConsumable consumable)
        {
            switch (consumable)
            {
                case MotdConsumable motd:
                    return new MessageOfTheDayAction(motd.Message);
                case PasswordWarningConsumable passwordWarning:
                    return new PasswordExpirationAction(passwordWarning.Message, passwordWarning.Expires);
                case RemedyConsumable remedy:
                    // Kept for Validated, which rebuilds the prompt from it after a RADIUS
                    // reinitialisation.
                    _remedy = remedy;
                    return CreateRemedyAction(remedy);
                case UnsupportedShortcutConsumable shortcut:
                    return new DisplayMessageAction(UnsupportedShortcutId, string.Format(DisplayMessages.UnsupportedShortcut, shortcut.Source));
                default:
                    return null;
            }
        }

        private Ui.Action CreateRemedyAction(RemedyConsumable remedy)
        {
            var properties = remedy.RemedyProperties;
            // The remedy's kind picks the prompt. For "password" the identity provider decides:
            // credentials ask for the password, a certificate signs instead, and any other
            // provider gets the SAML prompt. An unknown kind only shows the remedy's message.
            switch (remedy.Kind)
            {
                case "otp":
                    return CreateOtpAction(remedy, null);
                case "reason":
                    return new ReasonAction(remedy.Id, properties.ClaimSuffix, remedy.Message, properties.DisplayName);
                case "password" when _identityProvider is CredentialProvider:
                    return new EnterPasswordCredentialsAction(remedy.Id, remedy.Message, properties);
                case "password" when _identityProvider is CertificateProvider certificateProvider:
                    // The signing function runs when the answer is handled. The signed text is the
                    // claim suffix, a '|', and the UTC time of answering in round-trip ("o")
                    // format.
                    return new EnterPasswordCertificateAction(remedy.Id, remedy.Message, properties,
                        () => SignedData.Create(certificateProvider.Certificate, $"{properties.ClaimSuffix}|{DateTime.UtcNow:o}"));
                case "password":
                    return new EnterPasswordSamlAction(remedy.Id, _identityProvider.DisplayName, remedy.Message, properties);
                default:
                    return new DisplayMessageAction(remedy.Id, remedy.Message);
            }
        }

        /// <summary>
        /// The prompt for a second factor, with what its seed tells: an authenticator to enrol, a
        /// push, a security key or a RADIUS challenge. Without a seed, it asks for a code.
        /// </summary>
        private OtpAction CreateOtpAction(RemedyConsumable remedy, ErrorMessage errorMessage)
        {
            // The returned bool is ignored, and only the seed's type sets the prompt's mode.
            _remedyActionHandler.InitializeOtpSeed(_identityProvider, remedy.ProviderId, out var seed);
            var radius = seed as RadiusChallenge;
            var code = seed as AuthenticatorOtpSeed;
            // Overwritten on every call, so it always belongs to the latest second-factor prompt
            // built.
            _fido2Challenge = (seed as FIDO2Otp)?.Challenge;
            // A RADIUS challenge's message replaces the remedy's, and Timeout is 0 when the seed
            // has none.
            return new OtpAction(remedy.Id, radius?.Message ?? remedy.Message, remedy.RemedyProperties)
            {
                Secret = code?.Secret,
                Barcode = code?.Barcode,
                OtpUrl = code?.OtpAuthUrl,
                RadiusState = radius?.State,
                Push = seed is PushOtp,
                FIDO2 = seed is FIDO2Otp,
                SendPassword = (seed as PushOtp)?.SendPassword ?? false,
                Timeout = (seed as OtpSeedWithTimeout)?.Timeout ?? 0,
                ErrorMessage = errorMessage
            };
        }

        private void Show(Ui.Action action)
        {
            // Only the input of the prompt that is shown answers it; a late one to a gone prompt is dropped.
            action.OnUserInput += () => _answered |= _shown == action;
            // Cancelling does not drop the prompt; it is handed to the action center again, so the
            // remedy still has to be answered.
            action.OnCancel += () => _actionCenter.RequestNewInput(action);
            // Reset so that input meant for an earlier prompt cannot answer this one.
            _answered = false;
            // Set before the prompt is handed out, so input arriving straight away already matches
            // _shown.
            _shown = action;
            _actionCenter.RequestNewInput(action);
        }

        private void Answer(Ui.Action action)
        {
            // Checked before the kind, so an activated prompt of any kind skips validation.
            if (action is Ui.ProviderActions.UserAction userAction && userAction.Activated)
            {
                Done(action);
                return;
            }

            switch (action)
            {
                case ReasonAction reason:
                    // A reason needs no server check and cannot be rejected here, so the prompt
                    // closes at once.
                    _untrustedClaimsHandler.AddReason(reason.ClaimsSuffix, reason.Reason);
                    Done(action);
                    break;
                case OtpAction otp:
                    var info = new OtpRequestInformation
                    {
                        RemedyProperties = otp.RemedyProperties,
                        SendPassword = otp.SendPassword,
                        State = otp.RadiusState,
                        Push = otp.Push,
                        FIDO2 = otp.FIDO2
                    };
                    // One check for every mode. A typed code supplies its answer now, while the
                    // push and security-key tasks are given the check and Process runs their
                    // result through Validated later.
                    OtpValidation validate = (string answer, ref bool canceled) =>
                    {
                        info.Otp = answer;
                        _remedyActionHandler.ValidateOtp(_identityProvider, info, ref canceled);
                    };
                    if (otp.Push)
                    {
                        // The prompt stays shown, and Process polls the task on each call.
                        otp.PushTask = new PushOtpTask(validate);
                    }
                    else if (otp.FIDO2)
                    {
                        otp.FIDO2Task = new FIDO2OtpTask(_fido2Challenge, validate);
                    }
                    else
                    {
                        // A typed code is checked straight away; the canceled flag is local and
                        // not read afterwards.
                        Validated(otp, () =>
                        {
                            var canceled = false;
                            validate(otp.Otp, ref canceled);
                        });
                    }
                    break;
                case EnterPasswordCredentialsAction password:
                    EnterPassword(action, new EnterPasswordInfo { RemedyProperties = password.RemedyProperties, Password = password.Password });
                    break;
                case EnterPasswordCertificateAction certificate:
                    EnterPassword(action, new EnterPasswordInfo { RemedyProperties = certificate.RemedyProperties, SignedData = certificate.CreateSignedDataFunction() });
                    break;
                case EnterPasswordSamlAction saml:
                    // First the browser, which comes back with the SAML token and answers again.
                    var samlProvider = (SamlProvider) _identityProvider;
                    if (samlProvider.Token == null)
                    {
                        // With no sign-in location, or a URL that could not be opened, the prompt
                        // asks again with an error. Otherwise it stays shown until the next input.
                        if (!(samlProvider.Location != null && _shortcutHandler.HandleUrl(samlProvider.Location)))
                        {
                            AskAgain(action, DisplayMessages.SamlFailed);
                        }
                        return;
                    }
                    var samlToken = samlProvider.Token;
                    // Discarded before it is used, so a retry after a wrong answer goes through
                    // the browser again instead of reusing the token.
                    samlProvider.DiscardToken();
                    EnterPassword(action, new EnterPasswordInfo { RemedyProperties = saml.RemedyProperties, SamlToken = samlToken });
                    break;
                default:
                    // Any other prompt, such as a message of the day or a plain message, closes
                    // once answered.
                    Done(action);
                    break;
            }
        }

        /// <summary>
        /// On success the prompt closes. A rejected code puts the server's extra message and the
        /// error onto the same prompt, which asks again. Any other exception leaves Process.
        /// </summary>
        private void Validated(OtpAction otp, System.Action validate)
        {
            try
            {
                validate();
                Done(otp);
            }
            catch (ErrorMessageException e)
            {
                otp.ExtraErrorMessage = e.ServerMessage;
                AskAgain(otp, e.Message);
            }
            catch (RadiusReinitializeException e)
            {
                // The old prompt is withdrawn silently. Show then makes the new one current,
                // carrying the server's message or, failing that, the exception's.
                _actionCenter.RemoveRequest(otp, true);
                Show(CreateOtpAction(_remedy, new ErrorMessage(e.ServerMessage ?? e.Message)));
            }
        }

        private void EnterPassword(Ui.Action action, EnterPasswordInfo info)
        {
            if (_remedyActionHandler.ValidateEnterPassword(info, out var errorMessage))
            {
                Done(action);
                return;
            }
            // The handler's error message is shown on the same prompt.
            AskAgain(action, errorMessage.Message);
        }

        private void AskAgain(Ui.Action action, string error)
        {
            // _shown is left as it is, so the next input answers this prompt again.
            action.ErrorMessage = new ErrorMessage(error);
            _actionCenter.RequestNewInput(action);
        }

        private void Done(Ui.Action action)
        {
            _actionCenter.RemoveRequest(action);
            // Lets the next Process call show the next queued item.
            _shown = null;
        }
    }
}
