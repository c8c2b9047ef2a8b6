/*
 * Fetches a connector's resource information from its event service and stores the VPN states and
 * active operating errors. GetResourceInfo configures the SOAP client in the same way as the PIN
 * status call. It awaits GetResourceInformationAsync and closes or aborts the client in a finally
 * block. UpdateConnectorResources writes the TI and SIS online flags and timestamps onto the
 * Konnektor entity. It then adds a KonnektorBetriebsstatus row for each active error state that is
 * not yet stored. A null response marks both connections offline instead.
 */
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Threading.Tasks;
using EventService;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Connected_Services;
using BRIRENEX.Konnektor.Models;
using X509CertificateValidator = System.IdentityModel.Selectors.X509CertificateValidator;
using X509RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode;

namespace KMMS.Connected_Services
{
    public class ResourceInformation
    {
        readonly TMSContext _context;
        public ResourceInformation(TMSContext context){
            _context = context;
        }
        /// <summary>
        /// Joins Major, Minor and Revision with dots; 4, 9 and 3 give "4.9.3".
        /// </summary>
        private string GetVersionStr(EventService.VersionInfoType version) {
            var str = version.Major + "." + version.Minor + "." + version.Revision;
            return str;
        }
        /// <summary>
        /// Returns the inner GetResourceInformationResponse; timeout is in milliseconds and applies
        /// only to SendTimeout.
        /// </summary>
        public async Task<EventService.GetResourceInformationResponse> GetResourceInfo(string endPoint, EventService.GetResourceInformation resourceInformation,
        System.Security.Cryptography.X509Certificates.X509Certificate2 ConnectorCertificate = null,
        System.Security.Cryptography.X509Certificates.X509Certificate2 ClientCertificate = null,
        string clientUser = null, string clientPassword = null,
        int timeout = 10000){
            // Any occurrence of "https" in the address turns on transport security and the
            // credential setup below.
            var https = endPoint.Contains("https");
            var myBinding = new BasicHttpBinding();
            myBinding.SendTimeout = TimeSpan.FromMilliseconds(timeout);
            HttpRequestMessageProperty myProperty = new HttpRequestMessageProperty();
            if (https)
            {
                myBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                if (ClientCertificate != null)
                {
                    // Must be set on the binding before the client is constructed from it.
                    myBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                }
            }
            EndpointAddress Connectorendpoint = new EndpointAddress(endPoint);
            EventService.EventServicePortTypeClient client =
                new EventService.EventServicePortTypeClient(myBinding, Connectorendpoint);

            if (https)
            {
                if (ClientCertificate != null)
                {
                    client.ClientCredentials.ClientCertificate.Certificate = ClientCertificate;
                }

                if (clientUser != null && clientPassword != null)
                {
                    // Sent only when both user and password are non-null; the pair is joined as
                    // "user:password", ASCII-encoded and base64-encoded.
                    myProperty.Headers[HttpRequestHeader.Authorization] = "Basic " +
                        Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(
                            clientUser + ":" + clientPassword));
                }

                if (ConnectorCertificate != null)
                {
                    // The server certificate is checked by MyX509CertificateValidator, which is
                    // built with the expected connector certificate.
                    X509CertificateValidator myCertificateValidator = new MyX509CertificateValidator(ConnectorCertificate);

                    client.ClientCredentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication()
                    {
                        CertificateValidationMode = X509CertificateValidationMode.Custom,
                        CustomCertificateValidator = myCertificateValidator
                    };
                }
                else
                {
                    client.ClientCredentials.ServiceCertificate.SslCertificateAuthentication =
                        new X509ServiceCertificateAuthentication()
                        {
                            CertificateValidationMode = X509CertificateValidationMode.None,
                            RevocationMode = X509RevocationMode.NoCheck
                        };
                }
            }

