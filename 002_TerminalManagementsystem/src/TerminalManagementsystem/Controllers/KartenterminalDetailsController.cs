/*
 * Serves a detail page and many JSON endpoints that read or change settings on networked card
 * terminals stored as Kartenterminal rows. Most actions find the row by its stored IP address and
 * SICCT name together, compare its Hersteller with two provider values from MACAddress (called the
 * first and second manufacturer in these comments), and hand the device work to that
 * manufacturer's attribute class. On failure they read the class's static getErrorMessage, write
 * that text unprefixed to the terminal log through KartenterminalProtokoll, then prefix it with
 * "name/IP: " for the reply. Multi-step exchanges keep session objects in static dictionaries
 * keyed by KartenterminalId.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using System.Text.Json.Nodes;
using System.ComponentModel.DataAnnotations;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.Services;
using System.Net;
using TerminalManagementsystem.CTAPIBibliothek;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using TerminalManagementsystem.Controllers;

namespace TerminalManagementsystem.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user. Only Index, the second index action and GetSmcbPin
    /// also check the Kartenterminals.Read grant through getBerechtigungen. All other actions are
    /// gated by this attribute alone.
    /// </summary>
    [Authorize]
    public class KartenterminalDetailsController : Controller
    {
        /// <summary>
        /// Database context injected through the constructor. It serves every terminal lookup and
        /// the password, PIN, name and IP updates. It is also handed to KartenterminalProtokoll,
        /// MasterData and Parameters, so their reads and writes go through this same context.
        /// </summary>
        private readonly TMSContext _context;
        /// <summary>
        /// Static because a controller instance lives for one request only.
        /// SMCBAuthentifizierungRequest stores a fresh session per KartenterminalId before it
        /// awaits, and SMCBAuthentifizierungCancel and SetSMCBPin fetch it in later requests. A new
        /// request for the same terminal replaces the older entry. No action in this controller
        /// removes entries.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<int, CherrySmcbRemotePin> _cherrySmcbRemotePins = new();
        /// <summary>
        /// Same role for the second manufacturer's PIN sessions. SetSMCBPin closes the session
        /// after use but leaves the dictionary entry in place, so a later SetSMCBPin without a new
        /// request reuses the closed object.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<int, OrgaSmcbRemotePin> _orgaSmcbRemotePins = new();
        /// <summary>
        /// Pairing sessions of the first manufacturer, stored by PairingRequest and read by
        /// PairingCancel and ConfirmPairing in later requests. Being static and concurrent, they
        /// can be reached while the storing request is still awaiting.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<int, CherryRemotePairing> _cherryRemotePairings = new();
        /// <summary>
        /// Pairing sessions of the second manufacturer. ConfirmPairing calls PairingClose on the
        /// entry after confirming or rejecting, but the entry itself stays in the dictionary until
        /// PairingRequest replaces it.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<int, OrgaRemotePairing> _orgaRemotePairings = new();

        public KartenterminalDetailsController(TMSContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Creates a MasterData helper over the shared context and returns the function names
        /// granted to the user. Callers test membership with Contains, for example
        /// "Kartenterminals.Read". The user name may be null when the identity carries no name; it
        /// is passed on unchanged.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string? user)
        {
            var masterdata = new MasterData(_context);
            var berechtigungen = await masterdata.getGrantedFunctionList(user);
            return berechtigungen;
        }

        // GET: KartenterminalDetails
        public async Task<IActionResult> Index(int? kartenterminalId, string ipAddress)
        {
            // Renders the detail page for one terminal. A missing read grant redirects to the
            // Login action of the Benutzer controller. The terminal is chosen by id when one is
            // given, otherwise by IP address alone. A missing row still renders the view, with
            // only errormessage filled in.
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Kartenterminals.Read"))
                return RedirectToAction("Login", "Benutzer");

            Kartenterminal? kartenterminal;
            // An explicit id wins. Without one, the first row whose IpAdresse equals ipAddress is
            // taken. The query has no ordering, so if two rows share an address, whichever the
            // database returns first is used.
            if (kartenterminalId.HasValue)
                kartenterminal = await _context.Kartenterminal.FindAsync(kartenterminalId);
            else
                kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).FirstOrDefaultAsync();
            // The empty model is the fallback, so the view always receives a model even when the
            // lookup finds nothing.
            KartenterminalAttributes kartenterminalAttributes = new KartenterminalAttributes();
            if (kartenterminal != null)
            {
                // Queried through the first manufacturer's class whatever Hersteller the row
                // holds. The second index action is the counterpart for the other class. 5000 is
                // passed as the call's limit argument, the same value used for the status calls
                // further down.
                kartenterminalAttributes = await CherryKTAttributes.getDeviceInfo(kartenterminal, 5000);
                kartenterminalAttributes.errormessage = kartenterminalAttributes.errormessage;
            }
            else
            {
                kartenterminalAttributes.errormessage = "Kartenterminal wurde nicht gefunden.";
            }

            // The grant list goes to the view together with three fixed true flags. The second
            // index action sets the same four values.
            ViewBag.Berechtigung = berechtigungen;
            ViewBag.BroadView = true;
            ViewBag.Kartenterminals = true;
            ViewBag.Liste = true;

            return View(kartenterminalAttributes);
        }

        // GET: KartenterminalDetails/IndexOrga
        public async Task<IActionResult> IndexOrga(int? kartenterminalId, string ipAddress)
        {
            // Counterpart of Index for the second manufacturer's property list. It applies the
            // same grant check and the same lookup rule: id first, otherwise the first row with
            // the given IP.
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Kartenterminals.Read"))
                return RedirectToAction("Login", "Benutzer");

            Kartenterminal? kartenterminal;
            if (kartenterminalId.HasValue)
                kartenterminal = await _context.Kartenterminal.FindAsync(kartenterminalId);
            else
                kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).FirstOrDefaultAsync();
            // Empty property list as the fallback model, so the view renders with only
            // errormessage set when no row matches.
            var kartenterminalAttributes = new OrgaCTAPIDevicePropertyList();
            if (kartenterminal != null)
            {
                // Uses the second manufacturer's class and, unlike Index, passes no limit
                // argument. The class's own errormessage travels inside the returned list.
                kartenterminalAttributes = await OrgaKTAttributes.getDeviceInfo(kartenterminal);
            }
            else
            {
                kartenterminalAttributes.errormessage = "Kartenterminal wurde nicht gefunden.";
            }

            ViewBag.Berechtigung = berechtigungen;
            ViewBag.BroadView = true;
            ViewBag.Kartenterminals = true;
            ViewBag.Liste = true;

            return View(kartenterminalAttributes);
        }

        /// <summary>
        /// Returns live status as one HTML table string in details. On a device error it returns
        /// the error text instead, and it returns null when no terminal matches or the Hersteller
        /// fits neither branch. Exceptions are caught and discarded, so details keeps whatever
        /// value it had when the exception occurred.
        /// </summary>
        public async Task<JsonResult> GetDeviceStatus(string ipAddress, string deviceName)
        {
            string? details = null;
            try
            {
                // Both IP and SICCT name must match. After a terminal is renamed or readdressed
                // through SetConfig or SetNetwork, the client has to send the new pair or the
                // lookup fails.
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        var kartenterminalstatus = await CherryKTAttributes.getDeviceStatus(kartenterminal.IpAdresse, 5000);
                        // Both conditions are needed for the table. A reply with no error but no
                        // deviceName falls into the else branch and sets details to that null
                        // error, so the client gets null.
                        if (kartenterminalstatus.error == null && kartenterminalstatus.deviceName != null)
                        {
                            details = $"<table style=\"border-spacing: 1em 0.5em;\">";
                            details = $"{details}<tbody>";
                            // Reflects over every public property of the status response, so each
                            // non-null field becomes a row. The header text comes from the
                            // property's display name through AttributeGetter.DisplayName.
                            foreach (PropertyInfo pi in kartenterminalstatus.GetType().GetProperties())
                            {
                                // The per-interface list is expanded into numbered rows, and
                                // entries equal to "off" are skipped. The counter counts only the
                                // kept entries. Example: ["up","off","down"] gives rows 1 and 2
                                // with the values "up" and "down", with no connected suffix,
                                // because that mapping applies only in the else branch.
                                if (pi.Name == "multiWireguardStatus")
                                {
                                    int n = 1;
                                    var mwglist = kartenterminalstatus.multiWireguardStatus.Where(s => s != "off");
                                    foreach (var s in mwglist)
                                    {
                                        details = $"{details}<tr>";
                                        details = $"{details}<th>WireGuard Schnittstelle {n++}" + "</th>";
                                        details = $"{details}<td>" + s + "</td>";
                                        details = $"{details}</tr>";
                                    }
                                }
                                else if (pi.GetValue(kartenterminalstatus) != null)
                                {
                                    // Only the exact strings "up" and "down" get a German
                                    // connected or not-connected suffix. Any other value is
                                    // printed through its ToString().
                                    var val = pi.GetValue(kartenterminalstatus);
                                    if (val.ToString() == "up")
                                        val = val != null ? val.ToString() + " (verbunden)" : null;
                                    else if (val.ToString() == "down")
                                        val = val != null ? val.ToString() + " (nicht verbunden)" : null;
                                    details = $"{details}<tr>";
                                    details = $"{details}" + $"<th>" + AttributeGetter.DisplayName<CTAPIGetDeviceStatusResponse>(pi.Name) + "</th>";
                                    details = $"{details}<td>{val}</td>";
                                    details = $"{details}</tr>";
                                }
                            }
                            details = $"{details}</tbody></table>";
                        }
                        else
                            details = kartenterminalstatus.error;
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        // Queried with the fixed user "anonymous" and an empty password rather
                        // than the stored Benutzer and Passwort, with the same 5000 limit as the
                        // first branch.
                        var kartenterminalstatus = await OrgaKTAttributes.getDeviceStatus(kartenterminal.IpAdresse, "anonymous", "", 5000);
                        // The second branch tests only errormessage. Every non-null property is
                        // printed raw: no up/down translation and no special handling of lists.
                        if (kartenterminalstatus.errormessage == null)
                        {
                            details = $"<table style=\"border-spacing: 1em 0.5em;\">";
                            details = $"{details}<tbody>";
                            foreach (PropertyInfo pi in kartenterminalstatus.GetType().GetProperties())
                            {
                                if (pi.GetValue(kartenterminalstatus) != null)
                                {
                                    details = $"{details}<tr>";
                                    details = $"{details}" + $"<th>" + AttributeGetter.DisplayName<OrgaCTAPIDevicePropertyList>(pi.Name) + "</th>";
                                    details = $"{details}<td>{pi.GetValue(kartenterminalstatus)}</td>";
                                    details = $"{details}</tr>";
                                }
                            }
                            details = $"{details}</tbody></table>";
                        }
                        else
                            details = kartenterminalstatus.errormessage;
                    }
                }
            }
            catch (Exception ex)
            {

            }
            // Serialized as an object with a single details property. It holds the HTML table, the
            // error text or null.
            return Json(new
            {
                details
            });
        }



        /// <summary>
        /// Returns the raw per-interface list plus the single-tunnel and VPN status strings, for
        /// the first manufacturer only. The second manufacturer, an unknown Hersteller, a device
        /// error and any exception all leave the three values null. Unlike GetDeviceStatus, "off"
        /// entries are not filtered out.
        /// </summary>
        public async Task<JsonResult> GetMultiWireguardStatus(string ipAddress, string deviceName)
        {
            List<string>? multiwgstatus = null;
            string? wgstatus = null;
            string? vpnstatus = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        var kartenterminalstatus = await CherryKTAttributes.getDeviceStatus(kartenterminal.IpAdresse, 5000);
                        if (kartenterminalstatus.error == null)
                        {
                            multiwgstatus = kartenterminalstatus.multiWireguardStatus;
                            wgstatus = kartenterminalstatus.wireguardStatus;
                            vpnstatus = kartenterminalstatus.vpnStatus;
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {

                    }
                }
            }
            catch (Exception ex)
            {

            }
            return Json(new
            {
                multiwgstatus,
                wgstatus,
                vpnstatus
            });
        }


        /// <summary>
        /// Reads the first manufacturer's VPN configuration and returns only its useVpn value.
        /// Every other outcome, including a device error or an exception, returns null without any
        /// error text.
        /// </summary>
        public async Task<JsonResult> GetVpnUsage(string ipAddress, string deviceName)
        {
            string? vpnusage = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        var kartenterminalvpnconfig = await CherryKTAttributes.GetVpnConfiguration(kartenterminal);
                        if (kartenterminalvpnconfig.error == null)
                        {
                            vpnusage = kartenterminalvpnconfig.useVpn;
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {

                    }
                }
            }
            catch (Exception ex)
            {

            }
            return Json(new
            {
                vpnusage
            });
        }

        /// <summary>
        /// Triggers a restart on the device. It reports success in details or the reason in
        /// errormessage, and both outcomes are logged before the reply. This logging-and-prefix
        /// pattern repeats in most of the setter actions below.
        /// </summary>
        public async Task<JsonResult> Reboot(string ipAddress, string deviceName)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                // Found only by the IP and SICCT-name pair. No match gives the "not found"
                // errormessage rather than two null fields.
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    // Log writer over the same context. Schreibe takes the terminal id, the acting
                    // user name and the text to record.
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        // A false result means the device call failed. The reason is fetched
                        // separately through the class's static error getter.
                        var ret = await CherryKTAttributes.SetRebootKT(kartenterminal);
                        if (ret)
                        {
                            details = $"{deviceName}/{ipAddress}: Das Kartenterminal wird neu gestartet.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Das Kartenterminal wird neu gestartet.");

                        }
                        else
                        {
                            // Read straight after the failed call it describes. The raw text is
                            // logged, and only the reply copy gets the "name/IP: " prefix.
                            errormessage = CherryKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        // Same flow for the second manufacturer. A Hersteller matching neither
                        // branch returns both fields null, and nothing is logged.
                        var ret = await OrgaKTAttributes.SetRebootKT(kartenterminal);
                        if (ret)
                        {
                            details = $"{deviceName}/{ipAddress}: Das Kartenterminal wird neu gestartet.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Das Kartenterminal wird neu gestartet.");

                        }
                        else
                        {
                            errormessage = OrgaKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                // Any exception, database failures included, becomes the errormessage. Nothing is
                // written to the terminal log in that case.
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }


        /// <summary>
        /// Same pattern as Reboot, but only the first manufacturer is reset remotely. The other
        /// manufacturer gets an instruction text instead.
        /// </summary>
        public async Task<JsonResult> FactoryReset(string ipAddress, string deviceName)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        var ret = await CherryKTAttributes.SetFactoryResetKT(kartenterminal);
                        if (ret)
                        {
                            details = $"{deviceName}/{ipAddress}: Werksreset wird durchgeführt.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Werksreset wird durchgeführt.");
                        }
                        else
                        {
                            errormessage = CherryKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        // No device call is made for this manufacturer. The reply tells the
                        // operator to reset on the device itself, and nothing is logged.
                        errormessage = "Werksreset steht für das ORGA 6141/NEO nicht zur Verfügung. Füühren Sie den Werksreset am Gerät durch.";
                        errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// Changes the admin password. With onlylocal the device is not contacted and only the
        /// stored Passwort changes, for any Hersteller. Otherwise the device is changed first and
        /// the database only after it returns true. A failed device call therefore leaves both
        /// stored copies untouched.
        /// </summary>
        public async Task<JsonResult> SetPassword(string ipAddress, string deviceName, string? newPassword, bool onlylocal = false)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    // Tested before the manufacturer, so the local-only path also works for a
                    // Hersteller that matches neither branch.
                    if (onlylocal)
                    {
                        // Only this path rejects a null password. The device paths forward
                        // newPassword even when it is null.
                        if (newPassword == null)
                            errormessage = $"{kartenterminal.IpAdresse}/{kartenterminal.SICCTName}: Bitte geben Sie das Admin-Passwort ein.";
                        else
                        {
                            // The row is tracked by the context, and Update marks all of its
                            // columns modified before the save.
                            kartenterminal.Passwort = newPassword;
                            _context.Kartenterminal.Update(kartenterminal);
                            await _context.SaveChangesAsync();
                            details = $"Das Administrationspasswort wurde nur im TMS geändert.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Das Administrationspasswort wurde nur im TMS geändert.");
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        // The device call comes first. The stored copies change only after it
                        // returns true, so the database never holds a password the device refused.
                        var ret = await CherryKTAttributes.SetPassword(kartenterminal, newPassword);
                        if (ret)
                        {
                            kartenterminal.Passwort = newPassword;
                            _context.Kartenterminal.Update(kartenterminal);
                            await _context.SaveChangesAsync();
                            // The linked Boarding row, matched by the terminal's BoardingId,
                            // receives the same password, so both stored copies agree. It is saved
                            // in a second SaveChangesAsync, so a failure there leaves the terminal
                            // row already updated. With no Boarding row, only the terminal row
                            // changes.
                            var boarding = await _context.Boarding.Where(kt => kt.BoardingId == kartenterminal.BoardingId).FirstOrDefaultAsync();
                            if (boarding != null)
                            {
                                boarding.Passwort = newPassword;
                                _context.Boarding.Update(boarding);
                                await _context.SaveChangesAsync();
                            }
                            details = $"{deviceName}/{ipAddress}: Das Administrationspasswort wurde geändert.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Das Administrationspasswort wurde geändert.");
                        }
                        else
                        {
                            errormessage = CherryKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        // Same sequence for the second manufacturer: device first, then the
                        // terminal row, then the Boarding row.
                        var ret = await OrgaKTAttributes.SetPassword(kartenterminal, newPassword);
                        if (ret)
                        {
                            kartenterminal.Passwort = newPassword;
                            _context.Kartenterminal.Update(kartenterminal);
                            await _context.SaveChangesAsync();
                            var boarding = await _context.Boarding.Where(kt => kt.BoardingId == kartenterminal.BoardingId).FirstOrDefaultAsync();
                            if (boarding != null)
                            {
                                boarding.Passwort = newPassword;
                                _context.Boarding.Update(boarding);
                                await _context.SaveChangesAsync();
                            }
                            details = $"{deviceName}/{ipAddress}: Das Administrationspasswort wurde geändert.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Das Administrationspasswort wurde geändert.");
                        }
                        else
                        {
                            errormessage = OrgaKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// Writes the general settings. The first manufacturer gets name, idle text, the kiosk flag
        /// and the CA list. The second also gets the hostname and the expiration-warning flag, with
        /// its nullable flags passed through unchanged. On success the stored SICCTName becomes
        /// newdeviceName, so later requests must send the new name to find the terminal.
        /// </summary>
        public async Task<JsonResult> SetConfig(string ipAddress, string deviceName, string newdeviceName, string idleText, string newhostname, bool? kioskModeEnabled,
                bool? smkt_expirationWarningEnabled, string tls_caList)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    string rspText = "Die allgemeinen Parameter wurden neu gesetzt.";
                    // Only null is replaced, by a single space, and the replacement applies to
                    // both manufacturers. Any other value, including "", is sent unchanged.
                    if (idleText == null)
                        idleText = " ";
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        // kioskModeEnabled == true turns null into false for this branch only. The
                        // second branch receives the nullable value itself.
                        var ret = await CherryKTAttributes.SetConfig(kartenterminal, newdeviceName, idleText, kioskModeEnabled == true, tls_caList);
                        if (ret)
                        {
                            // The SICCT name is half of the lookup key used by almost every action
                            // here. Storing the new name keeps the row findable once the device
                            // carries it.
                            kartenterminal.SICCTName = newdeviceName;
                            _context.Kartenterminal.Update(kartenterminal);
                            await _context.SaveChangesAsync();
                            details = $"{deviceName}/{ipAddress}: {rspText}";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, rspText);
                        }
                        else
                        {
                            errormessage = CherryKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        var ret = await OrgaKTAttributes.SetConfig(kartenterminal, newdeviceName, newhostname, idleText, kioskModeEnabled, smkt_expirationWarningEnabled, tls_caList);
                        if (ret)
                        {
                            kartenterminal.SICCTName = newdeviceName;
                            _context.Kartenterminal.Update(kartenterminal);
                            await _context.SaveChangesAsync();
                            details = $"{deviceName}/{ipAddress}: {rspText}";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, rspText);
                        }
                        else
                        {
                            errormessage = OrgaKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// Sets network parameters. The first manufacturer gets interface, mode, address, mask, two
        /// DNS servers and gateway, and on success the new IP is stored. The second gets a DHCP
        /// flag, only dns1 and the two ports. Its stored IP is not changed, because the reply says
        /// the changes become active only after a restart.
        /// </summary>
        public async Task<JsonResult> SetNetwork(string ipAddress, string deviceName, string activeInterface, string networkMode, string newipAddress, string gateway, string ipNetmask,
                                    string dns1, string dns2, int udpPort, int tcpPort)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        var ret = await CherryKTAttributes.SetNetworkConfig(kartenterminal, activeInterface, newipAddress, networkMode, ipNetmask, dns1, dns2, gateway);
                        if (ret)
                        {
                            // Storing the new address keeps the IP half of the lookup key in step
                            // with the device. The success text already shows newipAddress.
                            kartenterminal.IpAdresse = newipAddress;
                            _context.Kartenterminal.Update(kartenterminal);
                            await _context.SaveChangesAsync();
                            details = $"{deviceName}/{newipAddress}: Die Netzwerkparameter wurden neu gesetzt.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Die Netzwerkparameter wurden neu gesetzt.");
                        }
                        else
                        {
                            errormessage = CherryKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        // DHCP is true only for the exact, case-sensitive string "Dhcp". Example:
                        // "dhcp" or "DHCP" sends false. dns2 and activeInterface are not used in
                        // this branch.
                        var ret = await OrgaKTAttributes.SetNetworkConfig(kartenterminal, newipAddress, networkMode == "Dhcp", ipNetmask, dns1, gateway, udpPort, tcpPort);
                        if (ret)
                        {
                            // IpAdresse stays at the old value here, so the client keeps using the
                            // old pair until the row is changed some other way.
                            details = $"{deviceName}/{ipAddress}: Die Netzwerkparameter wurden neu gesetzt. Änderungen werden erst nach einem Neustart aktiv!";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Die Netzwerkparameter wurden neu gesetzt.");
                        }
                        else
                        {
                            errormessage = OrgaKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }

                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// Always uses the first manufacturer's class, with no Hersteller check. A null status
        /// counts as failure and is explained by the class's error getter. With getVersion, a
        /// second device query adds the firmware version. Both outcomes are logged.
        /// </summary>
        public async Task<JsonResult> GetUpdateStatus(string ipAddress, string deviceName, bool getVersion = false)
        {
            string? errormessage = null;
            string? status = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    status = await CherryKTAttributes.GetUpdateStatus(kartenterminal);
                    if (status == null)
                    {
                        errormessage = CherryKTAttributes.getErrorMessage();
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                        errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                    }
                    else
                    {
                        if (getVersion)
                        {
                            var kartenterminaldetails = await CherryKTAttributes.getDeviceInfo(kartenterminal, 5000);
                            // The device-info result is only null-checked. A result that carries
                            // its own errormessage still contributes its fwVersion field.
                            if (kartenterminaldetails != null)
                            {
                                // Example: status S and version V give <p class="text-center">S,
                                // FW-Version=V</p>, with two spaces after the comma.
                                status = $"<p class=\"text-center\">{status},  FW-Version={kartenterminaldetails.fwVersion}</p>";
                            }
                        }
                        // The log receives status in its current form, so it includes the HTML
                        // paragraph when getVersion was set.
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, status);
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                status,
                errormessage,
            });
        }

        /// <summary>
        /// Tells the device to start a firmware update from url. Only the first manufacturer's
        /// class is used, with no Hersteller check. Success and failure are both logged.
        /// </summary>
        public async Task<JsonResult> SetUpdateUrl(string ipAddress, string deviceName, string url)
        {
            string? errormessage = null;
            string? status = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    // Returns a bool only. No session id is involved, unlike the upload path of
                    // SetUpdateFile.
                    var ret = await CherryKTAttributes.InitiateUpdate(kartenterminal, url);
                    if (ret)
                    {
                        status = $"{deviceName}/{ipAddress}: Das Firmware-Update wurde initialisiert.";
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Das Firmware-Update wurde initialisiert.");
                    }
                    else
                    {
                        errormessage = CherryKTAttributes.getErrorMessage();
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                        errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                status,
                errormessage,
            });
        }

        /// <summary>
        /// Accepts an uploaded firmware file, checked in this order: the content type must contain
        /// "octet-stream", the length must be above zero, and the terminal must exist. The first
        /// manufacturer only imports the bytes. The second returns an analysis, rendered here as an
        /// HTML list that ends in a hidden session id. The client later sends that id to
        /// UpdateSubmit or UpdateBreak.
        /// </summary>
        public async Task<JsonResult> SetUpdateFile(IFormFile file, string ipAddress, string deviceName)
        {
            string? errormessage = null;
            string? status = null;
            try
            {
                // A substring test: "application/octet-stream" passes. It runs before the database
                // lookup, so a wrong type is reported even for an unknown terminal.
                if (file.ContentType.Contains("octet-stream"))
                {


                    // An empty upload is rejected before any database query.
                    if (file.Length > 0)
                    {
                        Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                        if (kartenterminal != null)
                        {
                            KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                            if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                            {
                                using MemoryStream mStream = new MemoryStream((int)file.Length);
                                // The whole file is buffered in memory, with the capacity preset
                                // to its length. The (int) cast requires the length to fit an
                                // Int32.
                                await file.CopyToAsync(mStream);

                                var ret = await CherryKTAttributes.ImportUpdateFile(kartenterminal, mStream);
                                if (ret)
                                {
                                    status = $"{deviceName}/{ipAddress}: Die Firmware-Update-Datei wurde hochgeladen.";
                                    await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Die Firmware-Update-Datei wurde hochgeladen.");
                                }
                                else
                                {
                                    errormessage = CherryKTAttributes.getErrorMessage();
                                    await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                                    errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                                }
                            }
                            else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                            {
                                using MemoryStream mStream = new MemoryStream((int)file.Length);
                                await file.CopyToAsync(mStream);

                                // Unlike the first branch, success here means the static error
                                // message is null and the result is non-null. A bool return plays
                                // no part.
                                var returnel = await OrgaKTAttributes.ImportUpdateFile(kartenterminal, mStream);
                                // Read even when a result came back, so a set message overrides
                                // any result.
                                errormessage = OrgaKTAttributes.getErrorMessage();
                                if(errormessage == null && returnel != null)
                                {
                                    // Rows use 12-column grid classes. A col-4 term with a col-8
                                    // value fills one row. The sections below use col-4 term,
                                    // col-4 label and col-4 value.
                                    status = "<div class=\"text-start\"><dl class=\"row\">";
                                    status = $"{status}<dt class=\"col-4\">Titel</dt>";
                                    status = $"{status}<dd class=\"col-8\">" + returnel.title + "</dd>";
                                    if (returnel.supportedHardware != null)
                                    {
                                        status = $"{status}<dt class=\"col-4\">Unterstütze Hardware</dt>";
                                        foreach (string s in returnel.supportedHardware)
                                        {
                                            // Every entry after the first is preceded by an empty
                                            // col-4 cell, so its col-8 value lines up under the
                                            // previous one. The test compares string values, so a
                                            // later entry equal to the first gets no spacer.
                                            if(s != returnel.supportedHardware.First())
                                                status = $"{status}<dd class=\"col-4\"></dd>";
                                            status = $"{status}<dd class=\"col-8\">{s}</dd>";
                                        }
                                    }
                                    // Each validity flag shows "Ja" only when it is exactly true.
                                    // Both false and null show "Nein".
                                    if(returnel.validity != null)
                                    {
                                        status = $"{status}<div class=\"col-12\"><hr /></div>";
                                        status = $"{status}<dt class=\"col-4\">Gültigkeit</dt>";
                                        status = $"{status}<dd class=\"col-4\">Größe</dd>";
                                        status = $"{status}<dd class=\"col-4\">{(returnel.validity.size == true ? "Ja" : "Nein")}</dd>";
                                        status = $"{status}<dt class=\"col-4\"></dt>";
                                        status = $"{status}<dd class=\"col-4\">Format</dd>";
                                        status = $"{status}<dd class=\"col-4\">{(returnel.validity.format == true ? "Ja" : "Nein")}</dd>";
                                        status = $"{status}<dt class=\"col-4\"></dt>";
                                        status = $"{status}<dd class=\"col-4\">Checksum</dd>";
                                        status = $"{status}<dd class=\"col-4\">{(returnel.validity.checksum == true ? "Ja" : "Nein")}</dd>";
                                        status = $"{status}<dt class=\"col-4\"></dt>";
                                        status = $"{status}<dd class=\"col-4\">Signatur</dd>";
                                        status = $"{status}<dd class=\"col-4\">{(returnel.validity.signature == true ? "Ja" : "Nein")}</dd>";
                                        status = $"{status}<dt class=\"col-4\"></dt>";
                                        status = $"{status}<dd class=\"col-4\">Kompatibilität</dd>";
                                        status = $"{status}<dd class=\"col-4\">{(returnel.validity.compatibility == true ? "Ja" : "Nein")}</dd>";
                                        status = $"{status}<dt class=\"col-4\"></dt>";
                                        status = $"{status}<dd class=\"col-4\">Effektivität</dd>";
                                        status = $"{status}<dd class=\"col-4\">{(returnel.validity.effectivity == true ? "Ja" : "Nein")}</dd>";
                                        status = $"{status}<dt class=\"col-4\"></dt>";
                                        status = $"{status}<dd class=\"col-4\">Version</dd>";
                                        status = $"{status}<dd class=\"col-4\">{(returnel.validity.version == true ? "Ja" : "Nein")}</dd>";
                                    }
                                    if(returnel.versionPolicy != null)
                                    {
                                        status = $"{status}<div class=\"col-12\"><hr /></div>";
                                        status = $"{status}<dt class=\"col-4\">Version Policy (Whitelist)</dt>";
                                        status = $"{status}<dd class=\"col-4\">Aktuelle Version Id</dd>";
                                        status = $"{status}<dd class=\"col-4\">{returnel.versionPolicy.currentVersionWhitelistId}</dd>";
                                        status = $"{status}<dt class=\"col-4\"></dt>";
                                        status = $"{status}<dd class=\"col-4\">Aktuelle Version</dd>";
                                        // Continuation values get a col-8 spacer, which together
                                        // with the col-4 value fills a row and places the value in
                                        // the third column, under the first value.
                                        foreach (string s in returnel.versionPolicy.currentVersionWhitelist)
                                        {
                                            if(s != returnel.versionPolicy.currentVersionWhitelist.First())
                                                status = $"{status}<dd class=\"col-8\"></dd>";
                                            status = $"{status}<dd class=\"col-4\">{s}</dd>";
                                        }
                                        status = $"{status}<dt class=\"col-4\"></dt>";
                                        status = $"{status}<dd class=\"col-4\">Update-Version Id</dd>";
                                        status = $"{status}<dd class=\"col-4\">{returnel.versionPolicy.updateVersionWhitelistId}</dd>";
                                        status = $"{status}<dt class=\"col-4\"></dt>";
                                        status = $"{status}<dd class=\"col-4\">Update-Version</dd>";
                                        foreach (string s in returnel.versionPolicy.updateVersionWhitelist)
                                        {
                                            if(s != returnel.versionPolicy.updateVersionWhitelist.First())
                                                status = $"{status}<dd class=\"col-8\"></dd>";
                                            status = $"{status}<dd class=\"col-4\">{s}</dd>";
                                        }
                                        status = $"{status}<dt class=\"col-4\"></dt>";
                                        status = $"{status}<dd class=\"col-4\">Wird installiert</dd>";
                                        status = $"{status}<dd class=\"col-4\">{(returnel.versionPolicy.willInstall == true ? "Ja" : "Nein")}</dd>";
                                    }
                                    if (returnel.firmwareComponents != null)
                                    {
                                        status = $"{status}<div class=\"col-12\"><hr /></div>";
                                        status = $"{status}<dt class=\"col-4\">Firmware Konponenten</dt>";
                                        // Each component adds four three-cell rows: name, current
                                        // version, update version and install flag. Components
                                        // after the first start with an empty col-4 cell to close
                                        // the row begun by the section heading.
                                        foreach (OrgaCTAPIUpdateResultFirmwareComponents fc in returnel.firmwareComponents)
                                        {
                                            if(fc != returnel.firmwareComponents.First())
                                                status = $"{status}<dd class=\"col-4\"></dd>";
                                            status = $"{status}<dt class=\"col-4\">Name</dt>";
                                            status = $"{status}<dd class=\"col-4\">{fc.name}</dd>";
                                            status = $"{status}<dd class=\"col-4\"></dd>";
                                            status = $"{status}<dd class=\"col-4\">Aktuelle Version</dd>";
                                            status = $"{status}<dd class=\"col-4\">{fc.currentVersion}</dd>";
                                            status = $"{status}<dd class=\"col-4\"></dd>";
                                            status = $"{status}<dd class=\"col-4\">Update-Version</dd>";
                                            status = $"{status}<dd class=\"col-4\">{fc.updateVersion}</dd>";
                                            status = $"{status}<dd class=\"col-4\"></dd>";
                                            status = $"{status}<dd class=\"col-4\">Wird Installiert</dd>";
                                            status = $"{status}<dd class=\"col-4 mb-1\">{(fc.willInstall == true ? "Ja" : "Nein")}</dd>";
                                        }
                                    }
                                    status = $"{status}</dl></div>";
                                    // The session id travels to the browser in a hidden input with
                                    // class "sessionid". UpdateBreak and UpdateSubmit take it back
                                    // as their sessionid argument.
                                    status = $"{status}<input type=\"hidden\" class=\"sessionid\" value=\"{returnel.sessionid}\">";
                                    // The log gets the plain upload sentence, not the HTML
                                    // summary.
                                    await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Die Firmware-Update-Datei wurde hochgeladen.");
                                }
                                else
                                {
                                    // On failure the raw error is logged. The reply copy gets the
                                    // "name/IP: " prefix like the other actions.
                                    await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                                    errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                                }

                            }
                        }
                        else
                        {
                            errormessage = "Kartenterminal nicht gefunden!";
                        }
                    }
                    else
                    {
                        errormessage = $"{deviceName}/{ipAddress}: Dateilänge = 0!";
                    }
                }
                else
                {
                    errormessage = $"{deviceName}/{ipAddress}: Die Update-Datei \"{file.FileName}\" hat nicht das richtige Format.";
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                status,
                errormessage
            });
        }

        /// <summary>
        /// Aborts a pending update for the second manufacturer. UpdateAbort receives only the
        /// session id, so the terminal row merely confirms existence and manufacturer. Any other
        /// manufacturer returns both fields null, and nothing is logged.
        /// </summary>
        public async Task<JsonResult> UpdateBreak(string ipAddress, string deviceName, string sessionid)
        {
            string? errormessage = null;
            string? status = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        var ret = await OrgaKTAttributes.UpdateAbort(sessionid);
                        if (ret)
                            status = $"Update wurde abgebrochen!";
                        else
                            errormessage = OrgaKTAttributes.getErrorMessage();
                    }
                }
                else
                {
                    errormessage = "Kartenterminal nicht gefunden!";
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                status,
                errormessage
            });
        }

        /// <summary>
        /// Installs the update prepared by SetUpdateFile, identified by its session id. There are
        /// three outcomes: a result with no error gives the estimated reboot seconds in status; an
        /// error text goes to errormessage; neither gives a fixed "no answer" message. No
        /// terminal-log entry is written.
        /// </summary>
        public async Task<JsonResult> UpdateSubmit(string ipAddress, string deviceName, string sessionid)
        {
            string? errormessage = null;
            string? status = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        var result = await OrgaKTAttributes.UpdateInstall(sessionid);
                        errormessage = OrgaKTAttributes.getErrorMessage();
                        // Errors win over results: a set message is returned even when
                        // UpdateInstall also produced an object.
                        if (errormessage == null && result != null)
                        {
                            status = $"Das Update wird durchgeführt. Geschätzte Roboot-Dauer => {result.estimatedRebootSeconds} sec.";
                        }
                        else if (errormessage == null)
                        {
                            errormessage = "Das Kartenterminal hat keine Antwort gesendet.";
                        }
                    }
                }
                else
                {
                    errormessage = "Kartenterminal nicht gefunden!";
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                status,
                errormessage
            });
        }


        /// <summary>
        /// Parses an uploaded tunnel configuration file of key = value lines into the fields the
        /// client form expects, and echoes the file text back in filecontent. Lines are matched by
        /// prefix; a later match overwrites an earlier one, except DNS lines, which are joined.
        /// Missing entries are listed in an HTML note, with defaults filled in for keep-alive and
        /// MTU.
        /// </summary>
        public async Task<JsonResult> GetWireguardData(IFormFile file)
        {
            string? errormessage = null;
            string? infotext = null;
            string? wgEndpoint = null;
            string? wgPublicKey = null;
            int? wgPersistentKeepaliveInterval = null;
            int? wgMTU = null;
            string? wgAllowedIPs = null;
            string? wgDnsIps = null;
            string? wgClientIp = null;
            string? wgClientPrivateKey = null;
            string? wgPresharedKey = null;
            string? filecontent = null;

            try
            {
                // Only the content type is checked. The file name and the content itself are not
                // validated before parsing.
                if (file.ContentType.Contains("octet-stream"))
                {
                    var sb = new StringBuilder();
                    // Rebuilds the text line by line until Peek returns a negative value at the
                    // end of the stream, then splits it on "\n" below.
                    using (StreamReader sr = new StreamReader(file.OpenReadStream()))
                    {
                        while (sr.Peek() >= 0)
                        {
                            sb.AppendLine(sr.ReadLine());
                        }
                    }

                    filecontent = sb.ToString();

                    var lines = filecontent.Split("\n");
                    foreach (var line in lines)
                    {
                        // Prefix tests run in this order, and continue ends the line after the
                        // first hit. Lines with leading spaces, section headers and comments match
                        // none of the tests and are ignored.
                        if (line.StartsWith("PrivateKey"))
                        {
                            wgClientPrivateKey = WireguardParameter.getWireguardParameter(line);
                            continue;
                        }
                        else if (line.StartsWith("DNS"))
                        {
                            // Each DNS value passes through proveWireguardParameter, and results
                            // that are null or at most one character long are dropped. Example:
                            // lines yielding "dnsA" and "dnsB" give "dnsA,dnsB".
                            var s = WireguardParameter.proveWireguardParameter(WireguardParameter.getWireguardParameter(line));
                            if (s != null && s.Length > 1)
                            {
                                // The comma is added only when something is already collected, so
                                // the joined list never starts with a comma.
                                if (wgDnsIps != null && wgDnsIps.Length > 0)
                                    wgDnsIps += ",";
                                wgDnsIps = $"{wgDnsIps}{s}";
                            }
                            continue;
                        }
                        else if (line.StartsWith("PresharedKey"))
                        {
                            wgPresharedKey = WireguardParameter.getWireguardParameter(line);
                            continue;
                        }
                        else if (line.StartsWith("PublicKey"))
                        {
                            wgPublicKey = WireguardParameter.getWireguardParameter(line);
                            continue;
                        }
                        else if (line.StartsWith("Address"))
                        {
                            wgClientIp = WireguardParameter.proveWireguardParameter(WireguardParameter.getWireguardParameter(line));
                            continue;
                        }
                        else if (line.StartsWith("AllowedIPs"))
                        {
                            wgAllowedIPs = WireguardParameter.proveWireguardParameter(WireguardParameter.getWireguardParameter(line));
                            continue;
                        }
                        else if (line.StartsWith("Endpoint"))
                        {
                            wgEndpoint = WireguardParameter.getWireguardParameter(line);
                            continue;
                        }
                        else if (line.StartsWith("PersistentKeepalive"))
                        {
                            // Int32.Parse throws on a non-numeric value. The catch turns that into
                            // errormessage, and the fields read from earlier lines are still
                            // returned.
                            wgPersistentKeepaliveInterval = Int32.Parse(WireguardParameter.getWireguardParameter(line));
                            continue;
                        }
                        else if (line.StartsWith("MTU"))
                        {
                            wgMTU = Int32.Parse(WireguardParameter.getWireguardParameter(line));
                            continue;
                        }
                    }
                    // All eight values must be present for the plain success text. PresharedKey,
                    // PersistentKeepalive and MTU are labelled optional in the list below, but a
                    // missing one still leads into this listing branch.
                    if (wgClientPrivateKey != null && wgPresharedKey != null && wgPublicKey != null && wgClientIp != null && wgAllowedIPs != null && wgEndpoint != null && wgPersistentKeepaliveInterval != null && wgMTU != null)
                        infotext = $"Die Wireguard-Konfigurationsdaten wurden erfolgreich aus der Datei {file.FileName} gelesen und übertragen.";
                    else
                    {
                        infotext = $"Die Wireguard-Konfigurationsdaten konnten nicht alle aus der Datei {file.FileName} gelesen und übertragen werden.<br/><br/>";
                        infotext = $"{infotext}Folgende Einträge fehlen:";
                        infotext = $"{infotext}<ul style=\"list-style-type: square;\">";
                        if (wgClientPrivateKey == null)
                            infotext = $"{infotext}<li>PrivateKey</li>";
                        if (wgPresharedKey == null)
                            infotext = $"{infotext}<li>PresharedKey (optional)</li>";
                        if (wgPublicKey == null)
                            infotext = $"{infotext}<li>PublicKey</li>";
                        if (wgClientIp == null)
                            infotext = $"{infotext}<li>Address</li>";
                        if (wgAllowedIPs == null)
                            infotext = $"{infotext}<li>AllowedIPs</li>";
                        if (wgEndpoint == null)
                            infotext = $"{infotext}<li>Endpoint</li>";
                        if (wgPersistentKeepaliveInterval == null)
                        {
                            infotext = $"{infotext}<li>PersistentKeepalive (optional)</li>";
                            // Defaults are set only inside this branch. The branch is always
                            // entered when keep-alive is missing, so a missing keep-alive always
                            // reaches the reply as 25.
                            wgPersistentKeepaliveInterval = 25;
                        }
                        if (wgMTU == null)
                        {
                            infotext = $"{infotext}<li>MTU (optional)</li>";
                            // A missing MTU becomes 1420 in the same way. A present but
                            // non-numeric MTU has already thrown and reaches the reply as null.
                            wgMTU = 1420;
                        }

                        infotext = $"{infotext}</ul>";
                    }
                }
                else
                {
                    errormessage = $"Die Datei {file.FileName} hat nicht das richtige Format!";
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            // The reply renames the fields: status carries infotext, peeraddress the endpoint,
            // persistentkeepaliveinterval and mtusize the numbers, and so on. filecontent repeats
            // the whole upload, keys included.
            return Json(new
            {
                status = infotext,
                errormessage,
                peeraddress = wgEndpoint,
                peerpublickey = wgPublicKey,
                persistentkeepaliveinterval = wgPersistentKeepaliveInterval,
                mtusize = wgMTU,
                allowedips = wgAllowedIPs,
                dnsips = wgDnsIps,
                clientip = wgClientIp,
                clientprivatekey = wgClientPrivateKey,
                presharedkey = wgPresharedKey,
                filecontent
            });
        }

        /// <summary>
        /// Reads an uploaded JSON VPN profile into ReadVPNConfig.VPNKonfiguration and pulls named
        /// entries from its parameters list. Each value is the first entry whose name matches
        /// exactly, case included. A missing name yields null, except clientIdMode, which becomes
        /// "off". The success text is set whenever no exception occurs.
        /// </summary>
        public async Task<JsonResult> GetVpnData(IFormFile file)
        {
            string? errormessage = null;
            string? infotext = null;
            string? filecontent = null;
            string? remoteGatewayIp = null;
            string? caCertificate = null;
            string? dpdDelay = null;
            string? dpdTimeout = null;
            string? clientIdMode = null;
            string? clientId = null;
            string? localTunnelIp = null;
            string? eapAuthentication = null;
            string? eapUserName = null;
            string? eapPassword = null;

            try
            {
                // A substring test: "application/json" passes, as would any type that contains
                // "json".
                if (file.ContentType.Contains("json"))
                {
                    var sb = new StringBuilder();

                    using (StreamReader sr = new StreamReader(file.OpenReadStream()))
                    {
                        while (sr.Peek() >= 0)
                        {
                            sb.AppendLine(sr.ReadLine());
                        }
                    }

                    filecontent = sb.ToString();

                    // A JSON literal null, or a profile without a parameters list, makes the next
                    // lines throw. The catch reports that as errormessage.
                    ReadVPNConfig.VPNKonfiguration vpnconfig = System.Text.Json.JsonSerializer.Deserialize<ReadVPNConfig.VPNKonfiguration>(filecontent);
                    var parms = vpnconfig.parameters;
                    // Normalised to lower case. Example: "Seriennummer" → "seriennummer" →
                    // contains "seriennummer" → "serialnumber". Any other value stays, only
                    // lower-cased, such as "Fest" becoming "fest".
                    clientIdMode = parms.Where(p => p.name == "clientIdMode").Select(p => p.value).FirstOrDefault();
                    if (clientIdMode != null)
                    {
                        clientIdMode = clientIdMode.ToLower();
                        if (clientIdMode.Contains("seriennummer"))
                            clientIdMode = "serialnumber";
                    }
                    else
                        clientIdMode = "off";

                    clientId = parms.Where(p => p.name == "clientId").Select(p => p.value).FirstOrDefault();
                    remoteGatewayIp = parms.Where(p => p.name == "remoteGatewayIp").Select(p => p.value).FirstOrDefault();
                    localTunnelIp = parms.Where(p => p.name == "localTunnelIp").Select(p => p.value).FirstOrDefault();
                    eapAuthentication = parms.Where(p => p.name == "eapAuthentication").Select(p => p.value).FirstOrDefault();
                    eapUserName = parms.Where(p => p.name == "eapUserName").Select(p => p.value).FirstOrDefault();
                    eapPassword = parms.Where(p => p.name == "eapPassword").Select(p => p.value).FirstOrDefault();
                    caCertificate = parms.Where(p => p.name == "caCertificate").Select(p => p.value).FirstOrDefault();
                    dpdDelay = parms.Where(p => p.name == "dpdDelay").Select(p => p.value).FirstOrDefault();
                    dpdTimeout = parms.Where(p => p.name == "dpdTimeout").Select(p => p.value).FirstOrDefault();

                    // Reached whenever deserialization succeeded, even if every parameter was
                    // absent and all values are null.
                    infotext = $"Die VPN Konfigurationsdaten wurden erfolgreich aus der Datei {file.FileName} gelesen und übertragen.";
                }
                else
                {
                    errormessage = $"Die Datei {file.FileName} hat nicht das richtige Format!";
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                status = infotext,
                errormessage,
                clientIdMode,
                clientId,
                remoteGatewayIp,
                localTunnelIp,
                eapAuthentication,
                eapUserName,
                eapPassword,
                caCertificate,
                dpdDelay,
                dpdTimeout,
            });
        }

        /// <summary>
        /// Sends SICCT settings through the second manufacturer's class only, with no Hersteller
        /// check. The flags and timeouts are forwarded unchanged. As non-nullable parameters,
        /// missing form values bind to false and 0 and are sent as such.
        /// </summary>
        public async Task<JsonResult> SetSicctParameter(string ipAddress, string deviceName, bool adminSessionEnabled, bool access_setStatusEnabled, bool access_downloadEnabled,
                                    int blockReadTimeoutSec, int messageReadTimeoutSec, int maxErrors, int tls_acceptTimeoutSec)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    var ret = await OrgaKTAttributes.SetSicctParameter(kartenterminal,
                                                                        adminSessionEnabled,
                                                                        access_setStatusEnabled,
                                                                        access_downloadEnabled,
                                                                        blockReadTimeoutSec,
                                                                        messageReadTimeoutSec,
                                                                        maxErrors,
                                                                        tls_acceptTimeoutSec
                    );
                    if (ret)
                    {
                        details = $"{deviceName}/{ipAddress}: Die SICCT Parameter wurden gesetzt.";
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Die SICCT Parameter wurden gesetzt.");

                    }
                    else
                    {
                        errormessage = OrgaKTAttributes.getErrorMessage();
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                        errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        public async Task<JsonResult> SetKonnektorInterface(string ipAddress, string deviceName, int announcementIntervalSec, string ipAddrUnicast, int keepAliveIntervalSec, int keepAliveTimeoutSec)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    var ret = await OrgaKTAttributes.SetKonnektorInterface(kartenterminal,
                                                                            announcementIntervalSec,
                                                                            ipAddrUnicast ?? "0.0.0.0",
                                                                            keepAliveIntervalSec,
                                                                            keepAliveTimeoutSec
                    );
                    if (ret)
                    {
                        details = $"{deviceName}/{ipAddress}: Die SICCT Parameter wurden gesetzt.";
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Die SICCT Parameter wurden gesetzt.");

                    }
                    else
                    {
                        errormessage = OrgaKTAttributes.getErrorMessage();
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                        errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// Sends the service-announcement settings and the sign-off timeout through the first
        /// manufacturer's class only. Every argument is forwarded unchanged.
        /// </summary>
        public async Task<JsonResult> SetKonnektorConnectionParameter(string ipAddress, string deviceName, bool serviceAnnouncementActive, int serviceAnnouncementIntervall, bool serviceAnnouncementUnicast, int serviceAnnouncementPort, string serviceAnnouncementIpAddress, int terminalSignOffTimeout)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    var ret = await CherryKTAttributes.SetAnnouncementAndSignoff(kartenterminal, 
                                                                        serviceAnnouncementActive, 
                                                                        serviceAnnouncementIntervall, 
                                                                        serviceAnnouncementUnicast, 
                                                                        serviceAnnouncementPort, 
                                                                        serviceAnnouncementIpAddress, 
                                                                        terminalSignOffTimeout
                    );
                    if (ret)
                    {
                        details = $"{deviceName}/{ipAddress}: Die Konnektorschnittstellenparameter wurden gesetzt.";
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Die Konnektorschnittstellenparameter wurden gesetzt.");

                    }
                    else
                    {
                        errormessage = CherryKTAttributes.getErrorMessage();
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                        errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }


        /// <summary>
        /// Returns the address that SendServiceDiscovery announces: the tunnel client address when
        /// a tunnel is active, otherwise the stored IpAdresse. For the first manufacturer the
        /// status must be exactly "up". For the second, the configuration must be reported active,
        /// and the address is parsed from its text.
        /// </summary>
        private async Task<string?> getWireguardIp(Kartenterminal kt)
        {
            string? wIp = kt.IpAdresse;
            if (kt.Hersteller == MACAddress.getProviderCherry())
            {
                // Called with the stored Benutzer and Passwort. A null reply keeps the stored IP.
                var wgstatus = await CherryKTAttributes.GetWireguardInfo(kt.IpAdresse, kt.Benutzer, kt.Passwort);
                if (wgstatus != null && wgstatus.status == "up")
                {
                    // clientIp is taken as is. If the device reports "up" without an address, the
                    // method returns null rather than the stored IP.
                    wIp = wgstatus.clientIp;
                }
            }
            else if (kt.Hersteller == MACAddress.getProviderWorldline())
            {
                // The tuple carries status text, configuration text and an active flag. Only the
                // last two are used here.
                var ret = await OrgaKTAttributes.GetWireguard(kt.IpAdresse, kt.Benutzer, kt.Passwort);
                var wgstatus = ret.Item1;
                var wgconfiguration = ret.Item2;
                var wgconfigstatus = ret.Item3;
                if (wgconfigstatus == true && wgconfiguration != null)
                {
                    // An address is extracted from the configuration text. A null result keeps the
                    // stored IP.
                    var newip = WireguardParameter.getWireguardIpAddress(wgconfiguration);
                    if (newip != null)
                        wIp = newip;
                }
            }
            return wIp;
        }

        //Versenden eines SD aus dem TMS
        public async Task<JsonResult> SendServiceDiscovery(string ipAddress, string deviceName, int serviceAnnouncementPort, string serviceAnnouncementIpAddress)
        {
            // Sends one unicast service-discovery exchange to the given connector address and port
            // on behalf of the terminal. Ports and timeout come from stored parameters with
            // defaults. The announced terminal address comes from the tunnel-address helper above.
            // Success is reported as soon as the exchange returns, and the text is logged.
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    // IPAddress.TryParse accepts only literal IPv4 or IPv6 text. A host name fails
                    // and leads to the "cannot be resolved" message without any name lookup.
                    if (IPAddress.TryParse(serviceAnnouncementIpAddress, out IPAddress? konAddress))
                    {
                        // The local port, terminal port and timeout start at 4742, 4742 and 300,
                        // and are replaced by TMSDiscoveryPort, KTDiscoveryPort and
                        // KTDiscoveryTimeout when those are stored. Int32.Parse throws on
                        // non-numeric values, and the catch returns that as errormessage.
                        var myPort = 4742;
                        var myPortParameter = await Parameters.GetParameter(_context, "TMSDiscoveryPort", myPort.ToString(), myPort.ToString());
                        if (myPortParameter != null)
                            myPort = Int32.Parse(myPortParameter);
                        var kttcpport = 4742;
                        var kttcpportParameter = await Parameters.GetParameter(_context, "KTDiscoveryPort", kttcpport.ToString(), kttcpport.ToString());
                        if (kttcpportParameter != null)
                            kttcpport = Int32.Parse(kttcpportParameter);
                        var timeout = 300;
                        var timeoutParameter = await Parameters.GetParameter(_context, "KTDiscoveryTimeout", timeout.ToString(), timeout.ToString());
                        if (timeoutParameter != null)
                            timeout = Int32.Parse(timeoutParameter);
                        // Resolved before the socket work starts. It may be the tunnel client
                        // address rather than ipAddress.
                        var tiaddress = await getWireguardIp(kartenterminal);

                        // Open, send-and-receive and Close run in this order on the static
                        // CTBroadcasting. Open takes the local port, and the exchange then uses
                        // the terminal port and timeout.
                        CTBroadcasting.Open(myPort);
                        CTBroadcasting.SendAndReceiveUniCast(konAddress, serviceAnnouncementPort, tiaddress, kttcpport, timeout);
                        CTBroadcasting.Close();

                        // Set once the exchange call returns. No result from it is inspected
                        // before reporting success.
                        details = $"{deviceName}/{ipAddress}: Unicast-Service-Discovery mit der IP-Adresse {serviceAnnouncementIpAddress} wurde abgesetzt.";
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Unicast-Service-Discovery mit der IP-Adresse {serviceAnnouncementIpAddress} wurde abgesetzt.");
                    }
                    else
                    {
                        errormessage = $"{deviceName}/{ipAddress}: Die IP-Adresse {serviceAnnouncementIpAddress} kann nicht aufgelöst werden.";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// Starts remote SMC-B PIN entry. The wait limit comes from WaitingTimeForPinVerifyInSec,
        /// with a default of 300. A fresh session object is stored for the terminal before
        /// awaiting, so SMCBAuthentifizierungCancel in another request can reach it meanwhile.
        /// eingabe carries the session's answer, and null means failure.
        /// </summary>
        public async Task<JsonResult> SMCBAuthentifizierungRequest(string ipAddress, string deviceName, string iccsn)
        {
            string? errormessage = null;
            string? eingabe = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {

                    var waitingTimeInSecs = 300;
                    var waitingTimeInSecsParameter = await Parameters.GetParameter(_context, "WaitingTimeForPinVerifyInSec", "300", "300");
                    if (waitingTimeInSecsParameter != null)
                    {
                        var result = 0;
                        // TryParse keeps 300 for a non-numeric value. Example: "abc" leaves 300,
                        // while "120" gives 120. Unlike the port parameters in
                        // SendServiceDiscovery, a bad value does not throw.
                        if (Int32.TryParse(waitingTimeInSecsParameter, out result))
                            waitingTimeInSecs = result;

                    }


                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        var cherrySmcbRemotePin = new CherrySmcbRemotePin();
                        // Stored before the long await, which is what lets the Cancel and
                        // SetSMCBPin requests find this session.
                        _cherrySmcbRemotePins[kartenterminal.KartenterminalId] = cherrySmcbRemotePin;
                        // Given waitingTimeInSecs as its limit. The HTTP request stays open while
                        // this await runs.
                        eingabe = await cherrySmcbRemotePin.SMCBAuthentifizierungRequest(kartenterminal, waitingTimeInSecs);
                        if (eingabe == null)
                        {
                            errormessage = cherrySmcbRemotePin.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                        else
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Authentifizierung bei SMC-B-PIN: {eingabe}");
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        var orgaSmcbRemotePin = new OrgaSmcbRemotePin();
                        _orgaSmcbRemotePins[kartenterminal.KartenterminalId] = orgaSmcbRemotePin;
                        // The second manufacturer's session is opened explicitly first. SetSMCBPin
                        // closes it later.
                        bool ret = await orgaSmcbRemotePin.SMCBAuthentifizierungOpen(kartenterminal);
                        if (ret)
                        {
                            // The card is selected by iccsn. The first manufacturer's request
                            // takes no ICCSN.
                            eingabe = await orgaSmcbRemotePin.SMCBAuthentifizierungRequest(iccsn, waitingTimeInSecs);
                            if (eingabe == null)
                            {
                                errormessage = orgaSmcbRemotePin.getErrorMessage();
                                await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                                errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                            }
                            else
                                await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Subscription bei SMC-B-PIN (ICCSN={iccsn}): {eingabe}");
                        }
                        else
                        {
                            // An open failure is returned as is, without a log entry and without
                            // the "name/IP: " prefix that the other failure paths add.
                            errormessage = orgaSmcbRemotePin.getErrorMessage();
                        }

                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                eingabe,
                errormessage,
            });
        }

        /// <summary>
        /// Cancels the stored PIN session of the terminal if one exists. An unknown terminal, a
        /// missing session or a Hersteller matching neither branch all return an empty object.
        /// There is no try/catch here, unlike the neighbouring actions.
        /// </summary>
        public async Task<JsonResult> SMCBAuthentifizierungCancel(string ipAddress, string deviceName)
        {
            Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
            if (kartenterminal != null)
            {
                if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                {
                    if (_cherrySmcbRemotePins.TryGetValue(kartenterminal.KartenterminalId, out var cherrySmcbRemotePin))
                        cherrySmcbRemotePin.SMCBAuthentifizierungCancel();
                }
                else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                {
                    if (_orgaSmcbRemotePins.TryGetValue(kartenterminal.KartenterminalId, out var orgaSmcbRemotePin))
                        orgaSmcbRemotePin.SMCBAuthentifizierungCancel();
                }
            }
            return Json(new { });
        }

        /// <summary>
        /// Completes the session started by SMCBAuthentifizierungRequest by handing the PIN, or the
        /// cancel flag, to the stored object. A non-null reply counts as success, after which the
        /// PIN is saved in SmcbPin, and GetSmcbPin returns it later. Both outcomes are logged.
        /// </summary>
        public async Task<JsonResult> SetSMCBPin(string ipAddress, string deviceName, string smcbPin, string iccsn, bool cancel)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress)
                .Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        // Uses the indexer, not TryGetValue. Without a stored session it throws
                        // KeyNotFoundException, and the catch returns that message.
                        details = await _cherrySmcbRemotePins[kartenterminal.KartenterminalId].SetSMCBPin(smcbPin, cancel);
                        if (details == null)
                        {
                            errormessage = _cherrySmcbRemotePins[kartenterminal.KartenterminalId].getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                        else
                        {
                            // Stored only after a non-null reply, so a refused or failed entry
                            // leaves the previous SmcbPin in place.
                            kartenterminal.SmcbPin = smcbPin;
                            _context.Kartenterminal.Update(kartenterminal);
                            await _context.SaveChangesAsync();

                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, details);
                            details = $"{deviceName}/{ipAddress}: {details}";
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        // The ICCSN and the cancel flag are forwarded. The first manufacturer's
                        // call takes no ICCSN.
                        details = await _orgaSmcbRemotePins[kartenterminal.KartenterminalId].SetSMCBPin(smcbPin, iccsn, cancel);
                        if (details == null)
                        {
                            errormessage = _orgaSmcbRemotePins[kartenterminal.KartenterminalId].getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                        else
                        {
                            kartenterminal.SmcbPin = smcbPin;
                            _context.Kartenterminal.Update(kartenterminal);
                            await _context.SaveChangesAsync();

                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, details);
                            details = $"{deviceName}/{ipAddress}: {details}";
                        }
                        // Runs after both a null and a non-null reply. The dictionary entry itself
                        // stays.
                        await _orgaSmcbRemotePins[kartenterminal.KartenterminalId].SMCBAuthentifizierungClose();
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage
            });
        }

        /// <summary>
        /// Starts remote pairing with a wait limit from WaitingTimeForRemotePairingInSec, with a
        /// default of 300. Both manufacturers open a session first, and the request runs only if
        /// the open succeeded. The error getter is read in either case, so an open failure takes
        /// the same errormessage path as a failed request.
        /// </summary>
        public async Task<JsonResult> PairingRequest(string ipAddress, string deviceName)
        {
            string? errormessage = null;
            string? eingabe = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {

                    var waitingTimeInSecs = 300;
                    var waitingTimeInSecsParameter = await Parameters.GetParameter(_context, "WaitingTimeForRemotePairingInSec", "300", "300");
                    if (waitingTimeInSecsParameter != null)
                    {
                        var result = 0;
                        if (Int32.TryParse(waitingTimeInSecsParameter, out result))
                            waitingTimeInSecs = result;

                    }


                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        var cherryRemotePairing = new CherryRemotePairing();
                        // Stored before opening, so PairingCancel in another request can reach it
                        // during the wait.
                        _cherryRemotePairings[kartenterminal.KartenterminalId] = cherryRemotePairing;
                        bool ret = await cherryRemotePairing.PairingOpen(kartenterminal);
                        if (ret)
                            eingabe = await cherryRemotePairing.PairingRequest(waitingTimeInSecs);
                        // Read whether or not open succeeded. After a failed open it carries the
                        // open error, while eingabe stays null.
                        errormessage = cherryRemotePairing.getErrorMessage();
                        if (errormessage != null)
                        {
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                        else
                        {
                            // A null eingabe without an error is neither logged nor reported. The
                            // client then receives two null fields.
                            if (eingabe != null)
                                await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Remote Pairing Request: {eingabe}");
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        var orgaRemotePairing = new OrgaRemotePairing();
                        _orgaRemotePairings[kartenterminal.KartenterminalId] = orgaRemotePairing;
                        bool ret = await orgaRemotePairing.PairingOpen(kartenterminal);
                        if (ret)
                            eingabe = await orgaRemotePairing.PairingRequest(waitingTimeInSecs);
                        errormessage = orgaRemotePairing.getErrorMessage();
                        if (errormessage != null)
                        {
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                        else
                        {
                            if (eingabe != null)
                                await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Remote Pairing Request: {eingabe}");
                        }
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                eingabe,
                errormessage,
            });
        }

        /// <summary>
        /// Aborts a waiting pairing by calling ConfirmPairing with cancel set to true on the stored
        /// session. The first manufacturer also passes 30, as ConfirmPairing does. The returned
        /// task is not awaited, so the empty reply goes back at once.
        /// </summary>
        public async Task<JsonResult> PairingCancel(string ipAddress, string deviceName)
        {
            Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
            if (kartenterminal != null)
            {
                if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                {
                    if (_cherryRemotePairings.TryGetValue(kartenterminal.KartenterminalId, out var cherryRemotePairing))
                        cherryRemotePairing.ConfirmPairing(true, 30);
                }
                else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                {
                    if (_orgaRemotePairings.TryGetValue(kartenterminal.KartenterminalId, out var orgaRemotePairing))
                        orgaRemotePairing.ConfirmPairing(true);
                }
            }
            return Json(new { });
        }

        /// <summary>
        /// Confirms (cancel false) or rejects (cancel true) the pairing held by the session that
        /// PairingRequest stored. The result text is logged and then returned with the "name/IP: "
        /// prefix. A missing session makes the indexer throw, and the catch returns that message.
        /// </summary>
        public async Task<JsonResult> ConfirmPairing(string ipAddress, string deviceName, bool cancel)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        // 30 is passed as ConfirmPairing's second argument, the same value
                        // PairingCancel uses.
                        details = await _cherryRemotePairings[kartenterminal.KartenterminalId].ConfirmPairing(cancel, 30);
                        if (details == null)
                        {
                            errormessage = _cherryRemotePairings[kartenterminal.KartenterminalId].getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                        else
                        {
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, details);
                            details = $"{deviceName}/{ipAddress}: {details}";
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        details = await _orgaRemotePairings[kartenterminal.KartenterminalId].ConfirmPairing(cancel);
                        if (details == null)
                        {
                            errormessage = _orgaRemotePairings[kartenterminal.KartenterminalId].getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                        else
                        {
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, details);
                            details = $"{deviceName}/{ipAddress}: {details}";
                        }
                        // The second manufacturer's session is closed after both outcomes. The
                        // dictionary entry remains.
                        await _orgaRemotePairings[kartenterminal.KartenterminalId].PairingClose();
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage
            });
        }



        /// <summary>
        /// Returns the PIN stored by SetSMCBPin and, for the second manufacturer, the ICCSNs of the
        /// cards the device reports. It is the only JSON action here that checks the read grant;
        /// without the grant, only an error comes back. Exceptions are swallowed, and whatever was
        /// gathered is returned.
        /// </summary>
        public async Task<JsonResult> GetSmcbPin(string ipAddress, string deviceName)
        {
            string? pin = null;
            List<string>? iccsns = null;
            string? errormessage = null;
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Kartenterminals.Read"))
                return Json(new { pin, iccsns, errormessage = "Keine Berechtigung!" });
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress)
                .Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    // Returned for any manufacturer. It is null until SetSMCBPin has stored a PIN.
                    pin = kartenterminal.SmcbPin;
                    if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        iccsns = new List<string>();
                        iccsns.AddRange(await OrgaKTAttributes.GetPutIccsns(kartenterminal));
                        errormessage = OrgaKTAttributes.getErrorMessage();
                        // An empty list with no device error becomes "no SMC-B inserted".
                        if (errormessage == null && iccsns.Count == 0)
                            errormessage = "Keine SMC-B gesteckt!";
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return Json(new
            {
                pin,
                iccsns,
                errormessage
            });
        }

        /// <summary>
        /// The first manufacturer receives remotePin and the remotePairing flag. The second
        /// receives pinEnabled and pairingEnabled and does not use remotePin. In every case a null
        /// flag counts as false through the == true comparisons.
        /// </summary>
        public async Task<JsonResult> SetRemotePin(string ipAddress, string deviceName, string? remotePin, bool? pinEnabled, bool? pairingEnabled, bool? remotePairing)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        var ret = await CherryKTAttributes.SetRemote(kartenterminal, remotePin, remotePairing == true);
                        if (ret)
                        {
                            details = $"{deviceName}/{ipAddress}: Remote Einstellung gesetzt.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Remote Einstellung gesetzt.");

                        }
                        else
                        {
                            errormessage = CherryKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        var ret = await OrgaKTAttributes.SetRemote(kartenterminal, pinEnabled == true, pairingEnabled == true);
                        if (ret)
                        {
                            details = $"{deviceName}/{ipAddress}: Remote Einstellung gesetzt.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Remote Einstellung gesetzt.");
                        }
                        else
                        {
                            errormessage = OrgaKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                }
                else
                {
                    errormessage = "Kartenterminal nicht gefunden!";
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// First manufacturer only, with no Hersteller check. The timeout is sent in seconds: 2
        /// minutes and 30 seconds give 2*60+30 = 150. touchSound maps to "on" or "off", and
        /// pineingabe true maps to "scrambled", false to "unscrambled".
        /// </summary>
        public async Task<JsonResult> SetScreen(string ipAddress, string deviceName, int brightness, int screentimeoutMin, int screentimeoutSec,
                            bool touchSound, bool pineingabe)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    {
                        var ret = await CherryKTAttributes.SetScreenParameter(kartenterminal, brightness, screentimeoutMin * 60 + screentimeoutSec, touchSound ? "on" : "off", pineingabe ? "scrambled" : "unscrambled");
                        if (ret)
                        {
                            details = $"{deviceName}/{ipAddress}: Bildschirmparameter wurden gesetzt.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Bildschirmparameter wurden gesetzt.");

                        }
                        else
                        {
                            errormessage = CherryKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// Sends the key-click, signalling and jingle switches and both volumes through the second
        /// manufacturer's class only, with no Hersteller check. Values are forwarded unchanged.
        /// </summary>
        public async Task<JsonResult> SetSound(string ipAddress, string deviceName, bool sound_keyClickEnabled, bool sound_acousticSignalingEnabled, bool sound_jingleEnabled, int sound_volume, int sound_pinNoiseVolume)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    {
                        var ret = await OrgaKTAttributes.SetSoundParameter(kartenterminal, sound_keyClickEnabled, sound_acousticSignalingEnabled, sound_jingleEnabled, sound_volume, sound_pinNoiseVolume);
                        if (ret)
                        {
                            details = $"{deviceName}/{ipAddress}: Tonparameter wurden gesetzt.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Tonparameter wurden gesetzt.");

                        }
                        else
                        {
                            errormessage = OrgaKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// First manufacturer only. wireguardkeys decides how the keys are sent: false sends null
        /// for both keys, while true or null sends the given keys with null replaced by "". A null
        /// DNS list also becomes "". Every other argument is forwarded unchanged.
        /// </summary>
        public async Task<JsonResult> SetWireguardConfiguration(string ipAddress, string deviceName, bool wireguardStatus, string wireguardPeerAddress,
                                                string wireguardPeerPublicKey, string wireguardAllowedIps, string wireguardClientIp, string wireguardDnsIps, 
                                                int wireguardPersistentKeepaliveInterval, int wireguardMtuSize, bool? wireguardkeys, string wireguardPresharedKey, string wireguardClientPrivateKey)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    // A comparison with false on a bool? lets null take the else branch. Example:
                    // wireguardkeys null and no keys posted sends both keys as "".
                    if(wireguardkeys == false)
                    {
                        wireguardPresharedKey = null;
                        wireguardClientPrivateKey = null;
                    }
                    else
                    {
                        if (wireguardPresharedKey == null)
                            wireguardPresharedKey = "";
                        if (wireguardClientPrivateKey == null)
                            wireguardClientPrivateKey = "";
                    }
                        
                    if (wireguardDnsIps == null)
                        wireguardDnsIps = "";
                    var ret = await CherryKTAttributes.SetWireGuardConfiguration(kartenterminal, wireguardStatus, wireguardPeerAddress, wireguardPeerPublicKey, wireguardAllowedIps, wireguardClientIp, wireguardDnsIps, wireguardPersistentKeepaliveInterval, wireguardMtuSize, wireguardPresharedKey, wireguardClientPrivateKey);
                    if (ret)
                    {
                        details = $"{deviceName}/{ipAddress}: Wireguard-Parameter wurden gesetzt.";
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Wireguard-Parameter wurden gesetzt.");

                    }
                    else
                    {
                        errormessage = CherryKTAttributes.getErrorMessage();
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                        errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// Makes two device calls in sequence: the tunnel list first, then the VPN configuration
        /// from wgstatus. The second runs only if the first succeeded, so a failure in the second
        /// leaves the list already applied. Both failure paths log and prefix the error in the same
        /// way.
        /// </summary>
        public async Task<JsonResult> SetMultiWireguardConfiguration(string ipAddress, string deviceName, List<CTAPIMultiWireguardConfiguration> configuration, CTAPISetVpnConfigurationRequest? wgstatus)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    // Done before RemoveAll, because its predicate reads c.config.Length and would
                    // throw on null.
                    var leere = configuration.Where(c => c.config == null).ToList();
                    leere.ForEach(c => c.config = "");
                    // Removes entries of 1 to 49 characters. Example: configs of length 0, 30 and
                    // 400 lose only the 30-character entry. Empty strings survive, so blank slots
                    // are still sent.
                    configuration.RemoveAll(c => c.config.Length > 0 && c.config.Length < 50);

                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);

                    var ret1 = await CherryKTAttributes.SetMultiWireguardConfiguration(kartenterminal, configuration);
                    if (ret1)
                    {
                        // wgstatus may be null and is forwarded unchanged.
                        var ret2 = await CherryKTAttributes.SetVpnConfiguration(kartenterminal, wgstatus);
                        if (ret2)
                        {
                            details = $"{deviceName}/{ipAddress}: Wireguard-Konfigurationen wurden gesetzt.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Wireguard-Konfigurationen wurden gesetzt.");
                        }
                        else
                        {
                            errormessage = CherryKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                    }
                    else
                    {
                        errormessage = CherryKTAttributes.getErrorMessage();
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                        errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// First manufacturer only. Step one stores the mschap credentials and runs only when both
        /// username and password are non-null. Step two, skipped if step one failed, sends the VPN
        /// settings. useVpn is "mschap" when vpnStatus is true, otherwise "off", and crlUri is
        /// always sent empty.
        /// </summary>
        public async Task<JsonResult> SetVpnConfiguration(string ipAddress, string deviceName, 
                                                bool vpnStatus, string mschapUsername, string mschapPassword, string mschapClientIdType, string mschapClientIdText, 
                                                string vpnserverIpAddress, string vpnlocalBypassRoutes, string vpncaCert, 
                                                int vpndpdDelay, int vpndpdTimeout,
                                                bool webinterfaceAlwaysOn, bool sicctinterfaceLocal
            )
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                try
                {
                    Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                    if (kartenterminal != null)
                    {
                        KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                        // With either credential null, step one is skipped and step two still
                        // runs.
                        if (mschapUsername != null && mschapPassword != null)
                        {
                            CTAPISetVpnMschapConfigurationRequest vpnconfigmschap = new CTAPISetVpnMschapConfigurationRequest()
                            {
                                mschapUsername = mschapUsername,
                                mschapPassword = mschapPassword,
                                mschapClientIdText = mschapClientIdText,
                                mschapClientIdType = mschapClientIdType
                            };
                            var ret1 = await CherryKTAttributes.SetMschapConfiguration(kartenterminal, vpnconfigmschap);
                            if (!ret1)
                            {
                                errormessage = CherryKTAttributes.getErrorMessage();
                                await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                                errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                            }
                        }
                        if(errormessage == null)
                        {
                            // Reached when step one succeeded or was skipped. Every value here
                            // comes from the form, except useVpn and crlUri.
                            CTAPISetVpnConfigurationRequest vpnconfig = new CTAPISetVpnConfigurationRequest()
                            {
                                useVpn = vpnStatus ? "mschap" : "off",
                                serverIpAddress = vpnserverIpAddress,
                                caCert = vpncaCert,
                                dpdDelay = vpndpdDelay,
                                dpdTimeout = vpndpdTimeout,
                                localBypassRoutes = vpnlocalBypassRoutes,
                                crlUri = "",
                                webinterfaceAlwaysOn = webinterfaceAlwaysOn,
                                sicctinterfaceLocal = sicctinterfaceLocal
                            };
                            var ret2 = await CherryKTAttributes.SetVpnConfiguration(kartenterminal, vpnconfig);
                            if (ret2)
                            {
                                details = $"{deviceName}/{ipAddress}: VPN-Konfiguration wurde gesetzt.";
                                await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"VPN-Konfiguration wurde gesetzt.");
                            }
                            else
                            {
                                errormessage = CherryKTAttributes.getErrorMessage();
                                await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                                errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                            }
                        }
                    }
                    else
                        errormessage = "Kartenterminal nicht gefunden!";
                }
                catch (Exception ex)
                {
                    errormessage = ex.Message;
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }


        /// <summary>
        /// Second manufacturer. A null configuration forces the status to false and sends "".
        /// Example: wgStatus true with no configuration is sent as (false, ""). Otherwise both
        /// values are forwarded unchanged.
        /// </summary>
        public async Task<JsonResult> SetWireguardConfigurationOrga(string ipAddress, string deviceName, bool wgStatus, string wgConfiguration)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);

                    var ret = await OrgaKTAttributes.SetWireguard(kartenterminal, (wgConfiguration == null ? false : wgStatus), (wgConfiguration == null ? "" : wgConfiguration));

                    if (ret)
                    {
                        details = $"{deviceName}/{ipAddress}: Wireguard-Parameter wurden gesetzt.";
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"Wireguard-Parameter wurden gesetzt.");

                    }
                    else
                    {
                        errormessage = OrgaKTAttributes.getErrorMessage();
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                        errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// Reads the status, the configuration text and a short info text in one device call. Only
        /// a null status counts as an error. The short info is converted to HTML line breaks, and
        /// empty info is replaced by a fixed notice.
        /// </summary>
        public async Task<JsonResult> GetWireguardConfigurationOrga(string ipAddress, string deviceName)
        {
            string? errormessage = null;
            string? wgShortinfo = null;
            string? wgConfiguration = null;
            bool? wgStatus = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {

                    // Deconstructs the returned tuple into short info, configuration text and
                    // status.
                    var (wginfo, wgconfig, wgstatus) = await OrgaKTAttributes.GetWireguard(kartenterminal);
                    wgShortinfo = wginfo;
                    wgConfiguration = wgconfig;
                    wgStatus = wgstatus;
                    // Only null triggers the error getter. A false status is returned without an
                    // error.
                    if (wgStatus == null)
                        errormessage = OrgaKTAttributes.getErrorMessage();
                    if (wgShortinfo != null && wgShortinfo.Length > 0)
                    {
                        // The order matters: "\n " is replaced first so the indent survives as
                        // &nbsp;. Example: "a\n b\nc" gives "a<br/>&nbsp;b<br/>c". Swapping the
                        // calls would produce "<br/> b", and the browser would collapse the space.
                        wgShortinfo = wgShortinfo.Replace("\n ", "<br/>&nbsp;").Replace("\n", "<br/>");
                    }
                    else
                    {
                        wgShortinfo = "Keine Kurzinfo empfangen!";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                wgstatus = wgStatus,
                wgshortinfo = wgShortinfo,
                wgconfiguration = wgConfiguration,
                errormessage
            });
        }

        /// <summary>
        /// Time settings for the first manufacturer, with no Hersteller check. ntpActive maps to
        /// "on" or "off", and the server list and both poll intervals pass through unchanged.
        /// </summary>
        public async Task<JsonResult> SetNTPConfiguration(string ipAddress, string deviceName, bool ntpActive, string serverList, int minPollInterval, int maxPollInterval)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    var ret = await CherryKTAttributes.SetNTPConfiguration(kartenterminal, ntpActive ? "on" : "off",serverList, minPollInterval, maxPollInterval);
                    if (ret)
                    {
                        details = $"{deviceName}/{ipAddress}: NTP-Parameter wurden gesetzt.";
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"NTP-Parameter wurden gesetzt.");

                    }
                    else
                    {
                        errormessage = CherryKTAttributes.getErrorMessage();
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                        errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// Time settings for the second manufacturer, with no Hersteller check. The flag, server
        /// address and time zone are forwarded unchanged.
        /// </summary>
        public async Task<JsonResult> SetNTP(string ipAddress, string deviceName, bool sys_ntp_enabled, string sys_ntp_serverIpAddr, string sys_locale_timeZone)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    var ret = await OrgaKTAttributes.SetNTPParameter(kartenterminal, sys_ntp_enabled, sys_ntp_serverIpAddr, sys_locale_timeZone);
                    if (ret)
                    {
                        details = $"{deviceName}/{ipAddress}: NTP-Parameter wurden gesetzt.";
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, $"NTP-Parameter wurden gesetzt.");
                    }
                    else
                    {
                        errormessage = OrgaKTAttributes.getErrorMessage();
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                        errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                errormessage,
            });
        }

        /// <summary>
        /// Renders one key of a first-manufacturer pairing block as a list item with a delete
        /// button and its formatted fingerprint. A null key renders as "". The button calls
        /// openDeletePairing(bid, kid), and those arguments come back to DeletePairing as blockid
        /// and keyid.
        /// </summary>
        private string renderPairingKey(CTAPIPairingBlockKey? pairingkey, string keyname, int bid, int kid)
        {
            string rsp = string.Empty;
            if (pairingkey != null)
            {
                rsp = $"{rsp}<li>{keyname}";
                rsp = $"{rsp}<button class=\"btn btn-secondary ms-1\" onclick=\"openDeletePairing({bid}, {kid})\" title=\"Schlüssel {kid} in Block {bid} löschen\">";
                rsp = $"{rsp}<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1em\" height=\"1em\" fill=\"currentColor\" class=\"bi bi-trash\" viewBox=\"0 0 16 16\">";
                rsp = $"{rsp}<path d=\"M5.5 5.5A.5.5 0 0 1 6 6v6a.5.5 0 0 1-1 0V6a.5.5 0 0 1 .5-.5m2.5 0a.5.5 0 0 1 .5.5v6a.5.5 0 0 1-1 0V6a.5.5 0 0 1 .5-.5m3 .5a.5.5 0 0 0-1 0v6a.5.5 0 0 0 1 0z\" />";
                rsp = $"{rsp}<path d=\"M14.5 3a1 1 0 0 1-1 1H13v9a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2V4h-.5a1 1 0 0 1-1-1V2a1 1 0 0 1 1-1H6a1 1 0 0 1 1-1h2a1 1 0 0 1 1 1h3.5a1 1 0 0 1 1 1zM4.118 4 4 4.059V13a1 1 0 0 0 1 1h6a1 1 0 0 0 1-1V4.059L11.882 4zM2.5 3h11V2h-11z\" />";
                rsp = $"{rsp} </svg></button>";
                rsp = $"{rsp}<ul>";
                rsp = $"{rsp}<li>" + Report.writeBlock(pairingkey.certificateFingerprint, 16, 2) + "</li>";
                rsp = $"{rsp}</ul>";
                rsp = $"{rsp}</li>";
            }
            return rsp;
        }

        /// <summary>
        /// Renders only blocks marked isUsed; null or unused blocks yield "". The block's delete
        /// button passes key id 0, which DeletePairing treats as deleting the whole block. Keys 1
        /// to 3 follow in fixed order, and any of them may render empty.
        /// </summary>
        private string renderPairingBlock(CTAPIPairingBlock? pairingblock, string blockname, int bid)
        {
            string rsp = string.Empty;
            if (pairingblock != null && pairingblock.isUsed)
            {
                rsp = $"{rsp}<hr class=\"border-light\" />";
                rsp = $"{rsp}<ul>";
                rsp = $"{rsp}<li>{blockname}";
                rsp = $"{rsp}<button class=\"btn btn-secondary ms-1\" onclick=\"openDeletePairing({bid}, 0)\" title=\"Block {bid} löschen\">";
                rsp = $"{rsp}<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1.2em\" height=\"1.2em\" fill=\"currentColor\" class=\"bi bi-trash\" viewBox=\"0 0 16 16\">";
                rsp = $"{rsp}<path d=\"M5.5 5.5A.5.5 0 0 1 6 6v6a.5.5 0 0 1-1 0V6a.5.5 0 0 1 .5-.5m2.5 0a.5.5 0 0 1 .5.5v6a.5.5 0 0 1-1 0V6a.5.5 0 0 1 .5-.5m3 .5a.5.5 0 0 0-1 0v6a.5.5 0 0 0 1 0z\" />";
                rsp = $"{rsp}<path d=\"M14.5 3a1 1 0 0 1-1 1H13v9a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2V4h-.5a1 1 0 0 1-1-1V2a1 1 0 0 1 1-1H6a1 1 0 0 1 1-1h2a1 1 0 0 1 1 1h3.5a1 1 0 0 1 1 1zM4.118 4 4 4.059V13a1 1 0 0 0 1 1h6a1 1 0 0 0 1-1V4.059L11.882 4zM2.5 3h11V2h-11z\" />";
                rsp = $"{rsp}</svg></button>";
                rsp = $"{rsp}<ul>";
                rsp = $"{rsp}{renderPairingKey(pairingblock.key1, "Key 1 Fingerprint:", bid, 1)}";
                rsp = $"{rsp}{renderPairingKey(pairingblock.key2, "Key 2 Fingerprint:", bid, 2)}";
                rsp = $"{rsp}{renderPairingKey(pairingblock.key3, "Key 3 Fingerprint:", bid, 3)}";
                rsp = $"{rsp}</ul>";
                rsp = $"{rsp}</li>";
                rsp = $"{rsp}</ul>";
            }
            return rsp;
        }

        /// <summary>
        /// Builds the first manufacturer's whole pairing section: a heading, blocks 1 to 3, and a
        /// closing note. The delete-all button, openDeletePairing(0, 0), appears only when some
        /// block is used. The "no blocks" note appears only when none is used.
        /// </summary>
        private string renderPairingBlocks(CTAPIPairingInformationResponse pairinginfos)
        {
            string rsp = $"<h5 class=\"text-center\">Pairing-Schlüssel";
            if ((pairinginfos.pairingBlocks.pairingBlock1 != null && pairinginfos.pairingBlocks.pairingBlock1.isUsed) ||
                (pairinginfos.pairingBlocks.pairingBlock2 != null && pairinginfos.pairingBlocks.pairingBlock2.isUsed) ||
                (pairinginfos.pairingBlocks.pairingBlock3 != null && pairinginfos.pairingBlocks.pairingBlock3.isUsed)
                )
            {
                rsp = $"{rsp}<button class=\"btn btn-secondary ms-1\" onclick=\"openDeletePairing(0, 0)\" title=\"Alle Schlüssel löschen\">";
                rsp = $"{rsp}<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1.2em\" height=\"1.2em\" fill=\"currentColor\" class=\"bi bi-trash-fill\" viewBox=\"0 0 16 16\">";
                rsp = $"{rsp}<path d=\"M2.5 1a1 1 0 0 0-1 1v1a1 1 0 0 0 1 1H3v9a2 2 0 0 0 2 2h6a2 2 0 0 0 2-2V4h.5a1 1 0 0 0 1-1V2a1 1 0 0 0-1-1H10a1 1 0 0 0-1-1H7a1 1 0 0 0-1 1zm3 4a.5.5 0 0 1 .5.5v7a.5.5 0 0 1-1 0v-7a.5.5 0 0 1 .5-.5M8 5a.5.5 0 0 1 .5.5v7a.5.5 0 0 1-1 0v-7A.5.5 0 0 1 8 5m3 .5v7a.5.5 0 0 1-1 0v-7a.5.5 0 0 1 1 0\" />";
                rsp = $"{rsp}</svg></button>";
            }
            rsp = $"{rsp}</h5>";
            rsp = $"{rsp}{renderPairingBlock(pairinginfos.pairingBlocks.pairingBlock1, $"Pairing Block 1:", 1)}";
            rsp = $"{rsp}{renderPairingBlock(pairinginfos.pairingBlocks.pairingBlock2, $"Pairing Block 2:", 2)}";
            rsp = $"{rsp}{renderPairingBlock(pairinginfos.pairingBlocks.pairingBlock3, $"Pairing Block 3:", 3)}";
            // These nested conditions are the exact negation of the heading test, so either the
            // delete-all button or the note appears, never both.
            if (pairinginfos.pairingBlocks.pairingBlock1 == null || !pairinginfos.pairingBlocks.pairingBlock1.isUsed)
                if (pairinginfos.pairingBlocks.pairingBlock2 == null || !pairinginfos.pairingBlocks.pairingBlock2.isUsed)
                    if (pairinginfos.pairingBlocks.pairingBlock3 == null || !pairinginfos.pairingBlocks.pairingBlock3.isUsed)
                    {
                        rsp = $"{rsp}<hr class=\"border-light\" />";
                        rsp = $"{rsp}<div class=\"text-center\">";
                        rsp = $"{rsp}<span class=\"fw-bold text-center\">Keine Pairingblöcke vorhanden!</span>";
                        rsp = $"{rsp}</div>";
                    }
            return rsp;
        }

        /// <summary>
        /// Same section for the second manufacturer, driven by a variable-length blocks list
        /// instead of three fixed slots. Each key shows its name, type and a delete button carrying
        /// both the block id and the key id. An empty list gives the "no blocks" note.
        /// </summary>
        private string renderOrgaPairingBlocks(OrgaCTAPIPairingBlocks pairinginfos)
        {
            string rsp = $"<h5 class=\"text-center\">Pairing-Schlüssel";
            if (pairinginfos.blocks.Count > 0)
            {
                rsp = $"{rsp}<button class=\"btn btn-secondary ms-1\" onclick=\"openDeletePairing(0, 0)\" title=\"Alle Schlüssel löschen\">";
                rsp = $"{rsp}<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1.2em\" height=\"1.2em\" fill=\"currentColor\" class=\"bi bi-trash-fill\" viewBox=\"0 0 16 16\">";
                rsp = $"{rsp}<path d=\"M2.5 1a1 1 0 0 0-1 1v1a1 1 0 0 0 1 1H3v9a2 2 0 0 0 2 2h6a2 2 0 0 0 2-2V4h.5a1 1 0 0 0 1-1V2a1 1 0 0 0-1-1H10a1 1 0 0 0-1-1H7a1 1 0 0 0-1 1zm3 4a.5.5 0 0 1 .5.5v7a.5.5 0 0 1-1 0v-7a.5.5 0 0 1 .5-.5M8 5a.5.5 0 0 1 .5.5v7a.5.5 0 0 1-1 0v-7A.5.5 0 0 1 8 5m3 .5v7a.5.5 0 0 1-1 0v-7a.5.5 0 0 1 1 0\" />";
                rsp = $"{rsp}</svg></button>";
            }
            rsp = $"{rsp}</h5>";
            if (pairinginfos.blocks.Count > 0)
            {
                // Blocks are ordered by id. Example: ids 3 and 1 render as block 1, then block 3.
                // Keys keep their list order.
                foreach (var block in pairinginfos.blocks.OrderBy(b => b.id))
                {
                    rsp = $"{rsp}<hr class=\"border-light\" />";
                    rsp = $"{rsp}<ul>";
                    rsp = $"{rsp}<li>";
                    rsp = $"{rsp}Pairing Block {block.id}:";
                    rsp = $"{rsp}<button class=\"btn btn-secondary ms-1\" onclick=\"openDeletePairing({block.id}, 0)\" title=\"Block {block.id} löschen\">";
                    rsp = $"{rsp}<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1.2em\" height=\"1.2em\" fill=\"currentColor\" class=\"bi bi-trash-fill\" viewBox=\"0 0 16 16\">";
                    rsp = $"{rsp}<path d=\"M2.5 1a1 1 0 0 0-1 1v1a1 1 0 0 0 1 1H3v9a2 2 0 0 0 2 2h6a2 2 0 0 0 2-2V4h.5a1 1 0 0 0 1-1V2a1 1 0 0 0-1-1H10a1 1 0 0 0-1-1H7a1 1 0 0 0-1 1zm3 4a.5.5 0 0 1 .5.5v7a.5.5 0 0 1-1 0v-7a.5.5 0 0 1 .5-.5M8 5a.5.5 0 0 1 .5.5v7a.5.5 0 0 1-1 0v-7A.5.5 0 0 1 8 5m3 .5v7a.5.5 0 0 1-1 0v-7a.5.5 0 0 1 1 0\" />";
                    rsp = $"{rsp}</svg></button>";
                    // A block with no keys shows only its own heading and delete button.
                    if (block.publicKeys.Count > 0)
                    {
                        rsp = $"{rsp}<ul>";
                        foreach (var key in block.publicKeys)
                        {
                            rsp = $"{rsp}<li>";
                            rsp = $"{rsp}Key: {key.name}:";
                            rsp = $"{rsp}<button class=\"btn btn-secondary ms-1\" onclick=\"openDeletePairing({block.id}, {key.id})\" title=\"Schlüssel {key.id} in Block {block.id} löschen\">";
                            rsp = $"{rsp}<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1em\" height=\"1em\" fill=\"currentColor\" class=\"bi bi-trash\" viewBox=\"0 0 16 16\">";
                            rsp = $"{rsp}<path d=\"M5.5 5.5A.5.5 0 0 1 6 6v6a.5.5 0 0 1-1 0V6a.5.5 0 0 1 .5-.5m2.5 0a.5.5 0 0 1 .5.5v6a.5.5 0 0 1-1 0V6a.5.5 0 0 1 .5-.5m3 .5a.5.5 0 0 0-1 0v6a.5.5 0 0 0 1 0z\" />";
                            rsp = $"{rsp}<path d=\"M14.5 3a1 1 0 0 1-1 1H13v9a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2V4h-.5a1 1 0 0 1-1-1V2a1 1 0 0 1 1-1H6a1 1 0 0 1 1-1h2a1 1 0 0 1 1 1h3.5a1 1 0 0 1 1 1zM4.118 4 4 4.059V13a1 1 0 0 0 1 1h6a1 1 0 0 0 1-1V4.059L11.882 4zM2.5 3h11V2h-11z\" />";
                            rsp = $"{rsp} </svg></button>";
                            rsp = $"{rsp}<br />";
                            rsp = $"{rsp}Type: {key.type}";
                            rsp = $"{rsp}</li>";
                        }
                        rsp = $"{rsp}</ul>";
                    }
                    rsp = $"{rsp}</li>";
                    rsp = $"{rsp}</ul>";
                }
            }
            else
            {
                rsp = $"{rsp}<hr class=\"bg-light\" />";
                rsp = $"{rsp}<div class=\"text-center\">";
                rsp = $"{rsp}<span class=\"fw-bold text-center\">Keine Pairingblöcke vorhanden!</span>";
                rsp = $"{rsp}</div>";
            }

            return rsp;
        }

        /// <summary>
        /// Deletes one key (keyid not 0) or one block (keyid 0) and returns the re-rendered
        /// remaining pairing section in pairinginfo. The client can then replace the section
        /// without another query. The delete-all button arrives as blockid 0 with keyid 0. The
        /// outcome is logged.
        /// </summary>
        public async Task<JsonResult> DeletePairing(string ipAddress, string deviceName, int blockid, int keyid)
        {
            string? errormessage = null;
            string? details = null;
            string? pairinginfo = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    {
                        CTAPIPairingInformationResponse? pairingpool = null;
                        // Any non-zero keyid selects key deletion, whatever blockid is.
                        if (keyid != 0)
                        {
                            var ret = await CherryKTAttributes.DeletePairingKey(kartenterminal, blockid, keyid);
                            pairingpool = ret;
                        }
                        else
                        {
                            var ret = await CherryKTAttributes.DeletePairingBlock(kartenterminal, blockid);
                            pairingpool = ret;
                        }

                        // For the first manufacturer, failure is either a null result or a result
                        // whose error field is set.
                        if (pairingpool == null || pairingpool.error != null)
                        {
                            errormessage = CherryKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                        else
                        {
                            pairinginfo = renderPairingBlocks(pairingpool);
                            // The message follows blockid first. blockid 0 always gives the "all
                            // deleted" text, even when a non-zero keyid sent the request down the
                            // key path.
                            if (blockid == 0)
                                details = $"Alle Pairingschlüssel und -blöcke wurden gelöscht.";
                            else if (keyid == 0)
                                details = $"Der Paringblock {blockid} wurde gelöscht.";
                            else
                                details = $"Der der Schlüssel {keyid} im Paringblock {blockid} wurde gelöscht.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, details);
                        }
                    }
                    else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                    {
                        OrgaCTAPIPairingBlocks? pairingpool = null;
                        if (keyid != 0)
                        {
                            var ret = await OrgaKTAttributes.DeletePairingKey(kartenterminal, blockid, keyid);
                            pairingpool = ret;
                        }
                        else
                        {
                            var ret = await OrgaKTAttributes.DeletePairingBlock(kartenterminal, blockid);
                            pairingpool = ret;
                        }

                        // For the second manufacturer, only a null result counts as failure.
                        if (pairingpool == null)
                        {
                            errormessage = OrgaKTAttributes.getErrorMessage();
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, errormessage);
                            errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                        }
                        else
                        {
                            pairinginfo = renderOrgaPairingBlocks(pairingpool);
                            if (blockid == 0)
                                details = $"Alle Pairingschlüssel und -blöcke wurden gelöscht.";
                            else if (keyid == 0)
                                details = $"Der Paringblock {blockid} wurde gelöscht.";
                            else
                                details = $"Der der Schlüssel {keyid} im Paringblock {blockid} wurde gelöscht.";
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, details);
                        }
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                pairinginfo,
                errormessage,
            });
        }

        /// <summary>
        /// Synchronous echo with a 300-millisecond timeout. Any exception, such as one for a
        /// malformed or unresolvable address, and any status other than Success give pinged =
        /// false. The request thread waits for the reply or the timeout.
        /// </summary>
        public JsonResult Ping(string ipAddress)
        {
            bool retour = false;
            try
            {
                System.Net.NetworkInformation.Ping pinger = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingReply reply = pinger.Send(ipAddress, 300);
                retour = reply.Status == System.Net.NetworkInformation.IPStatus.Success;
            }
            catch (Exception ex)
            {

            }
            return Json(new
            {
                pinged = retour
            });
        }

        /// <summary>
        /// Looks up the card given by iccsn through APICheckCard and renders its status,
        /// generation, status information and certificates as HTML, next to a gSMCKT canvas
        /// placeholder. The terminal row is only checked for existence. The reply also carries the
        /// ICCSN as returned by the lookup, up to two hashes with their names, and the generation.
        /// </summary>
        public async Task<JsonResult> CheckCard(string ipAddress, string deviceName, string iccsn)
        {
            string? errormessage = null;
            string? details = null;
            string hash1 = "";
            string hash2 = "";
            string hash1name = "";
            string hash2name = "";
            string generation = "";

            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    // On success, iccsn is replaced by the value the lookup returns, and that
                    // value is the one the reply carries.
                    ApiCheckCard? api = APICheckCard.getSmcKtstatus(iccsn);
                    if(api != null) 
                    {
                        iccsn = api.ICCSN;
                        details = $"{details}<div class=\"row\">";
                        details = $"{details}<div class=\"col-6\">";
                        details = $"{details}<dl class=\"row\">";
                        details = $"{details}<dt class=\"col-5\">ICCSN</dt>";
                        details = $"{details}<dd class=\"col-7\">" + iccsn + "</dd>";
                        details = $"{details}<dt class=\"col-5\">Kartenstatus</dt>";
                        details = $"{details}<dd class=\"col-7\">" + api.Status + "</dd>";
                        if(api.Generation != null)
                        {
                            generation = api.Generation;
                            details = $"{details}<dt class=\"col-5\">Generation</dt>";
                            // Shown with a "G" prefix: "2" is displayed as "G2". The raw value is
                            // returned in generation.
                            details = $"{details}<dd class=\"col-7\">G" + api.Generation + "</dd>";
                        }
                        if (api.StatusInformation != null)
                        {
                            details = $"{details}<dt class=\"col-5\">Statusinformation</dt>";
                            details = $"{details}<dd class=\"col-7\">" + api.StatusInformation + "</dd>";
                        }
                        if(api.Zertifikate != null)
                        {
                            foreach(ApiCheckCertificate cert in api.Zertifikate)
                            {
                                // The first certificate fills hash1, and every later one
                                // overwrites hash2. Example: certificates A, B and C give hash1 =
                                // A and hash2 = C.
                                if (hash1 == "")
                                {
                                    hash1 = cert.Hash;
                                    hash1name = cert.Zertifikatsname;
                                }
                                else
                                {
                                    hash2 = cert.Hash;
                                    hash2name = cert.Zertifikatsname;
                                }
                                details = $"{details}<dd class=\"col-12\"><hr /><dd>";
                                details = $"{details}<dt class=\"col-5\">Zertifikatsname</dt>";
                                details = $"{details}<dd class=\"col-7\">" + cert.Zertifikatsname + "</dd>";
                                details = $"{details}<dt class=\"col-5\">Ablaufdatum</dt>";
                                details = $"{details}<dd class=\"col-7\">" + cert.Ablaufdatum + "</dd>";
                                details = $"{details}<dt class=\"col-5\">Hash</dt>";
                                details = $"{details}<dd class=\"col-6\">";
                                details = $"{details}<table style=\"width: 220px;font-family: Monospace;\">";
                                details = $"{details}<tbody>";
                                // Shows the first 64 characters of the hash as four rows of four
                                // 4-character groups. A shorter hash makes Substring throw, and
                                // the catch returns that message instead of the details.
                                details = $"{details}<tr><td>{cert.Hash.Substring(0, 4)}</td><td>{cert.Hash.Substring(4, 4)}</td><td>{cert.Hash.Substring(8, 4)}</td><td>{cert.Hash.Substring(12, 4)}</td></tr>";
                                details = $"{details}<tr><td>{cert.Hash.Substring(16, 4)}</td><td>{cert.Hash.Substring(20, 4)}</td><td>{cert.Hash.Substring(24, 4)}</td><td>{cert.Hash.Substring(28, 4)}</td></tr>";
                                details = $"{details}<tr><td>{cert.Hash.Substring(32, 4)}</td><td>{cert.Hash.Substring(36, 4)}</td><td>{cert.Hash.Substring(40, 4)}</td><td>{cert.Hash.Substring(44, 4)}</td></tr>";
                                details = $"{details}<tr><td>{cert.Hash.Substring(48, 4)}</td><td>{cert.Hash.Substring(52, 4)}</td><td>{cert.Hash.Substring(56, 4)}</td><td>{cert.Hash.Substring(60, 4)}</td></tr>";
                                details = $"{details}</tbody></table></dd>";
                            }
                        }
                        details = $"{details}</dl>";
                        details = $"{details}</div>";
                        details = $"{details}<div class=\"col-6\">";
                        // The same canvas id is emitted by KtCheckCard, so both replies give the
                        // page the same placeholder.
                        details = $"{details}<canvas id=\"gSMCKT\"></canvas>";
                        details = $"{details}</div>";
                        details = $"{details}</div>";
                        
                    }
                    else
                    {
                        errormessage = $"{deviceName}/{ipAddress}: {APICheckCard.getErrorMessage()}";
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                iccsn,
                hash1,
                hash1name,
                hash2,
                hash2name,
                generation,
                errormessage
            });
        }

        /// <summary>
        /// Renders the same card view as CheckCard, but takes the ICCSN from the terminal. The
        /// first manufacturer's getDeviceInfo supplies smcktSerialNumber, which is then looked up.
        /// A device error stops before the lookup and is returned with the "name/IP: " prefix. No
        /// certificate names are returned.
        /// </summary>
        public async Task<JsonResult> KtCheckCard(string ipAddress, string deviceName)
        {
            string? errormessage = null;
            string? details = null;
            string iccsn = "", hash1 = "", hash2 = "", generation = "";
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    KartenterminalAttributes? kartenterminalAttributes = new KartenterminalAttributes();
                    // Always uses the first manufacturer's class, whatever the row's Hersteller
                    // is.
                    kartenterminalAttributes = await CherryKTAttributes.getDeviceInfo(kartenterminal, 5000);
                    errormessage = kartenterminalAttributes.errormessage;
                    if(errormessage == null)
                    {
                        iccsn = kartenterminalAttributes.smcktSerialNumber;
                        ApiCheckCard? api = APICheckCard.getSmcKtstatus(iccsn);
                        if (api != null)
                        {
                            iccsn = api.ICCSN;
                            details = $"{details}<div class=\"row\">";
                            details = $"{details}<div class=\"col-6\">";
                            details = $"{details}<dl class=\"row\">";
                            details = $"{details}<dt class=\"col-5\">ICCSN</dt>";
                            details = $"{details}<dd class=\"col-7\">" + iccsn + "</dd>";
                            details = $"{details}<dt class=\"col-5\">Kartenstatus</dt>";
                            details = $"{details}<dd class=\"col-7\">" + api.Status + "</dd>";
                            if (api.Generation != null)
                            {
                                generation = api.Generation;
                                details = $"{details}<dt class=\"col-5\">Generation</dt>";
                                details = $"{details}<dd class=\"col-7\">G" + api.Generation + "</dd>";
                            }
                            if (api.StatusInformation != null)
                            {
                                details = $"{details}<dt class=\"col-5\">Statusinformation</dt>";
                                details = $"{details}<dd class=\"col-7\">" + api.StatusInformation + "</dd>";
                            }
                            if (api.Zertifikate != null)
                            {
                                foreach (ApiCheckCertificate cert in api.Zertifikate)
                                {
                                    // Hashes are sorted by certificate name: a name containing
                                    // ".E" goes to hash2, any other to hash1. When several
                                    // certificates fall into the same group, the last one wins.
                                    if (cert.Zertifikatsname.Contains(".E"))
                                        hash2 = cert.Hash;
                                    else
                                        hash1 = cert.Hash;
                                    details = $"{details}<dd class=\"col-12\"><hr /><dd>";
                                    details = $"{details}<dt class=\"col-5\">Zertifikatsname</dt>";
                                    details = $"{details}<dd class=\"col-7\">" + cert.Zertifikatsname + "</dd>";
                                    details = $"{details}<dt class=\"col-5\">Ablaufdatum</dt>";
                                    details = $"{details}<dd class=\"col-7\">" + cert.Ablaufdatum + "</dd>";
                                    details = $"{details}<dt class=\"col-5\">Hash</dt>";
                                    details = $"{details}<dd class=\"col-6\">";
                                    details = $"{details}<table style=\"width: 220px;font-family: Monospace;\">";
                                    details = $"{details}<tbody>";
                                    details = $"{details}<tr><td>{cert.Hash.Substring(0, 4)}</td><td>{cert.Hash.Substring(4, 4)}</td><td>{cert.Hash.Substring(8, 4)}</td><td>{cert.Hash.Substring(12, 4)}</td></tr>";
                                    details = $"{details}<tr><td>{cert.Hash.Substring(16, 4)}</td><td>{cert.Hash.Substring(20, 4)}</td><td>{cert.Hash.Substring(24, 4)}</td><td>{cert.Hash.Substring(28, 4)}</td></tr>";
                                    details = $"{details}<tr><td>{cert.Hash.Substring(32, 4)}</td><td>{cert.Hash.Substring(36, 4)}</td><td>{cert.Hash.Substring(40, 4)}</td><td>{cert.Hash.Substring(44, 4)}</td></tr>";
                                    details = $"{details}<tr><td>{cert.Hash.Substring(48, 4)}</td><td>{cert.Hash.Substring(52, 4)}</td><td>{cert.Hash.Substring(56, 4)}</td><td>{cert.Hash.Substring(60, 4)}</td></tr>";
                                    details = $"{details}</tbody></table></dd>";
                                }
                            }
                            details = $"{details}</dl>";
                            details = $"{details}</div>";
                            details = $"{details}<div class=\"col-6\">";
                            details = $"{details}<canvas id=\"gSMCKT\"></canvas>";
                            details = $"{details}</div>";
                            details = $"{details}</div>";

                        }
                        else
                        {
                            errormessage = $"{deviceName}/{ipAddress}: {APICheckCard.getErrorMessage()}";
                        }
                    }
                    else
                    {
                        errormessage = $"{deviceName}/{ipAddress}: {errormessage}";
                    }
                    
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                details,
                iccsn,
                hash1,
                hash2,
                generation,
                errormessage
            });
        }

        /// <summary>
        /// First manufacturer only. It passes the stored credentials and the client's lastip to the
        /// device query and returns that text. A null text means failure, and the class's error
        /// message is returned instead. Other manufacturers return both fields null.
        /// </summary>
        public async Task<JsonResult> GetPinStatus(string ipAddress, string deviceName, string lastip)
        {
            string? errormessage = null;
            string? pingResult = null;
            try
            {
                Kartenterminal? kartenterminal = await _context.Kartenterminal.Where(kt => kt.IpAdresse == ipAddress).Where(kt => kt.SICCTName == deviceName).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                    { 
                        pingResult = await CherryKTAttributes.GetPinStatus(kartenterminal.IpAdresse, kartenterminal.Benutzer, kartenterminal.Passwort, lastip);
                        if (pingResult == null)
                            errormessage = CherryKTAttributes.getErrorMessage();
                    }
                }
                else
                    errormessage = "Kartenterminal nicht gefunden!";
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new
            {
                pingResult,
                errormessage
            });
        }
    }
}
