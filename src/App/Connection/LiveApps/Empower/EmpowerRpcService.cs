using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;

namespace Shared.Client.App.Connection.LiveApps.Empower
{
    /// <summary>
    /// Each public method is exposed as a remote procedure by its exact name, so the lowercase
    /// names form the wire contract and renaming one breaks callers. Every call only logs and hands
    /// off to the shared contract logic, which decides the reply.
    /// </summary>
    public class EmpowerRpcService : IJsonRpcService
    {
        /// <summary>
        /// Single dispatcher for all calls; the service keeps no state of its own, so ordering and
        /// concurrency rules live in the contract logic.
        /// </summary>
        private readonly EmpowerIncomingContractLogic _incomingContractLogic;

        public EmpowerRpcService(EmpowerIncomingContractLogic incomingContractLogic)
        {
            // No null check here; a missing dependency surfaces on the first call rather than at
            // construction.
            _incomingContractLogic = incomingContractLogic;
        }

        #region Controlling functions

        /*
         * Calls that open a connection or close the client can only be called on the main websocket connection.
         * If they are called on a shortcut connection, they are ignored.
         * An id does not need to be provided if the call is done on a main connection.
         */

        /// <summary>
        /// Empower user.setDisplayName.
        /// This function sets the name that is displayed to the user.
        /// <para>
        /// When to use:
        /// - Sets the name to be shown in the UI when using devices.
        /// </para>
        /// </summary>
        /// <param name="name">The name that will be shown in the UI</param>
        /// <returns>true</returns>
        [AllowOnlyOnMainConnection]
        public object setDisplayName(string name)
        {
            Log.Debug($"setDisplayName with '{name}'");
            // The reply returned to the caller is whatever ContractResponse produces for this
            // contract, so the documented return values depend on that logic, not on this method.
            return _incomingContractLogic.ContractResponse(new SetDisplayNameContractLogic(new SetDisplayNameContract
            {
                Name = name
            }));
        }

        /// <summary>
        /// Empower user.setProfile.
        /// This function sets a new profile to be used when authenticating the user.
        /// All other profiles will be removed from the store. To add additional profiles, use addProfile.
        /// If this function is called at runtime, it will prompt for logout and will swap profile.
        /// <para>
        /// When to use:
        /// - No need to call this on start-up, the client automatically selects the profile.
        /// - If the user changes profiles when logged in, this function can't be used.
        /// - Use removeProfile when a user leaves/deletes a profile.
        /// </para>
        /// </summary>
        /// <param name="profile">The id (hosts-path-agent combination) of the profile to be set</param>
        /// <returns>
        /// - "success" if the profile was successfully set
        /// - "pending_logout"if the user was logged in and is waiting for user to accept logout
        /// </returns>
        [AllowOnlyOnMainConnection]
        public object setProfile(string profile)
        {
            Log.Debug($"setProfile to '{profile}'");
            return _incomingContractLogic.ContractResponse(new SetProfileContractLogic(new SetProfileContract
            {
                Profile = profile
            }));
        }

        /// <summary>
        /// Reuses SetProfileContract because removal needs only the same profile id; a separate
        /// contract type would have to carry the same single field.
        /// </summary>
        [AllowOnlyOnMainConnection]
        public object removeProfile(string profile)
        {
            Log.Debug($"removeProfile '{profile}'");
            // Same contract type as setProfile, but a different logic class, so the logic class
            // alone decides whether the profile is set or removed.
            return _incomingContractLogic.ContractResponse(new RemoveProfileContractLogic(new SetProfileContract
            {
                Profile = profile
            }));
        }

        /// <summary>
        /// Get and set the autostart property of the client. If this property is set to true, the client will
        /// attempt to login automatically (also after an update).
        ///
        /// This function also accepts getter parameters so autoStart can be undefined.
        /// </summary>
        /// <param name="autoStart">if true the client will automatically login</param>
        /// <returns>Current autostart value</returns>
        [AllowOnlyOnMainConnection]
        public object setAutoStart(bool autoStart)
        {
            Log.Debug($"SetAutoStart to '{autoStart}'");
            return _incomingContractLogic.ContractResponse(new SetAutoStartContractLogic(new SetAutoStartContract
            {
                AutoStart = autoStart
            }));
        }

