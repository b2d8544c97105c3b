/*
 * Builds the secure-storage key for a client certificate by joining a distinguished name and the
 * controller host, and reports whether a certificate is stored under that key.
 */
using System.Security.Cryptography.X509Certificates;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;

namespace Shared.Client.Logic.Components.Controller
{
  public static class ControllerCertificate
  {
    public static string CreateCertificateStorageName(ControllerUrl controllerUrl, string distinguishedName)
    {
      // For example, distinguished name "CN=a" and host "ctrl" give the key "CN=a@ctrl".
      return distinguishedName + "@" + controllerUrl.Url.Host;
    }

    public static bool ClientCertificateExists(ControllerUrl controllerUrl, ISecureStorage secureStorage, string distinguishedName)
    {
      var certificateStorageName = CreateCertificateStorageName(controllerUrl, distinguishedName);
      return secureStorage.FetchClientCertificate(certificateStorageName) != null;
    }
  }
}
