/*
 * Manages the stored connection profiles and the selected one, along with the user approval flag
 * and the display name. Setup writes each profile as JSON to secure storage under its derived id.
 * It keeps approval, display name, the current profile id and the older single-controller settings
 * in the settings manager. SetupLogic wraps Setup for callers: approval, profile creation,
 * switching and removal are queued as unstarted tasks, and each call to Process runs one of them
 * on the caller's thread, with events raised before and after. Preload must run before ProfileIds
 * is read, and RetrieveSetup does this first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Logic.Provider.Contracts;
using Shared.Client.Spa;
using Shared.Client.Tokens;
using Shared.Client.Url;
using Shared.Debug;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Profile
{
    public class Setup
    {
        private readonly ISettingsManager _settingsManager;
        private readonly ISecureStorage _secureStorage;

        private string _displayName;

        /// <summary>
        /// True only when the user has approved and a profile is selected. SetupLogic.Process
        /// reports readiness from this value.
        /// </summary>
        public bool Created => UserApproval && SelectedProfile != null;

        public bool UserApproval { get; private set; }

        public string DisplayName
        {
            // Gives an empty string instead of null when no name has been set or loaded.
            get => _displayName ?? "";
            private set => _displayName = value;
        }

        public Profile SelectedProfile { get; private set; }

        public List<string> ProfileIds { get; private set; }

        public Setup(ISettingsManager settingsManager, ISecureStorage secureStorage)
        {
            _settingsManager = settingsManager;
            _secureStorage = secureStorage;
        }

        public void ClearProfile()
        {
            SelectedProfile = null;
        }

        public void AcceptUserApproval()
        {
            UserApproval = true;
            // Persisted so that Preload restores the approval on a later start.
            _settingsManager.HasUserApproval = true;
        }

        public void UpdateDisplayName(string displayName)
        {
            DisplayName = displayName;
            _settingsManager.DisplayName = displayName;
        }

        public void UpdateIdentityProvider(IdentityProvider provider)
        {
            // Requires a selected profile. The profile is stored under the id computed after the
            // change, and a provider with a different name yields a different id.
            SelectedProfile.UpdateIdentityProvider(provider);
            _secureStorage.StoreProfile(SelectedProfile.ExtractedId, SelectedProfile.ToJsonString());
        }

        public void Preload()
        {
            // Loads approval and display name from settings and the stored profile ids from secure
            // storage.
            UserApproval = _settingsManager.HasUserApproval;
            DisplayName = _settingsManager.DisplayName;
            ProfileIds = _secureStorage.FetchProfileIds();
        }

        /// <summary>
        /// Converts the older settings into one stored profile and then clears them. The older
        /// settings are a controller URL, a serialized provider and an optional base64 SPA config.
        /// Returns false when the URL or the provider is absent. It also returns false when
        /// ArgumentNullException or FormatException is thrown, which is logged.
        /// </summary>
        public bool TryMigrate()
        {
            try
            {
                Uri controllerUrl = _settingsManager.ControllerUrl;
                string spaConfig = _secureStorage.GetSpaConfig();
                // The stored SPA config is base64 of UTF-8 JSON. A bad base64 string throws
                // FormatException and ends the migration.
                string spaConfigString = spaConfig == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(spaConfig));
                byte[] serializedIdentityProvider = _settingsManager.SelectedProvider;
                if (controllerUrl != null && serializedIdentityProvider != null)
                {
                    // Without a stored config, the built-in SPA is used.
                    SpaConfig spa = spaConfigString != null ? Serializer.ToObject<SpaConfig>(spaConfigString) : SpaConfig.BuiltIn();
                    IdentityProvider identityProvider = IdentityProvider.ParseIdentityProvider(serializedIdentityProvider);
                    // Normalizes the URL. When the URL was a full profile link, that link is
                    // handed back separately, and its embedded config may fill gaps below.
                    controllerUrl = UrlFormatter.NormalizedControllerUrl(controllerUrl.ToString(), out var fullProfileLink);

                    if (!string.IsNullOrEmpty(fullProfileLink))
                    {
                        Log.Info("Controller URL is a full profile link.");
                        
                        var config = UrlFormatter.ParseUrlConfig(fullProfileLink);

                        // Values from the link only fill in what the older settings lacked: the
                        // SPA when no config was stored, and the provider when parsing produced
                        // none.
                        if (string.IsNullOrEmpty(spaConfigString) && config.Spa != null)
                        {
                            Log.Debug("Overriding SPA: " + config.Spa.Name);
                            spa = config.Spa;
                        }
                        
                        if (identityProvider == null && !string.IsNullOrEmpty(config.IdentityProviderName))
                        {
                            string idProvider = config.IdentityProviderName;

                            // If settings name a preferred authentication certificate, a
                            // certificate provider is built. Otherwise a credential provider with
                            // empty credentials is built. Both take the link's provider name.
                            if (!string.IsNullOrEmpty(_settingsManager.PreferredAuthenticationCertificateName))
                            {
                                identityProvider = new CertificateProvider(idProvider, idProvider);
                            }
                            else
                            {
                                identityProvider = new CredentialProvider(idProvider, idProvider, true, new Credentials());
                            }
                        }
                    }

                    ControllerUrl url = new ControllerUrl(controllerUrl, spa);
                    // Host "gw" and provider "local" give "gw-local". A null provider leaves the
                    // text after the hyphen empty.
                    string defaultProfileName = string.Format("{0}-{1}", controllerUrl.Host, identityProvider?.Name);
                    SelectedProfile = new Profile(defaultProfileName, url, identityProvider);
                    // The profile is stored first, and then the older values are cleared, so a
                    // later call finds no URL or provider and does not migrate again.
                    _secureStorage.StoreProfile(SelectedProfile.ExtractedId, SelectedProfile.ToJsonString());
                    _secureStorage.ClearSpaConfig();
                    _settingsManager.ControllerUrl = null;
                    _settingsManager.SelectedProvider = null;
                    ProfileIds = _secureStorage.FetchProfileIds();
                    return true;
                }
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is FormatException)
            {
                // Exception types other than these two propagate to the caller.
                Log.Error($"Restore invalid profile. {ex.Message}.");
            }
            
            return false;
        }

        private Profile FetchProfile(string id)
        {
            return Profile.CreateFromJson(_secureStorage.LoadProfile(id));
        }
        
        public void SetProfile(string id)
        {
            // When the stored profile cannot be read, the error is logged and SelectedProfile
            // keeps its previous value.
            try
            {
                SelectedProfile = FetchProfile(id);
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is FormatException || ex is UrlException)
            {
                Log.Error($"Restore invalid profile. {ex.Message}.");
            }
        }

        public void RemoveProfile(string id)
        {
            // Only affects storage. SetupLogic.RemoveProfile clears the selection and reloads the
            // state afterwards.
            _secureStorage.RemoveProfile(id);
        }
        
        /// <summary>
        /// A stored profile that cannot be read is logged and left out.
        /// </summary>
        public IList<Profile> FetchAllProfiles()
        {
            return _secureStorage.FetchProfileIds().Select(id => _secureStorage.LoadProfile(id)).Select(ReadProfile).Where(profile => profile != null).ToList();
        }

        private static Profile ReadProfile(string json)
        {
            try
            {
                return Profile.CreateFromJson(json);
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is FormatException || ex is UrlException)
            {
                Log.Error($"Restore invalid profile. {ex.Message}.");
                return null;
            }
        }

        /// <summary>
        /// Renames the profile if its name clashes, stores it, selects it, and records its id as
        /// the current one. If a step throws one of the listed exceptions, the error is logged and
        /// the remaining steps are skipped.
        /// </summary>
        private void SafeStoreProfile(Profile newProfile)
        {
            try
            {
                IList<Profile> existingProfiles = FetchAllProfiles();
                RenameIfExists(newProfile, existingProfiles);
                string id = newProfile.ExtractedId;
                _secureStorage.StoreProfile(id, newProfile.ToJsonString());
                SelectedProfile = newProfile;
                _settingsManager.Profile = id;
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is FormatException || ex is UrlException)
            {
                Log.Error($"Restore invalid profile. {ex.Message}.");
            }
        }
        
        /// <summary>
        /// Appends or raises a numeric suffix while another profile with a different id has the
        /// same name, with at most nine renames for tryNumber 0 to 8. With "gw" and "gw-1" already
        /// taken, try 0 gives "gw-1", and try 1 replaces "-1" with "-2" to give "gw-2".
        /// </summary>
        private void RenameIfExists(Profile newProfile, IList<Profile> existingProfiles, int tryNumber = 0)
        {
            // A profile with the same id is the entry this store overwrites, so it does not count
            // as a clash.
            if (existingProfiles.Any(existingProfile => (existingProfile.Name == newProfile.Name && existingProfile.ExtractedId != newProfile.ExtractedId)) && tryNumber <= 8)
            {
                if (Regex.IsMatch(newProfile.Name, ".*-[0-9]$"))
                {
                    newProfile.Name = Regex.Replace(newProfile.Name, String.Format("-{0}$", tryNumber), String.Format("-{0}", tryNumber + 1));
                }
                else
                {
                    newProfile.Name = String.Format("{0}-1", newProfile.Name);
                }
                
                RenameIfExists(newProfile, existingProfiles, tryNumber + 1);
            }
        }
        
        public void StoreProfile(string name, ControllerUrl controllerUrl, IdentityProvider identityProvider, string newCertificate)
        {                        
            // Providers that support remember-me take the default from settings before the profile
            // is saved.
            if (identityProvider is IRememberMe rememberMe)
            {
                rememberMe.RememberMe = _settingsManager.DefaultRememberMe;
            }

            Profile newProfile = new Profile(name, controllerUrl, identityProvider);
            
            SafeStoreProfile(newProfile);
            
            if (newCertificate != null)
            {
                _secureStorage.StoreCaCertificate(controllerUrl.Url.Host, newCertificate);
            }

            // Stored credentials are removed except when running as a service.
            if (!_settingsManager.IsService)
            {
                _secureStorage.RemoveCredentials();
            }

            // Refreshes the id list so that it includes the profile just stored.
            ProfileIds = _secureStorage.FetchProfileIds();
        }

        /// <summary>
        /// Returns the first readable stored profile whose URL equals controllerUrl and whose
        /// provider name matches exactly, or null.
        /// </summary>
        public Profile FindProfile(Uri controllerUrl, string identityProviderName)
        {
            foreach (Profile profile in FetchAllProfiles())
            {
                if (profile.ControllerUrl.Url.Equals(controllerUrl) && profile.IdentityProvider.Name == identityProviderName)
                {
                    return profile;
                }
            }

            return null;
        }

        public void ClearRememberMe()
        {
            // Requires a selected profile. The change is persisted only for remember-me providers.
            IdentityProvider identityProvider = SelectedProfile.IdentityProvider;
            
            if (identityProvider is IRememberMe rememberMe)
            {
                rememberMe.RememberMe = false;
                UpdateIdentityProvider(identityProvider);
            }
        }
    }

    public class SetupLogic
    {
        public delegate void SetupWillBeUpdated();
        public delegate void SetupUpdated();

        /// <summary>
        /// Holds pending changes as unstarted tasks. Callers receive an awaiter that completes only
        /// after Process has dequeued and run the task.
        /// </summary>
        private readonly Queue<System.Threading.Tasks.Task> _taskProcessingQueue = new Queue<System.Threading.Tasks.Task>();
        private readonly Setup _currentSetup;
        private readonly ISettingsManager _settingsManager;
        private readonly Components.Controller.Interfaces.IControllerLoginApi _controllerLoginApi;
        /// <summary>
        /// Paces RetrieveSetup retries in service mode. It starts inactive and is reset after a
        /// profile is created.
        /// </summary>
        private readonly Timeout _headlessRetryTimeout;
        
        public event SetupWillBeUpdated OnSetupWillBeUpdated;
        public event SetupUpdated OnSetupUpdated;
        
        public SetupLogic(ISettingsManager settingsManager, ISecureStorage secureStorage, Components.Controller.Interfaces.IControllerLoginApi controllerLoginApi)
        {
            _settingsManager = settingsManager;
            _currentSetup = new Setup(settingsManager, secureStorage);
            _controllerLoginApi = controllerLoginApi;
            _headlessRetryTimeout = new TimeoutIncreasing((TimePassed)1d, (TimePassed)30d, Timeout.Behavior.Inactive);
        }

        /// <summary>
        /// With no stored profiles, it tries migration and then a stored URL that carries config.
        /// Otherwise it selects the saved current id, falling back to the first stored id, and
        /// persists that choice when the saved id is no longer present.
        /// </summary>
        public Setup RetrieveSetup(Action<Exception> createProfileErrorHandler = null)
        {
            _currentSetup.Preload();
            
            List<string> profileIds = _currentSetup.ProfileIds;
            string profileId = _settingsManager.Profile;

            if (profileIds.Count == 0)
            {
                InitializeSetup(createProfileErrorHandler);
            }
            else
            {
                if (!profileIds.Contains(profileId))
                {
                    string newDefaultProfileId = profileIds.First();
                    _settingsManager.Profile = newDefaultProfileId;
                    profileId = newDefaultProfileId;
                }

                _currentSetup.SetProfile(profileId);
            }

            // Only the will-be-updated event is raised here. OnSetupUpdated is not.
            OnSetupWillBeUpdated?.Invoke();
            
            return _currentSetup;
        }

        private void InitializeSetup(Action<Exception> createProfileErrorHandler)
        {
            Log.Info("No profiles found. Attempting to migrate from older settings.");
            // A successful migration leaves a selected profile, so setup ends here.
            if (_currentSetup.TryMigrate())
            {
                Log.Info("Nothing to migrate.");
                return;
            }
            
            Log.Info("Retrieving stored setup.");
            Uri uri = _settingsManager.ControllerUrl;
            // Only a stored URL that carries config becomes a profile. CreateProfile merely queues
            // the work, so the profile exists after a later Process call.
            if (string.IsNullOrEmpty(UrlFormatter.GetUrlConfig(uri)))
            {
                Log.Info("No setup is stored.");
                return;
            }

            Log.Info("Found stored Controller URL includes config.");
            CreateProfile(uri.ToString(), createProfileErrorHandler);
        }

        /// <summary>
        /// Approval is recorded only when Process runs this task.
        /// </summary>
        public System.Runtime.CompilerServices.TaskAwaiter AcceptUserApproval()
        {
            var task = new Task(() =>
            {
                _currentSetup.AcceptUserApproval();
            });
            _taskProcessingQueue.Enqueue(task);
            return task.GetAwaiter();
        }

        public void SetDisplayName(string displayName)
        {
            // An invalid name throws and nothing is saved. A valid name is saved in its cleaned
            // form, and OnSetupUpdated is raised at once without queuing.
            if (DisplayNameValidation.Validate(displayName, out var parsedName, out var errorMessage))
            {
                _currentSetup.UpdateDisplayName(parsedName);
                OnSetupUpdated?.Invoke();
            }
            else
            {
                throw new ErrorMessageException(errorMessage.Message);
            }
        }
        
        /// <summary>
        /// Find a profile that matches a Controller Url.
        /// Will return null if no match is found.
        /// </summary>
        public Profile FindProfile(Uri controllerUrl, string identityProviderName)
        {
            return _currentSetup.FindProfile(controllerUrl, identityProviderName);
        }

        /// <summary>
        /// OnSetupWillBeUpdated fires now. The queued task validates the URL, lets the login API
        /// set up the controller and return the provider and CA certificate, then stores the
        /// profile. Errors reach errorHandler first. A URL error is rethrown as
        /// ErrorMessageException with its user-facing text.
        /// </summary>
        public System.Runtime.CompilerServices.TaskAwaiter CreateProfile(string url, Action<Exception> errorHandler = null)
        {
            OnSetupWillBeUpdated?.Invoke();
            
            var task = new Task(() =>
            {
                Log.Info("New Controller URL received.");
                
                try
                {
                    Uri controllerUrl = UrlFormatter.ValidateControllerUrl(url, out var urlConfig);
                    ControllerUrl controller = new ControllerUrl(controllerUrl, urlConfig.Spa);
                    
                    _controllerLoginApi.InitializeController(controller, urlConfig.CaFingerprint, urlConfig.IdentityProviderName, out var identityProvider, out var caCertificate);
                    
                    // An explicit profile name from the URL config wins. Otherwise host and
                    // provider form the name, such as "gw-local".
                    string profileName = urlConfig.ProfileName ?? string.Format("{0}-{1}", controllerUrl.Host, identityProvider.Name);
                    
                    _currentSetup.StoreProfile(profileName, controller, identityProvider, caCertificate);
                    // A successful creation restarts the service-mode retry pacing.
                    _headlessRetryTimeout.Reset();
                }
                catch (UrlException ex)
                {
                    errorHandler?.Invoke(ex);
                    Log.Info(ex.Message);
                    throw new ErrorMessageException(ex.UserFriendlyError);
                }
                catch (ErrorMessageException ex)
                {
                    errorHandler?.Invoke(ex);
                    throw;
                }
            });
            _taskProcessingQueue.Enqueue(task);
            return task.GetAwaiter();
        }

        public System.Runtime.CompilerServices.TaskAwaiter SetProfile(string profileId, ILoginAction loginAction)
        {
            Log.Info("Changing profile.");
            OnSetupWillBeUpdated?.Invoke();

            var task = new Task(() =>
            {
                // Login state is cleaned up before the new profile is loaded.
                _controllerLoginApi.CleanUp();
                _currentSetup.SetProfile(profileId);
                _settingsManager.Profile = profileId;
                Log.Info("Profile changed to " + _currentSetup.SelectedProfile.Name);
            });
            _taskProcessingQueue.Enqueue(task);
            
            // Submitted at once, while the profile switch itself waits in the queue until Process
            // runs it.
            loginAction.SubmitWithLinks(true);
            
            return task.GetAwaiter();
        }
        
        public System.Runtime.CompilerServices.TaskAwaiter RemoveProfile(string profileId, ILoginAction loginAction)
        {
            OnSetupWillBeUpdated?.Invoke();
            
            var task = new Task(() =>
            {
                _controllerLoginApi.CleanUp();
                _currentSetup.RemoveProfile(profileId);
                _currentSetup.ClearProfile();
                // Reselects from the remaining profiles, or runs initial setup when none are left.
                RetrieveSetup();
            });
            _taskProcessingQueue.Enqueue(task);
            
            loginAction.SubmitWithLinks(true);
            
            return task.GetAwaiter();
        }

        /// <summary>
        /// Runs at most one queued task per call and then raises OnSetupUpdated. With an empty
        /// queue in service mode, it retries RetrieveSetup each time the timeout elapses. Returns
        /// true only when the queue is empty and setup is created.
        /// </summary>
        public bool Process(Time currentTime)
        {
            if (_taskProcessingQueue.Count > 0)
            {
                _taskProcessingQueue.Dequeue().RunSynchronously();
                OnSetupUpdated?.Invoke();
            }
            else if (_settingsManager.IsService)
            {
                if (!_headlessRetryTimeout.HasTimedOut(currentTime))
                {
                    return false;
                }

                // The timeout is re-armed before the retry, so the next retry waits again.
                _headlessRetryTimeout.ActivateTimeout(currentTime, Timeout.Behavior.Normal);
                RetrieveSetup();
            }

            return _taskProcessingQueue.Count == 0 && _currentSetup.Created;
        }
    }
}