        /// <summary>
        /// Get and set the auto SAML function of the client. If this function is set to true, the client will
        /// attempt to open the browser when starting the login process. The user can still change the opinion
        /// of the login method, so this function is not mandatory
        ///
        /// This function also accepts getter parameters so autoSaml can be undefined.
        /// </summary>
        /// <param name="autoSaml">defines the login method the client will try first</param>
        /// <returns>Current autoSaml value</returns>
        [AllowOnlyOnMainConnection]
        public object setAutoSaml(bool autoSaml)
        {
            Log.Debug($"SetAutoSaml to '{autoSaml}'");
            return _incomingContractLogic.ContractResponse(new SetAutoSamlContractLogic(new SetAutoSamlContract
            {
                AutoSaml = autoSaml
            }));
        }

        /// <summary>
        /// Return if user approval for an update has been discovered by the client
        /// </summary>
        /// <returns>true if an update has been discovered otherwise false</returns>
        public object verifyUserApproval()
        {
            // Carries no main-connection restriction, unlike the settings calls around it, so it
            // is also reachable from a shortcut connection.
            Log.Debug($"VerifyUserApproval");
            return _incomingContractLogic.ContractResponse(new VerifyUserApprovalContractLogic(new VerifyUserApprovalContract()));
        }

        /// <summary>
        /// Set the URL of which to handle mime types for
        ///
        /// This function also accepts getter parameters so url can be undefined.
        /// </summary>
        /// <param name="url">The url to handle mime types for</param>
        /// <returns>The url handled for mime types</returns>
        [AllowOnlyOnMainConnection]
        public object setProvidedUrl(string url)
        {
            Log.Debug($"SetProvidedUrl with '{url}'");
            // Uses SetMimeUrlContractLogic, the same handling as setMimeUrl, so both calls have
            // identical effect; changing one logic class changes both calls.
            return _incomingContractLogic.ContractResponse(new SetMimeUrlContractLogic(new UrlContract
            {
                Url = url
            }));
        }

        /// <summary>
        /// <para>
        /// Validate if the provided URL has been approved by the customer to run.
        /// Use the return response to check the status, then check the status in the activate call
        /// </para>
        /// </summary>
        /// <param name="url">The URL to be validated</param>
        /// <returns>The known status of the url</returns>
        [AllowOnlyOnMainConnection]
        public object validateUrl(string url)
        {
            // The log text reads SetMimeUrl although this is validateUrl, so log searches for
            // validation must use that text.
            Log.Debug($"SetMimeUrl with '{url}'");
            return _incomingContractLogic.ContractResponse(new ValidateUrlContractLogic(new UrlContract
            {
                Url = url
            }));
        }

        /// <summary>
        /// <para>
        /// Set a mime type URL to open after the client has logged in.
        /// The client can not be logged in when this function is called.
        /// </para>
        /// </summary>
        /// <param name="url">The URL to with a registered mime type</param>
        /// <returns>true if the URL has be updated</returns>
        [AllowOnlyOnMainConnection]
        public object setMimeUrl(string url)
        {
            Log.Debug($"SetMimeUrl with '{url}'");
            return _incomingContractLogic.ContractResponse(new SetMimeUrlContractLogic(new UrlContract
            {
                Url = url
            }));
        }

        /// <summary>
        /// Set the locale for the empower library. The system locale will be selected if not possible.
        /// </summary>
        /// <param name="locale">locale to set</param>
        /// <returns>true</returns>
        [AllowOnlyOnMainConnection]
        public object setLocale(string locale)
        {
            Log.Debug($"setLocale to '{locale}'");
            return _incomingContractLogic.ContractResponse(new SetLocaleContractLogic(new SetLocaleContract
            {
                Locale = locale
            }));
        }
        #endregion

        #region Login options

        /// <summary>
        /// <para>
        /// User credential login method. The response is set on on_change
        /// message with a state.
        /// </para>
        /// </summary>
        /// <param name="username">Username (user@host)</param>
        /// <param name="password">Password</param>
        /// <param name="rememberMe">If true the client will try to save passwords </param>
        /// <param name="useStoredCredentials">If true the client will try to use stored password</param>
        /// <returns>true</returns>
        [AllowOnlyOnMainConnection]
        public object loginCredentials(string username, string password, bool rememberMe, bool useStoredCredentials)
        {

            // Only the username is logged; the password must never reach the log. The same rule
            // holds for every PIN, thumbprint and password below.
            Log.Debug($"LoginCredentials with username '{username}'");
            // The result of the login arrives later through the on_change state message; the value
            // returned here only reports that the request was accepted.
            return _incomingContractLogic.ContractResponse(new LoginCredentialsContractLogic(
                new LoginCredentialsContract()
                {
                    Username = username,
                    Password = password,
                    RememberMe = rememberMe,
                    UseStoredCredentials = useStoredCredentials
                }));
        }

