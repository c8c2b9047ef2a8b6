/*
 * Imports a WireGuard server configuration, either as plain text or as a ZIP holding server and
 * client configs, and stores it as a database record plus a .conf file; other actions serve,
 * display, release or bundle the stored client configs. The import action cleans all text with
 * CleanWireGuardConfigText, checks ZIP consistency, normalises the interface name and rejects
 * duplicates in the database and on disk. For card-terminal targets it may generate new client key
 * pairs. It then saves rows and the file inside one database transaction. The read actions load
 * WireGuardKartenterminal rows by id through the shared _context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.IO.Compression;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Serilog;
using TerminalManagementsystem.Data;
using BRIRENEX.Konnektor.Models;
using BRIRENEX.Konnektor.Services.WireGuard;

namespace BRIRENEX.Konnektor.Models
{
    public partial class WireGuardController : Controller
    {
        /// <summary>
        /// Returns JSON in every path, including failures: success plus either message or
        /// errormessage. When keys were regenerated it also returns the new ZIP.
        /// </summary>
        [HttpPost]
		public async Task<IActionResult> ImportWireGuardConfigSave(string fileName, string zielsystem, string rawConfig)
        {
	        // Failures thrown before the transaction, including the InvalidOperationExceptions
	        // during key regeneration, reach the outer catch and come back as "Unerwarteter
	        // Fehler: …".
	        try
	        {
		        if (string.IsNullOrWhiteSpace(fileName))
			        return Json(new { success = false, errormessage = "Schnittstellenname fehlt." });

		        if (string.IsNullOrWhiteSpace(rawConfig))
			        return Json(new { success = false, errormessage = "Die Rohkonfiguration ist leer." });

		        // Trimmed once here, so the later Konnektor prefixing, validation, duplicate
		        // checks and the file name all use the trimmed value.
		        fileName = fileName.Trim();

		        // A null result means rawConfig is treated as a plain server config rather than a
		        // ZIP payload.
		        var zipPayload = TryParseZipPayload(rawConfig);
		        bool isZipImport = zipPayload != null;
		        // A ZIP without a server entry yields an empty string here, so cleanRaw becomes
		        // empty.
		        var serverConfigContent = isZipImport ? (zipPayload?.ServerConfig ?? string.Empty) : rawConfig;

		        // Splits the exported subnet information off the server text; only the remainder
		        // (cleany) is cleaned and stored as the configuration.
		        var (exportSubnetz, cleany) = EntnehmeExportSubnetz(serverConfigContent);

		        string cleanRaw = CleanWireGuardConfigText(cleany);

		        // Matching is case-insensitive after trimming, e.g. " KT " becomes "kt" and maps
		        // to Kartenterminal; null or any unknown value maps to Sonstiges.
		        string targetRaw = (zielsystem ?? "").Trim().ToLowerInvariant();
		        string target = targetRaw switch
		        {
			        "kt" or "kartenterminal" => "Kartenterminal",
			        "konnektor" => "Konnektor",
			        _ => "Sonstiges"
		        };

		       // ZIP consistency checks run for every target, but the public-key match below runs
		       // only for Kartenterminal.
		       if (isZipImport)
{
    // Counts lines that consist only of [Peer], allowing a trailing # or ; comment, in any case.
    // Multiline mode anchors ^ and $ to each line.
    int peerSectionCountInServer = Regex.Matches(cleanRaw ?? "", @"(?im)^\s*\[Peer\]\s*(?:[#;].*)?$").Count;

    // This check guarantees that any ZIP import reaching the key-regeneration step below has at
    // least one client.
    if (zipPayload!.Clients == null || zipPayload.Clients.Count == 0)
    {
        return Json(new
        {
            success = false,
            errormessage = "ZIP-Datei ist unvollständig: Es wurde eine Server-Konfiguration gefunden, aber keine Client-Konfigurationen (.conf) im ZIP."
        });
    }

    // With no [Peer] lines the count check is skipped. Otherwise three peers and two client files
    // are rejected.
    if (peerSectionCountInServer > 0 && zipPayload.Clients.Count != peerSectionCountInServer)
    {
        return Json(new
        {
            success = false,
            errormessage = $"ZIP-Datei ist unvollständig: Server-Konfiguration enthält {peerSectionCountInServer} Peer(s), im ZIP sind aber {zipPayload.Clients.Count} Client-Konfiguration(en) enthalten."
        });
    }

    // ✅ Clientzuordnung muss stimmen (nur bei Kartenterminal-ZIP-Importen relevant)
    if (target == "Kartenterminal")
    {
        var serverParsed = ParseImportedServerConfig(cleanRaw);

        // Ordinal comparison because WireGuard keys are case-sensitive base64; peers without a
        // PublicKey are left out of the set.
        var serverPeerKeys = new HashSet<string>(
            serverParsed.Peers
                .Where(p => !string.IsNullOrWhiteSpace(p.PublicKey))
                .Select(p => p.PublicKey!.Trim()),
            StringComparer.Ordinal);

        var mismatched = new List<string>();

        foreach (var c in zipPayload.Clients)
        {
            var cCfg = CleanWireGuardConfigText(c.Config);
            var pk = ExtractPrivateKey(cCfg);

            // Clients without a PrivateKey cannot be checked here; they are not counted as
            // mismatched and instead trigger key regeneration later.
            if (string.IsNullOrWhiteSpace(pk))
            {
                continue;
            }

            string pub;
            try
            {
                // A failure to derive the public key is reported as a mismatch for that file
                // rather than aborting the whole check.
                pub = await GeneratePublicKey(pk);
            }
            catch
            {
                mismatched.Add(c.Name);
                continue;
            }

            if (string.IsNullOrWhiteSpace(pub) || !serverPeerKeys.Contains(pub.Trim()))
            {
                mismatched.Add(c.Name);
            }
        }

        if (mismatched.Count > 0)
        {
            return Json(new
            {
                success = false,
                errormessage = "ZIP-Datei ist inkonsistent: Mindestens eine Client-Konfiguration passt nicht zu einem Peer in der Server-Konfiguration (PublicKey stimmt nicht überein). Betroffene Datei(en): " + string.Join(", ", mismatched)
            });
        }
    }
}

		        // Konnektor-Import: Schnittstellenname muss TMS-HSK enthalten (HSK nach Kartenterminal)
		        if (target == "Konnektor")
		        {
			        // Forces the TMS-HSK- prefix: "abc" becomes "TMS-abc", then "TMS-HSK-abc";
			        // "HSK-x" becomes "TMS-HSK-x"; "tms-hsk-x" is kept unchanged because both
			        // checks ignore case.
			        string n = fileName;
			        if (!n.StartsWith("TMS-", StringComparison.OrdinalIgnoreCase))
				        n = "TMS-" + n;
			        // After the TMS- prefix is guaranteed, n is at least four characters long, so
			        // the guard only protects the Substring call.
			        string rest = n.Length >= 4 ? n.Substring(4) : "";
			        if (!rest.StartsWith("HSK-", StringComparison.OrdinalIgnoreCase))
				        n = "TMS-HSK-" + rest;
			        fileName = n;
		        }

                // Validation runs after the Konnektor renaming, so the added prefix counts towards
                // the length limit.
                if (!IsValidConfigName(fileName))
                    return Json(new { success = false, errormessage = $"Die Schnittstellenbezeichnung {fileName} enthält ungültige Zeichen. Erlaubt sind nur Buchstaben, Zahlen, Minus und Unterstrich (max. 64 Zeichen)." });

                // Case-insensitive comparison on both sides, so "Wg1" and "wg1" count as the same
                // name.
                bool exists = await _context.WireguardConfiguration
                    .AnyAsync(x => x.Name.ToLower() == fileName.ToLower());

                if (exists)
                    return Json(new { success = false, errormessage = "Schnittstellenname " + fileName + " existiert bereits in der Datenbank." });

                // Guards against a file created outside this database, which the database check
                // cannot see.
                if (await ConfigExistsOnDisk(fileName))
                    return Json(new { success = false, errormessage = "Schnittstellenname " + fileName + " existiert bereits als Konfigurationsdatei im WireGuard-Verzeichnis (ggf. von einer anderen TMS-Instanz angelegt)." });

		        // A subnet is derived and stored only for Kartenterminal imports; other targets
		        // store null.
		        var importSubnetz = target == "Kartenterminal"
			        ? ErmittleImportSubnetz(exportSubnetz, cleanRaw)
			        : null;

		        // Created inactive. RawConfigContent is overwritten again after any key
		        // regeneration, before saving.
		        WireguardConfiguration WgConfig = new WireguardConfiguration
		        {
			        Name = fileName,
			        Target = target,
			        RawConfigContent = cleanRaw,
			        Subnet = importSubnetz,
			        Active = false,
			        ActivStatusSince = null,
			        CreationTime = DateTime.Now
		        };

		        // KT: ggf. alle Client-Konfigs (ZIP) speichern
		        var ktClients = new List<WireGuardKartenterminal>();
		        // Set when client configs are generated instead of taken from the ZIP; it controls
		        // both the returned ZIP and the final message.
		        bool keysReissued = false;
		        int reissuedCount = 0;
		        byte[]? reissueZipBytes = null;
		        string? reissueZipFileName = null;

		        if (target == "Kartenterminal")
		        {
			        // The Clients.Any() test is always true for ZIP imports at this point because
			        // empty client lists were rejected above; the else branch covers plain-text
			        // imports.
			        if (isZipImport && zipPayload != null && zipPayload.Clients.Any())
			        {
				        // Normaler Importfall: Client-ZIP enthält bereits Client-Konfigurationen
				        foreach (var c in zipPayload.Clients)
				        {
					        string clientClean = CleanWireGuardConfigText(c.Config);
					        ktClients.Add(new WireGuardKartenterminal
					        {
						        Name = c.Name,
						        RawConfigContent = clientClean
					        });
				        }

				        // Falls auch nur eine Client-Datei ohne PrivateKey importiert wird,
				        // müssen wir Schlüsselpaare neu erzeugen (damit das WG-Ausrollen funktioniert).
				        bool anyMissingPrivKey = ktClients.Any(x => !HasPrivateKey(x.RawConfigContent));

				        // A single client lacking a PrivateKey is enough to discard every ZIP
				        // client and regenerate all of them.
				        if (anyMissingPrivKey)
				        {
					        keysReissued = true;
				        }
			        }
			        else
			        {
				        // NEU: Import ohne Client-ZIP – nur Server-Konfiguration vorhanden
				        keysReissued = true;
			        }

			        // Regeneration needs the server PrivateKey to derive the public key for the
			        // client configs. It needs the Address as the client AllowedIPs and at least
			        // one peer.
			        if (keysReissued)
			        {
				        // Server-Config parsen und pro Peer ein neues Client-Schlüsselpaar erzeugen
				        var parsed = ParseImportedServerConfig(cleanRaw);

				        if (string.IsNullOrWhiteSpace(parsed.PrivateKey))
					        throw new InvalidOperationException("Import abgebrochen: Server-PrivateKey konnte nicht gefunden werden.");

				        if (string.IsNullOrWhiteSpace(parsed.Address))
					        throw new InvalidOperationException("Import abgebrochen: Server-Address konnte nicht gefunden werden.");

				        if (parsed.Peers == null || parsed.Peers.Count == 0)
					        throw new InvalidOperationException("Import abgebrochen: Keine [Peer]-Abschnitte gefunden.");

				        // Server-PublicKey nach manuellem Anlegen auch erzeugen
				        var serverPublicKey = await GeneratePublicKey(parsed.PrivateKey);

				        // Endpoint bestimmen
				        string host = Request?.Host.Host;
				        if (string.IsNullOrWhiteSpace(host)) host = "127.0.0.1";
				        string endpoint = $"{host}:{parsed.ListenPort}";

                        // ✅ WICHTIG:
                        // Die Peer-Sektionen in der Server-Konfiguration müssen EXAKT zu den neu erzeugten Client-Configs passen.
                        // => Wir tauschen in der Server-Config den PublicKey des Peers gegen den PublicKey des neu erzeugten Client-Keys.
                        string updatedServerContent = cleanRaw;

				        // Bereits übernommene ZIP-Clients werden durch neu erzeugte ersetzt
				        ktClients.Clear();

				        // Peers are numbered from 1 in their order in the server config, giving
				        // names such as "wg1_P1", "wg1_P2".
				        int idx = 1;
				        foreach (var peer in parsed.Peers)
				        {
					        // Client-IP aus AllowedIPs ableiten
					        var clientAddress = PickClientAddressFromAllowedIps(peer.AllowedIpsRaw);

					        // Neues Client-Schlüsselpaar erzeugen
					        var clientPrivateKey = await GeneratePrivateKey();
					        // Each client gets its own freshly generated key pair; a blank private
					        // key aborts the whole import.
					        if (string.IsNullOrWhiteSpace(clientPrivateKey))
						        throw new InvalidOperationException("Import abgebrochen: Client-PrivateKey konnte nicht generiert werden (wg genkey).");

					        // Client-PublicKey aus PrivateKey erzeugen
					        var clientPublicKey = await GeneratePublicKey(clientPrivateKey);

					        // ✅ Server-Peer-Eintrag anpassen (PublicKey ersetzen)
					        if (!string.IsNullOrWhiteSpace(peer.PublicKey))
					        {
						        // Replacements accumulate on the same text, so after the loop
						        // every peer that had a PublicKey carries its new client key.
						        // Peers without a key are left unchanged but still get a client
						        // config.
						        updatedServerContent = ReplacePeerPublicKey(updatedServerContent, peer.PublicKey!, clientPublicKey);
					        }

					        // Client-Config zusammensetzen (Peer verweist auf den Server via Endpoint)
					        string clientConfig = BuildClientConfig(
						        clientPrivateKey: clientPrivateKey,
						        clientAddress: clientAddress,
						        serverPublicKey: serverPublicKey,
						        presharedKey: peer.PresharedKey,
						        allowedIpsForPeer: parsed.Address,          // Im Client-Config Peer wird das Server-Tunnelnetz verwendet
						        endpoint: endpoint,
						        persistentKeepalive: peer.PersistentKeepalive
					        );

					        // Only the regenerated clients are kept, because ktClients was cleared
					        // before the loop.
					        ktClients.Add(new WireGuardKartenterminal
					        {
						        Name = fileName + "_P" + (idx++),               // Peer-Name im KT-Edit
						        RawConfigContent = clientConfig
					        });

					        reissuedCount++;
				        }

                        // WICHTIG: DB soll dieselbe Server-Config wie die ZIP enthalten (mit neuen PublicKeys)
                        cleanRaw = CleanWireGuardConfigText(updatedServerContent);
        }
			        }

		        // --- HIER ggf. angepasste Server-Config in die Entity schreiben ---
		        WgConfig.RawConfigContent = cleanRaw;

				// The transaction covers only database writes; the file write and the DPAPI wait
				// happen inside it, so commit waits for both.
				using var tx = await _context.Database.BeginTransactionAsync();

	        // Windows: WireGuard-Konfigurationsordner ermitteln
	        // Linux: /etc/wireguard
	        string configDir = OperatingSystemIsLinux()
		        ? "/etc/wireguard"
		        : await GetWireGuardConfigFolderPath();

	        // Returning here leaves the transaction uncommitted before anything has been added to
	        // the context.
	        if (string.IsNullOrWhiteSpace(configDir))
		        return Json(new { success = false, errormessage = "WireGuard-Konfigurationsordner konnte nicht ermittelt werden." });

	        // Does nothing if the folder already exists.
	        Directory.CreateDirectory(configDir);

				try
				{
			        // The server row is saved first so that its generated WireguardConfigurationId
			        // can be assigned to each client row.
			        _context.WireguardConfiguration.Add(WgConfig);
			        await _context.SaveChangesAsync();

			        if (target == "Kartenterminal" && ktClients.Any())
			        {
				        foreach (var kt in ktClients)
				        {
					        kt.WireguardConfigurationId = WgConfig.WireguardConfigurationId;
					        _context.WireGuardKartenterminal.Add(kt);
				        }
				        await _context.SaveChangesAsync();
			        }

			        // Passing false suppresses the byte order mark, which the error message below
			        // names as a cause of failed DPAPI conversion.
			        var utf8NoBom = new UTF8Encoding(false);

			        // WICHTIG: UTF-8 ohne BOM schreiben (manuell angelegte Datei hat häufig kein BOM)
			        string serverConfigPath = Path.Combine(configDir, fileName + ".conf");
			        // Overwrites any file of that name. The name was checked against disk earlier
			        // but not re-checked here.
			        await System.IO.File.WriteAllTextAsync(serverConfigPath, cleanRaw, utf8NoBom);

			        if (OperatingSystemIsWindows())
			        {
				        // Polls up to 10 times with 500 ms between checks, so it gives up after
				        // about five seconds if no DPAPI-encrypted counterpart appears.
				        bool enc = false;
				        for (int attempt = 0; attempt < 10; attempt++)
				        {
					        await Task.Delay(500);
					        enc = DpapiConfigExists(configDir, fileName);
					        if (enc) break;
				        }

				        if (!enc)
				        {
					        // Import als gescheitert behandeln: Datei wieder entfernen
					        try
					        {
						        // The plain .conf file is removed before throwing; the throw then
						        // reaches the inner catch, which rolls back the database rows.
						        if (!string.IsNullOrWhiteSpace(serverConfigPath) && System.IO.File.Exists(serverConfigPath))
							        System.IO.File.Delete(serverConfigPath);
					        }
					        catch { }

					        throw new InvalidOperationException(
						        "Import abgebrochen: Die CONF-Datei konnte nicht in das DPAPI-Format überführt werden. "
						        + "Entweder ist die Struktur der Datei fehlerhaft oder nicht vollständig, oder die Datei wurde nicht im korrekten UTF-8-Format gespeichert (häufig: UTF-8 mit BOM). "
						        + "Bitte sicherstellen, dass der WireGuard-Dienst läuft.");
				        }
			        }

			        // Committed only after the file is written and, on Windows, after the DPAPI
			        // file was seen.
			        await tx.CommitAsync();

			        // Wenn Schlüssel neu erzeugt werden mussten,
			        // bauen wir eine ZIP, die die Server-Konfiguration + die Kartenterminal-Client-Konfigurationen enthält,
			        // und liefern sie zur manuellen Weiterverarbeitung zurück.
			        if (target == "Kartenterminal" & keysReissued && reissuedCount > 0)
			        {
				        // The archive is created with leaveOpen true so the MemoryStream stays
				        // usable after the archive is disposed. Disposing the archive writes the
				        // ZIP directory, so the bytes are read only after the using block.
				        using var msZip = new MemoryStream();
				        using (var zip = new ZipArchive(msZip, ZipArchiveMode.Create, true))
				        {
					        // Server-Config — enthält Subnetz-Export-Zeile + bereinigte Konfiguration
					        var serverEntryName = fileName + ".conf";
					        var serverEntry = zip.CreateEntry(serverEntryName, CompressionLevel.Optimal);
					        using (var sw = new StreamWriter(serverEntry.Open(), utf8NoBom))
					        {
						        // The subnet line is written ahead of the server text, in the same
						        // way DownloadConfig builds its server entry.
						        sw.Write(ExportSubnetzZeile(importSubnetz));
						        sw.Write(cleanRaw);
					        }

					        // Client-Configs (mit neuem PrivateKey)
					        foreach (var kt in ktClients)
					        {
						        if (string.IsNullOrWhiteSpace(kt.RawConfigContent)) continue;

						        // Adds ".conf" unless the name already ends with it in any case; a
						        // null name becomes "client.conf".
						        var clientEntryName = (kt.Name ?? "client").EndsWith(".conf", StringComparison.OrdinalIgnoreCase)
							        ? (kt.Name ?? "client.conf")
							        : ((kt.Name ?? "client") + ".conf");

						        var clientEntry = zip.CreateEntry(clientEntryName, CompressionLevel.Optimal);
						        using var sw = new StreamWriter(clientEntry.Open(), utf8NoBom);
						        sw.Write(kt.RawConfigContent);
					        }
				        }

				        msZip.Position = 0;
				        // These bytes are returned in the JSON below; without regeneration
				        // filename, contentType and fileContent stay null.
				        reissueZipBytes = msZip.ToArray();
				        reissueZipFileName = fileName + ".zip";
			        }
			}
				catch (Exception ex)
				{
					// Undoes the uncommitted database rows; the error message returned is that of
					// the innermost exception.
					await tx.RollbackAsync();
					Log.Error(ex, "WireGuardController => Fehler beim Speichern des Imports (DB/File/DPAPI).");
					return Json(new { success = false, errormessage = ex.GetBaseException().Message });
				}

                // Kartenterminal reports how many client rows were saved; Sonstiges adds no
                // suffix.
                string ktInfo = target == "Kartenterminal" ? $" ({ktClients.Count} Peer(s) gespeichert)" :
                                target == "Konnektor" ? " (HSK-WG-Client gespeichert)" : "";

                string extra = "";
                // Regeneration and unchanged ZIP keys produce different hints; a plain-text import
                // always regenerates keys, so it gets the first hint whenever at least one peer
                // was processed.
                if (target == "Kartenterminal" && keysReissued && reissuedCount > 0)
                {
                    extra = $" Da keine passenden Client-Konfigurationen mit PrivateKey vorhanden waren, wurden neue Schlüsselpaare generiert und die Peer-PublicKeys in der Server-Konfiguration ersetzt ({reissuedCount}). Bitte die neue ZIP-Datei auf den Clients importieren.";
                }
                else if (target == "Kartenterminal" && isZipImport && !keysReissued)
                {
                    extra = " Peer-Schlüssel wurden unverändert aus der ZIP übernommen.";
                }

	        return Json(new
				{
					success = true,
					message = $"Import \"{fileName}\" erfolgreich gespeichert als Zielsystem \"{target}\"{ktInfo}.{extra}",
					filename = reissueZipFileName,
					contentType = reissueZipBytes != null ? "application/zip" : null,
					fileContent = reissueZipBytes
				});
			}
			catch (Exception ex)
			{
				Log.Error(ex, "WireGuardController => Unerwarteter Fehler in ImportWireGuardConfigSave");
				return Json(new { success = false, errormessage = "Unerwarteter Fehler: " + ex.GetBaseException().Message });
			}
		}

		private static string CleanWireGuardConfigText(string input)
		{
			// Null, empty or whitespace-only input all yield an empty string, so callers never
			// receive null.
			if (string.IsNullOrWhiteSpace(input)) return string.Empty;

			string s = input;

			// BOM am Anfang entfernen
			s = s.TrimStart('\uFEFF');

			// Unsichtbare/apple-typische Steuerzeichen/Zero-Width entfernen
			s = s.Replace("\0", string.Empty)
				.Replace("\u200B", string.Empty) // zero-width space
				.Replace("\u200C", string.Empty) // zero-width non-joiner
				.Replace("\u200D", string.Empty) // zero-width joiner
				.Replace("\u2060", string.Empty) // word joiner
				.Replace("\u00A0", " "); // NBSP -> normal space

			// Zeilenenden normalisieren
			s = s.Replace("\r\n", "\n").Replace("\r", "\n");

			// Trailing whitespace pro Zeile entfernen
			var lines = s.Split('\n');
			// Line endings are unified before splitting, so no stray \r survives at line ends.
			for (int i = 0; i < lines.Length; i++)
				lines[i] = lines[i].TrimEnd();

			// Lines are joined with \n only, so the stored and written text uses Unix line
			// endings.
			s = string.Join("\n", lines);

			// Gesamt-Trim
			s = s.Trim();

			// Unicode-Normalisierung
			s = s.Normalize(NormalizationForm.FormC);

			// NFC composes decomposed characters, so visually equal text compares equal in later
			// string checks.
			return s;
		}

		/// <summary>
		/// Returns one client config as base64 in JSON rather than as a file response; the client
		/// builds the download from fileContentBase64 and fileName.
		/// </summary>
		[HttpGet]
		public async Task<IActionResult> ExportWireGuardClientConfigFunction(int? wireguardKartenterminalConfigId)
		{
			// A missing id and an unknown id give the same failure shape with different messages.
			if (!wireguardKartenterminalConfigId.HasValue)
				return Json(new { success = false, errormessage = "Keine Konfigurations-ID übergeben." });

			var entity = await _context.WireGuardKartenterminal
				.FirstOrDefaultAsync(w => w.WireGuardKartenterminalId == wireguardKartenterminalConfigId);

			if (entity == null)
				return Json(new { success = false, errormessage = "Konfiguration wurde nicht gefunden." });

			// Als .conf ohne BOM liefern (kompatibel zu manuell geschriebenen Client-Configs)
			string content = entity.RawConfigContent ?? "";

			// Encoded without a BOM; a null RawConfigContent produces an empty file.
			var utf8NoBom = new System.Text.UTF8Encoding(false);
			byte[] data = utf8NoBom.GetBytes(content);

			string base64 = Convert.ToBase64String(data);
			string fileName = entity.Name + ".conf";

			return Json(new
			{
				success = true,
				fileName = fileName,
				fileContentBase64 = base64
			});
		}

		/// <summary>
		/// Marks a client config as no longer taken and detaches it from Boarding rows, unless its
		/// tunnel appears to be online.
		/// </summary>
		[HttpPost]
		public async Task<IActionResult> ReleaseWireGuardClientConfig(int? wireguardKartenterminalConfigId)
		{
			try
			{
				if (!wireguardKartenterminalConfigId.HasValue)
					return Json(new { success = false, errormessage = "Keine Konfigurations-ID übergeben." });

				var wgConfig = await _context.WireGuardKartenterminal
					.FirstOrDefaultAsync(w => w.WireGuardKartenterminalId == wireguardKartenterminalConfigId);

				if (wgConfig == null)
					return Json(new { success = false, errormessage = "Konfiguration wurde nicht gefunden." });

				// 🔎 Handshake prüfen (analog zur Anzeige-Logik)
				var server = await _context.WireguardConfiguration
					.FirstOrDefaultAsync(w => w.WireguardConfigurationId == wgConfig.WireguardConfigurationId);

				// Without a server row the online check is skipped and the release goes ahead.
				if (server != null)
				{
					// The handshake times are matched to this client via the AllowedIPs parsed
					// from the WireGuard dump of the server interface.
					var dump = await GetDumpCachedAsync(server.Name, 5);
					var hsByIp = ParsePeerHandshakesByAllowedIp(dump);
					var epoch = WireGuardPeerBelegung.HandshakeEpoch(wgConfig, hsByIp);
					var nowEpoch = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
					// An online tunnel blocks the release and nothing is changed.
					if (WireGuardPeerBelegung.TunnelOnline(epoch, nowEpoch))
						return Json(new
						{
							success = false,
							errormessage = $"Die Konfiguration \"{wgConfig.Name}\" wird von einem Kartenterminal genutzt und kann nicht freigegeben werden."
						});
				}

				// 🔗 Bindungen zur Isolierung auflösen
				var bindings = await _context.Boarding
					.Where(b => b.WireguardKartenterminalId == wgConfig.WireGuardKartenterminalId)
					.ToListAsync();

				// Setting the foreign key to null on each binding and clearing Taken are saved
				// together by the single SaveChangesAsync below.
				foreach (var b in bindings)
					b.WireguardKartenterminalId = null;

				wgConfig.Taken = false;
				await _context.SaveChangesAsync();

				// Logs the releasing user's identity name, which may be empty for an
				// unauthenticated request.
				Log.Information($"WireGuardController => Konfiguration {wgConfig.Name} wurde von {User?.Identity?.Name} freigegeben");

				return Json(new
				{
					success = true,
					message = $"Konfiguration \"{wgConfig.Name}\" wurde freigegeben."
				});
			}
			catch (Exception ex)
			{
				// Any failure returns the innermost exception message; changes not yet saved are
				// not written.
				Log.Error(ex, "WireGuardController => Fehler in ReleaseWireGuardClientConfig");
				return Json(new { success = false, errormessage = ex.GetBaseException().Message });
			}
		}



		/// <summary>
		/// Returns the raw client config as an HTML fragment for display rather than as a file.
		/// </summary>
		[HttpGet]
		public async Task<IActionResult> GetWireGuardConfig(int? wireguardKartenterminalConfigId)
		{
			if (!wireguardKartenterminalConfigId.HasValue)
			{
				return Json(new { success = false, errormessage = "Keine Konfigurations-ID übergeben." });
			}

			var wgconfig = await _context.WireGuardKartenterminal
				.FirstOrDefaultAsync(w => w.WireGuardKartenterminalId == wireguardKartenterminalConfigId);

			if (wgconfig == null)
			{
				return Json(new { success = false, errormessage = "Konfiguration wurde nicht gefunden." });
			}

			var sb = new StringBuilder();
			var content = wgconfig.RawConfigContent ?? string.Empty;
			// HTML-encoding makes characters such as < and & in the config show as text inside the
			// pre block.
			var escaped = WebUtility.HtmlEncode(content);
			sb.Append("<pre class='wg-raw'>" + escaped + "</pre>");

			return Json(new { success = true, config = sb.ToString() });
		}


		/// <summary>
		/// Bundles the named server config and all its client configs into one ZIP and returns it
		/// as bytes inside JSON.
		/// </summary>
		[HttpGet]
        public async Task<IActionResult> DownloadConfig(string configName)
        {
            // An empty name gives a 404 response, while an unknown name gives a JSON failure.
            if (string.IsNullOrWhiteSpace(configName))
                return NotFound("Kein Konfigurationsname übergeben.");

            // 🔎 Wireguard-Konfiguration anhand des Namens suchen
            var WireguardConfiguration = _context.WireguardConfiguration
                .Where(w => w.Name == configName)
                .FirstOrDefault();

            if (WireguardConfiguration is null)
            {
                return Json(new
                {
                    success = false,
                    errormessage = $"Die Konfigurationsdatei '{configName}' wurde nicht gefunden.",
                });
            }

            var WireguardConfigurations = await _context.WireguardConfiguration
                    .Where(l => l.WireguardConfigurationId == WireguardConfiguration.WireguardConfigurationId)
                    .ToListAsync();

            // Client rows are selected by the server's id, so only clients stored for this server
            // are included.
            var clientConfigs = await _context.WireGuardKartenterminal
                .Where(l => l.WireguardConfigurationId == WireguardConfiguration.WireguardConfigurationId)
                .ToListAsync();

            using var ms = new MemoryStream();

			// leaveOpen true keeps ms readable after the archive is disposed; the ZIP directory is
			// written on that disposal, so ms.ToArray is called only afterwards.
			using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                // --- Serverdatei ---
                var serverFileName = configName + ".conf";

                // ohne BOM schreiben
                var utf8NoBom = new System.Text.UTF8Encoding(false);
                // The server entry is named after configName as passed in, with the subnet line
                // written before the stored text.
                var serverEntry = zip.CreateEntry(serverFileName, CompressionLevel.Optimal);
                using (var sw = new StreamWriter(serverEntry.Open(), utf8NoBom))
                {
                    // Subnetz-Export am Anfang
                    sw.Write(ExportSubnetzZeile(WireguardConfiguration.Subnet));
                    sw.Write(WireguardConfiguration.RawConfigContent);
                }

                // --- Clientdateien ---
                foreach (var client in clientConfigs)
                {
                    // Clients with blank content are left out of the ZIP entirely.
                    if (string.IsNullOrWhiteSpace(client.RawConfigContent))
                        continue;

                    // Dateiname aus DB verwenden
                    var clientFileName = string.IsNullOrWhiteSpace(client.Name)
                        ? configName + "_client"
                        : client.Name;

                    // falls kein .conf drin ist -> ergänzen
                    var entryName = clientFileName.EndsWith(".conf", StringComparison.OrdinalIgnoreCase)
                        ? clientFileName
                        : clientFileName + ".conf";

                    // The using declaration disposes each writer at the end of its loop pass,
                    // flushing the entry before the next one is created.
                    var entry = zip.CreateEntry(entryName, CompressionLevel.Optimal);
                    using var sw = new StreamWriter(entry.Open(), utf8NoBom);
                    sw.Write(client.RawConfigContent);
                }
            }

            ms.Position = 0;
            var fileName = configName + ".zip";
            return Json(new
            {
                success = true,
                filename = fileName,
                contentType = "application/zip",
                fileContent = ms.ToArray(),
                message = "In der beigefügten ZIP-Datei " + fileName + " finden Sie alle notwendigen Konfigurationsdateien, sowohl für die Serverkonfiguration als auch für die Clientkonfiguration."
            });
        }






		/// <summary>
		/// Reports whether the process runs on Linux inside a container on a Windows host. Any
		/// non-Linux OS returns false straight away.
		/// </summary>
		private static bool IsRunningOnWindowsHostInDocker()
		{
			if (!OperatingSystemIsLinux())
				return false;

			try
			{
				// Any exception from the host check is treated as "not a Windows host" rather than
				// propagated.
				return IsHostRunningOnWindows();
			}
			catch
			{
				return false;
			}
		}
	}
}
