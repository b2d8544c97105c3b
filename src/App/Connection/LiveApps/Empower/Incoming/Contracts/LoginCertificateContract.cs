/*
 * Carries the thumbprint set on the waiting CertificateLoginAction.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts {
    public class LoginCertificateContract {
        public string Thumbprint { get; set; }
    }
}