        /// <summary>
        /// SAML login method.
        /// </summary>
        /// <returns>true</returns>
        [AllowOnlyOnMainConnection]
        public object loginSaml()
        {
            Log.Debug($"LoginSaml");
            return _incomingContractLogic.ContractResponse(new LoginSamlContractLogic(
                new LoginSamlContract()));
        }

        /// <summary>
        /// User client certificate login method. This login method is only avaialble on a Windows client
        /// </summary>
        /// <param name="thumbprint">The thumbprint to locate the certificate in cert store</param>
        /// <returns>true</returns>
        [AllowOnlyOnMainConnection]
        public object loginCertificate(string thumbprint)
        {
            // The thumbprint is deliberately left out of the log.
            Log.Debug($"LoginCertificate");
            return  _incomingContractLogic.ContractResponse(new LoginCertificateContractLogic(
                new LoginCertificateContract()
                {
                    Thumbprint = thumbprint
                }));
        }

        #endregion
        #region Multifactor authentication

        /// <summary>
        /// Mfa code login method. The login process will wait for re-new password action before
        /// the login process continues
        /// </summary>
        /// <param name="pin">PIN</param>
        /// <returns>true</returns>
        [AllowOnlyOnMainConnection]
        public object loginMfaCode(string pin)
        {
            Log.Debug($"LoginMfaCode");
            return _incomingContractLogic.ContractResponse(new LoginMfaCodeContractLogic(
                new LoginMfaCodeContract()
                {
                    Pin = pin
                })
            );
        }

        /// <summary>
        /// <para>
        /// Mfa FIDO2 login method. The login process will wait for re-new password action before
        /// the login process continues
        /// </para>
        /// </summary>
        /// <returns>true</returns>
        [AllowOnlyOnMainConnection]
        public object loginMfaFido2()
        {
            Log.Debug($"LoginMfaFido2");
            // FIDO2 and push carry no user input, so an EmptyContract is enough; only the logic
            // class tells them apart.
            return _incomingContractLogic.ContractResponse(new LoginMfaFido2ContractLogic(
                new EmptyContract())
            );
        }

        /// <summary>
        /// MfaPush login method. The login process will wait for re-new password action before
        /// the login process continues
        /// </summary>
        /// <returns>true</returns>
        [AllowOnlyOnMainConnection]
        public object loginMfaPush()
        {
            Log.Debug($"LoginMfaPush");
            return _incomingContractLogic.ContractResponse(new LoginMfaPushContractLogic(
                new EmptyContract())
            );
        }
        #endregion
        /// <summary>
        /// Cancel a login-session
        /// </summary>
        /// <returns>true</returns>
        [AllowOnlyOnMainConnection]
        public object cancelLogin()
        {
            Log.Debug($"CancelLogin");
            // Not limited to a login region; cancellation goes through the same contract path as
            // the logins it stops.
            return _incomingContractLogic.ContractResponse(new CancelLoginContractLogic(new EmptyContract()));
        }

        #region Controlling functions
        /// <summary>
        /// Logs the user out. This causes the client to restart and all running empower apps will be killed.
        /// </summary>
        [AllowOnlyOnMainConnection]
        public void logout()
        {
            Log.Debug($"Logout");
            // false distinguishes a plain logout from quit, which calls the same method with true;
            // both end the session through one code path.
            _incomingContractLogic.Logout(false);
        }


        /// <summary>
        /// Send a disconnect message
        /// </summary>
        [AllowOnlyOnMainConnection]
        public void disconnect()
        {
            Log.Debug($"Disconnect");
            // Unlike logout and quit, this returns nothing to the caller, so the UI cannot tell
            // from the reply whether the disconnect took effect.
            _incomingContractLogic.Disconnect();
        }

        /// <summary>
        /// Quits the client
        /// </summary>
        [AllowOnlyOnMainConnection]
        public void quit()
        {
            Log.Info("Quit request received from UI.");
            // Logged at Info, not Debug, so a quit requested by the UI shows in normal logs when
            // the client exits.
            _incomingContractLogic.Logout(true);
        }

        #endregion
        #region Respond methods
        /// <param name="id">Respond with this id. ID was given on Event setMotd </param>
        public object respondMotd(string id)
        {
            // The respond methods are not limited to the main connection, so a prompt can be
            // answered from any connection that knows its id.
            Log.Debug($"respondMotd with id: {id}");
            // The id must be the one sent with the matching event; the contract logic pairs the
            // answer with the pending prompt by that id.
            return _incomingContractLogic.ContractResponse(
                new RespondMotdContractLogic(new RespondGenericContract() {Id = id}));
        }

