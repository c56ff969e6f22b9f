/*
 * Certificate validation callback for HTTPS calls that accepts a server certificate only when .NET
 * reports no SSL policy errors for it.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace ValleLio
{
    class TrustAllCertificatePolicy
    {
        public static bool CertValidator(
              Object sender,
              X509Certificate cert,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors
              )
        {
            // Any chain, name or missing-certificate error returns false, and the connection is
            // refused.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
