// Stand-in for a FIDO2 security key, a device that is not on this machine: it answers a
// challenge with a value derived from it, as the stand-in controller expects. It proves nothing.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Shared.Fido2
{
    public static class Fido2Authenticator
    {
        public static string GetAssertion(string challenge)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("stand-in-authenticator:" + challenge)));
        }
    }
}
