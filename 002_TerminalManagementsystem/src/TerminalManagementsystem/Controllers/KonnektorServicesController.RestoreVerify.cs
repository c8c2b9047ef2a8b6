/*
 * Checks a connector and an uploaded backup before a restore, and answers each request as JSON.
 * KoCoVoraussetzungenPruefen reads the info model of a KoCoBox and the card records in the
 * database, then reports which restore prerequisites are met. RestoreConfigVerify reads the upload
 * into memory and unpacks it with EntpackeSicherung. It then matches the backup's extension to the
 * connector's vendor, picks a password and hands the data to a vendor-specific verify method. It
 * keys the result in the shared _restoreStates map by user and connector, and returns a ticket
 * only when the backup can be applied.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.Eventing.Reader;
using System.Formats.Asn1;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using KoCoConnector;
using KoCoConnector.APIModel;
using KoCoConnector.CAPIControllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Serilog;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Backup;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    /// <summary>
    /// Implementierung der Kommunikation mit den kompatiblen Konnektoren:
    ///   Secunet (SAK-Kompatibel vom BSI)
    ///   Rise (SAK-Kompatibel vom BSI)
    ///   Kocobox (SAK-Kompatibel vom BSI)
    /// </summary>
    public partial class KonnektorServicesController : Controller
    {
        [HttpPost]
        public async Task<JsonResult> KoCoVoraussetzungenPruefen(string kon)
        {
            // Every action first loads the user's granted function list and refuses without the
            // needed right; this check needs only "Konnektoren.Read" because it changes nothing.
            List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Konnektoren.Read"))
                return new JsonResult(new { errormessage = "Keine Berechtigung." });

            if (kon == null)
                return new JsonResult(new { errormessage = "Konnektor fehlt." });

            // The connector is found by its display name, and the first match is taken if several
            // share it.
            Konnektor konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
            if (konnektor == null)
                return new JsonResult(new { errormessage = "Konnektor wurde nicht gefunden." });

            KonnektorProduktInfo pinfo = await _context.KonnektorProduktInfo.Where(p => p.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
            // A missing product info record counts as "not a KoCoBox", so connectors that were
            // never read also get this message.
            if (pinfo == null || pinfo.ProductVendorID != KonnektorProvider.getProviderIdKoCo())
                return new JsonResult(new { errormessage = "Die Voraussetzungsprüfung gilt nur für die KoCoBox." });
            else
            {
                // Voraussetzungen:
                //   Mandant "Service_Mandant"          -> CSAPS: ID_M
                //   Arbeitsplatz "Konnektor"           -> CSAPS: ID_AP
                //   Remote-PIN-Kartenterminal fuer diesen Arbeitsplatz -> RPINKTS: ID_M + ID_AP
                //   SMC-B eingelesen und dem Mandanten zugeordnet      -> KonnektorKarte + SMB2M
                //   SMC-B-PIN gespeichert                              -> KarteVerwaltet

                string serviceMandant = "Service_Mandant";
                string arbeitsplatz = "Konnektor";

                // Infomodell vom Konnektor lesen
                CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(konnektor.IPAddress, null);
                // The client must exist before Login, and Login must succeed before
                // AskForInfoModel; GetInfoModel only returns what the last AskForInfoModel
                // fetched.
                capi.CreateClient(await apiTimeout());
                bool ok = await capi.Login(konnektor.Benutzer, konnektor.Passwort);
                if (!ok)
                    return new JsonResult(new { errormessage = capi.GetReasonPhrase(true) });
                ok = await capi.AskForInfoModel();
                if (!ok)
                    return new JsonResult(new { errormessage = capi.GetReasonPhrase(true) });
                CAPIJsonKoCoInfomodell infomodell = capi.GetInfoModel();
                if (infomodell == null)
                    return new JsonResult(new { errormessage = "Das Infomodell des Konnektors konnte nicht gelesen werden." });

                // Each flag is false when the info model has no CSAPS list at all, rather than
                // throwing.
                bool mandantOk = infomodell.CSAPS != null && infomodell.CSAPS.Any(c => c.ID_M == serviceMandant);
                bool arbeitsplatzOk = infomodell.CSAPS != null && infomodell.CSAPS.Any(c => c.ID_AP == arbeitsplatz);
                // Both names existing separately is not enough; one CSAPS entry must carry this
                // tenant and this workstation together.
                bool kontextOk = infomodell.CSAPS != null && infomodell.CSAPS.Any(c => c.ID_M == serviceMandant && c.ID_AP == arbeitsplatz);
                bool remotePinOk = infomodell.RPINKTS != null && infomodell.RPINKTS.Any(r => r.ID_M == serviceMandant && r.ID_AP == arbeitsplatz);

                // SMC-B cards are found through their context, so only cards seen in a context of
                // this connector count.
                List<KonnektorKarte> karten = await _context.KonnektorKarte.Include(k => k.KonnektorKontext).Where(k => k.KonnektorKontext.KonnektorId == konnektor.KonnektorId).Where(k => k.CardType == "SMCB").ToListAsync();
                bool smcbGelesen = karten.Any();
                // SMB2M links are matched on ID_L against the service tenant name.
                bool smcbAmMandant = infomodell.SMB2M != null && infomodell.SMB2M.Any(s => s.ID_L == serviceMandant);

                bool smcbPinOk = false;
                if (smcbGelesen)
                {
                    // Several card rows can share an ICCSN, so the set is deduplicated before the
                    // lookup; a single stored PIN for any of them is enough.
                    List<string> iccsns = karten.Select(k => k.ICCSN).Distinct().ToList();
                    smcbPinOk = await _context.KarteVerwaltet.Where(k => iccsns.Contains(k.ICCSN)).Where(k => k.KartenPin != null).AnyAsync();
                }

                List<object> pruefungen = new List<object>()
                {
                new { titel = "Mandant \"" + serviceMandant + "\" vorhanden", ok = mandantOk, hinweis = mandantOk ? "" : "Mandant im Konnektor anlegen." },
                new { titel = "Arbeitsplatz \"" + arbeitsplatz + "\" vorhanden", ok = arbeitsplatzOk, hinweis = arbeitsplatzOk ? "" : "Arbeitsplatz im Konnektor anlegen." }
                };
                // Each check carries a title, a pass flag and a hint that stays empty when it
                // passes.
                pruefungen.Add(new { titel = $"Kontext \"{serviceMandant}\" + \"{arbeitsplatz}\" vorhanden", ok = kontextOk, hinweis = kontextOk ? "" : "Kontext (Mandant, Clientsystem, Arbeitsplatz) in TMS anlegen und Kontexte abgleichen." });
                pruefungen.Add(new { titel = "Remote-PIN-Kartenterminal für diesen Arbeitsplatz definiert", ok = remotePinOk, hinweis = remotePinOk ? "" : $"Dem Arbeitsplatz \"{arbeitsplatz}\" (Mandant \"{serviceMandant}\") ein Remote-PIN-Kartenterminal zuweisen." });
                pruefungen.Add(new { titel = "SMC-B eingelesen", ok = smcbGelesen, hinweis = smcbGelesen ? "" : "SMC-B stecken und Ressourcen/Kontexte abgleichen." });
                pruefungen.Add(new { titel = "SMC-B dem Mandanten \"" + serviceMandant + "\" zugeordnet", ok = smcbAmMandant, hinweis = smcbAmMandant ? "" : $"Die SMC-B im Konnektor dem Mandanten \"{serviceMandant}\" zuordnen." });
                // Only this entry is marked optional, and it is the one flag not included in the
                // overall result below.
                pruefungen.Add(new { titel = "SMC-B-PIN gespeichert (verifiziert)", ok = smcbPinOk, optional = true, hinweis = smcbPinOk ? "" : "Optional – nicht zwingend nötig; der Export funktioniert auch ohne gespeicherte PIN." });

                // Example: all six required flags true and no stored PIN still gives allesOk =
                // true.
                bool alleOk = mandantOk && arbeitsplatzOk && kontextOk && remotePinOk && smcbGelesen && smcbAmMandant;
                return new JsonResult(new { allesOk = alleOk, checks = pruefungen });
            }
        }

        /// <summary>
        /// Delegates to MasterData on the shared database context and returns its list as is.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string user)
        {
            MasterData md = new MasterData(_context);
            return await md.getGrantedFunctionList(user);
        }

        private async Task EintragBenutzerHistorie(string aktion, string fehler = null)
        {
            // Users without a record in Benutzer get no history entry, and the method returns
            // quietly.
            Benutzer benutzer = await _context.Benutzer.Where(b => b.Benutzername == User.Identity.Name).FirstOrDefaultAsync();
            if (benutzer == null)
                return;
            try
            {
                // The timestamp uses local server time.
                _context.Add(new Benutzerhistorie() { BenutzerId = benutzer.BenutzerId, DatumZeit = DateTime.Now, Aktion = aktion, Fehler = fehler });
                await _context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // A failed save is only logged, so a history problem never aborts the calling
                // action.
                Log.Error("KonnektorServicesController => Benutzerhistorie konnte nicht gespeichert werden: " + ex.Message);
            }
        }

        // Schlüssel der geprüften Sicherungsdatei für diesen Konnektor und diesen Nutzer
        private string restoreStateKey(string kon)
        {
            // Example: user "user1" and connector "K1" give "user1|K1"; with no user name the key
            // starts with "|".
            return User?.Identity?.Name + "|" + kon;
        }

        // Tabelle der im Archiv enthaltenen Kartenterminals für den Einzelsitzungs-Dialog (alle vorausgewählt)
        private static string restoreKtTabelle(List<RestoreKtZeile> zeilen)
        {
            // The heading is always part of the result, even when the list is empty.
            string html = "<div class=\"mb-1 fw-bold\">Enthaltene Kartenterminals (nur ausgewählte werden eingespielt):</div>";
            if (zeilen.Count == 0)
                return html + "<div class=\"text-muted mb-2\">Keine Kartenterminals in der Sicherung enthalten.</div>";
            html += "<table class=\"table table-bordered text-center\">";
            html += "<thead class=\"table-header sticky-top\"><tr>";
            html += "<th>Kartenterminal</th><th>Kartenterminal-Id (CtId)</th><th>MAC-Adresse</th><th>Netzwerk</th><th style=\"width:8em\">Einspielen?</th>";
            html += "</tr></thead><tbody>";
            foreach (RestoreKtZeile zeile in zeilen)
            {
                // Empty MAC or network values are shown as a dash so the cell is never blank.
                string mac = string.IsNullOrEmpty(zeile.MacAdresse) ? "–" : zeile.MacAdresse;
                string netz = string.IsNullOrEmpty(zeile.Netz) ? "–" : zeile.Netz;
                html += "<tr>";
                // Every value from the archive is HTML-encoded before it goes into the markup.
                html += "<td>" + System.Web.HttpUtility.HtmlEncode(zeile.Name) + "</td>";
                html += "<td class=\"restoreKtCtId\">" + System.Web.HttpUtility.HtmlEncode(zeile.Kennung) + "</td>";
                html += "<td>" + System.Web.HttpUtility.HtmlEncode(mac) + "</td>";
                html += "<td>" + System.Web.HttpUtility.HtmlEncode(netz) + "</td>";
                // Each row's checkbox starts checked and carries the row's Value, so all terminals
                // are preselected.
                html += "<td><input type=\"checkbox\" class=\"restoreKtCheck\" value=\"" + System.Web.HttpUtility.HtmlEncode(zeile.Value) + "\" checked/></td>";
                html += "</tr>";
            }
            html += "</tbody></table>";
            html += $"<div class=\"mb-2\">Die Sicherung enthält <b>{zeilen.Count}</b> Kartenterminals.</div>";
            return html;
        }



        // Die Sicherungsdatei kann eine ZIP-Datei sein mit der eigentlichen, von der Software des Herstellers erzeugten
        // Sicherung (.bin/.gka/.p7e), dem Passwort (.password) und den Parametern (.json).
        // Ist sie keine ZIP-Datei, ist die hochgeladene Datei selbst die Sicherung.
        private static (byte[] FileData, string SicherungsEndung, string Password, byte[] MetaData, bool IstZip, bool SicherungGelesen) EntpackeSicherung(byte[] fileBytes)
        {
            try
            {
                // Opening as a ZIP is the format test; data that is not a ZIP throws
                // InvalidDataException and falls to the catch below.
                using (MemoryStream zipStrm = new MemoryStream(fileBytes))
                using (ZipArchive archiv = new ZipArchive(zipStrm, ZipArchiveMode.Read))
                {
                    byte[] fileData = Array.Empty<byte>();
                    string sicherungsEndung = "";
                    byte[] metaData = null;
                    string password = null;
                    foreach (ZipArchiveEntry eintrag in archiv.Entries)
                    {
                        // Names are lowercased, so ".BIN" or ".Gka" match the suffix tests as
                        // well.
                        string name = eintrag.FullName.ToLowerInvariant();
                        // Bremse gegen Zip-Bomben, die die Anwendung beenden könnten
                        if (eintrag.Length > 256 * 1024 * 1024)
                            return (Array.Empty<byte>(), "", null, null, true, false);
                        // The declared size in the header is checked first; this loop also counts
                        // the bytes actually read against the same 256 MiB limit (268,435,456
                        // bytes).
                        using (Stream strm = eintrag.Open())
                        using (MemoryStream mstrm = new MemoryStream())
                        {
                            byte[] puffer = new byte[81920];
                            long geschrieben = 0;
                            int anzahl;
                            while ((anzahl = strm.Read(puffer, 0, puffer.Length)) > 0)
                            {
                                // On either limit the result is IstZip = true and SicherungGelesen
                                // = false, so the caller reports an incomplete ZIP.
                                geschrieben += anzahl;
                                // gleiche Obergrenze auch beim tatsächlichen Entpacken
                                if (geschrieben > 256 * 1024 * 1024)
                                    return (Array.Empty<byte>(), "", null, null, true, false);
                                mstrm.Write(puffer, 0, anzahl);
                            }
                            // When several entries share a suffix, the last one read wins.
                            if (name.EndsWith(".password"))
                                password = System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                            else if (name.EndsWith(".bin") || name.EndsWith(".gka") || name.EndsWith(".p7e"))
                            {
                                fileData = mstrm.ToArray();
                                // The suffix is taken from the last dot, so "sich.tar.gka" yields
                                // ".gka".
                                sicherungsEndung = name.Substring(name.LastIndexOf('.'));
                            }
                            else if (name.EndsWith(".json"))
                                metaData = mstrm.ToArray();
                        }
                    }
                    // A ZIP that holds only a .json or .password entry still reports IstZip =
                    // true, but SicherungGelesen is false.
                    return (fileData, sicherungsEndung, password, metaData, true, fileData.Length > 0);
                }
            }
            catch (InvalidDataException)
            {
                // keine ZIP-Datei -> die hochgeladene Datei ist selbst die Sicherung
            }
            // For a non-ZIP upload the whole file is the backup, with no suffix, password or
            // metadata; an empty file gives SicherungGelesen = false.
            return (fileBytes, "", null, null, false, fileBytes.Length > 0);
        }

        #region Passwortprüfung und Kartenterminals der Sicherung
        // Prüft vor dem Einspielen, ob das übergebene Passwort die Sicherung entschlüsselt, und
        // liest die im Archiv enthaltenen Kartenterminals (für den Einzelsitzungs-Dialog).
        [HttpPost]
        public async Task<JsonResult> RestoreConfigVerify(string kon, IFormFile file, string password)
        {
            // Restoring needs the change right, not just read access.
            List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Konnektoren.Change"))
                return new JsonResult(new { errormessage = "Keine Berechtigung für das Einspielen einer Sicherung." });

            if (kon == null || file == null)
                return new JsonResult(new { errormessage = "Konnektor oder Sicherungsdatei fehlt." });

            Konnektor konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
            if (konnektor == null)
                return new JsonResult(new { errormessage = "Konnektor wurde nicht gefunden." });

            KonnektorProduktInfo pinfo = await _context.KonnektorProduktInfo.Where(p => p.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
            if (pinfo == null)
                return new JsonResult(new { errormessage = "Für den Konnektor liegen keine Produktinformationen vor." });

            byte[] fileBytes;
            // The stream is sized to the upload, so the whole file is held in memory before
            // unpacking.
            using (MemoryStream ms = new MemoryStream((int)file.Length))
            {
                await file.CopyToAsync(ms);
                fileBytes = ms.ToArray();
            }

            (byte[] FileData, string SicherungsEndung, string Password, byte[] MetaData, bool IstZip, bool SicherungGelesen) entpackt = EntpackeSicherung(fileBytes);
            byte[] fileData = entpackt.FileData;
            string sicherungsEndung = entpackt.SicherungsEndung;
            string sicherungsPasswort = entpackt.Password;
            byte[] metaData = entpackt.MetaData;
            bool istZip = entpackt.IstZip;
            bool sicherungGelesen = entpackt.SicherungGelesen;
            if (istZip && !sicherungGelesen)
            {
                // A ZIP with metadata but no backup file gets its own message, which points the
                // user to the migration import instead.
                if (metaData != null)
                    return new JsonResult(new { errormessage = "Diese ZIP-Datei enthält nur die JSON-Export-Datei, aber keine Sicherungsdatei (.bin/.gka/.p7e). Die JSON ist für die Konnektor-Migration (\"Konfigurationsdatei importieren\") gedacht und kann hier nicht eingespielt werden. Bitte eine vollständige Sicherung hineinziehen." });
                return new JsonResult(new { errormessage = "Die Sicherungsdatei ist unvollständig: In der ZIP-Datei ist keine Sicherungsdatei (.bin/.gka/.p7e) enthalten. Bitte eine vollständige Sicherung hineinziehen." });
            }
            if (!sicherungGelesen)
                return new JsonResult(new { errormessage = "Die Sicherungsdatei ist leer oder ungültig. Bitte eine gültige Sicherung hineinziehen." });

            // passt die Sicherung zu diesem Konnektor?
            string endung = sicherungsEndung;
            // For a plain upload the extension comes from the uploaded file name; for a ZIP it
            // comes from the backup entry inside.
            if (string.IsNullOrEmpty(endung))
                endung = Path.GetExtension(file.FileName ?? "").ToLowerInvariant();
            // Example: a RISE connector expects ".gka"; an uploaded ".bin" returns the vendor
            // mismatch message.
            string endungsFehler = PruefeSicherungsEndung(kon, pinfo.ProductVendorID, endung, istZip, file.FileName);
            if (endungsFehler != null)
                return new JsonResult(new { errormessage = endungsFehler });
            sicherungsEndung = endung;

            bool passwortAusSicherung = !string.IsNullOrEmpty(sicherungsPasswort);
            // A password typed by the user takes precedence over one found in the ZIP.
            string passwortZumEinspielen = !string.IsNullOrEmpty(password) ? password : sicherungsPasswort;
            // With no password from either source the user is asked for one; canApply is false and
            // no ticket is sent.
            if (string.IsNullOrEmpty(passwortZumEinspielen))
                return new JsonResult(new { passwortNoetig = true, content = "Die Sicherung enthält kein Passwort. Bitte geben Sie das Sicherungspasswort ein und prüfen Sie erneut.", canApply = false });

            // Passwort prüfen und die Kartenterminals des Archivs lesen
            string msg = null;
            string content = null;
            bool canApply = false;
            bool passwortNoetig = false;
            // This note is only passed to the secunet/eHex verify path.
            string btn = passwortAusSicherung ? "Das Passwort wurde aus der Sicherung übernommen. " : "";

            // abgelaufene Sitzungen ohne Einspielung entfernen
            foreach (string key in _restoreStates.Where(s => s.Value.GeprueftUtc < DateTime.UtcNow.AddHours(-1)).Select(s => s.Key).ToList())
                _restoreStates.TryRemove(key, out _);

            string stateKey = restoreStateKey(kon);
            // A fresh ticket per call, 32 hex digits in "N" format.
            string ticket = Guid.NewGuid().ToString("N");
            // Any earlier state under this user and connector key is removed before the vendor
            // check runs.
            _restoreStates.TryRemove(stateKey, out _);

            try
            {
                // secunet and eHex share one verify path; vendors not listed here only get a
                // message.
                if (pinfo.ProductVendorID == KonnektorProvider.getProviderIdRise())
                {
                    (string content, string msg, bool canApply, bool passwortNoetig) rise = await VerifyRiseSicherung(konnektor, stateKey, ticket, fileData, passwortZumEinspielen);
                    content = rise.content;
                    msg = rise.msg;
                    canApply = rise.canApply;
                    passwortNoetig = rise.passwortNoetig;
                }
                else if (pinfo.ProductVendorID == KonnektorProvider.getProviderIdSecunet() || pinfo.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                {
                    (string content, string msg, bool canApply, bool passwortNoetig) secunet = await VerifySecunetSicherung(konnektor, stateKey, ticket, pinfo.ProductVendorID, fileData, sicherungsEndung, passwortZumEinspielen, btn);
                    content = secunet.content;
                    msg = secunet.msg;
                    canApply = secunet.canApply;
                    passwortNoetig = secunet.passwortNoetig;
                }
                else if (pinfo.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                {
                    (string content, string msg, bool canApply, bool passwortNoetig) kocosuch = await VerifyKoCoSicherung(konnektor, stateKey, ticket, pinfo.ProductVendorID, fileData, sicherungsEndung, passwortZumEinspielen);
                    content = kocosuch.content;
                    msg = kocosuch.msg;
                    canApply = kocosuch.canApply;
                    passwortNoetig = kocosuch.passwortNoetig;
                }
                else
                    msg = "Für den Hersteller dieses Konnektors ist das Einspielen einer Sicherung nicht implementiert.";
            }
            catch (Exception ex)
            {
                // Any exception from a vendor check becomes the error message instead of failing
                // the request.
                msg = ex.Message;
            }

            // The ticket is only returned when the backup can be applied, so a failed check hands
            // out nothing to apply with.
            return new JsonResult(new
            {
                errormessage = msg,
                content = content,
                canApply = canApply,
                passwortNoetig = passwortNoetig,
                ticket = canApply ? ticket : null
            });
        }


        // Sicherungsendung eines Herstellers, anhand derer sich das Archiv zuordnen lässt
        private static string SicherungsEndungFuerHersteller(string vendorId)
        {
            // An unknown vendor gets an empty extension, which makes PruefeSicherungsEndung accept
            // any file.
            if (vendorId == KonnektorProvider.getProviderIdSecunet() || vendorId == KonnektorProvider.getProviderIdeHex())
                return ".bin";
            if (vendorId == KonnektorProvider.getProviderIdRise())
                return ".gka";
            if (vendorId == KonnektorProvider.getProviderIdKoCo())
                return ".p7e";
            return "";
        }

        // Name eines Herstellers für Meldungen an den Nutzer
        private static string HerstellerName(string vendorId)
        {
            if (vendorId == KonnektorProvider.getProviderIdSecunet())
                return "secunet";
            if (vendorId == KonnektorProvider.getProviderIdeHex())
                return "eHex";
            if (vendorId == KonnektorProvider.getProviderIdRise())
                return "RISE";
            if (vendorId == KonnektorProvider.getProviderIdKoCo())
                return "KoCoBox";
            // An unknown vendor ID is shown as it stands.
            return vendorId;
        }

        // Hersteller, zu dem eine Sicherungsendung gehört, für die Fehlermeldung
        private static string HerstellerFuerSicherungsEndung(string endung)
        {
            if (endung == ".bin")
                return "secunet/eHex";
            if (endung == ".gka")
                return "RISE";
            if (endung == ".p7e")
                return "KoCoBox";
            // An empty result tells the caller that the extension belongs to no known vendor.
            return "";
        }

        // gibt eine Fehlermeldung, wenn die Sicherung nicht zum Hersteller des Konnektors passt - sonst null
        private static string PruefeSicherungsEndung(string kon, string vendorId, string endung, bool istZip, string dateiname)
        {
            string sicherungsEndung = SicherungsEndungFuerHersteller(vendorId);
            // Null means the backup fits, either by matching extension or because the vendor has
            // no known extension.
            if (sicherungsEndung.Length == 0 || endung == sicherungsEndung)
                return null;

            string herstellerName = HerstellerName(vendorId);
            string sicherungsHersteller = HerstellerFuerSicherungsEndung(endung);
            // A known but wrong extension names both vendors; an unknown one, such as ".txt",
            // falls to the generic message below.
            if (sicherungsHersteller.Length > 0)
            {
                string istBeschreibung = istZip ? "Die Sicherung in der ZIP-Datei" : "Die Datei";
                return $"Konnektor \"{kon}\": Die Sicherung passt nicht zu diesem Konnektor! {istBeschreibung} hat die Endung {endung} und stammt von einem {sicherungsHersteller}-Konnektor, hier wird die {sicherungsEndung}-Sicherung eines {herstellerName}-Konnektors benötigt.";
            }
            // Only plain uploads name the file, since the name of the entry inside a ZIP is not
            // passed in.
            string datei = istZip ? "Die Sicherung in der ZIP-Datei" : "Die Datei \"" + dateiname + "\"";
            return $"Konnektor \"{kon}\": {datei} ist keine Sicherung dieses Konnektors! Bitte die {sicherungsEndung}-Datei oder die ZIP-Datei mit der Sicherung auswählen.";
        }

        // OID-Kurzname eines Algorithmus statt der numerischen OID.
        private static string OidKlartext(string oid)
        {
            // Known algorithm OIDs map to short names; any other string is returned unchanged.
            switch (oid)
            {
                case "2.16.840.1.101.3.4.1.46": return "AES-256-GCM";
                case "2.16.840.1.101.3.4.1.6": return "AES-128-GCM";
                case "2.16.840.1.101.3.4.1.42": return "AES-256-CBC";
                case "2.16.840.1.101.3.4.1.2": return "AES-128-CBC";
                case "1.2.840.113549.1.1.7": return "RSA-OAEP";
                case "1.2.840.113549.1.1.1": return "RSA";
                case "1.2.840.113549.1.1.10": return "RSA-PSS";
                default: return oid;
            }
        }
        #endregion Passwortprüfung und Kartenterminals der Sicherung
    }
}