        /// <summary>
        /// Response of the shortcut warnings generated by service "callbacks" event handler
        /// </summary>
        /// <param name="id">Respond with this id. ID was given on Event setShortcutMessage </param>
        public object respondUnsupportedShortcut(string id)
        {
            Log.Debug($"respondUnsupportedShortcut with id: {id}");
            return _incomingContractLogic.ContractResponse(
                new RespondUnsupportedShortcutContractLogic(new RespondGenericContract() {Id = id}));
        }

        /// <summary>
        /// <para>
        /// Activate user action. Override a message that the user is not allowed to perform the
        /// action response by the service "callbacks" event handler.
        /// </para>
        /// </summary>
        /// <param name="id">Respond with this id. ID was given on Event setContinueAnyway </param>
        public object activateUserAction(string id)
        {
            Log.Debug($"activateUserAction with id: {id}");
            // Activate and deactivate share UserActionContract and the id from setContinueAnyway;
            // only the logic class chooses override versus reset.
            return _incomingContractLogic.ContractResponse(
                new ActivateActionContractLogic(new UserActionContract() {Id = id}));
        }

        /// <summary>
        /// <para>
        /// Dectivate user action. Response to the service "callbacks" event handler if an important check fails.
        /// This function resets the state and the user have to take an action to re-generate calls.
        /// </para>
        /// </summary>
        /// <param name="id">Respond with this id. ID was given on Event setContinueAnyway </param>
        public object deactivateUserAction(string id)
        {
            Log.Debug($"deactivateUserAction with id: {id}");
            return _incomingContractLogic.ContractResponse(
                new DeactivateActionContractLogic(new UserActionContract() {Id = id}));
        }

        /// <summary>
        /// Response for event setMessage.
        /// </summary>
        /// <param name="id">Respond with this id. ID was given on Event setMessage </param>
        public object respondMessage(string id)
        {
            Log.Debug($"RespondMessage with id: {id}");
            return _incomingContractLogic.ContractResponse(
                new RespondMessageContractLogic(new RespondGenericContract() { Id = id }));
        }

        /// <summary>
        /// Response for the event setAskForReason. Use this when user wants to provide existing reason
        /// </summary>
        /// <param name="id">Respond with this id. ID was given on Event setAskForReason</param>
        /// <param name="reason"> Provides a reason string from a list of given choosable reasons</param>
        public object respondReason(string id, string reason)
        {
            Log.Debug($"RespondReason with id:{id} and reason: {reason}");
            return _incomingContractLogic.ContractResponse(
                new RespondReasonContractLogic(new RespondReasonContract() { Id = id , Reason = reason }));
        }

        /// <summary>
        /// Response for the event setRenewCredentials. Use this to provide new password
        /// </summary>
        /// <param name="id">Respond with this id. ID was given on Event setRenewCredentials</param>
        /// <param name="password">To answer the request, the UI must provide a new or existing password</param>
        public object respondRenewCredentials(string id, string password)
        {
            // The new password is left out of the log; only the prompt id is recorded.
            Log.Debug($"RespondRenewCredentials with id:{id}");
            return _incomingContractLogic.ContractResponse(
                new RespondRenewCredentialsContractLogic(new RespondCredentialsContract() { Id = id , Password = password }));
        }

        /// <summary>
        /// Response for the event setRenewCertificate.
        /// </summary>
        /// <param name="id">Respond with this id. ID was given on Event setRenewCertificate</param>
        public object respondRenewCertificate(string id)
        {
            Log.Debug($"RespondRenewCertificate with id:{id}");
            return _incomingContractLogic.ContractResponse(
                new RespondRenewCertificateContractLogic(new RespondGenericContract() { Id = id }));
        }

        /// <summary>
        /// Response for the event setRenewSaml.
        /// </summary>
        /// <param name="id">Respond with this id. ID was given on Event setRenewSaml</param>
        public object respondRenewSaml(string id)
        {
            // The log text reads RespondRenewCredentials here, so log entries for SAML renewal
            // look like credential renewal.
            Log.Debug($"RespondRenewCredentials with id:{id}");
            return _incomingContractLogic.ContractResponse(
                new RespondRenewSamlContractLogic(new RespondGenericContract() { Id = id }));
        }

