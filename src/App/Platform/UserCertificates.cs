using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Shared.Client.App.Platform {
    /// <summary>
    /// The user's client certificates: PKCS#12 files without password (*.p12) in the folder
    /// "certificates" of the config folder.
    /// </summary>
    public class UserCertificates {
        private readonly string _folder;

        public UserCertificates(string configFolder) {
            _folder = Path.Combine(configFolder, "certificates");
        }

        public List<X509Certificate2> Load() {
            return Directory.Exists(_folder)
                ? Directory.GetFiles(_folder, "*.p12").Select(file => X509CertificateLoader.LoadPkcs12FromFile(file, null)).ToList()
                : new List<X509Certificate2>();
        }
    }
}
