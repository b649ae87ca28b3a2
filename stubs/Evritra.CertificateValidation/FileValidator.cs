// Stand-in for the signing library Evritra.CertificateValidation, which is not served anywhere.
// It does the real check with Mono's Authenticode reader: a file is trusted only when its
// Authenticode signature matches the file and chains to a trusted root certificate.
using System;
using System.IO;
using Mono.Security.Authenticode;

namespace Evritra.CertificateValidation
{
    public enum TrustStatus
    {
        Unknown = 0,
        FileNotFound,
        NotSigned,
        Untrusted,
        Trusted,
    }

    public static class FileValidator
    {
        public static TrustStatus GetTrustStatus(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return TrustStatus.FileNotFound;
            }
            try
            {
                var deformatter = new AuthenticodeDeformatter(filePath);
                if (deformatter.SigningCertificate == null)
                {
                    return TrustStatus.NotSigned;
                }
                // IsTrusted checks the chain; Reason stays non-zero when the file's hash does not
                // match its signature.
                return deformatter.IsTrusted() && deformatter.Reason == 0 ? TrustStatus.Trusted : TrustStatus.Untrusted;
            }
            catch (Exception)
            {
                return TrustStatus.Unknown;
            }
        }
    }
}
