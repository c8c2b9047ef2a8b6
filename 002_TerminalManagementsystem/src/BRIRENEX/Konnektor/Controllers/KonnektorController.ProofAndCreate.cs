using BRIRENEX.Connected_Services;
using ServiceDirectory;
using BRIRENEX.Konnektor.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using TerminalManagementsystem.Data;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using BRIRENEX.Backup;

namespace BRIRENEX.Konnektor.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user.
    /// </summary>
    [Authorize]
    public partial class KonnektorController : Controller
    {
#if false // duplicate member; the built copy is in KonnektorController.cs (fields), KonnektorController.TakeoverAndDetails.cs (HtmlText)
        /// <summary>
        /// This context is handed to every GetSDS created here, so the controller and GetSDS work
        /// on the same context.
        /// </summary>
        private readonly TerminalManagementsystem.Data.TMSContext _context;

        /// <summary>
        /// Null stays null, which string concatenation renders as empty. Every other value is
        /// HTML-encoded via ToString so device data cannot inject markup.
        /// </summary>
        private static string? HtmlText(object? value)
        {
            return value == null ? null : WebUtility.HtmlEncode(value.ToString());
        }
#endif

        /// <summary>
        /// Prüfung, ob unter der angegebenen IP-Adresse ein Konnektor im Netzwerk gefunden wird.
        /// Zusätzlich wird versucht, den Konnektornamen und Beschreibung aus dem ServiceDirectory zu ermitteln
        /// </summary>
        /// <param name="ipAddress">IP-Adresse des Konnektor</param>
        /// <param name="http">Protokoll = http oder https</param>
        /// <returns>
        /// errormessage: ggf. Fehlermeldung beim Prüfungsvorgang
        /// message: wenn der Konnektor erreicht wird, die Produktinformationen aus dem ServiceDirectory als HTML
        /// bezeichnung: Konnektorbezeichnung
        /// beschreibung: Beschreibung
        /// </returns>
        public async Task<JsonResult> ProofKonnektor(string ipAddress, string http, int? konnektorid,
            string certificate, string username, string password)
        {
            string message = null;
            string? errormessage = null;
            string bezeichnung = null;
            string beschreibung = null;

            // A null address returns errormessage without any network or database access.
            if (ipAddress != null)
            {
                BRIRENEX.Connected_Services.GetSDS getsds = new BRIRENEX.Connected_Services.GetSDS(_context, "connector.sds");
                ConnectorServices connectorservices = null;
                try
                {
                    X509Certificate2? clientCert = null;
                    X509Certificate2? konCert = null;
                    string? clientuser = null;
                    string? clientpassword = null;


                    //falls https benutzt wird, muss die SMC-B Karte bzw. Benutzername/ Passwort angegeben werden
                    if (http == "https")
                    {
                        // Credentials given with the request take precedence over stored ones. In
                        // that case konCert stays null. With only a user name and no password or
                        // certificate, the stored credentials are used instead.
                        if (certificate != null || (username != null && password != null))
                        {
                            if (certificate != null)
                            {
                                // The certificate is expected as Base64 of the raw certificate
                                // bytes. Invalid input throws and is reported through the catch
                                // below.
                                clientCert = new X509Certificate2(Convert.FromBase64String(certificate));
                            }
                            clientuser = username;
                            clientpassword = password;
                        }
                        else
                        {
                            // Stored credentials are looked up by IP address and the first match
                            // is used. If no connector or client connection is stored, the request
                            // goes out without credentials.
                            var konnektor = await _context.Konnektor
                                .Where(k => k.IPAddress == ipAddress).FirstOrDefaultAsync();
                            if (konnektor != null)
                            {
                                // Konnektorzertifikat wird für die Erzeugung des sslContext benötigt
                                konCert = konnektor.KonnektorCert == null ? null : new X509Certificate2(Convert.FromBase64String(konnektor.KonnektorCert));

                                var clientConnection = await _context.KonnektorClientConnection
                                    .Where(v => v.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
                                if (clientConnection != null)
                                {
                                    if (clientConnection.ClientCert != null)
                                    {
                                        clientCert = new X509Certificate2(Convert.FromBase64String(clientConnection.ClientCert));
                                    }
                                    clientuser = clientConnection.ClientUser;
                                    clientpassword = clientConnection.ClientPasswort;
                                }
                            }
                        }
                    }
                    // The default is 1000 ms. The parse is inside the try, so a non-numeric stored
                    // value is reported through errormessage.
                    int sdstimeout = 1000;
                    string? str = await TerminalManagementsystem.Data.Parameters.GetParameter(this._context, "SDSTimeout", sdstimeout.ToString(), sdstimeout.ToString());
                    if (str != null)
                        sdstimeout = int.Parse(str);

                    // A null result, not an exception, signals an unreadable service directory.
                    connectorservices = await getsds.Get(ipAddress, http, konCert, clientCert, clientuser, clientpassword, sdstimeout);

                    if (connectorservices == null)
                    {
                        errormessage = "Das ServiceDirectory des Konnektors mit der IP-Adresse \"" + ipAddress + "\" konnte nicht ausgelesen werden.";
                    }
                    else
                    {
                        bezeichnung = connectorservices.ProductInformation.ProductMiscellaneous.ProductName;
                        // The description combines product type, vendor and the local creation
                        // time in the formats dd.MM.yyyy and HH:mm.
                        beschreibung = connectorservices.ProductInformation.ProductTypeInformation.ProductType +
                            " von " + connectorservices.ProductInformation.ProductMiscellaneous.ProductVendorName + ", " +
                            "erstellt am " + DateTime.Now.ToString("dd.MM.yyyy") + " um " + DateTime.Now.ToString("HH:mm") + ".";

                        // For an existing connector, the stored name and description replace those
                        // built from the service directory. The HTML table still shows the service
                        // directory values.
                        if (konnektorid != null)
                        {
                            var konnektor = await _context.Konnektor
                                .Where(k => k.KonnektorId == konnektorid).FirstOrDefaultAsync();
                            if (konnektor != null)
                            {
                                bezeichnung = konnektor.Bezeichnung;
                                beschreibung = konnektor.Beschreibung;
                            }
                        }

                        message = "<dl class=\"row\">";

                        message += "<dt class=\"col-sm-6\">Konnektorname</dt>";
                        message += "<dd class=\"col-sm-6\">" + HtmlText(connectorservices.ProductInformation.ProductMiscellaneous.ProductName) + "</dd>";

                        message += "<dt class=\"col-sm-6\">Informationsdatum</dt>";
                        message += $"<dd class=\"col-sm-6\">{HtmlText($"{connectorservices.ProductInformation.InformationDate}")}</dd>";

                        message += "<dt class=\"col-sm-6\">Produkttyp</dt>";
                        message += "<dd class=\"col-sm-6\">" + HtmlText(connectorservices.ProductInformation.ProductTypeInformation.ProductType) + "</dd>";

                        message += "<dt class=\"col-sm-6\">Produkttypversion</dt>";
                        message += "<dd class=\"col-sm-6\">" + HtmlText(connectorservices.ProductInformation.ProductTypeInformation.ProductTypeVersion) + "</dd>";

                        message += "<dt class=\"col-sm-6\">Hersteller</dt>";
                        message += "<dd class=\"col-sm-6\">" + HtmlText(connectorservices.ProductInformation.ProductMiscellaneous.ProductVendorName) + "</dd>";

                        message += "<dt class=\"col-sm-6\">Hersteller-ID</dt>";
                        message += "<dd class=\"col-sm-6\">" + HtmlText(connectorservices.ProductInformation.ProductIdentification.ProductVendorID) + "</dd>";

                        message += "<dt class=\"col-sm-6\">Produkt-Code</dt>";
                        message += "<dd class=\"col-sm-6\">" + HtmlText(connectorservices.ProductInformation.ProductIdentification.ProductCode) + "</dd>";

                        string value = "-";

                        // Unterscheidung bei der Produktversion, da es 2 verschiedene Varianten gibt
                        if (connectorservices.ProductInformation.ProductIdentification.ProductVersion.Item.GetType() == typeof(string))
                        {
                            value = (connectorservices.ProductInformation.ProductIdentification.ProductVersion.Item).ToString();
                        }
                        else
                        {
                            string? hWVersion = (string?)connectorservices.ProductInformation.ProductIdentification.ProductVersion.Item.GetType().GetProperty("HWVersion").GetValue(connectorservices.ProductInformation.ProductIdentification.ProductVersion.Item);
                            string? fwVersion = (string?)connectorservices.ProductInformation.ProductIdentification.ProductVersion.Item.GetType().GetProperty("FWVersion").GetValue(connectorservices.ProductInformation.ProductIdentification.ProductVersion.Item);
                            value = fwVersion + ":" + hWVersion;

                        }
                        message += "<dt class=\"col-sm-6\">Produktversion</dt>";
                        message += "<dd class=\"col-sm-6\">" + HtmlText(value) + "</dd>";

                        message += "<dt class=\"col-sm-6\">TLS notwendig</dt>";
                        message += "<dd class=\"col-sm-6\">" + (connectorservices.TLSMandatory ? "Ja" : "Nein") + "</dd>";

                        message += "<dt class=\"col-sm-6\">Client-Auth notwendig</dt>";
                        message += "<dd class=\"col-sm-6\">" + (connectorservices.ClientAutMandatory ? "Ja" : "Nein") + "</dd>";

                        message += "</dl>";
                    }
                }
                catch (Exception ex)
                {
                    errormessage = ex.Message;
                }
            }
            else
            {
                errormessage = "Konnektor IP-Adresse wurde nicht angegeben";
            }

            return Json(new { errormessage = errormessage, message = message, bezeichnung = bezeichnung, beschreibung = beschreibung });
        }




        /// <summary>
        /// Aktualisieren des Konnektors mit seinen Parametern wie angegeben im Connectors Service Directory
        /// und Aktualisieren des onlinestatus in Abhängigkeit der Erreichbarkeit des Konnektors
        /// </summary>
        /// <param name="bezeichnung">Bezeichnung des Konnektors in TMS</param>
        public async Task<JsonResult> ProofandUpdateKonnektor(string bezeichnung)
        {
            string? message = null;
            string? errormessage = null;
            bool onlinestatus = false;


            // A null name returns a message without touching the database.
            if (bezeichnung != null)
            {
                var konnektor = await _context.Konnektor
                    .Where(k => k.Bezeichnung == bezeichnung).FirstOrDefaultAsync();
                if (konnektor != null)
                {


                    X509Certificate2? clientCert = null;
                    X509Certificate2? konCert = null;
                    string? clientuser = null;
                    string? clientpassword = null;

                    // The stored HttpSDS decides whether stored certificates and credentials are
                    // used. Any value other than exactly "https" sends none.
                    if (konnektor.HttpSDS == "https")
                    {
                        konCert = konnektor.KonnektorCert == null ? null : new X509Certificate2(Convert.FromBase64String(konnektor.KonnektorCert));

                        var clientConnection = await _context.KonnektorClientConnection
                            .Where(v => v.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
                        if (clientConnection != null)
                        {
                            if (clientConnection.ClientCert != null)
                            {
                                clientCert = new X509Certificate2(Convert.FromBase64String(clientConnection.ClientCert));
                            }
                            clientuser = clientConnection.ClientUser;
                            clientpassword = clientConnection.ClientPasswort;
                        }
                    }

                    BRIRENEX.Connected_Services.GetSDS getsds = new BRIRENEX.Connected_Services.GetSDS(_context, "connector.sds");
                    ConnectorServices connectorservices = null;
                    try
                    {
                        int sdstimeout = 1000;
                        string? str = await Parameters.GetParameter(_context, "SDSTimeout", sdstimeout.ToString(), sdstimeout.ToString());
                        if (str != null)
                            sdstimeout = int.Parse(str);

                        connectorservices = await getsds.Get(konnektor.IPAddress, konnektor.HttpSDS, konCert, clientCert, clientuser, clientpassword, sdstimeout);

                        string? erg = await getsds.UpdateConnectorServices(connectorservices, konnektor.KonnektorId);
                        // onlinestatus becomes true only for the exact result "OK". Any other
                        // result, or an exception, reports the connector as offline.
                        if (erg == "OK")
                        {
                            message = "Die Aktualisierung der Konnektordaten erfolgte erfolgreich!";
                            onlinestatus = true;
                        }
                        else
                        {
                            errormessage = "Das ServiceDirectory des Konnektors \"" + konnektor.Bezeichnung + "\" konnte nicht ausgelesen werden.";
                        }
                    }
                    catch (Exception ex)
                    {
                        // This runs even when Get threw, so connectorservices may still be null at
                        // this point. The message reported is that of the innermost exception.
                        await getsds.UpdateConnectorServices(connectorservices, konnektor.KonnektorId);
                        errormessage = ex.GetBaseException().Message;
                    }
                }
                else
                {
                    // A missing connector or name is reported through message, not errormessage,
                    // and onlinestatus stays false.
                    message = "Der Konnektor mit der Bezeichnung=\"" + bezeichnung + "\" wurde nicht gefunden.";
                }
            }
            else
            {
                message = "Konnektor Bezeichnung wurde nicht angegeben";
            }



            return Json(new { message = message, errormessage = errormessage, onlinestatus = onlinestatus });
        }

        public async Task<JsonResult> SearchKonnektor(string http, string subnet, string? subdirectory)
        {
            string? content = null;
            string? errormessage = null;

            if (Network.IsCIDR(subnet))
            {
                // Every address the segment yields is pinged, so a wider prefix multiplies the
                // ping and probe work.
                List<IPAddress> theListofIPs = Network.getIpList(subnet);

                List<KonnektorFoundInfo> konnektoren = new List<KonnektorFoundInfo>();

                if (theListofIPs.Count > 0)
                {
                    if (subdirectory != null)
                    {
                        // This normalizes the subdirectory to start with a slash, so "sds" becomes
                        // "/sds" before it is appended to each address.
                        if (!subdirectory.StartsWith("/"))
                        {
                            subdirectory = "/" + subdirectory;
                        }
                    }

                    int timeout = 300;
                    string str1 = await Parameters.GetParameter(this._context, "KTDiscoveryTimeout", timeout.ToString(), timeout.ToString());
                    if (str1 != null)
                        timeout = int.Parse(str1);

                    // Parallel Pingen von vielen Adressen
                    var queuePings = 1024;   // parallele Ping-Operationen
                    int n;
                    var str2 = await Parameters.GetParameter(this._context, "QueueSizePingsInBoarding", queuePings.ToString(), queuePings.ToString()); 
                    // Only a parsable value from 1 to 1024 is accepted. Anything else, including a
                    // non-numeric value, keeps 1024 parallel pings.
                    if (int.TryParse(str2, out n) && n > 0 && n <= 1024)
                        queuePings = n;

                    int sdstimeout = 1000;
                    // This parse sits outside any try. A non-numeric SDSTimeout ends the request
                    // with an exception instead of an errormessage. The same holds for
                    // KTDiscoveryTimeout above.
                    string? str3 = await Parameters.GetParameter(this._context, "SDSTimeout", sdstimeout.ToString(), sdstimeout.ToString());
                    if (str3 != null)
                        sdstimeout = int.Parse(str3);
                    // Only the returned replies are probed for a service directory. Each probe
                    // waits up to sdstimeout.
                    List<PingReply> list = await TerminalManagementsystem.Data.Network.PingAsync(theListofIPs, queuePings, timeout);

                    BRIRENEX.Connected_Services.GetSDS getsds = new BRIRENEX.Connected_Services.GetSDS(_context, "connector.sds");
                    // IPComparer decides the order, and the result table keeps it.
                    foreach (var reply in list.OrderBy(r => r.Address.ToString(), new IPComparer()))
                    {
                        // Each address is probed on its own. Any exception only skips that
                        // address, so one bad device does not end the scan.
                        try
                        {
                            string? url = reply.Address.ToString() + subdirectory;

                            ConnectorServices services = 
                                await getsds.Get(url, http, null, null, null, null, sdstimeout);
                            if (services != null)
                            {
                                konnektoren.Add(new KonnektorFoundInfo
                                {
                                    Konnektorname = services.ProductInformation?.ProductMiscellaneous?.ProductName,
                                    IPAddress = url,
                                    ProductName = services.ProductInformation.ProductMiscellaneous.ProductName,
                                    ProductVendorID = services.ProductInformation?.ProductIdentification?.ProductVendorID,
                                    ProductVendorName = services.ProductInformation.ProductMiscellaneous.ProductVendorName,
                                });
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // This is reached with an empty list both when the segment has no addresses and
                // when no address answered with a service directory.
                if (konnektoren.Count > 0)
                {
                    // The search parameters are echoed into the snippet, HTML-encoded like every
                    // device value.
                    content += "<input type=\"hidden\" class=\"sdsprot\" value=\"" + HtmlText(http) + "\"/>";
                    content += "<input type=\"hidden\" class=\"subnet\" value=\"" + HtmlText(subnet) + "\"/>";
                    content += "<input type=\"hidden\" class=\"subdirectory\" value=\"" + HtmlText(subdirectory) + "\"/>";
                    content += "<table class=\"table table-bordered text-center\">";
                    content += "<thead class=\"table-header sticky-top\">";
                    content += "<tr>";
                    content += "<th>" + AttributeGetter.DisplayName<KonnektorFoundInfo>(nameof(KonnektorFoundInfo.Konnektorname)) + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<KonnektorFoundInfo>(nameof(KonnektorFoundInfo.IPAddress)) + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<KonnektorFoundInfo>(nameof(KonnektorFoundInfo.ProductName)) + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<KonnektorFoundInfo>(nameof(KonnektorFoundInfo.ProductVendorID)) + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<KonnektorFoundInfo>(nameof(KonnektorFoundInfo.ProductVendorName)) + "</th>";
                    content += "<th>In Liste?</th>";
                    content += "<th>Übernehmen?</th>";
                    content += "</tr>";
                    content += "</thead>";
                    content += "<tbody>";

                    foreach (var konnektor in konnektoren)
                    {
                        content += "<tr>";
                        content += "<td>" + HtmlText(konnektor.Konnektorname) + "</td>";
                        content += "<td>" + HtmlText(konnektor.IPAddress) + "</td>";
                        content += "<td>" + HtmlText(konnektor.ProductName) + "</td>";
                        content += "<td>" + HtmlText(konnektor.ProductVendorID) + "</td>";
                        content += "<td>" + HtmlText(konnektor.ProductVendorName) + "</td>";
                        content += "<td>";

                        // This runs one query per found device and matches the stored IPAddress
                        // against the combined address and subdirectory string. A connector stored
                        // under the bare address does not match when a subdirectory was given.
                        bool vorhanden = await _context.Konnektor.Where(k => k.IPAddress == konnektor.IPAddress).AnyAsync();
                        if (vorhanden)
                        {
                            content += "<div class=\"green-dot\"></div>";
                        }
                        else
                        {
                            content += "<div class=\"grey-dot\"></div>";
                        }
                        content += "</td>";
                        content += "<td><input type=\"checkbox\" class=\"konnektorwahl\" value=\"" + HtmlText(konnektor.IPAddress) + "\"/> </td>";
                        content += "</tr>";
                    }

                    content += "</tbody>";
                    content += "</table>";
                }
                else
                {
                    errormessage = "Es wurden keine Konnektoren im Subnetz \"" + subnet + "\" gefunden!";
                }
            }
            else
            {
                errormessage = "Das Subnetz \"" + subnet + "\" ist ungültig! Geben Sie ein gültiges Subnetz ein!";
            }
            return Json(new { errormessage = errormessage, content = content });
        }


        public async Task<JsonResult> CreateKonnektor(string ipAddress, string http, string bezeichnung, string? beschreibung, int? konnektorid,
            string? certificate, string? username, string? password)
        {
            string? message = null;
            string? errormessage = null;


            // Only the exact string "true" enables storing the certificate read from the
            // connector. The default when the parameter is missing is "true".
            string konnektorCertRenewalFlag = await Parameters.GetParameter(_context, "KonnektorCertRenewed", "true", "true");

            if (ipAddress != null)
            {
                if (bezeichnung != null)
                {
                    if (konnektorid == null)
                    {

                        X509Certificate2? clientCert = null;
                        string? clientuser = null;
                        string? clientpassword = null;

                        // geforderte Credentials ermitteln und verwenden
                        if (certificate != null || (username != null && password != null))
                        {
                            if (certificate != null)
                            {
                                // This conversion is outside the try below. An invalid Base64
                                // string or certificate escapes the action as an exception instead
                                // of setting errormessage.
                                clientCert = new X509Certificate2(Convert.FromBase64String(certificate));
                            }
                            clientuser = username;
                            clientpassword = password;
                        }

                        // Names must be unique only for new connectors. The check runs before any
                        // network access, so a duplicate name never contacts the device.
                        var vorhanden = await _context.Konnektor.Where(k => k.Bezeichnung == bezeichnung).AnyAsync();
                        if (vorhanden == false)
                        {
                            try
                            {
                                BRIRENEX.Connected_Services.GetSDS getsds = new BRIRENEX.Connected_Services.GetSDS(_context, "connector.sds");
                                ConnectorServices connectorservices = 
                                    await getsds.Get(ipAddress, http, null, clientCert, clientuser, clientpassword, 10000);
                                // The certificate is queried from the same getsds instance after
                                // Get. A null result stores no KonnektorCert for the new row.
                                X509Certificate2? cert = getsds.getConnectorCertificate();
                                string? konCertBase64 = (konnektorCertRenewalFlag == "true" && cert != null) ? Convert.ToBase64String(cert.RawData) : null;


                                // Datenbanktransaktion starten
                                using IDbContextTransaction transaction = _context.Database.BeginTransaction();

                                try
                                {
                                    // prüfen, ob der Konnektor einen Benutzer-Account in der lokalen Benutzerdatenbank des TMS benötigt
                                    // falls ja, ermitteln des Benutzernames
                                    string? benutzer = null;
                                    // The vendor ID chooses the user account name stored with the
                                    // connector. An unknown or missing vendor ID leaves Benutzer
                                    // null.
                                    if ((connectorservices != null) && (connectorservices.ProductInformation?.ProductIdentification?.ProductVendorID != null))
                                    {
                                        if (connectorservices.ProductInformation!.ProductIdentification!.ProductVendorID == KonnektorProvider.getProviderIdSecunet()
                                            || connectorservices.ProductInformation!.ProductIdentification!.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                                            benutzer = "super";
                                        else if (connectorservices.ProductInformation!.ProductIdentification!.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                                            benutzer = "koco-root";
                                        else if (connectorservices.ProductInformation!.ProductIdentification!.ProductVendorID == KonnektorProvider.getProviderIdRise())
                                            benutzer = "superadmin";
                                    }


                                    //Erstelle Konnektor in Datenbank
                                    BRIRENEX.Konnektor.Models.Konnektor newKonnektor = new BRIRENEX.Konnektor.Models.Konnektor
                                    {
                                        IPAddress = ipAddress,
                                        HttpSDS = http,
                                        Konnektorname = connectorservices.ProductInformation.ProductMiscellaneous.ProductName,
                                        Bezeichnung = bezeichnung,
                                        Beschreibung = beschreibung,
                                        LANStatus = true,
                                        TLSMandatory = connectorservices.TLSMandatory,
                                        ClientAutMandatory = connectorservices.ClientAutMandatory,
                                        LANTimestamp = DateTime.Now,
                                        Benutzer = benutzer,
                                        KonnektorCert = konCertBase64
                                    };

                                    _context.Konnektor.Add(newKonnektor);
                                    // This first save assigns newKonnektor.KonnektorId, which the
                                    // client connection and UpdateConnectorServices below need. It
                                    // must stay before them.
                                    await _context.SaveChangesAsync();

                                    // falls die Credentials angegeben sind, neuen Client mit Credentials in der Datenbank anlegen
                                    if (certificate != null || (username != null && password != null))
                                    {
                                        KonnektorClientConnection newClient = new KonnektorClientConnection
                                        {
                                            ClientCert = certificate,
                                            ClientUser = username,
                                            ClientPasswort = password,
                                            KonnektorId = newKonnektor.KonnektorId,
                                            ClientSystemId = "SDS"
                                        };
                                        _context.KonnektorClientConnection.Add(newClient);
                                        await _context.SaveChangesAsync();
                                    }


                                    bool ergbool = await getsds.UpdateConnectorServices(connectorservices, newKonnektor.KonnektorId) == "OK";
                                    if (ergbool)
                                    {
                                        await transaction.CommitAsync();
                                        message = "Der Konnektor \"" + bezeichnung + "\" wurde erfolgreich erstellt.";
                                    }
                                    else
                                    {
                                        await transaction.RollbackAsync();
                                        errormessage = "Der Konnektor \"" + bezeichnung +
                                            "\" wurde nicht erstellt, da keine Konnektor-Services verwarbeitet werden konnten!";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    await transaction.RollbackAsync();
                                    errormessage = ex.GetBaseException().Message;
                                }
                            }
                            catch (Exception ex)
                            {
                                // This catches failures before the transaction begins, such as Get
                                // or the certificate export. No rollback is needed there.
                                errormessage = ex.GetBaseException().Message;
                            }
                        }
                        else
                        {
                            errormessage = "Ein Konnektor mit der Bezeichnung \"" + bezeichnung +
                                "\" existiert schon in der TMS Datenbank. Wählen Sie eine andere Bezeichnung.";
                        }
                    }
                    else
                    {
                        // Konnektor update
                        try
                        {
                            var konnektor = await _context.Konnektor
                                .Where(k => k.KonnektorId == konnektorid).FirstOrDefaultAsync();
                            if (konnektor != null)
                            {
                                X509Certificate2? clientCert = null;
                                X509Certificate2? konCert = null;
                                string? clientuser = null;
                                string? clientpassword = null;

                                // notwendig zur Verwendung ggf. notwendiger Client-Credentials?
                                if (http == "https")
                                {
                                    // Konnektorzertifikat wird für die Erzeugung des sslContext benötigt
                                    konCert = konnektor.KonnektorCert == null ? null : new X509Certificate2(Convert.FromBase64String(konnektor.KonnektorCert));

                                    var clientConnection = await _context.KonnektorClientConnection
                                        .Where(v => v.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
                                    if (clientConnection != null)
                                    {
                                        if (clientConnection.ClientCert != null)
                                        {
                                            clientCert = new X509Certificate2(Convert.FromBase64String(clientConnection.ClientCert));
                                        }
                                        // In this branch clientpassword holds the stored user name
                                        // and clientuser the stored password. The Get call below
                                        // passes them in swapped order, so Get still receives user
                                        // first and password second. Change both places together
                                        // or neither.
                                        clientpassword = clientConnection.ClientUser;
                                        clientuser = clientConnection.ClientPasswort;
                                    }
                                }

                                BRIRENEX.Connected_Services.GetSDS getsds = new BRIRENEX.Connected_Services.GetSDS(_context, "connector.sds");
                                // The timeout here is a fixed 10000 ms, as when creating a
                                // connector.
                                ConnectorServices connectorservices =
                                    await getsds.Get(ipAddress, http, konCert, clientCert, clientpassword, clientuser, 10000);
                                X509Certificate2? cert = getsds.getConnectorCertificate();
                                // The connector services are written before any field of the
                                // Konnektor row changes. The row itself is saved only when the
                                // result is exactly "OK".
                                bool erg = await getsds.UpdateConnectorServices(connectorservices, konnektor.KonnektorId) == "OK";


                                string? konCertBase64 = (konnektorCertRenewalFlag == "true" && cert != null) ? Convert.ToBase64String(cert.RawData) : null;
                                if (erg)
                                {
                                    konnektor.IPAddress = ipAddress;
                                    konnektor.HttpSDS = http;
                                    konnektor.Konnektorname = connectorservices.ProductInformation.ProductMiscellaneous.ProductName;
                                    konnektor.Bezeichnung = bezeichnung;
                                    konnektor.Beschreibung = beschreibung;
                                    konnektor.TLSMandatory = connectorservices.TLSMandatory;
                                    konnektor.ClientAutMandatory = connectorservices.ClientAutMandatory;
                                    // Must run before LANStatus is set on the next line. The
                                    // timestamp moves only when the status goes from not true to
                                    // true, so it keeps the time the connector last came online
                                    // rather than the time of this update.
                                    konnektor.LANTimestamp = (konnektor.LANStatus != true ? DateTime.Now : konnektor.LANTimestamp);
                                    konnektor.LANStatus = true;
                                    // falls die Renewal-Flag gesetzt ist, neugeholtes Zertifikat eintragen, ansonsten bleibt das alte erhalten.
                                    konnektor.KonnektorCert = konCertBase64 ?? konnektor.KonnektorCert;

                                    _context.Konnektor.Update(konnektor);
                                    // This save is separate from the services update above. There
                                    // is no transaction tying the two together in this branch.
                                    await _context.SaveChangesAsync();

                                    message = "Der Konnektor \"" + bezeichnung + "\" wurde erfolgreich aktualisiert.";
                                }
                                else
                                {
                                    errormessage = "Der Konnektor \"" + bezeichnung +
                                            "\" konnte nicht aktualisiert werden, da keine Konnektor-Services verwarbeitet werden konnten!";
                                }
                            }
                            else
                            {
                                errormessage = $"Der Konnektor mit der Id=\"{konnektorid}\" konnte nicht gefunden werden!";
                            }
                        }

                        catch (Exception exup)
                        {
                            errormessage = exup.GetBaseException().Message;
                        }
                    }
                }
                else
                {
                    errormessage = "Es wurde keine Konnektorbezeichnung angegeben!";
                }
            }
            else
            {
                errormessage = "Konnektor IP-Adresse wurde nicht angegeben";
            }



            // The returned name and description are the request values, not values read from the
            // device.
            return Json(new { errormessage = errormessage, message = message, bezeichnung = bezeichnung, beschreibung = beschreibung });

        }
    }
}
