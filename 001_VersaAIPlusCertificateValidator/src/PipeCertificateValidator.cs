using Evritra.CertificateValidation;

namespace VersaAIPlusCertificateValidator
{
    public class PipeCertificateValidator : IPipeCertificateValidator
    {
        public PipeCertificateValidator()
        {
        }

        public bool AssertDigitalSignatureIsValid(string filePath)
        {
            // Only TrustStatus.Trusted yields true; every other trust status returned for the file
            // yields false.
            return FileValidator.GetTrustStatus(filePath) == TrustStatus.Trusted;
        }
    }
}
