/*
 * Maps each kind of secret to one top-level section of a JsonFileStore: profiles, current and next
 * CA certificates per host, client certificates per storage name and on-boarding cookies, plus a
 * single spaConfig text. Reads go through Section, whose copy lets keys that contain dots, such as
 * host names, be found by their exact name. Writes go through Set with "section.key", which splits
 * only at the first dot. Storing null removes an entry, and fetching a missing one returns null.
 * Every store or removal rewrites the whole file at once.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Shared.Client.App.Interfaces;

namespace Shared.Client.App.Platform {
    /// <summary>
    /// The user's secrets, kept in secure.json in the config folder, readable by its owner only.
    /// </summary>
    public class SecureStorage : ISecureStorage {
        private const string Profiles = "profiles";
        private const string CaCertificates = "caCertificates";
        private const string NextCaCertificates = "nextCaCertificates";
        private const string ClientCertificates = "clientCertificates";
        private const string OnBoardingCookies = "onBoardingCookies";
        private const string SpaConfig = "spaConfig";
        private readonly JsonFileStore _store;

        public SecureStorage(string configFolder) {
            _store = new JsonFileStore(Path.Combine(configFolder, "secure.json"));
        }

        public void Wipe() {
            _store.Clear();
        }

        /// <summary>
        /// Remembered credentials are kept with the identity provider of each profile.
        /// </summary>
        public void RemoveCredentials() {
            // Each profile is stored as JSON text and parsed here. Only profiles that actually
            // held credentials under identityProvider are written back, each with its own file
            // write.
            foreach (var id in FetchProfileIds()) {
                var profile = JObject.Parse(LoadProfile(id));
                // A profile whose identityProvider is missing or not an object is left as it is.
                if (profile["identityProvider"] is JObject provider && provider.Remove("credentials")) {
                    StoreProfile(id, profile.ToString(Formatting.None));
                }
            }
        }

        public string FetchOnBoardingCookie(string key) {
            return _store.Section(OnBoardingCookies).Value<string>(key);
        }

        public void StoreOnBoardingCookie(string key, string cookie) {
            _store.Set($"{OnBoardingCookies}.{key}", cookie);
        }

        public string FetchNextCaCertificate(string host) {
            return _store.Section(NextCaCertificates).Value<string>(host);
        }

        public void StoreNextCaCertificate(string host, string certificate) {
            _store.Set($"{NextCaCertificates}.{host}", certificate);
        }

        /// <summary>
        /// The next CA certificate becomes the host's CA certificate, and the on-boarding cookies
        /// stored under the old CA's prefix move to the new one.
        /// </summary>
        public void MigrateNextCaCertificate(string host, string oldOnBoardingPrefix, string newOnBoardingPrefix) {
            // Promotion comes first. If no next certificate is stored, null is stored here, which
            // removes the host's current CA certificate.
            StoreCaCertificate(host, FetchNextCaCertificate(host));
            // After promotion the pending entry is removed, so FetchNextCaCertificate returns null
            // for this host.
            _store.Set($"{NextCaCertificates}.{host}", null);
            // Iterates a copy from Section, so the stores and removals inside the loop do not
            // change the sequence being walked.
            foreach (var cookie in _store.Section(OnBoardingCookies).Properties().Where(p => p.Name.StartsWith(oldOnBoardingPrefix))) {
                // Renames by prefix. With old prefix "p1" and new prefix "p2", cookie "p1abc" is
                // stored as "p2abc" and "p1abc" is then removed.
                StoreOnBoardingCookie(newOnBoardingPrefix + cookie.Name.Substring(oldOnBoardingPrefix.Length), cookie.Value.ToString());
                _store.Set($"{OnBoardingCookies}.{cookie.Name}", null);
            }
        }

        public string FetchCaCertificate(string host) {
            return _store.Section(CaCertificates).Value<string>(host);
        }

        public void StoreCaCertificate(string host, string certificate) {
            _store.Set($"{CaCertificates}.{host}", certificate);
        }

        public string FetchClientCertificate(string storageName) {
            return _store.Section(ClientCertificates).Value<string>(storageName);
        }

        public void StoreClientCertificate(string storageName, string certificate) {
            _store.Set($"{ClientCertificates}.{storageName}", certificate);
        }

        public void RemoveClientCertificate(string storageName) {
            _store.Set($"{ClientCertificates}.{storageName}", null);
        }

        public void StoreProfile(string id, string json) {
            _store.Set($"{Profiles}.{id}", json);
        }

        public string LoadProfile(string id) {
            // Returns the profile's JSON text as stored, or null for an unknown id.
            return _store.Section(Profiles).Value<string>(id);
        }

        public void RemoveProfile(string id) {
            _store.Set($"{Profiles}.{id}", null);
        }

        public List<string> FetchProfileIds() {
            // Returns an empty list when no profile is stored.
            return _store.Section(Profiles).Properties().Select(p => p.Name).ToList();
        }

        public string GetSpaConfig() {
            // Read with a top-level key, so no section is involved.
            return _store.Get<string>(SpaConfig);
        }

        public void ClearSpaConfig() {
            _store.Set(SpaConfig, null);
        }
    }
}
