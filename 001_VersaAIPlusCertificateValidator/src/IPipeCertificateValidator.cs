/*
 * Declares a one-method contract that checks a file by path and returns a pass/fail result.
 */
namespace VersaAIPlusCertificateValidator
{
    public interface IPipeCertificateValidator
    {
        /// <summary>
        /// PipeCertificateValidator returns true only when the file's trust status is Trusted.
        /// </summary>
        bool AssertDigitalSignatureIsValid(string filePath);
    }
}
