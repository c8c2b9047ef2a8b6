/*
 * Downloads a connector's service directory as XML over HttpClient and stores its product data and
 * service endpoints for one Konnektor row. Get sets up server certificate checking, the client
 * certificate and credentials. It records the presented server certificate in
 * _connectorCertificate and the address in _ipAddress, then deserializes the response into
 * ConnectorServices. UpdateConnectorServices must run on the same instance after Get, because it
 * reads both fields: the certificate to refresh the stored one, and the address, through
 * getRealEndpoint, to rewrite endpoint URLs. A null directory marks the connector's LAN status as
 * down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Microsoft.EntityFrameworkCore;
using ServiceDirectory;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;

namespace BRIRENEX.Connected_Services
{
    public class GetSDS
    {
        private readonly TMSContext _context;
        /// <summary>
        /// Set in the TLS callback on every https handshake, whether the fingerprint check passes
        /// or not.
        /// </summary>
        private X509Certificate2 _connectorCertificate; //speichert Konnektor Zertifikat im Falle eines unbekannten Zertifikats
        /// <summary>
        /// Relative path of the directory resource, resolved against the client's base address in
        /// Get.
        /// </summary>
        private readonly string _connectorServiceDirectory;
        /// <summary>
        /// Address last passed to Get, with any trailing slash removed; getRealEndpoint needs it to
        /// be set.
        /// </summary>
        private string _ipAddress = null;

        public GetSDS(TMSContext context, string connectorServiceDirectory)
        {
            _context = context;
            _connectorServiceDirectory = connectorServiceDirectory;
        }

        /// <summary>
        /// Returns the certificate captured by the last https handshake in Get, or null if none has
        /// taken place.
        /// </summary>
        public X509Certificate2 getConnectorCertificate()
        {
            return _connectorCertificate;
        }

        /// <summary>
        /// Fetches the directory and returns it, or null when the HTTP status is not successful.
        /// httpSDS is the URL scheme and becomes "https" when null; timeout is in milliseconds for
        /// the whole request. Exceptions from the request or from XML parsing reach the caller.
        /// </summary>
        public async Task<ConnectorServices> Get(string IPAddress, string httpSDS, X509Certificate2? ConnectorCertificate = null, X509Certificate2? ClientCertificate = null, string? clientUser = null, string? clientPassword = null, int timeout = 10000)
        {
            httpSDS = httpSDS == null ? "https" : httpSDS;
            var verify_https = httpSDS == "https";

            var httpClientHandler = new HttpClientHandler();
            if (verify_https)
            {
                // When ConnectorCertificate is given, a server certificate is accepted only on an
                // exact fingerprint match; otherwise any certificate is accepted. Chain and policy
                // errors are not consulted.
                httpClientHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, sslPolicyErrors) =>
                {
                    // Captured before the decision, so the certificate is kept even when the
                    // fingerprint check rejects it.
                    _connectorCertificate = new X509Certificate2((X509Certificate)cert); //Konnektor Zertifikat speichern
                    if (ConnectorCertificate != null) //Konnektor Zertifikat wird geprüft
                    {
                        // GetCertHashString yields the SHA-1 thumbprint as hex on both sides, so
                        // the strings compare in the same format.
                        if (cert.GetCertHashString() == ConnectorCertificate.GetCertHashString()) //Fingerprint stimmt überein
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                };
                if (ClientCertificate != null)
                {
                    //Client Zertifikat hinzufügen
                    httpClientHandler.ClientCertificates.Add(ClientCertificate);
                }
                // Credentials are set only when both user and password are present.
                if (clientUser != null & clientPassword != null)
                {
                    //Username/Password festlegen
                    httpClientHandler.PreAuthenticate = true;
                    // With PreAuthenticate, the credentials are sent on later requests after the
                    // first successful authentication, instead of waiting for a challenge each
                    // time.
                    httpClientHandler.Credentials = new NetworkCredential(clientUser, clientPassword);
                }
            }
            else
            {
                httpClientHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, sslPolicyErrors) =>
                {
                    return true;
                };
            }

            ConnectorServices? connectorservices = null;
            var client = new HttpClient(httpClientHandler);
            client.Timeout = TimeSpan.FromMilliseconds(timeout);

            if (IPAddress.Substring(IPAddress.Length - 1) != @"/")
            {
                _ipAddress = IPAddress;
                IPAddress = IPAddress + @"/";
            }
            else
            {
                _ipAddress = IPAddress.Substring(0, IPAddress.Length - 1);
            }


            client.BaseAddress = new Uri(httpSDS + @"://" + IPAddress);

            // The relative directory path is resolved against BaseAddress.
            var response = await client.GetAsync(_connectorServiceDirectory);
            if (response.IsSuccessStatusCode)
            {
                Stream resp = await response.Content.ReadAsStreamAsync();
                XmlSerializer xs = new XmlSerializer(typeof(ConnectorServices));
                // Parses the stream straight into ConnectorServices; malformed XML throws
                // InvalidOperationException.
                connectorservices = (ConnectorServices)xs.Deserialize(resp);
            }
            return connectorservices;
        }

        private string? getRealEndpoint(EndpointType? endpoint)
        {
            // An absent endpoint stays null in the stored version row.
            if (endpoint == null) return null;
            if (endpoint.Location.Contains(_ipAddress))
            {
                return endpoint.Location;
            }
            else
            {
                string endpointUrl = endpoint.Location;
                string[] datensatz = endpointUrl.Split(":");
                if (datensatz.Count() == 3) //Falls nur das Urlpath zurückgegeben wird -> Anbindung mit korrekter Protokoll + $IP-Adresse + $Port = SET_SMARTCARD_SERVICE_CN:443
                {
                    endpointUrl = @datensatz[0] + @"://" + _ipAddress + ":" + datensatz[2];

                }
                return endpointUrl;
            }
        }

        /// <summary>
        /// Writes the directory into the Konnektor row CoId and its product and service tables.
        /// Returns "OK", "NOK" for a null directory, or a message when the row does not exist, in
        /// which case nothing is written.
        /// </summary>
        public async Task<string> UpdateConnectorServices(ConnectorServices? connectorservices, int CoId)
        {
            string result = "NOK";

            var connKonnektor = await _context.Konnektor
                .Where(p => p.KonnektorId == CoId)
                .FirstOrDefaultAsync();
            if (connKonnektor != null)
            {
                if (connectorservices == null)
                {
                    // LANTimestamp marks the last change of LAN state, so it moves only on a
                    // switch from true to false; a null status counts as neither. It must be read
                    // before LANStatus is overwritten.
                    connKonnektor.LANTimestamp = connKonnektor.LANStatus == true ? DateTime.Now : connKonnektor.LANTimestamp;
                    connKonnektor.LANStatus = false;
                    _context.Update(connKonnektor);
                    await _context.SaveChangesAsync();
                    return "NOK";
                }
                else
                {
                    connKonnektor.Konnektorname = connectorservices.ProductInformation.ProductMiscellaneous.ProductName;
                    connKonnektor.TLSMandatory = connectorservices.TLSMandatory;
                    connKonnektor.ClientAutMandatory = connectorservices.ClientAutMandatory;
                    // Mirror of the case above: the timestamp moves only on a switch from false to
                    // true.
                    connKonnektor.LANTimestamp = connKonnektor.LANStatus == false ? DateTime.Now : connKonnektor.LANTimestamp;
                    connKonnektor.LANStatus = true;
                    // The stored certificate is replaced only when Get captured one and the row
                    // already holds one. It is stored as Base64 of the certificate's DER bytes.
                    if (_connectorCertificate != null && connKonnektor.KonnektorCert != null)
                    {
                        connKonnektor.KonnektorCert = Convert.ToBase64String(_connectorCertificate.RawData);
                    }
                    _context.Update(connKonnektor);
                    await _context.SaveChangesAsync();

                    // The version rule is the same as for card terminals: a string Item is used as
                    // is, otherwise "FW:HW" is built through reflection.
                    string pVersion = "-";
                    if (connectorservices.ProductInformation.ProductIdentification.ProductVersion.Item.GetType() == typeof(string))
                    {
                        pVersion = connectorservices.ProductInformation.ProductIdentification.ProductVersion.Item.ToString();
                    }
                    else
                    {
                        string hw = (string)connectorservices.ProductInformation.ProductIdentification.ProductVersion.Item.GetType().GetProperty("HWVersion").GetValue(connectorservices.ProductInformation.ProductIdentification.ProductVersion.Item);
                        string fw = (string)connectorservices.ProductInformation.ProductIdentification.ProductVersion.Item.GetType().GetProperty("FWVersion").GetValue(connectorservices.ProductInformation.ProductIdentification.ProductVersion.Item);

                        pVersion = fw + ":" + hw;
                    }

                    KonnektorProduktInfo? connProductInfo = await _context.KonnektorProduktInfo
                            .Where(p => p.KonnektorId == CoId)
                            .FirstOrDefaultAsync();
                    if (connProductInfo != null)
                    {
                        connProductInfo.InformationDate = connectorservices.ProductInformation.InformationDate;
                        connProductInfo.ProductType = connectorservices.ProductInformation.ProductTypeInformation.ProductType;
                        connProductInfo.ProductTypeVersion = connectorservices.ProductInformation.ProductTypeInformation.ProductTypeVersion;
                        connProductInfo.ProductVendorID = connectorservices.ProductInformation.ProductIdentification.ProductVendorID;
                        connProductInfo.ProductVersion = pVersion;
                        connProductInfo.ProductCode = connectorservices.ProductInformation.ProductIdentification.ProductCode;
                        connProductInfo.ProductName = connectorservices.ProductInformation.ProductMiscellaneous.ProductName;

                        _context.Update(connProductInfo);
                        await _context.SaveChangesAsync();
                    }
                    else
                    {
                        KonnektorProduktInfo connNewProductInfo = new KonnektorProduktInfo
                        {
                            KonnektorId = CoId,
                            InformationDate = connectorservices.ProductInformation.InformationDate,
                            ProductType = connectorservices.ProductInformation.ProductTypeInformation.ProductType,
                            ProductTypeVersion = connectorservices.ProductInformation.ProductTypeInformation.ProductTypeVersion,
                            ProductVendorID = connectorservices.ProductInformation.ProductIdentification.ProductVendorID,
                            ProductCode = connectorservices.ProductInformation.ProductIdentification.ProductCode,
                            ProductVersion = pVersion,
                            ProductVendorName = connectorservices.ProductInformation.ProductMiscellaneous.ProductVendorName,
                            ProductName = connectorservices.ProductInformation.ProductMiscellaneous.ProductName
                        };
                        _context.Add(connNewProductInfo);
                        await _context.SaveChangesAsync();
                    }

                    // Service info is replaced as a whole: the connector's old service rows are
                    // removed before the directory's services are inserted.
                    List<KonnektorServiceInfo> serviceInfo = await _context.KonnektorServiceInfo
                       .Where(p => p.KonnektorId == CoId)
                       .ToListAsync();
                    _context.KonnektorServiceInfo.RemoveRange(serviceInfo);
                    await _context.SaveChangesAsync();

                    foreach (ServiceType servicetype in connectorservices.ServiceInformation)
                    {
                        KonnektorServiceInfo connNewServiceInfo = new KonnektorServiceInfo
                        {
                            KonnektorId = CoId,
                            Abstract = servicetype.Abstract,
                            ServiceName = servicetype.Name
                        };
                        // EF Core tracks Update on an entity with an unset generated key as an
                        // insert. The save right after assigns KonnektorServiceInfoId, which the
                        // version rows need as their foreign key.
                        _context.Update(connNewServiceInfo);
                        await _context.SaveChangesAsync();

                        foreach (VersionType versionInfo in servicetype.Versions)
                        {
                            KonnektorServiceVersion serviceVersion = new KonnektorServiceVersion
                            {
                                KonnektorServiceInfoId = connNewServiceInfo.KonnektorServiceInfoId,
                                Abstract = versionInfo.Abstract,
                                Endpoint = getRealEndpoint(versionInfo.Endpoint),
                                EndpointTLS = getRealEndpoint(versionInfo.EndpointTLS),
                                WSDL = versionInfo.WSDL == null ? null : versionInfo.WSDL.Location,
                                TargetNamespace = versionInfo.TargetNamespace,
                                Version = versionInfo.Version
                            };
                            // Also tracked as inserts; all versions of one service are saved
                            // together after the inner loop.
                            _context.Update(serviceVersion);
                        }
                        await _context.SaveChangesAsync();
                    }

                    return "OK";
                }

            }
            else
            {
                // The message carries the requested id, e.g. CoId 7 gives "Konnektor mit der Id=7
                // nicht gefunden".
                return $"Konnektor mit der Id={CoId} nicht gefunden";
            }
        }
    }
}
