/*
 * Checks an uploaded WireGuard configuration, either a single text file or a ZIP holding a server
 * file and its client files, and answers with JSON whose content is an HTML fragment for a preview
 * dialog. For a ZIP upload it picks the server file by a score, requires one client file per
 * server peer, and packs server and clients into a "ZIP1:"-prefixed Base64 JSON string. That
 * string travels in the same hidden field as plain config text, and TryParseZipPayload reverses
 * it. Both kinds then pass the same checks: sections present, name not taken in the database or on
 * disk, ListenPort in range and unused, and IP/prefix addresses not used by other configurations
 * or card terminals. Problems are collected rather than returned early, and success and import are
 * true only when no error was recorded.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Serilog;
using System.Text.Json;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Http;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using System.Threading.Tasks;
using TerminalManagementsystem.Data;
using BRIRENEX.Konnektor.Services.WireGuard;

namespace BRIRENEX.Konnektor.Models;
public partial class WireGuardController : Controller
{
    /// <summary>
    /// Serialisiert das ZIP-Import-Payload und kapselt es zwecks Transport im bestehenden Textfeld.
    /// </summary>
    private static string ToZipPayloadString(ZipImportPayload payload)
    {
        // Base64 removes quotes and line breaks from the JSON, so it fits in one text value. The
        // "ZIP1:" prefix lets TryParseZipPayload tell it apart from plain configuration text.
        var json = JsonSerializer.Serialize(payload);
        var bytes = Encoding.UTF8.GetBytes(json);
        var b64 = Convert.ToBase64String(bytes);
        return "ZIP1:" + b64;
    }

    /// <summary>
    /// Returns null for anything that is not a readable ZIP1 payload, so null means "treat as plain
    /// config". The prefix is matched case-insensitively, so "zip1:" is accepted too.
    /// </summary>
    private static ZipImportPayload? TryParseZipPayload(string? rawConfig)
    {
        if (string.IsNullOrWhiteSpace(rawConfig)) return null;
        if (!rawConfig.StartsWith("ZIP1:", StringComparison.OrdinalIgnoreCase)) return null;

        var b64 = rawConfig.Substring("ZIP1:".Length).Trim();
        if (string.IsNullOrWhiteSpace(b64)) return null;

        // Invalid Base64, invalid UTF-8 JSON and deserialization errors all end in the catch and
        // yield null instead of an exception.
        try
        {
            var bytes = Convert.FromBase64String(b64);
            var json = Encoding.UTF8.GetString(bytes);
            return JsonSerializer.Deserialize<ZipImportPayload>(json);
        }
        catch
        {
            return null;
        }
    }

    [HttpPost]
    public async Task<IActionResult> ImportWireGuardConfig(IFormFile file)
    {
        // sb collects the HTML returned in content. canimport is recomputed from errors at the
        // end, so its initial value has no effect on the result.
        var sb = new StringBuilder();
        bool canimport = true;
        if (file == null || file.Length == 0)
        {
            return Json(new { success = false, content = "<div class='alert alert-danger'>Keine Datei ausgewählt.</div>" });
        }

        // The limit is 10 * 1024 * 1024 = 10,485,760 bytes of upload, checked before anything is
        // read.
        if (file.Length > 10 * 1024 * 1024)
        {
            return Json(new { success = false, content = "<div class='alert alert-danger'>Datei ist zu gross (Maximum: 10 MB).</div>" });
        }

        // The file name without extension becomes the proposed interface name. For ZIP uploads it
        // is later replaced by the chosen server file's name.
        var pureFileName = Path.GetFileNameWithoutExtension(file.FileName)?.Trim() ?? "";
        var extension = Path.GetExtension(file.FileName)?.Trim().ToLowerInvariant() ?? "";

        string fileName = pureFileName;
        var errors = new List<string>();
        var infos = new List<string>();

        // All three are assigned in both branches. Every failure path in the ZIP branch returns,
        // so they are definitely set before the checks below use them.
        string rawConfigPayload;
        string previewConfig;
        string exportSubnetz;

        if (extension == ".zip")
        {
            try
            {
                // The upload is copied fully into memory and rewound to position 0 so the archive
                // is read from its start.
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                ms.Position = 0;

                using (var zip = new ZipArchive(ms, ZipArchiveMode.Read, leaveOpen: true))
                {
                    // Entries with an empty Name are directory entries. Name is only the last path
                    // segment, so .conf files in subfolders are picked up as well. Empty files are
                    // skipped.
                    var confEntries = zip.Entries
                        .Where(e => !string.IsNullOrWhiteSpace(e.Name) && e.Name.EndsWith(".conf", StringComparison.OrdinalIgnoreCase) && e.Length > 0)
                        .ToList();

                    if (!confEntries.Any())
                    {
                        return Json(new { success = false, content = "<div class='alert alert-danger'>ZIP-Datei enthält keine .conf Dateien.</div>" });
                    }

                    // Alle .conf-Dateien im ZIP lesen
                    var loaded = new List<(string FileName, string CfgName, string Content)>();
                    // totalChars counts decoded characters over all entries together, so the
                    // 10,485,760 limit applies to the unpacked total. This stops a small archive
                    // that expands to a huge text.
                    long totalChars = 0;
                    foreach (var entry in confEntries)
                    {
                        using var sr = new StreamReader(entry.Open(), Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
                        var buffer = new char[8192];
                        var contentBuilder = new StringBuilder();
                        int read;
                        while ((read = await sr.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            totalChars += read;
                            if (totalChars > 10 * 1024 * 1024)
                            {
                                return Json(new { success = false, content = "<div class='alert alert-danger'>Entpackter Inhalt der ZIP-Datei ist zu gross (Maximum: 10 MB).</div>" });
                            }
                            contentBuilder.Append(buffer, 0, read);
                        }
                        var content = contentBuilder.ToString();

                        // The entry name minus ".conf" identifies the configuration. Two entries
                        // with the same name in different folders yield the same CfgName.
                        var cfgName = Path.GetFileNameWithoutExtension(entry.Name);
                        loaded.Add((entry.Name, cfgName, content));
                    }

                    // The peer count dominates the score. For example, a file with 3 peers, a
                    // ListenPort and a non-client name scores 300+20+10 = 330. A client file with
                    // 1 peer and an Endpoint scores at most 100+10+5 = 115. OrderByDescending is
                    // stable, so on a tie the earlier entry wins.
                    var serverSelection = loaded
                        .OrderByDescending(x =>
                            CountPeers(x.Content) * 100 +
                            (HasListenPort(x.Content) ? 20 : 0) +
                            (!IsClientFileName(x.CfgName) ? 10 : 0) +
                            (HasEndpoint(x.Content) ? 5 : 0))
                        .First();

                    // If even the highest-scoring file has no [Peer] section, the archive holds no
                    // usable server configuration.
                    if (string.IsNullOrWhiteSpace(serverSelection.Content) || CountPeers(serverSelection.Content) == 0)
                    {
                        return Json(new { success = false, content = "<div class='alert alert-danger'>ZIP-Datei: Keine gültige Serverkonfiguration gefunden (kein [Peer]-Abschnitt).</div>" });
                    }

                    var serverName = serverSelection.CfgName;
                    (exportSubnetz, previewConfig) = EntnehmeExportSubnetz(serverSelection.Content);
                    var expectedClientsCount = CountPeers(previewConfig);
                    // Clients are the other files with exactly one peer and an Endpoint. Files
                    // that fail this test are dropped without a message.
                    var clientConfigs = loaded
                        .Where(x => !string.Equals(x.CfgName, serverName, StringComparison.OrdinalIgnoreCase))
                        .Where(x => CountPeers(x.Content) == 1 && HasEndpoint(x.Content))
                        .Select(x => new ZipImportClient
                        {
                            Name = x.CfgName,
                            Config = x.Content
                        })
                        .ToList();

                    if (clientConfigs.Count == 0)
                    {
                        return Json(new { success = false, content = "<div class='alert alert-danger'>ZIP-Datei ist unvollständig: Es wurde eine Server-Konfiguration gefunden, aber keine passenden Client-Konfigurationen (.conf) im ZIP. Bitte exportiere Server + Clients vollständig.</div>" });
                    }
                    // The client count must equal the server's peer count exactly. If
                    // previewConfig shows no peers, this comparison is skipped and the later
                    // [Peer] check reports it.
                    if (expectedClientsCount > 0 && clientConfigs.Count != expectedClientsCount)
                    {
                        return Json(new { success = false, content = $"<div class='alert alert-danger'>ZIP-Datei ist unvollständig: Server-Konfiguration enthält <b>{expectedClientsCount}</b> Peer(s), im ZIP wurden aber nur <b>{clientConfigs.Count}</b> Client-Konfiguration(en) gefunden. Bitte exportiere alle Client-Dateien passend zur Server-Konfiguration.</div>" });
                    }

                    var structured = new ZipImportPayload
                    {
                        ServerName = serverName,
                        ServerConfig = serverSelection.Content,
                        Clients = clientConfigs
                    };
                    rawConfigPayload = ToZipPayloadString(structured);
                    // From here on the name checks use the server file's name, not the ZIP file's
                    // name.
                    fileName = serverName;

                    // The server name is HTML-encoded because info strings are inserted unescaped
                    // into list items below.
                    infos.Add($"ZIP-Datei erkannt: Server <b>{WebUtility.HtmlEncode(serverName)}</b> ({expectedClientsCount} Peer(s)), <b>{clientConfigs.Count}</b> Client-Konfiguration(en) gefunden.");

                    // Hinweis, falls ein Client-Private Key fehlt (wird beim Import serverseitig neu ausgestellt)
                    if (clientConfigs.Any(c => !HasPrivateKey(c.Config)))
                    {
                        infos.Add("Hinweis: Mindestens eine Client-Konfiguration enthält keinen <b>PrivateKey</b> (wird beim Speichern neu ausgestellt).");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "WireGuardController => Fehler beim Lesen der ZIP-Datei (ImportWireGuardConfig).");
                return Json(new { success = false, content = "<div class='alert alert-danger'>ZIP-Datei konnte nicht gelesen werden.</div>" });
            }
        }
        else
        {
            // Any extension other than .zip is read as text. The raw text itself becomes the
            // payload, while the checks run on the text left after subnet extraction.
            using var reader = new StreamReader(file.OpenReadStream());
            rawConfigPayload = await reader.ReadToEndAsync();
            (exportSubnetz, previewConfig) = EntnehmeExportSubnetz(rawConfigPayload);
        }

        // These section checks use case-sensitive Contains, so "[interface]" in lower case counts
        // as missing.
        if (string.IsNullOrWhiteSpace(previewConfig))
        {
            errors.Add("Die Rohkonfiguration ist leer.");
        }

        if (!previewConfig.Contains("[Interface]"))
        {
            errors.Add("Die Datei enthält keinen [Interface]-Abschnitt.");
        }

        if (!previewConfig.Contains("[Peer]"))
        {
            errors.Add("Die Datei enthält keinen [Peer]-Abschnitt.");
        }

        bool nameExistsInDb = await _context.WireguardConfiguration.AnyAsync(x => x.Name == fileName);
        if (nameExistsInDb)
        {
            errors.Add("Schnittstellenname <b>" + WebUtility.HtmlEncode(fileName) + "</b> existiert bereits in der Datenbank.");
        }
        // A file on disk is only reported when the name is not already in the database, so the
        // same name never produces two messages.
        bool nameExistsInFs = await ConfigExistsOnDisk(fileName);
        if (!nameExistsInDb && nameExistsInFs)
        {
            errors.Add("Schnittstellenname <b>" + WebUtility.HtmlEncode(fileName) + "</b> existiert bereits als Konfigurationsdatei im WireGuard-Verzeichnis (ggf. von einer anderen TMS-Instanz angelegt).");
        }

        // Only the first ListenPort in the text is checked.
        var listenPortMatch = Regex.Match(previewConfig, @"ListenPort\s*=\s*(\d+)");
        if (listenPortMatch.Success)
        {
            int listenPort = int.Parse(listenPortMatch.Groups[1].Value);
            var range = WireGuardPortRange.FromConfiguration(_configuration);
            if (!range.Contains(listenPort))
            {
                errors.Add($"ListenPort <b>{listenPort}</b> liegt außerhalb des erlaubten Bereichs ({range.Describe()}).");
            }

            // The database filter is a plain text search. The exact match on the parsed
            // Details.ListenPort then removes false hits, for example port 5182 found inside
            // "51820".
            var configs = await _context.WireguardConfiguration
                .Where(c => c.RawConfigContent.Contains(listenPort.ToString()))
                .ToListAsync();

            var conflict = configs.FirstOrDefault(c => c.Details.ListenPort == listenPort);
            if (conflict != null)
            {
                errors.Add($"ListenPort <b>{listenPort}</b> wird bereits in der Konfiguration {WebUtility.HtmlEncode(conflict.Name)} verwendet.");
            }
        }

        var addresses = Regex.Matches(previewConfig, @"\b\d{1,3}(\.\d{1,3}){3}\/\d{1,2}\b")
            .Select(m => m.Value)
            .ToList();

        foreach (var ip in addresses)
        {
            var configsWithIp = await _context.WireguardConfiguration
                .Where(c => c.RawConfigContent.Contains(ip))
                .ToListAsync();

            WireguardConfiguration? configKonnektorWithSpecificIp = configsWithIp.FirstOrDefault(c => c.Details.Address == ip);

            var configsKTsWithIp = await _context.WireGuardKartenterminal
                .Where(c => c.RawConfigContent.Contains(ip))
                .ToListAsync();

            WireGuardKartenterminal? configKT = configsKTsWithIp.FirstOrDefault(c => c.Details.Address == ip);

            if (configKonnektorWithSpecificIp != null || configKT != null)
            {
                WireguardConfiguration? correspondingConfig = null;

                // A hit on a card terminal is reported under its parent configuration's name. If
                // that parent is not found, no error is added for this IP.
                if (configKonnektorWithSpecificIp != null)
                {
                    correspondingConfig = configKonnektorWithSpecificIp;
                }
                else if (configKT != null)
                {
                    correspondingConfig = await _context.WireguardConfiguration
                        .FirstOrDefaultAsync(c => c.WireguardConfigurationId == configKT.WireguardConfigurationId);
                }

                if (correspondingConfig != null)
                {
                    errors.Add($"IP <b>{ip}</b> wird bereits in der Konfiguration {WebUtility.HtmlEncode(correspondingConfig.Name)} verwendet.");
                }
            }
        }

        sb.Append("<div class='p-2'>");
        // infos is only filled in the ZIP branch, so this block appears only for ZIP uploads.
        if (infos.Any())
        {
            sb.Append("<div class='alert alert-info'><ul class='mb-0'>");
            foreach (var i in infos)
            {
                sb.Append($"<li>{i}</li>");
            }
            sb.Append("</ul></div>");
        }
        if (errors.Any())
        {
            sb.Append("<div class='alert alert-danger'><ul class='mb-0'>");
            sb.Append("<li><b>Importvoraussetzungen nicht erfüllt. Bitte überarbeiten Sie die Datei!</b></li>");
            foreach (var error in errors)
            {
                sb.Append($"<li>{error}</li>");
            }
            sb.Append("</ul></div>");
        }
        else
        {
            // The target system is guessed from lowercase substrings of the name, checked in the
            // order shown. The first match wins, and "Sonstiges" is the fallback.
            string category = "Unbekannt";
            string lowerName = fileName.ToLower();

            if (lowerName.Contains("kt") || lowerName.Contains("kartenterminal"))
            {
                category = "KT";
            }
            else if (lowerName.Contains("konnektor"))
            {
                category = "Konnektor";
            }
            else
            {
                category = "Sonstiges";
            }

            sb.Append("<label>Zielsystem:</label>");
            sb.Append("<select id='zielsystem' class='form-select'>");
            sb.Append($"<option {(category == "KT" ? "selected" : "")}>KT</option>");
            // The Konnektor option is offered only when there are no infos, that is for
            // single-file uploads. ZIP imports can choose only KT or Sonstiges.
            if (!infos.Any())
            {
                sb.Append($"<option {(category == "Konnektor" ? "selected" : "")}>Konnektor</option>");
            }
            sb.Append($"<option {(category == "Sonstiges" ? "selected" : "")}>Sonstiges</option>");
            sb.Append("</select><br/>");

            // The subnet field is rendered only when this returns a non-empty value, and it is
            // disabled so the user cannot edit it.
            string? importSubnetz = ErmittleImportSubnetz(exportSubnetz, previewConfig);

            // Nur anzeigen, wenn ein Subnetz vorhanden ist
            if (!string.IsNullOrWhiteSpace(importSubnetz))
            {
                sb.Append("<div id='importSubnetzBlock'>");
                sb.Append("<label for='importSubnetz'>Subnetz:</label>");
                sb.Append($"<input type='text' id='importSubnetz' class='form-control' value='{WebUtility.HtmlEncode(importSubnetz)}' disabled />");
                sb.Append("<br/></div>");
            }

            sb.Append("<div id='importHint' class='alert alert-info small' style='display:none;'></div>");

            sb.Append("<label>Originaldatei (Server-Konfiguration):</label>");
            sb.Append("<textarea class='form-control' rows='3' readonly>");
            // The preview shows the server configuration after subnet extraction, HTML-encoded so
            // its text cannot break out of the textarea.
            sb.Append(WebUtility.HtmlEncode(previewConfig));
            sb.Append("</textarea>");
            sb.Append($"<input type='hidden' id='fileNameHidden' value='{WebUtility.HtmlEncode(fileName)}' />");
            // The hidden field carries the full payload, either plain config text or the ZIP1
            // string. WebUtility.HtmlEncode also encodes apostrophes, which keeps the
            // single-quoted attribute intact.
            sb.Append($"<input type='hidden' id='rawConfigHidden' value='{WebUtility.HtmlEncode(rawConfigPayload)}' />");
            sb.Append("<div class='mt-3'>");
        }
        sb.Append("</div>");
        sb.Append("</div>");
        // success and import always carry the same value: true exactly when no error was
        // collected.
        canimport = !errors.Any();
        return Json(new { success = canimport,
            content = sb.ToString(),
            import = canimport
        });
    }
}
