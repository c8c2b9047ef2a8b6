/*
 * Serves the MVC pages and JSON endpoints for stored WireGuard interfaces and their participants
 * (card terminals), and keeps the database, the server .conf file and a running tunnel in step.
 * Before any action runs, OnActionExecutionAsync looks up the action's required "Verbindung" right
 * and stops the request if the user lacks it. The subnet and address actions read current
 * occupancy from the database through ErmittleWireGuardBelegung or
 * ErmittleFreieTeilnehmerAdressen. SubmitTeilnehmerHinzufuegen takes free addresses, generates
 * keys, appends [Peer] blocks and saves the interface and new terminals in one transaction. Only
 * after that does it rewrite the .conf file and update a running tunnel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Serilog;
using BRIRENEX.Backup;

namespace BRIRENEX.Konnektor.Models
{
    /// <summary>
	/// Controller für Wireguard
	/// </summary>
    [Authorize]
    public partial class WireGuardController : Controller
    {
        #region Initialisierung
        private readonly IConfiguration _configuration;
        /// <summary>
        /// The EF Core context is injected per request and shared by every action and helper of
        /// this instance, so tracked entities stay tracked across the steps of one action.
        /// </summary>
        private readonly TerminalManagementsystem.Data.TMSContext _context;
        private readonly TerminalManagementsystem.Data.EmailSender _emailSender;
        private readonly IWebHostEnvironment _env;
		/// <summary>
		/// Static, so one value is shared by all controller instances and requests; the tuple holds
		/// a timestamp, raw text and a list of interface names, or null while empty.
		/// </summary>
		private static (DateTime ts, string raw, List<string> interfaces)? _wgInterfacesCache;

		public WireGuardController(IConfiguration configuration, TerminalManagementsystem.Data.TMSContext context, TerminalManagementsystem.Data.EmailSender emailsender, IWebHostEnvironment env)

        {
            _configuration = configuration;
			_context = context;
			_emailSender = emailsender;
			_env = env;
		}

		/// <summary>
		/// Builds a MasterData over the same context and returns the user's granted function names;
		/// HasRight expects entries such as "Verbindung.Read".
		/// </summary>
		private async Task<List<string>> getBerechtigungen(string user)
		{
			TerminalManagementsystem.Data.MasterData pMaster = new TerminalManagementsystem.Data.MasterData(_context);
			List<string> moduleList = await pMaster.getGrantedFunctionList(user);
			return moduleList;
		}
        #endregion

        #region OnActionExecutionAsync

		/// <summary>
		/// Runs before every action of this controller; if the check fails it sets context.Result
		/// and returns without calling next, so the action never executes.
		/// </summary>
		public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
		{
			string action = (context.ActionDescriptor as ControllerActionDescriptor)?.ActionName ?? string.Empty;
			// Actions with no entry in RequiredRights fall back to "All", meaning every entry of
			// AllRights is required.
			string right = RequiredRights.TryGetValue(action, out string mapped) ? mapped : "All";
			List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
			if (!HasRight(berechtigungen, right))
			{
				Log.Warning("WireGuardController => {User} hat für {Action} nicht die Berechtigung Verbindung.{Right}.", User?.Identity?.Name, action, right);
				string meldung = right == "All" ? "Für diese Funktion sind alle Berechtigungen für \"Verbindung\" erforderlich." : "Für diese Funktion fehlt die Berechtigung \"" + Bezeichnung(right) + "\".";
				// Index is a normal page request, so it is redirected to the home page; every
				// other action is called by script and gets a 403 with the JSON error shape the
				// client reads.
				context.Result = action == "Index" ? RedirectToAction("Index", "Home") : StatusCode(403, new { success = false, errormessage = meldung });
				return;
			}
			await next();
		}

		private static bool HasRight(List<string> berechtigungen, string right)
		{
			// For "All", every single right must be present with the "Verbindung." prefix;
			// otherwise only the one, e.g. "Delete" needs exactly "Verbindung.Delete"
			// (List.Contains compares strings exactly).
			if (right == "All")
				return AllRights.All(single => berechtigungen.Contains("Verbindung." + single));
			return berechtigungen.Contains("Verbindung." + right);
		}

		private static string Bezeichnung(string right)
		{
			// Maps a right to the German label used in the denial message; unknown rights fall
			// back to "Verbindung " plus the raw name.
			return right switch
			{
				"Read" => "Verbindung lesen",
				"Create" => "Verbindung anlegen",
				"Change" => "Verbindung ändern",
				"Delete" => "Verbindung löschen",
				_ => "Verbindung " + right
			};
		}
		#endregion

		#region Index

		public async Task<IActionResult> Index()
		{
			// The permission list goes to the view so it can show or hide controls; the other
			// ViewBag flags are read by the layout.
			ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
			ViewBag.Kartenterminal = true;
			ViewBag.WireGuardPage = true;
			ViewBag.Verbindung = true;
			// All stored interfaces are loaded and passed as the page model.
			List<WireguardConfiguration> kons = await _context.WireguardConfiguration.ToListAsync();

			return View(kons);
		}
        #endregion

        #region CreateWireGuardConfig

        [HttpPost]
		public async Task<IActionResult> CreateWireGuardConfig()
		{
			try
			{
				(string config, bool? import, string _) = await GenerateNewWireGuardConfigForm(null, null, null);
				return Json(new { success = true, content = config, import = import });
			}
			catch (Exception ex)
			{
				// Errors come back as HTTP 200 with success false, so the client must check the
				// flag rather than the status code.
				return Json(new { success = false, errormessage = "Fehler beim Erstellen der Konfiguration: " + ex.Message });
			}
		}
		#endregion

		#region WireGuardSubnetzerstellung

		/// <summary>
		/// Liefert die nächsten freien Client-IPs anhand der Datenbank.
		/// </summary>
		[HttpPost]
		public IActionResult GetFreeClientIps(int peerCount, string serverIp)
		{
            try
            {
                List<string> freeIps = GetNextFreeClientIpsFromDatabase(peerCount, serverIp);
                return Json(new { success = true, ips = freeIps });
            }
            catch (Exception ex)
            {
                // This endpoint reports errors under "message", not "errormessage" as other
                // actions do.
                return Json(new { success = false, message = ex.Message });
            }
        }

		/// <summary>
		/// Berechnet für den Konfigurations-Assistenten ein zur Teilnehmeranzahl passendes Server-Subnetz
		/// unter Berücksichtigung der bereits von WireGuard belegten Adressen.
		/// </summary>
		[HttpPost]
		public IActionResult BerechneWireGuardSubnetz(int anzahlTeilnehmer, string subnetz)
		{
			try
			{
				// Passes the current database occupancy so the proposed subnet avoids addresses
				// already used by WireGuard.
				var ergebnis = Services.WireGuard.WireGuardSubnetz.Berechne(anzahlTeilnehmer, subnetz, ErmittleWireGuardBelegung());
				// success mirrors ergebnis.Gueltig; the participant list is reduced to its first
				// and last entry, both null if the list is empty.
				return Json(new
				{
					success = ergebnis.Gueltig,
					message = ergebnis.Fehler,
					hinweis = ergebnis.Hinweis,
					vorschlag = ergebnis.Vorschlag,
					subnetz = ergebnis.Subnetz,
					netzadresse = ergebnis.Netzadresse,
					broadcast = ergebnis.Broadcast,
					hosts = ergebnis.Hosts,
					serverAdresse = ergebnis.ServerAdresse,
					suffix = ergebnis.Suffix,
					ersterTeilnehmer = ergebnis.Teilnehmer.FirstOrDefault(),
					letzterTeilnehmer = ergebnis.Teilnehmer.LastOrDefault(),
					freiePlaetze = ergebnis.FreiePlaetze
				});
			}
			catch (Exception ex)
			{
				Log.Error(ex, "WireGuardController => Fehler bei der Subnetzberechnung");
				return Json(new { success = false, message = "Fehler bei der Subnetzberechnung: " + ex.Message });
			}
		}
		#endregion

		#region Teilnehmer nachtragen

		/// <summary>
		/// Ermittelt für die (vorgegebene) Anzahl neuer Teilnehmer die nächsten freien Adressen einer bereits
		/// gespeicherten Schnittstelle.
		/// </summary>
		[HttpPost]
		public async Task<IActionResult> GetTeilnehmerErweiterung(string configName, int anzahl = 1)
		{
			try
			{
				// Read-only lookup, so tracking is skipped; an unknown name gives null and is
				// handled below.
				WireguardConfiguration auswahl = await _context.WireguardConfiguration.AsNoTracking().FirstOrDefaultAsync(w => w.Name == configName);
				// Only interfaces saved with a Subnet have an address pool, so others cannot be
				// extended.
				if (auswahl == null || string.IsNullOrWhiteSpace(auswahl.Subnet))
				{
					return Json(new
					{
						success = false,
						configName = configName,
						message = $"Für die Schnittstelle {configName} ist kein Subnetz hinterlegt. Teilnehmer lassen sich nur bei Schnittstellen nachtragen, die mit Subnetz angelegt wurden."
					});
				}

				List<WireGuardKartenterminal> vorhandene = await _context.WireGuardKartenterminal.AsNoTracking().Where(k => k.WireguardConfigurationId == auswahl.WireguardConfigurationId).ToListAsync();
				// verwendet holds the addresses returned by ErmittleFreieTeilnehmerAdressen and is
				// used as the free pool.
				List<string> verwendet = ErmittleFreieTeilnehmerAdressen(auswahl, vorhandene);

				string hinweis = null;
				// Checks run in this order: a count below 1 first, then an empty pool, then too
				// small a pool; e.g. 3 free and anzahl 5 gives "Im Subnetz … sind nur noch 3
				// Adressen frei."
				if (anzahl < 1)
					hinweis = "Die Anzahl der neuen Teilnehmer muss mindestens 1 sein.";
				else if (verwendet.Count == 0)
					hinweis = $"Im Subnetz {auswahl.Subnet} ist keine Adresse mehr frei.";
				else if (anzahl > verwendet.Count)
					hinweis = $"Im Subnetz {auswahl.Subnet} {NochFreieAdressen(verwendet.Count)}.";

				List<string> vorgeschlagen = hinweis == null ? verwendet.Take(anzahl).ToList() : new List<string>();
				return Json(new
				{
					success = hinweis == null,
					message = hinweis,
					configName = auswahl.Name,
					subnetz = auswahl.Subnet,
					serverAdresse = Services.WireGuard.WireGuardSubnetz.Aufteilen(auswahl.Details.Address).FirstOrDefault(),
					teilnehmer = vorhandene.Count,
					frei = verwendet.Count,
					neueVon = vorgeschlagen.FirstOrDefault(),
					neueBis = vorgeschlagen.LastOrDefault()
				});
			}
			catch (Exception ex)
			{
				Log.Error(ex, "WireGuardController => Fehler beim Ermitteln der freien Teilnehmer-Adressen");
				return Json(new { success = false, message = "Fehler beim Ermitteln der freien Adressen: " + ex.Message });
			}
		}

		/// <summary>
		/// Legt ein oder mehrere neue Teilnehmer zu einer vorhandenen Schnittstelle an: vergibt die nächsten
		/// freien Adressen, legt die WireGuardKartenterminal-Zeilen an und ergänzt die neuen <c>[Peer]</c>-Blöcke
		/// in der Server-Konfiguration. Ist die Schnittstelle aktiv, werden die neuen Teilnehmer in den
		/// laufenden Tunnel übernommen.
		/// </summary>
		[HttpPost]
		public async Task<IActionResult> SubmitTeilnehmerHinzufuegen(string configName, int anzahl)
		{
			try
			{
				// The upper bound of 500 limits how many keys are generated and how many blocks
				// are appended in one request.
				if (anzahl < 1 || anzahl > 500)
					return Json(new { success = false, errormessage = "Die Anzahl der neuen Teilnehmer muss zwischen 1 und 500 liegen." });

				// ---------------------------------------------------------
				// Schnittstelle und Adressvorrat ermitteln
				// ---------------------------------------------------------
				WireguardConfiguration schnittstelle = await _context.WireguardConfiguration.FirstOrDefaultAsync(w => w.Name == configName);
				// This entity is loaded with tracking because its RawConfigContent is changed and
				// saved later.
				if (schnittstelle == null || string.IsNullOrWhiteSpace(schnittstelle.Subnet))
					return Json(new { success = false, errormessage = $"Für die Schnittstelle {configName} ist kein Subnetz hinterlegt." });

				// Existing terminals are only read here (addresses, endpoint, names), so tracking
				// is skipped.
				List<WireGuardKartenterminal> vorhandene = await _context.WireGuardKartenterminal.AsNoTracking().Where(k => k.WireguardConfigurationId == schnittstelle.WireguardConfigurationId).ToListAsync();
				List<string> frei = ErmittleFreieTeilnehmerAdressen(schnittstelle, vorhandene);
				// Allocation is all or nothing: if fewer addresses are free than requested,
				// nothing is created.
				if (frei.Count < anzahl)
				{
					Log.Warning($"WireGuardController => Teilnehmer für {configName} nicht hinzugefügt: {anzahl} angefordert, im Subnetz {schnittstelle.Subnet} nur {frei.Count} frei");
					return Json(new { success = false, errormessage = $"Im Subnetz {schnittstelle.Subnet} {NochFreieAdressen(frei.Count)}." });
				}
				List<string> neueAdressen = frei.Take(anzahl).ToList();

				// ---------------------------------------------------------
				// Server-Daten und Muster der bestehenden Teilnehmer
				// ---------------------------------------------------------
				WireGuardConfigurationDetails server = schnittstelle.Details;
				string serverSubnetzEintrag = Services.WireGuard.WireGuardSubnetz.Aufteilen(server.Address).FirstOrDefault();
				string serverIp = serverSubnetzEintrag?.Split('/')[0].Trim() ?? string.Empty;
				// The server public key is derived from the stored private key and placed in each
				// new client's [Peer] section.
				string serverPublicKey = await GeneratePublicKey(server.PrivateKey ?? string.Empty);

				// Parses the existing server config per peer so new peers copy the keepalive of
				// the first peer that has one, else 25 seconds.
				List<WireGuardConfigurationDetails> vorhandenePeers = WireGuardConfigurationDetails.ParsePerPeer(schnittstelle.RawConfigContent ?? string.Empty);
				int? muster = vorhandenePeers.Select(p => p.PersistentKeepalive).FirstOrDefault(k => k.HasValue);
				int keepalive = muster ?? 25;

				// Endpunkt für die Client-Konfigurationen: das erste bekannte aus der Datenbank, sonst öffentliche IP
				string endpoint = vorhandene.Select(k => k.Details.Endpoint).FirstOrDefault(e => !string.IsNullOrWhiteSpace(e));
				if (string.IsNullOrWhiteSpace(endpoint))
				{
					(bool ok, string publicIp, string fehler) = await ResolvePublicEndpointIp();
					if (!ok)
						return Json(new { success = false, errormessage = "Der Endpunkt für die neuen Teilnehmer konnte nicht ermittelt werden: " + fehler });
					endpoint = $"{publicIp}:{server.ListenPort}";
				}

				// Nächste freie Teilnehmernummer im Namensmuster <Name>_P<n> der Schnittstelle
				int naechsteNummer = vorhandene
					.Select(k => Regex.Match(k.Name, "^" + Regex.Escape(configName) + "_P(\\d+)$"))
					.Where(m => m.Success)
					.Select(m => int.Parse(m.Groups[1].Value))
					.DefaultIfEmpty(0).Max() + 1;

				// ---------------------------------------------------------
				// Schlüssel für alle neuen Teilnehmer erzeugen
				// ---------------------------------------------------------
				string[] privateKeys = await GenerateBatchKeys("genkey", anzahl);
				string[] presharedKeys = await GenerateBatchKeys("genpsk", anzahl);
				string[] publicKeys = await GenerateBatchPublicKeys(privateKeys);

				// ---------------------------------------------------------
				// Neue Peer-Blöcke und Teilnehmerdaten zusammenstellen
				// ---------------------------------------------------------
				StringBuilder neuePeers = new StringBuilder();
				List<WireGuardKartenterminal> neueTeilnehmer = new List<WireGuardKartenterminal>();
				// Each pass builds the server-side [Peer] block, which allows only the client's
				// /32, and the client config, which routes only the server's /32 through the
				// tunnel.
				for (int i = 0; i < anzahl; i++)
				{
					neuePeers.AppendLine("[Peer]");
					neuePeers.AppendLine($"PublicKey = {publicKeys[i]}");
					neuePeers.AppendLine($"PresharedKey = {presharedKeys[i]}");
					neuePeers.AppendLine($"AllowedIPs = {neueAdressen[i]}/32");
					neuePeers.AppendLine($"PersistentKeepalive = {keepalive}");
					neuePeers.AppendLine();

					StringBuilder terminal = new StringBuilder();
					terminal.AppendLine("[Interface]");
					terminal.AppendLine($"PrivateKey = {privateKeys[i]}");
					terminal.AppendLine($"Address = {neueAdressen[i]}/32");
					terminal.AppendLine();
					terminal.AppendLine("[Peer]");
					terminal.AppendLine($"PublicKey = {serverPublicKey}");
					terminal.AppendLine($"PresharedKey = {presharedKeys[i]}");
					terminal.AppendLine($"AllowedIPs = {serverIp}/32");
					terminal.AppendLine($"Endpoint = {endpoint}");
					terminal.AppendLine($"PersistentKeepalive = {keepalive}");

					// Names follow the <configName>_P<n> pattern that the numbering above searches
					// for.
					neueTeilnehmer.Add(new WireGuardKartenterminal
					{
						Name = $"{configName}_P{naechsteNummer + i}",
						RawConfigContent = terminal.ToString(),
						WireguardConfigurationId = schnittstelle.WireguardConfigurationId
					});
				}

				// ---------------------------------------------------------
				// Datenbank aktualisieren (Konfiguration + neue Teilnehmer in einer Transaktion)
				// ---------------------------------------------------------
				schnittstelle.RawConfigContent = (schnittstelle.RawConfigContent ?? string.Empty).TrimEnd() + Environment.NewLine + Environment.NewLine + neuePeers.ToString();

				// The interface update and the new terminal rows are committed together; on
				// failure both are rolled back and the request returns before the file or tunnel
				// is touched.
				using (IDbContextTransaction tx = await _context.Database.BeginTransactionAsync())
				{
					try
					{
						_context.WireguardConfiguration.Update(schnittstelle);
						_context.WireGuardKartenterminal.AddRange(neueTeilnehmer);
						await _context.SaveChangesAsync();
						await tx.CommitAsync();
					}
					catch (Exception exTx)
					{
						await tx.RollbackAsync();
						Log.Error(exTx, "WireGuardController => Fehler beim Speichern der neuen Teilnehmer für " + configName);
						return Json(new { success = false, errormessage = "Fehler beim Speichern der neuen Teilnehmer: " + exTx.GetBaseException().Message });
					}
				}

				// ---------------------------------------------------------
				// Server-Konfiguration im Dateisystem nachziehen
				// ---------------------------------------------------------
				try
				{
					// The file is written only after the commit; on Linux the fixed /etc/wireguard
					// folder is used, otherwise the folder from GetWireGuardConfigFolderPath.
					string ordnerPfad = OperatingSystemIsLinux()
						? "/etc/wireguard"
						: await GetWireGuardConfigFolderPath();
					await System.IO.File.WriteAllTextAsync(SanitizeConfigPath(ordnerPfad, configName, ".conf"), schnittstelle.RawConfigContent);
				}
				catch (Exception exFile)
				{
					// A failed file export is only logged; the response still reports success
					// because the database already holds the new state.
					Log.Error(exFile, "WireGuardController => Fehler beim Export der Server-Konfiguration " + configName + " ins Dateisystem");
				}

				// ---------------------------------------------------------
				// Laufenden Tunnel mit den neuen Teilnehmern aktualisieren
				// ---------------------------------------------------------
				string tunnelHinweis = string.Empty;
				// Only an active interface is updated live; the returned hint is appended to the
				// success message.
				bool aktiv = await IsWireGuardInterfaceActiveAsync(configName);
				if (aktiv)
				{
					tunnelHinweis = await UebernehmeTeilnehmerInAktivenTunnel(configName, neuePeers.ToString(), publicKeys);
				}

				string bereich = anzahl == 1 ? neueAdressen.First() : neueAdressen.First() + " bis " + neueAdressen.Last();
				Log.Information($"WireGuardController => {anzahl} Teilnehmer zu {configName} hinzugefügt: Subnetz {schnittstelle.Subnet}, Adressen {bereich}, danach {frei.Count - anzahl} frei");
				// Trim removes the trailing space when tunnelHinweis is empty.
				return Json(new { success = true, message = $"{anzahl} Teilnehmer {(anzahl == 1 ? "wurde" : "wurden")} zur Schnittstelle {configName} hinzugefügt ({bereich}). {tunnelHinweis}".Trim() });
			}
			catch (Exception ex)
			{
				// Covers failures before the transaction, e.g. key generation or endpoint lookup,
				// and after it, e.g. the tunnel check.
				Log.Error(ex, "WireGuardController => Fehler in SubmitTeilnehmerHinzufuegen für " + configName);
				return Json(new { success = false, errormessage = "Unerwarteter Fehler: " + ex.GetBaseException().Message });
			}
		}

		/// <summary>
		/// Sammelt die von WireGuard belegten Adressen aus den gespeicherten Schnittstellen und Kartenterminals.
		/// Eine Schnittstelle, die gerade geändert wird, kann ausgenommen werden, damit ihr bisheriger Bereich
		/// wieder vergeben werden kann.
		/// </summary>
		private List<BRIRENEX.Konnektor.Services.WireGuard.WireGuardBelegung> ErmittleWireGuardBelegung(string ausserSchnittstelle = null)
		{
			// Loads every interface and terminal synchronously and without tracking; the occupancy
			// is computed in memory.
			List<WireguardConfiguration> schnittstellen = _context.WireguardConfiguration.AsNoTracking().ToList();
			List<WireGuardKartenterminal> terminals = _context.WireGuardKartenterminal.AsNoTracking().ToList();
			if (!string.IsNullOrWhiteSpace(ausserSchnittstelle))
			{
				// The name is matched case-insensitively; every matching id is removed from both
				// lists, so that interface's terminals are freed as well.
				List<int> ausgeschlossen = schnittstellen.Where(s => string.Equals(s.Name, ausserSchnittstelle, StringComparison.OrdinalIgnoreCase)).Select(s => s.WireguardConfigurationId).ToList();
				schnittstellen = schnittstellen.Where(s => !ausgeschlossen.Contains(s.WireguardConfigurationId)).ToList();
				terminals = terminals.Where(t => !ausgeschlossen.Contains(t.WireguardConfigurationId)).ToList();
			}

			// Ausgenommene 10er-Netze (siehe GetExcluded10NetworksOnLinux) werden als neutralisierte Bereiche mitgegeben.
			List<string> neutralisiert = GetExcluded10NetworksOnLinux().Select(r => $"{UIntToIp(r.Start)}/{32 - BitOperations.Log2(r.End - r.Start + 1)}").ToList();

			return Services.WireGuard.WireGuardSubnetz.ErmittleBelegung(schnittstellen, terminals, neutralisiert);
		}

		/// <summary>Lesbare deutsche Form für: X ist übrig (nur noch Y frei/übrig)</summary>
		private static string NochFreieAdressen(int anzahl)
		{
			// The result follows "Im Subnetz <Subnetz> ", e.g. 0 gives "ist keine Adresse mehr
			// frei" and 4 gives "sind nur noch 4 Adressen frei".
			if (anzahl == 0)
				return "ist keine Adresse mehr frei";
			if (anzahl == 1)
				return "ist nur noch 1 Adresse frei";
			return $"sind nur noch {anzahl} Adressen frei";
		}
		#endregion
	}
}
