/*
 * Renders the main facts of an X509 certificate as an HTML definition list for display. Html
 * builds the list in a fixed order and calls Schluesselalgorithmus to describe the public key.
 * That helper tries RSA, then ECDSA, then ECDH, and finally falls back to the key algorithm OID.
 * Subject, Issuer and extension texts are HTML-encoded before insertion.
 */
using System;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace TerminalManagementsystem.Data
{
    /// <summary>
    /// Extrahiert die Zertifikatdetails eines X509-Zertifikats als HTML-Liste.
    /// </summary>
    public static class ZertifikatDetails
    {
        /// <summary>
        /// Produces text such as 'ECC 256 Bit (name)', using the curve's dotted OID value when it
        /// has no friendly name and leaving out the bracket when there is no OID.
        /// </summary>
        private static string EccText(int keySize, Oid? curve)
        {
            if (curve == null) { return $"ECC {keySize} Bit"; }
            return $"ECC {keySize} Bit ({curve.FriendlyName ?? curve.Value})";
        }

        private static string Schluesselalgorithmus(X509Certificate2 cert)
        {
            // Returns null for non-RSA keys; the key object is disposed once its size has been
            // read.
            using (var rsa = cert.GetRSAPublicKey())
            {
                if (rsa != null) { return $"RSA {rsa.KeySize} Bit"; }
            }

            // Exporting the curve parameters can throw for keys the platform cannot read; any
            // exception here falls through to the OID fallback.
            try
            {
                using (var ecdsa = cert.GetECDsaPublicKey())
                {
                    if (ecdsa != null)
                    {
                        var keySize = ecdsa.KeySize;
                        var parameters = ecdsa.ExportParameters(false);
                        return EccText(keySize, parameters.Curve.Oid);
                    }
                }

                using (var ecdh = cert.GetECDiffieHellmanPublicKey())
                {
                    if (ecdh != null)
                    {
                        var keySize = ecdh.KeySize;
                        var parameters = ecdh.ExportParameters(false);
                        return EccText(keySize, parameters.Curve.Oid);
                    }
                }
            }
            catch (Exception)
            {
                // Fehler beim Auslesen des Schluessels: Rueckfall auf PublicKey.Oid
            }

            // Empty string when the OID has neither a friendly name nor a value.
            return cert.PublicKey.Oid.FriendlyName ?? cert.PublicKey.Oid.Value ?? string.Empty;
        }

        public static string Html(X509Certificate2 cert)
        {
            string schluesselalgo = Schluesselalgorithmus(cert);
            // Whole remaining days, rounded down, with NotAfter in local time like DateTime.Now:
            // 1.5 days past NotAfter gives -2, shown as 'abgelaufen seit 2 Tagen', and 0.5 days
            // left gives '0 Tage'.
            int restlaufzeitTage = (int)Math.Floor((cert.NotAfter - DateTime.Now).TotalDays);
            string restlaufzeitText = restlaufzeitTage < 0
                ? $"<span class=\"text-danger\">abgelaufen seit {-restlaufzeitTage} Tagen</span>"
                : $"{restlaufzeitTage} Tage";

            string zertifikatTable = "<dl class=\"row\">";
            zertifikatTable += $"<dt class=\"col-sm-4\">Antragsteller</dt><dd class=\"col-sm-8\">{HttpUtility.HtmlEncode(cert.Subject)}</dd>";
            zertifikatTable += $"<dt class=\"col-sm-4\">Herausgeber</dt><dd class=\"col-sm-8\">{HttpUtility.HtmlEncode(cert.Issuer)}</dd>";
            zertifikatTable += $"<dt class=\"col-sm-4\">Seriennummer</dt><dd class=\"col-sm-8\">{cert.SerialNumber}</dd>";
            zertifikatTable += $"<dt class=\"col-sm-4\">Gültig ab</dt><dd class=\"col-sm-8\">{cert.NotBefore:dd.MM.yyyy HH:mm:ss}</dd>";
            zertifikatTable += $"<dt class=\"col-sm-4\">Gültig bis</dt><dd class=\"col-sm-8\">{cert.NotAfter:dd.MM.yyyy HH:mm:ss}</dd>";
            zertifikatTable += $"<dt class=\"col-sm-4\">Restlaufzeit</dt><dd class=\"col-sm-8\">{restlaufzeitText}</dd>";
            zertifikatTable += $"<dt class=\"col-sm-4\">Schlüsselalgorithmus</dt><dd class=\"col-sm-8\">{schluesselalgo}</dd>";
            zertifikatTable += $"<dt class=\"col-sm-4\">Signaturalgorithmus</dt><dd class=\"col-sm-8\">{cert.SignatureAlgorithm.FriendlyName}</dd>";
            zertifikatTable += $"<dt class=\"col-sm-4\">Version</dt><dd class=\"col-sm-8\">V{cert.Version}</dd>";
            zertifikatTable += $"<dt class=\"col-sm-4\">Fingerabdruck SHA-1</dt><dd class=\"col-sm-8\">{cert.Thumbprint}</dd>";
            // SHA-256 over the certificate's DER bytes as 64 upper-case hex characters; word-break
            // lets this long string wrap.
            zertifikatTable += $"<dt class=\"col-sm-4\">Fingerabdruck SHA-256</dt><dd class=\"col-sm-8\" style=\"word-break: break-all;\">{Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(cert.RawData))}</dd>";

            // Only subject alternative name, key usage, enhanced key usage and basic constraints
            // are listed, in the order they appear in the certificate, each formatted on a single
            // line.
            foreach (var extension in cert.Extensions)
            {
                if (extension is X509SubjectAlternativeNameExtension
                    || extension is X509KeyUsageExtension
                    || extension is X509EnhancedKeyUsageExtension
                    || extension is X509BasicConstraintsExtension)
                {
                    zertifikatTable += $"<dt class=\"col-sm-4\">{HttpUtility.HtmlEncode(extension.Oid?.FriendlyName)}</dt><dd class=\"col-sm-8\">{HttpUtility.HtmlEncode(extension.Format(false))}</dd>";
                }
            }

            zertifikatTable += "</dl>";
            return zertifikatTable;
        }

    }
}
