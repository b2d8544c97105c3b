/*
 * Declares the store of secrets, each kept under its own key: host for CA certificates, storage
 * name for client certificates, cookie key for on-boarding cookies and id for profiles. A next CA
 * certificate waits beside the current one until MigrateNextCaCertificate promotes it. Wipe
 * removes everything, while RemoveCredentials removes only remembered credentials.
 */
using System.Collections.Generic;

namespace Shared.Client.App.Interfaces {
    /// <summary>
    /// Store of the user's secrets: profiles, certificates, on-boarding cookies and credentials.
    /// The Fetch methods return null when nothing is stored.
    /// </summary>
    public interface ISecureStorage {
        void Wipe();
        void RemoveCredentials();
        string FetchOnBoardingCookie(string key);
        void StoreOnBoardingCookie(string key, string cookie);
        string FetchNextCaCertificate(string host);
        void StoreNextCaCertificate(string host, string certificate);
        void MigrateNextCaCertificate(string host, string oldOnBoardingPrefix, string newOnBoardingPrefix);
        string FetchCaCertificate(string host);
        void StoreCaCertificate(string host, string certificate);
        string FetchClientCertificate(string storageName);
        void StoreClientCertificate(string storageName, string certificate);
        void RemoveClientCertificate(string storageName);
        void StoreProfile(string id, string json);
        string LoadProfile(string id);
        void RemoveProfile(string id);
        List<string> FetchProfileIds();
        string GetSpaConfig();
        void ClearSpaConfig();
    }
}
