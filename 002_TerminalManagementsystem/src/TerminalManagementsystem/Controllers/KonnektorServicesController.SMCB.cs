/*
 * Builds HTML fragments and performs connector operations for the connector services pages. The
 * two ShowSMCBs methods read a connector's info model and card list through vendor-specific
 * helpers. They turn the SMC-B cards into SMCBZeile rows and the tenants into pairs of mandantId
 * and ICCSN list, then hand both to SMCBsHtml. SMCBsHtml renders a card table with one preselected
 * card, plus a tenant table whose checkboxes mark the tenants that manage that card.
 * ShowKonnektorList renders the reachable connectors for selection, and UploadKonnektorClientCert
 * transfers a PFX client certificate to a connector through its vendor's API.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;
using APIModelSecunet = APISecunetConnector.APIModel;
using APIModelRise = RiseConnector.APIModel;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        /// <summary>
        /// SMC-Bs und Mandanten eines Secunet/eHex-Konnektors als HTML (Muster: ShowSMCBsInKoCoKonnektor).
        /// </summary>
        private async Task<(string? smcbcontent, string? errormessage)> ShowSMCBsInSecunetKonnektor(Konnektor konnektor, string? iccsn)
        {
            // Info model and card list come from one call; a null info model is reported before a
            // null card list, and either one ends the method without HTML.
            var (infomodell, karten) = await GetInfoModellAndCardsFromSecunetKonnektor(konnektor);
            if (infomodell == null)
                return (null, "Es wurde kein Infomodell ermittelt!");
            if (karten == null)
                return (null, "Es konnten keine Karten gefunden werden!");

            // Both "SMC-B" and "SMCB" count as SMC-B. expirationDate is milliseconds since the
            // Unix epoch and is shown as a local date in dd.MM.yyyy, while a missing date stays
            // null.
            var smcbs = karten.Where(k => k.type is "SMC-B" or "SMCB")
                .Select(k => new SMCBZeile(k.type, k.iccsn, k.expirationDate != null ? DateTimeOffset.FromUnixTimeMilliseconds(k.expirationDate.Value).LocalDateTime.ToString("dd.MM.yyyy") : null, k.commonName, k.cardTerminalHostname, k.slotNo?.ToString()))
                .ToList();
            // Null tenant lists or null managed-card lists become empty lists, so each tenant
            // still appears, just with no ICCSNs.
            var mandanten = (infomodell.mandanten ?? new List<APIModelSecunet.CAPIMandant>())
                .Select(m => (m.mandantId, (m.managedSmbs ?? new List<APIModelSecunet.CAPIManagedSmbMgmt>()).Select(s => s.iccsn).ToList()))
                .ToList();
            return SMCBsHtml(konnektor, iccsn, smcbs, mandanten);
        }

        /// <summary>
        /// SMC-Bs und Mandanten eines Rise-Konnektors als HTML (Muster: ShowSMCBsInKoCoKonnektor).
        /// </summary>
        private async Task<(string? smcbcontent, string? errormessage)> ShowSMCBsInRiseKonnektor(Konnektor konnektor, string? iccsn)
        {
            var (infomodell, karten) = await GetInfoModellAndCardsFromRiseKonnektor(konnektor);
            if (infomodell == null)
                return (null, "Es wurde kein Infomodell ermittelt!");
            if (karten == null)
                return (null, "Es konnten keine Karten gefunden werden!");

            // This vendor supplies the expiry as a ready string, which is passed through
            // unchanged, while the slot number is always converted to text.
            var smcbs = karten.Where(k => k.cardType is "SMC-B" or "SMCB")
                .Select(k => new SMCBZeile(k.cardType, k.iccsn, k.certExpirationDate, k.cardHolderName, k.cardTerminalHostname, k.cardTerminalSlotNumber.ToString()))
                .ToList();
            var mandanten = (infomodell.mandants ?? new List<APIModelRise.CAPIJsonRiseMandant>())
                .Select(m => (m.mandantId, m.managedSmbIccns ?? new List<string>()))
                .ToList();
            return SMCBsHtml(konnektor, iccsn, smcbs, mandanten);
        }

        /// <summary>
        /// One row of the card table; being a record, == compares all six fields by value.
        /// </summary>
        private record SMCBZeile(string? Typ, string? Iccsn, string? Ablauf, string? Kartenhalter, string? Kartenterminal, string? Slot);

        /// <summary>
        /// Gleiche Tabellen wie ShowSMCBsInKoCoKonnektor; ohne eigene SMC-B-Bezeichnung im Infomodell steht "SMCB".
        /// </summary>
        private static (string? smcbcontent, string? errormessage) SMCBsHtml(Konnektor konnektor, string? iccsn, List<SMCBZeile> karten, List<(string mandantId, List<string> iccsns)> mandanten)
        {
            // An empty SMC-B list is an error even when tenants were found.
            if (karten.Count == 0)
                return (null, "Es wurden keine aktiven SMC-Bs gefunden!");

            string? firstIccsn = null;
            string content = karten.Count == 1
                ? $@"<h6>Eine aktive SMC-B wurde im Konnektor {HtmlText(konnektor.Bezeichnung)} gefunden:</h6>"
                : $@"<h6>{karten.Count} aktive SMC-Bs wurden im Konnektor {HtmlText(konnektor.Bezeichnung)} gefunden:</h6>";
            content += @"<table class=""table table-responsive text-center table-bordered""><thead><tr class=""table-header"">";
            content += @"<th>Kartentyp</th><th>ICCSN</th><th>Ablauf</th><th>Bezeichnung</th><th>Kartenhalter</th><th>Kartenterminal</th><th>Slot</th><th>Welche Karte?</th></tr></thead><tbody>";
            foreach (var karte in karten)
            {
                content += "<tr>";
                content += $"<td>{HtmlText(karte.Typ)}</td><td>{HtmlText(karte.Iccsn)}</td><td>{HtmlText(karte.Ablauf)}</td>";
                // Every row's label field starts as "SMCB", whatever the card is.
                content += @"<td><input type=""text"" class=""bezeichnung form-control shadow"" placeholder=""Bezeichnung..."" value=""SMCB""/></td>";
                content += $"<td>{HtmlText(karte.Kartenhalter)}</td><td>{HtmlText(karte.Kartenterminal)}</td><td>{HtmlText(karte.Slot)}</td>";
                // && binds tighter than ||: with no iccsn the first row is preselected, along with
                // any row equal to it by record equality; otherwise every row with that ICCSN is.
                // firstIccsn ends as the last preselected row's ICCSN, and stays null when the
                // given iccsn is not in the list.
                bool ausgewaehlt = iccsn == null && karte == karten.First() || karte.Iccsn == iccsn;
                if (ausgewaehlt)
                    firstIccsn = karte.Iccsn;
                content += $@"<td class=""text-center""><input type=""checkbox"" class=""AuswahlSMCB shadow"" data-id=""{konnektor.KonnektorId}"" value=""{HtmlText(karte.Iccsn)}"" {(ausgewaehlt ? "checked " : "")}/></td>";
                content += "</tr>";
            }
            content += "</tbody></table>";

            // The tenant table is rendered only when the connector reports at least one tenant.
            if (mandanten.Count > 0)
            {
                content += @"<hr/><div class=""row""><div class=""col-sm-3""></div><div class=""col-sm-6"">";
                content += $@"<h6>{mandanten.Count} Mandanten wurden gefunden:</h6>";
                content += @"<table class=""table table-bordered""><thead><tr class=""table-header""><th>Mandant</th><th class=""text-center"">Zugeordnet</th></tr></thead><tbody>";
                foreach (var mnd in mandanten)
                {
                    // A tenant is checked when its managed ICCSNs contain the preselected card,
                    // e.g. tenant M1 managing ICCSN 123 is checked when row 123 is preselected;
                    // with no preselected card, no tenant is checked.
                    bool zugeordnet = firstIccsn != null && mnd.iccsns.Contains(firstIccsn);
                    content += $@"<tr><td>{HtmlText(mnd.mandantId)}</td><td class=""text-center""><input type=""checkbox"" class=""AuswahlMandant shadow"" data-id=""{konnektor.KonnektorId}"" value=""{HtmlText(mnd.mandantId)}"" {(zugeordnet ? "checked " : "")}/></td></tr>";
                }
                content += @"</tbody></table></div><div class=""col-sm-2""></div>";
            }
            return (content, null);
        }

        /// <summary>
        /// Liste der erreichbaren Konnektoren zur Auswahl (KartenVerwaltet: "Konnektorauswahl").
        /// </summary>
        public async Task<JsonResult> ShowKonnektorList()
        {
            // Only connectors with LANStatus set are offered, ordered by Bezeichnung, and each
            // checkbox carries that Bezeichnung in data-kon to identify the connector on the
            // client side.
            List<Konnektor> konnektoren = await _context.Konnektor.Where(k => k.LANStatus).OrderBy(k => k.Bezeichnung).ToListAsync();
            if (konnektoren.Count == 0)
                return Json(new { errormessage = "Es wurde kein erreichbarer Konnektor gefunden!", content = (string?)null });

            string content = @"<h6>Wählen Sie den Konnektor aus:</h6><table class=""table table-bordered""><thead><tr class=""table-header""><th>Konnektor</th><th>IP-Adresse</th><th class=""text-center"">Auswahl</th></tr></thead><tbody>";
            foreach (var kon in konnektoren)
            {
                content += $@"<tr><td>{HtmlText(kon.Bezeichnung)}</td><td>{HtmlText(kon.IPAddress)}</td><td class=""text-center""><input type=""checkbox"" class=""konToBeUsed shadow"" data-kon=""{HtmlText(kon.Bezeichnung)}"" /></td></tr>";
            }
            content += "</tbody></table>";
            return Json(new { errormessage = (string?)null, content });
        }

        /// <summary>
        /// Spielt ein vorhandenes Client-Zertifikat (PFX, Base64) für ein Clientsystem in den Konnektor ein
        /// (Konfigurationsimport "Authentifikationen").
        /// </summary>
        [NonAction]
        public async Task<JsonResult> UploadKonnektorClientCert(string bezeichnung, string benutzer, string passwort, string clientsystemid, string certBase64)
        {
            string? message = null, errormessage = null;
            try
            {
                // The connector is found by Bezeichnung, taking the first match if several share
                // it.
                Konnektor? kon = await _context.Konnektor.Where(k => k.Bezeichnung == bezeichnung).FirstOrDefaultAsync();
                if (kon == null)
                    return Json(new { message, errormessage = "Konnektor " + bezeichnung + " wurde nicht gefunden!" });

                byte[] pfx = Convert.FromBase64String(certBase64);
                // The PFX is opened without a password and as exportable, so invalid Base64 or a
                // password-protected PFX throws into the catch below. ExportCertificatePem yields
                // only the certificate, not its private key.
                X509Certificate2 certificate = new X509Certificate2(pfx, (string?)null, X509KeyStorageFlags.Exportable);
                string pem = certificate.ExportCertificatePem();

                // The vendor comes from the connector's stored ProductVendorID; without a
                // KonnektorProduktInfo entry it is null and ends in the unsupported branch.
                string? providerId = await _context.KonnektorProduktInfo.Where(p => p.KonnektorId == kon.KonnektorId).Select(p => p.ProductVendorID).FirstOrDefaultAsync();
                if (providerId == KonnektorProvider.getProviderIdSecunet() || providerId == KonnektorProvider.getProviderIdeHex())
                {
                    // This vendor addresses the client system by its internal id from
                    // KonnektorKontext and receives the original Base64 PFX as keystore, so the
                    // private key is sent along; the other vendors get only the PEM certificate.
                    string? clientsysteInternalId = await _context.KonnektorKontext.Where(k => k.KonnektorId == kon.KonnektorId).Where(k => k.ClientSystemId == clientsystemid).Select(k => k.ClientSystemInternalId).FirstOrDefaultAsync();
                    var capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(kon.IPAddress);
                    capi.CreateClient(await apiTimeout());
                    // Login and upload are chained with ||, so a failed login skips the upload,
                    // and the reason phrase of the call that failed becomes the error.
                    if (clientsysteInternalId == null)
                        errormessage = "Interne ClientsystemId nicht gefunden.";
                    else if (!await capi.BenutzerAnmelden(benutzer, passwort)
                        || !await capi.ClientsystemZertifikatAnlegen(clientsysteInternalId, new APIModelSecunet.CAPIClientSystemCertificate { generateNew = false, keystore = certBase64, cryptType = "ECC" }))
                        errormessage = "Konnektor \"" + bezeichnung + "\": " + capi.GetReasonPhrase(true);
                }
                else if (providerId == KonnektorProvider.getProviderIdKoCo())
                {
                    var capikoco = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(kon.IPAddress);
                    capikoco.CreateClient(await apiTimeout());
                    if (!await capikoco.Login(benutzer, passwort) || !await capikoco.ClientsystemZertifikatUpload(clientsystemid, pem))
                        errormessage = "Konnektor \"" + bezeichnung + "\": " + capikoco.GetReasonPhrase(true);
                }
                else if (providerId == KonnektorProvider.getProviderIdRise())
                {
                    var capirise = new RiseConnector.CAPIControllers.CAPIBibliothekRise(kon.IPAddress);
                    capirise.CreateClient(await apiTimeout());
                    if (!await capirise.Login(benutzer, passwort) || !await capirise.DownloadClientzertifikate())
                        errormessage = "Konnektor \"" + bezeichnung + "\": " + capirise.getReasonPhrase(true);
                    else
                    {
                        // The existing client certificates are downloaded first and the new one is
                        // appended, because the upload sends the whole list; an existing entry for
                        // the same client system is kept in that list.
                        List<APIModelRise.CAPIJsonRiseClientCertificate> clientCertificates = capirise.getClientCertList() ?? new();
                        clientCertificates.Add(new APIModelRise.CAPIJsonRiseClientCertificate { clientSystemId = clientsystemid, pemCertificate = pem });
                        if (!await capirise.UploadClientzertifikat(clientCertificates))
                            errormessage = "Konnektor \"" + bezeichnung + "\": " + capirise.getReasonPhrase(true);
                    }
                }
                else
                {
                    errormessage = "Konnektorhersteller wird nicht unterstützt!";
                }

                // Success is reported only when no branch set an error, and the validity end comes
                // from the certificate's NotAfter.
                if (errormessage == null)
                    message = $"Das Client-Zertifikat für das Clientsystem \"{HtmlText(clientsystemid)}\" wurde in den Konnektor \"{HtmlText(bezeichnung)}\" übertragen. Es ist gültig bis {certificate.NotAfter:dd.MM.yyyy HH:mm:ss}.";
            }
            catch (Exception ex)
            {
                // Failures such as invalid Base64 or an unreadable PFX end here, reported with the
                // innermost exception's message.
                errormessage = ex.GetBaseException().Message;
            }
            return Json(new { message, errormessage });
        }
    }
}
