/*
 * Accepts a WCF server certificate only when its hash equals the certificate given at
 * construction; CardTerminals plugs it in as a custom SSL validator.
 */
using System.IdentityModel.Selectors;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Serialization;

namespace BRIRENEX.Connected_Services
{
    public class MyX509CertificateValidator : X509CertificateValidator
    {
        private X509Certificate2 ProofCertificate;

        public MyX509CertificateValidator(X509Certificate2 proofCertificate)
        {
            ProofCertificate = proofCertificate; 
        }

        public override void Validate(X509Certificate2 certificate)
        {
            // Any other certificate is rejected by throwing, which ends the handshake.
            if(certificate.GetCertHashString() != ProofCertificate.GetCertHashString())
            {
                throw new System.IdentityModel.Tokens.SecurityTokenValidationException();
            }
        }
    }
}
