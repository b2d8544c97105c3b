using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Shared.Debug;

namespace Shared.Client.App.Platform {
    /// <summary>
    /// The user's client certificates: PKCS#12 files without password (*.p12) in the folder
    /// "certificates" of the config folder. A file that cannot be read is left out with a warning.
    /// </summary>
    public class UserCertificates {
        private readonly string _folder;

        public UserCertificates(string configFolder) {
            _folder = Path.Combine(configFolder, "certificates");
        }

        public List<X509Certificate2> Load() {
            var certificates = new List<X509Certificate2>();
            foreach (var file in Directory.Exists(_folder) ? Directory.GetFiles(_folder, "*.p12") : new string[0]) {
                try {
                    certificates.Add(X509CertificateLoader.LoadPkcs12FromFile(file, null));
                }
                catch (CryptographicException e) {
                    Log.Warn($"The certificate '{file}' cannot be read: {e.Message}");
                }
            }
            return certificates;
        }
    }
}
