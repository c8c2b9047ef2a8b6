/*
 * Checks an uploaded connector backup against a live connector through vendor-specific client
 * libraries, then applies it in a later request. Each Verify method logs in and runs the vendor
 * check. It builds an HTML summary and stores a RestoreState under stateKey in _restoreStates,
 * with the ticket, the check time and CanApply. RestoreConfigApply needs the Konnektoren.Change
 * permission, a matching ticket and a check no older than 30 minutes. It then claims CanApply
 * under a lock, dispatches on Vendor and blanks the stored backup bytes and password.
 * RestoreConfigKoCoFortsetzen finishes an open KoCo continuation by claiming the ticket, sending
 * the selected terminal IDs with the stored reference and fingerprint, and clearing those fields.
 */
using BRIRENEX.Backup;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Logging;
using SecunetConnectorAPI.CAPIControllers;
using APISecunetConnector.APIModel;
using KoCoConnector.CAPIControllers;
using KoCoConnector.APIModel;
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json;
using System.Web;
using System.IO.Compression;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        // Menschenlesbare Metadaten der Sicherungsdatei:
        // PKCS#7/CMS als ASN.1 aufgebaut, Struktur und OIDs werden hier ausgewertet.
        // - signedData: Metadaten der Signatur (Zeitpunkt, Algorithmus) aus den signierten Attributen
        // - envelopedData: Anzahl und Kennung der verschlüsselten Empfänger sowie Schlüsselschutz
        private static BackupMetadaten LeseBackupMetadaten(byte[] bin)
        {
            // Fields keep their defaults until parsing reaches them. Every early exit returns a
            // partly filled object, so callers must treat each field as optional.
            BackupMetadaten meta = new BackupMetadaten();
            byte[]? innerPkcs7 = null;
            try
            {
                // Decode only parses the outer CMS structure and does not verify the signature. A
                // CryptographicException means the bytes are not CMS, and the empty metadata is
                // returned.
                SignedCms signedCms = new SignedCms();
                signedCms.Decode(bin);
                if (signedCms.SignerInfos.Count > 0)
                {
                    meta.Signiert = true;
                    SignerInfo signer = signedCms.SignerInfos[0];
                    // Only the first signer is described. The digest algorithm name is used when
                    // the signature algorithm or its friendly name is null.
                    meta.Signatur = signer.SignatureAlgorithm?.FriendlyName ?? signer.DigestAlgorithm.FriendlyName;
                    foreach (CryptographicAttributeObject attribute in signer.SignedAttributes)
                    {
                        // An attribute with this OID is cast to Pkcs9SigningTime. If several
                        // match, the last one's time is kept.
                        if (attribute.Oid.Value == "1.2.840.113549.1.9.5" && attribute.Values.Count > 0)
                        {
                            meta.ErstelltUtc = ((Pkcs9SigningTime)attribute.Values[0]).SigningTime;
                        }
                    }
                }
                // The signed payload is expected to be a complete ContentInfo wrapping enveloped
                // data, which is walked by hand below.
                innerPkcs7 = signedCms.ContentInfo.Content;
            }
            catch (CryptographicException)
            {
                return meta;
            }

            try
            {
                // Constructed context tag [0]: the explicit wrapper around the content inside a
                // ContentInfo.
                Asn1Tag contextTagZero = new Asn1Tag(TagClass.ContextSpecific, 0, true);
                // BER rules accept indefinite-length encodings as well as DER. The outer SEQUENCE
                // is the ContentInfo.
                AsnReader envelope = new AsnReader(innerPkcs7!, AsnEncodingRules.BER)
                    .ReadSequence();
                // The content type OID is skipped unchecked. Content of another type normally
                // fails further down with AsnContentException, which leaves the remaining fields
                // empty.
                envelope.ReadObjectIdentifier();
                AsnReader envelopedBody = envelope.ReadSequence(contextTagZero)
                    .ReadSequence();
                // Skips the EnvelopedData version so that the reader stands on the recipient set.
                envelopedBody.ReadInteger();
                AsnReader recipients = envelopedBody.ReadSetOf();
                // Counts every RecipientInfo, but only the first one fills EmpfaengerKennung and
                // Schluesselschutz.
                int anzahl = 0;
                while (recipients.HasData)
                {
                    AsnReader recipient = recipients.ReadSequence();
                    // Skips the RecipientInfo version.
                    recipient.ReadInteger();
                    // RecipientIdentifier: [0] SubjectKeyIdentifier oder Issuer/Serial-Form (ohne Kennung)
                    Asn1Tag identifikatorTag = recipient.PeekTag();
                    if (identifikatorTag.TagClass == TagClass.ContextSpecific && identifikatorTag.TagValue == 0)
                    {
                        // The key identifier is read as a primitive [0] octet string and shown as
                        // uppercase hex. For example, bytes 0xAB 0x01 become "AB01".
                        byte[] schluesselKennung = recipient.ReadOctetString(new Asn1Tag(TagClass.ContextSpecific, 0, false));
                        if (anzahl == 0)
                        {
                            meta.EmpfaengerKennung = Convert.ToHexString(schluesselKennung);
                        }
                    }
                    else
                    {
                        // The issuer/serial SEQUENCE is consumed unread so that the next element
                        // is the key encryption AlgorithmIdentifier.
                        recipient.ReadSequence();
                    }
                    if (anzahl == 0)
                    {
                        // The first recipient's key encryption algorithm OID is turned into
                        // readable text by OidKlartext.
                        meta.Schluesselschutz = OidKlartext(recipient.ReadSequence().ReadObjectIdentifier());
                    }
                    anzahl++;
                }
                // The count is stored only after the whole recipient set has parsed. If any
                // recipient fails, EmpfaengerAnzahl keeps its default.
                meta.EmpfaengerAnzahl = anzahl;
                // EncryptedContentInfo: the content type OID is skipped, then the content
                // encryption algorithm OID is translated.
                AsnReader encryptedContent = envelopedBody.ReadSequence();
                encryptedContent.ReadObjectIdentifier();
                meta.Verschluesselung = OidKlartext(encryptedContent.ReadSequence().ReadObjectIdentifier());
            }
            catch (AsnContentException)
            {
            }
            catch (ArgumentException)
            {
            }
            // Reached after a full parse or a swallowed ASN.1 or argument error; both give the
            // same partly filled result.
            return meta;
        }

        // Prüfung der ausgewählten Sicherungsdatei; die geprüfte Sicherung wird für das
        // spätere Einspielen (RestoreConfigApply) zwischengespeichert.

        private async Task<(string Message, string ErrorMessage, bool CanApply, bool RemovePassword)> VerifySecunetSicherung(BRIRENEX.Konnektor.Models.Konnektor con, string stateKey, string ticket, string vendorId, byte[] configBytes, string configEndung, string passwort, string passwortHinweis)
        {
            // A new client is built per call, using the timeout from apiTimeout.
            CAPIBibliothekSecunet capi = new CAPIBibliothekSecunet(con.IPAddress, null);
            capi.CreateClient(await apiTimeout());
            // The metadata only feeds the summary text below. It has no influence on whether the
            // backup is accepted.
            BackupMetadaten meta = LeseBackupMetadaten(configBytes);

            // A failed login returns the client's reason phrase with CanApply false, and the
            // password field is not cleared.
            bool login = await capi.BenutzerAnmelden(con.Benutzer, con.Passwort, null);
            if (!login)
            {
                return (null, capi.GetReasonPhrase(true), false, false);
            }

            // Aufruf 1 ohne Passwort: prüft die Sicherungsdatei
            int prüfCode = await capi.SystemBackupEinspielen(null, null, configBytes, null);
            if (prüfCode != 300)
            {
                string reason = capi.GetReasonPhrase(true) ?? "";
                // A reason phrase containing "DECRYPT" (case-insensitive) selects the
                // wrong-connector message. Any other failure gets the generic invalid-file
                // message.
                if (reason.IndexOf("DECRYPT", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return (null, "Der Konnektor konnte diese Sicherung nicht entschlüsseln. Native Sicherungen sind auf den Schlüssel des jeweiligen Konnektors verschlüsselt und lassen sich nur auf demselben Konnektor wieder einspielen.", false, false);
                }
                return (null, "Die Datei ist kein gültiges Konnektor-Backup oder ist beschädigt.", false, false);
            }
            // Aufruf 2 mit ConfirmationToken und Sicherungspasswort: prüft, ob das Passwort zu dieser Sicherung passt
            string token = capi.GetConfirmationToken();
            int prüfPwCode = await capi.SystemBackupEinspielen(token, passwort, configBytes, null);
            if (prüfPwCode != 418)
            {
                return (null, "Die Sicherung konnte nicht entschlüsselt werden. Bitte prüfen Sie das Sicherungspasswort.", false, true);
            }

            // Die vom Konnektor gemeldeten Kartenterminals
            List<CAPIKartenterminal> sicherungsCts = capi.GetKartenterminals() ?? new List<CAPIKartenterminal>();
            // Only terminals that report a MAC address are kept in BackupKtMacs.
            List<string> sicherungsMacs = sicherungsCts
                .Where(k => !string.IsNullOrEmpty(k.macAddress))
                .Select(k => k.macAddress)
                .ToList();

            // Overwrites any earlier state for this key. A new check therefore replaces the
            // previous backup and ticket, and older pages fail the ticket test in
            // RestoreConfigApply.
            _restoreStates[stateKey] = new RestoreState
            {
                Vendor = vendorId,
                BackupFile = configBytes,
                Password = passwort,
                Dateityp = configEndung,
                BackupKtAnzahl = sicherungsCts.Count,
                BackupKtMacs = sicherungsMacs,
                Ticket = ticket,
                CanApply = true,
                GeprueftUtc = DateTime.UtcNow
            };

            // For example, configEndung "zip" gives " (Dateityp zip)". An empty or null ending
            // adds nothing.
            string dateitypHinweis = string.IsNullOrEmpty(configEndung) ? "" : $" (Dateityp {configEndung})";
            string message = $"<div class=\"fw-bold text-success mb-2\">✔ Sicherung geprüft{dateitypHinweis}: gültiges Backup, Passwort korrekt, passt zu diesem Konnektor (erfolgreich entschlüsselt).</div>";
            if (!string.IsNullOrEmpty(passwortHinweis))
            {
                // The hint and all values from the file are HTML-encoded because the message is
                // inserted as HTML.
                message += $"<div class=\"text-secondary mb-2\">{HttpUtility.HtmlEncode(passwortHinweis)}</div>";
            }
            message += "<div class=\"mb-2\"><div class=\"fw-bold\">Metadaten der Sicherungsdatei:</div><ul class=\"mb-0\">";
            if (meta.ErstelltUtc.HasValue)
            {
                // SigningTime is marked as UTC before conversion, so the shown time is the
                // server's local time.
                DateTime erstelltLokal = DateTime.SpecifyKind(meta.ErstelltUtc.Value, DateTimeKind.Utc).ToLocalTime();
                message += $"<li>Erstellt am: {erstelltLokal:dd.MM.yyyy HH:mm:ss} Uhr</li>";
            }
            message += $"<li>Format: PKCS#7/CMS{(meta.Signiert ? ", signiert (" + HttpUtility.HtmlEncode(meta.Signatur) + ")" : ", ohne Signatur")}</li>";
            if (!string.IsNullOrEmpty(meta.Verschluesselung))
            {
                message += $"<li>Verschlüsselung: {HttpUtility.HtmlEncode(meta.Verschluesselung)}</li>";
            }
            if (!string.IsNullOrEmpty(meta.Schluesselschutz))
            {
                message += $"<li>Schlüsselschutz: {HttpUtility.HtmlEncode(meta.Schluesselschutz)}</li>";
            }
            // N0 formats the byte count with the current culture's group separators.
            message += $"<li>Dateigröße: {configBytes.Length:N0} Bytes</li>";
            message += "</ul></div>";

            List<RestoreKtZeile> sicherungsCtZeilen = new List<RestoreKtZeile>();
            foreach (CAPIKartenterminal ct in sicherungsCts)
            {
                // Display name fallback order: label, then hostname, then internalId.
                string anzeige = !string.IsNullOrEmpty(ct.label) ? ct.label : (!string.IsNullOrEmpty(ct.hostname) ? ct.hostname : ct.internalId);
                string netz = "";
                if (!string.IsNullOrEmpty(ct.ipAddress))
                {
                    // With an IP address the network column is "ip:port", or just the IP when no
                    // port is set. Without an IP the hostname is used, otherwise it stays empty.
                    netz = ct.port.HasValue ? $"{ct.ipAddress}:{ct.port}" : ct.ipAddress;
                }
                else if (!string.IsNullOrEmpty(ct.hostname))
                {
                    netz = ct.hostname;
                }
                // The internal ID serves both as the selectable value and as the shown identifier.
                sicherungsCtZeilen.Add(new RestoreKtZeile { Value = ct.internalId, Name = anzeige, Kennung = ct.internalId, MacAdresse = ct.macAddress, Netz = netz });
            }
            message += restoreKtTabelle(sicherungsCtZeilen);

            message += "<div class=\"text-danger\">Beim Einspielen wird die komplette bisherige Konnektor-Konfiguration durch diese Sicherung ersetzt; ein Neustart des Konnektors ist dafür erforderlich.</div>";
            return (message, null, true, false);
        }

        private async Task<(string Message, string ErrorMessage, bool CanApply, bool RemovePassword)> VerifyRiseSicherung(BRIRENEX.Konnektor.Models.Konnektor con, string stateKey, string ticket, byte[] configBytes, string password)
        {
            // Same order as the other vendors: new client, timeout, login, then the check.
            RiseConnector.CAPIControllers.CAPIBibliothekRise capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(con.IPAddress, null);
            capi.CreateClient(await apiTimeout());

            bool login = await capi.Login(con.Benutzer, con.Passwort);
            if (!login)
            {
                return (null, capi.getReasonPhrase(true), false, false);
            }

            // Prüfaufruf: das Archiv wird mit dem Sicherungspasswort zur Verifizierung hochgeladen;
            // nach erfolgreicher Verifizierung liefert der Konnektor die enthaltenen Kartenterminals.
            RiseConnector.APIModel.CAPIJsonRiseArchive archiv = new RiseConnector.APIModel.CAPIJsonRiseArchive
            {
                // Die Sicherungsdatei enthält das Archiv bereits base64-kodiert.
                base64EncodedArchive = Encoding.UTF8.GetString(configBytes),
                password = password
            };
            // A failed verification upload sets RemovePassword, because the password is the most
            // likely cause.
            bool verified = await capi.UploadArchiveFileVerify(archiv);
            if (!verified)
            {
                return (null, "Die Sicherung konnte nicht verifiziert werden. Bitte prüfen Sie das Sicherungspasswort und dass das Archiv vollständig ist.", false, true);
            }

            // The verification result is read from the client after the upload. A null result
            // rejects the file without clearing the password.
            var archivInfo = capi.getArchiveFileVerified();
            if (archivInfo == null)
            {
                return (null, "Die Verifizierung der Sicherung lieferte kein Ergebnis.", false, false);
            }

            // Im Archiv enthaltene Kartenterminal-Kennungen (RISE: identifier)
            List<string> sicherungsCts = new List<string>();
            List<RestoreKtZeile> sicherungsCtZeilen = new List<RestoreKtZeile>();
            // A missing terminal list leaves both lists empty. The identifier is used for value
            // and identifier, and the network column stays blank.
            if (archivInfo.cardTerminalList != null)
            {
                foreach (RiseConnector.APIModel.CAPIJsonRiseCardTerminalListItem ct in archivInfo.cardTerminalList)
                {
                    sicherungsCts.Add(ct.identifier);
                    sicherungsCtZeilen.Add(new RestoreKtZeile { Value = ct.identifier, Name = ct.display, Kennung = ct.identifier, Netz = "" });
                }
            }

            string message = "<div class=\"fw-bold mb-2\">Inhalt der Sicherung (RISE):</div>";
            // verificationPassed is compared with true, so a null value counts as failed.
            if (archivInfo.verificationPassed == true)
            {
                message += "<div class=\"text-success mb-2\">Verifizierung erfolgreich.</div>";
            }
            else
            {
                message += "<div class=\"text-danger mb-2\">Verifizierung fehlgeschlagen.</div>";
            }
            message += restoreKtTabelle(sicherungsCtZeilen);
            message += "<div class=\"text-danger\">Beim Einspielen wird die komplette bisherige Konnektor-Konfiguration durch diese Sicherung ersetzt; ein Neustart des Konnektors ist dafür erforderlich.</div>";

            // The state is stored even when verification failed, but then CanApply is false and
            // RestoreConfigApply rejects it. Vendor comes from the RISE provider id, not from a
            // parameter.
            _restoreStates[stateKey] = new RestoreState
            {
                Vendor = TerminalManagementsystem.Data.KonnektorProvider.getProviderIdRise(),
                BackupFile = configBytes,
                Password = password,
                CardTerminalIds = sicherungsCts,
                Ticket = ticket,
                CanApply = archivInfo.verificationPassed == true,
                GeprueftUtc = DateTime.UtcNow
            };
            // CanApply in the result mirrors the stored flag.
            return (message, null, archivInfo.verificationPassed == true, false);
        }

        private async Task<(string Message, string ErrorMessage, bool CanApply, bool RemovePassword)> VerifyKoCoSicherung(BRIRENEX.Konnektor.Models.Konnektor con, string stateKey, string ticket, string vendorId, byte[] configBytes, string configEndung, string passwort)
        {
            // Das native KoCoBox-Backup ist eine CMS/PKCS#7-Datei und muss daher mit einer
            // DER-SEQUENCE (0x30) beginnen.
            if (configBytes.Length == 0 || configBytes[0] != 0x30)
            {
                // This rejection happens before any network call, so an empty or non-CMS file
                // never reaches the connector.
                return (null, "Die Sicherungsdatei ist kein gültiges KoCoBox-Backup (fehlerhaft exportiert oder beschädigt). Bitte die Konfiguration erneut vom Konnektor herunterladen und diese neue ZIP-Datei verwenden.", false, false);
            }

            // New client with the configured timeout. Login failure returns the reason phrase
            // without clearing the password.
            CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(con.IPAddress, null);
            capi.CreateClient(await apiTimeout());

            bool login = await capi.Login(con.Benutzer, con.Passwort);
            if (!login)
            {
                return (null, capi.GetReasonPhrase(true), false, false);
            }

            // Prüfung: lässt sich die Sicherung mit dem Passwort des Backups entschlüsseln und
            // passt sie zu diesem Konnektor?
            CAPIJsonKoCoImportConfigRequest1 prüf = new CAPIJsonKoCoImportConfigRequest1
            {
                ImportPw = passwort
            };
            // False covers both a wrong password and a backup for another connector; either way
            // the password field is cleared.
            bool verified = await capi.PruefeImportSicherung(prüf, configBytes);
            if (!verified)
            {
                return (null, "Das Sicherungspasswort ist nicht korrekt oder die Sicherung passt nicht zu diesem Konnektor. Bitte prüfen Sie das Passwort und versuchen Sie es erneut.", false, true);
            }

            // Übersicht der Kartenterminals aus dem geprüften Konnektor
            List<RestoreKtZeile> ktZeilen = new List<RestoreKtZeile>();
            bool auswahlVerfuegbar = false;
            // A failed terminal fetch does not fail the check. It only hides the table and shows
            // the hint that selection follows after the apply starts.
            bool ktAbgerufen = await capi.KartenterminalAbrufen();
            if (ktAbgerufen)
            {
                auswahlVerfuegbar = true;
                // A null terminal list from the client is treated as empty.
                foreach (CAPIJsonKoCoKARTENTERMINAL ct in capi.GetKartenterminals() ?? new List<CAPIJsonKoCoKARTENTERMINAL>())
                {
                    string netz = "";
                    if (!string.IsNullOrEmpty(ct.IP_ADRESS))
                    {
                        // The port is appended only when TCP_PORT is above zero.
                        netz = ct.TCP_PORT > 0 ? $"{ct.IP_ADRESS}:{ct.TCP_PORT}" : ct.IP_ADRESS;
                    }
                    // HOSTNAME is the display name when present, otherwise CTID.
                    ktZeilen.Add(new RestoreKtZeile { Value = ct.CTID, Name = string.IsNullOrEmpty(ct.HOSTNAME) ? ct.CTID : ct.HOSTNAME, Kennung = ct.CTID, MacAdresse = ct.MAC_ADRESS, Netz = netz });
                }
            }

            // CanApply is set whenever the check passed. KoCoVorschauCtIds is empty when the
            // terminal fetch failed.
            _restoreStates[stateKey] = new RestoreState
            {
                Vendor = vendorId,
                BackupFile = configBytes,
                Password = passwort,
                Dateityp = configEndung,
                Ticket = ticket,
                CanApply = true,
                GeprueftUtc = DateTime.UtcNow,
                // Vorschau der Kartenterminals für den optionalen Auswahl-Zwischenschritt
                KoCoVorschauCtIds = ktZeilen.Select(z => z.Value).ToList()
            };

            string dateitypHinweis = string.IsNullOrEmpty(configEndung) ? "" : $" (Dateityp {configEndung})";
            string message = $"<div class=\"fw-bold text-success mb-2\">✔ Sicherung geprüft{dateitypHinweis}: gültiges KoCoBox-Backup, Passwort korrekt.</div>";
            if (auswahlVerfuegbar)
            {
                message += restoreKtTabelle(ktZeilen);
            }
            else
            {
                message += "<div class=\"mb-2\">Hinweis: Diese Sicherung enthält keine Übersicht der Kartenterminals &ndash; die Auswahl der zu übernehmenden Kartenterminals erfolgt als Zwischenschritt nach dem Start des Einspielens.</div>";
            }
            message += "<div class=\"text-danger\">Beim Einspielen wird die komplette bisherige Konnektor-Konfiguration durch diese Sicherung ersetzt; ein Neustart des Konnektors ist dafür erforderlich.</div>";

            // Success always allows applying, whether or not the terminal table could be shown.
            return (message, null, true, false);
        }

        // Übernahme der geprüften Sicherung auf den Konnektor.
        [HttpPost]
        public async Task<JsonResult> RestoreConfigApply(string kon, string ticket, List<string>? kts)
        {
            // The permission check runs on every call, independent of the earlier check step.
            if (!(await getBerechtigungen(User?.Identity?.Name)).Contains("Konnektoren.Change"))
            {
                return new JsonResult(new { errormessage = "Keine Berechtigung für das Einspielen einer Sicherung." });
            }
            // The state is looked up by restoreStateKey(kon). A null kon is rejected before the
            // key is built.
            if (kon == null || !_restoreStates.TryGetValue(restoreStateKey(kon), out RestoreState state))
            {
                return new JsonResult(new { errormessage = "Es liegt keine geprüfte Sicherung vor. Bitte zuerst die Datei prüfen." });
            }
            // The ticket must match the one stored at check time. A newer check for the same key
            // has replaced it, so a stale page is refused.
            if (ticket == null || state.Ticket != ticket)
            {
                return new JsonResult(new { errormessage = "Die geprüfte Sicherung ist nicht mehr aktuell. Bitte die Datei erneut prüfen." });
            }
            // A check more than 30 minutes old removes the state entirely. For example, a backup
            // checked 31 minutes ago must be checked again.
            if (state.GeprueftUtc < DateTime.UtcNow.AddMinutes(-30))
            {
                _restoreStates.TryRemove(restoreStateKey(kon), out _);
                return new JsonResult(new { errormessage = "Die Prüfung der Sicherung ist abgelaufen. Bitte die Datei erneut prüfen." });
            }

            // Atomar übernehmen: parallele Doppelklicks dürfen nicht zu zwei parallelen
            // Einspielvorgängen führen.
            lock (state)
            {
                // CanApply is cleared before any connector call. Even a failed or thrown apply
                // can't be repeated with this state, and a new check is needed.
                if (!state.CanApply)
                {
                    return new JsonResult(new { errormessage = "Die geprüfte Sicherung ist nicht mehr aktuell. Bitte die Datei erneut prüfen." });
                }
                state.CanApply = false;
            }

            // The connector is found by Bezeichnung. If it is missing, CanApply is already false,
            // so the user must check again.
            BRIRENEX.Konnektor.Models.Konnektor con = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
            if (con == null)
            {
                return new JsonResult(new { errormessage = "Konnektor wurde nicht gefunden." });
            }

            string message = null;
            string koCoKtAuswahlHtml = null;
            // Every branch below and the catch assign errormessage. Null means success.
            string errormessage;
            try
            {
                // Dispatch on the stored vendor id; the eHex id takes the same path as Secunet.
                if (state.Vendor == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdRise())
                {
                    (message, errormessage) = await ApplyRiseSicherung(con, state, kts);
                }
                else if (state.Vendor == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdSecunet() || state.Vendor == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdeHex())
                {
                    (message, errormessage) = await ApplySecunetSicherung(con, state, kts);
                }
                else if (state.Vendor == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdKoCo())
                {
                    (message, errormessage, koCoKtAuswahlHtml) = await ApplyKoCoSicherung(con, state, kts);
                }
                else
                {
                    // Unknown vendors end with this error, and statusPruefbar below is false for
                    // them.
                    errormessage = "Für den Hersteller dieses Konnektors ist das Einspielen einer Sicherung nicht implementiert.";
                }
            }
            catch (Exception ex)
            {
                // Any exception from an apply method is reported by its message text and the
                // history entry is still written.
                errormessage = ex.Message;
            }

            // Doppelt gehaltene Binärdaten und das Passwort früh freigeben.
            state.BackupFile = Array.Empty<byte>();
            state.Password = null;

            // A non-null selection HTML means a KoCo continuation is open. Only the selection HTML
            // is returned, without message or error.
            if (koCoKtAuswahlHtml != null)
            {
                await EintragBenutzerHistorie($"Sicherung einspielen gestartet für Konnektor \"{con.Bezeichnung}\" (Grundkonfiguration übernommen, Kartenterminal-Auswahl offen).", null);
                return new JsonResult(new { ktAuswahlHtml = koCoKtAuswahlHtml });
            }

            // Success and failure are both written to the user history; the failure entry carries
            // the error text.
            if (errormessage == null)
            {
                await EintragBenutzerHistorie($"Sicherung eingespielt für Konnektor \"{con.Bezeichnung}\".", null);
            }
            else
            {
                await EintragBenutzerHistorie($"Sicherung einspielen fehlgeschlagen für Konnektor \"{con.Bezeichnung}\".", errormessage);
            }
            // True only for the four known vendor ids, which matches every branch except the
            // unsupported-vendor case.
            bool statusPruefbar = state.Vendor == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdSecunet() || state.Vendor == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdeHex() || state.Vendor == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdRise() || state.Vendor == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdKoCo();
            return new JsonResult(new { message, errormessage, statusPruefbar });
        }

        // KoCo-Einspielen, optionaler Zwischenschritt: die Grundkonfiguration wurde bereits
        // übernommen; jetzt werden nur noch die vom Benutzer ausgewählten Kartenterminals
        // aus der Sicherung übernommen.
        [HttpPost]
        public async Task<JsonResult> RestoreConfigKoCoFortsetzen(string kon, string ticket, List<string>? kts)
        {
            // The same permission as RestoreConfigApply is required for the continuation step.
            if (!(await getBerechtigungen(User?.Identity?.Name)).Contains("Konnektoren.Change"))
            {
                return new JsonResult(new { errormessage = "Keine Berechtigung für das Einspielen einer Sicherung." });
            }
            // A missing state means no check or apply ever ran for this connector key.
            if (kon == null || !_restoreStates.TryGetValue(restoreStateKey(kon), out RestoreState state))
            {
                return new JsonResult(new { errormessage = "Es liegt kein laufender Einspielvorgang vor. Bitte die Sicherung erneut prüfen." });
            }
            // Without a KoCoCfgReference there is no open continuation. The reference is cleared
            // after every attempt below, so a repeat needs a new apply.
            // Atomar beanspruchen: ein paralleler zweiter Aufruf scheitert an der Ticketprüfung.
            lock (state)
            {
                // A null KoCoCfgReference means no open continuation. Setting Ticket to null
                // inside the lock is the claim, so a second call fails this test.
                if (ticket == null || state.Ticket != ticket || state.KoCoCfgReference == null)
                {
                    return new JsonResult(new { errormessage = "Der Einspielvorgang ist nicht mehr aktuell. Bitte die Sicherung erneut prüfen." });
                }
                state.Ticket = null;
            }

            BRIRENEX.Konnektor.Models.Konnektor con = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
            if (con == null)
            {
                // The ticket is put back here so the same selection can be sent again once the
                // connector record exists.
                state.Ticket = ticket;
                return new JsonResult(new { errormessage = "Konnektor wurde nicht gefunden." });
            }

            // Die Auswahl muss auch technisch eine Teilmenge der freigegebenen Kartenterminals sein
            List<string> ausgewaehlteKts = (kts == null) ? state.KoCoCtIds : state.KoCoCtIds.Where(id => kts.Contains(id)).ToList();

            string message = null;
            string errormessage = null;
            try
            {
                CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(con.IPAddress, null);
                capi.CreateClient(await apiTimeout());
                bool login = await capi.Login(con.Benutzer, con.Passwort);
                if (!login)
                {
                    // A failed login also restores the ticket, before the stored reference is
                    // cleared, so a retry is possible.
                    state.Ticket = ticket;
                    return new JsonResult(new { errormessage = capi.GetReasonPhrase(true) });
                }
                // Nur die ausgewählten Kartenterminals werden übernommen; der Konnektor wird
                // danach neu gestartet.
                CAPIJsonKoCoImportConfigRequest4 abschluss = new CAPIJsonKoCoImportConfigRequest4
                {
                    CT_CONFIGS = ausgewaehlteKts.Select(id => new CAPIJsonKoCoImportCTID { CTID = id }).ToList(),
                    CfgReference = state.KoCoCfgReference,
                    Konnektor_C_SAK_AUT_FINGERPRINT = state.KoCoFingerprint
                };
                bool success = await capi.ImportSicherungAbschliessen(abschluss);
                if (success)
                {
                    // The count compares selected with available IDs, for example "2 von 3
                    // Kartenterminals".
                    message = $"Konnektor \"{con.Bezeichnung}\": Sicherung erfolgreich eingespielt ({ausgewaehlteKts.Count} von {state.KoCoCtIds.Count} Kartenterminals übernommen). Der Konnektor wird neu gestartet.";
                }
                else
                {
                    // A false result from the client is reported by its reason phrase.
                    errormessage = capi.GetReasonPhrase(true);
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }

            // These fields are cleared after success, failure or exception. KoCoCtIds becomes an
            // empty list rather than null, so later filtering at the selection step does not
            // throw.
            state.KoCoCfgReference = null;
            state.KoCoFingerprint = null;
            state.KoCoCtIds = new List<string>();

            if (errormessage == null)
            {
                await EintragBenutzerHistorie($"Sicherung eingespielt für Konnektor \"{con.Bezeichnung}\".", null);
            }
            else
            {
                await EintragBenutzerHistorie($"Sicherung einspielen fehlgeschlagen für Konnektor \"{con.Bezeichnung}\".", errormessage);
            }
            // statusPruefbar is always true here because this step only exists for the KoCo
            // vendor.
            return new JsonResult(new { message, errormessage, statusPruefbar = true });
        }
    }
}
