/*
 * Runs PIN operations against a connector's card service and builds a display result for the UI.
 * Call creates a fresh client per request, sets the binding and credentials from the endpoint
 * scheme and the supplied certificates, and runs one operation inside an operation context scope.
 * VerifyPin, UnblockPin and ChangePin pass their body to Call and unwrap the reply, and PinVerify
 * maps its own input type onto VerifyPin. PinVerifySecunet resolves connector, card, service
 * endpoint and client connection from the database through the injected TMSContext, then calls
 * VerifyPin and turns the reply or any exception into a single message string.
 */
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using CardService;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using BRIRENEX.Connected_Services;
using BRIRENEX.Konnektor.Models;
using Serilog;

namespace KMMS.Connected_Services
{
    /// <summary>
    /// Werte für eine PIN-Verifikation (CardService.VerifyPin), bei Remote-PIN mit Passwort.
    /// </summary>
    public class PinVerify
    {
        public string CardHandle { get; set; }
        public string PinTyp { get; set; }
        /// <summary>
        /// Passed through unchanged as the request context by PinVerify.
        /// </summary>
        public ContextType Context { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Aufrufkontext ohne Benutzer, aus der Anzeige gelesen.
    /// </summary>
    public class ContextGet
    {
        /// <summary>
        /// Has no UserId, so the ContextType built from it leaves UserId null and the serializer
        /// omits it.
        /// </summary>
        public string MandantId { get; set; }
        public string ClientSystemId { get; set; }
        public string WorkplaceId { get; set; }
    }

    public class PinVerifyResult
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// PIN-Operationen des CardService (VerifyPin, ChangePin, UnblockPin), aufgebaut wie PINStatus.
    /// </summary>
    public class OperatePIN
    {
        /// <summary>
        /// Database context injected by the constructor; only PinVerifySecunet reads from it.
        /// </summary>
        readonly TMSContext _context;
        public OperatePIN(TMSContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Shared transport setup for all operations: timeout is in milliseconds, and the operation
        /// delegate receives the configured client and returns the unwrapped reply.
        /// </summary>
        private static async Task<T> Call<T>(string endPoint, X509Certificate2 ConnectorCertificate, X509Certificate2 ClientCertificate,
            string clientUser, string clientPassword, int timeout, Func<CardServicePortTypeClient, Task<T>> operation)
        {
            // Any occurrence of "https" in the endpoint string switches on transport security;
            // otherwise plain HTTP is used and no credentials are set.
            var https = endPoint.Contains("https");
            var myBinding = new BasicHttpBinding();
            // Bounds only the send of each request, for example 10000 gives ten seconds.
            myBinding.SendTimeout = TimeSpan.FromMilliseconds(timeout);
            HttpRequestMessageProperty myProperty = new HttpRequestMessageProperty();
            if (https)
            {
                myBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                if (ClientCertificate != null)
                {
                    // Client certificate authentication is requested only when a certificate is
                    // supplied; the certificate itself is attached to the client below.
                    myBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                }
            }
            var client = new CardServicePortTypeClient(myBinding, new EndpointAddress(endPoint));
            if (https)
            {
                if (ClientCertificate != null)
                {
                    client.ClientCredentials.ClientCertificate.Certificate = ClientCertificate;
                }
                // Header value is "Basic " plus the Base64 of "user:password" in ASCII, for
                // example user "a" and password "b" give "Basic YTpi".
                if (clientUser != null && clientPassword != null)
                {
                    myProperty.Headers[HttpRequestHeader.Authorization] = "Basic " +
                        Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(clientUser + ":" + clientPassword));
                }
                // With a connector certificate, MyX509CertificateValidator built from that
                // certificate decides whether the server's TLS certificate is accepted.
                client.ClientCredentials.ServiceCertificate.SslCertificateAuthentication = ConnectorCertificate != null
                    ? new X509ServiceCertificateAuthentication
                    {
                        CertificateValidationMode = X509CertificateValidationMode.Custom,
                        CustomCertificateValidator = new MyX509CertificateValidator(ConnectorCertificate)
                    }
                    : new X509ServiceCertificateAuthentication
                    {
                        CertificateValidationMode = X509CertificateValidationMode.None,
                        RevocationMode = X509RevocationMode.NoCheck
                    };
            }

            // The scope makes the outgoing message properties apply to the request sent on this
            // client's channel.
            OperationContext scope = new OperationContext(client.InnerChannel);
            using (new OperationContextScope(scope))
            {
                // The HTTP property goes out whenever user and password are both set; on plain
                // HTTP it carries no Authorization header, because that is added only in the https
                // branch.
                if (clientUser != null && clientPassword != null)
                {
                    scope.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = myProperty;
                }
                // Awaiting inside the using keeps the scope alive until the reply arrives.
                return await operation(client);
            }
        }

        /// <summary>
        /// Unwraps the response message so callers get the body with Status, PinResult and
        /// LeftTries.
        /// </summary>
        public async Task<VerifyPinResponse> VerifyPin(string endPoint, VerifyPin verifyPin, X509Certificate2 ConnectorCertificate = null, X509Certificate2 ClientCertificate = null,
            string clientUser = null, string clientPassword = null, int timeout = 10000)
        {
            return await Call(endPoint, ConnectorCertificate, ClientCertificate, clientUser, clientPassword, timeout,
                async c => (await c.VerifyPinAsync(verifyPin)).VerifyPinResponse);
        }

        /// <summary>
        /// Copies only CardHandle, PinTyp and Context into the request.
        /// </summary>
        public async Task<VerifyPinResponse> PinVerify(string endPoint, PinVerify pinVerify, X509Certificate2 ConnectorCertificate = null, X509Certificate2 ClientCertificate = null,
            string clientUser = null, string clientPassword = null, int timeout = 10000)
        {
            var verifyPin = new VerifyPin { CardHandle = pinVerify.CardHandle, PinTyp = pinVerify.PinTyp, Context = pinVerify.Context };
            return await VerifyPin(endPoint, verifyPin, ConnectorCertificate, ClientCertificate, clientUser, clientPassword, timeout);
        }

        /// <summary>
        /// Same flow as VerifyPin; SetNewPin is sent only if the caller set SetNewPinSpecified.
        /// </summary>
        public async Task<UnblockPinResponse> UnblockPin(string endPoint, UnblockPin unblockPin, X509Certificate2 ConnectorCertificate = null, X509Certificate2 ClientCertificate = null,
            string clientUser = null, string clientPassword = null, int timeout = 10000)
        {
            return await Call(endPoint, ConnectorCertificate, ClientCertificate, clientUser, clientPassword, timeout,
                async c => (await c.UnblockPinAsync(unblockPin)).UnblockPinResponse);
        }

        public async Task<ChangePinResponse> ChangePin(string endPoint, ChangePin changePin, X509Certificate2 ConnectorCertificate = null, X509Certificate2 ClientCertificate = null,
            string clientUser = null, string clientPassword = null, int timeout = 10000)
        {
            return await Call(endPoint, ConnectorCertificate, ClientCertificate, clientUser, clientPassword, timeout,
                async c => (await c.ChangePinAsync(changePin)).ChangePinResponse);
        }

        /// <summary>
        /// PIN-Verifikation an einem Secunet-Konnektor: Konnektor über die IP-Adresse, Karte über die
        /// ICCSN, CardService 8.1.2 aus dem gespeicherten Dienstverzeichnis; timeout in Sekunden.
        /// </summary>
        public async Task<PinVerifyResult> PinVerifySecunet(string ipAddress, int? port, string pinTyp, string passwort, string? smcbPin, bool remotePin,
            string timeout, string iccsn, bool qes, ContextGet context)
        {
            // First connector with this IP address; when none matches, the method returns at once
            // without calling the service.
            var konnektor = await _context.Konnektor.Where(k => k.IPAddress == ipAddress).FirstOrDefaultAsync();
            if (konnektor == null)
            {
                return new PinVerifyResult { Message = $"Der Konnektor {ipAddress} ist nicht bekannt." };
            }
            // The card must sit in a context belonging to this connector; its stored CardHandle
            // addresses it in the request.
            var karte = await _context.KonnektorKarte.Include(k => k.KonnektorKontext)
                .Where(k => k.ICCSN == iccsn && k.KonnektorKontext.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
            // Takes the endpoints from the stored service directory entry for CardService with
            // exactly this version string.
            var version = await _context.KonnektorServiceVersion.Include(s => s.KonnektorServiceInfo)
                .Where(s => s.KonnektorServiceInfo.KonnektorId == konnektor.KonnektorId && s.KonnektorServiceInfo.ServiceName == "CardService" && s.Version == "8.1.2")
                .FirstOrDefaultAsync();
            if (karte == null || version == null)
            {
                return new PinVerifyResult { Message = "Karte oder CardService des Konnektors nicht gefunden." };
            }

            // Stored certificates are Base64-encoded; a null field leaves the certificate null.
            X509Certificate2 konnCert = konnektor.KonnektorCert != null ? new X509Certificate2(Convert.FromBase64String(konnektor.KonnektorCert)) : null;
            // Client connection is matched by connector and ClientSystemId; with none found, there
            // is no client certificate, user or password.
            var kcc = await _context.KonnektorClientConnection.Where(k => k.KonnektorId == konnektor.KonnektorId && k.ClientSystemId == context.ClientSystemId).FirstOrDefaultAsync();
            X509Certificate2 clientCert = kcc?.ClientCert != null ? new X509Certificate2(Convert.FromBase64String(kcc.ClientCert)) : null;

            var verifyPin = new VerifyPin
            {
                CardHandle = karte.CardHandle,
                PinTyp = pinTyp,
                Context = new ContextType { MandantId = context.MandantId, ClientSystemId = context.ClientSystemId, WorkplaceId = context.WorkplaceId }
            };
            // timeout arrives as seconds text: "20" gives 20000 ms, while an empty or non-numeric
            // value falls back to 30000 ms.
            int timeoutMs = int.TryParse(timeout, out int sec) ? sec * 1000 : 30000;
            try
            {
                // Endpoint is preferred; EndpointTLS is used only when Endpoint is null.
                var response = await VerifyPin(version.Endpoint ?? version.EndpointTLS, verifyPin, konnCert, clientCert, kcc?.ClientUser, kcc?.ClientPasswort, timeoutMs);
                // An error status is reported as all trace texts joined by " | " instead of the
                // PIN result.
                if (response.Status?.Error != null)
                {
                    return new PinVerifyResult { Message = string.Join(" | ", response.Status.Error.Trace.Select(t => t.ErrorText)) };
                }
                // For example, PinResult OK with LeftTries "3" gives "OK (Versuche=3)"; without
                // LeftTries only "OK" is shown.
                return new PinVerifyResult { Message = response.PinResult + (response.LeftTries != null ? $" (Versuche={response.LeftTries})" : "") };
            }
            catch (Exception ex)
            {
                // Faults, timeouts and certificate failures all land here: they are logged with
                // the ICCSN, and the exception message is returned as the result.
                Log.Error(ex, "PinVerifySecunet {Iccsn}", iccsn);
                return new PinVerifyResult { Message = ex.Message };
            }
        }
    }
}
