// Stand-in for the native OpenSSL shim that the client calls through P/Invoke. The native
// library is not on this machine; this file does its work with .NET's own cryptography.
// DTLS and single packet authorization are not done: a DTLS request connects with TLS, and the
// SPA settings are ignored. A tunnel is a TLS client stream (see Tunnel.cs).
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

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

        /// <summary>
        /// "private key PEM,public key PEM" (PKCS#8 and SubjectPublicKeyInfo).
        /// </summary>
        public static string shim_rsa_keygen(int bits)
        {
            using (var rsa = RSA.Create(bits))
            {
                return rsa.ExportPkcs8PrivateKeyPem() + "," + rsa.ExportSubjectPublicKeyInfoPem();
            }
        }

        /// <summary>
        /// PKCS#12 without password, as base64 text.
        /// </summary>
        public static string shim_pkcs12_create(string signedCertificate, string privateKey)
        {
            using (var certificate = X509Certificate2.CreateFromPem(signedCertificate, privateKey))
            {
                return Convert.ToBase64String(certificate.Export(X509ContentType.Pkcs12));
            }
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

        /// <summary>
        /// Opens a TLS tunnel to ip:port with the PKCS#12 client certificate, trusting only the CA
        /// (the host name is not checked). Returns a handle, or IntPtr.Zero with the error set.
        /// </summary>
        public static IntPtr shim_connect(string host, string ip, int port, int timeoutSeconds, bool flag, bool dtls, string p12, string ca,
            string spaMode, string spaName, string spaKey, string clientVersion, out OpenSslError error)
        {
            error = new OpenSslError { error_code = SslErrorCode.NONE };
            X509Certificate2 clientCertificate;
            try
            {
                clientCertificate = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(p12), null);
                if (!clientCertificate.HasPrivateKey)
                {
                    throw new CryptographicException("no private key");
                }
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentNullException)
            {
                shim_log_device($"client certificate: {e.Message}");
                error.error_code = SslErrorCode.ERR_CONNECT_CLIENT_CERT_ERROR;
                return IntPtr.Zero;
            }
            X509Certificate2 caCertificate;
            try
            {
                caCertificate = X509Certificate2.CreateFromPem(ca);
            }
            catch (Exception e) when (e is CryptographicException || e is ArgumentException)
            {
                shim_log_device($"CA certificate: {e.Message}");
                error.error_code = SslErrorCode.ERR_CONNECT_CA_CERT_ERROR;
                return IntPtr.Zero;
            }

            var client = new TcpClient();
            SslStream stream = null;
            bool? serverTrusted = null;
            try
            {
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)))
                {
                    client.ConnectAsync(ip, port, timeout.Token).AsTask().GetAwaiter().GetResult();
                    stream = new SslStream(client.GetStream(), false);
                    var options = new SslClientAuthenticationOptions
                    {
                        TargetHost = string.IsNullOrEmpty(host) ? ip : host,
                        ClientCertificateContext = SslStreamCertificateContext.Create(clientCertificate, null, true),
                        RemoteCertificateValidationCallback = (sender, certificate, chain, errors) =>
                        {
                            serverTrusted = certificate != null && ChainsTo(certificate, caCertificate);
                            return serverTrusted.Value;
                        }
                    };
                    stream.AuthenticateAsClientAsync(options, timeout.Token).GetAwaiter().GetResult();
                }
                // A gateway that refuses the client certificate may do so only after the client's
                // side of the handshake is done, by closing before its first packet (READY).
                var tunnel = new Tunnel(client, stream);
                if (tunnel.EndsBeforeFirstPacket(TimeSpan.FromSeconds(Math.Min(timeoutSeconds, 5))))
                {
                    shim_log_device($"connect to {ip}:{port}: closed right after the handshake, client certificate refused");
                    tunnel.Close();
                    error.error_code = SslErrorCode.ERR_CONNECT_CLIENT_CERT_ERROR;
                    return IntPtr.Zero;
                }
                return Tunnel.Register(tunnel);
            }
            catch (Exception e)
            {
                shim_log_device($"connect to {ip}:{port}: {e.Message}");
                stream?.Dispose();
                client.Dispose();
                if (serverTrusted == false)
                {
                    error.error_code = SslErrorCode.ERR_CONNECT_CA_CERT_ERROR;
                }
                else if (serverTrusted == true && e is AuthenticationException)
                {
                    error.error_code = SslErrorCode.ERR_CONNECT_CLIENT_CERT_ERROR;
                }
                else
                {
                    error.error_code = SslErrorCode.ERR_CONNECT_ERROR;
                }
                return IntPtr.Zero;
            }
        }

        private static bool ChainsTo(X509Certificate certificate, X509Certificate2 ca)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(ca);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(certificate as X509Certificate2 ?? X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()));
            }
        }

        public static int shim_get_protocol_version(IntPtr tunnel)
        {
            return 1;
        }

        /// <summary>
        /// Closes the tunnel and frees its handle.
        /// </summary>
        public static void shim_disconnect(IntPtr tunnel)
        {
            Tunnel.Release(tunnel)?.Close();
        }

        /// <summary>
        /// Writes one control packet; length, or -1 when the tunnel is closed.
        /// </summary>
        public static int shim_write(IntPtr tunnel, byte[] buffer, int length)
        {
            Tunnel open = Tunnel.Find(tunnel);
            return open == null ? -1 : open.Write(buffer, length);
        }

        /// <summary>
        /// Inflates zlib data into output[0..); the length, or -1 on bad data or when it does not fit.
        /// </summary>
        public static int shim_unpack(byte compression, byte[] input, int inputOffset, int inputLength, byte[] output, int outputLength)
        {
            try
            {
                using (var zlib = new ZLibStream(new MemoryStream(input, inputOffset, inputLength), CompressionMode.Decompress))
                {
                    int total = 0;
                    int read;
                    while (total < outputLength && (read = zlib.Read(output, total, outputLength - total)) > 0)
                    {
                        total += read;
                    }
                    return total == outputLength && zlib.ReadByte() != -1 ? -1 : total;
                }
            }
            catch (InvalidDataException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Deflates input with zlib into output at outputOffset; the length, or 0 when it does not fit.
        /// </summary>
        public static int shim_pack(byte compression, byte[] input, int inputLength, byte[] output, int outputOffset, int outputLength)
        {
            using (var packed = new MemoryStream())
            {
                using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
                {
                    zlib.Write(input, 0, inputLength);
                }
                if (packed.Length > outputLength || outputOffset + packed.Length > output.Length)
                {
                    return 0;
                }
                Array.Copy(packed.GetBuffer(), 0, output, outputOffset, (int)packed.Length);
                return (int)packed.Length;
            }
        }
    }
}
