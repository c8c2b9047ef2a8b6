using System.Data;
using System.Security.Claims;
using System.Security.Cryptography;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using LizenzServer.Models;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using System.Text.Json;

namespace LizenzServer.Data
{
    /// <summary>
    /// Both helpers use RSA with PKCS#1 v1.5 padding, so encryption and decryption must use the
    /// same padding and key pair. Plaintext is limited to the key size minus 11 bytes of UTF-8; for
    /// example, a 2048-bit key allows 256 - 11 = 245 bytes, and longer input makes Encrypt throw.
    /// </summary>
    public static class LizenzEncryption
    {
        /// <summary>
        /// Decrypt a base64 string with an RSA private key
        /// </summary>
        /// <param name="base64Text">The base64 encoded string to decrypt</param>
        /// <param name="base64PrivateKey">The base64 encoded private key</param>
        /// <returns>The plaintext string</returns>
        public static string getRSADecryptedString(string base64Text, string base64PrivateKey)
        {
            // Initialize RSA object
            RSA rsa = RSA.Create();

            // Convert base64 private key in bytes
            byte[] privateKeyBytes = Convert.FromBase64String(base64PrivateKey);

            // Convert base64 encrypted string in bytes
            byte[] encryptedBytes = Convert.FromBase64String(base64Text);

            // Importa la chiave privata
            rsa.ImportPkcs8PrivateKey(privateKeyBytes, out _);

            // Decrypts data with RSA algorithm
            byte[] decryptedBytes = rsa.Decrypt(encryptedBytes, RSAEncryptionPadding.Pkcs1);

            // Convert bytes in plaintext string with UTF-8 encoding
            return System.Text.Encoding.UTF8.GetString(decryptedBytes.ToArray());
        }


        /// <summary>
        /// Encrypt a string with an RSA public key
        /// </summary>
        /// <param name="plainText">The plaintext string to encrypt</param>
        /// <param name="base64PublicKey">The base64 encoded public key</param> 
        /// <returns>The base64 encoded encrypted string</returns>
        public static string getRSAEncryptedString(string plainText, string base64PublicKey)
        {
            // Initialize RSA object
            RSA rsa = RSA.Create();

            // Convert base64 public key in bytes
            byte[] publicKeyBytes = Convert.FromBase64String(base64PublicKey);

            // Convert plaintext  in bytes
            byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            // Import the public key
            rsa.ImportSubjectPublicKeyInfo(publicKeyBytes, out _);

            // Encrypts data with RSA algorithm
            byte[] encrypted = rsa.Encrypt(plainBytes, RSAEncryptionPadding.Pkcs1);

            // Convert encrypted bytes in base64 string
            return Convert.ToBase64String(encrypted.ToArray());
        }
    }


