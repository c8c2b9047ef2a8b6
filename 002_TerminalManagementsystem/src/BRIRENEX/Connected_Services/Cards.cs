/*
 * Queries a connector's SOAP event and certificate services over WCF and mirrors the returned card
 * list into the KonnektorKarte table. GetCds and GetCertExpirations each build a new
 * BasicHttpBinding and port client on every call. They apply transport security, a client
 * certificate, server-certificate handling and a Basic Authorization header only when the endpoint
 * string contains "https". UpdateCards takes a GetCardsResponse and, for one connector context
 * (optionally one card type), updates or inserts one row per reported card keyed by ICCSN, then
 * deletes rows that were not reported. GetVersionStr formats the version triples stored on those
 * rows, and the injected TMSContext is the only state the methods share.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TerminalManagementsystem.Data;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Konnektor.Models;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Net;
using System.Text;
using System.ServiceModel.Security;
using System.IdentityModel.Selectors;
using BRIRENEX.Backup;

namespace BRIRENEX.Connected_Services
{
    public class Cards
    {
        /// <summary>
        /// Every read, insert, update and delete in UpdateCards goes through this context; it is
        /// set once by the constructor and not tracked per call.
        /// </summary>
        private readonly TMSContext _context;
        public Cards(TMSContext context) => this._context = context;
        /// <summary>
        /// Joins Major, Minor and Revision with dots, e.g. 4, 4 and 0 give "4.4.0"; a null version
        /// returns null, so that column is stored as null instead of throwing.
        /// </summary>
        private string GetVersionStr(EventService.VersionInfoType version)
        {
            if(version != null)
            {
                string result =  version.Major.ToString() + '.' + version.Minor.ToString() + '.' + version.Revision.ToString();
                return result;
            }
            else return null;
        }
        /// <summary>
        /// Sends GetCards to the event service at endPoint and returns the inner GetCardsResponse.
        /// timeout is in milliseconds and only sets the binding's SendTimeout, so the default 10000
        /// allows 10 seconds per send.
        /// </summary>
        public async Task<EventService.GetCardsResponse> GetCds(string endPoint, EventService.GetCards cards, X509Certificate2 ConnectorCertificate = null, X509Certificate2 ClientCertificate = null, string clientUser = null, string clientPassword = null, int timeout = 10000)
        {
            // The text "https" anywhere in the address switches on every transport-security step
            // below; without it the binding stays plain HTTP and no credentials are configured.
            bool isHttps = endPoint.Contains("https");
            System.ServiceModel.BasicHttpBinding ConnectorTimeoutBinding = new BasicHttpBinding();
            ConnectorTimeoutBinding.SendTimeout = TimeSpan.FromMilliseconds(timeout);
            // Created before the branch but attached to the outgoing message later, and only when
            // both user name and password are non-null.
            HttpRequestMessageProperty httpRequestProperty = new HttpRequestMessageProperty();
            if (isHttps)
            {
                ConnectorTimeoutBinding.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                // The credential type has to be on the binding before the client is constructed
                // from it; the certificate itself is assigned to the client's credentials
                // afterwards.
                if (ClientCertificate != null)
                {
                    ConnectorTimeoutBinding.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.Certificate;
                }
            }
            var ConnectorEndpointAddress = new System.ServiceModel.EndpointAddress(endPoint);
            var channelClient0 = new EventService.EventServicePortTypeClient(ConnectorTimeoutBinding, ConnectorEndpointAddress);

            if (isHttps)
            {
                if (ClientCertificate != null)
                {
                    channelClient0.ClientCredentials.ClientCertificate.Certificate = ClientCertificate;
                }
                if (clientUser != null && clientPassword != null)
                {
                    // Basic scheme: the ASCII bytes of "user:password" are base64-encoded, e.g.
                    // user "a" and password "b" give "YTpi"; Encoding.ASCII turns non-ASCII
                    // characters into '?' before encoding.
                    httpRequestProperty.Headers[System.Net.HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(clientUser + ":" + clientPassword));
                }
                // When a connector certificate is supplied, it is passed to
                // MyX509CertificateValidator, and that object becomes the custom validator for the
                // server's TLS certificate.
                if (ConnectorCertificate != null)
                {
                    MyX509CertificateValidator validator = new MyX509CertificateValidator(ConnectorCertificate);
                    channelClient0.ClientCredentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication()
                    {
                        CertificateValidationMode = X509CertificateValidationMode.Custom,
                        CustomCertificateValidator = validator
                    };
                }
                else
                {
                    channelClient0.ClientCredentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication()
                    {
                        CertificateValidationMode = X509CertificateValidationMode.None,
                        RevocationMode = X509RevocationMode.NoCheck
                    };
                }
            }
            try
            {
                // The scope makes this context current, so the message properties set inside it
                // apply to the GetCardsAsync call made within the same block.
                OperationContext operationContext = new OperationContext(channelClient0.InnerChannel);
                using (new OperationContextScope(operationContext))
                {
                    if (clientUser != null && clientPassword != null)
                    {
                        operationContext.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = httpRequestProperty;
                    }
                    var result = await channelClient0.GetCardsAsync(cards);
                    return result.GetCardsResponse;
                }

            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same binding, credential and header setup as GetCds, but sends
        /// CheckCertificateExpiration to the certificate service and returns its inner response.
        /// </summary>
        public async Task<CertificateService.CheckCertificateExpirationResponse> GetCertExpirations(string endPoint, CertificateService.CheckCertificateExpiration certificateExpiration,
            X509Certificate2 ConnectorCertificate = null, X509Certificate2 ClientCertificate = null, string clientUser = null, string clientPassword = null, int timeout = 10000)
        {
            bool isHttps = endPoint.Contains("https");
            System.ServiceModel.BasicHttpBinding ConnectorTimeoutBinding = new BasicHttpBinding();
            ConnectorTimeoutBinding.SendTimeout = TimeSpan.FromMilliseconds(timeout);
            HttpRequestMessageProperty httpRequestProperty = new HttpRequestMessageProperty();
            if (isHttps)
            {
                ConnectorTimeoutBinding.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                if (ClientCertificate != null)
                {
                    ConnectorTimeoutBinding.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.Certificate;
                }
            }
            var ConnectorEndpointAddress = new System.ServiceModel.EndpointAddress(endPoint);
            var channelClient0 = new CertificateService.CertificateServicePortTypeClient(ConnectorTimeoutBinding, ConnectorEndpointAddress);

            if (isHttps)
            {
                if (ClientCertificate != null)
                {
                    channelClient0.ClientCredentials.ClientCertificate.Certificate = ClientCertificate;
                }
                if(clientUser != null && clientPassword != null)
                {
                    httpRequestProperty.Headers[System.Net.HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(clientUser + ":" + clientPassword));
                }
                if (ConnectorCertificate != null)
                {
                    MyX509CertificateValidator validator = new MyX509CertificateValidator(ConnectorCertificate);
                    channelClient0.ClientCredentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication()
                    {
                        CertificateValidationMode = X509CertificateValidationMode.Custom,
                        CustomCertificateValidator = validator
                    };
                }
                else
                {
                    channelClient0.ClientCredentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication()
                    {
                        CertificateValidationMode = X509CertificateValidationMode.None,
                        RevocationMode = X509RevocationMode.NoCheck
                    };
                }
            }
            // As in GetCds, the Authorization header only reaches the request through this
            // context's outgoing message properties.
            OperationContext operationContext = new OperationContext(channelClient0.InnerChannel);
            using (new OperationContextScope(operationContext))
            {
                if (clientUser != null && clientPassword != null)
                {
                    operationContext.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = httpRequestProperty;
                }
                var result = await channelClient0.CheckCertificateExpirationAsync(certificateExpiration);
                return result.CheckCertificateExpirationResponse;
            }
        }
        /// <summary>
        /// Returns the connector's status result as text, or "NOK" when cards is null. Rows change
        /// only for status "OK" (sync) or a null response (delete all rows of the context); any
        /// other status leaves the table untouched.
        /// </summary>
        public async Task<string> UpdateCards(EventService.GetCardsResponse cards, int ContextId, string ctype = null)
        {
            string result = "NOK";
            if(cards != null)
            {
                result = cards.Status.Result.ToString();
                // Compares the enum's ToString output, so only the member named OK starts the
                // sync.
                if(result == "OK")
                {
                   
                    // All rows of the context are loaded once and then matched by ICCSN in memory,
                    // not queried per reported card.
                    List<KonnektorKarte> kk = await _context.KonnektorKarte.Where(c => c.KonnektorKontextId == ContextId).ToListAsync();
                    if (ctype != null)
                    {
                        // With ctype set, only rows of that card type can be matched and updated
                        // below.
                        kk = kk.Where(k => k.CardType == ctype).ToList();
                    }
                    // Collects every reported ICCSN; after saving, this list decides which stored
                    // rows are removed.
                    List<string> iccsns = new List<string>();
                    foreach (EventService.CardInfoType cInfo in cards.Cards)
                    {
                        iccsns.Add(cInfo.Iccsn);
                        // If several stored rows share this ICCSN, only the first is updated.
                        KonnektorKarte k = kk.Where(o => o.ICCSN == cInfo.Iccsn).FirstOrDefault();
                        // The two branches differ only in the version columns: without CardVersion
                        // the existing row's version fields are left as they were.
                        if (cInfo.CardVersion == null)
                        {
                            if (k != null)
                            {
                                k.CardHandle = cInfo.CardHandle;
                                k.CardType = cInfo.CardType.ToString();
                                k.ICCSN = cInfo.Iccsn;
                                k.CtId = cInfo.CtId;
                                k.SlotId = cInfo.SlotId;
                                k.InsertTime = cInfo.InsertTime;
                                k.CardHolderName = cInfo.CardHolderName;
                                k.KVNR = cInfo.Kvnr;
                                k.CertificateExpirationDate = cInfo.CertificateExpirationDate;
                                this._context.KonnektorKarte.Update(k);
                            }
                            else
                            {
                                // Only new rows get GetCardTimeStamp set to now, PinStatus
                                // "UNKNOWN" and a default DateTime for GetPinStatusTimestamp;
                                // updates never touch these three fields.
                                k = new KonnektorKarte
                                {
                                    KonnektorKontextId = ContextId,
                                    CardHandle = cInfo.CardHandle,
                                    CardType = cInfo.CardType.ToString(),
                                    ICCSN = cInfo.Iccsn,
                                    CtId = cInfo.CtId,
                                    SlotId = cInfo.SlotId,
                                    InsertTime = cInfo.InsertTime,
                                    CardHolderName = cInfo.CardHolderName,
                                    KVNR = cInfo.Kvnr,
                                    CertificateExpirationDate = cInfo.CertificateExpirationDate,
                                    GetCardTimeStamp = DateTime.Now,
                                    PinStatus = "UNKNOWN",
                                    GetPinStatusTimestamp = new DateTime()
                                };
                                this._context.KonnektorKarte.Add(k);                              
                            }
                        }
                        else
                        {
                            if (k != null)
                            {
                                k.CardHandle = cInfo.CardHandle;
                                k.CardType = cInfo.CardType.ToString();
                                k.ICCSN = cInfo.Iccsn;
                                // Each sub-version passes through GetVersionStr, so a missing one
                                // is stored as null.
                                k.COSVersion = GetVersionStr(cInfo.CardVersion?.COSVersion);
                                k.ObjectSystemVersion = GetVersionStr(cInfo.CardVersion.ObjectSystemVersion);
                                k.CardPTPersVersion = GetVersionStr(cInfo.CardVersion.CardPTPersVersion);
                                k.DataStructureVersion = GetVersionStr(cInfo.CardVersion.DataStructureVersion);
                                k.LoggingVersion = GetVersionStr(cInfo.CardVersion.LoggingVersion);
                                k.ATRVersion = GetVersionStr(cInfo.CardVersion.ATRVersion);
                                k.GDOVersion = GetVersionStr(cInfo.CardVersion.GDOVersion);
                                k.KeyInfoVersion = GetVersionStr(cInfo.CardVersion.KeyInfoVersion);
                                k.CtId = cInfo.CtId;
                                k.SlotId = cInfo.SlotId;
                                k.InsertTime = cInfo.InsertTime;
                                k.CardHolderName = cInfo.CardHolderName;
                                k.KVNR = cInfo.Kvnr;
                                k.CertificateExpirationDate = cInfo.CertificateExpirationDate;
                                this._context.KonnektorKarte.Update(k);
                            }
                            else
                            {
                                k = new KonnektorKarte
                                {
                                    KonnektorKontextId = ContextId,
                                    CardHandle = cInfo.CardHandle,
                                    CardType = cInfo.CardType.ToString(),
                                    ICCSN = cInfo.Iccsn,
                                    COSVersion = GetVersionStr(cInfo.CardVersion?.COSVersion),
                                    ObjectSystemVersion = GetVersionStr(cInfo.CardVersion.ObjectSystemVersion),
                                    CardPTPersVersion = GetVersionStr(cInfo.CardVersion.CardPTPersVersion),
                                    DataStructureVersion = GetVersionStr(cInfo.CardVersion.DataStructureVersion),
                                    LoggingVersion = GetVersionStr(cInfo.CardVersion.LoggingVersion),
                                    ATRVersion = GetVersionStr(cInfo.CardVersion.ATRVersion),
                                    GDOVersion = GetVersionStr(cInfo.CardVersion.GDOVersion),
                                    KeyInfoVersion = GetVersionStr(cInfo.CardVersion.KeyInfoVersion),
                                    CtId = cInfo.CtId,
                                    SlotId = cInfo.SlotId,
                                    InsertTime = cInfo.InsertTime,
                                    CardHolderName = cInfo.CardHolderName,
                                    KVNR = cInfo.Kvnr,
                                    CertificateExpirationDate = cInfo.CertificateExpirationDate,
                                    GetCardTimeStamp = DateTime.Now,
                                    PinStatus = "UNKNOWN",
                                    GetPinStatusTimestamp = new DateTime()
                                };
                                this._context.KonnektorKarte.Add(k);
                            }
                        }
                    }
                    // Inserts and updates are written in one batch before the deletion query reads
                    // the table.
                    await this._context.SaveChangesAsync();

                    // Karten löschen, die nicht mehr in der Liste der angeschlossenen Karten stehen
                    List<KonnektorKarte> deleteKK = await this._context.KonnektorKarte.Where(c => !iccsns.Contains(c.ICCSN) && c.KonnektorKontextId == ContextId && (ctype == null || c.CardType == ctype)).ToListAsync();
                    // Holds rows of this context, limited to ctype when given, whose ICCSN was not
                    // reported; e.g. stored A, B, C with reported A, B leaves only C. An "OK"
                    // response with no cards removes every matching row.
                    if(deleteKK.Count > 0)
                    {
                        this._context.KonnektorKarte.RemoveRange(deleteKK);
                        await this._context.SaveChangesAsync();
                    }
                }
            }
            else
            {
                // A null response removes every row of the context, whatever ctype is.
                List<KonnektorKarte> deleteKK = await this._context.KonnektorKarte.Where(c => c.KonnektorKontextId == ContextId).ToListAsync();
                if (deleteKK.Count > 0)
                {
                    this._context.KonnektorKarte.RemoveRange(deleteKK);
                    await this._context.SaveChangesAsync();
                }
            }
            return result;
        }       
    }
}