            try
            {
                // Properties set on this context reach the request only while the scope is active,
                // so the header is attached inside the using block before the await.
                OperationContext scope = new OperationContext(client.InnerChannel);
                using (new OperationContextScope(scope))
                {
                    if (clientUser != null && clientPassword != null)
                    {
                        scope.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = myProperty;
                    }

                    EventService.GetResourceInformationResponse1 resourceInformationResult = await client.GetResourceInformationAsync(resourceInformation);

                    return resourceInformationResult.GetResourceInformationResponse;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after both return and throw. A faulted channel cannot be closed gracefully,
                // so it is aborted. Close itself can throw, for example on a timeout, and Abort
                // then still releases the channel.
                if (client.State == CommunicationState.Faulted)
                {
                    client.Abort();
                }
                else
                {
                    try
                    {
                        ((ICommunicationObject)client).Close();
                    }
                    catch (Exception)
                    {
                        client.Abort();
                    }
                }
            }
        }
        /// <summary>
        /// Returns "OK" only after a non-null response has been fully stored; the null-response
        /// branch and any exception leave "NOK". deleteAll clears all stored error rows and re-adds
        /// every active one.
        /// </summary>
        public async Task<string> UpdateConnectorResources(EventService.GetResourceInformationResponse resourceInformation, BRIRENEX.Konnektor.Models.Konnektor konnektor, bool deleteAll = false) {
            string result = "NOK";
            try
            {
                if (resourceInformation != null)
                {
                    // Each VPN element is optional, and a missing one leaves the stored flag and
                    // timestamp unchanged; only Online maps to true, and any other status maps to
                    // false.
                    if (resourceInformation.Connector.VPNTIStatus != null)
                    {
                        konnektor.TIStatus = resourceInformation.Connector.VPNTIStatus.ConnectionStatus == EventService.ConnectorVPNTIStatusConnectionStatus.Online ? true : false;
                        konnektor.TITimestamp = resourceInformation.Connector.VPNTIStatus.Timestamp;
                    }

                    if (resourceInformation.Connector.VPNSISStatus != null)
                    {
                        konnektor.SISStatus = resourceInformation.Connector.VPNSISStatus.ConnectionStatus == EventService.ConnectorVPNSISStatusConnectionStatus.Online ? true : false;
                        konnektor.SISTimestamp = resourceInformation.Connector.VPNSISStatus.Timestamp;
                    }
                    // Saved before the error states are handled, so the VPN status persists even
                    // if a later step throws.
                    _context.Konnektor.Update(konnektor);
                    await _context.SaveChangesAsync();

                    // Loaded once, before any deletion or insert, and used as the set of rows
                    // already stored.
                    var connOpStateList = await _context.KonnektorBetriebsstatus.Where(b => b.KonnektorId == konnektor.KonnektorId).ToListAsync();
                    
                    if (deleteAll) {
                        _context.KonnektorBetriebsstatus.RemoveRange(connOpStateList);
                        await _context.SaveChangesAsync();
                    }
                    

                    // Rows are only ever added here; rows for conditions whose value has become
                    // false remain unless deleteAll removed them.
                    foreach (var estate in resourceInformation.Connector.OperatingState.ErrorState)
                    {
                        if (estate.Value) {
                            // The duplicate key is condition, type string and exact ValidFrom: a
                            // stored row (X, T, 10:00) blocks an incoming (X, T, 10:00), but (X,
                            // T, 10:05) adds a row. The list still holds the rows deleteAll
                            // removed, so deleteAll must bypass this check.
                            if (deleteAll || !connOpStateList.Where(o => o.ErrorCondition == estate.ErrorCondition).Where(o => o.ErrorType == estate.Type.ToString()).Where(o => DateTime.Compare(o.ValidFrom, estate.ValidFrom) == 0).Any()) {
                                KonnektorBetriebsstatus betriebsstatus = new KonnektorBetriebsstatus() {
                                    KonnektorId = konnektor.KonnektorId,
                                    ErrorCondition = estate.ErrorCondition,
                                    Severity = estate.Severity.ToString(),
                                    ErrorType = estate.Type.ToString(),
                                    ValidFrom = estate.ValidFrom,
                                    Beschreibung = BetriebszustandDictionary.GetBetriebszustandBeschreibung(estate.ErrorCondition)
                                };
                                _context.KonnektorBetriebsstatus.Add(betriebsstatus);
                            }
                        }
                    }
                    // One save covers all added rows; "OK" is set only after it succeeds.
                    await _context.SaveChangesAsync();
                    result = "OK";
                }
                else {
                    // A null response counts as unreachable. The timestamps move to now only when
                    // a flag flips from true, so a connector already offline keeps its earlier
                    // timestamp.
                    if (konnektor.TIStatus) { konnektor.TIStatus = false; konnektor.TITimestamp = DateTime.Now; }
                    if (konnektor.SISStatus) { konnektor.SISStatus = false; konnektor.SISTimestamp = DateTime.Now; }
                    _context.Konnektor.Update(konnektor);
                    await _context.SaveChangesAsync();
                }
            }
            catch (Exception){
            }
            return result;
        }
    }
}