    /// <summary>
    /// Validates signed licence tokens against the configured issuer, the customer id as audience
    /// and an RSA public key, then reads their "lic" and "exp" claims.
    /// </summary>
    public static class JWTLizenz
    {
        /// <summary>
        /// Confirm and decrypt the package license
        /// </summary>
        /// <param name="token">The JWT license token</param>
        /// <returns>Tuple with list of JWTInstallation and expire date</returns>
        public static (List<JWTInstallation>?, DateTime?) ConfirmJWTLizenz(IConfiguration _configuration, string token)
        {
            // Issuer comes only from configuration. Audience and public key take the environment
            // variable when it is non-empty, otherwise the settings value.
            string? Issuer = _configuration["Lizenz:Issuer"];
            string? kundenkennung = Environment.GetEnvironmentVariable("Kundenkennung");
            string? kundenkennungSettings = _configuration["Kundenkennung"];
            string Audience = !string.IsNullOrEmpty(kundenkennung) ? kundenkennung : kundenkennungSettings;
            string? publicKey = Environment.GetEnvironmentVariable("PublicKey");
            string? publicKeySettings = _configuration["Lizenz:PublicKey"];
            string publicKeyFromString = !string.IsNullOrEmpty(publicKey) ? publicKey : publicKeySettings;
            RSA rsa = RSA.Create();
            // The key must be base64 of a SubjectPublicKeyInfo. A malformed key throws here,
            // before any token is looked at.
            byte[] keyBytes = Convert.FromBase64String(publicKeyFromString);
            rsa.ImportSubjectPublicKeyInfo(keyBytes, out _);

            try
            {
                // Issuer, audience, lifetime and signature must all pass, otherwise ValidateToken
                // throws and no claim is read. Lifetime checking allows the library's default
                // clock skew of five minutes.
                var validationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidIssuer = Issuer,
                    ValidateAudience = true,
                    ValidAudience = Audience,
                    ValidateLifetime = true,
                    IssuerSigningKey = new RsaSecurityKey(rsa),
                    ValidateIssuerSigningKey = true
                };

                SecurityToken validated;
                JwtSecurityTokenHandler handler = new();
                ClaimsPrincipal claims = handler.ValidateToken(token, validationParameters, out validated);

                // Payloads im JWT „lic“ und „exp“ in Werte deserialisieren
                var joInstallationString = claims.FindFirstValue("lic");
                // A token without a "lic" claim still returns its expiry, paired with a null list.
                List<JWTInstallation>? joInstallations = null;
                if (joInstallationString != null)
                {
                    // The claim holds a JSON array serialized as a string.
                    joInstallations = JsonSerializer.Deserialize<List<JWTInstallation>>(joInstallationString);
                }
                // exp is in Unix seconds and has already passed lifetime validation, so it is not
                // earlier than now minus the clock skew.
                int unixDate = int.Parse(claims.FindFirstValue("exp"));

                DateTime startDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // For example, exp 86400 gives exactly one day after the epoch. The result has
                // Kind Utc.
                DateTime dtExpireDate = startDate.AddSeconds(unixDate);

                return (joInstallations, dtExpireDate);
            }
            catch (Exception)
            {
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }


        /// <summary>
        /// Confirm and decrypt the kartenterminal license
        /// </summary>
        /// <param name="token">The JWT license token</param>
        /// <returns>Tuple with list of JWTKTPaket and expire date</returns>
        public static (List<JWTKTPaket>?, DateTime?) ConfirmJWTKTLizenz(IConfiguration _configuration, string token)
        {
            // Same configuration lookup and validation as ConfirmJWTLizenz; only the element type
            // of the "lic" list differs.
            string? Issuer = _configuration["Lizenz:Issuer"];
            string? kundenkennung = Environment.GetEnvironmentVariable("Kundenkennung");
            string? kundenkennungSettings = _configuration["Kundenkennung"];
            string Audience = !string.IsNullOrEmpty(kundenkennung) ? kundenkennung : kundenkennungSettings;
            string? publicKey = Environment.GetEnvironmentVariable("PublicKey");
            string? publicKeySettings = _configuration["Lizenz:PublicKey"];
            string publicKeyFromString = !string.IsNullOrEmpty(publicKey) ? publicKey : publicKeySettings;
            RSA rsa = RSA.Create();
            byte[] keyBytes = Convert.FromBase64String(publicKeyFromString);
            rsa.ImportSubjectPublicKeyInfo(keyBytes, out _);

            try
            {
                var validationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidIssuer = Issuer,
                    ValidateAudience = true,
                    ValidAudience = Audience,
                    ValidateLifetime = true,
                    IssuerSigningKey = new RsaSecurityKey(rsa),
                    ValidateIssuerSigningKey = true
                };

                SecurityToken validated;
                JwtSecurityTokenHandler handler = new();
                ClaimsPrincipal claims = handler.ValidateToken(token, validationParameters, out validated);

                // Payloads im JWT „lic“ und „exp“ in Werte deserialisieren
                var joInstallationString = claims.FindFirstValue("lic");
                List<JWTKTPaket>? joKTPakete = null;
                if (joInstallationString != null)
                {
                    // Here the claim is read as card terminal packages rather than installations.
                    joKTPakete = JsonSerializer.Deserialize<List<JWTKTPaket>>(joInstallationString);
                }
                int unixDate = int.Parse(claims.FindFirstValue("exp"));

                DateTime startDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime dtExpireDate = startDate.AddSeconds(unixDate);

                return (joKTPakete, dtExpireDate);
            }
            catch (Exception)
            {
                throw;
            }
        }

