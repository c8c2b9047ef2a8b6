/*
 * Reads a card's PIN status from a connector's card service over SOAP and writes the result onto
 * the matching card rows in the database. PinStatus builds a new binding and client on every call
 * and adds an optional client certificate, Basic credentials and a connector-certificate check. It
 * then awaits GetPinStatusAsync inside an operation context scope. UpdateCardPinStatus turns that
 * response, or null, into a status string on every matching card and saves once at the end.
 */
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Threading.Tasks;
using CardService;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using BRIRENEX.Connected_Services;
using BRIRENEX.Konnektor.Models;
using X509CertificateValidator = System.IdentityModel.Selectors.X509CertificateValidator;
using X509RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode;

namespace KMMS.Connected_Services
{
    public class PINStatus
    {
        /// <summary>
        /// The injected database context; only UpdateCardPinStatus uses it.
        /// </summary>
        readonly TMSContext _context;
        public PINStatus(TMSContext context){
            _context = context;
        }
        /// <summary>
        /// Returns the inner GetPinStatusResponse from the generated wrapper; timeout is in
        /// milliseconds and sets only SendTimeout, so the default 10000 means 10 seconds.
        /// </summary>
        public async Task<CardService.GetPinStatusResponse> PinStatus(string endPoint, CardService.GetPinStatus PinStatus,
        System.Security.Cryptography.X509Certificates.X509Certificate2 ConnectorCertificate = null,
        System.Security.Cryptography.X509Certificates.X509Certificate2 ClientCertificate = null,
        string clientUser = null, string clientPassword = null,
        int timeout = 10000){
            // A substring test on the whole address, not a scheme check: "https" anywhere in it
            // turns on transport security and all the credential handling below.
            var https = endPoint.Contains("https");
            var myBinding = new BasicHttpBinding();
            myBinding.SendTimeout = TimeSpan.FromMilliseconds(timeout);
            HttpRequestMessageProperty myProperty = new HttpRequestMessageProperty();
            if (https)
            {
                myBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                if (ClientCertificate != null)
                {
                    // The credential type must be set on the binding before the client is built
                    // from it; the certificate itself is assigned afterwards on ClientCredentials.
                    myBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                }
            }
            EndpointAddress Connectorendpoint = new EndpointAddress(endPoint);
            CardService.CardServicePortTypeClient client =
                new CardService.CardServicePortTypeClient(myBinding, Connectorendpoint);

            if (https)
            {
                if (ClientCertificate != null)
                {
                    client.ClientCredentials.ClientCertificate.Certificate = ClientCertificate;
                }

                // Both values are required, and a null in either skips Basic auth; for example,
                // user "a" and password "b" give the ASCII bytes of "a:b" and the header "Basic
                // YTpi".
                if (clientUser != null && clientPassword != null)
                {
                    myProperty.Headers[HttpRequestHeader.Authorization] = "Basic " +
                        Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(
                            clientUser + ":" + clientPassword));
                }

                if (ConnectorCertificate != null)
                {
                    // Custom mode makes the server's TLS certificate go to
                    // MyX509CertificateValidator, which is built with the supplied connector
                    // certificate, instead of the default check.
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
                // The scope makes this context current, so outgoing message properties set inside
                // the using block apply to the call made inside it; the header must be attached
                // before the await.
                OperationContext scope = new OperationContext(client.InnerChannel);
                using (new OperationContextScope(scope))
                {
                    if (clientUser != null && clientPassword != null)
                    {
                        scope.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = myProperty;
                    }

                    CardService.GetPinStatusResponse1 PinStatusResult = await client.GetPinStatusAsync(PinStatus);

                    return PinStatusResult.GetPinStatusResponse;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Updates every KonnektorKarte row with this context id and ICCSN; qes switches to the
        /// Pin2Status fields. It always returns "OK", even when no row matches.
        /// </summary>
        public async Task<string> UpdateCardPinStatus(CardService.GetPinStatusResponse pinStatus, string iccsn, int kontextid, DateTime setTime, bool qes = false) {
            var cards = await _context.KonnektorKarte.Where(c => c.KonnektorKontextId == kontextid).Where(c => c.ICCSN == iccsn).ToListAsync();
            foreach (var item in cards)
            {
                if (qes)
                {
                    var old = item.Pin2Status;
                    // A status S with LeftTries 3 gives "S (Versuche=3)"; a null response gives
                    // "UNKNOWN " and a null LeftTries gives "S ", both with a trailing space.
                    item.Pin2Status = (pinStatus != null ? pinStatus.PinStatus.ToString() : "UNKNOWN") + " " + (pinStatus == null || pinStatus.LeftTries==null?"":"(Versuche="+pinStatus.LeftTries+")");
                    // The timestamp moves only when the text changes, so it records since when the
                    // current status has held; unchanged text keeps the stored time unless that
                    // was never set (default DateTime).
                    item.GetPin2StatusTimestamp = (old == item.Pin2Status) ? (item.GetPin2StatusTimestamp == default(DateTime)) ? setTime : item.GetPin2StatusTimestamp : setTime;
                }
                else
                {
                    var old = item.PinStatus;
                    item.PinStatus = (pinStatus != null ? pinStatus.PinStatus.ToString() : "UNKNOWN") + " " + (pinStatus == null || pinStatus.LeftTries==null?"":"(Versuche="+pinStatus.LeftTries+")");
                    // The same rule applies to the non-QES PIN field and timestamp.
                    item.GetPinStatusTimestamp = (old == item.PinStatus) ? (item.GetPinStatusTimestamp == default(DateTime)) ? setTime : item.GetPinStatusTimestamp : setTime;
                }
            }
            // All rows are marked modified and written in a single SaveChangesAsync.
            _context.KonnektorKarte.UpdateRange(cards);
            await _context.SaveChangesAsync();
            return "OK";
        }
    }
}
