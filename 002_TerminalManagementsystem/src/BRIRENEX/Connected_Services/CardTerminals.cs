/*
 * Fetches the card terminal list from a connector's event service over SOAP and mirrors it into
 * the database for one connector context. GetCardTerms builds a BasicHttpBinding client. Transport
 * security, the client certificate, a Basic authorization header and the server certificate check
 * all depend on whether the endpoint string contains "https". Its response is then passed to
 * UpdateCardTerminals, which upserts each terminal by MAC address and context, rewrites its
 * workplace links and product info, and deletes stored terminals of that context that no longer
 * appear. Every change is saved at once, so a failure part way leaves the earlier saves in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.IdentityModel.Tokens;
using BRIRENEX.Konnektor.Models;
using EventService;
using System.IdentityModel.Selectors;
using System.ServiceModel.Channels;
using TerminalManagementsystem.Data;
using System.ServiceModel.Security;
using System.Xml.Serialization;

namespace BRIRENEX.Connected_Services
{
    public class CardTerminals
    {
        /// <summary>
        /// Used for every read and write in UpdateCardTerminals; GetCardTerms never touches it.
        /// </summary>
        private readonly TMSContext _context;

        public CardTerminals(TMSContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Calls GetCardTerminals on the given endpoint and returns the inner response. timeout is
        /// in milliseconds and becomes the binding's send timeout; the default 10000 gives 10
        /// seconds. Certificates and credentials are only applied when the endpoint contains
        /// "https"; on plain http they are ignored.
        /// </summary>
        public async Task<GetCardTerminalsResponse> GetCardTerms(string endPoint, GetCardTerminals terminals, X509Certificate2 ConnectorCertificate = null, X509Certificate2 ClientCertificate = null, string clientUser = null, string clientPassword = null, int timeout = 10000)
        {
            var verify_https = endPoint.Contains("https");
            BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
            basicHttpBinding.SendTimeout = TimeSpan.FromMilliseconds(timeout);

            // Holds the Basic authorization header; it is attached to the outgoing message only
            // when both user and password are set.
            HttpRequestMessageProperty httpRequestMessageProperty = new HttpRequestMessageProperty();

            if (verify_https)
            {
                // Transport mode runs TLS at the HTTP layer. With a client certificate the binding
                // also requests certificate client authentication, and this must be set before the
                // client is built from the binding.
                basicHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                if (ClientCertificate != null)
                {
                    basicHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                }
            }

            EndpointAddress endpointAddress = new EndpointAddress(endPoint);
            // Created only after the binding is fully configured; the credentials below are set on
            // this client instance.
            EventServicePortTypeClient client = new EventServicePortTypeClient(basicHttpBinding, endpointAddress);

            if (verify_https)
            {
                if (ClientCertificate != null)
                {
                    //Client Zertifikat hinzufügen
                    client.ClientCredentials.ClientCertificate.Certificate = ClientCertificate;
                }
                // For example, user "a" with password "b" gives "Basic " plus the Base64 of "a:b",
                // which is "Basic YTpi".
                if (clientUser != null && clientPassword != null)
                {
                    //Username/Password festlegen
                    httpRequestMessageProperty.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(clientUser + ":" + clientPassword));
                }
                if (ConnectorCertificate != null) //Konnektor Zertifikat wird geprüft
                {
                    // The validator compares certificate hashes, so only a server certificate with
                    // the same fingerprint as ConnectorCertificate passes; any other makes the TLS
                    // handshake fail.
                    var proof = new MyX509CertificateValidator(ConnectorCertificate);
                    client.ClientCredentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication
                    {
                        CertificateValidationMode = X509CertificateValidationMode.Custom,
                        CustomCertificateValidator = proof
                    };
                }
                else //Konnektor Zertifikat wird nicht geprüft
                {
                    // Without a reference certificate, no server certificate validation and no
                    // revocation check take place.
                    client.ClientCredentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication
                    {
                        CertificateValidationMode = X509CertificateValidationMode.None,
                        RevocationMode = X509RevocationMode.NoCheck
                    };
                }
            }

            try
            {
                // An explicit OperationContext on the client's inner channel lets outgoing message
                // properties be set for this single call.
                OperationContext context = new OperationContext((IContextChannel)client.InnerChannel);
                // The scope makes this context current for the awaited call and restores the
                // previous one on dispose.
                using (new OperationContextScope(context))
                {
                    if (clientUser != null && clientPassword != null)
                    {
                        // Registered under the property's well-known name, so WCF merges the
                        // Authorization header into the HTTP request.
                        context.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = httpRequestMessageProperty;
                    }
                    // The generated async method returns an envelope; only its
                    // GetCardTerminalsResponse member is returned.
                    return (await client.GetCardTerminalsAsync(terminals)).GetCardTerminalsResponse;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Synchronises the stored terminals of context ContextId with a response from GetCardTerms
        /// and returns a status string. A null response deletes every terminal of that context and
        /// returns "NOK". A non-null response returns its Status.Result as text, and only the text
        /// "OK" triggers the upsert and cleanup.
        /// </summary>
        public async Task<string> UpdateCardTerminals(GetCardTerminalsResponse terminals, int ContextId)
        {
            string result = "NOK";
            if (terminals != null)
            {
                {
                    result = terminals.Status.Result.ToString();
                    if (result == "OK")
                    {
                        int ctID = 0;
                        // Collects every MAC address seen in the response; after the loop,
                        // terminals of this context whose MAC is not listed are deleted.
                        List<string> MACAdresses = new List<string>();

                        foreach (var ctInfo in terminals.CardTerminals)
                        {
                            // Converts dashes to colons before lookup and storage, e.g.
                            // "00-1A-2B-3C-4D-5E" becomes "00:1A:2B:3C:4D:5E", so both notations
                            // match the same row.
                            ctInfo.MacAddress = ctInfo.MacAddress.Replace("-", ":");
                            MACAdresses.Add(ctInfo.MacAddress);
                            //Ist das Kartenterminal eventuell schon bekannt
                            var cardTerm = await _context.KonnektorKartenterminal
                                .Where(c => c.MACAddress == ctInfo.MacAddress && c.KonnektorKontextId == ContextId)
                                .FirstOrDefaultAsync();
                            // A terminal is identified by MAC plus context, not by CtId, so a
                            // terminal whose CtId changes keeps its row and its database id.
                            if (cardTerm != null)
                            {
                                cardTerm.CtId = ctInfo.CtId;
                                cardTerm.CardTerminalName = ctInfo.Name;
                                cardTerm.IPAddress = ctInfo.IPAddress.Item;
                                cardTerm.MACAddress = ctInfo.MacAddress;
                                cardTerm.Slots = ctInfo.Slots;
                                cardTerm.IS_PHYSICAL = ctInfo.IS_PHYSICAL;
                                // GetTerminalTimeStamp marks the last change of connection state.
                                // It is refreshed only when Connected flips, so this comparison
                                // must run before Connected is overwritten.
                                if (cardTerm.Connected != ctInfo.Connected)
                                {
                                    cardTerm.GetTerminalTimeStamp = DateTime.Now;
                                }
                                cardTerm.Connected = ctInfo.Connected;
                                _context.KonnektorKartenterminal.Update(cardTerm);
                                await _context.SaveChangesAsync();
                                ctID = cardTerm.KonnektorKartenterminalId;
                            }
                            else
                            {
                                //Neuer Eintrag wird angelegt
                                KonnektorKartenterminal newCardTerm = new KonnektorKartenterminal
                                {
                                    KonnektorKontextId = ContextId,
                                    CtId = ctInfo.CtId,
                                    CardTerminalName = ctInfo.Name,
                                    IPAddress = ctInfo.IPAddress.Item,
                                    MACAddress = ctInfo.MacAddress,
                                    Slots = ctInfo.Slots,
                                    IS_PHYSICAL = ctInfo.IS_PHYSICAL,
                                    Connected = ctInfo.Connected,
                                    GetTerminalTimeStamp = DateTime.Now
                                };
                                _context.KonnektorKartenterminal.Add(newCardTerm);
                                // The save assigns the generated KonnektorKartenterminalId, which
                                // the workplace and product rows below need as their foreign key.
                                await _context.SaveChangesAsync();
                                ctID = newCardTerm.KonnektorKartenterminalId;
                            }

                            //Einträge in KonnektorWorkplace löschen
                            var konWorkPlace = await _context.KonnektorWorkplace
                                .Where(w => w.KonnektorKartenterminalId == ctID)
                                .ToListAsync();
                            // Workplace links are replaced as a whole: every existing row for the
                            // terminal is removed, then the current WorkplaceIds are inserted. An
                            // empty WorkplaceIds leaves the terminal with no links.
                            _context.KonnektorWorkplace.RemoveRange(konWorkPlace);
                            await _context.SaveChangesAsync();

                            //Einträge in KonnektorWorkplace hinzufügen
                            foreach (string workplaceid in ctInfo.WorkplaceIds)
                            {
                                KonnektorWorkplace conWorkPlace = new KonnektorWorkplace
                                {
                                    KonnektorKartenterminalId = ctID,
                                    WorkplaceId = workplaceid
                                };
                                _context.KonnektorWorkplace.Add(conWorkPlace);
                            }
                            // One save for all workplace rows of this terminal.
                            await _context.SaveChangesAsync();

                            // ProductVersion.Item holds either a plain string or an object with
                            // HWVersion and FWVersion; the latter is stored as "FW:HW", e.g. FW
                            // "1.2.0" and HW "3.0" give "1.2.0:3.0".
                            string pVersion = "-";
                            if (ctInfo.ProductInformation.ProductIdentification.ProductVersion.Item.GetType() == typeof(string))
                            {
                                pVersion = ctInfo.ProductInformation.ProductIdentification.ProductVersion.Item.ToString();
                            }
                            else
                            {
                                // Reads the properties by name through reflection, so a non-string
                                // Item type must expose HWVersion and FWVersion as strings,
                                // otherwise this line throws.
                                string hw = (string)ctInfo.ProductInformation.ProductIdentification.ProductVersion.Item.GetType().GetProperty("HWVersion").GetValue(ctInfo.ProductInformation.ProductIdentification.ProductVersion.Item);
                                string fw = (string)ctInfo.ProductInformation.ProductIdentification.ProductVersion.Item.GetType().GetProperty("FWVersion").GetValue(ctInfo.ProductInformation.ProductIdentification.ProductVersion.Item);

                                pVersion = fw + ":" + hw;
                            }

                            // At most one product info row per terminal is used, looked up by the
                            // terminal's database id.
                            KonnektorKartenterminalProduktInfo? connProductInfo = await _context.KonnektorKartenterminalProduktInfo
                                .Where(p => p.KonnektorKartenterminalId == ctID)
                                .FirstOrDefaultAsync();

                            if (connProductInfo != null)
                            {
                                connProductInfo.InformationDate = ctInfo.ProductInformation.InformationDate;
                                connProductInfo.ProductType = ctInfo.ProductInformation.ProductTypeInformation.ProductType;
                                connProductInfo.ProductTypeVersion = ctInfo.ProductInformation.ProductTypeInformation.ProductTypeVersion;
                                connProductInfo.ProductVendorID = ctInfo.ProductInformation.ProductIdentification.ProductVendorID;
                                connProductInfo.ProductCode = ctInfo.ProductInformation.ProductIdentification.ProductCode;
                                connProductInfo.ProductVersion = pVersion;
                                connProductInfo.ProductVendorName = ctInfo.ProductInformation.ProductMiscellaneous.ProductVendorName;
                                connProductInfo.ProductName = ctInfo.ProductInformation.ProductMiscellaneous.ProductName;

                                _context.Update(connProductInfo);
                                await _context.SaveChangesAsync();
                            }
                            else
                            {
                                KonnektorKartenterminalProduktInfo connNewProductInfo = new KonnektorKartenterminalProduktInfo
                                {
                                    KonnektorKartenterminalId = ctID,
                                    InformationDate = ctInfo.ProductInformation.InformationDate,
                                    ProductType = ctInfo.ProductInformation.ProductTypeInformation.ProductType,
                                    ProductTypeVersion = ctInfo.ProductInformation.ProductTypeInformation.ProductTypeVersion,
                                    ProductVendorID = ctInfo.ProductInformation.ProductIdentification.ProductVendorID,
                                    ProductCode = ctInfo.ProductInformation.ProductIdentification.ProductCode,
                                    ProductVersion = pVersion,
                                    ProductVendorName = ctInfo.ProductInformation.ProductMiscellaneous.ProductVendorName,
                                    ProductName = ctInfo.ProductInformation.ProductMiscellaneous.ProductName
                                };
                                _context.Add(connNewProductInfo);
                                await _context.SaveChangesAsync();
                            }
                        }
                        // Runs after the loop so that it sees every MAC address from the response.
                        // If the response lists no terminals, the list is empty and every terminal
                        // of the context is deleted.
                        List<KonnektorKartenterminal> cardTermstoDelete = await _context.KonnektorKartenterminal
                            .Where(c => !MACAdresses.Contains(c.MACAddress) && c.KonnektorKontextId == ContextId)
                            .ToListAsync();
                        _context.KonnektorKartenterminal.RemoveRange(cardTermstoDelete);
                        await _context.SaveChangesAsync();
                    }
                }
            }
            else
            {
                //Es sind keine Kartenterminals verfürgbar -> löschen der Einträge
                List<KonnektorKartenterminal> cardTermstoDelete = await _context.KonnektorKartenterminal
                    .Where(c => c.KonnektorKontextId == ContextId)
                    .ToListAsync();
                // Skips the save when nothing is stored for the context.
                if (cardTermstoDelete.Count > 0)
                {
                    _context.KonnektorKartenterminal.RemoveRange(cardTermstoDelete);
                    await _context.SaveChangesAsync();
                }
            }
            return result;
        }
    }
}
