// Stand-in for the native OpenSSL shim that the client calls through P/Invoke. The native
// library is not on this machine; this file does its work with .NET's own cryptography.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Shared.Openssl
{
    public static class OpenSslWrapper
    {
        public delegate void LogCallback(string text);

        public enum ShimLogLevel
        {
            Debug,
            Warn
        }

        private static LogCallback _logCallback;
        private static ShimLogLevel _logLevel;

        public static void set_log_callback(LogCallback callback, ShimLogLevel level)
        {
            _logCallback = callback;
            _logLevel = level;
        }

        public static string shim_rsa_keygen(int bits)
        {
            throw new NotImplementedException();
        }

        public static string shim_pkcs12_create(string signedCertificate, string privateKey)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Info types: 0 subject, 1 signature algorithm, 2/3/4 SHA-1/SHA-256/SHA-512 fingerprint
        /// as upper-case hex without separators.
        /// </summary>
        public static string shim_get_certificate_info(string certificate, int infoType)
        {
            using (var x509 = X509Certificate2.CreateFromPem(certificate))
            {
                switch (infoType)
                {
                    case 0:
                        return x509.Subject;
                    case 1:
                        return x509.SignatureAlgorithm.FriendlyName;
                    case 2:
                        return x509.GetCertHashString(HashAlgorithmName.SHA1);
                    case 3:
                        return x509.GetCertHashString(HashAlgorithmName.SHA256);
                    case 4:
                        return x509.GetCertHashString(HashAlgorithmName.SHA512);
                    default:
                        return null;
                }
            }
        }

        public static void shim_log_device(string message)
        {
            _logCallback?.Invoke(message);
        }

        public static IntPtr shim_connect(string host, string ip, int port, int timeoutSeconds, bool flag, bool dtls, string p12, string ca,
            string spaMode, string spaName, string spaKey, string clientVersion, out OpenSslError error)
        {
            throw new NotImplementedException();
        }

        public static int shim_get_protocol_version(IntPtr tunnel)
        {
            throw new NotImplementedException();
        }

        public static void shim_disconnect(IntPtr tunnel)
        {
            throw new NotImplementedException();
        }

        public static int shim_write(IntPtr tunnel, byte[] buffer, int length)
        {
            throw new NotImplementedException();
        }

        public static int shim_unpack(byte compression, byte[] input, int inputOffset, int inputLength, byte[] output, int outputLength)
        {
            throw new NotImplementedException();
        }

        public static int shim_pack(byte compression, byte[] input, int inputLength, byte[] output, int outputOffset, int outputLength)
        {
            throw new NotImplementedException();
        }
    }
}
