/*
 * Implements three konnektor operations for the web UI: an HTML fragment listing SMC-B cards and
 * Mandanten, a reboot, and Secunet data and configuration exports. The public actions
 * ShowSMCBsInKonnektor and RebootKonnektor look up a konnektor in _context by its Bezeichnung and
 * read its KonnektorProduktInfo. They then pick a vendor-specific helper from ProductVendorID and
 * wrap the helper's result tuple into a JSON response. Every vendor helper first creates a CAPI
 * client with apiTimeout(), then logs in with the konnektor's stored Benutzer and Passwort before
 * the actual call, and on failure reports the client's reason phrase. The two export methods
 * return byte arrays: one serialises the Secunet infomodell plus caller-supplied client
 * authentications as JSON, the other downloads a complete system backup protected by a freshly
 * generated password.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using KoCoConnector.APIModel;
using KoCoConnector.CAPIControllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.EntityFrameworkCore;
using RiseConnector.APIModel;
using RiseConnector.CAPIControllers;
using SecunetConnectorAPI.CAPIControllers;
using APISecunetConnector.APIModel;
using TerminalManagementsystem.Data;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        /// <summary>
        /// Turns any value into display text for the generated markup: Convert.ToString yields an
        /// empty string for null, and the result is HTML-encoded so that values read from the
        /// konnektor show as text rather than being parsed as tags or attributes. Every dynamic
        /// value below that goes into cell text or an attribute passes through here.
        /// </summary>
        private static string HtmlText(object? value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value)) ?? string.Empty;
        }

        /// <summary>
        /// Builds the SMC-B selection fragment for a KoCo konnektor. Exactly one of the two
        /// returned strings is non-null: content when at least one SMC-B exists, otherwise an
        /// errormessage naming the first check that failed (no infomodell, no card list, no SMC-B).
        /// The card table comes first; a Mandant table follows whose checkboxes reflect the card
        /// that is preselected in the card table.
        /// </summary>
        private async Task<

                (string? smcbcontent,
                 string? errormessage)

                   > ShowSMCBsInKoCoKonnektor(
                BRIRENEX.Konnektor.Models.Konnektor konnektor,
                string? iccsn)
        {
            string? errormessage = null;
            string? content = null;

            (CAPIJsonKoCoInfomodell? infomodell,
                    List<CAPIJsonKoCoKARTE>? karten)

                        = await GetInfoModellAndCardsFromKoCoKonnektor(konnektor);

            if (infomodell != null)
            {
                if (karten != null)
                {
                    // Only entries whose TYPE is exactly "SMC-B" are kept. The count of this
                    // filtered list chooses the heading wording and triggers the "no active
                    // SMC-Bs" error when it is zero.
                    karten = karten.Where(k => k.TYPE == "SMC-B").ToList();
                    if (karten.Count > 0)
                    {
                        // Holds the ICCSN of the card whose checkbox is rendered as checked; the
                        // Mandant table uses it. If a requested iccsn matches no card it stays
                        // null, and the Mandant lookup then matches only SMBEN entries with a null
                        // ICCSN. If several cards qualify, the last one wins.
                        string? firstIccsn = null;

                        // Singular heading for one card, otherwise the count is written into the
                        // heading, e.g. "3 aktive SMC-Bs wurden ...".
                        if (karten.Count == 1)
                        {
                            content = $@"<h6>Eine aktive SMC-B wurde im Konnektor {HtmlText(konnektor.Bezeichnung)} gefunden:</h6>";
                        }
                        else
                        {
                            content = $@"<h6>{karten.Count} aktive SMC-Bs wurden im Konnektor {HtmlText(konnektor.Bezeichnung)} gefunden:</h6>";
                        }

                        content += @"<table class=""table table-responsive text-center table-bordered"">";
                        content += @"<thead>";
                        content += @"<tr class=""table-header"">";
                        content += @"<th>Kartentyp</th>";
                        content += @"<th>ICCSN</th>";
                        content += @"<th>Ablauf</th>";
                        content += @"<th>Bezeichnung</th>";
                        content += @"<th>Kartenhalter</th>";
                        content += @"<th>Kartenterminal</th>";
                        content += @"<th>Slot</th>";
                        content += @"<th>Welche Karte?</th>";
                        content += @"</tr>";
                        content += @"</thead>";
                        content += @"<tbody>";
                        foreach (var karte in karten)
                        {
                            content += "<tr>";
                            content += @"<td>" + HtmlText(karte.TYPE) + @"</td>";
                            content += @"<td>" + HtmlText(karte.ICCSN) + @"</td>";
                            content += @"<td>" + HtmlText(karte.CERTEXPIRATIONDATE) + @"</td>";
                            // The default name offered in the editable Bezeichnung field is the ID
                            // of the SMBEN entry with the same ICCSN. Cards without such an entry
                            // get the fallback "SMCB".
                            var smcbname = infomodell.SMBEN
                                                     .Where(s => s.ICCSN == karte.ICCSN)
                                                     .Select(s => s.ID)
                                                     .FirstOrDefault();
                            if (smcbname == null)
                            {
                                smcbname = "SMCB";
                            }
                            content += @"<td><input type=""text"" class=""bezeichnung form-control shadow"" placeholder=""Bezeichnung..."" value=""" + HtmlText(smcbname) + @"""/></td>";
                            content += @"<td>" + HtmlText(karte.CARDHOLDERNAME) + @"</td>";
                            content += @"<td>" + HtmlText(karte.CT_HOSTNAME) + @"</td>";
                            content += @"<td>" + HtmlText(karte.SLOTNO) + @"</td>";
                            // && binds tighter than ||, so a card is preselected when no iccsn was
                            // requested and it is the first card, or when its ICCSN equals the
                            // requested one. Example: cards A and B with iccsn null selects A;
                            // with iccsn "B" it selects B. With iccsn null, a card whose ICCSN is
                            // null also matches the second test.
                            if (iccsn == null && karte == karten.First() || karte.ICCSN == iccsn)
                            {
                                // The checkbox carries the KonnektorId in data-id and the card's
                                // ICCSN as its value, so a selection can be tied back to both the
                                // konnektor and the card.
                                content += $@"<td class=""text-center""><input type=""checkbox"" class=""AuswahlSMCB shadow"" data-id=""{konnektor.KonnektorId}"" value=""{HtmlText(karte.ICCSN)}"" checked /></td>";
                                firstIccsn = karte.ICCSN;
                            }
                            else
                            {
                                content += $@"<td><input type=""checkbox"" class=""AuswahlSMCB shadow"" data-id=""{konnektor.KonnektorId}"" value=""{HtmlText(karte.ICCSN)}"" /></td>";
                            }
                            content += "</tr>";
                        }
                        content += @"</tbody>";
                        content += @"</table>";

                        // The Mandant section is written only when the infomodell lists at least
                        // one Mandant; otherwise content ends after the card table.
                        if (infomodell != null && infomodell.MANDANTEN.Count() > 0)
                        {
                            content += @"<hr/>";
                            content += @"<div class=""row"">";
                            content += @"<div class=""col-sm-3""></div>";
                            content += @"<div class=""col-sm-6"">";
                            content += $@"<h6>{infomodell.MANDANTEN.Count()} Mandanten wurden gefunden:</h6>";
                            content += @"<table class=""table table-bordered"">";
                            content += @"<thead>";
                            content += @"<tr class=""table-header"">";
                            content += @"<th>Mandant</th>";
                            content += @"<th class=""text-center"">Zugeordnet</th>";
                            content += @"</tr>";
                            content += @"</thead>";
                            content += @"<tbody>";
                            foreach (var mnd in infomodell.MANDANTEN)
                            {
                                content += "<tr>";
                                content += @"<td>" + HtmlText(mnd.ID) + @"</td>";
                                // Resolves the SMBEN ID of the preselected card. The value is the
                                // same for every Mandant in the loop, and it is null when
                                // firstIccsn matches no entry.
                                string smcbid = infomodell.SMBEN
                                                        .Where(s => s.ICCSN == firstIccsn)
                                                        .Select(s => s.ID)
                                                        .FirstOrDefault();

                                // SMB2M links a Mandant (ID_L) to an SMC-B (ID_R), and the
                                // Mandant's checkbox is checked when such a link exists for the
                                // preselected card. Example: Mandant M1, smcbid S1 and an SMB2M
                                // entry {ID_L = M1, ID_R = S1} give a checked box; with smcbid
                                // null, no Mandant is checked.
                                if (infomodell.SMB2M.Where(s => s.ID_L == mnd.ID).Where(s => s.ID_R == smcbid).Count() > 0)
                                {
                                    content += $@"<td class=""text-center""><input type=""checkbox"" class=""AuswahlMandant shadow"" data-id=""{konnektor.KonnektorId}"" value=""{HtmlText(mnd.ID)}"" checked /></td>";
                                }
                                else
                                {
                                    content += $@"<td class=""text-center""><input type=""checkbox"" class=""AuswahlMandant shadow"" data-id=""{konnektor.KonnektorId}"" value=""{HtmlText(mnd.ID)}"" /></td>";
                                }
                                content += "</tr>";
                            }
                            content += @"</tbody>";
                            content += @"</table>";
                            content += @"</div>";
                            content += @"<div class=""col-sm-2""></div>";
                        }
                    }
                    else
                    {
                        // Reached when the konnektor returned cards but none of type SMC-B.
                        errormessage = @"Es wurden keine aktiven SMC-Bs gefunden!";
                    }
                }
                else
                {
                    errormessage = @"Es konnten keine Karten gefunden werden!";
                }
            }
            else
            {
                errormessage = @"Es wurde kein Infomodell ermittelt!";
            }

            return (content, errormessage);
        }

        /// <summary>
        /// JSON action returning {errormessage, content}. Only konnektors with LANStatus set are
        /// looked up, so a konnektor whose LANStatus is false is reported as not found. When
        /// ProductVendorID matches none of the known vendors, both fields stay null.
        /// </summary>
        public async Task<IActionResult> ShowSMCBsInKonnektor(string? kon, string? iccsn)
        {
            string? errormessage = null;
            string? content = null;

            if (kon != null)
            {
                BRIRENEX.Konnektor.Models.Konnektor? konnektor =
                        await _context.Konnektor
                            .Where(k => k.Bezeichnung == kon)
                            .Where(k => k.LANStatus)
                            .FirstOrDefaultAsync();

                if (konnektor != null)
                {
                    KonnektorProduktInfo? prodinfo =
                            await _context.KonnektorProduktInfo
                                .Where(k => k.KonnektorId == konnektor.KonnektorId)
                                .FirstOrDefaultAsync();

                    if (prodinfo != null)
                    {
                        // Secunet and eHex konnektors share the Secunet implementation; Rise and
                        // KoCo each have their own.
                        if (prodinfo.ProductVendorID == KonnektorProvider.getProviderIdSecunet()
                            || prodinfo.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                        {
                            (content, errormessage) = await ShowSMCBsInSecunetKonnektor(konnektor, iccsn);
                        }
                        else if (prodinfo.ProductVendorID == KonnektorProvider.getProviderIdRise())
                        {
                            (content, errormessage) = await ShowSMCBsInRiseKonnektor(konnektor, iccsn);
                        }
                        else if (prodinfo.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                        {
                            (content, errormessage) = await ShowSMCBsInKoCoKonnektor(konnektor, iccsn);
                        }
                    }
                    else
                    {
                        // The message uses the requested name kon, which equals the found
                        // konnektor's Bezeichnung.
                        errormessage = $@"Keine Produktinformation zum Konnektor {kon} gefunden!";
                    }
                }
                else
                {
                    errormessage = $@"Der Konnektor {kon} wurde nicht gefunden!";
                }
            }
            else
            {
                errormessage = $@"Der Konnektor wurde nicht angegeben!";
            }

            return Json(new
            {
                errormessage = errormessage,
                content = content,
            });
        }

        /// <summary>
        /// Reboots a KoCo konnektor in two steps: Login, and only if it succeeds, Reboot. Exactly
        /// one of the returned strings is set. Success yields "Neustart initiiert" with the
        /// konnektor's Bezeichnung, and a failure in either step yields that Bezeichnung followed
        /// by GetReasonPhrase(true) of the client.
        /// </summary>
        public async Task<(
                            string? message,
                            string? errormessage
                           )
                        > RebootKoCoKonnektor(BRIRENEX.Konnektor.Models.Konnektor con)
        {
            string? message = null;
            string? errormessage = null;

            CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(con.IPAddress);
            capi.CreateClient(await apiTimeout());
            bool success = await capi.Login(con.Benutzer, con.Passwort);
            if (success)
            {
                success = await capi.Reboot();
                if (success)
                {
                    message = $"Konnektor \"{con.Bezeichnung}\": Neustart initiiert.";
                }
                else
                {
                    errormessage = $"Konnektor \"{con.Bezeichnung}\": " + capi.GetReasonPhrase(true);
                }
            }
            else
            {
                errormessage = $"Konnektor \"{con.Bezeichnung}\": " + capi.GetReasonPhrase(true);
            }

            return (message, errormessage);
        }

        /// <summary>
        /// Same login-then-reboot sequence and result shape as the KoCo variant, using the Rise
        /// client, whose reason-phrase method is getReasonPhrase.
        /// </summary>
        public async Task<(
                            string? message,
                            string? errormessage
                           )
                        > RebootRiseKonnektor(BRIRENEX.Konnektor.Models.Konnektor con)
        {
            string? message = null;
            string? errormessage = null;

            CAPIBibliothekRise capi = new CAPIBibliothekRise(con.IPAddress);
            capi.CreateClient(await apiTimeout());
            bool success = await capi.Login(con.Benutzer, con.Passwort);
            if (success)
            {
                success = await capi.Reboot();
                if (success)
                {
                    message = $"Konnektor \"{con.Bezeichnung}\": Neustart initiiert.";
                }
                else
                {
                    errormessage = $"Konnektor \"{con.Bezeichnung}\": " + capi.getReasonPhrase(true);
                }
            }
            else
            {
                errormessage = $"Konnektor \"{con.Bezeichnung}\": " + capi.getReasonPhrase(true);
            }

            return (message, errormessage);
        }

        /// <summary>
        /// Same sequence for Secunet (and eHex) konnektors: BenutzerAnmelden logs in, then
        /// SystemNeuStart requests the restart. The failure text comes from GetReasonPhrase(true)
        /// after whichever step failed.
        /// </summary>
        public async Task<(
                            string? message,
                            string? errormessage
                           )
                        > RebootSecunetKonnektor(BRIRENEX.Konnektor.Models.Konnektor con)
        {
            string? message = null;
            string? errormessage = null;

            CAPIBibliothekSecunet capi = new CAPIBibliothekSecunet(con.IPAddress);
            capi.CreateClient(await apiTimeout());
            bool success = await capi.BenutzerAnmelden(con.Benutzer, con.Passwort);
            if (success)
            {
                success = await capi.SystemNeuStart();
                if (success)
                {
                    message = $"Konnektor \"{con.Bezeichnung}\": Neustart initiiert.";
                }
                else
                {
                    errormessage = $"Konnektor \"{con.Bezeichnung}\": " + capi.GetReasonPhrase(true);
                }
            }
            else
            {
                errormessage = $"Konnektor \"{con.Bezeichnung}\": " + capi.GetReasonPhrase(true);
            }

            return (message, errormessage);
        }

        /// <summary>
        /// JSON action returning {errormessage, message}. Unlike ShowSMCBsInKonnektor it does not
        /// filter on LANStatus, so a reboot is attempted for any konnektor with a matching
        /// Bezeichnung. An unknown vendor leaves both fields null.
        /// </summary>
        public async Task<IActionResult> RebootKonnektor(string? kon)
        {
            string? errormessage = null;
            string? message = null;
            if (kon != null)
            {
                BRIRENEX.Konnektor.Models.Konnektor? konnektor =
                        await _context.Konnektor
                            .Where(k => k.Bezeichnung == kon)
                            .FirstOrDefaultAsync();

                if (konnektor != null)
                {
                    KonnektorProduktInfo? prodinfo =
                            await _context.KonnektorProduktInfo
                                .Where(k => k.KonnektorId == konnektor.KonnektorId)
                                .FirstOrDefaultAsync();

                    if (prodinfo != null)
                    {
                        if (prodinfo.ProductVendorID == KonnektorProvider.getProviderIdSecunet()
                            || prodinfo.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                        {
                            (message, errormessage) = await RebootSecunetKonnektor(konnektor);
                        }
                        else if (prodinfo.ProductVendorID == KonnektorProvider.getProviderIdRise())
                        {
                            (message, errormessage) = await RebootRiseKonnektor(konnektor);
                        }
                        else if (prodinfo.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                        {
                            (message, errormessage) = await RebootKoCoKonnektor(konnektor);
                        }
                    }
                    else
                    {
                        errormessage = $@"Keine Produktinformation zum Konnektor {kon} gefunden!";
                    }
                }
                else
                {
                    errormessage = $@"Der Konnektor {kon} wurde nicht gefunden!";
                }
            }
            else
            {
                errormessage = $@"Der Konnektor wurde nicht angegeben!";
            }

            return Json(new
            {
                errormessage = errormessage,
                message = message,
            });
        }

        /// <summary>
        /// Produces a JSON export of a Secunet konnektor's configuration: log in, export the
        /// infomodell, then flatten the backup into contexts, card terminals and SMC-B cards, plus
        /// the client authentications passed in by the caller. On any failure the byte array is
        /// empty and the second element holds the reason.
        /// </summary>
        public async Task<(byte[] content, string? errormessage)> ExportDataSecunetKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, List<KonnektorClientConnection> clientauths)
        {
            // The same empty array is returned on every failure path, so callers must check
            // errormessage rather than the data to detect an error.
            byte[] nbytes = new byte[0];
            CAPIInfomodellBackup backup = new CAPIInfomodellBackup();
            CAPIBibliothekSecunet capi = new CAPIBibliothekSecunet(con.IPAddress);
            // Client creation and apiTimeout() run before the try block, so exceptions from them
            // are not turned into an error message here.
            capi.CreateClient(await apiTimeout());

            try
            {
                bool success = await capi.BenutzerAnmelden(con.Benutzer, con.Passwort);
                if (success)
                {
                    success = await capi.InfomodellExportieren();
                    if (success)
                    {
                        backup = capi.GetInfomodellBackup();
                    }
                    else
                    {
                        // Export failed after a successful login: the client's reason phrase is
                        // returned instead of data.
                        return (nbytes, capi.GetReasonPhrase(true));
                    }
                }
                else
                {
                    return (nbytes, capi.GetReasonPhrase(true));
                }

                List<KonnektorKontextExport> kontexte = new List<KonnektorKontextExport>();
                List<KonnektorKartenterminalExport> kartenterminals = new List<KonnektorKartenterminalExport>();
                List<KonnektorKartenExport> karten = new List<KonnektorKartenExport>();

                // For each Aufrufkontext the client system, Arbeitsplatz and Mandant are resolved
                // from their internal IDs with First(). A dangling ID throws, which the catch
                // below converts into an error message for the whole export.
                foreach (var aufrufkontext in backup.aufrufkontexte)
                {
                    string client = backup.clientSystems.Where(c => c.internalId == aufrufkontext.clientSystemInternalId).Select(c => c.clientSystemId).First();
                    CAPIArbeitsplatz arbeitsplatz = backup.arbeitsplaetze.Where(a => a.internalId == aufrufkontext.arbeitsplatzInternalId).First();
                    CAPIMandant mandant = backup.mandanten.Where(m => m.internalId == aufrufkontext.mandantInternalId).First();
                    // A card terminal is exported when it is assigned to the context's Mandant and
                    // is also local or remote at its Arbeitsplatz. The CtId check keeps each
                    // terminal once across all contexts, and IDs with no entry in kartenTerminals
                    // are skipped.
                    foreach (var ctid in mandant.assignedCardTerminalInternalIds)
                    {
                        if (arbeitsplatz.localCardTerminalInternalIds.Contains(ctid)
                            || arbeitsplatz.remoteCardTerminalInternalIds.Contains(ctid))
                        {
                            if (!kartenterminals.Select(c => c.CtId).Contains(ctid))
                            {
                                CAPIKartenterminalBackup? ct = backup.kartenTerminals.Where(c => c.internalId == ctid).FirstOrDefault();
                                if (ct != null)
                                {
                                    kartenterminals.Add(new KonnektorKartenterminalExport
                                    {
                                        KartenterminalName = ct.hostname,
                                        MACAdresse = ct.macAddress,
                                        CtId = ct.internalId,

                                    });
                                }
                            }
                        }
                    }
                    string mandantid = mandant.mandantId;
                    string arbeitsplatzid = arbeitsplatz.arbeitsplatzId;
                    // The terminal lists hold internal IDs, not hostnames. Local and remote lists
                    // are restricted to terminals assigned to the Mandant, and the remote-PIN list
                    // is limited to entries for this context's Arbeitsplatz.
                    kontexte.Add(new KonnektorKontextExport
                    {
                        MandantId = mandantid,
                        ClientSystemId = client,
                        ArbeitsplatzId = arbeitsplatzid,

                        LokalKartenterminals = arbeitsplatz.localCardTerminalInternalIds.Where(c => mandant.assignedCardTerminalInternalIds.Contains(c)).ToList(),
                        RemoteKartenterminals = arbeitsplatz.remoteCardTerminalInternalIds.Where(c => mandant.assignedCardTerminalInternalIds.Contains(c)).ToList(),
                        RemotePinKartenterminals = mandant.remotePinCardTerminals.Where(a => a.arbeitsplatzInternalId == aufrufkontext.arbeitsplatzInternalId).Select(c => c.cardTerminalInternalId).ToList(),
                    });
                }

                foreach (CAPIMandant mandant in backup.mandanten)
                {
                    // Cards are merged by ICCSN across tenants, also those without a context, so
                    // an SMC-B managed by several tenants appears once, and each tenant ID is
                    // added only once.
                    foreach (var smcb in mandant.managedSmbs)
                    {
                        KonnektorKartenExport? kk = karten.Where(k => k.Icssn == smcb.iccsn).FirstOrDefault();
                        if (kk == null)
                        {
                            // Kartentyp is always "SMCB" because only each Mandant's managedSmbs
                            // are read. The first Mandant seen for an ICCSN starts the MandantIds
                            // list.
                            karten.Add(new KonnektorKartenExport
                            {
                                Icssn = smcb.iccsn,
                                Kartentyp = "SMCB",
                                MandantIds = new List<string> { mandant.mandantId },
                            });
                        }
                        else
                        {
                            if (!kk.MandantIds.Contains(mandant.mandantId))
                            {
                                kk.MandantIds.Add(mandant.mandantId);
                            }
                        }
                    }

                }

                List<KonnektorClientAuthentifikationExport> authentifizierungen = new List<KonnektorClientAuthentifikationExport>();
                // Authentication entries come from the caller, not from the konnektor backup. They
                // are copied field by field, including the client password, so they appear in the
                // exported JSON.
                foreach (var auth in clientauths)
                {
                    authentifizierungen.Add(new KonnektorClientAuthentifikationExport
                    {
                        ClientSystemId = auth.ClientSystemId,
                        ClientZertifikat = auth.ClientCert,
                        ClientBenutzer = auth.ClientUser,
                        ClientPasswort = auth.ClientPasswort,
                    });
                }

                KonnektorExport ke = new KonnektorExport
                {
                    Kontexte = kontexte,
                    Kartenterminals = kartenterminals,
                    Karten = karten,
                    Authentifikationen = authentifizierungen,
                };

                // Null properties are omitted from the output and the JSON is indented; the UTF-8
                // bytes of this text are the export result.
                string json = System.Text.Json.JsonSerializer.Serialize(ke,
                        new JsonSerializerOptions
                        {
                            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                            WriteIndented = true,
                        });

                byte[] fbytes = Encoding.UTF8.GetBytes(json);

                return (fbytes, null);
            }
            catch (Exception e)
            {
                // Any exception inside the export becomes an error message prefixed with the
                // konnektor's IP address, not its Bezeichnung, with an empty byte array.
                return (nbytes, $"Konnektor \"{con.IPAddress}\": {e.Message}");
            }
        }

        /// <summary>
        /// Downloads a complete system backup of a Secunet konnektor. After login a random
        /// 20-character password is generated and sent with the backup request, and on success the
        /// downloaded stream is returned together with that password, because the password exists
        /// only in this method. On failure, data is empty and passw is null.
        /// </summary>
        public async Task<(byte[] data, string? passw, string? errormessage)> GetConfigSecunetKonnektor(BRIRENEX.Konnektor.Models.Konnektor con)
        {
            byte[] nbytes = new byte[0];

            CAPIBibliothekSecunet capi = new CAPIBibliothekSecunet(con.IPAddress);
            capi.CreateClient(await apiTimeout());

            bool success = await capi.BenutzerAnmelden(con.Benutzer, con.Passwort);
            if (success)
            {
                string passw = Password.RandomPassword(20);
                CAPIBackupRequest cbuc = new CAPIBackupRequest();
                cbuc.passwort = passw;
                // "KOMPLETT" requests the full backup scope.
                cbuc.umfang = "KOMPLETT";
                success = await capi.SystemBackupErstellen(cbuc);
                if (success)
                {
                    // The download stream is read completely into memory, so the whole backup is
                    // held as one byte array.
                    Stream? sr = capi.GetDownloadstream();

                    using (var ms = new MemoryStream())
                    {
                        sr.CopyTo(ms);
                        return (ms.ToArray(), passw, null);
                    }
                }
            }
            else
            {
                // Login failure reports the client's reason phrase.
                return (nbytes, null, capi.GetReasonPhrase(true));
            }

            // Reached only when login succeeded but SystemBackupErstellen did not. The result then
            // carries a generic message instead of the reason phrase and no password.
            return (nbytes, null, "Es wurden keine Daten geliefert!");
        }

#pragma warning restore CS8632
    }
}
