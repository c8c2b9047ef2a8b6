/*
 * Runs the WireGuard side of the controller. It builds new interfaces with generated keys and
 * stored peer configs, and it brings interfaces up and down with wg-quick or wireguard.exe. It
 * also reports live handshake and traffic figures, helps with import and export, and mails client
 * configs. Live values come from wg show <if> dump, which is cached per interface, split into peer
 * rows by DumpPeerZeilen and matched to terminals by normalized AllowedIPs. Every switch clears
 * that cache and rereads the interface list, so the result follows what WireGuard reports. New
 * interfaces are committed to the database before their .conf file is written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Serilog;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Services.WireGuard;

namespace BRIRENEX.Konnektor.Models
{
    /// <summary>
    /// Ergänzungen des WireGuardControllers: Rechte, Caches, Aktivieren/Deaktivieren, Anlegen einer Schnittstelle,
    /// Live-Abfragen, Mailversand sowie die Hilfsfunktionen für Import, Export und die Auswertung von <c>wg show … dump</c>.
    /// </summary>
    public partial class WireGuardController : Controller
    {
        #region Rechte und Caches

        /// <summary>
        /// Benötigte Berechtigung "Verbindung.&lt;Recht&gt;" je Aktion; nicht aufgeführte Aktionen verlangen alle Rechte.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> RequiredRights = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Index"] = "Read",
            ["GetWireGuardConnections"] = "Read",
            ["GetInterfaceDetails"] = "Read",
            ["GetInterfaceStatsLive"] = "Read",
            ["GetKartenterminalTakenLive"] = "Read",
            ["GetWgStatsLive"] = "Read",
            ["Overview"] = "Read",
            ["Names"] = "Read",
            ["CreateWireGuardConfig"] = "Create",
            ["BerechneWireGuardSubnetz"] = "Create",
            ["ValidateConfigName"] = "Create",
            ["ValidateListenPort"] = "Create",
            ["ValidateEndpoint"] = "Create",
            ["ValidateAllowedIPs"] = "Create",
            ["ValidateIpAddress"] = "Create",
            ["GetFreeClientIps"] = "Create",
            ["SubmitWireGuardConfig"] = "Create",
            ["ImportWireGuardConfig"] = "Create",
            ["ImportWireGuardConfigSave"] = "Create",
            ["GetTeilnehmerErweiterung"] = "Change",
            ["SubmitTeilnehmerHinzufuegen"] = "Change",
            ["ActivateWireGuard"] = "Change",
            ["DeactivateWireGuard"] = "Change",
            ["ReleaseWireGuardClientConfig"] = "Change",
            ["DeleteWireGuardConfig"] = "Delete",
            ["ExDeleteWireGuardConfig"] = "Delete"
        };

        /// <summary>Die vier Rechte der Funktion "Verbindung".</summary>
        private static readonly IEnumerable<string> AllRights = new[] { "Read", "Create", "Change", "Delete" };

        /// <summary>
        /// Holds the text of wg show &lt;if&gt; dump per interface name, together with the time it
        /// was read. Keys compare ordinally, so names that differ only in case are separate
        /// entries, while the interface-list checks in this file ignore case. Switching an
        /// interface or adding peers removes that interface's entry, so the next read is fresh.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (DateTime Timestamp, string Output)> _wgDumpCache = new(StringComparer.Ordinal);
        /// <summary>
        /// Holds one SemaphoreSlim per interface name, under the same ordinal key rules as the dump
        /// cache.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> _wgDumpLocks = new(StringComparer.Ordinal);
        private static DateTime _lastCacheCleanup = DateTime.MinValue;
        /// <summary>
        /// Has a single permit, so at most one holder at a time.
        /// </summary>
        private static readonly SemaphoreSlim _wgInterfacesLock = new SemaphoreSlim(1, 1);

        /// <summary>Verwirft die gecachten Ausgaben von <c>wg show</c> nach einer Statusänderung.</summary>
        private static void LeereWireGuardCache(string configName)
        {
            // Clears the whole list of running interfaces, not just this one, because starting or
            // stopping any tunnel changes that list. The next GetInterfacesCachedAsync call then
            // has to read it again.
            _wgInterfacesCache = null;
            // Drops only this interface's dump. Cached dumps of other interfaces stay as they are.
            _wgDumpCache.TryRemove(configName, out _);
        }
        #endregion

        #region IP-Hilfen

        /// <summary>Ein Bereich von IPv4-Adressen als 32-Bit-Zahlen (einschließlich Start und Ende).</summary>
        private record IpRange(uint Start, uint End)
        {
            /// <summary>
            /// Both bounds count as inside. With Start 10 and End 20, Contains(10) and Contains(20)
            /// are true and Contains(21) is false.
            /// </summary>
            public bool Contains(uint value) => value >= Start && value <= End;
        }

        /// <summary>Liest eine IPv4-Adresse, auch in CIDR-Schreibweise (die Adresse vor dem "/"); wirft bei ungültiger Eingabe.</summary>
        private static IPAddress ParseIpv4(string input)
        {
            IPAddress ip = IPAddress.Parse((input ?? string.Empty).Split('/')[0].Trim());
            // IPAddress.Parse also accepts IPv6 text, so this family check is what limits callers
            // to IPv4. The 32-bit conversions below depend on that.
            if (ip.AddressFamily != AddressFamily.InterNetwork)
                throw new FormatException($"Keine IPv4-Adresse: {input}");
            return ip;
        }

        private static uint IpToUInt(IPAddress ip) => Network.IpToUInt(ip);

        private static IPAddress UIntToIp(uint value) => Network.UIntToIp(value);

        /// <summary>Leitet aus einer Adresse (z.B. 10.0.5.7/32) das /24-Netz ab (10.0.5.0/24); null bei ungültiger Eingabe.</summary>
        private static string? TryGetCidr24(string? ip)
        {
            try
            {
                // Returns null for blank input before any parsing, so the empty case does not go
                // through the exception path.
                if (string.IsNullOrWhiteSpace(ip)) return null;
                // Only the first entry of a multi-address value counts. Any parsing failure,
                // including a non-IPv4 entry, lands in the catch and yields null.
                uint wert = IpToUInt(ParseIpv4(WireGuardSubnetz.Aufteilen(ip).First()));
                // The mask keeps the upper 24 bits and clears the low eight. The result always
                // gets a fixed /24 suffix, whatever prefix the input had.
                return $"{UIntToIp(wert & 0xFFFFFF00)}/24";
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Noch freie Teilnehmeradressen im Subnetz einer Schnittstelle (ohne Netz-, Broadcast- und Serveradresse,
        /// ohne die Adressen der vorhandenen Teilnehmer und Peers).
        /// </summary>
        private List<string> ErmittleFreieTeilnehmerAdressen(WireguardConfiguration schnittstelle, List<WireGuardKartenterminal> vorhandene)
        {
            // Without a resolvable subnet there is nothing to hand out, so an empty list comes
            // back instead of an error.
            var bereich = WireGuardSubnetz.Bereich(schnittstelle?.Subnet);
            if (bereich == null) return new List<string>();

            // A set, so an address named by several sources is reserved only once.
            var belegt = new HashSet<uint>();
            // Ignores entries that do not parse as IPv4 instead of aborting the scan. One
            // malformed address in a config therefore only means that this address is not
            // reserved.
            void Belegen(string? adresse)
            {
                try { belegt.Add(IpToUInt(ParseIpv4(adresse))); } catch { }
            }
            // Reserves the server's own interface address or addresses first.
            foreach (string a in WireGuardSubnetz.Aufteilen(schnittstelle.Details?.Address)) Belegen(a);
            // Then reserves every AllowedIPs entry of the peers in the stored server text, so
            // peers that exist only in the raw config also count as taken.
            foreach (WireGuardConfigurationDetails peer in WireGuardConfigurationDetails.ParsePerPeer(schnittstelle.RawConfigContent ?? string.Empty))
                foreach (string a in peer.AllowedIPs) Belegen(a);
            // Finally reserves the addresses from the stored client configs of the given
            // terminals.
            foreach (WireGuardKartenterminal kt in vorhandene)
                foreach (string a in WireGuardSubnetz.Aufteilen(kt.Details?.Address)) Belegen(a);

            var frei = new List<string>();
            for (uint ip = bereich.Value.start + 1; ip < bereich.Value.ende; ip++)
            {
                if (!belegt.Contains(ip)) frei.Add(UIntToIp(ip).ToString());
            }
            return frei;
        }

        /// <summary>Freie Teilnehmerplätze je Schnittstellenname (nur Schnittstellen mit Subnetz).</summary>
        private async Task<Dictionary<string, int>> ErmittleFreieTeilnehmerPlaetze()
        {
            // Keys ignore case, so two interfaces whose names differ only in case share one entry,
            // and the later one wins.
            var ergebnis = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // Counts only interfaces that have a stored subnet. Reads without tracking because
            // nothing is written back.
            List<WireguardConfiguration> schnittstellen = await _context.WireguardConfiguration.AsNoTracking().Where(w => w.Subnet != null).ToListAsync();
            foreach (WireguardConfiguration s in schnittstellen)
            {
                // Loads each interface's terminals in a separate query. The stored value is the
                // number of addresses ErmittleFreieTeilnehmerAdressen returns for that interface.
                List<WireGuardKartenterminal> kts = await _context.WireGuardKartenterminal.AsNoTracking().Where(k => k.WireguardConfigurationId == s.WireguardConfigurationId).ToListAsync();
                ergebnis[s.Name] = ErmittleFreieTeilnehmerAdressen(s, kts).Count;
            }
            return ergebnis;
        }

        /// <summary>Mandanten des angemeldeten Benutzers (Claim "mids").</summary>
        private async Task<IEnumerable<Mandant>> GetMandantenDesBenutzers()
        {
            // Expects the claim value to be a JSON array of mandant ids, for example '[3,7]'. A
            // missing or blank claim gives an empty result without touching the database.
            string? claim = User?.FindFirst("mids")?.Value;
            if (string.IsNullOrWhiteSpace(claim)) return new List<Mandant>();
            // A JSON null yields null and is replaced by an empty list. Text that is not an int
            // array makes Deserialize throw, and this method does not catch that.
            List<int> mids = JsonSerializer.Deserialize<List<int>>(claim) ?? new List<int>();
            // EF Core turns the id list into an IN filter. Results are sorted by Mandantenname and
            // read without tracking.
            return await _context.Mandant.AsNoTracking().Where(m => mids.Contains(m.MandantId)).OrderBy(m => m.Mandantenname).ToListAsync();
        }
        #endregion

        #region Schnittstelle anlegen

        /// <summary>
        /// Legt eine neue Schnittstelle aus dem Assistenten an: Schlüssel werden mit wg erzeugt, die Server-Konfiguration
        /// und je Teilnehmer eine Client-Konfiguration gespeichert, die .conf-Datei geschrieben und auf Wunsch das Subnetz
        /// in die Subnetzverwaltung übernommen.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> SubmitWireGuardConfig(string Target, int AnzahlDerPeer, string configName, int? serverPort, int? keepalive, string serverPrivKey, string clientEndpoint, string subnetz, bool subnetzverwaltung, int? mandantId, string standardAdminPin)
        {
            // Turns any failure, including one inside key generation or the validation calls, into
            // a JSON error with the base exception's message. The client therefore always gets the
            // success/errormessage shape.
            try
            {
                // Leere Formularfelder kommen als Text "null" an
                serverPrivKey = serverPrivKey == "null" ? null : serverPrivKey?.Trim();
                // Handles the 'null' text the same way as the key above. An empty endpoint later
                // triggers public IP detection.
                clientEndpoint = clientEndpoint == "null" ? null : clientEndpoint?.Trim();
                // The subnet is not trimmed. Null is passed on to WireGuardSubnetz.Berechne as it
                // is.
                subnetz = subnetz == "null" ? null : subnetz;
                // Trims the name before validation, so surrounding spaces neither fail the name
                // check nor produce a second name that differs only by spaces.
                configName = configName?.Trim();

                // Checks the name before anything else, because it later goes into the .conf file
                // name and into wg-quick command lines.
                if (!IsValidConfigName(configName))
                    return Json(new { success = false, errormessage = "Die Schnittstellenbezeichnung enthält ungültige Zeichen. Erlaubt: Buchstaben, Zahlen, Minus, Unterstrich (max. 64 Zeichen)." });
                // Refuses duplicate names both in the database and on disk, since either would
                // clash with the .conf file written further down.
                if (await _context.WireguardConfiguration.AnyAsync(w => w.Name == configName))
                    return Json(new { success = false, errormessage = $"Die Schnittstellenbezeichnung {configName} ist bereits vergeben!" });
                if (await ConfigExistsOnDisk(configName))
                    return Json(new { success = false, errormessage = $"Die Schnittstellenbezeichnung {configName} existiert bereits als Konfigurationsdatei im WireGuard-Verzeichnis!" });
                // The port is mandatory. It goes into ListenPort and, when no endpoint was
                // entered, into the generated endpoint.
                if (!serverPort.HasValue)
                    return Json(new { success = false, errormessage = "Der Eingangsport fehlt." });

                // Reuses the ValidateListenPort action and reads its anonymous result through
                // dynamic. The properties success and error must exist on that result, otherwise
                // the dynamic access throws and the outer catch reports it.
                dynamic portPruefung = ((JsonResult)await ValidateListenPort(serverPort.Value)).Value;
                if (!(bool)portPruefung.success)
                    return Json(new { success = false, errormessage = (string)portPruefung.error });

                // Computes the subnet from the peer count, the requested subnet and the current
                // WireGuard occupancy. The result supplies the server address, the prefix, the
                // subnet string and one address per peer.
                WireGuardSubnetzErgebnis netz = WireGuardSubnetz.Berechne(AnzahlDerPeer, subnetz, ErmittleWireGuardBelegung());
                if (!netz.Gueltig)
                    return Json(new { success = false, errormessage = netz.Fehler });

                // Without an endpoint, looks up the public IP and joins it with the listen port.
                // For example, IP <ip> and port 51820 give '<ip>:51820'.
                if (string.IsNullOrWhiteSpace(clientEndpoint))
                {
                    (bool ok, string publicIp, string fehler) = await ResolvePublicEndpointIp();
                    if (!ok)
                        return Json(new { success = false, errormessage = "Der Endpunkt konnte nicht ermittelt werden: " + fehler });
                    clientEndpoint = $"{publicIp}:{serverPort}";
                }
                // Keepalive defaults to 25 when the form leaves it empty. The same value goes into
                // every peer block of the server and into every client config.
                int erhaltung = keepalive ?? 25;

                // Schlüssel: Server (aus dem Import oder neu) und je Teilnehmer ein Schlüsselpaar mit PresharedKey
                string serverPrivateKey = string.IsNullOrWhiteSpace(serverPrivKey) ? await GeneratePrivateKey() : serverPrivKey;
                // Always derives the public key, also for an imported private key, so the client
                // configs get the server key that matches.
                string serverPublicKey = await GeneratePublicKey(serverPrivateKey);
                // Generates private keys and preshared keys in batches of AnzahlDerPeer, and
                // derives the public keys from the private ones in the same order. Index i in all
                // three arrays therefore belongs to peer i.
                string[] privateKeys = await GenerateBatchKeys("genkey", AnzahlDerPeer);
                string[] presharedKeys = await GenerateBatchKeys("genpsk", AnzahlDerPeer);
                string[] publicKeys = await GenerateBatchPublicKeys(privateKeys);
                // A short array means key generation failed for some peer. Nothing has been saved
                // at this point, so the request ends without side effects.
                if (string.IsNullOrWhiteSpace(serverPublicKey) || privateKeys.Length != AnzahlDerPeer || presharedKeys.Length != AnzahlDerPeer || publicKeys.Length != AnzahlDerPeer)
                    return Json(new { success = false, errormessage = "Die WireGuard-Schlüssel konnten nicht erzeugt werden (wg genkey/genpsk/pubkey)." });

                // The server config gets one [Interface] block, with the subnet's prefix on its
                // address, followed by one [Peer] block per participant.
                var server = new StringBuilder();
                server.AppendLine("[Interface]");
                server.AppendLine($"PrivateKey = {serverPrivateKey}");
                server.AppendLine($"Address = {netz.ServerAdresse}/{netz.Suffix}");
                server.AppendLine($"ListenPort = {serverPort}");
                var teilnehmer = new List<WireGuardKartenterminal>();
                for (int i = 0; i < AnzahlDerPeer; i++)
                {
                    server.AppendLine();
                    server.AppendLine("[Peer]");
                    server.AppendLine($"PublicKey = {publicKeys[i]}");
                    server.AppendLine($"PresharedKey = {presharedKeys[i]}");
                    // Limits each peer to its single /32 address, matching the Address line of
                    // that peer's client config.
                    server.AppendLine($"AllowedIPs = {netz.Teilnehmer[i]}/32");
                    server.AppendLine($"PersistentKeepalive = {erhaltung}");

                    // Names terminals <interface>_P1, _P2 and so on. The client config routes only
                    // the server's /32 address through the tunnel and uses the same preshared key
                    // as the server's peer block.
                    teilnehmer.Add(new WireGuardKartenterminal
                    {
                        Name = $"{configName}_P{i + 1}",
                        RawConfigContent = BuildClientConfig(privateKeys[i], $"{netz.Teilnehmer[i]}/32", serverPublicKey, presharedKeys[i], $"{netz.ServerAdresse}/32", clientEndpoint, erhaltung)
                    });
                }

                // Matches Target case-insensitively after trimming. Anything unknown, including
                // null, is stored as Kartenterminal.
                string ziel = (Target ?? string.Empty).Trim().ToLowerInvariant() switch
                {
                    "konnektor" => "Konnektor",
                    "sonstiges" => "Sonstiges",
                    _ => "Kartenterminal"
                };
                // Stores the interface as inactive; it only runs after ActivateWireGuard.
                var schnittstelle = new WireguardConfiguration
                {
                    Name = configName,
                    Target = ziel,
                    RawConfigContent = server.ToString(),
                    Subnet = netz.Subnetz,
                    Active = false,
                    CreationTime = DateTime.Now
                };

                // Saves the interface, its terminals and the optional subnet entry in one
                // transaction, so a failure leaves none of them behind.
                using (IDbContextTransaction tx = await _context.Database.BeginTransactionAsync())
                {
                    try
                    {
                        _context.WireguardConfiguration.Add(schnittstelle);
                        // This first save is needed to get the generated WireguardConfigurationId,
                        // which the terminals reference.
                        await _context.SaveChangesAsync();
                        foreach (WireGuardKartenterminal kt in teilnehmer)
                            kt.WireguardConfigurationId = schnittstelle.WireguardConfigurationId;
                        _context.WireGuardKartenterminal.AddRange(teilnehmer);
                        // Creates a subnet entry only when it was requested, a mandant is given
                        // and no subnet with the same CIDR exists yet. An existing entry is left
                        // untouched.
                        if (subnetzverwaltung && mandantId.HasValue && !await _context.Subnet.AnyAsync(s => s.CIDR == netz.Subnetz))
                        {
                            _context.Subnet.Add(new Subnet
                            {
                                CIDR = netz.Subnetz,
                                OwnIpAddress = netz.ServerAdresse,
                                MandantId = mandantId.Value,
                                StandardAdminPin = standardAdminPin == "null" ? null : standardAdminPin,
                                Active = true
                            });
                        }
                        // The second save writes the terminals and the subnet. The commit follows
                        // only when both saves succeeded.
                        await _context.SaveChangesAsync();
                        await tx.CommitAsync();
                    }
                    catch (Exception exTx)
                    {
                        // The rollback also removes the interface row written by the first
                        // SaveChangesAsync.
                        await tx.RollbackAsync();
                        Log.Error(exTx, "WireGuardController => Fehler beim Speichern der Schnittstelle " + configName);
                        return Json(new { success = false, errormessage = "Fehler beim Speichern der Schnittstelle: " + exTx.GetBaseException().Message });
                    }
                }

                // Writes the file only after the commit. If writing fails, the error is logged and
                // the request still reports success; StarteSchnittstelleAsync rebuilds a missing
                // file from RawConfigContent.
                try
                {
                    // Uses /etc/wireguard on Linux and the folder from
                    // GetWireGuardConfigFolderPath elsewhere.
                    string ordnerPfad = OperatingSystemIsLinux() ? "/etc/wireguard" : await GetWireGuardConfigFolderPath();
                    Directory.CreateDirectory(ordnerPfad);
                    // Writes UTF-8 without a byte order mark. SanitizeConfigPath builds the final
                    // path from the folder, the name and the extension.
                    await System.IO.File.WriteAllTextAsync(SanitizeConfigPath(ordnerPfad, configName, ".conf"), schnittstelle.RawConfigContent, new UTF8Encoding(false));
                }
                catch (Exception exFile)
                {
                    Log.Error(exFile, "WireGuardController => Fehler beim Export der Server-Konfiguration " + configName + " ins Dateisystem");
                }

                Log.Information($"WireGuardController => Schnittstelle {configName} mit {AnzahlDerPeer} Teilnehmer(n) im Subnetz {netz.Subnetz} von {User?.Identity?.Name} angelegt");
                return Json(new { success = true, message = $"Die Schnittstelle {configName} wurde mit {AnzahlDerPeer} Teilnehmer(n) im Subnetz {netz.Subnetz} angelegt." });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "WireGuardController => Fehler in SubmitWireGuardConfig für " + configName);
                return Json(new { success = false, errormessage = "Unerwarteter Fehler: " + ex.GetBaseException().Message });
            }
        }
        #endregion

        #region Aktivieren / Deaktivieren

        /// <summary>
        /// Both actions are thin wrappers, so each has its own entry in RequiredRights while they
        /// share one implementation.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> ActivateWireGuard(string configName)
        {
            return await SchalteSchnittstelle(configName, true);
        }

        [HttpPost]
        public async Task<IActionResult> DeactivateWireGuard(string configName)
        {
            return await SchalteSchnittstelle(configName, false);
        }

        /// <summary>
        /// Performs the switch at the system level first and only then records the new Active flag,
        /// so the database follows what actually happened.
        /// </summary>
        private async Task<IActionResult> SchalteSchnittstelle(string configName, bool aktivieren)
        {
            // Refuses invalid names before any database or command call.
            if (!IsValidConfigName(configName))
                return Json(new { success = false, errormessage = "Ungültiger Schnittstellenname." });
            try
            {
                // The record may be missing. The switch is still attempted, starting without
                // stored content, but no Active flag is saved.
                WireguardConfiguration schnittstelle = await _context.WireguardConfiguration.FirstOrDefaultAsync(w => w.Name == configName);
                (bool ok, string meldung) = aktivieren
                    ? await StarteSchnittstelleAsync(configName, schnittstelle?.RawConfigContent)
                    : await StoppeSchnittstelleAsync(configName);
                // Saves Active only on success, so a failed switch leaves the database in its
                // previous state.
                if (ok && schnittstelle != null)
                {
                    schnittstelle.Active = aktivieren;
                    await _context.SaveChangesAsync();
                }
                Log.Information($"WireGuardController => {configName} {(aktivieren ? "aktivieren" : "deaktivieren")} durch {User?.Identity?.Name}: {(ok ? "erfolgreich" : meldung)}");
                // isActive is the state the page should show: the old state on failure, the new
                // state on success.
                if (!ok)
                    return Json(new { success = false, errormessage = meldung, isActive = !aktivieren });
                return Json(new { success = true, message = meldung, isActive = aktivieren });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "WireGuardController => Fehler beim Schalten von " + configName);
                return Json(new { success = false, errormessage = ex.GetBaseException().Message });
            }
        }

        /// <summary>
        /// Bringt eine Schnittstelle hoch (Linux: wg-quick up, Windows: wireguard.exe /installtunnelservice). Fehlt die
        /// .conf-Datei, wird sie aus dem gespeicherten Inhalt geschrieben.
        /// </summary>
        private static async Task<(bool ok, string meldung)> StarteSchnittstelleAsync(string configName, string? rawConfig)
        {
            // If the interface is already listed, starting counts as success and nothing is run.
            // This call passes 0, while IsWireGuardInterfaceActiveAsync uses the default argument.
            if ((await GetInterfacesCachedAsync(0)).Contains(configName, StringComparer.OrdinalIgnoreCase))
                return (true, $"Die Schnittstelle {configName} ist bereits aktiv.");

            string ordner = OperatingSystemIsLinux() ? "/etc/wireguard" : await GetWireGuardConfigFolderPath();
            // An empty folder result stops the start with a message instead of writing relative to
            // the working directory.
            if (string.IsNullOrWhiteSpace(ordner))
                return (false, "WireGuard-Konfigurationsordner konnte nicht ermittelt werden.");
            string pfad = SanitizeConfigPath(ordner, configName, ".conf");
            // A .conf.dpapi file also counts as present, since on Windows the service turns a
            // .conf into that form. The file is rebuilt only when neither exists.
            if (!System.IO.File.Exists(pfad) && !System.IO.File.Exists(pfad + ".dpapi"))
            {
                // Without stored content there is nothing to write, so the start fails here.
                if (string.IsNullOrWhiteSpace(rawConfig))
                    return (false, $"Für {configName} gibt es weder eine Konfigurationsdatei noch einen gespeicherten Inhalt.");
                Directory.CreateDirectory(ordner);
                // Passes the stored text through CleanWireGuardConfigText and writes it as UTF-8
                // without a BOM.
                await System.IO.File.WriteAllTextAsync(pfad, CleanWireGuardConfigText(rawConfig), new UTF8Encoding(false));
            }

            string programm = await GetWireGuardQuickExecutablePath();
            if (string.IsNullOrWhiteSpace(programm))
                return (false, "wg-quick bzw. wireguard.exe wurde nicht gefunden.");
            // On Linux, runs wg-quick through bash with stderr merged into stdout, so error text
            // can be shown. On Windows, installs a tunnel service from the file path.
            string ausgabe = OperatingSystemIsLinux()
                ? await RunCommand("bash", $"-c \"{programm} up {configName} 2>&1\"", 30000)
                : await RunCommand(programm, $"/installtunnelservice \"{pfad}\"", 30000);

            // Clears the cache before rechecking; otherwise the check could read the list from
            // before the command ran.
            LeereWireGuardCache(configName);
            // Decides success by whether the interface now appears, not by the command's text. The
            // output is only used for the error message.
            if ((await GetInterfacesCachedAsync(0)).Contains(configName, StringComparer.OrdinalIgnoreCase))
                return (true, $"Die Schnittstelle {configName} wurde aktiviert.");
            return (false, $"Die Schnittstelle {configName} konnte nicht aktiviert werden: {LetzteZeilen(ausgabe)}");
        }

        /// <summary>Nimmt eine Schnittstelle herunter (Linux: wg-quick down, Windows: wireguard.exe /uninstalltunnelservice).</summary>
        private static async Task<(bool ok, string meldung)> StoppeSchnittstelleAsync(string configName)
        {
            // Stopping an interface that is not listed counts as success, and no command is run.
            if (!(await GetInterfacesCachedAsync(0)).Contains(configName, StringComparer.OrdinalIgnoreCase))
                return (true, $"Die Schnittstelle {configName} ist bereits inaktiv.");

            string programm = await GetWireGuardQuickExecutablePath();
            if (string.IsNullOrWhiteSpace(programm))
                return (false, "wg-quick bzw. wireguard.exe wurde nicht gefunden.");
            // On Windows the tunnel service is removed by name, not by file path.
            string ausgabe = OperatingSystemIsLinux()
                ? await RunCommand("bash", $"-c \"{programm} down {configName} 2>&1\"", 30000)
                : await RunCommand(programm, $"/uninstalltunnelservice {configName}", 30000);

            // As with starting, clears the cache and rereads the interface list to decide the
            // result.
            LeereWireGuardCache(configName);
            if (!(await GetInterfacesCachedAsync(0)).Contains(configName, StringComparer.OrdinalIgnoreCase))
                return (true, $"Die Schnittstelle {configName} wurde deaktiviert.");
            return (false, $"Die Schnittstelle {configName} konnte nicht deaktiviert werden: {LetzteZeilen(ausgabe)}");
        }

        private static string LetzteZeilen(string ausgabe)
        {
            // Keeps the last three non-empty trimmed lines, joined by spaces. For example,
            // 'a\n\nb\nc\nd' gives 'b c d'; null gives an empty string.
            return string.Join(" ", (ausgabe ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).TakeLast(3));
        }

        private static async Task<bool> IsWireGuardInterfaceActiveAsync(string configName)
        {
            // Checks membership in the interface list case-insensitively, using the default cache
            // argument.
            return (await GetInterfacesCachedAsync()).Contains(configName, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Übernimmt neue [Peer]-Blöcke mit <c>wg addconf</c> in einen laufenden Tunnel.</summary>
        private static async Task<string> UebernehmeTeilnehmerInAktivenTunnel(string configName, string peerBlocks, string[] publicKeys)
        {
            // Uses a unique temp file per call, so concurrent calls never share a file.
            string datei = Path.Combine(Path.GetTempPath(), $"wg-{Guid.NewGuid():N}.conf");
            try
            {
                await System.IO.File.WriteAllTextAsync(datei, peerBlocks, new UTF8Encoding(false));
                // wg addconf adds the [Peer] blocks from the file to the running interface. The
                // output is kept for the failure message.
                string ausgabe = await RunCommand("bash", $"-c \"wg addconf {configName} {datei} 2>&1\"");
                // Drops this interface's dump so that later live queries see the new peers.
                _wgDumpCache.TryRemove(configName, out _);
                string peers = await RunWireGuardCommand($"show {configName} peers");
                // Success means every new public key appears in the peers listing. The check is a
                // plain substring test on that output.
                if (publicKeys.All(k => peers.Contains(k)))
                    return "Die neuen Teilnehmer wurden in den laufenden Tunnel übernommen.";
                // Returns a message instead of throwing, so callers can report it alongside their
                // other steps.
                return "Die neuen Teilnehmer konnten nicht in den laufenden Tunnel übernommen werden: " + LetzteZeilen(ausgabe);
            }
            finally
            {
                // Deletes the temp file in every case. A failing delete is swallowed, so it cannot
                // replace the actual result.
                try { System.IO.File.Delete(datei); } catch { }
            }
        }

        /// <summary>
        /// Nimmt das Verzeichnis von wg in den Suchpfad auf, damit wg und wg-quick über ihren Namen aufgerufen werden können.
        /// </summary>
        public static async Task EnsureWireGuardInPathAsync()
        {
            // Returns early with a warning when wg cannot be found, leaving PATH unchanged.
            string wg = await GetWireGuardExecutablePath();
            if (string.IsNullOrWhiteSpace(wg))
            {
                Log.Warning("WireGuardController => WireGuard (wg) ist nicht installiert.");
                return;
            }
            string ordner = Path.GetDirectoryName(wg)!;
            string pfad = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            // Compares entries by exact string, so the folder is added only once per process.
            if (!pfad.Split(Path.PathSeparator).Contains(ordner))
            {
                // Prepends the folder so it is searched first. The change applies to the current
                // process and to the child processes it starts.
                Environment.SetEnvironmentVariable("PATH", ordner + Path.PathSeparator + pfad);
                Log.Information($"WireGuardController => {ordner} wurde in den Suchpfad aufgenommen.");
            }
        }

        /// <summary>
        /// Bringt beim Start die Schnittstellen wieder hoch, die als aktiv gespeichert sind.
        /// </summary>
        public static async Task RestoreActiveInterfacesAsync(TMSContext context)
        {
            // Restarts only rows flagged Active. The method is static, so it takes the context as
            // a parameter instead of using the controller's own.
            List<WireguardConfiguration> aktive = await context.WireguardConfiguration.AsNoTracking().Where(w => w.Active).ToListAsync();
            foreach (WireguardConfiguration s in aktive)
            {
                // Skips rows with invalid names silently, because those names would otherwise
                // reach the start commands.
                if (!IsValidConfigName(s.Name)) continue;
                (bool ok, string meldung) = await StarteSchnittstelleAsync(s.Name, s.RawConfigContent);
                // Only logs the results. A failing interface does not stop the others, and the
                // stored Active flag is not changed.
                if (ok) Log.Information("WireGuardController => " + meldung);
                else Log.Error("WireGuardController => " + meldung);
            }
        }
        #endregion

        #region Live-Abfragen

        [HttpGet]
        public async Task<IActionResult> GetInterfaceStatsLive(string configName)
        {
            // Answers a blank name with success false, before any other check.
            if (string.IsNullOrWhiteSpace(configName))
                return Json(new { success = false });
            // Answers names containing TMS-KT with isKt true and reads no dump for them.
            if (configName.IndexOf("TMS-KT", StringComparison.OrdinalIgnoreCase) >= 0)
                return Json(new { success = true, isKt = true });

            // Only interfaces with exactly one peer produce values; zero peers or several peers
            // give success false.
            var stats = TryGetSinglePeerStatsFromDump(await GetDumpCachedAsync(configName));
            if (!stats.HasValue)
                return Json(new { success = false, isKt = false });
            var (lastHandshake, rx, tx) = stats.Value;
            // A handshake of 0 means no key exchange yet. It is shown as that message instead of
            // being formatted as a 1970 date.
            return Json(new
            {
                success = true,
                isKt = false,
                handshakeText = lastHandshake == 0 ? "Kein aktiver Schlüsseltausch – keine VPN-Verbindung" : FormatHandshake(lastHandshake),
                transferText = $"{FormatBytes(rx)} ↓ / {FormatBytes(tx)} ↑"
            });
        }

        [HttpGet]
        public async Task<IActionResult> GetKartenterminalTakenLive(string configName, int[] ktIds)
        {
            try
            {
                // Looks the interface up by name; an unknown name ends with success false.
                WireguardConfiguration schnittstelle = await _context.WireguardConfiguration.AsNoTracking().FirstOrDefaultAsync(w => w.Name == configName);
                if (schnittstelle == null)
                    return Json(new { success = false });
                // A null id array becomes empty, so no terminals are loaded.
                List<int> ids = (ktIds ?? Array.Empty<int>()).ToList();
                // Loads with tracking, because BelegenNachHandshake may change the Taken flags
                // that are saved below.
                List<WireGuardKartenterminal> kts = await _context.WireGuardKartenterminal
                    .Where(k => k.WireguardConfigurationId == schnittstelle.WireguardConfigurationId && ids.Contains(k.WireGuardKartenterminalId))
                    .ToListAsync();
                // Matches handshake times per AllowedIPs entry, taken from the cached dump,
                // against the terminals.
                var handshakes = ParsePeerHandshakesByAllowedIp(await GetDumpCachedAsync(schnittstelle.Name));
                // Saves only when at least one terminal changed, so polling does not write every
                // time.
                if (WireGuardPeerBelegung.BelegenNachHandshake(kts, handshakes, DateTimeOffset.UtcNow.ToUnixTimeSeconds()) > 0)
                    await _context.SaveChangesAsync();
                return Json(new { success = true, items = kts.Select(k => new { id = k.WireGuardKartenterminalId, taken = k.Taken }) });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "WireGuardController => Fehler in GetKartenterminalTakenLive");
                return Json(new { success = false });
            }
        }

        [HttpGet]
        public async Task<IActionResult> GetWgStatsLive(int? wireguardKartenterminalConfigId)
        {
            // A null id matches no row and returns success false.
            WireGuardKartenterminal kt = await _context.WireGuardKartenterminal.AsNoTracking().FirstOrDefaultAsync(k => k.WireGuardKartenterminalId == wireguardKartenterminalConfigId);
            if (kt == null)
                return Json(new { success = false });
            // The interface may be missing; GetWireGuardStats then reports it as not active.
            WireguardConfiguration schnittstelle = await _context.WireguardConfiguration.AsNoTracking().FirstOrDefaultAsync(w => w.WireguardConfigurationId == kt.WireguardConfigurationId);
            return Json(new { success = true, html = BuildLiveStatsHtml(await GetWireGuardStats(kt, schnittstelle)) });
        }

        /// <summary>Live-Werte eines Teilnehmers aus <c>wg show &lt;if&gt; dump</c>.</summary>
        private sealed class WireGuardLiveStats
        {
            /// <summary>
            /// False when the interface is not running; the other values then keep their defaults.
            /// </summary>
            public bool SchnittstelleAktiv { get; set; }
            public bool PeerGefunden { get; set; }
            /// <summary>
            /// Unix seconds of the last handshake, 0 when there has been none.
            /// </summary>
            public long Handshake { get; set; }
            public long Rx { get; set; }
            public long Tx { get; set; }
            /// <summary>
            /// Null when wg reports '(none)'.
            /// </summary>
            public string? Endpoint { get; set; }
        }

        private async Task<WireGuardLiveStats> GetWireGuardStats(WireGuardKartenterminal kt, WireguardConfiguration schnittstelle)
        {
            var stats = new WireGuardLiveStats();
            // Missing data yields all-false stats, which BuildLiveStatsHtml shows as an inactive
            // interface.
            if (kt == null || schnittstelle == null) return stats;
            stats.SchnittstelleAktiv = await IsWireGuardInterfaceActiveAsync(schnittstelle.Name);
            // Reads no dump for an interface that is not running.
            if (!stats.SchnittstelleAktiv) return stats;

            // Normalizes the terminal's address with the same function used on the dump entries,
            // so both sides are compared in one form.
            string adresse = NormalizeAllowedIpKey(kt.Details?.Address ?? string.Empty);
            foreach (string[] peer in DumpPeerZeilen(await GetDumpCachedAsync(schnittstelle.Name)))
            {
                // Column 3 holds the peer's AllowedIPs. A peer matches when any of its entries
                // equals the terminal's address.
                if (!WireGuardSubnetz.Aufteilen(peer[3]).Any(a => NormalizeAllowedIpKey(a) == adresse)) continue;
                stats.PeerGefunden = true;
                stats.Endpoint = peer[2] == "(none)" ? null : peer[2];
                // Columns 4 to 6 are the handshake time and the received and sent bytes. Values
                // that do not parse stay 0.
                long.TryParse(peer[4], out long hs);
                long.TryParse(peer[5], out long rx);
                long.TryParse(peer[6], out long tx);
                (stats.Handshake, stats.Rx, stats.Tx) = (hs, rx, tx);
                // The first matching peer wins.
                break;
            }
            return stats;
        }

        private static string BuildLiveStatsHtml(WireGuardLiveStats stats)
        {
            var html = new StringBuilder();
            html.Append("<table class='table table-sm w-100' style='font-size: 0.9em;'><tbody>");
            // Three outcomes: the interface is down, the peer is missing from the running
            // interface, or full details are shown.
            if (!stats.SchnittstelleAktiv)
            {
                html.Append("<tr><td colspan='2'><span class='grey-dot'></span> Die Schnittstelle ist nicht aktiv.</td></tr>");
            }
            else if (!stats.PeerGefunden)
            {
                html.Append("<tr><td colspan='2'><span class='grey-dot'></span> Der Teilnehmer ist in der laufenden Schnittstelle nicht eingetragen.</td></tr>");
            }
            else
            {
                // TunnelOnline decides the online status from the handshake time and the current
                // Unix time.
                bool online = WireGuardPeerBelegung.TunnelOnline(stats.Handshake, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                html.Append($"<tr><td style='width:30%'>Status</td><td><span class='{(online ? "green-dot" : "grey-dot")}'></span> {(online ? "Online" : "Offline")}</td></tr>");
                // HTML-encodes the handshake text and the endpoint, since both are put into markup
                // that the client receives as html.
                html.Append($"<tr><td>Letzter Schlüsseltausch</td><td>{(stats.Handshake == 0 ? "Kein Schlüsseltausch" : WebUtility.HtmlEncode(FormatHandshake(stats.Handshake)))}</td></tr>");
                html.Append($"<tr><td>Traffic</td><td>{FormatBytes(stats.Rx)} ↓ / {FormatBytes(stats.Tx)} ↑</td></tr>");
                html.Append($"<tr><td>Endpunkt</td><td>{WebUtility.HtmlEncode(stats.Endpoint ?? "-")}</td></tr>");
            }
            html.Append("</tbody></table>");
            return html.ToString();
        }

        /// <summary>Adresse einer Schnittstelle laut <c>ip -o -4 addr show dev &lt;if&gt;</c>.</summary>
        private static string GetWireGuardAddress(string? iface)
        {
            // Checks the name before it is placed into the ip command line; otherwise returns
            // 'Nicht gesetzt'.
            if (string.IsNullOrWhiteSpace(iface) || !IsValidConfigName(iface)) return "Nicht gesetzt";
            string? ausgabe = TryRunAndRead("ip", $"-o -4 addr show dev {iface}", 2500);
            var treffer = Regex.Matches(ausgabe ?? string.Empty, @"\binet\s+(\d+\.\d+\.\d+\.\d+/\d+)").Select(m => m.Groups[1].Value).ToList();
            // No output or no match gives the same 'Nicht gesetzt' as an invalid name.
            return treffer.Count > 0 ? string.Join(", ", treffer) : "Nicht gesetzt";
        }
        #endregion

        #region Auswertung wg show dump

        /// <summary>Peer-Zeilen eines Dumps (8 Spalten: pubkey, psk, endpoint, allowed-ips, latest-handshake, rx, tx, keepalive).</summary>
        private static IEnumerable<string[]> DumpPeerZeilen(string dump)
        {
            // Die erste Zeile beschreibt die Schnittstelle selbst (4 Spalten)
            return (dump ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Skip(1)
                .Select(z => z.TrimEnd('\r').Split('\t'))
                .Where(s => s.Length >= 8);
        }

        /// <summary>
        /// Letzter Schlüsseltausch je AllowedIPs-Eintrag (Original und normalisierter Schlüssel, Groß-/Kleinschreibung egal).
        /// </summary>
        internal static Dictionary<string, long> ParsePeerHandshakesByAllowedIp(string dump)
        {
            // Keys are case-insensitive, so entries that differ only in letter case share one
            // slot.
            var ergebnis = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            foreach (string[] peer in DumpPeerZeilen(dump))
            {
                // Leaves out peers whose handshake column is not a number.
                if (!long.TryParse(peer[4], out long hs)) continue;
                // A peer with several AllowedIPs entries contributes each of them.
                foreach (string eintrag in WireGuardSubnetz.Aufteilen(peer[3]))
                {
                    // Stores both the raw entry and its normalized form, so lookups succeed with
                    // either. When two peers list the same entry, the later row overwrites the
                    // earlier one.
                    ergebnis[eintrag] = hs;
                    ergebnis[NormalizeAllowedIpKey(eintrag)] = hs;
                }
            }
            return ergebnis;
        }

        private static string NormalizeAllowedIpKey(string allowedIp) => WireGuardPeerBelegung.NormalizeAllowedIpKey(allowedIp);

        /// <summary>Handshake und Traffic einer Schnittstelle mit genau einem Peer; sonst null.</summary>
        private static (long lastHandshake, long rx, long tx)? TryGetSinglePeerStatsFromDump(string dump)
        {
            List<string[]> peers = DumpPeerZeilen(dump).ToList();
            // Zero peers or several peers give null.
            if (peers.Count != 1) return null;
            // Unparsable columns stay 0.
            long.TryParse(peers[0][4], out long hs);
            long.TryParse(peers[0][5], out long rx);
            long.TryParse(peers[0][6], out long tx);
            return (hs, rx, tx);
        }

        private static string FormatHandshake(long epoch)
        {
            // Reads the epoch as UTC seconds.
            DateTimeOffset zeitpunkt = DateTimeOffset.FromUnixTimeSeconds(epoch);
            TimeSpan alter = DateTimeOffset.UtcNow - zeitpunkt;
            // Picks the largest fitting unit and truncates: 45 s gives '45 Sekunden', 90 s gives
            // '1 Minuten', 30 h gives '30 Stunden', 50 h gives '2 Tagen'. Hours are used up to 48.
            // A future time has a negative age and is clamped to '0 Sekunden'.
            string vor = alter.TotalSeconds < 60 ? $"{Math.Max(0, (int)alter.TotalSeconds)} Sekunden"
                : alter.TotalMinutes < 60 ? $"{(int)alter.TotalMinutes} Minuten"
                : alter.TotalHours < 48 ? $"{(int)alter.TotalHours} Stunden"
                : $"{(int)alter.TotalDays} Tagen";
            // Shows the absolute time in the server's local time zone.
            return $"{zeitpunkt.LocalDateTime:dd.MM.yyyy HH:mm:ss} (vor {vor})";
        }

        private static string FormatBytes(long bytes)
        {
            string[] einheiten = { "B", "KiB", "MiB", "GiB", "TiB" };
            double wert = bytes;
            int i = 0;
            // Divides by 1024 until the value is below 1024 or the last unit is reached. For
            // example, 1536 gives '1.50 KiB' with the current culture's separator; anything beyond
            // TiB stays in TiB.
            while (wert >= 1024 && i < einheiten.Length - 1)
            {
                wert /= 1024;
                i++;
            }
            // Below 1024 the exact byte count is shown without decimals, for example '500 B'.
            // Negative values also stay in bytes.
            return i == 0 ? $"{bytes} B" : $"{wert:0.00} {einheiten[i]}";
        }

        /// <summary>Die gespeicherte Konfiguration als Schlüssel/Wert-Tabelle für die Detailansicht.</summary>
        private static Dictionary<string, string> ParseWireGuardConfig(string raw)
        {
            var daten = new Dictionary<string, string>();
            WireGuardConfigurationDetails d = WireGuardConfigParser.ParseSingle(raw);
            // Adds only values with visible text, so absent settings do not appear as empty rows.
            // Keys are inserted in the order listed below.
            void Setze(string schluessel, object? wert)
            {
                if (wert != null && !string.IsNullOrWhiteSpace(wert.ToString())) daten[schluessel] = wert.ToString()!;
            }
            Setze("PrivateKey", d.PrivateKey);
            Setze("Address", d.Address);
            Setze("ListenPort", d.ListenPort);
            Setze("MTU", d.MTU);
            Setze("DNS", d.DNS);
            // Joins AllowedIPs with ', ' and skips an empty list.
            Setze("AllowedIPs", d.AllowedIPs.Any() ? string.Join(", ", d.AllowedIPs) : null);
            Setze("Endpoint", d.Endpoint);
            Setze("PersistentKeepalive", d.PersistentKeepalive);
            return daten;
        }
        #endregion

        #region Import / Export

        /// <summary>Inhalt eines ZIP-Imports (Server-Konfiguration und Client-Konfigurationen).</summary>
        public sealed class ZipImportPayload
        {
            public string ServerName { get; set; } = string.Empty;
            public string ServerConfig { get; set; } = string.Empty;
            /// <summary>
            /// Client configs from the ZIP, each with its own name and text.
            /// </summary>
            public List<ZipImportClient> Clients { get; set; } = new List<ZipImportClient>();
        }

        public sealed class ZipImportClient
        {
            public string Name { get; set; } = string.Empty;
            public string Config { get; set; } = string.Empty;
        }

        /// <summary>Server-Konfiguration eines Imports mit ihren Peers.</summary>
        private sealed class ImportierterServer
        {
            public string? PrivateKey { get; set; }
            public string? Address { get; set; }
            public int? ListenPort { get; set; }
            public List<ImportierterPeer> Peers { get; set; } = new List<ImportierterPeer>();
        }

        private sealed class ImportierterPeer
        {
            public string? PublicKey { get; set; }
            public string? PresharedKey { get; set; }
            public string? AllowedIpsRaw { get; set; }
            public int? PersistentKeepalive { get; set; }
        }

        /// <summary>
        /// The marker starts with '#', so WireGuard config readers treat the export header as a
        /// comment line.
        /// </summary>
        private const string ExportSubnetzPraefix = "# TMS-Subnetz:";

        /// <summary>Kopfzeile mit dem Subnetz, die im ZIP-Export vor der Server-Konfiguration steht (leer ohne Subnetz).</summary>
        private static string ExportSubnetzZeile(string? subnet)
        {
            return string.IsNullOrWhiteSpace(subnet) ? string.Empty : $"{ExportSubnetzPraefix} {subnet.Trim()}\n";
        }

        /// <summary>Trennt die Subnetz-Kopfzeile (siehe <see cref="ExportSubnetzZeile"/>) von der Konfiguration.</summary>
        private static (string? exportSubnetz, string config) EntnehmeExportSubnetz(string text)
        {
            text ??= string.Empty;
            // Matches the header only at the very start of the text, with leading whitespace
            // allowed. It captures the first non-space token and also consumes the line ending,
            // \r\n or \n.
            Match m = Regex.Match(text, @"\A\s*" + Regex.Escape(ExportSubnetzPraefix) + @"[ \t]*(\S*)[ \t]*\r?\n?");
            // Without the header, the text comes back unchanged.
            if (!m.Success) return (null, text);
            string subnetz = m.Groups[1].Value;
            // Removes the header even when its token is empty; the subnet is then null.
            return (string.IsNullOrWhiteSpace(subnetz) ? null : subnetz, text.Substring(m.Length));
        }

        /// <summary>
        /// Subnetz eines Imports: das exportierte, sonst das Netz der Server-Adresse (bei Präfix /8 bis /30).
        /// </summary>
        private static string? ErmittleImportSubnetz(string? exportSubnetz, string config)
        {
            var bereich = WireGuardSubnetz.Bereich(exportSubnetz);
            if (bereich != null)
                return $"{UIntToIp(bereich.Value.start)}/{exportSubnetz!.Split('/').ElementAtOrDefault(1) ?? "32"}";

            // Otherwise uses the first entry of the server's Address.
            string? adresse = WireGuardSubnetz.Aufteilen(WireGuardConfigParser.ParseSingle(config).Address).FirstOrDefault();
            string[] teile = (adresse ?? string.Empty).Split('/');
            if (teile.Length != 2 || !int.TryParse(teile[1], out int suffix) || suffix < 8 || suffix > 30) return null;
            bereich = WireGuardSubnetz.Bereich(adresse);
            return bereich == null ? null : $"{UIntToIp(bereich.Value.start)}/{suffix}";
        }

        /// <summary>
        /// Counts [Peer] headers case-insensitively, each on its own line, allowing indentation and
        /// a trailing # or ; comment.
        /// </summary>
        private static int CountPeers(string content) => Regex.Matches(content ?? string.Empty, @"(?im)^\s*\[Peer\]\s*(?:[#;].*)?$").Count;

        /// <summary>
        /// True only for a ListenPort line with a numeric value.
        /// </summary>
        private static bool HasListenPort(string content) => Regex.IsMatch(content ?? string.Empty, @"(?im)^\s*ListenPort\s*=\s*\d+");

        /// <summary>
        /// Any non-space value after 'Endpoint =' counts.
        /// </summary>
        private static bool HasEndpoint(string content) => Regex.IsMatch(content ?? string.Empty, @"(?im)^\s*Endpoint\s*=\s*\S+");

        private static bool HasPrivateKey(string content) => !string.IsNullOrWhiteSpace(ExtractPrivateKey(content));

        /// <summary>
        /// Returns the first PrivateKey value in the text, whatever section it is in. The value is
        /// the first run of non-space characters.
        /// </summary>
        private static string? ExtractPrivateKey(string content)
        {
            Match m = Regex.Match(content ?? string.Empty, @"(?im)^\s*PrivateKey\s*=\s*(\S+)");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>Client-Dateien heißen wie exportiert &lt;Schnittstelle&gt;_P&lt;n&gt; bzw. &lt;Schnittstelle&gt;_client.</summary>
        private static bool IsClientFileName(string name) => Regex.IsMatch(name ?? string.Empty, @"(?i)(_P\d+|client|peer)$");

        private static ImportierterServer ParseImportedServerConfig(string raw)
        {
            var server = new ImportierterServer();
            // Takes the interface fields from ParseSingle whether or not peers exist.
            WireGuardConfigurationDetails schnittstelle = WireGuardConfigParser.ParseSingle(raw);
            server.PrivateKey = schnittstelle.PrivateKey;
            server.Address = schnittstelle.Address;
            server.ListenPort = schnittstelle.ListenPort;
            // Text without a [Peer] header keeps the empty Peers list and skips the per-peer
            // parser.
            if (CountPeers(raw) == 0) return server;
            // Keeps each peer's AllowedIPs as one string joined with ', '.
            server.Peers = WireGuardConfigParser.ParsePerPeer(raw).Select(p => new ImportierterPeer
            {
                PublicKey = p.PublicKey,
                PresharedKey = p.PresharedKey,
                AllowedIpsRaw = string.Join(", ", p.AllowedIPs),
                PersistentKeepalive = p.PersistentKeepalive
            }).ToList();
            return server;
        }

        /// <summary>Client-Adresse aus den AllowedIPs des Server-Peers (erster Eintrag, als /32 wenn ohne Präfix).</summary>
        private static string PickClientAddressFromAllowedIps(string? raw)
        {
            // Takes the first entry from Aufteilen; null or empty input gives an empty string.
            string eintrag = WireGuardSubnetz.Aufteilen(raw).FirstOrDefault() ?? string.Empty;
            return eintrag.Length == 0 || eintrag.Contains('/') ? eintrag : eintrag + "/32";
        }

        private static string ReplacePeerPublicKey(string conf, string oldKey, string newKey)
        {
            // Replaces only PublicKey lines whose whole value equals oldKey, allowing trailing
            // spaces or tabs, and keeps the indentation. The key is escaped because base64 keys
            // can contain '+'. The evaluator inserts newKey literally, so a '$' in it is not read
            // as a substitution.
            return Regex.Replace(conf ?? string.Empty, @"(?im)^(\s*PublicKey\s*=\s*)" + Regex.Escape(oldKey.Trim()) + @"[ \t]*$", m => m.Groups[1].Value + newKey);
        }

        /// <summary>Client-Konfiguration eines Teilnehmers (Aufbau wie beim Nachtragen von Teilnehmern).</summary>
        private static string BuildClientConfig(string clientPrivateKey, string clientAddress, string serverPublicKey, string? presharedKey, string? allowedIpsForPeer, string endpoint, int? persistentKeepalive)
        {
            // Every client gets the same layout: [Interface] with its key and address, then one
            // [Peer] for the server.
            var client = new StringBuilder();
            client.AppendLine("[Interface]");
            client.AppendLine($"PrivateKey = {clientPrivateKey}");
            client.AppendLine($"Address = {clientAddress}");
            client.AppendLine();
            client.AppendLine("[Peer]");
            client.AppendLine($"PublicKey = {serverPublicKey}");
            // Writes PresharedKey and PersistentKeepalive only when they are given. AllowedIPs and
            // Endpoint are always written, even when empty.
            if (!string.IsNullOrWhiteSpace(presharedKey)) client.AppendLine($"PresharedKey = {presharedKey}");
            client.AppendLine($"AllowedIPs = {allowedIpsForPeer}");
            client.AppendLine($"Endpoint = {endpoint}");
            if (persistentKeepalive.HasValue) client.AppendLine($"PersistentKeepalive = {persistentKeepalive}");
            return client.ToString();
        }

        /// <summary>
        /// Windows: der WireGuard-Dienst verschlüsselt eine in den Konfigurationsordner gelegte .conf selbst zu
        /// .conf.dpapi; geprüft wird, ob die verschlüsselte Datei vorliegt.
        /// </summary>
        private static bool DpapiConfigExists(string configDir, string fileName)
        {
            // fileName comes without an extension; the dpapi suffix is passed to
            // SanitizeConfigPath as the extension.
            return System.IO.File.Exists(SanitizeConfigPath(configDir, fileName, ".conf.dpapi"));
        }

        /// <summary>Linux-Container auf einem Windows-Host (Docker Desktop/WSL) erkennt man am Kernel-Namen.</summary>
        private static bool IsHostRunningOnWindows()
        {
            // Reads the kernel version text from /proc and looks for 'microsoft' in any case.
            return System.IO.File.ReadAllText("/proc/version").Contains("microsoft", StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Mailversand

        /// <summary>Versendet die Client-Konfiguration als .conf-Anhang per E-Mail.</summary>
        [HttpPost]
        public async Task<IActionResult> PrepareWireGuardClientConfigEmail(int? wireguardKartenterminalConfigId, string toEmail)
        {
            // Any failure, including one from the email sender, ends as a JSON error with the base
            // exception's message.
            try
            {
                // Reuses ValidateMailadress and reads its result through dynamic. The properties
                // success and errormessage must exist on that result.
                dynamic pruefung = ((JsonResult)await ValidateMailadress(toEmail)).Value;
                if (!(bool)pruefung.success)
                    return Json(new { success = false, errormessage = (string)pruefung.errormessage });

                // Reads without tracking. A missing row or an empty config ends here, before
                // anything is sent.
                WireGuardKartenterminal kt = await _context.WireGuardKartenterminal.AsNoTracking().FirstOrDefaultAsync(k => k.WireGuardKartenterminalId == wireguardKartenterminalConfigId);
                if (kt == null || string.IsNullOrWhiteSpace(kt.RawConfigContent))
                    return Json(new { success = false, errormessage = "Konfiguration wurde nicht gefunden." });

                // The attachment bytes are UTF-8 without a BOM and are named <terminal>.conf.
                var anhang = new List<AttachmentFile>
                {
                    new AttachmentFile { content = new UTF8Encoding(false).GetBytes(kt.RawConfigContent), FName = kt.Name + ".conf" }
                };
                // HTML-encodes the terminal name before it goes into the mail body.
                string nachricht = $"<p>Guten Tag,</p><p>anbei erhalten Sie die WireGuard-Konfiguration <b>{WebUtility.HtmlEncode(kt.Name)}</b> für Ihr Kartenterminal.</p>"
                    + "<p>Bitte behandeln Sie die Datei vertraulich, sie enthält den privaten Schlüssel des Teilnehmers.</p>";
                // Passes the trimmed address for both address arguments of SendEmailAsync.
                await _emailSender.SendEmailAsync(toEmail.Trim(), toEmail.Trim(), $"WireGuard-Konfiguration {kt.Name}", nachricht, anhang);

                // The log line records the address as entered, untrimmed.
                Log.Information($"WireGuardController => Konfiguration {kt.Name} wurde von {User?.Identity?.Name} an {toEmail} versendet");
                return Json(new { success = true, message = $"Die Konfiguration {kt.Name} wurde an {toEmail.Trim()} versendet." });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "WireGuardController => Fehler beim Versand der Client-Konfiguration");
                return Json(new { success = false, errormessage = "Fehler beim Versand: " + ex.GetBaseException().Message });
            }
        }
        #endregion
    }
}