        /// <summary>
        /// Response for the event setSetMfa
        /// </summary>
        /// <param name="id">Respond with this id. ID was given on Event setSetMfa</param>
        /// <param name="pin">Answer to the MFA questions</param>
        public object respondMfaCode(string id, string pin)
        {
            Log.Debug($"RespondMfaCode with id:{id}");
            return _incomingContractLogic.ContractResponse(
                new RespondMfaContractLogic(new RespondMfaContract() { Id = id , Pin = pin }));
        }

        /// <summary>
        /// <para>
        /// Response for the event setMfa with mode fido2. MFA might fail
        /// </para>
        /// </summary>
        /// <param name="id">Respond with this id. </param>
        public object respondMfaFido2(string id)
        {
            Log.Debug($"RespondMfaFido2 with id:{id}");
            return _incomingContractLogic.ContractResponse(
                new RespondMfaFido2ContractLogic(new RespondGenericContract() { Id = id }));
        }

        /// <summary>
        /// <para>
        /// This means that the user accepts the push notification
        /// login is completed with authentication through authenticator app.
        /// </para>
        /// </summary>
        /// <param name="id">Respond with this id. </param>
        public object respondMfaPush(string id)
        {
            Log.Debug($"RespondMfaPush with id:{id}");
            return _incomingContractLogic.ContractResponse(
                new RespondMfaPushContractLogic(new UserActionContract() { Id = id }));
        }

        /// <summary>
        /// Respond to request from user interface to require a password from the user.
        /// </summary>
        /// <param name="id">Respond with this id.</param>
        /// <param name="password">Your password</param>
        public object respondEnterPassword(string id, string password)
        {
            Log.Debug($"respondEnterPassword with id:{id}");
            return _incomingContractLogic.ContractResponse(
                new RespondEnterPasswordContractLogic(new RespondCredentialsContract() { Id = id , Password = password }));
        }

        /// <summary>
        /// Respond to request from user interface to require a password from the user.
        /// This response does speciallog in process with certificate. The password should be exists
        /// in the vault where it can be retrieved
        /// </summary>
        /// <param name="id">Respond with this id.</param>
        public object respondEnterPasswordCertificate(string id)
        {
            Log.Debug($"respondEnterPasswordCertificate with id:{id}");
            // Carries only the id; no password is passed, so the logic class has to find the
            // password itself.
            return _incomingContractLogic.ContractResponse(
                new RespondEnterPasswordCertificateContractLogic(new RespondGenericContract() { Id = id }));
        }

        /// <summary>
        /// <para>
        /// Respond to request from user interface to require a password from the user.
        /// If the response is "" (empty string), SAML login will start.
        /// </para>
        /// </summary>
        /// <param name="id">Respond with this id.</param>
        public object respondEnterPasswordSaml(string id)
        {
            // The log text matches respondEnterPassword, so the two calls cannot be told apart in
            // the log.
            Log.Debug($"respondEnterPassword with id:{id}");
            return _incomingContractLogic.ContractResponse(
                new RespondEnterPasswordSamlContractLogic(new RespondGenericContract() { Id = id }));
        }

        /// <summary>
        /// Response to request from user interface to approve update.
        /// </summary>
        /// <param name="id">Respond with this id.</param>
        public object respondClientUpdate(string id)
        {
            Log.Debug($"respondClientUpdate with id:{id}");
            return _incomingContractLogic.ContractResponse(
                new RespondClientUpdateContractLogic(new RespondGenericContract() { Id = id }));
        }

        #endregion

        #region Shortcut events
        /// <summary>
        /// Shortcut events arrive without the main-connection restriction, since shortcut
        /// connections are where they come from.
        /// </summary>
        public object appTriggered(string id)
        {
            Log.Debug($"appTriggered with id:{id}");
            return _incomingContractLogic.ContractResponse(
                new AppTriggeredContractLogic(new AppTriggeredContract() { Id = id }));
        }

        public object appCanceled(string id)
        {
            Log.Debug($"respondAppCanceled with id: {id}");
            // The id is logged but not passed on; AppCanceledContract is sent empty, so the logic
            // cannot tell which app was cancelled.
            return _incomingContractLogic.ContractResponse(
                new AppCanceledContractLogic(new AppCanceledContract()));
        }
        #endregion

        /// <summary>
        /// Errors from the peer are only logged; no state changes and nothing is sent back.
        /// </summary>
        public void on_error(long code, string message)
        {
            // The message is logged verbatim, so whatever text the peer sends ends up in the log.
            Log.Error($"Error received with code '{code}' and message '{message}'");
        }
    }
}
