using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace RaltaTor.Helpers
{
    /// <summary>
    /// Certificate pinning for the backend's TLS connections: a certificate is accepted only when its public
    /// key is the one kept in the string resource pinned_public_key, whatever the chain says.
    /// </summary>
    public static class CertificatePinning
    {
        public static bool PinPublicKey(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (certificate == null)
                return false;

            string pinnedKey = Android.App.Application.Context.GetString(Resource.String.pinned_public_key);
            return certificate.GetPublicKeyString() == pinnedKey;
        }
    }
}
