using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// Data signed with the private key of the user's certificate, as proof of possession.
    /// </summary>
    [DataContract]
    public class SignedData
    {
        [DataMember(Name = "certificate")]
        public string Certificate { get; private set; }

        [DataMember(Name = "data")]
        public string Data { get; private set; }

        [DataMember(Name = "signature")]
        public string Signature { get; private set; }

        /// <summary>
        /// Signs the data (RSA, SHA-256, PKCS#1) with the certificate's private key.
        /// </summary>
        public static SignedData Create(X509Certificate2 certificate, string data)
        {
            using (var key = certificate.GetRSAPrivateKey())
            {
                return new SignedData
                {
                    Certificate = certificate.ExportCertificatePem(),
                    Data = data,
                    Signature = Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                };
            }
        }
    }
}
