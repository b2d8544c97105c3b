// The CA of the stand-in controller: it signs the controller's and the gateways' server
// certificates and the client's VPN certificates. It can be kept in a folder so that the
// stand-ins started one by one share it.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace StandIns
{
    public static class StandInCa
    {
        /// <summary>
        /// The CA kept as ca.pfx in the folder, made and kept there when there is none.
        /// </summary>
        public static X509Certificate2 LoadOrCreate(string folder)
        {
            var path = Path.Combine(folder, "ca.pfx");
            if (File.Exists(path))
            {
                return X509CertificateLoader.LoadPkcs12FromFile(path, null, X509KeyStorageFlags.Exportable);
            }

            var ca = Create();
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(path, ca.Export(X509ContentType.Pkcs12));
            return ca;
        }

        public static X509Certificate2 Create()
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=Stand-in Controller CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                using (var ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5)))
                {
                    return X509CertificateLoader.LoadPkcs12(ca.Export(X509ContentType.Pkcs12), null, X509KeyStorageFlags.Exportable);
                }
            }
        }

        /// <summary>
        /// A server certificate signed by the CA for 127.0.0.1 and localhost, with its private key.
        /// </summary>
        public static X509Certificate2 CreateServerCertificate(X509Certificate2 ca)
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                names.AddDnsName("localhost");
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                return Sign(request, ca, key);
            }
        }

        /// <summary>
        /// Signs the request with the CA; with a key, the certificate holds it.
        /// </summary>
        public static X509Certificate2 Sign(CertificateRequest request, X509Certificate2 ca, RSA key = null)
        {
            var serial = new byte[8];
            RandomNumberGenerator.Fill(serial);
            using (var certificate = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial))
            {
                if (key == null)
                {
                    return X509CertificateLoader.LoadCertificate(certificate.RawData);
                }
                using (var withKey = certificate.CopyWithPrivateKey(key))
                {
                    return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null);
                }
            }
        }
    }
}
