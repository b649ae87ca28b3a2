/*
 * Checks PipeCertificateValidator against two copies of its own assembly, one signed by
 * Signing.Copy and one not, expecting only the signed copy to pass.
 */
using VersaAIPlusCertificateValidator;
using Xunit;

namespace Tests
{
    [Collection("Machine")]
    public class CertificateTests
    {
        [Fact]
        public void SignedFileWithTrustedRootIsValidAndUnsignedIsNot()
        {
            var source = typeof(PipeCertificateValidator).Assembly.Location;
            var validator = new PipeCertificateValidator();
            Assert.True(validator.AssertDigitalSignatureIsValid(Signing.Copy(source, "signed.dll", true)));
            Assert.False(validator.AssertDigitalSignatureIsValid(Signing.Copy(source, "unsigned.dll", false)));
        }
    }
}
