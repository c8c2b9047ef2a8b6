/*
 * Sends HTML mails with optional attachments over one of three routes chosen from EmailAttributes.
 * Microsoft Graph is used when accountType is Google or Microsoft and host is graph.microsoft.com.
 * SMTP with an OAuth2 access token from Microsoft or Google is used for other hosts of those
 * account types. Plain SMTP with optional user name and password is used otherwise. Before any
 * sending, the constructor encrypts secrets marked "encrypt" into the appsettings file and
 * decrypts secrets marked "true" into memory. Failures while connecting, authenticating or sending
 * are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using MimeKit.Text;
using Microsoft.Graph;
using Azure.Identity;
using Microsoft.Identity.Client;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Services;
using Serilog;
using Newtonsoft.Json;
using BRIRENEX.Konnektor.Data;

namespace TerminalManagementsystem.Data
{
    public class AttachmentFile
    {
        /// <summary>
        /// Raw file bytes, attached as they are by both the MimeKit and the Graph route.
        /// </summary>
        public byte[]? content { get; set; }
        public string? FName{ get; set; }
    }

    public class EmailAttributes
    {
        public string? fromName { get; set; }
        public string? fromEmail { get; set; }
        public string? host { get; set; }
        public int port { get; set; }
        /// <summary>
        /// Cast directly to MailKit's SecureSocketOptions, so the number must be one of that enum's
        /// values.
        /// </summary>
        public int enableSSL { get; set; }
        public string? userName { get; set; }
        public string? password { get; set; }
        /// <summary>
        /// "encrypt" (any case) means the secrets are plain and get encrypted on construction.
        /// "true" means they are stored encrypted, and "false" means they are plain in memory.
        /// </summary>
        public string? secretIsEncrypted { get; set; }
        /// <summary>
        /// Any other value, including null, selects the plain SMTP route.
        /// </summary>
        public string? accountType { get; set; } // "Microsoft", "Google"
        public string? tenantId { get; set; }
        public string? clientId { get; set; }
        public string? serviceAccountEmail { get; set; }
        public string? clientSecret { get; set; }
        public string? privateKey { get; set; }
        /// <summary>
        /// Used as the Google refresh token for the user-account flow.
        /// </summary>
        public string? token { get; set; }
    }

    public class EmailSender
    {
        /// <summary>
        /// The AES key is the UTF-8 encoding of a constant string and is rebuilt on every access.
        /// Encryption and decryption must use the same bytes, or stored secrets can no longer be
        /// read.
        /// </summary>
        byte[] EncryptionKey => System.Text.Encoding.UTF8.GetBytes(
            StringObfuscator.Deobfuscate("<obfuscated-encryption-key>", "<obfuscation-passphrase>")
        );

        EmailAttributes _emailAttributes = new EmailAttributes();

        public EmailSender(EmailAttributes emailAttributes)
        {
            // The caller's object is kept by reference, so the encryption and decryption below
            // also change the caller's instance.
            _emailAttributes = emailAttributes;
            if (emailAttributes.secretIsEncrypted != null && emailAttributes.secretIsEncrypted.ToLower() == "encrypt")
            {
                Dictionary<string, object> dictEntries = new Dictionary<string, object>();
                if (_emailAttributes.password != null)
                {
                    // Each non-null secret is replaced by the Base64 text of its AES ciphertext
                    // and queued under its configuration key. Even an empty string is encrypted
                    // here, while decryption later skips empty values.
                    _emailAttributes.password = Convert.ToBase64String(APICMAC.EncryptStringToBytes_Aes(_emailAttributes.password, EncryptionKey));
                    dictEntries.Add("EmailSender:Password", _emailAttributes.password);
                }
                if (_emailAttributes.clientSecret != null)
                {
                    _emailAttributes.clientSecret = Convert.ToBase64String(APICMAC.EncryptStringToBytes_Aes(_emailAttributes.clientSecret, EncryptionKey));
                    dictEntries.Add("EmailSender:Oauth2:ClientSecret", _emailAttributes.clientSecret);
                }
                if (_emailAttributes.token != null)
                {
                    _emailAttributes.token = Convert.ToBase64String(APICMAC.EncryptStringToBytes_Aes(_emailAttributes.token, EncryptionKey));
                    dictEntries.Add("EmailSender:Oauth2:RefreshToken", _emailAttributes.token);
                }
                if (_emailAttributes.privateKey != null)
                {
                    _emailAttributes.privateKey = Convert.ToBase64String(APICMAC.EncryptStringToBytes_Aes(_emailAttributes.privateKey, EncryptionKey));
                    dictEntries.Add("EmailSender:Oauth2:PrivateKey", _emailAttributes.privateKey);
                }

                // The settings file is touched only when at least one secret was encrypted.
                if (dictEntries.Count > 0)
                {
                    _emailAttributes.secretIsEncrypted = "true";
                    dictEntries.Add("EmailSender:SecretIsEncrypted", "true");

                    AppSettingsUpdater appSettingsUpdater = new AppSettingsUpdater();
                    // The target is appsettings.<ASPNETCORE_ENVIRONMENT>.json, or
                    // appsettings.Production.json when the variable is unset; for example,
                    // "Development" selects appsettings.Development.json.
                    appSettingsUpdater.UpdateAppSetting(dictEntries, "appsettings." + (Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") != null ? Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") : "Production") + ".json");
                }
            }

            // Only non-secret attributes are logged; password, clientSecret, privateKey and token
            // are left out.
            Log.Information("EmailSender => EmailAttributes: " + JsonConvert.SerializeObject(new
            {
                _emailAttributes.fromName,
                _emailAttributes.fromEmail,
                _emailAttributes.host,
                _emailAttributes.port,
                _emailAttributes.enableSSL,
                _emailAttributes.userName,
                _emailAttributes.secretIsEncrypted,
                _emailAttributes.accountType,
                _emailAttributes.tenantId,
                _emailAttributes.clientId,
                _emailAttributes.serviceAccountEmail
            }, Formatting.Indented));
            // Also runs right after the encryption above, because the flag is now "true". A fresh
            // "encrypt" configuration is therefore written encrypted to the file but used in plain
            // text by this instance.
            if (_emailAttributes.secretIsEncrypted != null && _emailAttributes.secretIsEncrypted.ToLower() == "true")
            {
                if (_emailAttributes.password != null && _emailAttributes.password.Length > 0) _emailAttributes.password = APICMAC.DecryptStringFromBytes_Aes(Convert.FromBase64String(_emailAttributes.password), EncryptionKey);
                if (_emailAttributes.clientSecret != null && _emailAttributes.clientSecret.Length > 0) _emailAttributes.clientSecret = APICMAC.DecryptStringFromBytes_Aes(Convert.FromBase64String(_emailAttributes.clientSecret), EncryptionKey);
                if (_emailAttributes.token != null && _emailAttributes.token.Length > 0) _emailAttributes.token = APICMAC.DecryptStringFromBytes_Aes(Convert.FromBase64String(_emailAttributes.token), EncryptionKey);
                if (_emailAttributes.privateKey != null && _emailAttributes.privateKey.Length > 0) _emailAttributes.privateKey = APICMAC.DecryptStringFromBytes_Aes(Convert.FromBase64String(_emailAttributes.privateKey), EncryptionKey);

                // Marks the in-memory secrets as plain so the flag matches their state.
                _emailAttributes.secretIsEncrypted = "false";
            }
        }

        private async Task<string> GetOAuth2TokenFromMicrosoftAsync()
        {
            // Client-credentials flow against the tenant's authority, using clientId and
            // clientSecret; no user sign-in is involved.
            IConfidentialClientApplication app = ConfidentialClientApplicationBuilder
                .Create(_emailAttributes.clientId)
                .WithClientSecret(_emailAttributes.clientSecret)
                .WithAuthority(new Uri("https://login.microsoftonline.com/" + _emailAttributes.tenantId), true)
                .Build();

            // The .default scope requests the permissions already granted to the app for Outlook.
            string[] scopes = new[] { "https://outlook.office365.com/.default" };

            var authResult = await app.AcquireTokenForClient(scopes).ExecuteAsync();
            return authResult.AccessToken;
        }

        private async Task<string> GetOAuth2TokenFromGooglePrivateAccountAsync()
        {
            // Exchanges the stored refresh token for a fresh access token on each send.
            GoogleAuthorizationCodeFlow flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
            {
                ClientSecrets = new ClientSecrets
                {
                    ClientId = _emailAttributes.clientId,
                    ClientSecret = _emailAttributes.clientSecret
                },
                Scopes = new[] { "https://www.googleapis.com/auth/gmail.send" }
            });

            var credential = new UserCredential(flow, _emailAttributes.fromEmail, new TokenResponse
            {
                RefreshToken = _emailAttributes.token
            });

            bool gotToken = await credential.RefreshTokenAsync(System.Threading.CancellationToken.None);
            // A failed refresh throws; SendEmailAsync catches the exception and logs it.
            if (!gotToken) throw new Exception("Fehler beim Erneuern des Google OAuth2 Tokens.");

            return credential.Token.AccessToken;
        }

        private async Task<string> GetOAuth2TokenFromGoogleServiceAccountAsync()
        {
            string user = _emailAttributes.fromEmail;

            // The service account acts on behalf of fromEmail, signing with privateKey.
            var credential = new ServiceAccountCredential(new ServiceAccountCredential.Initializer(_emailAttributes.serviceAccountEmail)
            {
                Scopes = new[] { "https://www.googleapis.com/auth/gmail.send" },
                User = user
            }.FromPrivateKey(_emailAttributes.privateKey));

            bool gotToken = await credential.RequestAccessTokenAsync(System.Threading.CancellationToken.None);
            if (!gotToken) throw new Exception("Fehler beim Generieren des Google OAuth2 Tokens via Dienstkonto.");

            return credential.Token.AccessToken;
        }

        private MimeMessage getMimeMessage(string toName, string toEmail, string subject, string message, List<AttachmentFile>? attachments = null)
        {
            // Every body gets the same signature, e.g. "Hallo" becomes "Hallo<br /><br />Mit
            // freundlichen Grüßen<br />Ihr TMS-Team".
            message = message + "<br /><br />";
            message = message + "Mit freundlichen Grüßen<br />";
            message = message + "Ihr TMS-Team";

            MimeMessage email = new MimeMessage();
            email.From.Add(new MailboxAddress(_emailAttributes.fromName, _emailAttributes.fromEmail));
            email.To.Add(new MailboxAddress(toName, toEmail));
            email.Subject = subject;

            BodyBuilder builder = new BodyBuilder();
            if (attachments != null)
            {
                // Attachments are added before the body is built so they end up in the same
                // multipart message.
                foreach (AttachmentFile attachment in attachments) builder.Attachments.Add(attachment.FName, attachment.content);
            }
            builder.HtmlBody = message;
            email.Body = builder.ToMessageBody();

            return email;
        }

        /// <summary>
        /// Builds the Graph request with the same signature; toName is not passed and not used
        /// here.
        /// </summary>
        private Microsoft.Graph.Users.Item.SendMail.SendMailPostRequestBody getGraphMessage(string toEmail, string subject, string message, List<AttachmentFile>? attachments = null)
        {
            message = message + "<br /><br />";
            message = message + "Mit freundlichen Grüßen<br />";
            message = message + "Ihr TMS-Team";

            List<Microsoft.Graph.Models.Attachment> graphAttachments = new List<Microsoft.Graph.Models.Attachment>();
            if (attachments != null)
            {
                foreach (AttachmentFile attachment in attachments)
                {
                    graphAttachments.Add(new Microsoft.Graph.Models.FileAttachment
                    {
                        OdataType = "#microsoft.graph.fileAttachment",
                        Name = attachment.FName,
                        ContentBytes = attachment.content
                    });
                }
            }

            Microsoft.Graph.Users.Item.SendMail.SendMailPostRequestBody mailrequest = new Microsoft.Graph.Users.Item.SendMail.SendMailPostRequestBody()
            {
                Message = new Microsoft.Graph.Models.Message()
                {
                    Subject = subject,
                    ToRecipients = new List<Microsoft.Graph.Models.Recipient>()
                    {
                        new Microsoft.Graph.Models.Recipient()
                        {
                            EmailAddress = new Microsoft.Graph.Models.EmailAddress()
                                {
                                    Address = toEmail
                                }
                        }
                    },
                    Body = new Microsoft.Graph.Models.ItemBody()
                    {
                        ContentType = Microsoft.Graph.Models.BodyType.Html,
                        Content = message
                    },
                    Attachments = graphAttachments
                }
            };
            return mailrequest;
        }

        public async Task SendEmailAsync(string toName, string toEmail, string subject, string message, List<AttachmentFile>? attachments = null)
        {
            // Google and Microsoft accounts never fall through to the plain SMTP route: both
            // branches below return, even on error.
            if (_emailAttributes.accountType == "Google" || _emailAttributes.accountType == "Microsoft")
            {
                try
                {
                    // The exact host graph.microsoft.com switches to the Graph API. It
                    // authenticates with tenant, client id and secret, and sends as the mailbox
                    // fromEmail.
                    if (_emailAttributes.host == "graph.microsoft.com")
                    {
                        Azure.Identity.ClientSecretCredential graphCredential = new Azure.Identity.ClientSecretCredential(_emailAttributes.tenantId, _emailAttributes.clientId, _emailAttributes.clientSecret);
                        Microsoft.Graph.GraphServiceClient graphClient = new Microsoft.Graph.GraphServiceClient(graphCredential);

                        Microsoft.Graph.Users.Item.SendMail.SendMailPostRequestBody mailrequest = getGraphMessage(toEmail, subject, message, attachments);

                        await graphClient.Users[_emailAttributes.fromEmail].SendMail.PostAsync(mailrequest);

                        Log.Information("EmailSender => Mail to " + toEmail + " placed successfully via Graph with Oauth2.");
                    }
                    else
                    {
                        MimeMessage email = getMimeMessage(toName, toEmail, subject, message, attachments);

                        string accessToken = "";
                        if (_emailAttributes.accountType == "Google")
                        {
                            // A configured private key selects the service account; otherwise the
                            // refresh-token flow is used.
                            if (_emailAttributes.privateKey != null)
                            {
                                accessToken = await GetOAuth2TokenFromGoogleServiceAccountAsync();
                            }
                            else
                            {
                                accessToken = await GetOAuth2TokenFromGooglePrivateAccountAsync();
                            }
                        }
                        else if (_emailAttributes.accountType == "Microsoft")
                        {
                            accessToken = await GetOAuth2TokenFromMicrosoftAsync();
                        }

                        using var client = new SmtpClient();
                        await client.ConnectAsync(_emailAttributes.host, _emailAttributes.port, (SecureSocketOptions)_emailAttributes.enableSSL);

                        // The access token is presented through the OAuth2 SASL mechanism for
                        // fromEmail.
                        MailKit.Security.SaslMechanismOAuth2 oauth2 = new MailKit.Security.SaslMechanismOAuth2(_emailAttributes.fromEmail, accessToken);
                        await client.AuthenticateAsync(oauth2);
                        await client.SendAsync(email);
                        await client.DisconnectAsync(true);

                        Log.Information("EmailSender => Mail to " + toEmail + " placed successfully via SMTP with Oauth2.");
                    }
                    return;
                }
                catch (Exception e)
                {
                    Log.Error("EmailSender => " + e.Message);
                    return;
                }
            }

            MimeMessage basicEmail = getMimeMessage(toName, toEmail, subject, message, attachments);

            using var smtpClient = new SmtpClient();
            // Removing XOAUTH2 keeps the plain route from negotiating OAuth2 with the password.
            smtpClient.AuthenticationMechanisms.Remove("XOAUTH2");

            try
            {
                await smtpClient.ConnectAsync(_emailAttributes.host, _emailAttributes.port, (SecureSocketOptions)_emailAttributes.enableSSL);

                // Only authenticate if the server supports it and credentials exist
                if (smtpClient.Capabilities.HasFlag(SmtpCapabilities.Authentication) && !string.IsNullOrEmpty(_emailAttributes.userName) && !string.IsNullOrEmpty(_emailAttributes.password))
                    await smtpClient.AuthenticateAsync(_emailAttributes.userName, _emailAttributes.password);

                // Also reached without authentication when the server offers none or no
                // credentials are configured.
                await smtpClient.SendAsync(basicEmail);
                await smtpClient.DisconnectAsync(true);

                Log.Information("EmailSender => Mail to " + toEmail + " placed successfully via SMTP.");
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the caller gets no sign of the failure.
                Log.Error("EmailSender => " + e.Message);
            }
        }
    }
}