        //Is the Kartenterminal a licensed kartenterminals
        /// <summary>
        /// Check if the terminal is licensed
        /// </summary>
        /// <param name="_context">The context for the database</param>
        /// <param name="Kt">The serial number or MAC address of the Kartenterminal</param>
        /// <returns>Flag if the terminal is licensed</returns>
        public static async Task<bool> KtIsLicensed(IConfiguration _configuration, TMSContext _context, string Kt)
        {
            // Stays false when no licence is stored, loading reports an error, or the token fails.
            bool licenced = false;

            //Check each licence
            (var lizenzDatei, var licensedTo, var licenseFileError) = await StoredLicence.GetStoredLicence(_context);
            
            if (licenseFileError == null && lizenzDatei != null)
            {
                // Exceptions are swallowed, so an invalid or expired token counts as unlicensed
                // rather than as an error.
                try
                {
                    (var ktPakete, var dtExpireDateKTPaket) = ConfirmJWTKTLizenz(_configuration, lizenzDatei.CardterminalToken);
                    // A terminal matches by exact serial number, or by MAC address ignoring case;
                    // for example, "aa:bb" matches "AA:BB".
                    if (ktPakete != null && dtExpireDateKTPaket != null)
                        licenced = ktPakete.Where(p => p.Seriennummer == Kt || p.MACAdresse.ToLower() == Kt.ToLower()).Any();
                }
                catch (Exception )
                { 
                }
            }

            return licenced;
        }


        /// <summary>
        /// Get the license parameter (min max) for the serial number of the Konnektor
        /// </summary>
        /// <param name="_context">The context for the database</param>
        /// <param name="Paketkategorie">The category of the package</param>
        /// <returns>Minimal and maximal amount</returns>
        public static async Task<(int, int)> PackageLicenseParameter(IConfiguration _configuration, TMSContext _context, string Paketkategorie)
        {
            // Both stay zero when no licence is stored, the token fails, the installation is
            // unknown or the category is absent.
            int minAnzahl = 0;
            int maxAnzahl = 0;

            //Check each licence
            (var lizenzDatei, var licensedTo, var licenseFileError) = await StoredLicence.GetStoredLicence(_context);

            if (licenseFileError == null && lizenzDatei != null)
            {
                string? installationFromEnv = Environment.GetEnvironmentVariable("Installation");
                string? installationSettings = _configuration["Installation"];
                // A non-empty installation name from the environment takes precedence over
                // settings.
                string installation = !string.IsNullOrEmpty(installationFromEnv) ? installationFromEnv : installationSettings;
                try
                {
                    (var joInstallations, var dtExpireDateInstallation) = ConfirmJWTLizenz(_configuration, lizenzDatei.PackageToken);
                    if (joInstallations != null && dtExpireDateInstallation != null)
                    {
                        // Each installation with this name yields its first package of the
                        // category, or null. Only the first such installation is then used.
                        var pakete = joInstallations.Where(p => p.Installationsname == installation).Select(p => p.Pakete.Where(k => k.PaketKategorie == Paketkategorie).FirstOrDefault());
                        JWTPaket? paket = pakete.FirstOrDefault();

                        if (paket != null)
                        {
                            minAnzahl = paket.MinAnzahl;
                            maxAnzahl = paket.MaxAnzahl;
                        }
                    }
                }
                catch (Exception )
                { 
                }
            }

            return (minAnzahl, maxAnzahl);
        }
    }
}
