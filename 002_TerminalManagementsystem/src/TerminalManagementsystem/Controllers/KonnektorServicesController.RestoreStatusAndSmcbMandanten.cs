/*
 * Drives the restore of a stored configuration backup onto connectors from three vendors, checks
 * the connector afterwards, and looks up which mandants manage a given SMC-B card. Each Apply
 * method logs in with the connector's stored credentials, sends the backup from a shared
 * RestoreState, and returns a success text or an error text, never both. ApplySecunetSicherung
 * writes the selected terminal MACs into that RestoreState, and RestoreConfigStatus later reads
 * them to compare against the terminals the connector reports. ApplyKoCoSicherung also stores its
 * preparation results in the state and may return an HTML terminal list instead of finishing.
 * GetSMCBMandanten picks the vendor-specific lookup from the connector's product vendor ID.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Xml.XPath;
using KoCoConnector.CAPIControllers;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using MimeKit;
using MimeKit.Encodings;
using QRCoder;
using RiseConnector;
using RiseConnector.CAPIControllers;
using SecunetConnectorAPI.CAPIControllers;
using BRIRENEX.Backup;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        /// <summary>
        /// Restores in four steps: log in, upload the archive for verification only, narrow the
        /// terminal list, then upload it again with the chosen terminals. A null kts means every
        /// terminal stored in the state is restored. Any failed step returns its reason phrase as
        /// the error, and nothing after it runs.
        /// </summary>
        private async Task<(string ok, string err)> ApplyRiseSicherung(BRIRENEX.Konnektor.Models.Konnektor con, RestoreState state, List<string> kts)
        {
            RiseConnector.CAPIControllers.CAPIBibliothekRise capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(con.IPAddress);
            capi.CreateClient(await apiTimeout());
            if (!await capi.Login(con.Benutzer, con.Passwort))
            {
                return (null, capi.getReasonPhrase(true));
            }

            // The stored backup bytes are read as UTF-8 text and passed on as the archive string,
            // with no encoding done here, so BackupFile has to already hold that text form.
            RiseConnector.APIModel.CAPIJsonRiseArchive archive = new RiseConnector.APIModel.CAPIJsonRiseArchive
            {
                base64EncodedArchive = System.Text.Encoding.UTF8.GetString(state.BackupFile),
                password = state.Password
            };
            if (!await capi.UploadArchiveFileVerify(archive))
            {
                return (null, capi.getReasonPhrase(true));
            }
            RiseConnector.APIModel.CAPIJsonRiseArchiveVerified verified = capi.getArchiveFileVerified();
            // A null verification result is treated like a failed one, so a missing response never
            // leads to the real upload.
            if (verified == null || !verified.verificationPassed)
            {
                return (null, "Die Verifizierung der Sicherung durch den Konnektor ist fehlgeschlagen. Die Sicherung wurde nicht eingespielt.");
            }
            // With kts = ["A","C"] and CardTerminalIds = ["A","B"], the selection is ["A"]; with
            // kts null it is the full list ["A","B"].
            List<string> terminalAuswahl = kts == null ? state.CardTerminalIds : state.CardTerminalIds.Where(id => kts.Contains(id)).ToList();
            // Only rejects a selection that matched nothing while the backup did list terminals.
            // If CardTerminalIds is empty, the restore goes ahead with an empty selection.
            if (kts != null && state.CardTerminalIds.Count > 0 && terminalAuswahl.Count == 0)
            {
                return (null, "Keines der ausgewählten Kartenterminals wurde in der Sicherung gefunden. Bitte die Sicherung erneut prüfen.");
            }

            // Reuses the archive text and password from the verified upload, so the connector
            // receives exactly what it verified.
            RiseConnector.APIModel.CAPIJsonRiseArchiveVerify einspielung = new RiseConnector.APIModel.CAPIJsonRiseArchiveVerify
            {
                base64EncodedArchive = archive.base64EncodedArchive,
                password = archive.password,
                selectedCardTerminals = terminalAuswahl
            };
            if (await capi.UploadArchiveFile(einspielung))
            {
                return ("Konnektor \"" + con.Bezeichnung + "\": Sicherung erfolgreich eingespielt. Der Konnektor wird neu gestartet.", null);
            }
            return (null, capi.getReasonPhrase(true));
        }

        /// <summary>
        /// Runs the Secunet restore as a three-call handshake on SystemBackupEinspielen, sending
        /// the same backup each time. The first call with no token must answer 300, the second with
        /// token and password must answer 418, and the third with the terminal IDs must answer 204.
        /// Any other status ends with the library's reason phrase. On success it records the
        /// selected MACs and count in the state, waits, and asks for a restart.
        /// </summary>
        private async Task<(string ok, string err)> ApplySecunetSicherung(BRIRENEX.Konnektor.Models.Konnektor con, RestoreState state, List<string> kts)
        {
            SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(con.IPAddress);
            capi.CreateClient(await apiTimeout());

            if (!await capi.BenutzerAnmelden(con.Benutzer, con.Passwort))
            {
                return (null, capi.GetReasonPhrase(true));
            }

            // Erster Aufruf liefert den Bestätigungstoken (HTTP 300),
            // der zweite bestätigt mit dem Passwort (HTTP 418).
            int status = await capi.SystemBackupEinspielen(null, null, state.BackupFile, null);
            if (status != 300)
            {
                return (null, capi.GetReasonPhrase(true));
            }
            // The token read after the 300 answer is needed for both later calls, so it must be
            // fetched before the next request replaces the library's state.
            string token = capi.GetConfirmationToken();
            status = await capi.SystemBackupEinspielen(token, state.Password, state.BackupFile, null);
            if (status != 418)
            {
                return (null, capi.GetReasonPhrase(true));
            }

            // KT-Auswahl: die Sicherung wird mit der Liste der gewünschten
            // Terminals eingespielt (HTTP 204). Die MACs der ausgewählten Terminals
            // werden für den späteren Abgleich festgehalten.
            List<APISecunetConnector.APIModel.CAPIKartenterminal> stKts = capi.GetKartenterminals() ?? new List<APISecunetConnector.APIModel.CAPIKartenterminal>();
            // Collects two lists together: terminalIds for the final call, and ausgewaehlteMacs
            // for the later check in RestoreConfigStatus. Terminals without a MAC are restored but
            // cannot be counted there.
            List<string> terminalIds = new List<string>();
            List<string> ausgewaehlteMacs = new List<string>();
            foreach (APISecunetConnector.APIModel.CAPIKartenterminal stKt in stKts)
            {
                if (kts == null || kts.Contains(stKt.internalId))
                {
                    terminalIds.Add(stKt.internalId);
                    if (!string.IsNullOrEmpty(stKt.macAddress))
                    {
                        ausgewaehlteMacs.Add(stKt.macAddress);
                    }
                }
            }
            // Same guard as in the Rise path. A null kts, or an empty terminal list from the
            // connector, never counts as an empty selection.
            if (kts != null && stKts.Count > 0 && terminalIds.Count == 0)
            {
                return (null, "Keines der ausgewählten Kartenterminals wurde in der Sicherung gefunden. Bitte die Sicherung erneut prüfen.");
            }
            int status2 = await capi.SystemBackupEinspielen(token, state.Password, state.BackupFile, terminalIds);
            if (status2 != 204)
            {
                return (null, capi.GetReasonPhrase(true));
            }

            // Writing these values only after the 204 answer means RestoreConfigStatus compares
            // only against a backup that was actually sent. BackupKtAnzahl becomes non-negative
            // here, which is the condition that check looks for.
            state.BackupKtMacs = ausgewaehlteMacs;
            state.BackupKtAnzahl = terminalIds.Count;

            // Waits five seconds before requesting the restart. A failed restart call still counts
            // as success, with a message that the restart may need to be done separately.
            await Task.Delay(5000);
            if (await capi.SystemNeuStart())
            {
                return ("Konnektor \"" + con.Bezeichnung + "\": Sicherung eingespielt und Neustart eingeleitet.", null);
            }
            return ("Konnektor \"" + con.Bezeichnung + "\": Sicherung eingespielt, der Neustart muss eventuell getrennt durchgeführt werden.", null);
        }

        /// <summary>
        /// Restores KoCo backups in two stages and returns a third value, listHtml. When ok and err
        /// are both null, the caller has to show listHtml so the user can pick terminals before the
        /// import is finished. The preparation call stores CfgReference, fingerprint and CT IDs in
        /// the state so that a later call can complete the import.
        /// </summary>
        private async Task<(string ok, string err, string listHtml)> ApplyKoCoSicherung(BRIRENEX.Konnektor.Models.Konnektor con, RestoreState state, List<string> kts)
        {
            KoCoConnector.CAPIControllers.CAPIBibliothekKoCo capi = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(con.IPAddress);
            capi.CreateClient(await apiTimeout());
            if (!await capi.Login(con.Benutzer, con.Passwort))
            {
                return (null, capi.GetReasonPhrase(true), null);
            }

            // Vorbereitung liefert CfgReference, CT-IDs und Fingerprint.
            KoCoConnector.APIModel.CAPIJsonKoCoImportConfigRequest1? request1 = new KoCoConnector.APIModel.CAPIJsonKoCoImportConfigRequest1 { ImportPw = state.Password };
            // A null preparation result is the only failure signal here, and the library's reason
            // phrase becomes the error.
            KoCoConnector.APIModel.CAPIJsonKoCoImportConfigResponse3? vorbereitet = await capi.ImportSicherungVorbereiten(request1, state.BackupFile);
            if (vorbereitet == null) return (null, capi.GetReasonPhrase(true), null);
            state.KoCoCfgReference = vorbereitet.CfgReference;
            state.KoCoFingerprint = vorbereitet.Konnektor_C_SAK_AUT_FINGERPRINT;
            // A missing CT_CONFIGS list becomes an empty list, so the count check below also
            // covers backups without terminal configuration.
            state.KoCoCtIds = vorbereitet.CT_CONFIGS != null ? vorbereitet.CT_CONFIGS.Select(c => c.CTID).ToList() : new List<string>();
            // With no terminals in the backup, the import is finished at once with an empty
            // CT_CONFIGS list, and no selection is offered.
            if (state.KoCoCtIds.Count == 0)
            {
                KoCoConnector.APIModel.CAPIJsonKoCoImportConfigRequest4 request4ohne = new KoCoConnector.APIModel.CAPIJsonKoCoImportConfigRequest4 { CT_CONFIGS = new List<KoCoConnector.APIModel.CAPIJsonKoCoImportCTID>(), CfgReference = state.KoCoCfgReference, Konnektor_C_SAK_AUT_FINGERPRINT = state.KoCoFingerprint };
                // The reference is cleared from the state before the finishing call, so it is gone
                // whether that call succeeds or fails. The request object above already holds a
                // copy of it.
                state.KoCoCfgReference = null;
                if (await capi.ImportSicherungAbschliessen(request4ohne))
                {
                    return ("Konnektor \"" + con.Bezeichnung + "\": Sicherung erfolgreich eingespielt. Der Konnektor wird neu gestartet.", null, null);
                }
                return (null, capi.GetReasonPhrase(true), null);
            }

            // Waren alle CT-IDs bereits in der Vorschau, werden nur die ausgewählten
            // als CT_CONFIGS in die Einspielung übergeben.
            bool ktsInVorschau = state.KoCoCtIds.All(id => state.KoCoVorschauCtIds.Contains(id));
            // Finishes directly only when a selection was passed and every CT ID from the backup
            // already appeared in the earlier preview. Otherwise the list below is returned for a
            // fresh choice.
            if (kts != null && ktsInVorschau)
            {
                // Example: CT IDs [A,B,C], all in the preview, and kts [B] give vorauswahl [B], so
                // the message reads "1 von 3". If kts matches none of them, the code falls through
                // to the selection list, and the stored reference is kept.
                List<string> vorauswahl = state.KoCoCtIds.Where(id => kts.Contains(id)).ToList();
                if (vorauswahl.Count > 0)
                {
                    KoCoConnector.APIModel.CAPIJsonKoCoImportConfigRequest4 request4inVorschau = new KoCoConnector.APIModel.CAPIJsonKoCoImportConfigRequest4 { CT_CONFIGS = vorauswahl.Select(id => new KoCoConnector.APIModel.CAPIJsonKoCoImportCTID { CTID = id }).ToList(), CfgReference = state.KoCoCfgReference, Konnektor_C_SAK_AUT_FINGERPRINT = state.KoCoFingerprint };
                    // The total is taken before the reference is cleared, for the "x von y" part
                    // of the success message.
                    int gesamt = state.KoCoCtIds.Count;
                    state.KoCoCfgReference = null;
                    if (await capi.ImportSicherungAbschliessen(request4inVorschau))
                    {
                        return ("Konnektor \"" + con.Bezeichnung + "\": Sicherung erfolgreich eingespielt ("
                            + vorauswahl.Count + " von " + gesamt + " Kartenterminals übernommen). Der Konnektor wird neu gestartet.", null, null);
                    }
                    return (null, capi.GetReasonPhrase(true), null);
                }
            }

            // Without vendor details, each preview row shows the CT ID as both value and name, and
            // identifier and network stay empty.
            List<RestoreKtZeile> vorschauKts = state.KoCoCtIds.Select(id => new RestoreKtZeile { Value = id, Name = id, Kennung = "", Netz = "" }).ToList();
            string listHtml = "<div class=\"mb-2\">Die Grundkonfiguration wurde bereits übernommen. Nur die ausgewählten Kartenterminals werden eingespielt; nicht ausgewählte kommen nicht mit. Danach startet der Konnektor neu.</div>";
            listHtml += restoreKtTabelle(vorschauKts);
            // ok and err are both null here, which tells the caller that the import is still open
            // and the returned table must be shown.
            return (null, null, listHtml);
        }


        // Prüft nach dem Einspielen einer Sicherung den Zustand des Konnektors.
        [HttpPost]
        public async Task<JsonResult> RestoreConfigStatus(string? kon)
        {
            // Needs the "Konnektoren.Change" permission. Without it, only an error message is
            // returned, and the connector is never contacted.
            if ((await getBerechtigungen(User?.Identity?.Name)).Contains("Konnektoren.Change") == false)
            {
                return new JsonResult(new { errormessage = "Keine Berechtigung." });
            }
            // The connector is looked up by its name (Bezeichnung), not by its ID. A null kon
            // skips the query and ends in the not-found error.
            BRIRENEX.Konnektor.Models.Konnektor? konnektor = kon != null ? await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync() : null;
            if (konnektor == null)
            {
                return new JsonResult(new { errormessage = "Konnektor wurde nicht gefunden." });
            }
            KonnektorProduktInfo? produkt = await _context.KonnektorProduktInfo.Where(p => p.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
            if (produkt == null)
            {
                return new JsonResult(new { errormessage = "Keine Produktinformationen." });
            }
            // Secunet and eHex connectors share one branch and the Secunet client library. Failed
            // login is reported as erreichbar = false, not as an error message.
            if (produkt.ProductVendorID == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdSecunet() || produkt.ProductVendorID == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdeHex())
            {
                SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(konnektor.IPAddress);
                capi.CreateClient(await apiTimeout());
                if (await capi.BenutzerAnmelden(konnektor.Benutzer, konnektor.Passwort) == false)
                {
                    return new JsonResult(new { erreichbar = false });
                }
                // restartRequired stays null when the status cannot be read, so the client can
                // tell "unknown" apart from false.
                bool? restartRequired = null;
                if (await capi.ConnectorStatusLesen())
                {
                    restartRequired = capi.GetConnectorStatus()?.restartRequired;
                }

                // Nach dem Restore: die vorhandenen Kartenterminals am Konnektor zeigen, damit das
                // Ergebnis (welche Terminals kamen an) unmittelbar sichtbar ist.
                List<object> kartenterminals = new List<object>();
                // MACs are collected from the connector's exported information model. A failed
                // export leaves both lists empty, which turns any planned MACs into zero matches.
                List<string> istMacs = new List<string>();
                if (await capi.InfomodellExportieren())
                {
                    APISecunetConnector.APIModel.CAPIInfomodellBackup? infomodell = capi.GetInfomodellBackup();
                    if (infomodell?.kartenTerminals != null)
                    {
                        foreach (APISecunetConnector.APIModel.CAPIKartenterminalBackup kt in infomodell.kartenTerminals)
                        {
                            kartenterminals.Add(new { label = kt.label, hostname = kt.hostname, ipAddress = kt.ipAddress, macAddress = kt.macAddress });
                            if (string.IsNullOrEmpty(kt.macAddress) == false)
                            {
                                istMacs.Add(kt.macAddress);
                            }
                        }
                    }
                }

                // Abgleich mit den beim Einspielen ausgewählten Kartenterminals, falls vorhanden.
                int planMacs = -1;
                // -1 in sollKt and istKt means that no restore state with recorded terminals
                // exists for this connector.
                int knownMacs = -1;
                bool? vollstaendig = null;
                // Only a state whose BackupKtAnzahl is non-negative is used, which
                // ApplySecunetSicherung sets after a successful terminal upload.
                if (kon != null && _restoreStates.TryGetValue(restoreStateKey(kon), out RestoreState? stateOk) && stateOk.BackupKtAnzahl >= 0)
                {
                    planMacs = stateOk.BackupKtMacs.Count;
                    knownMacs = stateOk.BackupKtMacs.Count(m => istMacs.Contains(m));
                    // Example: three planned MACs and two found give sollKt 3, istKt 2 and
                    // backupErfolgreich false. A plan with zero MACs also gives false, not null.
                    vollstaendig = planMacs > 0 && knownMacs == planMacs;
                }

                return new JsonResult(new { erreichbar = true, restartRequired = restartRequired, kartenterminals = kartenterminals, sollKt = planMacs, istKt = knownMacs, backupErfolgreich = vollstaendig });
            }
            if (produkt.ProductVendorID == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdRise())
            {
                RiseConnector.CAPIControllers.CAPIBibliothekRise capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(konnektor.IPAddress);
                capi.CreateClient(await apiTimeout());
                bool angemeldet = await capi.Login(konnektor.Benutzer, konnektor.Passwort);
                if (angemeldet == false)
                {
                    return new JsonResult(new { erreichbar = false });
                }
                bool? restartRequired = null;
                // betriebsbereit is true when StatusCheck succeeds and null otherwise. Rise
                // reports no terminal comparison.
                if (await capi.StatusCheck())
                {
                    restartRequired = true;
                }
                return new JsonResult(new { erreichbar = true, betriebsbereit = restartRequired });
            }
            if (produkt.ProductVendorID == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdKoCo())
            {
                KoCoConnector.CAPIControllers.CAPIBibliothekKoCo capi = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(konnektor.IPAddress);
                capi.CreateClient(await apiTimeout());
                bool angemeldet = await capi.Login(konnektor.Benutzer, konnektor.Passwort);
                // For KoCo, the check is only whether the login succeeds.
                return new JsonResult(new { erreichbar = angemeldet });
            }
            // Unknown vendor IDs get an error message rather than a reachability result.
            return new JsonResult(new { errormessage = "Für diesen Hersteller ist die Protokoll-Verifikation noch nicht implementiert." });
        }

        /// <summary>
        /// Returns the IDs of every mandant whose managedSmbs contains a card with the given ICCSN.
        /// A failed login or read gives an empty list. Any exception is caught, and the mandants
        /// collected up to that point are returned.
        /// </summary>
        private async Task<List<string>> GetSMCBMandantenFromSecunetKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, string iccsn)
        {
            List<string> mnds = new List<string>();
            SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(con.IPAddress);

            try
            {
                capi.CreateClient(await apiTimeout());
                bool status = await capi.BenutzerAnmelden(con.Benutzer, con.Passwort);
                if (status)
                {
                    status = await capi.InfomodellLesen();
                    if (status)
                    {
                        APISecunetConnector.APIModel.CAPIInfomodell infomodell = capi.GetInfomodell();
                        foreach (APISecunetConnector.APIModel.CAPIMandant mnd in infomodell.mandanten)
                        {
                            if (mnd.managedSmbs.Where(s => s.iccsn == iccsn).Count() > 0)
                            {
                                mnds.Add(mnd.mandantId);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }

            return mnds;
        }

        /// <summary>
        /// Same pattern for Rise, where each mandant lists the managed SMC-B ICCSNs directly as
        /// strings. Failures and exceptions leave the list empty or partly filled.
        /// </summary>
        private async Task<List<string>> GetSMCBMandantenFromRiseKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, string iccsn)
        {
            List<string> mnds = new List<string>();
            RiseConnector.CAPIControllers.CAPIBibliothekRise capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(con.IPAddress);

            try
            {
                capi.CreateClient(await apiTimeout());
                bool status = await capi.Login(con.Benutzer, con.Passwort);
                if (status)
                {
                    status = await capi.AskForInfoModel();
                    if (status)
                    {
                        RiseConnector.APIModel.CAPIJsonRiseInfomodell infomodell = capi.getInfoModel();
                        foreach (RiseConnector.APIModel.CAPIJsonRiseMandant mnd in infomodell.mandants)
                        {
                            if (mnd.managedSmbIccns.Where(s => s == iccsn).Count() > 0)
                            {
                                mnds.Add(mnd.mandantId);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }

            return mnds;
        }

        /// <summary>
        /// KoCo stores the link indirectly: the ICCSN is first mapped to an SMC-B ID in SMBEN, then
        /// SMB2M pairs (ID_L = mandant ID, ID_R = SMC-B ID) show which mandants manage it.
        /// Exceptions are caught as in the other lookups.
        /// </summary>
        private async Task<List<string>> GetSMCBMandantenFromKoCoKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, string iccsn)
        {
            List<string> mnds = new List<string>();
            KoCoConnector.CAPIControllers.CAPIBibliothekKoCo capi = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(con.IPAddress);

            try
            {
                capi.CreateClient(await apiTimeout());
                bool status = await capi.Login(con.Benutzer, con.Passwort);
                if (status)
                {
                    status = await capi.AskForInfoModel();
                    if (status)
                    {
                        KoCoConnector.APIModel.CAPIJsonKoCoInfomodell infomodell = capi.GetInfoModel();
                        foreach (KoCoConnector.APIModel.CAPIJsonKoCoMANDANTEN mnd in infomodell.MANDANTEN)
                        {
                            // The SMC-B ID is the same on every pass of the loop. If the ICCSN is
                            // not in SMBEN, it is null, and only SMB2M entries with a null ID_R
                            // would match.
                            string smcbid = infomodell.SMBEN.Where(s => s.ICCSN == iccsn).Select(s => s.ID).FirstOrDefault();
                            // Example: SMBEN maps the ICCSN to "S1", and SMB2M holds (M1,S1) and
                            // (M2,S2). Only mandant M1 is added.
                            if ((infomodell.SMB2M.Where(s => s.ID_L == mnd.ID).Where(s => s.ID_R == smcbid).Count() > 0) == true)
                            {
                                mnds.Add(mnd.ID);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }

            return mnds;
        }


        /// <summary>
        /// Returns { mnds } as JSON. It resolves the connector by its numeric ID, then its product
        /// info, and dispatches on the vendor ID to the matching lookup.
        /// </summary>
        public async Task<JsonResult> GetSMCBMandanten(int? konid, string? iccsn)
        {
            List<string> mnds = new List<string>();
            // Missing parameters, an unknown connector, missing product info or an unlisted vendor
            // all produce an empty mnds list, never an error message.
            if (konid != null && iccsn != null)
            {
                BRIRENEX.Konnektor.Models.Konnektor? tmsKonnektor = await _context.Konnektor.Where(k => k.KonnektorId == konid).FirstOrDefaultAsync();
                if (tmsKonnektor != null)
                {
                    KonnektorProduktInfo? tmsKonnektorProdukt = await _context.KonnektorProduktInfo.Where(k => k.KonnektorId == tmsKonnektor.KonnektorId).FirstOrDefaultAsync();
                    if (tmsKonnektorProdukt != null)
                    {
                        if (tmsKonnektorProdukt.ProductVendorID == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdSecunet() || tmsKonnektorProdukt.ProductVendorID == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdeHex())
                        {
                            mnds = await GetSMCBMandantenFromSecunetKonnektor(tmsKonnektor, iccsn);
                        }
                        else if (tmsKonnektorProdukt.ProductVendorID == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdRise())
                        {
                            mnds = await GetSMCBMandantenFromRiseKonnektor(tmsKonnektor, iccsn);
                        }
                        else if (tmsKonnektorProdukt.ProductVendorID == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdKoCo())
                        {
                            mnds = await GetSMCBMandantenFromKoCoKonnektor(tmsKonnektor, iccsn);
                        }
                    }
                }
            }

            // Callers cannot tell an empty result apart from a failed connector query, because the
            // helpers also return an empty list on failure.
            return Json(new { mnds = mnds });
        }

    }
}
